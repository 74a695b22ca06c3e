/*
 * Enumerates tracking wizard pages, grouped as options and selections pairs per workflow, with the
 * 3D fluorescent and plugin pairs placed after Finish.
 */
using System.Drawing.Imaging;
using System.Windows.Forms;

using ValbeVio.SVRecognition.Recipes;
using ValbeVio.SVTracking.Recipes;

namespace SVCell.TelmeRen.WizardPages
{
    public enum TrackingPage
    {
        Welcome,
        ChooseType,

        SoftTrackingOptions,
        SoftTrackingSelections,

        MotilityOptions,
        MotilitySelections,

        RecipeOptions,
        Finish,

        Motility3DFluorescentOptions,
        Motility3DFluorescentSelections,

        PluginOptions,
        PluginSelections,
    }
}
