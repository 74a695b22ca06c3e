/*
 * Holds the settings of one subregion processing step as plain public fields: the channel and mask
 * to use, a filter type with size or measurement bounds, and three optional sub-step recipes for
 * gating, matched and unmatched parts. The class is serializable and marked as a model, so its
 * public fields are the state it carries. Clone builds a fresh instance, copies each setting
 * across and calls Clone on each non-null sub-step recipe. The status properties return fixed
 * values and do not read the fields.
 */
using System;
using System.Collections.Generic;
using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Recipe;
using ValbeVio.MainGUI.Modules;

namespace ValbeVio.SVEventDetection.Recipes
{
    [Serializable()]
    [Model(Name = "Subregion Processing Procedure")]
    public class SubregionProcessingRecipe : RecipeBase, ITeachableRecipe, ICloneable
    {
        public int ChannelIndex;

        public int MaskIndex;
        public enum FilterType_e
        {
            None, Size, Measurement, Advanced
        }
        public FilterType_e FilterType;
        public bool ExtractObjectsFromMask;

        /// <summary>
        /// Size bounds are integers, while the measurement bounds below are doubles paired with
        /// SelectedMeasure; nothing in this class reads either set, it only stores and copies them.
        /// </summary>
        public int MinSizeCriteria = -1;
        public int MaxSizeCriteria = -1;
        public string SelectedMeasure = string.Empty;
        public double MinCriteria = -1;
        public double MaxCriteria = -1;

        public RecipeExecutionEventArgs GatingRecipe;
        public RecipeExecutionEventArgs MatchedRecipe;
        public RecipeExecutionEventArgs UnmatchedRecipe;
        public bool UseOriginalResolution = true;

        public int PaddingSize;

        public bool UpdateOutputMask = true;

        /// <summary>
        /// This body runs after the field initializers, so a new instance ends with SelectedMeasure
        /// null and both size bounds at 0 instead of the empty string and -1 given above, while the
        /// measurement bounds stay -1.
        /// </summary>
        public SubregionProcessingRecipe()
        {
            SelectedMeasure = null;
            MinSizeCriteria = 0;
            MaxSizeCriteria = 0;
            MinCriteria = -1;
            MaxCriteria = -1;
            name = "Subregion Processing Procedure";
        }

        /// <summary>
        /// Returns false whatever ExtractObjectsFromMask holds.
        /// </summary>
        public override bool CreatesObjects
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always true, with no field or sub-step recipe checked.
        /// </summary>
        public bool Ready
        {
            get { return true; }
        }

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

        public SubregionProcessingRecipe Clone()
        {
            // Copies only the listed fields, so a new field must be added here to survive cloning.
            SubregionProcessingRecipe ret = new SubregionProcessingRecipe();
            // Overwrites the default name that the constructor gave the copy with the source's
            // Name.
            ret.Name = this.Name;
            ret.ChannelIndex = this.ChannelIndex;
            ret.MaskIndex = this.MaskIndex;
            ret.FilterType = this.FilterType;
            ret.ExtractObjectsFromMask = this.ExtractObjectsFromMask;
            ret.UpdateOutputMask = this.UpdateOutputMask;
            ret.MinSizeCriteria = this.MinSizeCriteria;
            ret.MaxSizeCriteria = this.MaxSizeCriteria;
            ret.SelectedMeasure = this.SelectedMeasure;
            ret.MinCriteria = this.MinCriteria;
            ret.MaxCriteria = this.MaxCriteria;
            // A sub-step recipe that is still null stays null in the copy, because none is set
            // by the constructor.
            ret.GatingRecipe = this.GatingRecipe == null ? null : this.GatingRecipe.Clone() as RecipeExecutionEventArgs;
            ret.MatchedRecipe = this.MatchedRecipe == null ? null : this.MatchedRecipe.Clone() as RecipeExecutionEventArgs;
            ret.UnmatchedRecipe = this.UnmatchedRecipe == null ? null : this.UnmatchedRecipe.Clone() as RecipeExecutionEventArgs;
            ret.UseOriginalResolution = this.UseOriginalResolution;
            ret.PaddingSize = this.PaddingSize;
            return ret;
        }

        #region ICloneable Members

        /// <summary>
        /// The explicit interface form forwards to the typed Clone, so a caller holding only an
        /// ICloneable gets the same copy, returned as object.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion

        #region IRecipe Members


        public override System.Collections.IList UserParametizedOp
        {
            get{throw new NotImplementedException();}
            set{throw new NotImplementedException();}
        }

        /// <summary>
        /// Fixed at false, and no field feeds it.
        /// </summary>
        public override bool IsParameterized
        {
            get
            {
                return false;
            }
        }

        public override bool FloatUpParams
        {
            get{throw new NotImplementedException();}
            set{throw new NotImplementedException();}
        }

        public override string CustomAnnotation
        {
            get{throw new NotImplementedException();}
            set{throw new NotImplementedException();}
        }


        #endregion
    }
}
