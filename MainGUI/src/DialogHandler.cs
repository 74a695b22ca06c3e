/*
 * Collects logged errors and other dialog messages in a shared queue and shows them together in
 * one message box on the main form's thread. Logged errors reach HandleDialogMessage through
 * HandleErrorLogMessage. HandleDialogMessage queues the message and starts a short timer on the UI
 * thread. When the timer ticks, DisplayAllMessages empties the queue and groups the messages by
 * level, so every message that arrived before the tick shares one dialog.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using DravoNia.Utility;
using System;

namespace ValbeVio.MainGUI
{
    public static class DialogHandler
    {

        #region Constructor

        /// <summary>
        /// Run this once before any message can be shown, because until then the timer has no Tick
        /// handler. A second call would subscribe both handlers again and queue each logged error
        /// twice.
        /// </summary>
        public static void Init()
        {
            Logger.Error += HandleErrorLogMessage;
            timer.Tick += new EventHandler(timer_Tick);
        }

        #endregion

        private static void HandleErrorLogMessage(object sender, LogMessageEventArgs e)
        {
            // Picks the text to show: the fully formatted source, message and data when the
            // message ends with a colon, or only the exception's own text when the first data item
            // is an exception that MainForm places in user context.
            string message = e.Message;
            // If there's no message data plus the message field, then the whole message is already formatted.
            if (e.MessageData.Count == 0)
                message = e.Message;
            else if (e.Message.EndsWith(":"))
                message = FormatMessage(e.MessageSource, e.Message, e.MessageData);
            else if (e.MessageData[0] is Exception && MainForm.IsWithinUserContext((Exception)e.MessageData[0]))
                message = ((Exception)e.MessageData[0]).Message;
            HandleDialogMessage(new DravoNia.Utility.DialogMessageArgs(e.MessageLevel, e.MessageSource, message, e.MessageData, e.Formatted));
        }

        private static void DisplayErrorMessage(string source, string message, IList<object> datalist)
        {
            // The box is modal and owned by the application form when one exists; otherwise it has
            // no owner.
            MessageBox.Show(
                MainForm.Instance == null ? null : MainForm.Instance.AppForm,
                FormatMessage(source, message, datalist),
                "Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        private static void DisplayWarningMessage(string source, string message, IList<object> datalist)
        {
            MessageBox.Show(
                MainForm.Instance == null ? null : MainForm.Instance.AppForm,
                FormatMessage(source, message, datalist),
                "Warning",
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        private static string FormatMessage(string source, string message, IList<object> datalist)
        {
            // Example: source Load, message Failed: and one data item give Load, a blank line,
            // Failed:, a blank line, then that item's pretty-printed text.
            string toreturn = source + "\n\n" + message;
            if (datalist != null)
            {
                foreach (object data in datalist)
                {
                    toreturn += "\n\n" + PrettyPrinter.Format(data);
                }
            }
            return toreturn;
        }

        public static void HandleDialogMessage(DialogMessageArgs e)
        {
            // With no main form the message is dropped, not queued.
            if (MainForm.Instance == null) return;

            lock (argQueue)
                argQueue.Add(e);

            // We assume there is only one DialogHandler.
            if (MainForm.Instance.InvokeRequired)
                MainForm.Instance.BeginInvoke(new Proc(ProcessDialogMessage));
            else
                ProcessDialogMessage();
        }

        /// <summary>
        /// Runs on the form's thread, either directly or through BeginInvoke, which a Windows Forms
        /// timer needs in order to tick.
        /// </summary>
        public static void ProcessDialogMessage()
        {
            if (timer != null)
            {
                timer.Interval = msDelay;
                timer.Start();
            }
        }

        private static void timer_Tick(object sender, EventArgs e)
        {
            DisplayAllMessages();
        }

        public static void DisplayAllMessages()
        {
            // The timer is stopped first, so each start yields one batch. The queue is copied and
            // cleared under the lock, so later arrivals wait for the next batch.
            timer.Stop();
            List<DialogMessageArgs> queued;
            lock (argQueue)
            {
                queued = new List<DialogMessageArgs>(argQueue);
                argQueue.Clear();
            }
            if (queued.Count == 0) return;
            Dictionary<Level, List<string>> dialogEvents = new Dictionary<Level, List<string>>();
            StringBuilder messageToDisplayNext = new StringBuilder();

            // The title is the first message's source and level, but any batch of two or more
            // messages is titled Warnings whatever its levels.
            string title = String.Format("{0} {1}", queued[0].MessageSource, Enum.GetName(typeof(Level), queued[0].Level));
            if (queued.Count > 1) title = "Warnings";

            for (int ii = 0; ii < queued.Count; ii++)
            {
                if (!dialogEvents.ContainsKey(queued[ii].Level))
                    dialogEvents.Add(queued[ii].Level, new List<string>());
                dialogEvents[queued[ii].Level].Add(queued[ii].Message);
            }

            // Groups follow the order in which Enum.GetValues returns the levels. Each group is
            // headed by the level name plus (s): and lists one message per line.
            foreach (Level lv in Enum.GetValues(typeof(Level)))
            {
                if (dialogEvents.ContainsKey(lv))
                {
                    messageToDisplayNext.AppendLine(Enum.GetName(typeof(Level), lv) + "(s):");
                    foreach (var x in dialogEvents[lv])
                        messageToDisplayNext.AppendLine(x);
                }
            }

            // Any Error in the batch selects the error icon.
            MessageBoxIcon icon = dialogEvents.ContainsKey(Level.Error) ? MessageBoxIcon.Error : MessageBoxIcon.Exclamation;
            MainForm.ShowMessageBox(messageToDisplayNext.ToString(), title, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1);
            // The queue was emptied before the box opened; a message added in the meantime stays
            // queued for a later display.
        }

        public static bool DialogEventsEnabled = true;
        public static bool DisplayLoggedErrorsAsDialogs = true;

        /// <summary>
        /// Pending messages shared across threads; the code reads or changes this list only under a
        /// lock on itself.
        /// </summary>
        private static List<DialogMessageArgs> argQueue = new List<DialogMessageArgs>();
        private static Timer timer = new Timer();
        private static int msDelay = 500;
    }
}
