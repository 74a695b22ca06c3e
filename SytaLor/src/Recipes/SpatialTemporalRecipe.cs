/*
 * Holds per-channel recipes for a spatial-temporal procedure in a dictionary keyed by channel ID,
 * where -1 is the combined channel of an RGB field. ConfigureBasedOn walks a field's channels,
 * adds a channel recipe for each untagged channel that lacks one, and records the field's extent
 * and FOV channel count, which IsCompatible later checks. Adds go through AddChannelRecipe, which
 * sets each recipe's ChannelID and ParentRecipe so the key and the recipe agree. The dictionary is
 * not serialized, so its values are copied to a list before serialization and re-keyed from that
 * list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DravoNia;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;

namespace SVCell.SytaLor.Recipes
{
    [Serializable()]
	[ModelAttribute(Name = "SpatialTemporal Procedure")]
    public class SpatialTemporalRecipe : RecipeBase, ITeachableRecipe
    {
        #region CreatesObjects (public override bool)
        public override bool CreatesObjects
        {
            get
            {
                return false;
            }
        }
        #endregion

		#region Channel Recipes
		#region index[] (public SpatialTemporalChannelRecipe )
		/// <summary>
		/// Returns null rather than throwing when the ID has no recipe or the dictionary is empty,
		/// so callers must test for null.
		/// </summary>
		public SpatialTemporalChannelRecipe this[int index]
		{
			get
			{
				SpatialTemporalChannelRecipe chanelRecipe = null;
				if (channelRecipes != null && channelRecipes.Count > 0)
				{
					channelRecipes.TryGetValue(index, out chanelRecipe);
				}
				return (chanelRecipe);
			}
		}
		#endregion

		#region ChannelRecipes (public SpatialTemporalChannelRecipe[] {get;set;})
		[ModelRelation(Kind = Relation.Ownership)]
		public SpatialTemporalChannelRecipe[] ChannelRecipes
		{
			// A new array is built on each call, so adding or removing array slots does not change
			// the recipe. The order follows the dictionary's enumeration.
			get
			{
				var temp = new List<SpatialTemporalChannelRecipe>();
				temp.AddRange(channelRecipes.Values);
				return temp.ToArray();
			}
			set
			{
				// Replaces every entry. Null elements are skipped, and each recipe is keyed by its
				// own ChannelID, so its position in the array is ignored.
				channelRecipes.Clear();
				if (value != null)
				{
					for (int index = 0; index < value.Length; ++index)
					{
						if (value[index] == null) continue;
						AddChannelRecipe(value[index], (int)value[index].ChannelID);
					}
				}
			}
		}
		#endregion

		#region ActiveChannelRecipeIndex (int)
		private int activeChannelRecipeIndex;
		public int ActiveChannelRecipeIndex
		{
			get { return activeChannelRecipeIndex; }
			// Holds a channel ID that has a recipe; any other value, or no channel recipes, gives -1.
			set { activeChannelRecipeIndex = channelRecipes.ContainsKey(value) ? value : -1; }
		}
		#endregion
		
		#region ActiveChannelRecipe (SpatialTemporalChannelRecipe)
		public SpatialTemporalChannelRecipe ActiveChannelRecipe
		{
			get 
			{
				// Until the setter is called the field is 0, so this returns channel 0's recipe,
				// or null if there is none.
				return this[activeChannelRecipeIndex];
			}
		}
		#endregion

		#endregion

		#region UserParametizedOp (override public IList )
		public override System.Collections.IList UserParametizedOp
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
        #endregion

        #region IsParameterized (public override bool)
        public override bool IsParameterized
        {
            get
            {
                // The getter above returns null, so as written here this is false.
                return (this.UserParametizedOp == null ? false : true);
            }
        }
        #endregion

        #region FloatUpParams (override public bool)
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
        #endregion

        #region ApplicationName (override public string)
        public override string ApplicationName
        {
            get { return ""; }
            set { }
        }
        #endregion

        #region CustomAnnotation (override public string)
        protected string annotation;
        public override string CustomAnnotation
        {
            get
            {
                if (annotation == null) return string.Empty;
                return annotation;
            }
            set
            {
                this.annotation = value;
            }
        }
        #endregion

		#region Configuration
		/// <summary>
		/// Excluded from serialization. Field initializers do not run on deserialization, so
		/// OnDeserialized recreates this dictionary.
		/// </summary>
		[NonSerialized]
		private Dictionary<int, SpatialTemporalChannelRecipe> channelRecipes = new Dictionary<int, SpatialTemporalChannelRecipe>();
		private RecipeConfiguration configuration;
		#endregion

		#region Constructors

        #region SpatialTemporalRecipe()
        public SpatialTemporalRecipe()
        {
        }
        #endregion

		#endregion

		#region Methods

        #region ConfigureBasedOn(Field field)
        public bool ConfigureBasedOn(Field field)
		{
            // Counts only untagged, non-derived channels. Tagged channels are skipped entirely,
            // while derived ones get a recipe but are not counted. For example, four channels with
            // one tagged and one derived give three channel recipes and FovChannels of 2.
            int FovChannels = 0;
			//We don't use only a single channel anymore. We should go through all the channels
			//and make sure that we have a channel recipe if the channel isn't tagged.
			for(int chanIndex = 0; chanIndex < field.Channels.Count; chanIndex++) {
				Image image = (Image)field.Channels[chanIndex];
				if (image == null) continue;

				//We don't add a channel recipe to something if it is tagged.
				if (image.Tags != null && image.Tags["TaggedImage"] != null)
					continue; //Skip it. It's an annotation image, not a FOV Channel.

				//See if there is a channel recipe here.
				SpatialTemporalChannelRecipe tmpRecipe = this[chanIndex];
				// Keys are the channel's position in the field, so an existing recipe is reused,
				// and a skipped tagged channel leaves a gap in the keys.
				if (tmpRecipe == null) {
					tmpRecipe = new SpatialTemporalChannelRecipe();
					tmpRecipe.Name = image.Name;
					AddChannelRecipe(tmpRecipe, chanIndex);
				}
				// The Derived tag must equal bool.TrueString. Once set, IsDerived is not cleared
				// by this method.
				if (image.Tags != null && image.Tags["Derived"] != null && object.Equals(image.Tags["Derived"], bool.TrueString))
					tmpRecipe.IsDerived = true;

				if (tmpRecipe != null && !tmpRecipe.IsDerived)
					FovChannels++;
			}
			//If the field is RGB, add a combined channel recipe to the
			//recipe
			if (field.IsRGB() && this[-1] == null) {
				// Key -1 holds the combined channel. The null check above keeps a repeated
				// configure from replacing an existing combined recipe.
				SpatialTemporalChannelRecipe tmpRecipe = new SpatialTemporalChannelRecipe();
				tmpRecipe.Name = "Combined";
				AddChannelRecipe(tmpRecipe, -1);
			}

			// Each call replaces any earlier configuration, so IsCompatible checks against the
			// most recently configured field.
			configuration = new RecipeConfiguration();
            configuration.SetFrom(field.Extent, FovChannels, field.IsRGB());

			return true;
		}
		#endregion

        #region IsCompatible(Field field)
        public bool IsCompatible(Field field)
		{
			if (configuration == null) return true;
			// Compares against the field's total channel count, tagged images included. For
			// example, if 3 FOV channels were configured, a 2-channel field fails and a 3- or
			// 5-channel field passes. A recipe never configured, or configured with 0, accepts any
			// field.
			if (configuration.FovChannels > 0 && field.Channels.Count < configuration.FovChannels)
				return false;
            return true;
		}
        #endregion
		
		#region AddChannelRecipe(ChannelRecipe recipe)
		public void AddChannelRecipe(SpatialTemporalChannelRecipe channelRecipe)
		{
			// Uses the current number of channel recipes as the new key; for example, with keys 0
			// and 1 present, the new recipe gets key 2.
			int channelIndex = ChannelRecipes.Length;
			AddChannelRecipe(channelRecipe, channelIndex);
		}
		#endregion

		#region AddChannelRecipe(SpatialTemporalChannelRecipe channelRecipe, int index)
		public void AddChannelRecipe(SpatialTemporalChannelRecipe channelRecipe, int index)
		{
			// Indexer assignment replaces any recipe already at that key. A null recipe is stored
			// as is but gets no ID or parent.
			channelRecipes[index] = channelRecipe;
			if (channelRecipe != null)
			{
				channelRecipe.ChannelID = index;
				channelRecipe.ParentRecipe = this;
			}

		}
		#endregion

		#region RemoveChannelRecipe(SpatialTemporalChannelRecipe channelRecipe)
		public bool RemoveChannelRecipe(SpatialTemporalChannelRecipe channelRecipe)
		{
			// Matches by reference and removes only the first match. The method returns straight
			// after Remove, so enumeration never continues over the changed dictionary.
			foreach (int index in channelRecipes.Keys)
			{
				if (channelRecipes[index] == channelRecipe)
				{
					channelRecipes.Remove(index);
					return true;
				}
			}
			return false;
		}
		#endregion

		#region RemoveChannelRecipe(int index)
		public bool RemoveChannelRecipe(int index)
		{
			if (!channelRecipes.ContainsKey(index))
				return false;

			channelRecipes.Remove(index);
			return true;
		}
		#endregion

		#region Clone()
		public object Clone()
		{
			return this;
		}
		#endregion

        #region On[Serializing|Serialized]()
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Copies the values to the serialized list. Each recipe's ChannelID carries its key,
            // because the dictionary itself is not written.
            serializedChannelRecipesList = new List<SpatialTemporalChannelRecipe>(channelRecipes.Values);
        }


        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Rebuilt here because the field initializer does not run on deserialization.
            // AddChannelRecipe also restores each recipe's ParentRecipe link.
            channelRecipes = new Dictionary<int, SpatialTemporalChannelRecipe>();
            foreach (SpatialTemporalChannelRecipe tmpRecipe in this.serializedChannelRecipesList)
            {
                AddChannelRecipe(tmpRecipe, (int)tmpRecipe.ChannelID);
            }
        }
        #endregion

        #region serializedRecipeList
        List<SpatialTemporalChannelRecipe> serializedChannelRecipesList;
        #endregion

        #region Snapshots

        #region CanRevert (bool)
		/// <summary>
		/// Snapshots are not supported: CanRevert, TakeSnapshot and RestoreSnapshot all report
		/// false.
		/// </summary>
		public bool CanRevert
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region TakeSnapshot(object data) (bool)
        public bool TakeSnapshot(object data)
        {
			return false;
       }
       #endregion
       
       #region RestoreSnapshot() (bool)
       public bool RestoreSnapshot()
       {
			return false;
       }
       #endregion
       #endregion

       #endregion
    }
}
