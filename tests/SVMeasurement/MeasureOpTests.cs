/*
 * Checks the measurement operator lists and applies single operators to labelled objects. Every
 * internal operator has the Confocal category and no external one does, while some operators
 * appear in neither list. ApplyMeasureOps measures each labelled object on the channel and stores
 * the value under the channel, mask and operator name for the object's sample ID.
 * MeasureEachObject builds a one-frame field around a label image and pixel array, selects one
 * operator by name, and returns each object's stored value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using FENDEVO;
using ValbeVio.SVMeasurement.MeasurementOperations;
using ValbeVio.SVMeasurement.WizardRecipes;
using Xunit;

namespace ValbeVio.Tests.SVMeasurement
{
    /// <summary>
    /// The measurement operators a wizard measurement recipe offers, and one of them applied to the
    /// labelled objects of a frame as the recipe's object measurement applies it.
    /// </summary>
    public class MeasureOpTests
    {
        [Fact]
        public void ConfocalOperatorsAreInternalOthersExternalIgnoredLeftOut()
        {
            List<MeasureOp> internalOps = MeasureOpManager.GetMeasurementList();
            List<MeasureOp> externalOps = MeasureOpManager.GetExternalMeasurementList();

            Assert.All(internalOps, op => Assert.Equal("Confocal", op.BaseOp.Category));
            Assert.Contains(internalOps, op => op.Name == "Shape Factor");
            Assert.DoesNotContain(internalOps, op => op.Name == "Polar Local Max Radii");
            Assert.Contains(externalOps, op => op.Name == "Fourier Descriptors");
            Assert.DoesNotContain(externalOps, op => op.BaseOp.Category == "Confocal");
        }

        [Fact]
        public void SelectedOperatorIsAddedAsSeriesOfEachObject()
        {
            var field = new Field();
            var channel = new Image(field, 6, 3, 1, 1, 8) { Name = "C0", ID = Guid.NewGuid() };
            channel.SetPixels(0, 0, new byte[18]);
            field.AddChannel(channel);
            // Row 1 from x 0 to 4 carries label 1: a straight run of five pixels whose
            // centre-to-centre length is 4.
            var labels = new SVRowWiseImage(6, 3, 16);
            for (int x = 0; x < 5; x++)
                labels.SetPixel(x, 1, 1);
            var cell = new Feature { Label = 1 };

            var group = new MeasureOpGroup(MeasureOpManager.GetMeasurementList());
            group.MeasurementList.Single(op => op.Name == "LineLength").Selected = true;
            // The same label image is passed for both label arguments, and the count of 1 matches
            // the single feature.
            MeasureOpManager.ApplyMeasureOps(group, field, channel, labels, labels, "Mask", "C0", 1, new[] { cell }, 0, 0,
                new List<WizardDerivedMeasurement>(), new Hashtable());

            int id = DataManager.Instance.GetSampleID(cell);
            Assert.Equal(4.0, DataManager.Instance.GetValueAt("C0-Mask_LineLength", id, 0, 0), 3);
        }

        [Fact]
        public void MacroTextureValuesAreTakenByLabel()
        {
            // Label 1 is flat (energy 1); label 2 has columns of 255 and 0 (smallest energy 0.5, southward).
            var labels = new SVRowWiseImage(8, 4, 16);
            byte[] pixels = new byte[32];
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 8; x++) {
                    // Columns 0-2 get label 1, column 3 is background, and columns 4-7 get label
                    // 2. Inside label 2, even columns are 255 and odd ones 0, while label 1 stays
                    // flat at 0.
                    labels.SetPixel(x, y, x < 3 ? 1 : x > 3 ? 2 : 0);
                    pixels[y * 8 + x] = (byte)(x > 3 && x % 2 == 0 ? 255 : 0);
                }
            Assert.Equal(new[] { 1.0, 0.5 }, MeasureEachObject(MeasureOpManager.GetExternalMeasurementList(), "EnergyMinimum", labels, pixels, 2));
        }

        [Fact]
        public void RodLikeWidthAndLengthAreTakenByLabel()
        {
            // Label 1 is a line of 5 pixels, label 2 a 3x3 square.
            var labels = new SVRowWiseImage(8, 4, 16);
            for (int x = 0; x < 5; x++)
                labels.SetPixel(x, 0, 1);
            for (int y = 1; y < 4; y++)
                for (int x = 5; x < 8; x++)
                    labels.SetPixel(x, y, 2);
            // Label 1 is one pixel wide and label 2 three. The lengths below are compared after
            // rounding to three places.
            Assert.Equal(new[] { 1.0, 3.0 }, MeasureEachObject(MeasureOpManager.GetMeasurementList(), "Rod Like Width", labels, new byte[32], 2));
            Assert.Equal(new[] { 5.657, 3.266 }, MeasureEachObject(MeasureOpManager.GetMeasurementList(), "Rod Like Length", labels, new byte[32], 2).Select(v => Math.Round(v, 3)));
        }

        /// <summary>
        /// Applies the named operator to objects 1..count of the labels as the recipe's object measurement
        /// applies it; the value it gives each object.
        /// </summary>
        private static double[] MeasureEachObject(List<MeasureOp> ops, string name, SVRowWiseImage labels, byte[] pixels, int count)
        {
            var field = new Field();
            var channel = new Image(field, labels.Width, labels.Height, 1, 1, 8) { Name = "C0", ID = Guid.NewGuid() };
            channel.SetPixels(0, 0, pixels);
            field.AddChannel(channel);
            // Features get labels 1 to count, so the background label 0 gets no feature.
            Feature[] cells = Enumerable.Range(1, count).Select(label => new Feature { Label = label }).ToArray();
            var group = new MeasureOpGroup(ops);
            group.MeasurementList.Single(op => op.Name == name).Selected = true;
            MeasureOpManager.ApplyMeasureOps(group, field, channel, labels, labels, "Mask", "C0", count, cells, 0, 0,
                new List<WizardDerivedMeasurement>(), new Hashtable());
            // Each value is read for frame 0 from the series named C0-Mask_ plus the operator
            // name, under the sample ID of its feature.
            return cells.Select(cell => DataManager.Instance.GetValueAt("C0-Mask_" + name, DataManager.Instance.GetSampleID(cell), 0, 0)).ToArray();
        }
    }
}
