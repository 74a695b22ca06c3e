/*
 * Describes one step of a channel procedure: the spatial and temporal level it applies to and its
 * threshold settings. It also holds whether to threshold, whether to save a confidence image to a
 * given channel, pre- and post-processing sub-recipes, and an optional single-frame offset. Levels
 * start at -1, meaning unset, and Ready becomes true only when both are zero or more. The pre- and
 * post-processing setters point the assigned sub-recipe's ParentRecipe back at this object, and
 * OnDeserialized runs both setters again so those links hold after loading.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using DravoNia.Modeling;
using DravoNia.Recipe;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.SVRecognition.PreProcessing;
using ValbeVio.SVRecognition.PostProcessing;
using DravoNia.Imaging;


namespace SVCell.SytaLor.Recipes
{
   [Serializable]
   [Model(Name = "Spatial/Temporal Channel Sub Procedure")]
   public class SpatialTemporalChannelSubRecipe : ModelBase
   {
      /// <summary>
      /// Not serialized; SpatialTemporalChannelRecipe sets it again when it re-adds its sub-recipes
      /// after loading.
      /// </summary>
      [NonSerialized]
      protected SpatialTemporalChannelRecipe parentRecipe;
      [ModelRelationAttribute]
      public SpatialTemporalChannelRecipe ParentRecipe
      {
         get { return this.parentRecipe; }
         set { this.parentRecipe = value; }
      }
      public bool Ready
      {
         // For example, levels 2 and 0 are ready, while 2 and -1 are not.
         get { return (this.spatialLevel >= 0) && (this.temporalLevel >= 0); }
      }

      protected int spatialLevel = -1;
      [ModelPropertyAttribute]
      public int SpatialLevel
      {
         get { return this.spatialLevel; }
         set { this.spatialLevel = value; }
      }

      protected int temporalLevel = -1;
      [ModelPropertyAttribute]
      public int TemporalLevel
      {
         get { return this.temporalLevel; }
         set { this.temporalLevel = value; }
      }

      protected ThresholdParams thresholdRecipe;
      [ModelPropertyAttribute]
      public ThresholdParams ThresholdRecipe
      {
         get { return this.thresholdRecipe; }
         set { this.thresholdRecipe = value; }
      }
      protected bool applyThresholding;
      [ModelPropertyAttribute]
      public bool ApplyThresholding
      {
         get { return this.applyThresholding; }
         set { this.applyThresholding = value; }
      }
      protected bool saveConfidenceImage;
      [ModelPropertyAttribute]
      public bool SaveConfidenceImage
      {
         get { return this.saveConfidenceImage; }
         set { this.saveConfidenceImage = value; }
      }
      protected int confidenceImageChannel = -1;
      [ModelPropertyAttribute]
      public int ConfidenceImageChannel
      {
         get { return this.confidenceImageChannel; }
         set { this.confidenceImageChannel = value; }
      }

      protected ISubRecipe preRecipe;
      [ModelPropertyAttribute]
      public ISubRecipe PreProcessingRecipe
      {
         get { return this.preRecipe; }
         set
         {
            this.preRecipe = value;
            // A null value is stored without any linking; the post-processing setter below behaves
            // the same way.
            if (this.preRecipe != null)
               this.preRecipe.ParentRecipe = this;
         }
      }
      protected ISubRecipe postRecipe;
      [ModelPropertyAttribute]
      public ISubRecipe PostProcessingRecipe
      {
         get { return this.postRecipe; }
         set
         {
            this.postRecipe = value;
            if (this.postRecipe != null)
               this.postRecipe.ParentRecipe = this;
         }
      }

      /// <summary>
      /// Streams written without this field load with null, and Clone then carries it over as null.
      /// </summary>
      [OptionalField]
      protected OffsetInfo singleFrameOffset;
      [ModelPropertyAttribute]
      public OffsetInfo SingleFrameOffset
      {
         get { return this.singleFrameOffset; }
         set { this.singleFrameOffset = value; }
      }


      public SpatialTemporalChannelSubRecipe()
      {
         this.SpatialLevel = -1;
         this.TemporalLevel = -1;

         // Starts with fresh pre-processing, post-processing and threshold objects. Assigning them
         // through the properties links the first two back to this instance.
         this.PreProcessingRecipe = new PreProcessingRecipe();

         this.PostProcessingRecipe = new PostProcessingRecipe();

         this.ThresholdRecipe = new ThresholdParams();

         this.name = "Sub Procedure";
      }

      /// <summary>
      /// Threshold params, the pre- and post-processing recipes and the offset are cloned.
      /// ParentRecipe is copied as the same reference, but the clone is not added to that parent's
      /// list.
      /// </summary>
      public SpatialTemporalChannelSubRecipe Clone()
      {
         SpatialTemporalChannelSubRecipe clone = new SpatialTemporalChannelSubRecipe();

         clone.Name = this.Name;
         clone.ParentRecipe = this.ParentRecipe;
         clone.SpatialLevel = this.SpatialLevel;
         clone.TemporalLevel = this.TemporalLevel;
         clone.ThresholdRecipe = this.ThresholdRecipe.Clone();
         clone.ApplyThresholding = this.ApplyThresholding;
         clone.SaveConfidenceImage = this.SaveConfidenceImage;
         clone.ConfidenceImageChannel = this.ConfidenceImageChannel;
         clone.PreProcessingRecipe = this.PreProcessingRecipe.Clone();
         clone.PostProcessingRecipe = this.PostProcessingRecipe.Clone();
         clone.SingleFrameOffset = (this.SingleFrameOffset != null) ? (OffsetInfo)this.SingleFrameOffset.Clone() : null;

         return clone;
      }

      [System.Runtime.Serialization.OnDeserialized]
      void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
      {
         // Assigning through the setters sets each sub-recipe's ParentRecipe to this object again
         // after loading.
         this.PreProcessingRecipe = this.preRecipe;
         this.PostProcessingRecipe = this.postRecipe;

         this.ThresholdRecipe = this.thresholdRecipe;
      }
   }
}
