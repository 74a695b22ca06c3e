/*
 * Shows log messages in the main form's left status panel. Init hooks the Logger's Error, Warn and
 * Info events, and HandleLogMessage moves each message onto the form's UI thread.
 * ProcessLogMessage then keeps a stack of unfinished "..." messages, one entry per source, so the
 * panel falls back to an earlier pending message when a later one finishes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DravoNia.Utility;

namespace ValbeVio.MainGUI
{
	public static class MessageHandler
	{
		public static void Init()
		{
			// Each call to Init adds one more subscription per event, so it is meant to run once,
			// before messages should appear.
			Logger.Error += new EventHandler<LogMessageEventArgs>( HandleLogMessage );
			Logger.Warn += new EventHandler<LogMessageEventArgs>( HandleLogMessage );
			Logger.Info += new EventHandler<LogMessageEventArgs>( HandleLogMessage );
		}

		private static void HandleLogMessage( object sender, LogMessageEventArgs e )
		{
            // Messages logged before the form exists, or after it is gone, are dropped.
            if (MainForm.Instance == null) { return; }

            // Logger events may arrive on any thread. BeginInvoke queues the work on the form's
            // thread, so the pending lists below are only touched there.
            if (MainForm.Instance.InvokeRequired)
            {
                MainForm.Instance.BeginInvoke(
                    (Proc<LogMessageEventArgs>)ProcessLogMessage, e);
                return;
            }

            ProcessLogMessage(e);
		}

        /// <summary>
        /// Parallel lists: index i of pendingSource is the source of the message at index i of
        /// pendingMessage, and both grow and shrink together.
        /// </summary>
        static List<string> pendingSource = new List<string>();
        static List<string> pendingMessage = new List<string>();

		private static void ProcessLogMessage( LogMessageEventArgs e )
		{
			try
			{
                // Levels other than Error, Fatal and Info change nothing.
                switch (e.MessageLevel)
                {
                    case Level.Error:
                        DisplayStatus("");
                        break;
                    case Level.Fatal: 
                        DisplayStatus(""); 
                        break;
                    case Level.Info:
                        // The ending check is case-insensitive, so "Done." and "DONE." both count.
                        bool done = e.Message.ToUpper().EndsWith("DONE.");
                        bool ready = !done && e.Message.ToUpper().EndsWith("READY.");

                        if (done || ready)
                        {
                            // Removes every pending entry of this source, newest first. Example: A
                            // logs "Loading...", B logs "Saving...", then A logs "Done.": A's
                            // entry goes and the panel shows "Saving...".
                            while (true)
                            {
                                int i = pendingSource.LastIndexOf(e.MessageSource);
                                if (i == -1) { break; }

                                pendingSource.RemoveAt(i);
                                pendingMessage.RemoveAt(i);
                            }

                            if (pendingMessage.Count==0)
                            {
                                MainForm.Instance.MainMenuVM.ApplicationMessage = string.Empty;
                            }
                            else
                            {
                                DisplayStatus(pendingMessage[pendingMessage.Count -1]);
                            }
                        }
                        else
                        {
                            // Only a trailing run of exactly three dots marks a message as
                            // pending; "Working...." is shown but not stacked.
                            if (e.Message.EndsWith("...") && !e.Message.EndsWith("...."))
                            {
                                pendingSource.Add(e.MessageSource);
                                pendingMessage.Add(e.Message);
                            }

                            DisplayStatus(e.Message);
                        }
                        break;
                }
            }
			catch( Exception ex )
			{
                // Any failure while updating the UI is written to the console and the message is
                // lost.
                System.Console.WriteLine("MessageHandler HandleLogMessage(): " + ex.Message);
			}
		}

		private static void DisplayStatus( string message )
		{
            if (MainForm.Instance == null) { return; }

            MainForm.Instance.SetStatusPanelText( MainForm.Instance.LeftStatusPanel, message );
		}
	}
}
