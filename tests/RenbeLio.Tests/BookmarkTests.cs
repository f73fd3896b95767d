using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace RenbeLio.Tests
{
	public class BookmarkTests
	{
		private static IEnumerable<TreeNode> All(TreeNodeCollection objNodes)
		{
			return objNodes.Cast<TreeNode>().SelectMany(nod => new[] { nod }.Concat(All(nod.Nodes)));
		}

		private static string Texts(TreeNodeCollection objNodes)
		{
			return string.Join(",", objNodes.Cast<TreeNode>().Select(nod => nod.Text + (nod.Nodes.Count > 0 ? "(" + Texts(nod.Nodes) + ")" : "")));
		}

		private static TreeNode Select(TreeView trw, string strText)
		{
			trw.SelectedNode = strText == null ? null : All(trw.Nodes).First(nod => nod.Text == strText);
			return trw.SelectedNode;
		}

		private static void Click(Form frm, string strButton)
		{
			Helper.Field<Button>(frm, strButton).PerformClick();
		}

		// Fills in frmBookmarkItem and presses OK.
		private static Action<Form> Fill(string strName, string strURL)
		{
			return frm =>
			{
				Helper.Field<TextBox>(frm, "txtName").Text = strName;
				Helper.Field<TextBox>(frm, "txtURL").Text = strURL;
				Click(frm, "btnOK");
			};
		}

		// The drag of one node onto another, as the tree view reports it.
		private static void Drag(frmBookmark frm, TreeView trw, string strItem, string strTarget)
		{
			trw.ExpandAll();
			Rectangle rectItem = Select(trw, strItem).Bounds;
			Helper.Call(frm, "trwTree_MouseDown", trw, new MouseEventArgs(MouseButtons.Left, 1, rectItem.X + 2, rectItem.Y + 2, 0));
			Rectangle rectTarget = Select(trw, strTarget).Bounds;
			Point pntTarget = trw.PointToScreen(new Point(rectTarget.X + 2, rectTarget.Y + 2));
			DragEventArgs objArgs = new DragEventArgs(null, 0, pntTarget.X, pntTarget.Y, DragDropEffects.Move, DragDropEffects.None);
			Helper.Call(frm, "trwTree_DragOver", trw, objArgs);
			Helper.Call(frm, "trwTree_DragDrop", trw, objArgs);
		}

		// Edits a node's label in place, as the user does.
		private static void Rename(TreeView trw, string strText, string strLabel)
		{
			TreeNode nod = Select(trw, strText);
			nod.BeginEdit();
			trw.Controls.OfType<TextBox>().Single().Text = strLabel;
			nod.EndEdit(false);
			Application.DoEvents();
		}

		[Fact]
		public void ToolbarItemOpensTheManager()
		{
			ctrToolbar objToolbar = Helper.NewToolbar();
			Form frmOpened = null;
			Helper.Answer(frm => { frmOpened = frm; frm.DialogResult = DialogResult.Cancel; });
			objToolbar.mnu_Click(new MenuItemEh("6", "Mina bokmärken", "", "", null, "Bookmarks", "", null, null), EventArgs.Empty);
			Assert.IsType<frmBookmark>(frmOpened);
		}

		[Fact]
		public void ManagerEditsTheBookmarkTreeOnTheService()
		{
			ctrToolbar objToolbar = Helper.NewToolbar();
			objToolbar.DebugMode = true;
			frmBookmark frm = new frmBookmark(objToolbar);
			frm.Show();
			TreeView trw = Helper.Field<TreeView>(frm, "trwTree");
			Assert.Empty(trw.Nodes);
			Assert.True(Helper.Field<Label>(frm, "lblCollector").Visible);

			// A new folder goes into the selected folder, with a name that is free there.
			Click(frm, "btnNewFolder");
			Select(trw, null);
			Click(frm, "btnNewFolder");
			Click(frm, "btnNewFolder");
			Assert.Equal("Ny Mapp,Ny Mapp (1)(Ny Mapp)", Texts(trw.Nodes));

			// An empty bookmark is refused and the dialog stays open; a new one is made at the root.
			Form frmRefusal = null;
			Helper.Answer(f => Click(f, "btnOK"), f => { frmRefusal = f; f.DialogResult = DialogResult.OK; }, Fill("Nyheter", "http://nyheter.example/"));
			Click(frm, "btnNewBookmark");
			Assert.IsNotType<frmBookmarkItem>(frmRefusal);
			Assert.Equal(2, trw.SelectedNode.ImageIndex);
			string strLoaded = null;
			Helper.Answer(f => { strLoaded = Helper.Field<TextBox>(f, "txtURL").Text; Fill("Nytt", "http://nytt.example/")(f); });
			Click(frm, "btnChangeName");
			Assert.Equal("http://nyheter.example/", strLoaded);
			Assert.Equal("http://nytt.example/", ((System.Xml.XmlElement)Select(trw, "Nytt").Tag).GetAttribute("URL"));

			// A folder is renamed in place; an empty name is refused.
			Rename(trw, "Ny Mapp", "");
			Assert.Equal("Ny Mapp", trw.SelectedNode.Text);
			Rename(trw, "Ny Mapp", "Arkiv");
			Helper.Call(frm, "UpdateWindow", -1);
			Assert.Equal("Arkiv,Ny Mapp (1)(Ny Mapp),Nytt", Texts(trw.Nodes));

			Select(trw, "Nytt");
			Click(frm, "btnMoveUp");
			Click(frm, "btnMoveUp");
			Click(frm, "btnMoveUp");
			Assert.Equal("Nytt,Arkiv,Ny Mapp (1)(Ny Mapp)", Texts(trw.Nodes));
			Click(frm, "btnSortAlpha");
			Assert.Equal("Arkiv,Ny Mapp (1)(Ny Mapp),Nytt", Texts(trw.Nodes));
			Select(trw, "Ny Mapp (1)");
			Click(frm, "btnMoveDown");
			Click(frm, "btnMoveDown");
			Assert.Equal("Arkiv,Nytt,Ny Mapp (1)(Ny Mapp)", Texts(trw.Nodes));

			// A drop goes into the folder under the mouse, never into the dragged folder itself.
			Drag(frm, trw, "Nytt", "Arkiv");
			Drag(frm, trw, "Ny Mapp (1)", "Ny Mapp");
			Assert.Equal("Arkiv(Nytt),Ny Mapp (1)(Ny Mapp)", Texts(trw.Nodes));

			// Removal asks first, and takes what lies under the folder.
			Helper.Answer(f => f.DialogResult = DialogResult.Cancel);
			Select(trw, "Arkiv");
			Click(frm, "btnRemove");
			Helper.Answer(f => f.DialogResult = DialogResult.OK);
			Click(frm, "btnRemove");
			Assert.Equal("Ny Mapp (1)(Ny Mapp)", Texts(trw.Nodes));
		}
	}
}
