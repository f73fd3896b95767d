/*
 * Shows the user's bookmarks and folders as a tree, built from XML that a web service returns, and
 * lets the user add, rename, remove, reorder, sort, import and drag bookmarks between folders.
 * Every action calls the service first and then rebuilds the whole tree through UpdateWindow,
 * passing the LinkId to select afterwards, so the tree always mirrors the server and is never
 * edited locally. Each tree node keeps its XML element in Tag, and handlers read its LinkId and
 * URL attributes from there. Dragging works through shared state: MouseDown records DragItem,
 * DragOver keeps Collector and CollectorId up to date, and DragDrop sends the move to the service.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RenbeLio
{
	/// <summary>
	/// Summary description for frmBookmark.
	/// </summary>
	public class frmBookmark : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.TreeView trwTree;
		private System.Windows.Forms.Button btnNewFolder;
		private System.Windows.Forms.Button btnRemove;
		private System.Windows.Forms.ImageList imlImage;
		private System.Windows.Forms.Button btnChangeName;
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblItem;
        private System.Windows.Forms.Label lblCollector;
        private System.Windows.Forms.Label lblArrow;
        private System.Windows.Forms.Button btnMoveUp;
        private System.Windows.Forms.Button btnMoveDown;
        private System.Windows.Forms.Button btnSortAlpha;
		/// <summary>
		/// Supplies the service URL, logon data, debug flag, favorites import and exception display
		/// that every handler here relies on.
		/// </summary>
		private ctrToolbar mobjToolbar;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnNewBookmark;
        /// <summary>
        /// Node under the mouse when the button went down. It is set through DragItem so the debug
        /// label follows it, and it is cleared on mouse up and after a drop.
        /// </summary>
        private System.Windows.Forms.TreeNode mobjDragItem = null;
        /// <summary>
        /// Node under the cursor at the last DragOver. It is null over empty tree space, and a drop
        /// then does nothing.
        /// </summary>
        private System.Windows.Forms.TreeNode mnodCollector = null;
        /// <summary>
        /// LinkId of the folder a drop would move into: 0 means the root and -1 means there is no
        /// target.
        /// </summary>
        private int mintCollectorId = -1;
		/// <summary>
		/// LinkId to select on the first fill. UpdateWindow resets it to -1 in its finally block,
		/// and only the Load handler reads it.
		/// </summary>
		private int mintSelectLinkId = -1;

        /// <summary>
        /// Opens with nothing selected, because mintSelectLinkId keeps its -1 default.
        /// </summary>
        public frmBookmark(ctrToolbar objToolbar)
		{
			InitializeComponent();
			this.mobjToolbar = objToolbar;
		}

		/// <summary>
		/// The node whose LinkId equals intSelectLinkId is selected and scrolled into view when the
		/// form loads.
		/// </summary>
		public frmBookmark(ctrToolbar objToolbar, int intSelectLinkId)
		{
			InitializeComponent();
			this.mobjToolbar = objToolbar;
			this.mintSelectLinkId = intSelectLinkId;
		}

		/// <summary>
		/// Disposing components also disposes the image list, because imlImage is created with that
		/// container.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmBookmark));
			this.btnClose = new System.Windows.Forms.Button();
			this.trwTree = new System.Windows.Forms.TreeView();
			this.imlImage = new System.Windows.Forms.ImageList(this.components);
			this.btnNewFolder = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnChangeName = new System.Windows.Forms.Button();
			this.lblItem = new System.Windows.Forms.Label();
			this.lblCollector = new System.Windows.Forms.Label();
			this.lblArrow = new System.Windows.Forms.Label();
			this.btnMoveUp = new System.Windows.Forms.Button();
			this.btnMoveDown = new System.Windows.Forms.Button();
			this.btnSortAlpha = new System.Windows.Forms.Button();
			this.btnImport = new System.Windows.Forms.Button();
			this.btnNewBookmark = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(428, 412);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(96, 23);
			this.btnClose.TabIndex = 9;
			this.btnClose.Text = "Spara";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// trwTree
			// 
			this.trwTree.AllowDrop = true;
			this.trwTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.trwTree.HideSelection = false;
			this.trwTree.ImageList = this.imlImage;
			this.trwTree.LabelEdit = true;
			this.trwTree.Location = new System.Drawing.Point(8, 8);
			this.trwTree.Name = "trwTree";
			this.trwTree.SelectedImageIndex = 1;
			this.trwTree.Size = new System.Drawing.Size(416, 400);
			this.trwTree.TabIndex = 0;
			this.trwTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.trwTree_MouseDown);
			this.trwTree.Click += new System.EventHandler(this.trwTree_Click);
			this.trwTree.MouseUp += new System.Windows.Forms.MouseEventHandler(this.trwTree_MouseUp);
			this.trwTree.DragOver += new System.Windows.Forms.DragEventHandler(this.trwTree_DragOver);
			this.trwTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.trwTree_AfterSelect);
			this.trwTree.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.trwTree_AfterLabelEdit);
			this.trwTree.DragEnter += new System.Windows.Forms.DragEventHandler(this.trwTree_DragEnter);
			this.trwTree.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.trwTree_ItemDrag);
			this.trwTree.DragLeave += new System.EventHandler(this.trwTree_DragLeave);
			this.trwTree.DragDrop += new System.Windows.Forms.DragEventHandler(this.trwTree_DragDrop);
			// 
			// imlImage
			// 
			this.imlImage.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imlImage.ImageSize = new System.Drawing.Size(16, 16);
			this.imlImage.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlImage.ImageStream")));
			this.imlImage.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// btnNewFolder
			// 
			this.btnNewFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnNewFolder.Location = new System.Drawing.Point(428, 36);
			this.btnNewFolder.Name = "btnNewFolder";
			this.btnNewFolder.Size = new System.Drawing.Size(96, 23);
			this.btnNewFolder.TabIndex = 2;
			this.btnNewFolder.Text = "Ny mapp";
			this.btnNewFolder.Click += new System.EventHandler(this.btnNewFolder_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRemove.Enabled = false;
			this.btnRemove.Location = new System.Drawing.Point(428, 92);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(96, 23);
			this.btnRemove.TabIndex = 4;
			this.btnRemove.Text = "Ta bort";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// btnChangeName
			// 
			this.btnChangeName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnChangeName.Enabled = false;
			this.btnChangeName.Location = new System.Drawing.Point(428, 64);
			this.btnChangeName.Name = "btnChangeName";
			this.btnChangeName.Size = new System.Drawing.Size(96, 23);
			this.btnChangeName.TabIndex = 3;
			this.btnChangeName.Text = "Ändra";
			this.btnChangeName.Click += new System.EventHandler(this.btnChangeName_Click);
			// 
			// lblItem
			// 
			this.lblItem.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblItem.Location = new System.Drawing.Point(4, 418);
			this.lblItem.Name = "lblItem";
			this.lblItem.Size = new System.Drawing.Size(124, 16);
			this.lblItem.TabIndex = 5;
			this.lblItem.Visible = false;
			// 
			// lblCollector
			// 
			this.lblCollector.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblCollector.Location = new System.Drawing.Point(152, 418);
			this.lblCollector.Name = "lblCollector";
			this.lblCollector.Size = new System.Drawing.Size(124, 16);
			this.lblCollector.TabIndex = 6;
			this.lblCollector.Visible = false;
			// 
			// lblArrow
			// 
			this.lblArrow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblArrow.Location = new System.Drawing.Point(132, 418);
			this.lblArrow.Name = "lblArrow";
			this.lblArrow.Size = new System.Drawing.Size(16, 16);
			this.lblArrow.TabIndex = 7;
			this.lblArrow.Text = "->";
			this.lblArrow.Visible = false;
			// 
			// btnMoveUp
			// 
			this.btnMoveUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnMoveUp.Location = new System.Drawing.Point(428, 136);
			this.btnMoveUp.Name = "btnMoveUp";
			this.btnMoveUp.Size = new System.Drawing.Size(96, 23);
			this.btnMoveUp.TabIndex = 5;
			this.btnMoveUp.Text = "Flytta upp";
			this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
			// 
			// btnMoveDown
			// 
			this.btnMoveDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnMoveDown.Location = new System.Drawing.Point(428, 164);
			this.btnMoveDown.Name = "btnMoveDown";
			this.btnMoveDown.Size = new System.Drawing.Size(96, 23);
			this.btnMoveDown.TabIndex = 6;
			this.btnMoveDown.Text = "Flytta ner";
			this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
			// 
			// btnSortAlpha
			// 
			this.btnSortAlpha.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSortAlpha.Location = new System.Drawing.Point(428, 192);
			this.btnSortAlpha.Name = "btnSortAlpha";
			this.btnSortAlpha.Size = new System.Drawing.Size(96, 23);
			this.btnSortAlpha.TabIndex = 7;
			this.btnSortAlpha.Text = "Bokstavsordning";
			this.btnSortAlpha.Click += new System.EventHandler(this.btnSortAlpha_Click);
			// 
			// btnImport
			// 
			this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.btnImport.Location = new System.Drawing.Point(8, 412);
			this.btnImport.Name = "btnImport";
			this.btnImport.Size = new System.Drawing.Size(416, 23);
			this.btnImport.TabIndex = 8;
			this.btnImport.Text = "Importera dina favoriter från Internet Explorer";
			this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
			// 
			// btnNewBookmark
			// 
			this.btnNewBookmark.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnNewBookmark.Location = new System.Drawing.Point(428, 8);
			this.btnNewBookmark.Name = "btnNewBookmark";
			this.btnNewBookmark.Size = new System.Drawing.Size(96, 23);
			this.btnNewBookmark.TabIndex = 1;
			this.btnNewBookmark.Text = "Nytt bokmärke";
			this.btnNewBookmark.Click += new System.EventHandler(this.btnNewBookmark_Click);
			// 
			// frmBookmark
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(530, 443);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnNewBookmark,
																		  this.btnImport,
																		  this.btnSortAlpha,
																		  this.btnMoveDown,
																		  this.btnMoveUp,
																		  this.lblArrow,
																		  this.lblCollector,
																		  this.lblItem,
																		  this.btnChangeName,
																		  this.btnRemove,
																		  this.btnNewFolder,
																		  this.trwTree,
																		  this.btnClose});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmBookmark";
			this.Text = "Mina bokmärken";
			this.Load += new System.EventHandler(this.frmBookmark_Load);
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// The three labels show the dragged item, an arrow and the target folder while dragging,
        /// and they are made visible only in debug mode.
        /// </summary>
        private void frmBookmark_Load(object sender, System.EventArgs e)
        {
            if(mobjToolbar.DebugMode)
            {
                this.lblItem.Visible = true;
                this.lblArrow.Visible = true;
                this.lblCollector.Visible = true;
            }

            UpdateWindow(mintSelectLinkId);
            
        }

        /// <summary>
        /// Clears the tree and rebuilds it from the service's XML. A positive intSelectId selects
        /// the first node with that LinkId in depth-first order, since each top-level item's
        /// subtree is searched before the next item. Zero or a negative value selects nothing.
        /// </summary>
        private void UpdateWindow(int intSelectId)
        {
            try
            {
                TreeNode nodSelect = null;
                this.Cursor = Cursors.WaitCursor;
                // The tree is cleared before the call, so if the service call or XML parse throws,
                // the tree stays empty and the exception is shown.
                this.trwTree.Nodes.Clear();

                localhost5.Toolbar objBookmark = new localhost5.Toolbar();
                objBookmark.Url = mobjToolbar.URLToolbarData;

                // The children of the reply's first node become the top-level items. Each item
                // needs a Text attribute, and any item may be matched by its LinkId.
                string xmlData = objBookmark.GetBookmarkTree(mobjToolbar.LogonInfo.ByteDataCipher);

                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(xmlData);

                for(int i = 0; i < doc.FirstChild.ChildNodes.Count; i++)
                {
                    TreeNode node = trwTree.Nodes.Add(doc.FirstChild.ChildNodes[i].Attributes.GetNamedItem("Text").Value);
                    // Keeping the XML element lets later handlers read LinkId and URL straight
                    // from the node.
                    node.Tag = doc.FirstChild.ChildNodes[i];
                    // The null check keeps the first match. Short-circuiting means LinkId is
                    // parsed only while a match is still wanted, and a missing or non-numeric
                    // value throws into the catch block.
                    if (nodSelect == null && intSelectId > 0 && intSelectId == int.Parse(((System.Xml.XmlElement)node.Tag).Attributes.GetNamedItem("LinkId").Value)) nodSelect = node;
                    // An element with children becomes a folder filled by AddSub. A childless
                    // element gets the bookmark image only when its URL is non-empty, so a
                    // childless element without a URL keeps the default image.
                    if(doc.FirstChild.ChildNodes[i].ChildNodes.Count > 0)
                        AddSub(node, (System.Xml.XmlElement)doc.FirstChild.ChildNodes[i], intSelectId, ref nodSelect);
                    else
                        if(doc.FirstChild.ChildNodes[i].Attributes.GetNamedItem("URL") != null && doc.FirstChild.ChildNodes[i].Attributes.GetNamedItem("URL").Value != "")
                    {
                        // Image 2 marks a bookmark. btnChangeName_Click checks it to choose the
                        // item dialog over inline renaming.
                        node.SelectedImageIndex = 2;
                        node.ImageIndex = 2;
                    }
                }

                if(nodSelect != null)
                {
                    nodSelect.EnsureVisible();
                    // Setting SelectedNode raises AfterSelect, which enables the Change and Remove
                    // buttons.
                    this.trwTree.SelectedNode = nodSelect;                    
                }

            }
            catch(Exception ex)
            {
                mobjToolbar.ShowException(ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
                mintSelectLinkId = -1;
            }
        }

        /// <summary>
        /// Applies the top-level rules one level down and recurses, so folders of any depth are
        /// loaded. nodSelect is passed by ref so a match deep in a subtree reaches UpdateWindow and
        /// stops further matching.
        /// </summary>
        private void AddSub(TreeNode node, System.Xml.XmlElement objElm, int intSelectId, ref TreeNode nodSelect)
        {
        
            for(int i = 0; i < objElm.ChildNodes.Count; i++)
            {
                TreeNode newNode = node.Nodes.Add(objElm.ChildNodes[i].Attributes.GetNamedItem("Text").Value);
                newNode.Tag = objElm.ChildNodes[i];
                if (nodSelect == null && intSelectId > 0 && intSelectId == int.Parse(((System.Xml.XmlElement)newNode.Tag).Attributes.GetNamedItem("LinkId").Value)) nodSelect = newNode;
                if(objElm.ChildNodes[i].ChildNodes.Count > 0)
                    AddSub(newNode, (System.Xml.XmlElement)objElm.ChildNodes[i], intSelectId, ref nodSelect);
                else
                    if(objElm.ChildNodes[i].Attributes.GetNamedItem("URL") != null && objElm.ChildNodes[i].Attributes.GetNamedItem("URL").Value != "")
                {
                    newNode.SelectedImageIndex = 2;
                    newNode.ImageIndex = 2;
                }
            }
        }

        /// <summary>
        /// Saves an inline rename of the selected node. If the service returns false or the call
        /// throws, CancelEdit puts the old text back so the tree matches the server.
        /// </summary>
        private void trwTree_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
        {
            try
            {
                // A null label means the edit was cancelled or left the text as it was.
                if(e.Label == null)
                    return;
                System.Xml.XmlElement objElm = (System.Xml.XmlElement)this.trwTree.SelectedNode.Tag;
                int intLinkId = int.Parse(objElm.Attributes.GetNamedItem("LinkId").Value);

                localhost5.Toolbar objBookmark = new localhost5.Toolbar();
                objBookmark.Url = mobjToolbar.URLToolbarData;

                if(!objBookmark.ChangeBookmarkName(mobjToolbar.LogonInfo.ByteDataCipher, intLinkId, e.Label))
                    e.CancelEdit = true;
            }
            catch(Exception ex)
            {
                e.CancelEdit = true;
                mobjToolbar.ShowException(ex);
            }
        }

        /// <summary>
        /// Starts a move drag. The drag data is never read back: DragDrop uses DragItem, which
        /// MouseDown set.
        /// </summary>
        private void trwTree_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
        {
            try
            {
                this.DoDragDrop(e.Item, DragDropEffects.Move);
            }
            catch(Exception ex)
            {
                mobjToolbar.ShowException(ex);
            }
        }

        /// <summary>
        /// Asks for confirmation, deletes the selected item on the service, then reloads the tree
        /// with nothing selected.
        /// </summary>
        private void btnRemove_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (this.trwTree.SelectedNode == null)
                    return;
                int intLinkId = int.Parse(((System.Xml.XmlElement)this.trwTree.SelectedNode.Tag).Attributes.GetNamedItem("LinkId").Value);
                string strText = "";
                // The message wording depends only on whether the node has children.
                if(this.trwTree.SelectedNode.Nodes.Count > 0)
                    strText = "Mappen";
                else
                    strText = "Bokmärket";

                // Choosing Cancel leaves everything unchanged, because nothing has been sent to
                // the service yet.
                if(MessageBox.Show(this, strText + " " + this.trwTree.SelectedNode.Text + " kommer att tas bort!", "Bekräfta borttagning", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                    return;
                
                localhost5.Toolbar objBookmark = new localhost5.Toolbar();
                objBookmark.Url = mobjToolbar.URLToolbarData;

                objBookmark.RemoveBookmark(mobjToolbar.LogonInfo.ByteDataCipher, intLinkId);
                
                UpdateWindow(-1);
            }
            catch(Exception ex)
            {
                mobjToolbar.ShowException(ex);
            }
        }

        /// <summary>
        /// Creates a folder with a unique default name. It goes into the selected folder, or the
        /// folder holding the selected bookmark, or the root when nothing is selected or the
        /// selection is a top-level bookmark.
        /// </summary>
        private void btnNewFolder_Click(object sender, System.EventArgs e)
        {
            try
            {
                int intParentId = 0;
                if ( this.trwTree.SelectedNode != null)
                {
                    intParentId = GetParentNodeId(this.trwTree.SelectedNode);
                }

                localhost5.Toolbar objBookmark = new localhost5.Toolbar();
                objBookmark.Url = mobjToolbar.URLToolbarData;

                int intCounter = 1;
                string strDefaultText = "Ny Mapp";
                string strNewFolder = strDefaultText;
                // The name is checked against the root nodes, or the children of the folder that
                // it goes into.
                // After each clash the counter goes up and the scan restarts at i = -1, so each
                // new name is checked against every sibling. With "Ny Mapp" and "Ny Mapp (1)"
                // present, the result is "Ny Mapp (2)".
                if (intParentId == 0)
                {
                    //Search root
                    for ( int i=0; i<this.trwTree.Nodes.Count; i++ )
                    {
                        if ( strNewFolder == this.trwTree.Nodes[i].Text )
                        {
                            strNewFolder = strDefaultText + " (" + intCounter.ToString() + ")";
                            i=-1;
                            intCounter++;
                        }
                    }
                }
                else
                {
                    //Search branch
                    TreeNode nodBranch = this.trwTree.SelectedNode;
                    // Walks up from the selection to the node whose LinkId is the target folder's
                    // id, so the name check runs over that folder's children.
                    while ( int.Parse(((System.Xml.XmlElement)nodBranch.Tag).Attributes.GetNamedItem("LinkId").Value) != intParentId )
                        nodBranch = nodBranch.Parent;
                    for ( int i=0; i<nodBranch.Nodes.Count; i++ )
                    {
                        if ( strNewFolder == nodBranch.Nodes[i].Text )
                        {
                            strNewFolder = strDefaultText + " (" + intCounter.ToString() + ")";
                            i=-1;
                            intCounter++;
                        }
                    }
                }


                int intNewBookmark = -1;
                // The deciphered reply should be XML whose first node carries the new folder's
                // LinkId.
                string strNewBookmark = TalvaLia.CipherMethods.Decipher(objBookmark.AddBookmarkFolder(mobjToolbar.LogonInfo.ByteDataCipher, intParentId, strNewFolder));
              
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                try
                {
                    doc.LoadXml(strNewBookmark);
                    intNewBookmark = int.Parse(doc.FirstChild.Attributes.GetNamedItem("LinkId").Value);
                }
                catch
                {
                    // Any other reply is shown to the user as text, and intNewBookmark stays -1,
                    // so the reload selects nothing.
                    MessageBox.Show(this, strNewBookmark, "Ny Mapp", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
              
                UpdateWindow(intNewBookmark);
            }
            catch(Exception ex)
            {
                mobjToolbar.ShowException(ex);
            }
        }

        /// <summary>
        /// A node with a non-empty URL is a bookmark and passes the question to its parent, while
        /// any other node returns its own LinkId. For example, a bookmark inside folder 7 gives 7,
        /// folder 7 itself gives 7, and a top-level bookmark gives 0 for the root.
        /// </summary>
        private int GetParentNodeId(TreeNode nod)
        {
            if(((System.Xml.XmlElement)nod.Tag).Attributes.GetNamedItem("URL") != null && ((System.Xml.XmlElement)nod.Tag).Attributes.GetNamedItem("URL").Value != "")
            {
                if(nod.Parent == null)
                    return 0;
                else
                    return GetParentNodeId(nod.Parent);
            }
            else
            {
                return int.Parse(((System.Xml.XmlElement)nod.Tag).Attributes.GetNamedItem("LinkId").Value);
            }
        }

        /// <summary>
        /// Both buttons start disabled in the designer and become enabled once any node is
        /// selected.
        /// </summary>
        private void trwTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            this.btnChangeName.Enabled = true;
            this.btnRemove.Enabled = true;
        }

        /// <summary>
        /// A bookmark (image 2) is edited in frmBookmarkItem, and the tree reloads selecting the
        /// LinkId the dialog returns. A folder is renamed inline, and trwTree_AfterLabelEdit saves
        /// the new name.
        /// </summary>
        private void btnChangeName_Click(object sender, System.EventArgs e)
        {
            try
            {
                if(this.trwTree.SelectedNode == null)
                    return;

                System.Xml.XmlElement objElm = (System.Xml.XmlElement)this.trwTree.SelectedNode.Tag;
                if(this.trwTree.SelectedNode.ImageIndex == 2)
                {
                    frmBookmarkItem frmItem = new frmBookmarkItem(mobjToolbar, int.Parse(objElm.Attributes.GetNamedItem("LinkId").Value));
                    if(frmItem.ShowDialog(this) == DialogResult.OK)
                        UpdateWindow(frmItem.LinkId);
                    frmItem.Dispose();
                }
                else
                    this.trwTree.SelectedNode.BeginEdit();
            }
            catch(Exception ex)
            {
                mobjToolbar.ShowException(ex);
            }
        }

        /// <summary>
        /// Wraps mobjDragItem so the debug label always shows the dragged node's text, or nothing
        /// when it is null.
        /// </summary>
        private System.Windows.Forms.TreeNode DragItem
        {
            get
            {
                return mobjDragItem;
            }
            set
            {
                mobjDragItem = value;
                if(mobjDragItem != null)
                    this.lblItem.Text = mobjDragItem.Text;
                else
                    this.lblItem.Text = "";
            }
        }

        /// <summary>
        /// Setting this also sets CollectorId. Hovering a bookmark targets its parent folder, or
        /// the root (0) at top level. Hovering a folder targets that folder, and null gives -1. For
        /// example, hovering a bookmark under folder 12 gives 12.
        /// </summary>
        private System.Windows.Forms.TreeNode Collector
        {
            get
            {
                return mnodCollector;
            }
            set
            {
                mnodCollector = value;
                if(mnodCollector == null)
                {
                    this.lblCollector.Text = "";
                    CollectorId = -1;
                }
                else
                {
                    if(((System.Xml.XmlElement)mnodCollector.Tag).Attributes.GetNamedItem("URL") != null && ((System.Xml.XmlElement)mnodCollector.Tag).Attributes.GetNamedItem("URL").Value != "")
                    {
                        if(mnodCollector.Parent == null)
                        {
                            this.lblCollector.Text = "root";
                            CollectorId = 0;
                        }
                        else
                        {
                            this.lblCollector.Text = mnodCollector.Parent.Text;
                            CollectorId = int.Parse(((System.Xml.XmlElement)mnodCollector.Parent.Tag).Attributes.GetNamedItem("LinkId").Value);
                        }
                    }
                    else
                    {
                        this.lblCollector.Text = mnodCollector.Text;
                        CollectorId = int.Parse(((System.Xml.XmlElement)mnodCollector.Tag).Attributes.GetNamedItem("LinkId").Value);
                    }
                }
            }
        }

        /// <summary>
        /// Plain wrapper over mintCollectorId. The Collector setter is what keeps it in step.
        /// </summary>
        private int CollectorId
        {
            get
            {
                return mintCollectorId;
            }
            set
            {
                mintCollectorId = value;
            }
        }

        /// <summary>
        /// Moves the dragged item into the folder under the cursor. The drop is ignored when there
        /// is no target, or when the target is the dragged node or lies inside its subtree, so a
        /// folder cannot be moved into itself.
        /// </summary>
        private void trwTree_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            try
            {

                if(Collector != null)
                {
                    if(Contains(DragItem, Collector))
                        return;

                    int intLinkId = int.Parse(((System.Xml.XmlElement)DragItem.Tag).Attributes.GetNamedItem("LinkId").Value);

                    localhost5.Toolbar objBookmark = new localhost5.Toolbar();
                    objBookmark.Url = mobjToolbar.URLToolbarData;

                    // The server performs the move, and the reload then selects the moved item.
                    objBookmark.ChangeBookmarkParent(mobjToolbar.LogonInfo.ByteDataCipher, intLinkId, CollectorId);
                    // Both are cleared before the reload because UpdateWindow replaces every node
                    // they could refer to.
                    Collector = null;
                    DragItem = null;
	            UpdateWindow(intLinkId);
                }

			
            }
            catch(Exception ex)
            {
                mobjToolbar.ShowException(ex);
            }
        }

        private void trwTree_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {

        }

        private void trwTree_DragLeave(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Recomputes the drop target on every mouse movement. The event gives screen coordinates,
        /// so they are converted to tree client coordinates first. The effect is always Move, so
        /// the cursor never shows a refused drop.
        /// </summary>
        private void trwTree_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            try
            {    
                Collector = this.trwTree.GetNodeAt(this.trwTree.PointToClient(new Point(e.X, e.Y)));
                e.Effect = DragDropEffects.Move;
               
            }
            catch(Exception ex)
            {
                mobjToolbar.ShowException(ex);
            }
        }

        /// <summary>
        /// Returns true when nodSub is nodMain or any of its descendants, searching depth-first,
        /// and false when either node is null.
        /// </summary>
        private bool Contains(TreeNode nodMain, TreeNode nodSub)
        {
            if(nodMain == null || nodSub == null)
                return false;


            if(nodMain == nodSub)
                return true;

            for(int i = 0; i < nodMain.Nodes.Count; i++)
            {
                if(Contains(nodMain.Nodes[i], nodSub))
                    return true;
            }

            return false;
        }

        private void trwTree_Click(object sender, System.EventArgs e)
        {
        }

        private void trwTree_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // MouseEventArgs already gives client coordinates, unlike DragOver. Clicking empty
            // space sets DragItem to null.
            DragItem = this.trwTree.GetNodeAt(new Point(e.X, e.Y));
            System.Windows.Forms.Application.DoEvents();
        }

        private void trwTree_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A plain click without a drag clears the candidate again.
            DragItem = null;
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// The service returns an empty string on success, and the tree then reloads with nothing
        /// selected. Any other reply is shown as a warning and the tree is left as it is.
        /// </summary>
        private void btnSortAlpha_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                localhost5.Toolbar objBookmark = new localhost5.Toolbar();
                objBookmark.Url = mobjToolbar.URLToolbarData;

                string strChange = objBookmark.SortBookmarksAlpha(mobjToolbar.LogonInfo.ByteDataCipher, 2);

                if(strChange == "")
                    UpdateWindow(-1);
                else
                    MessageBox.Show(this, strChange, "Sortera i bokstavsordning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch(Exception ex)
            {
                mobjToolbar.ShowException(ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Moves the selected item up on the service. An early return still runs the finally block,
        /// which restores the cursor. A non-empty reply leaves the tree unchanged and shows no
        /// message.
        /// </summary>
        private void btnMoveUp_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                if(this.trwTree.SelectedNode == null)
                    return;
                System.Xml.XmlElement objElm = (System.Xml.XmlElement)this.trwTree.SelectedNode.Tag;
                int intLinkId = int.Parse(objElm.Attributes.GetNamedItem("LinkId").Value);

                localhost5.Toolbar objBookmark = new localhost5.Toolbar();
                objBookmark.Url = mobjToolbar.URLToolbarData;

                string strMove = objBookmark.LinkMoveUp(mobjToolbar.LogonInfo.ByteDataCipher, intLinkId);
                
                if(strMove == "")
                    UpdateWindow(intLinkId);

            }
            catch(Exception ex)
            {
                mobjToolbar.ShowException(ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Mirrors btnMoveUp_Click with LinkMoveDown, and reselects the moved item after a
        /// successful move.
        /// </summary>
        private void btnMoveDown_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                if(this.trwTree.SelectedNode == null)
                    return;
                System.Xml.XmlElement objElm = (System.Xml.XmlElement)this.trwTree.SelectedNode.Tag;
                int intLinkId = int.Parse(objElm.Attributes.GetNamedItem("LinkId").Value);

                localhost5.Toolbar objBookmark = new localhost5.Toolbar();
                objBookmark.Url = mobjToolbar.URLToolbarData;

                string strMove = objBookmark.LinkMoveDown(mobjToolbar.LogonInfo.ByteDataCipher, intLinkId);
                
                if(strMove == "")
                    UpdateWindow(intLinkId);

            }
            catch(Exception ex)
            {
                mobjToolbar.ShowException(ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The toolbar performs the import with this form as owner, and the tree then reloads with
        /// nothing selected.
        /// </summary>
        private void btnImport_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                mobjToolbar.ImportFavorites(this);
                UpdateWindow(-1);
            }
            catch(Exception ex)
            {
                mobjToolbar.ShowException(ex);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Opens the item dialog without a LinkId. Only OK triggers a reload, which selects the
        /// LinkId the dialog reports.
        /// </summary>
        private void btnNewBookmark_Click(object sender, System.EventArgs e)
        {
            frmBookmarkItem frmItem = new frmBookmarkItem(mobjToolbar);
            if(frmItem.ShowDialog(this) == DialogResult.OK)
                UpdateWindow(frmItem.LinkId);
            frmItem.Dispose();
        }

        /// <summary>
        /// The form closes through the button's DialogResult of Cancel, set in InitializeComponent.
        /// This handler adds nothing, because each change was already sent to the service when it
        /// was made.
        /// </summary>
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            
        }
    }
}
