/*
 * Holds the soft-tracking settings of one tracking channel as a serializable model: user-set
 * fields exposed through plain properties, plus a native parameter wrapper, learnedParams, that
 * carries them to the tracker. UpdateUserDefinedParameters pushes the fields into the wrapper and
 * UpdateLearnedParametersParameters pulls them back, so the two stay in step only when one of
 * these is called after a change. Clone builds a fresh instance and copies field by field. For
 * binary serialization, the state decision tree is flattened into serializedTree before writing
 * and rebuilt after reading. After reading, Init fills defaults that older streams lack.
 */
using System;
using System.Drawing.Drawing2D;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;

using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Mining.RTree.Objects;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVTracking;
using ValbeVio.SVTracking.Recipes;

namespace ValbeVio.SVTracking.SoftTracking
{
	/// <summary>
	/// SoftTrackingSubRecipe class, acts as an interface between c# and c++.
	/// </summary>
	[Serializable()]
	[DravoNia.Modeling.Documentation.Spec( 1585 )]
	[ModelValue()]
	public class SoftTrackingSubRecipe : ITrackingSubRecipe
	{
		// -------------------------------------------------------
		#region Member variables

        protected int versionNumber = 2;
        /// <summary>
        /// Forced to true in OnDeserialized when a stream lacks channelIndexes; otherwise it
        /// changes only through the Taught property and is copied by Clone.
        /// </summary>
        protected bool taught;

		/// <summary>
		/// Not written to the stream, so it is null after deserialization until ParentRecipe is set
		/// again.
		/// </summary>
		[NonSerialized()]
		protected TrackingChannelSubRecipe parentRecipe;
		/// <summary>
		/// Has no initializer and is not serialized, so it is null both after construction and
		/// after deserialization until LearnedTrajectories is assigned.
		/// </summary>
		[NonSerialized()]
		protected ArrayList learnedTrajectories;
		protected ArrayList learnedImages = new ArrayList();// Images used to create the pattern (used only in teaching dialog)

		/// <summary>
		/// UpdateUserDefinedParameters writes the fields below into this wrapper, and
		/// UpdateLearnedParametersParameters reads them back from a wrapper.
		/// </summary>
		protected SoftTracking_m.SoftTrackingParamsWrapper learnedParams = new SoftTracking_m.SoftTrackingParamsWrapper();
        
		protected int[] steSetReferenceID; // Store the indexes of spots used to compute the referenceDirection

		/// <summary>
		/// Fields marked OptionalField may be absent from older streams; since deserialization runs
		/// no constructor or field initializer, a missing one keeps its type default (0, false or
		/// null), not the value written here.
		/// </summary>
		[OptionalField()]
		protected int sampleWindowSize = 10;
		protected int diffusionWindowSize = 10;
		protected int referenceDirectionAngle;
		[OptionalField()]
		protected int minMeanIntensity = 50;
		[OptionalField()]
		protected int maxMomentantSkippedFrames = 1;
		[OptionalField()]
		protected double newObjConfThreshold = 0.0;
		[OptionalField()]
		protected double potentialObjConfThreshold = 0.0;

		// output properties
		[OptionalField()]
		protected TrackingMeasurementTemplate measurementConfig = null;

		// input properties
		[OptionalField()]
		protected int [] channelIndexes = new int[100];
		/// <summary>
		/// channelIndexes and channelEnabled are parallel 100-slot arrays indexed by the same slot;
		/// Clone copies exactly 100 entries of each, and Init rebuilds both when channelIndexes is
		/// null.
		/// </summary>
		[OptionalField()]
		protected bool [] channelEnabled = new bool[100];
		[OptionalField()]
		protected int channelIndex;
		[OptionalField()]
		protected int maskIndex;
		[OptionalField()]
		protected bool useSeedMask = true;
		[OptionalField()]
		protected bool useSegmentationMask = false;
		[OptionalField()]
		protected bool useMotionEnergy = false;
		
