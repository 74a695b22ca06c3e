/*
 * Holds background-correction settings for a pre-processing step: whether to correct, the filter
 * size, and whether and where to save the corrected image. The step counts as active only when
 * correction is switched on. Clone copies the parent reference and these four settings into a new
 * instance.
 */
using System;
using DravoNia.Modeling;
using DravoNia.Recipe;
using System.Runtime.Serialization;

namespace ValbeVio.SVRecognition.PreProcessing
{
  [Serializable]
  [ModelValue]
  public class PreProcessingRecipe :
    ISubRecipe
  {
    #region Fields and private Properties

    [NonSerialized]
    protected IModel parentRecipe;

    protected bool doBackgroundCorrection = false;
    protected int bcFilterSize = 71;

    /// <summary>
    /// These fields are marked optional, so streams written without them still deserialize.
    /// </summary>
    [OptionalField]
    protected bool saveCorrectedImage = false;

    [OptionalField]
    protected int correctedImageChannelID = -1;

    [OptionalField]
    protected bool parameterized = false;

    #endregion

    #region Public Properties

    public bool IsActive
    {
      // This follows DoBackgroundCorrection directly, so Parameterized has no effect on it.
      get { return DoBackgroundCorrection; }
    }

    public bool Parameterized
    {
      get { return parameterized; }
      set { parameterized = value; }
    }

    public IModel ParentRecipe
    {
      get { return parentRecipe; }
      set { parentRecipe = value; }
    }

    [ModelProperty]
    public bool DoBackgroundCorrection
    {
      get { return doBackgroundCorrection; }
      set { doBackgroundCorrection = value; }
    }

    [ModelProperty]
    public int BCFilterSize
    {
      get { return bcFilterSize; }
      set { bcFilterSize = value; }
    }

    [ModelProperty]
    public bool SaveCorrectedImage
    {
      get { return saveCorrectedImage; }
      set { saveCorrectedImage = value; }
    }

    [ModelProperty]
    public int CorrectedImageChannelID
    {
      get { return correctedImageChannelID; }
      set { correctedImageChannelID = value; }
    }

    #endregion

    #region Public Methods

    public ISubRecipe Clone()
    {
      PreProcessingRecipe copy = new PreProcessingRecipe();
      copy.parentRecipe = parentRecipe;
      copy.doBackgroundCorrection = doBackgroundCorrection;
      copy.bcFilterSize = bcFilterSize;
      copy.saveCorrectedImage = saveCorrectedImage;
      copy.correctedImageChannelID = correctedImageChannelID;

      return copy;
    }
    #endregion
  }
}
