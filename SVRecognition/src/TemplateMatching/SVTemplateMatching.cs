/*
 * Teaches and applies template matching recipes and registers the recipe type with the
 * application's object manager. TeachTemplatematchingRecipe learns a pattern from the recipe
 * rectangle on its teaching image. ApplyRecipe runs the learned pattern on each Z/T slice of every
 * field's input channel, writes the result into a new mask image and adds that mask to the field.
 * The module keeps its last constructed instance in a static field. MatchObjectDataWrapper numbers
 * wrapped matches from a counter shared by all wrappers.
 */
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using DravoNia.Imaging;
using DravoNia.Recipe;
using DravoNia.Utility;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Image = DravoNia.Imaging.Image;
using Point = System.Drawing.Point;
using MessageBox = System.Windows.MessageBox;

namespace ValbeVio.SVRecognition.TemplateMatching {
    class MatchObjectDataWrapper {
        private NPSMatchObject wrapped;
        private int id;

        /// <summary>
        /// The first wrapper gets ID 1; after ResetNextId the next wrapper gets 0, then 1, and so
        /// on.
        /// </summary>
        private static int nextId = 1;
        private static int GenerateId() {
            return nextId++;
        }
        public static void ResetNextId() {
            nextId = 0;
        }
        public MatchObjectDataWrapper(NPSMatchObject toWrap) {
            this.id = GenerateId();
            NPSWrapperUtil.Copy_NPSMatchObject(toWrap, out this.wrapped);
        }
        public int ID
        {
            get { return this.id; }
        }

        public Point Center
        {
            get { return new Point(this.wrapped.x0, this.wrapped.y0); }
        }

        public float Rotation
        {
            get { return this.wrapped.rotation; }
            set { this.wrapped.rotation = value; }
        }

        public float Scale
        {
            get { return this.wrapped.scale; }
        }

        public float Score
        {
            get { return this.wrapped.score; }
            set { this.wrapped.score = value; }
        }
    }
    public class SVTemplateMatching : SVModule {
        internal static DravoNia.Utility.LogMessenger Msg = new DravoNia.Utility.LogMessenger("SVPartition");

        /// <summary>
        /// Static, so every caller of LearnedResults shares one stored value.
        /// </summary>
        private static byte[] learnedResults;
        protected static string treeViewIconsName = "Blue";

        /// <summary>
        /// Each constructor call overwrites this, so Instance returns the most recently constructed
        /// module, or null before any has been constructed.
        /// </summary>
        protected static SVTemplateMatching instance = null;

        public static bool TeachTemplatematchingRecipe(TemplateMatchingRecipe recipe, int channel = 0) {
            Image im = recipe.TeachingImage;
            Rectangle cr = recipe.GetRectangle();
            int[] startx = new int[2];
            int[] starty = new int[2];
            int[] endx = new int[2];
            int[] endy = new int[2];
            // Entry 0 holds the recipe rectangle; for a rectangle at (10, 20) of size 30 by 40 the
            // start is (10, 20) and the end is (40, 60). The second entries stay 0 except
            // startx[1], which is set to -1.
            startx[0] = cr.Left;
            endx[0] = cr.Right;
            starty[0] = cr.Top;
            endy[0] = cr.Bottom;
            startx[1] = -1;

            // convert the teaching image at its current z/t slice
            FENDEVO.SVImage svim = DravoNia.Imaging.FENDEVOManagedInterface.ConvertToSVImage(im, im.Z, im.T);

            // teach the basic pattern match data 
            return recipe.BasicPatternMatchData.learnBasicPatternMatch(svim, startx, starty, endx, endy, recipe.MinScale, recipe.MaxScale);
        }

        /// <summary>
        /// Uses index 0 for the input channel and for the output mask.
        /// </summary>
        public static void ApplyRecipe(TemplateMatchingRecipe recipe, Field[] fields, IJobController jobController) {
            ApplyRecipe(recipe, fields, 0, 0, 0, jobController);
        }