		// merge/split parameters
		[OptionalField()]
		protected bool appendEnabled = true;
		/// <summary>
		/// Each of the four merge/split groups (append, association, disassociation, division)
		/// holds an enabled flag, a minor and a major axis factor, and upper and lower limits,
		/// passed to learnedParams as one call per group.
		/// </summary>
		[OptionalField()]
		protected double appendMinorAxisFactor = 1.0;
		[OptionalField()]
		protected double appendMajorAxisFactor = 0.5;
		[OptionalField()]
		protected double appendUpperLimit = 10.0;
		[OptionalField()]
		protected double appendLowerLimit = 5.0;

		[OptionalField()]
		protected bool associationEnabled = true;
		[OptionalField()]
		protected double associationMinorAxisFactor = 1.0;
		[OptionalField()]
		protected double associationMajorAxisFactor = 1.0;
		[OptionalField()]
		protected double associationUpperLimit = 6.0;
		[OptionalField()]
		protected double associationLowerLimit = 2.0;

		[OptionalField()]
		protected bool disassociationEnabled = true;
		[OptionalField()]
		protected double disassociationMinorAxisFactor = 0.75;
		[OptionalField()]
		protected double disassociationMajorAxisFactor = 0.25;
		[OptionalField()]
		protected double disassociationUpperLimit = 8.0;
		[OptionalField()]
		protected double disassociationLowerLimit = 3.0;

		[OptionalField()]
		protected bool divisionEnabled = false;
		[OptionalField()]
		protected double divisionMinorAxisFactor = 0.75;
		[OptionalField()]
		protected double divisionMajorAxisFactor = 0.25;
		[OptionalField()]
		protected double divisionUpperLimit = 8.0;
		[OptionalField()]
		protected double divisionLowerLimit = 3.0;

		// Empirically trained state - state decision tree
		[NonSerialized()]
		private RTree stateDecisionTree;
		private byte [] serializedTree;			// serialized tree, copied to stateDecisionTree after deserialization complete
		private bool trainedOnIdleState = false;

		// General wexplorer options
		private bool useModeledBasedTracking = true;
		private bool useGlobalNewObjects = true;
		[OptionalField()]
		private bool removeUnfinishedTrajectories = false;

		[OptionalField()]
		protected bool parameterized;
		
		#endregion
//----------------------------------------------------------------------------------
		#region PROPERTIES

		public int VersionNumber { get { return versionNumber; } }
		/// <summary>
		/// Always true; no state is consulted.
		/// </summary>
		public bool IsActive { get { return true; } }
		public bool Parameterized 
		{ 
			get { return parameterized; }
			set { parameterized = value; }
		}

		/// <summary>
		/// The setter casts, so assigning an IModel that is not a TrackingChannelSubRecipe throws
		/// InvalidCastException; null passes through.
		/// </summary>
		public IModel ParentRecipe { get { return parentRecipe; } set { parentRecipe = (TrackingChannelSubRecipe) value; } }
		/// <summary>
		/// Always true, regardless of taught or learnedParams.
		/// </summary>
		public bool Ready { get { return true; } }
		public ArrayList LearnedImages { get { return learnedImages; } }
		public ArrayList LearnedTrajectories { get { return learnedTrajectories; } set { learnedTrajectories = value; } }
		
		public bool Taught { get { return taught; } set { taught = value;} }

		public SoftTracking_m.SoftTrackingParamsWrapper LearnedParams 
		{ 
			get { return learnedParams; }
			set { learnedParams = value; }
		}

		public int SampleWindowSize
		{
			get { return sampleWindowSize; } 
			set { sampleWindowSize = value; }
		}

		public int DiffusionWindowSize
		{
			get { return diffusionWindowSize; } 
			set { diffusionWindowSize = value; }
		}

		public int ReferenceDirectionAngle
		{
			get { return referenceDirectionAngle; } 
			set { referenceDirectionAngle = value; }
		}

