/*
 * Groups the parts of a docked wizard: a recognition frame, a wizard panel, a recipe, a completion
 * callback, input fields and a view model. It also switches the main window's layout into and out
 * of wizard mode. Display stores the data explorer splitter state, the expandable panel size and
 * the active MDI child's window state in private fields, then locks the splitter open and shows
 * the frame maximized behind the wizard panel. Close reads the same fields back, so it relies on
 * Display having run first. Finished is called only when Close is not cancelled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Dragging;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVTracking.Recipes;
using SVCell.TelmeRen.ViewModels;
using SVCell.TelmeRen.WizardPages;
using DravoNia.Recipe;
using DravoNia.Modeling;
using Action = System.Action;
using SVCell.Controls;
using ValbeVio.SVMeasurement.MeasurementControls;
using ValbeVio.MainGUI.Views.Data;
using ValbeVio.MainGUI.Views.DataSource;
using ValbeVio.MainGUI.Views.ViewRecipe;
using ValbeVio.SVMeasurement.MeasurementControls.MeasurementOptionControls;
using DravoNia.Imaging;

namespace SVCell.TelmeRen.Controls
{
    public class DockedWizardComponents
    {
        public RecognitionFrame DockedFrame { get; set; }
        public Panel WizardPanel {get;set;}
        public IRecipeCollection Recipe { get; set; }
        public Action Finished { get; set; }
        public FieldList WizardInputFields { get; set; }
        public WizardDockViewModel ViewModel { get; set; }
        /// <summary>
        /// Computed again on each read from the view model, so ViewModel and its WizardViewModel
        /// must be set before this is used.
        /// </summary>
        public FieldList ResultingImage {get { return ViewModel.WizardViewModel.GetFinalImage(); }}
        /// <summary>
        /// These four fields are written by saveLayoutSettings and read back by
        /// restoreLayoutSettings.
        /// </summary>
        private Size originalExpandablePanelSize;
        private bool originalSplitterExpandable;
        private bool originalSplitterExpanded;
        private FormWindowState originalWindowState;

        public void Display()
        {
            saveLayoutSettings();
            // close expanded area since we are adding wizard, but it is being displayed in the dockframe
            MainForm.Instance.RightSidePanelWidth = 500;
            // The Geno configuration leaves image view mode as it is; other configurations turn it
            // off here, and Close turns it back on.
            if (GlobalInfo.ProductConfiguration != ProductConfig.Geno)
                MainForm.Instance.MainMenuVM.IsImageViewMode = false;
            
            // The frame is shown while minimized and then switched to maximized, so it ends up
            // maximized.
            DockedFrame.WindowState= FormWindowState.Minimized;
            DockedFrame.Show();
            DockedFrame.WindowState= FormWindowState.Maximized;
            WizardPanel.BringToFront();
            WizardPanel.Show();
            DockedFrame.ZoomToAll();
        }
        public void Close(bool cancelled)
        {
            if (GlobalInfo.ProductConfiguration != ProductConfig.Geno)
                MainForm.Instance.MainMenuVM.IsImageViewMode = true;
            DockedFrame.Close();
            WizardPanel.SendToBack();
            restoreLayoutSettings();
            // Finished is invoked without a null check, so a non-cancelled close needs it set.
            if (!cancelled)
                Finished();
        }

        private void restoreLayoutSettings()
        {
            // The `as` cast gives null if the splitter's expandable control is not a Panel, and
            // the next line would then throw.
            var pnl = MainForm.Instance.DataExplorerPanelSplitter.ExpandableControl as Panel;
            pnl.Size = new Size(originalExpandablePanelSize.Width,originalExpandablePanelSize.Height);
            MainForm.Instance.DataExplorerPanelSplitter.Expandable = originalSplitterExpandable;
            MainForm.Instance.DataExplorerPanelSplitter.Expanded = originalSplitterExpanded;
            // If no MDI child was active when the layout was saved, originalWindowState still
            // holds its default, Normal.
            if (MainForm.Instance.ActiveMdiChild != null)
                MainForm.Instance.ActiveMdiChild.WindowState = originalWindowState;

        }

        private void saveLayoutSettings()
        {
            var theform = MainForm.Instance;

            // Off the UI thread the save is posted to the tree view's thread and this call returns
            // at once, so Display goes on before the values are captured.
            if (theform.SVCellObjectExplorer.FovsSubsetsTreeView.InvokeRequired)
            {
                theform.SVCellObjectExplorer.FovsSubsetsTreeView.BeginInvoke(new Action(saveLayoutSettings));
                return;
            }
            var pnl = MainForm.Instance.DataExplorerPanelSplitter.ExpandableControl as Panel;
            originalExpandablePanelSize = new Size(pnl.Size.Width,pnl.Size.Height);
            originalSplitterExpandable = theform.DataExplorerPanelSplitter.Expandable;
            // Each original value is read before it is overwritten: Expandable is forced to false
            // and Expanded to true while the wizard is shown.
            theform.DataExplorerPanelSplitter.Expandable = false;
            originalSplitterExpanded = theform.DataExplorerPanelSplitter.Expanded;
            theform.DataExplorerPanelSplitter.Expanded = true;
            if (theform.ActiveMdiChild != null) 
                originalWindowState = theform.ActiveMdiChild.WindowState;
        }
    }
}