        /// <summary>
        /// A null recipe or a null fields array throws, naming the recipe first if both are null;
        /// an empty array returns at once.
        /// </summary>
        public static void ApplyRecipe(TemplateMatchingRecipe recipe, Field[] fields, int inputChannelIndex, int outputChannelIndex, int outputMaskIndex, IJobController jobController) {
            if (recipe == null || fields == null) {
                throw new ArgumentNullException(recipe == null ? "recipe" : "fields");
            }
            if (fields.Length == 0) {
                return;
            }




            // Starts true and is ANDed with each slice's result, so a single slice without a match
            // triggers the final message even if other slices matched.
            bool foundmatch = true;
            foreach (Field f in fields) {
                // first get the input and output image
                try {
                    Image im = (Image)f.Channels[inputChannelIndex];
                    if (im == null) {
                        continue;
                    }
                    // The mask image has the same size, depth, span and precision as the input and
                    // belongs to the same field.
                    Image om = new Image(f, im.Width, im.Height, im.Depth, im.Span, im.Precision);

                    // determine which slices we need to process
                    ZTRange range = recipe.Tags["Recipe Apply Range"] as ZTRange;
                    // Without a range tag every slice is processed, so an image with 3 Z planes
                    // and 5 time points runs 15 matches; with a tag, both bounds are inclusive.
                    int tMin = 0, tMax = im.TLen - 1, zMin = 0, zMax = im.ZLen - 1;
                    if (range != null) {
                        tMin = range.T.Min;
                        tMax = range.T.Max;
                        zMin = range.Z.Min;
                        zMax = range.Z.Max;
                    }

                    for (int z = zMin; z <= zMax; z++) {
                        for (int t = tMin; t <= tMax; t++) {
                            // Each slice gets its own converted input, a fresh output image of the
                            // same size and precision, and the matching mask slice; the using
                            // blocks dispose all three before the next slice.
                            using (FENDEVO.SVImage svim = DravoNia.Imaging.FENDEVOManagedInterface.ConvertToSVImage(im, z, t)) {
                                // setup output FENDEVO image
                                using (FENDEVO.SVImage svimOut = new FENDEVO.SVImage(svim.Size, svim.Precision)) {
                                    // Matching writes into the mask slice, which is then copied
                                    // back into om at the same z and t; the rotation limit passed
                                    // is the larger of |MinRotation| and MaxRotation, so -30 and
                                    // 20 give 30.
                                    using (FENDEVO.SVImage svimMask = DravoNia.Imaging.FENDEVOManagedInterface.ConvertToSVImage(om, z, t)) {
                                        // do template matching
                                        foundmatch &= recipe.BasicPatternMatchData.applyPatternMatch(svim, svimOut, svimMask, recipe.MinScore, recipe.MaxNumberOfResults, Math.Max(Math.Abs(recipe.MinRotation), recipe.MaxRotation), recipe.MinScale, recipe.MaxScale);

                                        // write out result
                                        DravoNia.Imaging.FENDEVOManagedInterface.ConvertFromSVImage(svimMask, om, z, t);
                                    }
                                }
                            }
                        }
                    }


                    // The mask is added only after every slice of the field has been processed.
                    DravoNia.Imaging.ImagingUtility.AddMask(f, om, outputMaskIndex);
                }
                catch (Exception e) {
                    // An error is shown for that field, its mask is not added, and the loop goes
                    // on with the next field.
                    MessageBox.Show("Unable to template match. Error: " + e.Message, "Error", MessageBoxButton.OK);
                }
            }

            // Shown once after all fields, not once per slice.
            if (!foundmatch) {
                 MessageBox.Show("No matches found in template matching");
            }
        }

        /// <summary>
        /// Right and Bottom become the far edges, so the rectangle (5, 5, 10, 10) becomes x0=5,
        /// x1=15, y0=5, y1=15.
        /// </summary>
        private static NPSRoi RectangleToRoi(Rectangle toConvert) {
            NPSRoi toReturn = new NPSRoi();
            toReturn.x0 = toConvert.Left;
            toReturn.x1 = toConvert.Right;
            toReturn.y0 = toConvert.Top;
            toReturn.y1 = toConvert.Bottom;
            return toReturn;
        }

        public static byte[] LearnedResults {
            get { return learnedResults; }
            set { learnedResults = value; }
        }

        #region Singleton Code
        public static SVTemplateMatching Instance
        {
            get { return instance; }
        }

        public SVTemplateMatching() {
            instance = this;
        }
        #endregion

        /// <summary>
        /// Registers TemplateMatchingRecipe with this module, the icons named by treeViewIconsName
        /// from both icon lists, and the recipes tree view.
        /// </summary>
        protected override void RegisterTypes() {
            ObjectManager.Instance.Register(typeof(TemplateMatchingRecipe), this, MainForm.Instance.FolderIconsList.Images[treeViewIconsName], MainForm.Instance.RecipeIconsList.Images[treeViewIconsName], MainForm.Instance.SVCellObjectExplorer.RecipesTreeView);
        }

        /// <summary>
        /// Only TemplateMatchingRecipe models are applied, through the overload that uses index 0;
        /// other model types are ignored.
        /// </summary>
        public override void Apply(IRecipe model, Field[] inputs, bool asyncMode, IJobController jobController, CancelEventArgs cea) {
            if (model is TemplateMatchingRecipe) {
                // if a template matching recipe is passed in, apply it
                TemplateMatchingRecipe recipe = model as TemplateMatchingRecipe;

                ApplyRecipe(recipe, inputs, jobController);
            }
        }

        public override bool CanGetObjectView(DravoNia.Modeling.IModel m, Type viewType) {

            // PartitionRecipe models are viewable only while Settings.IsSupportLicensed is true.
            if (m is TemplateMatchingRecipe || ((Settings.IsSupportLicensed) && m is ValbeVio.SVRecognition.PostProcessing.PartitionRecipe))
                return true;
            return false;
        }

        public override string TreeViewIconsName {
            get { return treeViewIconsName; }
        }

        public override bool IsBuildable(Type type) {
            if (type == typeof(TemplateMatchingRecipe))
                return true;
            else
                return base.IsBuildable(type);
        }

        /// <summary>
        /// The number is the current count plus one, so with two recipes registered the new one is
        /// named "Template Matching Procedure 3"; any other type returns null.
        /// </summary>
        public override DravoNia.Modeling.IModel BuildDefault(Type type) {
            if (type == typeof(TemplateMatchingRecipe)) {
                TemplateMatchingRecipe newTm = new TemplateMatchingRecipe();
                int numker = ObjectManager.Instance.GetObjectCount(typeof(TemplateMatchingRecipe)) + 1;
                newTm.Name = "Template Matching Procedure " + numker;
                return newTm;
            }
            else {
                return null;
            }
        }
    }
}
