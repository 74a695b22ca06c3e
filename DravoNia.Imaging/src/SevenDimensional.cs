using System;
using System.Drawing;

namespace DravoNia.Imaging
{
	/// <summary>
	/// Metadata for IMAGEs and MASKs. Designates the location and extent of the data the IMAGE or MASK should represent. Full location and extent data are specified in 7D, or {X, Y, Z, T, LTRCT}. The "units" of this data are typically in microns, but this isn't a hard-coded fact. Support could potentially be added in the future for storage structures that maintain some form of notion of units of space and time with the raw image data.
	/// </summary>
	/// <seealso cref="FourCoord" />
	/// <seealso cref="FourSpace" />
	/// <seealso cref="FourRes" />
	public class SevenDimensional
	{
		/// <summary>
		/// The streaming ID of the field of view.
		/// </summary>
		private Guid fieldID = new Guid();

		/// <summary>
		/// The streaming ID of the mask data linked to this section of the experiment.
		/// </summary>
		private Guid maskID = new Guid();

		/// <summary>
		/// The streaming ID of the channel information linked to this section of the experiment.
		/// </summary>
		private Guid channelID = new Guid();

		/// <summary>
		/// The location of the section of the experiment's image that this bundle of metadata represents.
		/// </summary>
		protected FourCoord location = FourCoord.Origin;

		/// <summary>
		/// The extent of the section of the experiment's image that this bundle of metadata represents.
		/// </summary>
		protected FourSpace extent = FourSpace.Empty;

		/// <summary>
		/// The units of time / space this experiment is contained in.
		/// </summary>
		protected FourRes units = FourRes.Default;

		/// <summary>
		/// Gets or sets whether this image has a set Z or not.
		/// If this is enabled, an entire volume defined by X, Y, and T (the parameters of a tile) will have the same associated metadata. This will save a lot of space and make it faster to work with the volume.
		/// </summary>
		private bool isFixedZ = false;

		/// <summary>
		/// Gets or sets whether this IMAGE has a set T or not.
		/// If this is enabled, an entire volume defined by X, Y, and Z (the parameters of a tile) will have the same associated metadata. This will save a lot of space and make it faster to work with the volume.
		/// </summary>
		private bool isFixedT = false;

		/// <summary>
		/// Gets or sets the streaming ID of the field of view.
		/// </summary>
		public Guid FieldID
		{
			get { return this.fieldID; }
			// The setters in this class assign only when the value differs. An equal value leaves
			// the field untouched, with the same visible result.
			set { if (value != fieldID) fieldID = value; }
		}

		/// <summary>
		/// Gets or sets the streaming ID of the mask data linked to this section of the experiment.
		/// </summary>
		public Guid MaskID
		{
			get { return this.maskID; }
			set { if (value != maskID) maskID = value; }
		}

		/// <summary>
		/// Gets or sets the streaming ID of the channel information linked to this section of the experiment.
		/// </summary>
		public Guid ChannelID
		{
			get { return this.channelID; }
			set { if (value != channelID) channelID = value; }
		}

		/// <summary>
		/// Gets or sets the location of the section of the experiment's image that this bundle of metadata represents.
		/// </summary>
		public FourCoord Location
		{
			get { return this.location; }
			set { if (value != location) location = value; }
		}

		/// <summary>
		/// Gets or sets the extent of the section of the experiment's image that this bundle of metadata represents.
		/// </summary>
		public virtual FourSpace Extent
		{
			get { return this.extent; }
			set { if (value != extent) extent = value; }
		}

		/// <summary>
		/// Gets or sets the units of time / space this experiment is contained in.
		/// </summary>
		public FourRes Units
		{
			get { return this.units; }
			set { if (value != units) units = value; }
		}


		// some special properties
		/// <summary>
		/// Gets or sets the XY location in a 2D image for this metadata.
		/// </summary>
		public virtual Point XY
		{
			get { return location.GetXYSample(units.XRes, units.YRes); }
			// The setter scales a sample index up by resolution into location units: with XRes
			// 0.5, X = 10 stores 5. The getter converts back through GetXYSample.
			set { Location = FourCoord.FromXY(value.X * units.XRes, value.Y * units.YRes, location); }
		}

