/*
 * Collects image channels from selected files, list files, folders or drag-and-drop, previews
 * them, and imports them as fields when OK is pressed. Each channel is kept at the same index in
 * four places: imgLists holds its image paths, imgFileNames holds its source, channelListView
 * holds a row, and imageListView holds a column at index + 2. In imageListView, row n pairs the
 * n-th file of every channel. The add, replace and remove handlers update all four stores together
 * so the indexes stay aligned. On OK, all channels must have equal lengths. ImportMode then picks
 * one of two imports: one field per file position, or one field whose channels run over the files
 * as T frames. Either way the result goes to ObjectManager.Instance.Import and then
 * ViewManager.Instance.Display.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Imaging.Processors;
using DravoNia.Imaging.Readers;

using DravoNia.Modeling;

using DravoNia.Utility;
using ValbeVio.MainGUI.Tools;

namespace ValbeVio.MainGUI.Controls
{
	public class MultiChannelFOVImportDialog : Form
	{
        /// <summary>
        /// Chooses which import okButton_Click runs. ImageList makes one Field per file position,
        /// with one image per channel. Movie makes a single Field whose channel images take their
        /// frames from all of a channel's files.
        /// </summary>
        public enum ImportMode_e
        {
            ImportMode_ImageList = 0,
            ImportMode_Movie = 1
        }

        /// <summary>
        /// Defaults to image-list mode, which matches the title and image label that
        /// InitializeComponent sets, so the setter does not need to run for this mode.
        /// </summary>
        private ImportMode_e importMode = ImportMode_e.ImportMode_ImageList;
        public ImportMode_e ImportMode
        {
            get {return importMode;}
            // Besides storing the mode, this updates the title and image label. The "Import all
            // Channels" option is enabled only in movie mode.
            set
            {
                importMode = value;
                switch (importMode)
                {
                    case ImportMode_e.ImportMode_ImageList:
                        this.Text = "Multi-channel FOV Import Dialog";
                        imageLabel.Text = "Images";
                        importAllChannelsCheckbox.Enabled = false;
                        break;
                    case ImportMode_e.ImportMode_Movie:
                        this.Text = "Multi-frame FOV Import Dialog";
                        imageLabel.Text = "T-Frames";
                        importAllChannelsCheckbox.Enabled = true;
                        break;
                    default:
                        break;
                }
            }
        }
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Log source for every message this dialog writes. It is static, so all dialog instances
        /// share it.
        /// </summary>
        internal static new LogMessenger Msg = new LogMessenger("FOV Import");
        /// <summary>
        /// Holds one row per channel, in channel order. The columns are the editable channel name,
        /// the source kind ("Images", "List" or "Folder") and the source path. replaceButton_Click
        /// reads the source kind back from this row.
        /// </summary>
        private System.Windows.Forms.ListView channelListView;
        private System.Windows.Forms.Label channelLabel;
		private System.Windows.Forms.Label imageLabel;
		/// <summary>
		/// Preview grid. Column 0 is blank, column 1 is the 1-based index, and the channel columns
		/// follow. Row n shows the file name at position n of each channel, or "?" where a channel
		/// has no file there.
		/// </summary>
		private System.Windows.Forms.ListView imageListView;
		private System.Windows.Forms.Button addFromFilesButton;
        /// <summary>
        /// each element is an array of image names.  For example, '0' is an array of Channel 1 images.
        /// </summary>
        private ArrayList imgLists = new ArrayList(10);
        /// <summary>
        /// each element is the source (folder or list file) of a channel.  For example, '0' is the source of Channel 1.
        /// </summary>
        private ArrayList imgFileNames = new ArrayList(10);
        private System.Windows.Forms.ColumnHeader channelName;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.ColumnHeader filePath;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        /// <summary>
        /// Reset to 1 by each new dialog and used to label new channels. importCnt is not reset, so
        /// default names keep counting across dialogs.
        /// </summary>
        private static int channelCnt = 1;
        private static int importCnt = 1;
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.ColumnHeader type;
        private System.Windows.Forms.Button replaceButton;
        private System.Windows.Forms.Button addFromFoldersButton;
        private System.Windows.Forms.CheckBox importAllChannelsCheckbox;

        public MultiChannelFOVImportDialog()
        {
            InitializeComponent();
            // Numbering restarts at Channel1 for each dialog.
            channelCnt = 1;
            // With importCnt at 1, the first dialog is named ImportFOV1 and the next one
            // ImportFOV2, even after the first dialog is closed.
            nameTextBox.Text = "ImportFOV" + importCnt;
            ++importCnt;
        }

         /// <summary>
         /// Appends one channel column to the preview and writes each file name into the row for
         /// its 1-based position. Rows are created when this channel is longer than the existing
         /// ones, and padded with "?" when it is shorter. Only the file name is shown, not its
         /// folder. It returns false and changes nothing when paths is null or empty. Callers add
         /// to imgLists before calling it, so the grid and the lists grow together.
         /// </summary>
         private bool AddNewImageColumn(string[] paths, string channelName)
        {
            if (paths == null || paths.Length == 0)
            {
                return false;
            }

            //the first time we import an image, we need to add some columns
            if (imageListView.Columns == null || imageListView.Columns.Count == 0)
            {
                // These two fixed columns are created only when the grid has no columns. That
                // happens on the first channel and again after removing the last channel clears
                // the grid.
                imageListView.Columns.Add(" ");
                imageListView.Columns[0].Width = 20;
                imageListView.Columns.Add("Index");
                imageListView.Columns[1].Width = 44;
                imageListView.Columns[1].TextAlign = HorizontalAlignment.Right;
            }

            imageListView.Columns.Add(channelName);

            string[] imageExts = ImageFormatUtil.KnownExtensions;
            for (int i = 1; i <= paths.Length; ++i)
            {
                string fileName = Path.GetFileName(paths[i - 1]);

                if (!ImageFormatUtil.IsKnownExtension(fileName))
                {
                    // A skipped file adds no cell, but i still advances, so the row index keeps
                    // the file's position in paths.
                    continue;
                }

                // Column 0 is blank, column 1 is the 1-based Index, and channel k sits at column k
                // + 2. A count of 3 just after adding means this is the first channel, so it
                // creates the rows instead of appending to them.
                if (imageListView.Columns.Count == 3)
                {
                    ListViewItem item = new ListViewItem(" ");
                    item.SubItems.Add(i.ToString());
                    item.SubItems.Add(fileName);
                    imageListView.Items.Add(item);
                }
                else
                {
                    // Row i already holds one cell per earlier channel, so appending one more cell
                    // puts this file under the new column.
                    if (imageListView.Items.Count >= i)
                    {
                        imageListView.Items[i - 1].SubItems.Add(fileName);
                    }
                    else
                    {
                        ListViewItem item = new ListViewItem(" ");
                        item.SubItems.Add(i.ToString());
                        // Pads the row with one "?" per earlier channel so this file lands under
                        // its own column. For example, adding a third channel gives 5 columns, so
                        // 2 placeholders are added.
                        for (int col = 0; col < imageListView.Columns.Count - 3; ++col)
                        {
                            item.SubItems.Add("?");
                        }
                        item.SubItems.Add(fileName);
                        imageListView.Items.Add(item);
                    }
                }
            }

            // When this channel is shorter than the existing rows, the leftover rows get "?" so
            // every row keeps one cell per channel column.
            if (imageListView.Items.Count > paths.Length)
            {
                for (int m = paths.Length; m < imageListView.Items.Count; ++m)
                {
                    imageListView.Items[m].SubItems.Add("?");
                }
            }

            // Resizes the columns to their header text after each change, so new channel headers
            // stay readable.
            imageListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

             return true;
        }

        /// <summary>
        /// Rewrites one channel's column in place: it updates existing rows, adds rows when the new
        /// list is longer, and writes "?" below the end when it is shorter. It then drops rows past
        /// the longest channel. channelIndex is the channel's row in channelListView, and its
        /// column is channelIndex + 2. Callers must store the new paths in imgLists first, because
        /// the trimming reads lengths from imgLists. For example, with 5 existing rows, 3 new paths
        /// and another channel of 5, rows 0 to 2 are updated, rows 3 and 4 get "?", and no row is
        /// removed.
        /// </summary>
        private bool ReplaceImageColumn(string[] paths, int channelIndex)
        {
            if (paths == null || paths.Length == 0)
            {
                return false;
            }

            // No extension filter is applied here, so every path gets a cell.
            for (int i = 1; i <= paths.Length; ++i)
            {
                string fileName = Path.GetFileName(paths[i - 1]);

                if (imageListView.Items.Count >= i)
                {
                    imageListView.Items[i - 1].SubItems[channelIndex + 2].Text = fileName;
                }
                else
                {
                    ListViewItem item = new ListViewItem(" ");
                    item.SubItems.Add(i.ToString());
                    // A new row gets a "?" for every channel column, then this channel's cell is
                    // overwritten, so SubItems stays aligned with Columns.
                    for (int col = 0; col < imageListView.Columns.Count - 2; ++col)
                    {
                        item.SubItems.Add("?");
                    }
                    item.SubItems[channelIndex + 2].Text = fileName;
                    imageListView.Items.Add(item);
                }
            }

            if (imageListView.Items.Count > paths.Length)
            {
                for (int m = paths.Length; m < imageListView.Items.Count; ++m)
                {
                    imageListView.Items[m].SubItems[channelIndex + 2].Text = "?";
                }
            }

            // If the replaced channel was the longest, rows past the new longest channel hold only
            // "?" and are dropped. With no channels left, the maximum is 0 and every row is
            // removed.
            int maxNumChannelImages = GetMaxNumChannelImages();
            if (imageListView.Items.Count > maxNumChannelImages)
            {
                // Rows are removed from the end backward so the rows still to be visited keep
                // their indexes.
                for (int m = imageListView.Items.Count - 1; m >= maxNumChannelImages; --m)
                {
                    imageListView.Items.RemoveAt(m);
                }

            }

            imageListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            return true;
        }

		/// <summary>
		/// Removes the selected channel from both views and from both lists. channelListView has
		/// MultiSelect off, so at most one item is handled.
		/// </summary>
		private void removeButton_Click(object sender, System.EventArgs e)
		{
            if (channelListView.SelectedItems != null && channelListView.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in channelListView.SelectedItems)
                {
                    // Three columns means only one channel is left, so both lists and both views
                    // are cleared. That also resets the header columns, which are re-created by
                    // the next AddNewImageColumn.
                    if (imageListView.Columns.Count == 3)
                    {
                        imageListView.Items.Clear();
                        imageListView.Columns.Clear();

                        this.imgFileNames.Clear();
                        this.imgLists.Clear();
                    }
                    else
                    {
                        // Channel row n maps to image column n + 2. The column, its cells and the
                        // n-th entries of imgFileNames and imgLists are removed together to keep
                        // all four aligned.
                        int col = item.Index + 2;
                        imageListView.Columns.RemoveAt(col);
                        foreach (ListViewItem imageItem in imageListView.Items)
                        {
                            imageItem.SubItems.RemoveAt(col);
                        }

                        imgFileNames.RemoveAt(item.Index);
                        imgLists.RemoveAt(item.Index);
                    }

                    // The channel row is removed last because item.Index is still needed above.
                    // Afterward, the later channels shift down by one, which matches the shifted
                    // columns and list entries.
                    channelListView.Items.Remove(item);
                }

                // Removing a long channel can leave trailing rows with no real file, so rows are
                // trimmed to the longest remaining channel.
                int maxNumChannelImages = GetMaxNumChannelImages();
                if (imageListView.Items.Count > maxNumChannelImages)
                {
                    for (int m = imageListView.Items.Count - 1; m >= maxNumChannelImages; --m)
                    {
                        imageListView.Items.RemoveAt(m);
                    }
                }
            }
		}
		
		/// <summary>
		/// Acts only when exactly one channel is selected. That channel keeps its row, its name and
		/// its column position. Only its files, its path and its preview cells change.
		/// </summary>
		private void replaceButton_Click(object sender, System.EventArgs e)
        {
            if (channelListView.SelectedItems != null && channelListView.SelectedItems.Count == 1)
            {
                //get the image source
                string source = channelListView.SelectedItems[0].SubItems[1].Text;
                // Only a "Folder" source is re-picked as a folder. The "Images" and "List" sources
                // both go through the file dialog, which decides between list and image files by
                // extension.
                if (source.Equals("Folder"))
                {
                    // A null or empty folder path leaves the channel unchanged.
                    string folderPath = MainForm.AskForFolder("Select the folder that contains the channel images.", false);
                    if (folderPath != null && folderPath != string.Empty)
                    {
                        ReplaceChannelFromAFolder(channelListView.SelectedItems[0], folderPath);
                    }
                }
                else
                {
                    // A null or empty selection leaves the channel unchanged.
                    string[] paths = UseOpenFileDislog();
                    if (paths != null && paths.Length > 0)
                    {
                        ReplaceChannelFromFiles(channelListView.SelectedItems[0], paths);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one FieldList named from the text box, with one Field per file position.
        /// okButton_Click has already checked that there is at least one channel and that all
        /// channels are equal in length. For example, 3 channels of 10 files give 10 fields, each
        /// with 3 images named after the channel labels. It returns false, after logging, when
        /// fewer fields than positions were built.
        /// </summary>
        private bool importAsImageList()
        {
            // Each imgLists entry is a string[], stored by one of the add or replace methods, so
            // the casts here yield arrays.
            string[][] imgListArray = new string[imgLists.Count][];
            for (int i = 0; i < imgLists.Count; ++i)
            {
                imgListArray[i] = imgLists[i] as string[];
            }

            FieldList fovList = new FieldList();
            fovList.Name = nameTextBox.Text;

            // Channel 0's length stands for all channels, which the equal-length check in
            // okButton_Click allows.
            int numImages = imgListArray[0].Length;
            int numChannels = imgLists.Count;

            string[] channelNames = new string[numChannels];
            for (int i = 0; i < numChannels; ++i)
            {
                // Channel names are read from the channel list at import time, so label edits made
                // in the dialog are applied.
                channelNames[i] = channelListView.Items[i].SubItems[0].Text;
            }

            // Image i of every channel becomes one field named after channel 0's file, so channels
            // are matched by position after sorting, not by name.
            for (int i = 0; i < numImages; i++)
            {
                Field fov = new Field();
                fov.Name = Path.GetFileNameWithoutExtension(imgListArray[0][i]);

                bool allChannelFilesWereLoaded = true;
                //load the multi channel files
                for (int j = 0; j < numChannels; ++j)
                {
                    Subset[] subsets;
                    // Each file is loaded on its own using the application's delay-loading and
                    // object settings, and only its first field is taken.
                    Field tmpFov = MultiLoadOp.Load(imgListArray[j][i], ObjectManager.Instance, Settings.DelayLoading, Settings.LoadSaveObjectsAndData, Settings.LoadSaveObjectsAndData, out subsets, null).Fields[0];
                    
                    // A field is kept only if every channel loaded. With 10 images and one failed
                    // file, the result reports "Only 9 out of 10".
                    if (tmpFov == null)
                    {
                        Msg.Error("Failed to load channel image: " + imgListArray[j][i]);
                        allChannelFilesWereLoaded = false;
                        // Moving on to the next channel means the remaining channels for this
                        // position are still loaded and any failures logged, even though the field
                        // will be dropped.
                        continue;
                    }

                    // Only the first channel of the loaded file is used for this channel.
                    Image im = tmpFov.Channels[0] as Image;

                    //deep copy
                    //because we don't want to keep the old .fov wrapper when importing the old fov file.
                    Image image = im.Clone(true, true);

                    // The copy is re-parented to the new field, and its name and "Channel Type"
                    // tag take the channel label, so every field has the same channel names.
                    image.Field = fov;
                    image.Name = channelNames[j];
                    image.Tags["Channel Type"] = channelNames[j];
                    fov.Channels.Add(image);
                }

                if (allChannelFilesWereLoaded)
                {
                    fovList.Fields.Add(fov);
                }
                
            }

            // A partly failed run still imports the fields that loaded, then returns false below.
            // Sorting with the object explorer's comparer sets the imported order, rather than the
            // order of the files.
            if (fovList.Fields != null && fovList.Fields.Count > 0)
            {
                fovList.Sort(MainForm.Instance.SVCellObjectExplorer.ObjectComparer);
                ObjectManager.Instance.Import(fovList);
                ViewManager.Instance.Display(fovList);
            }

            if (fovList.Fields == null)
            {
                Msg.Error("No FOV was created.");
                return false;
            }

            // Runs after any import, so the user sees both the imported fields and the count of
            // those that were missing.
            if (fovList.Fields.Count != numImages)
            {
                Msg.Error("Only " + fovList.Fields.Count + " out of " + numImages + " FOVs were created.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds one Field and imports it as a whole. The only return is true, so problems reach
        /// okButton_Click as exceptions, which it logs.
        /// </summary>
        private bool importAsMovie()
        {
            Field movieFov = new Field();

            // When checked, only channel 0's file list is read and the reader builds the channels.
            // Any other channels listed are not loaded.
            if (importAllChannelsCheckbox.Checked)
            {
                string[] imgArray = imgLists[0] as string[];
                // The loader builds the whole field, channels included, from channel 0's files,
                // and its result replaces the empty Field created above.
                movieFov = ImageReaderFieldLoader.Load(imgArray, 1, imgArray.Length, ObjectManager.Instance, null, Settings.DelayLoading).Fov;
            }
            else
            {
                string[][] imgListArray = new string[imgLists.Count][];
                for (int i = 0; i < imgLists.Count; ++i)
                {
                    imgListArray[i] = imgLists[i] as string[];
                }

                int numImages = imgListArray[0].Length;
                int numChannels = imgLists.Count;

                string[] channelNames = new string[numChannels];
                for (int i = 0; i < numChannels; ++i)
                {
                    channelNames[i] = channelListView.Items[i].SubItems[0].Text;
                }

                // Reused for each channel, and a new Image is created on every pass.
                Image image_Test = null;
                for (int i = 0; i < numChannels; i++)
                {
                    // Each channel becomes one image whose T axis spans all numImages files. The
                    // reader is stored in the tags so frames can load later when DelayLoading is
                    // set.
                    FsImageReader reader = new FsImageReader(imgListArray[i], "XYZCT", 1, numImages, 1);
                    // Each image takes its size, depth, span and precision from its own channel's
                    // reader. Images are created with movieFov as their field before being added
                    // to its channels.
                    image_Test = new Image(movieFov, reader.Info.Width, reader.Info.Height, reader.Info.Depth, reader.Info.Span, reader.Info.Precision);
                    image_Test.Fill(reader, 0, Settings.DelayLoading, null);
                    image_Test.Tags["source"] = reader;
                    movieFov.Channels.Add(image_Test);
                }

            }

            // A blank or whitespace-only name falls back to the first file of channel 0 without
            // its extension.
            movieFov.Name = nameTextBox.Text.Trim() == "" ? Path.GetFileNameWithoutExtension(((string[])imgLists[0])[0]) : nameTextBox.Text;
            // Runs after the name is set, so the imported field carries the final name.
            ObjectManager.Instance.Import(movieFov);
            ViewManager.Instance.Display(movieFov);
            return true;
        }
        		
		/// <summary>
		/// Validates the channels, runs the import for the current mode, then closes the dialog.
		/// </summary>
		private void okButton_Click(object sender, System.EventArgs e)
		{
            // With no channels, OK just closes without importing.
            if (imgLists.Count == 0)
            {
                this.Close();
                return;
            }

            // Returns without closing so the user can fix the channel lengths.
            if (!IdenticalNumChannelImages())
            {
                Msg.Error("Not all channels have the same number of images.");
                return;
            }

            // Import errors are logged, and the dialog still closes afterward.
            try
            {
                this.Cursor = Cursors.WaitCursor;

                // The boolean results of both import methods are ignored, and their failures are
                // reported through Msg.
                switch (importMode)
                {
                    case ImportMode_e.ImportMode_ImageList:
                        importAsImageList();
                        break;
                    case ImportMode_e.ImportMode_Movie:
                        importAsMovie();
                        break;
                    default:
                        break;
                }
                
            }
            catch (Exception ex)
            {
                // The exception text is shown only when MainForm.IsWithinUserContext accepts the
                // exception. Otherwise the message ends with a period.
                Msg.Error("Unble to import{0}", MainForm.IsWithinUserContext(ex) ? ": " + ex.Message : ".");
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }

            this.Close();
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

        private void channelListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            ListView.SelectedListViewItemCollection selectedItems = channelListView.SelectedItems;
            // e.Label is null when the edit is cancelled, so the header keeps its old text. The
            // rename only touches the header. The channel name used on import is read from the
            // item later.
            if (selectedItems != null && selectedItems.Count > 0 && e.Label != null)
            {
                foreach (ListViewItem item in selectedItems)
                {
                    int channelIndex = item.Index;
                    // Renames the image column at channel row + 2, the same mapping used by the
                    // remove and replace handlers.
                    imageListView.Columns[channelIndex + 2].Text = e.Label;
                }
            }
        }

        private void addFromFilesButton_Click(object sender, System.EventArgs e)
        {
            string[] paths = UseOpenFileDislog();
            if (paths != null && paths.Length > 0)
            {
                AddChannelFromFiles(paths);
            }
        }

        /// <summary>
        /// Shows the shared file dialog filtered to the known image extensions. It returns the
        /// chosen paths, or null when the dialog is declined or returns no names.
        /// </summary>
        private string[] UseOpenFileDislog()
        {
            string[] paths = null;
            // Multi-select is on, so several files can come back at once. A cancelled dialog
            // returns null.
            bool dialogResult = CommonFileDialog.OpenFile("Select Image(s)", "Image(s)", ImageFormatUtil.KnownExtensions, true);

            if (!dialogResult)
            {
                return null;
            }
            else
            {
                if (CommonFileDialog.OpenFileNames.Length > 0)
                {
                    paths = CommonFileDialog.OpenFileNames;
                }
            }

            return paths;
        }

        private void addFromFoldersButton_Click(object sender, System.EventArgs e)
        {
            string folderPath = MainForm.AskForFolder("Select the folder that contains the channel images.", false);
            if (folderPath != null && folderPath != string.Empty)
            {
                AddChannelFromAFolder(folderPath);
            }
        }

        /// <summary>
        /// Decides whether the selection is list files or images and adds channels to match. For
        /// example, {a.lst, b.txt} adds two channels, one per list. {a.lst, b.tif} is treated as
        /// one image channel.
        /// </summary>
        private void AddChannelFromFiles(string[] paths)
        {
            if (paths != null && paths.Length > 0)
            {
                //check if it's list, image sequence, or folder
                bool fileListType = true;
                foreach (string path in paths)
                {
                    string extension = System.IO.Path.GetExtension(path);
                    // The comparison is case-sensitive. Every path must be .lst, .list or .txt to
                    // count as list files. One image in the mix makes the whole selection one
                    // image channel.
                    if (extension == null || !extension.Equals(".lst") && !extension.Equals(".list") && !extension.Equals(".txt"))
                    {
                        fileListType = false;
                        break;
                    }
                }

                if (fileListType)
                {
                    // Each list file becomes its own channel.
                    foreach (string file in paths)
                    {
                        addChannelFromFileLists(file);
                    }
                }
                else
                {
                    addChannelFromListOfImages(paths);
                }
            }
        }


        /// <summary>
        /// Uses the same classification as AddChannelFromFiles. When several list files are chosen,
        /// each one replaces the same channel in turn, so the last list read is what remains.
        /// </summary>
        private void ReplaceChannelFromFiles(ListViewItem channelItem, string[] paths)
        {
            if (paths != null && paths.Length > 0)
            {
                //check if it's list, image sequence, or folder
                bool fileListType = true;
                foreach (string path in paths)
                {
                    string extension = System.IO.Path.GetExtension(path);
                    if (extension == null || !extension.Equals(".lst") && !extension.Equals(".list") && !extension.Equals(".txt"))
                    {
                        fileListType = false;
                        break;
                    }
                }

                if (fileListType)
                {
                    foreach (string file in paths)
                    {
                        ReplaceChannelFromFileLists(channelItem, file);
                    }
                }
                else
                {
                    ReplaceChannelFromListOfImages(channelItem, paths);
                }
            }
        }

        /// <summary>
        /// Adds one channel from a set of image paths. paths is sorted in place, so the caller's
        /// array is reordered. Files with unknown extensions are dropped and counted. For example,
        /// 12 paths with 2 unknown extensions give a 10-file channel plus a warning. The channel's
        /// source is the folder of the first file after sorting.
        /// </summary>
        private void addChannelFromListOfImages(string[] paths)
        {
            try
            {

                if (paths != null && paths.Length > 0)
                {
                    // Sorting case-insensitively in place gives a stable row order, since rows
                    // pair files across channels by position.
                    Array.Sort(paths, new MyCaseInsensitiveComparer());

                    int skipped = 0;
                    ArrayList images = new ArrayList();
                    for (int i = 0; i < paths.Length; ++i)
                    {
                        if (!ImageFormatUtil.IsKnownExtension(paths[i]))
                        {
                            ++skipped;
                            continue;
                        }
                        images.Add(paths[i]);
                    }

                    //if no images at all, then return.
                    if (images.Count == 0)
                    {
                        Msg.Warning("No recognizable images were found.");
                        return;
                    }

                    string[] validImages = new string[images.Count];
                    //copy
                    images.CopyTo(validImages);

                    //find all supported images
                    this.imgLists.Add(validImages);

                    //get file folder
                    string folder = Path.GetDirectoryName(validImages[0]);

                    this.imgFileNames.Add(folder);

                    ListViewItem item = new ListViewItem("Channel" + channelCnt);
                    item.SubItems.Add("Images");
                    item.SubItems.Add(folder);
                    channelListView.Items.Add(item);
                    // With MultiSelect off, selecting the new row moves the selection to it, so
                    // Replace and Remove act on the channel just added.
                    item.Selected = true;

                    // The column header uses the same "Channel" + channelCnt as the row label. The
                    // counter then advances, so the next channel gets the next number.
                    AddNewImageColumn(validImages, "Channel" + channelCnt);
                    ++channelCnt;

                    if (skipped > 0)
                    {
                        Msg.Warning("Some files were skipped because of unknown extension.");
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds one channel from a list file read by FileUtil.ReadList. The image order stays as
        /// listed, with no sorting, and the source is the list file's path. An empty list is logged
        /// as an error, and a list with no known image extension is logged as a warning. Neither
        /// adds a channel.
        /// </summary>
        private void addChannelFromFileLists(string listFile)
        {
            if (listFile == null || listFile.Equals(string.Empty))
            {
                return;
            }

            try
            {
                string[] paths = FileUtil.ReadList(listFile);

                if (paths != null && paths.Length > 0)
                {
                    int skipped = 0;
                    ArrayList images = new ArrayList();

                    foreach (string path in paths)
                    {
                        if (!ImageFormatUtil.IsKnownExtension(path))
                        {
                            ++skipped;
                            continue;
                        }

                        images.Add(path);
                    }

                    //if no images at all, then return.
                    if (images.Count == 0)
                    {
                        Msg.Warning("No recognizable images were found.");
                        return;
                    }

                    // The ArrayList is converted to a string[] to match the other imgLists
                    // entries.
                    imgLists.Add((string[])images.ToArray(typeof(String)));
                    imgFileNames.Add(listFile);

                    ListViewItem item = new ListViewItem("Channel" + channelCnt);
                    item.SubItems.Add("List");
                    item.SubItems.Add(listFile);
                    channelListView.Items.Add(item);
                    item.Selected = true;

                    AddNewImageColumn((string[])imgLists[imgLists.Count - 1], "Channel" + channelCnt);
                    ++channelCnt;

                    if (skipped > 0)
                    {
                        Msg.Warning("Some files were skipped because of unknown extension.");
                    }
                }
                else
                {
                    Msg.Error("Empty list: " + listFile);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds one channel from the files directly inside a folder, without subfolders. A missing
        /// folder, or one with no known image files, returns without adding anything.
        /// </summary>
        private void AddChannelFromAFolder(string folderPath)
        {
            DirectoryInfo pathDir = new DirectoryInfo(folderPath);
            if (pathDir == null || !pathDir.Exists)
            {
                return;
            }

            int skipped = 0;
            ArrayList paths = new ArrayList();
            foreach (FileInfo file in pathDir.GetFiles())
            {
                // Files are kept in the order GetFiles returns them.
                string path = file.DirectoryName + "\\" + file.Name;

                if (!ImageFormatUtil.IsKnownExtension(path))
                {
                    ++skipped;
                    continue;
                }
                paths.Add(path);
            }

            if (paths.Count > 0)
            {
                // The folder path is the source, which replaceButton_Click uses to offer a folder
                // picker again.
                this.imgFileNames.Add(folderPath);
                string[] copiedPaths = (string[])paths.ToArray(typeof(String));
                imgLists.Add(copiedPaths);

                ListViewItem item = new ListViewItem("Channel" + channelCnt);
                item.SubItems.Add("Folder");
                item.SubItems.Add(folderPath);
                channelListView.Items.Add(item);
                item.Selected = true;

                AddNewImageColumn(copiedPaths, "Channel" + channelCnt);
                ++channelCnt;

                if (skipped > 0)
                {
                    Msg.Warning("Some files were skipped because of unknown extension.");
                }
            }
        }

        /// <summary>
        /// Replaces a channel's files with the selected images, sorted case-insensitively and then
        /// filtered to known extensions. FindAll returns a new array, so the filtered paths are
        /// what get stored. When none are recognized, the channel is left unchanged.
        /// </summary>
        private void ReplaceChannelFromListOfImages(ListViewItem channelItem, string[] paths)
        {
            try
            {
                if (paths != null && paths.Length > 0)
                {
                    Array.Sort(paths, new MyCaseInsensitiveComparer());
                    paths = Array.FindAll(paths, ImageFormatUtil.IsKnownExtension);
                    if (paths.Length == 0) return;

                    int channelIndex = channelItem.Index;

                    // Like the add path, the source is the folder of the first sorted image.
                    imgFileNames[channelIndex] = Path.GetDirectoryName(paths[0]);

                    imgLists[channelIndex] = paths;
                    channelItem.SubItems[2].Text = Path.GetDirectoryName(paths[0]);
                    channelItem.Selected = true;
                    ReplaceImageColumn(paths, channelIndex);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replaces a channel's files with the entries of a list file, and makes that list file the
        /// channel's source. An empty list is logged and leaves the channel unchanged.
        /// </summary>
        private void ReplaceChannelFromFileLists(ListViewItem channelItem, string listFile)
        {
            if (listFile == null || listFile.Equals(string.Empty))
            {
                return;
            }

            try
            {
                string[] paths = FileUtil.ReadList(listFile);

                if (paths != null && paths.Length > 0)
                {
                    int channelIndex = channelItem.Index;

                    imgFileNames[channelIndex] = listFile;

                    imgLists[channelIndex] = paths;
                    channelItem.SubItems[2].Text = listFile;
                    channelItem.Selected = true;
                    ReplaceImageColumn(paths, channelIndex);
                }
                else
                {
                    Msg.Error("Empty list: " + listFile);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Replaces a channel's files with the known image files of a folder, in the order GetFiles
        /// returns them. A missing folder, or one with no known image files, leaves the channel
        /// unchanged.
        /// </summary>
        private void ReplaceChannelFromAFolder(ListViewItem channelItem, string folderPath)
        {
            DirectoryInfo pathDir = new DirectoryInfo(folderPath);
            if (pathDir == null || !pathDir.Exists)
            {
                return;
            }

            ArrayList paths = new ArrayList();
            foreach (FileInfo file in pathDir.GetFiles())
            {
                string path = file.DirectoryName + "\\" + file.Name;

                if (!ImageFormatUtil.IsKnownExtension(path))
                {
                    continue;
                }
                paths.Add(path);
            }

            if (paths.Count > 0)
            {
                int channelIndex = channelItem.Index;
                this.imgFileNames[channelIndex] = folderPath;

                string[] copiedPaths = (string[])paths.ToArray(typeof(String));
                imgLists[channelIndex] = copiedPaths;

                channelItem.SubItems[2].Text = folderPath;
                channelItem.Selected = true;

                ReplaceImageColumn(copiedPaths, channelIndex);

                ++channelCnt;

            }
        }

        /// <summary>
        /// Returns 0 when there are no channels.
        /// </summary>
        private int GetMaxNumChannelImages()
        {
            int maxNum = 0;
            foreach(string[] imgArray in imgLists)
            {
                if (imgArray.Length > maxNum)
                {
                    maxNum = imgArray.Length;
                }
            }

            return maxNum;
        }

        /// <summary>
        /// Returns false with no channels and true with one.
        /// </summary>
        private bool IdenticalNumChannelImages()
        {
            if (imgLists.Count <= 0)
            {
                return false;
            }

            if (imgLists.Count == 1)
            {
                return true;
            }

            string[] firstChannel = imgLists[0] as string[];
            int numImages = firstChannel.Length;

            foreach (string[] imgArray in imgLists)
            {
                if (imgArray.Length != numImages)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clicking a channel's column header selects that channel's row, so Replace and Remove act
        /// on it. For example, column 3 selects channel row 1.
        /// </summary>
        private void imageListView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            // Column 0 and the Index column map to negative values and are ignored.
            int colIndex = e.Column - 2;

            if (colIndex >= 0 && colIndex < channelListView.Items.Count)
            {
                channelListView.Items[colIndex].Selected = true;
            }
        }
        
        /// <summary>
        /// Every path must be an existing directory. A drop that mixes folders and files passes
        /// neither this check nor IsFileType, so it is ignored.
        /// </summary>
        private bool IsFolderType(string[] paths)
        {
            if (paths == null || paths.Length == 0)
            {
                return false;
            }

            for(int i=0; i<paths.Length; ++i)
            {
                DirectoryInfo pathDir = new DirectoryInfo(paths[i]);
                if (pathDir == null || !pathDir.Exists)
                {
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Every path must be an existing file. An empty or null array returns false.
        /// </summary>
        private bool IsFileType(string[] paths)
        {
            if (paths == null || paths.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < paths.Length; ++i)
            {
                FileInfo pathInfo = new FileInfo(paths[i]);
                if (pathInfo == null || !pathInfo.Exists)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shared by the DragDrop handlers of the form and both list views, so a drop anywhere adds
        /// channels. Data that is not a file drop is ignored. Errors are logged with the exception
        /// attached, and the cursor is restored in the finally block.
        /// </summary>
        private void AcceptDragDropItems(object sender, DragEventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            try
            {
                // Brings the dialog to the front and repaints it before the load, which may take a
                // while.
                this.Activate();
                FormsUtil.Refresh(this);

                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    Object obj = e.Data.GetData(DataFormats.FileDrop);
                    // Any other data type gives null here, which both type checks reject, so
                    // nothing is added.
                    string[] paths = obj as string[];

                    // Each dropped folder becomes its own channel.
                    if (IsFolderType(paths))
                    {
                        foreach (string path in paths)
                        {
                            AddChannelFromAFolder(path);
                        }
                    }
                    else if (IsFileType(paths))
                    {
                        // Dropped files go through the same list-or-image classification as Add
                        // From Files.
                        this.AddChannelFromFiles(paths);
                    }
                }
            }
            catch (Exception ex)
            {
                Msg.ErrorWithData(ex.Message, ex);

            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// The form and both list views have AllowDrop set and each raises its own drag events, so
        /// all three forward to one method.
        /// </summary>
        private void channelListView_DragDrop(object sender, DragEventArgs e)
        {
            this.AcceptDragDropItems(sender, e);
        }

        private void imageListView_DragDrop(object sender, DragEventArgs e)
        {
            this.AcceptDragDropItems(sender, e);
        }

        private void MultiChannelFOVImportDialog_DragDrop(object sender, DragEventArgs e)
        {
            this.AcceptDragDropItems(sender, e);
        }

        private void MultiChannelFOVImportDialog_DragEnter(object sender, DragEventArgs e)
        {
            // Without setting an effect, Windows shows the no-drop cursor and DragDrop is never
            // raised.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Each control with AllowDrop needs its own DragEnter that sets an effect, or a drop on
        /// that control is refused.
        /// </summary>
        private void channelListView_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void imageListView_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// InitializeComponent never assigns components, so this check is what stops the
				// call below from failing on null.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void  InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiChannelFOVImportDialog));
            this.channelListView = new System.Windows.Forms.ListView();
            this.channelName = new System.Windows.Forms.ColumnHeader();
            this.type = new System.Windows.Forms.ColumnHeader();
            this.filePath = new System.Windows.Forms.ColumnHeader();
            this.channelLabel = new System.Windows.Forms.Label();
            this.imageLabel = new System.Windows.Forms.Label();
            this.imageListView = new System.Windows.Forms.ListView();
            this.addFromFilesButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.nameLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.replaceButton = new System.Windows.Forms.Button();
            this.addFromFoldersButton = new System.Windows.Forms.Button();
            this.importAllChannelsCheckbox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // channelListView
            // 
            this.channelListView.AllowDrop = true;
            this.channelListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.channelListView.BackColor = System.Drawing.SystemColors.Window;
            this.channelListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.channelName,
            this.type,
            this.filePath});
            this.channelListView.GridLines = true;
            this.channelListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.channelListView.HideSelection = false;
            this.channelListView.LabelEdit = true;
            this.channelListView.Location = new System.Drawing.Point(3, 55);
            this.channelListView.MultiSelect = false;
            this.channelListView.Name = "channelListView";
            this.channelListView.Size = new System.Drawing.Size(514, 110);
            this.channelListView.TabIndex = 0;
            this.channelListView.UseCompatibleStateImageBehavior = false;
            this.channelListView.View = System.Windows.Forms.View.Details;
            this.channelListView.DragEnter += new System.Windows.Forms.DragEventHandler(this.channelListView_DragEnter);
            this.channelListView.DragDrop += new System.Windows.Forms.DragEventHandler(this.channelListView_DragDrop);
            this.channelListView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.channelListView_AfterLabelEdit);
            // 
            // channelName
            // 
            this.channelName.Text = "Channel Name";
            this.channelName.Width = 95;
            // 
            // type
            // 
            this.type.Text = "Source";
            // 
            // filePath
            // 
            this.filePath.Text = "Path";
            this.filePath.Width = 340;
            // 
            // channelLabel
            // 
            this.channelLabel.AutoSize = true;
            this.channelLabel.Location = new System.Drawing.Point(12, 39);
            this.channelLabel.Name = "channelLabel";
            this.channelLabel.Size = new System.Drawing.Size(51, 13);
            this.channelLabel.TabIndex = 1;
            this.channelLabel.Text = "Channels";
            // 
            // imageLabel
            // 
            this.imageLabel.AutoSize = true;
            this.imageLabel.Location = new System.Drawing.Point(12, 174);
            this.imageLabel.Name = "imageLabel";
            this.imageLabel.Size = new System.Drawing.Size(41, 13);
            this.imageLabel.TabIndex = 2;
            this.imageLabel.Text = "Images";
            // 
            // imageListView
            // 
            this.imageListView.AllowDrop = true;
            this.imageListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.imageListView.AutoArrange = false;
            this.imageListView.GridLines = true;
            this.imageListView.Location = new System.Drawing.Point(3, 190);
            this.imageListView.MultiSelect = false;
            this.imageListView.Name = "imageListView";
            this.imageListView.ShowGroups = false;
            this.imageListView.Size = new System.Drawing.Size(636, 184);
            this.imageListView.TabIndex = 3;
            this.imageListView.UseCompatibleStateImageBehavior = false;
            this.imageListView.View = System.Windows.Forms.View.Details;
            this.imageListView.DragEnter += new System.Windows.Forms.DragEventHandler(this.imageListView_DragEnter);
            this.imageListView.DragDrop += new System.Windows.Forms.DragEventHandler(this.imageListView_DragDrop);
            this.imageListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.imageListView_ColumnClick);
            // 
            // addFromFilesButton
            // 
            this.addFromFilesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addFromFilesButton.Location = new System.Drawing.Point(523, 55);
            this.addFromFilesButton.Name = "addFromFilesButton";
            this.addFromFilesButton.Size = new System.Drawing.Size(116, 23);
            this.addFromFilesButton.TabIndex = 4;
            this.addFromFilesButton.Text = "Add From Files";
            this.addFromFilesButton.UseVisualStyleBackColor = true;
            this.addFromFilesButton.Click += new System.EventHandler(this.addFromFilesButton_Click);
            // 
            // removeButton
            // 
            this.removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.removeButton.Location = new System.Drawing.Point(523, 142);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(116, 23);
            this.removeButton.TabIndex = 5;
            this.removeButton.Text = "Remove";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Location = new System.Drawing.Point(546, 380);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(93, 23);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(449, 380);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(91, 23);
            this.okButton.TabIndex = 7;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(12, 9);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(41, 13);
            this.nameLabel.TabIndex = 10;
            this.nameLabel.Text = "Name: ";
            // 
            // nameTextBox
            // 
            this.nameTextBox.Location = new System.Drawing.Point(59, 6);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(224, 20);
            this.nameTextBox.TabIndex = 11;
            // 
            // replaceButton
            // 
            this.replaceButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.replaceButton.Location = new System.Drawing.Point(523, 113);
            this.replaceButton.Name = "replaceButton";
            this.replaceButton.Size = new System.Drawing.Size(116, 23);
            this.replaceButton.TabIndex = 12;
            this.replaceButton.Text = "Replace";
            this.replaceButton.UseVisualStyleBackColor = true;
            this.replaceButton.Click += new System.EventHandler(this.replaceButton_Click);
            // 
            // addFromFoldersButton
            // 
            this.addFromFoldersButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addFromFoldersButton.Location = new System.Drawing.Point(523, 84);
            this.addFromFoldersButton.Name = "addFromFoldersButton";
            this.addFromFoldersButton.Size = new System.Drawing.Size(116, 23);
            this.addFromFoldersButton.TabIndex = 13;
            this.addFromFoldersButton.Text = "Add From a Folder";
            this.addFromFoldersButton.UseVisualStyleBackColor = true;
            this.addFromFoldersButton.Click += new System.EventHandler(this.addFromFoldersButton_Click);
            // 
            // importAllChannelsCheckbox
            // 
            this.importAllChannelsCheckbox.AutoSize = true;
            this.importAllChannelsCheckbox.Location = new System.Drawing.Point(93, 38);
            this.importAllChannelsCheckbox.Name = "importAllChannelsCheckbox";
            this.importAllChannelsCheckbox.Size = new System.Drawing.Size(115, 17);
            this.importAllChannelsCheckbox.TabIndex = 14;
            this.importAllChannelsCheckbox.Text = "Import all Channels";
            this.importAllChannelsCheckbox.UseVisualStyleBackColor = true;
            // 
            // MultiChannelFOVImportDialog
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(641, 406);
            this.Controls.Add(this.importAllChannelsCheckbox);
            this.Controls.Add(this.addFromFoldersButton);
            this.Controls.Add(this.replaceButton);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.addFromFilesButton);
            this.Controls.Add(this.imageListView);
            this.Controls.Add(this.imageLabel);
            this.Controls.Add(this.channelLabel);
            this.Controls.Add(this.channelListView);
            this.Icon = GlobalInfo.FrameIcon;
            this.Name = "MultiChannelFOVImportDialog";
            this.Text = "Multi-channel FOV Import Dialog";
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MultiChannelFOVImportDialog_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MultiChannelFOVImportDialog_DragEnter);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
