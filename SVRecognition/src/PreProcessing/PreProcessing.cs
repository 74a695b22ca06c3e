/*
 * Applies pre-processing to fields for one channel/mask pair, passing images between steps as tag
 * objects stored on that pair. Each run reads the pair's input tag, or the channel itself when
 * there is none. It writes the result under the output tag, which GetModuleOutput reads back. The
 * PreProcessingRecipe overload corrects the background plane by plane on its own. The
 * NewPreProcessingRecipe overload hands each operation to the Instance of the ImageConditioning or
 * PatternEnhancement module, so those modules must already exist.
 */
using System;
using FENDEVO;
using ValbeVio.MainGUI.Modules;
using ValbeVio.SVRecognition.ImageConditioning;
using ValbeVio.SVRecognition.PatternEnhancement;
using DravoNia.Imaging;
using DravoNia.Utility;
using SoftMatching_m;

namespace ValbeVio.SVRecognition.PreProcessing
{
    /// <summary>
    /// Runs the pre-processing of a recognition sub-recipe on a channel/mask pair. The input is the
    /// image set by SetModuleInput, or the channel itself; the result is kept as the
    /// PreProcessingOutputTag object of that pair (see GetModuleOutput). A NewPreProcessingRecipe
    /// chains its operations, each reading the previous result through its input tag.
    /// </summary>
    [Module("Pre-Processing", TopLevel = false)]
    public class PreProcessing : SVModule
    {
        /// <summary>
        /// Set by whichever module was most recently made with registerAsInstance true, and null
        /// until one is made.
        /// </summary>
        protected static PreProcessing instance = null;
        internal static LogMessenger Msg = new LogMessenger("PreProcessing");
        public static readonly string PreProcessingInputTag = "PreProcessingInput";
        public static readonly string PreProcessingOutputTag = "PreProcessingOutput";
        public static readonly string PreProcessingDerivedSource = "PreProcessingDerivedSource~";

        public PreProcessing() : this(true)
        {
        }

        /// <summary>
        /// A module made with registerAsInstance false does not replace the static Instance.
        /// </summary>
        public PreProcessing(bool registerAsInstance)
        {
            if (registerAsInstance)
            {
                instance = this;
            }
        }

        public static PreProcessing Instance
        {
            get { return instance; }
        }

        public static void SetModuleInput(Field field, int channelIndex, int maskIndex, Image input)
        {
            ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, PreProcessingInputTag, input, true);
        }

        public static Image GetModuleOutput(Field field, int channelIndex, int maskIndex)
        {
            return ImagingUtility.GetChannelMaskTagObject(field, channelIndex, maskIndex, PreProcessingOutputTag) as Image;
        }

        static Image getInput(Field field, int channelIndex, int maskIndex)
        {
            // Without a stored input, the channel image itself is used.
            return ImagingUtility.GetChannelMaskTagObject(field, channelIndex, maskIndex, PreProcessingInputTag) as Image
                ?? ImagingUtility.GetChannel(field, channelIndex, false);
        }

        /// <summary>
        /// Background correction of every plane in the range (clamped to the field) with the
        /// recipe's filter size.
        /// </summary>
        public bool ApplyRecipe(Field[] fields, int channelIndex, int maskIndex, PreProcessingRecipe recipe, ZTRange recipeTRange, IJobController controller)
        {
            // The job counts one step per field, but a skipped null field does not advance it.
            using (IJob job = controller.StartJob(fields.Length, "Pre-processing..."))
            {
                foreach (Field field in fields)
                {
                    if (field == null)
                        continue;
                    Image input = getInput(field, channelIndex, maskIndex);
                    if (input == null)
                    {
                        Msg.Error("Failed to get pre-processing input image.");
                        // A missing input stops the whole call at once. Later fields stay
                        // unprocessed, while earlier ones are already written.
                        return false;
                    }
                    Image output = null;
                    FENDEVOManagedInterface.PrepOutput(input, ref output);
                    // The output is tagged with the recipe that produced it.
                    output.Tags[PreProcessingDerivedSource] = recipe;
                    // With no range given, the input's whole extent is used; otherwise only the
                    // overlap of the range and the input is processed.
                    ZTRange range = input.GetIntersection(recipeTRange ?? ZTRange.Infinite);
                    // An interval of 0 is treated as 1 so that the loop still advances. For z from
                    // 0 to 4 with interval 2, planes 0, 2 and 4 are processed.
                    for (int z = range.Z.Min; z <= range.Z.Max; z += Math.Max(1, range.Z.Interval))
                    {
                        for (int t = range.T.Min; t <= range.T.Max; t += Math.Max(1, range.T.Interval))
                        {
                            // Empty blocks are skipped and left as PrepOutput made them in the
                            // output.
                            if (input.IsEmptyBlock(z, t))
                                continue;
                            // Each plane is copied into a row-wise image for the background
                            // correction, then written back to the same z and t of the output.
                            // Both buffers are disposed after each plane.
                            using (SVRowWiseImage source = FENDEVOManagedInterface.ConvertToSVRowWiseImage(input, z, t))
                            using (SVRowWiseImage dest = new SVRowWiseImage(output.Width, output.Height, output.Precision))
                            {
                                InteractiveSegWrapper.ApplyBackgroundCorrection(source, recipe.BCFilterSize, dest);
                                FENDEVOManagedInterface.ConvertFromSVRowWiseImage(dest, output, z, t);
                            }
                        }
                    }
                    ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, PreProcessingOutputTag, output, true);
                    job.Advance();
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the operations in order; a channel duplication passes its input on unchanged.
        /// The first failing operation stops the run with false.
        /// </summary>
        public bool ApplyRecipe(Field[] fields, int channelIndex, int maskIndex, NewPreProcessingRecipe recipe, ZTRange recipeTRange, IJobController controller)
        {
            // No job is started here; the controller is passed on to each operation's module.
            foreach (Field field in fields)
            {
                if (field == null)
                    continue;
                Image current = getInput(field, channelIndex, maskIndex);
                foreach (IPreProcessingOpRecipe op in recipe.OpsList)
                {
                    // Storing current under the operation's input tag is how its module finds its
                    // input. The first operation reads the pair's input, and each later one reads
                    // the previous result.
                    ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, op.InputTag, current, true);
                    bool ok = true;
                    if (op is ImageConditioningRecipe)
                        ok = ImageConditioning.ImageConditioning.Instance.ApplyRecipe(new Field[] { field }, channelIndex, maskIndex, (ImageConditioningRecipe)op, recipeTRange, controller);
                    else if (op is PatternEnhancementRecipe)
                        ok = PatternEnhancement.PatternEnhancement.Instance.ApplyRecipe(new Field[] { field }, channelIndex, maskIndex, (PatternEnhancementRecipe)op, recipeTRange, controller);
                    else if (op is ChannelDuplicateRecipe)
                        ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, op.OutputTag, current, true);
                    // Only a failing module call sets ok to false. A duplication, or an operation
                    // of any other type, leaves it true.
                    if (!ok)
                    {
                        Msg.Error("Failed to apply pre-processing operation {0}.", op.OpString);
                        // Returns at the first failure. That field's PreProcessingOutputTag is not
                        // updated, and the remaining fields are not run.
                        return false;
                    }
                    // When the operation left no image under its output tag, the previous image
                    // carries on. For a duplication the output tag holds current itself.
                    current = ImagingUtility.GetChannelMaskTagObject(field, channelIndex, maskIndex, op.OutputTag) as Image ?? current;
                }
                // With an empty OpsList, the stored result is simply the input.
                ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, PreProcessingOutputTag, current, true);
            }
            return true;
        }
    }
}
