using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenbeLio
{
	public partial class tpcButton
	{
		/// <summary>
		/// Width of the drop-down zone that a button with a menu gets at its right edge.
		/// </summary>
		private const int mcintDropDownWidth = 12;

		//
		// Painting
		//
		private void tpcButton_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
				Graphics gra = e.Graphics;

				if (mobjDropDownMenu != null)
						mintDDWidth = mcintDropDownWidth;
				else
						mintDDWidth = 0;

				int intImageWidth = 0;
				if (mobjImage != null)
						intImageWidth = mobjImage.Width + 4;
				int intTextBoxWidth = 0;
				if (mobjTextBox != null)
						intTextBoxWidth = mintTextWidth + 4;
				Size sizCaption = Size.Ceiling(gra.MeasureString(mstrText, mobjTextFont));

				// A resize repaints, so the face is drawn on the next call.
				if (mblnAutoSize)
				{
						int intWidth = 9 + intImageWidth + sizCaption.Width + intTextBoxWidth + mintDDWidth;
						if (this.Width != intWidth)
						{
								this.Width = intWidth;
								return;
						}
				}

				Rectangle rectButton = new Rectangle(0, 0, this.Width - mintDDWidth - 1, this.Height - 1);
				PaintFace(gra, rectButton, ! mblnButtonIsDown);

				if (mintDDWidth > 0)
				{
						Rectangle rectDropDown = new Rectangle(this.Width - mintDDWidth, 0, mintDDWidth - 1, this.Height - 1);
						PaintFace(gra, rectDropDown, ! mblnDropDownIsDown);
						int intX = rectDropDown.X + rectDropDown.Width / 2;
						int intY = rectDropDown.Y + rectDropDown.Height / 2;
						gra.FillPolygon(new SolidBrush(this.ForeColor), new Point[] { new Point(intX - 3, intY - 1), new Point(intX + 4, intY - 1), new Point(intX, intY + 3) });
				}

				// The caption part is what is left of the face beside the image and the text box.
				Rectangle rectCaption = new Rectangle(4, 0, rectButton.Width - 8 - intTextBoxWidth, rectButton.Height);
				if (mobjImage != null)
				{
						int intImageY = (this.Height - mobjImage.Height) / 2;
						if (menuImageAlignment == EImageAlignment.Left)
						{
								gra.DrawImage(mobjImage, rectCaption.X, intImageY, mobjImage.Width, mobjImage.Height);
								rectCaption.X += intImageWidth;
						}
						else
								gra.DrawImage(mobjImage, rectCaption.Right - mobjImage.Width, intImageY, mobjImage.Width, mobjImage.Height);
						rectCaption.Width -= intImageWidth;
				}

				StringFormat objFormat = new StringFormat(StringFormatFlags.NoWrap);
				objFormat.Alignment = GetStringAlignment(mobjTextAlignment, ContentAlignment.TopLeft | ContentAlignment.MiddleLeft | ContentAlignment.BottomLeft, ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight);
				objFormat.LineAlignment = GetStringAlignment(mobjTextAlignment, ContentAlignment.TopLeft | ContentAlignment.TopCenter | ContentAlignment.TopRight, ContentAlignment.BottomLeft | ContentAlignment.BottomCenter | ContentAlignment.BottomRight);
				// A pressed button moves its caption one pixel down and right.
				if (mblnButtonIsDown)
						rectCaption.Offset(1, 1);
				gra.DrawString(mstrText, mobjTextFont, new SolidBrush(this.ForeColor), rectCaption, objFormat);

				if (mobjTextBox != null)
				{
						mobjTextBox.Width = mintTextWidth;
						mobjTextBox.Location = new Point(rectButton.Right - intTextBoxWidth, (this.Height - mobjTextBox.Height) / 2);
				}
		}

		/// <summary>
		/// Rounded buttons always draw their gradient face. Otherwise Standard always draws a frame,
		/// Popup only while the mouse is over it, and None never.
		/// </summary>
		private void PaintFace(Graphics gra, Rectangle rect, bool blnUp)
		{
				if (mblnRounded)
						Paint3dRectRounded(gra, rect, blnUp, mblnMouseIsOver);
				else if (menuBorderStyle == EBorderStyle.Standard || (menuBorderStyle == EBorderStyle.Popup && mblnMouseIsOver))
						Paint3dRect(gra, rect, SystemColors.ControlLightLight, SystemColors.ControlDark, blnUp);
		}

		private static StringAlignment GetStringAlignment(ContentAlignment objAlignment, ContentAlignment objNear, ContentAlignment objFar)
		{
				if ((objAlignment & objNear) != 0)
						return StringAlignment.Near;
				else if ((objAlignment & objFar) != 0)
						return StringAlignment.Far;
				else
						return StringAlignment.Center;
		}
	}
}
