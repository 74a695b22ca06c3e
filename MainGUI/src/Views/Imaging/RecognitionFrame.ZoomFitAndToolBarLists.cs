#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.Remoting;
using System.Windows.Forms;
using System.Xml.Serialization;

using DevComponents.DotNetBar;
using HelixToolkit.Wpf;
using DravoNia.Imaging;
using DravoNia.Imaging.Collections;
using DravoNia.Imaging.Composing;
using DravoNia.Imaging.Tracking;
using DravoNia.Modeling;
using DravoNia.Modeling.Contracts;
using DravoNia.Mining.Contracts;
using DravoNia.Mining.Contracts.Rules;
using DravoNia.Modeling.Security;
using DravoNia.Modeling.Areas;
using DravoNia.Modeling.Configuration;
using DravoNia.Modeling.Measurements;
using DravoNia.Modeling.Contracts.Exceptions;
using DravoNia.Utility;

using ValbeVio.MainGUI.Controllers.WorkflowControllers;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.ViewModelImp;
using ValbeVio.MainGUI.ViewModels.MeltezaToolBar;
using ValbeVio.MainGUI.ViewModels.MeltezaMenu;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Views.Imaging.Views3D;
using ValbeVio.MainGUI.Views.Imaging.HistogramView;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Utility.Conversion;
using ValbeVio.MainGUI.Utility.SaveAndOpen;
using ValbeVio.MainGUI.Utility.ViewObjects;

using DevComponents.DotNetBar.Metro;
using DevComponents.DotNetBar.Ribbon;
using Syncfusion.Grid;
using VolumeRender;
using VolumeRender.Surfaces;
using static VolumeRender.VolumeRenderFrame;
using DravoNia.Modeling.Documentation;

#endregion

namespace ValbeVio.MainGUI.Views.Imaging {
	public partial class RecognitionFrame : Form, IView, IBarContainer, IViewerForm, IFrameSynced, IDataLinkListener {

		private void HandleZoomDropDownItemSelection(ComboBoxItem item) {
			if (item == null) {
				return;
			}

			string currentZoomLevel = FormatZoomText(ScaleFactor);

			// if we're changing zoom % through the drop-down, then exit this
			//  special fit-to-window funky mode
			if (currentZoomLevel != item.Text) {
				ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomFitToWindow", false, false);
				ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomBestFit", false, false);
			}

			float currentZoomFactor = Viewer.Gallery.ScaleFactor;

			// apply the current selection to the actual control
			float requestedZoomFactor = ParseZoomText(item.Text);

			// When zooming in, the scale is first stepped twice from the current factor before the
			// requested value is applied, so the gallery sees a rising sequence rather than a
			// single jump. The comparison scales the current factor by 100 because the parsed text
			// is a percentage while ScaleFactor is a ratio, e.g. 0.5 against 200.
			if (currentZoomFactor * 100 < requestedZoomFactor) {
				float diffZoomFactor = (requestedZoomFactor - currentZoomFactor) / 100;
				Viewer.Gallery.ScaleFactor = currentZoomFactor + diffZoomFactor;
				Viewer.Gallery.ScaleFactor = currentZoomFactor + diffZoomFactor * 10;
			}
			Viewer.Gallery.ScaleFactor = requestedZoomFactor;

			Viewer.Gallery.Focus();
		}

		private void HandleZoomMenuClick(object sender, EventArgs e) {
			if (zoomDropDown.Enabled == false) {
				return;
			}

			ComboBoxItem selectedItem = zoomDropDown.SelectedItem as ComboBoxItem;

			HandleZoomDropDownItemSelection(selectedItem);
		}

