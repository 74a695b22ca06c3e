/*
 * Holds a named, ordered list of pre-processing operations and the channel index that receives the
 * result. The step counts as active when the list has any operation, and as parameterized when any
 * active operation is. Clone rebuilds the list by cloning each operation. TakeSnapshot stores such
 * a clone, so that RestoreSnapshot can put back its parent and operations once.
 */
using System;
using System.Collections.Generic;
using DravoNia.Modeling;
using DravoNia.Recipe;

namespace ValbeVio.SVRecognition.PreProcessing
{
  [Serializable]
  [ModelValue]
  public class NewPreProcessingRecipe :
    ISubRecipe,
    IRevertible
  {
    #region Fields and private Properties

    [NonSerialized]
    protected IModel parentRecipe;
    protected int outputChannelIndex = -1;
    protected String name = string.Empty;

    protected List<IPreProcessingOpRecipe> opsList = new List<IPreProcessingOpRecipe>();


    [NonSerialized]
    protected NewPreProcessingRecipe snapShot;

    #endregion

    #region Public Properties

    public String Name
    {
      get { return name; }
      set
      {
        if (value != null) name = value;
        else name = String.Empty;
      }
    }

    public bool IsActive
    {
      get { return opsList != null && opsList.Count > 0; }
    }

    public bool Parameterized
    {
      get
      {
        // Each operation must also implement ISubRecipe, or the foreach cast throws
        // InvalidCastException. The setter ignores its value.
        foreach (ISubRecipe sr in opsList)
        {
          if (sr.IsActive && sr.Parameterized)
            return true;
        }
        return false;
      }
      set { }
    }

    public IModel ParentRecipe
    {
      get { return parentRecipe; }
      set { parentRecipe = value; }
    }

    public int OutputChannelIndex
    {
      get { return outputChannelIndex; }
      set { outputChannelIndex = value; }
    }

    /// <summary>
    /// The operation list.
    /// </summary>
    public List<IPreProcessingOpRecipe> OpsList
    {
      get
      {
        if (opsList == null)
        {
          opsList = new List<IPreProcessingOpRecipe>();
        }
        return opsList;
      }
      set
      {
        if (value != null)
        {
          // The given list is kept by reference, so later changes the caller makes show up here;
          // null stores a new empty list instead.
          opsList = value;
        }
        else
        {
          opsList = new List<IPreProcessingOpRecipe>();
        }
      }
    }

    #endregion

    public NewPreProcessingRecipe()
    { }

    public ISubRecipe Clone()
    {
      NewPreProcessingRecipe copy = new NewPreProcessingRecipe();
      // Only the parent reference and clones of the operations reach the copy.
      copy.parentRecipe = this.parentRecipe;

      copy.opsList = new List<IPreProcessingOpRecipe>();
      for (int i = 0; i < this.opsList.Count; i++)
      {
        // Each operation is cloned through ISubRecipe and cast back, so it must implement both
        // interfaces.
        copy.opsList.Add((IPreProcessingOpRecipe)((ISubRecipe)this.opsList[i]).Clone());
      }

      return copy;
    }

    public bool CanRevert
    {
      get { return false; }
    }

    public bool TakeSnapshot(object data)
    {
      // The data argument is not used, and each call replaces any earlier snapshot.
      snapShot = this.Clone() as NewPreProcessingRecipe;

      return true;
    }

    public bool RestoreSnapshot()
    {
      if (snapShot == null) return false;

      this.parentRecipe = snapShot.parentRecipe;

      this.opsList = snapShot.opsList;

      // Clearing the snapshot makes the restore one-shot: a second call without a new TakeSnapshot
      // returns false.
      snapShot = null;

      return true;
    }
  }

}
