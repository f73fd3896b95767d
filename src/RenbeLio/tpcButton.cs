/*
 * A user control that draws itself as a 3D button, with an optional drop-down menu on its right
 * edge and an optional embedded text box. Mouse, key and focus handlers set shared flags (pointer
 * over, button down, drop-down down, focused) and call Refresh so the control repaints.
 * Paint3dRectRounded draws a gradient in the colour chosen by SetColorMode, and Paint3dRect draws
 * a plain frame. OnClick forwards a click only while mblnClickArmed is set. A left press on the
 * button area sets it, and Enter in the text box sets it for the duration of one call.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using RenbeLio;
namespace RenbeLio
{
	public partial class tpcButton : System.Windows.Forms.UserControl
	{ 
		/// <summary>
		/// Standard is 0, so a field of this type that was never set reads as Standard.
		/// </summary>
		public enum EBorderStyle 
		{
				Standard = 0,
				Popup = 1,
				None = 2
		}

		public enum EImageAlignment 
		{
				Left,
				Right
		}

		/// <summary>
		/// Last pointer position in client coordinates, updated on each MouseMove.
		/// </summary>
		private int mintMouseX;
		private int mintMouseY;
		/// <summary>
		/// Shown below the control when the drop-down zone is pressed. Its Disposed and Popup
		/// handlers are attached only if it is assigned before Load.
		/// </summary>
		private System.Windows.Forms.ContextMenu mobjDropDownMenu;
		private Image mobjImage;
		/// <summary>
		/// Created, added to Controls and disposed only by the HasTextBox setter. Null means there
		/// is no text box.
		/// </summary>
		private System.Windows.Forms.TextBox mobjTextBox;
		/// <summary>
		/// Built inside the components container, so it is disposed when Dispose disposes
		/// components.
		/// </summary>
		private System.Windows.Forms.ToolTip toolTip;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Gate for every click: the Click event and tpcButton_Click run only if a press on the
		/// button area, or Enter in the text box, armed it first.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
				if (mblnClickArmed)
						base.OnClick(e);
		}

		/// <summary>
		/// Chooses which colour channels the rounded gradient varies. Only SetColorMode changes it.
		/// </summary>
		private EColorMode menuColorMode = EColorMode.Normal;
		private string mstrText = "TricButton";
		private ContentAlignment mobjTextAlignment = ContentAlignment.MiddleCenter;
		private string mstrToolTip = "";
		private bool mblnAutoSize = false;
		private bool mblnRounded = false;
		/// <summary>
		/// When true, Paint3dRect draws a flat two-colour frame and ignores focus.
		/// </summary>
		private bool mblnVage = false;
		private EImageAlignment menuImageAlignment = EImageAlignment.Left;
		private int mintTextWidth = 80;
		private EBorderStyle menuBorderStyle = EBorderStyle.Standard;
		private Font mobjTextFont = new Font(FontFamily.GenericSansSerif, 8f);
		private bool mblnFocused = false;
		/// <summary>
		/// Cleared at the start of every mouse press, so a press outside the button area leaves
		/// later clicks blocked.
		/// </summary>
		private bool mblnClickArmed = false;
		/// <summary>
		/// True only while the drop-down menu's Show call runs in MouseDown. IsMenuVisible reports
		/// it.
		/// </summary>
		private bool mblnMenuVisible = false;
		/// <summary>
		/// Width of the drop-down zone at the right edge. With 0, every press inside the control
		/// counts as the button. With Width 150 and 20, x 0 to 129 is the button and 130 to 149
		/// opens the menu.
		/// </summary>
		private int mintDDWidth = 0;
		private bool mblnButtonIsDown = false;
		private bool mblnDropDownIsDown = false;
		private bool mblnDebugMode = false;
		private bool mblnMouseIsOver = false;

		public tpcButton()
		{
				// Allows a transparent background
				SetStyle(ControlStyles.SupportsTransparentBackColor, true);
				// Double buffering reduces flicker from the frequent Refresh calls.
				SetStyle(ControlStyles.DoubleBuffer, true);

				// Must follow the SupportsTransparentBackColor style: WinForms rejects a
				// transparent BackColor unless that style is set.
				this.BackColor = Color.Transparent;

				// This call is required by the Windows.Forms Component Designer.
				InitializeComponent();
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
				if( disposing )
				{
						if( components != null )
								components.Dispose();
				}
				base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
				this.components = new System.ComponentModel.Container();
				this.toolTip = new System.Windows.Forms.ToolTip(this.components);
				this.toolTip.ShowAlways = true;
				// 
				// tpcButton
				// 
				this.Name = "tpcButton";
				this.Size = new System.Drawing.Size(150, 64);
				this.Click += new System.EventHandler(this.tpcButton_Click);
				this.Resize += new System.EventHandler(this.tpcButton_Resize);
				this.Load += new System.EventHandler(this.tpcButton_Load);
				this.Enter += new System.EventHandler(this.tpcButton_Enter);
				this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tpcButton_MouseUp);
				this.Paint += new System.Windows.Forms.PaintEventHandler(this.tpcButton_Paint);
				this.MouseEnter += new System.EventHandler(this.tpcButton_MouseEnter);
				this.MouseHover += new System.EventHandler(this.tpcButton_MouseHover);
				this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tpcButton_KeyUp);
				this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tpcButton_KeyDown);
				this.Leave += new System.EventHandler(this.tpcButton_Leave);
				this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tpcButton_MouseMove);
				this.MouseLeave += new System.EventHandler(this.tpcButton_MouseLeave);
				this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tpcButton_MouseDown);
		}
		#endregion

		//
		// Public Methods
		//
		public void SetColorMode(string strColorMode)
		{

				// The match ignores case, and any other text falls back to Normal. A null argument
				// throws here.
				if (strColorMode.ToLower() == "green")
						menuColorMode = EColorMode.Green;
				else if(strColorMode.ToLower() == "red")
						menuColorMode = EColorMode.Red;
				else if (strColorMode.ToLower() == "yellow")
						menuColorMode = EColorMode.Yellow;
				else
						menuColorMode = EColorMode.Normal;
		}

		
		//
		// Private Drawing Methods
		//
		private void Paint3dRectRounded (Graphics gra, Rectangle rect, bool blnUp, bool blnMouseIsOver)
		{
				// A rectangle one pixel or smaller in either direction has no room for a border,
				// so nothing is drawn.
				if (rect.Width <= 1 || rect.Height <= 1)
						return;
				// The gradient is inset one pixel on the left and top, and shrunk by one in each
				// size, so the border lines drawn afterwards sit on its edge.
				Rectangle rectButton = rect;
				rectButton.X += 1; rectButton.Y += 1;
				rectButton.Width -= 1; rectButton.Height -= 1;
				// Hover gradient: the changing channels start low and rise 3 per row (6 for blue
				// in Yellow), ending near 255. For Height 20, rectButton.Height is 19, so the
				// start is 255 - 3*20 = 195 and the last row is 195 + 19*3 = 252. On tall
				// buttons the start is below 0, and those rows are drawn at 0.
				if (blnMouseIsOver) 
				{
						double dblR = 255;
						double dblG = 255;
						double dblB = 255;
						
						// Normal lowers red and green, so blue dominates. Red and Green lower the
						// two other channels. Yellow lowers only blue, twice as fast.
						if (menuColorMode == EColorMode.Normal)
						{
								dblR = 255 - 3*(rectButton.Height+1);
								dblG = 255 - 3*(rectButton.Height+1);
						}
						else if (menuColorMode == EColorMode.Red)
						{
								dblG = 255 - 3*(rectButton.Height+1);
								dblB = 255 - 3*(rectButton.Height+1);
						}
						else if (menuColorMode == EColorMode.Green)
						{
								dblR = 255 - 3*(rectButton.Height+1);
								dblB = 255 - 3*(rectButton.Height+1);
						}
						else if (menuColorMode == EColorMode.Yellow)
						{
								dblB = 255 - 6*(rectButton.Height+1);
						}

						// Each row is raised before it is drawn, so the last row is always 252
						// (249 for Yellow's blue) whatever the height. No channel ever passes 255,
						// and only the lower clamp is needed.
						for (int i=0; i < rectButton.Height; i++)
						{ 
								if (menuColorMode == EColorMode.Normal)
								{
										dblR += 3;
										dblG += 3;
								}
								else if (menuColorMode == EColorMode.Red)
								{
										dblG += 3;
										dblB += 3;
								}
								else if (menuColorMode == EColorMode.Green)
								{
										dblR += 3;
										dblB += 3;
								}
								else if (menuColorMode == EColorMode.Yellow)
								{
										dblB += 6;
								}
								// Color.FromArgb throws on a channel below 0, so Math.Max clamps
								// negative starts.
								using (Pen pen = new Pen(Color.FromArgb(Math.Max((int) dblR, 0), Math.Max((int) dblG, 0), Math.Max((int) dblB, 0)), 1))
										gra.DrawLine(pen, rectButton.X, i, rectButton.Right, i);
						}
				}
				else 
				{
						// Resting gradient: it fades down from white. On tall buttons a channel
						// stops at 0, for example Red or Green after 83 rows at 3.1 each.
						double dblR = 255;
						double dblG = 255;
						double dblB = 255;

						for (int i=0; i < rectButton.Height; i++)
						{ 
								if (menuColorMode == EColorMode.Normal)
								{
										// In Normal mode only blue fades. For Height 20, the 19
										// rows end with blue at 255 - 19*1.1 = 234.1, drawn as
										// 234.
										dblB -= 1.1; 
								}
								else if (menuColorMode == EColorMode.Red)
								{
										dblG -= 3.1;
										dblB -= 3.1;
								}
								else if (menuColorMode == EColorMode.Green)
								{
										dblR -= 3.1;
										dblB -= 3.1;
								}
								else if (menuColorMode == EColorMode.Yellow)
								{
										// Yellow's blue reaches 0 after 42 rows (255 - 42*6.1 =
										// -1.2), and later rows draw it as 0.
										dblB -= 6.1;
								}

								using (Pen pen = new Pen(Color.FromArgb(Math.Max((int) dblR, 0), Math.Max((int) dblG, 0), Math.Max((int) dblB, 0)), 1))
										gra.DrawLine(pen, rectButton.X, i, rectButton.Right, i);
						}
				}

				// Raised look: lighter lines on the top and left, darker ones on the bottom and
				// right. The single-pixel fills soften the corners.
				if (blnUp)
				{	
						//upper left dark border
						gra.DrawLine(new Pen(Color.FromArgb(164,164,163), 1), rect.X+1, rect.Y, rect.Right-1, rect.Y);
						gra.DrawLine(new Pen(Color.FromArgb(141,141,139), 1), rect.X, rect.Y+1, rect.X, rect.Bottom-3);

						//lower right dark border
						gra.DrawLine(new Pen(Color.FromArgb (67,67,66), 1), rect.X+2, rect.Bottom, rect.Right-1, rect.Bottom);
						gra.DrawLine(new Pen(Color.FromArgb (67,67,66), 1), rect.Right, rect.Y+2, rect.Right, rect.Bottom-2);

						//lower right light border
						gra.DrawLine(new Pen(Color.FromArgb ( 218,218,218), 1), rect.X+3, rect.Bottom-1, rect.Right-2, rect.Bottom-1);
						gra.DrawLine(new Pen(Color.FromArgb (233,232, 224), 1), rect.Right-1, rect.Y+3, rect.Right-1, rect.Bottom-2);

						//lower corner between border and background
						gra.DrawLine(new Pen(Color.FromArgb (107,107,106), 1), rect.X, rect.Bottom-2, rect.X, rect.Bottom-1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb(141, 141, 139)), rect.X+1, rect.Bottom, 1, 1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb(160, 182, 195)), rect.X+1, rect.Bottom-1, 1, 1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb (202, 202, 201)), rect.X+1, rect.Y+1, 1, 1);

						gra.FillRectangle (new SolidBrush (Color.FromArgb (107, 107, 106)), rect.Right-1, rect.Bottom-1, 1, 1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb (107, 107, 106)), rect.Right, rect.Y+1, 1, 1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb (164, 164, 163)), rect.Right-1, rect.Y+1, 1, 1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb (164, 164, 163)), rect.Right, rect.Bottom-1, 1, 1);
				}

					else 
				{
		    		//upper left dark border
						gra.DrawLine(new Pen(Color.FromArgb (67,67,66), 1), rect.X+1, rect.Y, rect.Right-1, rect.Y);
						gra.DrawLine(new Pen(Color.FromArgb (67,67,66), 1), rect.X, rect.Y+1, rect.X, rect.Bottom-3);
						
						//lower right dark border
						gra.DrawLine(new Pen(Color.FromArgb (164,164,163), 1), rect.X+2, rect.Bottom, rect.Right-1, rect.Bottom);
						gra.DrawLine(new Pen(Color.FromArgb (141,141,139), 1), rect.Right, rect.Y+2, rect.Right, rect.Bottom-2);

						//upper left light border
						gra.DrawLine(new Pen(Color.FromArgb (218,218,218), 1), rect.X+3, rect.Y+1, rect.Right-2, rect.Y+1);
						gra.DrawLine(new Pen(Color.FromArgb (233,232, 224), 1), rect.X+1, rect.Y+3, rect.X+1, rect.Bottom-2);

						//lower corner between border and background
						gra.DrawLine(new Pen(Color.FromArgb (107,107,106), 1), rect.X, rect.Bottom-2, rect.X, rect.Bottom-1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb(141, 141, 139)), rect.X+1, rect.Bottom, 1, 1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb(160, 182, 195)), rect.X+1, rect.Bottom-1, 1, 1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb (107, 107, 106)), rect.X+1, rect.Y+1, 1, 1);
						gra.FillRectangle (new SolidBrush(Color.FromArgb (202, 202, 201)), rect.X+2, rect.Y+1, 1, 1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb (202, 202, 201)), rect.X+1, rect.Y+2, 1, 1);

						gra.FillRectangle (new SolidBrush (Color.FromArgb (107, 107, 106)), rect.Right, rect.Y+1, 1, 1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb (164, 164, 163)), rect.Right-1, rect.Y+1, 1, 1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb (164, 164, 163)), rect.Right, rect.Bottom-1, 1, 1);
						gra.FillRectangle (new SolidBrush (Color.FromArgb (202, 202, 201)), rect.Right-1, rect.Bottom-1, 1, 1);
				}
		}

		private void Paint3dRect (Graphics gra, Rectangle rect, Color colLight, Color colShade, bool blnUp)
		{
				if (rect.Width <= 1 || rect.Height <= 1)
						return;
				// A pressed frame swaps the two colours, so the shade falls on the top and left.
				if (mblnVage)
				{
					Color col1 = colLight;
					Color col2 = colShade;
					
					if (! blnUp)
					{
						col1 = colShade;
						col2 = colLight;
					}
						gra.DrawLine (new Pen(col1, 1), rect.Left, rect.Top, rect.Right, rect.Top);	
						gra.DrawLine (new Pen(col1, 1), rect.Left, rect.Top, rect.Left, rect.Bottom);	
						gra.DrawLine (new Pen(col2, 1), rect.Right, rect.Top, rect.Right, rect.Bottom);	
						gra.DrawLine (new Pen(col2, 1), rect.Left, rect.Bottom, rect.Right, rect.Bottom);	
			}
			else
			{
				int intAdjust = 0;
				// When focused with TabStop on, the whole frame moves one pixel inward on every
				// side.
				if (mblnFocused && this.TabStop)
					intAdjust = 1;

				if (blnUp)
				{	
					gra.DrawLine (new Pen(colLight, 1), rect.Left+intAdjust, rect.Top+intAdjust, rect.Right-intAdjust, rect.Top+intAdjust);	
					gra.DrawLine (new Pen(colLight, 1), rect.Left+intAdjust, rect.Top+intAdjust, rect.Left+intAdjust, rect.Bottom-intAdjust);	
					gra.DrawLine (new Pen(colShade, 1), rect.Right-1-intAdjust, rect.Top+1+intAdjust, rect.Right-1-intAdjust, rect.Bottom-intAdjust);	
					gra.DrawLine (new Pen(colShade, 1), rect.Left+1+intAdjust, rect.Bottom-1-intAdjust, rect.Right-intAdjust, rect.Bottom-1-intAdjust);	
					
					// A black outer edge on the right and bottom, drawn over the shade lines,
					// gives the raised button its depth.
					gra.DrawLine (new Pen(Color.Black, 1), rect.Right-intAdjust, rect.Top+intAdjust, rect.Right-intAdjust, rect.Bottom-intAdjust);	
					gra.DrawLine (new Pen(Color.Black, 1), rect.Left+intAdjust, rect.Bottom-intAdjust, rect.Right-intAdjust, rect.Bottom-intAdjust);	
				}
				else
				{
					// The width and height are reduced by 1 because DrawRectangle covers Width + 1
					// pixels. Without it, the right and bottom edges would fall outside rect.
					gra.DrawRectangle (new Pen(colShade, 1), rect.Left+intAdjust, rect.Top+intAdjust, rect.Width-2*intAdjust-1, rect.Height-2*intAdjust-1);	
				}
			}
		}

		//
		// Private Events
		//
		private void tpcButton_Load(object sender, System.EventArgs e)
		{
				// Runs once at Load. A menu assigned later through DropDownMenu gets no handlers
				// attached.
				if (mobjDropDownMenu != null)
				{
						mobjDropDownMenu.Disposed += new EventHandler(mobjDropDownMenu_Disposed);
						mobjDropDownMenu.Popup += new EventHandler(mobjDropDownMenu_Popup);
				}
		}

		private void tpcButton_MouseEnter(object sender, System.EventArgs e)
		{
				mblnMouseIsOver = true;
				this.Refresh ();
		}

		private void tpcButton_MouseLeave(object sender, System.EventArgs e)
		{
				// Clearing both down flags stops the button looking pressed if the pointer leaves
				// while it is held.
				mblnButtonIsDown = false;
				mblnDropDownIsDown = false;
				mblnMouseIsOver = false;
				this.Refresh ();
		}

		private void tpcButton_Resize(object sender, System.EventArgs e)
		{
				this.Refresh ();
		}

		private void tpcButton_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
				try
				{
						// Disarmed first, so only a press that reaches the button branch below can
						// let the resulting click through.
						mblnClickArmed = false;

						if (e.Button == System.Windows.Forms.MouseButtons.Left)
						{
								// mblnMouseIsOver is set by MouseEnter. A press arriving without
								// that event is ignored.
								if (mblnMouseIsOver)
								{
										// Decide what part of the control was clicked
										if (e.X < this.Width-mintDDWidth)
										{
												mblnButtonIsDown = true;
												mblnClickArmed = true;
										}
										else
										{
												mblnDropDownIsDown = true;

												// Pop up menu
												mblnMenuVisible = true;
												// Opens the menu at the control's bottom-left
												// corner. A null menu throws here, and the catch
												// resets the visible flag and skips the Refresh.
												mobjDropDownMenu.Show(this, new Point(0, this.Height));
												mblnMenuVisible = false;
										}
										this.Refresh ();
								}
						}
				}
				catch
				{
						// The menu could not be shown, so it is not visible
						mblnMenuVisible = false;
				}
		}

		private void tpcButton_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
				// Only the look is released here. The Click itself comes from the base control and
				// passes through the OnClick gate.
				mblnButtonIsDown = false;
				mblnDropDownIsDown = false;	
				this.Refresh ();
		}

		//
		// Public Properties
		//
		public System.Windows.Forms.ContextMenu DropDownMenu
		{
			get { return mobjDropDownMenu;}
			set 
			{ 
				// Compares references and repaints only on a real change. Event handlers are not
				// attached here.
				if (mobjDropDownMenu != value
)
				{
					mobjDropDownMenu = value;
					this.Refresh ();
				}
			}
		}

		private void mobjDropDownMenu_Popup(object sender, System.EventArgs e)
		{
		}

		private void mobjDropDownMenu_Disposed(object sender, System.EventArgs e)
		{
		}

		private void tpcButton_Enter(object sender, System.EventArgs e)
		{
				mblnFocused = true;
				this.Refresh ();
		}

		/// <summary>
		/// Raised from base.OnClick, which the override calls only while mblnClickArmed is set.
		/// </summary>
		private void tpcButton_Click(object sender, System.EventArgs e)
		{
				if (! mblnClickArmed)
				{

				}
		}

		private void tpcButton_Leave(object sender, System.EventArgs e)
		{
				mblnFocused = false;
				this.Refresh ();
		}

		private void tpcButton_MouseHover(object sender, System.EventArgs e)
		{
		}

		private void tpcButton_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Space only shows the pressed look. The click follows on KeyUp. Enter tries to click
			// at once, but OnClick still needs the armed flag.
			if (e.KeyCode == System.Windows.Forms.Keys.Space)
			{
				mblnButtonIsDown = true;
				this.Refresh ();
			}
			else if (e.KeyCode  == System.Windows.Forms.Keys.Enter)
					this.OnClick (new EventArgs());
		}

		private void tpcButton_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Space)
			{
				mblnButtonIsDown = false;
				// Repaints in the released state before the click is attempted.
				this.Refresh ();
				this.OnClick (new EventArgs());
			}
		}

		public  Image Image
		{
			get { return mobjImage;}
			set 
			{ 
				// This property and the ones below repaint only when the value actually changes.
				if (mobjImage != value)
				{
					mobjImage = value;
					this.Refresh ();
				}
			}
		}

		public ContentAlignment TextAlignment
		{
			get { return mobjTextAlignment;}
			set 
			{ 
				if (mobjTextAlignment != value)
				{
					mobjTextAlignment = value;
					this.Refresh ();
				}
			}
		}

		public bool Rounded
		{
			get { return mblnRounded;}
			set 
			{ 
				if (mblnRounded != value)
				{
					mblnRounded = value;
					this.Refresh ();
				}
			}
		}

		public bool AutoSize
		{
			get { return mblnAutoSize;}
			set 
			{ 
				if (mblnAutoSize != value)
				{
					mblnAutoSize = value;
					this.Refresh ();
				}
			}
		}

		public string Caption
		{
			get { return mstrText;}
			set 
			{ 
				// Strings compare by value, so setting the same caption again does not repaint.
				if (mstrText != value)
				{
					mstrText = value;
					this.Refresh ();
				}
			}
		}

		public EBorderStyle BorderStyle
		{
			get { return menuBorderStyle;}
			set 
			{ 
				if (menuBorderStyle != value)
				{
					menuBorderStyle = value;
					this.Refresh ();
				}
			}
		}

		public string ToolTip
		{
			get { return mstrToolTip;}
			set 
			{ 
				// No repaint is needed: the text is only registered with the ToolTip component,
				// which InitializeComponent sets to ShowAlways.
				if (mstrToolTip != value)
				{
					mstrToolTip = value;
					toolTip.SetToolTip (this, mstrToolTip);
				}
			}
		}

		public Boolean HasTextBox
		{
			get 
			{
				if (mobjTextBox != null)
					return true;
				else
					return false;
			}
			set 
			{ 
				// The text box is created only once, and removing it disposes it.
				if (mobjTextBox == null && value != false)
				{
					// The text box keeps its default position and size, and Enter in it is routed
					// to mobjTextBox_KeyDown.
					mobjTextBox = new System.Windows.Forms.TextBox();
					this.Controls.Add(mobjTextBox);
					mobjTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler (mobjTextBox_KeyDown);
					this.Refresh ();
				}
				else if (mobjTextBox != null && value == false)
				{
					// Removed from Controls before it is disposed, then the field is nulled so
					// HasTextBox reads false.
					this.Controls.Remove(mobjTextBox);
					mobjTextBox.Dispose();
					mobjTextBox = null;
					this.Refresh ();
				}
			}
		}

		/// <summary>
		/// Arms the gate just for this call so the click passes, then clears it. This also drops
		/// any arming left from an earlier mouse press.
		/// </summary>
		private void mobjTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
				if (e.KeyCode == System.Windows.Forms.Keys.Enter)
				{
						mblnClickArmed = true;
						this.OnClick (new EventArgs());
						mblnClickArmed = false;
				}
		}

		private void tpcButton_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
				mintMouseX = e.X;
				mintMouseY = e.Y;
		}

		public int TextWidth
		{
			get { return mintTextWidth;}
			set 
			{ 
				if (mintTextWidth != value)
				{
					mintTextWidth = value;
					this.Refresh ();
				}
			}
		}

		public string Data
		{
				get 
				{ 
						// Reads as an empty string when there is no text box, and the setter then
						// does nothing.
						if (mobjTextBox != null)
								return mobjTextBox.Text;
						else
								return "";
				}
				set 
				{ 
						if (mobjTextBox != null)
								mobjTextBox.Text = value;
				}
		}

		public EImageAlignment ImageAlignment
		{
			get { return menuImageAlignment;}
			set 
			{ 
				if (menuImageAlignment != value)
				{
					menuImageAlignment = value;
					this.Refresh ();
				}
			}
		}

		/// <summary>
		/// Read-only view of mblnMenuVisible, which MouseDown sets only around the menu's Show
		/// call.
		/// </summary>
		public Boolean IsMenuVisible
		{
			get  { return mblnMenuVisible;}
		}
	} // Class
} // namespace
