using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DravoNia.Utility
{
    /// <summary>
    /// Event Arguments for Log Messages analogous to Xceed Logger.LogEventArgs
    /// </summary>
    public class LogMessageEventArgs : EventArgs
    {
        private Level level;
        private string source;
        private string message;
        private IList<object> datalist;
        private string formatted;

        /// <summary>
        /// Level of message, Critical, Error, Information, etc.
        /// </summary>
        public Level MessageLevel { [DebuggerStepThrough] get { return level; } }
        /// <summary>
        /// Pseudo-hierarchical path detailing the source of the message, for displaying/logging.
        /// </summary>
        public string MessageSource { [DebuggerStepThrough] get { return source; } }
        /// <summary>
        /// The content of the Message, sans formatted data such as pretty-printed exce
        /// </summary>
        public string Message { [DebuggerStepThrough] get { return message; } }
        /// <summary>
        /// The Message Data, i.e. details and objects to be displayed in List or Exception boxes
        /// </summary>
        public IList<object> MessageData { [DebuggerStepThrough] get { return datalist; } }
        /// <summary>
        /// The fully formatted message, to be logged for example
        /// </summary>
        public string Formatted { [DebuggerStepThrough] get { return formatted; } }

        /// <summary>
        /// The pretty-printed exception object in cases of exceptions, if any
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Constructor for a Log Message arg, pared over from code in Utilities LogCenter.InternalMessageLogger
        /// </summary>
        /// <param name="level">Category of message; Critical, Error, Info, etc</param>
        /// <param name="source">pseudo-hierarchical source of originator, e.g. LogCenter.LogInformation</param>
        /// <param name="message">Msg content of message</param>
        /// <param name="datalist"> optional attached object, should be some sort of list,exception,etc to be displayed in listbox or tooltip</param>
        /// <param name="formatted">Fully-formatted/wrapped string to be output (usually just message for display purposes)</param>
        /// <param name="exception">Exception object, if any and one is to be logged</param>
        [DebuggerStepThrough]
        public LogMessageEventArgs(Level level, string source, string message, object[] datalist, string formatted, Exception exception)
        {
            this.level = level;
            // Null source and message become empty strings and a null datalist becomes an empty
            // array, so readers need not check those three for null. Formatted and Exception are
            // stored as given and may be null.
            this.source = source ?? "";
            this.message = message ?? "";
            this.datalist = datalist ?? new object[0];
            this.formatted = formatted;
            this.Exception = exception;
        }
    }

    /// <summary> Like the log message args above, this is the contents of a message to the user rather than
    /// to the console
    /// </summary>
    public class DialogMessageArgs : EventArgs
    {
        private Level level;
        private string source;
        private string message;
        private IList<object> datalist;
        private string formatted;

        /// <summary>
        /// Level of message, Critical, Error, Information, etc.
        /// </summary>
        public Level Level { get { return level; } set { level = value; } }
        /// <summary>
        /// Pseudo-hierarchical path detailing the source of the message, for displaying/logging.
        /// </summary>
        public string MessageSource { [DebuggerStepThrough] get { return source; } }
        /// <summary>
        /// The content of the Message, sans formatted data such as pretty-printed exce
        /// </summary>
        public string Message { [DebuggerStepThrough] get { return message; } }
        /// <summary>
        /// The Message Data, i.e. details and objects to be displayed in List or Exception boxes
        /// </summary>
        public IList<object> MessageData { [DebuggerStepThrough] get { return datalist; } }
        /// <summary>
        /// The fully formatted message, to be logged for example
        /// </summary>
        public string Formatted { [DebuggerStepThrough] get { return formatted; } }

        /// <summary>
        /// Constructor for a Log Message arg, pared over from code in Utilities LogCenter.InternalMessageLogger
        /// </summary>
        /// <param name="level">Category of message; Critical, Error, Info, etc</param>
        /// <param name="source">pseudo-hierarchical source of originator, e.g. LogCenter.LogInformation</param>
        /// <param name="message">Msg content of message</param>
        /// <param name="datalist"> optional attached object, should be some sort of list,exception,etc to be displayed in listbox or tooltip</param>
        /// <param name="formatted">Fully-formatted/wrapped string to be output (usually just message for display purposes)</param>
        [DebuggerStepThrough]
        public DialogMessageArgs(Level level, string source, string message, object[] datalist, string formatted)
        {
            this.level = level;
            // The same null handling as LogMessageEventArgs: null source and message become empty
            // strings and a null datalist becomes an empty array, while formatted is stored as
            // given.
            this.source = source ?? "";
            this.message = message ?? "";
            this.datalist = datalist ?? new object[0];
            this.formatted = formatted;
        }

        /// <summary>
        /// Overloaded Constructor for a Log Message arg, with generic list type instead of array
        /// </summary>
        /// <param name="level">Category of message; Critical, Error, Info, etc</param>
        /// <param name="source">pseudo-hierarchical source of originator, e.g. LogCenter.LogInformation</param>
        /// <param name="message">Msg content of message</param>
        /// <param name="inputDataList"> optional attached list of objects to be displayed in listbox or tooltip</param>
        /// <param name="formatted">Fully-formatted/wrapped string to be output (usually just message for display purposes)</param>
        [DebuggerStepThrough]
        public DialogMessageArgs(Level level, string source, string message, IList<object> inputDataList, string formatted)
        {
            this.level = level;
            this.source = source ?? "";
            this.message = message ?? "";
            // Unlike the array overload, a null list is stored as null, so MessageData can be null
            // when this constructor was used.
            this.datalist = inputDataList;
            this.formatted = formatted;
        }
    }


    /// <summary> Verbosity change message, used internally to construct a list of loggers by verbosity from the dual-event architecture
    /// that Utilities/Xceed Logging uses 
    /// </summary>
    public class VerbosityChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Likely you should pay attention to this it's the verbosity level for logging purposes that has been set
        /// </summary>
        public Level Verbosity { get; private set; }

        /// <summary>
        /// Carries the new verbosity level; it is set once at construction and cannot be changed by
        /// handlers.
        /// </summary>
        [DebuggerStepThrough]
        public VerbosityChangedEventArgs(Level level)
        {
            Verbosity = level;
        }
    }
}
