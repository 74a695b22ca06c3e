/*
 * Keeps one shared OpenFileDialog and one shared SaveFileDialog for the whole application and
 * exposes their settings as static properties. Each OpenFile and SaveFile overload sets the title
 * (and, for opening, multi-select), builds a filter string with BuildFilterString or a
 * FileFilterCollection, and ends in the private ShowDialog. Some model-based SaveFile overloads
 * return false first when they cannot resolve what to save. ShowDialog moves onto the main form's
 * thread and shows the dialog in a loop until the choice passes its own existence checks or is
 * cancelled. It also records the chosen folder as the next start folder. Callers read the outcome
 * afterwards through OpenFileName(s), SaveFileName and the zero-based OpenFileType/SaveFileType,
 * so those reads belong after a call that returned true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using ValbeVio.MainGUI.Modules;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace ValbeVio.MainGUI
{
    /// <summary>
    /// wraps the shared OpenFileDialog and SaveFileDialog
    /// </summary>
    public static class CommonFileDialog
    {
        /// <summary>
        /// Both dialogs live for the whole process, so title, filter, multi-select and initial
        /// folder carry over from one call to the next unless an overload resets them.
        /// </summary>
        private static OpenFileDialog OpenDialog = new OpenFileDialog();
        private static SaveFileDialog SaveDialog = new SaveFileDialog();
        private static Hashtable FilterIndexByLabel = new Hashtable();
        /// <summary>
        /// Logs the existence and path errors that make ShowDialog reopen the dialog.
        /// </summary>
        private static LogMessenger Msg = new LogMessenger("CommonFileDialog");

        /// <summary>
        /// Returns whichever dialog is on screen: ShowDialog sets Tag only while the dialog is
        /// displayed and clears it in its finally block, so outside that window this is null.
        /// </summary>
        public static FileDialog VisibleDialog
        {
            get
            {
                if (OpenDialog != null && OpenDialog.Tag != null)
                    return OpenDialog;

                if (SaveDialog != null && SaveDialog.Tag != null)
                    return SaveDialog;

                return null;
            }
        }

        public static bool MultiOpen
        {
            get { return OpenDialog.Multiselect; }
            set { OpenDialog.Multiselect = value; }
        }

        public static string OpenFileTitle
        {
            get { return OpenDialog.Title; }
            set { OpenDialog.Title = value; }
        }

        public static string SaveFileTitle
        {
            get { return SaveDialog.Title; }
            set { SaveDialog.Title = value; }
        }

        public static string OpenFileName
        {
            get { return OpenDialog.FileName; }
            set { OpenDialog.FileName = value; }
        }

        public static string SaveFileName
        {
            get { return SaveDialog.FileName; }
            set { SaveDialog.FileName = value; }
        }

        public static string[] OpenFileNames
        {
            get { return OpenDialog.FileNames; }
        }

        public static string[] SaveFileNames
        {
            get { return SaveDialog.FileNames; }
        }

        /// <summary>
        /// Zero-based view of the one-based FilterIndex: FilterIndex 1 reads as 0, and setting 2
        /// stores FilterIndex 3; read after a dialog closes to learn which filter entry was chosen.
        /// </summary>
        public static int OpenFileType
        {
            get { return OpenDialog.FilterIndex - 1; }
            set { OpenDialog.FilterIndex = value + 1; }
        }

        public static int SaveFileType
        {
            get { return SaveDialog.FilterIndex - 1; }
            set { SaveDialog.FilterIndex = value + 1; }
        }

        /// <summary>
        /// Null or empty values are ignored; any other value becomes the initial folder of both
        /// dialogs, while the getter reads only the open dialog's copy, which differs after
        /// SaveFile(IModel, string[]) sets the save dialog alone.
        /// </summary>
        public static string StartFolder
        {
            get
            {
                return OpenDialog.InitialDirectory;
            }
            set
            {
                if (value != null && value != "")
                {
                    OpenDialog.InitialDirectory = SaveDialog.InitialDirectory = value;
                }
            }
        }

        /// <summary>
        /// Inverse of RestoreDirectory on both dialogs: true lets a dialog leave the process's
        /// current directory at the folder the user picked; the getter reads the open dialog only.
        /// </summary>
        public static bool UpdateCurrentDirectory
        {
            get
            {
                return !OpenDialog.RestoreDirectory;
            }
            set
            {
                OpenDialog.RestoreDirectory = SaveDialog.RestoreDirectory = !value;
            }
        }

        public static bool SupplyMissingSaveExt
        {
            get
            {
                return SaveDialog.AddExtension;
            }
            set
            {
                SaveDialog.AddExtension = value;
            }
        }

        /// <summary>
        /// Runs once before the first use of the class: multi-select starts on, and when
        /// FileUtil.GetCommonRoot reports BinPath or AppPath as the common root with the working
        /// directory, both dialogs start at the drive root of BinPath instead.
        /// </summary>
        static CommonFileDialog()
        {
            OpenDialog.Multiselect = true;

            if (FileUtil.GetCommonRoot(GlobalInfo.BinPath, System.IO.Directory.GetCurrentDirectory()) == GlobalInfo.BinPath ||
                FileUtil.GetCommonRoot(GlobalInfo.AppPath, System.IO.Directory.GetCurrentDirectory()) == GlobalInfo.AppPath)
            {
                string temp = System.IO.Directory.GetDirectoryRoot(GlobalInfo.BinPath);
                CommonFileDialog.StartFolder = temp;
            }
        }

        /// <summary>
        /// No label or extensions, so the filter is only the all-files entry, with multi-select on.
        /// </summary>
        public static bool OpenFiles()
        {
            return OpenFile(null, null, true);
        }

        /// <summary>
        /// The title follows the multi flag: "Open File(s)" when several files may be chosen, "Open
        /// File" otherwise.
        /// </summary>
        public static bool OpenFile(string label, string[] exts, bool multi)
        {
            return OpenFile(multi ? "Open File(s)" : "Open File", label, exts, multi);
        }


        /// <summary>
        /// Single-label form: exts become one filter group under label with no all-files entry, or
        /// only the all-files entry when exts is null or empty; the file name box is cleared.
        /// </summary>
        public static bool OpenFile(string title, string label, string[] exts, bool multi = false)
        {
            MultiOpen = multi;
            OpenFileTitle = title;
            return ShowDialog(OpenDialog, BuildFilterString(label, exts, false, null), "");
        }

        /// <summary>
        /// Parallel labels and exts, each exts item a comma-separated list; BuildFilterString
        /// throws ArgumentException when the counts differ.
        /// </summary>
        public static bool OpenFile(string title, string[] labels, string[] exts, bool multi = false)
        {
            MultiOpen = multi;
            OpenFileTitle = title;
            return ShowDialog(OpenDialog, BuildFilterString(labels, exts, false, null), "");
        }

        public static bool OpenFile(string title, FileFilterCollection filters, bool multi, FileFilter defaultFilter)
        {
            MultiOpen = multi;
            OpenFileTitle = title;

            // IndexOf gives -1 for a filter not in the collection, so the +1 and Max fall back to
            // FilterIndex 1; a match at index 2 gives FilterIndex 3.
            int defaultIndex = filters.IndexOf(defaultFilter) + 1;
            defaultIndex = Math.Max(defaultIndex, 1);
            return ShowDialog(OpenDialog, filters.FilterString, "", defaultIndex);
        }

        public static bool SaveFile()
        {
            return SaveFile("Save As");
        }

        /// <summary>
        /// Saves the object selected in the explorer's active tree view; with no active tree view
        /// nothing is shown and false is returned.
        /// </summary>
        public static bool SaveFile(string title)
        {
            if (MainForm.Instance.SVCellObjectExplorer.ActiveTreeView == null)
            {
                return false;
            }

            return SaveFile(title, MainForm.Instance.SVCellObjectExplorer.ActiveTreeView.SelectedObject);
        }

        /// <summary>
        /// Returns false when the model's runtime type has no registered type info. The owning
        /// module supplies the save extensions; with no owner, exts is null and the filter falls
        /// back to all files. The type's plural name labels the filter and the model's name fills
        /// the file name box.
        /// </summary>
        public static bool SaveFile(IModel m)
        {
            TypeInfo info = ObjectManager.Instance.GetTypeInfo(m.GetType());
            if (info == null)
            {
                return false;
            }
            SVModule module = ObjectManager.Instance.GetOwner(info.Type);
            string[] exts = module == null ? null : module.GetSaveFileExts(info.Type);
            return SaveFile("Save " + info.Name + " As", info.Plural, exts, m.Name);
        }

        /// <summary>
        /// Same as SaveFile(IModel) but with caller-supplied extensions; for a Recipe in the
        /// CellQuant configuration the save dialog alone starts in the user's personal documents
        /// folder, created first if missing.
        /// </summary>
        public static bool SaveFile(IModel m, string[] exts)
        {
            TypeInfo info = ObjectManager.Instance.GetTypeInfo(m.GetType());
            if (info == null)
            {
                return false;
            }

            if (info.Name == "Recipe" && GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
            {
                string myDoc = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (!Directory.Exists(myDoc)) Directory.CreateDirectory(myDoc);
                SaveDialog.InitialDirectory = myDoc;
            }

            return SaveFile("Save " + info.Name + " As", info.Plural, exts, m.Name);
        }


        /// <summary>
        /// Like SaveFile(IModel) but with a caller-chosen title; an empty title later becomes "Save
        /// As".
        /// </summary>
        public static bool SaveFile(string title, IModel m)
        {
            TypeInfo info = ObjectManager.Instance.GetTypeInfo(m.GetType());
            if (info == null)
            {
                return false;
            }

            SVModule module = ObjectManager.Instance.GetOwner(info.Type);
            string[] exts = module == null ? null : module.GetSaveFileExts(info.Type);
            return SaveFile(title, info.Plural, exts, m.Name);
        }

        public static bool SaveFile(string label, string[] exts)
        {
            return SaveFile("Save As", label, exts);
        }

        /// <summary>
        /// Passes an empty name, so the file name box starts blank.
        /// </summary>
        public static bool SaveFile(string title, string label, params string[] exts)
        {
            return SaveFile(title, label, exts, "");
        }

        /// <summary>
        /// A passed extIndexConversion is filled by BuildFilterString, letting the caller map the
        /// chosen filter position back to a slot; see BuildFilterString for the mapping.
        /// </summary>
        public static bool SaveFile(string title, string label, string[] exts, string name, Dictionary<int, int> extIndexConversion = null)
        {
            SaveFileTitle = string.IsNullOrEmpty(title) ? "Save As" : title;
            return ShowDialog(SaveDialog, BuildFilterString(label, exts, false, extIndexConversion), name);
        }

        public static bool SaveFile(string title, string[] labels, string[] exts, string name, Dictionary<int, int> extIndexConversion = null, int defaultExt = 0)
        {
            SaveFileTitle = string.IsNullOrEmpty(title) ? "Save As" : title;
            // defaultExt is zero-based and becomes a one-based FilterIndex: 0 selects the first
            // filter group.
            return ShowDialog(SaveDialog, BuildFilterString(labels, exts, false, extIndexConversion), name, defaultExt + 1);
        }

        /// <summary>
        /// Returns whether the final pass ended with OK. The dialog's own existence and name checks
        /// are switched off while it is open and rechecked here after OK, so a failure is logged
        /// and the dialog reopens with the same starting name instead of the dialog refusing the
        /// choice itself.
        /// </summary>
        private static bool ShowDialog(FileDialog dialog, string filter, string name, int defaultFilter = 1)
        {
            // Calls from another thread are re-run on the main form's thread through Invoke, which
            // blocks until the dialog closes and hands back its result.
            if (MainForm.Instance != null && MainForm.Instance.InvokeRequired)
            {
                return (bool)MainForm.Instance.Invoke((Func<FileDialog, string, string, int, bool>)ShowDialog, dialog, filter, name, defaultFilter);
            }

            bool error = false;
            // The caller's check settings are saved so the finally block can put them back after
            // every pass.
            bool checkFileExists = dialog.CheckFileExists;
            bool checkPathExists = dialog.CheckPathExists;
            bool validateNames = dialog.ValidateNames;

            dialog.Filter = filter;            // do not change the order. should be before .FileName = name;
            dialog.FilterIndex = defaultFilter;
            dialog.FileName = name;
            string filename = dialog.FileName;  // will contain ext from the filter (only for save dialog)
            bool result = false;
            bool showAgain = true;
            // Each pass resets error and showAgain; only a failed check or a caught exception sets
            // showAgain, and a cancel on any pass ends the loop with false.
            do
            {
                try
                {
                    // Marks this dialog as visible for VisibleDialog until the finally block
                    // clears it.
                    dialog.Tag = true;
                    dialog.CheckFileExists = false;
                    dialog.CheckPathExists = false;
                    dialog.ValidateNames = false;
                    dialog.FileName = filename;
                    error = false;
                    showAgain = false;
                    result = dialog.ShowDialog() == DialogResult.OK;
                    if (result)
                    {
                        FileInfo file = new FileInfo(dialog.FileName);
                        // Existence is checked only if the caller had CheckFileExists on; the
                        // folder check below likewise depends on CheckPathExists.
                        if (checkFileExists && !file.Exists)
                        {
                            Msg.ErrorWithData("File " + file.Name + " does not exist", dialog.FileName);
                            showAgain = true;  // show dialog again
                        }
                        else if (checkPathExists && !file.Directory.Exists)
                        {
                            Msg.ErrorWithData("Direcotry " + file.DirectoryName + " does not exist", dialog.FileName);
                            showAgain = true;  // show dialog again
                        }
                    }
                }
                catch (PathTooLongException e)
                {
                    // PathTooLongException derives from IOException, so it is caught first; it
                    // also sets error, which keeps the chosen name from becoming StartFolder.
                    Msg.ErrorWithData(e.Message, e);
                    error = true;
                    showAgain = true;  // show dialog again
                }
                catch (IOException e)
                {
                    // Other I/O failures reopen the dialog but leave error false.
                    Msg.ErrorWithData(e.Message, e);
                    showAgain = true;  // show dialog again
                }
                finally
                {
                    // Runs on every pass, including those that reopen, so the dialog never keeps
                    // the disabled checks or the visible mark between passes.
                    dialog.Tag = null;
                    dialog.CheckFileExists = checkFileExists;
                    dialog.CheckPathExists = checkPathExists;
                    dialog.ValidateNames = validateNames;

                    // This hack is to AVOID the reordering of the layout of the ribbon menu
                    // due to the event handling of the SystemEvents.UserPreferenceChanging
                    // from the SizeChanging event of parent control in BackstageView
                    if (MainForm.Instance != null)
                    {
                        MainForm.Instance.AppForm.Refresh();
                    }

                    // After OK without a path error, the folder of a rooted file name becomes
                    // StartFolder for both dialogs, so the next dialog opens where this one ended.
                    if (result && !error && Path.IsPathRooted(dialog.FileName))
                    {
                        StartFolder = FileUtil.GetParentDirectory(dialog.FileName);
                    }
                }
            } while (showAgain);

            return result;
        }

        /// <summary>
        /// Returns an empty string when label or exts is null. Each extension is trimmed in place,
        /// so the caller's array is changed. Example: "Images" with ["png", " jpg"] gives "Images
        /// (*.png, *.jpg) | *.png;*.jpg;".
        /// </summary>
        public static string FormatFilterGroup(string label, string[] exts)
        {
            if (label == null || exts == null)
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(label.Length + (exts.Length * 15) + 6);
            sb.Append(label + " (");
            for (int i = 0; i < exts.Length; ++i)
            {
                exts[i] = exts[i].Trim();
                sb.Append("*." + exts[i] + ", ");
            }
            // The loop leaves a trailing ", "; overwriting its comma with ')' closes the bracket
            // and keeps the space before the bar.
            sb[sb.Length - 2] = ')';
            sb.Append("| ");
            for (int i = 0; i < exts.Length; ++i)
            {
                sb.Append("*." + exts[i] + ";");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Special Note: It is advised that the exts array have long and short forms of a file extension as separate items.
        /// </summary>
        public static string BuildFilterString(string label, string[] exts, bool includeAllFilter, Dictionary<int, int> extIndexConversion = null)
        {
            // Without a caller dictionary the mapping is still built but discarded.
            if (extIndexConversion == null)
            {
                extIndexConversion = new Dictionary<int, int>();
            }

            string allfile = "All files (*.*) | *.*;";
            if (!ArrayUtil.IsNullOrEmpty(exts))
            {
                foreach (string ext in exts)
                {
                    // One key per extension, numbered from the dictionary's current Count and
                    // mapped to 0, then one key mapped to 1 for the all-files entry; two
                    // extensions with includeAllFilter on an empty dictionary give {0:0, 1:0,
                    // 2:1}.
                    extIndexConversion.Add(extIndexConversion.Count, 0);
                }

                if (includeAllFilter)
                {
                    extIndexConversion.Add(extIndexConversion.Count, 1);
                    return FormatFilterGroup(label, exts) + "|" + allfile;
                }
                else
                {
                    return FormatFilterGroup(label, exts);
                }
            }
            else
            {
                // Null or empty exts give only the all-files entry and leave the dictionary
                // untouched.
                return allfile;
            }
        }

        /// <summary>
        /// Special Note: It is advised that the exts array have long and short forms of a file extension as separate items.
        /// </summary>
        public static string BuildFilterString(string[] labels, string[] exts, bool includeAllFilter, Dictionary<int, int> extIndexConversion = null)
        {
            if (extIndexConversion == null)
            {
                extIndexConversion = new Dictionary<int, int>();
            }

            string allFile = "All files (*.*) | *.*;";
            if (!ArrayUtil.IsNullOrEmpty(labels))
            {
                // Non-empty labels with null, empty or differently sized exts throw
                // ArgumentException.
                if (ArrayUtil.IsNullOrEmpty(exts) || labels.Length != exts.Length)
                {
                    throw new ArgumentException("labels array must match exts array.");
                }

                if (includeAllFilter)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < labels.Length; ++i)
                    {
                        string[] ext = exts[i].Split(',');
                        // Keys count from the dictionary's current Count and map to the label
                        // index; the all-files entry maps to labels.Length. Example: labels
                        // ["Text", "Image"], exts ["txt", "png,bmp"] give "Text (*.txt) |
                        // *.txt;|Image (*.png, *.bmp) | *.png;*.bmp;|All files (*.*) | *.*;" and
                        // {0:0, 1:1, 2:2}.
                        extIndexConversion.Add(extIndexConversion.Count, i);
                        sb.Append(FormatFilterGroup(labels[i], ext));
                        sb.Append("|");
                    }
                    extIndexConversion.Add(extIndexConversion.Count, (int)labels.Length);
                    sb.Append(allFile);
                    return sb.ToString();
                }
                else
                {
                    // Without the all-files entry the groups are joined by "|" with none after the
                    // last, and the mapping ends at labels.Length - 1.
                    string[] ext = exts[0].Split(',');
                    extIndexConversion.Add(extIndexConversion.Count, 0);
                    StringBuilder sb = new StringBuilder(FormatFilterGroup(labels[0], ext));
                    for (int i = 1; i < labels.Length; ++i)
                    {
                        sb.Append("|");
                        ext = exts[i].Split(',');
                        extIndexConversion.Add(extIndexConversion.Count, (int)i);
                        sb.Append(FormatFilterGroup(labels[i], ext));
                    }
                    return sb.ToString();
                }
            }
            else
            {
                // Null or empty labels give only the all-files entry, whatever exts holds.
                return allFile;
            }
        }
    }

    /// <summary>
    /// Represents a group of file extension.
    /// </summary>
    public sealed class FileFilter
    {
        public string Label
        {
            get;
            private set;
        }

        public string[] Extensions
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the string used for represent this standard file type.
        /// For example, <code>"Image file (*.bmp,*.png)|*.bmp;*.png"</code>.
        /// </summary>
        public string FilterString
        {
            // Joins the extensions with ',' for the visible part and ';' for the pattern; unlike
            // FormatFilterGroup there are no spaces around the bar and no trailing ';'.
            get
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(this.Label);
                builder.Append(string.Format(" ({0})", this.getListString(',')));
                builder.Append("|");
                builder.Append(string.Format("{0}", this.getListString(';')));
                return builder.ToString();
            }
        }

        /// <summary>
        /// Appends every extension but the last with the separator, then the last alone, so
        /// Extensions must hold at least one item; ["bmp", "png"] with ';' gives "*.bmp;*.png".
        /// </summary>
        private string getListString(char seperator)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < this.Extensions.Length - 1; i++)
            {
                builder.Append("*.");
                builder.Append(this.Extensions[i]);
                builder.Append(seperator);
            }
            builder.Append("*.");
            builder.Append(this.Extensions[this.Extensions.Length - 1]);
            return builder.ToString();
        }

        public FileFilter(string label, params string[] extensions)
        {
            this.Label = label;
            this.Extensions = extensions;
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the stored strings, so "PNG" does not match "png"
        /// and no leading dot is expected.
        /// </summary>
        public bool ContainsExtension(string extension)
        {
            foreach (string ext in this.Extensions)
            {
                if (ext.Equals(extension))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses "*" as its one extension, so its pattern part is "*.*".
        /// </summary>
        public static readonly FileFilter AllFilter =
            new FileFilter("All files (*.*)", "*");
    }


    /// <summary>
    /// Ordered filters whose combined string and positions feed OpenFile(title, filters, multi,
    /// defaultFilter).
    /// </summary>
    public class FileFilterCollection
    {
        private List<FileFilter> filters;

        public string FilterString
        {
            get
            {
                // An empty collection yields an empty string; otherwise each filter's string is
                // joined by "|" with none after the last.
                if (filters.Count <= 0)
                {
                    return "";
                }
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < filters.Count - 1; i++)
                {
                    builder.Append(filters[i].FilterString);
                    builder.Append("|");
                }
                builder.Append(filters[filters.Count - 1].FilterString);
                return builder.ToString();
            }
        }

        public FileFilterCollection(params FileFilter[] filters)
            : this((IEnumerable<FileFilter>)filters)
        {
        }

        public FileFilterCollection(IEnumerable<FileFilter> filters)
        {
            // Copies the sequence into a private list, so later changes to the source sequence do
            // not affect the collection.
            this.filters = new List<FileFilter>(filters);
        }

        /// <summary>
        /// First filter whose label matches exactly, or null when none does.
        /// </summary>
        public FileFilter FindFilterByLabel(string label)
        {
            return this.filters.FirstOrDefault(
                delegate(FileFilter filter)
                {
                    return (filter.Label.Equals(label));
                });
        }

        /// <summary>
        /// First filter listing the extension under ContainsExtension's exact match, or null.
        /// </summary>
        public FileFilter FindFilterByExtension(string extension)
        {
            return this.filters.FirstOrDefault(
                delegate(FileFilter filter)
                {
                    return (filter.ContainsExtension(extension));
                });
        }

        /// <summary>
        /// FileFilter does not override Equals, so this finds the same instance rather than an
        /// equal label; -1 when absent.
        /// </summary>
        public int IndexOf(FileFilter filter)
        {
            return filters.IndexOf(filter);
        }
    }

    /// <summary>
    /// Event data carrying one SVAction, set once in the constructor.
    /// </summary>
    public class SVActionEventArgs : EventArgs
    {
        public DravoNia.Utility.Job.SVAction Action { get; private set; }
        public SVActionEventArgs(DravoNia.Utility.Job.SVAction action)
        {
            Action = action;
        }
    }
}
