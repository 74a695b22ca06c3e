using System;
using System.Drawing;

using DravoNia.Utility;
using DravoNia.Modeling;

namespace DravoNia.Imaging
{
   /// <summary>
   /// Base class for objects that exist in some four dimensional space.
   /// </summary>
   /// <remarks>
   /// Used to support Z and T properly, including "fixed" values (in whole field of view).
   /// There is no LT or LZ, as data is never laid out that way at the moment.
   /// </remarks>
   [Serializable]
   public abstract class FourDimensional: ModelBase, IComparable, DravoNia.Utility.Interfaces.IFourDimensional
   {
      /// <summary>
      /// The field is not serialized, so after deserialization it is null until set again, and
      /// CompareTo will throw on it.
      /// </summary>
      [NonSerialized]
      protected Field field;

      /// <summary>
      /// A reference to the imaging field that this object belongs to.
      /// </summary>
      [ModelRelation]
      public virtual Field Field
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return field; }
         [System.Diagnostics.DebuggerStepThrough]
         set
         {
            // Change notification is raised only on a real change and carries the old value.
            if ( value != field )
            {
               object old = field;
               field = value;
               OnAttributeChanged( "Field", old, value );
            }
         }
      }

      /// <summary>
      /// Location and extent are in physical units; the sample properties below convert them
      /// through Units.
      /// </summary>
      protected FourCoord location = FourCoord.Origin;
      /// <summary>
      /// The location, in physical units and relative to the global location.
      /// </summary>
      [ModelProperty]
      public FourCoord Location
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return location; }
         [System.Diagnostics.DebuggerStepThrough]
         set
         {
            if ( value != location )
            {
               object old = location;
               location = value;
               OnAttributeChanged( "Location", old, value );
            }
         }
      }

      protected FourSpace extent = FourSpace.Empty;
      /// <summary>
      /// The extent, in physical units.
      /// </summary>
      [ModelProperty]
      public virtual FourSpace Extent
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return extent; }
         [System.Diagnostics.DebuggerStepThrough]
         set
         {
            if ( value != extent )
            {
               object old = extent;
               extent = value;
               OnAttributeChanged( "Extent", old, value );
            }
         }
      }

      /// <summary>
      /// Resolutions are physical units per sample, so sample = physical / res and physical =
      /// sample * res. For example, X = 10 with XRes = 0.5 stores 5.0.
      /// </summary>
      protected FourRes units = FourRes.Default;
      /// <summary>
      /// The physical units used per sample.
      /// </summary>
      /// <remarks>
      /// These are unlike units in most applications, which are pixels per millimeter.
      /// Instead in FENDEVO we use millimeters per pixel and microseconds per sampling time.
      /// </remarks>
      [ModelProperty]
      public FourRes Units
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return units; }
         [System.Diagnostics.DebuggerStepThrough]
         set
         {
            if ( value != units )
            {
               object old = units;
               units = value;
               OnAttributeChanged( "Units", old, value );
            }
         }
      }

      /// <summary>
      /// Gets or sets the location, using samples.
      /// </summary>
      /// <remarks>
      /// X and Y are based on samples, which can be converted to a physical location.
      /// If you set X or Y to beyond the edge, the extent of the image will be increased.
      /// </remarks>
      public virtual Point XY
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return location.GetXYSample( units.XRes, units.YRes ); }
         // Goes through the Location property, so setting a sample position raises a change for
         // Location; Z and T are kept from the current location.
         [System.Diagnostics.DebuggerStepThrough]
         set { Location = FourCoord.FromXY( value.X * units.XRes, value.Y * units.YRes, location ); }
      }

      /// <summary>
      /// Gets a floating-point version of the location, using samples.
      /// </summary>
      /// <remarks>
      /// This is useful if setting floating point values sometimes loses data.
      /// Using this value, data can be set to values between exact samples.
      /// </remarks>
      public virtual PointF XYFloat
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return new PointF( (float)( location.X / units.XRes ), (float)( location.Y / units.YRes ) ); }
      }

      /// <summary>
      /// Gets or sets the X location, which is converted to a sample.
      /// </summary>
      /// <remarks>
      /// If you set X beyond the edge, the extent of the image will be increased.
      /// </remarks>
      public virtual int X
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return location.GetXSample( units.XRes ); }
         [System.Diagnostics.DebuggerStepThrough]
         set { Location = FourCoord.FromX( value * units.XRes, location ); }
      }

      /// <summary>
      /// Gets a floating point version of X, using direct sample values.
      /// </summary>
      /// <remarks>
      /// See <see cref="XYFloat"/>.
      /// </remarks>
      public virtual float XFloat
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return (float)( location.X / units.XRes ); }
      }

      /// <summary>
      /// Gets or sets the Y location, which is converted to a sample.
      /// </summary>
      /// <remarks>
      /// If you set Y beyond the edge, the extent of the image will be increased.
      /// </remarks>
      public virtual int Y
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return location.GetYSample( units.YRes ); }
         [System.Diagnostics.DebuggerStepThrough]
         set { Location = FourCoord.FromY( value * units.YRes, location ); }
      }

      /// <summary>
      /// Gets a floating point version of Y, using direct sample values.
      /// </summary>
      /// <remarks>
      /// See <see cref="XYFloat"/>.
      /// </remarks>
      public virtual float YFloat
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return (float)( location.Y / units.YRes ); }
      }

      /// <summary>
      /// Gets or sets the Z location, which is converted to a sample.
      /// </summary>
      /// <remarks>
      /// If you set Z beyond the edge, the extent of the image will be increased.
      /// </remarks>
      public virtual int Z
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return location.GetZSample( units.ZRes ); }
         [System.Diagnostics.DebuggerStepThrough]
         set { Location = FourCoord.FromZ( value * units.ZRes, location ); }
      }

      /// <summary>
      /// Gets a floating point version of Z, using direct sample values.
      /// </summary>
      /// <remarks>
      /// See <see cref="XYFloat"/>.
      /// </remarks>
      public virtual float ZFloat
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return (float)( location.Z / units.ZRes ); }
      }

      /// <summary>
      /// Gets or sets the time value of the location sample.
      /// </summary>
      /// <remarks>
      /// Set to zero if time is not applicable.
      /// </remarks>
      public virtual int T
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return location.GetTSample( units.TRes ); }
         [System.Diagnostics.DebuggerStepThrough]
         set { Location = FourCoord.FromT( value * units.TRes, location ); }
      }

      /// <summary>
      /// Gets or sets the size of the X / Y extent.
      /// </summary>
      /// <seealso cref="XY"/>
      public virtual Size Size
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return extent.GetSizeCount( units.XRes, units.YRes ); }
         // Only width and height change; depth and span are carried over from the current extent.
         [System.Diagnostics.DebuggerStepThrough]
         set { Extent = FourSpace.FromXY( value.Width * units.XRes, value.Height * units.YRes, extent ); }
      }

      /// <summary>
      /// Gets or sets the width of the X extent in whole samples.
      /// </summary>
      /// <seealso cref="X"/>
      public virtual int Width
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return extent.GetWidthCount( units.XRes ); }
         [System.Diagnostics.DebuggerStepThrough]
         set { Extent = FourSpace.FromX( value * units.XRes, extent ); }
      }

      /// <summary>
      /// Gets or sets the height of the Y extent in whole samples.
      /// </summary>
      /// <seealso cref="Y"/>
      public virtual int Height
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return extent.GetHeightCount( units.YRes ); }
         [System.Diagnostics.DebuggerStepThrough]
         set { Extent = FourSpace.FromY( value * units.YRes, extent ); }
      }

      /// <summary>
      /// Gets or sets the depth of the Z extent in whole samples.
      /// </summary>
      /// <seealso cref="Z"/>
      public virtual int Depth
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return extent.GetDepthCount( units.ZRes ); }
         [System.Diagnostics.DebuggerStepThrough]
         set { Extent = FourSpace.FromZ( value * units.ZRes, extent ); }
      }

      /// <summary>
      /// Gets or sets the span of the T extent in whole samples.
      /// </summary>
      /// <seealso cref="T"/>
      public virtual int Span
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return extent.GetSpanCount( units.TRes ); }
         [System.Diagnostics.DebuggerStepThrough]
         set { Extent = FourSpace.FromT( value * units.TRes, extent ); }
      }

      /// <summary>
      /// Equivalent to Z * T, giving the number of imaging planes.
      /// </summary>
      public virtual int NumPlanes
      {
         // Counts whole Z samples times whole T samples, e.g. depth 5 and span 3 give 15 planes;
         // fixed Z or T is not taken into account.
         [System.Diagnostics.DebuggerStepThrough]
         get { return Depth * Span; }
      }

      /// <summary>
      /// Gets or sets whether this object applies to the full Z of the image.
      /// </summary>
      /// <remarks>
      /// <para>
      /// Ex. for an illumination sequence, you do not need to specify the Z samples
      /// the illumination applies to.
      /// </para>
      /// <para>
      /// For any method that specifies the fixed Z or fixed T, this returns true
      /// to say the specific Z or T was included.
      /// </para>
      /// </remarks>
      public virtual bool IsFixedZ
      {
         // A missing tag reads as false. Storing a non-bool under this key would make the cast
         // throw.
         [System.Diagnostics.DebuggerStepThrough]
         get { object val = Tags[ "IsFixedZ" ]; return val != null && (bool)val; }
         [System.Diagnostics.DebuggerStepThrough]
         set
         {
            // Avoids writing the tag when the value is unchanged, so an unset tag stays absent
            // when false is assigned.
            if ( IsFixedZ == value )
               return;

            Tags[ "IsFixedZ" ] = value;
         }
      }

      /// <summary>
      /// Gets or sets whether this object applies to the full T of the image.
      /// </summary>
      /// <seealso cref="IsFixedZ"/>
      public virtual bool IsFixedT
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { object val = Tags[ "IsFixedT" ]; return val != null && (bool)val; }
         [System.Diagnostics.DebuggerStepThrough]
         set
         {
            if ( IsFixedT == value )
               return;

            Tags[ "IsFixedT" ] = value;
         }
      }

      /// <summary>
      /// Gets or sets whether this object applies to the full Z and T of the image.
      /// </summary>
      /// <seealso cref="IsFixedZ"/>
      public virtual bool IsFixedZT
      {
         [System.Diagnostics.DebuggerStepThrough]
         get { return IsFixedZ && IsFixedT; }
         // Both flags are set to the same value; the getter is true only when both are.
         [System.Diagnostics.DebuggerStepThrough]
         set { IsFixedZ = value; IsFixedT = value; }
      }

      /// <summary>
      /// Returns whether the specific Z value is covered by this object.
      /// </summary>
      /// <param name="z">A Z value to check if this object covers.</param>
      /// <returns>True if Z or IsFixedZ, else false.</returns>
      /// <seealso cref="IsFixedZ"/>
      public bool CoversZ( int z )
      {
         // Compares a sample index with the Z sample location.
         // Depth is in samples; e.g. Z 2 with depth 3 covers 2, 3 and 4.
         return IsFixedZ || ( z >= Z && z < Z + Depth );
      }

      /// <summary>
      /// Returns whether the specific range of Z values are covered by this object.
      /// </summary>
      /// <param name="z">A starting Z value to check.</param>
      /// <param name="zLen">The specified depth in Z to check.</param>
      /// <returns>True if within Z or IsFixedZ, else false.</returns>
      /// <seealso cref="IsFixedZ"/>
      public bool CoversZ( int z, int zLen )
      {
         // A zero or negative zLen gives an end before z, so it passes whenever z itself lies in
         // or just past the range.
         return IsFixedZ || ( z >= Z && z + zLen - 1 < Z + Depth );
      }

      /// <summary>
      /// Returns whether any range of Z values are covered by this object.
      /// </summary>
      /// <param name="z">The starting Z value to check.</param>
      /// <param name="zLen">The depth in Z to check (ending Z = z + zLen - 1.)</param>
      /// <returns>True if covered, including partial covering within Z.</returns>
      public bool CoversPartOfZ( int z, int zLen )
      {
         // The two end samples are tested, and also whether the query range contains this
         // object's first sample.
         return CoversZ( z ) || CoversZ( z + zLen - 1 ) || ( z <= Z && z + zLen - 1 >= Z && CoversZ( Z ) );
      }
      
      /// <summary>
      /// Returns whether the specific T value is covered by this object.
      /// </summary>
      /// <param name="t">A T value to check if this object covers.</param>
      /// <returns>True if T or IsFixedT, else false.</returns>
      /// <seealso cref="IsFixedZ"/>
      public bool CoversT( int t )
      {
         return IsFixedT || ( t >= T && t < T + Span );
      }

      /// <summary>
      /// Returns whether the specific range of T values are covered by this object.
      /// </summary>
      /// <param name="t">A starting T value to check.</param>
      /// <param name="tLen">The specified span in T to check.</param>
      /// <returns>True if within T or IsFixedT, else false.</returns>
      /// <seealso cref="IsFixedZ"/>
      public bool CoversT( int t, int tLen )
      {
         return IsFixedT || ( t >= T && t + tLen - 1 < T + Span );
      }

      /// <summary>
      /// Returns whether any range of T values are covered by this object.
      /// </summary>
      /// <param name="t">The starting T value to check.</param>
      /// <param name="tLen">The span in T to check (ending T = t + tLen - 1.)</param>
      /// <returns>True if covered, including partial covering within T.</returns>
      public bool CoversPartOfT( int t, int tLen )
      {
         // Like CoversPartOfZ, the first and last T samples and this object's first T are tested.
         return CoversT( t ) || CoversT( t + tLen - 1 ) || ( t <= T && t + tLen - 1 >= T && CoversT( T ) );
      }

      /// <summary>
      /// Returns the ZT intersection between another range and this object.
      /// </summary>
      /// <param name="range">The other range.</param>
      /// <returns>A range indicating ZT values within both ranges.</returns>
      /// <remarks>
      /// If IsFixedZ or IsFixedT, the returned range will include those for both.
      /// </remarks>
      public ZTRange GetIntersection( ZTRange range )
      {
         // The own range starts at Location, as in CoversZ and CoversT. A fixed axis passes the
         // other range through unchanged.
         Range z = IsFixedZ ? range.Z : new Range( Z, Z + Depth - 1 ).GetIntersection( range.Z );
         Range t = IsFixedT ? range.T : new Range( T, T + Span - 1 ).GetIntersection( range.T );
         return new ZTRange( z, t );
      }

      public virtual int CompareTo( object obj )
      {
         FourDimensional od = obj as FourDimensional;
         // Only objects of the exact same runtime type can be compared; subclasses of each other
         // throw.
         if ( od == null || od.GetType() != this.GetType() )
            throw new ArgumentException( "Cannot compare " + GetType().Name + " to " + ( obj == null ? "null" : obj.GetType().Name + "." ), "obj" );

         // Both objects must belong to fields with the same ID; either field being null throws
         // here.
         if ( field.ID != od.field.ID )
            throw new InvalidOperationException( "Cannot compare contents of different field of views." );

         // Ordering is by location, then extent, then units as text, then the model comparer as a
         // last tiebreak.
         if ( location != od.location )
            return location.CompareTo( od.location );

         if ( extent != od.extent )
            return extent.CompareTo( od.extent );

         if ( units != od.units )
            return units.ToString().CompareTo( od.units.ToString() );

         return ModelComparer.Default.Compare( this, od );
      }

      /// <summary>
      /// Changes the Z and T locations and extents for this object, so that they are swapped.
      /// </summary>
      public virtual void FlipZT()
      {
         // Writes the fields directly, so no attribute change notifications are raised for
         // location, extent or units.
         location = location.FlipZT();
         extent = extent.FlipZT();
         units = units.FlipZT();

         // The old Z flag is kept first, since setting IsFixedZ would otherwise lose it before it
         // is copied to T.
         bool wasFixedZ = IsFixedZ;
         IsFixedZ = IsFixedT;
         IsFixedT = wasFixedZ;
      }
   }
}
