/*
 * Builds one or more multi-dimensional images from a list of image files, in a dialog where the
 * user sets the grouping and sizes. The constructors fill the file list and call GuessDims, which
 * first lets TryParse group and sort the files through FsImageReader.ParseAndSort and otherwise
 * reads the first file's metadata to pick Z, T and C sizes and an axis order. Edits to the file
 * list re-run GuessDims while autoDims is set, and manual changes to the count or sizes clear it.
 * On OK, Complete splits the paths evenly across the image count, builds a Field per image with
 * one Image per channel, and imports each through ObjectManager. The results field caches those
 * Fields until the file list or the guess changes.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using System.IO;

using DravoNia.Windows;
using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Imaging.Readers;

namespace ValbeVio.MainGUI.Controls
{
	/// <summary>
	/// Dialog for importing image files as multi-dimensional images.
	/// </summary>
	public class ImageFileImportDialog : Form
	{
		private static LogMessenger Msg = new LogMessenger("ImageFileImportDialog");
		/// <summary>
		/// Set back to null whenever the file list changes or dimensions are guessed again, so the
		/// next Complete rebuilds instead of reusing stale Fields.
		/// </summary>
		private Field[] results;
		/// <summary>
		/// Read by PathItem.ToString to choose between file name and full path as the list text.
		/// </summary>
		private bool ShowPaths = false;
		private string iniPath;

		/// <summary>
		/// List entry that keeps directory and file name apart, so the list can show either while
		/// Path still rejoins them.
		/// </summary>
		private class PathItem
		{
			private ImageFileImportDialog ui;
			public string Dir;
			public string Filename;

			public string Path
			{
				get {return Dir + Filename;}
			}

			public PathItem(ImageFileImportDialog ui, string path)
			{
				this.ui = ui;
				Dir = FileUtil.GetParentDirectory(path);
				// Appending a backslash when it is missing keeps Dir + Filename a proper join.
				Dir += Dir.EndsWith("\\") ? "" : "\\";
				Filename = System.IO.Path.GetFileName(path);
			}

			public override string ToString()
			{
				if (!ui.ShowPaths)
					return Filename;
				return Path;
			}
		}

		#region Properties

		public int DimZ {get {return (int) zNumericUpDown.Value;}}
		public int DimT {get {return (int) tNumericUpDown.Value;}}
		public int DimW {get {return (int) cNumericUpDown.Value;}}
		/// <summary>
		/// Splits on commas and semicolons and drops empty pieces, so "a,,b;c" gives {"a","b","c"};
		/// spaces are kept, so "a, b" gives "a" and " b".
		/// </summary>
		public string[] ImageNames
		{
			get
			{
				string[] names = namesTextBox.Text.Split(new char[] {',', ';'});
				ArrayList list = new ArrayList(names.Length);
				foreach (string name in names)
					if (name != String.Empty)
						list.Add(name);
				string[] array = new String[list.Count];
				list.CopyTo(array);
				return array;
			}
		}
		public int ImageCount {get {return (int) countNumericUpDown.Value;}}

		/// <summary>
		/// The first imported image, or null if no images have been imported.
		/// </summary>
		public Field Result
		{
			get
			{
				if (results != null)
					return results[0];
				return null;
			}
		}

		/// <summary>
		/// The images imported by the dialog, or null if none.
		/// </summary>
		public Field[] Results {get {return results;}}

		/// <summary>
		/// All paths in the images' file path list.
		/// </summary>
		public string[] FilePaths
		{
			get
			{
				// Paths come in list order, and that order decides which files Complete groups
				// into each image.
				string[] paths = new String[FileCount];
				for (int i = 0; i < FileCount; i++)
					paths[i] = ((PathItem) fileListBox.Items[i]).Path;
				return paths;
			}
		}

		/// <summary>
		/// The number of paths in the images' file path list.
		/// </summary>
		public int FileCount {get {return fileListBox.Items.Count;}}

		#endregion

		/// <summary>
		/// True right after a guess; list edits only re-guess while it holds.
		/// </summary>
		private bool autoDims = true;
		/// <summary>
		/// Name text at construction; the count handler rewrites names only while the box still
		/// shows this text or is empty.
		/// </summary>
		private string origName = "";
		
		public ImageFileImportDialog()
		{
			InitializeComponent();
			comboBox1.SelectedIndex = 0;
		}

		public ImageFileImportDialog(string iniPath) : this(Directory.GetFiles(iniPath), iniPath) {}

		public ImageFileImportDialog(string[] fileList) : this(fileList, null) {}

		public ImageFileImportDialog(string[] fileList, string iniPath) : this()
		{
			this.iniPath = iniPath;
			if ((iniPath != null) && (iniPath != ""))
			{
				// The last segment becomes the default name, so "C:\scans\run1" gives "run1"; a
				// trailing separator leaves an empty last segment and an empty name.
				string[] dirs = System.IO.Path.GetFullPath(iniPath).Split(System.IO.Path.DirectorySeparatorChar, System.IO.Path.VolumeSeparatorChar);
				if (dirs.Length > 0) namesTextBox.Text = dirs[dirs.Length - 1];
			}
			origName = namesTextBox.Text;

			// Checked after the name is set, but before any file is listed.
			if (fileList == null || fileList.Length == 0) throw new ArgumentException("Empty file list.", "fileList");
			PopulateFileListBox(fileList);
			// Turning Sorted on sorts the items once; turning it off again keeps that order but
			// lets later inserts land at chosen positions.
			fileListBox.Sorted = true;
			fileListBox.Sorted = false;
			GuessDims();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private System.Windows.Forms.Button AutoFitButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label namesLabel;
		private System.Windows.Forms.TextBox namesTextBox;
		private System.Windows.Forms.ListBox fileListBox;
		private System.Windows.Forms.GroupBox filesGroupBox;
		private System.Windows.Forms.CheckBox pathCheckBox;
		private System.Windows.Forms.Button insertButton;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button clearButton;
		private System.Windows.Forms.NumericUpDown countNumericUpDown;
		private System.Windows.Forms.Label zLabel;
		private System.Windows.Forms.Label countLabel;
		private System.Windows.Forms.NumericUpDown zNumericUpDown;
		private System.Windows.Forms.Label tLabel;
		private System.Windows.Forms.Label cLabel;
		private System.Windows.Forms.NumericUpDown cNumericUpDown;
		private System.Windows.Forms.NumericUpDown tNumericUpDown;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoFitButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.countNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.zLabel = new System.Windows.Forms.Label();
			this.countLabel = new System.Windows.Forms.Label();
			this.namesLabel = new System.Windows.Forms.Label();
			this.namesTextBox = new System.Windows.Forms.TextBox();
			this.fileListBox = new System.Windows.Forms.ListBox();
			this.insertButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.clearButton = new System.Windows.Forms.Button();
			this.filesGroupBox = new System.Windows.Forms.GroupBox();
			this.pathCheckBox = new System.Windows.Forms.CheckBox();
			this.zNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.tLabel = new System.Windows.Forms.Label();
			this.cLabel = new System.Windows.Forms.Label();
			this.cNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.tNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize) (this.countNumericUpDown)).BeginInit();
			this.filesGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize) (this.zNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize) (this.cNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize) (this.tNumericUpDown)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// AutoFitButton
			// 
			this.AutoFitButton.Location = new System.Drawing.Point(28, 60);
			this.AutoFitButton.Name = "AutoFitButton";
			this.AutoFitButton.Size = new System.Drawing.Size(64, 20);
			this.AutoFitButton.TabIndex = 2;
			this.AutoFitButton.Text = "Auto Fit";
			this.AutoFitButton.Click += new System.EventHandler(this.AutoFitButton_Click);
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.okButton.Location = new System.Drawing.Point(146, 430);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(76, 24);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(230, 430);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(76, 24);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// countNumericUpDown
			// 
			this.countNumericUpDown.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.countNumericUpDown.Location = new System.Drawing.Point(268, 12);
			this.countNumericUpDown.Maximum = new decimal(new int[] {
																		99,
																		0,
																		0,
																		0});
			this.countNumericUpDown.Minimum = new decimal(new int[] {
																		1,
																		0,
																		0,
																		0});
			this.countNumericUpDown.Name = "countNumericUpDown";
			this.countNumericUpDown.Size = new System.Drawing.Size(40, 20);
			this.countNumericUpDown.TabIndex = 5;
			this.countNumericUpDown.Value = new decimal(new int[] {
																	  1,
																	  0,
																	  0,
																	  0});
			this.countNumericUpDown.ValueChanged += new System.EventHandler(this.countNumericUpDown_ValueChanged);
			// 
			// zLabel
			// 
			this.zLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.zLabel.Location = new System.Drawing.Point(12, 28);
			this.zLabel.Name = "zLabel";
			this.zLabel.Size = new System.Drawing.Size(12, 23);
			this.zLabel.TabIndex = 6;
			this.zLabel.Text = "Z";
			this.zLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// countLabel
			// 
			this.countLabel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.countLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle.Regular)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.countLabel.Location = new System.Drawing.Point(220, 16);
			this.countLabel.Name = "countLabel";
			this.countLabel.Size = new System.Drawing.Size(40, 23);
			this.countLabel.TabIndex = 7;
			this.countLabel.Text = "Count";
			this.countLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// namesLabel
			// 
			this.namesLabel.Location = new System.Drawing.Point(0, 16);
			this.namesLabel.Name = "namesLabel";
			this.namesLabel.Size = new System.Drawing.Size(40, 23);
			this.namesLabel.TabIndex = 8;
			this.namesLabel.Text = "Name";
			this.namesLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// namesTextBox
			// 
			this.namesTextBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.namesTextBox.Location = new System.Drawing.Point(48, 12);
			this.namesTextBox.Name = "namesTextBox";
			this.namesTextBox.Size = new System.Drawing.Size(164, 20);
			this.namesTextBox.TabIndex = 9;
			this.namesTextBox.Text = "Unnamed";
			// 
			// fileListBox
			// 
			this.fileListBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.fileListBox.HorizontalScrollbar = true;
			this.fileListBox.IntegralHeight = false;
			this.fileListBox.Location = new System.Drawing.Point(8, 20);
			this.fileListBox.Name = "fileListBox";
			this.fileListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.fileListBox.Size = new System.Drawing.Size(284, 200);
			this.fileListBox.TabIndex = 10;
			this.fileListBox.SelectedValueChanged += new System.EventHandler(this.fileListBox_SelectedValueChanged);
			// 
			// insertButton
			// 
			this.insertButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.insertButton.Location = new System.Drawing.Point(96, 228);
			this.insertButton.Name = "insertButton";
			this.insertButton.Size = new System.Drawing.Size(60, 24);
			this.insertButton.TabIndex = 11;
			this.insertButton.Text = "Add...";
			this.insertButton.Click += new System.EventHandler(this.insertButton_Click);
			// 
			// removeButton
			// 
			this.removeButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.removeButton.Enabled = false;
			this.removeButton.Location = new System.Drawing.Point(164, 228);
			this.removeButton.Name = "removeButton";
			this.removeButton.Size = new System.Drawing.Size(60, 24);
			this.removeButton.TabIndex = 12;
			this.removeButton.Text = "Exclude";
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// clearButton
			// 
			this.clearButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.clearButton.Location = new System.Drawing.Point(232, 228);
			this.clearButton.Name = "clearButton";
			this.clearButton.Size = new System.Drawing.Size(60, 24);
			this.clearButton.TabIndex = 13;
			this.clearButton.Text = "Clear";
			this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
			// 
			// filesGroupBox
			// 
			this.filesGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.filesGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																						this.pathCheckBox,
																						this.fileListBox,
																						this.clearButton,
																						this.removeButton,
																						this.insertButton});
			this.filesGroupBox.Location = new System.Drawing.Point(8, 152);
			this.filesGroupBox.Name = "filesGroupBox";
			this.filesGroupBox.Size = new System.Drawing.Size(300, 264);
			this.filesGroupBox.TabIndex = 14;
			this.filesGroupBox.TabStop = false;
			this.filesGroupBox.Text = "File List";
			// 
			// pathCheckBox
			// 
			this.pathCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.pathCheckBox.Location = new System.Drawing.Point(12, 230);
			this.pathCheckBox.Name = "pathCheckBox";
			this.pathCheckBox.Size = new System.Drawing.Size(80, 20);
			this.pathCheckBox.TabIndex = 14;
			this.pathCheckBox.Text = "Show Path";
			this.pathCheckBox.CheckedChanged += new System.EventHandler(this.pathCheckBox_CheckedChanged);
			// 
			// zNumericUpDown
			// 
			this.zNumericUpDown.Location = new System.Drawing.Point(32, 24);
			this.zNumericUpDown.Maximum = new decimal(new int[] {
																	999999,
																	0,
																	0,
																	0});
			this.zNumericUpDown.Minimum = new decimal(new int[] {
																	1,
																	0,
																	0,
																	0});
			this.zNumericUpDown.Name = "zNumericUpDown";
			this.zNumericUpDown.Size = new System.Drawing.Size(60, 20);
			this.zNumericUpDown.TabIndex = 15;
			this.zNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.zNumericUpDown.Value = new decimal(new int[] {
																  1,
																  0,
																  0,
																  0});
			this.zNumericUpDown.ValueChanged += new System.EventHandler(this.zNumericUpDown_ValueChanged);
			// 
			// tLabel
			// 
			this.tLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tLabel.Location = new System.Drawing.Point(104, 28);
			this.tLabel.Name = "tLabel";
			this.tLabel.Size = new System.Drawing.Size(12, 23);
			this.tLabel.TabIndex = 16;
			this.tLabel.Text = "T";
			this.tLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// cLabel
			// 
			this.cLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle.Bold)), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cLabel.Location = new System.Drawing.Point(192, 28);
			this.cLabel.Name = "cLabel";
			this.cLabel.Size = new System.Drawing.Size(16, 23);
			this.cLabel.TabIndex = 17;
			this.cLabel.Text = "C";
			this.cLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// cNumericUpDown
			// 
			this.cNumericUpDown.Location = new System.Drawing.Point(216, 24);
			this.cNumericUpDown.Maximum = new decimal(new int[] {
																	999999,
																	0,
																	0,
																	0});
			this.cNumericUpDown.Minimum = new decimal(new int[] {
																	1,
																	0,
																	0,
																	0});
			this.cNumericUpDown.Name = "cNumericUpDown";
			this.cNumericUpDown.Size = new System.Drawing.Size(60, 20);
			this.cNumericUpDown.TabIndex = 18;
			this.cNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.cNumericUpDown.Value = new decimal(new int[] {
																  1,
																  0,
																  0,
																  0});
			this.cNumericUpDown.ValueChanged += new System.EventHandler(this.cNumericUpDown_ValueChanged);
			// 
			// tNumericUpDown
			// 
			this.tNumericUpDown.Location = new System.Drawing.Point(124, 24);
			this.tNumericUpDown.Maximum = new decimal(new int[] {
																	999999,
																	0,
																	0,
																	0});
			this.tNumericUpDown.Minimum = new decimal(new int[] {
																	1,
																	0,
																	0,
																	0});
			this.tNumericUpDown.Name = "tNumericUpDown";
			this.tNumericUpDown.Size = new System.Drawing.Size(60, 20);
			this.tNumericUpDown.TabIndex = 19;
			this.tNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tNumericUpDown.Value = new decimal(new int[] {
																  1,
																  0,
																  0,
																  0});
			this.tNumericUpDown.ValueChanged += new System.EventHandler(this.tNumericUpDown_ValueChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.label1,
																					this.comboBox1,
																					this.cLabel,
																					this.cNumericUpDown,
																					this.tNumericUpDown,
																					this.zLabel,
																					this.AutoFitButton,
																					this.zNumericUpDown,
																					this.tLabel});
			this.groupBox1.Location = new System.Drawing.Point(8, 48);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(300, 96);
			this.groupBox1.TabIndex = 23;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Dimensions";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(172, 64);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(36, 23);
			this.label1.TabIndex = 21;
			this.label1.Text = "Order";
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Items.AddRange(new object[] {
														   "XYZTC",
														   "XYZCT",
														   "XYTZC",
														   "XYTCZ",
														   "XYCZT",
														   "XYCTZ"});
			this.comboBox1.Location = new System.Drawing.Point(216, 60);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(60, 21);
			this.comboBox1.TabIndex = 20;
			// 
			// ImageFileImportDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(316, 465);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox1,
																		  this.countNumericUpDown,
																		  this.filesGroupBox,
																		  this.namesTextBox,
																		  this.namesLabel,
																		  this.countLabel,
																		  this.cancelButton,
																		  this.okButton});
			this.MinimumSize = new System.Drawing.Size(300, 260);
			this.Name = "ImageFileImportDialog";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "5D File Import";
			((System.ComponentModel.ISupportInitialize) (this.countNumericUpDown)).EndInit();
			this.filesGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize) (this.zNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize) (this.cNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize) (this.tNumericUpDown)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Events

		private void AutoFitButton_Click(object sender, System.EventArgs e)
		{
			GuessDims();
		}

		private void okButton_Click(object sender, System.EventArgs e)
		{
			// Only ApplicationException from Complete is caught and shown; the dialog then stays
			// open for corrections.
			Cursor = Cursors.WaitCursor;
			try
			{
				Complete();
				Close();
			}
			catch (ApplicationException ex)
			{
				Cursor = Cursors.Default;
				Msg.Error(ex.Message);
			}
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Clearing results makes Result and Results read null after a cancel.
			results = null;
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void insertButton_Click(object sender, System.EventArgs e)
		{
			if (!CommonFileDialog.OpenFile(null, null, true))
				return;

			// New files go before the selected item, or at the end when nothing is selected; with
			// item 2 selected and two files picked, they land at 2 and 3 and the old item 2 moves
			// to 4.
			int index = (fileListBox.SelectedIndex == -1) ?
				fileListBox.Items.Count : fileListBox.SelectedIndex;
			fileListBox.ClearSelected();
			foreach (string path in CommonFileDialog.OpenFileNames)
			{
				fileListBox.Items.Insert(index, new PathItem(this, path));
				fileListBox.SetSelected(index, true);
				++index;
			}
			results = null;
			if (autoDims)
				GuessDims();
		}

		private void removeButton_Click(object sender, System.EventArgs e)
		{
			fileListBox.BeginUpdate();
			// Each removal shifts the selection to the next selected item, so the loop ends once
			// none is left.
			while (fileListBox.SelectedItem != null)
				fileListBox.Items.Remove(fileListBox.SelectedItem);
			fileListBox.EndUpdate();
			results = null;
			if (autoDims)
				GuessDims();
		}

		private void clearButton_Click(object sender, System.EventArgs e)
		{
			fileListBox.BeginUpdate();
			fileListBox.Items.Clear();
			fileListBox.EndUpdate();
			results = null;
			if (autoDims)
				GuessDims();
		}

		private void pathCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (ShowPaths != pathCheckBox.Checked)
			{
				ShowPaths = pathCheckBox.Checked;
				fileListBox.BeginUpdate();
				// Copying the items out and adding them back makes the ListBox call ToString
				// again; the current selection is dropped.
				object[] items = new object[fileListBox.Items.Count];
				fileListBox.Items.CopyTo(items, 0);
				fileListBox.Items.Clear();
				fileListBox.Items.AddRange(items);
				fileListBox.EndUpdate();
			}
		}

		private void countNumericUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			// Derives names from file names once the files split evenly: with 6 files and a count
			// of 2, each image gets 3 files, and its name is the common root of the base names of
			// files 0–2 and 3–5.
			namesLabel.Text = (countNumericUpDown.Value > 1) ? "Names" : "Name";
			autoDims = false;
			int count = (int) countNumericUpDown.Value;
			int fileCount = FileCount;
			int filesPerImage = fileCount / count;
			// A count above the file count gives zero files per image, and an uneven split fails
			// the product test; either way the names are left alone.
			if ((filesPerImage > 0) && (filesPerImage * count == fileCount))
				if ((namesTextBox.Text == origName) || (namesTextBox.Text == ""))
				{
					string[] names = new string[count];
					string[] paths = FilePaths;
					for (int n = 0; n < count; ++n)
					{
						string name = FileUtil.GetBaseName(paths[n * filesPerImage]);
						for (int i = 1; i < filesPerImage; ++i)
						{
							name = StringUtil.GetCommonRoot(name, FileUtil.GetBaseName(paths[n * filesPerImage + i]),
								false);
							// A group with no common root stops the handler and leaves the
							// existing text unchanged.
							if (name == null) return;
						}
						// Trims spaces first, then underscores and dashes left at the ends of the
						// root.
						names[n] = name.Trim().Trim('_', '-');
					}
					namesTextBox.Text = String.Join(",", names);
				}
		}

		/// <summary>
		/// The insert button reads "Insert..." while something is selected, since new files are
		/// then placed at the selection.
		/// </summary>
		private void fileListBox_SelectedValueChanged(object sender, System.EventArgs e)
		{
			if (fileListBox.SelectedItem == null)
			{
				insertButton.Text = "Add...";
				removeButton.Enabled = false;
			}
			else
			{
				insertButton.Text = "Insert...";
				removeButton.Enabled = true;
			}
		}

		private void zNumericUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			autoDims = false;
		}

		private void tNumericUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			autoDims = false;
		}

		private void cNumericUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			autoDims = false;
		}

		#endregion

		public void Complete()
		{
			string[] names = ImageNames;
			int count = ImageCount;
			// Fails before any file is read, and selects the names box so the user can correct it.
			if (names.Length != count)
			{
				namesTextBox.SelectAll();
				namesTextBox.Focus();
				throw new ApplicationException("The number of names does not match the specified count.");
			}

			// Reuses the cached Fields when the count matches and the first Field's depth, span
			// and channel count equal the current settings; only the names are updated.
			if ((results != null) && (results.Length == count) && ((Result.Extent.Depth == DimZ) &&
				(Result.Extent.Span == DimT) && (Result.Channels.Count == DimW)))
			{
				for (int n = 0; n < count; ++n)
					results[n].Name = names[n];
				DialogResult = DialogResult.OK;
				Close();
				return;
			}

			string[] files = FilePaths;
			// With 12 files and a count of 3, each image gets 4 files; 10 files with a count of 3
			// throws.
			int filesPerImage = files.Length / count;
			if (filesPerImage * count != files.Length)
				throw new ApplicationException("The number of files is not divisible by the specified count.");

			results = new Field[count];
			for (int n = 0; n < count; ++n)
			{
				results[n] = new Field();
				results[n].Name = names[n];

				// Image n reads the consecutive slice from n*filesPerImage to (n+1)*filesPerImage,
				// using the axis order chosen in the combo box.
				FsImageReader ir = new FsImageReader(ArrayUtil.Slice(files,
					n * filesPerImage, (n + 1) * filesPerImage),
					comboBox1.Text, DimZ, DimT, DimW);

				// Creates one Image per channel index, sized from the reader's metadata and filled
				// with that channel.
				for (int i = 0; i < DimW; ++i)
				{
					Image image = new Image(results[n], ir.Info.Width, ir.Info.Height,
						ir.Info.Depth, ir.Info.Span, ir.Info.Precision);
					image.Fill(ir, i, Settings.DelayLoading);
					image.Name = "Channel " + i;
					results[n].Channels.Add(image);
				}
				// Each Field is imported as soon as it is built, so an exception on a later image
				// leaves the earlier ones already imported.
				ObjectManager.Instance.Import(results[n]);
			}

			DialogResult = DialogResult.OK;
		}

		private void GuessDims()
		{
			autoDims = true;
			results = null;
			if (FileCount < 1) return;

			countNumericUpDown.Value = 1;
			// Keeps only the first name, since the count was just reset to 1.
			namesTextBox.Text = (namesTextBox.Text != "") ? ImageNames[0] : "";
			if (TryParse()) return;

			try
			{
				ImageMetaData info = ImagingUtility.Load(((PathItem) fileListBox.Items[0]).Path).Info;
				string dims = "";
				string ogspan = "";
				// Axes larger than 1 go first in the order and single-size axes last: depth 5,
				// span 1 and 3 channels give "XYZCT".
				if (info.Depth != 1) dims += "Z"; else ogspan += "Z";
				if (info.Span != 1) dims += "T"; else ogspan += "T";
				if (info.Channels != 1) dims += "C"; else ogspan += "C";
				comboBox1.SelectedItem = "XY" + dims + ogspan;

				zNumericUpDown.Value = info.Depth;
				tNumericUpDown.Value = info.Span;
				cNumericUpDown.Value = info.Channels;

				// With several files, the first single-size axis in Z, T, C order takes the file
				// count; when all three exceed 1, none does.
				if (FileCount > 1)
					if (info.Depth == 1) zNumericUpDown.Value = FileCount;
					else if (info.Span == 1) tNumericUpDown.Value = FileCount;
						else if (info.Channels == 1) cNumericUpDown.Value = FileCount;
			}
			catch
			{
				// If the first file cannot be loaded, every file is treated as one time point.
				zNumericUpDown.Value = 1;
				tNumericUpDown.Value = FileCount;
				cNumericUpDown.Value = 1;
			}
		}

		/// <summary>
		/// Returns true only when the whole parse succeeds; any exception is logged at debug level
		/// and the caller falls back to metadata.
		/// </summary>
		private bool TryParse()
		{
			try
			{
				string[] paths = (Settings.QuellUppercaseExtensions) ? FileUtil.QuellUppercaseExtension(FilePaths) : FilePaths;
				// ParseAndSort may reorder the paths through ref, and the list is refilled in that
				// new order.
				FsImageReader[] irs = FsImageReader.ParseAndSort(true, ref paths);
				countNumericUpDown.Value = irs.Length;
				// Names are joined from each reader's Name property, one per image.
				namesTextBox.Text = StringUtil.FormatList(irs, ", ", typeof (FsImageReader).GetProperty("Name"));
				zNumericUpDown.Value = irs[0].Info.Depth;
				tNumericUpDown.Value = irs[0].Info.Span;
				cNumericUpDown.Value = irs[0].Info.Channels;
				PopulateFileListBox(paths);
				return true;
			}
			catch (Exception e2)
			{
				Msg.Debug(e2);
				return false;
			}
		}

		/// <summary>
		/// Replaces every item in the list.
		/// </summary>
		private void PopulateFileListBox(string[] fileList)
		{
			fileListBox.BeginUpdate();
			fileListBox.Items.Clear();
			foreach (string fileName in fileList)
				fileListBox.Items.Add(new PathItem(this, fileName));
			fileListBox.EndUpdate();
		}
	}
}
