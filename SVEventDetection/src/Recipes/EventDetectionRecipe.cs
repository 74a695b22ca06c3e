using System;
using System.Collections.Generic;
using System.Collections;

using DravoNia.Recipe;
using DravoNia.Imaging;
using DravoNia.Modeling;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace ValbeVio.SVEventDetection.Recipes
{
    [Serializable]
    [Model(Name = "Event Detection Procedure")]
    public class EventDetectionRecipe : RecipeBase, IRevertible
    {
        #region used to be hidden
        [NonSerialized]
        Dictionary<int, EventDetectionChannelRecipe> channelRecipes = new Dictionary<int, EventDetectionChannelRecipe>();

        RecipeConfiguration configuration;

        #endregion
        int activeChannelRecipeIndex;

        // This is the mechanism to serialize the data above and obtain it back post-deserialization, since it cant be done any other way
        List<EventDetectionChannelRecipe> serializedChannelRecipesList;
        #region Public Properties

        public override bool CreatesObjects
        {
            get { return false; }
        }


        /// <summary>
        /// Keyed by channel position in the field, not by list position; a missing key gives null.
        /// </summary>
        public EventDetectionChannelRecipe this[int index]
        {
            get
            {
                EventDetectionChannelRecipe ret = null;
                if (channelRecipes != null && channelRecipes.Count > 0)
                {
                    channelRecipes.TryGetValue(index, out ret);
                }
                return ret;
            }
        }

        [ModelRelation(Kind = Relation.IsPartOf)]
        public EventDetectionChannelRecipe[] ChannelRecipes
        {
            get
            {
                List<EventDetectionChannelRecipe> ret = new List<EventDetectionChannelRecipe>();
                // Dictionary order is not key order, so the array order is not the channel order.
                ret.AddRange(channelRecipes.Values);
                return ret.ToArray();
            }
            set
            {
                channelRecipes.Clear();
                if (value != null)
                {
                    for (int a = 0; a < value.Length; a++)
                    {
                        if (value[a] == null)
                            continue;

                        // The key is read from ChannelID, so each element must already carry an
                        // int ID.
                        AddChannelRecipe(value[a], (int)value[a].ChannelID);
                    }
                }
            }
        }


        public int ActiveChannelRecipeIndex
        {
            get
            {
                return activeChannelRecipeIndex;
            }
            set
            {
                // A channel ID without a recipe becomes -1; -1 means none, and ActiveChannelRecipe
                // then returns null. The value is then used as a dictionary key.
                activeChannelRecipeIndex = channelRecipes.ContainsKey(value) ? value : -1;
            }
        }

        public EventDetectionChannelRecipe ActiveChannelRecipe
        {
            get { return this[activeChannelRecipeIndex]; }
        }
        #endregion

        #region Public Methods

        //constructor
        public EventDetectionRecipe() { }


        /// <summary>
        /// Channels tagged "TaggedImage" and null channels are skipped but keep their positions as
        /// keys. With channels A, tagged and C, recipes sit at keys 0 and 2. Only non-derived
        /// channels are counted.
        /// </summary>
        public bool ConfigureBasedOn(Field field)
        {
            int c = 0;
            for (int a = 0; a < field.Channels.Count; a++)
            {
                Image img = (Image)field.Channels[a];
                if (img != null)
                {
                    if (img.Tags != null && img.Tags["TaggedImage"] != null)
                        continue;

                    // An existing recipe for this channel is kept unchanged; only new ones take
                    // the image name.
                    EventDetectionChannelRecipe chRecipe = this[a];
                    if (chRecipe == null)
                    {
                        chRecipe = new EventDetectionChannelRecipe();
                        chRecipe.Name = img.Name;
                        this.AddChannelRecipe(chRecipe, a);

                    }

                    if (img.Tags != null)
                    {
                        if (img.Tags["Derived"] != null && Boolean.TrueString.Equals(img.Tags["Derived"]))
                            chRecipe.IsDerived = true;
                    }
                    if ((chRecipe != null) && (chRecipe.IsDerived == false))
                        c++;
                }
            }

            // The configuration is replaced on every call.
            configuration = new RecipeConfiguration();
            configuration.SetFrom(field.Extent, c, ImagingUtility.IsRGB(field));

            return true;
        }

        public bool IsCompatible(Field field)
        {
            return configuration != null || true;
        }

        /// <summary>
        /// Add a channel recipe at the given index; the index is virtual in so far as the multiplexed collection
        /// is represented (on disk). This acts as a dictionary in memory.
        /// </summary>
        /// <param name="channelRecipe"></param>
        /// <param name="index"></param>

        public void AddChannelRecipe(EventDetectionChannelRecipe channelRecipe, int index)
        {
            // Replaces any recipe already at this key. Setting ChannelID to the boxed int key is
            // what lets the later (int) casts succeed.
            channelRecipes[index] = channelRecipe;
            if (channelRecipe != null)
            {
                channelRecipe.ChannelID = index;
                channelRecipe.ParentRecipe = this;
            }
        }

        /// <summary>
        /// Remove the given channel recipe from the virtual dictionary of recipes.
        /// </summary>
        /// <param name="channelRecipe"></param>
        /// <returns></returns>
        public bool RemoveChannelRecipe(EventDetectionChannelRecipe channelRecipe)
        {
            foreach (int key in channelRecipes.Keys)
            {
                // Removal happens inside the loop, so returning at once keeps the enumeration from
                // continuing over a changed dictionary.
                if (channelRecipes[key] == channelRecipe)
                {
                    channelRecipes.Remove(key);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Remove the channel recipe at the given index from the virtual dictionary of event detection channel recipes.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool RemoveChannelRecipe(int index)
        {
            if (channelRecipes.ContainsKey(index) == false)
                return false;

            channelRecipes.Remove(index);
            return true;
        }
        #endregion

        // Since dictionaries are by nature not serializable, we instead have a list of serialized objects that can be serialized with the rest 
        // of the object during teh serializing  process.  Even this list, though, we would prefer to also turn into a hidden parameter taht 
        // cant be serialized (Fxcop would then complain because we have to declare this to be a model property, which means it can never
        // be hidden from serialization because all model properties are serializable). Instead, we can use this piggyback approach and be 
        // Fxcop compliant.
        #region Serialization Methods
        [System.Runtime.Serialization.OnSerializing]
        private void OnSerializing(System.Runtime.Serialization.StreamingContext context)
        {
            // The dictionary is not serialized, so its values are copied into this list right
            // before writing.
            serializedChannelRecipesList = new List<EventDetectionChannelRecipe>(channelRecipes.Values);
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            channelRecipes = new Dictionary<int, EventDetectionChannelRecipe>();
            // channelRecipes is not serialized, so it is null after loading and must be created
            // before the list is replayed. Each key comes from a ChannelID that must be a boxed
            // int. A later duplicate ID replaces an earlier one.
            foreach (EventDetectionChannelRecipe chRecipe in serializedChannelRecipesList)
            {
                AddChannelRecipe(chRecipe, (int)chRecipe.ChannelID);
            }
        }
        #endregion



        #region IRevertible Members
        /// <summary>
        /// Should display "Undo" on the context menu iff CanRevert is true.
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


        #region ignore

        #region User parametized operator properties
        /// <summary>
        /// Returning null makes IsParameterized false.
        /// </summary>
        public override System.Collections.IList UserParametizedOp
        {
            get { return null; }
            set { }
        }
        public override bool IsParameterized
        {
            get { return UserParametizedOp != null; }
        }
        #endregion

        public override bool FloatUpParams
        {
            get { return false; }
            set { }
        }
        public override string ApplicationName
        {
            get { return ""; }
            set { }
        }
        protected string annotation = null;
        public override string CustomAnnotation
        {
            // A null annotation is reported as empty.
            get { return (annotation == null) ? String.Empty : annotation; }
            set { annotation = value; }
        }
        #endregion
    }
}