		public int MinMeanIntensity
		{
			get { return minMeanIntensity; }
			set { minMeanIntensity = value; }
		}

		public int MaxMomentantSkippedFrames
		{	
			get { return maxMomentantSkippedFrames; }
			set { maxMomentantSkippedFrames = value; }
		}
		
		public double NewObjConfThreshold
		{	
			get { return newObjConfThreshold; }
			set { newObjConfThreshold = value; }
		}

		public double PotentialObjConfThreshold
		{	
			get { return potentialObjConfThreshold; }
			set { potentialObjConfThreshold = value; }
		}

		/// <summary>
		/// Returns the array itself, so callers writing to its elements change this recipe
		/// directly; the same holds for ChannelEnabled.
		/// </summary>
		public int[] ChannelIndexes { get { return channelIndexes; } }
		public bool[] ChannelEnabled { get { return channelEnabled; } }
		
		public int ChannelIndex
		{
			get { return channelIndex; }
			set { channelIndex = value; }
		}		

		public int MaskIndex
		{
			get 
            {
                return maskIndex; 
            }
			set
            {
                maskIndex = value; 
            }
		}		

		public bool UseSeedMask
		{
			get { return useSeedMask; }
			set { useSeedMask = value; }
		}

		public bool UseSegmentationMask
		{
			get { return useSegmentationMask; }
			set { useSegmentationMask = value; }
		}

		public bool UseMotionEnergy
		{
			get { return useMotionEnergy; }
			set { useMotionEnergy = value; }
		}

		public TrackingMeasurementTemplate MeasurementConfig
		{
			get
			{
				return measurementConfig;
			}
			set
			{
				measurementConfig = value;
			}
		}	

		public bool AppendEnabled
		{
			get { return appendEnabled; }
			set { appendEnabled = value; }
		}

		public double AppendMinorAxisFactor
		{
			get { return appendMinorAxisFactor; }
			set { appendMinorAxisFactor = value; }
		}

		public double AppendMajorAxisFactor
		{
			get { return appendMajorAxisFactor; }
			set { appendMajorAxisFactor = value; }
		}

		public double AppendUpperLimit
		{
			get { return appendUpperLimit; }
			set { appendUpperLimit = value; }
		}

		public double AppendLowerLimit
		{
			get { return appendLowerLimit; }
			set { appendLowerLimit = value; }
		}


		public bool AssociationEnabled
		{
			get { return associationEnabled; }
			set { associationEnabled = value; }
		}

		public double AssociationMinorAxisFactor
		{
			get { return associationMinorAxisFactor; }
			set { associationMinorAxisFactor = value; }
		}

		public double AssociationMajorAxisFactor
		{
			get { return associationMajorAxisFactor; }
			set { associationMajorAxisFactor = value; }
		}

		public double AssociationUpperLimit
		{
			get { return associationUpperLimit; }
			set { associationUpperLimit = value; }
		}

		public double AssociationLowerLimit
		{
			get { return associationLowerLimit; }
			set { associationLowerLimit = value; }
		}


		public bool DisassociationEnabled
		{
			get { return disassociationEnabled; }
			set { disassociationEnabled = value; }
		}

		public double DisassociationMinorAxisFactor
		{
			get { return disassociationMinorAxisFactor; }
			set { disassociationMinorAxisFactor = value; }
		}

		public double DisassociationMajorAxisFactor
		{
			get { return disassociationMajorAxisFactor; }
			set { disassociationMajorAxisFactor = value; }
		}

		public double DisassociationUpperLimit
		{
			get { return disassociationUpperLimit; }
			set { disassociationUpperLimit = value; }
		}

		public double DisassociationLowerLimit
		{
			get { return disassociationLowerLimit; }
			set { disassociationLowerLimit = value; }
		}

		public bool DivisionEnabled
		{
			get { return divisionEnabled; }
			set { divisionEnabled = value; }
		}

