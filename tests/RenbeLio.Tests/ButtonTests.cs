/*
 * Exercises tpcButton on a visible form: Shown hosts and draws the control before tests read its
 * size, and Press replays a left click through the protected handlers. Counting Click and menu
 * Popup events tells the drop-down zone at the right edge from the rest of the face.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace RenbeLio.Tests
{
	public class ButtonTests
	{
		/// <summary>
		/// The height of 22 keeps y = 5 in Press inside the face, and the form is shown so the
		/// control has a size and can be drawn.
		/// </summary>
		private static tpcButton Shown(tpcButton btn)
		{
			Form frm = new Form();
			btn.Caption = "Sök";
			btn.Height = 22;
			frm.Controls.Add(btn);
			frm.Show();
			Application.DoEvents();
			return btn;
		}

		// A left click as the control gets it: the mouse comes in, is pressed and let go.
		private static void Press(tpcButton btn, int intX)
		{
			// Only x varies, so the caller picks the zone: Width - 3 lands at the right edge, 3 at
			// the left.
			MouseEventArgs objArgs = new MouseEventArgs(MouseButtons.Left, 1, intX, 5, 0);
			Helper.Call(btn, "OnMouseEnter", EventArgs.Empty);
			Helper.Call(btn, "OnMouseDown", objArgs);
			Helper.Call(btn, "OnMouseUp", objArgs);
			Helper.Call(btn, "OnClick", EventArgs.Empty);
		}

		[Fact]
		public void DropDownZoneOpensTheMenuAndTheRestClicks()
		{
			tpcButton btn = new tpcButton();
			btn.HasTextBox = true;
			btn.ToolTip = "Sök på webben";
			ContextMenu mnu = new ContextMenu(new MenuItem[] { new MenuItem("Ett") });
			btn.DropDownMenu = mnu;
			Shown(btn);
			int intPopups = 0, intClicks = 0;
			Helper.CloseMenuOnPopup(mnu);
			mnu.Popup += delegate { intPopups++; };
			btn.Click += delegate { intClicks++; };

			// With a menu set, a press at the right edge pops the menu up instead of clicking, and
			// the menu has closed again by the time Press returns.
			Press(btn, btn.Width - 3);
			Assert.Equal(1, intPopups);
			Assert.Equal(0, intClicks);
			Assert.False(btn.IsMenuVisible);

			Press(btn, 3);
			Assert.Equal(1, intClicks);
			// Space clicks once the key is let go, Enter already on key down, each adding one
			// click.
			Helper.Call(btn, "OnKeyDown", new KeyEventArgs(Keys.Space));
			Helper.Call(btn, "OnKeyUp", new KeyEventArgs(Keys.Space));
			Assert.Equal(2, intClicks);
			Helper.Call(btn, "OnKeyDown", new KeyEventArgs(Keys.Enter));
			Assert.Equal(3, intClicks);

			TextBox txt = (TextBox)btn.Controls[0];
			btn.Data = "nyheter";
			Helper.Call(txt, "OnKeyDown", new KeyEventArgs(Keys.Enter));
			Assert.Equal(4, intClicks);
			Assert.Equal("nyheter", btn.Data);
			// The text box starts more than 20 pixels in and stops at least 12 short of the right
			// edge, leaving the drop-down zone free.
			Assert.True(txt.Left > 20 && txt.Right <= btn.Width - 12);
			Assert.Equal("Sök på webben", Helper.Field<ToolTip>(btn, "toolTip").GetToolTip(btn));
		}

		[Fact]
		public void WithoutMenuTheRightEdgeClicksAndKeysWaitForAPress()
		{
			tpcButton btn = Shown(new tpcButton());
			int intClicks = 0;
			btn.Click += delegate { intClicks++; };
			// Enter before any mouse press gives no click; with no menu, the right edge clicks
			// like the rest of the face.
			Helper.Call(btn, "OnKeyDown", new KeyEventArgs(Keys.Enter));
			Assert.Equal(0, intClicks);
			Press(btn, btn.Width - 3);
			Assert.Equal(1, intClicks);
		}

		/// <summary>
		/// Samples the leftmost pixel at half height, where a drawn border would lie; at height 22
		/// that is pixel (0, 11).
		/// </summary>
		private static Color Edge(tpcButton btn)
		{
			Bitmap bmp = new Bitmap(btn.Width, btn.Height);
			btn.DrawToBitmap(bmp, new Rectangle(0, 0, btn.Width, btn.Height));
			return bmp.GetPixel(0, btn.Height / 2);
		}

		[Fact]
		public void FaceFollowsBorderStyleHoverAndAutoSize()
		{
			tpcButton btn = Shown(new tpcButton());
			btn.BackColor = Color.Blue;
			btn.TabStop = false;
			Color colFrame = Edge(btn);
			Assert.NotEqual(Color.Blue.ToArgb(), colFrame.ToArgb());
			btn.BorderStyle = tpcButton.EBorderStyle.None;
			Assert.Equal(Color.Blue.ToArgb(), Edge(btn).ToArgb());
			// Popup shows no frame until the mouse enters, then the same frame colour as the
			// default style.
			btn.BorderStyle = tpcButton.EBorderStyle.Popup;
			Assert.Equal(Color.Blue.ToArgb(), Edge(btn).ToArgb());
			Helper.Call(btn, "OnMouseEnter", EventArgs.Empty);
			Assert.Equal(colFrame.ToArgb(), Edge(btn).ToArgb());

			btn.AutoSize = true;
			Edge(btn);
			int intWidth = btn.Width;
			btn.Caption = "Sök på hela webben";
			Edge(btn);
			Assert.True(btn.Width > intWidth);
		}

		[Fact]
		public void TallYellowFaceEndsItsGradientAtYellow()
		{
			tpcButton btn = Shown(new tpcButton());
			btn.Rounded = true;
			btn.SetColorMode("Yellow");
			btn.Height = 64;
			Bitmap bmp = new Bitmap(btn.Width, btn.Height);
			btn.DrawToBitmap(bmp, new Rectangle(0, 0, btn.Width, btn.Height));
			// At height 64 the pixel 5 above the bottom centre is pure yellow; once the mouse
			// enters, the yellow end of the gradient is at the top.
			Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), bmp.GetPixel(btn.Width / 2, btn.Height - 5).ToArgb());
			Helper.Call(btn, "OnMouseEnter", EventArgs.Empty);
			btn.DrawToBitmap(bmp, new Rectangle(0, 0, btn.Width, btn.Height));
			Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), bmp.GetPixel(btn.Width / 2, 5).ToArgb());
		}
	}
}
