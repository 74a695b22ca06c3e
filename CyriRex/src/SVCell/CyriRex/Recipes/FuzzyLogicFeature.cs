using System;
using System.Collections.Generic;

namespace SVCell.CyriRex.Recipes
{
  /**
	* Data container class of Fuzzy-Logic Feature and its Membership Functions
	*/
  [Serializable]
  public class FuzzyLogicFeature : System.ICloneable
  {
	#region public properties

	public bool Enabled
	{
	  get { return enabled; }
	  set { enabled = value; }
	}

	public string FeatureName
	{
	  get { return featureName; }
	  set { featureName = value; }
	}

	public string ChannelName
	{
	  get { return channelName; }
	  set { channelName = value; }
	}

	public string MeasurementName
	{
	  get { return measurementName; }
	  set { measurementName = value; }
	}

	/// <summary>
	/// Also moves the index to the first membership with this name. If none matches, the index
	/// keeps its old value, so name and index can disagree.
	/// </summary>
	public string SelectedMembershipName
	{
	  get { return selectedMembershipName; }
	  set
	  {
		selectedMembershipName = value;
		for (int i = 0; i < memberships.Count; ++i)
		{
		  if (memberships[i].MembershipName.Equals(value))
		  {
			selectedMembershipIndex = i;
			break;
		  }
		}
	  }
	}

	public int SelectedMembershipIndex
	{
	  get { return selectedMembershipIndex; }
	  set { selectedMembershipIndex = value; }
	}

	/**
	 * Get number of valid Membership Functions
	 */
	public int NumMemberships
	{
	  get { return memberships.Count; }
	}

	/**
	 * Get a list of Membership Functions
	 */
	public List<FuzzyLogicMembership> Memberships
	{
	  get { return memberships; }
	}

	#endregion public properties

	#region public members

	/**
	 * Constructor
	 */
	public FuzzyLogicFeature()
	{
	}

	/**
	 * Constructor
	 */
	public FuzzyLogicFeature(string theFeatureName, string theChannelName, string theMeasurementName, FuzzyLogicMembership[] theMemberships)
	{
	  featureName = theFeatureName;
	  channelName = theChannelName;
	  measurementName = theMeasurementName;
	  if (theMemberships != null)
	  {
		this.memberships.Clear();
		foreach (FuzzyLogicMembership m in theMemberships)
		{
		  if (m != null)
		  {
			this.memberships.Add(m);
		  }
		}
	  }
	}

	/**
	 * Update a Membership
	 */
	public bool UpdateMebership(int index, FuzzyLogicMembership m)
	{
	  // Only the upper bound is checked; a negative index throws.
	  if (this.memberships.Count <= index || m == null)
	  {
		return false;
	  }
	  // Copies m's values into the stored membership instead of replacing it.
	  this.memberships[index].Update(m);
	  return true;
	}

	#endregion public members

	#region ICloneable implementations

	public object Clone()
	{
	  FuzzyLogicFeature clone = new FuzzyLogicFeature();

	  clone.Enabled = this.enabled;

	  clone.FeatureName = this.featureName;
	  clone.ChannelName = this.channelName;
	  clone.MeasurementName = this.measurementName;

	  // Set by name first, then by index, so the clone keeps this index even when the name lookup
	  // would find another.
	  clone.SelectedMembershipName = this.selectedMembershipName;
	  clone.SelectedMembershipIndex = this.selectedMembershipIndex;

	  // Memberships are cloned one by one, so the clone shares none with this object; null entries
	  // are dropped.
	  clone.Memberships.Clear();
	  foreach (FuzzyLogicMembership m in this.memberships)
	  {
		if (m != null)
		{
		  clone.Memberships.Add(m.Clone() as FuzzyLogicMembership);
		}
	  }

	  return clone;
	}

	#endregion

	#region private members

	/**
	 * Flag indicating whether this feature should be used.
	 */
	private bool enabled = false;
	/**
	 * Name of the fuzzy-logic feature
	 */
	private string featureName = "None";
	/**
	 * Name of the channel.
	 */
	private string channelName = "None";
	/**
	 * Name of the measurement.
	 */
	private string measurementName = "None";
	/**
	 * Current selected membership.
	 */
	private string selectedMembershipName = "None";

	/// <summary>
	/// Not kept in range of memberships; callers must check it against NumMemberships.
	/// </summary>
	private int selectedMembershipIndex = 0;
	/**
	 * Memberships of one Recipe, while one recipe can have multiple features, and each feature will
	 * have one or more memberships.
	 */
	private List<FuzzyLogicMembership> memberships = new List<FuzzyLogicMembership>();

	#endregion private members
  }
}
