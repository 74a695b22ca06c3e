/*
 * Holds the full set of thresholding settings (mode, type, scale, lower and upper thresholds,
 * adaptive and homotopic kernel settings, limits and intensity range) as a serializable value
 * object that also implements IThreshold. Because of that, it can be both the source and the
 * destination of the static CopyThresholdParams overloads. The compile-time types of the arguments
 * decide which overload runs: only the one taking two ThresholdParams carries ThresholdImage
 * across, and only the ones with an IThreshold destination wrap the copy in
 * IBatchUpdater.BeginUpdate/EndUpdate. The constructors, TakeSnapshot and RestoreSnapshot build on
 * these copies, and the snapshot is the only undo state kept. A deserialization hook resets
 * defaults so that streams lacking the optional fields still produce usable values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DravoNia.Utility;
using DravoNia.Recipe;
using ValbeVio.MainGUI.Common.Resources;
using DravoNia.Modeling;

namespace ValbeVio.MainGUI.Examination.Thresholding {
	/// <summary>
	/// Class to hold the threshold parameters.
	/// </summary>
	/// <remarks>As a client to a thresholder you should use the static 
	/// CopyThresholdParams methods to copy parameters between 
	/// ThresholdParams and classes which implement IThreshold</remarks>
	/// <seealso cref="IThreshold"/>
	/// <seealso cref="ThresholdParams.CopyThresholdParams(IThreshold, IThreshold)"/>
	/// <seealso cref="ThresholdParams.From"/>
	[Serializable, ModelValue]
	public class ThresholdParams : ICloneable, IRevertible, IThreshold, IParameterizable {
		#region Fields
		[OptionalField]
		protected ThresholdMode thresholdMode;
		/// <summary>
		/// The initializer applies only to constructed objects; OnDeserializing sets this default
		/// again for objects read from a stream.
		/// </summary>
		[OptionalField]
		protected ThresholdType thresholdType = ValbeVio.MainGUI.Examination.Thresholding.ThresholdType.BimodalOffset;
		[OptionalField]
		protected ThresholdScale thresholdScale;
		/// <summary>
		/// Lower and upper thresholds default to 0 and 255, which is the full span of an 8-bit
		/// image.
		/// </summary>
		protected double lowerThreshold = 0;
		protected double upperThreshold = 255;
		/// <summary>
		/// The kernel sizes start at the public constants, 101 and 1, and OnDeserializing sets the
		/// same values again before a stream is read.
		/// </summary>
		[OptionalField]
		protected int adaptiveKernelSize = ThresholdParams.DefaultAdaptiveKernelSize;
		[OptionalField]
		protected int homotopicKernelSize = ThresholdParams.DefaultHomotopicKernelSize;
		[OptionalField]
		protected int homotopicMinimum = 0;
		[OptionalField]
		protected bool inverted = false;
		[OptionalField]
		protected bool includeZero = false;
		[OptionalField]
		protected bool thresholdOn = false;

		/// <summary>
		///	Default value for the adaptive kernel size
		/// </summary>
		public const int DefaultAdaptiveKernelSize = 101;
		/// <summary>
		/// Default value for homotopic kernel size
		/// </summary>
		public const int DefaultHomotopicKernelSize = 1;

		/// <summary>
		/// The 65535 default holds only for constructed objects; a deserialized object whose stream
		/// lacks both limits ends with -1 in each, through OnDeserializing.
		/// </summary>
		[OptionalField]
		protected double upperThresholdLimit = 65535;
		//limits to check on threshold upper threld is 255 for 8 bit image and 65535 for 16 bit image by default
		[OptionalField]
		protected double lowerThresholdLimit;
		/// <summary>
		/// Defaults to true, and OnDeserializing sets it to true again.
		/// </summary>
		[OptionalField]
		protected bool protectLower = true; //default to part image
		/// <summary>
		/// Defaults to 256; Clone copies this field directly rather than through the property.
		/// </summary>
		[OptionalField]
		protected int intensityRange = 256;
		[OptionalField]
		protected bool parameterized = false;
		/// <summary>
		/// Not serialized, so a deserialized object has no image here; only the
		/// ThresholdParams-to-ThresholdParams copy carries it, and that copy shares the same Bitmap
		/// reference.
		/// </summary>
		[NonSerialized]
		protected Bitmap thresholdImage = null;
		/// <summary>
		/// Set by TakeSnapshot and consumed by RestoreSnapshot; not serialized.
		/// </summary>
		[NonSerialized]
		protected ThresholdParams snapShot = null;
		[OptionalField]
		protected string name = "";
		/// <summary>
		/// Created on first read of Tags; not serialized, so it is null again after
		/// deserialization.
		/// </summary>
		[NonSerialized]
		protected IDictionary tags;
		#endregion

		#region IThreshold Members
		[ModelProperty]
		public ThresholdMode ThresholdMode {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.thresholdMode;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.thresholdMode = value;
			}
		}
		[ModelProperty]
		public ThresholdType ThresholdType {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.thresholdType;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.thresholdType = value;
			}
		}
		[ModelProperty]
		public ThresholdScale ThresholdScale {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.thresholdScale;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.thresholdScale = value;
			}
		}
		[ModelProperty]
		public double LowerThreshold {

			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.lowerThreshold;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.lowerThreshold = value;
			}
		}

		[ModelProperty]
		public double UpperThreshold {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.upperThreshold;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.upperThreshold = value;
			}
		}

		[ModelProperty]
		public int AdaptiveKernelSize {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return adaptiveKernelSize;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.adaptiveKernelSize = value;
			}
		}

		[ModelProperty]
		public int HomotopicKernelSize {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.homotopicKernelSize;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.homotopicKernelSize = value;
			}
		}
		[ModelProperty]
		public int HomotopicMinimum {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.homotopicMinimum;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.homotopicMinimum = value;
			}
		}
		[ModelProperty]
		public bool HomotopicInverted {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.inverted;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.inverted = value;
			}
		}
		/// <summary>
		/// Reads and writes the includeZero field; Clone and every CopyThresholdParams overload
		/// transfer it under the ExcludeZero name.
		/// </summary>
		[ModelProperty]
		public bool ExcludeZero {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.includeZero;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.includeZero = value;
			}
		}
		[ModelProperty]
		public bool ThresholdOn {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.thresholdOn;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.thresholdOn = value;
			}
		}
		[ModelProperty]
		public double LowerThresholdLimit {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.lowerThresholdLimit;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.lowerThresholdLimit = value;
			}
		}
		[ModelProperty]
		public double UpperThresholdLimit {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.upperThresholdLimit;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.upperThresholdLimit = value;
			}
		}
		[ModelProperty]
		public bool ProtectLower {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.protectLower;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.protectLower = value;
			}
		}
		[ModelProperty]
		public int IntensityRange {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.intensityRange;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.intensityRange = value;
			}
		}

		/// <summary>
		/// Constant true: this object never refuses thresholding.
		/// </summary>
		public bool AllowThreshold {
			get { return true; }
		}
		/// <summary>
		/// Add and remove both discard the handler, so a subscription has no effect and nothing is
		/// ever notified through this event.
		/// </summary>
		public event EventHandler ThresholdParamsChanged {
			add { }
			remove { }
		}
		#endregion

		#region IParameterizable Members

		public bool Parameterized {
			get { return true; }
			set { parameterized = value; }
		}
		/// <summary>
		/// Keeps only the reflected properties whose names appear in the map, re-keyed by label and
		/// holding the value's ToString text. For example, LowerThreshold = 12.5 yields the entry
		/// "Lower" -&gt; "12.5"; properties that are not in the map are dropped.
		/// </summary>
		public IDictionary UserParametizedValues() {
			Dictionary<string, string> paramNameMap = new Dictionary<string, string>();

			// DisplayName -> ParameterNames
			paramNameMap.Add("LowerThreshold", "Lower");
			paramNameMap.Add("UpperThreshold", "Upper");
			paramNameMap.Add("ThresholdMode", "Type");
			paramNameMap.Add("ThresholdType", "Offset");
			paramNameMap.Add("ThresholdScale", "Units");
			paramNameMap.Add("includeZero", "Inlude 0-pixels");
			paramNameMap.Add("AdaptiveKernelSize", "Size");

			// The result is cast to Dictionary<string, object>, so any other dictionary type
			// returned by TypeUtil would throw InvalidCastException here.
			Dictionary<string, object> allProps = (Dictionary<string, object>)TypeUtil.GetPropertyValues(this,
				BindingFlags.Instance | BindingFlags.Public,
				(name, x) => { return null; }
			                                 	);

			Dictionary<string, string> userProps = new Dictionary<string, string>();

			foreach (string propname in allProps.Keys) {
				if (paramNameMap.ContainsKey(propname)) {
					// A mapped property whose value is null would throw NullReferenceException at
					// ToString.
					userProps.Add(paramNameMap[propname], allProps[propname].ToString());
				}
			}

			return userProps;
		}

		/// <summary>
		/// Formats the labelled values from UserParametizedValues with StringUtil.FormatProps,
		/// passing a two-space string.
		/// </summary>
		public override string ToString() {
			Dictionary<string, string> props = (Dictionary<string, string>)UserParametizedValues();

			return StringUtil.FormatProps(props, "  ");
		}
		#endregion

		#region COM interop friendly properties
		/// <summary>
		/// Backed by a [NonSerialized] field; Clone does not carry it.
		/// </summary>
		public Bitmap ThresholdImage {
			get { return thresholdImage; }
			set { thresholdImage = value; }
		}
		#endregion

		#region Constructors
		/// <overloads>
		/// Creates a new instance of ThresholdParams and optionally initializes its value.
		/// </overloads>
		public ThresholdParams() {

		}
		/// <summary>
		/// Creates a new instance of ThresholdParams and initializes its value.
		/// </summary>
		public ThresholdParams(ThresholdMode thresholdMode,
														ThresholdType thresholdType,
														ThresholdScale thresholdScale,
														double lowerThreshold,
														double upperThreshold,
														bool thresholdOn) {

			// Only these six fields come from the arguments; kernel sizes, limits, protectLower
			// and intensityRange keep their initializer defaults (101, 1, 0 and 65535, true, 256).
			this.thresholdMode = thresholdMode;
			this.thresholdType = thresholdType;
			this.thresholdScale = thresholdScale;
			this.lowerThreshold = lowerThreshold;
			this.upperThreshold = upperThreshold;
			this.thresholdOn = thresholdOn;
		}
		/// <summary>
		/// Creates a new instance of ThresholdParams and copies its value from the given paramter.
		/// </summary>
		public ThresholdParams(IThreshold thresholder) {
			// The arguments are statically IThreshold and ThresholdParams, so the
			// IThreshold-to-ThresholdParams overload runs: there is no batch update, and
			// ThresholdImage stays null.
			CopyThresholdParams(thresholder, this);
		}
		#endregion
		#region Static Methods

		/// <summary>
		/// Returns a copy with ThresholdOn overridden and leaves the argument unchanged. A null thr
		/// throws NullReferenceException at Clone, and because Clone is used, the copy has no
		/// ThresholdImage, name or tags.
		/// </summary>
		public static ThresholdParams From(ThresholdParams thr, bool on) {
			thr = thr.Clone();
			thr.ThresholdOn = on;
			return thr;
		}
		#endregion

		#region static methods for copy 

		/// <summary>
		/// Copies the threshold parameters from one thresholder to another.
		/// </summary>		
		[System.Diagnostics.DebuggerStepThrough]
		public static void CopyThresholdParams(IThreshold source,
																						IThreshold destination) {
			// When the destination implements IBatchUpdater, every assignment below runs between
			// BeginUpdate and EndUpdate.
			IBatchUpdater bu = destination as IBatchUpdater;
			if (bu != null) {
				bu.BeginUpdate();
			}

			destination.ThresholdMode = source.ThresholdMode;
			destination.ThresholdType = source.ThresholdType;
			destination.ThresholdScale = source.ThresholdScale;
			destination.UpperThreshold = source.UpperThreshold;
			destination.LowerThreshold = source.LowerThreshold;

			// Addition, of additional threshold types
			destination.AdaptiveKernelSize = source.AdaptiveKernelSize;
			destination.HomotopicKernelSize = source.HomotopicKernelSize;
			destination.HomotopicMinimum = source.HomotopicMinimum;
			destination.HomotopicInverted = source.HomotopicInverted;
			destination.ExcludeZero = source.ExcludeZero;
			destination.ThresholdOn = source.ThresholdOn;

			// the Customer threshold limit(type double)
			destination.LowerThresholdLimit = source.LowerThresholdLimit;
			destination.UpperThresholdLimit = source.UpperThresholdLimit;
			destination.ProtectLower = source.ProtectLower;

			// the intensity range(type int)
			destination.IntensityRange = source.IntensityRange;

			// EndUpdate is reached only after every property above has been assigned, matching the
			// earlier BeginUpdate.
			if (bu != null) {
				bu.EndUpdate();
			}
		}

		/// <summary>
		/// Copies the threshold parameters from one ThresholdParams to another.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static void CopyThresholdParams(ThresholdParams source,
																						ThresholdParams destination) {

			// A plain property copy with no IBatchUpdater check; TakeSnapshot and RestoreSnapshot
			// reach this overload because both of their arguments are typed ThresholdParams.
			destination.ThresholdMode = source.ThresholdMode;
			destination.ThresholdType = source.ThresholdType;
			destination.ThresholdScale = source.ThresholdScale;
			destination.UpperThreshold = source.UpperThreshold;
			destination.LowerThreshold = source.LowerThreshold;

			// Addition, of additional threshold types
			destination.AdaptiveKernelSize = source.AdaptiveKernelSize;
			destination.HomotopicKernelSize = source.HomotopicKernelSize;
			destination.HomotopicMinimum = source.HomotopicMinimum;
			destination.HomotopicInverted = source.HomotopicInverted;
			destination.ExcludeZero = source.ExcludeZero;
			destination.ThresholdOn = source.ThresholdOn;
			// This is the only overload that copies ThresholdImage, and afterwards both objects
			// refer to the same Bitmap.
			destination.ThresholdImage = source.ThresholdImage;

			// the Customer threshold limit(type double)
			destination.LowerThresholdLimit = source.LowerThresholdLimit;
			destination.UpperThresholdLimit = source.UpperThresholdLimit;
			destination.ProtectLower = source.ProtectLower;

			// the intensity range(type int)
			destination.IntensityRange = source.IntensityRange;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static void CopyThresholdParams(IThreshold source,
																						ThresholdParams destination) {
			// Copies the same fields as the IThreshold-to-IThreshold overload but without the
			// batch-update bracket; the ThresholdParams(IThreshold) constructor uses this
			// overload.
			destination.ThresholdMode = source.ThresholdMode;
			destination.ThresholdType = source.ThresholdType;
			destination.ThresholdScale = source.ThresholdScale;
			destination.UpperThreshold = source.UpperThreshold;
			destination.LowerThreshold = source.LowerThreshold;

			// Addition, of additional threshold types
			destination.AdaptiveKernelSize = source.AdaptiveKernelSize;
			destination.HomotopicKernelSize = source.HomotopicKernelSize;
			destination.HomotopicMinimum = source.HomotopicMinimum;
			destination.HomotopicInverted = source.HomotopicInverted;
			destination.ExcludeZero = source.ExcludeZero;
			destination.ThresholdOn = source.ThresholdOn;

			destination.LowerThresholdLimit = source.LowerThresholdLimit;
			destination.UpperThresholdLimit = source.UpperThresholdLimit;
			destination.ProtectLower = source.ProtectLower;
			destination.IntensityRange = source.IntensityRange;
		}

		/// <summary>
		/// Copies the threshold parameters from one ThresholdParams to another.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static void CopyThresholdParams(ThresholdParams source,
																						IThreshold destination) {
			// Chosen when the source is statically ThresholdParams and the destination is
			// IThreshold; it wraps the copy in BeginUpdate/EndUpdate and leaves ThresholdImage
			// alone.
			IBatchUpdater bu = destination as IBatchUpdater;
			if (bu != null) {
				bu.BeginUpdate();
			}

			destination.ThresholdMode = source.ThresholdMode;
			destination.ThresholdType = source.ThresholdType;
			destination.ThresholdScale = source.ThresholdScale;
			destination.UpperThreshold = source.UpperThreshold;
			destination.LowerThreshold = source.LowerThreshold;

			// Addition, of additional threshold types
			destination.AdaptiveKernelSize = source.AdaptiveKernelSize;
			destination.HomotopicKernelSize = source.HomotopicKernelSize;
			destination.HomotopicMinimum = source.HomotopicMinimum;
			destination.HomotopicInverted = source.HomotopicInverted;
			destination.ExcludeZero = source.ExcludeZero;
			destination.ThresholdOn = source.ThresholdOn;

			// the Cutomer threshold limit(type double)
			destination.LowerThresholdLimit = source.LowerThresholdLimit;
			destination.UpperThresholdLimit = source.UpperThresholdLimit;
			destination.ProtectLower = source.ProtectLower;

			// the intensity range(type int)
			destination.IntensityRange = source.IntensityRange;

			if (bu != null) {
				bu.EndUpdate();
			}
		}

		#endregion

		#region Functions


		/// <summary>
		/// Tests if the values(mode and parameters) of this and another ThresholdParms are equal.
		/// </summary>
		/// <param name="other">The ThresholdParms to test for equality.</param>
		/// <returns>True if the values are equal.</returns>
		public bool AreEqual(ThresholdParams other) {
			// Compares only mode, type, scale, both thresholds and ThresholdOn, so objects that
			// differ only in kernel or homotopic settings, limits, ExcludeZero or intensity range
			// count as equal. The doubles are compared exactly, and a null other throws
			// NullReferenceException.
			return
				this.thresholdMode == other.thresholdMode &&
				this.thresholdType == other.thresholdType &&
				this.thresholdScale == other.thresholdScale &&
				this.lowerThreshold == other.lowerThreshold &&
				this.upperThreshold == other.upperThreshold &&
				this.thresholdOn == other.thresholdOn;
		}

		#region ICloneable Members
		[System.Diagnostics.DebuggerStepThrough]
		public ThresholdParams Clone() {
			// Copies the same fields as CopyThresholdParams plus parameterized, but leaves out
			// ThresholdImage, name, tags and the snapshot, so the clone starts with no undo state.
			return new ThresholdParams() {
				ThresholdMode = this.ThresholdMode,
				ThresholdType = this.ThresholdType,
				ThresholdScale = this.ThresholdScale,
				LowerThreshold = this.LowerThreshold,
				UpperThreshold = this.UpperThreshold,
				AdaptiveKernelSize = this.AdaptiveKernelSize,
				HomotopicKernelSize = this.HomotopicKernelSize,
				HomotopicMinimum = this.HomotopicMinimum,
				HomotopicInverted = this.HomotopicInverted,
				ExcludeZero = this.ExcludeZero,
				ThresholdOn = this.ThresholdOn,
				LowerThresholdLimit = this.LowerThresholdLimit,
				UpperThresholdLimit = this.UpperThresholdLimit,
				ProtectLower = this.ProtectLower,
				parameterized = this.parameterized,
				intensityRange = this.intensityRange,
			};
		}
		object ICloneable.Clone() {
			return this.Clone();
		}
		#endregion

		#region IRevertible Members


		/// <summary>
		/// True exactly when TakeSnapshot has stored a snapshot that RestoreSnapshot has not yet
		/// consumed.
		/// </summary>
		public bool CanRevert {
			get {
				if (snapShot == null)
					return false;
				return true;
			}
		}

		/// <summary>
		/// The data argument is ignored and the result is always true. Each call replaces any
		/// earlier snapshot, so only the most recent state can be restored.
		/// </summary>
		public bool TakeSnapshot(object data) {
			snapShot = new ThresholdParams();
			CopyThresholdParams(this, snapShot);
			return true;
		}

		/// <summary>
		/// Returns false when there is no snapshot. Otherwise it copies the snapshot back,
		/// including its ThresholdImage reference, and then drops it, so a second call without a
		/// new TakeSnapshot returns false.
		/// </summary>
		public bool RestoreSnapshot() {
			if (snapShot == null || (!this.CanRevert))
				return false;
			CopyThresholdParams(snapShot, this);
			snapShot = null;
			return true;
		}



		#endregion

		#region IObjectUpdated members
		public event EventHandler ObjectUpdated;

		#endregion

		#region IModelObject Members

		/// <summary>
		/// These identity members are fixed: the getters return null or Guid.Empty, and every
		/// setter throws InvalidOperationException, so callers must not assign them.
		/// </summary>
		public DravoNia.Modeling.Action Source {
			get { return null; }
			set { throw new InvalidOperationException(); }
		}

		public Guid ID {
			get { return Guid.Empty; }
			set { throw new InvalidOperationException(); }
		}

		public Version VersionCreated {
			get { return null; }
			set { throw new InvalidOperationException(); }
		}

		public Version VersionLastModified {
			get { return null; }
			set { throw new InvalidOperationException(); }
		}

		#endregion

		#region INameable Members
		[ModelProperty()]
		public virtual string Name {
			get {
				return this.name;
			}
			set {
				if (value != name) {
					name = value;
				}
			}
		}
		#endregion

		#region ITagable Members

		[ModelProperty(), XmlIgnore()]
		public virtual IDictionary Tags {
			get {
				// Created on first access as an empty Hashtable; since the field is neither
				// serialized nor cloned, deserialized and cloned objects start with no tags.
				if (this.tags == null)
					this.tags = new Hashtable();

				return this.tags;
			}
		}
		#endregion

		#region IUpdatable Members

		/// <summary>
		/// Always throws InvalidOperationException, so results cannot be pushed into this object.
		/// </summary>
		public void Update(Result result) {
			throw new InvalidOperationException();
		}

		#endregion

		/// <summary>
		/// Runs before any field is read from the stream, on an object whose field initializers did
		/// not run, so these assignments supply the defaults that [OptionalField] members keep when
		/// the stream lacks them. Both limits are still zero at this point, so they become -1 and
		/// stay -1 only if the stream carries neither one. Likewise intensityRange is still 0, so
		/// Math.Max yields 256, and a stored value then replaces it.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext context) {
			this.thresholdType = ValbeVio.MainGUI.Examination.Thresholding.ThresholdType.BimodalOffset;
			this.adaptiveKernelSize = ThresholdParams.DefaultAdaptiveKernelSize;
			this.homotopicKernelSize = ThresholdParams.DefaultHomotopicKernelSize;
			this.protectLower = true;

			if (LowerThresholdLimit == 0 && UpperThresholdLimit == 0) {
				LowerThresholdLimit = -1;
				UpperThresholdLimit = -1;
			}

			// This will keep old recipes with a smaller intensity range working with
			// the new range while still allowing new recipes to be smaller
			this.intensityRange = Math.Max(this.intensityRange, 256);
		}
		#endregion

	}
}
