/*
 * Collects log messages and plot points for the whole program through static state that is guarded
 * by the single gate lock. A log call is filtered against BaseVerbosity and formatted by
 * logInternal into one block of text: an optional timestamp, a level letter, the source, the
 * message, and PrettyPrinter output for each data item with dashed rules between them. That block
 * is written to LogStream and, when FileLogging is on, to the log file, and then announced through
 * the per-level events. Plot calls add PlotPoint values to a buffer. SavePlots and LoadPlots move
 * that buffer to and from a file through FileUtil, and GetPlots groups, sorts and draws it as one
 * chart per group in a Windows Forms window. LogConfigurator exposes a subset of these settings by
 * key name, and DisableAssertDialog reroutes Debug assertion failures into the log or into
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Dundas.Charting.WinControl;

namespace DravoNia.Utility {
    public static class Logger {
        /// <summary>
        /// Series name kept by every PlotPoint built without a series argument; the matching group
        /// default is "Default".
        /// </summary>
        public const string DefaultSeries = "default";

        [Serializable]
        public class PlotPoint : IComparable<PlotPoint>, ISerializable {
            public string Group {
                get { return group; }
                // Trimming happens on every assignment, so " cpu " and "cpu" land in the same
                // group, and a null group or series throws NullReferenceException here.
                set { group = value.Trim(); }
            }
            public string Series {
                get { return series; }
                set { series = value.Trim(); }
            }
            public IComparable XValue {
                get { return x; }
                set { x = value; }
            }
            public IComparable YValue {
                get { return y; }
                set { y = value; }
            }
            private string group = "Default";
            private string series = DefaultSeries;
            private IComparable x, y;
            /// <summary>
            /// Next automatic x value per series name, created lazily by GetNextIndex and rebuilt
            /// by LoadPlots. It is keyed by series alone, so a series called "load" in two
            /// different groups shares one counter.
            /// </summary>
            internal static Dictionary<string, int> SeriesIndexes;
            
            public PlotPoint(
                string group, string series, IComparable x, IComparable y) {
                // Properties rather than fields are assigned so the trimming rules apply to
                // constructor arguments too.
                this.Group = group;
                this.Series = series;
                this.XValue = x;
                this.YValue = y;
            }
            public PlotPoint(string group, string series, IComparable y) {
                this.Group = group;
                this.Series = series;
                // Series must be set before this call because the counter is looked up under the
                // trimmed name.
                this.XValue = GetNextIndex(this.Series);
                this.YValue = y;
            }
            public PlotPoint(string series, IComparable x, IComparable y) {
                this.Series = series;
                this.XValue = x;
                this.YValue = y;
            }
            public PlotPoint(string series, IComparable y) {
                this.Series = series;
                this.XValue = GetNextIndex(this.Series);
                this.YValue = y;
            }
            public PlotPoint(IComparable x, IComparable y) {
                this.XValue = x;
                this.YValue = y;
            }
            public PlotPoint(IComparable y) {
                // No series argument here, so the counter for the "default" series advances.
                this.XValue = GetNextIndex(this.Series);
                this.YValue = y;
            }
            public PlotPoint() {
                // Both values start as boxed double NaN; constructors that take no x or no y leave
                // those fields null instead.
                this.x = this.y = double.NaN;
            }
            public PlotPoint(SerializationInfo info, StreamingContext context) {
                // Called by the formatter during deserialization; the work is done in
                // SetObjectData.
                SetObjectData(info, context);
            }
            public void GetObjectData(SerializationInfo info, StreamingContext context) {
                info.AddValue("group", this.group);
                info.AddValue("series", this.series);
                // The type names are stored so SetObjectData can request each value back as the
                // same type. A null x or y throws at this GetType call, so only points with both
                // values set can be saved.
                info.AddValue("xType", this.x.GetType().FullName);
                info.AddValue("yType", this.y.GetType().FullName);
                info.AddValue("x", this.x);
                info.AddValue("y", this.y);
            }
            public void SetObjectData(SerializationInfo info, StreamingContext context) {
                this.group = info.GetString("group");
                this.series = info.GetString("series");
                // Type.GetType is given only a full name without an assembly, which resolves core
                // types such as System.Int32, System.Double and System.String.
                this.x = (IComparable)info.GetValue("x", Type.GetType(info.GetString("xType")));
                this.y = (IComparable)info.GetValue("y", Type.GetType(info.GetString("yType")));
            }
            /// <summary>
            /// Orders by group, then series, then x, then y, each through its own CompareTo.
            /// Compared values must be mutually comparable: Int32.CompareTo(object) throws
            /// ArgumentException when handed a Double, so a series mixing 3 and 3.0 as x values
            /// cannot be sorted.
            /// </summary>
            public int CompareTo(PlotPoint other) {
                int cmp = this.group.CompareTo(other.Group);
                if (cmp != 0) { return cmp; }
                cmp = this.series.CompareTo(other.Series);
                if (cmp != 0) { return cmp; }
                cmp = this.x.CompareTo(other.XValue);
                if (cmp != 0) { return cmp; }
                cmp = this.y.CompareTo(other.YValue);
                return cmp;
            }
            public override string ToString() {
                // For example, a point in the default group and series with x 3 and y 1.5 prints
                // as Default:default:3,1.5.
                return string.Format("{0}:{1}:{2},{3}", this.group, this.series, this.x, this.y);
            }
            /// <summary>
            /// Returns the current count for the series and stores count plus one. Tracing "load":
            /// the first call finds no entry, keeps 0, stores 1 and returns 0; the next returns 1
            /// and stores 2. The very first call skips the lookup because the dictionary has just
            /// been created and is empty.
            /// </summary>
            private static int GetNextIndex(string series) {
                int curCount = 0;
                if (SeriesIndexes == null) { SeriesIndexes = new Dictionary<string, int>(); } 
                else { SeriesIndexes.TryGetValue(series, out curCount); }
                SeriesIndexes[series] = curCount + 1;
                return curCount;
            }
        }
        /// <summary>
        /// Stays null until the first Plot or LoadPlots; every read or write of it happens under
        /// gate.
        /// </summary>
        private static List<PlotPoint> plotBuffer = null;
        /// <summary>
        /// Empty means no save file has been chosen yet. SavePlots() fills it with a temp file
        /// name, ClearPlots empties it again after deleting the file, and LogConfigurator can set
        /// it directly.
        /// </summary>
        private static string SavedPlotsLocation = "";
        /// <summary>
        /// Every Plot overload builds a PlotPoint and funnels into Plot(PlotPoint); overloads
        /// without an x value take the next automatic index for their series.
        /// </summary>
        public static void Plot(string group, string series, IComparable xValue, IComparable yValue) {
            Plot(new PlotPoint(group, series, xValue, yValue));
        }
        public static void Plot(string group, string series, IComparable yValue) {
            Plot(new PlotPoint(group, series, yValue));
        }
        public static void Plot(string series, IComparable xValue, IComparable yValue) {
            Plot(new PlotPoint(series, xValue, yValue));
        }
        public static void Plot(string series, IComparable yValue) {
            Plot(new PlotPoint(series, yValue));
        }
        public static void Plot(IComparable xValue, IComparable yValue) {
            Plot(new PlotPoint(xValue, yValue));
        }
        public static void Plot(IComparable yValue) {
            Plot(new PlotPoint(yValue));
        }

        public static void Plot(PlotPoint plotPoint) {
            lock (gate) {
                // The list is created inside the lock so two threads plotting first at the same
                // time cannot each create their own list and lose points.
                if (plotBuffer == null) { plotBuffer = new List<PlotPoint>(); }
                plotBuffer.Add(plotPoint);
            }
        }

        public static void SavePlots() {
            lock (gate) {
                // Whitespace counts as unset here, so a blank configured location also falls back
                // to a temp file.
                if (string.IsNullOrWhiteSpace(SavedPlotsLocation)) {
                    // Path.GetTempFileName creates an empty file and returns its path. Storing it
                    // means later calls to SavePlots(), LoadPlots() and ClearPlots() all work on
                    // that same file.
                    SavedPlotsLocation = Path.GetTempFileName();
                }
                SavePlots(SavedPlotsLocation);
            }
        }

        public static void SavePlots(string path) {
            lock (gate) {
                try {
                    // Serializes the live buffer, which is null if nothing has been plotted or
                    // loaded yet. Failures are logged at Error and not rethrown.
                    FileUtil.Serialize(plotBuffer, path);
                } catch (Exception ex) { 
                    LogException(Level.Error, "Logger.SavePlots()", "Unable to save plots.", ex);
                }
            }
        }

        public static void LoadPlots() {
            // An empty or missing path makes LoadPlots(path) return at once.
            LoadPlots(SavedPlotsLocation);
        }

        public static void LoadPlots(string path) {
            // A missing file leaves the current buffer untouched rather than clearing it.
            if (!File.Exists(path)) { return; }
            lock (gate) {
                try {
                    // The loaded list replaces the buffer entirely; points plotted before the load
                    // are discarded.
                    plotBuffer = (List<PlotPoint>)FileUtil.Deserialize(path);
                    plotBuffer.Sort();
                    // The counters are rebuilt from the loaded data so new auto-indexed points
                    // continue after the saved ones instead of restarting at 0.
                    PlotPoint.SeriesIndexes = new Dictionary<string, int>();
                    // After sorting, points run in ascending x within each group and series, so
                    // walking backwards meets a large x first, and only the first hit per series
                    // is kept. For example, int x values 0 through 4 in series "load" set its next
                    // index to 5. Points whose x is not an int are passed over.
                    for (int i = plotBuffer.Count - 1; i >= 0; i--) {
                        var plot = plotBuffer[i];
                        if (!PlotPoint.SeriesIndexes.ContainsKey(plot.Series) &&
                            plot.XValue is int) { 
                            PlotPoint.SeriesIndexes[plot.Series] = (int)plot.XValue + 1;
                        }
                    }
                } catch (Exception ex) {
                    LogException(Level.Error, "Logger.LoadPlots()", "Unable to load plots.", ex);
                    // After a failed load, the buffer is emptied and the saved file is deleted, so
                    // the same file is not read again.
                    ClearPlots();
                }
            }
        }

        public static void ClearPlots() {
            lock (gate) {
                // PlotPoint.SeriesIndexes is left as is, so automatic x values keep counting up
                // from where they were.
                if (plotBuffer != null) { plotBuffer.Clear(); }
                if (SavedPlotsLocation != null && SavedPlotsLocation != "") {
                    try {
                        File.Delete(SavedPlotsLocation);
                        // The path is reset only after a successful delete, so the next
                        // SavePlots() picks a new temp file; if deletion fails, the old path is
                        // kept and the failure is logged at Note.
                        SavedPlotsLocation = "";
                    } catch (Exception ex) {
                        LogException(Level.Note, "Logger.ClearPlots()", "Unable to delete saved plots.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the buffer into group name, then series name, then a list of points, with both
        /// levels in a SortedDictionary so charts and series come out ordered by name. The lists
        /// are new, but they hold the same PlotPoint objects as the buffer; an empty or
        /// never-created buffer gives an empty result.
        /// </summary>
        private static SortedDictionary<string, SortedDictionary<string, List<PlotPoint>>> CompilePlots() {
            lock (gate) {
                var compiled = new SortedDictionary<string, SortedDictionary<string, List<PlotPoint>>>();
                if (plotBuffer == null) { return compiled; }
                foreach (var plot in plotBuffer) {
                    SortedDictionary<string, List<PlotPoint>> groupDict;
                    compiled.TryGetValue(plot.Group, out groupDict);
                    if (groupDict == null) {
                        groupDict = new SortedDictionary<string, List<PlotPoint>>();
                        compiled[plot.Group] = groupDict;
                    }
                    List<PlotPoint> series;
                    groupDict.TryGetValue(plot.Series, out series);
                    if (series == null) {
                        series = new List<PlotPoint>();
                        groupDict[plot.Series] = series;
                    }
                    series.Add(plot);
                }
                foreach (var group in compiled.Values) {
                    foreach (var series in group.Values) {
                        // Within one group and series, CompareTo orders by x and then y, so each
                        // line is drawn left to right.
                        series.Sort();
                    }
                }
                return compiled;
            }
        }

        /// <summary>
        /// Only a double x with a double y yields "Point"; every other pairing, including
        /// unrecognised types, yields "Line".
        /// </summary>
        private static string DetermineChartType(PlotPoint p) {
            if (p.XValue is int) {
                if (p.YValue is int) {
                    return "Line";
                } else if (p.YValue is double) {
                    return "Line";
                } else if (p.YValue is string) {
                    return "Line";
                }
            } else if (p.XValue is double) {
                if (p.YValue is int) {
                    return "Line";
                } else if (p.YValue is double) {
                    return "Point";
                } else if (p.YValue is string) {
                    return "Line";
                }
            }
            return "Line";
        }

        /// <summary>
        /// Only the two chart types chosen above get a 6-pixel circle marker; other chart types
        /// passed in through seriesChartTypes keep the chart's default markers.
        /// </summary>
        private static void SetMarkerStyle(Series s) {
            switch (s.ChartType) {
                case "Line":
                case "Point":
                    s.MarkerStyle = MarkerStyle.Circle;
                    s.MarkerSize = 6;
                    break;
            }
        }

        /// <summary>
        /// Shows the currently logged plots in a new window.
        /// </summary>
        public static void ShowPlots() {
                // Any exception while building or showing the window is logged at Debug instead of
                // reaching the caller.
                try {
                    var f = GetPlots(null);
                    // On close, the user is offered a PNG save for each chart in turn. Cancelling
                    // one dialog skips all the remaining charts. The check looks only at the first
                    // control, so the "No Data" label window returns without a dialog.
                    f.FormClosing += (sender, e) => {
                        if (f.Controls.Count == 0 || !(f.Controls[0] is Chart)) { return; }
                        if (((Chart)f.Controls[0]).Series.Count == 0) { return; }
                        // One dialog is reused for every chart, so a folder picked for one chart
                        // is offered again for the next.
                        var sfd = new SaveFileDialog();
                        foreach (Chart c in f.Controls) {
                            // Charts are titled by group, so charts for the "Default" group are
                            // named after their first series instead, e.g. "load.png".
                            sfd.FileName = StringUtil.With("{}.png",
                                c.Title != "Default" ? c.Title : c.Series[0].Name);
                            if (sfd.ShowDialog() != DialogResult.OK) {
                                return;
                            }
                            c.SaveAsImage(sfd.FileName, ChartImageFormat.Png);
                        }
                    };
                    // Show returns immediately, and the window runs on the calling thread's
                    // message loop; the save prompts appear only when the user closes it.
                    f.Show();
                } catch (Exception ex) {
                    Log(Level.Debug, "ShowPlots", ex.ToString());
                }
        }

        /// <summary>
        /// Passing null lets DetermineChartType pick each series' chart type.
        /// </summary>
        public static Form GetPlots() {
            return GetPlots(null);
        }

        /// <summary>
        /// Builds, but does not show, a window holding one chart per plot group, stacked top to
        /// bottom. seriesChartTypes maps a series name to a chart type name and overrides the
        /// automatic choice for that name in every group.
        /// </summary>
        public static Form GetPlots(Dictionary<string, string> seriesChartTypes) {
            var allLogs = CompilePlots();

            const int width = 400;
            const int height = 300;

            var plotLocation = 0;

            var plotWindow = new Form();
            plotWindow.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            plotWindow.BackColor = Color.White;
            plotWindow.Text = "Log Plots";

            // With nothing plotted, the window holds only a centred "No Data" label, which
            // ShowPlots checks for before offering to save.
            if (allLogs.Count == 0) {
                plotWindow.Controls.Add(new Label() {
                    Text = "No Data",
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleCenter,
                });
                return plotWindow;
            }

            // Each group gets 300 pixels plus 20 of margin, so three groups give a 400 by 960
            // window.
            plotWindow.Size = new Size(width, (height + 20) * allLogs.Count);

            bool first = true;
            foreach (var logGroup in allLogs.Keys) {
                var chart = new Chart();
                chart.Title = logGroup;
                var area = new ChartArea();
                area.AxisX.MajorGrid.LineColor = Color.Gainsboro;
                area.AxisY.MajorGrid.LineColor = Color.Gainsboro;
                area.CursorX.UserSelection = true;
                area.CursorY.UserSelection = true;
                area.AxisX.View.Zoomable = true;
                area.AxisY.View.Zoomable = true;
                chart.ChartAreas.Add(area);
                try {
                    var plotBatch = allLogs[logGroup];
                    foreach (var seriesKey in plotBatch.Keys) {
                        var plots = plotBatch[seriesKey];
                        var series = new Series(seriesKey);
                        if (seriesChartTypes != null && seriesChartTypes.ContainsKey(seriesKey)) {
                            series.ChartType = seriesChartTypes[seriesKey];
                        } else {
                            // The first point after sorting, the one with the smallest x, decides
                            // the type for the whole series.
                            series.ChartType = DetermineChartType(plots[0]);
                        }
                        SetMarkerStyle(series);
                        chart.Series.Add(series);
                        foreach (var plot in plots) {
                            series.Points.AddXY(plot.XValue, plot.YValue);
                        }
                    }

                    // The position advances only for groups that build without error, so a skipped
                    // group leaves no gap, though the window height still counts it.
                    chart.Location = new Point(0, plotLocation);
                    plotLocation += height;
                    chart.Size = new Size(width, height);
                    // Every chart is anchored to bottom, left and right, and only the first also
                    // to the top. Resizing therefore stretches the first chart and keeps the
                    // others at a fixed distance from the bottom edge.
                    chart.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                    if (first) {
                        chart.Anchor |= AnchorStyles.Top;
                        first = false;
                    }
                    plotWindow.Controls.Add(chart);
                } catch (Exception ex) {
                    // A group whose series fail to build is logged at Note and left out of the
                    // window, and the loop moves on to the next group.
                    LogException(Level.Note, "Logger.ChartPlots()", "Skipping group " + logGroup, ex);
                    continue;
                }
            }

            return plotWindow;
        }

        /// <summary>
        /// If enabled, all log messages start with a timestamp formatted according to
        /// this string, which may change over time.  Setting this value to null
        /// rever's to the default, and setting it to other ill-formatted values 
        /// is ignored.
        /// </summary>
        public static string TimeStampFormatString {
            [DebuggerStepThrough]
            get { return timeFmt; }
            set {
                // Null restores the same default format that timeFmt starts with.
                if (value == null) {
                    timeFmt = "[{0:yyyy-MM-dd z HH:mm}]";
                    return;
                }
                try {
                    // A trial format against the current time validates the string. A format such
                    // as "{1}" throws FormatException, which the empty catch swallows, leaving the
                    // previous format in place.
                    string.Format(value, DateTime.Now);
                    timeFmt = value;
                } catch { }
            }
        }

        /// <summary>
        /// Determines whether all log messages get mirrored to the file
        /// specified by LogFilePath.  
        /// </summary>
        public static bool FileLogging {
            // Taking gate here works even from code already holding it, because Monitor locks are
            // reentrant for the owning thread; the setter and logInternal both rely on this.
            get { bool lockTaken = false; try {
                    Monitor.Enter(gate, ref lockTaken);
                    return logFile != null && logFile.BaseStream.CanWrite; 
                } finally { if (lockTaken) { Monitor.Exit(gate); } }
            }
            set {
                lock (gate) {
                    // Setting the current value again does nothing, so enabling twice neither
                    // reopens nor truncates the file.
                    if (value != FileLogging) {
                        if (value) {
                            // An unset path becomes "app.log", relative to the current working
                            // directory.
                            if (string.IsNullOrEmpty(LogFilePath)) { LogFilePath = "app.log"; }
                            if (AlwaysStartNewFile && File.Exists(LogFilePath)) {
                                try {
                                    // The previous log is kept one generation back: "app.log"
                                    // becomes "app.prev.log", replacing any older one. Errors here
                                    // are ignored, and the delete below removes the old log if the
                                    // move failed.
                                    var prevFile = Path.ChangeExtension(LogFilePath, "prev.log");
                                    File.Delete(prevFile);
                                    File.Move(LogFilePath, prevFile);
                                } catch { }
                                try { File.Delete(LogFilePath); } catch { }
                            }
                            try {
                                logFile = File.CreateText(LogFilePath);
                                // The opening line is the timestamp alone, and lastStamp is set so
                                // a message within TimeStampInterval gets no second stamp.
                                lastStamp = DateTime.Now;
                                logFile.WriteLine(timeFmt, lastStamp);
                            } catch (Exception e) {
                                logFile = null;
                                // This runs while gate is held. Since logFile is null again,
                                // FileLogging reads false and this message goes only to LogStream.
                                Log(Level.Debug, "Logger",
                                    string.Format("Could not open {0} for writing ({1}).",
                                                  LogFilePath, e.Message));
                            }
                        } else {
                            // A closing timestamp line is written and the buffered text flushed
                            // before the writer is closed.
                            logFile.WriteLine(timeFmt, DateTime.Now);
                            logFile.Flush();
                            logFile.Close();
                            logFile = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To prevent unnecessary PrettyPrinter'ing of data, associated with verbose logging,
        /// a base verbosity may be established, that completely ignores logging requests
        /// above this level.
        /// </summary>
        public static Level BaseVerbosity {
            [DebuggerStepThrough]
            get { return baseVerbosity; }
            set {
                // The event fires only on an actual change, with a null sender and outside any
                // lock. Copying the delegate first keeps a concurrent unsubscribe from leaving a
                // null to invoke.
                if (value != baseVerbosity) {
                    baseVerbosity = value;
                    var handler = VerbosityChanged;
                    if (handler != null) { handler(null, new VerbosityChangedEventArgs(BaseVerbosity)); }
                }
            }
        }

        /// <summary>
        /// When this value is false, the log designates a flush for every Debug message, 
        /// and every 5 seconds for lower-level messages.
        /// </summary>
        public static bool AlwaysFlush {
            get { return alwaysFlush; }
            set { alwaysFlush = value; }
        }

        public static void Reinit() {
            lock (gate) {
                // Picks up whatever Console.Out currently is, for example after Console.SetOut has
                // redirected the console.
                LogStream = Console.Out;
            }
        }

        public static void Dispose() {
            lock (gate) {
                // Closes the log file with its closing timestamp; any failure is swallowed.
                try { FileLogging = false; } catch { }
            }
        }

        //used for the configuration file.
        public class LogConfigurator : Configurator {
            /// <summary>
            /// Keys lists the names the indexer understands; other keys read as null and are
            /// ignored on write.
            /// </summary>
            public LogConfigurator() : base("Logger") { }
            public override string[] Keys { get {
                return new string[] {
                    "FileLogging", 
                    "BaseVerbosity", "EnableTimingOutput",
                    "MaxDataSize", "MaxDataDepth", "SavedPlotsLocation",
                    "TimeStampEveryLine",
                };
            } }
            public override object this[string key] {
                get {
                    switch (key) {
                        case "FileLogging": return Logger.FileLogging;
                        case "BaseVerbosity": return Logger.BaseVerbosity;
                        case "EnableTimingOutput": return Logger.EnableTimingOutput;
                        case "MaxDataSize": return PrettyPrinter.MaxCount;
                        case "MaxDataDepth": return PrettyPrinter.MaxIndent;
                        case "SavedPlotsLocation": return Logger.SavedPlotsLocation;
                        // Reported as true only when the interval is exactly zero, which the
                        // setter below produces.
                        case "TimeStampEveryLine": return Logger.TimeStampInterval == TimeSpan.Zero;
                        default: return null;
                    }
                }
                // Each value is unboxed with a direct cast, so it must arrive as exactly that
                // boxed type. For example, a boxed int for MaxDataSize works, but a long or a
                // string throws InvalidCastException.
                set {
                    switch (key) {
                        case "FileLogging": Logger.FileLogging = (bool)value; break;
                        case "BaseVerbosity": Logger.BaseVerbosity = (Level)value; break;
                        case "EnableTimingOutput": Logger.EnableTimingOutput = (bool)value; break;
                        case "MaxDataSize": PrettyPrinter.MaxCount = (int)value; break;
                        case "MaxDataDepth": PrettyPrinter.MaxIndent = (int)value; break;
                        case "SavedPlotsLocation": Logger.SavedPlotsLocation = (string)value; break;
                        case "TimeStampEveryLine":
                            // True stamps every line with seconds precision. False restores the
                            // two-minute interval and, through the null, the default format.
                            Logger.TimeStampInterval = (bool)value ? TimeSpan.Zero : TimeSpan.FromMinutes(2);
                            Logger.TimeStampFormatString = (bool)value ? "{0:yyyy-MM-dd HH:mm:ss}" : null;
                            break;
                        default: break;
                    }
                }
            }
        }

        /// <summary>
        /// Events are fired when a log message of the appropriate level is logged.
        /// They fire on the thread that logs the message, and it is
        /// the responsibility of event handlers to ensure proper synchronization.
        /// </summary>
        public static event EventHandler<LogMessageEventArgs> Error;
        /// <summary>
        /// Events are fired when a log message of the appropriate level is logged.
        /// They fire on the thread that logs the message, and it is
        /// the responsibility of event handlers to ensure proper synchronization.
        /// </summary>
        public static event EventHandler<LogMessageEventArgs> Warn;
        /// <summary>
        /// Events are fired when a log message of the appropriate level is logged.
        /// They fire on the thread that logs the message, and it is
        /// the responsibility of event handlers to ensure proper synchronization.
        /// </summary>
        public static event EventHandler<LogMessageEventArgs> Note;
        /// <summary>
        /// Events are fired when a log message of the appropriate level is logged.
        /// They fire on the thread that logs the message, and it is
        /// the responsibility of event handlers to ensure proper synchronization.
        /// </summary>
        public static event EventHandler<LogMessageEventArgs> Debug;
        /// <summary>
        /// Events are fired when a log message of the appropriate level is logged.
        /// They fire on the thread that logs the message, and it is
        /// the responsibility of event handlers to ensure proper synchronization.
        /// </summary>
        public static event EventHandler<LogMessageEventArgs> Info;
        /// <summary>
        /// Events are fired when a log message of the appropriate level is logged.
        /// They fire on the thread that logs the message, and it is
        /// the responsibility of event handlers to ensure proper synchronization.
        /// </summary>
        public static event EventHandler<LogMessageEventArgs> Trace;
        /// <summary>
        /// Events are fired when BaseVerbosity is changed. They fire on the
        /// thread that makes the change, and it is
        /// the responsibility of event handlers to ensure proper synchronization.
        /// </summary>
        public static event EventHandler<VerbosityChangedEventArgs> VerbosityChanged;
        

        /// <summary>
        /// Single lock for the plot buffer, the log file, LogStream writes and the saved-plots
        /// path. It is taken recursively in several places, which Monitor allows.
        /// </summary>
        private static object gate = new Object();
        /// <summary>
        /// Console output by default, and Reinit resets it. Every log message is written here
        /// whether or not file logging is on.
        /// </summary>
        internal static TextWriter LogStream = Console.Out;
        /// <summary>
        /// Together with FileLogging being true, setting this field to a nonempty
        /// string causes all log messages also to be written to the designated file.
        /// By default, each time the program runs, the new log file replaces any
        /// other log file of the same name, unless AlwaysStartNewFile is false.
        /// </summary>
        public static string LogFilePath = null;

        /// <summary>
        /// Time of the last throttled flush of verbose messages; MinValue means the next such
        /// message flushes at once.
        /// </summary>
        private static DateTime lastTraceFlush = DateTime.MinValue;

        /// <summary>
        /// To reduce spurious timestamps, you may enter an interval representing
        /// a not-so-meaningful stretch of logging (default is no more often than.
        /// every two minutes).  If this property is TimeSpan.Zero, then the 
        /// timestamp appears on every logged line (including embedded newlines).
        /// </summary>
        public static TimeSpan TimeStampInterval = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Time of the last heading timestamp, updated by logInternal and when the file is opened;
        /// MinValue forces a stamp on the first message.
        /// </summary>
        private static DateTime lastStamp = DateTime.MinValue;
        private static string timeFmt = "[{0:yyyy-MM-dd z HH:mm}]";
        private static StreamWriter logFile = null;
        /// <summary>
        /// Messages whose level compares above this value are dropped in logInternal.
        /// </summary>
        private static Level baseVerbosity = Level.Everything;

        public static bool LogEventsEnabled = true;
        public static bool EnableTimingOutput = true;
        public static bool EnableVerbosityPrefix = true;
        public static bool EnableSourcePrefix = true;

        public static bool AlwaysStartNewFile = true;
        private static bool alwaysFlush = false;

        /// <summary>
        /// Passes no data items, so only the heading and message are written.
        /// </summary>
        public static void Log(Level level, string source, string message) {
            logInternal(level, source, message, null);
        }

        /// <summary>
        /// The exception is not part of the console text: logInternal appends its PrettyPrinter
        /// form to the file only and hands the object to event handlers.
        /// </summary>
        public static void LogException(Level level, string source, string message, Exception exception) {
            logInternal(level, source, message, null, exception);
        }

        /// <summary>
        /// Each data item is pretty-printed under the message between dashed rules. A call with no
        /// extra arguments binds to the three-argument overload instead.
        /// </summary>
        public static void Log(Level level, string source, string message, params object[] datalist) {
            logInternal(level, source, message, datalist);
        }

        /// <summary>
        /// Builds the whole entry in one StringBuilder and writes it in a single call under the
        /// lock, so entries from different threads do not interleave. Each data item is followed by
        /// a rule of dashes as wide as the heading.
        /// </summary>
        private static void logInternal(Level level, string source, string message, object[] datalist, Exception exception = null) {
            var verbosity = BaseVerbosity;
            // Level.None is never written. When the base verbosity is Level.Timing, only Timing
            // messages pass, whatever the ordering of the other levels.
            if (level > verbosity || level == Level.None) { return; }
            if (verbosity == Level.Timing && level != Level.Timing) { return; }
            var sb = new StringBuilder(128);
            
            //Heading line
            int lineLen = 0;
            var now = DateTime.Now;
            // TimeSpan.MaxValue turns stamps off, and zero or negative puts the stamp in front of
            // every entry on the same line. Otherwise the stamp gets its own line once the
            // interval has passed since the last one.
            if (TimeStampInterval != TimeSpan.MaxValue) {
                if (TimeStampInterval <= TimeSpan.Zero) {
                    sb.AppendFormat(timeFmt, now).Append(' ');
                } else if (lastStamp == DateTime.MinValue || now - lastStamp > TimeStampInterval) {
                    sb.AppendFormat(timeFmt, now).Append('\n');
                    lastStamp = now;
                    // lineLen records where the stamp line ends, so the heading width computed
                    // below excludes it.
                    lineLen = sb.Length;
                }
            }
            

            EventHandler<LogMessageEventArgs> handler = null;
            if (EnableVerbosityPrefix) {
                switch (level) {
                    case Level.Error: sb.Append("E "); break;
                    case Level.Warning: sb.Append("W "); break;
                    case Level.Note: sb.Append("N "); break;
                    case Level.Debug: sb.Append("D "); break;
                    case Level.Info: sb.Append("I "); break;
                    case Level.Everything: sb.Append("T "); break;
                    case Level.Timing: sb.Append("M "); break;
                }
            }
            // Timing messages have no event of their own and are raised through Debug.
            switch (level) {
                case Level.Error: handler = Error; break;
                case Level.Warning: handler = Warn; break;
                case Level.Note: handler = Note; break;
                case Level.Debug: handler = Debug; break;
                case Level.Info: handler = Info; break;
                case Level.Everything: handler = Trace; break;
                case Level.Timing: handler = Debug; break;
            }
            // Without the prefix or with an empty source, source becomes null, which hides it from
            // event handlers and selects the no-source layouts below.
            if (EnableSourcePrefix && !string.IsNullOrEmpty(source)) {
                sb.Append(source).Append(':');
            } else { source = null; }
            // This is now the width of the heading after any stamp line; for example, "E Net:"
            // gives 6.
            lineLen = sb.Length - lineLen;

            bool hasData = (datalist != null && datalist.Length > 0);
            // Trimming also removes a trailing newline, so a message ending in "\n" with no other
            // newline is laid out as a single line.
            if (!string.IsNullOrEmpty(message)) { message = message.Trim(); }
            if (string.IsNullOrEmpty(message)) {
                if (source == null) {
                    if (!hasData) {
                        // With no stamp, a heading of just "E " (length 2) means nothing would be
                        // written, so the entry is dropped. With a per-entry stamp, the level
                        // letter and space are removed and the stamp's trailing space becomes the
                        // newline, leaving a stamp-only line.
                        if (sb.Length == 2) { 
                            return; // there was nothing to write here
                        } else {
                            sb.Remove(sb.Length-2, 2);
                            sb[sb.Length-1] = '\n'; 
                        }
                    } else {
                        // Writes "E --" as the heading and widens lineLen by 2 so the rules under
                        // the data match it.
                        sb.Append("--\n"); lineLen += 2;
                    }
                } else if (!hasData) { 
                    // The trailing ':' of the source becomes the line end, so "E Net:" is written
                    // as "E Net".
                    sb[sb.Length-1] = '\n'; 
                } else { 
                    // With data, "E Net:" is written over a six-dash rule.
                    sb.Append('\n').Append('-', lineLen).Append('\n'); 
                }
                message = null; // if it was originally just whitespace, empty it
            } else {
                var endlineInd = message.IndexOf('\n');
                if (endlineInd == -1) {
                    // A space follows a source prefix. After a bare "E " (width 2), none is added
                    // because the prefix already ends in a space.
                    if (lineLen > 2) { sb.Append(' '); lineLen++; }
                    sb.Append(message).Append('\n');
                    // The rule under a one-line heading spans it: "E Net:" plus a space plus
                    // "timeout" gives 6 + 1 + 7 = 14 dashes.
                    if (hasData) {
                        lineLen += message.Length;
                        sb.Append('-', lineLen).Append('\n');
                    }
                } else {
                    int startInd = endlineInd + 1;
                    int maxLineLen = lineLen + 2;
                    // With a source, the heading stays on its own line, underlined to its width,
                    // and the message follows.
                    if (source != null) {
                        sb.Append('\n').Append('-', lineLen);
                    } else {
                        // Without a source, the rule width is the longest of the lines after the
                        // first that end in a newline, and at least the heading width plus 2. For
                        // "W " and "a\nbbbbbb\ncc", only "bbbbbb" is measured, so the heading
                        // becomes "W ----" and all rules are 6 dashes.
                        while ((endlineInd = message.IndexOf('\n', startInd)) != -1) {
                            maxLineLen = Math.Max(maxLineLen, endlineInd - startInd);
                            startInd = endlineInd + 1;
                        }
                        sb.Append('-', maxLineLen - lineLen);
                        lineLen = maxLineLen;
                    }
                    sb.Append('\n').Append(message).Append('\n');
                    sb.Append('-', lineLen).Append('\n');
                }
            }

            if (hasData) {
                // The StringWriter writes straight into sb, so PrettyPrinter output lands in the
                // entry being built.
                var writer = new StringWriter(sb);
                foreach (var data in datalist) {
                    try { 
                        PrettyPrinter.WriteLine(data, writer); 
                    } catch (Exception e) { 
                        // A data item that fails to print leaves its error message in angle
                        // brackets instead of aborting the entry.
                        sb.AppendFormat("<<<{0}>>>", e.Message).Append('\n'); 
                    }
                    // Trailing blank lines are cut so exactly one newline follows the last printed
                    // text, turning "x\n\n\n" into "x\n". Text that ends without a newline is left
                    // as is.
                    for (int i = sb.Length - 1; i >= 0; i--) {
                        if (sb[i] != '\n') { 
                            if (i < sb.Length - 2) { sb.Remove(i + 2, sb.Length - (i + 2)); }
                            break;
                        }
                    }
                    sb.Append('-', lineLen).Append('\n');
                }
            }

            var str = sb.ToString();
            
            lock (gate) {
                LogStream.Write(str);
                // Reading FileLogging inside the lock cannot deadlock because the getter re-enters
                // the same lock.
                if (FileLogging) {
                    logFile.Write(str);
                    if (exception != null) { logFile.Write(PrettyPrinter.Format(exception)); }
                    // Levels that compare below Debug, or any level when AlwaysFlush is set, flush
                    // every entry. The rest flush at most once every five seconds, so up to five
                    // seconds of verbose output can sit in the writer's buffer.
                    if (level < Level.Debug || AlwaysFlush) { logFile.Flush(); } else {
                        if (lastTraceFlush == DateTime.MinValue || now - lastTraceFlush > TimeSpan.FromSeconds(5)) {
                            logFile.Flush();
                            lastTraceFlush = now;
                        }
                    }
                }
            }
            // Handlers run after the lock is released, on the logging thread. They receive the
            // trimmed message (null if blank), the possibly cleared source and the final text.
            if (LogEventsEnabled && handler != null) { 
                handler(null, new LogMessageEventArgs(level, source, message, datalist, str, exception)); 
            }
        }

        /// <summary>
        /// Writes raw text with no verbosity check, stamp, prefix or event; empty text is ignored,
        /// and the file is flushed every time.
        /// </summary>
        public static void Write(string text) {
            if (string.IsNullOrEmpty(text)) { return; }
            lock (gate) {
                LogStream.Write(text);
                if (FileLogging) {
                    logFile.Write(text);
                    logFile.Flush();
                }
            }
        }

        public static void WriteLine(string text) {
            if (string.IsNullOrEmpty(text)) { return; }
            lock (gate) {
                LogStream.WriteLine(text);
                if (FileLogging) {
                    logFile.WriteLine(text);
                    logFile.Flush();
                }
            }
        }

        /// <summary>
        /// Returns true if the action ran without throwing, and false after logging the exception.
        /// </summary>
        public static bool Try(Action action, string source = null, 
                string errorMessage = null, Level level = Level.Debug) {
            return TryEval(() => { action(); return true; }, false, source, errorMessage, level);
        }

        public static T TryEval<T>(Func<T> func, T onError = default(T), 
                string source = null, string errorMessage = null, Level level = Level.Debug) {
            try {
                return func();
            } catch (Exception e) {
                // The exception goes in as a data item, so unlike LogException, PrettyPrinter
                // renders it under the message on the console as well as in the file. For example,
                // TryEval(() => int.Parse("x"), -1) logs at Debug and returns -1.
                Log(level, source, errorMessage, e);
                return onError;
            }
        }

        ///<summary>
        /// This method copies the current log file to a new filepath with the date attached to the filename.
        ///</summary>
        ///<returns>The filepath of the newly aged log file</returns>
        public static string AgeLogFile(string newLogFilePath) {
            lock (gate) {
                // With no target, the copy goes beside the log with today's date before the
                // extension, so "logs/app.log" becomes "logs/app_MM-dd-yyyy.log" in that pattern.
                if (String.IsNullOrEmpty(newLogFilePath)) {
                    string today = DateTime.Now.ToString("MM-dd-yyyy");
                    newLogFilePath = Path.Combine(
                        Path.GetDirectoryName(LogFilePath),
                        String.Format("{0}_{1}{2}",
                                      Path.GetFileNameWithoutExtension(LogFilePath),
                                      today,
                                      Path.GetExtension(LogFilePath)));
                }
                try {
                    // File.Copy does not overwrite, so a second call with the same target, such as
                    // twice on one day, throws IOException to the caller. The copy holds only what
                    // has been flushed to disk.
                    File.Copy(LogFilePath, newLogFilePath);
                } catch (Exception ex) {
                    throw ex;
                }
                return newLogFilePath;
            }
        }

        public static void DisableAssertDialog(bool logOnFail, bool throwOnFail) {
            // Asserts stop showing the blocking message box on every DefaultTraceListener already
            // registered.
            foreach (var l in System.Diagnostics.Debug.Listeners) {
                if (l is DefaultTraceListener) {
                    ((DefaultTraceListener)l).AssertUiEnabled = false;
                }
            }
            if (logOnFail) { 
                // Each call adds another listener, so calling this twice logs each failed assert
                // twice. When both flags are set, the logging listener is added first and records
                // the failure before the throwing one runs.
                System.Diagnostics.Debug.Listeners.Add(new LogOnFailListener());
            }
            if (throwOnFail) { 
                System.Diagnostics.Debug.Listeners.Add(new ThrowOnFailListener());
            }
        }

        private class LogOnFailListener : DefaultTraceListener {
            public override void Fail(string message) {
                Log(Level.Error, "ASSERT", String.IsNullOrWhiteSpace(message) ? "Failed" : message);
            }
            public override void Fail(string message, string detailMessage) {
                // Blank parts join to just a newline, which counts as whitespace, so
                // Debug.Fail(null, null) logs "Failed".
                Fail(String.Join(Environment.NewLine, message ?? "", detailMessage ?? ""));
            }
        }

        private class ThrowOnFailListener : DefaultTraceListener {
            public override void Fail(string message) {
                // The exception propagates out of Debug.Assert or Debug.Fail into the asserting
                // code. Because this type is private, callers can catch it only as Exception.
                throw new DebugAssertException(
                    String.IsNullOrWhiteSpace(message) ? "Assert failed" : message);
            }
            public override void Fail(string message, string detailMessage) {
                Fail(String.Join(Environment.NewLine, message ?? "", detailMessage ?? ""));
            }
        }

        private class DebugAssertException : Exception {
            public DebugAssertException(string message) : base(message) { }
        }
    }
}