		/// <summary>
		/// Fits the full image into the viewing area.
		/// Use FitImageToStandardForm to scale the frame to hold the entire image.
		/// </summary>
		/// <param name="exactFit">If true, scaled image must completely fill the client area of the form. Mainly useful for surface images.</param>
		public void FitImageToForm(bool exactFit = false) {
			BeginUpdate();
			try {
				// Galleries of 20 pixels or less in either dimension are skipped, since there is
				// no usable layout yet to zoom into.
				if (gallery.Width > 20 && gallery.Height > 20) {
					gallery.ZoomTo(gallery.ActiveFovIndex, exactFit);
				}
			}
			catch (Exception ex) {
				Msg.Debug(ex);
			}
			finally {
				EndUpdate(true);
			}
		}

		/// <summary>
		/// Fits the full image into the viewing area with a minimum standard form size
		/// </summary>
		public void FitImageToStandardForm() {
			FitImageToStandardForm(new Size(DEFAULT_CORNER_SPLITTER_SPLIT_POSITION, 100), new Size(650, 600));
		}

		/// <summary>
		/// Size the frame so the image will fit on 1 screen and resize to zoom level that will
		/// allow the image to fit on the frame.
		/// </summary>
		public void FitImageToStandardForm(Size imageMin, Size frameMax) {
			//Keep the desired image size as small as possible for faster performance
			int imageWidth = imageMin.Width;
			int imageHeight = imageMin.Height;

			//Get the viewing area after the toolbars and display header have been taken out.
			//  Using screen dimensions to avoid many Gallery.Layout operations that bog down
			//  the perceived performance of the entire form.
			int availableFormWidth = frameMax.Width - (ClientSize.Width - gallery.Width);
			int availableFormHeight = frameMax.Height - (ClientSize.Height - gallery.Height);

			//Get the field
			var fov = ActiveFov;
			// A zero-sized grid is rejected here because the zoom ratios below divide by the item
			// size.
			if (fov == null || fov.BaseGrid.Width == 0 || fov.BaseGrid.Height == 0) {
				return;
			}

			//See if we need to use wait cursor
			Cursor oldCursor = Cursor;
			// Images above four million pixels get a wait cursor; the old cursor is restored in
			// the finally block whatever happens.
			if (fov.BaseGrid.Width * fov.BaseGrid.Height > 4000000) {
				Cursor = Cursors.WaitCursor;
			}

			//Make the function more streamlined
			BeginUpdate();
			try {

				//Unscaled formating box size
				Size itemSize = gallery.ItemSize.ScaleBack(gallery.ScaleFactor, Rounding.Default);
				// ScaleBack undoes the current zoom so the ratios below are computed against the
				// unscaled item size; an empty result falls back to imageMin.
				if (itemSize.IsEmpty) {
					itemSize = imageMin;
				}

				//The desired zoom is how much we either need to zoom IN or OUT to see the
				// entire image
				float desiredZoom = 1.0f;

				//Compute the desired zoom
				float neededZoomWidth = (float)imageWidth / itemSize.Width;
				float neededZoomHeight = (float)imageHeight / itemSize.Height;
				// If the item is smaller than the minimum image size, zoom in until both
				// dimensions reach it, taking the larger ratio. With imageMin 200x100 and an item
				// of 100x100 this gives Math.Max(2.0, 1.0) = 2.0.
				if (itemSize.Width < imageWidth || itemSize.Height < imageHeight) {
					desiredZoom = Math.Max(neededZoomWidth, neededZoomHeight);
				} else if (itemSize.Width > availableFormWidth || itemSize.Height > availableFormHeight) {

					//Find if we would need a zoomed out version of the image to fit it
					// into the frame
					float availableZoomWidth = (float)availableFormWidth / itemSize.Width;
					float availableZoomHeight = (float)availableFormHeight / itemSize.Height;

					// When the item is too big for the available area, zoom out to fit, but never
					// below the zoom that keeps the item at least imageMin; the Max wins if the
					// two conflict.
					desiredZoom = Math.Max(Math.Min(availableZoomWidth, availableZoomHeight),
										   Math.Max(neededZoomWidth, neededZoomHeight));
				}

				// Apply "smart rounding" so the UI doesn't show e.g. 69.9% instead of 70%.

				// ArrayUtil has a handy "fuzzy search" function. If the array of zoom percentages includes
				//  a position that slightly overlaps the calculated offset, use that value instead.
				double offset = Settings.ZoomPcts.FindOffset(desiredZoom * 100d);
				// Snap only when the fractional position in ZoomPcts is within 0.15 of a whole
				// index; an exact hit (outset 0) needs no change and larger gaps keep the computed
				// zoom. For example an offset of 4.9 snaps to entry 5, while 4.7 is left alone.
				double outset = Math.Abs(offset - Math.Round(offset));
				if (outset > 0 && outset < 0.15)
					desiredZoom = (float)(Settings.ZoomPcts[(int)Math.Round(offset)] / 100.0);

				// report changes to any listeners
				ScaleFactor = desiredZoom;

				//Make the form smaller than image size or screen size
				Size clientSize = ClientSize;
				Size scaledItemSize = DrawUtil.Scale(itemSize, desiredZoom, Rounding.Floor);
				scaledItemSize = DrawUtil.Add(scaledItemSize, gallery.GetFitPadding(gallery.ActiveFovIndex, false));
				// The form is only grown or shrunk by the difference between the padded scaled
				// item and the current gallery, so non-gallery chrome keeps its size.
				if (scaledItemSize.Width != gallery.Width || scaledItemSize.Height != gallery.Height) {
					clientSize = new Size(ClientSize.Width + scaledItemSize.Width - gallery.Width,
										  ClientSize.Height + scaledItemSize.Height - gallery.Height);
				}

				//Bound by the maximum frame size
				clientSize = new Size(Math.Min(frameMax.Width + 50, clientSize.Width),
										 Math.Min(frameMax.Height + 50, clientSize.Height));

				ClientSize = clientSize;
				gallery.ScrollTo(gallery.ActiveFovIndex);
			} finally {
				EndUpdate();
				Cursor = oldCursor;
			}
		}

