using System;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using DravoNia.Utility;

namespace FENDEVO
{
	/// <summary>
	/// Defines a connectivity structure component
	/// </summary>
	public class SVConnComponent
	{
		/// <summary>
		/// xMin  of the component 
		/// </summary>
		protected UInt16 xMin;

		/// <summary>
		/// xMax  of the component 
		/// </summary>
		protected UInt16 xMax;

		/// <summary>
		/// yMin  of the component 
		/// </summary>
		protected UInt16 yMin;

		/// <summary>
		/// yMax  of the component 
		/// </summary>
		protected UInt16 yMax;

		/// <summary>
		/// Area of the component 
		/// </summary>
		protected UInt32 area;

		/// <summary>
		/// M01 Moment of the component.
		/// </summary>
		protected double m01;

		/// <summary>
		/// M10 Moment of the component.
		/// </summary>
		protected double m10;

		/// <summary>
		/// M11 Moment of the component.
		/// </summary>
		protected double m11;

		/// <summary>
		/// M02 Moment of the component.
		/// </summary>
		protected double m02;

		/// <summary>
		/// M20 Moment of the component.
		/// </summary>
		protected double m20;

		/// <summary>
		/// Ellipse Major Axis of the component.
		/// </summary>
		protected float majorAxis;

		/// <summary>
		/// Ellipse Minor Axis of the component.
		/// </summary>
		protected float minorAxis;

		/// <summary>
		/// Ellipse Angle of the component.
		/// </summary>
		protected float axisAngle;

		/// <summary>
		/// xMin of the component
		/// </summary>
		public UInt16 XMin
		{
			get
			{
				return xMin;
			}
			set
			{
				xMin = value;
			}
		}

		/// <summary>
		/// xMax of the component
		/// </summary>
		public UInt16 XMax
		{
			get
			{
				return xMax;
			}
			set
			{
				xMax = value;
			}
		}

		/// <summary>
		/// yMin of the component
		/// </summary>
		public UInt16 YMin
		{
			get
			{
				return yMin;
			}
			set
			{
				yMin = value;
			}
		}

		/// <summary>
		/// yMax of the component
		/// </summary>
		public UInt16 YMax
		{
			get
			{
				return yMax;
			}
			set
			{
				yMax = value;
			}
		}

		/// <summary>
		/// Area of the component
		/// </summary>
		public int Area
		{
			get
			{
				// Area is stored unsigned, so the cast wraps: a uint above int.MaxValue reads back
				// negative, and a negative value set here becomes a large unsigned area.
				return (int)area;
			}
			set
			{
				area = (UInt32)value;
			}
		}

		/// <summary>
		/// M01 Moment of the component.
		/// </summary>
		public double M01
		{
			get
			{
				return m01;
			}
			set
			{
				m01 = value;
			}
		}

		/// <summary>
		/// M10 Moment of the component.
		/// </summary>
		public double M10
		{
			get
			{
				return m10;
			}
			set
			{
				m10 = value;
			}
		}

		/// <summary>
		/// M11 Moment of the component.
		/// </summary>
		public double M11
		{
			get
			{
				return m11;
			}
			set
			{
				m11 = value;
			}
		}

		/// <summary>
		/// M02 Moment of the component.
		/// </summary>
		public double M02
		{
			get
			{
				return m02;
			}
			set
			{
				m02 = value;
			}
		}

		/// <summary>
		/// M20 Moment of the component.
		/// </summary>
		public double M20
		{
			get
			{
				return m20;
			}
			set
			{
				m20 = value;
			}
		}

		/// <summary>
		/// Ellipse Major Axis of the component
		/// </summary>
		public float MajorAxis
		{
			get
			{
				return majorAxis;
			}
			set
			{
				majorAxis = value;
			}
		}

		/// <summary>
		/// Ellipse Minor Axis of the component
		/// </summary>
		public float MinorAxis
		{
			get
			{
				return minorAxis;
			}
			set
			{
				minorAxis = value;
			}
		}

		/// <summary>
		/// Ellipse Angle of the component
		/// </summary>
		public float AxisAngle
		{
			get
			{
				return axisAngle;
			}
			set
			{
				axisAngle = value;
			}
		}

		/// <summary>
		/// Full constructor for components whose moments and ellipse fit are known. Area is taken
		/// as UInt16 here although the field is UInt32, so larger areas cannot be passed through
		/// this constructor.
		/// </summary>
		public SVConnComponent(UInt16 xMin, UInt16 xMax, UInt16 yMin, UInt16 yMax, UInt16 area, double m01, double m10, double m11, double m02, double m20, float majorAxis, float minorAxis, float axisAngle)
		{
			this.xMin = xMin;
			this.xMax = xMax;
			this.yMin = yMin;
			this.yMax = yMax;
			this.area = area;
			this.m01 = m01;
			this.m10 = m10;
			this.m11 = m11;
			this.m02 = m02;
			this.m20 = m20;
			this.majorAxis = majorAxis;
			this.minorAxis = minorAxis;
			this.axisAngle = axisAngle;
		}

