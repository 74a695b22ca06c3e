/*
 * A WinForms control that shows an enlarged view of the screen area under the cursor, with the
 * image supplied by an IMagnifiable source. MagnifyAtCursor first sizes an off-screen bitmap to
 * the panel and takes the pixel grid off the surface. It then asks the source for the area around
 * the cursor, scales it three times into that bitmap and copies the bitmap to the panel. When the
 * source's own scale is below one third, it hands off to showUnscaledAtCursor, which stretches the
 * source's image over the whole panel. A double-click on the grid toggles a flag that stops grid
 * mouse events reaching the panel's own handlers.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DravoNia.Recipe;
using ValbeVio.MainGUI.Views.Visualization2D.Subcontrols;

namespace ValbeVio.MainGUI.Examination.Magnifier {
	public class MagnifierPanel : UserControl {
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Holds eleven text columns; the constructor sets each to width 22, and the row template
		/// height is also 22.
		/// </summary>
		private DataGridView pixelGrid;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn8;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn9;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn10;
		private DataGridViewTextBoxColumn dataGridViewTextBoxColumn11;

		public DataGridView PixelGrid {
			get { return pixelGrid; }
		}

		/// <summary>
		/// Magnification; each source pixel becomes 3x3 panel pixels.
		/// </summary>
		protected float scaleFactor = 3.0f;
		/// <summary>
		/// Equals the grid's eleven columns.
		/// </summary>
		protected int gridSize = 11;
		protected Graphics graphics;
		protected Bitmap bufferImage;
		/// <summary>
		/// Starts false; only the grid's double-click handler changes it.
		/// </summary>
		protected bool parked;

		public MagnifierPanel() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Eleven columns of 22 pixels take 242 pixels, which fits inside the 245-pixel panel.
			foreach (DataGridViewColumn column in pixelGrid.Columns) {
				column.Width = 22;
			}
			pixelGrid.MouseMove += pixelGrid_MouseMove;
			pixelGrid.MouseClick += pixelGrid_MouseClick;
			pixelGrid.DoubleClick += pixelGrid_DoubleClick;
			// Drawing goes to a Graphics held for the life of the control, not through Paint, so
			// drawn content is not redrawn after an invalidate.
			graphics = this.CreateGraphics();
			graphics.SmoothingMode = SmoothingMode.HighSpeed;
			graphics.CompositingQuality = CompositingQuality.HighSpeed;
			graphics.PixelOffsetMode = PixelOffsetMode.HighSpeed;
			graphics.InterpolationMode = InterpolationMode.Low;
		}

		/// <summary>
		/// Keeps bufferImage the same pixel size as the panel, so the final copy in MagnifyAtCursor
		/// maps one to one; the old bitmap is disposed before it is replaced.
		/// </summary>
		protected void updateBufferImageSize() {
			int width = this.Bounds.Width;
			int height = this.Bounds.Height;
			// The buffer is rebuilt only when the size changes.
			if (bufferImage == null || bufferImage.Width != width || bufferImage.Height != height) {
				if (bufferImage != null) bufferImage.Dispose();
				bufferImage = new Bitmap(width, height);
			}
		}

		/// <summary>
		/// The source receives the cursor in screen coordinates and the panel size; the image it
		/// returns is disposed after drawing.
		/// </summary>
		protected void showUnscaledAtCursor(IMagnifiable control) {
			if (control == null) return;
			Point cursorPos = new Point(Cursor.Position.X, Cursor.Position.Y);
			Size screenSize = new Size(this.Bounds.Width, this.Bounds.Height);
			Rectangle previewRect = new Rectangle();
			var magnifyImage = control.GetMagnifyImageUnscaled(cursorPos, screenSize, ref previewRect);
			if (magnifyImage == null) {
				// draw erasing background
				graphics.Clear(BackColor);
				// Lets the base paint run on the cleared surface when there is no image.
				base.OnPaint(new PaintEventArgs(graphics, new Rectangle(0, 0, this.Bounds.Width, this.Bounds.Height)));
				return;
			}
			var bufferGraphics = Graphics.FromImage(bufferImage);
			try {
				var bufferRect = new Rectangle(0, 0, this.Bounds.Width, this.Bounds.Height);
				// The image is stretched to fill the whole panel.
				graphics.DrawImage(
					magnifyImage,
					bufferRect,
					new Rectangle(0, 0, magnifyImage.Width, magnifyImage.Height),
					GraphicsUnit.Pixel);
			} finally {
				bufferGraphics?.Dispose();
				magnifyImage.Dispose();
			}
		}

		public void MagnifyAtCursor(IMagnifiable control) {
			if (control == null) return;
			// Runs before either drawing path, so bufferImage exists and matches the current panel
			// size.
			updateBufferImageSize();
			// Taking the grid out of Controls and hiding it leaves the panel surface free for
			// direct drawing.
			this.Controls.Remove(pixelGrid);
			pixelGrid.Visible = false;
			// Source area in image pixels: 245 / 3 rounds to 82 pixels, centred on the cursor.
			int width = (int)Math.Round(this.Bounds.Width / scaleFactor);
			int height = (int)Math.Round(this.Bounds.Height / scaleFactor);
			int dx = width / 2;
			int dy = height / 2;
			// Cursor.Position is in screen coordinates, so origRect is passed to the source in
			// screen space.
			int centerX = Cursor.Position.X;
			int centerY = Cursor.Position.Y;
			var origRect = new Rectangle(centerX - dx, centerY - dy, width, height);
			var allowRect = new Rectangle(centerX - dx, centerY - dy, width, height);

			// this is too small to display
			if (control.ScaleFactor < 1 / scaleFactor) {
				showUnscaledAtCursor(control);
				return;
			}

			// allowRect may come back smaller than origRect when the area is clipped at the image
			// edge.
			var magnifyImage = control.GetMagnifyImage(origRect, ref allowRect);
			try {
				if (magnifyImage == null) {
					// draw erasing background
					graphics.Clear(BackColor);
					base.OnPaint(new PaintEventArgs(graphics, new Rectangle(0, 0, this.Bounds.Width, this.Bounds.Height)));
					return;
				}

				var bufferGraphics = Graphics.FromImage(bufferImage);
				try {
					// An 82x82 image scales to 246x246, one pixel more than the 245-pixel buffer;
					// drawing outside the bitmap is clipped.
					var bufferRect = new Rectangle(
						0,
						0,
						(int)Math.Round(magnifyImage.Width * scaleFactor),
						(int)Math.Round(magnifyImage.Height * scaleFactor));
					// For a clipped area the buffer is cleared, and the image is offset so it
					// stays where it would sit unclipped.
					if (allowRect.Width < origRect.Width || allowRect.Height < origRect.Height) {
						bufferGraphics.Clear(BackColor);
						// Example: if the area is clipped by 10 pixels on the left, allowRect.X -
						// origRect.X is 10, so the image starts at x = 30 in the buffer.
						bufferRect.Location = new Point(
							(int)Math.Round((allowRect.X - origRect.X) * scaleFactor),
							(int)Math.Round((allowRect.Y - origRect.Y) * scaleFactor));
					}
					bufferGraphics.DrawImage(
						magnifyImage,
						bufferRect,
						new Rectangle(0, 0, magnifyImage.Width, magnifyImage.Height),
						GraphicsUnit.Pixel);
				} finally {
					bufferGraphics?.Dispose();
				}
				// Drawing the finished buffer in one step keeps the panel from showing half-drawn
				// frames.
				graphics.DrawImage(
					bufferImage,
					new Rectangle(0, 0, this.Bounds.Width, this.Bounds.Height),
					new Rectangle(0, 0, bufferImage.Width, bufferImage.Height),
					GraphicsUnit.Pixel);
			} finally {
				// Runs on the early return for a missing image too, because that return is inside
				// the try; the null check skips the dispose there.
				magnifyImage?.Dispose();
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
			this.pixelGrid = new DataGridView();
			this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn3 = new DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn4 = new DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn5 = new DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn6 = new DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn7 = new DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn8 = new DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn9 = new DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn10 = new DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn11 = new DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)(this.pixelGrid)).BeginInit();
			this.SuspendLayout();
			//
			// pixelGrid
			//
			this.pixelGrid.AllowUserToAddRows = false;
			this.pixelGrid.AllowUserToDeleteRows = false;
			this.pixelGrid.AllowUserToResizeColumns = false;
			this.pixelGrid.AllowUserToResizeRows = false;
			this.pixelGrid.ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
			this.pixelGrid.ColumnHeadersVisible = false;
			this.pixelGrid.Columns.AddRange(new DataGridViewColumn[] {
				this.dataGridViewTextBoxColumn1,
				this.dataGridViewTextBoxColumn2,
				this.dataGridViewTextBoxColumn3,
				this.dataGridViewTextBoxColumn4,
				this.dataGridViewTextBoxColumn5,
				this.dataGridViewTextBoxColumn6,
				this.dataGridViewTextBoxColumn7,
				this.dataGridViewTextBoxColumn8,
				this.dataGridViewTextBoxColumn9,
				this.dataGridViewTextBoxColumn10,
				this.dataGridViewTextBoxColumn11});
			cellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			cellStyle.BackColor = SystemColors.Window;
			cellStyle.Font = new Font("Tahoma", 6.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			cellStyle.ForeColor = SystemColors.ControlText;
			cellStyle.SelectionBackColor = SystemColors.Highlight;
			cellStyle.SelectionForeColor = SystemColors.HighlightText;
			cellStyle.WrapMode = DataGridViewTriState.False;
			this.pixelGrid.DefaultCellStyle = cellStyle;
			this.pixelGrid.Dock = DockStyle.Fill;
			this.pixelGrid.Location = new Point(0, 0);
			this.pixelGrid.Name = "pixelGrid";
			this.pixelGrid.RowHeadersVisible = false;
			this.pixelGrid.RowTemplate.Height = 22;
			this.pixelGrid.ScrollBars = ScrollBars.None;
			this.pixelGrid.Size = new Size(245, 245);
			this.pixelGrid.TabIndex = 0;
			//
			// dataGridViewTextBoxColumn1 .. dataGridViewTextBoxColumn11
			//
			this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
			this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
			this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
			this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
			this.dataGridViewTextBoxColumn5.Name = "dataGridViewTextBoxColumn5";
			this.dataGridViewTextBoxColumn6.Name = "dataGridViewTextBoxColumn6";
			this.dataGridViewTextBoxColumn7.Name = "dataGridViewTextBoxColumn7";
			this.dataGridViewTextBoxColumn8.Name = "dataGridViewTextBoxColumn8";
			this.dataGridViewTextBoxColumn9.Name = "dataGridViewTextBoxColumn9";
			this.dataGridViewTextBoxColumn10.Name = "dataGridViewTextBoxColumn10";
			this.dataGridViewTextBoxColumn11.Name = "dataGridViewTextBoxColumn11";
			//
			// MagnifierPanel
			//
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BorderStyle = BorderStyle.FixedSingle;
			this.Name = "MagnifierPanel";
			this.Size = new Size(245, 245);
			((System.ComponentModel.ISupportInitialize)(this.pixelGrid)).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Each double-click flips parked, so a second double-click resumes forwarding of grid
		/// mouse events.
		/// </summary>
		private void pixelGrid_DoubleClick(object sender, EventArgs e) {
			parked = !parked;
		}

		private void pixelGrid_MouseMove(object sender, MouseEventArgs e) {
			// While parked, grid mouse events are not passed on to the panel.
			if (parked) return;
			this.OnMouseMove(e);
		}

		private void pixelGrid_MouseClick(object sender, MouseEventArgs e) {
			if (parked) return;
			this.OnMouseClick(e);
		}
	}
}
