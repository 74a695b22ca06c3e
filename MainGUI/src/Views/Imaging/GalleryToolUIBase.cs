/*
 * Abstract base for tools that act on a FieldGallery: Link binds the tool to a gallery and makes
 * it the monitored control, and Active turns mouse input on or off. Turning Active on makes this
 * tool the gallery's active tool and calls Init. Turning it off may clear state, and frees the
 * gallery's active-tool slot only if this tool still holds it. Draw sets up a scaled, offset
 * graphics container and hands drawing to DrawLocal. Link must come before Active or Draw, since
 * both use the gallery field.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using DravoNia.Utility;
using DravoNia.Imaging;

using ValbeVio.MainGUI.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
	/// <summary>
	/// 用來發動 FieldGallery 的某些功能。
	/// 
	/// 在 GalleryUI.Active = True 的時候可以用 mouse
	/// 操作圖上區域，也可以把 mouse 移出 FieldGallery
	/// 再移回來，不會改變操作中的區域。使用者不可用
	/// GalleryUI.Dispose()。要完全結束使用 GalleryUI
	/// 時，將 GalleryUI.Active 設 False 即可。設定
	/// GalleryUI.Active = True 時可以當作重新使用。
	/// </summary>
	public abstract class GalleryToolUIBase : UIEventMonitor, IGalleryTool
	{
		protected FieldGallery gallery = null;
		public bool ClearOnInactive = true;

		// Constructor

		public GalleryToolUIBase()
		{
			// A new tool ignores mouse events until Active is set true.
			InputEnabled = false;
		}

		// Others

		public virtual void Link(FieldGallery gallery)
		{
			if(gallery == null)
				throw new ArgumentNullException();

			this.gallery = gallery;
			this.Control = gallery;
		}

		/// <summary>
		/// 清除資料。
		/// </summary>
		public virtual void Clear()
		{
			ClearState();
		}

		public virtual void UpdateForReorder(int[] map)
		{
			// Any reorder just deactivates the tool, which also clears it when ClearOnInactive is
			// true.
			Active = false;
		}

		// Virtuals

		public abstract string Name {get;}

		/// <summary>
		/// 初始化。
		/// </summary>
		public abstract void Init();

		/// <summary>
		/// 檢查視,在場景是否有物件需要繪圖。
		/// </summary>
		public abstract bool CheckVisible(int locale);

		/// <summary>
		/// 繪圖。
		/// </summary>
		public virtual bool Draw(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
		{
			PointF offset = gallery.GetOffset(locale);
			// Moves the clip into DrawLocal's local coordinates; offset (10,5) turns clip origin
			// (30,20) into (20,15).
			clip = clip.Add(-offset.X, -offset.Y);

			GraphicsContainer gc = g.BeginContainer();
			g.ScaleTransform(scale, scale, MatrixOrder.Prepend);
			// With Prepend, points are translated by the offset first, then scaled.
			g.TranslateTransform(offset.X, offset.Y, MatrixOrder.Prepend);
			g.InterpolationMode = InterpolationMode.NearestNeighbor;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			try
			{
				return DrawLocal(locale, g, clip, z, t, scale);
			}
			finally
			{
				// Restores the caller's transform and modes even if DrawLocal throws.
				g.EndContainer(gc);
			}
		}
		protected abstract bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale);

		public virtual bool Active
		{
			get { return InputEnabled; }
			set
			{
				// Repeating the current value does nothing, so Init or Clear runs only on a real
				// change.
				if(InputEnabled == value)
					return;

				InputEnabled = value;

				if(value == true)
				{
					gallery.ActiveTool = this;
					Init();
				}
				else
				{
					if(ClearOnInactive == true)
						Clear();
					if(gallery.ActiveTool == this)
						gallery.ActiveTool = null;
				}
			}
		}

		public virtual bool EnableMiniMapInput
		{
			get { return false; }
		}

		public static Cursor GrabOffCursor = new Cursor(Properties.Resources.GrabberOff.ToBitmap().GetHicon());
		public static Cursor GrabOnCursor = new Cursor(Properties.Resources.GrabberOn.ToBitmap().GetHicon());
	}
}
