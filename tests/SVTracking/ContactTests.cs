using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using ValbeVio.SVTracking.MotilityTracking;
using Xunit;

namespace ValbeVio.Tests.SVTracking
{
    /// <summary>Contacts between the tracked cells of two channels, found from their labelled masks.</summary>
    public class ContactTests
    {
        static Image LabelledMask(Field field, int channel, Func<int, byte> label, params int[] trackXs)
        {
            var mask = new Image(field, 8, 2, 1, 1, 8) { ID = Guid.NewGuid() };
            mask.SetPixels(0, 0, Enumerable.Range(0, 16).Select(i => label(i % 8)).ToArray());
            field.AddMask(mask, channel);
            mask.Tags["Trajectories"] = trackXs.Select((x, i) => new Feature(field, null) { XY = new System.Drawing.Point(x, 0), Label = i + 1 }).ToList();
            return mask;
        }

        [Fact]
        public void EveryOverlapOfTwoTrackedCellsIsAContact()
        {
            var field = new Field { ID = Guid.NewGuid() };
            for (int c = 0; c < 3; c++) field.AddChannel(new Image(field, 8, 2, 1, 1, 8) { ID = Guid.NewGuid() });
            // Cells 1 and 2 of the first channel overlap cells 1 and 2 of the second at x 1-2 and x 5-6.
            LabelledMask(field, 0, x => (byte)(x <= 2 ? 1 : x >= 5 ? 2 : 0), 1, 6);
            LabelledMask(field, 1, x => (byte)(x >= 1 && x <= 3 ? 1 : x >= 4 && x <= 6 ? 2 : 0), 2, 5);
            LabelledMask(field, 2, x => 0);   // ContactFeature.SetContactColor reads three channels' masks

            List<ContactFeature> contacts = ContactUtil.createContactChannelFeatures(field, 0, 1, 0, 0, 0, 1, 0, 0);

            Assert.Equal(new[] { 1.0, 5.0 }, contacts.Select(f => Math.Floor(f.Points[0].Location.X)).OrderBy(x => x));
        }

        [Fact]
        public void AnLShapedOverlapWhoseBoxCornerIsBackgroundIsStillAContact()
        {
            var field = new Field { ID = Guid.NewGuid() };
            for (int c = 0; c < 3; c++) field.AddChannel(new Image(field, 8, 2, 1, 1, 8) { ID = Guid.NewGuid() });
            // The first cell is an L: x 3 on row 0 and x 1-3 on row 1, so its box corner (1, 0) is background.
            Image first = LabelledMask(field, 0, x => 0, 3);
            first.SetPixels(0, 0, Enumerable.Range(0, 16).Select(i => (byte)(i == 3 || (i >= 9 && i <= 11) ? 1 : 0)).ToArray());
            LabelledMask(field, 1, x => (byte)(x <= 4 ? 1 : 0), 2);
            LabelledMask(field, 2, x => 0);

            List<ContactFeature> contacts = ContactUtil.createContactChannelFeatures(field, 0, 1, 0, 0, 0, 1, 0, 0);

            Assert.Single(contacts);
        }

        [Fact]
        public void CellsThatFirstTouchInTheLastFrameAreAContact()
        {
            var field = new Field { ID = Guid.NewGuid() };
            for (int c = 0; c < 3; c++) field.AddChannel(new Image(field, 8, 2, 1, 2, 8) { ID = Guid.NewGuid() });
            // Frame 0: the first channel's cell at x 0-1, the second's at x 5-6; frame 1: x 0-3 and x 3-6.
            foreach (int c in new[] { 0, 1, 2 })
            {
                var mask = new Image(field, 8, 2, 1, 2, 8) { ID = Guid.NewGuid() };
                for (int t = 0; t < 2; t++)
                    mask.SetPixels(0, t, Enumerable.Range(0, 16).Select(i => (byte)(c == 0 ? (i % 8 <= 1 + 2 * t ? 1 : 0) : c == 1 ? (i % 8 >= 5 - 2 * t && i % 8 <= 6 ? 1 : 0) : 0)).ToArray());
                field.AddMask(mask, c);
                mask.Tags["Trajectories"] = new List<Feature> { new Feature(field, null) { XY = new System.Drawing.Point(c == 0 ? 0 : 6, 0), Label = 1 } };
            }

            // As MotilityTracking's cross-channel detection passes the field's last frame, BaseSpan - 1.
            List<ContactFeature> contacts = ContactUtil.createContactChannelFeatures(field, 0, 1, 0, 0, 0, 1, 0, 0);

            Assert.Equal(1, contacts.Single().T);
        }
    }
}