		public double DivisionMinorAxisFactor
		{
			get { return divisionMinorAxisFactor; }
			set { divisionMinorAxisFactor = value; }
		}

		public double DivisionMajorAxisFactor
		{
			get { return divisionMajorAxisFactor; }
			set { divisionMajorAxisFactor = value; }
		}

		public double DivisionUpperLimit
		{
			get { return divisionUpperLimit; }
			set { divisionUpperLimit = value; }
		}

		public double DivisionLowerLimit
		{
			get { return divisionLowerLimit; }
			set { divisionLowerLimit = value; }
		}


		/// <summary>
		/// Whatever tree is set here is what OnSerializing writes to serializedTree; setting null
		/// clears the byte copy on the next serialization.
		/// </summary>
		public RTree StateDecisionTree
		{
			get { return stateDecisionTree; }
			set { stateDecisionTree = value; }
		}

		public bool TrainedOnIdleState
		{
			get { return trainedOnIdleState; }
			set { trainedOnIdleState = value; }
		}

		public bool UseModeledBasedTracking
		{
			get { return useModeledBasedTracking; }
			set { useModeledBasedTracking = value; }
		}

		public bool UseGlobalNewObjects
		{
			get { return useGlobalNewObjects; }
			set { useGlobalNewObjects = value; }
		}

        public bool RemoveUnfinishedTrajectories
        {
            get {return removeUnfinishedTrajectories;}
            set {removeUnfinishedTrajectories = value;}
        }
		#endregion
//----------------------------------------------------------------------------------
		#region CONSTRUCTOR & DESTRUCTOR

		// ------------------------------------------------------------
		/// <summary>
		/// Construtor.
		/// </summary>
		public SoftTrackingSubRecipe() 
		{
			// Runs after the field initializers, so channelIndexes is already allocated and only
			// the measurementConfig default is applied.
			Init();
		}

		// ------------------------------------------------------------
		/// <summary>
		/// Initializes the object
		/// </summary>
		protected void Init()
		{
			// Also reached from OnDeserialized, where measurementConfig is null for streams that
			// lacked it.
			if (measurementConfig == null) {
				measurementConfig = SoftTrackingMeasurementsCalculator.GetDefaultMeasurementConfig();
			}

			// Only true after deserializing a stream without this field, since the initializer
			// allocates it for new objects.
			if (channelIndexes == null)
			{
				//  Backwards compatiblity with WExplorer <= 5.0.0
				channelIndexes = new int[100];
				// channelEnabled may be present in the stream while channelIndexes is not, so an
				// existing array is kept and only slots 0 to 5 are overwritten.
				if (channelEnabled == null)
					channelEnabled = new bool[100];

				// Every slot starts at -1, then slots 0 to 5 are set to 0 with only 0 and 4
				// enabled; for example slot 6 ends as index -1 and slot 4 as index 0, enabled.
				for (int i = 0; i < channelIndexes.Length; i++)
					channelIndexes[i] = -1;

				channelEnabled[4] = true;
				channelIndexes[4] = 0;
				channelEnabled[0] = true;
				channelIndexes[0] = 0;
				channelEnabled[1] = false;
				channelIndexes[1] = 0;
				channelEnabled[3] = false;
				channelIndexes[3] = 0;
				channelEnabled[2] = false;
				channelIndexes[2] = 0;
				channelEnabled[5] = false;
				channelIndexes[5] = 0;
			}
		}

