/*
 * Declares the application's menu and window-layout commands as shared WPF routed UI commands.
 * Each one carries display text, a name, an owner type and a gesture collection, and a few of them
 * are given a Ctrl key shortcut. None of them holds any logic: invoking one raises routed events
 * that travel through the element tree until a command binding handles them. Every field is static
 * and readonly, so all windows and menus refer to the same instance.
 */
using System.Windows.Input;

namespace ValbeVio.Presentation.Commands
{
    /// <summary>
    /// Menu-level commands. A menu item that sets one of these as its Command and no header shows
    /// the command's text as its label and the gesture as its shortcut text.
    /// </summary>
    public static class MenuCommands
    {
        /// <summary>
        /// Ctrl+O invokes this command only when keyboard focus lies inside an element whose
        /// command bindings handle it. The gesture is attached at construction, so it exists from
        /// the first use of the class.
        /// </summary>
        public static readonly RoutedUICommand OpenCommand = new RoutedUICommand("Open", "Open", typeof(MenuCommands), new InputGestureCollection() { new KeyGesture(Key.O, ModifierKeys.Control) });
        public static readonly RoutedUICommand ReloadCommand = new RoutedUICommand("Reload", "Open", typeof(MenuCommands), new InputGestureCollection() { new KeyGesture(Key.R, ModifierKeys.Control) });
        /// <summary>
        /// Ctrl+S. Open, Reload, Save, Print and Exit are the only commands in this class that are
        /// given a shortcut.
        /// </summary>
        public static readonly RoutedUICommand SaveCommand = new RoutedUICommand("Save", "Save", typeof(MenuCommands), new InputGestureCollection() { new KeyGesture(Key.S, ModifierKeys.Control) });
        /// <summary>
        /// An empty gesture collection leaves this command, and each later one without a listed
        /// gesture, without a keyboard shortcut, so it runs only from a menu item, a button or
        /// code.
        /// </summary>
        public static readonly RoutedUICommand SaveDisplayedCommand = new RoutedUICommand("SaveDisplayed", "SaveDisplayed", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand SaveSnapshotCommand = new RoutedUICommand("SaveSnapshot", "SaveSnapshot", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand SaveMovieCommand = new RoutedUICommand("SaveMovie", "SaveMovie", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand PrintCommand = new RoutedUICommand("Print", "Print", typeof(MenuCommands), new InputGestureCollection() { new KeyGesture(Key.P, ModifierKeys.Control) });
        public static readonly RoutedUICommand PrintToExcelCommand = new RoutedUICommand("PrintToExcel", "PrintToExcel", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand PrintTracksToExcelCommand = new RoutedUICommand("PrintTracksToExcel", "PrintTracksToExcel", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand PrintObjHistToExcelCommand = new RoutedUICommand("PrintObjHistToExcel", "PrintObjHistToExcel", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand SaveTrackMeasurementsCommand = new RoutedUICommand("SaveTrackMeasurements", "SaveTrackMeasurements", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand SaveTrackLocationsCommand = new RoutedUICommand("SaveTrackLocations", "SaveTrackLocations", typeof(MenuCommands), new InputGestureCollection());
        /// <summary>
        /// Import and its two measurement variants are separate instances, so a binding for
        /// ImportCommand never handles the other two.
        /// </summary>
        public static readonly RoutedUICommand ImportCommand = new RoutedUICommand("Import", "Import", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand ImportMeasurementsCommand = new RoutedUICommand("ImportMeasurements", "ImportMeasurements", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand ImportTrackMeasurementsCommand = new RoutedUICommand("ImportTrackMeasurements", "ImportTrackMeasurements", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand ExportCommand = new RoutedUICommand("Export", "Export", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand OptionsCommand = new RoutedUICommand("Options", "Options", typeof(MenuCommands), new InputGestureCollection());
        /// <summary>
        /// Ctrl+Q raises Exit. Like every command here, it does nothing unless a binding with an
        /// Executed handler can be reached from the focused element.
        /// </summary>
        public static readonly RoutedUICommand ExitCommand = new RoutedUICommand("Exit", "Exit", typeof(MenuCommands), new InputGestureCollection() { new KeyGesture(Key.Q, ModifierKeys.Control) });
        /// <summary>
        /// The launch commands from here down to LaunchBioCTBatch only name what is opened. What
        /// actually runs is decided by the handler bound to each command.
        /// </summary>
        public static readonly RoutedUICommand WizardLaunchCommand = new RoutedUICommand("WizardLaunch", "WizardLaunch", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand LaunchRCommand = new RoutedUICommand("LaunchR", "LaunchR", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand CreateFunctionCommand = new RoutedUICommand("CreateFunction", "CreateFunction", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand ViewHistoryCommand = new RoutedUICommand("ViewHistory", "ViewHistory", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand LaunchRecipeManagerCommand = new RoutedUICommand("LaunchRecipeManager", "LaunchRecipeManager", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand LaunchCropToolCommand = new RoutedUICommand("LaunchCropTool", "LaunchCropTool", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand LaunchProjectionToolCommand = new RoutedUICommand("LaunchProjectionTool", "LaunchProjectionTool", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand LaunchBioCTBatchCommand = new RoutedUICommand("LaunchBioCTBatch", "LaunchBioCTBatch", typeof(MenuCommands), new InputGestureCollection());
        /// <summary>
        /// A leading underscore in the display text makes the next letter the access key when the
        /// text is shown as a menu header. This item answers to C and the next one to R. The
        /// command names leave the underscore out.
        /// </summary>
        public static readonly RoutedUICommand ContentsCommand = new RoutedUICommand("_Contents", "Contents", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand RecordProblemsCommand = new RoutedUICommand("_Record Problem Steps", "RecordProblems", typeof(MenuCommands), new InputGestureCollection());
        public static readonly RoutedUICommand AboutCommand = new RoutedUICommand("About...", "About", typeof(MenuCommands), new InputGestureCollection());

        public static readonly RoutedUICommand DisplayCylinderPlotCommand = new RoutedUICommand("DisplayCylinderPlot", "DisplayCylinderPlot", typeof(MenuCommands), new InputGestureCollection());
    }
    /// <summary>
    /// Window-arrangement commands, none with a shortcut. Routing matches commands by instance, not
    /// by name, so a binding for LayoutCommands.Close never handles a menu command, and the reverse
    /// holds too.
    /// </summary>
    public static class LayoutCommands
    {
        public static readonly RoutedUICommand Cascade = new RoutedUICommand("Cascade", "Cascade", typeof(LayoutCommands), new InputGestureCollection());        
        public static readonly RoutedUICommand TileHorizontally = new RoutedUICommand("TileHorizontally", "TileHorizontally", typeof(LayoutCommands), new InputGestureCollection());
        public static readonly RoutedUICommand TileVertically = new RoutedUICommand("TileVertically", "TileVertically", typeof(LayoutCommands), new InputGestureCollection());
        public static readonly RoutedUICommand Minimize = new RoutedUICommand("Minimize", "Minimize", typeof(LayoutCommands), new InputGestureCollection());
        public static readonly RoutedUICommand Maximize = new RoutedUICommand("Maximize", "Maximize", typeof(LayoutCommands), new InputGestureCollection());
        public static readonly RoutedUICommand Close = new RoutedUICommand("Close", "Close", typeof(LayoutCommands), new InputGestureCollection());
        public static readonly RoutedUICommand Split = new RoutedUICommand("Split", "Split", typeof(LayoutCommands), new InputGestureCollection());
        public static readonly RoutedUICommand Hide = new RoutedUICommand("Hide", "Hide", typeof(LayoutCommands), new InputGestureCollection());
        public static readonly RoutedUICommand Show = new RoutedUICommand("Show", "Show", typeof(LayoutCommands), new InputGestureCollection());
    }
}
