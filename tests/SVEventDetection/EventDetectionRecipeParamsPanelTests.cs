/*
 * Drives the event-detection parameter panel as a user would. A channel sub-procedure with a
 * criterion limit is bound to the panel, an action is offered and chosen in the combo box, and the
 * panel's button is clicked. Afterwards the sub-procedure must be ready, with that action as its
 * event procedure and no non-event procedure.
 */
using System.Linq;
using System.Windows.Forms;
using DravoNia.Recipe;
using ValbeVio.SVEventDetection.Controls;
using ValbeVio.SVEventDetection.Recipes;
using ValbeVio.Tests.MainGUI;
using Xunit;

namespace ValbeVio.Tests.SVEventDetection
{
    /// <summary>
    /// The parameter panel of the event-detection procedure window (EventDetectionRecipeFrame shows the active
    /// channel's sub-procedure in it).
    /// </summary>
    public class EventDetectionRecipeParamsPanelTests
    {
        [Fact]
        public void ProcedureChosenForEventsMakesTheSubProcedureReady()
        {
            MainWindow.Get();
            var procedure = new EventDetectionRecipe();
            var channel = new EventDetectionChannelRecipe();
            procedure.AddChannelRecipe(channel, 0);
            EventDetectionChannelSubRecipe sub = channel.GetSubRecipe(0, true);
            sub.MaxCriteria = 10;
            var action = new SubregionProcessingRecipe { Name = "Count cells" };
            var panel = new EventDetectionRecipeParamsPanel { Recipe = sub };
            Assert.False(sub.Ready);

            panel.ActionList = new IRecipe[] { action };
            panel.EventRecipeComboBox.SelectedItem = action;
            // Single() also requires the panel to hold exactly one button, so a second button
            // would fail the test here.
            panel.Controls.OfType<Button>().Single().PerformClick();

            Assert.True(sub.Ready);
            Assert.Equal("Count cells", sub.EventRecipe.RecipeName);
            Assert.Null(sub.NonEventRecipe);
        }
    }
}