		// ------------------------------------------------------------
		/// <summary>
		/// Clone the object
		/// </summary>
		public ISubRecipe Clone()
		{
			// The constructor already ran Init, so the clone starts with its own 100-slot arrays
			// and a default measurementConfig, which is kept when the source has none.
			SoftTrackingSubRecipe clone = new SoftTrackingSubRecipe();

			clone.versionNumber = this.versionNumber;
            clone.taught = this.taught;
			// The parent is shared by reference, not copied.
			clone.parentRecipe = this.parentRecipe;
			// Takes the wrapper's Clone result instead of sharing this recipe's wrapper reference.
			clone.LearnedParams = (SoftTracking_m.SoftTrackingParamsWrapper) this.LearnedParams.Clone();


			// general properties
			clone.sampleWindowSize = this.sampleWindowSize;
			clone.diffusionWindowSize = this.diffusionWindowSize;
			clone.referenceDirectionAngle = this.referenceDirectionAngle;
			clone.parameterized = this.parameterized;
			clone.minMeanIntensity = this.minMeanIntensity;
			clone.maxMomentantSkippedFrames = this.maxMomentantSkippedFrames;
			clone.newObjConfThreshold = this.newObjConfThreshold;
			clone.potentialObjConfThreshold = this.potentialObjConfThreshold;

			// output properties
			if (this.measurementConfig != null)
				clone.measurementConfig = this.measurementConfig.Clone();

			// input properties
			for (int i = 0; i < 100; i++)
				clone.channelIndexes[i] = this.channelIndexes[i];
			// Both loops copy a fixed 100 entries, relying on this recipe's arrays holding at
			// least 100 elements, as the field initializers and Init make them.
			for (int i = 0; i < 100; i++)
				clone.channelEnabled[i] = this.channelEnabled[i];
			clone.channelIndex = this.channelIndex;
			clone.maskIndex = this.maskIndex;
			clone.useSeedMask = this.useSeedMask;
			clone.useSegmentationMask = this.useSegmentationMask;
			clone.useMotionEnergy = this.useMotionEnergy;
			
			// merge/split parameters
			clone.appendEnabled = this.appendEnabled;
			clone.appendMinorAxisFactor = this.appendMinorAxisFactor;
			clone.appendMajorAxisFactor = this.appendMajorAxisFactor;
			clone.appendUpperLimit = this.appendUpperLimit;
			clone.appendLowerLimit = this.appendLowerLimit;

			clone.associationEnabled = this.associationEnabled;
			clone.associationMinorAxisFactor = this.associationMinorAxisFactor;
			clone.associationMajorAxisFactor = this.associationMajorAxisFactor;
			clone.associationUpperLimit = this.associationUpperLimit;
			clone.associationLowerLimit = this.associationLowerLimit;

			clone.disassociationEnabled = this.disassociationEnabled;
			clone.disassociationMinorAxisFactor = this.disassociationMinorAxisFactor;
			clone.disassociationMajorAxisFactor = this.disassociationMajorAxisFactor;
			clone.disassociationUpperLimit = this.disassociationUpperLimit;
			clone.disassociationLowerLimit = this.disassociationLowerLimit;

			clone.divisionEnabled = this.divisionEnabled;
			clone.divisionMinorAxisFactor = this.divisionMinorAxisFactor;
			clone.divisionMajorAxisFactor = this.divisionMajorAxisFactor;
			clone.divisionUpperLimit = this.divisionUpperLimit;
			clone.divisionLowerLimit = this.divisionLowerLimit;

			// A present tree is cloned and cast with as, so the two recipes do not hold the same
			// RTree reference; a Clone result of another type would leave the clone's tree null.
			if (this.stateDecisionTree != null)
			{
				clone.stateDecisionTree = this.stateDecisionTree.Clone() as RTree;
			}
			else
			{
				clone.stateDecisionTree = null;
			}

			clone.trainedOnIdleState = this.trainedOnIdleState;

			// General wexplorer options
			clone.useModeledBasedTracking = this.useModeledBasedTracking;
			clone.useGlobalNewObjects = this.useGlobalNewObjects;
			clone.removeUnfinishedTrajectories = this.removeUnfinishedTrajectories;

			return clone;
		}

