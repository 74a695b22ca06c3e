/*
 * Gives the gallery viewer its pointer readouts and status-bar messages, keeps the object explorer
 * and gallery thumbnails in the same order as the field list, and merges another FOV's frames into
 * the active one when it is dropped on the frame animation bar. HandleAnimBarDragOver stores the
 * hovered frame in animBarInsertion, and HandleAnimBarDragDrop reads it back, so the drop depends
 * on a prior drag-over. The static MergeFov checks that the two FOVs are compatible, settles their
 * time stamps (prompting unless suppressPrompts is set), and copies tags. It then calls MergeTs to
 * insert the frames and rebuilds the time-stamp array and every series measure by splicing the
 * source data in at insertT.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using Image = DravoNia.Imaging.Image;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using Action = System.Action;
using Timer = System.Windows.Forms.Timer;

namespace ValbeVio.MainGUI.Views.Imaging
{
	public partial class RecognitionFrame : Form, IView, IBarContainer, IViewerForm, IFrameSynced, IDataLinkListener
	{
		#region Methods

		#region Actions

		/// <summary>
		/// Maps the control point into FOV pixel space and builds two readout strings: info1 holds
		/// the physical coordinates (pixel position times base resolution) plus the current Z and
		/// T, and info2 holds the channel value, its mapped value and the top mask value. Early
		/// returns still pass through finally, so the readout is always rewritten, as a single
		/// space when nothing was found.
		/// </summary>
		protected void DisplayGalleryPixelValue(Point loc)
		{
			string info1 = "";
			string info2 = "";
			string test = "";

			try
			{
				Field fov = gallery.MousedFov;

				if (fov == null || fov.Channels.Count == 0)
					return;
		
				// The hovered FOV's name is published even when the pointer is outside its bounds;
				// it stays empty only when there is no FOV or it has no channels.
				test = string.Format("{0}", fov.Name);

				PointF mouseFovLoc = gallery.MapToFov(loc);
				int imageIdx = gallery.ActiveChannel;
				if (imageIdx >= fov.Channels.Count)
					return;
				// A negative active channel falls back to channel 0, so image always exists here;
				// the value -1 is treated below as the composite RGB readout instead of a single
				// channel.
				Image image = fov.Channels[imageIdx >= 0 ? imageIdx : 0];

				float spotValue;

				if (fov.GetBounds().Contains(mouseFovLoc))
				{
					double x = mouseFovLoc.X*fov.BaseRes.XRes;
					double y = mouseFovLoc.Y*fov.BaseRes.YRes;
					string unit = fov.BaseRes.AbbreviatedUnit(Axis.X);
					// When the extent, truncated to int, exceeds 999 in width or height, the
					// coordinate fields widen from 5 to 6 characters, so for example 1234.5 still
					// fits its column.
					string form = (int) fov.Extent.Width > 999 || (int) fov.Extent.Height > 999
								  ? "X:{0,6:0.0}{4}  Y:{1,6:0.0}{4}  Z:{2}  T:{3}"
								  : "X:{0,5:0.0}{4}  Y:{1,5:0.0}{4}  Z:{2}  T:{3}";
					
					info1 = string.Format(form, x, y, Z, T, unit);
					if (imageIdx == -1)
						info2 = "RGB: (" + StringUtil.FormatList(ImagingUtility.GetPixelChannels(fov, (int)mouseFovLoc.X, (int)mouseFovLoc.Y, Z, T)) + ")";
					else
					{
						// The integer read is always taken, because for floating-point images it
						// is still the input to the intensity map while the float value is only
						// displayed.
						int tmp = image.GetPixel((int)mouseFovLoc.X, (int)mouseFovLoc.Y, Z, T);
						if (image.IsFP)
						{
							spotValue = image.GetPixelFp((int)mouseFovLoc.X, (int)mouseFovLoc.Y, Z, T);
							info2 = string.Format("{0}: {1}", image.Name, spotValue);
						}
						else
						{
							info2 = string.Format("{0}: {1}", image.Name, tmp);
						}

						// The mapped value is shown in parentheses when the map changes it or the
						// image is floating point, e.g. raw 1000 mapped to 255 reads "Name: 1000
						// (255)".
						int mapResult = tmp;
						IntensityMap map = viewer.Model.GetMapping(fov, imageIdx, false);
						if (map != null && map.IsApplicableTo(image))
							mapResult = (int) map.Map(tmp);

						if (mapResult != tmp || image.IsFP)
							info2 += string.Format(" ({0})", mapResult);
					}

					// Append data from top mask image
					var maskPair = gallery.TopMask;
					if (maskPair != null)
					{
						var maskIm = maskPair.GetMask(fov);
						if (maskIm != null)
						{
							int maskPix = maskIm.GetPixel((int) mouseFovLoc.X, (int) mouseFovLoc.Y, Z, T);
							info2 += string.Format(" / {0}", maskPix);
						}
					}
				}
			}
			catch
			{
				// Any failure blanks both readouts instead of leaving partial text; finally still
				// publishes the blank result.
				info1 = "";
				info2 = "";
			}
			finally
			{
			    ViewerVM.LocationText = string.Format("{0} {1}" , info1 , info2);
                ViewerVM.HoveredImage = test;
			}
		}

		/// <summary>
		/// The main form's left and middle panels are always cleared, while this frame's own panels
		/// are cleared only when Displayed; any exception is swallowed.
		/// </summary>
		public void HandleGalleryMouseLeave(object sender, EventArgs e)
		{
			try
			{
				BaseItem item = MainForm.Instance.LeftStatusPanel;
				if (item != null)
					item.Text = "";
				item = MainForm.Instance.MiddleStatusPanel;
				if (item != null)
					item.Text = "";
				item = FovTitleStatusPanel;
				if (item != null && item.Displayed)
					item.Text = "";
				item = MiddleStatusPanel;
				if (item != null && item.Displayed)
					item.Text = "";
			}
			catch { }

		}

		/// <summary>
		/// Empty text, an empty colour or a non-positive interval turns flashing off and hides the
		/// panel. Otherwise the timer is created once, with its Tick handler attached only then,
		/// and restarted with the new colour and interval. RecalcSize follows each visibility
		/// change so the parent bar lays out again.
		/// </summary>
		public void FlashText(string text, Color textColor, int flashInterval)
		{
			// Make sure control has been initialized.
			if (RightStatusPanel == null)
			{
				return;
			}
			
			if(text == null || text.Length == 0 || textColor.IsEmpty || flashInterval <= 0)
			{
				if (flashTimer != null)
					flashTimer.Enabled = false;
				RightStatusPanel.BackColor = Color.Empty;
				RightStatusPanel.Text = "";
				RightStatusPanel.Visible = false;
				RightStatusPanel.Parent.RecalcSize();
				return;
			}

			if(flashTimer == null)
			{
				flashTimer = new Timer();
				flashTimer.Tick += flashTimer_Tick;
			}

			RightStatusPanel.TextAlignment = StringAlignment.Center;
			RightStatusPanel.Text = text;
			RightStatusPanel.Visible = true;
			RightStatusPanel.Parent.RecalcSize();

			// The timer's Tag carries the flash colour to flashTimer_Tick.
			flashTimer.Tag = textColor;
			flashTimer.Interval = flashInterval;
			flashTimer.Enabled = true;
		}

		private void flashTimer_Tick(object sender, EventArgs e)
		{
			// Each tick toggles the background between Color.Empty and the tagged colour, so the
			// panel blinks at the given interval.
			if(RightStatusPanel.BackColor == Color.Empty)
				RightStatusPanel.BackColor = flashTimer != null ? (Color)flashTimer.Tag : Color.Red;
			else
				RightStatusPanel.BackColor = Color.Empty;
		}

		protected virtual void InitFovListBox()
		{
		}

		protected virtual void HandleFovListBoxSelectedIndexChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// FList.Sort reorders the fields, and the explorer and gallery are then brought into line
		/// inside one BeginUpdate/EndUpdate bracket.
		/// </summary>
		public void ReorderList(bool ascending, params ModelComparison[] order)
		{
			BeginUpdate();

			int[] map = FList.Sort(ascending, order);
			UpdateExplorerAndGalleryOrder(FList, map);

			EndUpdate();
		}

		/// <summary>
		/// Resyncs the explorer and gallery to FList's current order without sorting it.
		/// </summary>
		public void RefreshListOrder()
		{
			BeginUpdate();

			UpdateExplorerAndGalleryOrder(FList, null);

			EndUpdate();
		}

		/// <summary>
		/// When equalisation is on and the PopupLut setting is set, the LUT corner control is
		/// brought forward automatically.
		/// </summary>
		private void UpdateLutEnabled()
		{
			ToggleLutChecked = viewer.Model.EqEnabled;

			if (viewer.Model.EqEnabled && Settings.PopupLut && VisibleCornerControl != CornerControl.LUT)
				VisibleCornerControl = CornerControl.LUT;
		}

		public void UpdateLUTChartTitles()
		{
			// The chart titles are refreshed only when the LUT control is one of the default
			// corner controls.
			if (defaultCornerControls.Contains(CornerControl.LUT))
				eqControl.UpdateChartTitles();
		}

		/// <summary>
		/// Raises the updating flag for the duration and then restores the previous value rather
		/// than false, so an outer update in progress stays flagged. The object manager and the
		/// explorer tree are updated before the gallery is reordered.
		/// </summary>
		private void UpdateExplorerAndGalleryOrder(FieldList listModel, int[] map)
		{
			bool origUpdating = updating;
			updating = true;
			ObjectManager.Instance.Update(listModel);

			MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.Update(listModel);

			// Sometimes the gallery won't update when HOL is open:
			bool mapError = false;

			// Map the map to gallery indices, so that thumbnails keep their proper captions.
			mapError = mapify(map, listModel, out map);

			// When a field is missing from the gallery or the counts differ, the gallery is
			// rebuilt from the list and the map is computed again before reordering.
			if (mapError || gallery.Items.Count != map.Length)
			{
				gallery.ReInit(listModel);
				mapError = mapify(map, listModel, out map);
			}

			gallery.Reorder(map);
			updating = origUpdating;
		}

		/// <summary>
		/// For each field in list order, map[i] holds that field's current gallery position, or -1
		/// when it is absent, and the method returns true if any -1 occurred. Example: gallery
		/// [A,B,C] and list [C,A,B] give [2,0,1].
		/// </summary>
		private bool mapify(int[] map, FieldList listModel, out int[] completeMap)
		{
			bool mapError = false;
			map = new int[listModel.Fields.Count];
			for (int i = 0; i < map.Length; i++)
			{
				map[i] = gallery.Items.IndexOf(listModel.Fields[i]);
			    if (map[i] == -1)
			    {
					// Don't know why this happens sometimes...
					mapError = true;
			    }
			}

			completeMap = map;
			return mapError;
		}

		protected virtual void HandleLastClickedTabItemChanged(object sender, EventArgs e)
		{
			UpdateTitle();

			UpdateDimensionsDisplay();
		}

		private void HandleAnimBarDragLeave(object sender, EventArgs e)
		{
			MiddleStatusText = "";
		}

		private void HandleAnimBarDragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Drops are accepted only on the animation bar showing the Frame dimension, and only
			// for file drops or "SVCell Objects" data.
			var animBar = sender as TalridorAnimationBar;
			if (animBar == null || animBar.Dimension != FrameDims.Frame)
			{
				e.Effect = System.Windows.Forms.DragDropEffects.None;
				return;
			}

			if (!e.Data.GetDataPresent(DataFormats.FileDrop) && !e.Data.GetDataPresent("SVCell Objects"))
			{
				e.Effect = System.Windows.Forms.DragDropEffects.None;
				return;
			}

			// Find which frame we're hovering over.
			animBarInsertion = Math.Max(0, animBar.GetMouseFramePos());

			if (Double.IsNaN(animBarInsertion))
			{
				MiddleStatusText = "";
				e.Effect = System.Windows.Forms.DragDropEffects.None;
				return;
			}

			e.Effect = System.Windows.Forms.DragDropEffects.Copy;

			// Display the text describing what we'll do when we drop.
			if (animBarInsertion < animBar.FrameCount - 0.5)
				MiddleStatusText = string.Format("Insert series at frame {0}...", (int)Math.Round(animBarInsertion));
			else
				MiddleStatusText = "Append series...";
		}

		private void HandleAnimBarDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			MiddleStatusText = "";

			// The destination is always the active FOV. The source is either the first file
			// dropped, loaded only for this merge and removed again in finally, or the first
			// non-null dragged object. For a field list, its first field is used.
			TalridorAnimationBar animBar = sender as TalridorAnimationBar;
			if (animBar == null || animBar.Dimension != FrameDims.Frame) return;

			Field dst = ActiveFov;
			if (dst == null)
			{
				Msg.Error("Unable to resolve destination FOV.");
				return;
			}

			// Resolve the object to merge from.
			IModel model = null;
			Field src = null;
			bool isTransient = false;
			try
			{
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					// Registration notifications are bracketed around the load; isTransient is set
					// only after the empty-array check, so an empty drop removes nothing.
					ObjectManager.Instance.BeginObjectsRegistered();
					string[] array = e.Data.GetData(DataFormats.FileDrop) as string[];
					if (ArrayUtil.IsNullOrEmpty(array)) return;

					isTransient = true;
					model = ObjectManager.Instance.Load(array[0]);
					ObjectManager.Instance.EndObjectsRegistered(false);
				}
				else if (e.Data.GetDataPresent("SVCell Objects"))
				{
					model = ArrayUtil.FirstNotNull(e.Data.GetData("SVCell Objects") as IModel[]);
				}

				src = model as Field;
				if (src == null && model is FieldList)
					src = ((FieldList) model).Fields[0];

				if (src == null)
				{
					Msg.Error("Unable to merge.\n\nThe object must contain a valid FOV.");
					return;
				}

				// Confirmation is asked only when this frame's list or the dropped list holds more
				// than one FOV.
				if (FList.Fields.Count > 1 || model is FieldList && ((FieldList) model).Fields.Count > 1)
				{
					if (MainForm.ShowMessageBox(
							String.Format("Merge these FOVs?\n\n{0}\n\n{1}", src.Name, dst.Name),
							"Insert",
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Asterisk,
							MessageBoxDefaultButton.Button1) == DialogResult.No) return;
				}

				//Merge operation:

				if (Double.IsNaN(animBarInsertion)) return;
				// The insertion index is derived from animBarInsertion as in
				// HandleAnimBarDragOver, and appending passes FrameCount as insertT.
				if (animBarInsertion < animBar.FrameCount - 0.5)
					MergeFov(src, (int) Math.Round(animBarInsertion), new DummyJobController());
				else
					MergeFov(src, animBar.FrameCount, new DummyJobController());
			}
			finally
			{
				if (isTransient)
					ObjectManager.Instance.Remove(model);
			}
		}

        /// <summary>
        /// Runs the static merge into the active FOV as one nested job step, then publishes the
        /// change and rebuilds the view and its charts.
        /// </summary>
        public void MergeFov(Field other, int insertT, IJobController controller)
        {
            using (controller.StartNestedJob(1))
            {
                MergeFov(ActiveFov, other, insertT, controller);
                ObjectManager.Instance.Update(ActiveFov);
                Init();
                InitCharts();
            }
        }

        /// <summary>
        /// The order matters: validate, match the channel and mask lists, snapshot the series and
        /// time stamps at their pre-merge sizes, settle the time stamps, copy tags, call MergeTs,
        /// then write the spliced time stamps and series back. suppressPrompts hides the error
        /// messages and answers the first time-stamp question with Yes.
        /// </summary>
        public static void MergeFov(Field dst, Field src, int insertT, IJobController controller, bool suppressPrompts = false)
		{
			int dstID = DataManager.Instance.GetSampleID(dst);
			// dstRange is taken before the merge so the old series can be resampled to the old Z-T
			// layout.
			ZTRange dstRange = ZTRange.GetRange(dst);
			DataManager.Instance.GetSeriesMeasures(dstID);
			int origDstDepth = dst.BaseDepth;

			// There are validation rules for these already performed in handlers.
			if (src == dst)
			{
				if (!suppressPrompts) MainForm.Error("Cannot merge an FOV with itself.");
				return;
			}
			if (dst.BaseGrid != src.BaseGrid)
			{
				if (!suppressPrompts) MainForm.Error("Cannot merge {0} because FOV's have incompatible width and height.", src.Name);
				return;
			}
			if (dst.BaseDepth != src.BaseDepth)
			{
				if (!suppressPrompts) MainForm.Error("Cannot merge {0} because FOV's have incompatible Z extent.", src.Name);
				return;
			}

			// Check that the channel and mask lists match, so that the merge works.
			if (src.Channels.Count != dst.Channels.Count ||
				src.Masks.Count != dst.Masks.Count)
			{
				// When channel or mask counts differ, the source is reconfigured to match the
				// destination before anything else is read.
				ImagingUtility.ConfigureFieldToMatch(src, dst);
			}

			// Series are flat Z-by-T arrays, so the source starts insertT frames times the depth
			// into them; depth 5 and insertT 3 give offset 15.
			int copyTo = insertT*origDstDepth;
			int srcID = DataManager.Instance.AcquireSampleID(src);
			string[] dstMeasures = DataManager.Instance.GetSeriesMeasures(new int[] {srcID, dstID}, false);
			int origDstSpan = dst.BaseSpan;
			int origSrcSpan = src.BaseSpan;
			ZTRange srcRange = ZTRange.GetRange(src);
			// The NaN-filled arrays are passed as defaults to GetSeries. When GetSeries hands back
			// that same array, the reference check below skips resampling it.
			double[] dstNull = Array.ConvertAll(new double[dstRange.Count], _ => Double.NaN);
			double[] srcNull = Array.ConvertAll(new double[srcRange.Count], _ => Double.NaN);
			double[][] dstData = new double[dstMeasures.Length][];
			double[][] srcData = new double[dstMeasures.Length][];
			for (int i = 0; i < dstMeasures.Length; i++)
			{
				ZTRange range;
				dstData[i] = DataManager.Instance.GetSeries(dstMeasures[i], dstID, out range, dstNull);
				if (dstData[i] != dstNull)
					dstData[i] = ZTRange.Resample(dstData[i], range, dstRange);
				srcData[i] = DataManager.Instance.GetSeries(dstMeasures[i], srcID, out range, srcNull);
				if (srcData[i] != srcNull)
					srcData[i] = ZTRange.Resample(srcData[i], range, srcRange);
			}

			double[] timeStamps = DataManager.Instance.GetTimeStamps(dst, null);
			double[] srcTimeStamps = DataManager.Instance.GetTimeStamps(src, null);
			
			// beforeOverlap shifts every source stamp later, and afterOverlap shifts the
			// destination stamps from insertT onward later.
			double beforeOverlap = 0;
			double afterOverlap = 0;

			// Value for inventing time stamps...
			if (!ArrayUtil.IsNullOrEmpty(timeStamps))
			{
				// Invent src timestamps if there aren't any.
				if (ArrayUtil.IsNullOrEmpty(srcTimeStamps))
				{
					// If the front and back of the timestamps are the same, we can just have all the same timestamps.
					if (timeStamps[0] == timeStamps[timeStamps.Length - 1])
					{
						srcTimeStamps = new double[origSrcSpan];
						for (int i = 0; i < origSrcSpan; i++)
							srcTimeStamps[i] = timeStamps[0];
					}
					else
					{
						DialogResult choice = suppressPrompts ? DialogResult.Yes : MainForm.ShowMessageBox(
								String.Format("Invent time stamps for {0} to fit with {1}'s?", src.Name, dst.Name),
								"Insert",
								MessageBoxButtons.YesNoCancel,
								MessageBoxIcon.Question,
								MessageBoxDefaultButton.Button1);
						if (choice == DialogResult.Cancel) return;
						// Answering No offers to drop the destination's stamps instead. OK clears
						// both arrays so that no time stamps are written after the merge.
						if (choice == DialogResult.No)
						{
							choice = MainForm.ShowMessageBox(
									String.Format("Remove {0}'s time stamps?", dst.Name),
									"Insert",
									MessageBoxButtons.OKCancel,
									MessageBoxIcon.Question,
									MessageBoxDefaultButton.Button1);
							if (choice == DialogResult.Cancel) return;
							if (choice == DialogResult.OK)
							{
								DataManager.Instance.RemoveTimeStamps(dstID);
								timeStamps = null;
								srcTimeStamps = null;
							}
						}
						if (timeStamps != null)
						{
							srcTimeStamps = new double[origSrcSpan];

							double suggestedTimeStep;
							double currentTime;

							// Invented stamps continue the destination's spacing. With stamps
							// [10,20,30], a suggested step of 10 and a 2-frame source, insertT 0
							// gives [-10,0], appending gives [40,50], and insertT 1 gives [20,30]
							// with afterOverlap 20, which moves 20 and 30 to 40 and 50.
							if (insertT == 0)
							{
								suggestedTimeStep = DataManager.SuggestTimeStep(timeStamps);
								currentTime = timeStamps[0] - origSrcSpan*suggestedTimeStep;
							}
							else if (insertT == origDstSpan)
							{
								suggestedTimeStep = DataManager.SuggestTimeStep(timeStamps);
								currentTime = timeStamps[timeStamps.Length - 1] + suggestedTimeStep;
							}
							else
							{
								suggestedTimeStep = DataManager.SuggestTimeStep(timeStamps);
								currentTime = timeStamps[insertT - 1] + suggestedTimeStep;
								afterOverlap = (currentTime + origSrcSpan*suggestedTimeStep) - timeStamps[insertT];
							}

							for (int i = 0; i < origSrcSpan; i++)
							{
								srcTimeStamps[i] = currentTime;
								currentTime += suggestedTimeStep;
							}
						}
					}
				}
					// Check if merging would disturb existing timestamps; fix if necessary.
				else if (timeStamps[0] != timeStamps[timeStamps.Length - 1] ||
						 srcTimeStamps[0] != srcTimeStamps[srcTimeStamps.Length - 1] ||
						 srcTimeStamps[0] != timeStamps[0])
				{
					double tstep = double.NaN;
					// If the source starts at or before the frame preceding the insertion point,
					// it is pushed to one step after it. With destination [0,10,20], insertT 2,
					// source [5,15] and step 10, beforeOverlap is 15 and the source becomes
					// [20,30]. The destination frame 20 then gets afterOverlap 20 and becomes 40.
					if (insertT > 0 && srcTimeStamps[0] <= timeStamps[insertT - 1])
					{
						tstep = DataManager.SuggestTimeStep(timeStamps, srcTimeStamps);
						beforeOverlap = timeStamps[insertT - 1] - srcTimeStamps[0] + tstep;
					}

					double currentTime = srcTimeStamps[srcTimeStamps.Length - 1] + beforeOverlap;

					if (insertT < timeStamps.Length && timeStamps[insertT] <= currentTime)
					{
						if (Double.IsNaN(tstep))
							tstep = DataManager.SuggestTimeStep(timeStamps, srcTimeStamps);
						afterOverlap = currentTime - timeStamps[insertT] + tstep;
					}

					if (afterOverlap > 0 || beforeOverlap > 0)
					{
						DialogResult choice = suppressPrompts ? DialogResult.Yes : MainForm.ShowMessageBox(
								String.Format("Time stamps of {0} and {1} overlap.\n\nRewrite them to make them fit?", src.Name, dst.Name),
								"Insert",
								MessageBoxButtons.YesNoCancel,
								MessageBoxIcon.Question,
								MessageBoxDefaultButton.Button1);
						if (choice == DialogResult.Cancel) return;
						if (choice == DialogResult.No)
						{
							choice = MainForm.ShowMessageBox(
									String.Format("Remove {0}'s time stamps?", dst.Name),
									"Insert",
									MessageBoxButtons.OKCancel,
									MessageBoxIcon.Question,
									MessageBoxDefaultButton.Button1);
							if (choice == DialogResult.Cancel) return;
							if (choice == DialogResult.OK)
							{
								DataManager.Instance.RemoveTimeStamps(dstID);
								timeStamps = null;
								srcTimeStamps = null;
							}
						}
					}
				}
			}

			//Unit metadata
			try
			{
				//Merges TAGS

				foreach (object origkey in src.Tags.Keys)
				{
					// Keys and values that implement ICloneable are cloned, and keys already
					// present on the destination keep their value. A failure here stops before any
					// frames change.
					object key = origkey is ICloneable ? ((ICloneable) origkey).Clone() : origkey;
					object value = src.Tags[origkey] is ICloneable ? ((ICloneable) src.Tags[origkey]).Clone() : src.Tags[origkey];

					if (!dst.Tags.Contains(key))
					{
						dst.Tags[key] = value;
					}
				}

			}
			catch (Exception ex)
			{
				Msg.Debug(ex);
				MainForm.Error("Error trying to merge {0}.", src.Name);
				return;
			}
			// The outer job has two steps: inserting the frames, then rewriting the time stamps
			// and measures.
			IJob job = controller.StartNestedJob(2, src.Name);
			using (job)
			{
				using (IJob subJob = controller.StartNestedJob(1, "Merging FOVs..."))
					try
					{
						dst.MergeTs(src, insertT, controller);
					}
					catch (Exception ex)
					{
						Msg.Debug(ex);
						MainForm.Error("Error trying to merge {0}.", src.Name);
						return;
					}

				job.Advance();
				job.AbortThrow();

				// origNoTimeStamps keeps the destination's pre-merge frame count, while
				// origDstSpan becomes the combined count that MergeTs must have produced.
				int origNoTimeStamps = origDstSpan;
				origDstSpan += src.BaseSpan;

				if (dst.BaseSpan != origDstSpan)
				{
					MainForm.Error("FOV span after merging does not match combined span.");
					return;
				}

				try
				{
					if (!ArrayUtil.IsNullOrEmpty(timeStamps))
					{
						// The new stamps are the destination stamps before insertT, then the
						// source stamps shifted by beforeOverlap, then the remaining destination
						// stamps shifted by afterOverlap. BlockCopy counts bytes, hence the
						// sizeof(double) factors.
						double[] newTimeStamps = new double[origDstSpan];

						Buffer.BlockCopy(timeStamps, 0, newTimeStamps, 0, insertT*sizeof (double));

						if (beforeOverlap > 0)
						{
							for (int i = 0; i < srcTimeStamps.Length; i++)
								newTimeStamps[insertT + i] = srcTimeStamps[i] + beforeOverlap;
						}
						else
							Buffer.BlockCopy(srcTimeStamps, 0, newTimeStamps, insertT*sizeof (double),
											 srcTimeStamps.Length*sizeof (double));

						if (afterOverlap > 0)
						{
							for (int i = insertT; i < timeStamps.Length; i++)
								newTimeStamps[srcTimeStamps.Length + i] = timeStamps[i] + afterOverlap;
						}
						else
							Buffer.BlockCopy(timeStamps, insertT*sizeof (double), newTimeStamps,
											 (insertT + srcTimeStamps.Length)*sizeof (double),
											 (origNoTimeStamps - insertT)*sizeof (double));

						DataManager.Instance.AddTimeStamps(dstID, newTimeStamps);
					}

					using (IJob innerdJob = controller.StartNestedJob(dstMeasures.Length, "Merging time measurements"))
					{
						dstRange = ZTRange.GetRange(dst);
						for (int i = 0; i < dstMeasures.Length; i++)
						{
							string meas = dstMeasures[i];

							if (meas == null) continue;

							// Each measure is spliced the same way in flat Z-T form. With depth 2,
							// destination span 3, source span 1 and insertT 1, copyTo is 2:
							// elements 0-1 come from the destination, 2-3 from the source, and 4-7
							// from the destination's elements 2-5.
							double[] newData = new double[origDstSpan * origDstDepth];
							Buffer.BlockCopy(dstData[i], 0, newData, 0, copyTo*sizeof (double));
							Buffer.BlockCopy(srcData[i], 0, newData, copyTo*sizeof (double),
											 srcData[i].Length*sizeof (double));
							Buffer.BlockCopy(dstData[i], copyTo*sizeof (double), newData,
											 (copyTo + srcData[i].Length)*sizeof (double),
											 (origNoTimeStamps*origDstDepth - copyTo)*sizeof (double));

							// The range is read again after MergeTs so the series is stored with
							// the merged layout.
							DataManager.Instance.AddSeries(meas, dstID, dstRange, newData, true);

							innerdJob.Advance();
							innerdJob.AbortThrow();
						}
					}
					job.Advance();
					job.AbortThrow();
					ObjectManager.Instance.Update(dst);
				}
				catch (Exception ex)
				{
					Msg.Debug(ex);
					MainForm.Error("Error trying to merge {0}.", src.Name);
					return;
				}
			}
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Re-invokes itself on the UI thread when called from elsewhere, and returns early if
		/// there is no active FOV or list, or if an update is already in progress. The rdc groups
		/// come from the explorer's selected fields and subsets, falling back to the active FOV.
		/// updating is cleared before plots and charts are built, and its old value is restored in
		/// finally.
		/// </summary>
		public virtual void InitDataControls()
		{
			if (InvokeRequired)
			{
				Invoke((Action) InitDataControls);
				return;
			}
			if (ActiveFov == null) return;
			if (FList == null) return;
			if (updating) return;

			BeginUpdate();
			bool origUpdating = updating;
			updating = true;
			try
			{
				rdc.Populate(FList.Fields);
				object[] selected = ArrayUtil.Extend<object>(
					MainForm.Instance.SVCellObjectExplorer.GetSelected<Field>().ToArray(),
					MainForm.Instance.SVCellObjectExplorer.GetSelected<Subset>().ToArray()
					);
				rdc.SelectedGroups = selected.Length > 0 ? selected : new object[] {ActiveFov};
				updating = false;

				InitPlots();
				InitCharts();
				UpdateCharts();
				// Only the CellQuant product configuration docks and hooks the rdc through
				// InitRdc.
				if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant) InitRdc();

				if (DataLinker.Instance != null)
					DataLinker.Instance.AddListener(this, typeof (Feature));

				viewer.ViewModeChanged += rdc.HandleViewModeChanged;

				RecordOriginalAxes(ActiveChartControl);				//Setting of default chart axes for first Field after extracting data
			}
			finally
			{
				updating = origUpdating;
				EndUpdate();
			}
		}

		/// <summary>
		/// The handler is removed before it is added, so repeated calls leave a single
		/// subscription. The control is also registered with the data linker and the guide's sync
		/// list.
		/// </summary>
		private void InitRdc()
		{
			rdc.Dock = DockStyle.Fill;
			dataTabControlPanel.Controls.Add(rdc);

			rdc.GroupSelectionChanged -= HandleDataGroupSelectionChanged;
			rdc.GroupSelectionChanged += HandleDataGroupSelectionChanged;

			if (DataLinker.Instance != null)
				DataLinker.Instance.AddListenerBroadcaster(rdc, typeof (Feature));

			guide.Add(rdc, SyncPriority.Normal);
		}

		/// <summary>
		/// Undoes the handler subscription and the data-linker registration made in InitRdc.
		/// </summary>
		private void UnhookRDC()
		{
			rdc.GroupSelectionChanged -= HandleDataGroupSelectionChanged;
			if (DataLinker.Instance != null)
				DataLinker.Instance.Remove(rdc);
		}
		#endregion //Overrides

		#endregion

	}
}
