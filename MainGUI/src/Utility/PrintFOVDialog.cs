/*
 * Modal print dialog that hosts a single FOVPrintSettings control, reached through the shared
 * Instance. Show creates the control on first use, reinitialises it on every call, fixes the
 * window at its current size at the main window's position and opens it modally. FormClosing saves
 * the control's UpdatePreview flag so the next Show restores it, and the Shown handler refreshes
 * the control and invalidates its preview once the window is on screen.
 */
using System;
using System.Windows.Forms;
using ValbeVio.Presentation.Interfaces.PrintServices;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.MainGUI.Utility;
using ValbeVio.Presentation;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.Presentation.Interfaces.PrintServices.WindowService;
using System.Windows.Controls;
using System.Windows;
using System.Drawing;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Utility
{
    [SpecAttribute(131)]
    [SpecAttribute(132)]
    [SpecAttribute(133)]
    [SpecAttribute(134)]
    public class PrintFOVDialog : Form
    {
        /// <summary>
        /// One dialog object shared by callers, so the settings control and preview flag persist
        /// between openings.
        /// </summary>
        protected static PrintFOVDialog instance = new PrintFOVDialog();
        public static PrintFOVDialog Instance
        {
            get { return instance; }
        }

        private FOVPrintSettings settings = null;

        protected bool enablePreview = false;

        public PrintFOVDialog()
        {
            FormClosing += new FormClosingEventHandler(PrintFOVDialog_FormClosing);
        }

        /// <summary>
        /// Shares its name with Form.Show but opens the window modally through ShowDialog and
        /// returns only after it closes.
        /// </summary>
        public void Show()
        {
            StartPosition = FormStartPosition.Manual;
            Location = MainForm.Instance.Location;
            DesktopLocation = MainForm.Instance.DesktopLocation;

            if (settings == null)
            {
                settings = new FOVPrintSettings();
            }
            // init runs on every opening, while the control itself is created only once.
            settings.init();
            settings.UpdatePreview = enablePreview;
            Controls.Add(settings);

            Icon = Properties.Resources.print32;
            AutoSize = true;
            MinimizeBox = false;
            MaximizeBox = false;
            // Equal minimum and maximum sizes pin the window at its size at this point.
            MinimumSize = Size;
            MaximumSize = Size;
            SizeGripStyle = SizeGripStyle.Hide;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Text = "Print";

            Shown += new EventHandler(PrintFOVDialog_Shown);
            ShowDialog();
        }

        private void PrintFOVDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (settings != null)
            {
                enablePreview = settings.UpdatePreview;
            }
        }

        /// <summary>
        /// Runs after the window is visible, so the preview is rebuilt against the laid-out
        /// control.
        /// </summary>
        private void PrintFOVDialog_Shown(object sender, EventArgs e)
        {
            settings.Refresh();
            settings.invalidatePreview();
        }
    }
}
