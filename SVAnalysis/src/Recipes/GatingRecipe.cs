/*
 * Holds the settings for one gating step as a serializable recipe: an ordered list of GatingRule
 * conditions, the measurement names, and flags for which outputs to produce (subset, mask, count,
 * classification measurement, location map). It also holds the time and track-cropping options and
 * the kind of item the gate targets. Most members are plain accessors over protected fields. The
 * overrides return fixed values, telling the recipe framework that this recipe has no user
 * parameters, creates no objects and does not float parameters up. Clone builds a new instance and
 * copies every field declared here, cloning each rule and copying the measurement array so the
 * copy shares no list or array with the source.
 */
using System;
using System.Collections.Generic;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using System.Runtime.Serialization;
using System.Collections;

namespace ValbeVio.SVAnalysis.Recipes
{
    [Serializable]
    [Model(Name = "Gating Procedure")]
    public class GatingRecipe : RecipeBase, ITeachableRecipe, ICloneable
    {
        /// <summary>
        /// Selects which kind of item the rules are evaluated against; the gateType field starts at
        /// GateOnObjects.
        /// </summary>
        public enum GateRuleType
        {
            Unknow,
            GateOnObjects,
            GateOnTracks,
            GateOnTrackPoints,
            GateOnTrackPointsByTrack
        }

        #region Fields
        /// <summary>
        /// Starts empty, and the GatingRules setter never stores null here, so Clone can iterate it
        /// without a null check.
        /// </summary>
        protected List<GatingRule> gatingRules = new List<GatingRule>();
        /// <summary>
        /// Has no initial value, and Clone reads its Length, so it must be assigned before the
        /// recipe is cloned.
        /// </summary>
        protected string[] measurements;
        protected bool deleteAllObjects = false;
        /// <summary>
        /// Of the output flags, subset generation is the only one enabled by default.
        /// </summary>
        protected bool generateSubset = true;
        protected bool generateMask = false;
        protected bool generateCount = false;
        protected bool generateClassificationMeas = false;
        protected bool generateLocationMap = false;
        protected string locationMapXMeas = string.Empty;
        protected string locationMapYMeas = string.Empty;
        protected bool setTime = false;
        protected bool usingSpecificTime = false;
        /// <summary>
        /// Starts at -1, the same starting value GatingRule uses for its timeFrame.
        /// </summary>
        protected int specificTimeFrame = -1;
        protected string timeMeas = string.Empty;
        /// <summary>
        /// These three flags are marked OptionalField, so a stream that lacks them still
        /// deserializes and they are left false.
        /// </summary>
        [OptionalField]
        protected bool cropTrackDuringApply = false;
        [OptionalField]
        protected bool saveCropTrackDuringApply = false;
        [OptionalField]
        protected bool deleteTrackOnRuleFail = false;

        protected GateRuleType gateType = GateRuleType.GateOnObjects;

        #endregion
        #region Properties

        /// <summary>
        /// Assigning null replaces the list with a new empty one. Any other list is stored by
        /// reference, not copied, so later changes the caller makes to it show up in this recipe.
        /// </summary>
        [ModelProperty]
        public List<GatingRule> GatingRules
        {
            get
            {
                return gatingRules;
            }
            set
            {
                if (value == null)
                {
                    gatingRules = new List<GatingRule>();
                }
                else
                {
                    gatingRules = value;
                }
            }
        }

        public string[] Measurements
        {
            get { return measurements; }
            set { measurements = value; }
        }

        public bool GenerateSubset
        {
            get { return generateSubset; }
            set { generateSubset = value; }
        }

        public bool GenerateMask
        {
            get { return generateMask; }
            set { generateMask = value; }
        }

        public bool DeleteAllObjects
        {
            get { return deleteAllObjects; }
            set { deleteAllObjects = value; }
        }

        public bool GenerateCount
        {
            get { return generateCount; }
            set { generateCount = value; }
        }

        public bool GenerateClassificationMeas
        {
            get { return generateClassificationMeas; }
            set { generateClassificationMeas = value; }
        }

        public bool GenerateLocationMap
        {
            get { return generateLocationMap; }
            set { generateLocationMap = value; }
        }

        public bool CropTrackDuringApply
        {
            get { return cropTrackDuringApply; }
            set { cropTrackDuringApply = value; }
        }

        public bool SaveCropTrackDuringApply
        {
            get { return saveCropTrackDuringApply; }
            set { saveCropTrackDuringApply = value; }
        }

