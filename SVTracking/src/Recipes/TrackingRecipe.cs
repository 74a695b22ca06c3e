/*
 * Holds a tracking procedure as a set of per-channel recipes keyed by channel ID, along with a
 * field configuration, template flags and an annotation. ConfigureBasedOn builds channel recipes
 * and the configuration from a sample field, and IsCompatible later checks other fields against
 * that configuration. Channel recipes enter through AddChannelRecipe, which also stamps each one's
 * key as its ChannelID and links it back to this recipe. The dictionary is not serialized
 * directly: it is flattened into a list before serialization and rebuilt through AddChannelRecipe
 * afterwards. ToExportString adds the export text of the active channel's active sub-recipe to the
 * base text.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using DravoNia.Imaging;

using ValbeVio.MainGUI;

using ValbeVio.SVTracking.MotilityTracking;
using ValbeVio.SVTracking.SoftTracking;
using ValbeVio.SVTracking.Util;
using ValbeVio.SVTracking.Views;
using ValbeVio.SVTracking.Views.RecipeEditingPages;
using ValbeVio.Util;
using DravoNia.Utility;

using System.Windows.Forms;

using ValbeVio.MainGUI.Recipe.Dialog;
using ValbeVio.MainGUI.Recipe.Wizard;

using ValbeVio.MainGUI.Imaging.ProcessingTasks;
using ValbeVio.MainGUI.Recipe;

namespace ValbeVio.SVTracking.Recipes
{
	///<summary>
    ///Tracking Recipe containing multiple Channel Recipes
    ///</summary>
	[Serializable, ModelAttribute(Name = "Tracking Procedure")]
    [Spec(1579), Spec(1577)]
    public class TrackingRecipe : RecipeBase, ITeachableRecipe, IRevertible, IUpdatableRecipe, ITemplateRecipe
    {
        /// <summary>
        /// Channel recipes keyed by channel ID, with -1 used for the combined RGB channel; kept out
        /// of serialization and carried in serializedChannelRecipesList instead.
        /// </summary>
        [NonSerialized]
        Dictionary<int, TrackingChannelRecipe> channelRecipes = new Dictionary<int, TrackingChannelRecipe>();
        [NonSerialized]
        private FieldList learningSet;
        public override bool CreatesObjects
        {
            get
            {
                return true;
            }
        }

        RecipeConfiguration configuration;
        [ModelProperty]
        public RecipeConfiguration Configuration
        {
            get { return configuration; }
            set { configuration = value; }
        }

        [OptionalField]
        protected bool templateEnabled = true;

        [OptionalField]
        protected bool templateCanBeDisabled = false;
        [OptionalField]
        protected bool templateCanBeDuplicated = false;

        [OptionalField]
        protected string applicationName = "";

        bool isUpdateable = true;

        public bool IsUpdateable
        {
            get { return isUpdateable; }
            set { isUpdateable = value; }
        }

        public bool WizardCreatedRecipe
        {
            get { return true; }
            set { }
        }
		/// <summary>
		/// Never returns null: a null field, whether unset, assigned null or left null after
		/// deserialization, is replaced by an empty FieldList on read.
		/// </summary>
		public FieldList LearningSet
		{
			get
			{
				if (learningSet == null)
					learningSet = new FieldList();
				return learningSet;
			}
			set { learningSet = value; }
		}

        /// <SUMMARY>
		/// The recipe for a single channel.
        /// </SUMMARY>
		public TrackingChannelRecipe this[int index]
        {
            // Returns null when no recipe is stored under the key, for example index 1 when only
            // keys 0 and -1 exist; a key added with a null recipe also reads as null.
            get
            {
                TrackingChannelRecipe res = null;
                if (channelRecipes != null && channelRecipes.Count>0)
                {
                    channelRecipes.TryGetValue(index, out res);
                }                    
                return res;
            }
        }

        /// <summary>
        /// The getter builds a new array of the dictionary values on every call, so changing the
        /// array leaves the recipe unchanged. The setter clears all channels and re-adds each
        /// non-null element under its own ChannelID; if two elements share ChannelID 0, the later
        /// one is kept.
        /// </summary>
        [ModelRelation(Kind = Relation.CONSTITUENTS)]
        public TrackingChannelRecipe[] ChannelRecipes
        {
            get
            {
                List<TrackingChannelRecipe> list = new List<TrackingChannelRecipe>();
                list.AddRange(channelRecipes.Values);
                return list.ToArray();
            }
            set
            {
                channelRecipes.Clear();
                if (value != null)
                {
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (value[i] != null)
                        {
                            AddChannelRecipe(value[i], (int)value[i].ChannelID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts at 0 without checking; only the setter maps keys that have no recipe to -1.
        /// </summary>
        int activeChannelRecipeIndex = 0;
        public int ActiveChannelRecipeIndex
        {
            get { return activeChannelRecipeIndex; }
            set 
            {
                // Holds a channel ID that has a recipe. For example, with channels at keys 0 and 2
                // a value of 7 becomes -1, and with 0 channels any value becomes -1.
                activeChannelRecipeIndex = channelRecipes.ContainsKey(value) ? value : -1;
            }
        }

        /// <summary>
        /// Null when the active key has no recipe. When a Combined recipe is stored at -1, a value
        /// that the setter mapped to -1 resolves to that recipe.
        /// </summary>
        public TrackingChannelRecipe ActiveChannelRecipe
        {
            get
            {
                return this[ActiveChannelRecipeIndex];
            }
        }

        /// <summary>
        /// Throws NullReferenceException when there is no active channel recipe; ToExportString
        /// checks for that and for an empty SubRecipes array first.
        /// </summary>
        public TrackingChannelSubRecipe ActiveSubRecipe
        {
            get
            {
                return ActiveChannelRecipe.SubRecipes[ActiveChannelRecipe.ActiveSubRecipeIndex];
            }
        }
        
        /// <summary>
        /// Copy constructor used by Clone.
        /// </summary>
        TrackingRecipe(TrackingRecipe other)
            : base(other)
        {
            // learningSet and configuration are assigned from other without cloning.
            learningSet = other.learningSet;
            configuration = other.configuration;
            channelRecipes = new Dictionary<int, TrackingChannelRecipe>();
            // Each non-null channel recipe is cloned through ICloneable so the copy can be edited
            // separately; null entries stay null under the same key.
            foreach (KeyValuePair<int, TrackingChannelRecipe> rec in other.channelRecipes)
            {
                if (rec.Value != null)
                    channelRecipes.Add(rec.Key, ((ICloneable)rec.Value).Clone() as TrackingChannelRecipe);
                else
                {
                    channelRecipes.Add(rec.Key, rec.Value);
                }
            }
            activeChannelRecipeIndex = other.activeChannelRecipeIndex;
            annotation = other.annotation;
            templateCanBeDisabled = other.templateCanBeDisabled;
            templateCanBeDuplicated = other.templateCanBeDuplicated;
            templateEnabled = other.templateEnabled;
            isUpdateable = other.isUpdateable;
            applicationName = other.applicationName;
        }

        public TrackingRecipe():base()
        {
            // Gives each new recipe an ID; the serialization callbacks repeat this for saved or
            // loaded recipes whose ID is empty.
            if (this.ID == Guid.Empty) this.ID = Guid.NewGuid();
        }

        #region Subsystem creation re-invenvoked during load and cloning

        public object Clone()
        {
            return new TrackingRecipe(this);
        }

        /// <summary>
        /// Fits the recipe to a sample field. Channels are visited by position, which also serves
        /// as the dictionary key, and any channel that is not an Image or has a TaggedImage tag is
        /// skipped. A missing recipe is created and named after its channel; a Derived tag equal to
        /// "True" marks it derived, and only non-derived channels are counted. Example: three Image
        /// channels, the second tagged TaggedImage and the third Derived, give recipes at keys 0
        /// and 2 and a count of 1. Always returns true.
        /// </summary>
        public bool ConfigureBasedOn(Field field)
        {
            int nonAnalysisChannel = 0;
            for (int i = 0; i < field.Channels.Count; i++)
            {
                Image channel = field.Channels[i] as Image;
                if (channel != null)
                {
                    if(!(channel.Tags != null && channel.Tags["TaggedImage"]!=null))
                    {
                        TrackingChannelRecipe chRecipe = this[i];
                        if (chRecipe == null)
                        {
                            chRecipe = new TrackingChannelRecipe();
                            chRecipe.Name = channel.Name;
                            AddChannelRecipe(chRecipe, i);
                        }                        
                        if (channel.Tags["Derived"] != null && (string)channel.Tags["Derived"] == bool.TrueString)
                        {
                            // IsDerived is only set here, never cleared, so an existing recipe
                            // stays derived even after the tag is gone.
                            chRecipe.IsDerived = true;
                        }
                        if (chRecipe != null && !chRecipe.IsDerived)
                        {
                            nonAnalysisChannel++;
                        }
                    }
                }
            }
            // RGB fields also get a Combined recipe under key -1 when none exists; it is not
            // counted in nonAnalysisChannel.
            if (ImagingUtility.IsRGB(field) && this[-1] == null)
            {
                TrackingChannelRecipe chRecipe = new TrackingChannelRecipe();
                chRecipe.Name = "Combined";
                AddChannelRecipe(chRecipe, -1);
            }


            // Every call replaces the configuration with a new one built from the field extent,
            // the non-derived channel count and the RGB flag.
            configuration = new RecipeConfiguration();
            configuration.SetFrom(field.Extent, nonAnalysisChannel, 
                                        ImagingUtility.IsRGB(field));
            return true;
        }

        /// <summary>
        /// A recipe without a configuration accepts any field. Otherwise a field is rejected only
        /// when FovChannels is positive and the field has fewer channels: with FovChannels 3, a
        /// two-channel field fails and a three- or four-channel field passes.
        /// </summary>
        public bool IsCompatible(Field field)
        {
            if (configuration == null)
                return true;

            if (configuration.FovChannels > 0 && field.Channels.Count < configuration.FovChannels)
                return false;

            return true;
        }

        /// <summary>
        /// Stores the recipe under the given key, replacing any recipe already there. A null recipe
        /// is stored as well, so the key exists but the indexer returns null for it.
        /// </summary>
        public void AddChannelRecipe(TrackingChannelRecipe channelRecipe, int index)
        {
            channelRecipes[index] = channelRecipe;
            if (channelRecipe != null)
            {
                channelRecipe.ChannelID = index;
                channelRecipe.ParentRecipe = this;
            }
        }

        /// <summary>
        /// Removes the first key whose value equals the given recipe under ==. Returning right
        /// after Remove ends the foreach before the changed dictionary is enumerated again, which
        /// would throw InvalidOperationException. Returns false when no entry matches.
        /// </summary>
        public bool RemoveChannelRecipe(TrackingChannelRecipe channelRecipe)
        {
            foreach (int key in channelRecipes.Keys)
            {
                if (channelRecipes[key] == channelRecipe)
                {
                    channelRecipes.Remove(key);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when the key is absent and true after removing it.
        /// </summary>
        public bool RemoveChannelRecipe(int index)
        {
            if (!channelRecipes.ContainsKey(index))
                return false;

            channelRecipes.Remove(index);
            return true;
        }

        /// <summary>
        /// Returns the first non-null sub-recipe, scanning channel recipes in dictionary
        /// enumeration order and each one's SubRecipes in index order. Returns null when none
        /// exists. ChannelRecipes builds a fresh array on each access inside the loops.
        /// </summary>
        public TrackingChannelSubRecipe GetSubRecipe()
        {
            TrackingChannelSubRecipe trackSubRecipe = null;

            if (ChannelRecipes.Length > 0)
            {
                for (int i = 0; i < ChannelRecipes.Length && trackSubRecipe == null; ++i)
                {
                    if (ChannelRecipes[i] != null && ChannelRecipes[i].SubRecipes.Length > 0)
                    {
                        for (int j = 0; j < ChannelRecipes[i].SubRecipes.Length && trackSubRecipe == null; ++j)
                        {
                            if (ChannelRecipes[i].SubRecipes[j] != null)
                            {
                                trackSubRecipe = ChannelRecipes[i].SubRecipes[j];
                            }
                        }
                    }
                }
            }
            return trackSubRecipe;
        }

        #endregion

        #region Param Edits
        /// <summary>
        /// These overrides report fixed values: no user parameter list, always parameterized, no
        /// floated parameters. The setters discard whatever is assigned.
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
            get
            {
                return true;
            }
        }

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

        protected string annotation;
        /// <summary>
        /// Reads never return null: an unset annotation reads as an empty string.
        /// </summary>
        public override string CustomAnnotation
        {
            get
            {
                if (annotation == null)
                    return String.Empty;
                return annotation;
            }
            set
            {
                annotation = value;
            }
        }

        public override string ApplicationName
        {
            get
            {
                return applicationName;
            }
            set
            {
                applicationName = value;
            }
        }
        
        #region Serialization

        /// <summary>
        /// Stored in the base tags under the key Uri; reads null when that key is absent.
        /// </summary>
        public string SerializedUri
        {
            get { return tags.Contains("Uri") ? tags["Uri"] as string : null; }

            set { tags["Uri"] = value; }
        }

        /// <summary>
        /// Copies the channel dictionary, which is not serialized itself, into
        /// serializedChannelRecipesList so that the list is written with the recipe.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            serializedChannelRecipesList = new List<TrackingChannelRecipe>(channelRecipes.Values);

            if( this.ID == Guid.Empty ) this.ID = Guid.NewGuid();
        }

        List<TrackingChannelRecipe> serializedChannelRecipesList;

        /// <summary>
        /// Runs before stored values are read. Field initializers do not run during
        /// deserialization, so these defaults apply to data that lacks the optional fields, and any
        /// stored values overwrite them.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            templateCanBeDisabled = false;
            templateCanBeDuplicated = false;
            templateEnabled = true;
            applicationName = "";
            isUpdateable = true;
        }

        /// <summary>
        /// Rebuilds the dictionary from the list; AddChannelRecipe keys each recipe by its stored
        /// ChannelID and points its ParentRecipe back to this object.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            channelRecipes = new Dictionary<int, TrackingChannelRecipe>();
            foreach (TrackingChannelRecipe ch in serializedChannelRecipesList)
            {
                AddChannelRecipe(ch, (int)ch.ChannelID);
            }
            if( this.ID == Guid.Empty ) this.ID = Guid.NewGuid();
        }
        
        #endregion
        
        /// <summary>
        /// Always an empty array; assignments are ignored.
        /// </summary>
        public string[] SavedImagePaths
        {
            get
            {
                return new string[0];
            }
            set
            {
            }
        }

        #region IRevertible Members

        /// <summary>
        /// Always false; RestoreSnapshot below reports success without restoring anything.
        /// </summary>
        public bool CanRevert
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Stores a clone of the given object when it is ICloneable, and the object itself
        /// otherwise, in Tags under lastModifiedRecipe. It then asks the original object to take
        /// its own snapshot with null data. Returns false for objects that are not IRevertible.
        /// When data is a TrackingRecipe, the inner call receives null and returns false at once,
        /// so the calls do not recurse.
        /// </summary>
        public bool TakeSnapshot(object data)
        {
            IRevertible revData = data as IRevertible;
            if (revData == null)
                return false;
            if (revData is ICloneable)
            {
                Tags["lastModifiedRecipe"] = (revData as ICloneable).Clone();
            }
            else
            {
                Tags["lastModifiedRecipe"] = revData;
            }
            revData.TakeSnapshot(null);
            return true;
        }

        public bool RestoreSnapshot()
        {
            return true;
        }

        #endregion

        #region ITemplateRecipe Members

        /// <summary>
        /// Plain stored flags; OnDeserializing resets them to enabled, not disableable and not
        /// duplicable before stored values are read.
        /// </summary>
        public bool TemplateEnabled
        {
            get { return templateEnabled; }
            set { templateEnabled = value; }
        }

        public bool TemplateCanBeDisabledByUser
        {
            get { return templateCanBeDisabled; }
            set { templateCanBeDisabled = value; }
        }

        public bool TemplateCanBeDuplicatedByUser
        {
            get { return templateCanBeDuplicated; }
            set { templateCanBeDuplicated = value; }
        }

        public bool TemplateCanSelectParamFloating
        {
            get { return false; }
        }
        #endregion

        public bool UpdateFromScratch
        {
            get {return false; }
            set { }
        }

        public override string ToExportString()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(base.ToExportString());
            // Only the active sub-recipe's type-specific text is appended. Other types add
            // nothing. Nothing is appended when there is no active channel recipe, or when it has
            // no sub-recipe yet.
            if (this.ActiveChannelRecipe == null || this.ActiveChannelRecipe.SubRecipes.Length == 0)
                return buf.ToString();
            if (this.ActiveSubRecipe.TrackingRecipe is PluginTrackingSubRecipe)
            {
                buf.Append(((PluginTrackingSubRecipe)this.ActiveSubRecipe.TrackingRecipe).ToExportString());
            }
            else
            {
                if (this.ActiveSubRecipe.TrackingRecipe is MotilityTrackingSubRecipe)
                {
                    buf.Append(((MotilityTrackingSubRecipe)this.ActiveSubRecipe.TrackingRecipe).ToExportString());
                }
                else if (this.ActiveSubRecipe.TrackingRecipe is SoftTrackingSubRecipe)
                {
                    buf.Append(((SoftTrackingSubRecipe)this.ActiveSubRecipe.TrackingRecipe).ToExportString());
                }
            }


            return buf.ToString();
        }

        public void ClearDataIfRequired()
        {

        }
    }
}
