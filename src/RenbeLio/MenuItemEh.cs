/*
 * Defines menu items that carry navigation, popup, logon and command settings, a parser for popup
 * window feature strings, and an RSS reader that fills menu items from a feed. An RSSDocument
 * built from a configuration element and a menu item starts a low-priority background thread. That
 * thread downloads the feed, builds the new text or sub-items off the UI thread, and hands each
 * menu change to the toolbar's thread through BeginInvoke. The URL constructor loads
 * synchronously, and that thread uses it to read titles and links.
 */
namespace RenbeLio
{
	using System;
	using System.Windows.Forms;
	using System.Xml;

	using TalvaLia;


	public class MenuItemEh:  System.Windows.Forms.MenuItem
	{
		public object GetParentObject()
		{
			return mobjParentObject;
		}
		string mstrSpecialFunction = "";
		private object mobjParentObject;
		private string mstrId;
		private string mstrNavigateURL;
		private PopupInfo mobjPopupInfo;
		private string mstrToolTip = "";
		private int mintCacheTime = -1;
		private System.Xml.XmlNode mobjXmlNode;
		private string mstrUserNameTitle = "";
		private string mstrLogonDialogTitle = "";
		private bool mblnUseLogonDialog = false;
		private bool mblnAllowLogonCache = true;
		private string mstrSubSelectText = "";
		private string mstrPostData = "";
		private int mintWidth = 100;
		private System.Xml.XmlElement mxmeSubTree = null;
		private string mstrCommand = "";

		public MenuItemEh(string strId, string strText, string strSubSelectText, string strNavigateURL, PopupInfo objPopupInfo, string strSpecialFunction, string strToolTip, System.Xml.XmlNode objXmlNode, object objParentObject) : base()
		{
			this.Text = strText;
			this.mstrSubSelectText = strSubSelectText;
			this.mstrId = strId;
			this.mstrToolTip = strToolTip;
			this.mobjParentObject = objParentObject;
			this.mstrNavigateURL = strNavigateURL;
			this.mobjPopupInfo = objPopupInfo;
			this.mstrSpecialFunction = strSpecialFunction;
			this.mobjXmlNode = objXmlNode;
		}

		/// <summary>
		/// Same as the first constructor but without popup settings or a special function, which
		/// stays empty.
		/// </summary>
		public MenuItemEh(string strId, string strText, string strSubSelectText, string strNavigateURL, string strToolTip, System.Xml.XmlNode objXmlNode, object objParentObject) : base()
		{
			this.Text = strText;
			this.mstrSubSelectText = strSubSelectText;
			this.mstrId = strId;
			this.mstrToolTip = strToolTip;
			this.mobjParentObject = objParentObject;
			this.mstrNavigateURL = strNavigateURL;
			this.mobjPopupInfo = null;
			this.mobjXmlNode = objXmlNode;
		}


		/// <summary>
		/// Falls back to the menu text when no separate text was given, so Text "News" with empty
		/// sub-select text yields "News".
		/// </summary>
		public string SubSelectText
		{
			get
			{
				if(mstrSubSelectText == "") return this.Text;
				else return mstrSubSelectText;
			}
		}

		public int Width
		{
			get
			{
				return mintWidth;
			}
			set
			{
				mintWidth = value;
			}
		}

		public string NavigateURL
		{
			get
			{
				return mstrNavigateURL;
			}
			set
			{
				mstrNavigateURL = value;
			}
		}

		public string PostData
		{
			get
			{
				return mstrPostData;
			}
			set
			{
				mstrPostData = value;
			}
		}

		public PopupInfo PopupInfo
		{
			get
			{
				return mobjPopupInfo;
			}
		}

		/// <summary>
		/// A non-empty Command overrides the stored special function: with Command "x" this returns
		/// "Command" whatever the constructor received.
		/// </summary>
		public string SpecialFunction
		{
			get
			{
				if(mstrCommand != "") return "Command";
				else return mstrSpecialFunction;
			}
		}

