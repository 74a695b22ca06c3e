/*
 * Builds and runs a preview window: it starts a PreviewBootstrapper, places a CompactViewingFrame
 * holding a GalleryViewer in the main window, adds a visibility toolbar, and wires resizing and
 * closing. The public methods depend on one another's state. LaunchBootstrapper must come first,
 * and SetupPartitionPreview must precede PrepareToolbar and AddResizeHandling.
 * RegisterCloseCommand also needs the bootstrapper's window. Only ShowFrame checks for a missing
 * bootstrapper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Practices.Prism.Commands;
using ValbeVio.Presentation.Commands;
using ValbeVio.Presentation.Controls;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.Presentation.Views;
using System.Windows.Input;
using System.Windows;
using DravoNia.Utility.Enums;

namespace ValbeVio.Presentation.Presenters
{
    public class ProcedurePreviewPresenter
    {
        #region Autoload

        protected PreviewBootstrapper bootstrapper;
        private CompactViewingFrame MainFrame;

        private GalleryViewer GalleryView
        {
            get;
            set;
        }

        #endregion

        #region Previewer Creation

        public void SetupPartitionPreview(CompactViewingFrameViewModel compactVM, GalleryViewerViewModel galleryVM)
        {
            GalleryView = new GalleryViewer(galleryVM);
            MainFrame = new CompactViewingFrame(compactVM, GalleryView);

            bootstrapper.MainWin.stpContent.Children.Add(MainFrame);
        }

        /// <summary>
        /// Creates a fresh toolbar on each call and adds it to the frame's tray, so calling this
        /// twice adds two toolbars.
        /// </summary>
        public void PrepareToolbar(Dictionary<RFrameButtonType, EventHandler> btnEvents,
            Dictionary<RFrameToggleButtonType, EventHandler> timOnEvents,
            Dictionary<RFrameToggleButtonType, EventHandler> timOffEvents,
            Dictionary<string, Dictionary<string, EventHandler>> maskContextItems)
        {
            VisibilityToolbar toolbar = new VisibilityToolbar();
            toolbar.SetHandlers(btnEvents, timOnEvents, timOffEvents);
            toolbar.SetDefaultStates();
            toolbar.PrepareMaskContextMenu(maskContextItems);

            MainFrame.tbpVisibilityTools.ToolBars.Add(toolbar);
        }

        public void LaunchBootstrapper()
        {
            bootstrapper = new PreviewBootstrapper();
            bootstrapper.Run();
        }

        public void ShowFrame()
        {
            if (bootstrapper == null)
            {
                return;
            }
            bootstrapper.MainWin.Show();
        }

        #endregion

        #region Resizing

        public void AddResizeHandling()
        {
            // Each window resize passes the scroll container's current size to the gallery;
            // GalleryView and MainFrame are read when the event fires, so they must be set by
            // then.
            bootstrapper.MainWin.SizeChanged += delegate(object o, SizeChangedEventArgs e)
            {
                GalleryView.UpdateSize(MainFrame.scrollContainer.ActualWidth, MainFrame.scrollContainer.ActualHeight);
            };
        }

        #endregion

        #region Close

        /// <summary>
        /// Registers a child on the shared PreviewCommands.CloseCommand that closes the main
        /// window. When the window starts closing, for any reason, extraBehavior runs with the
        /// window as its argument. Then every child of CloseCommand and UpdateCommand is
        /// unregistered, so the shared commands no longer hold this window's handlers.
        /// </summary>
        public void RegisterCloseCommand(DelegateCommand<object> extraBehavior)
        {
            DelegateCommand<object> closeWindow = new DelegateCommand<object>(delegate(object o)
            {
                bootstrapper.MainWin.Close();
            });

            bootstrapper.MainWin.Closing += delegate(object o, CancelEventArgs e)
            {
                extraBehavior.Execute(o);
                unequipAllGears();
            };

            PreviewCommands.CloseCommand.RegisterCommand(closeWindow);
        }

        private static void unequipAllGears()
        {
            unequipGears(PreviewCommands.CloseCommand);
            unequipGears(PreviewCommands.UpdateCommand);
        }

        private static void unequipGears(CompositeCommand commandToClear)
        {
            foreach (ICommand command in commandToClear.RegisteredCommands)
            {
                commandToClear.UnregisterCommand(command);
            }
        }

        #endregion
    }
}