		// ------------------------------------------------------------
		/// <summary>
		/// Update user defined paramaters to the soft tracking subrecipe
		/// </summary>
		public bool UpdateUserDefinedParameters()
		{
			// Returns false and changes nothing when there is no wrapper.
			if (learnedParams == null)
			{
				return false;
			}

			// General parameters
			learnedParams.MinMeanIntensity = (float)minMeanIntensity;
			learnedParams.MaxMomentantSkippedFrames = maxMomentantSkippedFrames;
			learnedParams.NewObjConfThreshold = (float)newObjConfThreshold;
			learnedParams.PotentialObjConfThreshold = (float)potentialObjConfThreshold;
			learnedParams.setUseGlobalNewObjectsFlag( this.useGlobalNewObjects );

			// Modeled-based tracking paramerters
			this.LearnedParams.NumSect = UseModeledBasedTracking ? 4 : -1;

			// merge/split parameters
			learnedParams.setAppendTrackZoneParameters(
				this.AppendEnabled, this.AppendMinorAxisFactor, this.AppendMajorAxisFactor, this.AppendUpperLimit, this.AppendLowerLimit);
			// Each group goes over in the fixed argument order enabled, minor factor, major
			// factor, upper limit, lower limit.
			learnedParams.setAssociationTrackZoneParameters(
				this.AssociationEnabled, this.AssociationMinorAxisFactor, this.AssociationMajorAxisFactor, this.AssociationUpperLimit, this.AssociationLowerLimit);
			learnedParams.setDisassociationTrackZoneParameters(
				this.DisassociationEnabled, this.DisassociationMinorAxisFactor, this.DisassociationMajorAxisFactor, this.DisassociationUpperLimit, this.DisassociationLowerLimit);
			learnedParams.setDivisionTrackZoneParameters(
				this.DivisionEnabled, this.DivisionMinorAxisFactor, this.DivisionMajorAxisFactor, this.DivisionUpperLimit, this.DivisionLowerLimit);
				
			return true;
		}

		// ------------------------------------------------------------
		/// <summary>
		/// Update the soft tracking subrecipe from the learned parameters
		/// </summary>
		public bool UpdateLearnedParametersParameters(SoftTracking_m.SoftTrackingParamsWrapper paramaters)
		{
			// A null wrapper returns false and leaves every field unchanged.
			if (paramaters == null)
			{
				return false;
			}

			// Copies in the reverse direction, reading from paramaters. The int cast truncates
			// toward zero, e.g. 49.9 becomes 49.
			minMeanIntensity = (int)paramaters.MinMeanIntensity;
			maxMomentantSkippedFrames = paramaters.MaxMomentantSkippedFrames;
			newObjConfThreshold = paramaters.NewObjConfThreshold;
			potentialObjConfThreshold = paramaters.PotentialObjConfThreshold;
			// NumSect is not read back, so UseModeledBasedTracking keeps its current value after
			// this call.
			useGlobalNewObjects = paramaters.UseGlobalNewObjectsFlag;

			appendEnabled = paramaters.AppendEnabled;
			appendMinorAxisFactor = paramaters.AppendMinorAxisFactor;
			appendMajorAxisFactor = paramaters.AppendMajorAxisFactor;
			appendUpperLimit = paramaters.AppendUpperLimit;
			appendLowerLimit = paramaters.AppendLowerLimit;

			associationEnabled = paramaters.AssociationEnabled;
			associationMinorAxisFactor = paramaters.AssociationMinorAxisFactor;
			associationMajorAxisFactor = paramaters.AssociationMajorAxisFactor;
			associationUpperLimit = paramaters.AssociationUpperLimit;
			associationLowerLimit = paramaters.AssociationLowerLimit;

			disassociationEnabled = paramaters.DisassociationEnabled;
			disassociationMinorAxisFactor = paramaters.DisassociationMinorAxisFactor;
			disassociationMajorAxisFactor = paramaters.DisassociationMajorAxisFactor;
			disassociationUpperLimit = paramaters.DisassociationUpperLimit;
			disassociationLowerLimit = paramaters.DisassociationLowerLimit;
			divisionEnabled = paramaters.DivisionEnabled;
			
			divisionMinorAxisFactor = paramaters.DivisionMinorAxisFactor;
			divisionMajorAxisFactor = paramaters.DivisionMajorAxisFactor;
			divisionUpperLimit = paramaters.DivisionUpperLimit;
			divisionLowerLimit = paramaters.DivisionLowerLimit;
				
			return true;
		}