		public string ToolTip
		{
			get
			{
				return mstrToolTip;
			}
		}

		public System.Xml.XmlNode XmlNode
		{
			get
			{
				return mobjXmlNode;
			}
		}

		public string Id
		{
			get
			{
				return mstrId;
			}
		}

		public int CacheTime
		{
			get
			{
				return mintCacheTime;
			}
			set
			{
				mintCacheTime = value;
			}
		}

		public string UserNameTitle
		{
			get
			{
				return mstrUserNameTitle;
			}
			set
			{
				mstrUserNameTitle = value;
			}
		}

		public string LogonDialogTitle
		{
			get
			{
				return mstrLogonDialogTitle;
			}
			set
			{
				mstrLogonDialogTitle = value;
			}
		}

		public bool UseLogonDialog
		{
			get
			{
				return mblnUseLogonDialog;
			}
			set
			{
				mblnUseLogonDialog = value;
			}
		}

		public bool AllowLogonCache
		{
			get
			{
				return mblnAllowLogonCache;
			}
			set
			{
				mblnAllowLogonCache = value;
			}
		}

		public System.Xml.XmlElement SubTree
		{
			get
			{
				return mxmeSubTree;
			}
			set
			{
				mxmeSubTree = value;
			}
		}
		
		public string Command
		{
			get
			{
				return mstrCommand;
			}
			set
			{
				mstrCommand = value;
			}
		}
	}





	public class PopupInfo
	{
		private int mintWidth;
		private int mintHeight;
		private bool mblnScrollbars;
		private bool mblnResizable;
		
		/// <summary>
		/// Parses comma-separated name=value pairs such as "width=400,height=300,scrollbars=no",
		/// which gives 400, 300, no scrollbars and, since resizable is absent, not resizable.
		/// Entries without '=' and unknown names are ignored. Names are matched case-insensitively
		/// but not trimmed, so " height=300" is ignored. A non-numeric width or height makes
		/// int.Parse throw.
		/// </summary>
		public PopupInfo(string strPopupInfoData)
		{
			string[] strArray_PopupFeatures = strPopupInfoData.Split(',');
			for(int i=0;i<strArray_PopupFeatures.Length;i++)
			{
				int intPos = strArray_PopupFeatures[i].IndexOf("=");
				if(intPos != -1)
				{

					string strName = strArray_PopupFeatures[i].Substring(0,intPos);
					string strValue = strArray_PopupFeatures[i].Substring(intPos+1);
					switch(strName.ToLower())
					{
						case "width":
							mintWidth = int.Parse(strValue);
							break;
						case "height":
							mintHeight = int.Parse(strValue);
							break;
						case "scrollbars":
							// Any value other than no, including yes or 1, turns the feature on;
							// an absent entry leaves it false.
							if(strValue.ToLower()=="no") mblnScrollbars = false;
							else mblnScrollbars = true;
							break;
						case "resizable":
							if(strValue.ToLower()=="no") mblnResizable = false;
							else mblnResizable = true;
							break;
					}
				}
			}
		}
	
		public int Width
		{
			get{return mintWidth;}
		}
		public int Height
		{
			get{return mintHeight;}
		}
		public bool Scrollbars
		{
			get{return mblnScrollbars;}
		}
		public bool Resizable
		{
			get{return mblnResizable;}
		}

	}



	public class RSSDocument
	{
		private string mstrURL;
		private string mstrDocumentVersion = "";
		private System.Xml.XmlDocument mobjDoc;
		
		private MenuItemEh mmnuMenuItem;
		System.Xml.XmlElement xmeData;
		private ctrToolbar mobjParent;
		private tpcButton mbtn;

