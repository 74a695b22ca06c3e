/*
 * Supplies the state that annotation regions share: time and depth plane indices and a pixel
 * resolution, plus virtual defaults for degree, measurement and cloning that derived regions can
 * override.
 */
using System;
using DravoNia.Utility;
using System.Windows.Forms;
using DravoNia.Imaging.Interfaces;
using System.Drawing;

namespace DravoNia.Imaging.Objects
{
	[Serializable]
	public abstract class AnnotationRegionBase : IAnnotationRegion
	{
		#region Constants
		protected FourRes resolution = new FourRes();
		protected const double SCIENTIFIC_NOTATION_LIMIT = 0.01;
		protected static readonly Font MEASUREMENT_LABEL_FONT = new Font(FontFamily.GenericSansSerif, 10.0f);
		#endregion

		#region Instance Fields additionally on ANR
		protected int t;
		protected int z;
		#endregion

		#region Instance Properties
		public int T
		{
			get{ return t; }
			set{ t = value; }
		}
		public int Z
		{
			get{ return z; }
			set{ z = value; }
		}
		public virtual DegreeInfo Degree
		{
			get { return DegreeInfo.None; }
		}
		#endregion

		#region Instance Methods
		/// <summary>
		/// Virtual function intended to be overriden in child classes.
		/// Create and return a deep copy of this AnnotationRegionBase.
		/// </summary>
		/// <returns></returns>
		public virtual IAnnotationRegion Clone()
		{
			// This base version returns null, so only a derived region that overrides it can be
			// copied through this method.
			return null;
		}
		#endregion

		#region Region Properties
		public virtual double Measurement
		{
			get{return 0;}
		}

		public virtual FourRes PixelResolution
		{
			get
			{
				return resolution;
			}

			set
			{
				resolution = value;
			}
		}
		#endregion

		#region Constructor
		protected AnnotationRegionBase()
		{
			// New regions start at unit resolution on every axis with default units, which
			// replaces the field initializer's value.
			PixelResolution = new FourRes(1, 1, 1, 1,
                                          DistanceUnit.Default, DistanceUnit.Default, TimeUnit.Default);
		}

		protected AnnotationRegionBase(AnnotationRegionBase toCopy)
		{
			// The resolution goes through FourRes.Clone instead of sharing the source's reference;
			// t and z are plain value copies.
			PixelResolution = toCopy.PixelResolution.Clone();
			
			this.t = toCopy.t;
			this.z = toCopy.z;
		}
		#endregion
	}
}
