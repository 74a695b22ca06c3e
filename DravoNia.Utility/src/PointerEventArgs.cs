using System;
using System.Drawing;
using System.Windows.Forms;

namespace DravoNia.Utility
{
	/// <summary>
	/// A mouse event with where it happened in the view's world: the world location, the Z and T
	/// planes, the world scale of the view, and how long the button was held.
	/// </summary>
	public class PointerEventArgs : MouseEventArgs
	{
		/// <summary>A pointer far outside any view, for hit tests that must hit nothing.</summary>
		public static readonly PointerEventArgs MinLocation = new PointerEventArgs(MouseButtons.None, 0,
			new Point(int.MinValue, int.MinValue), new PointF(float.MinValue, float.MinValue), 0, 0, 1f, 0, TimeSpan.Zero);

		public PointerEventArgs(MouseButtons button, int clicks, Point location, PointF worldLoc, int z, int t, float worldScale, int delta, TimeSpan duration)
			: base(button, clicks, location.X, location.Y, delta)
		{
			WorldLoc = worldLoc;
			Z = z;
			T = t;
			WorldScale = worldScale;
			Duration = duration;
		}

		/// <summary>The same pointer with another duration.</summary>
		public PointerEventArgs(PointerEventArgs e, TimeSpan duration)
			: this(e.Button, e.Clicks, e.Location, e.WorldLoc, e.Z, e.T, e.WorldScale, e.Delta, duration)
		{
		}

		public PointF WorldLoc { get; private set; }
		public int Z { get; private set; }
		public int T { get; private set; }
		public float WorldScale { get; private set; }
		public TimeSpan Duration { get; private set; }
	}
}
