/*
 * Keeps a toolbar's logon state (credentials, a logon cookie with its type, a generated Ditsni
 * value and the server's logon reply) and persists it to a cache file through ctrToolbar.Read and
 * Write. The constructor calls LoadFile, which deciphers the cached text and fills the fields.
 * SetLogonCookie, and the first read of an empty Ditsni, write the whole state back by serializing
 * Xml, so the cache file name must already be set.
 */
namespace RenbeLio
{
	using System;
	using System.Text;
	using System.Xml;
	using TalvaLia;

	
	
	public class LogonInfo2
	{
		private string mstrUserName = "";
		private string mstrPassword = "";
		private string mstrToolbarVersion;
		private string mstrLogonMessage = "";
		private bool mblnIsOnlineAccount = false; 
		private bool mblnIsOnlineMember = false; 
		private string mstrDitsni;
		private ctrToolbar mobjToolbar;
		private string mstrLogonCookie;
		private ELogonCookieType menuLogonCookieType;
		private string mstrCacheFileName;

		public LogonInfo2(ctrToolbar objToolbar, string strToolbarVersion, string strCacheFileName)
		{
			this.mobjToolbar = objToolbar;
			this.mstrToolbarVersion = strToolbarVersion;
			this.LoadFile(strCacheFileName);
		}
		
		/// <summary>
		/// Builds a new document on every read: a LogonInfo root with Ditsni, cookie, cookie type,
		/// ciphered credentials and version, plus a ComputerInfo child. Reading Ditsni here may
		/// trigger Save, which reads this property again; that nested read finds Ditsni already
		/// set, so it does not save a second time.
		/// </summary>
		public System.Xml.XmlDocument Xml
		{
			get
			{
				XmlDocument objXmlDocument = new XmlDocument();

				XmlElement objCoreData = objXmlDocument.CreateElement("LogonInfo");
				objXmlDocument.AppendChild(objCoreData);

				objCoreData.SetAttribute("Ditsni",this.Ditsni);
				objCoreData.SetAttribute("LogonCookie", mstrLogonCookie);
				objCoreData.SetAttribute("LogonCookieType", this.menuLogonCookieType.ToString());
				// Empty credentials are left out. If ciphering throws, every credential attribute
				// not yet set is dropped, and the rest of the document is still built.
				try
				{
					if(mstrPassword != "") objCoreData.SetAttribute("Password",CipherMethods.Cipher(mstrPassword));
					if(mstrUserName != "") objCoreData.SetAttribute("UserName",CipherMethods.Cipher(mstrUserName));
				}
				catch
				{
				}
				objCoreData.SetAttribute("ToolbarVersion",mstrToolbarVersion);

				string strOSVersion = System.Environment.OSVersion.Platform.ToString() + " (" + System.Environment.OSVersion.Version.ToString() + ")";

				XmlElement objComputerInfo = objXmlDocument.CreateElement("ComputerInfo");
				objComputerInfo.SetAttribute("NETVersion",System.Environment.Version.ToString());
				objComputerInfo.SetAttribute("OperatingSystemName",ctrToolbar.OperatingSystemName);
				objComputerInfo.SetAttribute("ServicePack",ctrToolbar.ServicePack);
				objComputerInfo.SetAttribute("OSVersion",strOSVersion);
				objComputerInfo.SetAttribute("CultureInfo",System.Globalization.CultureInfo.CurrentCulture.DisplayName);
				objComputerInfo.SetAttribute("ScreenResolution",ctrToolbar.ScreenResolution);
				objCoreData.AppendChild(objComputerInfo);
				return objXmlDocument;
			}
		}
		public string XmlString
		{
			get { return this.Xml.OuterXml; }
		}
		public byte[] ByteDataCipher
		{
			get
			{
				// UnicodeEncoding with default settings yields UTF-16 little-endian bytes, and
				// GetBytes adds no byte order mark.
				UnicodeEncoding encoding = new UnicodeEncoding();
				return encoding.GetBytes(CipherMethods.Cipher(this.XmlString));
			}
		}
		/// <summary>
		/// Created lazily: when nothing was loaded from the cache, a new GUID string is stored and
		/// saved at once, so Load reads the same value back in later runs.
		/// </summary>
		public string Ditsni
		{
			get
			{
				if(mstrDitsni == "" || mstrDitsni == null)
				{
					mstrDitsni = Guid.NewGuid().ToString();
					this.Save();
				}
				return mstrDitsni;
			}
		}

