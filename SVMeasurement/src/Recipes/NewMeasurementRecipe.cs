/*
 * Holds a measurement recipe and applies it to a field of view. The recipe is a template plus
 * tables that link the template's mask and channel names to masks and channels in a fov.
 * ApplyMeasurementRecipe checks the fov and the mappings and uses GetRequriredMasks to find the
 * mask types it needs. It then passes a parameter table holding the recipe, the fov and the range
 * to one of three operations through the object manager. After per-object measurement, the static
 * summary methods turn per-object values into per-frame field series and register them with
 * DataManager. The serialization hooks pack the fov into bytes on save and unpack it on load, and
 * Clone and CopyTo build fresh mapping tables that share the same fov.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DravoNia.Measurement;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Modeling.Impl;
using DravoNia.Modeling.ConfigProperties;

namespace ValbeVio.SVMeasurement.Recipes
{
    /// <summary>
    /// Serializable class whose private fields are all written by the binary formatter except fov,
    /// which is marked NonSerialized and travels as bytes in serializedFov through the
    /// OnSerializing and OnDeserialized hooks.
    /// </summary>
    [Serializable]
	[Obsolete("Replaced by WizardMeasurementRecipe.", false)]
	[Model(Name = "Measurement Procedure")]
	public class NewMeasurementRecipe : RecipeBase, IRevertible, ICloneable
	{
        #region data
        /// <summary>
        /// Null until set through the constructor or the Template property; Clone and CopyTo call
        /// its Clone, so a recipe must have a template before it is copied.
        /// </summary>
        MeasurementTemplate template = null;
        /// <summary>
        /// Each value is a string[]. Element 1 is the mask name that MaskMappingContainsValue and
        /// GetPrimaryConfigName test, and elements 0 and 1 are passed together to
        /// ImagingUtility.GetMask.
        /// </summary>
        Hashtable maskMapping = new Hashtable();   // The mapping from mask name in measurement feature setting to mask name in Presto project.
        [NonSerialized]
        Field fov = null; // The measured sample image.

        /// <summary>
        /// Filled by OnSerializing and set back to null once OnDeserialized restores fov from it;
        /// it keeps its bytes if that restore fails.
        /// </summary>
        byte[] serializedFov = null;

        /// <summary>
        /// Values are FeatureOverlaySettings, keyed by mask name; Clone and CopyTo clone each
        /// value.
        /// </summary>
        Hashtable roiSettings = new Hashtable();    // The ROI overlay settings for different masks.
        /// <summary>
        /// Values are ArrayLists; a category whose list is empty counts as unused in
        /// ApplyMeasurementRecipe.
        /// </summary>
        Hashtable channelMapping = new Hashtable();   // The mapping from channel role in measurement feature setting to channel name in Presto project.
        bool featureCalculated = false;
        bool needToApplyRecipe = false;
        /// <summary>
        /// Compared with element 1 of each mask mapping in GetPrimaryConfigName; empty means no
        /// primary mask chosen.
        /// </summary>
        string primaryMask = string.Empty;
        /// <summary>
        /// Compared with element 0 of each mask mapping in GetPrimaryConfigName.
        /// </summary>
        string primaryChannel = string.Empty;

        /// <summary>
        /// Overwritten from the application setting each time the recipe is serialized, so a value
        /// set through the property does not survive a save.
        /// </summary>
        bool saveFOVWithRecipe = true;

        /// <summary>
        /// These four lists are cleared in place by ResetContrastBoostingInfo, so references handed
        /// out by their properties see the clear.
        /// </summary>
        List<string> boostedFeatureFormulas = new List<string>();
        List<string> boostedFeatureNames = new List<string>();
        List<string> boostedFeatureDbNames = new List<string>();
        List<string[]> boostedFeatureComponents = new List<string[]>();

        /// <summary>
        /// Replaced by a new empty list, not cleared, in ResetContrastBoostingInfo, so older
        /// references keep their contents.
        /// </summary>
        ArrayList sortedObjBounds = new ArrayList();
        int numLowEndObjs = 0;
        int numHighEndObjs = 0;

		/// <summary>
		/// Default of 2 is restored by Reset.
		/// </summary>
		protected int minObjDimension = 2;

		protected bool doNotPartitionedSeg = false;

		public ArrayList learnedImageSavePaths;

		/// <summary>
		/// Binary deserialization does not run field initializers, so when a stream lacks this
		/// field it stays false instead of true.
		/// </summary>
		[OptionalField]
		protected bool useIndexMapping = true;

		/// <summary>
		/// When a stream lacks this field it comes back null, which is why Clone and CopyTo test
		/// maskIndexMapping for null before copying.
		/// </summary>
		[OptionalField]
		Hashtable maskIndexMapping = new Hashtable();

		/// <summary>
		/// Like maskIndexMapping, may be null after loading a stream without it, so copies check it
		/// for null.
		/// </summary>
		[OptionalField]
	    Hashtable channelIndexMapping = new Hashtable();

		/// <summary>
		/// -1 means no primary mask index is set; Reset returns it to -1.
		/// </summary>
		int primaryMaskIndex = -1;
		int primaryChannelIndex = -1;

		/// <summary>
		/// Null is reported as an empty string by CustomAnnotation.
		/// </summary>
		protected string annotation = null;
		#endregion

		#region properties

		/// <summary>
		/// The recipe always reports that it creates objects.
		/// </summary>
		public override bool CreatesObjects
        {
            get
            {
                return true;
            }
        }

        // The measurement template this recipe uses.
        public MeasurementTemplate Template
        {
            get
            {
                return template;
            }
            // Stores the reference as given; the template is cloned only when the recipe is
            // copied.
            set
            {
                template = value;
            }
        }

        /// <summary>
        /// The mapping from mask names in template to masks(type, name) in a fov.
        /// </summary>
        public Hashtable MaskMapping
        {
            get
            {
                return maskMapping;
            }
            // Replaces the table reference without copying, so later changes to the caller's table
            // show up in the recipe.
            set
            {
                maskMapping = value;
            }
        }

		/// <summary>
		/// The mapping from mask names in template to index of mask in a fov.
		/// </summary>
		public Hashtable MaskIndexMapping
		{
			get
			{
				return maskIndexMapping;

			}
			set
			{
				maskIndexMapping = value;
			}
		}

        public Hashtable RoiSettings
        {
            get
            {
                return roiSettings;
            }
            set
            {
                roiSettings = value;
            }
        }
        /// <summary>
        /// The mapping from channel category in template to channel in a fov.
        /// </summary>
		public Hashtable ChannelMapping
		{
			get
			{
				return channelMapping;
			}
			set
			{
				channelMapping = value;
			}
		}

		/// <summary>
		/// The mapping from channel category in template to index of channel in a fov.
		/// </summary>
		public Hashtable ChannelIndexMapping
		{
			get
			{
				return channelIndexMapping;
			}
			set
			{
				channelIndexMapping = value;
			}
		}

		/// <summary>
		/// Indicates the primary mask name.
		/// It's used by distance related feature computation.
		/// </summary>
		public string PrimaryMask
		{
			get
			{
				return primaryMask;
			}
			set
			{
				primaryMask = value;
			}
		}
		/// <summary>
		/// Indicates the primary channel name.
		/// It's used by distance related feature computation.
		/// </summary>
		public string PrimaryChannel
		{
			get
			{
				return primaryChannel;
			}
			set
			{
				primaryChannel = value;
			}
		}


		public int PrimaryMaskIndex
		{
			get
			{
				return primaryMaskIndex;
			}
			set
			{
				primaryMaskIndex = value;
			}
		}

		public int PrimaryChannelIndex
		{
			get
			{
				return primaryChannelIndex;
			}
			set
			{
				primaryChannelIndex = value;
			}
		}


		/// <summary>
		/// The field of view the recipe learns.
		/// </summary>
		public Field Fov
        {
            get
            {
                return fov;
            }
            // Only assigns the reference; the fov reaches a saved recipe only through
            // serializedFov.
            set
            {
                fov = value;
            }
        }

        /// <summary>
        /// If the features were calculated already. 
        /// Calculation might be done either by learn or apply new recipe.
        /// </summary>
        public bool FeatureCalculated
        {
            get
            {
                return featureCalculated;
            }
            set
            {
                featureCalculated = value;
            }
        }

        /// <summary>
        /// Designates if the recipe needs to be applied for new measurement.
        /// If needed, the strongest and weakest object related info (i.e. bounds and its label) and 
        /// boosted features have to be computed when learning or applying recipe.
        /// </summary>
        public bool NeedToApplyRecipe
        {
            get
            {
                return needToApplyRecipe;
            }
            set
            {
                needToApplyRecipe = value;
            }
        }

        /// <summary>
        /// If we save the learned fov image with the recipe to be exported to Ovation.
        /// </summary>
        public bool SaveFOVWithRecipe
        {
            get
            {
                return saveFOVWithRecipe;
            }
            // Set again from the application setting on every serialization, so this value holds
            // only until the next save.
            set
            {
                saveFOVWithRecipe = value;
            }
        }

        public List<string> BoostedFeatureFormulas
        {
            get
            {
                return boostedFeatureFormulas;
            }
            set
            {
                boostedFeatureFormulas = value;
            }
        }

        public List<string> BoostedFeatureNames
        {
            get
            {
                return boostedFeatureNames;
            }
            set
            {
                boostedFeatureNames = value;
            }
        }

        public List<string> BoostedFeatureDbNames
        {
            get
            {
                return boostedFeatureDbNames;
            }
            set
            {
                boostedFeatureDbNames = value;
            }
        }

        public List<string[]> BoostedFeatureComponents
        {
            get
            {
                return boostedFeatureComponents;
            }
            set
            {
                boostedFeatureComponents = value;
            }
        }

        public ArrayList SortedObjBounds
        {
            get
			{
				return sortedObjBounds;
			}
            // Replaces the list reference with the caller's list without copying.
            set
            {
                sortedObjBounds = value;
            }
        }

        public int NumLowEndObjs
        {
            get
            {
                return numLowEndObjs;
            }
            set
            {
                numLowEndObjs = value;
            }
        }

        public int NumHighEndObjs
        {
            get
            {
                return numHighEndObjs;
            }
            set
            {
                numHighEndObjs = value;
            }
        }

        #region Segmentation parameters
        
		public int MinObjectDimension
        {
            get
            {
                return minObjDimension;
            }
            set
            {
                minObjDimension = value;
            }
        }

		public bool DoNotPartitionSeg
		{
			get
			{
				return this.doNotPartitionedSeg;
			}
			set
			{
				this.doNotPartitionedSeg = value;
			}
		}

		public bool UseIndexMapping
		{
			get
			{
				return this.useIndexMapping;
			}
			set
			{
				this.useIndexMapping = value;
			}
		}

		#endregion

		#endregion

		#region Constructors

		/// <summary>
		/// Keeps all field initializer defaults; Clone starts from this constructor and then fills
		/// the fields.
		/// </summary>
		public NewMeasurementRecipe()
        {
        }

        /// <summary>
        /// A null argument leaves the matching field at its empty default instead of null, so the
        /// mapping tables stay non-null.
        /// </summary>
        public NewMeasurementRecipe(
            MeasurementTemplate theTemplate,
            Hashtable theMaskMapping,
            Hashtable theChannelMapping
        )
        {
            // Save these for use after learning
            if (theTemplate != null)
            {
                this.template = theTemplate;
            }
            if (theMaskMapping != null)
            {
                this.maskMapping = theMaskMapping;
            }
            if (theChannelMapping != null)
            {
                this.channelMapping = theChannelMapping;
            }
        }

        #endregion Constructors

        #region Overriding ModelBase methods

        /// <summary>
        /// Runs before the formatter writes the fields. It packs fov into serializedFov only when
        /// there is a fov, the learning-history setting is on and Tags["Uri"] is a non-empty
        /// string. If SerializeFov returns false, serializedFov keeps whatever it held before.
        /// </summary>
        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            saveFOVWithRecipe = MainGUI.Settings.SaveRecipeLearningHistory;

            var uri = Tags["Uri"] as string;
            if (Fov != null && MainGUI.Settings.SaveRecipeLearningHistory
                && !string.IsNullOrEmpty(uri))
            {
                if (MainGUI.Modules.CoreModule.SerializeFov(Fov, out var serializedData))
                    serializedFov = serializedData;
            }
        }

        /// <summary>
        /// Runs after all fields are read. A non-empty byte array is turned back into fov, and the
        /// bytes are dropped only on success; on failure a warning naming the recipe is logged and
        /// fov stays as the formatter left it.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            if (serializedFov != null && serializedFov.Length > 0)
            {
                if (MainGUI.Modules.CoreModule.DeserializeFov(serializedFov, out fov))
                    serializedFov = null;
                else
                    Msg.Warning("Unable to extract learned fov saved with recipe '{0}'.", name);
            }
        }

        #endregion

        #region Implementing ICloneable interface

        /// <summary>
        /// Builds a copy with new hashtables whose array and list values are cloned one level deep,
        /// so changing an entry in the copy does not touch this recipe. The template is cloned, but
        /// fov is the same object in both recipes. ID is copied, so both recipes carry the same
        /// identifier.
        /// </summary>
        public object Clone()
        {
            NewMeasurementRecipe obj = new NewMeasurementRecipe();
            obj.template = template.Clone() as MeasurementTemplate;
            obj.maskMapping = new Hashtable();
            foreach (DictionaryEntry entry in this.maskMapping)
            {
                obj.maskMapping[entry.Key as string] = (entry.Value as string[]).Clone() as string[];
            }

            obj.maskIndexMapping = new Hashtable();
            // This table can be null after deserialization, so the copy is left empty in that
            // case.
            if (this.maskIndexMapping != null)
            {
            	foreach (DictionaryEntry entry in this.maskIndexMapping)
            	{
            		obj.maskIndexMapping[entry.Key as string] = (entry.Value as int[]).Clone() as int[];
            	}
            }

            obj.channelMapping = new Hashtable();
            foreach (DictionaryEntry entry in this.channelMapping)
            {
                obj.channelMapping[entry.Key as string] = (entry.Value as ArrayList).Clone() as ArrayList;			
			}

			obj.channelIndexMapping = new Hashtable();
			// Same null guard as for the mask index table.
			if (this.channelIndexMapping != null)
			{
				foreach (DictionaryEntry entry in this.channelIndexMapping)
				{
					obj.channelIndexMapping[entry.Key as string] = (entry.Value as ArrayList).Clone() as ArrayList;
				}
			}

            obj.roiSettings = new Hashtable();
            foreach (DictionaryEntry entry in this.roiSettings)
            {
				obj.roiSettings[entry.Key as string] = (entry.Value as ValbeVio.MainGUI.Views.Imaging.FeatureOverlaySettings).Clone() 
					as ValbeVio.MainGUI.Views.Imaging.FeatureOverlaySettings;
            }
            obj.primaryMask = this.primaryMask;
            obj.primaryChannel = this.primaryChannel;

			obj.primaryMaskIndex = this.primaryMaskIndex;
			obj.primaryChannelIndex = this.primaryChannelIndex;

            obj.saveFOVWithRecipe = this.saveFOVWithRecipe;
            // The fov reference is shared, not duplicated.
            obj.fov = this.fov;
            obj.featureCalculated = this.featureCalculated;
            obj.needToApplyRecipe = this.needToApplyRecipe;
            obj.minObjDimension = this.minObjDimension;
            obj.doNotPartitionedSeg = this.doNotPartitionedSeg;
			obj.useIndexMapping = this.useIndexMapping;

            obj.ID = this.ID;

            return obj;
        }

        /// <summary>
        /// Copies into an existing recipe through its property setters and returns false only when
        /// target is null. The mapping tables and template are cloned as in Clone, while fov is
        /// shared.
        /// </summary>
        public bool CopyTo(NewMeasurementRecipe target)
        {
            if (target == null)
                return false;

            target.Template = (MeasurementTemplate)template.Clone();

            Hashtable maskMappingCopy = new Hashtable();
            foreach (DictionaryEntry dictionaryEntry in maskMapping)
            {
                maskMappingCopy[(string)dictionaryEntry.Key] = ((String[])dictionaryEntry.Value).Clone();
            }
            target.MaskMapping = maskMappingCopy;

            Hashtable maskIndexMappingCopy = new Hashtable();
            if (this.maskIndexMapping != null)
            {
            	foreach (DictionaryEntry dictionaryEntry in maskIndexMapping)
            	{
            		maskIndexMappingCopy[(string) dictionaryEntry.Key] = ((int[]) dictionaryEntry.Value).Clone();
            	}
            }
            target.MaskIndexMapping = maskIndexMappingCopy;

            Hashtable channelMappingCopy = new Hashtable();
            foreach (DictionaryEntry dictionaryEntry in channelMapping)
            {
                channelMappingCopy[(string)dictionaryEntry.Key] = (dictionaryEntry.Value as ArrayList).Clone() as ArrayList;
            }
            target.ChannelMapping = channelMappingCopy;

            Hashtable channelIndexMappingCopy = new Hashtable();
			if (this.channelIndexMapping != null)
			{
				foreach (DictionaryEntry dictionaryEntry in this.channelIndexMapping)
				{
					channelIndexMappingCopy[(string) dictionaryEntry.Key] = (dictionaryEntry.Value as ArrayList).Clone() as ArrayList;
				}
			}
			target.ChannelIndexMapping = channelIndexMappingCopy;

            Hashtable roiSettingsCopy = new Hashtable();
            foreach (DictionaryEntry dictionaryEntry in roiSettings)
            {
                roiSettingsCopy[(string)dictionaryEntry.Key] = (dictionaryEntry.Value as ValbeVio.MainGUI.Views.Imaging.FeatureOverlaySettings).Clone()
                    as ValbeVio.MainGUI.Views.Imaging.FeatureOverlaySettings;
            }
            target.RoiSettings = roiSettingsCopy;
            target.PrimaryMask = primaryMask;
            target.PrimaryChannel = primaryChannel;

			target.PrimaryMaskIndex = this.PrimaryMaskIndex;
			target.PrimaryChannelIndex = this.PrimaryChannelIndex;

            // Copied as is, although OnSerializing later replaces it from the application setting.
            target.SaveFOVWithRecipe = saveFOVWithRecipe;

            // dup objects:
            target.Fov = fov;

            target.FeatureCalculated = featureCalculated;
            target.NeedToApplyRecipe = needToApplyRecipe;

            target.MinObjectDimension = minObjDimension;
            target.DoNotPartitionSeg = doNotPartitionedSeg;
			target.UseIndexMapping = this.useIndexMapping;

            return true;
        }

        #endregion

        /// <summary>
        /// Returns the template, the four mapping tables, the primary names and indices and the
        /// segmentation parameters to their defaults. It leaves fov, roiSettings, the calculation
        /// flags and the boosted feature data unchanged.
        /// </summary>
        public void Reset()
        {
            template = null;
            maskMapping = new Hashtable();
	        maskIndexMapping = new Hashtable();
            channelMapping = new Hashtable();
	        channelIndexMapping = new Hashtable();
            primaryMask = string.Empty;
            primaryChannel = string.Empty;
	        primaryMaskIndex = primaryChannelIndex = -1;

            minObjDimension = 2;
            doNotPartitionedSeg = false;
	        useIndexMapping = true;
        }

        #region Public methods

		/// <summary>
		/// Always null, and the setter discards its value, so IsParameterized is always false.
		/// </summary>
		public override IList UserParametizedOp
		{
			get
			{
				return null;
			}
			set
			{}
		}

		/// <summary>
		/// True only when UserParametizedOp is non-null, which the override above never allows.
		/// </summary>
		public override bool IsParameterized
		{
			get
			{
				return !(this.UserParametizedOp == null);
			}
		}

		/// <summary>
		/// Always false; assigned values are ignored.
		/// </summary>
		public override bool FloatUpParams
		{
				get
			{
				return false;
			}
			set
			{
			}
		}

		/// <summary>
		/// Always empty; assigned values are ignored.
		/// </summary>
		public override string ApplicationName
		{
			get
			{
				return "";
			}
			set
			{
			}
        }

		public override string CustomAnnotation
		{
			get
			{
				if (annotation == null)
				{
					return string.Empty;
				}
				return annotation;
			}
			set
			{
				annotation = value;
			}
		}
        #endregion

        /// <summary>
        /// Returns false without a fov or with an empty mask mapping, and otherwise reports whether
        /// any mapping's element 1 equals maskName. maskName must be non-null when the mapping has
        /// entries, because Equals is called on it.
        /// </summary>
        public bool MaskMappingContainsValue(string maskName)
        {
            if (fov == null || maskMapping.Count == 0)
            {
                return false;
            }

	        foreach (DictionaryEntry entry in maskMapping)
	        {
		        var mapping = (string[])entry.Value;
		        if (maskName.Equals(mapping[1]))
		        {
			        return true;
		        }
	        }
            return false;
        }

        /// <summary>
        /// Do measurement on a fov with the mapping contained in this recipe.
        /// </summary>
        [Spec(2587)]
        [Spec(2588)]
        public bool ApplyMeasurementRecipe(Field fov, IJobController jobController, ref string errMsg)
        {
            // An optional range stored under Tags["Recipe Apply Range"] is intersected with the
            // fov's own range; without one, the whole fov range is used.
            ZTRange range = Tags["Recipe Apply Range"] as ZTRange;
            range = range != null ? range.GetIntersection(fov) : ZTRange.GetRange(fov);

            // An empty range counts as success: an info message is logged, true is returned and
            // errMsg is left unchanged.
            if (range.IsEmpty)
            {
                Msg.Info("No frames to process (fov={0}, apply={1}).", ZTRange.GetRange(fov), Tags["Recipe Apply Range"] as ZTRange);
                return true;
            }

            // The fov must have at least one channel and at least one mask before any mapping is
            // checked.
            if (fov == null || fov.Channels == null || fov.Channels.Count == 0 ||
                fov.Masks == null || fov.Masks.Count == 0)
            {
                errMsg = "the FOV doesn't contain any channel images or masks.";
                return false;
            }

            if (this.maskMapping == null || this.maskMapping.Count == 0)
            {
                errMsg = "mask mapping information is not provided.";
                return false;
            }

            if (this.channelMapping == null)
            {
                errMsg = "channel mapping information is not provided.";
                return false;
            }

            // Sums the entries of all channel lists, so a mapping made only of empty lists fails
            // like a missing one. For example, {A: [], B: [x]} gives 1 and passes, while {A: []}
            // gives 0 and fails.
            int totalChannel = 0;
            foreach (DictionaryEntry entry in this.channelMapping)
            {
                totalChannel += ((ArrayList)entry.Value).Count;
            }
            if (totalChannel == 0)
            {
                errMsg = "channel mapping information is not provided.";
                return false;
            }


            // Check for fixed T
            bool fixedT = false;

            // First get distinct categories only
            ArrayList usedCategories = new ArrayList();
            // Only categories with at least one mapped channel are passed on to find required
            // masks.
            foreach (DictionaryEntry entry in channelMapping)
            {
                if (((ArrayList)entry.Value).Count > 0 && !usedCategories.Contains((string)entry.Key))
                {
                    usedCategories.Add((string)entry.Key);
                }
            }

            ArrayList requiredMaskTypes = new ArrayList();
            var mappedCategories = new CellMeasurementCategory[usedCategories.Count];
            for (int j = 0; j < usedCategories.Count; j++)
            {
                mappedCategories[j] = CellMeasurementConfig.GetCategoryFromName(usedCategories[j] as string);
            }
            // Now get the mask types needed for the categories
            requiredMaskTypes = GetRequriredMasks(mappedCategories);
            foreach (CellMaskType type in requiredMaskTypes)
            {
                string typeName = CellMeasurementConfig.GetMaskTypeName(type);
                // A required non-derived type that has no entry in the mask mapping stops the run
                // with an error naming that type.
                if (!CellMeasurementConfig.IsDerivedTypeMask(type) && !this.maskMapping.ContainsKey(typeName))
                {
                    errMsg = "required mask (" + typeName + ") is not mapped.";
                    return false;
                }
                string[] names = this.maskMapping[typeName] as String[];

                if (names != null)
                {
                    Image mask = ImagingUtility.GetMask(fov, names[0], names[1]);
                    // If any mapped required mask is fixed in T, the whole measurement takes the
                    // fixed-T path.
                    if (mask != null && ((FourDimensional)mask).IsFixedT)
                    {
                        fixedT = true;
                    }
                }
            }

            // One parameter table is shared by every operation call; the per-frame loop overwrites
            // its Z and T entries on each call.
            var parameters = new Hashtable();
            parameters["MeasurementRecipe"] = this;
			parameters["FOV"] = fov;
            parameters["Recipe Apply Range"] = range;

			using (var job = jobController.StartJob("Measuring..."))
			{
				try
				{
					// The order of the branches matters: a field-measurement template takes
					// priority over fixed-T masks, and only templates that match neither are
					// measured frame by frame.
					if (this.Template.Config.IsFieldMeasurement)
					{
						// do the FieldMeasureOperation
						MainGUI.ObjectManager.Instance.Invoke(FieldMeasureOperation.Instance, parameters);
					}
					else if (fixedT)
					{
						// Tells the operation the data is fixed in T; the summary that follows
						// fills one value per range frame from all objects at once.
						parameters["IsFixedT"] = true;

						// do the FixedTMeasureOperation
						MainGUI.ObjectManager.Instance.Invoke(FixedTMeasureOperation.Instance, parameters);

						ComputeSummaryStatsAsFieldMeasurementsFixedT(fov, range);
					}
					else
					{
						// Call ourselves for each frame - that way measurement is guaranteed to be same between Apply Recipe and Measure
						var op = SingleFrameMeasureOperation.Instance;
						// T is the outer loop and Z the inner, each stepping by its interval. For
						// T 0..4 with interval 2 and Z 0..1 with interval 1, the calls run at
						// (t,z) = (0,0), (0,1), (2,0), (2,1), (4,0), (4,1), six in all.
						for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
						{
							for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
							{
								parameters["Z"] = z;
								parameters["T"] = t;
								MainGUI.ObjectManager.Instance.Invoke(op, parameters);

								// Any exception thrown inside the try, including one from this
								// call, is caught below and turned into a false result.
								job.AbortThrow();
								job.Advance();
							}
						}

						// Runs once after all frames, so a failure in any frame skips the
						// per-frame summaries entirely.
						ComputeSummaryStatsAsFieldMeasurements(fov, range);
					}
				}

				#region catch
				catch (Exception e)
				{
					// Logs the whole exception at debug level and passes only its message back
					// through errMsg.
					LogMessenger.Default.Debug("NewMeasurementRecipe: " + e);
					errMsg = e.Message;
					return false;
				}

				#endregion
			}

            return true;
        }

        // Find the masks needed for the measurement of object-based measurements on the given categories
        [Spec(2588)]
        private ArrayList GetRequriredMasks(CellMeasurementCategory[] categories)
        {
            ArrayList requiredMasks = new ArrayList();

            // Get the masks needed for measurements in these categories
            CellMaskType[] maskTypes = CellMeasurementConfig.GetMaskTypes(categories);

            foreach (CellMaskType derivedType in maskTypes)
            {
                if (CellMeasurementConfig.IsDerivedTypeMask(derivedType))
                {
                    CellMaskType[] sourceMasks = CellMeasurementConfig.GetSourceMasksForDerivedTypeMask(derivedType);
                    if (sourceMasks != null)
                    {
                        for (int i = 0; i < sourceMasks.Length; i++)
                        {
                            bool foundIt = false;
                            for (int j = 0; j < maskTypes.Length; j++)
                            {
                                if (maskTypes[j] == sourceMasks[i])
                                {
                                    foundIt = true;
                                    break;
                                }
                            }
                            if (!foundIt)
                            {
                                if (!requiredMasks.Contains(sourceMasks[i]))
                                {
                                    requiredMasks.Add(sourceMasks[i]);
                                }
                            }
                        }
                    }
                }
                else if (!requiredMasks.Contains(derivedType))
                {
                    requiredMasks.Add(derivedType);
                }
            }

            return requiredMasks;
        }

        /// <summary>
        /// Returns the first key whose mapping has element 0 equal to primaryChannel and element 1
        /// equal to primaryMask, or null when none matches. Hashtable order is unspecified, so if
        /// several keys match, which one is returned is not fixed.
        /// </summary>
        public string GetPrimaryConfigName()
        {
            string res = null;

            foreach (DictionaryEntry entry in maskMapping)
            {
                string[] mapping = (string[])entry.Value;
                if (mapping[0].Equals(primaryChannel) && mapping[1].Equals(primaryMask))
                {
                    res = (string)entry.Key;
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Clears the boosted feature lists in place and zeroes both object counts, so the next
        /// learn or apply starts from nothing.
        /// </summary>
        public void ResetContrastBoostingInfo()
        {
            boostedFeatureFormulas.Clear();
            boostedFeatureNames.Clear();
            boostedFeatureDbNames.Clear();
            boostedFeatureComponents.Clear();

            sortedObjBounds = new ArrayList();

            numLowEndObjs = numHighEndObjs = 0;
        }

        /// <summary>
        /// Turns per-object measures into per-frame field series named Count, Mean of X and Total
        /// of X, stored against the fov over the given range. It also puts those names at the front
        /// of DataManager's most recent measures. It returns true on every path, including when
        /// there is nothing to summarize.
        /// </summary>
        [Spec(2589)]
        [Spec(2590)]
        public static bool ComputeSummaryStatsAsFieldMeasurements(Field fov, ZTRange range)
        {
            var dict = new Dictionary<string, double[]>();

            int fovID = DataManager.Instance.AcquireSampleID(fov);

            string[] names = null;
            // Finds measure names from the first object of a frame that has objects. The break
            // below leaves only the Z loop, so each T slice with objects overwrites names, and the
            // names end up coming from the last such slice.
            for (int slicet = range.T.Min; slicet <= range.T.Max; slicet += range.T.Interval)
            {
                for (int slicez = range.Z.Min; slicez <= range.Z.Max; slicez += range.Z.Interval)
                {
                    var primaryObjects = fov.GetPrimaryObjects(slicez, slicet, false);
                    if (primaryObjects.Count > 0)
                    {
                        var ids = DataManager.Instance.AcquireSampleIDs(primaryObjects);
                        names = DataManager.Instance.GetAllMeasures(ids[0], false);

                        foreach (Feature feature in primaryObjects)
                        {
                            if (feature != null && feature.Tags["Mask"] != null)
                            {
                                break;
                            }
                        }
                        break;
                    }
                }
            }

            // With no objects in any frame of the range, nothing is written and the fov is not
            // updated.
            if (names == null || names.Length == 0)
            {
                return true;
            }

            var keys = new List<string>();

            // Every series array holds range.Count slots filled with NaN first; k counts frames in
            // the same T-then-Z order, so the loops must visit no more frames than range.Count.
            double nan = double.NaN;
            int k = 0;
            for (int t = range.T.Min; t <= range.T.Max; t += range.T.Interval)
            {
                for (int z = range.Z.Min; z <= range.Z.Max; z += range.Z.Interval)
                {
                    var primaryObjects = fov.GetPrimaryObjects(z,t, false);
                    var ids = DataManager.Instance.AcquireSampleIDs(primaryObjects);

                    string key = null;
                    double[] values = null;

                    // Count is written for every frame, including 0 for a frame with no primary
                    // objects.
                    key = "Count";
                    if (!dict.TryGetValue(key, out values))
                    {
                        values = new double[range.Count];
                        for (int i = 0; i < range.Count; i++) values[i] = nan;
                        dict[key] = values;
                        keys.Add(key);
                    }
                    values[k] = primaryObjects.Count;

                    foreach (string name in names)
                    {
                        // Measures that already belong to the field are skipped, so field values
                        // are not summarized again.
                        if (!DataManager.Instance.IsFieldMeasure(name))
                        {
                            var data = DataManager.Instance.GetValues(name, ids);
                            var st = new Statistics(data, true);

                            key = "Mean of " + name;
                            if (!dict.TryGetValue(key, out values))
                            {
                                values = new double[range.Count];
                                for (int i = 0; i < range.Count; i++) values[i] = nan;
                                dict[key] = values;
                                keys.Add(key);
                            }
                            // With values 10, 20 and 30 for "Area", this gives Mean of Area 20 and
                            // Total of Area 60. A frame whose statistics hold no values gets NaN
                            // instead.
                            values[k] = st.Count == 0L ? nan : st.Mean;

                            key = "Total of " + name;
                            if (!dict.TryGetValue(key, out values))
                            {
                                values = new double[range.Count];
                                for (int i = 0; i < range.Count; i++) values[i] = nan;
                                dict[key] = values;
                                keys.Add(key);
                            }
                            values[k] = st.Count == 0L ? nan : st.Sum;
                        }
                    }

                    ++k;
                }
            }

            {
                // Automatic recent-measure tracking is turned off while the series are added and
                // restored afterwards; the list is then set explicitly below.
                bool update = DataManager.Instance.UpdateMostRecentMeasures;
                DataManager.Instance.UpdateMostRecentMeasures = false;
                foreach (string key in keys)
                {
                    double[] values = null;
                    if (dict.TryGetValue(key, out values))
                    {
                        // Each series is stored against the fov's sample ID and flagged as a fov
                        // series.
                        DataManager.Instance.AddSeries(key, fovID, range, values, true).ForFovs = true;
                    }
                }
                DataManager.Instance.UpdateMostRecentMeasures = update;
            }
            MainGUI.ObjectManager.Instance.Update(fov);

            // The new series names go first, followed by the measures that were recent before.
            var allKeys = new List<string>(dict.Keys);
            allKeys.AddRange(DataManager.Instance.MostRecentMeasures);
            DataManager.Instance.MostRecentMeasures = allKeys;

            return true;
        }

        [Spec(2590)]
        [Spec(2589)]
        public static bool ComputeSummaryStatsAsFieldMeasurementsFixedT(Field fov, ZTRange range)
        {
            var dict = new Dictionary<string, double[]>();
            var keys = new List<string>();
            var primaryObjects = fov.GetPrimaryObjects();
            if (primaryObjects.Count == 0)
            {
                return true;
            }
            var ids = DataManager.Instance.AcquireSampleIDs(primaryObjects);
            string[] names = DataManager.Instance.GetAllMeasures(ids[0], false);
            int fovID = DataManager.Instance.AcquireSampleID(fov);

            string key = null;
            double[] values = null;
            double value = double.NaN;

            key = "Count";
            if (!dict.TryGetValue(key, out values))
            {
                values = new double[range.Count];
                for (int i = 0; i < range.Count; i++) values[i] = value;
                dict[key] = values;
                keys.Add(key);
            }
            // Objects are fixed in T, so the object count is the same in every frame of the range.
            for (int k = 0; k < range.Count; k++)
            {
                values[k] = primaryObjects.Count;
            }

            foreach (string name in names)
            {
                if (!DataManager.Instance.IsFieldMeasure(name))
                {
                    // for getting data in T
                    double[][] data = new double[range.Count][];
                    for (int i = 0; i < range.Count; i++)
                    {
                        data[i] = new double[primaryObjects.Count];
                    }

                    // put data in same ZTRange for possible subsequent resampling
                    for (int i = 0; i < primaryObjects.Count; i++)
                    {
                        double[] series = DataManager.Instance.GetSeries(name, ids[i], out var measurementRange);
                        // A series stored without a range is taken to match the requested range
                        // when its length equals range.Count and the range has one Z slice;
                        // otherwise a range is built from Range.Infinite and the series length.
                        if (measurementRange == null)
                        {
                            if (series.Length == range.Count && range.Z.Count == 1)
                                measurementRange = range;
                            else
                                measurementRange = new ZTRange(Range.Infinite, new Range(series.Length - 1));
                        }
                        // A series on a different range is resampled onto the requested range,
                        // with NaN where it has no value, so every object lines up frame by frame.
                        if (measurementRange != range)
                            series = ZTRange.Resample(series, measurementRange, range, double.NaN);
                        for (int j = 0; j < range.Count; j++)
                        {
                            data[j][i] = series[j];
                        }
                    }

                    for (int k = 0; k < range.Count; k++)
                    {
                        var st = new Statistics(data[k], true);

                        key = "Mean of " + name;
                        if (!dict.TryGetValue(key, out values))
                        {
                            values = new double[range.Count];
                            for (int i = 0; i < range.Count; i++) values[i] = value;
                            dict[key] = values;
                            keys.Add(key);
                        }
                        // Mean and Sum are written here without checking for an empty statistics
                        // set.
                        values[k] = st.Mean;

                        key = "Total of " + name;
                        if (!dict.TryGetValue(key, out values))
                        {
                            values = new double[range.Count];
                            for (int i = 0; i < range.Count; i++) values[i] = value;
                            dict[key] = values;
                            keys.Add(key);
                        }
                        values[k] = st.Sum;
                    }
                }
            }

            {
                // Same recent-measure handling as in the per-frame summary: tracking is paused
                // while the series are added, then the list is set with the new names first.
                bool update = DataManager.Instance.UpdateMostRecentMeasures;
                DataManager.Instance.UpdateMostRecentMeasures = false;
                foreach (string key1 in keys)
                {
                    double[] values1;
                    if (dict.TryGetValue(key1, out values1))
                    {
                        DataManager.Instance.AddSeries(key1, fovID, range, values1, true).ForFovs = true;
                    }
                }
                DataManager.Instance.UpdateMostRecentMeasures = update;
            }
            MainGUI.ObjectManager.Instance.Update(fov);

            var allKeys = new List<string>(dict.Keys);
            allKeys.AddRange(DataManager.Instance.MostRecentMeasures);
            DataManager.Instance.MostRecentMeasures = allKeys;

            return true;
        }

	    /// <summary>
	    /// The recipe does not support reverting; the snapshot methods below do nothing and report
	    /// failure.
	    /// </summary>
	    public bool CanRevert
	    {
		    get { return false; }
	    }

	    public bool TakeSnapshot(object data)
	    {
		    return false;
	    }

	    public bool RestoreSnapshot()
	    {
		    return false;
	    }
        #region Fields
        /// <summary>
        /// Shared logger for the recipe, used for the empty-range info message and the failed fov
        /// restore warning.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("NewMeasurementRecipe");
	    #endregion
	}
}