		/// <summary>
		/// Gets the XY location (as a floating point value) in a 2D image for this metadata.
		/// </summary>
		public virtual PointF XYFloat
		{
			// Unlike XY, the float getters divide location by resolution directly and never call
			// the sample helpers. With XRes 0.5 and location X 5.3, this gives 10.6.
			get { return new PointF((float)(location.X / units.XRes), (float)(location.Y / units.YRes)); }
		}

		/// <summary>
		/// Gets or sets the X location in a 2D image for this metadata.
		/// </summary>
		public virtual int X
		{
			get { return location.GetXSample(units.XRes); }
			set { Location = FourCoord.FromX(value * units.XRes, location); }
		}

		/// <summary>
		/// Gets the X location (as a floating point value) in a 2D image for this metadata.
		/// </summary>
		public virtual float XFloat
		{
			get { return (float)(location.X / units.XRes); }
		}

		/// <summary>
		/// Gets or sets the Y location in a 2D image for this metadata.
		/// </summary>
		public virtual int Y
		{
			get { return location.GetYSample(units.YRes); }
			set { Location = FourCoord.FromY(value * units.YRes, location); }
		}

		/// <summary>
		/// Gets the Y location (as a floating point value) in a 2D image for this metadata.
		/// </summary>
		public virtual float YFloat
		{
			get { return (float)(location.Y / units.YRes); }
		}

		/// <summary>
		/// Gets or sets the Z location in a 2D image for this metadata.
		/// </summary>
		public virtual int Z
		{
			get { return location.GetZSample(units.ZRes); }
			set { Location = FourCoord.FromZ(value * units.ZRes, location); }
		}

		/// <summary>
		/// Gets the Z location (as a floating point value) in a 2D image for this metadata.
		/// </summary>
		public virtual float ZFloat
		{
			get { return (float)(location.Z / units.ZRes); }
		}

		/// <summary>
		/// Gets or sets the T location in a 2D image for this metadata.
		/// </summary>
		public virtual int T
		{
			get { return location.GetTSample(units.TRes); }
			set { Location = FourCoord.FromT(value * units.TRes, location); }
		}

		/// <summary>
		/// Gets or sets the size of a 2D slice in the extents of this metadata (XY).
		/// </summary>
		public virtual Size Size
		{
			get { return extent.GetSizeCount(units.XRes, units.YRes); }
			// Width and height are given in samples and stored as extent in location units. For
			// example, 512 samples at XRes 0.5 store 256.
			set { Extent = FourSpace.FromXY(value.Width * units.XRes, value.Height * units.YRes, extent); }
		}

		/// <summary>
		/// Gets or sets the width of a 2D slice in the extents of this metadata (X).
		/// </summary>
		public virtual int Width
		{
			get { return extent.GetWidthCount(units.XRes); }
			set { Extent = FourSpace.FromX(value * units.XRes, extent); }
		}

		/// <summary>
		/// Gets or sets the height of a 2D slice in the extents of this metadata (Y).
		/// </summary>
		public virtual int Height
		{
			get { return extent.GetHeightCount(units.YRes); }
			set { Extent = FourSpace.FromY(value * units.YRes, extent); }
		}

		/// <summary>
		/// Gets or sets the total depth of this metadata (Z).
		/// </summary>
		public virtual int Depth
		{
			get { return extent.GetDepthCount(units.ZRes); }
			set { Extent = FourSpace.FromZ(value * units.ZRes, extent); }
		}

		/// <summary>
		/// Gets or sets the total span of this metadata (T).
		/// </summary>
		public virtual int Span
		{
			get { return extent.GetSpanCount(units.TRes); }
			set { Extent = FourSpace.FromT(value * units.TRes, extent); }
		}

		/// <summary>
		/// Gets the number of planes in an experiment at a certain time frame.
		/// Equivalent to <see cref="Depth" /> <c>*</c> <see cref="Span" />
		/// </summary>
		public virtual int NumPlanes { get { return Depth * Span; } }

		/// <summary>
		/// Gets or sets whether this metadata has a set Z or not.
		/// If this is enabled, an entire volume (set Z) defined by X, Y, and T (the parameters of a tile) will have the same associated metadata. This will save a lot of space and make it faster to work with the volume.
		/// </summary>
		public bool IsFixedZ 
		{ 
			get { return this.isFixedZ; } 
			set { this.isFixedZ = value; }
		}

