using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DravoNia.Utility
{
    /// <summary>
    /// Per-source front end for the static Logger. Each method checks this instance's level first,
    /// and only then formats and forwards the message.
    /// </summary>
    public sealed class LogMessenger : MTDisposableBase
    {
        /// <summary>
        /// The source of these messages (e.g. a class name).
        /// </summary>
        public string Source;

        /// <summary>
        /// The stream to which messages should be printed.
        /// </summary>
        public TextWriter PrintStream
        {
            get { return printStream; }
            set
            {
                printStream = value;

                // StreamWriter buffers output, so AutoFlush makes each message appear at once.
                if (value is StreamWriter)
                {
                    ((StreamWriter) value).AutoFlush = true;
                }
            }
        }

        /// <summary>
        /// The verbosity level of this LogMessenger instance.
        /// </summary>
        public Level Level { get { return verbosity; } }

        /// <summary>
        /// An integer in [-1, 3] representing the current (C++ style) verbosity level.
        /// </summary>
        public int CppLevel
        {
            get
            {
                switch (verbosity)
                {
                    case Level.None: return -1;
                    case Level.Error: return 0;
                    case Level.Warning: return 1;
                    case Level.Note: return 2;
                    case Level.Debug: return 2;
                    case Level.Info: return 2;
                    case Level.Everything: return 3;
                    // Levels not listed here, such as Timing, map to 3.
                    default: return 3;
                }
            }
        }

        /// <summary>
        /// Whether Level is at least as severe as Error.
        /// </summary>
        public bool ErrorOn => verbosity >= Level.Error;

        /// <summary>
        /// Whether Level is at least as severe as Warning.
        /// </summary>
        public bool WarningOn => verbosity >= Level.Warning;

        /// <summary>
        /// Whether Level is at least as severe as Note.
        /// </summary>
        public bool NoteOn => verbosity >= Level.Note;

        /// <summary>
        /// Whether Level is at least as severe as Debug.
        /// </summary>
        public bool DebugOn => verbosity >= Level.Debug;

        /// <summary>
        /// Whether Level is at least as severe as Info.
        /// </summary>
        public bool InfoOn => verbosity >= Level.Info;

        /// <summary>
        /// Trace messages are always disabled.
        /// </summary>
        public bool TraceOn => false;

        /// <summary>
        /// Timing messages are always enabled.
        /// </summary>
        public bool TimingOn => true;

        #region Constructors.

        /// <summary>
        /// Mkes a new instance with a source of the Type of a given object.
        /// </summary>
        /// <param name="source"></param>
        public LogMessenger(object source) : this(source.GetType().Name) { }

        /// <summary>
        /// Makes a new instance with a given source.
        /// </summary>
        /// <param name="source"></param>
        public LogMessenger(string source)
        {
            Source = source;
            printStream = Console.Out;
            verbosity = Logger.BaseVerbosity;

            // Static event. It keeps a reference to this instance alive until Cleanup
            // unsubscribes.
            Logger.VerbosityChanged += HandleLoggerVerbosityChanged;
        }

        /// <summary>
        /// Makes a new instance with a given source and verbosity level.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="verbosity"></param>
        public LogMessenger(string source, Level verbosity) : this(source)
        {
            SetLocalVerbosity(verbosity);
        }

        #endregion

        /// <summary>
        /// Implements MTDisposableBase.Cleanup() (not called directly).
        /// </summary>
        protected override void Cleanup()
        {
            Logger.VerbosityChanged -= HandleLoggerVerbosityChanged;
            try
            {
                // Console.Out is shared, so it is only flushed. Any other stream is closed, which
                // means this instance owns it.
                if (printStream == Console.Out)
                {
                    printStream.Flush();
                }
                else if (printStream != null)
                {
                    printStream.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors during cleanup are written out rather than thrown, so Dispose still
                // completes.
                Console.Error.WriteLine("LogMessenger: Trouble finalizing print stream:\n{0}\n",
                    PrettyPrinter.Format(ex, 1));
            }
        }

        /// <summary>
        /// Sets the verbosity for this particular instance.
        /// This verbosity setting will be unaffected by changes to the global verbosity.
        /// </summary>
        /// <param name="level"></param>
        public void SetLocalVerbosity(Level level)
        {
            // Sets the flag first, so a global change raised in between cannot overwrite the local
            // level.
            LocalVerbosity = true;
            verbosity = level;
        }

        /// <summary>
        /// Clears the local verbosity for this instance. This instance will once again
        /// be affected by changes to the global verbosity.
        /// </summary>
        public void ClearLocalVerbosity()
        {
            verbosity = Logger.BaseVerbosity;
            LocalVerbosity = false;
        }

        #region Message printing methods.

        /// <summary>
        /// Formats the given message for logging. E.g. "Hi {0}, {1}" (datalist "Bob", "John") --> "Hi Bob, John"
        /// </summary>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        /// <returns></returns>
        private static string Format(object message, object[] datalist)
        {
            if (datalist == null || datalist.Length == 0)
            {
                return PrettyPrinter.Format(message);
            }
            var str = message as string;
            if (str != null)
            {
                // If the message contains placeholders the formatted string is used. Otherwise the
                // data is appended, separated by tabs.
                string sss = str.With(datalist);
                // A change in length shows that placeholders were filled. A '{' is checked too,
                // for placeholders that give the same length.
                if (str.Length != sss.Length || str.IndexOf('{') != -1)
                {
                    return sss;
                }
            }
            return PrettyPrinter.Format(message) + " \t" + StringUtil.FormatList(datalist, " \t");
        }

        /// <summary>
        /// Prints an error message with any given data.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        public void Error(object message, params object[] datalist)
        {
            if (!ErrorOn) return;

            Logger.Log(Level.Error, Source, Format(message, datalist));
        }

        /// <summary>
        /// Prints an error message along with the stack trace of the given exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="exception"></param>
        public void Error(string message, Exception exception)
        {
            if (!ErrorOn) return;

            Logger.LogException(Level.Error, Source, message, exception);
        }

        /// <summary>
        /// Prints a warning message with any given data.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        public void Warning(object message, params object[] datalist)
        {
            if (!WarningOn) return;

            Logger.Log(Level.Warning, Source, Format(message, datalist));
        }

        /// <summary>
        /// Prints a warning message and creates a message box to show it.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        public void WarningWithDialog(object message, params object[] datalist)
        {
            // This method shows the warning and its dialog whatever the level, because it never
            // checks WarningOn.
            string pretty = Format(message, datalist);
            Logger.Log(Level.Warning, Source, pretty);
            // A message ending with ':' with data shows each item as its own paragraph under the
            // source name. The data was already added to pretty by Format.
            if (datalist != null && datalist.Length > 0 && pretty.EndsWith(":"))
            {
                string titledPretty = string.IsNullOrWhiteSpace(Source) ? pretty : (Source + "\n\n" + pretty);
                if (datalist != null)
                {
                    foreach (object o in datalist)
                    {
                        titledPretty += "\n\n" + PrettyPrinter.Format(o);
                    }
                }
                MessageBox.Show(titledPretty, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show(pretty, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Prints a note message with any given data. This message is intended to be
        /// logged when something unexpected happens but is no problem.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        public void Note(object message, params object[] datalist)
        {
            if (!NoteOn) return;

            Logger.Log(Level.Note, Source, Format(message, datalist));
        }

        /// <summary>
        /// Prints a debug message with any given data.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        public void Debug(object message, params object[] datalist)
        {
            if (!DebugOn) return;

            Logger.Log(Level.Debug, Source, Format(message, datalist));
        }

        /// <summary>
        /// Prints an info message with any given data.
        /// This message is more general-purpose than Debug.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        public void Info(object message, params object[] datalist)
        {
            if (!InfoOn) return;

            Logger.Log(Level.Info, Source, Format(message, datalist));
        }

        /// <summary>
        /// Prints a trace message with any given data.
        /// This message is used for everything that is logged.
        /// Sending a message to Trace will cause a performance hit,
        /// so this method is conditionally included in compilation only for Debug builds.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        [Conditional("DEBUG")]
        public void Trace(object message, params object[] datalist)
        {
            if (!TraceOn) return;

            Logger.Log(Level.Everything, Source, Format(message, datalist));
        }

        /// <summary>
        /// Prints a timing message with any given data.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        public void Timing(object message, params object[] datalist)
        {
            if (!TimingOn) return;

            Logger.Log(Level.Timing, Source, Format(message, datalist));
        }

        /// <summary>
        /// Prints a message with any given data at a specified verbosity level.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        public void Log(Level level, object message, params object[] datalist)
        {
            // Lower enum values are more severe, so a level above the current verbosity is
            // dropped.
            if (level > verbosity)
                return;
            Logger.Log(level, Source, Format(message, datalist));
        }

        /// <summary>
        /// Like Error but doesn't format the message.
        /// </summary>
        public void ErrorWithData(string message, params object[] datalist)
        {
            // The WithData forms check no level here, and pass the raw data to Logger.
            Logger.Log(Level.Error, Source, message, datalist);
        }

        /// <summary>
        /// Like Warning but doesn't format the message.
        /// </summary>
        public void WarningWithData(string message, params object[] datalist)
        {
            Logger.Log(Level.Warning, Source, message, datalist);
        }

        /// <summary>
        /// Like Note but doesn't format the message.
        /// </summary>
        public void NoteWithData(string message, params object[] datalist)
        {
            Logger.Log(Level.Note, Source, message, datalist);
        }

        /// <summary>
        /// Like Debug but doesn't format the message.
        /// </summary>
        public void DebugWithData(string message, params object[] datalist)
        {
            Logger.Log(Level.Debug, Source, message, datalist);
        }

        /// <summary>
        /// Like Info but doesn't format the message.
        /// </summary>
        public void InfoWithData(string message, params object[] datalist)
        {
            Logger.Log(Level.Info, Source, message, datalist);
        }

        /// <summary>
        /// Like Trace but doesn't format the message.
        /// </summary>
        [Conditional("DEBUG")]
        public void TraceWithData(string message, params object[] datalist)
        {
            Logger.Log(Level.Everything, Source, message, datalist);
        }

        /// <summary>
        /// Like Log but doesn't format the message.
        /// </summary>
        public void LogWithData(Level level, string message, params object[] datalist)
        {
            Logger.Log(level, Source, message, datalist);
        }

        /// <summary>
        /// Writes a message with any given data to this instance's print stream.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        public void Write(object message, params object[] datalist)
        {
            printStream.Write(Format(message, datalist));
        }

        /// <summary>
        /// Prints a message with any given data to this instance's print stream.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        public void Print(object message, params object[] datalist)
        {
            printStream.WriteLine(Format(message, datalist));
        }

        /// <summary>
        /// Prints a line, optionally identifying the source of the message first.
        /// </summary>
        /// <param name="identify"></param>
        /// <param name="message"></param>
        /// <param name="datalist"></param>
        public void Print(bool identify, object message, params object[] datalist)
        {
            message = Format(message, datalist);
            if (identify && !string.IsNullOrWhiteSpace(Source))
            {
                message = Source + ": " + message;
            }
            printStream.WriteLine(message);
        }

        /// <summary>
        /// Prints a blank line to the print stream.
        /// </summary>
        public void Print()
        {
            printStream.WriteLine("");
        }

        /// <summary>
        /// Prints a newline character to the Note stream (if NoteOn).
        /// </summary>
        public void Note()
        {
            if (!NoteOn) return;
            Logger.Log(Level.Note, Source, "\n");
        }

        /// <summary>
        /// Prints a newline character to the Debug stream (if DebugOn).
        /// </summary>
        public void Debug()
        {
            if (!DebugOn) return;
            Logger.Log(Level.Debug, Source, "\n");
        }

        /// <summary>
        /// Prints a newline character to the Info stream (if InfoOn).
        /// </summary>
        public void Info()
        {
            if (!InfoOn) return;
            Logger.Log(Level.Info, Source, "\n");
        }

        /// <summary>
        /// Prints a newline character to the Trace stream (if TraceOn).
        /// </summary>
        [Conditional("DEBUG")]
        public void Trace()
        {
            if (!TraceOn) return;
            Logger.Log(Level.Everything, Source, "\n");
        }

        #endregion

        #region LogToString methods.

        public string LogToString(object message, params object[] datalist)
        {
            // Redirects the shared static Logger stream for the duration of the call, so other
            // threads logging at the same time may write into this string, or be lost.
            TextWriter outStream = Logger.LogStream;
            var sb = new StringBuilder(100);
            Logger.LogStream = new StringWriter(sb);
            Logger.LogEventsEnabled = false;
            // Always at Error level, whatever the current verbosity.
            Logger.Log(Level.Error, Source, Format(message, datalist));
            // Not restored in a finally block. If logging throws, the global stream and event
            // state stay redirected.
            Logger.LogEventsEnabled = true;
            Logger.LogStream = outStream;
            return sb.ToString();
        }

        public string LogWithDataToString(string message, params object[] datalist)
        {
            TextWriter outStream = Logger.LogStream;
            var sb = new StringBuilder(100);
            Logger.LogStream = new StringWriter(sb);
            Logger.LogEventsEnabled = false;
            Logger.Log(Level.Error, Source, message, datalist);
            Logger.LogEventsEnabled = true;
            Logger.LogStream = outStream;
            return sb.ToString();
        }

        #endregion

        #region Try, TryEval.

        /// <summary>
        /// Tries a given void-result delegate.
        /// </summary>
        public bool Try(Action action, string errorMessage = null, Level level = Level.Debug) =>
            TryEval(() => { action(); return true; }, false, errorMessage, level);

        /// <summary>
        /// Tries a given delegate.
        /// </summary>
        /// <typeparam name="T">The type of the return value of the delegate being tried.</typeparam>
        /// <param name="func">The delegate to try.</param>
        /// <param name="onError">The value to return if an exception occurs while invoking the delegate.</param>
        /// <param name="errorMessage">The message, if any, to log if an exception occurs.</param>
        /// <param name="level">The level to use when logging the error message.</param>
        /// <returns></returns>
        public T TryEval<T>(Func<T> func, T onError = default, string errorMessage = null,
            Level level = Level.Debug)
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                // The exception is swallowed either way. The level only controls whether it is
                // logged.
                if (verbosity >= level)
                    Logger.Log(level, Source, errorMessage, ex);
                return onError;
            }
        }

        #endregion

        #region Fields and Properties.

        // default logger
        public static LogMessenger Default = new LogMessenger("");

        private TextWriter printStream;
        private Level verbosity;

        /// <summary>
        /// Whether this instance keeps its own verbosity instead of following the global one.
        /// </summary>
        private bool LocalVerbosity;

        /// <summary>
        /// Follows the global verbosity unless a local level has been set.
        /// </summary>
        private void HandleLoggerVerbosityChanged(object sender, VerbosityChangedEventArgs e)
        {
            if (!LocalVerbosity)
            {
                verbosity = e.Verbosity;
            }
        }

        #endregion
    }
}
