// Stand-in for the web browser that hosts the toolbar, which can't run here. It shows the real
// toolbar and lists each navigation that the toolbar asks for; a popup opens a window of its size.
// Usage: mono ToolbarHost.exe SERVICE_URL [FAVORITES_FOLDER]
using System;
using System.Drawing;
using System.Windows.Forms;
using RenbeLio;

namespace ToolbarHost
{
	public class frmHost : System.Windows.Forms.Form
	{
		private ctrToolbar ctrToolbar;
		private ListBox lstNavigations;

		public frmHost(string strURLToolbarData, string strFavoritesFolder)
		{
			this.lstNavigations = new ListBox();
			this.lstNavigations.Dock = DockStyle.Fill;
			this.ctrToolbar = new ctrToolbar();
			this.ctrToolbar.Dock = DockStyle.Top;
			this.ctrToolbar.URLToolbarData = strURLToolbarData;
			if(strFavoritesFolder != null)
				this.ctrToolbar.FavoritesFolder = strFavoritesFolder;
			this.ctrToolbar.Navigate += this.ctrToolbar_Navigate;
			this.Controls.Add(this.lstNavigations);
			this.Controls.Add(this.ctrToolbar);
			this.ClientSize = new Size(640, 400);
			this.Text = "Webbläsare (ersättare)";
		}

		private void ctrToolbar_Navigate(object sender, string strURL, string strPostData, PopupInfo objPopupInfo)
		{
			this.lstNavigations.Items.Add(strURL + (strPostData != "" ? "  [POST " + strPostData + "]" : ""));
			if(objPopupInfo != null)
			{
				Form frmPopup = new Form();
				frmPopup.Text = strURL;
				frmPopup.ClientSize = new Size(objPopupInfo.Width, objPopupInfo.Height);
				if(!objPopupInfo.Resizable)
				{
					frmPopup.FormBorderStyle = FormBorderStyle.FixedSingle;
					frmPopup.MaximizeBox = false;
				}
				frmPopup.AutoScroll = objPopupInfo.Scrollbars;
				Label lblURL = new Label();
				lblURL.AutoSize = true;
				lblURL.Text = strURL;
				frmPopup.Controls.Add(lblURL);
				frmPopup.Show(this);
			}
		}

		[STAThread]
		static void Main(string[] args)
		{
			Application.Run(new frmHost(args[0], args.Length > 1 ? args[1] : null));
		}
	}
}