		/// <summary>
		/// Gets or sets whether this metadata has a set T or not.
		/// If this is enabled, an entire volume (extrude along T setting the Z to a constant) defined by X, Y, and Z (the parameters of a tile) will have the same associated metadata. This will save a lot of space and make it faster to work with the volume.
		/// </summary>
		public bool IsFixedT 
		{ 
			get { return this.isFixedT; } 
			set { this.isFixedT = value; }
		}

		/// <summary>
		/// Gets or sets whether this metadata is fixed along both the Z and T fields.
		/// If this is enabled, an entire volume (extrude along Z and T setting them to constants) defined by X and Y will have the same associated metadata. This will save a lot of space and make it faster to work with the volume.
		/// </summary>
		public bool IsFixedZT
		{
			// True only when both flags are set. Setting it writes both, so assigning false also
			// clears a flag that was set on its own.
			get { return this.isFixedZ && this.isFixedT; }
			set 
			{ 
				this.isFixedZ = value;
				this.isFixedT = value; 
			}
		}

		/// <summary>
		/// Clone this IMAGE or MASK to an identical but unique instance.
		/// </summary>
		/// <returns>A clone of this object</returns>
		public SevenDimensional Clone()
		{
			// Always builds the base type, even when called on a subclass, so state added by a
			// derived class is not carried over. Private fields are set directly, bypassing the
			// property setters.
			return new SevenDimensional() { 
				fieldID = this.fieldID,
				maskID = this.maskID,
				channelID = this.channelID,
				isFixedT = this.isFixedT,
				isFixedZ = this.isFixedZ,
				location = this.location,
				extent = this.extent,
				units = this.units
			};
		}

		/// <summary>
		/// Determines whether a section of data (i.e. some bytes from a ChunkByteArray) represent this volume (defined by its corresponding <see cref="Extent" /> and <see cref="Location" />) across a given set of space and time data.
		/// </summary>
		/// <param name="z">The z index of the section.</param>
		/// <returns><c>true</c> if the section represents a part of this IMAGE or MASK's volume, <c>false</c> otherwise.</returns>
		public bool CoversZ(int z)
		{
			// A fixed Z covers every index. Otherwise the range is half-open: with Z 2
			// and Depth 3, indices 2, 3 and 4 are covered and 5 is not.
			return this.IsFixedZ || (z >= this.Z && z < this.Z + this.Depth);
		}

		/// <summary>
		/// Determines whether a section of data (i.e. some bytes from a ChunkByteArray) represent this volume (defined by its corresponding <see cref="Extent" /> and <see cref="Location" />) across a given set of space and time data.
		/// </summary>
		/// <param name="z">The z index of the section.</param>
		/// <param name="zLen">The length of the section along Z.</param>
		/// <returns><c>true</c> if the section represents a part of this IMAGE or MASK's volume, <c>false</c> otherwise.</returns>
		public bool CoversZ(int z, int zLen)
		{
			// The whole section must fit, so its last index z + zLen - 1 is tested against the
			// end. With Z 2 and Depth 3, z 3 with zLen 2 passes (last index 4), and zLen
			// 3 fails (last index 5).
			return this.IsFixedZ || (z >= this.Z && z + zLen - 1 < this.Z + this.Depth);
		}

		/// <summary>
		/// Determines whether a section of data (i.e. some bytes from a ChunkByteArray) represent part of this IMAGE or MASK.
		/// </summary>
		/// <param name="z">The z index of the section.</param>
		/// <param name="zLen">The length of the section along Z.</param>
		/// <returns><c>true</c> if the section represents a part of this IMAGE or MASK, <c>false</c> otherwise.</returns>
		public bool CoversPartOfZ(int z, int zLen)
		{
			// True when either end index of the section falls inside, or when the section
			// encloses the first index of the volume.
			return CoversZ(z) || CoversZ(z + zLen - 1) || (z < this.Z && z + zLen > this.Z && this.Depth > 0);
		}