		/// <summary>
		/// Sizes the recognition frame control snuggly to the displayed image.
		/// Accounts for the size of any selected toolbars.  Used when snap to
		/// image feature is invoked.
		/// </summary>
		public void FitToImage() {
			if (!enableAutoLayout || ActiveFov == null) {
				return;
			}

			BeginUpdate();
			try {
				Size formSize = Size.Empty;

				if (ActiveFov != null) {
					Size otherMargins = this.Size - gallery.Parent.Size;
					Size fovScaledSize = ActiveFov.BaseGrid;
					formSize = new Size(fovScaledSize.Width + otherMargins.Width + 100,
											 ActiveFov.BaseGrid.Height + otherMargins.Height + 100);
				}

				Control container = this.Parent;
				// A frame without a parent is measured against the main form's MDI client area. If
				// neither exists, container stays null.
				if (container == null) {
					foreach (Control control in MainForm.Instance.Controls) {
						if (control is MdiClient) {
							container = control;
							break;
						}
					}
				}

				// The form is clipped so it does not run past the container's client area, with an
				// extra pixel of clearance.
				int xPastEdge = Math.Max(0, Left + formSize.Width - container.ClientSize.Width);
				int yPastEdge = Math.Max(0, Top + formSize.Height - container.ClientSize.Height);

				if (xPastEdge > 0 || yPastEdge > 0) {
					formSize = new Size(formSize.Width - xPastEdge - 1, formSize.Height - yPastEdge - 1);
				}

				//we might not be doing auto-layout, or there might be no layout yet,
				// in which case the gallery.Width and Height might be small, which we don't want
				if (gallery.ItemCount == 0 || gallery.Width < 100 || gallery.Height < 100) {
					formSize.Width = Math.Max(formSize.Width, 512);
					formSize.Height = Math.Max(formSize.Height, 512);
				}

				Size = formSize;
			} finally {
				EndUpdate();
			}
			Refresh();
		}

