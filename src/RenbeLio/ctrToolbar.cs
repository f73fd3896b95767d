namespace RenbeLio
{
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml;

	using TalvaLia;


	/// <summary>
	/// Asks the host browser to go to strURL, with strPostData, in a popup window where
	/// objPopupInfo is set.
	/// </summary>
	public delegate void NavigateEventHandler(object sender, string strURL, string strPostData, PopupInfo objPopupInfo);

	/// <summary>
	/// The toolbar control that the browser hosts. Its buttons and menus come from the web
	/// service at URLToolbarData.
	/// </summary>
	public class ctrToolbar : System.Windows.Forms.UserControl
	{
		public event NavigateEventHandler Navigate;

		private string mstrURLToolbarData = "";
		private string mstrFavoritesFolder = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
		private bool mblnDebugMode = false;
		private LogonInfo2 mobjLogonInfo;
		private ArrayList marrExecuteInfo = new ArrayList();

		public ctrToolbar()
		{
			this.Name = "ctrToolbar";
			this.Height = 24;
			this.Load += new System.EventHandler(this.ctrToolbar_Load);

			string strCacheFileName = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenbeLio"), "LogonInfo.xml");
			mobjLogonInfo = new LogonInfo2(this, this.GetType().Assembly.GetName().Version.ToString(), strCacheFileName);
		}

		//
		// Computer information for LogonInfo2
		//
		public static string OperatingSystemName
		{
			get { return Environment.OSVersion.VersionString; }
		}
		public static string ServicePack
		{
			get { return Environment.OSVersion.ServicePack; }
		}
		public static string ScreenResolution
		{
			get { return Screen.PrimaryScreen.Bounds.Width.ToString() + "x" + Screen.PrimaryScreen.Bounds.Height.ToString(); }
		}

		//
		// Files
		//
		public static string Read(string strFileName)
		{
			if(!File.Exists(strFileName))
				return "";
			return File.ReadAllText(strFileName);
		}

		public static void Write(string strFileName, string strText)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(strFileName));
			File.WriteAllText(strFileName, strText);
		}

		private void ctrToolbar_Load(object sender, System.EventArgs e)
		{
			LoadFromWs();
		}

		/// <summary>
		/// Rebuilds the toolbar from the service's definition: one tpcButton per Button element,
		/// with a drop-down menu of its Item and RSS elements.
		/// </summary>
		public void LoadFromWs()
		{
			try
			{
				localhost5.Toolbar objToolbar = new localhost5.Toolbar();
				objToolbar.Url = mstrURLToolbarData;

				XmlDocument xmdDoc = new XmlDocument();
				xmdDoc.XmlResolver = null;
				xmdDoc.LoadXml(CipherMethods.Decipher(objToolbar.GetToolbarData(mobjLogonInfo.ByteDataCipher)));
				mobjLogonInfo.UpdateLogonReturn(xmdDoc.GetElementsByTagName("LogonReturn"));

				this.SuspendLayout();
				while(this.Controls.Count > 0)
					this.Controls[0].Dispose();
				foreach(XmlElement xmeButton in xmdDoc.GetElementsByTagName("Button"))
				{
					tpcButton btn = CreateButton(xmeButton);
					this.Controls.Add(btn);
					// Docking goes from the back, so the newest button is brought to the front to
					// stand to the right of the others.
					btn.BringToFront();
				}
				this.ResumeLayout();
			}
			catch(Exception e)
			{
				ShowException(e);
			}
		}

		private tpcButton CreateButton(XmlElement xmeButton)
		{
			tpcButton btn = new tpcButton();
			btn.Caption = xmeButton.GetAttribute("Caption");
			btn.ToolTip = xmeButton.GetAttribute("ToolTip");
			btn.SetColorMode(xmeButton.GetAttribute("ColorMode"));
			btn.HasTextBox = xmeButton.GetAttribute("TextBox") == "1";
			btn.Rounded = true;
			btn.AutoSize = true;
			btn.Dock = DockStyle.Left;
			btn.Tag = xmeButton.GetAttribute("URL");
			btn.Click += new System.EventHandler(this.btn_Click);

			XmlNodeList objItems = xmeButton.SelectNodes("Item|RSS");
			if(objItems.Count > 0)
			{
				ContextMenu mnuDropDown = new ContextMenu();
				foreach(XmlElement xmeItem in objItems)
				{
					MenuItemEh mnu;
					if(xmeItem.Name == "RSS")
					{
						mnu = new MenuItemEh(xmeItem.GetAttribute("Id"), "Hämtar nyheter...", "", "", null, "", "", xmeItem, btn);
						mnu.Enabled = false;
						new RSSDocument(xmeItem, mnu, this, btn);
					}
					else
					{
						PopupInfo objPopupInfo = null;
						if(xmeItem.GetAttribute("PopupFeatures") != "")
							objPopupInfo = new PopupInfo(xmeItem.GetAttribute("PopupFeatures"));
						mnu = new MenuItemEh(xmeItem.GetAttribute("Id"), xmeItem.GetAttribute("Text"), xmeItem.GetAttribute("SubSelectText"), xmeItem.GetAttribute("URL"), objPopupInfo, xmeItem.GetAttribute("SpecialFunction"), xmeItem.GetAttribute("ToolTip"), xmeItem, btn);
						mnu.Command = xmeItem.GetAttribute("Command");
						mnu.PostData = xmeItem.GetAttribute("PostData");
					}
					mnu.Click += new System.EventHandler(this.mnu_Click);
					mnuDropDown.MenuItems.Add(mnu);
				}
				btn.DropDownMenu = mnuDropDown;
			}
			return btn;
		}

		/// <summary>
		/// A click on a button's caption, or Enter in its text box, goes to the button's URL with
		/// the typed text.
		/// </summary>
		private void btn_Click(object sender, System.EventArgs e)
		{
			tpcButton btn = (tpcButton)sender;
			if((string)btn.Tag != "")
				OnNavigate((string)btn.Tag + Uri.EscapeDataString(btn.Data), "", null);
		}

		public void mnu_Click(object sender, System.EventArgs e)
		{
			try
			{
				MenuItemEh mnu = (MenuItemEh)sender;
				if(mnu.SpecialFunction == "Command")
				{
					Process.Start(mnu.Command);
					marrExecuteInfo.Add(new ExecuteInfo(mnu.Command));
				}
				else if(mnu.SpecialFunction == "Bookmarks")
				{
					frmBookmark frmBookmarks = new frmBookmark(this);
					frmBookmarks.ShowDialog(this);
				}
				else
					OnNavigate(mnu.NavigateURL, mnu.PostData, mnu.PopupInfo);
			}
			catch(Exception ex)
			{
				ShowException(ex);
			}
		}

		private void OnNavigate(string strURL, string strPostData, PopupInfo objPopupInfo)
		{
			if(Navigate != null)
				Navigate(this, strURL, strPostData, objPopupInfo);
		}

		/// <summary>
		/// Each sub-folder of the favourites folder becomes a bookmark folder and each .url file a
		/// bookmark, on the service.
		/// </summary>
		public void ImportFavorites(Form frmOwner)
		{
			if(!Directory.Exists(mstrFavoritesFolder))
			{
				MessageBox.Show(frmOwner, "Hittade ingen mapp med favoriter (" + mstrFavoritesFolder + ").", "Importera favoriter", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			localhost5.Toolbar objBookmark = new localhost5.Toolbar();
			objBookmark.Url = mstrURLToolbarData;
			ImportFolder(objBookmark, mstrFavoritesFolder, 0);
		}

		private void ImportFolder(localhost5.Toolbar objBookmark, string strFolder, int intParentId)
		{
			foreach(string strFile in Directory.GetFiles(strFolder, "*.url"))
			{
				foreach(string strLine in File.ReadAllLines(strFile))
				{
					if(strLine.StartsWith("URL="))
					{
						GetLinkId(objBookmark.AddBookmark(mobjLogonInfo.ByteDataCipher, intParentId, Path.GetFileNameWithoutExtension(strFile), strLine.Substring(4)));
						break;
					}
				}
			}
			foreach(string strSubFolder in Directory.GetDirectories(strFolder))
				ImportFolder(objBookmark, strSubFolder, GetLinkId(objBookmark.AddBookmarkFolder(mobjLogonInfo.ByteDataCipher, intParentId, Path.GetFileName(strSubFolder))));
		}

		/// <summary>
		/// The service answers an added bookmark or folder with ciphered XML whose first node has
		/// its LinkId; any other answer is its message.
		/// </summary>
		internal static int GetLinkId(string strReply)
		{
			strReply = CipherMethods.Decipher(strReply);
			XmlDocument xmdDoc = new XmlDocument();
			try
			{
				xmdDoc.LoadXml(strReply);
			}
			catch(XmlException)
			{
				throw new Exception(strReply);
			}
			return int.Parse(xmdDoc.FirstChild.Attributes.GetNamedItem("LinkId").Value);
		}

		public void ShowException(Exception e)
		{
			MessageBox.Show(e.Message, "Fel", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		//
		// Public Properties
		//
		public string URLToolbarData
		{
			get { return mstrURLToolbarData; }
			set { mstrURLToolbarData = value; }
		}

		public string FavoritesFolder
		{
			get { return mstrFavoritesFolder; }
			set { mstrFavoritesFolder = value; }
		}

		public bool DebugMode
		{
			get { return mblnDebugMode; }
			set { mblnDebugMode = value; }
		}

		public LogonInfo2 LogonInfo
		{
			get { return mobjLogonInfo; }
		}

		public ArrayList ExecuteInfoList
		{
			get { return marrExecuteInfo; }
		}
	}
}
