using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

using ValbeVio.MainGUI.Utility;
using DravoNia.Utility;


namespace ValbeVio.MainGUI.Utility
{
	/// <summary>
	/// Provides an abstract class for a drawing.
	/// </summary>
	public abstract class DrawingBase : DisposableBase, IDrawing
	{

		#region Fields and Properties

		protected object tag;   // optional property object

		protected IController controller;
		protected int updating = 0;
		protected bool invalidated = false;


		protected bool visible = true; // determines whether the drawing is interactive/drawn
		protected float alpha = 1f;    // determines transparency of the drawing. 1f=opaque, 0f=transparent



		/// <summary>
		/// Determines whether the drawing can paint.
		/// </summary>
		public virtual bool Visible
		{
			// A drawing with zero opacity, or one that has been disposed, counts as hidden even
			// when visible is set.
			get { return visible && alpha > 0 && !isDisposed; }
			set
			{
				if (visible != value)
				{
					visible = value;
					// Outside an update block, a change marks nothing and does not repaint; the
					// caller must invalidate.
					if (updating > 0) invalidated = true;
				}
			}
		}

		public virtual float Opacity
		{
			get { return alpha; }
			set
			{
				if (value < 0f || value > 1f)
					throw new ArgumentOutOfRangeException("Opacity", value, "Opacity must be between 0 and 1.");

				if (alpha != value)
				{
					alpha = value;
					if (updating > 0) invalidated = true;
				}
			}
		}

		public virtual object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		private Font font;


		public IController Controller
		{
			get { return controller; }
			set { controller = value; }
		}
		public Control ContainerControl
		{
			get
			{
				return controller == null ? null : controller.FindHost();
			}
		}
		public Form ContainerForm
		{
			get
			{
				return controller == null ? null : controller.FindForm();
			}
		}

		public Font Font
		{
			get
			{
				// Falls back to the host control's font, then the system default, so a font is
				// always returned.
				if (font != null) return font;
				if (controller != null)
				{
					Control host = controller.FindHost();
					if (host != null) return host.Font;
				}
				return Control.DefaultFont;
			}
			set { font = value; }
		}
		#endregion
		#region Disposal

		protected override void Cleanup()
		{
			if (controller != null)
			{
				// Removes itself from its owner so the controller does not keep a disposed
				// drawing.
				controller.RemoveDrawing(this);
				controller = null;
			}
		}

		/// <summary>
		/// Forcefully raises the IsDisposed flag back to false.
		/// </summary>
		public virtual void Resurrect()
		{
			isDisposed = false;
		}

		#endregion



		#region Painting Functions

		public abstract bool Draw(Graphics g, RectangleF clip, int z, int t, float scale);

		public virtual bool Draw(Graphics g)
		{
			return Draw(g, GetBounds(0, 0, 1f), 0, 0, 1f);
		}

		public virtual bool HitTest(PointF pt, int z, int t, float scale, float minTarget)
		{
			return HitTest(pt, GetBounds(z, t, scale), minTarget);
		}
		/// <summary>
		/// Tests whether a point intersects with this drawing.
		/// </summary>
		protected bool HitTest(PointF pt, RectangleF bounds, float minTarget)
		{
			if (DrawUtil.IsNaRect(bounds))
				return false;

			// Grows a small box around its centre up to minTarget. A 2-wide box with minTarget 6
			// gets X moved back by 2 and a width of 6.
			float widthDiff = minTarget - bounds.Width;
			if (widthDiff > 0)
			{
				bounds.X -= widthDiff / 2;
				bounds.Width += widthDiff;
			}
			float heightDiff = minTarget - bounds.Height;
			if (heightDiff > 0)
			{
				bounds.Y -= heightDiff / 2;
				bounds.Height += heightDiff;
			}

			return bounds.Contains(pt);
		}




		/// <summary>
		/// Creates a region object with this drawing's boundaries.
		/// </summary>
		public virtual Region GetRegion(int z, int t, float scale)
		{
			return new Region(GetBounds(z, t, scale));
		}
		/// <summary>
		/// Gets the boundaries of this drawing.
		/// </summary>
		public abstract RectangleF GetBounds(int z, int t, float scale);
		/// <summary>
		/// Gets the boundaries of this drawing.
		/// </summary>
		public virtual RectangleF GetBounds()
		{
			return GetBounds(0, 0, 1f);
		}

		#endregion

		#region Control Refresh Methods

		public virtual void InvalidateControls()
		{
			if (updating > 0) return;
			if (controller != null)
				controller.Invalidate();
		}
		public virtual void InvalidateControls(RectangleF area)
		{
			if (updating > 0) return;
			if (controller != null)
				controller.Invalidate(area);
		}
		public virtual void UpdateControls()
		{
			if (updating > 0) return;
			if (controller != null)
				controller.Update();
		}
		public virtual void RefreshControls()
		{
			if (updating > 0) return;
			if (controller != null)
				controller.Refresh();
		}


		public virtual void BeginUpdate()
		{
			updating++;
		}
		public virtual void EndUpdate(bool refresh)
		{
			if (updating == 0) return;
			// Repaints only when the outermost block closes. invalidated is reset only there, so a
			// change marked before a nested block ends is still repainted.
			if (--updating == 0)
			{
				if (invalidated)
					InvalidateControls();
				if (refresh)
					UpdateControls();
				invalidated = false;
			}
		}

		#endregion


		#region IDrawing Implementation

		event EventHandler IDrawing.Disposed
		{
			add { base.Disposed += value; }
			remove { base.Disposed -= value; }
		}
		bool IDrawing.IsDisposed
		{
			[DebuggerStepThrough]
			get { return base.IsDisposed; }
		}

		#endregion
	}
}
