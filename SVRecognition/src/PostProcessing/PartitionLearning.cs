/*
 * Registers the module that owns PartitionRecipe objects. It tells the object manager which recipe
 * type it handles, passes view creation to SVPartition and whole-recipe application to
 * SVRecognition, and builds default recipes that hold one channel with one sub-recipe. ApplyRecipe
 * does the work itself: for each field it runs a soft-fitting partition plane by plane over the
 * chosen Z/T range. The refined mask is written back into the input mask, and when possible a
 * confidence image is written into a channel of the field. The constructor publishes itself as
 * Instance and subscribes to the core module's new-data-group event. LoadByOwner turns .sfr files
 * into a NewPartitionRecipe that wraps a soft-fitting recipe.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using static ValbeVio.MainGUI.ApplicationStateModel;
using ValbeVio.LicenseControl;
using ValbeVio.RalnoTec;

using ValbeVio.SVRecognition.SoftFitting;
using ValbeVio.SVRecognition.SoftMatching;
using ValbeVio.SVRecognition.Recipes;
using ValbeVio.SVRecognition.Partition;

using FENDEVO;
using SoftMatching_m;

using DravoNia.Imaging;
using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Recipe;

using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVRecognition.PostProcessing
{
    [Module("Partition-Learning", TopLevel = false)]
    public class PartitionLearning : SVModule
    {
        /// <summary>
        /// Every constructor call overwrites this, so Instance returns the most recently built
        /// PartitionLearning, or null before any is built.
        /// </summary>
        protected static PartitionLearning instance = null;
        /// <summary>
        /// Key into MainForm's RecipeIconsList. RegisterTypes uses it, and TreeViewIconsName
        /// returns it.
        /// </summary>
        protected string treeViewIconsName = "Blue";
        /// <summary>
        /// The constructor sets this up with a 0 to 10000 range and a default window of 500 to
        /// 2000. The SizeBar setter ignores null, so it never replaces the bar with null.
        /// </summary>
        protected ComboRangeBar objSizeBar;
        protected float weightFactor = 1.0f;
        /// <summary>
        /// Set by setWorkingRegion from a RoiDrawing. It stays Rectangle.Empty until a non-null ROI
        /// is given.
        /// </summary>
        protected Rectangle workingRegion = Rectangle.Empty;
        
        internal static LogMessenger Msg = new LogMessenger("PartitionLearning");
        /// <summary>
        /// Tag keys for ImagingUtility's per channel/mask tag store and for image Tags.
        /// PostProcessingOutputTag marks the cached output image and PostProcessingConfTag marks
        /// the confidence image.
        /// </summary>
        public static readonly string PostProcessingTag = "PartitionLearning";
        public static readonly string PostProcessingInputTag = "PartitionLearningInput";
        public static readonly string PostProcessingOutputTag = "PartitionLearningOutput";
        public static readonly string PostProcessingConfTag = "PartitionLearningConfImg";
        /// <summary>
        /// Key in an image's Tags whose value is the sub-recipe that created that confidence
        /// channel. applySoftFittingPartition compares it by reference to decide whether the
        /// channel can be reused.
        /// </summary>
        public static readonly string PartitionDerivedSource = "PartitionDerivedSource~";

        public PartitionLearning()
        {
            instance = this;

            objSizeBar = new ComboRangeBar();
            objSizeBar.Name = "objSizeBar";
            objSizeBar.Minimum = 0;
            objSizeBar.Maximum = 10000;
            objSizeBar.LowerValue = 500;
            objSizeBar.UpperValue = 2000;
            objSizeBar.Size = new Size(320, 40);

            CoreModule.Instance.NewDataGroup += // to evaluate here since it is global
                new CancelEventHandler(Instance_NewDataGroup);
        }

        /// <summary>
        /// The one and only PartitionLearning object.
        /// </summary>
        public static PartitionLearning Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Override this property for the name of the icon to show in TreeView.
        /// </summary>
        public override string TreeViewIconsName
        {
            get
            {
                return treeViewIconsName;
            }
        }

        /// <summary>
        /// The size bar.
        /// </summary>
        public ComboRangeBar SizeBar
        {
            get
            {
                return objSizeBar;
            }
            set
            {
                // Null is ignored and the previous bar is kept.
                if (value == null) return;
                objSizeBar = value;
            }
        }

        /// <summary>
        /// The weight factor for color channel
        /// </summary>
        public float WeightFactor { get { return weightFactor; } set { weightFactor = value; } }

        /// <summary>
        /// Register object types and corresponding views and handlers.
        /// </summary>
        protected override void RegisterTypes()
        {
            // Reads MainForm.Instance's icon list and recipe tree view, so MainForm.Instance must
            // already exist when the registration runs.
            ObjectManager.Instance.Register(typeof(PartitionRecipe), this,
                null, MainForm.Instance.RecipeIconsList.Images[treeViewIconsName],
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView);
        }

        /// <summary>
        /// Returns a view for the model if the model is of the registered type.
        /// Override this method to provide custom actions.
        /// </summary>
        /// <param name="m">The model to get view for.</param>
        /// <returns>The view for the model.</returns>
        public override IView GetObjectView(IModel m, Type viewType)
        {
            // Views for PartitionRecipe come from SVPartition rather than this module. Every other
            // model falls through to the base lookup.
            if (m is PartitionRecipe)
            {
                return SVPartition.Instance.GetObjectView(m, viewType);
            }

            return base.GetObjectView(m, viewType);
        }

        public override bool IsBuildable(Type type)
        {
            // Without the segmentation license feature nothing is buildable here, not even types
            // the base class would allow.
            if (!SVLicenseControl.Instance.Check(SVLicenseControl.SegmentationFeature))
            {
                return false;
            }

            if (type == typeof(PartitionRecipe))
            {
                return true;
            }

            return base.IsBuildable(type);
        }

        /// <summary>
        /// Override this method to create objects that are buildable.
        /// </summary>
        /// <param name="type">The type of model to create.</param>
        /// <returns>The object to create.</returns>
        public override IModel BuildDefault(Type type)
        {
            if (type == typeof(PartitionRecipe))
            {
                PartitionRecipe recipe = new PartitionRecipe();
                // The number is one more than the current count of PartitionRecipe objects. For
                // example, with 2 registered the new recipe is named "Partition Procedure 3".
                int worksheetCount = ObjectManager.Instance.GetObjectCount(typeof(PartitionRecipe));
                recipe.Name = string.Format("Partition Procedure {0}", worksheetCount + 1);

                // Every default recipe starts with one recognition channel at index 0 that holds a
                // single sub-recipe.
                RecognitionChannelSubRecipe subRecipe = new RecognitionChannelSubRecipe();
                RecognitionChannelRecipe recognitionChannelCur = new RecognitionChannelRecipe();
                recognitionChannelCur.AddSubRecipe(subRecipe, true);
                recipe.AddChannelRecipe(recognitionChannelCur, 0);

                return recipe;
            }

            // Any other type yields null; base.BuildDefault is not consulted.
            return null;
        }

        public void setWorkingRegion(RoiDrawing roi)
        {
            // A null ROI leaves the previous working region unchanged.
            if (roi == null) return;
            workingRegion = roi.ROI;
        }

        public override void Apply(IRecipe model, Field[] inputs, bool asyncMode,
            IJobController jobController, CancelEventArgs cea)
        {
            // Only the type is checked here; the work is delegated to
            // SVRecognition.Instance.Apply. A null or non-PartitionRecipe model raises an
            // exception that names the type.
            PartitionRecipe recipe = model as PartitionRecipe;
            if (recipe == null)
            {
                throw new Exception(string.Format("Recipe type {0} not supported by {1}.",
                    (model != null) ? model.GetType().Name : "null", this.Name));
            }

            SVRecognition.Instance.Apply(recipe, inputs, asyncMode, jobController, cea);
        }

        public bool ApplyRecipe(Field[] fields, int channelIndex, int maskIndex, 
            SoftFittingRecipe recipe, ZTRange recipeTRange, IJobController jobController)
        {
            // One job covers all fields and advances once for each processed field. Null fields
            // are skipped without advancing. The first failing field stops the loop and returns
            // false, and fields before it stay modified. An empty array returns true.
            using (IJob job = jobController.StartJob("Soft-fit partition..."))
            {
                bool success = true;
                foreach (Field field in fields)
                { 
                    if (field != null)
                    {
                        if (!applySoftFittingPartition(field, channelIndex, maskIndex, recipe, recipeTRange))
                        {
                            success = false;
                            break;
                        }
                        
                        job.Advance();
                    }
                }
                return success;
            }
        }

        private void Instance_NewDataGroup(object sender, CancelEventArgs e)
        {
            // Only DataCancelEventArgs are handled; other event argument types are ignored.
            DataCancelEventArgs dcea = e as DataCancelEventArgs;
            if (dcea == null)
            {
                return;
            }

            // New image group added. Launch Partition Procedure.
            if (dcea.Data == typeof(PartitionRecipe))
            {
                WizardStringHack.Invoke("PartitionLearning");
                dcea.Cancel = true; // to unhook notification
            }
        }

        /// <summary>
        /// apply soft-fitting partition
        /// </summary>
        protected bool applySoftFittingPartition(Field field, int channelIndex, int maskIndex, 
            SoftFittingRecipe recipe, ZTRange recipeTRange)
        {
            // Returns false on a null field or recipe, or when any image cannot be obtained. A
            // negative channelIndex means there is no single background channel: the field's
            // combined color rendering is converted to grayscale for each plane instead.
            if ((field == null) || (recipe == null)) return false;

            Image imageChannelBckgrnd = null;
            if (channelIndex >= 0)
            {
                imageChannelBckgrnd = ImagingUtility.GetChannel(field, channelIndex, false);
                if (imageChannelBckgrnd == null)
                {
                    Msg.Error("Failed to get background image.");
                    return false;
                }
            }
            // GetMask takes maskIndex by ref and may change it. The updated value keys every
            // output and confidence tag lookup below.
            Image imageOriginal = ImagingUtility.GetMask(field, channelIndex, ref maskIndex, false);
            if (imageOriginal == null)
            {
                Msg.Error("Failed to get input mask.");
                return false;
            }

            // get or create output image
            Image imageOutput = ImagingUtility.GetChannelMaskTagObject(field, channelIndex, maskIndex,
                 PostProcessingOutputTag) as Image;
            // The output image is cached under PostProcessingOutputTag for this channel/mask pair,
            // so it is created from the mask's layout only on the first run. In this method it is
            // only created and registered; the partition results go into imageOriginal.
            if (imageOutput == null)
            {
                FENDEVOManagedInterface.PrepOutput(imageOriginal, ref imageOutput);
                if (imageOutput == null)
                {
                    Msg.Error("Failed to get output image.");
                    return false;
                }
                ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex,
                     PostProcessingOutputTag, imageOutput, true);
            }

            // traverse Z/T volumes
            int zmin = 0, zmax = field.BaseDepth - 1, zincr = 1, tmin = 0, tmax = field.BaseSpan - 1, tincr = 1;
            // By default every Z and T plane of the field is visited. A finite range is clipped to
            // the field bounds and sets the stride. For example, a field of depth 10 with Z range
            // 2 to 20, step 3, visits z = 2, 5 and 8.
            if (recipeTRange != null)
            {
                if (!recipeTRange.Z.IsInfinite)
                {
                    zmin = Math.Max(zmin, recipeTRange.Z.Min);
                    zmax = Math.Min(zmax, recipeTRange.Z.Max);
                    zincr = recipeTRange.Z.Interval;
                }
                if (!recipeTRange.T.IsInfinite)
                {
                    tmin = Math.Max(tmin, recipeTRange.T.Min);
                    tmax = Math.Min(tmax, recipeTRange.T.Max);
                    tincr = recipeTRange.T.Interval;
                }
            }

            // input/output to execute recipe
            SVRowWiseImage svinputBckgrnd = null;
            SVRowWiseImage svoutput = null;
            // create confidence image within the field
            RecognitionChannelSubRecipe recipeSubParams = recipe.ParentRecipe as RecognitionChannelSubRecipe;
            Image imageOutputConfidence = null;
            // A confidence channel is only made when the recipe's parent is a
            // RecognitionChannelSubRecipe that asks for it. An existing channel at
            // ConfidenceImageChannel is reused only if its PartitionDerivedSource tag refers to
            // this same sub-recipe object; otherwise a new channel is added.
            if ((recipeSubParams != null) && recipeSubParams.SaveConfidenceImage)
            {
                imageOutputConfidence = ImagingUtility.GetChannel(field, recipeSubParams.ConfidenceImageChannel, false);
                if (imageOutputConfidence != null)
                {   // check if it belongs to current sub recipe, or not
                    if (!imageOutputConfidence.Tags.Contains(PartitionDerivedSource) ||
                        (imageOutputConfidence.Tags[PartitionDerivedSource] != recipeSubParams))
                    {
                        imageOutputConfidence = null;
                    }
                }
                if (imageOutputConfidence == null)
                {
                    ObjectManager.Instance.BeginObjectsRegistered();
                    imageOutputConfidence = ImagingUtility.AddChannel(field, recipeSubParams.ConfidenceImageChannel);
                    ObjectManager.Instance.EndObjectsRegistered(false);
                    if (imageOutputConfidence == null)
                    {
                        Msg.Error("Failed to get confidence image channel.");
                        return false;
                    }
                    // The name follows the background channel, or "Combined" when channelIndex is
                    // negative. The tags let later runs recognise the channel as theirs.
                    imageOutputConfidence.Name = string.Format("{0}_Confidence",
                        ((imageChannelBckgrnd != null) ? imageChannelBckgrnd.Name : "Combined"));
                    imageOutputConfidence.Tags[PartitionDerivedSource] = recipeSubParams;
                    imageOutputConfidence.Tags["TaggedImage"] = PostProcessingConfTag;
                    ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex,
                        PostProcessingConfTag, imageOutputConfidence, true);
                }
            }
            // If no channel was made or reused, an image already tagged PostProcessingConfTag for
            // this channel/mask is looked up through SoftMatching.getTaggedImage.
            if (imageOutputConfidence == null)
            {
                imageOutputConfidence = SoftMatching.SoftMatching.getTaggedImage(field, channelIndex, maskIndex,
                    PostProcessingConfTag, true);
            }
            // svoutput receives the confidence values. It is only allocated when there is a
            // confidence image to copy them into; otherwise null is passed to the partition.
            if (imageOutputConfidence != null)
            {
                svoutput = new SVRowWiseImage(imageOutputConfidence.Width,
                    imageOutputConfidence.Height, imageOutputConfidence.Precision);
            }
            // The finally block disposes the current background wrapper and the confidence buffer,
            // even when the method returns false early.
            try
            {
                for (int z = zmin; z <= zmax; z += zincr)
                {
                    for (int t = tmin; t <= tmax; t += tincr)
                    {
                        // Planes whose background block is empty are skipped entirely. In combined
                        // mode there is no background channel, so every plane in range is
                        // processed.
                        if ((imageChannelBckgrnd != null) && imageChannelBckgrnd.IsEmptyBlock(z, t)) continue;
                        if (svinputBckgrnd != null) { svinputBckgrnd.Dispose(); svinputBckgrnd = null; }

                        if (channelIndex < 0)
                        {
                            // Combined mode renders the field at this z/t to a bitmap. A null
                            // rendering aborts the whole call.
                            using (Bitmap imageUnary = ValbeVio.MainGUI.Views.Imaging.ImageVis.ToBitmap(field, z, t,
                                OnMissing.ReturnNull))
                            {
                                if (imageUnary == null)
                                {
                                    Msg.Error("Error getting combined color image.");
                                    return false;
                                }

                                byte[] abTemp = ImageUtil.GetGrayscale(imageUnary, GrayscaleMethod.ITU);
                                // The grayscale buffer is assumed to match the field extent. A new
                                // background wrapper is created per plane, and the previous one
                                // is disposed before it.
                                svinputBckgrnd = new SVRowWiseImage(abTemp, (int)field.Extent.Width, (int)field.Extent.Height);
                            }
                        }
                        else
                        {
                            // Channel mode converts only this z/t plane of the background channel.
                            svinputBckgrnd = FENDEVOManagedInterface.ConvertToSVRowWiseImage(
                                imageChannelBckgrnd, z, t);
                        }
                        // The mask plane is the partition input, and through svoutputF it also
                        // receives the result.
                        using (SVRowWiseImage svOriginal = FENDEVOManagedInterface.ConvertToSVRowWiseImage(imageOriginal, z, t))
                        {
                            // svoutputC is a 16-bit buffer passed to the partition. It is disposed
                            // after each plane and never copied back.
                            using (SVRowWiseImage svoutputC = new SVRowWiseImage(imageOriginal.Width, imageOriginal.Height, 16))
                            {
                                using (SVRowWiseImage svoutputF = new SVRowWiseImage(imageOriginal.Width, imageOriginal.Height, imageOriginal.Precision))
                                {

                                    // A failed apply is logged, nothing is copied back, and the
                                    // method returns false.
                                    if (!InteractiveSegWrapper.ApplyPartition(svinputBckgrnd, svOriginal,
                                        recipe, svoutput, svoutputC, svoutputF))
                                    {
                                        Msg.Error("Failed to execute SF partition apply.");
                                        return false;
                                    }
                                    // Confidence values go to the same z/t plane of the confidence
                                    // image.
                                    if ((svoutput != null) && (imageOutputConfidence != null))
                                    {
                                        FENDEVOManagedInterface.ConvertFromSVRowWiseImage(svoutput,
                                            imageOutputConfidence, z, t);
                                    }
                                    // The refined mask overwrites the input mask plane in place.
                                    // Planes already written stay changed even if a later plane
                                    // fails.
                                    FENDEVOManagedInterface.ConvertFromSVRowWiseImage(svoutputF,
                                        imageOriginal, z, t);

                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (svinputBckgrnd != null) { svinputBckgrnd.Dispose(); }
                if (svoutput != null) { svoutput.Dispose(); }
            }
            // Reached only when every visited plane succeeded.
            return true;
        }

        /// load learning data
        public override IModel LoadByOwner(string path, IJobController controller, out bool trustMeDontBother)
        {
            // Only paths whose lowercased last extension is "sfr" are handled here. Every other
            // path goes to the base loader, which sets trustMeDontBother itself.
            trustMeDontBother = false;
            if (FileUtil.GetLastExtensionLower(path) != "sfr")
            {
                return base.LoadByOwner(path, controller, out trustMeDontBother);
            }

            // The file content loads into a new SoftFittingRecipe, which becomes the
            // SoftFittingRecipe of a new NewPartitionRecipe. The job controller is not used on
            // this path.
            NewPartitionRecipe recipeCur = new NewPartitionRecipe();
            SoftFittingRecipe recipeSF = new SoftFittingRecipe();
            recipeSF.LoadWrappedDataFromFile(path);
            recipeCur.SoftFittingRecipe = recipeSF;

            return recipeCur;
        }
    }
}
