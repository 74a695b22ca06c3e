namespace ValbeVio.Presentation.Presenters
{
    using System.Collections.Generic;
    using System.Windows.Controls;
    using Microsoft.Practices.Prism.Commands;
    using global::Presentation.Views;
    using ValbeVio.Presentation.Controls;
    using ValbeVio.Presentation.ViewModels;
    using ValbeVio.Presentation.Views;
    using DravoNia.Utility.Enums;
    using System.Windows;

    /// <summary>
    /// Allows updating methods of a ViewingFrame
    /// </summary>
    public class FramePresenter
    {
        /// <summary>
        /// Keeps track of the viewing frame that is being managed by the Presenter
        /// </summary>
        protected ViewingFrame Frame;

        /// <summary>
        /// Controls the startup and call of the application
        /// </summary>
        protected PresentationBootstrapper bootstrapper;

        /// <summary>
        /// Creates a FramePresenter for the viewing frame of an ImageDisplayWizard
        /// </summary>
        /// <param name="viewingModel">The ViewingFrameViewModel containing state/UI data for a ViewingFrame</param>
        public FramePresenter(ViewingFrameViewModel viewingModel)
        {
            // Make the correct Frame from the Model
            this.Frame = new ViewingFrame(viewingModel);
        }

        /// <summary>
        /// Initiates the startup and launch of the application
        /// </summary>
        public void LaunchBootstrapper()
        {
            // Start the Application
            this.bootstrapper = new PresentationBootstrapper();
            // Must run before ShowFrame or RegisterCloseCommand, which use the bootstrapper's main
            // window.
            this.bootstrapper.Run();
        }

        /// <summary>
        /// Loads the wizard viewing out into the main window, for use out of application code
        /// </summary>
        public void ShowFrame()
        {
            // Without a launched bootstrapper this does nothing; the frame is not shown.
            if (this.bootstrapper != null)
            {
                // Add the Frame into the main window
                this.bootstrapper.MainWin.stpContent.Children.Add(Frame);

                this.bootstrapper.MainWin.Show();
            }
        }

        /// <summary>
        /// Attaches and sets data on a zoombar in accordance with the Presentation.
        /// </summary>
        /// <param name="zoomModel"></param>
        public void PrepareZoomBar(ZoomBarViewModel zoomModel)
        {
            // Instatiate the zoombar and the VM. We keep these independent of the Frame so they are
            // "containing" the frame. We add ourselves as the Frame's ZoomBar. This means if the
            // zoombar changes, we should reinitialize the frame.
            var zoom = new ZoomBar(zoomModel);

            // Each call builds a new zoom bar and passes it to the frame.
            this.Frame.SetZoomBar(zoom);
        }

        /// <summary>
        /// Gets a dictionary of all items from the viewmodel.
        /// Tools are categorized and organized like {Tools:{New Tool:{~functionality~}}}.
        /// </summary>
        /// <param name="btnEvents">ButtonEvents for various buttons.</param>
        /// <param name="timOnEvents">Toggle Button events for when the toggle is on.</param>
        /// <param name="timOffEvents">Toggle Button events for when the toggle is off.</param>
        /// <param name="rimSwitchEvents">Radio Button Events to switch display type</param>
        /// <param name="maskContextItems">Dictionary of dictionaries of mask tools per mask</param>
        public void PrepareToolbar(
            Dictionary<RFrameButtonType, System.EventHandler> btnEvents,
            Dictionary<RFrameToggleButtonType, System.EventHandler> timOnEvents,
            Dictionary<RFrameToggleButtonType, System.EventHandler> timOffEvents,
            Dictionary<RFrameRadioButtonType, System.EventHandler> rimSwitchEvents,
            Dictionary<string, Dictionary<string, System.EventHandler>> maskContextItems)
        {
            // Create the Toolbar
            var newToolBar = new MainToolbar();

            // Load our Event handlers
            newToolBar.SetHandlers(btnEvents, timOnEvents, timOffEvents, rimSwitchEvents);

            // Set up the correct state of the toolbar toggle buttons
            newToolBar.SetDefaultStates();

            // Prepare the contexts for mask buttons
            newToolBar.PrepareMaskContextMenu(maskContextItems);

            // Add it to the Frame
            this.Frame.tbpFrameTools.ToolBars.Add(newToolBar);
        }

        /// <summary>
        /// Attaches and sets data on a StatusPanel in accordance with the Presentation.
        /// </summary>
        /// <param name="eventHandler"></param>
        public void PrepareStatusPanel(out System.Delegate eventHandler)
        {
            // Instatiate the StatusPanel and the VM. We keep these independent of the Frame so they are
            // "containing" the frame. We add ourselves as the Frame's StatusPanel. This means if the
            // status panel changes, we should reinitialize the frame.
            StatusPanel statPan = new StatusPanel();
            // The name lets the panel be found by name inside the frame.
            statPan.Name = "StatusPanel";
            StatusPanelViewModel statVM = new StatusPanelViewModel();
            statPan.DataContext = statVM;

            // Create a Delegate that allows outside objects to invoke a method in our created status panel
            setSomeText wModeFunc = (string indexText, string sizeText, string nameText, string otherText) =>
            {
                statVM.IndexText = indexText;
                statVM.SizeText = sizeText;
                statVM.NameText = nameText;
                statVM.OtherText = otherText;
            };

            // Callers must invoke this with exactly four strings in order index, size, name and
            // other; DynamicInvoke checks this only at run time.
            eventHandler = wModeFunc;

            // Add to the Frame
            this.Frame.dkpStatusDock.Children.Add(statPan);
        }

        /// <summary>
        /// Has no body and is not called in this class.
        /// </summary>
        private void PrepareExpanders()
        {
        }

        /// <summary>
        /// Gallery Viewer.
        /// </summary>
        public void ShowGallery()
        {
        }

        /// <summary>
        /// Closes the main application window
        /// </summary>
        public void RegisterCloseCommand()
        {
            // The command is kept only in a local variable, so it is not bound to anything when
            // the method returns.
            DelegateCommand command = new DelegateCommand(() => { this.bootstrapper.MainWin.Close(); });
        }

        /// <summary>
        /// Registers a view mode toggle command.
        /// </summary>
        /// <param name="test">A Delegate passed in for the Command execute method</param>
        public void RegisterToggleDisplayTypeCommand(System.Delegate test)
        {
            // test is called through DynamicInvoke with no arguments, so it must take none.
            DelegateCommand command =
                new DelegateCommand(() => { test.DynamicInvoke(); });
        }

        #region Delegates

        /// <summary>
        /// Delegate for external sources to invoke within the StatusPanel.
        /// </summary>
        /// <param name="indexText">Index text.</param>
        /// <param name="sizeText">Size text.</param>
        /// <param name="nameText">Name text.</param>
        /// <param name="otherText">Other text.</param>
        private delegate void setSomeText(string indexText, string sizeText, string nameText, string otherText);

        #endregion
    }
}
