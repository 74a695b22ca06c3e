using System;
using System.Drawing;
using System.Reflection;
using System.Runtime;
using System.ComponentModel;
using DravoNia.Utility;

namespace FENDEVO
{
	/// <summary> 
    /// This is a two dimensional ROI structure similar to IpRect. 
    /// It defines a rectangular region of interest, and additionally a 
    /// label field that can be used to keep the label value of the 
    /// connected component as the ROI was created.
    /// </summary>
	public partial class SVRoi : WrapperType
    {
		//! Internal reference
		unsafe protected Roi* roi;

		//! Native accessors

		unsafe public override IntPtr Native
		{
			get
			{
				return (IntPtr)roi;
			}
			set
			{
				roi = (Roi*)value.ToPointer();
			}
		}

		[Category("Components")]
		unsafe public int X0
		{
			get
			{
				// Reads native memory directly, so Native must already be set before any
				// coordinate access.
				return roi[0].x0;
			}
			set
			{
				roi[0].x0 = value;
			}
		}

		[Category("Components")]
		unsafe public int Y0
		{
			get
			{
				return roi[0].y0;
			}
			set
			{
				roi[0].y0 = value;
			}
		}

		[Category("Components")]
		unsafe public int X1
		{
			get
			{
				return roi[0].x1;
			}
			set
			{
				roi[0].x1 = value;
			}
		}

		[Category("Components")]
		unsafe public int Y1
		{
			get
			{
				return roi[0].y1;
			}
			set
			{
				roi[0].y1 = value;
			}
		}

		unsafe public SVRoi()
		{
			roi = (Roi*)Module1.@new((ulong)sizeof(Roi));
		}

		/// <summary>
		/// A ROI with inclusive bounds.
		/// </summary>
		public SVRoi(int x0, int y0, int x1, int y1) : this()
		{
			Set(x0, y0, x1, y1);
		}

		public void Set(int x0, int y0, int x1, int y1)
		{
			X0 = x0;
			Y0 = y0;
			X1 = x1;
			Y1 = y1;
		}

		[Category("Info")]
		public int Width
		{
			get
			{
				// Bounds are inclusive: x0=2 and x1=5 give a width of 4.
				return 1 - X0 + X1;
			}
			set
			{
				// Zero or negative values are ignored, so the ROI can never become empty or
				// inverted through this setter.
				if (value > 0)
					X1 = X0 + value - 1;
			}
		}

		[Category("Info")]
		public int Height
		{
			get
			{
				return 1 - Y0 + Y1;
			}
			set
			{
				if (value > 0)
					Y1 = Y0 + value - 1;
			}
		}

		/// <summary>
		/// Set accessors using Rectangle structure
		/// </summary>
		/// <param name="rect">New position for ROI.</param>
		public void Set(Rectangle rect)
		{
			// Converts Rectangle's exclusive right and bottom edges to inclusive ROI edges: X=2
			// and Width=4 give x1=5.
			Set(rect.X, rect.Y, rect.Width + rect.X - 1, rect.Height + rect.Y - 1);
		}

		//! Destructor

		public void ReleaseRoi()
		{
			GC.SuppressFinalize(this);
			typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

}
