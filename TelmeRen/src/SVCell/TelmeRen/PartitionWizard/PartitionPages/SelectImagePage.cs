/*
 * Lets the user choose one channel, and optionally a mask, at the viewer's current Z and T of a
 * field from the model's input images. CommitChange copies that single plane into the model's
 * teaching images and records it on a stack, so RevertChange removes that same copy. UpdateDisplay
 * loads the input images into the viewer. Leaving the page by next, back or cancel swaps in an
 * empty field list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ValbeVio.MainGUI;
using SVCell.TelmeRen.Models;

using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;

namespace SVCell.TelmeRen.PartitionWizard.PartitionPages
{
	internal partial class SelectImagePage : UserControl, IWizardPage
	{
		/// <summary>
		/// Each committed copy is pushed here so RevertChange removes the field added by the latest
		/// CommitChange, in last-in-first-out order.
		/// </summary>
		private readonly Stack<Field> addedFields = new Stack<Field>();
		private PartitionModel model;

		public bool IsValid
		{
			get
			{
				// Despite its name, valid collects failure cases: it becomes true when no field is
				// active or the position is out of range, and the property returns its negation.
				var valid = false;
				valid |= ImageViewer.ActiveFov == null;
				// The short-circuit || skips the position check once no active field has already
				// been found.
				valid = valid || !isValidImageLocation();

				return !valid;
			}
		}

		public ValbeVio.MainGUI.Views.Imaging.FieldViewer ImageViewer
		{
			get { return viewer; }
		}

		public SelectImagePage()
		{
			InitializeComponent();
			viewer.CurrentViewMode = GlobalInfo.DefaultViewMode;
			viewer.DataLinkListeningEnabled = false;
			viewer.CombinedChannelMode = ValbeVio.MainGUI.Views.Imaging.FieldViewer.CombinedChannelMode_e.Enabled;
			viewer.ActiveFovChanged += OnActiveFovChanged;
			viewer.ChanTabs.SelectedTabChanged += OnActiveChannelChanged;
			zoomBar.LUTToggled += HandleLUTToggled;
		}

		/// <summary>
		/// The parameterless constructor runs first, so the viewer and its handlers are set up
		/// before the model is stored.
		/// </summary>
		public SelectImagePage(PartitionModel model) : this()
		{
			this.model = model;
		}

		private bool isValidImageLocation()
		{
			var tIndex = viewer.T;
			var zIndex = viewer.Z;
			var chanIndex = viewer.ActiveChannelIndex;
			var field = viewer.ActiveFov;

			return ImagingUtility.ContainsPosition(field, zIndex, tIndex, chanIndex);
		}

		private Field getSelectedImage()
		{
			var tIndex = viewer.T;
			var zIndex = viewer.Z;
			var chanIndex = viewer.ActiveChannelIndex;
			var maskIndex = viewer.ActiveMaskIndex;
			var field = viewer.ActiveFov;

			// Returns a copy only when the viewer's Z, T and channel name a plane of the active
			// field; otherwise it returns null.
			if(ImagingUtility.ContainsPosition(field, zIndex, tIndex, chanIndex))
			{
				return field.CopySingleChannelAndMask(zIndex, tIndex, chanIndex, maskIndex, false);
			}

			return null;
		}

		#region Implementation of IWizardPage

		[Documentation("Partition Select Images Page",
		Summary = @"This is the [[Partition Wizard|partition wizard]] page that allows the user to select an image and a mask to teach their partition procedure on.

[[File:PartSelect.PNG]]

Clicking the back button will take the user to the [[Partition Welcome Page|welcome page]]

Clicking the next button after selecting an image will take the user to the [[Partition Teaching Page|partition teaching page]].

Clicking the help button will provide the [[Partition Help|partition help]]")]
		public void UpdateDisplay()
		{
			viewer.FList = model.InputImages;
			// Runs after FList is set, so the gallery fits all of the newly loaded fields.
			viewer.Gallery.ZoomToAll(true);
		}

		public void OnNext()
		{
			UnloadViewer();
		}

		public void OnBack()
		{
			UnloadViewer();
		}

		public void Cancel()
		{
			UnloadViewer();
		}

		public void CommitChange()
		{
			var image = getSelectedImage();
			addedFields.Push(image);
			model.TeachingImages.Add(image);
		}

		public void RevertChange()
		{
			model.TeachingImages.Remove(addedFields.Pop());
		}

		#endregion

		private void UnloadViewer()
		{
			// Clears the channel selection, then replaces the list with one empty Field so the
			// input images are no longer shown.
			viewer.ActiveChannelIndex = -1;
			viewer.FList = new FieldList(new Field());
		}

		public void DisplayValidationRequirements()
		{
			MainForm.ShowMessageBox("Please select a single intensity channel", 
				"Invalid selection", MessageBoxButtons.OK, MessageBoxIcon.None, 
				MessageBoxDefaultButton.Button1);
		}

		#region EventHandlers

		private void viewer_FListSet(object sender, System.EventArgs e)
		{
			var viewer = sender as ValbeVio.MainGUI.Views.Imaging.FieldViewer;
			if (viewer == null || viewer.FList == null) { return; }

			if (zoomBar == null)
				return;

			// Turns the LUT on if any field has a base precision above 8 bits; this handler never
			// turns it off.
			if (viewer.FList.Fields.Any(field => field.BasePrecision > 8))
				zoomBar.LUTOn = true;
		}

		private void OnActiveFovChanged(object sender, System.EventArgs e)
		{
		}

		private void HandleLUTToggled(object sender, System.EventArgs e)
		{
			// Passes the zoom bar's new LUT state on to the viewer.
			WizardBeacon.SetViewerLUTSettings(ImageViewer, zoomBar.LUTOn);
		}

		private void OnActiveChannelChanged(object sender, System.EventArgs e)
		{
		}
		#endregion
	}
}
