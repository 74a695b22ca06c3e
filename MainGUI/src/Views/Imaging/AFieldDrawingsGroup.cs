/*
 * Base for a field view that draws overlays of type T, built lazily. List and Draw call
 * EnsureInit. Init clears earlier contents, has the subclass fill a plain list through
 * InitInternal and wraps that list in a DrawingList. Clear and Cleanup dispose the overlays.
 * innerlist and list hold the same items in the same order.
 */
namespace ValbeVio.MainGUI.Views.Imaging
{
	public abstract class AFieldDrawingsGroup<T> : AFieldView where T : class, MainGUI.Utility.IDrawing
	{
		protected MainGUI.Utility.DrawingList<T> list;

		protected System.Collections.Generic.List<T> innerlist;

		protected bool DisposeDrawings = true;

		public MainGUI.Utility.DrawingList<T> List
		{
			get
			{
				return EnsureInit();
			}
		}

		public T LastHit
		{
			get
			{
				if (list != null && list.LastHit >= 0 && list.LastHit < list.Count)
				{
					return list[list.LastHit];
				}
				return null;
			}
		}

		public AFieldDrawingsGroup(DravoNia.Imaging.Field fov)
			: base(fov)
		{
		}

		protected abstract void InitInternal(System.Collections.Generic.List<T> overlays);

		protected virtual MainGUI.Utility.DrawingList<T> EnsureInit()
		{
			if (list == null)
			{
				Init();
			}
			return list;
		}

		public virtual void Remove(T obj)
		{
			// The index is taken from innerlist before the item is removed from it, which relies
			// on both lists matching. Add and Remove assume Init has already run.
			list.Remove(innerlist.IndexOf(obj));
			innerlist.Remove(obj);
		}

		public virtual void Add(T obj)
		{
			list.Add(obj);
			innerlist.Add(obj);
		}

		public virtual void Init()
		{
			if (innerlist != null)
			{
				Clear();
			}
			innerlist = new System.Collections.Generic.List<T>();
			InitInternal(innerlist);
			list = new MainGUI.Utility.DrawingList<T>(innerlist);
		}

		protected override void Cleanup()
		{
			Clear();
			base.Cleanup();
		}

		protected void Clear()
		{
			if (innerlist == null)
			{
				return;
			}
			// The fields are nulled first, so the view is uninitialized before the overlays are
			// disposed. When DisposeDrawings is false the overlays are only dropped.
			list = null;
			System.Collections.Generic.List<T> oldList = innerlist;
			innerlist = null;
			if (DisposeDrawings)
			{
				for (int i = 0; i < oldList.Count; i++)
				{
					if (oldList[i] != null)
					{
						oldList[i].Controller = null;
						oldList[i].Dispose();
					}
				}
			}
			oldList.Clear();
		}

		public override bool HitTest(System.Drawing.PointF pt, int z, int t, float scale, float minTarget)
		{
			if (!Visible)
			{
				return false;
			}
			System.Drawing.PointF location = Location;
			// The point is shifted into local coordinates by subtracting Location.
			return List.HitTest(DravoNia.Utility.DrawUtil.Add(pt, -location.X, -location.Y), z, t, scale, minTarget);
		}

		public override bool Draw(System.Drawing.Graphics g, System.Drawing.RectangleF clip, int z, int t, float scale)
		{
			if (!Visible)
			{
				return false;
			}
			EnsureInit();
			System.Drawing.PointF location = Location;
			// Nothing is drawn when the clip misses this view's bounds. The remaining clip is then
			// shifted into local coordinates.
			clip = System.Drawing.RectangleF.Intersect(clip, GetBounds(z, t, scale));
			if (clip.IsEmpty)
			{
				return false;
			}
			clip = DravoNia.Utility.DrawUtil.Add(clip, -location.X, -location.Y);
			System.Drawing.Drawing2D.GraphicsContainer container = g.BeginContainer();
			// Both transforms are prepended, so points are translated before they are scaled. With
			// Location (10,20) and scale 2, local point (5,5) maps to (30,50). The container
			// restores the graphics state afterwards.
			g.ScaleTransform(scale, scale, System.Drawing.Drawing2D.MatrixOrder.Prepend);
			g.TranslateTransform(location.X, location.Y, System.Drawing.Drawing2D.MatrixOrder.Prepend);
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			bool result = DrawLocal(g, clip, z, t, scale);
			g.EndContainer(container);
			return result;
		}

		protected virtual bool DrawLocal(System.Drawing.Graphics g, System.Drawing.RectangleF clip, int z, int t, float scale)
		{
			return List.Draw(g, clip, z, t, scale);
		}
	}
}
