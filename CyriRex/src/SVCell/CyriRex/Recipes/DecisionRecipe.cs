/*
 * Holds a trained decision classifier for the Decision Procedure recipe: either an R-tree (`tree`)
 * or an ML classifier that is random forest or SVM, together with the features it needs and the
 * fields (FOVs) it was trained on. Setting a non-null `Tree` drops the ML classifier, and
 * `SetMLClassifier` drops the tree, so normally only one of them is in use. Training fields are
 * tracked by a "DecisionFovOrigID" tag mirrored in `fovListIds`, which lets a re-added field
 * replace its older copy. On serialization the tree is written to a byte array and the training
 * fields may be saved as TIFFs in a folder beside the recipe; after deserialization the tree is
 * rebuilt from those bytes. `Clone`, `TakeSnapshot` and `RestoreSnapshot` copy the recipe state
 * for reverting edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;

using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Mining.RTree.Objects;
    
using ValbeVio.MainGUI;
using DravoNia.Utility;
using DRAREMEX.MachineLearningWrapper;
using DRAREMEX.ClassifierToolWrapper;
using ValbeVio.LicenseControl;

using MainGUI = ValbeVio.MainGUI;
namespace SVCell.CyriRex.Recipes
{
    /// <summary>
    /// This recipe is linked to the CyriRex decision tree.
    /// </summary>
    [Serializable]
    [DravoNia.Modeling.Model(Name = "Decision Procedure")]
    public class DecisionRecipe : RecipeBase, ITeachableRecipe, IRevertible, IUpdatableRecipe, ICloneable
    {
        #region Properties

        /// <summary>
        /// The recipe only classifies existing objects; it reports that it creates none.
        /// </summary>
        public override bool CreatesObjects { get { return false; } }

        /// <summary>
        /// These flags and `allowOneSamplePerNode` are reset in OnDeserializing, so streams that
        /// lack them (OptionalField) end up with these same defaults.
        /// </summary>
        [OptionalField]
        public bool MakeLabeledMask = false;
        [OptionalField]
        public bool DeleteObjects = false;
        [OptionalField]
        public bool MakeSubsets = true;    // means nothing anymore
        [OptionalField]
        public bool MakeLocationMap = false;
        [OptionalField]
        public LabelingType TargetType = LabelingType.None;

        [OptionalField]
        private bool allowOneSamplePerNode = true;

        /// <summary>
        /// Updatable recipe snapshot.
        /// </summary>
        [OptionalField]
        protected DecisionRecipe snapshot;

        private LabelTemplate template;
        public LabelTemplate Template
        {
            get { return template; }
            set { template = value; }
        }

        /// <summary>
        /// Derived from the ML classifier alone: with no ML classifier the answer is RTree even if
        /// `tree` is also null; a RandomForest classifier gives RandomForest; any other classifier
        /// type gives SVM.
        /// </summary>
        public ClassifierType ClassifierType
        {
            get
            {
                if (this.mlClassifier == null)
                {
                    return ClassifierType.RTree;
                }
                else if (this.mlClassifier.ClassifierType == ClassifierTypes.RandomForest)
                {
                    return ClassifierType.RandomForest;
                }
                else
                {
                    return ClassifierType.SVM;
                }
            }
        }
        /// <summary>
        /// Not serialized directly; OnSerializing writes it into `serializedRTree` and
        /// OnDeserialized rebuilds it.
        /// </summary>
        [NonSerialized]
        private DravoNia.Mining.RTree.Objects.RTree tree;
        public DravoNia.Mining.RTree.Objects.RTree Tree
        {
            get { return this.tree; }
            // Only a non-null tree copies its RequiredFeatures and clears the ML classifier;
            // assigning null leaves both untouched, which `SetMLClassifier` relies on when it
            // clears the tree.
            set
            {
                this.tree = value;
                if (this.tree != null)
                {
                    // Synchronize ml classifier with the tree when tree is set.
                    this.requiredFeatures = tree.RequiredFeatures;
                    this.mlClassifier = null;
                }
            }
        }

        /// <summary>
        /// The mlClassifier is learned by an ML decision tree trainer. It will be either of RF or SVM type, as specified
        /// by the trainer.
        /// 
        /// To be hydrated with the required features to classify object features.
        /// A serialized field to persist the required features.
        /// </summary>
        [OptionalField]
        private Classifier mlClassifier;
        public Classifier MLClassifier
        {
            get { return this.mlClassifier; }
        }

        /// <summary>
        /// The machine learning will return a list of required features that the recipe should know.
        /// Otherwise, the recipe could just call 
        /// mlClassifier.GetDataSourceInfo(0)
        /// or for the n-th data source, but use 0.
        /// </summary>
        [OptionalField]
        private string[] requiredFeatures;

        /// <summary>
        /// This file list will contain saved training images (tiff stacks), relative to the recipe folder.
        /// </summary>
        public ArrayList learnedImageSavePaths;
        /// <summary>
        /// Byte form of the tree, filled in OnSerializing and read and then set back to null in
        /// OnDeserialized.
        /// </summary>
        private byte[] serializedRTree;
        [NonSerialized]
        private DravoNia.Imaging.FieldList fovList;

        /// <summary>
        /// Origin IDs ("DecisionFovOrigID" tag values) of the fields in `fovList`. Not serialized,
        /// so it is null after deserialization until the first `AddFov` rebuilds it.
        /// </summary>
        [NonSerialized]
        private ArrayList fovListIds;

        /// <summary>
        /// Get the list of field sthe recipe should use. 
        /// </summary>
        public IList<Field> FovList
        {
            // Always returns a read-only wrapper, never null; an unset list yields an empty one.
            get
            {
                if (this.fovList == null) return new FieldList().Fields.AsReadOnly();
                return this.fovList.Fields.AsReadOnly();
            }
        }


        /// <summary>
        /// Get a similar list of FOVs
        /// </summary>
        public IList<Field> FovsUsedInTraining { get { return this.FovList; } }

        /// <summary>
        /// Always exposes this recipe as its single parameterized op; assignments are ignored.
        /// </summary>
        public override IList UserParametizedOp
        {
            get
            {
                return new List<DecisionRecipe>() { this };
            }
            set { }
        }

        /// <summary>
        /// The getter above never returns null, so this is always true.
        /// </summary>
        public override bool IsParameterized { get { return this.UserParametizedOp != null; } }

        /// <summary>
        /// Parameters are never floated up; the setter ignores its value.
        /// </summary>
        public override bool FloatUpParams { get { return false; } set { } }

        /// <summary>
        /// customized annotation
        /// </summary>
        protected string annotation;

        public override string ApplicationName
        {
            get
            {
                return this.applicationName;
            }
            set
            {
                this.applicationName = value;
            }
        }
        /// <summary>
        /// To make all recipes use the application name tags, we need to do it here too.
        /// </summary>
        [OptionalField]
        protected string applicationName = "";

        /// <summary>
        /// Required features stored in a serialized R-Tree, or otherwise set on the fly by a ML classifier.
        /// </summary>
        public string[] RequiredFeatures
        {
            get { return this.requiredFeatures; }
            set { this.requiredFeatures = value; }
        }

        [NonSerialized]
        private FieldList learningSet;

        #region custom recipe methods

        [OptionalField]
        protected bool isUpdatable = false;
        [OptionalField]
        protected bool isWizardRecipe = false;

        /// <summary>
        /// A null annotation is reported as an empty string.
        /// </summary>
        public override string CustomAnnotation
        {
            get
            {
                if (this.annotation == null) return string.Empty;
                return this.annotation;
            }
            set
            {
                this.annotation = value;
            }
        }

        public bool AllowOneSamplePerNode
        {
            get { return this.allowOneSamplePerNode; }
            set { this.allowOneSamplePerNode = value; }
        }

        //For Serialized URI tag
        public string SerializedUri
        {
            // Reads and writes the "Uri" tag; OnSerializing uses the same tag to decide where the
            // learned-data folder goes.
            get
            {
                if (this.tags.Contains("Uri"))
                {
                    return this.tags["Uri"] as string;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this.tags["Uri"] = value;
            }
        }

        /// <summary>
        /// store event frame attributes and its value
        /// </summary>
        [OptionalField]
        protected string eventFrameMeasurementName = string.Empty;
        [OptionalField]
        protected string firstFrameMeasurementName = string.Empty;
        [OptionalField]
        protected double eventFrameMeasurementValue = 0;

        /// <summary>
        /// this recipe should altered with the app name used, used in event frames and treeview display.
        /// </summary>
        public string EventFrameMeasurementName
        {
            get { return eventFrameMeasurementName; }
            set { eventFrameMeasurementName = value; }
        }

        public double EventFrameMeasurementValue
        {
            get { return eventFrameMeasurementValue; }
            set { eventFrameMeasurementValue = value; }
        }

        public string FirstFrameMeasurementName
        {
            get { return firstFrameMeasurementName; }
            set { firstFrameMeasurementName = value; }
        }

        /// <summary>
        /// Always an empty array; assigned values are discarded.
        /// </summary>
        public string[] SavedImagePaths
        {
            get
            {
                return new string[0]; // no images
            }
            set
            {
            }
        }


        /// <summary>
        /// check if we should update an existing fov or add a new one to the list.
        /// we do this instead of overriding 'Equals' since we don't know what other features Equals
        /// is used for in the system.
        /// </summary>
        private bool FovListContains(Field field)
        {
            // Has a side effect: a field without the tag is stamped with its own ID, so copies
            // made later keep pointing at the first field's identity. Returns false while
            // `fovListIds` is null.
            if (!field.Tags.Contains("DecisionFovOrigID"))
            {
                field.Tags["DecisionFovOrigID"] = field.ID.ToString();
            }

            string id = (string)field.Tags["DecisionFovOrigID"];
            return this.fovListIds != null && this.fovListIds.Contains(id);
        }

        /// <summary>
        /// Adds the origin ID of each field in `fovList` not yet tracked; the `FovListContains`
        /// check keeps IDs unique. Requires `fovList` to be non-null.
        /// </summary>
        private void UpdateFovListIds()
        {
            if (this.fovListIds == null) this.fovListIds = new ArrayList();
            foreach (Field field in this.fovList.Fields)
            {
                if (FovListContains(field)) continue;
                this.fovListIds.Add(field.Tags["DecisionFovOrigID"]);
            }
        }

        /// <summary>
        /// Returns the fields that were appended as new, not the ones that replaced an existing
        /// entry. Example: the list holds A with origin ID 1; adding A' (origin ID 1) and B (origin
        /// ID 2) replaces A and returns only B.
        /// </summary>
        public ArrayList AddFovs(FieldList fList)
        {
            ArrayList replace = new ArrayList();
            bool replaced = false;
            foreach (Field field in fList.Fields)
            {
                replaced = false;
                // `replaced` is reset before each call because `AddFov` only ever sets it to true.
                AddFov(field, ref replaced);
                if (!replaced) replace.Add(field);
            }
            return replace;
        }

        /// <summary>
        /// If the field's origin ID is already tracked, every field in `fovList` with that ID is
        /// removed and its ID untracked, then the new field is appended and the IDs are resynced so
        /// its ID is tracked again. `fovList` must already exist (SetFovList or OnDeserialized
        /// create it; the constructors do not). Callers must set `replaced` to false beforehand.
        /// </summary>
        public void AddFov(Field field, ref bool replaced)
        {
            if (!field.Tags.Contains("DecisionFovOrigID"))
            {
                field.Tags["DecisionFovOrigID"] = field.ID.ToString();
            }

            // Matches are collected first and removed afterwards, so `fovList.Fields` is not
            // changed while it is being enumerated.
            FieldList toRemove = new FieldList();
            if (FovListContains(field))
            {
                // If the ID already exist in the list, then replace it, otherwise append the FOV.
                replaced = true;
                foreach (Field f in this.fovList.Fields)
                {
                    if ((string)field.Tags["DecisionFovOrigID"] == (string)f.Tags["DecisionFovOrigID"])
                    {
                        toRemove.Add(f);
                    }
                }
            }

            foreach (Field  remove in toRemove.Fields)
            {
                this.fovList.Remove(remove);
                if (this.fovListIds.Contains(remove.Tags["DecisionFovOrigID"])) this.fovListIds.Remove(remove.Tags["DecisionFovOrigID"]);
            }
            this.fovList.Add(field);
            UpdateFovListIds();
        }

        /// <summary>
        /// Creates the list when needed and empties it before adding, so the result holds only the
        /// given fields; a null argument leaves an empty list.
        /// </summary>
        public void SetFovList(FieldList fList)
        {
            if (this.fovList == null) {
                this.fovList = new FieldList();
            }
            this.fovList.Clear();

            if (fList != null) {
                AddFovs(fList);
            }
        }

        /// <summary>
        /// Requires `fovList` to exist; it is created by SetFovList or OnDeserialized.
        /// </summary>
        public void SetFovListName(string s)
        {
            this.fovList.Name = s;
        }

        /// <summary>
        /// For each field, drops every tree training sample that belongs to it, then removes the
        /// field itself from `fovList`. A sample matches when its FovGuid equals the field's origin
        /// ID (the tag parsed as a Guid, or the field ID when untagged), or when its FovName
        /// equals, contains or is contained in the field name.
        /// </summary>
        public void RemoveFovs(FieldList fList)
        {
            foreach (Field field in fList.Fields)
            {
                if (this.Tree != null)
                {
                    ArrayList removeFOVs = new ArrayList();
                    for (int i = 0; i < this.Tree.TrainingDataSet.NumSamples; i++)
                    {
                        RTreeDataSample dataSample = this.Tree.TrainingDataSet[i];
                        bool found = false;
                        if (dataSample.FovGuid != Guid.Empty)
                        {
                            Guid fieldId = (field.Tags.Contains("DecisionFovOrigID")) ?
                                new Guid((string)field.Tags["DecisionFovOrigID"]) : field.ID;

                            if (dataSample.FovGuid == fieldId)
                            {
                                found = true;
                            }
                        }
                        if (!found) {
                            // Name matching is loose in both directions: a sample named "A1_2"
                            // matches a field named "A1", and the reverse containment also
                            // matches.
                            if (dataSample.FovName != null && (dataSample.FovName.Equals(field.Name)
                                || dataSample.FovName.Contains(field.Name) || field.Name.Contains(dataSample.FovName))) {
                                found = true;
                            }
                        }

                        if (found)
                            removeFOVs.Add(i);
                    }
                    // Indexes were gathered in ascending order, so removing from the end keeps
                    // earlier indexes valid. Example: matches at 2 and 5 remove sample 5 first,
                    // then sample 2.
                    for (int i = removeFOVs.Count - 1; i >= 0; i--)
                    {
                        int id = (int)removeFOVs[i];
                        this.Tree.TrainingDataSet.RemoveDataSample(id);
                    }
                }

                this.fovList.Remove(field);
            }
            
            // The tree's training source is rebuilt as a copy of the fields that remain.
            if (Tree !=null ) this.Tree.TrainingDataSource = new ArrayList(this.fovList.Fields);

        }
        #endregion

        #region constructor
        /// <summary>
        /// Default constructor... The recipe is configured through its various methods.
        /// </summary>
        public DecisionRecipe() : base() { }
        #endregion

        #region constructor
        /// <summary>
        /// Default constructor... The recipe is configured through its various methods.
        /// </summary>
        public DecisionRecipe(LabelTemplate theLabelTemplate)
            : base()
        {
            // Stores the label template given by the caller; everything else keeps its defaults.
            this.template = theLabelTemplate;
        }
        #endregion

        #endregion

        #region serialization
        /// <summary>
        /// One logger shared by all instances, used for serialization warnings.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("DecisionRecipe");

        /// <summary>
        /// Serialize the R-Tree into a byte array and save the learned fovs beside the recipe.
        /// </summary>
        /// <param name="context"></param>
        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            // The tree is a NonSerialized field, so its own binary form is captured here before
            // the formatter writes `serializedRTree`.
            if (this.tree != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (BinaryWriter bWriter = new BinaryWriter(stream))
                    {
                        this.tree.Serialize(bWriter);
                        this.serializedRTree = stream.ToArray();
                    }
                }
            }
            // Marks the stream so OnDeserialized reads the tree in the new format; streams without
            // this OptionalField leave it false and the tree is read in the older format.
            this.useNewSerializationFormat = true;
            
            // Without training fields, the method returns before `learnedImageSavePaths` is
            // touched, so any earlier paths are kept.
            if(this.fovList == null || fovList.Fields == null)
            {
                return;
            }

            // save paths for smart learning
            string imageSavePath = this.Tags["Uri"] as string;
            // Stays null when saving learning history is off in the settings or the recipe has no
            // "Uri" tag.
            this.learnedImageSavePaths = null;
            if (MainGUI.Settings.SaveRecipeLearningHistory && !string.IsNullOrEmpty(imageSavePath))
            {
                // The folder sits beside the recipe file. Example: Uri "recipes/cells.rcp" with
                // recipe name "Cells" gives "recipes/Cells_learnData".
                string trainedImagesFolder = name + "_learnData";
                string path = null;
                try
                {
                    path = Path.Combine(Path.GetDirectoryName(imageSavePath), trainedImagesFolder);
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                }
                catch (Exception e)
                {
                    Msg.Debug(e);
                    Msg.Warning("Unable to create learned data folder {0}for recipe '{1}'.", path == null ? "" : "'" + path + "' ", name);
                }

                learnedImageSavePaths = new ArrayList();
                foreach (Field fov in FovsUsedInTraining)
                {
                    // Each training field is stored as "<field ID>.tif" in that folder.
                    string tiffPath = Path.Combine(path, fov.ID.ToString() + ".tif");

                    // legacy support: older method was to check file existance to
                    // avoid resaving, but just in case. "dirty~" is hidden tag added to 
                    // field.Tags when the fov is modified (eg rotation), forcing reserialization
                    if ((fov.Tags.Contains("dirty~") && (bool)fov.Tags["dirty~"]) || !File.Exists(tiffPath))
                    {
                        try
                        {
                            MultiSaveOp.Encode(
                                                fov, tiffPath, true, 1, false, true,
                                                MainGUI.ObjectManager.Instance,
                                                new DummyJobController()
                                              );
                        }
                        catch (Exception e)
                        {
                            Msg.Debug(e);
                            Msg.Warning("Unable to save learned fov '{0}' of recipe '{1}' as '{2}'.",
                                        fov.Name, name, tiffPath);
                        }
                    }
                    // Stored relative to the recipe folder, e.g. "Cells_learnData" + separator +
                    // "<ID>.tif". The entry is added even when encoding failed.
                    learnedImageSavePaths.Add(trainedImagesFolder + Path.DirectorySeparatorChar + Path.GetFileName(tiffPath));
                }
            }
        }

        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            // Runs before stored values are applied, giving fields absent from older streams these
            // defaults.
            this.MakeLabeledMask = false;
            this.DeleteObjects = false;
            this.MakeSubsets = true;
            this.MakeLocationMap = false;
            this.allowOneSamplePerNode = true;
        }

        [OptionalField]
        protected bool useNewSerializationFormat;

        /// <summary>
        /// Perform initialization tasks after the de serialization.
        /// </summary>
        /// <param name="context">The source of the deserialization process</param>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {                
            // The field list is not serialized, so a deserialized recipe starts with an empty one;
            // `fovListIds` stays null.
            this.fovList = new FieldList();

            if (this.serializedRTree != null)
            {
                using(MemoryStream stream = new MemoryStream(this.serializedRTree))
                {
                    using (BinaryReader bReader = new BinaryReader(stream))
                    {
                        this.tree = new DravoNia.Mining.RTree.Objects.RTree();
                        this.tree.Deserialize(bReader, this.useNewSerializationFormat);
                    }
                }
                // The bytes are dropped once the tree has been rebuilt.
                this.serializedRTree = null;
            }
        }
        #endregion

        #region ITeachRecipe methods
        /// <summary>
        /// Feed a ml classifier into this recipe.
        /// </summary>
        /// <param name="classifier"></param>
        public void SetMLClassifier( Classifier classifier, string[] featuresUsed)
        {
            // A null classifier is ignored and leaves the recipe unchanged.
            if (classifier == null) return;

            this.mlClassifier = classifier;
            this.requiredFeatures = featuresUsed;
            // Goes through the Tree setter with null, which clears only the tree and keeps the
            // classifier and features just set.
            this.Tree = null;   // rtree converted to ml classifier. normally we would not be using this anyway
        }
        #endregion

        #region IRevertible Members
        /// <summary>
        /// Support Revert.
        /// </summary>
        public bool CanRevert
        {
            // Reports false whether or not a snapshot is held.
            get { return false; }
        }

        /// <summary>
        /// Snapshots a clone of the recipe passed in, which need not be this one; any other type is
        /// rejected with false.
        /// </summary>
        public bool TakeSnapshot(object data)
        {
            if (data is DecisionRecipe)
            {
                snapshot = ((DecisionRecipe)data).Clone() as DecisionRecipe;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the snapshot's state back into this recipe. `isUpdatable` and `isWizardRecipe`
        /// take the snapshot's IsUpdateable and WizardCreatedRecipe values, which already include
        /// the license check. The tree is shared by reference with the snapshot, and the field list
        /// is rebuilt through SetFovList. Any exception returns false.
        /// </summary>
        public bool RestoreSnapshot()
        {
            try
            {
                if (this.snapshot != null)
                {
                    this.name = this.snapshot.Name;
                    this.MakeLabeledMask = this.snapshot.MakeLabeledMask;
                    this.DeleteObjects = this.snapshot.DeleteObjects;
                    this.MakeSubsets = this.snapshot.MakeSubsets;
                    this.MakeLocationMap = this.snapshot.MakeLocationMap;
                    this.TargetType = this.snapshot.TargetType;
                    this.learnedImageSavePaths = snapshot.learnedImageSavePaths;
                    this.template = this.snapshot.Template;
                    this.tree = this.snapshot.Tree;
                    this.SetFovList(this.snapshot.fovList);
                    this.annotation = this.snapshot.CustomAnnotation;
                    this.learningSet = this.snapshot.LearningSet;
                    this.isUpdatable = this.snapshot.IsUpdateable;
                    this.isWizardRecipe = this.snapshot.WizardCreatedRecipe;
                    // Clearing the snapshot makes a restore one-shot.
                    this.snapshot = null;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Clone the recipe
        /// </summary>
        /// <returns>identical recipe</returns>
        public object Clone()
        {
            // Builds a new recipe field by field; the template and tree are cloned, the ML
            // classifier is shared.
            DecisionRecipe recipe = new DecisionRecipe();
            recipe.name = this.Name;
            recipe.MakeLabeledMask = this.MakeLabeledMask;
            recipe.DeleteObjects = this.DeleteObjects;
            recipe.MakeSubsets = this.MakeSubsets;
            recipe.MakeLocationMap = this.MakeLocationMap;
            recipe.TargetType = this.TargetType;
            recipe.isUpdatable = this.isUpdatable;
            recipe.isWizardRecipe = this.isWizardRecipe;
            recipe.applicationName = this.applicationName;
            // The path list is always new; null or empty entries are dropped.
            recipe.learnedImageSavePaths = new ArrayList();

            if (learnedImageSavePaths != null)
            {
                foreach (string savePath in learnedImageSavePaths)
                {
                    if (!string.IsNullOrEmpty(savePath))
                    {
                        recipe.learnedImageSavePaths.Add(savePath);
                    }
                }
            }

            recipe.template = this.Template == null ? null : (LabelTemplate)this.Template.Clone();
            recipe.tree = this.Tree == null ? null : (DravoNia.Mining.RTree.Objects.RTree)this.Tree.Clone();

            if (this.MLClassifier != null)
            {
                // Shares the same classifier and feature array. SetMLClassifier also sets the
                // clone's tree to null, so a clone with an ML classifier never carries a tree.
                recipe.SetMLClassifier( this.MLClassifier, this.RequiredFeatures); 
            }

            // FovList never returns null, so the clone always gets its own list, empty when the
            // source has none.
            recipe.fovList = (this.FovList == null) ? null : new FieldList(this.FovList);

            recipe.annotation = this.CustomAnnotation;
            if (null != this.learningSet)
            {
                recipe.learningSet = new FieldList(this.learningSet.Fields);
            }

            return recipe;
        }
        #endregion

        #region updatable recipes routine
        /// <summary>
        /// True only when the recipe was marked updatable and WizardCreatedRecipe is true, which
        /// also requires the license check.
        /// </summary>
        public bool IsUpdateable
        {
            get
            {
                // if license mismatch the recipe will fail to work. so disable this param and hide this UI component
                return this.isUpdatable && this.WizardCreatedRecipe;
            }
            set
            {
                this.isUpdatable = value;
            }
        }

        public bool WizardCreatedRecipe
        {
            get
            {
                // Needs both the Decision license feature and the wizard flag; without the license
                // this is false whatever was assigned.
                return SVLicenseControl.Instance.Check(SVLicenseControl.DecisionFeature) && this.isWizardRecipe;
            }
            set
            {
                this.isWizardRecipe = value;
            }
        }

        /// <summary>
        /// Created on first read, so callers never get null.
        /// </summary>
        public FieldList LearningSet
        {
            get
            {
                if (this.learningSet == null)
                {
                    this.learningSet = new FieldList();
                }

                return this.learningSet;
            }
            set
            {
                this.learningSet = value;
            }
        }

        #endregion

        #region IUpdatableRecipe Interface
        /// <summary>
        /// Always false; assignments are ignored.
        /// </summary>
        public bool UpdateFromScratch
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Does nothing; this recipe keeps no data that needs clearing.
        /// </summary>
        public void ClearDataIfRequired()
        {
        }
        #endregion


    }
}
