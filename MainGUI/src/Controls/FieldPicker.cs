/*
 * Shows a dialog where the user picks one or more fields from a gallery, and returns the chosen
 * fields or copies of them. The candidate fields come from the constructor's list, or from the
 * fields and non-experiment field lists in the object explorer tree. Each change of Filter, each
 * load of extra images and each showing of the dialog runs resetDisplayedFields, which filters the
 * candidates into a new FieldList for the embedded FieldViewer. On OK, the attached
 * IsFieldGroupValid handlers can veto the selection before it is stored. The stored selection
 * sizes the progress job in GetSelectedClones, so that method belongs after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Imaging;
using System.Linq;
using DravoNia.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Views.Imaging.Subcontrols;
using ValbeVio.MainGUI.Tools;
using DravoNia.Mining;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.MainGUI.Tools.Localization;
using ValbeVio.MainGUI.ViewModels.BioCT;
using SVCell.Utility.Codecs;
using ValbeVio.MainGUI.ViewModels.Commands.Patterns;
using ValbeVio.MainGUI.ViewModels;
using DravoNia.Modeling;
using ValbeVio.MainGUI.ViewModels.Commands;
using System.Collections;
using System.IO.Pipes;
using DravoNia.Utility.Job;

namespace ValbeVio.MainGUI.Controls
{
	public class FieldPicker : Dialog
	{
		/// <summary>
		/// Raised just before OK_Click dialog result is set
		/// </summary>
		public event FieldGroupValidation IsFieldGroupValid;
		/// <summary>
		/// Return true to keep the field in the displayed list; applyFilter calls this once per
		/// candidate field on every rebuild.
		/// </summary>
		public delegate bool FieldFilter(Field fieldForConsideration);
        /// <summary>
        /// Receives a copy of the current gallery selection and returns false to block OK.
        /// </summary>
        public delegate bool FieldGroupValidation(List<Field> fieldsForConsideration);

		/// <summary>
		/// Raised after Images successfully loads via "Load More Images" button
		/// </summary>
		public event EventHandler<ImageAddedEventArgs> ImagesAdded;
		public class ImageAddedEventArgs : EventArgs
		{
			public FieldList AddedImages { get; set; }
		}
		private FieldViewer viewer;

		/// <summary>
		/// Every candidate field, whether or not it passes Filter; the viewer only ever gets the
		/// filtered subset.
		/// </summary>
		private List<Field> displayedFields;

		/// <summary>
		/// Assigned only in OnConfirm or OnCancel, so it stays null until the dialog is dismissed.
		/// </summary>
		private IList<Field> selectedFields;

		private Button btnLoadFovs;
		private FieldFilter filter;
		/// <summary>
		/// Number of fields from the most recent load; resetDisplayedFields reads it once for its
		/// validity check and then sets it back to 0.
		/// </summary>
		private int imageCount;
		/// <summary>
		/// True from OnShown until confirm or cancel; the "no valid images" warning appears only
		/// while it is set.
		/// </summary>
		private bool isShowing;
		private ZoomControl zoomControl;
		public FieldFilter Filter
		{
			get
			{
				return filter;
			}
			set
			{
				filter = value;
				// Rebuilds the gallery at once, which needs the viewer and zoomControl that Init
				// creates.
				resetDisplayedFields();
			}
		}

		/// <summary>
		/// Gets the spatial and temporal position within the fov of the current selection.
		/// </summary>
		/// <returns>The currently selected position within the fov.</returns>
		public FourCoord SelectedFramePosition
		{
            get
            {
                // X and Y are always 0; only the Z and T of the viewer are reported.
                return new FourCoord(0, 0, viewer.Z, viewer.T);
            }
		}

		/// <summary>
		/// Gets the current channel and mask selections.
		/// </summary>
		/// <remarks>If no channel or mask is selected, the corresponding index will be -1. Likewise, if all channels are shown, the index will be 
		/// ChannelMaskPair.ALL_CHANNELS and if all masks are shown, the index will be ChannelMaskPair.ALL_MASKS.</remarks>
		/// <returns>The currently selected channel and mask within the selected field.</returns>
		public ChannelMaskPair ActiveChannelMask
		{
			get
			{
				if (viewer.ViewModel.SelectedField != null && viewer.ViewModel.SelectedField.SelectedChannel != null)
				{
					ChannelDataItem channel = viewer.ViewModel.SelectedField.SelectedChannel;
					// Only the first mask with IsShowing set is reported; when none is showing the
					// mask index is -1 while the channel index stays valid.
					MaskDataItem activeMask = channel.Masks.FirstOrDefault(mask => mask.IsShowing);
					return new ChannelMaskPair(channel.Index, activeMask == null ? -1 : activeMask.Index);
				}
				return new ChannelMaskPair(-1, -1);
			}
		}

		public bool IsLoadButtonVisible
		{
			get { return btnLoadFovs.Visible; }
			set { btnLoadFovs.Visible = value; }
		}

		public FieldViewer.CombinedChannelMode_e RGBTabDisplay
		{
			set { viewer.CombinedChannelMode = value; }
			get { return viewer.CombinedChannelMode; }
		}

		/// <summary>
		/// Gets the FieldViewer control in the FieldPicker
		/// </summary>
		public FieldViewer Viewer
		{
			get { return viewer; }
			private set { }
		}
		
		public FieldPicker(List<Field> selectionFovs)
		{
			// The caller's list is kept as it is, so loadFOVs_Click later appends loaded fields to
			// that same list.
			displayedFields = selectionFovs;
            Init(selectionFovs);
		}

		public FieldPicker()
		{
			// Starts from the fields listed directly in the tree, then adds the fields of each
			// list; the Contains check stops a field that sits in several lists from appearing
			// twice.
			var fovsSubsetFovs = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetObjects<Field>();

			var fovLists = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.GetObjects<FieldList>();

			foreach (FieldList fl in fovLists)
			{
				if (BioCTUtil.IsExperimentList(fl)) //Exempt Experiment Lists
					continue;
				foreach (Field f in fl.Fields)
				{
					if (!fovsSubsetFovs.Contains(f))
					{
						fovsSubsetFovs.Add(f);
					}
				}
			}
			displayedFields = fovsSubsetFovs;
			Init(fovsSubsetFovs);
		}

        private void Init(List<Field> selectedFovs)
		{
			SuspendLayout();
			imageCount = 0;
			Text = "Choose your images";

			// Hiding the Z, T and M bars limits the picker to one frame per field.
			viewer = new FieldViewer();			
			viewer.ChanTabs.Visible = false;
			viewer.Dock = DockStyle.Fill;
			viewer.ZBar.Visible = false;
			viewer.TBar.Visible = false;
			viewer.ShowMBar = false;
			viewer.Gallery.ObjectsController.ShowSelectedOnly = false;
			viewer.Gallery.TracksController.ShowSelectedOnly = false;
			viewer.Gallery.ShowFeatures = true;
			viewer.Gallery.SelectedFovsChanged += new EventHandler<IndexSelectionEventArgs>(selectedFovChanged);
			viewer.Dock = DockStyle.Fill;
			this.ViewControls.Controls.Add(viewer);
			ViewControls.AutoSize = true;

			//Restore tabs in case image control is being used by other windows
			viewer.ChanTabs.Visible = true;

			btnLoadFovs = new Button();
			btnLoadFovs.Text = "Load more images";
			btnLoadFovs.AutoSize = true;
			btnLoadFovs.Click += new EventHandler(loadFOVs_Click);
			// Hidden under the CellQuant configuration; IsLoadButtonVisible can change this
			// afterwards.
			btnLoadFovs.Visible = GlobalInfo.ProductConfiguration != ProductConfig.CellQuant;
			DialogOptions.Controls.Add(btnLoadFovs);

			zoomControl = new ZoomControl(viewer.Gallery, 0.01f, 20f);
			ViewControls.Controls.Add(zoomControl);
			zoomControl.BackColor = BackColor;

			// OK stays disabled until selectedFovChanged sees at least one selected field.
			ConfirmButtonEnabled = false;


			AutoSize = true;

            ResumeLayout();
		}

		protected void SetDefaultActiveFov()
		{
			if (viewer != null && viewer.Gallery != null)
				viewer.SelectActiveFov();
		}

		protected override void OnConfirm()
		{
			isShowing = false;
			selectedFields = viewer.SelectedFovs;
		}

		protected override void OnCancel()
		{
			isShowing = false;
			// Cancel records the selection too, so selectedFields reflects the gallery however the
			// dialog closed.
			selectedFields = viewer.SelectedFovs;
		}

		protected override void okBtn_Click(object sender, EventArgs e)
		{
			// A veto keeps the dialog open, with the selection and dialog result left unchanged.
			if (!groupSelectionIsValid()) {
				MessageBox.Show(this, "Please select fields with matching Measurements", "Invalid Selection");
				return;
			}
			OnConfirm();
			DialogResult = confirmResult;
			Close();
		}

		/// <summary>
		/// If there's a delegate attached, run it to see if the validation fails
		/// </summary>
		/// <returns></returns>
		private bool groupSelectionIsValid()
		{
			List<Field> sel = new List<Field>();
			// With several handlers attached, invoking the delegate returns only the last
			// handler's result. The handler gets a new list, so changing it leaves the viewer's
			// selection as it was.
			if (IsFieldGroupValid != null) {
				foreach (Field f in viewer.SelectedFovs) {
					sel.Add(f);
				}
				return (IsFieldGroupValid(sel));
			}
			return true;
		}

		/// <summary>
		/// Clears active field selection
		/// </summary>
		private void resetDisplayedFields()
		{
			List<Field> filteredFields = new List<Field>();
			// When Filter is null, applyFilter returns displayedFields itself, which is why its
			// entries are copied into a separate list below.
			filteredFields = applyFilter(displayedFields);

			List<Field> newdisplayedFields = new List<Field>();

			foreach (Field f in filteredFields)
			{
				newdisplayedFields.Add(f);
			}
			// The warnings below run only when the viewer already holds a field list.
			if (viewer.FList != null && viewer.FList.Fields != null)
			{
				int imgCount = viewer.FList.Fields.Count;
				// imageCount is nonzero only right after a load. For example, with 3 fields shown
				// and 2 loaded, displayedFields has 5; if the filter keeps only 4, then 3 + 2 > 4
				// and the user is warned that a loaded image was rejected.
				if (imageCount != 0 && imgCount + imageCount > newdisplayedFields.Count)
				{
					MessageBox.Show("Please select a valid image", "Image is not valid");
				}
				else if (isShowing && newdisplayedFields.Count <= 0)
				{
					MessageBox.Show("Please load some valid images.", "No valid images loaded");
				}
			}

			viewer.FList = new FieldList(newdisplayedFields);
			// With nothing left to show, the viewer and zoom control are disabled rather than left
			// on an empty gallery.
			bool enable = newdisplayedFields.Count > 0;
			viewer.Enabled = enable;
			zoomControl.Enabled = enable;
			fitImageToForm(true);
			Invalidate();
			viewer.Gallery.UpdateDXCamera(false, false);
			imageCount = 0;
			SetDefaultActiveFov();
		}

		private List<Field> applyFilter(List<Field> fields)
		{
			// The list is pre-sized to the input count, the most it can hold.
			List<Field> arrayListChannels = new List<Field>(fields.Count);

			if (Filter != null)
			{
				for (int i = 0; i < fields.Count; i++)
				{
					if (Filter(fields[i]))
					{
						arrayListChannels.Add(fields[i]);
					}
				}
			}
			else
				arrayListChannels = fields;
			return arrayListChannels;
		}

		public List<Field> SelectedFields
		{
			get
			{
				// A fresh list each call, so callers can change it without touching the gallery
				// selection.
				List<Field> sel = new List<Field>();
				foreach (Field f in viewer.SelectedFovs)
				{
					sel.Add(f);
				}
				return sel;
			}
		}

		public List<Field> GetSelectedClones()
		{
			List<Field> clones = new List<Field>();
			// The same range is passed to Clone and CloneMeasurements, so the field and its
			// measurements are copied over the same Z and T extent.
			ZTRange cloneRange = ZTRange.Infinite;

			// Each field counts as two job steps: first clone it and import its objects, then
			// import the field and copy its measurements.
			GlobalOperations.SuppressEventBlock(() =>
				{
					var controller = new ProgressJobController();
					GlobalOperations.CreateAndLinkProgressDialog(controller, 1, 1, "Copying Fields");
					// The job is sized from selectedFields, so this needs OnConfirm or OnCancel to
					// have run first.
					using (var cloneJob = controller.StartJob(selectedFields.Count * 2, "Copying image"))
					{
						foreach (Field f in SelectedFields)
						{
							Dictionary<Guid, Guid> idmap;
							Dictionary<Guid, IModel> objmap;
							Field field;
							using (controller.StartNestedJob(1.0))
							{
								// Clone fills idmap and objmap, which CloneMeasurements uses
								// below, so cloning must come before copying measurements.
								field = (Field)f.Clone(cloneRange, false, new Rectangle(Point.Empty, f.BaseGrid), true, true, true, true, true, true, out idmap, out objmap, null);
								ObjectManager.Instance.ImportAll(field.Objects.ToArray());
							}
							cloneJob.Advance();
							//Load the clone
							using (controller.StartNestedJob(1.0))
							{
								ObjectManager.Instance.Import(field);
								GlobalOperations.CloneMeasurements(f, cloneRange, idmap, objmap);
							}
							clones.Add(field);
							cloneJob.Advance();
						}
					}
				});
			return clones;
		}
		/// <summary>
		/// This function fits the image viewing window to the current window frame size [not the containing DockControl] and then repaints.
		/// </summary>
		/// <param name="exactFit">Sets the new zoom exactly to the dock width or height, whichever is smaller.</param>
		private void fitImageToForm(bool exactFit)
		{
			viewer.Gallery.BeginUpdate();

			try
			{
				// Zooming is skipped while the gallery is 20 pixels or less in either direction;
				// any zoom error is ignored, and EndUpdate runs in every case.
				if (viewer.Gallery.Width > 20 && viewer.Gallery.Height > 20)
					viewer.Gallery.ZoomTo(viewer.Gallery.ActiveFovIndex, exactFit);
			}
			catch (Exception)
			{
				//ignore
			}
			finally
			{
				viewer.Gallery.EndUpdate(true);
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// isShowing is set before resetDisplayedFields so that an empty list now produces its
			// warning.
			isShowing = true;
			fitImageToForm(true);
			resetDisplayedFields();

			//Refresh so that it's on top
			ViewControls.Controls.Remove(zoomControl);
			ViewControls.Controls.Add(zoomControl);
		}

		public void loadFOVs_Click(object sender, EventArgs e)
		{
			if (!CommonFileDialog.OpenFiles())
				return;
			var models = ObjectManager.Instance.Load(CommonFileDialog.OpenFileNames);
			List<Field> fields = new List<Field>();

			for (int i = 0;i <models.Length;i++)
			{
				// Only loaded field lists add fields; any other model type that is loaded is
				// ignored here.
				if (models[i] is FieldList)
				{
					var follist = models[i] as FieldList;
					foreach (var fo in follist.Fields)
					{
						fields.Add(fo);
					}
				}
				
			}
			if (fields.Count > 0)
			{
				// Set before resetDisplayedFields so that its check can tell how many of the new
				// fields were filtered out; ImagesAdded fires only when at least one field was
				// loaded.
				imageCount = fields.Count;
				displayedFields.AddRange(fields);
				resetDisplayedFields();
				if (ImagesAdded != null)
				{
					ImageAddedEventArgs args = new ImageAddedEventArgs();
					args.AddedImages = new FieldList(fields);
					ImagesAdded(this, args);
				}
			}
		}

		private void selectedFovChanged(object sender, IndexSelectionEventArgs e)
		{
			// Keeps OK enabled exactly while at least one field is selected.
			ConfirmButtonEnabled = (viewer.Gallery.SelectedFovs.Length > 0);
		}
	}
}
