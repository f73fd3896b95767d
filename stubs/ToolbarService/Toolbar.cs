// Stand-in for the toolbar's web service, which can't be had here. It keeps each installation's
// (Ditsni) bookmarks in memory and answers the toolbar definition from Toolbar.xml.
using System.ServiceModel;
using System.Xml;
using TalvaLia;

namespace ToolbarService
{
	public class Link
	{
		public int LinkId;
		public int ParentId;
		public string Text;
		public string URL;
	}

	[ServiceContract(Namespace = "http://tempuri.org/")]
	public class Toolbar
	{
		private readonly IHttpContextAccessor mobjHttp;
		// Per Ditsni, all links in one list: siblings stand in the list's order.
		private readonly Dictionary<string, List<Link>> mobjLinks = new Dictionary<string, List<Link>>();
		private int mintLastLinkId = 0;

		public Toolbar(IHttpContextAccessor objHttp)
		{
			mobjHttp = objHttp;
		}

		private static XmlElement ReadLogon(byte[] btaLogonInfo)
		{
			XmlDocument xmdDoc = new XmlDocument();
			xmdDoc.LoadXml(CipherMethods.Decipher(btaLogonInfo));
			return xmdDoc.DocumentElement;
		}

		private List<Link> GetLinks(byte[] btaLogonInfo)
		{
			string strDitsni = ReadLogon(btaLogonInfo).GetAttribute("Ditsni");
			if (!mobjLinks.ContainsKey(strDitsni))
				mobjLinks[strDitsni] = new List<Link>();
			return mobjLinks[strDitsni];
		}

		private static bool IsFolder(List<Link> objLinks, int intLinkId)
		{
			return intLinkId == 0 || objLinks.Exists(l => l.LinkId == intLinkId && l.URL == "");
		}

		// True when intLinkId is intAncestorId or lies below it.
		private static bool IsWithin(List<Link> objLinks, int intLinkId, int intAncestorId)
		{
			while (intLinkId != 0)
			{
				if (intLinkId == intAncestorId)
					return true;
				intLinkId = objLinks.Find(l => l.LinkId == intLinkId).ParentId;
			}
			return false;
		}

