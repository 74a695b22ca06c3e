/*
 * Holds the settings and teaching state of a pixel classifier step: input and output channel
 * indices, teaching samples, learned data, threshold parameters and several output flags. Samples
 * are added or removed one at a time. IsTrained depends only on whether learned data is present,
 * and ClearDataIfRequired drops the learned data together with the samples when UpdateFromScratch
 * is set. Clone goes through the copy constructor into CopyFrom, which rebuilds the samples,
 * threshold and learned data as new objects and copies the remaining fields. Serialization stamps
 * the format version first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using System.Runtime.Serialization;
using ValbeVio.MainGUI.Examination.Thresholding;
using DravoNia.Utility.Values;

namespace ValbeVio.SVRecognition.PixelClassifier
{
  [Model(Name = "Pixel Classifier Procedure")]
  [Serializable] public class PixelClassifierRecipe : RecipeBase, IUpdatableRecipe
  {

    /// <summary>
    /// A new recipe starts with no samples, no learned data and thresholding switched off.
    /// </summary>
    public PixelClassifierRecipe()
    {
      samples = new List<PixelClassifierTeachingSample>();
      threshold = new ThresholdParams();
      threshold.ThresholdOn = false;
    }
    /// <summary>
    /// The base constructor already receives the source, and CopyFrom calls base.CopyFrom again
    /// before it copies this class's fields.
    /// </summary>
    public PixelClassifierRecipe(PixelClassifierRecipe recipeToClone) : base(recipeToClone)
    {
      CopyFrom(recipeToClone);
    }

    #region properties
    
    private string customAnnotation = string.Empty;
    public override bool CreatesObjects
    {
      get { return false; }  
    }

    public override System.Collections.IList UserParametizedOp
    {
      get { return null; }
      set {  }
    }

    public override bool IsParameterized
    {
      get { return true; }
    }

    public override bool FloatUpParams
    {
      get { return true; }
      set
      {
        throw new NotImplementedException();
      }
    }

    public override string CustomAnnotation
    {
      get { return customAnnotation; }
      // Null becomes an empty string and any other value is trimmed, so "  edge cells " is stored
      // as "edge cells".
      set {customAnnotation = value != null ? value.Trim() : string.Empty; }
    }

    private string applicationName = string.Empty;
    public override string ApplicationName
    {
      get { return applicationName; }
      set { applicationName = value != null ? value.Trim() : string.Empty; }
    }


    public int InputChannelIndex
    {
      get { return inputChannelIndex; }
      set { inputChannelIndex = value; }
    }

    public int OutputChannelIndex
    {
      get { return outputChannelIndex; }
      set { outputChannelIndex = value; }
    }

    public int OutputMaskindex
    {
      get { return outputMaskindex; }
      set { outputMaskindex = value; }
    }

    private int outputConfidenceImageIndex = 1;

    protected bool isColor = true;
    public bool IsColor
    {
      get { return isColor; }
      set { isColor = value; }
    }
    
    protected bool outputProbabilityImages;

    public bool OutputProbabilityImages
    {
      get { return outputProbabilityImages; }
      set { outputProbabilityImages = value; }
    }



    public PixelClassifierTeachingSample[] Samples
    {
      // Each read returns a new array. The setter copies the given array into a fresh list, so
      // later edits to either array do not reach the recipe.
      get { return samples.ToArray(); }
      set { samples = new List<PixelClassifierTeachingSample>(value);   }
    }

    public PixelClassifierLearnedData LearnedData
    {
      get { return learnedData; }
      set { learnedData = value; }
    }

    public bool IsTrained
    {
      // No other check is made, so any assigned learned data counts as trained;
      // ClearDataIfRequired, or CopyFrom from an untrained recipe, makes this false again.
      get { return LearnedData != null; }
    }


    public ThresholdParams Threshold
    {
      get { return threshold; }
      set { threshold = value; }
    }

    /// <summary>
    /// This always reads true, and any assignment throws ArgumentException.
    /// </summary>
    public bool WizardCreatedRecipe
    {
      get { return true;}
      set
      {
        throw new ArgumentException("Wizard Create Recipe flag cannot be set.  It is readonly.");
      }
    }


    private bool doSoftMatching = true;

    public FieldList LearningSet
    {
      get
      {
        throw new NotImplementedException();
      }
      set
      {
        throw new NotImplementedException();
      }
    }

    public override ParameterVisibility Visibility
    {
      get
      {
        return visibility;
      }
      set
      {
        visibility = value;
      }
    }

    public bool IsUpdateable
    {
      get { return isUpdateable; }
      set { isUpdateable = value; }
    }

    private bool isUpdateable = true;

    public string SerializedUri
    {
      get { return serializedUri; }
      set { serializedUri = value; }
    }

    private bool updateFromScratch;

    private bool isConfidenceImageSaved = true;
    
    private string serializedUri = string.Empty;

    public bool UpdateFromScratch
    {
      get { return updateFromScratch; }
      set { updateFromScratch = value; }
    }

    #endregion

    #region Serialized Data

    private int serializedVersion;

    public const int CURRENT_VERSION = 0;

    private int inputChannelIndex;
    private int outputChannelIndex;
    private int outputMaskindex; 
    private PixelClassifierLearnedData learnedData;
    private List<PixelClassifierTeachingSample> samples;
    private ThresholdParams threshold;
    
    /// <summary>
    /// Display visibility flag.
    /// </summary>
    private ParameterVisibility visibility;
    #endregion

    #region Event Handlers

    /// <summary>
    /// Event handler before serialization occurs.
    /// </summary>
    /// <param name="context">The streaming context.</param>
    [OnSerializing]
    void OnSerializing(StreamingContext context)
    {
      // The version is recorded so the stream carries the format version this class writes.
      serializedVersion = CURRENT_VERSION;
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Adds a sample to the teaching set.
    /// </summary>
    /// <param name="sample">The sample to add.</param>
    public void AddSample(PixelClassifierTeachingSample sample)
    {
      // A sample already present, as List.Contains judges it, is not added twice.
      if (!samples.Contains(sample))
      {
        samples.Add(sample);
      }
    }

    /// <summary>
    /// Removes a sample.
    /// </summary>
    /// <param name="sample">The sample to remove.</param>
    public void RemoveSample(PixelClassifierTeachingSample sample)
    {
      // Removing a sample that is not in the list leaves the list unchanged.
      samples.Remove(sample);
    }

    /// <summary>
    /// Removes Samples and the LearnedData if the recipe is configured to update from scratch.
    /// </summary>
    public void ClearDataIfRequired()
    {
      // When UpdateFromScratch is false, the existing samples and learned data stay in place.
      if (updateFromScratch)
      {
        learnedData = null;
        samples.Clear();
      }
    }


    public override RecipeBase Clone()
    {
      return new PixelClassifierRecipe(this);
    }

    public override void CopyFrom(RecipeBase revertRecipe)
    {
      base.CopyFrom(revertRecipe);

      // The source must be a PixelClassifierRecipe; with any other type the cast gives null, and
      // reading its samples throws NullReferenceException.
      PixelClassifierRecipe copyRecipe = revertRecipe as PixelClassifierRecipe;

      // Each sample is rebuilt through its copy constructor into a fresh list, so adding or
      // removing samples on one recipe does not change the other.
      samples = new List<PixelClassifierTeachingSample>();
      foreach (PixelClassifierTeachingSample sample in copyRecipe.samples)
      {
        samples.Add(new PixelClassifierTeachingSample(sample));
      }

      // Threshold gets the object returned by the source threshold's Clone instead of the same
      // reference.
      this.threshold = copyRecipe.threshold.Clone();
      this.isUpdateable = copyRecipe.isUpdateable;
      this.updateFromScratch = copyRecipe.updateFromScratch;
      this.serializedUri = copyRecipe.serializedUri;
      this.visibility = copyRecipe.visibility;
      this.inputChannelIndex = copyRecipe.inputChannelIndex;
      this.outputChannelIndex = copyRecipe.outputChannelIndex;
      this.outputMaskindex = copyRecipe.outputMaskindex;
      this.outputConfidenceImageIndex = copyRecipe.outputConfidenceImageIndex;
      this.customAnnotation = copyRecipe.customAnnotation;
      // This value goes through the property, which trims it again; the source value was already
      // trimmed by the same setter.
      this.ApplicationName = copyRecipe.ApplicationName;
      this.isConfidenceImageSaved = copyRecipe.isConfidenceImageSaved;
      this.isColor = copyRecipe.isColor;
      this.outputProbabilityImages = copyRecipe.outputProbabilityImages;

      // When the source has no learned data, this recipe's learned data is cleared.
      if (copyRecipe.learnedData != null)
      {
        // The copy gets its own PixelClassifierLearnedData, built from the source's, instead of a
        // shared reference.
        this.learnedData = new PixelClassifierLearnedData(copyRecipe.learnedData);
      }
      else
      {
        this.learnedData = null;
      }
      this.doSoftMatching = copyRecipe.doSoftMatching;
    }

    #endregion
  }
}
