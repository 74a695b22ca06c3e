/*
 * Keeps recognition settings per channel: the channel recipes sit in a dictionary keyed by channel
 * ID, next to a configuration built from a field, a learning set that is only decoded when needed,
 * and wizard and template flags. The serialization hooks turn the dictionary into a list, encode
 * the learning set as byte arrays, and drop tags whose names end in "~". After deserialization the
 * hooks rebuild the dictionary, reattach each channel's parent, rebuild the tags and repair the
 * wizard sub-recipe array. The active sub-recipe comes from the wizard indexes when they fit, and
 * otherwise from the first sub-recipe flagged IsActive. Snapshots keep a revertible object and a
 * copy of the learning set under temporary tags, so saving never writes them.
 */
namespace ValbeVio.SVRecognition.Recipes
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    using ValbeVio.LicenseControl;
    using ValbeVio.MainGUI;
    using ValbeVio.MainGUI.Examination.Thresholding;
    using ValbeVio.MainGUI.Modules;

    using DravoNia.Imaging;
    using DravoNia.Modeling;
    using DravoNia.Recipe;
    using DravoNia.Utility.Values;

    using Action = DravoNia.Modeling.Action;

    [Serializable]
    [Model(Name = "Segmentation Procedure")]
    [Obsolete("Replaced by SegmentationProcedure.")]
    public class RecognitionRecipe : RecipeBase, ITeachableRecipe, IUpdatableRecipe, IRevertible, ITemplateRecipe, IControllableRecipe, DravoNia.Recipe.IRecognitionRecipe
    {
        /// <summary>
        /// Keyed by channel ID, not by position; ConfigureBasedOn stores the combined multi-channel
        /// recipe under key -1. Deserialization does not run the field initializer, so
        /// OnDeserialized has to create this dictionary again from serializedChannelRecipesList.
        /// </summary>
        [NonSerialized]
        private Dictionary<int, RecognitionChannelRecipe> channelRecipes = new Dictionary<int, RecognitionChannelRecipe>();

        private RecognitionRecipeConfiguration configuration;

        /// <summary>
        /// The decoded learning set. The LearningSet getter fills it from learningSetData the first
        /// time it is read.
        /// </summary>
        [NonSerialized]
        private FieldList learningSet;

        /// <summary>
        /// Only a carrier for serialization: OnSerializing fills it, and OnDeserialized moves it
        /// into learningSetData and then sets it to null.
        /// </summary>
        private List<byte[]> serializedLearningSet;

        /// <summary>
        /// The encoded learning set. It becomes null once decoded or once LearningSet is assigned,
        /// and that null tells serializeTeachingImages to encode learningSet again.
        /// </summary>
        [NonSerialized]
        private List<byte[]> learningSetData;

        [OptionalField]
        private bool isUpdatable;

        [OptionalField] private bool isWizardRecipe;

        [OptionalField]
        private string serializedUri;

        [OptionalField]
        private bool deleteDuplicatesFlag;

        /// <summary>
        /// The initial value -2 fails the &gt;= 0 checks in UserParametizedOp, so the wizard
        /// selection is skipped until an index is set.
        /// </summary>
        [OptionalField]
        private int wizardChanIndex = -2;

        [OptionalField]
        private int wizardMaskIndex = -2;

        /// <summary>
        /// Older streams may not contain this field and leave it null; OnDeserialized turns null
        /// into "".
        /// </summary>
        [OptionalField]
        protected string applicationName = "";

        /// <summary>
        /// Used both as a dictionary key (ActiveChannelRecipe) and as a value checked against Count
        /// (ActiveSubRecipe); the setter clamps it.
        /// </summary>
        private int activeChannelRecipeIndex;

        /// <summary>
        /// Holds the dictionary values only while serializing; OnDeserialized rebuilds
        /// channelRecipes from it.
        /// </summary>
        private List<RecognitionChannelRecipe> serializedChannelRecipesList;

        [OptionalField] protected string annotation;

        /// <summary>
        /// The TemplateEnabled setter ignores changes unless templateCanBeDisabled is true.
        /// </summary>
        protected bool templateEnabled = true;

        [OptionalField]
        protected bool templateCanBeDisabled;

        [OptionalField]
        protected bool templateCanBeDuplicated;

        [OptionalField]
        protected string serializedTags;

        /// <summary>
        /// Tag keys end in "~" so that removeTemporaryTags deletes them before saving, and
        /// snapshots are therefore never stored.
        /// </summary>
        private const string SAVED_SUB_RECIPE_KEY = "lastModifiedRecipe~";

        private const string SAVED_LEARNING_SET_KEY = "originalLearningSet~";

        public RecognitionRecipe()
        {
        }

        public override bool CreatesObjects
        {
            get
            {
                return false;
            }
        }

        [OptionalField]
        private ParameterVisibility visibility;

        /// <summary>
        /// If this is a wizard recipe (license and flag) with both wizard indexes &gt;= 0 and the
        /// selected sub-recipe is Parameterized, the list holds that sub-recipe itself. Otherwise
        /// the list holds the parameterized segmentation and/or threshold recipe of the first
        /// parameterized sub-recipe found. The setter ignores its value.
        /// </summary>
        public override IList UserParametizedOp
        {
            get
            {
                var userParameterized = new List<object>();
                RecognitionChannelSubRecipe found = null;

                if (WizardCreatedRecipe && WizardChannelIndex >= 0 && WizardMaskIndex >= 0)
                {
                    // Uses the dictionary indexer directly, so a recipe must exist under
                    // WizardChannelIndex, or the lookup throws.
                    var selectedRecipe = this.channelRecipes[this.WizardChannelIndex].SubRecipes[this.WizardMaskIndex];
                    if (selectedRecipe.Parameterized)
                        return new List<RecognitionChannelSubRecipe> { selectedRecipe };
                }

                // Channels are visited in the order the dictionary yields its values, and the
                // first match wins.
                for (int i = 0; i < this.ChannelRecipes.Length; ++i)
                {
                    RecognitionChannelRecipe chRecipe = this.ChannelRecipes[i];
                    if (chRecipe == null || chRecipe.SubRecipes.Length == 0)
                        continue;

                    foreach (RecognitionChannelSubRecipe subRecipe in chRecipe.SubRecipes)
                    {
                        // A sub-recipe with neither a segmentation recipe nor a threshold recipe
                        // has nothing to offer, so it is skipped even if it is flagged.
                        if (subRecipe.SegmentationRecipe == null && subRecipe.ThresholdRecipe == null)
                            continue;

                        if (subRecipe.Parameterized)
                        {
                            found = subRecipe;
                            break;
                        }
                    }

                    // Stops the outer loop as well, once the inner loop has found a match.
                    if (found != null)
                        break;
                }

                if (found != null)
                {
                    // The segmentation part also needs the sub-recipe to be active; the threshold
                    // part does not.
                    if (found.SegmentationRecipe != null && found.IsActive && found.SegmentationRecipe.Parameterized)
                    {
                        userParameterized.Add(found.SegmentationRecipe);
                    }
                    if (found.ThresholdRecipe != null && found.ThresholdRecipe.Parameterized)
                    {
                        userParameterized.Add(found.ThresholdRecipe);
                    }
                }

                return userParameterized;
            }
            set { }
        }

        public override bool IsParameterized
        {
            // Builds the whole list again on each call.
            get { return UserParametizedOp.Count > 0; }
        }

        /// <summary>
        /// Returns a clone of the first ThresholdParams in UserParametizedOp, or null when there is
        /// none.
        /// </summary>
        public ThresholdParams ParameterizedThreshold
        {
            get
            {
                foreach (object o in this.UserParametizedOp)
                {
                    if (o is ThresholdParams)
                        return (o as ThresholdParams).Clone();
                }
                return null;
            }
        }

        /// <summary>
        /// Needs both ActiveSubRecipe and its ThresholdRecipe to be non-null; the getter truncates
        /// the stored value to int.
        /// </summary>
        public int LowerThreshold
        {
            get { return (int)this.ActiveSubRecipe.ThresholdRecipe.LowerThreshold; }
            set { this.ActiveSubRecipe.ThresholdRecipe.LowerThreshold = value; }
        }

        public int UpperThreshold
        {
            get { return (int)this.ActiveSubRecipe.ThresholdRecipe.UpperThreshold; }
            set { this.ActiveSubRecipe.ThresholdRecipe.UpperThreshold = value; }
        }

        public bool ControllerCreatedRecipe { get; set; }


        public override string CustomAnnotation
        {
            get
            {
                return this.annotation;
            }
            set
            {
                this.annotation = value;
            }
        }

        /// <summary>
        /// The getter decodes the learning set only once, because deserializeLearningSet clears
        /// learningSetData. The setter drops the encoded bytes so that the next save encodes the
        /// new set. Assigning null makes the next read return an empty FieldList.
        /// </summary>
        public FieldList LearningSet
        {
            get
            {
                if (learningSet == null)
                    learningSet = this.deserializeLearningSet();

                return learningSet;
            }
            set
            {
                this.learningSetData = null;
                this.learningSet = value;
            }
        }


        [ModelProperty]
        public RecognitionRecipeConfiguration Configuration
        {
            get
            {
                return configuration;
            }
            set
            {
                configuration = value;
            }
        }

        /// <summary>
        /// Looks up by channel ID key and returns null when no recipe has that key.
        /// </summary>
        public RecognitionChannelRecipe this[int index]
        {
            get
            {
                RecognitionChannelRecipe result = null;
                if (channelRecipes != null && channelRecipes.Count > 0)
                {
                    channelRecipes.TryGetValue(index, out result);
                }
                return result;
            }
        }

        [ModelRelation(Kind = Relation.Dependent)]
        public RecognitionChannelRecipe[] ChannelRecipes
        {
            // Returns a new array on each call, so changing the array does not change the recipe.
            get
            {
                var recipeArray = new List<RecognitionChannelRecipe>();
                recipeArray.AddRange(this.channelRecipes.Values);

                return recipeArray.ToArray();
            }
            // Clears all entries and adds each non-null recipe again under its own ChannelID. If
            // two recipes share an ID, the later one replaces the earlier one.
            set
            {
                this.channelRecipes.Clear();
                if (value != null)
                {
                    for (int i = 0; i < value.Length; ++i)
                    {
                        if (value[i] != null)
                        {
                            this.AddChannelRecipe(value[i], value[i].ChannelID);
                        }
                    }
                }
            }
        }

        public int ActiveChannelRecipeIndex
        {
            get
            {
                return this.activeChannelRecipeIndex;
            }
            set
            {
                // Clamps the value to the range -1 to Count-1. For example, with 3 recipes, 5
                // becomes 2 and -4 becomes -1; with no recipes, any value becomes -1.
                this.activeChannelRecipeIndex = Math.Max(Math.Min(value, channelRecipes.Count - 1), -1);
            }
        }
        public RecognitionChannelRecipe ActiveChannelRecipe
        {
            get
            {
                // Treats the index as a key, so the result is null when no recipe has that
                // ChannelID.
                return this[this.activeChannelRecipeIndex];
            }
        }

        public RecognitionChannelSubRecipe ActiveSubRecipe
        {
            get
            {
                // If the active index is below Count and wizardMaskIndex fits the active channel's
                // sub-recipe array, returns the sub-recipe at wizardMaskIndex of the channel keyed
                // by wizardChanIndex.
                if (this.activeChannelRecipeIndex < this.channelRecipes.Count && this.activeChannelRecipeIndex >= 0 &&
                    this.wizardMaskIndex < this.ActiveChannelRecipe.SubRecipes.Length && this.wizardMaskIndex >= 0)
                    return this[this.wizardChanIndex].SubRecipes[this.wizardMaskIndex];

                // Otherwise returns the first sub-recipe flagged IsActive, in dictionary order, or
                // null if there is none.
                foreach (RecognitionChannelRecipe rc in this.channelRecipes.Values)
                {
                    foreach (RecognitionChannelSubRecipe sr in rc.SubRecipes)
                    {
                        if (sr.IsActive)
                            return sr;
                    }
                }
                return null;
            }
        }
        public bool WizardCreatedRecipe
        {
            get
            {
                // Also needs the segmentation license feature, so the getter can return false
                // right after it was set to true.
                return LicenseControl.SVLicenseControl.Instance.Check(LicenseControl.SVLicenseControl.SegmentationFeature) && this.isWizardRecipe;
            }
            set
            {
                this.isWizardRecipe = value;
            }
        }

        public bool IsUpdateable
        {
            get
            {
                return this.isUpdatable;
            }
            set
            {
                this.isUpdatable = value;
            }
        }

        public bool Parameterized
        {
            get
            {
                // True when any channel recipe reports Parameterized. The setter ignores its
                // value.
                if (ChannelRecipes == null || ChannelRecipes.Length == 0)
                    return false;

                foreach (RecognitionChannelRecipe rcr in this.ChannelRecipes)
                {
                    if (rcr.Parameterized)
                        return true;
                }

                return false;

            }
            set { /* Not used.  Specify by accessing channel recipes. */ }
        }

        public int WizardMaskIndex
        {
            get
            {
                return wizardMaskIndex;
            }
            set
            {
                wizardMaskIndex = value;
            }
        }

        public int WizardChannelIndex
        {
            get
            {
                return wizardChanIndex;
            }
            set
            {
                wizardChanIndex = value;
            }
        }

        public bool TemplateCanSelectParamFloating
        {
            get { return false; }
        }

        public override bool FloatUpParams
        {
            get { return true; }
            set { }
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

        /// <summary>
        /// Besides this setter, updateTags can also set this flag from an older tag found after
        /// deserialization.
        /// </summary>
        public bool DeleteDuplicateChannels
        {
            get
            {
                return this.deleteDuplicatesFlag;
            }
            set
            {
                this.deleteDuplicatesFlag = value;
            }
        }

        /// <summary>
        /// Reads and writes the "Uri" tag, not the serializedUri field. serializeTags copies the
        /// tag into the field on save, and deserializeTags rebuilds the tag from the field.
        /// </summary>
        public string SerializedUri
        {
            get
            {
                if (tags.Contains("Uri"))
                    return tags["Uri"] as string;
                else
                    return null;
            }
            set
            {
                tags["Uri"] = value;
            }
        }

        /// <summary>
        /// Always returns an empty array, and the setter ignores its value.
        /// </summary>
        public string[] SavedImagePaths { get { return new string[0]; } set { } }

        public override ParameterVisibility Visibility
        {
            get
            {
                return this.visibility;
            }
            set
            {
                this.visibility = value;
            }
        }

        /// <summary>
        /// Walks the field's channels by position, so channel i maps to key i. A missing recipe is
        /// created and named after its image. Channels whose image tag "Derived" equals "True" are
        /// marked as derived, and channels that are not derived are counted. For example, 3 images
        /// with one derived give numberOfRealChannels 2 and multi true. The configuration is
        /// replaced on every call, and the method always returns true.
        /// </summary>
        public bool ConfigureBasedOn(Field field)
        {
            int numberOfRealChannels = 0;
            for (int i = 0; i < field.Channels.Count; i++)
            {
                Image img = (Image)field.Channels[i];
                // Null images are skipped here but still count toward multi, because multi uses
                // Channels.Count.
                if (img != null)
                {
                    RecognitionChannelRecipe channelRecipe = this[i];
                    if (channelRecipe == null)
                    {
                        channelRecipe = new RecognitionChannelRecipe();
                        channelRecipe.Name = img.Name;
                        this.AddChannelRecipe(channelRecipe, i);
                    }

                    // The comparison is case-sensitive against bool.TrueString. IsDerived is only
                    // ever set to true here and never reset.
                    if (img.Tags["Derived"] != null && img.Tags["Derived"].ToString() == bool.TrueString)
                        channelRecipe.IsDerived = true;

                    if (channelRecipe != null && !channelRecipe.IsDerived)
                        numberOfRealChannels++;
                }
            }

            bool multi = field.Channels.Count > 1;
            // The combined recipe is added only once, under key -1, and only for fields with more
            // than one channel.
            if (multi && this[-1] == null)
            {
                // We need to add a channel for the "multi" channel tasks
                var newMultiRecipe = new RecognitionChannelRecipe();
                newMultiRecipe.Name = "Combined";
                this.AddChannelRecipe(newMultiRecipe, -1);
            }

            configuration = new RecognitionRecipeConfiguration();
            configuration.SetFrom(field.Extent, numberOfRealChannels, multi);

            return true;
        }

        public void UpdateConfiguration()
        {
            if (this.Configuration == null)
                return;

            // Counts every entry, including the combined recipe under key -1 if there is one.
            this.Configuration.FovChannels = this.ChannelRecipes.Length;
        }

        public bool IsCompatible(Field field)
        {
            // Accepts every field.
            return true;
        }

        public void AddChannelRecipe(RecognitionChannelRecipe channelRecipe)
        {
            // Uses the current count as the key, which replaces any recipe already stored there.
            // For example, with keys {0, 2}, Count is 2 and the recipe under key 2 is overwritten.
            int nextIndex = this.ChannelRecipes.Length;
            this.AddChannelRecipe(channelRecipe, nextIndex);
        }

        public void AddChannelRecipe(RecognitionChannelRecipe channelRecipe, int index)
        {
            // Assigning through the indexer replaces an existing entry. A null value may be
            // stored, but it gets no ID or parent.
            channelRecipes[index] = channelRecipe;

            if (channelRecipe != null)
            {
                channelRecipe.ChannelID = index;
                // Links the child back to this recipe so that it can reach its parent.
                channelRecipe.ParentRecipe = this;
            }
        }

        public bool RemoveChannelRecipe(RecognitionChannelRecipe channelRecipe)
        {
            // Returns as soon as it has removed an entry, so the enumeration never continues over
            // the changed dictionary. ParentRecipe on the removed recipe is left as it was.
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
        /// Returns false when the key is absent.
        /// </summary>
        public bool RemoveChannelRecipe(int index)
        {
            if (!channelRecipes.ContainsKey(index))
                return false;

            channelRecipes.Remove(index);
            return true;
        }

        /// <summary>
        /// Every key except the active index gets a new, empty recipe with the same ChannelID and
        /// no ParentRecipe. The active channel then replaces its own inactive sub-recipes. A recipe
        /// must exist under the active index, or the last step throws.
        /// </summary>
        public void ReplaceNonActiveRecipes()
        {
            // The keys are copied to a list so that the dictionary can be assigned to while the
            // loop runs.
            IList keyList = new List<int>(channelRecipes.Keys);
            keyList.Remove(this.activeChannelRecipeIndex);

            foreach (int key in keyList)
            {
                channelRecipes[key] = new RecognitionChannelRecipe { ChannelID = key };
            }

            this.channelRecipes[this.activeChannelRecipeIndex].ReplaceNonActiveRecipes();
        }

        /// <summary>
        /// Checks only the stored wizard flag, not the license. When WizardMaskIndex lies beyond
        /// the wizard channel's sub-recipe array, the array is replaced by one of length
        /// WizardMaskIndex+1, with the old first sub-recipe in the last slot. For example, index 2
        /// with one sub-recipe gives [null, null, old0]. The old array must not be empty.
        /// </summary>
        public void FixDerp()
        {
            if (isWizardRecipe)
            {
                var wizardChannel = this[WizardChannelIndex];
                if (wizardChannel != null && this.WizardMaskIndex >= wizardChannel.SubRecipes.Length)
                {
                    var remedialSubrecipes = new RecognitionChannelSubRecipe[WizardMaskIndex + 1];
                    remedialSubrecipes[WizardMaskIndex] = wizardChannel.SubRecipes[0];
                    wizardChannel.SubRecipes = remedialSubrecipes;
                }
            }
        }

        #region Serialization
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Temporary tags are removed first, so that snapshot data is never written.
            this.removeTemporaryTags();
            this.serializedChannelRecipesList = new List<RecognitionChannelRecipe>(this.channelRecipes.Values);

            // Holds null when saving learning history is turned off, so nothing from the learning
            // set is stored.
            this.serializedLearningSet = this.serializeTeachingImages();

            this.serializeTags();
            // With serializedTags null, deserializeTags rebuilds a table whose only entry is
            // "Uri".
            this.serializedTags = null;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // NonSerialized fields come back null, so the dictionary is created again. Each recipe
            // is added through AddChannelRecipe so that ParentRecipe is set again.
            this.channelRecipes = new Dictionary<int, RecognitionChannelRecipe>();
            foreach (var channelRecipe in serializedChannelRecipesList)
            {
                this.AddChannelRecipe(channelRecipe, channelRecipe.ChannelID);
            }

            this.learningSetData = this.serializedLearningSet;
            // Decodes at once only when preloading is enabled; otherwise the LearningSet getter
            // decodes later.
            if (Settings.PreloadTrainingData)
                this.learningSet = this.deserializeLearningSet();

            this.serializedLearningSet = null;

            this.applicationName = this.applicationName == null ? "" : this.applicationName;
            // The tags must be assigned before updateTags reads them.
            this.tags = deserializeTags(this.serializedTags);
            this.updateTags();
            this.FixDerp();
        }

        /// <summary>
        /// Decodes each byte array and skips any that fail. Afterwards it clears the encoded data,
        /// so later reads use learningSet. With no data the result is an empty list.
        /// </summary>
        private FieldList deserializeLearningSet()
        {
            FieldList l = new FieldList();
            if (learningSetData != null)
            {
                foreach (var b in learningSetData)
                {
                    DravoNia.Imaging.Field f;
                    if (CoreModule.DeserializeFov(b, out f))
                        l.Add(f);
                }
            }
            this.learningSetData = null;
            return l;
        }

        private List<byte[]> serializeTeachingImages()
        {
            if (!Settings.SaveRecipeLearningHistory)
                return null;

            List<byte[]> results;
            // Retain learning data where possible
            if (this.learningSetData == null && learningSet != null)
            {
                results = new List<byte[]>(learningSet.Fields.Count);
                for (int i = 0; i < this.learningSet.Fields.Count; ++i)
                {
                    byte[] b;
                    if (CoreModule.SerializeFov(this.learningSet.Fields[i], out b))
                        results.Add(b);
                }

            }
            else
            {
                results = this.learningSetData;
            }

            return results;
        }

        private void removeTemporaryTags()
        {
            // The keys are collected first, because a Hashtable cannot be changed while its Keys
            // are being enumerated.
            List<string> temporaryTags = new List<string>();

            foreach (string tagName in this.tags.Keys)
            {
                if (tagName.EndsWith("~"))
                    temporaryTags.Add(tagName);
            }

            foreach (string tempTag in temporaryTags)
                this.tags.Remove(tempTag);
        }

        private void serializeTags()
        {
            // Only the "Uri" tag is carried across serialization, through serializedUri.
            if (tags.ContainsKey("Uri"))
            {
                serializedUri = tags["Uri"] as string;
            }
        }

        private void updateTags()
        {
            // Reads an older tag into the flag and then deletes it. Any value other than the
            // string "False", including null, sets the flag to true.
            if (tags.Contains(SVRecognition.DeleteDuplicatesTag))
            {
                this.deleteDuplicatesFlag = tags[SVRecognition.DeleteDuplicatesTag] as string != bool.FalseString;
                tags.Remove(SVRecognition.DeleteDuplicatesTag);
            }
        }

        private Hashtable deserializeTags(string encodedTags)
        {
            // Decodes the tags when an encoded string exists; otherwise makes a table holding only
            // the "Uri" entry taken from serializedUri.
            if (!String.IsNullOrEmpty(encodedTags))
                return ImagingUtility.DecodeTags(encodedTags);
            else
                return new Hashtable() { { "Uri", serializedUri } };
        }
        #endregion





        #region Snapshots
        /// <summary>
        /// Calls are left out of non-DEBUG builds. The method acts only when the given recipe has
        /// one specific name; it then empties the learning set and sets the updatable and wizard
        /// flags.
        /// </summary>
        [Conditional("DEBUG")]
        public void ConvertToMultiWant(RecognitionRecipe overwriteWith)
        {
            if (!overwriteWith.Name.Equals("10x_50DS_CellPro"))
                return;

            var dataFovs = new List<DravoNia.Imaging.Field>();
            this.learningSet = new FieldList(dataFovs);

            this.isUpdatable = true;
            this.isWizardRecipe = true;
        }

        public bool CanRevert
        {
            // Reports false whether or not a snapshot is stored.
            get { return false; }
        }

        /// <summary>
        /// Returns false for data that is not IRevertible. Otherwise it asks the data to take its
        /// own snapshot and stores it, along with a copy of the learning set, under "~" keys.
        /// Making that copy reads LearningSet, which decodes the set if needed.
        /// </summary>
        public bool TakeSnapshot(object data)
        {
            IRevertible revertibleData = data as IRevertible;
            if (revertibleData == null)
                return false;

            revertibleData.TakeSnapshot(null);
            this.Tags[SAVED_SUB_RECIPE_KEY] = revertibleData;
            this.Tags[SAVED_LEARNING_SET_KEY] = this.cloneMainLearningSet();
            return true;
        }

        public bool RestoreSnapshot()
        {
            // Returns false when no snapshot is stored.
            IRevertible snapshotData = this.Tags[SAVED_SUB_RECIPE_KEY] as IRevertible;
            if (snapshotData == null)
                return false;

            // Goes through the setter so that the stale encoded bytes are dropped. A missing
            // learning-set tag leaves an empty set on the next read.
            this.LearningSet = this.Tags[SAVED_LEARNING_SET_KEY] as FieldList;
            this.Tags[SAVED_SUB_RECIPE_KEY] = null;
            this.Tags[SAVED_LEARNING_SET_KEY] = null;

            // The tags are cleared before delegating, so a snapshot can be restored only once.
            return snapshotData.RestoreSnapshot();
        }

        #endregion
        public object Clone()
        {
            // Builds the copy through the private constructor; the initializer then replaces the
            // copied encoded learning data with a copy of the decoded learning set.
            return new RecognitionRecipe(
                configuration,
                channelRecipes,
                learningSetData,
                isUpdatable,

                isWizardRecipe,
                this.wizardChanIndex,
                wizardMaskIndex,

                applicationName,
                serializedUri,
                deleteDuplicatesFlag,
                activeChannelRecipeIndex,
                serializedChannelRecipesList,

                annotation,

                templateCanBeDisabled,
                templateCanBeDuplicated,
                templateEnabled,

                serializedTags,

                owner,
                source,
                id,
                name,
                serializedData,
                nonserializedData,
                tags,
                transientTags,
                deltas,
                visibility)
            {
                LearningSet = this.cloneMainLearningSet()
            };
        }

        private RecognitionRecipe(
                RecognitionRecipeConfiguration configuration,
                Dictionary<int, RecognitionChannelRecipe> channelRecipes,
                List<byte[]> learningSetData,

                bool isUpdatable,

                bool isWizardRecipe,
                int wizardChanIndex,
                int wizardMaskIndex,

                string applicationName,
                string serializedUri,
                bool deleteDuplicatesFlag,
                int activeChannelRecipeIndex,
                List<RecognitionChannelRecipe> serializedChannelRecipesList,

                string annotation,

                bool templateCanBeDisabled,
                bool templateCanBeDuplicated,
                bool templateEnabled,

                string serializedTags,


                IModelManager owner,
                Action source,
                Guid id,
                string name,
                Hashtable serializedData,
                Hashtable nonserializedData,
                Hashtable tags,
                Hashtable transientTags,
                IList deltas,
                ParameterVisibility visibility)
        {

            // Each channel recipe is cloned with the new recipe as its parent; every channel value
            // and also name and tags must be non-null. The learning data list is new, but its byte
            // arrays are shared.
            this.configuration = configuration;
            this.channelRecipes = new Dictionary<int, RecognitionChannelRecipe>();
            foreach (var kvPair in channelRecipes)
            {
                this.channelRecipes.Add(kvPair.Key, kvPair.Value.CloneWithParent(this) as RecognitionChannelRecipe);
            }
            if (learningSetData != null)
            {
                this.learningSetData = new List<byte[]>();
                learningSetData.ForEach((b) => this.learningSetData.Add(b));
            }
            this.isUpdatable = isUpdatable;


            this.isWizardRecipe = isWizardRecipe;
            this.wizardChanIndex = wizardChanIndex;
            this.wizardMaskIndex = wizardMaskIndex;

            this.applicationName = applicationName;
            if (serializedUri != null)
                this.serializedUri = serializedUri.Clone() as string;

            this.deleteDuplicatesFlag = deleteDuplicatesFlag;

            this.annotation = annotation;

            this.templateCanBeDisabled = templateCanBeDisabled;
            this.templateCanBeDuplicated = templateCanBeDuplicated;
            this.templateEnabled = templateEnabled;

            this.owner = owner;
            this.source = source;
            this.name = name.Clone() as string;
            this.serializedData = serializedData;
            this.nonserializedData = nonserializedData;
            // Hashtable.Clone makes a shallow copy, so the clone can add or remove tags
            // independently while the tag values stay shared.
            this.tags = tags.Clone() as Hashtable;
            this.deltas = deltas;
            this.visibility = visibility;
        }

        /// <summary>
        /// Reads LearningSet, which decodes the data if needed, and clones each field with
        /// Clone(true, true) into a new FieldList.
        /// </summary>
        private FieldList cloneMainLearningSet()
        {
            var fields = new List<DravoNia.Imaging.Field>();
            foreach (DravoNia.Imaging.Field t in this.LearningSet.Fields)
                fields.Add(t.Clone(true, true));
            return new FieldList(fields);
        }

        public bool TemplateEnabled
        {
            get
            {
                return templateEnabled;
            }
            set
            {
                if (!this.templateCanBeDisabled)
                    return;

                this.templateEnabled = value;
            }
        }

        /// <summary>
        /// Setting false also forces templateEnabled back to true, so a template cannot stay
        /// disabled once the user is no longer allowed to toggle it.
        /// </summary>
        public bool TemplateCanBeDisabledByUser
        {
            get
            {
                return this.templateCanBeDisabled;
            }
            set
            {
                this.templateCanBeDisabled = value;
                if (!value)
                {
                    this.templateEnabled = true;
                }
            }
        }

        public bool TemplateCanBeDuplicatedByUser
        {
            get
            {
                return this.templateCanBeDuplicated;
            }
            set
            {
                this.templateCanBeDuplicated = value;
            }
        }

        /// <summary>
        /// Forwards to ActiveSubRecipe, so an active sub-recipe must exist.
        /// </summary>
        public bool UpdateFromScratch
        {
            get
            {
                return this.ActiveSubRecipe.UpdateFromScratch;
            }
            set
            {
                this.ActiveSubRecipe.UpdateFromScratch = value;
            }
        }

        /// <summary>
        /// Also needs ActiveSubRecipe to be non-null.
        /// </summary>
        public void ClearDataIfRequired()
        {
            this.ActiveSubRecipe.ClearDataIfRequired();
        }
    }
}