		/// <summary>
		/// Determines whether a section of data (i.e. some bytes from a ChunkByteArray) represent this volume (defined by its corresponding <see cref="Extent" /> and <see cref="Location" />) across a given set of space and time data.
		/// </summary>
		/// <param name="t">The time index of the section.</param>
		/// <returns><c>true</c> if the section represents a part of this IMAGE or MASK's volume, <c>false</c> otherwise.</returns>
		public bool CoversT(int t)
		{
			// Same half-open rule as CoversZ, using T and Span. A fixed T covers every
			// index.
			return this.IsFixedT || (t >= this.T && t < this.T + this.Span);
		}

		/// <summary>
		/// Determines whether a section of data (i.e. some bytes from a ChunkByteArray) represent this volume (defined by its corresponding <see cref="Extent" /> and <see cref="Location" />) across a given set of space and time data.
		/// </summary>
		/// <param name="t">The time index of the section.</param>
		/// <param name="tLen">The length of the section along T.</param>
		/// <returns><c>true</c> if the section represents a part of this IMAGE or MASK's volume, <c>false</c> otherwise.</returns>
		public bool CoversT(int t, int tLen)
		{
			// Same whole-section rule as CoversZ(int, int), using T and Span.
			return this.IsFixedT || (t >= this.T && t + tLen - 1 < this.T + this.Span);
		}

		/// <summary>
		/// Determines whether a section of data (i.e. some bytes from a ChunkByteArray) represent part of this IMAGE or MASK.
		/// </summary>
		/// <param name="t">The time index of the section.</param>
		/// <param name="tLen">The length of the section along T.</param>
		/// <returns><c>true</c> if the section represents a part of this IMAGE or MASK, <c>false</c> otherwise.</returns>
		public bool CoversPartOfT(int t, int tLen)
		{
			// As with CoversPartOfZ, the ends of the section and an enclosed first index are tested.
			return CoversT(t) || CoversT(t + tLen - 1) || (t < this.T && t + tLen > this.T && this.Span > 0);
		}

		/// <summary>
		/// Compares this instance against another object, returning an indicator of whether this instance precedes, agrees with, or ahead of the reference object in sort order.
		/// </summary>
		/// <param name="obj">The object to compare against.</param>
		/// <returns>
		/// A number indicating the sort order of this relative to <c>obj</c>.
		/// </returns>
		/// <example>
		/// If <c>v</c> is less than <c>2</c>, <c>v.CompareTo(2)</c> is negative; if <c>v</c> is greater than <c>2</c>, it is positive.
		/// </example>
		public virtual int CompareTo(object obj)
		{
			var that = obj as SevenDimensional;
			// Only instances of the exact same runtime type compare; a subclass against the base
			// type, null, or any other object throws instead of ordering. Different field IDs also
			// throw, so a list mixing fields cannot be sorted with this.
			if (that == null || that.GetType() != this.GetType())
				throw new ArgumentException("Cannot compare " + this.GetType().Name + " to " + (obj != null ? obj.GetType().Name + "." : "null"), "obj");
			else if (this.fieldID != that.fieldID)
				throw new System.InvalidOperationException("Cannot compare contents of different field of views.");

			// start comparing sequentially
			if (this.location != that.location)
				return this.location.CompareTo(that.location);
			else if (this.extent != that.extent)
				return this.extent.CompareTo(that.extent);
			else if (this.units != that.units)
				return this.units.ToString().CompareTo(that.units.ToString());
			// Ordering is by location, then extent, then the string form of units. MaskID,
			// ChannelID and the fixed flags take no part, so instances differing only there
			// compare as 0.
			return 0;
		}

		/// <summary>
		/// Flips the sense of metadata along Z and T, so forcing Z to a constant value flips it to a constant value of T instead.
		/// </summary>
		public virtual void FlipZT()
		{
			// Location, extent and units flip together, so Z and T values stay paired with their
			// own resolutions in the sample conversions above.
			this.location = this.location.FlipZT();
			this.extent = this.extent.FlipZT();
			this.units = this.units.FlipZT();

			// flip fixed
			bool fixedZ = this.IsFixedZ;
			// The old IsFixedZ is kept in a temporary first. Assigning it before reading IsFixedT
			// would copy one flag onto both.
			this.IsFixedZ = this.IsFixedT;
			this.IsFixedT = fixedZ;
		}
	}
}
