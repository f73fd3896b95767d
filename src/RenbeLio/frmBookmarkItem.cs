/*
 * A dialog for one bookmark's name and address that calls the toolbar's web service directly.
 * Given a LinkId, it loads that bookmark's Text and URL from the service's bookmark tree when it
 * opens, and saves with ChangeBookmark. Without one, it starts empty, saves with AddBookmark at
 * the root and keeps the new LinkId. OK closes the dialog only after the service call succeeds.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RenbeLio
{
	/// <summary>
	/// Name and address of one bookmark: a new one at the root, or one to edit by its LinkId.
	/// </summary>
	public class frmBookmarkItem : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label lblURL;
		private System.Windows.Forms.TextBox txtURL;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		/// <summary>
		/// Supplies the service URL, the ciphered logon sent with each call, and the error message
		/// box.
		/// </summary>
		private ctrToolbar mobjToolbar;
		/// <summary>
		/// -1 until a new bookmark is saved.
		/// </summary>
		private int mintLinkId = -1;

		public frmBookmarkItem(ctrToolbar objToolbar)
		{
			InitializeComponent();
			this.mobjToolbar = objToolbar;
		}

		public frmBookmarkItem(ctrToolbar objToolbar, int intLinkId)
		{
			InitializeComponent();
			this.mobjToolbar = objToolbar;
			this.mintLinkId = intLinkId;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.lblURL = new System.Windows.Forms.Label();
			this.txtURL = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(8, 11);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(56, 16);
			this.lblName.TabIndex = 0;
			this.lblName.Text = "Namn:";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(68, 8);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(320, 20);
			this.txtName.TabIndex = 1;
			// 
			// lblURL
			// 
			this.lblURL.Location = new System.Drawing.Point(8, 39);
			this.lblURL.Name = "lblURL";
			this.lblURL.Size = new System.Drawing.Size(56, 16);
			this.lblURL.TabIndex = 2;
			this.lblURL.Text = "Adress:";
			// 
			// txtURL
			// 
			this.txtURL.Location = new System.Drawing.Point(68, 36);
			this.txtURL.Name = "txtURL";
			this.txtURL.Size = new System.Drawing.Size(320, 20);
			this.txtURL.TabIndex = 3;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(192, 68);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(96, 23);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(292, 68);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(96, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Avbryt";
			// 
			// frmBookmarkItem
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(396, 99);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnCancel,
																		  this.btnOK,
																		  this.txtURL,
																		  this.lblURL,
																		  this.txtName,
																		  this.lblName});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmBookmarkItem";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Bokmärke";
			this.Load += new System.EventHandler(this.frmBookmarkItem_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// An existing bookmark is read from the service's bookmark tree.
		/// </summary>
		private void frmBookmarkItem_Load(object sender, System.EventArgs e)
		{
			// -1 marks a new bookmark, so there is nothing to load.
			if(mintLinkId == -1)
				return;
			try
			{
				localhost5.Toolbar objBookmark = new localhost5.Toolbar();
				objBookmark.Url = mobjToolbar.URLToolbarData;

				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				doc.LoadXml(objBookmark.GetBookmarkTree(mobjToolbar.LogonInfo.ByteDataCipher));
				System.Xml.XmlElement objElm = (System.Xml.XmlElement)doc.SelectSingleNode("//*[@LinkId='" + mintLinkId.ToString() + "']");
				this.txtName.Text = objElm.GetAttribute("Text");
				this.txtURL.Text = objElm.GetAttribute("URL");
			}
			catch(Exception ex)
			{
				mobjToolbar.ShowException(ex);
			}
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// An empty name or address is refused, and the dialog stays open.
				if(this.txtName.Text.Trim() == "" || this.txtURL.Text.Trim() == "")
				{
					MessageBox.Show(this, "Ange både namn och adress.", "Bokmärke", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				localhost5.Toolbar objBookmark = new localhost5.Toolbar();
				objBookmark.Url = mobjToolbar.URLToolbarData;

				// A new bookmark always goes under parent 0. GetLinkId throws with the service's
				// text when the reply is not XML, so mintLinkId stays -1 on failure.
				if(mintLinkId == -1)
					mintLinkId = ctrToolbar.GetLinkId(objBookmark.AddBookmark(mobjToolbar.LogonInfo.ByteDataCipher, 0, this.txtName.Text, this.txtURL.Text));
				else if(!objBookmark.ChangeBookmark(mobjToolbar.LogonInfo.ByteDataCipher, mintLinkId, this.txtName.Text, this.txtURL.Text))
				{
					MessageBox.Show(this, "Bokmärket kunde inte ändras.", "Bokmärke", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				this.DialogResult = DialogResult.OK;
			}
			catch(Exception ex)
			{
				mobjToolbar.ShowException(ex);
			}
		}

		public int LinkId
		{
			get { return mintLinkId; }
		}
	}
}
