// Stands in for Prism 4's Microsoft.Practices.Prism.Logging: the logger facade the bootstrapper writes to.
using System;
using System.Globalization;
using System.IO;

namespace Microsoft.Practices.Prism.Logging
{
    public enum Category { Debug, Exception, Info, Warn }

    public enum Priority { None, High, Medium, Low }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    /// <summary>Writes each message as one line to a text writer (the console by default).</summary>
    public class TextLogger : ILoggerFacade
    {
        private readonly TextWriter writer;

        public TextLogger() : this(Console.Out) { }

        public TextLogger(TextWriter writer) { this.writer = writer; }

        public void Log(string message, Category category, Priority priority)
        {
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{1}: {2}. Priority: {3}. Timestamp:{0:u}.",
                DateTime.Now, category.ToString().ToUpper(CultureInfo.InvariantCulture), message, priority));
        }
    }
}