		[OperationContract]
		public string GetToolbarData(byte[] btaLogonInfo)
		{
			XmlElement xmeLogon = ReadLogon(btaLogonInfo);
			string strCookie = xmeLogon.GetAttribute("LogonCookie");
			string strUserName = CipherMethods.Decipher(xmeLogon.GetAttribute("UserName"));

			HttpRequest objRequest = mobjHttp.HttpContext.Request;
			XmlDocument xmdDoc = new XmlDocument();
			xmdDoc.LoadXml(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Toolbar.xml")).Replace("{ServiceRoot}", objRequest.Scheme + "://" + objRequest.Host));
			XmlElement xmeReturn = xmdDoc.CreateElement("LogonReturn");
			xmeReturn.SetAttribute("LogonMessage", strCookie != "" ? "Inloggad" + (strUserName != "" ? " som " + strUserName : "") : "Inte inloggad");
			xmeReturn.SetAttribute("OnlineAccount", strUserName != "" ? "1" : "0");
			xmeReturn.SetAttribute("OnlineMember", strCookie != "" ? "1" : "0");
			xmdDoc.DocumentElement.PrependChild(xmeReturn);
			return CipherMethods.Cipher(xmdDoc.DocumentElement.OuterXml);
		}

		[OperationContract]
		public string GetBookmarkTree(byte[] btaLogonInfo)
		{
			lock (mobjLinks)
			{
				List<Link> objLinks = GetLinks(btaLogonInfo);
				XmlDocument xmdDoc = new XmlDocument();
				xmdDoc.AppendChild(xmdDoc.CreateElement("Bookmarks"));
				AddChildren(objLinks, xmdDoc.DocumentElement, 0);
				return xmdDoc.OuterXml;
			}
		}

		private static void AddChildren(List<Link> objLinks, XmlElement xmeParent, int intParentId)
		{
			foreach (Link objLink in objLinks.FindAll(l => l.ParentId == intParentId))
			{
				XmlElement xmeLink = xmeParent.OwnerDocument.CreateElement("Bookmark");
				xmeLink.SetAttribute("LinkId", objLink.LinkId.ToString());
				xmeLink.SetAttribute("Text", objLink.Text);
				xmeLink.SetAttribute("URL", objLink.URL);
				xmeParent.AppendChild(xmeLink);
				AddChildren(objLinks, xmeLink, objLink.LinkId);
			}
		}

		[OperationContract]
		public string AddBookmarkFolder(byte[] btaLogonInfo, int intParentId, string strName)
		{
			return AddBookmark(btaLogonInfo, intParentId, strName, "");
		}

		[OperationContract]
		public string AddBookmark(byte[] btaLogonInfo, int intParentId, string strName, string strURL)
		{
			lock (mobjLinks)
			{
				List<Link> objLinks = GetLinks(btaLogonInfo);
				if (string.IsNullOrEmpty(strName))
					return "Namnet saknas.";
				if (!IsFolder(objLinks, intParentId))
					return "Mappen finns inte.";
				Link objLink = new Link { LinkId = ++mintLastLinkId, ParentId = intParentId, Text = strName, URL = strURL ?? "" };
				objLinks.Add(objLink);
				return CipherMethods.Cipher("<Bookmark LinkId=\"" + objLink.LinkId + "\" />");
			}
		}

		[OperationContract]
		public bool ChangeBookmark(byte[] btaLogonInfo, int intLinkId, string strName, string strURL)
		{
			lock (mobjLinks)
			{
				Link objLink = GetLinks(btaLogonInfo).Find(l => l.LinkId == intLinkId);
				if (objLink == null || string.IsNullOrEmpty(strName) || (objLink.URL != "" && string.IsNullOrEmpty(strURL)))
					return false;
				objLink.Text = strName;
				if (objLink.URL != "")
					objLink.URL = strURL;
				return true;
			}
		}

		[OperationContract]
		public bool ChangeBookmarkName(byte[] btaLogonInfo, int intLinkId, string strName)
		{
			lock (mobjLinks)
			{
				Link objLink = GetLinks(btaLogonInfo).Find(l => l.LinkId == intLinkId);
				return objLink != null && ChangeBookmark(btaLogonInfo, intLinkId, strName, objLink.URL);
			}
		}

		[OperationContract]
		public void ChangeBookmarkParent(byte[] btaLogonInfo, int intLinkId, int intParentId)
		{
			lock (mobjLinks)
			{
				List<Link> objLinks = GetLinks(btaLogonInfo);
				Link objLink = objLinks.Find(l => l.LinkId == intLinkId);
				if (objLink == null || !IsFolder(objLinks, intParentId) || IsWithin(objLinks, intParentId, intLinkId))
					return;
				// The moved link goes last among its new siblings.
				objLinks.Remove(objLink);
				objLink.ParentId = intParentId;
				objLinks.Add(objLink);
			}
		}

		[OperationContract]
		public void RemoveBookmark(byte[] btaLogonInfo, int intLinkId)
		{
			lock (mobjLinks)
			{
				List<Link> objLinks = GetLinks(btaLogonInfo);
				List<Link> objRemoved = objLinks.FindAll(l => IsWithin(objLinks, l.LinkId, intLinkId));
				objLinks.RemoveAll(l => objRemoved.Contains(l));
			}
		}

		// The toolbar sends 2 as intSortType; every level of the tree is sorted by name.
		[OperationContract]
		public string SortBookmarksAlpha(byte[] btaLogonInfo, int intSortType)
		{
			lock (mobjLinks)
			{
				List<Link> objLinks = GetLinks(btaLogonInfo);
				List<Link> objSorted = objLinks.OrderBy(l => l.Text, StringComparer.CurrentCultureIgnoreCase).ToList();
				objLinks.Clear();
				objLinks.AddRange(objSorted);
				return "";
			}
		}

		[OperationContract]
		public string LinkMoveUp(byte[] btaLogonInfo, int intLinkId)
		{
			return Move(btaLogonInfo, intLinkId, -1);
		}

		[OperationContract]
		public string LinkMoveDown(byte[] btaLogonInfo, int intLinkId)
		{
			return Move(btaLogonInfo, intLinkId, 1);
		}

		// Swaps the link with its sibling before (-1) or after (1) it.
		private string Move(byte[] btaLogonInfo, int intLinkId, int intStep)
		{
			lock (mobjLinks)
			{
				List<Link> objLinks = GetLinks(btaLogonInfo);
				Link objLink = objLinks.Find(l => l.LinkId == intLinkId);
				if (objLink == null)
					return "Bokmärket finns inte.";
				List<Link> objSiblings = objLinks.FindAll(l => l.ParentId == objLink.ParentId);
				int intIndex = objSiblings.IndexOf(objLink) + intStep;
				if (intIndex < 0 || intIndex >= objSiblings.Count)
					return intStep < 0 ? "Bokmärket ligger redan först." : "Bokmärket ligger redan sist.";
				int intOther = objLinks.IndexOf(objSiblings[intIndex]);
				objLinks[objLinks.IndexOf(objLink)] = objSiblings[intIndex];
				objLinks[intOther] = objLink;
				return "";
			}
		}
	}
}
