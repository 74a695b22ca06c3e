/*
 * Tests that a tracking state template survives two round trips: saved to an XML file and loaded
 * into a new template, and copied through its SerializedLabelsString. The file test uses a
 * uniquely named temporary file and deletes it in a finally block. The string test checks that a
 * label's transition state comes back as the same Resting instance that the loaded template holds.
 */
using System;
using System.Drawing;
using System.IO;
using DravoNia.Imaging;
using Xunit;

namespace ValbeVio.Tests.Imaging
{
    /// <summary>A tracking state template written to XML and read back as SVTracking.SaveByOwner and LoadByOwner do.</summary>
    public class StateTemplateTests
    {
        [Fact]
        public void SavedStateTemplateLoadsBackValid()
        {
            var template = new TrackingStateLabelTemplate("States");
            template.AddLabel(new TrackingStateLabel("Moving", Color.Red, 1, "moves"));
            template.AddLabel(new TrackingStateLabel("Resting", Color.Blue, 2, "rests"));
            string path = Path.Combine(Path.GetTempPath(), "states_" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                template.SaveTemplateAsXML(path);
                var loaded = new TrackingStateLabelTemplate();

                // Loading must report success and leave a valid template; GetLabelName(1) then
                // gives Resting, the second label added, although Resting's own number is 2.
                Assert.True(loaded.LoadTemplateFromXMLFile(path) && loaded.IsValidLabelTemplate);
                Assert.Equal("Resting", loaded.GetLabelName(1));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void StateTemplateSetFromItsXmlTextKeepsTheTransitionStates()
        {
            var template = new TrackingStateLabelTemplate("States");
            var moving = new TrackingStateLabel("Moving", Color.Red, 1, "moves");
            var resting = new TrackingStateLabel("Resting", Color.Blue, 2, "rests");
            moving.PossibleTransitionStates.Add(resting);
            template.AddLabel(moving);
            template.AddLabel(resting);

            // Setting SerializedLabelsString rebuilds every label, and Moving's transition to
            // Resting must resolve to the rebuilt Resting label.
            var loaded = new TrackingStateLabelTemplate { SerializedLabelsString = template.SerializedLabelsString };

            var back = Assert.Single(((TrackingStateLabel)loaded.GetLabelByName("Moving")).PossibleTransitionStates);
            Assert.Same(loaded.GetLabelByName("Resting"), back);
        }
    }
}
