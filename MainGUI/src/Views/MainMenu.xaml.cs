/*
 * Code-behind for the WPF main menu control, which turns menu commands into calls on the
 * CoreModule and MainForm singletons and on action delegates that the host assigns after
 * construction. The Undo and Redo captions live in dependency properties and are rebuilt whenever
 * the shared action controller raises HistoriesChanged. Each time the File menu opens, the export
 * range view model is rebuilt from the first selected field, and the export items read it through
 * ExportApplyRange. Most CanExecute handlers enable commands only when the view model's active
 * child is a RecognitionFrame. A host can forward key presses to HandleWinformKeyPress, which
 * matches them against this control's command bindings.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Configuration;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;

using DravoNia.Imaging;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Utility.Job;

using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using Forms = System.Windows.Forms;
using DravoNia.Mining;
using DravoNia.Mining.Data;
using System.Windows.Media;
using ValbeVio.MainGUI.Configuration.Options;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Views
{


    public partial class MainMenu : UserControl
    {
        #region Action Dependency Properties
        /// <summary>
        /// The default caption is used until the first HistoriesChanged event; the leading
        /// underscore makes U the menu access key.
        /// </summary>
        public static readonly DependencyProperty UndoActionProperty =
            DependencyProperty.Register("UndoAction", typeof(string), typeof(MainMenu),
            new UIPropertyMetadata("_Undo"));

        public static readonly DependencyProperty RedoActionProperty =
            DependencyProperty.Register("RedoAction", typeof(string), typeof(MainMenu),
            new UIPropertyMetadata("_Redo"));
        /// <summary>
        /// The setter is private, and only the HistoriesChanged handler writes it, so the caption
        /// always reflects the controller's last action.
        /// </summary>
        public string UndoAction
        {
            get { return (string)GetValue(UndoActionProperty); }
            private set { SetValue(UndoActionProperty, value); }
        }
        public string RedoAction
        {
            get { return (string)GetValue(RedoActionProperty); }
            private set { SetValue(RedoActionProperty, value); }
        }

        #endregion
        /// <summary>
        /// Built as a one-point range in the constructor, then replaced in updateRangeDropown each
        /// time the File menu opens with at least one field selected.
        /// </summary>
        private ZTRangeViewModel exportRange;

        public CoreModule Core
        {
            get { return CoreModule.Instance; }
        }

        public MainForm Main
        {
            get { return MainForm.Instance; }
        }

        public RecognitionFrame Frame
        {
            get { return Main.ActiveRecognitionFrame; }
        }

        /// <summary>
        /// When Apply To All is checked, the whole ZTRange.Infinite is exported; otherwise the
        /// user's current range is exported. IsChecked is a nullable bool, and reading Value throws
        /// if it is null.
        /// </summary>
        public ZTRange ExportApplyRange
        {
            get
            {
                if (RangeView.chkApplyToAll.IsChecked.Value)
                {
                    return ZTRange.Infinite;
                }
                else
                {
                    return exportRange.Model;
                }
            }
        }

        /// <summary>
        /// Uses an as-cast, so this returns null when DataContext is not a MainMenuViewModel; the
        /// handlers below dereference it without a check.
        /// </summary>
        public MainMenuViewModel ViewModel
        {
            get
            {
                return DataContext as MainMenuViewModel;
            }
            set
            {
                DataContext = value;
            }
        }

        #region Core Model Action Handlers
        /// <summary>
        /// These delegates are assigned from outside; a handler that invokes one that was never
        /// assigned throws NullReferenceException.
        /// </summary>
        public Action ImportTrackMeasurements { get; set; }
        public Action ImportMeasurements { get; set; }
        public Action Import { get; set; }
        public SaveTrackMeasurements SaveTracks { get; set; }
        public Action<bool, ZTRange> Export { get; set; }
        public Action LaunchWizards { get; set; }
        public Action CreateFunction { get; set; }
        public Action LaunchRecipeManager { get; set; }
        public Action LaunchCropTool { get; set; }
        public Action LaunchProjectionTool { get; set; }
        /// <summary>
        /// Shared by all instances; the Close All handler uses it to log failures from individual
        /// windows.
        /// </summary>
        static readonly LogMessenger Msg = new LogMessenger("Main Menu");
        #endregion
        public MainMenu()
        {
            InitializeComponent();
            // Removing the handler before adding it keeps at most one subscription of this
            // instance's handler on the controller's event.
            UndoRedoController.HistoriesChanged -= UndoRedoController_HistoriesChanged;
            UndoRedoController.HistoriesChanged += UndoRedoController_HistoriesChanged;
            exportRange = new ZTRangeViewModel(new ZTRange(1,1,1,1,1,1), 1, 1);
            // RangeView keeps this ApplyRangeViewModel for its lifetime; later refreshes swap only
            // its Range, not the whole view model.
            RangeView.ViewModel = new ApplyRangeViewModel(exportRange);
        }

        /// <summary>
        /// Handler for when the undo/redo histories change
        /// </summary>
        /// <param name="sender">sending control</param>
        /// <param name="e">argument list</param>
        private void UndoRedoController_HistoriesChanged(object sender, EventArgs e)
        {
            // For a last action named "Threshold" the caption becomes "_Undo Threshold". With no
            // action it becomes "_Undo " with a trailing space.
            SVAction lastAction = UndoRedoController.GetLastAction();
            SVAction nextAction = UndoRedoController.GetNextRedoAction();
            UndoAction = string.Format("_Undo {0}", lastAction != null ? lastAction.Name : string.Empty);
            RedoAction = string.Format("_Redo {0}", nextAction != null ? nextAction.Name : string.Empty);
        }

        /// <summary>
        /// Prepares the export menu for displaying to the user
        /// </summary>
        /// <param name="sender">sending control</param>
        /// <param name="e">argument list</param>
        private void FileMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // The range is refreshed before the menu appears, so the drop-down matches the fields
            // that are selected now.
            updateRangeDropown();
            // Export needs a recognition frame; other MDI children leave the item disabled.
            ExportItem.IsEnabled = ViewModel.ActiveChild is RecognitionFrame;
        }

        /// <summary>
        /// Generates a new z and t range to import into the drop down
        /// </summary>
        private void updateRangeDropown()
        {
            var fovs = MainForm.GetSelectedFields();

            // With nothing selected, the previous range and drop-down are kept unchanged.
            if(fovs.Length==0)
            {
                return;
            }

            // Only the first selected field sets the bounds, even when several fields are
            // selected.
            Field exportField = fovs[0];

            // The upper values and both maximums are one less than the field's depth and span:
            // BaseDepth 5 and BaseSpan 10 give 4 and 9.
            exportRange = new ZTRangeViewModel(new ZTRange(0, 0, exportField.BaseDepth - 1, exportField.BaseSpan - 1, 1, 1),
                exportField.BaseDepth - 1, exportField.BaseSpan - 1);
            // Assigning Range on the existing view model pushes the new bounds into RangeView
            // without rebuilding it.
            RangeView.ViewModel.Range = exportRange;
        }

        [Spec(124)]
        [Spec(125)]
        [Spec(126)]
        private void OpenCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // When OpenFiles returns false, nothing is loaded; otherwise the chosen names are
            // loaded with no completion callback.
            if (!CommonFileDialog.OpenFiles())
                return;

            Main.LoadPaths(null, CommonFileDialog.OpenFileNames);
        }

        [Spec(127)]
        private void ReloadCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Reload needs an active recognition frame, its field list and at least one recorded
            // load path; if any is missing, it returns quietly.
            RecognitionFrame frame = ViewModel.ActiveChild as RecognitionFrame;
            if (frame == null) { return; }
            FieldList list = frame.FList;
            if (list == null) { return; }

            string[] loadPaths = list.LoadPaths;

            if (ArrayUtil.IsNullOrEmpty(loadPaths))
                return;

            string title = frame.TitleName;
            bool isDirty = false;
            // For title "Plate1", the parts joined by spaces give "Reload Plate1 from disk? "
            // because the last part is empty.
            string message = string.Join(" ", new[]{"Reload", title, "from disk?",
                    isDirty ? "\n\nUnsaved changes will be lost." : ""});
            if (MessageBox.Show(message, "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                MessageBoxResult.No)
                return;

            // The frame is closed and its list removed from ObjectManager before the same paths
            // are loaded again, and the loader's worker is then passed to ReloadCheck with true.
            frame.Close();
            ObjectManager.Instance.Remove(list);

            Main.LoadPaths(worker => { Main.ReloadCheck(worker, true); }, loadPaths);
        }

        private void CanReloadCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            RecognitionFrame frame = ViewModel.ActiveChild as RecognitionFrame;
            // The command is enabled only for a recognition frame whose field list has load paths.
            e.CanExecute = frame != null && !ArrayUtil.IsNullOrEmpty(frame.FList.LoadPaths);
        }

        [Spec(128)]
        [Spec(129)]
        [Spec(130)]
        private void SaveCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Core.Save_Click();
        }

        [Spec(145)]
        private void HandleSaveDisplayedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            CoreModule.SaveDisplayedImage_Click();
        }

        [Spec(145)]
        private void HandleSaveSnapshotCommand(object sender, ExecutedRoutedEventArgs e)
        {
            CoreModule.SaveSnapshot_Click();
        }

        [Spec(145)]
        private void HandleSaveMovieCommand(object sender, ExecutedRoutedEventArgs e)
        {
            CoreModule.SaveMovie_Click(Frame);
        }

        [Spec(131)]
        private void HandlePrintCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Core.Print_Click();
        }

        private void HandlePrintToExcelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Core.PrintToExcel_Click();
        }

        private void HandlePrintTracksToExcelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Core.PrintTracksToExcel_Click();
        }

        private void HandlePrintObjHistToExcelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Core.PrintObjHistToExcel_Click();
        }

        /// <summary>
        /// Without a tracking licence, a message box is shown and nothing is saved. An
        /// ApplicationException from saving is shown to the user, while other exceptions propagate.
        /// </summary>
        private void HandleSaveTrackMeasurementsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!Settings.IsTrackingLicensed)
                {
                    MainForm.ShowMessageBox("Tracking is not licensed.", "Unable to Print", Forms.MessageBoxButtons.OK,
                        Forms.MessageBoxIcon.Hand, Forms.MessageBoxDefaultButton.Button1);
                    return;
                }
                // Passes false for locationsOnly, so the full track measurements are requested.
                SaveTracks(false);
            }
            catch (ApplicationException exception)
            {
                MessageBox.Show(exception.Message, "Issue saving CSV", MessageBoxButton.OK);
            }
        }

        private void HandleSaveTrackLocationsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (!Settings.IsTrackingLicensed)
                {
                    MainForm.ShowMessageBox("Tracking is not licensed.", "Unable to Print", Forms.MessageBoxButtons.OK,
                        Forms.MessageBoxIcon.Hand, Forms.MessageBoxDefaultButton.Button1);
                    return;
                }
                // Passes true for locationsOnly, which is the only difference from the
                // measurements handler above.
                SaveTracks(true);
            }
            catch (ApplicationException exception)
            {
                MessageBox.Show(exception.Message, "Issue saving CSV", MessageBoxButton.OK);
            }
        }

        private void HandleImportCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Import();
        }

        private void HandleImportMeasurementsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The object and track import handlers share ImportXLSMeasures and differ only in the
            // import method they pass in.
            CoreModule.ImportXLSMeasures(MeasurementImportUtil.ImportObjectMeasurements);
        }

        private void HandleImportTrackMeasurementsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            CoreModule.ImportXLSMeasures(MeasurementImportUtil.ImportTrackMeasurements);
        }

        [Spec(141)]
        private void HandleOptionsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The using block disposes the editor once its modal dialog returns.
            using (ConfigurationEditor editor = new ConfigurationEditor())
            {
                editor.ShowDialog();
            }
        }

        private void HandleExitCommand(object sender, ExecutedRoutedEventArgs e)
        {
            CoreModule.Exit_Click();
        }

        private void CanFrameCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ViewModel.ActiveChild is RecognitionFrame;
        }

        private void CanSaveDisplayedImgCommandExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Saving the displayed image is also disabled while the frame is in DIFFERENCE view
            // mode.
            e.CanExecute = ViewModel.ActiveChild is RecognitionFrame && ((RecognitionFrame)ViewModel.ActiveChild).CurrentViewMode != ViewMode.DIFFERENCE;
        }

        private SVActionController UndoRedoController { get { return ApplicationStateModel.ActionController; } }

        [Spec(146)]
        private void HandleUndoCommand(object sender, ExecutedRoutedEventArgs e)
        {
            UndoRedoController.UndoLastAction();
        }

        private void CanUndoExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Undo is enabled while there is history and Redo while there are futures, so neither
            // can run on an empty stack.
            e.CanExecute = UndoRedoController.HistoryCount > 0;
        }

        private void HandleRedoCommand(object sender, ExecutedRoutedEventArgs e)
        {
            UndoRedoController.RedoNext();
        }

        private void CanRedoExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = UndoRedoController.FuturesCount > 0;
        }

        private void HandleWizardLaunchCommand(object sender, ExecutedRoutedEventArgs e)
        {
            LaunchWizards();
        }

        private void HandleLaunchRCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Show is not modal, so each use opens another dialog.
            new RIntegrationDialog().Show();
        }

        private void HandleCreateFunctionCommand(object sender, ExecutedRoutedEventArgs e)
        {
            CreateFunction();
        }

        [Spec(150)]
        private void HandleViewHistoryCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Frame is the main form's active recognition frame, and the history dialog opens only
            // when that frame has an active field.
            if(Frame.ActiveFov!=null)
            {
                new ActionHistoryViewer(Frame.ActiveFov.Name, Frame.ActiveFov.ActionHistory).
                    ShowDialog();
            }
        }

        private void HandleLaunchRecipeManagerCommand(object sender, ExecutedRoutedEventArgs e)
        {
            LaunchRecipeManager();
        }

        private void HandleLaunchCropToolCommand(object sender, ExecutedRoutedEventArgs e)
        {
            LaunchCropTool();
        }

        private void HandleLaunchProjectionToolCommand(object sender, ExecutedRoutedEventArgs e)
        {
            LaunchProjectionTool();
        }

        private void HandleBioCTBatchCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The batch view is shown only when it is hidden, which avoids calling Show on a
            // window that is already open.
            if (!MainForm.Instance.BioCTBatchApplyView.IsVisible)
                MainForm.Instance.BioCTBatchApplyView.Show();
        } 

        private void HandleDisplayCylinderPlotCommand(object sender, ExecutedRoutedEventArgs e)
        {
            GlobalOperations.DisplayCylinderPlot();
        }


        [Spec(152)]
        private void HandleCascadeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The three layout commands run ExpandImages after LayoutMdi, so the images are sized
            // to the new window bounds.
            Main.LayoutMdi(Forms.MdiLayout.Cascade);
            Main.ExpandImages();
        }

        [Spec(152)]
        private void HandleTileHorizontallyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Main.LayoutMdi(Forms.MdiLayout.TileHorizontal);
            Main.ExpandImages();
        }

        [Spec(152)]
        private void HandleTileVerticallyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Main.LayoutMdi(Forms.MdiLayout.TileVertical);
            Main.ExpandImages();
        }

        private void HandleMinimizeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Every MDI child is minimized, not only recognition frames.
            foreach (Forms.Form child in Main.MdiChildren)
            {
                child.WindowState = Forms.FormWindowState.Minimized;
            }
        }

        private void HandleMaximizeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Unlike minimize, maximize acts only on the active recognition frame.
            Frame.WindowState = Forms.FormWindowState.Maximized;
        }

        private void HandleCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Only visible children are closed. An exception from one child is logged at debug
            // level, and the loop goes on to the rest.
            foreach (Forms.Form child in Main.MdiChildren)
            {
                try
                {
                    if (child.Visible)
                        child.Close();
                }
                catch (Exception ex)
                {
                    Msg.Debug(ex);
                }
            }
        }

        private void HandleSplitCommand(object sender, ExecutedRoutedEventArgs e) { }

        private void HandleHideCommand(object sender, ExecutedRoutedEventArgs e) { }

        private void HandleShowCommand(object sender, ExecutedRoutedEventArgs e) { }

        [Spec(153)]
        [Spec(154)]
        [Spec(155)]
        private void HandleContentsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            HelpManager.ShowHelp(MainForm.Instance.AppForm, GlobalInfo.HelpFilePath);
        }

        private void HandleRecordProblemsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            CoreModule.ClickHelpRecord();
        }

        [Spec(156)]
        private void HandleAboutCommand(object sender, ExecutedRoutedEventArgs e)
        {
            MainForm.ShowSplash();
        }

        /// <summary>
        /// The walk begins at the parent, so the object passed in is never returned even when it is
        /// itself a MenuItem. It returns the nearest MenuItem ancestor in the visual tree, or null
        /// once the root is passed.
        /// </summary>
        private MenuItem findAncestorMenuItem(DependencyObject objDependencyObject)
        {
            while (objDependencyObject != null)
            {
                objDependencyObject = VisualTreeHelper.GetParent(objDependencyObject);
                if (objDependencyObject is MenuItem)
                {
                    return objDependencyObject as MenuItem;
                }
            }

            return null;
        }

        /// <summary>
        /// External handling of potentially supported keystroke inputs
        /// </summary>
        /// <param name="key">The WPF key which was pressed</param>
        public void HandleWinformKeyPress(Key key)
        {
            // A hidden or disabled menu ignores forwarded keys, so commands cannot fire while the
            // user cannot see them.
            if (!IsVisible || !IsEnabled)
            {
                return;
            }

            // Modifiers are read from the WPF keyboard state when the call is made, because only
            // the key is passed in.
            ModifierKeys pressed = Keyboard.Modifiers;
            // A bound command takes precedence, and the recent-item shortcuts below are tried only
            // when no command matches.
            RoutedCommand cmd = getExecutableCommand(key, pressed, CommandBindings);
            if (cmd != null)
            {
                // This control is the command target, so the command routes through these
                // CommandBindings.
                cmd.Execute(null, this);
                return;
            }

            if (Settings.AreSecretOptionsEnabled && pressed.HasFlag(ModifierKeys.Alt) &&
                !pressed.HasFlag(ModifierKeys.Control | ModifierKeys.Shift | ModifierKeys.Windows))
            {
                if (key >= Key.D0 && key <= Key.D9)
                {
                    // Maps digits to list positions: D1 gives 10 % 10 = 0 (first item), D9 gives
                    // 18 % 10 = 8, and D0 gives 9 % 10 = 9 (tenth item).
                    int counter = key - Key.D1 + 10;
                    counter %= 10;
                    // A digit beyond the number of recent items does nothing.
                    if (ViewModel.RecentItems.Count > counter)
                    {
                        ViewModel.RecentItems[counter].OpenCommand.Execute(null);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the command bound to a key and modifier set
        /// </summary>
        /// <param name="key">the pressed key</param>
        /// <param name="modifiers">the modifier keys pressed along with <see cref="key"/></param>
        /// <param name="bindings">the command binding collection to search</param>
        /// <returns>the first <see cref="RoutedCommand"/> which can be executed with the specified key gesture</returns>
        private RoutedCommand getExecutableCommand(Key key, ModifierKeys modifiers, CommandBindingCollection bindings)
        {
            // Bindings are searched in collection order, and the first match is returned. Only
            // KeyGesture inputs are compared, and the modifiers must match exactly, so
            // Ctrl+Shift+S does not match a Ctrl+S gesture. A match is skipped unless CanExecute
            // is true for this control.
            foreach (CommandBinding binding in bindings)
            {
                if (binding.Command is RoutedCommand)
                {
                    RoutedCommand routed = binding.Command as RoutedCommand;

                    foreach (InputGesture gesture in routed.InputGestures)
                    {
                        if (gesture is KeyGesture)
                        {
                            KeyGesture keyGesture = gesture as KeyGesture;

                            if (keyGesture.Key == key && keyGesture.Modifiers == modifiers &&
                                routed.CanExecute(null, this))
                            {
                                return routed;
                            }
                        }
                    }
                }
            }

            return null;
        }

        [Spec(139)]
        private void ExportFov_Click(object sender, RoutedEventArgs e)
        {
            // The two export items differ only in the flag passed to the host's Export delegate.
            // Both use the range from ExportApplyRange.
            Export(true, ExportApplyRange);
        }

        private void ExportMeasurements_Click(object sender, RoutedEventArgs e)
        {
            Export(false, ExportApplyRange);
        }

        private void OpenParentDirectory_Click(object sender, RoutedEventArgs e)
        {
            // The clicked item's DataContext is the recent entry. For a directory entry the
            // directory that contains it is opened (folder "data\run1" opens "data"), and for a
            // file entry the file path itself is passed to OpenDirectory.
            MenuItem menuItem = e.OriginalSource as MenuItem;
            RecentItemViewModel item = menuItem.DataContext as RecentItemViewModel;
            string target = item.FilePath;
            if (item.IsDirectory)
                target = Path.GetDirectoryName(target);
            GlobalOperations.OpenDirectory(target);
        }
        #region Mdi Actions
        private void FOVMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.OriginalSource as MenuItem;
            // Window-list entries that are not FrameViewModel are ignored, and a frame entry
            // brings its frame to the front.
            FrameViewModel item = menuItem.DataContext as FrameViewModel;
            if (item != null)
            {
                item.Frame.Activate();
            }
        }

        private void MdiMinimize_Clicked(object sender, RoutedEventArgs e)
        {
            // These MDI buttons act on the view model's active child, which may be any MDI form,
            // not only a recognition frame.
            ViewModel.ActiveChild.WindowState = System.Windows.Forms.FormWindowState.Minimized;
        }

        private void MdiRestore_Clicked(object sender, RoutedEventArgs e)
        {
            ViewModel.ActiveChild.WindowState = System.Windows.Forms.FormWindowState.Normal;
        }

        private void MdiClose_Clicked(object sender, RoutedEventArgs e)
        {
            ViewModel.ActiveChild.Close();
        }

        private void BioCT_Clicked(object sender, RoutedEventArgs e)
        {
            // The two toggle items flip a view model flag, and the view model applies the change.
            ViewModel.IsBioCTOn = !ViewModel.IsBioCTOn;
        }

        private void IncrementalMode_Clicked(object sender, RoutedEventArgs e)
        {
            ViewModel.IsIncrementalModeOn = !ViewModel.IsIncrementalModeOn;
        }
        #endregion

        /// <summary>
        /// The host's save routine receives locationsOnly, which is true for the Save Track
        /// Locations command and false for Save Track Measurements.
        /// </summary>
        public delegate void SaveTrackMeasurements(bool locationsOnly);
    }
}
