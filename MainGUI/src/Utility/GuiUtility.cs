/*
 * Helpers for the viewer UI: syncing a toolbar button's checked state, and switching a FieldViewer
 * between its default background and an animated one that cycles through six resource images on a
 * timer.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;

using DevComponents.DotNetBar;

using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Properties;

using DravoNia.Imaging;
using DravoNia.Imaging.Utility;
using DravoNia.Utility;

using FrameWork = System.Windows.Controls.Frame;
using Control = System.Windows.Forms.Control;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;
using Matrix = System.Drawing.Drawing2D.Matrix;
using System.Windows.Media;


namespace ValbeVio.MainGUI.Utility
{
    public static class GuiUtility
    {
        #region Supportive Methods
        /// <summary>
        /// Writes Checked only when it differs from isChecked, so a correct button is left
        /// untouched; a null button is ignored.
        /// </summary>
        public static void EnsureButtonItemToggleStateIsCorrect(ButtonItem theButton, bool isChecked)
        {
            if (theButton != null && theButton.Checked != isChecked)
            {
                theButton.Checked = isChecked;
            }
        }

        public static void ToggleAlternateRendering(this FieldViewer theViewer)
        {
            // The flag is flipped first and its new value decides the branch, so each call
            // alternates between starting the animation and restoring the default background.
            theViewer.IsAlternateBackgroundRender = !theViewer.IsAlternateBackgroundRender;
            if (theViewer.IsAlternateBackgroundRender)
            {
                // Six frames; GetBackgroundTilePosition must return an index from 0 to 5, or the
                // tick handler throws.
                var alternateBackgroundMap = new Bitmap[]
                                                 {
                                                     new Bitmap(Resources.ViewerBackgroundAlternate00),
                                                     new Bitmap(Resources.ViewerBackgroundAlternate01),
                                                     new Bitmap(Resources.ViewerBackgroundAlternate02),
                                                     new Bitmap(Resources.ViewerBackgroundAlternate03),
                                                     new Bitmap(Resources.ViewerBackgroundAlternate04),
                                                     new Bitmap(Resources.ViewerBackgroundAlternate05)
                                                 };

                // The timer is created on switch-on and released on switch-off, so its handler
                // uses the frame array built by this switch-on.
                if (theViewer.BackgroundRenderTimer == null)
                {
                    // Ticks every 100 ms, each tick setting the gallery background to the frame
                    // picked by the viewer's tile position.
                    theViewer.BackgroundRenderTimer = new System.Windows.Forms.Timer();
                    theViewer.BackgroundRenderTimer.Interval = 100;
                    theViewer.BackgroundRenderTimer.Tick +=
                        new EventHandler((o, e) =>
                        theViewer.Gallery.BGImage = alternateBackgroundMap[theViewer.GetBackgroundTilePosition()]);

                }
                // Start runs on every switch-on, whether the timer was just created or already
                // existed.
                theViewer.BackgroundRenderTimer.Start();
            }
            else
            {
                // The timer is disposed and cleared here, so the next switch-on creates a new one.
                if (theViewer.BackgroundRenderTimer != null)
                {
                    theViewer.BackgroundRenderTimer.Stop();
                    theViewer.BackgroundRenderTimer.Dispose();
                    theViewer.BackgroundRenderTimer = null;
                }
                // Runs after the timer is stopped, so no later tick overwrites the default
                // background.
                theViewer.SetDefaultBackground();
            }
        }

        #endregion Supportive Methods
    }
}
