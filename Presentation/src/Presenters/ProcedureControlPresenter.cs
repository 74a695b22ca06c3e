/*
 * Base class for presenters that drive a procedure's main window. LaunchBootstrapper must run
 * first, because it creates the TeachingBootstrapper whose MainWin the other methods use;
 * ShowFrame does nothing until then. This class never assigns MainFrame or GalleryView, yet
 * PrepareToolbar and the resize handler read them. Closing the window runs the caller's extra
 * behaviour, then the base unequip step, then the virtual unequipAllGears hook.
 */
using System;
using System.Collections.Generic;
using ValbeVio.Presentation.Interfaces;
using System.Windows;
using ValbeVio.Presentation.Events;
using Microsoft.Practices.Prism.Events;
using DravoNia.Utility.Enums;
using ValbeVio.Presentation.Views;
using ValbeVio.Presentation.Controls;
using ValbeVio.Presentation.Commands;
using Microsoft.Practices.Prism.Commands;
using ValbeVio.Presentation.Engine;
using ValbeVio.Presentation.Plugins;

namespace ValbeVio.Presentation.Presenters
{
    public abstract class ProcedureControlPresenter : IProcedureControlPresenter
    {
        #region Protected
        protected TeachingBootstrapper bootstrapper;
        protected CompactViewingFrame MainFrame;

        #endregion

        #region properties

        protected GalleryViewer GalleryView { get; set; }

        #endregion
        #region Public

        #region Main ToolBar
        public void LaunchBootstrapper()
        {
            bootstrapper = new TeachingBootstrapper();
            bootstrapper.Run();
        }

        public void ShowFrame()
        {
            if (bootstrapper == null) return;
            bootstrapper.MainWin.Show();
        }

        public void PrepareToolbar(Dictionary<RFrameButtonType, EventHandler> btnEvents,
                                   Dictionary<RFrameToggleButtonType, EventHandler> timOnEvents,
                                   Dictionary<RFrameToggleButtonType, EventHandler> timOffEvents,
                                   Dictionary<string, Dictionary<string, EventHandler>> maskContextItems)
        {
            // The toolbar gets its handlers, default states and mask context menu before it is
            // added to MainFrame's toolbar tray.
            var toolBar = new VisibilityToolbar();
            toolBar.SetHandlers(btnEvents, timOnEvents, timOffEvents);
            toolBar.SetDefaultStates();
            toolBar.PrepareMaskContextMenu(maskContextItems);
            MainFrame.tbpVisibilityTools.ToolBars.Add(toolBar);
        }

        protected void AddResizeHandling()
        {
            bootstrapper.MainWin.SizeChanged += (o, e) =>
                {
                    // On every resize of the main window, the gallery is sized to the scroll
                    // container's current actual width and height.
                    GalleryView.UpdateSize(MainFrame.scrollContainer.ActualWidth, MainFrame.scrollContainer.ActualHeight);
                };
        }

        public void RegisterCloseCommand(DelegateCommand<object> extraBehavior)
        {
            // Executing this command, directly or through ProcedureCommands.CloseCommand, closes
            // MainWin, which raises the Closing handler below.
            var closeBehaviour = new DelegateCommand<object>(o => bootstrapper.MainWin.Close());

            bootstrapper.MainWin.Closing += (o, e) =>
                                           {
                                               // The command parameter is the Closing sender, which
                                               // is the window itself.
                                               extraBehavior.Execute(o);
                                               // unequip
                                               unequipBaseGears();
                                           };

            ProcedureCommands.CloseCommand.RegisterCommand(closeBehaviour);

        }

        private void unequipBaseGears()
        {
            CommandUtility.UnequipAll(ProcedureCommands.CloseCommand);
            // hook up extra specific gears
            unequipAllGears();
        }

        /// <summary>
        /// Empty hook called last while the window is closing; overrides add further unequip steps.
        /// </summary>
        protected virtual void unequipAllGears()
        { }

        #endregion

        #endregion
    }
}
