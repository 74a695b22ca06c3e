/*
 * Covers recognition parts that run without a viewer. The cases are: an object size filter run as
 * an operator, recipe serialization through SerializationInfo, wizard channel padding, clone and
 * copy rules, and the wizards' teaching view models. Panel builds a view model without running its
 * constructor and sets only its recipe and teaching list by reflection, so those tests can use
 * only members that need nothing else.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using ValbeVio.SVRecognition;
using ValbeVio.SVRecognition.DataModels;
using ValbeVio.SVRecognition.PixelClassifier;
using ValbeVio.SVRecognition.PreProcessing;
using ValbeVio.SVRecognition.Recipes;
using ValbeVio.SVRecognition.SoftMatching;
using ValbeVio.SVRecognition.Spots;
using ValbeVio.SVRecognition.Wizards;
using ValbeVio.SVRecognition.Wizards.SoftMatching;
using ValbeVio.SVRecognition.TemplateMatching;
using Xunit;
using Image = DravoNia.Imaging.Image;
using SoftMatchingRegionType = ValbeVio.SVRecognition.DataModels.SoftMatchingRegionType;

namespace ValbeVio.Tests.SVRecognition
{
    /// <summary>SVRecognition's jobs on small images made here. Soft and template matching live in SVModule
    /// subclasses, which Mono cannot load (SVModule's virtual methods name WPF types), so they are not tested here.</summary>
    public class RecognitionTests
    {
        /// <summary>
        /// Height is pixels.Length / w; the field may be null.
        /// </summary>
        static Image Plane(Field field, int w, byte[] pixels)
        {
            var img = new Image(field, w, pixels.Length / w, 1, 1, 8);
            img.SetPixels(0, 0, pixels);
            return img;
        }

        [Fact]
        public void FilterObjectsBySizeOperatorDropsSmallObjects()
        {
            // a single pixel object and a 2 x 2 object
            Image mask = Plane(null, 4, new byte[] { 255, 0, 0, 0, 0, 0, 255, 255, 0, 0, 255, 255 });
            Image output = Plane(null, 4, new byte[12]);
            IOperator op = RemotingProxyOperator.ExtractOp(new Guid("13EECCFF-0E73-4012-B991-23E3037509BB"), typeof(SVRecognitionOps));
            // With 2 and 10 as the size arguments, the expected output drops the one-pixel object
            // and keeps the four-pixel one. The output is the last argument and is read back from
            // args[3].
            object[] args = { mask, 2, 10, output };
            using (var mm = new TransientModelManager(new TransientResourceManager()))
                mm.Invoke(op, args);
            output = (Image)args[3];
            output.ClearCachedSVImage();
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 255, 255, 0, 0, 255, 255 }, output.GetPixels(0, 0));
        }

        [Fact]
        public void MultiTypeRecipeRefusesUnknownSavedEntries()
        {
            var info = new SerializationInfo(typeof(MultiTypeSoftMatchingSegRecipe), new FormatterConverter());
            info.AddValue("algType", 1);
            info.AddValue("somethingElse", 3);
            // algType is a known entry, but the extra somethingElse entry makes SetObjectData
            // throw a plain Exception with that exact message.
            var ex = Assert.Throws<Exception>(() => new MultiTypeSoftMatchingSegRecipe().SetObjectData(info, new StreamingContext()));
            Assert.Equal("Unknown parameter serialized.", ex.Message);
        }

        [Fact]
        public void WizardRecipePaddingFindsTheWizardChannelByItsKey()
        {
            // a wizard recipe whose wizard channel was never chosen (-2) and one whose only channel has key 1
            var unset = new RecognitionRecipe { WizardCreatedRecipe = true };
            unset.AddChannelRecipe(new RecognitionChannelRecipe(), 0);
            unset[0].AddSubRecipe(new RecognitionChannelSubRecipe(), true);
            // The wizard channel is unset, so FixDerp must leave the single sub-recipe of channel
            // 0 as it is.
            unset.FixDerp();
            Assert.Single(unset[0].SubRecipes);

            var keyed = new RecognitionRecipe { WizardCreatedRecipe = true, WizardChannelIndex = 1, WizardMaskIndex = 2 };
            keyed.AddChannelRecipe(new RecognitionChannelRecipe(), 1);
            var sub = new RecognitionChannelSubRecipe();
            keyed[1].AddSubRecipe(sub, true);
            // The channel is stored under key 1, which matches WizardChannelIndex. FixDerp pads it
            // so that the existing sub-recipe ends up at index 2, equal to WizardMaskIndex, with
            // two new entries ahead of it.
            keyed.FixDerp();
            Assert.Equal(3, keyed[1].SubRecipes.Length);
            Assert.Same(sub, keyed[1].SubRecipes[2]);
        }

        [Fact]
        public void SpotsRecipeSaveKeepsParameterizedAndDropsRemovedImages()
        {
            var recipe = new SpotsSegRecipe { Parameterized = true };
            SoftMatchingLearnDataSample sample = recipe.AddLearnedImage(Plane(null, 2, new byte[4]), new System.Collections.ArrayList(),
                new System.Collections.ArrayList(), new System.Collections.ArrayList());
            // Once the only learned image is removed, it must also be gone from what GetObjectData
            // writes under learnedSamples.
            recipe.RemoveLearnedImage(sample.LearnedImage);
            Assert.Null(recipe.GetLearnedSampleData(sample.LearnedImage));

            var info = new SerializationInfo(typeof(SpotsSegRecipe), new FormatterConverter());
            recipe.GetObjectData(info, new StreamingContext());
            Assert.Empty((System.Collections.ArrayList)info.GetValue("learnedSamples", typeof(System.Collections.ArrayList)));
            // The deserializing constructor must restore Parameterized from the same info.
            Assert.True(new SpotsSegRecipe(info, new StreamingContext()).Parameterized);
        }

        [Fact]
        public void SoftFittingRecipeRelearningAnImageReplacesItsSample()
        {
            var recipe = new ValbeVio.SVRecognition.SoftFitting.SoftFittingRecipe();
            Image image = Plane(null, 2, new byte[4]);
            image.Name = "Field 1";
            recipe.AddLearnedImage(image, null, null, null);
            // Learning the same Image again must keep one learned image and map it to the sample
            // returned by the second call.
            SoftMatchingLearnDataSample second = recipe.AddLearnedImage(image, null, null, null);
            Assert.Single(recipe.LearnedImages);
            Assert.Same(second, recipe.GetLearnedSampleData((IModel)recipe.LearnedImages[0]));
        }

        [Fact]
        public void TemplateMatchingCopyKeepsTheAlgorithm()
        {
            var recipe = new TemplateMatchingRecipe();
            recipe.SetAlg(TemplateMatchingRecipe.algorithms.NoScale);
            Assert.Equal(TemplateMatchingRecipe.algorithms.NoScale, ((TemplateMatchingRecipe)recipe.Clone()).GetAlg());
        }

        [Fact]
        public void TemplateMatchingSaveKeepsTheAlgorithmAndLoadsOlderFiles()
        {
            var recipe = new TemplateMatchingRecipe();
            recipe.SetAlg(TemplateMatchingRecipe.algorithms.NoScale);
            var info = new SerializationInfo(typeof(TemplateMatchingRecipe), new FormatterConverter());
            recipe.GetObjectData(info, new StreamingContext());
            Assert.Equal(TemplateMatchingRecipe.algorithms.NoScale, new TemplateMatchingRecipe(info, new StreamingContext()).GetAlg());

            // a file saved before the algorithm was written loads with the default
            var old = new SerializationInfo(typeof(TemplateMatchingRecipe), new FormatterConverter());
            // Every entry except algorithm is copied with its recorded type, so the missing key is
            // the only difference. BestFit is the value the constructor falls back to.
            foreach (SerializationEntry entry in info)
                if (entry.Name != "algorithm")
                    old.AddValue(entry.Name, entry.Value, entry.ObjectType);
            Assert.Equal(TemplateMatchingRecipe.algorithms.BestFit, new TemplateMatchingRecipe(old, new StreamingContext()).GetAlg());
        }

        /// <summary>A teaching panel as its constructor leaves it, without the viewer (a WPF host) it needs.</summary>
        static T Panel<T, TSample>(object recipe) where T : IWizardActions
        {
            // GetUninitializedObject allocates without running any constructor, so every field
            // except the two set here stays null or zero.
            var panel = (T)FormatterServices.GetUninitializedObject(typeof(T));
            const System.Reflection.BindingFlags own = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // GetField returns null if the type declares no private field with that name, and
            // SetValue would then throw.
            typeof(T).GetField("recipe", own).SetValue(panel, recipe);
            typeof(T).GetField("teachingSets", own).SetValue(panel, new System.Collections.ObjectModel.ObservableCollection<TSample>());
            return panel;
        }

        [Fact]
        public void TeachingPanelsRemoveARemovedSampleFromTheRecipe()
        {
            var segmentation = new SegmentationRecipe();
            var soft = Panel<SoftMatchingPanelViewModel, SoftMatchingTeachingSampleViewModel>(segmentation);
            soft.AddTeachingIndex(new Field());
            soft.AddTeachingIndex(new Field());
            // Two samples are added and the first is removed. The recipe's Samples must then match
            // the remaining teaching sets' samples, in the same order.
            soft.RemoveTeachingIndex(0);
            Assert.Equal(soft.TeachingSets.Select(vm => vm.TeachingSample), segmentation.Samples);

            var classifier = new PixelClassifierRecipe();
            var pixel = Panel<PixelClassifierTeachingPanelViewModel, ValbeVio.SVRecognition.Wizards.PixelClassifier.PixelClassifierTeachingSampleViewModel>(classifier);
            pixel.AddTeachingIndex(new Field());
            // The pixel classifier panel must likewise empty its recipe's samples when its only
            // sample is removed.
            pixel.RemoveTeachingIndex(0);
            Assert.Empty(classifier.Samples);
        }

        [Fact]
        public void SoftMatchingRegionOfAWantTypeTheSampleLacksGetsItsSet()
        {
            var segmentation = new SegmentationRecipe();
            var soft = Panel<SoftMatchingPanelViewModel, SoftMatchingTeachingSampleViewModel>(segmentation);
            soft.AddTeachingIndex(new Field());
            // want type 1 was added while another sample was active, so this one has only the set of type 0
            soft.SelectedWantType = 1;
            var drawing = new ValbeVio.MainGUI.Utility.RegionDrawing(new[] { new PointF(0, 0), new PointF(4, 0), new PointF(4, 4) });
            // The private region handler runs as if a triangle had just been drawn. It must create
            // the missing type-1 set before adding the region to it.
            typeof(SoftMatchingPanelViewModel).GetMethod("lineRegionTool_RegionCreated", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(soft, new object[] { null, new ValbeVio.MainGUI.Utility.DrawingEventArgs(drawing) });
            Assert.Single(soft.TeachingSets[0].Sets[1].Regions);
            // The view model's sets and the recipe sample's sets must stay the same objects in the
            // same order.
            Assert.Equal(soft.TeachingSets[0].Sets.Select(vm => vm.RegionSet), segmentation.Samples[0].Sets);
        }

        [Fact]
        public void SoftMatchingDeletingADrawingNoRegionWrapsRemovesNothing()
        {
            var soft = Panel<SoftMatchingPanelViewModel, SoftMatchingTeachingSampleViewModel>(new SegmentationRecipe());
            soft.AddTeachingIndex(new Field());
            // This drawing was never added, so no region view model wraps it and the removal
            // reports false.
            Assert.False(soft.RemoveDrawingFromViewModel(new ValbeVio.MainGUI.Utility.RegionDrawing(new[] { new PointF(0, 0), new PointF(4, 0), new PointF(4, 4) })));
        }

        [Fact]
        public void RecipeCopyKeepsClassifierModeAndDropsStaleTraining()
        {
            var grey = new PixelClassifierRecipe { IsColor = false, OutputProbabilityImages = true };
            var copy = (PixelClassifierRecipe)grey.Clone();
            Assert.False(copy.IsColor);
            Assert.True(copy.OutputProbabilityImages);

            // reverting a trained recipe to an untrained one leaves it untrained
            var trained = new PixelClassifierRecipe { LearnedData = new PixelClassifierLearnedData() };
            // CopyFrom an untrained recipe must replace the learned data as well, so both trained
            // flags end up false.
            trained.CopyFrom(new PixelClassifierRecipe());
            Assert.False(trained.IsTrained);
            var segmentation = new SegmentationRecipe { LearnedData = new SoftMatchingLearnedData(1) };
            segmentation.CopyFrom(new SegmentationRecipe());
            Assert.False(segmentation.IsSoftMatchingTrained);
        }

        [Fact]
        public void ChannelRecipeCloneWithParentLinksOnlyTheCopy()
        {
            var oldParent = new RecognitionRecipe();
            var newParent = new RecognitionRecipe();
            var channel = new RecognitionChannelRecipe { ParentRecipe = oldParent };
            var sub = new RecognitionChannelSubRecipe();
            channel.AddSubRecipe(sub, true);

            // The copy points to newParent, and its copied sub-recipe points to the copy. The
            // original channel and its sub-recipe keep their old parents.
            var copy = (RecognitionChannelRecipe)channel.CloneWithParent(newParent);
            Assert.Same(newParent, copy.ParentRecipe);
            Assert.Same(copy, copy.SubRecipes[0].ParentRecipe);
            Assert.Same(oldParent, channel.ParentRecipe);
            Assert.Same(channel, sub.ParentRecipe);
        }

        [Fact]
        public void PostProcessingPanelKeepsTheSizeWhenTheBoxIsCleared()
        {
            var recipe = new ValbeVio.SVRecognition.PostProcessing.PostProcessingRecipe { SoftRefinementSizeThreshold = 300 };
            var panel = new ValbeVio.SVRecognition.Controls.PostProcessingParamsPanel { Recipe = recipe };
            // After the box is cleared and saved, the threshold must stay 300 rather than taking a
            // value from empty text.
            panel.Controls.Find("softRefineSizeTextBox", true)[0].Text = "";
            panel.SaveParamsToRecipe();
            Assert.Equal(300, recipe.SoftRefinementSizeThreshold);
        }

        [Fact]
        public void SubRecipeIsActiveWhenALaterPreProcessingStepIsActive()
        {
            var sub = new RecognitionChannelSubRecipe { ApplyThresholding = false };
            sub.PreProcessingRecipes = new List<ISubRecipe> { new PreProcessingRecipe(), new PreProcessingRecipe { DoBackgroundCorrection = true } };
            // Thresholding is off and the first pre-processing step does nothing. The second
            // step's background correction alone makes the sub-recipe active, so IsActive must
            // look past the first step.
            Assert.True(sub.IsActive);
        }
    }
}
