/*
 * Holds the state of the segmentation wizard step: a recognition recipe, the channel sub-recipe
 * picked from it, and image sets. Learning-image queries read the recipe's LearningSet first and
 * fall back to the segmentation recipe's learned images when that set is absent or empty, so
 * NumLearningImages and getReadonlyLearningSet draw on the same source. SegRecognitionRecipe must
 * be set before most members are read, since several dereference it without a null check.
 */
using System.Collections;
using System.Collections.Generic;
using DravoNia.Imaging;
using ValbeVio.SVRecognition.Recipes;
using System.Windows;
using ValbeVio.SVRecognition;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Event;
using ValbeVio.MainGUI.Utility;
using SVCell.CyriRex.Recipes;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Channel;

namespace SVCell.TelmeRen.Models
{
    public class SegmentationModel : SVCell.TelmeRen.WizardModel
    {
        /// <summary>
        /// Backing field for SegChannelRecipe, filled lazily by its getter or directly by its
        /// setter.
        /// </summary>
        private RecognitionChannelSubRecipe segChannelRecipe;

        public RecognitionRecipe SegRecognitionRecipe { get; set; }
        public IList TempMaskSet { get; set; }
        public RecognitionChannelSubRecipe SegChannelRecipe
        {
            get
            {
                // Selection runs once and is cached; while SegRecognitionRecipe is null nothing is
                // cached, so a later read retries.
                if (segChannelRecipe == null && SegRecognitionRecipe != null)
                    segChannelRecipe = SegmentationWizard.SelectRecipeToUpdate(SegRecognitionRecipe);
                return segChannelRecipe;
            }
            set { segChannelRecipe = value; }
        }
        public bool IsUpdatingFromScratch
        {
            // False when no channel recipe can be selected, instead of failing.
            get { return (SegChannelRecipe != null && SegChannelRecipe.UpdateFromScratch); }
        }
        public FieldList RecipeWizardImageSet { get; set; }
        public bool CreateNewMask { get; set; }
        public int NumLearningImages
        {
            get
            {
                // Example: a LearningSet with 3 fields gives 3 even if the segmentation recipe
                // holds 5 learned images.
                if (SegRecognitionRecipe.LearningSet != null && SegRecognitionRecipe.LearningSet.Fields != null && SegRecognitionRecipe.LearningSet.Fields.Count > 0)
                    return SegRecognitionRecipe.LearningSet.Fields.Count;
                else if (SegChannelRecipe != null && SegChannelRecipe.SegmentationRecipe != null)
                    return SegChannelRecipe.SegmentationRecipe.LearnedImages.Count;
                else
                    return 0;
            }
        }

        public bool Use3DSoftmatch
        {
            // Fixed at false; values assigned through the setter are discarded.
            get { return false; }
            set{}
        }

        public bool AccessFullUpdate
        {
            get { return Settings.IsSupportLicensed;}
        }

        public bool UpdateFromScratchOnce
        {
            get { return false;}
        }

        public bool ThresholdingOnly
        {
            // Requires SegChannelRecipe to be non-null; true when the channel has no segmentation
            // recipe.
            get { return SegChannelRecipe.SegmentationRecipe == null; }
        }

        public void SaveLearnedImage()
        {
        }

        public void GetLearnedImageSet()
        {
        }

        public void GetLearnedImageByFOV()
        {
        }

        /// <summary>
        /// Null input leaves the learning set untouched.
        /// </summary>
        public void UnsyncRecipe(FieldList original)
        {
            if (original == null) return;
            for (int i = 0; i < SegRecognitionRecipe.LearningSet.Fields.Count; i++)
            {
                original.Fields.ForEach(delegate(Field field) {
                    // Each learning-set field whose name matches a field in original is replaced
                    // by its own Clone().
                    if (field.Name == SegRecognitionRecipe.LearningSet.Fields[i].Name)
                        SegRecognitionRecipe.LearningSet.Fields[i] = SegRecognitionRecipe.LearningSet.Fields[i].Clone();
                });
            }
        }

        public FieldList getReadonlyLearningSet()
        {
            List<Field> fieldList = new List<Field>();
            // The first branch returns a new list holding the same Field objects as the
            // LearningSet.
            if (SegRecognitionRecipe.LearningSet != null && SegRecognitionRecipe.LearningSet.Fields != null && SegRecognitionRecipe.LearningSet.Fields.Count > 0)
            {
                foreach (Field f in SegRecognitionRecipe.LearningSet.Fields)
                {
                    fieldList.Add(f);
                }
                return new FieldList(fieldList);
            }
            else if (SegChannelRecipe != null && SegChannelRecipe.SegmentationRecipe != null)
            {
                Image[] images = (Image[])SegChannelRecipe.SegmentationRecipe.LearnedImages.ToArray(typeof(Image));
                foreach (Image image in images)
                {
                    // Each learned image is wrapped in a Field named after the image, and a clone
                    // of that field is stored.
                    Field field = new Field(image);
                    field.Name = image.Name;
                    fieldList.Add(field.Clone(true, true));
                }
                return new FieldList(fieldList);
            }
            // Null when neither source has images.
            return null;
        }
    }
}
