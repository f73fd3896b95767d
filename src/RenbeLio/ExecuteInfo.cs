/*
 * Records a command with a start time, compares commands by their last path segment, and
 * round-trips both through the Command and StartDate attributes of an XML element. XmlData writes
 * the date as text that the XmlNode constructor reads back with DateTime.Parse, so both rely on
 * the same culture's formats.
 */
using System;
using System.Xml;

namespace RenbeLio
{
    public class ExecuteInfo
    {
        private string				mstrCommand = "";
        /// <summary>
        /// Defaults to construction time; the XmlNode constructor overwrites it.
        /// </summary>
        private System.DateTime		mdatStartDate = DateTime.Now;

        public ExecuteInfo(string strCommand)
        {
            mstrCommand = strCommand;
        }
        public ExecuteInfo(XmlNode xmnData)
        {
            // If either attribute is missing, GetNamedItem returns null and reading Value throws.
            mstrCommand = xmnData.Attributes.GetNamedItem("Command").Value;
            mdatStartDate = DateTime.Parse(xmnData.Attributes.GetNamedItem("StartDate").Value);
        }

        public System.DateTime StartDate {
            get {
                return mdatStartDate;
            }
        }

        /// <summary>
        /// Both sides are cut after the last backslash, then after the last slash, so
        /// "C:\bin\tool.exe" matches "/usr/tool.exe"; equality is case-sensitive.
        /// </summary>
        public bool Compare(string strCommand)
        {
            if (strCommand.LastIndexOf(@"\") != -1)
                strCommand = strCommand.Substring(strCommand.LastIndexOf(@"\") + 1);
            if (strCommand.LastIndexOf("/") != -1)
                strCommand = strCommand.Substring(strCommand.LastIndexOf("/") + 1);
            if (Command == strCommand)
                return true;
            else
                return false;
        }
        public string Command {
            get {
                string strCommand = mstrCommand;

                if (strCommand.LastIndexOf(@"\") != -1)
                    strCommand = strCommand.Substring(strCommand.LastIndexOf(@"\") + 1);
                if (strCommand.LastIndexOf("/") != -1)
                    strCommand = strCommand.Substring(strCommand.LastIndexOf("/") + 1);
                return strCommand;
            }
        }
        public System.Xml.XmlNode XmlData {
            get {
                XmlDocument xmlDoc = new XmlDocument();
                XmlElement ele = xmlDoc.CreateElement("ExecuteInfo");
                ele.SetAttribute("Command", Command);
                // Milliseconds are dropped, so a parsed copy can differ slightly from the original
                // time.
                ele.SetAttribute("StartDate", mdatStartDate.ToShortDateString() + " " + mdatStartDate.ToLongTimeString());
                return ele;
            }
        }
    }
}