		private void HandleGalleryScaleFactorChanged(object sender, EventArgs e) {
			if (!Visible) {
				return;
			}

			//Note that the wheel event will disable the FIT WINDOW toolbar tool when
			//we zoom in or out.
			if (viewer.Gallery.IsHandlingWheelEvent) {
				ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomFitToWindow", false, false);
				ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomBestFit", false, false);
			}
			// The actual-pixels button tracks an exact 1.0 scale, so any other value unchecks it.
			if (ScaleFactor == 1.0f) {
				ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomActualPixels", true, false);
			} else {
				ToolBarAndMenuManager.Instance.SetItemCheckedState("ZoomActualPixels", false, false);
			}
		}

		private void viewerPanel_Resize(object sender, EventArgs e) {
			if (MainForm.Instance == null) {
				return;
			}

			// Resizes during updates or while either window is minimized must not re-fit, or the
			// image would zoom to a minimized size.
			if (updating || WindowState == FormWindowState.Minimized ||
				MainForm.Instance.WindowState == FormWindowState.Minimized) {
				return;
			}

			//If one of our ZOOM FIT buttons is pushed, then re-fit when we resize the panel
			ButtonItem button = null;

			// Fit-to-window is checked first and wins if both fit buttons are checked; it fills
			// the area exactly, while best fit does not.
			button = ToolBarAndMenuManager.Instance.GetBarItem(Bars, "ZoomFitToWindow") as ButtonItem;
			if (null != button && button.Enabled && button.Checked) {
				Viewer.Gallery.ZoomTo(Viewer.Gallery.ActiveFovIndex, true);
				return;
			}

			//If one of our ZOOM BY-PIXELS buttons is pushed, then re-fit when we resize 
			// the panel
			button = ToolBarAndMenuManager.Instance.GetBarItem(Bars, "ZoomBestFit") as ButtonItem;
			if (null != button && button.Enabled && button.Checked) {
				Viewer.Gallery.ZoomTo(Viewer.Gallery.ActiveFovIndex, false);
				return;
			}
		}

		protected override void OnResizeBegin(EventArgs e) {
			base.OnResizeBegin(e);
			// While the user drags the border, zoom changes from re-fitting do not scroll the
			// gallery; the flag is cleared when resizing ends.
			Gallery.SuppressScrollOnZoom = true;
		}

		protected override void OnResizeEnd(EventArgs e) {
			base.OnResizeEnd(e);
			Gallery.SuppressScrollOnZoom = false;
		}

		/// <summary>
		/// A simple API to determine if the entire image is visible in this frame with no panning required.
		/// This information is required for operations such as Make Snapshot.
		/// </summary>
		public bool EntireImageVisible {
			get {
				return !gallery.ScrollVisible;
			}
		}

		protected override void OnLayout(LayoutEventArgs levent) {
			base.OnLayout(levent);

			// The deferred fit runs only once, on the first non-maximized layout with a non-empty
			// image; until then the flag stays set.
			if (fitAfterRestore && WindowState != FormWindowState.Maximized) {
				if (ActiveFov != null) {
					if (!ActiveFov.BaseGrid.IsEmpty) {
						FitImageToForm();
						fitAfterRestore = false;
					}
				}
			}

			// Removing before adding keeps exactly one idle handler subscribed no matter how many
			// layouts occur before the application goes idle.
			Application.Idle -= HandleIdleAfterLayout;
			Application.Idle += HandleIdleAfterLayout;
		}

		private void HandleIdleAfterLayout(object sender, EventArgs e) {
			// The handler unsubscribes itself, so the refresh happens once per idle after a
			// layout.
			Application.Idle -= HandleIdleAfterLayout;
			Refresh();
		}

		public event EventHandler BarsLoaded;
		public DevComponents.DotNetBar.Bars Bars {
			get { return barManager == null ? null : barManager.Bars; }
		}