		/// <summary>
		/// Returns before the feed is fetched; the thread reports results or errors to the menu
		/// item later.
		/// </summary>
		public RSSDocument(System.Xml.XmlElement objElement, MenuItemEh itm, ctrToolbar objParent, tpcButton btn)
		{
			this.mmnuMenuItem = itm;
			this.xmeData = objElement;
			this.mobjParent = objParent;
			this.mbtn = btn;

			System.Threading.Thread objThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.StartFetch));
			objThread.Priority = System.Threading.ThreadPriority.Lowest;
			objThread.Start();
		}

		/// <summary>
		/// Runs on the background thread. URL and DisplayCount come from the configuration element.
		/// A missing attribute, a bad number or a failed download throws and ends in the catch,
		/// where the message becomes the menu text. DisplayCount 1 shows one item in the menu item
		/// itself, a count above 1 builds sub-items, and 0 or less changes nothing.
		/// </summary>
		private void StartFetch()
		{
			try
			{
				mstrURL = xmeData.Attributes.GetNamedItem("URL").Value;
				this.Load();
				int intDisplayCount = int.Parse(xmeData.Attributes.GetNamedItem("DisplayCount").Value);
				if(intDisplayCount==1)
				{
					RSSDocument objDoc = new RSSDocument(mstrURL);
					// Example: channel "News" and first item "Rain" give "News: Rain".
					string strItemTitle = objDoc.ChannelTitle + ": " + FormatRSSText(objDoc.GetItemTitle(0));
					string strItemURL = objDoc.GetItemURL(0);
					// Menu items belong to the UI thread, so the changes are handed to the toolbar's
					// thread.
					mobjParent.BeginInvoke((MethodInvoker)delegate
					{
						this.mmnuMenuItem.NavigateURL = strItemURL;
						this.mmnuMenuItem.Text  = strItemTitle;
						this.mmnuMenuItem.Enabled = true;
					});
				}
				else if(intDisplayCount>1)
				{
					RSSDocument objDoc = new RSSDocument(mstrURL);
					// Clamps to the number of items, so DisplayCount 10 on a feed with 4 items
					// builds 4 sub-items.
					intDisplayCount = Math.Min(intDisplayCount, objDoc.mobjDoc.GetElementsByTagName("item").Count);
					string strChannelTitle = objDoc.ChannelTitle;
					mobjParent.BeginInvoke((MethodInvoker)delegate { this.mmnuMenuItem.Text  = strChannelTitle; });
					System.Windows.Forms.MenuItem[] objMenuItemArray = new System.Windows.Forms.MenuItem[intDisplayCount];
					for(int i=0;i<intDisplayCount;i++)
					{
						string strItemTitle = FormatRSSText(objDoc.GetItemTitle(i));
						string strItemURL = objDoc.GetItemURL(i);
						// Sub-item ids append the index to the parent id, so parent "r" gives
						// "r0", "r1" and so on; each click goes to the toolbar's shared menu
						// handler.
						MenuItemEh subMenu = new MenuItemEh(this.mmnuMenuItem.Id+i.ToString(),strItemTitle,"",strItemURL,null,"","",null,null);
						objMenuItemArray[i] = subMenu;
						subMenu.Click += new System.EventHandler(mobjParent.mnu_Click);
					}
					while(mbtn.IsMenuVisible) System.Threading.Thread.Sleep(250);
					System.Threading.Thread.Sleep(100);
					mobjParent.BeginInvoke((MethodInvoker)delegate
					{
						this.mmnuMenuItem.MenuItems.AddRange(objMenuItemArray);
						this.mmnuMenuItem.Enabled = true;
					});
				}
			}
			catch(System.Exception e)
			{
				// A toolbar that is already gone has no thread to hand the message to.
				if(mobjParent.IsHandleCreated)
					mobjParent.BeginInvoke((MethodInvoker)delegate { this.mmnuMenuItem.Text = e.Message; });
			}
		}

		private string FormatRSSText(string strText)
		{
			// Removes line breaks and literal &nbsp; text so a title fits on one menu line.
			strText = strText.Replace("\n","");
			strText = strText.Replace("&nbsp;","");
			return strText;
		}
		public RSSDocument(string strURL)
		{
			this.mstrURL = strURL;
			this.Load();
		}

		private void Load()
		{
			// Downloads the whole feed into memory and parses it. The document must contain
			// exactly one rss element or this throws. The version attribute is optional and is
			// stored as empty when absent.
			System.Net.WebClient objWebClient = new System.Net.WebClient();
			byte[] byteArray = objWebClient.DownloadData(this.URL);
			// Feeds are read as UTF-8 unless a byte order mark says otherwise.
			System.IO.StreamReader objReader = new System.IO.StreamReader(new System.IO.MemoryStream(byteArray), System.Text.Encoding.UTF8);
			string strContent = objReader.ReadToEnd();
			
			mobjDoc = new System.Xml.XmlDocument();
			// A null resolver keeps the parser from fetching external DTDs or entities named in
			// the feed.
			mobjDoc.XmlResolver = null;
			mobjDoc.LoadXml(strContent);
			
			System.Xml.XmlNodeList objXmlNodeList_RSS = mobjDoc.GetElementsByTagName("rss");
			if(objXmlNodeList_RSS.Count!=1)
				throw(new System.Exception("Can only handle exactly one rss element per document! (URL=" + this.URL + ", Count=" + objXmlNodeList_RSS.Count.ToString() + ")"));
			
			System.Xml.XmlElement objXmlElement_RSS = (System.Xml.XmlElement)objXmlNodeList_RSS[0];
			
			if(objXmlElement_RSS.Attributes.GetNamedItem("version")==null)
				this.mstrDocumentVersion = "";
			else 
				this.mstrDocumentVersion = objXmlElement_RSS.Attributes.GetNamedItem("version").Value;


		}

		/// <summary>
		/// Uses the first channel element and the first title found anywhere under it in document
		/// order; if either is missing, it returns a fixed fallback text.
		/// </summary>
		public string ChannelTitle
		{
			get
			{
				System.Xml.XmlNodeList objXmlNodeList_Channel = mobjDoc.GetElementsByTagName("channel");
				if(objXmlNodeList_Channel.Count==0)
					return "Unknown title for channel";
				
				System.Xml.XmlElement objXmlElement_Channel = (System.Xml.XmlElement)objXmlNodeList_Channel[0];
		
				objXmlNodeList_Channel = objXmlElement_Channel.GetElementsByTagName("title");
				if(objXmlNodeList_Channel.Count==0) 
					return "Unknown title for channel";
				return objXmlNodeList_Channel[0].InnerText;
			}
		}
		/// <summary>
		/// An index outside the item list gives an empty string; an item without a title gives a
		/// fixed fallback text.
		/// </summary>
		public string GetItemTitle(int intIndex)
		{
			System.Xml.XmlNodeList objXmlNodeList_Item = mobjDoc.GetElementsByTagName("item");
			if(intIndex>=objXmlNodeList_Item.Count || intIndex<0) return "";
			System.Xml.XmlElement objXmlElement_Item = (System.Xml.XmlElement)objXmlNodeList_Item[intIndex];
			objXmlNodeList_Item = objXmlElement_Item.GetElementsByTagName("title");
			if(objXmlNodeList_Item.Count==0) return "Okänd titel";
			return objXmlNodeList_Item[0].InnerText;
		}

		/// <summary>
		/// Out-of-range indexes and items without a link both give an empty string.
		/// </summary>
		public string GetItemURL(int intIndex)
		{
			System.Xml.XmlNodeList objXmlNodeList_Item = mobjDoc.GetElementsByTagName("item");
			if(intIndex>=objXmlNodeList_Item.Count || intIndex<0) return "";
			System.Xml.XmlElement objXmlElement_Item = (System.Xml.XmlElement)objXmlNodeList_Item[intIndex];
			objXmlNodeList_Item = objXmlElement_Item.GetElementsByTagName("link");
			if(objXmlNodeList_Item.Count==0) return "";
			return objXmlNodeList_Item[0].InnerText;
		}

		public string URL
		{
			get{return mstrURL;}
		}
	}
}
