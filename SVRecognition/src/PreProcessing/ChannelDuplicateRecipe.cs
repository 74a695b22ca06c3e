/*
 * Describes a pre-processing step that duplicates an image channel. It stores the source channel
 * ID and the name for the new channel, and it reports fixed values for the rest of the operation
 * interface: always active, never parameterized, a zero filter size and an empty operation string.
 * Clone copies the two settings and the parent reference into a new instance.
 */
using System;
using DravoNia.Modeling;
using DravoNia.Recipe;

namespace ValbeVio.SVRecognition.PreProcessing
{
  [Serializable]
  [ModelValue]
  public class ChannelDuplicateRecipe : ISubRecipe, IPreProcessingOpRecipe
  {
    #region Fields and private Properties

    [NonSerialized]
    protected IModel parentRecipe;
    /// <summary>
    /// The channel ID starts at -1, and the output name starts empty.
    /// </summary>
    protected int inputImageChannelID = -1;
    protected String outputImageChannelName = "";
    #endregion

    #region Constants

    public static String ChannelDuplicateRecipeInputTag = "ChannelDuplicateRecipeInput";
    public static String ChannelDuplicateRecipeOutputTag = "ChannelDuplicateRecipeOutput";

    #endregion

    #region Public Properties
    public bool IsActive
    {
      get { return true; }  //channel Dups always Active
    }

    public bool Parameterized
    {
      get { return false; }
      set { }
    }

    public IModel ParentRecipe
    {
      get { return parentRecipe; }
      set { parentRecipe = value; }
    }
    #endregion

    #region IPreProcessingOpRecipe

    [ModelProperty]
    public float FilterSize
    {
      get { return 0f; }
      // Assignments are ignored, and the size always reads 0.
      set {  }
    }

    [ModelProperty]
    public int InputImageChannelID
    {
      get { return inputImageChannelID; }
      set { inputImageChannelID = value; }
    }

    [ModelProperty]
    public string OutputImageChannelName
    {
      get { return outputImageChannelName; }
      set { outputImageChannelName = value; }
    }

    public string OpString
    {
      get { return ""; }
    }

    public string InputTag
    {
        get { return ChannelDuplicateRecipeInputTag; }
    }

    public string OutputTag
    {
      get { return ChannelDuplicateRecipeOutputTag; }
    }

    #endregion

    #region Constructors

    public ChannelDuplicateRecipe()
    { }

    #endregion

    #region Public Methods

    public ISubRecipe Clone()
    {
      ChannelDuplicateRecipe copy = new ChannelDuplicateRecipe();

      // The parent reference is shared with the copy, not copied.
      copy.parentRecipe = this.parentRecipe;
      copy.inputImageChannelID = this.inputImageChannelID;
      copy.outputImageChannelName = this.outputImageChannelName;

      return copy;
    }

    #endregion
  }
}
