using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using AviFile;
using DevComponents.DotNetBar;

using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Imaging.Readers;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Utility.Job;

using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;

using Image = DravoNia.Imaging.Image;

namespace ValbeVio.MainGUI.Modules
{
    /// <summary>
    /// The application's own module: saving (models, FOVs, lists, channels, masks, movies,
    /// snapshots), printing and export of measurements, reloading recipes, exit, the learn and
    /// wizard modes, and FOV serialization for recipes that keep their teaching images.
    /// MainForm creates it before the other modules are loaded.
    /// </summary>
    [Module("Core", TopLevel = false)]
    public class CoreModule : SVModule
    {
        private static new readonly LogMessenger Msg = new LogMessenger("CoreModule");

        private static CoreModule instance;
        private static bool inLearnMode;
        private static ThresholdControlPanel thrCP;

        public static CoreModule Instance
        {
            get { return instance; }
        }

        #region Modes

        /// <summary>
        /// Raised when InLearnMode changes.
        /// </summary>
        public static event EventHandler LearnModeChanged;

        /// <summary>
        /// True while a recipe is being taught.
        /// </summary>
        public static bool InLearnMode
        {
            get { return inLearnMode; }
            set
            {
                if (inLearnMode == value)
                    return;
                inLearnMode = value;
                EventHandler handler = LearnModeChanged;
                if (handler != null)
                    handler(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True while a wizard runs.
        /// </summary>
        public static bool InWizardMode { get; set; }

        /// <summary>
        /// The recipe being taught.
        /// </summary>
        public static IRecipe TeachingRecipe { get; set; }

        /// <summary>
        /// How tiles are aligned when stitched images are loaded.
        /// </summary>
        public static StitchAlignment StitchingMode = StitchAlignment.Default;

        /// <summary>
        /// The shared thresholding panel, made on first use.
        /// </summary>
        public static ThresholdControlPanel ThrCP
        {
            get
            {
                if (thrCP == null || thrCP.IsDisposed)
                    thrCP = new ThresholdControlPanel { AutoTarget = true, ShowOverlayTogglePanel = false };
                return thrCP;
            }
        }

        #endregion

        /// <summary>
        /// Raised when the user asks for a new recipe; the DataCancelEventArgs carry the recipe
        /// type, and the module that creates it sets Cancel.
        /// </summary>
        public event CancelEventHandler NewDataGroup;

        protected override void RegisterModule()
        {
            instance = this;
            base.RegisterModule();
            MainForm.Instance.MainMenu.LaunchCropTool = () => LaunchCropAndProjectionTool(new CropToolView(), "Crop Tool");
            MainForm.Instance.MainMenu.LaunchProjectionTool = () => LaunchCropAndProjectionTool(new ProjectionToolView(), "Projection Tool");
        }

        /// <summary>
        /// Opens the crop or the projection tool (Tools menu) on the selected fields.
        /// </summary>
        private static void LaunchCropAndProjectionTool(System.Windows.Controls.UserControl view, string title)
        {
            Field[] fields = MainForm.GetSelectedFields();
            if (fields == null || fields.Length == 0)
            {
                MainForm.Info("Please select the field(s) to be processed.");
                return;
            }
            view.DataContext = new ViewModels.CropAndProjectionViewModel(
                fields.Select(f => ApplicationStateModel.ViewModelManager.GetFieldViewModel(f)).ToList());
            GlobalOperations.OpenWpfWindowAtCenterApplication(GlobalOperations.CreateContentWindow(view, title), true);
        }

        #region Menu handlers

        protected void OnExit()
        {
            Exit_Click();
        }

        protected void OnEditUndo()
        {
            ApplicationStateModel.ActionController.UndoLastAction();
        }

        protected void OnEditRedo()
        {
            ApplicationStateModel.ActionController.RedoNext();
        }

        /// <summary>
        /// Measurement table's "Export all": the active frame's measurements to an Excel file.
        /// </summary>
        protected void OnFilePrintToExcel()
        {
            PrintToExcel_Click();
        }

        protected void OnSortFieldListNameAscending()
        {
            SortSelectedFieldLists(true);
        }

        protected void OnSortFieldListNameDescending()
        {
            SortSelectedFieldLists(false);
        }

        private static void SortSelectedFieldLists(bool ascending)
        {
            foreach (FieldList list in MainForm.Instance.SVCellObjectExplorer.GetSelected<FieldList>())
            {
                list.Sort(ascending, ModelComparison.Name);
                ObjectManager.Instance.Update(list);
            }
        }

        /// <summary>
        /// Locks the selected procedure lists, or unlocks them when they are locked.
        /// </summary>
        protected void OnLockRecipeList()
        {
            foreach (RecipeList list in MainForm.Instance.SVCellObjectExplorer.GetSelected<RecipeList>())
            {
                list.ReadOnly = !list.ReadOnly;
                ObjectManager.Instance.Update(list);
            }
        }

        /// <summary>
        /// Selects the clicked node of the object tree with everything under it.
        /// </summary>
        protected void OnDataNodeSelectAll()
        {
            Controls.ObjectTreeView tree = MainForm.Instance.SVCellObjectExplorer.ActiveTreeView;
            if (tree != null && tree.ClickedNode != null)
                tree.SelectAllModels(tree.ClickedNode);
        }

        protected void OnDataNodeDisplay()
        {
            ViewManager.Instance.Display(MainForm.Instance.SVCellObjectExplorer.SelectedObjects);
        }

        protected void OnDataNodeHide()
        {
            foreach (IModel model in MainForm.Instance.SVCellObjectExplorer.SelectedObjects)
                ViewManager.Instance.Hide(model);
        }

        /// <summary>
        /// Shows every object of the clicked type folder.
        /// </summary>
        protected void OnDataGroupDisplayAll()
        {
            ViewManager.Instance.Display(ObjectManager.Instance.GetObjects(MainForm.Instance.SVCellObjectExplorer.ClickedType).Cast<IModel>().ToList());
        }

        protected void OnDataGroupHideAll()
        {
            foreach (IModel model in ObjectManager.Instance.GetObjects(MainForm.Instance.SVCellObjectExplorer.ClickedType))
                ViewManager.Instance.Hide(model);
        }

        /// <summary>
        /// "New" of a type folder: the modules may create the object their own way (a wizard) and
        /// cancel; otherwise the type's owner builds a default one.
        /// </summary>
        protected void OnDataGroupNewDefault()
        {
            Type type = MainForm.Instance.SVCellObjectExplorer.ClickedType;
            DataCancelEventArgs e = new DataCancelEventArgs(false, type);
            CancelEventHandler handler = NewDataGroup;
            if (handler != null)
                handler(this, e);
            if (!e.Cancel)
                ObjectManager.Instance.BuildDefault(type);
        }

        /// <summary>
        /// Learn mode of the recipe frame (its tool bar's ToggleLearnMode): the frame's recipe is
        /// the one taught while the item is checked.
        /// </summary>
        protected void OnToggleLearnMode(BaseItem item)
        {
            ButtonItem button = item as ButtonItem;
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            bool on = button != null && button.Checked && frame != null;
            TeachingRecipe = on ? frame.Model as IRecipe : null;
            InLearnMode = on;
        }

        #endregion

        #region Saving models

        /// <summary>
        /// Saves the models to their files, asking where a model has none.
        /// </summary>
        public bool Save(params IModel[] models)
        {
            return Save(models, ErrorPolicy.Ask, null, new DummyJobController(), false);
        }

        /// <summary>
        /// Saves the models to the path (a file, or a folder for several models).
        /// </summary>
        public bool Save(IModel[] models, string path)
        {
            return Save(models, ErrorPolicy.Throw, path, new DummyJobController(), false);
        }

        /// <summary>
        /// Saves the models. With a path, to that file (an extension for the type is added when
        /// missing) or, for several models, into that folder; without one, to each model's own file
        /// or, when saveAs is set or there is none, to a file the user picks. Returns false when
        /// the user cancels or a save fails.
        /// </summary>
        public bool Save(IModel[] models, ErrorPolicy policy, string path, IJobController controller, bool saveAs)
        {
            if (models == null || models.Length == 0)
                return false;
            controller = controller ?? new DummyJobController();

            bool ok = true;
            using (IJob job = controller.StartJob(models.Length, "Saving"))
            {
                foreach (IModel model in models)
                {
                    if (model == null)
                        continue;

                    string target = GetSavePath(model, path, models.Length > 1, saveAs);
                    if (target == null)
                        return false;

                    if (!SaveModel(model, target, policy, controller))
                        ok = false;
                    job.Advance();
                }
            }
            return ok;
        }

        private string GetSavePath(IModel model, string path, bool several, bool saveAs)
        {
            string[] exts = GetSaveExtensions(model.GetType());
            if (!string.IsNullOrEmpty(path))
            {
                if (several && Directory.Exists(path))
                    path = Path.Combine(path, FileUtil.ConvertToFileName(model.Name) + "." + exts[0]);
                else if (string.IsNullOrEmpty(Path.GetExtension(path)))
                    path = path + "." + exts[0];
                return path;
            }

            string uri = model.Tags["Uri"] as string;
            if (!saveAs && !string.IsNullOrEmpty(uri) && exts.Contains(Path.GetExtension(uri).TrimStart('.').ToLower()))
                return uri;

            TypeInfo info = ObjectManager.Instance.GetTypeInfo(model.GetType());
            string label = info == null ? model.GetType().Name : info.Name;
            string chosen;
            if (!AskToSave("Save " + model.Name, label, string.Join(",", exts), model.Name, out chosen))
                return null;
            return chosen;
        }

        private static string[] GetSaveExtensions(Type type)
        {
            if (typeof(Field).IsAssignableFrom(type) || typeof(FieldList).IsAssignableFrom(type))
                return new string[] { "tif", "tiff", "ics", "nd2" };
            SVModule owner = ObjectManager.Instance.GetOwner(type);
            string[] exts = owner == null ? null : owner.GetSaveFileExts(type);
            if (exts == null || exts.Length == 0)
                return new string[] { "dat" };
            return exts.Select(e => e.TrimStart('*', '.')).ToArray();
        }

        private bool SaveModel(IModel model, string path, ErrorPolicy policy, IJobController controller)
        {
            if (model is Field)
                return SaveFov((Field)model, path, controller, policy);
            if (model is FieldList)
                return SaveFieldList((FieldList)model, path, policy, controller);

            SVModule owner = ObjectManager.Instance.GetOwner(model.GetType());
            bool saved;
            try
            {
                saved = owner != null && owner.SaveByOwner(model, path);
            }
            catch (Exception x)
            {
                return HandleSaveError(x, path, policy);
            }
            if (!saved)
            {
                saved = FileUtil.Serialize(model, path, SerializationMethod.Native, CompressionType.GZip, policy);
            }
            if (saved)
            {
                model.Tags["Uri"] = path;
                Msg.Info("Saved {0} to {1}", model.Name, path);
            }
            return saved;
        }

        private bool SaveFieldList(FieldList list, string path, ErrorPolicy policy, IJobController controller)
        {
            // A TIFF or ICS file holds one field: each field goes to a file of its own, the first to
            // the path, the others numbered after it (name_2.tif, ...). ND2 holds the whole list.
            if (!path.EndsWith(".nd2", StringComparison.OrdinalIgnoreCase))
            {
                bool ok = true;
                for (int i = 0; i < list.Fields.Count; i++)
                    ok &= SaveFov(list.Fields[i], i == 0 ? path : Path.Combine(Path.GetDirectoryName(path),
                        Path.GetFileNameWithoutExtension(path) + "_" + (i + 1) + Path.GetExtension(path)), controller, policy);
                return ok;
            }
            try
            {
                MultiSaveOp.Encode(list, path, Settings.DefaultCompression != CompressionType.None,
                    Settings.MaskCompressionLevel, Settings.SaveOldMaskFormat, Settings.LoadSaveObjectsAndData,
                    ObjectManager.Instance, controller);
                Msg.Info("Saved {0} to {1}", list.Name, path);
                return true;
            }
            catch (Exception x)
            {
                return HandleSaveError(x, path, policy);
            }
        }

        private static bool HandleSaveError(Exception x, string path, ErrorPolicy policy)
        {
            if (x is AbortException || policy == ErrorPolicy.Throw || policy == ErrorPolicy.Fatal)
                throw x;
            Msg.DebugWithData("Save failed:", x);
            if (policy != ErrorPolicy.Ignore)
            {
                MainForm.Error("Unable to save {0}: {1}", path,
                    MainForm.IsWithinUserContext(x) ? x.Message : GlobalInfo.UnexpectedErrorMessage);
            }
            return false;
        }

        /// <summary>
        /// Saves the FOV to the file with the compression settings; returns false when it fails.
        /// </summary>
        public bool SaveFov(Field fov, string path, IJobController controller, ErrorPolicy policy = ErrorPolicy.Ask)
        {
            while (true)
            {
                try
                {
                    MultiSaveOp.Encode(fov, path, Settings.DefaultCompression != CompressionType.None,
                        Settings.MaskCompressionLevel, Settings.SaveOldMaskFormat, Settings.LoadSaveObjectsAndData,
                        ObjectManager.Instance, controller ?? new DummyJobController());
                    Msg.Info("Saved {0} to {1}", fov.Name, path);
                    return true;
                }
                catch (Exception x)
                {
                    if (policy == ErrorPolicy.Ask && !(x is AbortException))
                    {
                        Msg.DebugWithData("Save failed:", x);
                        DialogResult r = MainForm.ShowMessageBox(
                            string.Format("Unable to save {0}: {1}", path, x.Message), "Save",
                            MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        if (r == DialogResult.Retry)
                            continue;
                        return false;
                    }
                    return HandleSaveError(x, path, policy);
                }
            }
        }

        /// <summary>
        /// Saves the FOV in the background (asking for the file when no path is given, or using
        /// its own file); runs in the foreground while another task is busy.
        /// </summary>
        public void StartSaveFov(Field fov, IJobController controller, string path, ErrorPolicy policy)
        {
            if (fov == null)
                return;
            if (string.IsNullOrEmpty(path))
            {
                path = fov.Tags["Uri"] as string;
                string ext = path == null ? null : Path.GetExtension(path).ToLower();
                if (ext != ".tif" && ext != ".tiff" && ext != ".ics" && ext != ".nd2")
                {
                    if (!AskToSave("Save FOV As", "TIFF", "tif,tiff", fov.Name, out path))
                        return;
                }
            }

            string target = path;
            bool started = MainForm.Instance.BeginTask(
                (s, e) => e.Result = SaveFov(fov, target, controller, policy == ErrorPolicy.Ask ? ErrorPolicy.Log : policy),
                null, 0, null,
                (s, e) =>
                {
                    if (e.Error != null)
                        HandleSaveError(e.Error, target, policy == ErrorPolicy.Ask ? ErrorPolicy.Log : policy);
                });
            if (!started)
                SaveFov(fov, target, controller, policy);
        }

        /// <summary>
        /// Saves every FOV of the list into the folder, one TIFF file each.
        /// </summary>
        public bool SaveList(FieldList list, string folder, ErrorPolicy policy, IJobController controller)
        {
            if (list == null)
                return false;
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception x)
            {
                return HandleSaveError(x, folder, policy);
            }

            bool ok = true;
            controller = controller ?? new DummyJobController();
            using (IJob job = controller.StartJob(list.Fields.Count, "Saving " + list.Name))
            {
                foreach (Field fov in list.Fields)
                {
                    string path = Path.Combine(folder, FileUtil.ConvertToFileName(fov.Name) + ".tif");
                    if (!SaveFov(fov, path, controller, policy))
                        ok = false;
                    job.Advance();
                }
            }
            return ok;
        }

        /// <summary>
        /// Asks before saving an image whose pixel data is larger than 2 GB (or than the activity
        /// memory limit); true to go on.
        /// </summary>
        public static bool ConfirmSaveIfLargeImage(Field fov)
        {
            if (fov == null)
                return false;
            long bytes = 0;
            foreach (Image channel in fov.Channels)
            {
                if (channel != null)
                    bytes += (long)channel.Width * channel.Height * channel.ZLen * channel.TLen * Math.Max(1, (channel.Precision + 7) / 8);
            }
            long limit = 2L * 1024 * 1024 * 1024;
            if (GlobalInfo.ActivityMemLimit > 0)
                limit = Math.Min(limit, GlobalInfo.ActivityMemLimit);
            if (bytes <= limit)
                return true;
            return MainForm.AskYesNo(string.Format(
                "{0} holds {1} MB of image data; saving it may take a long time and much disk space. Continue?",
                fov.Name, bytes / (1024 * 1024)), "Large Image", MessageBoxIcon.Warning);
        }

        #endregion

        #region File dialogs

        /// <summary>
        /// Asks for a file to save to, of one type (extensions comma-separated, e.g. "tif,tiff").
        /// </summary>
        public static bool AskToSave(string title, string filterName, string exts, string defaultName, out string path)
        {
            path = null;
            string[] extList = (exts ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (!CommonFileDialog.SaveFile(title, filterName, extList, defaultName ?? string.Empty))
                return false;
            path = CommonFileDialog.SaveFileName;
            return !string.IsNullOrEmpty(path);
        }

        /// <summary>
        /// Asks for a file to save to, of one of several types; the index of the chosen type is
        /// returned too.
        /// </summary>
        public static bool AskToSave(string title, string[] filterNames, string[] filterPatterns, string defaultName,
            out string path, out int selectedFilterIndex)
        {
            path = null;
            selectedFilterIndex = -1;
            if (!CommonFileDialog.SaveFile(title, filterNames, filterPatterns, defaultName ?? string.Empty))
                return false;
            path = CommonFileDialog.SaveFileName;
            selectedFilterIndex = CommonFileDialog.SaveFileType;
            string ext = Path.GetExtension(path).TrimStart('.').ToLower();
            for (int i = 0; i < filterPatterns.Length; i++)
            {
                if (filterPatterns[i].Split(',').Select(p => p.Trim().ToLower()).Contains(ext))
                {
                    selectedFilterIndex = i;
                    break;
                }
            }
            return !string.IsNullOrEmpty(path);
        }

        /// <summary>
        /// Asks for a bitmap file to save to; the format follows the chosen extension.
        /// </summary>
        public static bool AskToSaveBitmap(string title, string defaultName, out string path, out ImageFormat format)
        {
            format = ImageFormat.Tiff;
            if (!AskToSave(title, "Image", "tif,tiff,png,bmp,jpg,jpeg,gif", defaultName, out path))
                return false;
            switch (Path.GetExtension(path).ToLower())
            {
                case ".png": format = ImageFormat.Png; break;
                case ".bmp": format = ImageFormat.Bmp; break;
                case ".jpg":
                case ".jpeg": format = ImageFormat.Jpeg; break;
                case ".gif": format = ImageFormat.Gif; break;
                default: format = ImageFormat.Tiff; break;
            }
            return true;
        }

        #endregion

        #region Channels and masks

        private static Image GetTarget(Field field, int channel, int mask)
        {
            return mask < 0 ? ImagingUtility.GetChannel(field, channel) : ImagingUtility.GetMask(field, channel, mask);
        }

        /// <summary>
        /// Loads an image file into a channel (mask &lt; 0) or a mask of the field, placed at
        /// (x, y); with newMask a new mask is added to the channel for it. Pixel values are scaled
        /// between bit depths. Returns false when nothing was loaded.
        /// </summary>
        public static bool LoadChannelMaskFromFile(string path, Field field, int channel, int mask,
            int x = 0, int y = 0, bool newMask = false)
        {
            if (field == null || string.IsNullOrEmpty(path))
                return false;
            try
            {
                using (ImageReader reader = ImagingUtility.Load(path))
                {
                    if (reader == null || reader.Info == null)
                    {
                        MainForm.Error("Unable to read {0}.", path);
                        return false;
                    }

                    Image target;
                    if (newMask)
                    {
                        target = field.CreateDefaultMask(channel);
                        field.AddMask(target, channel);
                    }
                    else
                    {
                        target = GetTarget(field, channel, mask);
                    }
                    if (target == null)
                    {
                        MainForm.Error("There is no {0} to load into.", mask < 0 ? "channel" : "mask");
                        return false;
                    }

                    ImageMetaData info = reader.Info;
                    int srcBytes = Math.Max(1, (info.Precision + 7) / 8);
                    int dstBytes = Math.Max(1, (target.Precision + 7) / 8);
                    int shift = (info.Precision) - (target.Precision);
                    int zCount = Math.Min(target.ZLen, Math.Max(1, info.Depth));
                    int tCount = Math.Min(target.TLen, Math.Max(1, info.Span));
                    for (int t = 0; t < tCount; t++)
                    {
                        for (int z = 0; z < zCount; z++)
                        {
                            byte[] src = reader.GetFrame(z, t, 0);
                            byte[] dst = target.GetPixels(z, t, true);
                            for (int row = 0; row < info.Height; row++)
                            {
                                int dy = row + y;
                                if (dy < 0 || dy >= target.Height)
                                    continue;
                                for (int col = 0; col < info.Width; col++)
                                {
                                    int dx = col + x;
                                    if (dx < 0 || dx >= target.Width)
                                        continue;
                                    int si = (row * info.Width + col) * srcBytes;
                                    long v = 0;
                                    for (int b = 0; b < srcBytes; b++)
                                        v |= (long)src[si + b] << (8 * b);
                                    v = shift > 0 ? v >> shift : v << -shift;
                                    int di = (dy * target.Width + dx) * dstBytes;
                                    for (int b = 0; b < dstBytes; b++)
                                        dst[di + b] = (byte)(v >> (8 * b));
                                }
                            }
                            target.SetPixels(z, t, dst);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Msg.DebugWithData("Load failed:", ex);
                MainForm.Error("Unable to load {0}: {1}", path, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the first plane of a channel (mask &lt; 0) or mask of the field, from (x, y) on,
        /// to an image file.
        /// </summary>
        public static void SaveChannelMaskToFile(string path, Field field, int channel, int mask, int x = 0, int y = 0)
        {
            Image source = field == null ? null : GetTarget(field, channel, mask);
            if (source == null || string.IsNullOrEmpty(path))
            {
                MainForm.Error("There is no {0} to save.", mask < 0 ? "channel" : "mask");
                return;
            }
            try
            {
                Rectangle area = Rectangle.Intersect(new Rectangle(x, y, source.Width - x, source.Height - y),
                    new Rectangle(0, 0, source.Width, source.Height));
                byte[] pixels = source.GetPixels(area, 0, 0, true);
                ImagingUtility.Save(new byte[][] { pixels }, area.Width, area.Height, path);
                Msg.Info("Saved {0} to {1}", source.Name, path);
            }
            catch (Exception ex)
            {
                Msg.DebugWithData("Save failed:", ex);
                MainForm.Error("Unable to save {0}: {1}", path, ex.Message);
            }
        }

        #endregion

        #region FOV serialization

        /// <summary>
        /// The FOV written as a TIFF file into a byte array; false when it cannot be written.
        /// </summary>
        public static bool SerializeFov(Field fov, out byte[] data)
        {
            data = null;
            if (fov == null)
                return false;
            string tmp = Path.Combine(GlobalInfo.TmpPath, Guid.NewGuid().ToString("N") + ".tif");
            object uri = fov.Tags["Uri"];
            try
            {
                Directory.CreateDirectory(GlobalInfo.TmpPath);
                MultiSaveOp.Encode(fov, tmp, true, 1, false, true, ObjectManager.Instance, new DummyJobController());
                data = File.ReadAllBytes(tmp);
                return true;
            }
            catch (Exception x)
            {
                Msg.DebugWithData("Unable to serialize FOV:", x);
                return false;
            }
            finally
            {
                if (uri != null)
                    fov.Tags["Uri"] = uri;
                else
                    fov.Tags.Remove("Uri");
                TryDelete(tmp);
            }
        }

        /// <summary>
        /// The FOV read back from the bytes written by SerializeFov; false when they cannot be
        /// read.
        /// </summary>
        public static bool DeserializeFov(byte[] data, out Field fov)
        {
            fov = null;
            if (data == null || data.Length == 0)
                return false;
            string tmp = Path.Combine(GlobalInfo.TmpPath, Guid.NewGuid().ToString("N") + ".tif");
            try
            {
                Directory.CreateDirectory(GlobalInfo.TmpPath);
                File.WriteAllBytes(tmp, data);
                Subset[] subsets;
                FieldList list = MultiLoadOp.Load(tmp, ObjectManager.Instance, false, true, false, out subsets, null);
                if (list == null || list.Fields.Count == 0)
                    return false;
                fov = list.Fields[0];
                fov.Tags.Remove("Uri");
                return true;
            }
            catch (Exception x)
            {
                Msg.DebugWithData("Unable to deserialize FOV:", x);
                return false;
            }
            finally
            {
                FrameManager.Default.Release(tmp);
                TryDelete(tmp);
            }
        }

        private static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception x)
            {
                Msg.Debug("Unable to delete {0}: {1}", path, x.Message);
            }
        }

        #endregion

        #region Recipes

        /// <summary>
        /// Loads again the recipes that were loaded at the last exit (Settings.LastLoadedRecipes),
        /// leaving out missing files and recipes the user unloaded.
        /// </summary>
        public void ReloadRecipes(IJobController controller)
        {
            string[] paths = (Settings.LastLoadedRecipes ?? new string[0])
                .Where(p => !string.IsNullOrEmpty(p) && File.Exists(p))
                .Where(p => !Settings.BannedPaths.Contains(p, StringComparer.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            if (paths.Length == 0)
                return;

            controller = controller ?? new DummyJobController();
            using (IJob job = controller.StartJob(paths.Length, "Reloading recipes"))
            {
                foreach (string path in paths)
                {
                    try
                    {
                        ObjectManager.Instance.Load(new string[] { path }, ErrorPolicy.Log, false);
                    }
                    catch (Exception x)
                    {
                        Msg.DebugWithData("Unable to reload " + path, x);
                        Msg.Warning("Unable to reload recipe {0}.", path);
                    }
                    job.Advance();
                }
            }
        }

        #endregion

        #region Menu commands

        /// <summary>
        /// Saves the selected objects (or the model of the active view).
        /// </summary>
        public void Save_Click()
        {
            IModel[] models = MainForm.Instance.SVCellObjectExplorer.SelectedObjects;
            if (models == null || models.Length == 0)
            {
                IView view = MainForm.Instance.ActiveMdiChild as IView;
                models = view == null || view.Model == null ? new IModel[0] : new IModel[] { view.Model };
            }
            if (models.Length == 0)
            {
                MainForm.Info("Select the data to save.");
                return;
            }
            ProgressJobController controller = new ProgressJobController();
            GlobalOperations.CreateAndLinkProgressDialog(controller, models.Length, 1, "Saving");
            Save(models, ErrorPolicy.Ask, null, controller, true);
        }

        /// <summary>
        /// Saves the channel, mask or composite shown in the active frame.
        /// </summary>
        public static void SaveDisplayedImage_Click()
        {
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            if (frame == null || frame.ActiveFov == null)
            {
                MainForm.Info("Open an image to save.");
                return;
            }
            string path = frame.SaveSelected();
            if (path != null)
                Msg.Info("Saved {0}", path);
        }

        /// <summary>
        /// Saves a picture of the active viewer as it is shown, with its overlays.
        /// </summary>
        public static void SaveSnapshot_Click()
        {
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            if (frame == null || frame.Viewer == null || frame.ActiveFov == null)
            {
                MainForm.Info("Open an image to take a snapshot of.");
                return;
            }
            string path;
            ImageFormat format;
            if (!AskToSaveBitmap("Save Snapshot", frame.ActiveFov.Name + "_snapshot", out path, out format))
                return;
            Control viewer = frame.Viewer;
            using (Bitmap bmp = new Bitmap(Math.Max(1, viewer.Width), Math.Max(1, viewer.Height)))
            {
                viewer.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                bmp.Save(path, format);
            }
            Msg.Info("Saved snapshot to {0}", path);
        }

        /// <summary>
        /// Saves the frame's FOV as an AVI movie over time (or over z for a single time point).
        /// </summary>
        public static void SaveMovie_Click(RecognitionFrame frame)
        {
            if (frame == null || frame.ActiveFov == null)
            {
                MainForm.Info("Open an image to save as a movie.");
                return;
            }
            Field fov = frame.ActiveFov;
            if (!ConfirmSaveIfLargeImage(fov))
                return;
            string path;
            if (!AskToSave("Save Movie", "AVI Movie", "avi", fov.Name, out path))
                return;
            FrameDims loop = fov.BaseSpan > 1 ? FrameDims.T : FrameDims.Z;
            int fps = frame.Viewer == null ? 10 : Math.Max(1, frame.Viewer.TFps);
            ProgressJobController controller = new ProgressJobController();
            GlobalOperations.CreateAndLinkProgressDialog(controller, 1, 1, "Saving Movie");
            ExportAvi(fov, frame, path, loop, fps, true, "Saving movie", controller);
        }

        /// <summary>
        /// Writes the FOV, as the frame shows it, to an AVI file: one movie frame per time point
        /// (loop T, at the frame's z) or per plane (loop Z, at the frame's time).
        /// </summary>
        public static void ExportAvi(Field fov, RecognitionFrame frame, string path, FrameDims loop, int fps,
            bool compressed, string title, IJobController controller)
        {
            int z = frame == null ? 0 : frame.Z;
            int t = frame == null ? 0 : frame.T;
            int count = loop == FrameDims.Z ? fov.BaseDepth : fov.BaseSpan;
            controller = controller ?? new DummyJobController();

            AviManager avi = new AviManager(path, false);
            try
            {
                VideoStream stream = null;
                using (IJob job = controller.StartJob(Math.Max(1, count), title))
                {
                    for (int i = 0; i < count; i++)
                    {
                        job.AbortThrow();
                        using (Bitmap bmp = loop == FrameDims.Z
                            ? ImageVis.ToBitmap(fov, i, t, OnMissing.DrawSpecial)
                            : ImageVis.ToBitmap(fov, z, i, OnMissing.DrawSpecial))
                        {
                            if (stream == null)
                                stream = avi.AddVideoStream(compressed, fps, bmp);
                            else
                                stream.AddFrame(bmp);
                        }
                        job.Advance();
                    }
                }
            }
            finally
            {
                avi.Close();
            }
            Msg.Info("Saved movie to {0}", path);
        }

        /// <summary>
        /// Opens the print dialog for the active FOV.
        /// </summary>
        public void Print_Click()
        {
            PrintFOVDialog.Instance.Show();
        }

        /// <summary>
        /// Writes the measurements of the active frame to an Excel file.
        /// </summary>
        public void PrintToExcel_Click()
        {
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            if (frame == null || frame.ActiveFov == null)
            {
                MainForm.Info("Open an image with measurements to export.");
                return;
            }
            string path;
            if (!AskToSave("Print to Excel", "Excel Workbook", MeasurementExportUtil.ExcelFileExt, frame.ActiveFov.Name, out path))
                return;
            ExportUtility.PrintToExcelNoDialog(frame, path);
        }

        /// <summary>
        /// Writes the track measurements of the selected FOVs to an Excel file.
        /// </summary>
        public void PrintTracksToExcel_Click()
        {
            Field[] fields = MainForm.GetSelectedFields();
            if (fields.Length == 0)
            {
                MainForm.Info("Select the images whose tracks to export.");
                return;
            }
            string path;
            if (!AskToSave("Print Tracks to Excel", "Excel Workbook", MeasurementExportUtil.ExcelFileExt, fields[0].Name + "_tracks", out path))
                return;
            ExportUtility.PrintTracksToExcel(fields, path);
        }

        /// <summary>
        /// Writes every object histogram of the active frame to Excel.
        /// </summary>
        public void PrintObjHistToExcel_Click()
        {
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            if (frame == null)
            {
                MainForm.Info("Open an image with object histograms to export.");
                return;
            }
            frame.PrintAllObjectHistogramsToExcel();
        }

        /// <summary>
        /// Asks for an Excel file and imports its measurements into the active frame's FOV with
        /// the importer.
        /// </summary>
        public static void ImportXLSMeasures(Action<string, Field, RecognitionFrame> importer)
        {
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            if (frame == null || frame.ActiveFov == null)
            {
                MainForm.Info("Open the image to import measurements into.");
                return;
            }
            if (!CommonFileDialog.OpenFile("Import Measurements", "Excel Workbook", new string[] { "xlsx", "xls" }, false))
                return;
            importer(CommonFileDialog.OpenFileName, frame.ActiveFov, frame);
            MainForm.Instance.UpdateModel(frame.ActiveFov);
        }

        /// <summary>
        /// Closes the application window (the exit confirmation follows the settings).
        /// </summary>
        public static void Exit_Click()
        {
            MainForm.Instance.AppForm.Close();
        }

        /// <summary>
        /// Starts the system's problem steps recorder.
        /// </summary>
        public static void ClickHelpRecord()
        {
            try
            {
                Process.Start(new ProcessStartInfo("psr.exe") { UseShellExecute = true });
            }
            catch (Exception x)
            {
                Msg.Debug(x);
                MainForm.Error("The problem steps recorder is not available on this system.");
            }
        }

        /// <summary>
        /// Leaves the BioCT viewer for the image view.
        /// </summary>
        public void HideBioCTViewer()
        {
            Settings.IsBioCTViewer = false;
        }

        #endregion
    }
}
