/*
 * Handles a hidden two-step shortcut in the main window's command key processing. Pressing the
 * SECRET_KEY chord shows a "?" prompt in the status bar and records the time. Any key pressed
 * within SECRET_KEY_TIME is then dispatched to ProcessSecretKey, which toggles cache, buffer,
 * loading and rendering settings or opens diagnostic tools. Results are shown in the left status
 * panel and logged.
 */
using System;
using System.Windows.Forms;
using ValbeVio.MainGUI.Configuration;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI
{
    public static class SecretKeys
    {
        internal static LogMessenger Msg = new LogMessenger(nameof(SecretKeys));
        private const string PROMPT = "?";

        /// <summary>
        /// Several Keys flags OR'd into one value; ProcessCmdKey matches it only by exact equality
        /// with the incoming key data.
        /// </summary>
        public const Keys   SECRET_KEY = Keys.LButton | Keys.RButton | Keys.MButton | Keys.Back
                                       | Keys.ShiftKey | Keys.Space | Keys.F17 | Keys.Control;

        public const int    SECRET_KEY_TIME = 1500; // milliseconds
        /// <summary>
        /// TickCount at the time the chord was last pressed, or -1 when no chord is pending.
        /// </summary>
        private static int  secretKeyDown = -1;

        /// <summary>
        /// Returns true when the key was consumed. After the chord, each WM_KEYDOWN clears the
        /// prompt. While the window is open, the key goes to ProcessSecretKey, and the chord stays
        /// armed, so further keys inside the window are dispatched too. The first key after the
        /// window only disarms it and is passed on.
        /// </summary>
        public static bool ProcessCmdKey(ref Message m, Keys k)
        {
            if (k == SECRET_KEY)
            {
                ShowMessage(PROMPT, SECRET_KEY_TIME);
                secretKeyDown = Environment.TickCount;
                return true;
            }
            else
            if (m.Msg == 0x100 /*WM_KEYDOWN*/ && secretKeyDown != -1)
            {
                ShowMessage("");

                // Integer subtraction of TickCount values still gives the elapsed milliseconds
                // when the counter wraps between the two reads.
                if (Environment.TickCount - secretKeyDown < SECRET_KEY_TIME)
                {
                    return ProcessSecretKey(k);
                }
                else
                {
                    secretKeyDown = -1;
                }
            }

            return false;
        }

        public static bool ProcessSecretKey(Keys k)
        {
            // Modifier bits are dropped so a letter matches its case whether or not Shift or Ctrl
            // is held.
            k = k & Keys.KeyCode;

            Msg.Debug(k);

            switch (k)
            {
                case Keys.B:
                    {
                        var mgr = FrameManager.Default;
                        var cfg = mgr.Config;

                        // NaN in BufferStickyFactor marks sticky buffers as off; turning them on
                        // sets a factor of 0.25 and a time of 15000.
                        if (float.IsNaN(cfg.BufferStickyFactor))
                        {
                            cfg.BufferStickyFactor = 0.25f;
                            cfg.BufferStickyTime = 15000;
                            ShowMessage("Sticky buffers enabled");
                        }
                        else
                        {
                            cfg.BufferStickyFactor = float.NaN;
                            cfg.BufferStickyTime = 0;
                            ShowMessage("Sticky buffers disabled");
                        }

                        return true;
                    }
                case Keys.C:
                    {
                        Settings.AskSetCmbPrefs();
                        return true;
                    }
                case Keys.F:
                    {
                        var mgr = FrameManager.Default;
                        var cfg = mgr.Config;

                        // A zero area hint means the feature is off; turning it on sets both hints
                        // to half of long.MaxValue.
                        if (cfg.CopyAreaHint == 0)
                        {
                            cfg.CopyAreaHint = long.MaxValue >> 1;
                            cfg.CopyVolumeHint = long.MaxValue >> 1;
                            ShowMessage("Internal image files forced on");
                        }
                        else
                        {
                            cfg.CopyAreaHint = 0;
                            cfg.CopyVolumeHint = 0;
                            ShowMessage("Internal image files disabled");
                        }

                        return true;
                    }
                case Keys.G:
                    {
                        Msg.Debug("BEFORE");
                        MainForm.PrintMemStats();

                        // Memory statistics are printed before and after a full collection so the
                        // two can be compared in the log.
                        Runtime.GCFullCollect();

                        Msg.Debug("AFTER");
                        MainForm.PrintMemStats();

                        return true;
                    }
                case Keys.H:
                    {
                        var rf = MainForm.Instance.ActiveRecognitionFrame;

                        if (rf != null)
                        {
                            rf.Gallery.CacheEnabled = !rf.Gallery.CacheEnabled;
                            // Acts only on the active recognition frame's gallery; with no active
                            // frame the key is still consumed with no message.
                            ShowMessage(StringUtil.With("Render cache {}{}", rf.Gallery.CacheEnabled ? "enabled" : "disabled", " (currently active frame)"));
                        }

                        return true;
                    }
                case Keys.L:
                    {
                        if (!Logger.FileLogging)
                        {
                            ShowMessage("No log file");
                            return true;
                        }

                        try
                        {
                            // Process.Start opens the log file path with the shell; a failure is
                            // logged rather than thrown.
                            System.Diagnostics.Process.Start(Logger.LogFilePath);
                        }
                        catch (Exception ex)
                        {
                            Msg.ErrorWithData("Unable to display log file '{0}'.", Logger.LogFilePath ?? "null", ex);
                        }

                        return true;
                    }
                case Keys.M:
                    {
                        MainForm.PrintMemStats();

                        return true;
                    }
                case Keys.O:
                    {
                        using (var f = new ConfigurationEditor())
                        {
                            f.ShowDialog();
                        }

                        return true;
                    }
                case Keys.P:
                    {
                        // The message is built from the state read before toggling, so "disabled"
                        // means the cache was on and is now off.
                        bool enabled = FrameManager.Default.Config.BufferEnabled;

                        FrameManager.Default.SetCacheEnabled(!enabled);
                        ShowMessage("Pixel cache " + (enabled ? "disabled" : "enabled"));

                        return true;
                    }
                case Keys.X:
                    {
                        var rf = MainForm.Instance.ActiveRecognitionFrame;

                        if (rf != null)
                        {
                            // Switches the active frame's viewer to Display mode; the message
                            // tells the user that DX mode comes back only on redisplay.
                            rf.Viewer.CurrentViewMode = ViewMode.Display;
                            ShowMessage("You must redisplay to restore DX mode.", 10000);
                        }

                        return true;
                    }
                case Keys.Y:
                    {
                        Settings.DelayLoading = !Settings.DelayLoading;

                        ShowMessage(StringUtil.With("Delay loading {} (persisted)", Settings.DelayLoading ? "enabled" : "disabled"));

                        return true;
                    }

                default:
                    {
                        // Unknown keys return false, so the key is not consumed.
                        Msg.Debug("[{0}] Unknown secret key", k);
                        return false;
                    }
            }
        }

        /// <summary>
        /// Blank text and the prompt are shown without being logged; an empty string clears the
        /// left status panel.
        /// </summary>
        private static void ShowMessage(string text, int millisBeforeClear = 10000)
        {
            if (!string.IsNullOrWhiteSpace(text) && text != PROMPT) Msg.Note(text);

            var main = MainForm.Instance;
            main.SetStatusPanelText(main.LeftStatusPanel, text);
        }
    }
}