		/// <summary>
		/// Bounds-and-area constructor. The moments and ellipse values are set to NaN, not zero, so
		/// readers can tell "not computed" from a real zero moment. Test them with double.IsNaN or
		/// float.IsNaN, because NaN never compares equal to itself.
		/// </summary>
		public SVConnComponent(UInt16 xMin, UInt16 xMax, UInt16 yMin, UInt16 yMax, UInt16 area)
		{
			this.xMin = xMin;
			this.xMax = xMax;
			this.yMin = yMin;
			this.yMax = yMax;
			this.area = area;
			this.m01 = System.Double.NaN;
			this.m10 = System.Double.NaN;
			this.m11 = System.Double.NaN;
			this.m02 = System.Double.NaN;
			this.m20 = System.Double.NaN;
			this.majorAxis = System.Single.NaN;
			this.minorAxis = System.Single.NaN;
			this.axisAngle = System.Single.NaN;
		}

		/// <summary>
		/// Leaves every field at its default of zero, including the moments, so a component built
		/// this way cannot be told apart from one with real zero moments.
		/// </summary>
		public SVConnComponent()
		{
		}
	}

	/// <summary>
	/// Defines an array of connectivity structure components
	/// </summary>
	[System.Serializable]
	public class SVConnComponentsResult : WrapperType, IDisposable
	{
		/// <summary>
		/// Guards Dispose so the native result is released at most once, even if Dispose is called
		/// again or the finalizer runs later.
		/// </summary>
		protected bool isDisposed = false;

		unsafe protected ConnComponentsResult* ccResult;//storage for connectivity structure array

		unsafe public SVConnComponentsResult()
		{
			ccResult = (ConnComponentsResult*)Module1.@new((ulong)sizeof(ConnComponentsResult));
		}

		~SVConnComponentsResult()
		{
			Dispose(false);
		}

		//! Number of connected components
		unsafe public int NumCC
		{
			get
			{
				return ccResult[0].numCC;
			}
		}

		unsafe private T[] Select<T>(Func<ConnComponent, T> field)
		{
			T[] values = new T[NumCC + 1];
			for (int i = 1; i < values.Length; i++)
				values[i] = field(ccResult[0].items[i - 1]);
			return values;
		}

		public UInt16[] CCXMin { get { return Select(c => c.xMin); } }
		public UInt16[] CCXMax { get { return Select(c => c.xMax); } }
		public UInt16[] CCYMin { get { return Select(c => c.yMin); } }
		public UInt16[] CCYMax { get { return Select(c => c.yMax); } }
		public UInt32[] CCArea { get { return Select(c => c.area); } }

		unsafe public override IntPtr Native
		{
			get
			{
				return (IntPtr)ccResult;
			}
			set
			{
				ccResult = (ConnComponentsResult*)value.ToPointer();
			}
		}

		/// <summary>
		/// The native result is released first and the pointer nulled, so any later call sees null
		/// and skips the release. SuppressFinalize is only called on the explicit path (disposing
		/// is true), because the finalizer path must not touch other managed objects.
		/// </summary>
		unsafe protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (!isDisposed)
			{
				//destructor-like for the native access--------********
				ConnComponentsResult* nativeResult = ccResult;
				if (nativeResult != null)
				{
					// The contents are released before the block itself is deleted; reversing
					// these would free memory the release still reads.
					Module1.ReleaseConnComponentsResult(nativeResult);
					Module1.delete((void*)nativeResult);
					ccResult = null;
				}


				// If disposing equals false, the method has been called by the
				// runtime from inside the finalizer and you should not reference

				// other objects. Only unmanaged resources can be disposed.
				if (disposing)
				{
					/*Release the managed resources you added in
                    *this derived class here.
                    */
					GC.SuppressFinalize(this);
				}
				isDisposed = true;
			}
		}

		public virtual void Dispose()
		{
			Dispose(true);
		}

		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, ref System.Runtime.Serialization.StreamingContext context)
		{
		}

		public void SetObjectData(System.Runtime.Serialization.SerializationInfo info, ref System.Runtime.Serialization.StreamingContext context)
		{
		}

		public void ReleaseComponents()
		{
			GC.SuppressFinalize(this);
			// Calls the finalizer chain by reflection straight after suppressing it, so native
			// cleanup runs now and not again when the object is collected.
			typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

}
