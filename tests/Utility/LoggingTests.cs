/*
 * Tests the static Logger with a temporary log file per test instance. Because Logger's settings
 * and events are static, Dispose restores file logging, the file path and the base verbosity after
 * each test, and handlers are detached before the test ends.
 */
using System;
using System.IO;
using DravoNia.Utility;
using Xunit;

namespace ValbeVio.Tests.Utility
{
	public class LoggingTests : IDisposable
	{
		/// <summary>
		/// The GUID in the file name keeps test instances from sharing a log file.
		/// </summary>
		readonly string path = Path.Combine(Path.GetTempPath(), "utiltests-" + Guid.NewGuid().ToString("N") + ".log");
		readonly Level oldLevel = Logger.BaseVerbosity;

		public void Dispose()
		{
			Logger.FileLogging = false;
			Logger.LogFilePath = null;
			Logger.BaseVerbosity = oldLevel;
			// Removes the log and its prev.log sibling (Path.ChangeExtension turns x.log into
			// x.prev.log); any exception is swallowed so cleanup cannot fail the test.
			try { File.Delete(path); File.Delete(Path.ChangeExtension(path, "prev.log")); } catch { }
		}

		[Fact]
		public void MessagesAtOrAboveTheVerbosityGoToTheLogFile()
		{
			Logger.LogFilePath = path;
			Logger.FileLogging = true;
			Logger.BaseVerbosity = Level.Warning;
			var msg = new LogMessenger("Tester");
			string seen = null;
			EventHandler<LogMessageEventArgs> onError = (s, e) => seen = e.Message;
			// Detached in the finally block so the static event does not keep this handler after
			// the test.
			Logger.Error += onError;
			try
			{
				msg.Error("disk {0} failed", 2);
				msg.Warning("low space");
				msg.Debug("hidden detail");
			}
			finally { Logger.Error -= onError; }
			Logger.FileLogging = false;

			string text = File.ReadAllText(path);
			// Each line carries a level letter and the messenger's name, with the format arguments
			// filled in; Debug is below the Warning threshold, so it is not written.
			Assert.Contains("E Tester: disk 2 failed", text);
			Assert.Contains("W Tester: low space", text);
			Assert.DoesNotContain("hidden detail", text);
			Assert.Equal("disk 2 failed", seen);
		}

		[Fact]
		public void UnwritableLogFileLeavesFileLoggingOff()
		{
			// The path puts a directory under the log file's own name, which does not exist, so
			// switching file logging on fails and the property reads back false.
			Logger.LogFilePath = Path.Combine(path, "no", "such", "dir.log");
			Logger.FileLogging = true;
			Assert.False(Logger.FileLogging);
		}
	}
}