		/// <summary>
		/// Display recipe informations.
		/// </summary>
		public void Display()
		{
			// Delegates entirely to the wrapper; a null learnedParams makes this throw
			// NullReferenceException.
			learnedParams.Display();
		}//End of Display() function

		// -------------------------------------------------------
		/// <summary> 
		/// Append the data present in the object to a string and 
		/// return it.
		/// </summary>
		/// <returns> Returns , as a string, the data present in the object.
		/// </returns>
		public string ToExportString()
		{
			// Output is three lines: the tag "Soft", then each value followed by the delimiter and
			// a comment-prefixed label; with ChannelIndex 2 the second line is "2", the delimiter,
			// the comment char and "Channel index".
			string delimit = RecipeBase.DELIMITER;
			string comment = RecipeBase.COMMENT_CHAR;
			System.Text.StringBuilder buf = new System.Text.StringBuilder();

			//name of the algorithm behind these values
			buf.AppendLine("Soft");

			//Channel Index
			buf.Append(ChannelIndex.ToString());
			buf.Append(delimit);
			buf.AppendLine(comment+"Channel index");

			//Mask Index
			buf.Append(MaskIndex.ToString());
			buf.Append(delimit);
			buf.AppendLine(comment+"Mask index");

			return buf.ToString();

		}//End [ToExportString()]
		#endregion

		// -------------------------------------------------------
		#region SERIALIZATION

		// -------------------------------------------------------
		/// <summary> 
		/// Send data of this subclass which wants to be part of the serialization process
		/// </summary> 
		[System.Runtime.Serialization.OnSerializing]
		private void OnSerializing(System.Runtime.Serialization.StreamingContext context)
		{
			// The tree is not serializable by the formatter, so it is flattened to bytes just
			// before the object is written. When the tree is null, serializedTree is cleared.
			if (stateDecisionTree != null)
			{
				using (MemoryStream memStream = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(memStream))
					{
						// The bytes are whatever RTree.Serialize writes, and OnDeserialized reads
						// them with RTree.Deserialize, so the two formats must stay symmetric.
						stateDecisionTree.Serialize(writer);
						serializedTree = memStream.ToArray();
					}
				}
			}
			else
			{
				// Clearing here keeps bytes from an earlier serialization out of the stream when
				// the tree has since been removed.
				serializedTree = null;
			}
		}

		// -------------------------------------------------------
		/// <summary>  
		/// restore data
		/// Note : the constructor is not called
		/// </summary> 
		/// <param name="context"></param>
		[System.Runtime.Serialization.OnDeserialized]
		private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
		{
			// Runs once the object is read, with no constructor call, so every field not in the
			// stream is at its type default here.
			if (serializedTree != null)
			{
				using (MemoryStream memStream = new MemoryStream(serializedTree))
				{
					using (BinaryReader reader = new BinaryReader(memStream))
					{
						// A fresh tree is built and filled from the bytes written in
						// OnSerializing.
						stateDecisionTree = new RTree();
						stateDecisionTree.Deserialize(reader);
					}
				}

				// The byte copy is dropped once the tree is rebuilt; OnSerializing regenerates it
				// on the next write.
				serializedTree = null;
			}

			// A stream without channelIndexes is treated as already taught; this test must run
			// before Init, which allocates the array.
			if (channelIndexes == null)
				taught = true;

			// Fills measurementConfig and the channel arrays that older streams lack.
			Init();
		}
    #endregion
	}//End of class [SoftTrackingSubRecipe]
}//End of namespace [SVCell.SVTracking.SoftTracking]