		public string[] VisibleToolbarList {
			get { return VisibleToolBars; }
		}

		protected string[] VisibleToolBars {
			get {
				Bar toolsBar = barManager.Bars["configToolBar"];
				ButtonItem toolsItem = toolsBar == null ? null : (ButtonItem)toolsBar.Items[0];

				if (toolsItem != null) {
					List<string> visible = new List<string>();

					foreach (ButtonItem toolbarItem in toolsItem.SubItems) {
						if (toolbarItem.Checked) {
							visible.Add((string)toolbarItem.Tag);
						}
					}

					return visible.ToArray();
				}

				return new string[0];
			}
			set {
				Bar toolsBar = barManager.Bars["configToolBar"];
				ButtonItem toolsItem = toolsBar == null ? null : (ButtonItem)toolsBar.Items[0];

				if (toolsItem != null) {
					// A null or empty list hides every checked toolbar; otherwise only toolbars
					// whose checked state differs from the list are toggled.
					if (value == null || value.Length == 0) {
						// Show nothing
						foreach (ButtonItem item in toolsItem.SubItems) {
							if (item.Checked) {
								ShowToolBar((string)item.Tag, false);
							}
						}
					} else {
						// Show based on input value
						foreach (ButtonItem item in toolsItem.SubItems) {
							bool isShown = (Array.IndexOf(value, (string)item.Tag) != -1);
							if (item.Checked ^ isShown) {
								ShowToolBar((string)item.Tag, isShown);
							}
						}
					}
				}
				// The stored list is updated even when the config toolbar is missing.
				VisibleRecognitionFrameToolBars = value;
			}
		}

		public System.Drawing.Color ThemeColor {
			get { return themeColor; }
			set {
				themeColor = value;
				Color tempColor = savedThemeColor;
				// An empty theme color falls back to the color saved when the bars were loaded.
				if (!value.IsEmpty) {
					tempColor = value;
				}
				if (barTopDockSite != null && barTopDockSite.Controls != null && barTopDockSite.Controls[0] != null) {
					if (!ThemeColor.IsEmpty) {
						barTopDockSite.Controls[0].BackColor = tempColor;
					}
				}
			}
		}

		public ButtonItem ToggleOverlayButton {
			get {
				if (toggleOverlayButton == null) {
					toggleOverlayButton = (ButtonItem)ToolBarAndMenuManager.Instance.GetBarItem("ToggleOverlay");
				}

				return toggleOverlayButton;
			}
		}

		internal bool ToggleLutChecked {
			get {
				ButtonItem lutToggle = tbamm.GetBarItem(Bars, "ToggleLUT") as ButtonItem;
				return lutToggle != null && lutToggle.Checked;
			}
			set {
				ButtonItem lutToggle = tbamm.SetItemCheckedState("ToggleLUT", value, false);
				if (lutToggle != null) {
					lutToggle.Tooltip = lutToggle.Checked ? "Turn off LUT" : "Turn on LUT";
				}
			}
		}

		Size GridUpDownsValue {
			get { return new Size((int)colFormatUpDown.Value, (int)rowFormatUpDown.Value); }
			set {
				if (value == GridUpDownsValue) {
					return;
				}

				BeginUpdate();
				try {
					// The handlers are detached while the values are set so this programmatic
					// change does not trigger HandleColRowBoxChanged. Values are clamped to at
					// least 1.
					colFormatUpDown.ValueChanged -= HandleColRowBoxChanged;
					rowFormatUpDown.ValueChanged -= HandleColRowBoxChanged;

					colFormatUpDown.Value = Math.Max(value.Width, 1);
					rowFormatUpDown.Value = Math.Max(value.Height, 1);

					colFormatUpDown.ValueChanged += HandleColRowBoxChanged;
					rowFormatUpDown.ValueChanged += HandleColRowBoxChanged;

					// The up-downs are enabled only for a layout larger than 1x1.
					colFormatUpDown.Enabled = rowFormatUpDown.Enabled = value.Width > 1 || value.Height > 1;
				} finally {
					EndUpdate(true);
				}
			}
		}

