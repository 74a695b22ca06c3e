/*
 * Dialog for editing a rectangle through its center, width and height, kept inside a bounding
 * area. The constructor clips the input rectangle to that area, sets the spinner limits and fills
 * the spinners with their change handlers detached, so filling raises nothing. After that, each
 * spinner change recomputes the limits, updates modifiedRect and passes it to ROIModified so a
 * caller can preview it. Apply or Enter close with OK, Cancel or Escape with Cancel, and the
 * caller then reads modifiedRect.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

namespace ValbeVio.RalnoTec.Controls {
	
	[Spec(387)]
	[Spec(383)]
	[Spec(384)]
	[Spec(385)]
	[Spec(386)]
	public partial class ROIProperties : Form {
		
		Rectangle baseRect = Rectangle.Empty;
		Rectangle bounds = Rectangle.Empty;
		/// <summary>
		/// The edited rectangle, read by the caller after the dialog closes; every handler and
		/// limit calculation works from it.
		/// </summary>
		public Rectangle modifiedRect = Rectangle.Empty;
		
		public ROIProperties(Rectangle inputBounds, Rectangle inputRect) {
			bounds = inputBounds;
			baseRect = inputRect;
			modifiedRect = new Rectangle(inputRect.Location, inputRect.Size);
			
			InitializeComponent();
			// With no overlap between the input rectangle and the area, the result is
			// Rectangle.Empty.
			modifiedRect = Rectangle.Intersect(modifiedRect, bounds);
			RefreshMinMax();
			// Handlers stay detached while the spinners are filled, otherwise each assignment
			// would rebuild modifiedRect from half-filled values.
			HookupValueChanged(false);
			numeric_X.Value = GetModifiedRectCenterX();
			numeric_Y.Value = GetModifiedRectCenterY();
			numeric_Height.Value = modifiedRect.Height;
			numeric_Width.Value = modifiedRect.Width;
			HookupValueChanged(true);
		}
		
		void HookupValueChanged(bool on) {
			if (on) {
				this.numeric_X.ValueChanged += new System.EventHandler(this.numeric_X_ValueChanged);
				this.numeric_Y.ValueChanged += new System.EventHandler(this.numeric_Y_ValueChanged);
				this.numeric_Height.ValueChanged += new System.EventHandler(this.numeric_Height_ValueChanged);
				this.numeric_Width.ValueChanged += new System.EventHandler(this.numeric_Width_ValueChanged);
			} else {
				this.numeric_X.ValueChanged -= new System.EventHandler(this.numeric_X_ValueChanged);
				this.numeric_Y.ValueChanged -= new System.EventHandler(this.numeric_Y_ValueChanged);
				this.numeric_Height.ValueChanged -= new System.EventHandler(this.numeric_Height_ValueChanged);
				this.numeric_Width.ValueChanged -= new System.EventHandler(this.numeric_Width_ValueChanged);
			}
		}
		
		void RefreshMinMax() {
			// Setting Minimum or Maximum can clamp a spinner's Value and raise ValueChanged, so
			// handlers are detached to keep limit changes out of the handlers.
			HookupValueChanged(false);
			
			// Limits come from the rectangle as it currently stands, and only the area's width and
			// height are used. Example: area width 100, rectangle X 30 and width 20 give center X
			// 40, an X range of 10 to 90, and a width maximum of min(120, 81) = 81.
			numeric_X.Minimum = ( modifiedRect.Width / 2 );
			numeric_X.Maximum = ( bounds.Width - (modifiedRect.Width / 2) );
			
			numeric_Y.Minimum = ( modifiedRect.Height / 2 );
			numeric_Y.Maximum = ( bounds.Height - (modifiedRect.Height / 2) );
			
			numeric_Width.Minimum = 0;
			numeric_Width.Maximum = (bounds.Width - GetModifiedRectCenterX() ) * 2;
			numeric_Width.Maximum = Math.Min(numeric_Width.Maximum, GetModifiedRectCenterX() * 2 + 1);
			
			numeric_Height.Minimum = 0;
			numeric_Height.Maximum = (bounds.Height - GetModifiedRectCenterY() ) * 2;
			numeric_Height.Maximum = Math.Min(numeric_Height.Maximum, GetModifiedRectCenterY() * 2 + 1);
			
			HookupValueChanged(true);
		}
		
		void numeric_X_ValueChanged(object sender, EventArgs e) {
			RefreshMinMax();
			
			// Shifts the rectangle so its center matches the spinner while keeping its size, using
			// the same rounding as GetModifiedRectCenterX so the center reads back as the spinner
			// value.
			modifiedRect.X = decimal.ToInt32(numeric_X.Value) - (int)Math.Round( (modifiedRect.Width / 2.0), 0);
			
			if (ROIModified != null) {ROIModified(modifiedRect);}
		}
		
		void numeric_Y_ValueChanged(object sender, EventArgs e) {
			RefreshMinMax();
			
			modifiedRect.Y = decimal.ToInt32(numeric_Y.Value) - (int)Math.Round( (modifiedRect.Height / 2.0), 0);
			
			if (ROIModified != null) {ROIModified(modifiedRect);}
		}
		
		void numeric_Width_ValueChanged(object sender, EventArgs e) {
			RefreshMinMax();
			// Width and height changes rebuild the whole rectangle from all four spinner values
			// around the spinner center.
			SetRectFromForm();
			
			if (ROIModified != null) {ROIModified(modifiedRect);}
		}
		
		void SetRectFromForm() {
			modifiedRect = DrawUtil.CreateRectAroundCenter(
				new Point(decimal.ToInt32(numeric_X.Value),decimal.ToInt32(numeric_Y.Value)),
				decimal.ToInt32(numeric_Width.Value),
				decimal.ToInt32(numeric_Height.Value)
			);
		}
		
		void numeric_Height_ValueChanged(object sender, EventArgs e) {
			RefreshMinMax();
			SetRectFromForm();
			
			if (ROIModified != null) {ROIModified(modifiedRect);}
		}
		
		void btn_Apply_Click(object sender, EventArgs e) {
			this.DialogResult = DialogResult.OK;
		}
		
		void btn_Cancel_Click(object sender, EventArgs e) {
			this.DialogResult = DialogResult.Cancel;
		}
		
		void ROIProperties_KeyDown(object sender, KeyEventArgs e) {
			switch (e.KeyCode) {
				case Keys.Escape:
					this.DialogResult = DialogResult.Cancel;
					e.Handled = true;
					return;
				case Keys.Enter:
					this.DialogResult = DialogResult.OK;
					e.Handled = true;
					return;
			}
		}
		
		int GetModifiedRectCenterX() {
			// Math.Round rounds halves to even by default: X 10 with width 5 gives 10 + 2 = 12,
			// and with width 7 gives 10 + 4 = 14.
			return this.modifiedRect.Location.X + (int)Math.Round( (this.modifiedRect.Width / 2.0), 0);
		}
		
		int GetModifiedRectCenterY() {
			return this.modifiedRect.Location.Y + (int)Math.Round( (this.modifiedRect.Height / 2.0), 0);
		}
	}
}