		/// <summary>
		/// Expects zero or one reply element. Zero leaves the state unchanged and more than one
		/// throws. LogonMessage, OnlineAccount and OnlineMember must all be present, or
		/// GetNamedItem yields null and the read throws. A flag is true only for the exact value
		/// "1".
		/// </summary>
		public void UpdateLogonReturn(System.Xml.XmlNodeList objXmlNodeList)
		{
			if(objXmlNodeList.Count==1)
			{
				XmlElement objCoreData = (XmlElement)objXmlNodeList[0];
				mstrLogonMessage = objCoreData.Attributes.GetNamedItem("LogonMessage").Value;
				if(objCoreData.Attributes.GetNamedItem("OnlineAccount").Value=="1") mblnIsOnlineAccount = true; else mblnIsOnlineAccount = false;
				if(objCoreData.Attributes.GetNamedItem("OnlineMember").Value=="1") mblnIsOnlineMember = true; else mblnIsOnlineMember = false;
			}
			else if(objXmlNodeList.Count>0)
			{
				throw(new System.Exception("Can only handle one logon return (" + objXmlNodeList.Count.ToString() + ")"));
			}
		}


		public void SetLogonCookie(string strLogonCookie, ELogonCookieType enuLogonCookieType)
		{
			// If the coookie is not the same as before, we need to update stuff accordingly
			if(mstrLogonCookie != strLogonCookie || menuLogonCookieType != enuLogonCookieType)
			{
				// Check if something we should react to changed
				bool blnReact = false;
				// Examples: "" to "abc" reacts and "abc" to "" reacts. "abc" to "def" reacts only
				// when the account is not an online member. A change of type alone is saved
				// without reacting.
				if(this.mstrLogonCookie == "" && strLogonCookie != "") blnReact=true;
				else if(this.mstrLogonCookie != "" && strLogonCookie == "") blnReact=true;
				else if(this.mstrLogonCookie != strLogonCookie && !mblnIsOnlineMember) blnReact=true;

				// Set the cookie variable and save
				mstrLogonCookie = strLogonCookie;
				menuLogonCookieType = enuLogonCookieType;
				// Saving before LoadFromWs means the cache already holds the new cookie when the
				// toolbar reloads.
				Save();
				
				// React if necessary
				if(blnReact) mobjToolbar.LoadFromWs();
			}
		}

		private void Load()
		{
			Load(ctrToolbar.Read(mstrCacheFileName));
		}

		/// <summary>
		/// Empty input leaves every field as it is. Any failure, such as a missing Ditsni attribute
		/// or an unknown cookie type, is reported through the toolbar instead of thrown, and fields
		/// read before the failure keep their new values.
		/// </summary>
		private void Load(string strXMLString)
		{
			try
			{
				if(strXMLString!="")
				{
					strXMLString = CipherMethods.Decipher(strXMLString);
					System.Xml.XmlDocument xmdDoc = new System.Xml.XmlDocument();
					xmdDoc.XmlResolver = null;
					xmdDoc.LoadXml(strXMLString);
					mstrDitsni = xmdDoc.FirstChild.Attributes.GetNamedItem("Ditsni").Value;
					if(xmdDoc.FirstChild.Attributes.GetNamedItem("LogonCookie")!=null) mstrLogonCookie = xmdDoc.FirstChild.Attributes.GetNamedItem("LogonCookie").Value;
					if(xmdDoc.FirstChild.Attributes.GetNamedItem("LogonCookieType")!=null)
					{
						string strType = xmdDoc.FirstChild.Attributes.GetNamedItem("LogonCookieType").Value;
						if(strType == ELogonCookieType.ASP.ToString())
							this.menuLogonCookieType = ELogonCookieType.ASP;
						else if(strType == ELogonCookieType.ASPX.ToString())
							this.menuLogonCookieType = ELogonCookieType.ASPX;
						else
							throw new Exception("Unknown Cookie Type (" + strType + ")");
					}
					// Credential decipher failures are swallowed here, so they do not reach the
					// outer handler.
					try
					{
						if(xmdDoc.FirstChild.Attributes.GetNamedItem("Password")!=null) mstrPassword = CipherMethods.Decipher(xmdDoc.FirstChild.Attributes.GetNamedItem("Password").Value);
						if(xmdDoc.FirstChild.Attributes.GetNamedItem("UserName")!=null) mstrUserName = CipherMethods.Decipher(xmdDoc.FirstChild.Attributes.GetNamedItem("UserName").Value);
					}
					catch
					{
					}
				}
			}
			catch(System.Exception e)
			{
				mobjToolbar.ShowException(e);
			}
		}
    
		private void Save()
		{
			ctrToolbar.Write(mstrCacheFileName,this.XmlString);
		}

		public void LoadFile(string strCacheFileName)
		{
			mstrCacheFileName = strCacheFileName;
			this.Load(ctrToolbar.Read(mstrCacheFileName));
		}

		public string LogonMessage
		{
			get
			{
				return mstrLogonMessage;
			}
		}
		public string Password
		{
			get { return mstrPassword; }
			set { mstrPassword = value; }
		}
		public string UserName
		{
			get { return mstrUserName; }
			set { mstrUserName = value; }
		}
	}
}