		protected virtual void InitVisibleToolBars() {
			if (VisibleRecognitionFrameToolBars != null && VisibleRecognitionFrameToolBars.Length > 0) {
				VisibleToolBars = VisibleRecognitionFrameToolBars;
			}
		}

		protected virtual void SaveVisibleToolBars() {
			VisibleRecognitionFrameToolBars = VisibleToolBars;
		}

		[Spec(92), Spec(120)]
		protected virtual void OnBarsLoaded() {
			if (ToolBarAndMenuManager.Instance == null) {
				return;
			}

			try {
				// updatingEvents stays true during bar loading so handlers can ignore the state
				// changes made here; finally always clears it.
				updatingEvents = true;

				InitZoomDropList();

				LoadToolBars(toolBarConfig);
				LoadMenuBars(toolBarConfig);
				if (barTopDockSite != null && barTopDockSite.Controls != null && barTopDockSite.Controls[0] != null) {
					if (!ThemeColor.IsEmpty) {
						savedThemeColor = barTopDockSite.Controls[0].BackColor;
					}
				}

				LeftStatusPanel = ToolBarAndMenuManager.Instance.GetBarItem(Bars, "leftStatusPanel") as LabelItem;
				MiddleStatusPanel = ToolBarAndMenuManager.Instance.GetBarItem(Bars, "middleStatusPanel") as LabelItem;
				FovTitleStatusPanel = ToolBarAndMenuManager.Instance.GetBarItem(Bars, "fovTitleStatusPanel") as LabelItem;
				RightStatusPanel = ToolBarAndMenuManager.Instance.GetBarItem(Bars, "rightStatusPanel") as LabelItem;
				TrackStatusPanel = ToolBarAndMenuManager.Instance.GetBarItem(Bars, "trackStatusPanel") as LabelItem;

				unitPerPixelMenu = ToolBarAndMenuManager.Instance.GetBarItem(Bars, "unitPerPixel") as ButtonItem;
				ButtonItem pxPerMenu =
					ToolBarAndMenuManager.Instance.GetBarItem(Bars, "defaultPerPixel") as ButtonItem;
				// pxPerMenu and muPerMenu are used without a null check, so the "defaultPerPixel"
				// and "muPerPixel" items must exist in the loaded bars.
				pxPerMenu.Checked = true;
				ButtonItem muPerMenu = ToolBarAndMenuManager.Instance.GetBarItem(Bars, "muPerPixel") as ButtonItem;
				muPerMenu.Text = DravoNia.Imaging.FourRes.Abbreviate(DistanceUnit.M) + "/pixel";
				pointerButton = ToolBarAndMenuManager.Instance.GetBarItem(Bars, "DefaultPointer") as ButtonItem;
				if (null != pointerButton) {
					pointerButton.Checked = true;
				}

				UpdateResolutionDisplay();
				UpdateDimensionsDisplay();
				UpdateToolBarItemsEnabledState();
				InitVolumeControls();

				if (Model == null) {
					Model = null;
				}

				ButtonItem toggleIconLUT = LUTButton;
				if (toggleIconLUT != null && eqControl != null) {
					toggleIconLUT.Checked = eqControl.PreviewEnabled;
				}
			} finally {
				updatingEvents = false;
			}
		}

		[Obsolete("UI Items now determine when they\'re shown.")]
		void UpdateVolumeToolbar() {
		}

		void InitVolumeControls() {
			UpdateVolumeToolbar();
			if (viewer != null) {
				// The handler is added on every call, so calling this more than once adds
				// duplicate subscriptions.
				viewer.ViewModeChanged += (s, e) => UpdateVolumeToolbar();
			}
		}

