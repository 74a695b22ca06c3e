/*
 * Wraps a natively allocated line held as three floats A, B and C of the equation Ax + By + C = 0.
 * Fit derives those coefficients from two points, and Slope reads them back. Intersection tests
 * and results go through Module1 functions on the raw pointers. An intersection point is written
 * into an SVPoint's native memory. IpRect is a 32-byte native rectangle freed through
 * Module1.ReleaseRect.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
	using DravoNia.Utility;
	using Point = FENDEVO.Native.Point;
	using Line = FENDEVO.Native.Line;
	namespace FENDEVO
	{

		public partial class  SVLine : WrapperType
		{
				/// <summary>
				/// Addresses three consecutive floats that A, B and C read at indexes 0, 1 and 2.
				/// </summary>
				protected unsafe Line* line;

			public override unsafe System.IntPtr Native
			{
				get { return new  System.IntPtr((void*)line); }	
				set { line = (Line*)(value).ToPointer(); }
			}

			[Category("Components")]
			public  unsafe float  A
			{
				get { return *(float*)line; }
				set { *(float*)line = value; }
			}

			[Category("Components")]
			public  unsafe float  B
			{
				get { return ((float*)line)[1]; }
				set { ((float*)line)[1] = value; }
			}

			[Category("Components")]
			public  unsafe float  C
			{
				get { return ((float*)line)[2]; }
				set { ((float*)line)[2] = value; }
			}

			public  unsafe SVLine()
			{
				line = (Line*)Module1.@new((ulong)sizeof(Line));
			}

			public  SVLine(PointF p0, PointF p1) : this()
			{
				Fit(p0, p1);
			}

			[Category("Info")]
			public  unsafe float  Slope
			{
				// When B is 0 the line is vertical, so this gives an infinite or NaN result.
				get { return -A / B; }
			}



			public  void  Fit(PointF p0, PointF p1)
			{
				// The coefficients are divided by the distance between the points. For (0,0) and
				// (3,4), d is 5, so A = 0.8, B = -0.6, C = 0 and Slope is 4/3. Equal points give d
				// = 0 and NaN coefficients.
				float d = (float)Math.Sqrt((((double)p0.X - p1.X) * ((double)p0.X - p1.X)) + (((double)p0.Y - p1.Y) * ((double)p0.Y - p1.Y)));

				A = (float)(((double)p1.Y - p0.Y) / d);
				B = (float)(((double)p0.X - p1.X) / d);
				C = (float)(-((double)p0.X * A + (double)p0.Y * B));
			}

			public  unsafe bool  Intersects(SVLine ln)
			{
				return Module1.LineIntersects(line, (Line*)ln.Native.ToPointer());
			}

			public static  PointF  GetIntersection(SVLine ln1, SVLine ln2)
			{
				SVPoint pt = new  SVPoint();
				if (ln1.GetIntersection(ln2, pt))
					return new  PointF(pt.X, pt.Y);
				return DrawUtil.NaPointF;
			}

			public  unsafe bool  GetIntersection(SVLine ln, SVPoint intersection)
			{
				return Module1.LineGetIntersection(line, (Line*)ln.Native.ToPointer(), (Point*)intersection.Native.ToPointer());
			}

			public  void  Dispose()
			{
				GC.SuppressFinalize(this);
				// Suppressing first stops the GC from running the finalizer's cleanup again after
				// it runs here.
				GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
			}
		};
	}

	[StructLayout(LayoutKind.Sequential, Size = 32)]
	public partial struct IpRect
	{
		private int				_dummy;

		public static unsafe void  ReleaseNative(IpRect* p)
		{
			Module1.ReleaseRect(p);
		}
	}
