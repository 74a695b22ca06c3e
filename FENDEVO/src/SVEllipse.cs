/*
 * Wraps a native ellipse pointer together with a managed copy of its center, semi-axes and angle.
 * SetParameters stores the values and passes rounded ones to the native ellipse. The getters and
 * Points read only the managed copy, so Points reflects the last SetParameters call.
 * getOutlinePoints samples the outline by polar radius, then rotates and translates each point.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;

namespace FENDEVO
{
	public class SVEllipse : WrapperType
	{
		unsafe private IpEllipse* ellipse;

		private float xCenter;
		private float yCenter;
		private float semiMajorAxis;
		private float semiMinorAxis;
		private float angle;

		unsafe public override IntPtr Native
		{
			get
			{
				return (IntPtr)ellipse;
			}
			set
			{
				// Only rebinds the pointer; the managed parameter fields keep their old values.
				ellipse = (IpEllipse*)value.ToPointer();
			}
		}

		[Category("Components"),Description("The x-coordinate of the ellipse's center, in pixels")]
		public float XCenter
		{
			get
			{
				return xCenter;
			}
		}

		[Category("Components"),Description("The y-coordinate of the ellipse's center, in pixels")]
		public float YCenter
		{
			get
			{
				return yCenter;
			}
		}

		[Category("Components"),Description("The semiMajorAxis length of the ellipse, in pixels")]
		public float SemiMajorAxis
		{
			get
			{
				return semiMajorAxis;
			}
		}

		[Category("Components"),Description("The semiMinorAxis length of the ellipse, in pixels")]
		public float SemiMinorAxis
		{
			get
			{
				return semiMinorAxis;
			}
		}

		[Category("Components"),Description("The angle of the ellipse, in radians")]
		public float AngleInRadians
		{
			get
			{
				return angle;
			}
		}

		[Category("Components")]
		public PointF[] Points
		{
			get
			{
				// Caps the outline at 200 points however large the axes are.
				return getOutlinePoints(200);
			}
		}

		unsafe public void SetParameters(float xCenter, float yCenter, float semiMajorAxis, float semiMinorAxis, float angleInRadians)
		{
			this.xCenter = xCenter;
			this.yCenter = yCenter;
			this.semiMajorAxis = semiMajorAxis;
			this.semiMinorAxis = semiMinorAxis;
			this.angle = angleInRadians;

			// The parameters shadow the fields, which already hold the values as given; the clamp
			// to 1 and the rounding reach only the native call.
			if (semiMajorAxis <= 0)
				semiMajorAxis = 1;

			if (semiMinorAxis <= 0)
				semiMinorAxis = 1;

			Module1.setIpEllipse(ellipse, (int)System.Math.Round(semiMajorAxis), (int)System.Math.Round(semiMinorAxis), (int)System.Math.Round(xCenter), (int)System.Math.Round(yCenter), angleInRadians);
		}
		/// <summary>
		/// Gets the points around the entire outline of the ellipse.
		/// maxNumPoints can be used to set a fixed upper bound on the number of points returned.
		/// </summary>
		protected PointF[] getOutlinePoints(int maxNumPoints)
		{
			float semiMinorAxis = this.semiMinorAxis;
			float semiMajorAxis = this.semiMajorAxis;

			// Reduces to (a + b) * PI, truncated; axes 10 and 5 give 15 * PI = 47.12, so 47
			// points, and two zero axes give an empty array.
			int numPoints = (int)((semiMajorAxis * semiMinorAxis - (semiMajorAxis - 1) * (semiMinorAxis - 1) + 1) * Math.PI);

			if (maxNumPoints > 0)
				numPoints = (numPoints <= maxNumPoints) ? numPoints : maxNumPoints;

			PointF[] pts = new PointF[numPoints];

			// The semi-axes are used as radii, so the outline drawn has the stored axis
			// lengths.
			float h = semiMajorAxis;
			float k = semiMinorAxis;

			float angle = this.angle;

			for (int i = 0; i < numPoints; i++)
			{
				float arc = (float)(2 * Math.PI / numPoints);
				float a = (float)Math.Cos(i * arc);
				float b = (float)Math.Sin(i * arc);

				float sqrdA = (float)Math.Pow(a, 2);
				float sqrdB = (float)Math.Pow(b, 2);

				float sqrdH = (float)Math.Pow(h, 2);
				float sqrdK = (float)Math.Pow(k, 2);

				// Polar radius of an axis-aligned ellipse at this angle; at angle 0 it equals h
				// and at PI/2 it equals k.
				float r = (float)Math.Sqrt((sqrdH * sqrdK) /
						 (sqrdK * sqrdA + sqrdH * sqrdB));

				float x = (float)(a * r);
				float y = (float)(b * r);

				float theCos = (float)Math.Cos(angle);
				float theSin = (float)Math.Sin(angle);

				// Rotates the point by the ellipse angle, then shifts it to the center.
				pts[i].X = (float)(xCenter + (theCos * x - theSin * y));
				pts[i].Y = (float)(yCenter + (theSin * x + theCos * y));
			}
			return pts;
		}
		//! Destructor
		public void ReleaseEllipse()
		{
			// Object.Finalize invoked by reflection dispatches to this instance's most derived
			// finalizer; suppressing first stops the collector from running it again.
			GC.SuppressFinalize(this);
			typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

}