		private void HandleRenderModeMenuClick(object sender, EventArgs e) {
			KeyValuePair<string, string> renderMode = (KeyValuePair<string, string>)renderModeDropDown.SelectedItem;
			if ("Max Projection".Equals(renderMode.Value)) {
				viewer.VolumeRenderer.Mode = RenderMode.MaxProjection;
			}
			else if ("Alpha Blending".Equals(renderMode.Value)) {
				viewer.VolumeRenderer.Mode = RenderMode.AlphaBlend;
			}
			else if ("Mask Z Alpha".Equals(renderMode.Value)) {
				viewer.VolumeRenderer.Mode = RenderMode.MaskWithDepthAlpha;
			}
		}

		private void HandleZScaleMenuClick(object sender, EventArgs e) {
			BaseItem zScaleBarItem = zScaleDropDown;
			if (zScaleBarItem != null) {
				float selectedScale = 1;
				// An index outside 0 to 6, including -1 when nothing is selected, leaves the scale
				// at 1.
				switch (zScaleDropDown.SelectedIndex) {
					case 0:
						selectedScale = .25f;
						break;
					case 1:
						selectedScale = .5f;
						break;
					case 2:
						selectedScale = .75f;
						break;
					case 3:
						selectedScale = 1.0f;
						break;
					case 4:
						selectedScale = 2.0f;
						break;
					case 5:
						selectedScale = 5.0f;
						break;
					case 6:
						selectedScale = 10.0f;
						break;
				}

				viewer.VolumeRenderer.ZScale = selectedScale;
			}
		}
		private void HandleViewerSettingsButtonClick(object sender, EventArgs e) {
		}

		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "May-Exist-Do-Not-Dispose")]
		protected virtual void UpdateToolBarItems() {
			var toolBar = ToolBarViewModel;
			// Everything is hidden and disabled first, then only the default item IDs are turned
			// back on, so items outside those lists stay hidden.
			toolBar.SetVisible(false);
			toolBar.SetEnabled(false);

			Action<UIItemViewModel> defaultVizAction = delegate (UIItemViewModel item) {
				item.IsVisible = true;
				item.IsEnabled = true;
			};

			toolBar.OnAll(defaultVizAction, GetDefaultItemIDs());
		}

		/*Below are all the toolbar items from the base image display view that are shown in
		 particular workflow.  They are here so the WorkflowController is the central
		 location for workflow information.  Each one should be fully defined so they can be
		 reordered as desired.*/

		public static string[] GetExaminationToolBarItems()
		{
			List<string> examItems;
			if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant) {
				examItems = new List<string> {
				"DefaultPointer",
				"Magnifier",
				"ZoomTo",
				"Rois",
				"RELayersMasks",
				"RELayersChannels",
				"ToggleOverlay",
				"MaskEditTool",
				"LineProfiler",
				"ToggleMetadata",
				"ToggleScale",

				//Elements of legacy Mask/Object Editor that haven't been implemented in new MaskEdit UI.
				"OpenMaskDisplayOptions",
			};
			} else {
				examItems = new List<string> {
				"DefaultPointer",
				"Magnifier",
				"ZoomTo",
				"RELayersMasks",
				"RELayersChannels",
				"ToggleOverlay",
				"ShowLUTsWindow",
				"ToggleThreshold",
				"ThresholdToSegMask",
				"Rois",
				"CropImageXYSubMenu",
				"ImageAlignment",
				"ModifyFrames",
				"MipProjection",
				"LineProfiler",
				"MaskEditTool",
				"ToggleMetadata",
				"ToggleScale",

				//Elements of legacy Mask/Object Editor that haven't been implemented in MaskEdit UI
				"OpenMaskDisplayOptions",
			};
			}

			return examItems.ToArray();
		}

		static public string[] GetEnhancementToolBarItems() {
			List<string> enhanceItems;
			if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant) {
				enhanceItems = new List<string>() {
				"ToggleEnhancementTool",
			};
			} else {
				enhanceItems = new List<string>() {
				"ToggleEnhancement",
			};
			}
			return enhanceItems.ToArray();
		}

		public static string[] GetTrackingToolBarItems() {
			List<string> trackingItems = new List<string>() {
				"TrackEditor",
				"OpenTrackDisplayOptions"
			};

			return trackingItems.ToArray();
		}

		public static string[] GetAnalysisToolBarItems() {

			List<string> analysisItems = new List<string>() {
				"ToggleAllObjectBoundary",
			};
			// Gate, GateByRules and labeling are added for every configuration except CellQuant,
			// though CellQuant with Melteza branding also gets them.
			if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant || GlobalInfo.ProductBranding == ProductBranding.Melteza) {
				analysisItems.Add("Gate");
				analysisItems.Add("GateByRules");
				analysisItems.Add("ShowLabeling");
			}

			return analysisItems.ToArray();
		}

		static public IEnumerable<UIItemID> GetDefaultItemIDs() {
			var outList = new List<UIItemID>(GetExaminationItemIDs());
			outList.AddRange(GetAnalysisItemIDs());
			outList.AddRange(GetEnhancementItemIDs());
			outList.AddRange(GetConfocalItemIDs());
			outList.AddRange(GetTrackingItemIDs());
			outList.AddRange(GetMeasurementItemIDs());
			return outList;
		}

		static public IEnumerable<UIItemID> GetExaminationItemIDs() {
			var examItems = new List<UIItemID> {
				UIItemID.ExaminationToolBar,
				UIItemID.PointerTool,
				UIItemID.MagnifierTool,
				UIItemID.ZoomToTool,
				UIItemID.RoiTool,
				UIItemID.OverlayMasksOnly,
				UIItemID.OverlayChannelOnly,
				UIItemID.Overlay,
				UIItemID.MaskEditTool,
				UIItemID.SpineEditTool,
				UIItemID.LineProfilerTool,
				UIItemID.ToggleMetaData,
				UIItemID.ToggleScale,
				UIItemID.MaskDisplayOptions,
		   };


			// Outside CellQuant, RoiTool and CropImageZTButton end up in the list twice.
			if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant) {
				examItems.AddRange(new UIItemID[]{
				UIItemID.CropImageZTButton,
				UIItemID.MipButton,
				UIItemID.ModifyFramesButton,
				UIItemID.ImageAlignmentButton,
				UIItemID.RoiTool,
				UIItemID.SaveThresholdButton,
				UIItemID.ToggleThreshold,
				UIItemID.CropImageZTButton,
			});
			}

			examItems.AddRange(new UIItemID[]{
				UIItemID.BurnDownToPixels,
				UIItemID.NukeAllMeasurements,
			});

			return examItems;
		}

		static public IEnumerable<UIItemID> GetAnalysisItemIDs() {
			var analysisItems = new List<UIItemID>();

			analysisItems.AddRange(new UIItemID[]{
				UIItemID.AnalysisToolBar,
				UIItemID.ToggleObjects,
				UIItemID.ToggleSelectedObjects,
			});

			if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant || GlobalInfo.ProductBranding == ProductBranding.Melteza) {
				analysisItems.AddRange(new UIItemID[]{
					UIItemID.Gate,
					UIItemID.Labeling,
				});

				// GateByRules additionally requires a support license.
				if (Settings.IsSupportLicensed) {
					analysisItems.Add(UIItemID.GateByRules);
				}
			}

			return analysisItems;
		}

		static public IEnumerable<UIItemID> GetMeasurementItemIDs() {
			var measurementItems = new List<UIItemID>() {
				UIItemID.MeasurementToolBar,
				UIItemID.AnnotationsTool,
				UIItemID.QuickMeasure
			};

			// Measure needs both a configuration other than CellQuant and a support license.
			if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant && Settings.IsSupportLicensed) {
				measurementItems.Add(UIItemID.Measure);
			}

			return measurementItems;
		}
	}
}
