using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Imaging.PropertyDescriptors.Utils;
using DravoNia.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using DravoNia.Imaging.Processors;
using System.Threading;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Represents an executor for ImageJ commands.
    /// </summary>
    /// <remarks>
    /// Files are exchanged via a temporary folder. A trigger file signals the completion of a command sent to ImageJ.
    /// New commands must never generate the same trigger file name. A command will remain pending until the trigger exists.
    /// </remarks>
    public sealed class ImageJExecutor
    {
        /// <summary>
        /// Maxmimum time to wait in a blocking scenario before timing out.
        /// </summary>
        private static readonly int MAX_BLOCK_EXECUTION_TIME_MS = 30000;

        /// <summary>
        /// Stores a reference to the singleton when created.
        /// </summary>
        private static readonly Lazy<ImageJExecutor> lazy = new Lazy<ImageJExecutor>(() => new ImageJExecutor());

        /// <summary>
        /// Singleton scope reference
        /// </summary>
        public static ImageJExecutor Instance { get { return lazy.Value; } }

        internal static LogMessenger Msg = new LogMessenger("ImageJExecutor");

        /// <summary>
        /// The temporary folder for exchanging files with ImageJ.
        /// </summary>
        public string TransferFolder;

        /// <summary>
        /// Gets or sets the path of the trigger file for the current asynchronous operation (set to null if none).
        /// </summary>
        public string Pending
        {
            get
            {
                return pendingTrigger;
            }
            set
            {
                // Assigning the same trigger again returns here, so the timer is not restarted and
                // the countdown is not reset.
                if (value == Pending)
                    return;
                // The old trigger file is deleted before it is replaced, so a late completion of
                // an abandoned command can never match the new one.
                timer.Stop();
                TryDelete(pendingTrigger);
                pendingTrigger = value;
                if (value == null)
                {
                    // Clearing the trigger also forgets the output path, so PendingOutput is null
                    // whenever nothing is pending.
                    pendingOutput = null;
                }
                else
                {
                    // Polling starts at one second; timer_Tick lengthens the interval after ten
                    // ticks.
                    timerCount = 0;
                    timer.Interval = 1000;
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// Path of the last output file resulting from the current asynchronous operation.
        /// </summary>
        public string PendingOutput
        {
            get
            {
                return pendingOutput;
            }
        }

        /// <summary>
        /// Pending trigger state
        /// </summary>
        private string pendingTrigger;

        /// <summary>
        /// Pending output path
        /// </summary>
        private string pendingOutput;

        /// <summary>
        /// Id generator
        /// </summary>
        private Random rnd = new Random();

        /// <summary>
        /// Asynchronous watch timer for the Pending condition.
        /// </summary>
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Counter for updating Interval of timer over lifetime of process.
        /// </summary>
        private int timerCount;

        /// <summary>
        /// Boundary timer for enforcing blocking behavior.
        /// </summary>
        private Stopwatch blockTimer = new Stopwatch();

        /// <summary>
        /// Creates an instance of ImageJExecutor and tries to initialize.
        /// </summary>
        public ImageJExecutor()
        {
            Init();
        }

        /// <summary>
        /// Initializes the instance by testing the local settings and auto-detecting common install locations.
        /// </summary>
        private void Init()
        {
            timer.Tick += timer_Tick;

            // Use the configured location if it is still valid
            var dest = Settings.ImageJLocation;
            // A configured path that no longer exists is treated the same as no configuration, so
            // detection runs again.
            if (dest == null || !File.Exists(dest))
            {
                //try auto-detect regardless if config failed
                try
                {
                    // dest is reset so that each "dest == null" check below picks the first
                    // install location that exists, in the listed order.
                    dest = null;
                    var pf32 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    var ln = pf32 + "\\ImageJ\\ImageJ.exe";
                    var ln2 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\ImageJ\\ImageJ.exe";
                    var ln3 = pf32 + "\\Fiji.app\\fiji-win64.exe";
                    // Unlike the other candidates, this path names a folder, and File.Exists
                    // returns false for a folder, so it never matches.
                    var ln4 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Fiji.app";

                    if (dest == null && File.Exists(ln))
                        dest = ln;
                    if (dest == null && File.Exists(ln2))
                        dest = ln2;
                    if (dest == null && File.Exists(ln3))
                        dest = ln3;
                    if (dest == null && File.Exists(ln4))
                        dest = ln4;

                    // browse
                    if (dest == null || !File.Exists(dest))
                    {
                        // If the user cancels the dialog, Init returns without saving a location,
                        // and Run will then throw "Not initialized".
                        if (!CommonFileDialog.OpenFile("Choose ImageJ Executable", "Executable", new string[] { "exe" }))
                            return;
                        dest = CommonFileDialog.OpenFileName;
                    }

                    if (dest == null || !File.Exists(dest))
                        throw new DravoNiaException("Unable to locate ImageJ.", true);
                    Settings.ImageJLocation = dest;

                    // hacking around bugs in config not persisting
                    try
                    {
                        // Failures here are ignored because the location is already set in
                        // Settings for the current session.
                        ConfigurationManager.Instance.UpdateStore();
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    if (MainForm.IsWithinUserContext(ex))
                        MainForm.Msg.ErrorWithData(ex.Message, ex);
                    else
                        MainForm.Msg.ErrorWithData("Unable to create temporary working folder.", ex);
                    Clear();
                    return;
                }
            }

            if (TransferFolder == null || !Directory.Exists(TransferFolder))
            {
                try
                {
                    // The exchange folder is set up even when locating the tool failed early
                    // through the cancel return above.
                    TransferFolder = Path.GetTempPath();
                    if (TransferFolder == null || !Directory.Exists(TransferFolder))
                    {
                        MainForm.Msg.Error("Unable to find system TEMP path.");
                        Clear();
                        return;
                    }

                    TransferFolder = Path.Combine(TransferFolder, "SVCell_ImageJ_Exchange");
                    if (Directory.Exists(TransferFolder))
                    {
                        // Leftover files from an earlier session are removed so stale trigger
                        // files cannot signal completion for new commands; if deletion fails, the
                        // folder is reused as it is.
                        try { Directory.Delete(TransferFolder, true); }
                        catch (Exception ex)
                        {
                            MainForm.Msg.InfoWithData("Unable to delete Imagej cached temporary working folder.", ex);
                        }
                    }
                    Directory.CreateDirectory(TransferFolder);
                }
                catch (Exception ex)
                {
                    if (MainForm.IsWithinUserContext(ex))
                        MainForm.Msg.ErrorWithData(ex.Message, ex);
                    else
                        MainForm.Msg.ErrorWithData("Unable to create temporary working folder.", ex);
                    Clear();
                }
            }
        }

        /// <summary>
        /// Requests the execution of an ImageJ operation, asynchronously.
        /// </summary>
        /// <param name="item">The command to execute</param>
        /// <param name="fovList">Input field(s) of view</param>
        /// <param name="processingMode">Batch or Macro mode</param>
        /// <param name="outputFile">Name of the output file</param>
        public void Run(CmdItem item, List<Field> fovList, ImageJMode processingMode, string outputFile)
        {
            var pluginPath = Settings.ImageJLocation;
            // TransferFolder is not checked here; if Init cleared it, Path.Combine will throw on
            // the null.
            if (pluginPath == null)
                throw new InvalidOperationException("Not initialized");

            // write the Run file if required for persistence
            var runPath = Path.Combine(TransferFolder, "Run.txt");
            try
            {
                // The macro is written only once per folder, so an existing Run.txt is kept even
                // if the resource has changed.
                if (!File.Exists(runPath))
                    FileUtil.Write(runPath, Properties.Resources.IJMacro_Run);
            }
            catch (Exception ex)
            {
                MainForm.Msg.ErrorWithData("Unable to create ImageJ Run macro.", ex);
                return;
            }
            // Save Inputs
            var inputs = "";
            try
            {
                foreach (var fov in fovList)
                {
                    string dest = null;

                    // input not modified
                    try
                    {
                        // An image that is unchanged on disk is passed by its existing Uri instead
                        // of being saved again.
                        if (fov.Saved || !fov.Modified)
                        {
                            if (fov.Tags.Contains("Uri") && File.Exists(fov.Tags["Uri"] as string))
                                dest = fov.Tags["Uri"] as string;
                        }
                    }
                    catch { }

                    // need to save somewhere
                    if (dest == null)
                    {
                        // A failed or cancelled save aborts the whole command silently, without
                        // starting the tool.
                        if (!Modules.CoreModule.Instance.Save(new Field[] { fov }))
                            return;
                        dest = fov.Tags["Uri"] as string;
                        if (dest == null)
                            return;
                    }

                    // default saved paths to ImageJ
                    inputs = inputs + dest + "\t";
                }
            }
            catch (Exception ex)
            {
                if (MainForm.IsWithinUserContext(ex))
                    MainForm.Msg.ErrorWithData(ex.Message, ex);
                else
                    MainForm.Msg.ErrorWithData("Unable to save input file(s).", ex);
            }

            try
            {
                // Compute Output
                string output = null;
                if (outputFile != "")
                {
                    output = outputFile;
                    output = Path.Combine(TransferFolder, output + ".tif");

                    // ensure existance and clear file in ImageJ context
                    try
                    {
                        // Creating and then deleting the file checks that the name is writable and
                        // that no old result remains, so a result from an earlier run cannot be
                        // loaded by mistake.
                        File.CreateText(output).Close();
                        File.Delete(output);
                    }
                    catch
                    {
                        // If the requested name cannot be used, a unique random name is used
                        // instead.
                        output = NextTriggerPath() + ".tif";
                    }
                }
                // Write Trigger
                var trigger = NextTriggerPath();

                // Create Arguments
                var mode = processingMode.ToString();

                // Start Process
                Process.Start(pluginPath, StringUtil.With(" -{} {} \"{}\t{}{}\t{}\"", mode, runPath, item.Command, inputs, output ?? "-", trigger));
                pendingOutput = output;
                // When there is no output file, no trigger is watched, so nothing is loaded
                // afterwards.
                if (output != null)
                    // Async
                    Pending = trigger;
            }
            catch (Exception ex)
            {
                if (MainForm.IsWithinUserContext(ex))
                    MainForm.Msg.ErrorWithData(ex.Message, ex);
                else
                    MainForm.Msg.ErrorWithData("Unable to execute the command.", ex);
                return;
            }
        }

        /// <summary>
        /// Requests the execution of an ImageJ operation, and blocks the calling thread until the process is finished or fails.
        /// </summary>
        /// <param name="item">Command to execute</param>
        /// <param name="fovList">Input field(s) of view</param>
        /// <param name="processingMode">Batch or Macro mode</param>
        /// <param name="outputFile">Name of the output file</param>
        public void RunAndBlock(CmdItem item, List<Field> fovList, ImageJMode processingMode, string outputFile)
        {
            // Reset boundary timer
            blockTimer.Reset();
            blockTimer.Start();

            Run(item, fovList, processingMode, outputFile);
            // File.Exists(null) returns false, so when Run set no trigger this loop runs until the
            // timeout.
            while (!File.Exists(pendingTrigger))
            {
                if (blockTimer.ElapsedMilliseconds > MAX_BLOCK_EXECUTION_TIME_MS)
                {
                    MainForm.Msg.Error("ImageJ timeout on output file.");
                    Pending = null;
                    return;
                }

                // let the other process finish something
                Thread.Yield();
            }

            // The output path is copied first because assigning null to Pending clears
            // pendingOutput.
            var output = pendingOutput;
            Pending = null;
            if (File.Exists(output))
            {
                var ret = ObjectManager.Instance.Load(output);
                ViewManager.Instance.Display(ret);
            }
            else
                MainForm.Msg.Error("ImageJ command completed, but no output file found.");
        }




        /////////////////////////////////
        // Batch Methods

        /// <summary>
        /// Requests the execution of an ImageJ operation, asynchronously.
        /// </summary>
        /// <param name="name">Name of the command (no spaces or special characters</param>
        /// <param name="fullCommand">Abritrary macro code that is the body of the custom command.  The listOfPaths variable is a string of each image path with a \t as the delimiter</param>
        /// <param name="pluginPath">Path of the IJ executable</param>
        /// <param name="inputImages">Input image(s)</param>
        public string Run(string name, string fullCommand, string pluginPath, List<Image> inputImages)
        {
            // With the "_output" suffix this name is never empty, so an output file is always
            // requested.
            string outputPath=name+"_output";//arbitrary

            var imageJPath = Settings.ImageJLocation;
            if (imageJPath == null)
                throw new InvalidOperationException("Not initialized");

            // write the Run file if required for persistence
            var runPath = Path.Combine(TransferFolder, "Run.txt");
            try
            {
                if (!File.Exists(runPath))
                    FileUtil.Write(runPath, Properties.Resources.IJMacro_Run);
            }
            catch (Exception ex)
            {
                MainForm.Msg.ErrorWithData("Unable to create ImageJ Run macro.", ex);
                return null;
            }
            // Save Inputs
            var inputs = ParseInputs(inputImages);

            if (inputs == null)
            {
                return null;
            }
            try
            {
                // Compute Output
                string output = null;
                if (outputPath != "")
                {
                    // Output file requested
                    output = outputPath;
                    output = Path.Combine(TransferFolder, output + ".tif");

                    // ensure existance and clear file in ImageJ context
                    try
                    {
                        File.CreateText(output).Close();
                        File.Delete(output);
                    }
                    catch
                    {
                        output = NextTriggerPath() + ".tif";
                    }
                }
                // Create Arguments
                var argsFilePath = NextTriggerPath();
                // This overload always runs in batch mode; the macro reads its arguments from a
                // file instead of the command line.
                var mode = "batch";
                var outTrigger = NextTriggerPath();
                // Write Arguments to File
                writeArgumentsToFile(argsFilePath, inputs, name, fullCommand, output, outTrigger);

                // Start Process
                Process.Start(imageJPath, StringUtil.With(" -{} {} \"{}\"", mode, runPath, argsFilePath));
                pendingOutput = output;
                if (output != null)
                    // Async
                    Pending = outTrigger;
                // Return values are: null if setup or input saving failed, "" if launching failed,
                // otherwise the output path.
                return output;
            }
            catch (Exception ex)
            {
                if (MainForm.IsWithinUserContext(ex))
                    MainForm.Msg.ErrorWithData(ex.Message, ex);
                else
                    MainForm.Msg.ErrorWithData("Unable to execute the command.", ex);
                return "";
            }
        }

        public bool writeArgumentsToFile(string pathToWriteTo, string inputs, string imageJOperationName,
            string arguments, string output, string trigger)
        {
            var args = new string[] { inputs, imageJOperationName, arguments, output, trigger};
            try
            {
                // One value per line, in the order inputs, name, macro body, output, trigger; the
                // macro reads them by position.
                File.WriteAllLines(pathToWriteTo, args);
            }
            catch
            {
                Msg.Error("Failed writing arguments to a file for ImageJ exchange");
            }

            return false;
        }

        public string ParseInputs(List<Image> imageList)
        {
            if(imageList==null)
            {
             // With no images, the result is an empty input list rather than a failure.
             return "";   
            }
            try
            {
                var inputs="";
                foreach (var img in imageList)
                {
                    string dest = null;
                    // input not modified
                    try
                    {
                        if (img.Saved || !img.Modified)
                        {
                            if (img.Tags.Contains("Uri") && File.Exists(img.Tags["Uri"] as string))
                                dest = img.Tags["Uri"] as string;
                        }
                    }
                    catch { }

                    // need to save somewhere
                    if (dest == null)
                    {
                        // A fresh random folder per image keeps images with the same Name from
                        // overwriting each other.
                        var dir = Path.Combine(new string[] { NextTriggerPath() });
                        if (Directory.Exists(dir))
                            Directory.Delete(dir, true);
                        Directory.CreateDirectory(dir);
                        dest = Path.Combine(dir, img.Name);
                        // Only the plane at the image's current Z and T is exported.
                        var codec = FENDEVOManagedInterface.ConvertToSVImage(img, img.Z, img.T);
                        using (codec)
                            if (!codec.Save(dest))
                                return null;
                    }
                    // default saved paths to ImageJ
                    inputs = inputs + dest + "\t";
                }
                return inputs;
            }
            catch (Exception ex)
            {
                if (MainForm.IsWithinUserContext(ex))
                    MainForm.Msg.ErrorWithData(ex.Message, ex);
                else
                    MainForm.Msg.ErrorWithData("Unable to save input file(s).", ex);
                return null;
            }
        }

        /// <summary>
        /// Requests the execution of an ImageJ operation, and blocks the calling thread until the process is finished or fails.
        /// </summary>
        /// <param name="name">Name of the command (no spaces or special characters</param>
        /// <param name="commandString">Abritrary macro code that is the body of the custom command.  The listOfPaths variable is a string of each image path with a \t as the delimiter</param>
        /// <param name="pluginPath">Path of the IJ executable</param>
        /// <param name="inputImages">Input image(s)</param>
        public string RunAndBlock(string name, string commandString, string pluginPath, List<Image> inputImages=null)
        {
            // Reset boundary timer
            blockTimer.Reset();
            blockTimer.Start();

            string output = Run(name, commandString, pluginPath, inputImages);
            // If Run failed, pendingTrigger may belong to an earlier command or be null, which
            // ends in a timeout.
            while (!File.Exists(pendingTrigger))
            {
                if (blockTimer.ElapsedMilliseconds > MAX_BLOCK_EXECUTION_TIME_MS)
                {
                    MainForm.Msg.Error("ImageJ timeout on output file.");
                    Pending = null;
                    return "";
                }

                // let the other process finish something
                Thread.Yield();
            }
            Pending = null;
            return output;
        }



        /// <summary>
        /// Timer call-back to synchronize asynchronous commands;
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            timerCount++;
            // After ten one-second ticks, polling slows to every three seconds.
            if (timerCount == 10)
                timer.Interval = 3000;

            if (File.Exists(pendingTrigger))
            {
                var output = pendingOutput;
                // Clearing Pending stops the timer and deletes the trigger file before the result
                // is loaded.
                Pending = null;
                if (File.Exists(output))
                {
                    var ret = ObjectManager.Instance.Load(output);
                    ViewManager.Instance.Display(ret);
                }
                else
                    MainForm.Msg.Error("ImageJ command completed, but no output file found.");
                // Resetting the counter has no effect on the interval until the next command,
                // because Pending setter resets it anyway.
                timerCount = 0;
            }
        }

        /// <summary>
        /// Generates a new trigger file path (guaranteed to have never been used).
        /// </summary>
        public string NextTriggerPath()
        {
            var s = "";
            // A random starting id makes collisions between runs unlikely; AutoRename then moves
            // to a name that does not yet exist in the folder.
            var i = rnd.Next(1073741823);
            int max = 0;
            StringUtil.AutoRename(ref s, ref i, "{1}", s2 => !File.Exists(Path.Combine(TransferFolder, s2)), max);
            // The returned path is not created here, so two calls with no file written in between
            // may return the same path.
            return Path.Combine(TransferFolder, i.ToString());
        }

        /// <summary>
        /// Clears all pending operations (if any) and restores the Initialized state.
        /// </summary>
        public void Clear()
        {
            Pending = null;
            // With TransferFolder null, Init's second step will recreate the folder if Init is
            // called again.
            TransferFolder = null;
        }

        /// <summary>
        /// Attempt to remove a file, mute exceptions.
        /// </summary>
        /// <returns>True if successful. Mute exceptions, will return false.</returns>
        private bool TryDelete(string path)
        {
            if (path == null)
                return false;
            try
            {
                File.Delete(path);
                return true;
            }
            catch { }

            return false;
        }
    }
}