        public bool DeleteTrackOnRuleFail
        {
            get { return deleteTrackOnRuleFail; }
            set { deleteTrackOnRuleFail = value; }
        }

        public string LocationMapXMeas
        {
            get { return locationMapXMeas; }
            set { locationMapXMeas = value; }
        }

        public string LocationMapYMeas
        {
            get { return locationMapYMeas; }
            set { locationMapYMeas = value; }
        }

        public bool SetTime
        {
            get { return setTime; }
            set { setTime = value; }
        }

        public string TimeMeas
        {
            get { return timeMeas; }
            set { timeMeas = value; }
        }

        /// <summary>
        /// Returns null and discards any assignment, which matches IsParameterized reporting false.
        /// </summary>
        public override IList UserParametizedOp
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public override bool IsParameterized
        {
            get { return false; }
        }

        public GateRuleType GateType
        {
            get { return gateType; }
            set { gateType = value; }
        }

        /// <summary>
        /// Tells the framework that applying this recipe adds no objects.
        /// </summary>
        public override bool CreatesObjects
        {
            get { return false; }
        }

        /// <summary>
        /// Fixed value; the setter discards its input, as the ApplicationName setter does too.
        /// </summary>
        public override bool FloatUpParams
        {
            get { return false; }
            set { }
        }

        public override string ApplicationName
        {
            get { return string.Empty; }
            set { }
        }
        protected string annotation;
        /// <summary>
        /// A null annotation is read back as an empty string, so the getter never returns null.
        /// </summary>
        public override string CustomAnnotation
        {
            get
            {
                if (annotation == null) return string.Empty;
                return annotation;
            }
            set
            {
                annotation = value;
            }
        }

        #endregion

        public GatingRecipe()
        {
        }

        /// <summary>
        /// This constructor runs during deserialization and hands off to SetObjectData, which reads
        /// nothing from info, so the fields keep their initializer values.
        /// </summary>
        public GatingRecipe(SerializationInfo info, StreamingContext context)
        {
            SetObjectData(info, context);
        }

        #region IRevertible implementation

        /// <summary>
        /// Reverting is not supported: CanRevert is false, and both snapshot calls return false
        /// without storing anything.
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

        #endregion

        #region ISerializable Implementation

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {

        }

        //Call When deserializing
        public void SetObjectData(SerializationInfo info, StreamingContext context)
        {
        }

        #endregion

        /// <summary>
        /// Method invoked just before Serialization of the file occurs.
        /// </summary>
        /// <param name="context"></param>
        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {

        }

        /// <summary>
        /// Method invoked just before an object is deserialized. 
        /// </summary>
        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
        }

        /// <summary>
        /// Method invoked once an object is deserialized fully.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {

        }

        /// <summary>
        /// Produces a deep copy of the rule list and the measurement array. Every other field is a
        /// value type, an enum or an immutable string, so direct assignment keeps the copy
        /// independent.
        /// </summary>
        public object Clone()
        {
            GatingRecipe g = new GatingRecipe();
            // Each rule is cloned, so edits to the copy's rules leave this recipe's rules
            // untouched.
            foreach (GatingRule gating in gatingRules)
            {
                g.gatingRules.Add(gating.Clone() as GatingRule);
            }
            // Copies into a new array element by element, so reordering or replacing entries in
            // one recipe does not affect the other.
            g.measurements = new string[measurements.Length];
            for (int i = 0; i < measurements.Length; i++)
            {
                g.measurements[i] = measurements[i];
            }
            // The three OptionalField flags and the time settings are copied here along with the
            // output flags, so a clone applies the same way as its source.
            g.generateSubset = this.generateSubset;
            g.generateMask = this.generateMask;
            g.generateCount = this.generateCount;
            g.generateClassificationMeas = this.generateClassificationMeas;
            g.generateLocationMap = this.generateLocationMap;
            g.locationMapXMeas = this.locationMapXMeas;
            g.locationMapYMeas = this.locationMapYMeas;
            g.setTime = this.setTime;
            g.timeMeas = this.timeMeas;
            g.annotation = this.annotation;
            g.gateType = this.gateType;
            g.cropTrackDuringApply = this.cropTrackDuringApply;
            g.saveCropTrackDuringApply = this.saveCropTrackDuringApply;
            g.deleteTrackOnRuleFail = this.deleteTrackOnRuleFail;
            g.deleteAllObjects = this.deleteAllObjects;
            g.usingSpecificTime = this.usingSpecificTime;
            g.specificTimeFrame = this.specificTimeFrame;
            return g;
        }
    }
}
