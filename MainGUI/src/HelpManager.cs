/*
 * Opens Windows HTML Help viewer processes (hh.exe) for WinForms containers and forms, and records
 * in one static dictionary the viewer last started for each control. The first call for a control
 * registers it and hooks its Disposed or FormClosing event, so the viewer started for that control
 * is killed when the control goes away. Before a new viewer starts, every still-running viewer
 * recorded for any control is killed, so a new help request replaces whatever help is open. A
 * missing help file only writes a debug message through the optional messenger.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using DravoNia.Utility;

namespace ValbeVio.MainGUI
{
    public static class HelpManager
    {
        public const string DefaultHelpLocation = "teachingsvcell.html";
        /// <summary>
        /// Maps each registered control to its last started viewer, or null until one starts. The
        /// entry is added before the file check, so the close hook is attached exactly once per
        /// control even when the file is missing.
        /// </summary>
        private static Dictionary<ContainerControl, Process> ControlToHelpDict = new Dictionary<ContainerControl, Process>();

        public static void ShowHelp(ContainerControl cc, string helpPath, string specificHelpPage, LogMessenger msg = null)
        {
            if (cc == null)
                throw new ArgumentNullException("Container Control can't be null");

            if (!ControlToHelpDict.ContainsKey(cc))
            {
                ControlToHelpDict.Add(cc, null);
                cc.Disposed += new EventHandler(cc_Disposed);

            }

            if (File.Exists(helpPath))
            {
                string location = string.Empty;
                // The "::/" form names a page inside a compiled help file. For example, "app.chm"
                // with no specific page becomes "app.chm::/teachingsvcell.html".
                if (!string.IsNullOrEmpty(specificHelpPage))
                    location = string.Format("{0}::/{1}", helpPath, specificHelpPage);
                else
                    location = string.Format("{0}::/{1}", helpPath, DefaultHelpLocation);

                // Viewers of all controls are killed, not only the one for cc, so only the viewer
                // started next stays open.
                foreach (Process proc in ControlToHelpDict.Values)
                {
                    if (proc != null && !proc.HasExited)
                    {
                        proc.Kill();
                    }
                }

                // This overwrites whatever process was recorded for cc.
                ControlToHelpDict[cc] = Process.Start("hh.exe", location);
            }
            else
            {
                if(msg != null)
                    msg.Debug("Help not found at {0}", helpPath);
            }
        }

        public static void ShowHelp(Form f, string helpPath, LogMessenger msg = null)
        {
            if (f == null)
                throw new ArgumentNullException("Form, can't be null");

            if (!ControlToHelpDict.ContainsKey(f))
            {
                ControlToHelpDict.Add(f, null);
                f.FormClosing += new FormClosingEventHandler(f_FormClosing);
            }

            if (File.Exists(helpPath))
            {
                foreach (Process proc in ControlToHelpDict.Values)
                {
                    if (proc != null && !proc.HasExited)
                    {
                        proc.Kill();
                    }
                }
                // No page is appended here, so the viewer opens the file at its own start page.
                ControlToHelpDict[f] = Process.Start("hh.exe", helpPath);
            }
            else
            {
                if(msg != null)
                    msg.Debug("Help not found at {0}", helpPath);
            }
        }

        /// <summary>
        /// Kills only this form's viewer. The dictionary entry stays, so the handler is not
        /// attached a second time if the form is shown again.
        /// </summary>
        private static void f_FormClosing(object sender, FormClosingEventArgs e)
        {
            Form f = sender as Form;
            if (f != null)
            {
                if (ControlToHelpDict.ContainsKey(f))
                {
                    if (ControlToHelpDict[f] != null && !ControlToHelpDict[f].HasExited)
                        ControlToHelpDict[f].Kill();
                }
            }
        }

        private static void cc_Disposed(object sender, EventArgs e)
        {
            ContainerControl cc = sender as ContainerControl;
            if (cc != null)
            {
                if (ControlToHelpDict.ContainsKey(cc))
                {
                    if(ControlToHelpDict[cc] != null && !ControlToHelpDict[cc].HasExited)
                        ControlToHelpDict[cc].Kill();
                }
            }
        }
    }
}
