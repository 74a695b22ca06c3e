using SVCell.TelmeRen;
using SVCell.TelmeRen.Models;
using SVCell.TelmeRen.WizardPages;
using ValbeVio.SVTracking.PluginTracking;
using Xunit;

namespace ValbeVio.Tests.TelmeRen
{
    /// <summary>The tracking wizard's model, which hands each page its parameters panel.</summary>
    public class TrackingModelTests
    {
        /// <summary>The plug-in options page asked for before the plug-in selections page gets the plug-in panel.</summary>
        [Fact]
        public void PluginOptionsPageGetsThePluginPanel()
        {
            var model = new TrackingModel(WizardMode.ApplicationWizardUpdate);
            Assert.IsType<PluginTrackingParamsPanel>(model.GetView(TrackingPage.PluginOptions));
        }
    }
}
