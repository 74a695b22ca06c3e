namespace ValbeVio.SVTracking.SoftTracking
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Diagnostics;
	using System.Text;
	using ValbeVio.SVTracking;
	using ValbeVio.SVTracking.Recipes;
	using ValbeVio.SVTracking.TrackEditing;
	using ValbeVio.MainGUI;
	using ValbeVio.MainGUI.Modules;
	using ValbeVio.MainGUI.Views.Imaging;
	using ValbeVio.MainGUI.Views.Workspace;
	using static ValbeVio.MainGUI.Views.MainMenu;
	using ValbeVio.MainGUI.Windows;
	using ValbeVio.MainGUI.DotNetBar;
	using ValbeVio.MainGUI.Controls;
	using ValbeVio.SVMeasurement.Recipes;
	using DravoNia.Utility;
	using DravoNia.Utility.RefCounting;
	using DravoNia.Modeling;
	using DravoNia.Modeling.Recipes;
	using DravoNia.Modeling.Documentation;
	using DravoNia.Imaging;
	using DravoNia.Imaging.PluginSupport;
	using FENDEVO;
	using DevComponents.DotNetBar;
	using AlgInterface_m;
	using SoftTracking_m;
	using ObjectTracking_m;
	using System.Transactions;
	using Wintellect.PowerCollections;
	using Image = DravoNia.Imaging.Image;


	/// <summary>
	/// This class provides the wrapper of the core tracking calls which are
	/// defined in the "SoftTracking_m.i" file as managed code.
	/// </summary>
	public class SoftTracking : SVModule
	{
		/// <summary>
		/// Shared logger for the module; its TraceOn flag decides whether learned parameters are
		/// printed after teaching, and it receives one progress line per row while a track CSV is
		/// loaded.
		/// </summary>
		internal static LogMessenger Msg = new LogMessenger("SoftTracking");

		public override string TreeViewIconsName
		{
			get { return "Brown"; }
		}

		/// <summary>
		/// Holds the activated MDI child only while it is a RecognitionFrame with an active FOV,
		/// and null otherwise; Instance_MdiChildActivate keeps it current on every activation.
		/// </summary>
		protected RecognitionFrame activeFrame;


		/// <summary>
		/// Hooks MDI activation and learn-mode changes for the lifetime of the module; leaving
		/// learn mode is what triggers soft-tracking teaching in CoreModule_LearnModeChanged.
		/// </summary>
		public SoftTracking()
		{
			MainForm.Instance.MdiChildActivate += new EventHandler(Instance_MdiChildActivate);

			CoreModule.LearnModeChanged += new EventHandler(CoreModule_LearnModeChanged);

			// Non-viewer configurations route the main menu's track saving to
			// SaveTrackLocationsToCSV; the viewer configuration instead handles the reference-mask
			// toggle items built by buildRefMaskMenu.
			if (GlobalInfo.ProductConfiguration != ProductConfig.Viewer)
			{
				MainForm.Instance.MainMenu.SaveTracks = new SaveTrackMeasurements(SaveTrackLocationsToCSV);
			}
			else
			{
				ToolBarAndMenuManager.Instance.ToggleItemClicked += new EventHandler(Instance_ToggleItemClicked);
			}
		}

		void Instance_MdiChildActivate(object sender, EventArgs e)
		{
			// Cleared first so that activating a non-recognition child, or a frame without an
			// active FOV, leaves null rather than the previously active frame.
			if (activeFrame != null)
			{
				activeFrame = null;
			}

			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			if (frame == null || frame.ActiveFov == null )
			{
				return;
			}

			activeFrame = frame;
		}

		#region Recipe Application

		/// <summary>
		/// Entry point for a soft-tracking sub-recipe. It chooses the per-frame path when the
		/// owning TrackingRecipe carries a non-null "User-specified Range" tag and the whole-range
		/// path otherwise. Every exception from either path is logged here and turned into a false
		/// result.
		/// </summary>
		[Spec(1585)]
		[Spec(1586)]
		public static bool ApplyRecipe(Field[] fields, int channelIndex, int maskIndex,
			ITrackingSubRecipe recipe, ZTRange recipeTRange, IJobController controller)
		{
			MainForm.Debug("ApplyRecipe called with {0}", recipe.ToString());

			if (recipe is SoftTrackingSubRecipe)
			{
				MainForm.Debug("Calling SoftTrackingSubRecipe {0}", recipe.ToString());
				// Only logs a non-consecutive range at this point; the whole-range path and the
				// per-frame path each reject an interval other than 1 by throwing, which the catch
				// below turns into false.
				if (recipeTRange != null && recipeTRange.T.Interval != 1)
				{
					MainForm.Error("Soft-tracking can only apply on consecutive frames.");
				}

				//
				// check the parent recipe which should be a TrackingChannelSubRecipe
				//
				try
				{
					//
					// check the grandparent recipe which should be a TrackingChannelRecipe
					//
                    if (recipe.ParentRecipe != null)
                    { 
						TrackingChannelSubRecipe chanSubRecip = recipe.ParentRecipe as TrackingChannelSubRecipe;

						if (chanSubRecip.ParentRecipe != null)
						{
							TrackingChannelRecipe chanRecip = chanSubRecip.ParentRecipe;

							if (chanRecip.ParentRecipe != null)
							{
								TrackingRecipe trackingRecipe = chanRecip.ParentRecipe;
								// The per-frame path is chosen by walking sub-recipe, channel
								// sub-recipe, channel recipe and tracking recipe, and finding a
								// non-null "User-specified Range" tag on the last one.
								bool reprocessing = false;
								if (trackingRecipe.Tags.Contains("User-specified Range")
									&& trackingRecipe.Tags["User-specified Range"] != null)
								{
									reprocessing = true;
								}

								if (reprocessing)
								{
									// A tag value that is not a ZTRange leaves userSpecifiedRange
									// null, and ApplyRecipeIncremental then falls back to the
									// field's full span 0..BaseSpan-1.
									ZTRange userSpecifiedRange = null;
									if (trackingRecipe.Tags.Contains("User-specified Range")
										&& trackingRecipe.Tags["User-specified Range"] != null)
									{
										userSpecifiedRange = trackingRecipe.Tags["User-specified Range"] as ZTRange;
									}
									// recipeTRange must be non-null on this path; its T.Min is the
									// single frame handled by this call. With a tag range of
									// 0..99, a T.Min of 0 starts a new run, 1 to 98 continue it,
									// and 99 finishes it.
									int frame = recipeTRange.T.Min;
									return ApplyRecipeIncremental(fields, recipe as SoftTrackingSubRecipe, userSpecifiedRange, frame, controller);
								}
							}
						}
					}

					// Without the range tag, the whole requested T range is tracked in one call.
					return ApplyRecipeNonIncremental(fields, channelIndex, maskIndex, recipe as SoftTrackingSubRecipe, recipeTRange, controller);
				}
				catch (Exception ex)
				{
					// The message carries only ex.Message, and the method falls through to return
					// false, so callers see a failure as a false result rather than an exception.
					MainForm.Error(new StringBuilder("Failed to apply soft-tracking recipe. ").
						AppendFormat("\nReason: {0}", ex.Message).ToString());

				}
			}
			else
			{
				// Any sub-recipe type other than SoftTrackingSubRecipe, including null, ends here
				// with false.
				MainForm.Error("Empty or unsupported tracking sub recipe.");
			}
			return false;
		}

		/// <summary>
		/// Tracks every field over tStart..tStop in one pass. It checks the range, gathers the
		/// input images by channel slot, optionally clears earlier tracks, seeds track points from
		/// the mask at tStart and hands everything to PerformSoftTracking. The first failing field
		/// throws, so later fields in the array are not processed.
		/// </summary>
		protected static bool ApplyRecipeNonIncremental(Field[] fields, int channelIdx, int maskIdx, 
			SoftTrackingSubRecipe recipe, ZTRange recipeTRange, IJobController controller)
		{
			if (fields == null || recipe == null)
			{
				throw new ArgumentNullException(fields == null ? "fields" : "thresholdParams");
			}

			// Results go to the channel 0 / mask -1 trajectory slot, the same pair that the
			// per-frame path and the CSV import write to.
			int channelIndex = 0, maskIndex = -1;
			foreach (Field fov in fields)
			{

				//
				// get frame ranges
				//
				int zStart = 0;

				// get time ranges
				int tStart, tStop;
				// Without an explicit T range, each field is tracked over its whole span
				// 0..BaseSpan-1.
				tStart = (recipeTRange != null && recipeTRange.T != null) ? recipeTRange.T.Min : 0;
				tStop = (recipeTRange != null && recipeTRange.T != null) ? recipeTRange.T.Max : fov.BaseSpan - 1;

				/*
				 * Interval
				 */
				int interval = 0;
				// The interval defaults to 1; any other value is rejected just below because the
				// tracker steps through consecutive frames only.
				interval = (recipeTRange != null && recipeTRange.T != null) ? recipeTRange.T.Interval : 1;

				if (interval != 1)
				{
					// Since soft tracking only applies to consecutive frames, we did not try
					// to support to apply to non-consecutive frames.
					throw new ApplicationException("Could only apply soft-tracking recipe on consecutive frames.");
				}

				// An over-long stop is clamped to the field's last frame. For example, a request
				// of 0..60 on a 50-frame field becomes 0..49.
				if (tStop >= fov.BaseSpan)
				{
					tStop = fov.BaseSpan - 1;
				}

				// The length check runs after clamping, so a request that reaches past the span is
				// judged by the frames that actually exist.
				if (new Range(tStart, tStop, interval, true).Count < SVTracking.MIN_NUM_TRACK_FRAMES)
				{
					throw new ApplicationException(
						String.Format("This selected procedure requires at least {0} frames.",
						SVTracking.MIN_NUM_TRACK_FRAMES));
				}

				//
				// get input images
				//

				// get confidence image

				Image confidenceImage = null;
				// recipe.ChannelIndexes is positional. Here slot 0 is read as the confidence
				// image, 4 as the original image, 2 as motion energy and 5 as event detection.
				// Confidence and original are required; the other two are read only when their
				// ChannelEnabled flag is set.
				int confChanIdx = recipe.ChannelIndexes[0];
				if (confChanIdx < 0)
				{
					throw new ApplicationException(
						String.Concat("Invalid channel index (", confChanIdx, ") of the confidence image."));
				}

				confidenceImage = ImagingUtility.GetChannel(fov, confChanIdx);
				if (confidenceImage == null)
				{
					throw new ApplicationException(
						String.Concat("Failed to find confidence image at channel ", confChanIdx, "."));
				}

				// get original image
				Image originalImage = null;
				int origChanIdx = recipe.ChannelIndexes[4];
				if (origChanIdx < 0)
				{
					throw new ApplicationException(
						String.Concat("Invalid channel index (", confChanIdx, ") of the original image."));
				}

				originalImage = ImagingUtility.GetChannel(fov, origChanIdx);
				if (originalImage == null)
				{
					throw new ApplicationException(
						String.Concat("Failed to find original image at channel ", confChanIdx, "."));
				}

				// motion energy image
				Image motionEnergyImage = null;
				// Motion energy is optional; when it is disabled, motionEnergyImage stays null and
				// PerformSoftTracking feeds an empty SVImage for every frame.
				if (recipe.ChannelEnabled[2])
				{
					int energyChanIdx = recipe.ChannelIndexes[2];
					if (energyChanIdx < 0 )
					{
						throw new ApplicationException(
							String.Concat("Invalid channel index (", energyChanIdx, ") of the motion energy image."));
					}

					motionEnergyImage = ImagingUtility.GetChannel(fov, energyChanIdx);
					if (motionEnergyImage == null)
					{
						throw new ApplicationException(
							String.Concat("Failed to find motion energy image at channel ", energyChanIdx, "."));
					}
				}

				// event detection image
				Image eventDetectionImage = null;
				// PerformSoftTracking reads this image whenever the learned EventDetectionEnabled
				// flag is set, so that flag and ChannelEnabled[5] must agree, or a null image is
				// dereferenced.
				if (recipe.ChannelEnabled[5])
				{
					int eventDetChanIdx = recipe.ChannelIndexes[5];
					int eventDetMaskIdx = recipe.LearnedParams.EventDetectionMaskIndex;
					if (eventDetChanIdx < 0)
					{
						throw new ApplicationException(
							String.Concat("Invalid channel index (", eventDetChanIdx, ") of the event detection image."));
					}

					// A non-negative EventDetectionMaskIndex selects a mask of the event channel;
					// a negative one uses the channel image itself.
					if (eventDetMaskIdx >= 0)
					{
						eventDetectionImage = ImagingUtility.GetMask(fov, eventDetChanIdx, eventDetMaskIdx);
					}
					else
					{
						eventDetectionImage = ImagingUtility.GetChannel(fov, eventDetChanIdx);
					}
					
					if (eventDetectionImage == null)
					{
						if (eventDetMaskIdx >= 0)
						{
							throw new ApplicationException(
								String.Concat("Failed to find event detection as mask ", eventDetMaskIdx, " at channel ", eventDetChanIdx, "."));
						}
						else
						{
							throw new ApplicationException(
								String.Concat("Failed to find event detection image at channel ", eventDetChanIdx, "."));
						}
					}
				}

				// Remove the existing track data only when the process 
				// is started with this sub recipe.								
				if (recipe.ParentRecipe is TrackingChannelSubRecipe && 
					((TrackingChannelSubRecipe)recipe.ParentRecipe).RemoveExistingTrackData)
				{
					// Clears earlier trajectories only when the parent channel sub-recipe asks for
					// it; otherwise ProcessTrackingData replaces the tag's list later anyway.
					ImagingUtility.SetChannelMaskTagObject(fov, channelIndex, maskIndex,
						"Trajectories", null);
				}

				// Get the segmentation mask
				Image segmentationMask = null;
				// The segmentation mask and the seed mask below both come from the recipe's
				// ChannelIndex/MaskIndex pair.
				if (recipe.UseSegmentationMask == true)
				{
					segmentationMask = ImagingUtility.GetMask(fov, recipe.ChannelIndex, recipe.MaskIndex);
					if (segmentationMask == null)
					{
						throw new ApplicationException(
							String.Concat("Failed to find segmentation mask as mask ", recipe.MaskIndex,
							" of channel ", recipe.ChannelIndex, "."));
					}
				}

				// Get track points
				Feature[] trackPoints = null;

				// Seeds come from the mask plane at z 0 and frame tStart. A negative channel or
				// mask index leaves trackPoints null, and that null is passed on to
				// PerformSoftTracking as it is.
				if (recipe.UseSeedMask)
				{
					int chanIdx = recipe.ChannelIndex;
					int seedMaskIdx = recipe.MaskIndex;
					if (chanIdx >= 0 && seedMaskIdx >= 0)
					{
						trackPoints = getTrackPointsFromMask(fov, chanIdx, seedMaskIdx, zStart, tStart);
					}
				}
				else
				{
					// Seeds from any source other than a mask are refused, so a recipe with
					// UseSeedMask off cannot run this path.
					throw new ApplicationException("Load seed track points from a file is not yet supported.");
				}

				//
				// Perform the actual tracking.
				//
				if (!PerformSoftTracking(fov, channelIndex, maskIndex, confidenceImage, segmentationMask,
					originalImage, motionEnergyImage, eventDetectionImage, trackPoints, recipe, tStart, tStop, interval, controller))
				{
					// PerformSoftTracking returns false only for a null confidence image, which
					// was already rejected above; its other failures arrive as exceptions and skip
					// this message.
					throw new ApplicationException(
						String.Concat("Failed to perform tracking on FOV ", fov.Name, " channel ", channelIndex, "."));
				}

				// After each field, the active recognition frame, if any, is switched to draw
				// object boundaries so that the new tracks show.
				RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
				if (frame != null)
				{
					frame.ShowObjectBoundary = true;
				}

			}
			return true;
		}


		/// <summary>
		/// Handles one frame, currFrameIdx, for every field. The first frame of the full range
		/// creates and stores the per-field state, later frames must find that state made by the
		/// same recipe, and PerformIncrementalSoftTracking does the work. Any failure removes the
		/// field's state before rethrowing, so the next run has to restart at the range's first
		/// frame.
		/// </summary>
		protected static bool ApplyRecipeIncremental(Field[] fields, SoftTrackingSubRecipe recipe,
			ZTRange fullTRange, int currFrameIdx, IJobController controller)
		{
			if (fields == null || fields.Length == 0)
			{
				throw new ArgumentNullException("fields");
			}

			if (recipe == null)
			{
				throw new ArgumentNullException("recipe");
			}

			// The nested job advances once per field that is actually processed; skipped fields do
			// not advance it.
			using (IJob job = controller.StartNestedJob(fields.Length))
			{
				SoftTrackingIncrementalData incrementalData = null;
				bool isNewFov = false;
				bool isLastFrame = false;

				foreach (Field fov in fields)
				{
					// Null entries and fields whose span ends before currFrameIdx are skipped
					// without touching their stored state.
					if (fov == null)
					{
						continue;
					}

					if (currFrameIdx >= fov.BaseSpan)
					{
						continue;
					}

					// A new ZTRange is built for each field, so the FullRange kept in the state
					// does not share the caller's range object.
					ZTRange fullTRangeAdjusted = null;
					if (fullTRange == null)
					{
						fullTRangeAdjusted = new ZTRange(0, fov.BaseSpan - 1, 1);
					}
					else
					{
						fullTRangeAdjusted = new ZTRange(fullTRange.T.Min, fullTRange.T.Max, fullTRange.T.Interval);
					}

					if (fullTRangeAdjusted.T.Interval != 1)
					{
						// Since soft tracking only applies to consecutive frames, we did not try
						// to support to apply to non-consecutive frames.
						throw new ApplicationException("Could only apply soft-tracking recipe on consecutive frames.");
					}

					if (fullTRangeAdjusted.T.Count < SVTracking.MIN_NUM_TRACK_FRAMES)
					{
						throw new ApplicationException(
							String.Format("This selected procedure requires at least {0} frames.",
							SVTracking.MIN_NUM_TRACK_FRAMES));
					}

					// The frame's position in the full range decides the call's role. With 0..99,
					// frame 0 sets isNewFov, frame 99 sets isLastFrame, and every frame in between
					// continues.
					isNewFov = (currFrameIdx == fullTRangeAdjusted.T.Min) ? true : false;
					isLastFrame = (currFrameIdx == fullTRangeAdjusted.T.Max) ? true : false;

					// The input images are looked up once per run and kept in the state. Storing
					// the state under the field tag overwrites any state left from an earlier run
					// of the same field.
					if (isNewFov == true)
					{
						incrementalData = new SoftTrackingIncrementalData();
						incrementalData.FirstProcessedFrame = currFrameIdx;
						incrementalData.LastProcessedFrame = currFrameIdx;
						incrementalData.Recipe = recipe;
						incrementalData.FullRange = fullTRangeAdjusted;
						try
						{
							GetRequiredImagesForSoftTracking(recipe, incrementalData, fov);
						}
						catch (ApplicationException ex)
						{
							throw ex;
						}

						// add this data and keep it in the FOV's tag
						fov.Tags["Soft-tracking Incremental Data"] = incrementalData;
					}
					else
					{
						// A continuing frame needs the state stored at the first frame and the
						// same recipe; a mismatch drops the state so that it cannot be resumed
						// with other settings.
						if (fov.Tags.Contains("Soft-tracking Incremental Data"))
						{
							incrementalData = fov.Tags["Soft-tracking Incremental Data"] as SoftTrackingIncrementalData;
							if (recipe != incrementalData.Recipe)
							{
								fov.Tags.Remove("Soft-tracking Incremental Data");
								throw new ApplicationException("Couldn't use the different soft-tracking recipe for incremental process.");
							}
						}
						else
						{
							fov.Tags.Remove("Soft-tracking Incremental Data");
							throw new ApplicationException(
								String.Concat("The FOV (", fov.Name, ") does not have incremental data for soft-tracking at frame ", currFrameIdx, "."));
						}
					}

					//
					// Perform the actual tracking.
					//
					try
					{
						// Any exception from the frame step removes the state before rethrowing,
						// so a half-finished run is never continued.
						PerformIncrementalSoftTracking(fov, incrementalData, recipe, currFrameIdx, isNewFov, isLastFrame, controller);
					}
					catch (Exception ex)
					{
						fov.Tags.Remove("Soft-tracking Incremental Data");
						throw ex;
					}
					job.Advance();
				}
			}
			return true;
		}

		#endregion // Recipe Application

		#region Menus and Events

		/// <summary>
		/// Rebuilds one channel's submenu with one toggle item per mask. Each item name encodes
		/// channel and mask, for example "STESetRefMask2-1#Toggle" for channel 2, mask 1. The
		/// item's Tag carries {channel, mask}, which Instance_ToggleItemClicked reads back.
		/// </summary>
		protected void buildChannelRefMaskMenu(ButtonItem channelItem, Field field, int channelIndex,
			int selectedRefChannelIndex, int selectedRefMaskIndex)
		{
			channelItem.SubItems.Clear();

			Image[] masks = ImagingUtility.GetMasks(field, channelIndex);
			string maskName = null;
			string maskItemName = null;

			for (int m = 0; m < masks.Length; m++)
			{
				maskName = masks[m].Name;
				maskItemName = "STESetRefMask" + channelIndex + "-" + m + "#Toggle";

				ButtonItem maskItem = new ButtonItem(maskItemName, maskName);

				// Only the item matching both the selected channel and the selected mask starts
				// checked; with the -1/-1 defaults of buildRefMaskMenu, none does.
				if ((channelIndex == selectedRefChannelIndex) && (m == selectedRefMaskIndex))
				{
					maskItem.Checked = true;
				}

				maskItem.Tag = new int[] { channelIndex, m };

				channelItem.SubItems.Add(maskItem);

			}
		}

		/// <summary>
		/// Fills the reference-mask popup for the active frame's viewer channel and mask. The
		/// selection comes first from the "STESetRefMask" tag on that channel/mask and, in learn
		/// mode, from the soft-tracking recipe's segmentation mask. One submenu is then built per
		/// channel tab.
		/// </summary>
		public void buildRefMaskMenu(ButtonItem mainButton)
		{
			if (mainButton == null)
			{
				return;
			}

			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			if (frame == null || frame.ActiveFov == null)
			{
				return;
			}

			int activeChanIdx = frame.Viewer.ActiveChannelIndex;
			int activeMaskIDx = frame.Viewer.ActiveMaskIndex;

			int selectedChanIndex = -1;
			int selectedMaskIndex = -1;			

			// Try to get the mask index from the mask's tags.
			int[] refMaskIndexes = ImagingUtility.GetChannelMaskTagObject(frame.ActiveFov, activeChanIdx, activeMaskIDx, "STESetRefMask") as int[];

			// A stored tag wins; the recipe is consulted only when no pair was saved for the
			// active channel and mask.
			if (refMaskIndexes != null)
			{
				selectedChanIndex = refMaskIndexes[0];
				selectedMaskIndex = refMaskIndexes[1];
			}
			else
			{
				// If the selected channel sub-recipe exists but does not use soft tracking, the
				// method returns before clearing, so the popup keeps its earlier items.
				SoftTrackingSubRecipe softTSubRecipe = null;
				TrackingChannelSubRecipe chanSubRecip = SVTracking.Instance.SelectTrackingChannelSubRecipe(frame, false);
				if (chanSubRecip != null)
				{
					if (!(chanSubRecip.TrackingRecipe is SoftTrackingSubRecipe))
					{
						return;
					}

					softTSubRecipe = chanSubRecip.TrackingRecipe as SoftTrackingSubRecipe;
				}

				// we only try to use the segmentation mask set in the soft-tracking recipe when 
				// the program is in the learning mode.
				if (CoreModule.InLearnMode && softTSubRecipe != null && softTSubRecipe.UseSegmentationMask == true)
				{
					selectedChanIndex = softTSubRecipe.ChannelIndex;
					selectedMaskIndex = softTSubRecipe.MaskIndex;
				}
			}

			// The old channel entries are dropped so that each popup reflects the current tabs and
			// masks.
			mainButton.SubItems.Clear();

			ButtonItem channelItem = null;
			string chanName = null;
			string chanItemName = null;

			for (int ch = 0; ch < frame.Viewer.ChanTabs.Tabs.Count; ch++)
			{
				TabItem chanTab = frame.Viewer.ChanTabs.GetChanAtIndex(ch) as TabItem;
				int chanIndex = ch;

				// The combined tab maps to channel -1, and buildChannelRefMaskMenu then asks
				// ImagingUtility.GetMasks for channel -1.
				if (FieldViewer.IsCombinedTabItem(chanTab))
				{
					chanIndex = -1;
				}

				chanName = chanTab.Text;
				chanItemName = chanTab.Name;
				channelItem = new ButtonItem(chanItemName, chanName);

				buildChannelRefMaskMenu(channelItem, frame.ActiveFov, chanIndex, selectedChanIndex, selectedMaskIndex);

				mainButton.SubItems.Add(channelItem);
			}
		}

		/// <summary>
		/// Handles the toggle items created by buildChannelRefMaskMenu; every other item is ignored
		/// by the name prefix test.
		/// </summary>
		void Instance_ToggleItemClicked(object sender, EventArgs e)
		{
			ButtonItem Item = sender as ButtonItem;

			if (Item == null)
			{
				return;
			}

			string itemBaseName = ToolBarAndMenuManager.Instance.GetItemBaseName(Item);

			if (itemBaseName.StartsWith("STESetRefMask"))
			{
				RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

				if (frame == null)
				{
					return;
				}

				int activeChanIdx = frame.Viewer.ActiveChannelIndex;
				int activeMaskIDx = frame.Viewer.ActiveMaskIndex;

				// A checked item stores its {channel, mask} pair under the "STESetRefMask" tag of
				// the viewer's active channel and mask. An existing array is updated in place and
				// only a missing one is created and attached. Unchecking sets the tag to null, and
				// buildRefMaskMenu then falls back to the recipe.
				if (Item.Checked == true)
				{
					int[] refMaskIndexes = Item.Tag as int[];

					if (refMaskIndexes == null)
					{
						return;
					}

					int selectedChanIndex = refMaskIndexes[0];
					int selectedMaskIndex = refMaskIndexes[1];

					// Retrieve the mask indexes previously set or create a new instance
					int[] curRefMaskIndexes = ImagingUtility.GetChannelMaskTagObject(frame.ActiveFov, activeChanIdx, activeMaskIDx, "STESetRefMask") as int[];
					if (curRefMaskIndexes == null)
					{
						curRefMaskIndexes = new int[2];
						ImagingUtility.SetChannelMaskTagObject(frame.ActiveFov, activeChanIdx, activeMaskIDx, "STESetRefMask", curRefMaskIndexes);
					}

					// Set up the new mask indexes
					curRefMaskIndexes[0] = selectedChanIndex;
					curRefMaskIndexes[1] = selectedMaskIndex;
				}
				else
				{
					// Clear the mask indexes
					ImagingUtility.SetChannelMaskTagObject(frame.ActiveFov, activeChanIdx, activeMaskIDx, "STESetRefMask", null);
				}
			}
		}

		/// <summary>
		/// Rebuilds the reference-mask popup each time the "ToggleSoftTracking" menu opens, so it
		/// tracks the current frame, channel and masks.
		/// </summary>
		public override void OnPopupShowing(BaseItem item)
		{
			ButtonItem Item = item as ButtonItem;
			if (Item == null)
			{
				return;
			}

			if (ToolBarAndMenuManager.Instance.GetItemBaseName(Item) != "ToggleSoftTracking")
			{
				return;
			}

			if (Item.SubItems.Count <= 0)
			{
				return;
			}

			// The entry at index 1 is taken as the reference-mask item; the menu therefore needs
			// at least two sub items, and the count test above only guards against an empty list.
			ButtonItem refMaskItem = Item.SubItems[1] as ButtonItem;
			refMaskItem.Text = "Reference Mask";
			refMaskItem.PopupType = ePopupType.Menu;

			//
			// Build the subsubitems on show
			//
			buildRefMaskMenu(refMaskItem);
		}

		protected override void HandleGlobalItemClicked(object sender, EventArgs e)
		{
			BaseItem Item = sender as BaseItem;
			if (Item == null)
			{
				return;
			}

			string itemBaseName = ToolBarAndMenuManager.Instance.GetItemBaseName(Item);

			bool saveTrackLocations = true;

			// The two file menu names differ only in what is exported: locations when true,
			// per-track measurements when false. Every other item name returns without exporting.
			switch (itemBaseName)
			{
				case "FileSaveTrackLocationsToCSV": saveTrackLocations = true; break;
				case "FileSaveTrackMeasurementsToCSV": saveTrackLocations = false; break;
				default:
					return;
			}

			//Forwarding the event call
			SaveTrackLocationsToCSV(saveTrackLocations);
		}

		/// <summary>
		/// Exports one CSV per selected FOV that has trajectories. All file names are asked for
		/// before any file is written, so cancelling any dialog aborts the whole export with
		/// nothing written. Fields with depth above 1 use the XYZ layout.
		/// </summary>
		public static void SaveTrackLocationsToCSV(bool saveTrackLocations)
		{
			if (!Settings.IsTrackingLicensed)
			{
				MainForm.ShowMessageBox("Tracking is not licensed.",
						"Unable to Print", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				return;
			}

			// An empty selection throws, while a selection without any tracks only logs an error
			// and returns.
			List<Field> fovs = MainForm.Instance.SVCellObjectExplorer.GetSelected<Field>();

			if (fovs.Count == 0)
			{
				throw new ApplicationException("No FOVs are selected.");
			}

			List<Field> targetFOVs = new List<Field>();

			foreach (Field fov in fovs)
			{
				// only check if the FOV contains measurements
				if (fov.HasTrajectories)
				{
					targetFOVs.Add(fov);
				}
			}

			if (targetFOVs.Count == 0)
			{
				LogMessenger.Default.Error("The selected spreadsheets contain no data.");
				return;
			}

			// paths[i] belongs to targetFOVs[i]; the export loop below relies on the same index
			// order.
			string[] paths = new string[targetFOVs.Count];
			string csvFilePath = null;

			//Ask for the file name a bit ahead of the real export so that the
			//exporting speed won't be affected.
			for (int i = 0; i < targetFOVs.Count; i++)
			{
				if (!CoreModule.AskToSave("Save As", "CSV", "csv", targetFOVs[i].Name, out csvFilePath))
					return;
				paths[i] = csvFilePath;
			}

			// The wait cursor is restored when the scope ends, whether the export finishes or
			// throws.
			using (LinkedStateScopeNode<Form> s = MainForm.Instance.StartCursor(Cursors.WaitCursor))
			{
				try
				{
					for (int i = 0; i < targetFOVs.Count; i++)
					{
						if (saveTrackLocations)
						{
							if (targetFOVs[i].BaseDepth > 1)
							{
								ExportTrackXYZLocationsCsv(targetFOVs[i], paths[i]);
							}
							else
							{
								ExportTrackLocationsCsv(targetFOVs[i], paths[i]);
							}
						}
						else
						{
							ExportTrackMeasurementsCsv(targetFOVs[i], paths[i]);
						}
					}
				}
				catch (Exception ex)
				{
					// Exceptions already in user context pass through unchanged; all others are
					// wrapped in ApplicationException with the original as inner exception.
					if (MainForm.IsWithinUserContext(ex))
						throw ex;
					else
						throw new ApplicationException(ex.Message, ex);
				}
			}
		}

		/// <summary>
		/// Writes one row per track with a Name column followed by X(j),Y(j) for every frame of the
		/// field. A three-frame field gives the header Name,X(0),Y(0),X(1),Y(1),X(2),Y(2). A track
		/// from frame 1 to 2 gives Name,"","",x1,y1,x2,y2. LoadTrackLocationsFromCSV reads this
		/// same layout back.
		/// </summary>
		private static void ExportTrackLocationsCsv(Field fov, string outputPath)
		{
			if (!Settings.IsTrackingLicensed)
			{
				MainForm.ShowMessageBox("Tracking is not licensed.",
						"Unable to Print", MessageBoxButtons.OK, MessageBoxIcon.Error,
						MessageBoxDefaultButton.Button1);
				return;
			}

			ISet<Feature> unsortedTrajs = fov.GetTrajectories();
			if (unsortedTrajs == null || unsortedTrajs.Count == 0)
			{
				return;
			}

			// Tracks are written in the order produced by SortTracks, so numbered tracks come out
			// in numeric order.
			List<Feature> trajs = SortTracks(unsortedTrajs);
			if (trajs == null || trajs.Count == 0)
			{
				return;
			}

			// Two columns per frame plus the name column; the header row makes numRows one larger
			// than the track count.
			int numCols = fov.BaseSpan * 2 + 1;
			int numRows = trajs.Count + 1;
			string[,] csvData = new string[numRows, numCols];
			csvData[0, 0] = "Name";

			// Create headers
			for (int j = 0; j < fov.BaseSpan; j++)
			{
				// Frame j occupies columns 2j+1 and 2j+2; frame 0 starts right after the name
				// column.
				int y = j * 2 + 1;
				csvData[0, y] = "X(" + j + ")";
				csvData[0, y + 1] = "Y(" + j + ")";
			}

			// Fill in the table cell values
			int row = 1;

			foreach (Feature traj in trajs)
			{
				// The first frame comes from the feature's own location and the last from the
				// trajectory tail; the cells before the first and after the last are padded with
				// empty strings.
				int startFrame = (int)traj.Location.T;
				int endFrame = (int)traj.TrajectoryTail.Location.T;

				// set the name of this track
				csvData[row, 0] = traj.Name;

				// set the leading cells of this track to null
				int x = 1;
				for (int z = 0; z < startFrame; z++)
				{
					csvData[row, x++] = "";
					csvData[row, x++] = "";
				}

				ZTRange tRange = null;
				// The "X" and "Y" series are read from DataManager and indexed from 0 at the
				// track's first frame, hence the separate counter p below.
				double[] xLocations = DataManager.Instance.GetSeries("X", traj, ref tRange);
				double[] yLocations = DataManager.Instance.GetSeries("Y", traj, ref tRange);

				// An empty X series aborts the whole export with an exception rather than writing
				// a partial row.
				if (xLocations.Length == 0)
				{
					throw new Exception("No location are available to save.");
				}

				int p = 0;
				for (int i = startFrame; i <= endFrame; i++)
				{
					// Negative coordinates are written as empty cells, which the CSV loader treats
					// as frames without a point.
					csvData[row, x++] = xLocations[p] < 0 ? "" : xLocations[p].ToString();
					csvData[row, x++] = yLocations[p] < 0 ? "" : yLocations[p].ToString();
					p++;
				}

				// set the trailing cells of this track to null later
				for (int j = endFrame + 1; j < fov.BaseSpan; j++)
				{
					// The x cursor must end at numCols; the padding counts assume that the series
					// covers exactly startFrame..endFrame.
					csvData[row, x++] = "";
					csvData[row, x++] = "";
				}

				row++;
			}

			// The table is handed to TableUtil.WriteCsv in one call after all rows are built.
			TableUtil.WriteCsv(csvData, outputPath);

			csvData = null;
		}

		/// <summary>
		/// Same layout as the 2D export but with three columns per frame, X(j),Y(j),Z(j). The
		/// coordinates are read by walking the trajectory's Successor chain instead of DataManager
		/// series.
		/// </summary>
		private static void ExportTrackXYZLocationsCsv(Field fov, string outputPath)
		{
			if (!Settings.IsTrackingLicensed)
			{
				MainForm.ShowMessageBox("Tracking is not licensed.",
						"Unable to Print", MessageBoxButtons.OK, MessageBoxIcon.Error,
						MessageBoxDefaultButton.Button1);
				return;
			}

			ISet<Feature> unsortedTrajs = fov.GetTrajectories();
			if (unsortedTrajs == null || unsortedTrajs.Count == 0)
			{
				return;
			}

			List<Feature> trajs = SortTracks(unsortedTrajs);
			if (trajs == null || trajs.Count == 0)
			{
				return;
			}

			// A five-frame field, for example, gives 5*3+1 = 16 columns.
			int numCols = fov.BaseSpan * 3 + 1;
			int numRows = trajs.Count + 1;
			string[,] csvData = new string[numRows, numCols];
			csvData[0, 0] = "Name";

			// Create headers
			for (int j = 0; j < fov.BaseSpan; j++)
			{
				int y = j * 3 + 1;
				csvData[0, y] = "X(" + j + ")";
				csvData[0, y + 1] = "Y(" + j + ")";
				csvData[0, y + 2] = "Z(" + j + ")";
			}

			// Fill in the table cell values
			int row = 1;

			foreach (Feature traj in trajs)
			{
				int startFrame = (int)traj.Location.T;
				int endFrame = (int)traj.TrajectoryTail.Location.T;

				// set the name of this track
				csvData[row, 0] = traj.Name;

				// set the leading cells of this track to null
				int x = 1;
				for (int z = 0; z < startFrame; z++)
				{
					csvData[row, x++] = "";
					csvData[row, x++] = "";
					csvData[row, x++] = "";
				}

				// The walk assumes one point per frame from the first frame to the last, so that
				// the columns stay aligned with the headers and the trailing padding.
				for (Feature original = traj.TrajectoryHead; original != null; original = original.Successor)
				{
					csvData[row, x++] = original.Location.X.ToString();
					csvData[row, x++] = original.Location.Y.ToString();
					csvData[row, x++] = original.Location.Z.ToString();
				}

				// set the trailing cells of this track to null later
				for (int j = endFrame + 1; j < fov.BaseSpan; j++)
				{
					// Trailing frames after the track's tail are padded with three empty cells
					// each.
					csvData[row, x++] = "";
					csvData[row, x++] = "";
					csvData[row, x++] = "";
				}
				row++;
			}

			TableUtil.WriteCsv(csvData, outputPath);

			csvData = null;
		}

		/// <summary>
		/// Writes one row per track with that track's statistics, using the statistic names of the
		/// first sorted track for all rows. Each value is converted from pixel units with the
		/// field's XY and T resolutions before being written with five decimals.
		/// </summary>
		private static void ExportTrackMeasurementsCsv(Field fov, string outputPath)
		{
			if (!Settings.IsTrackingLicensed)
			{
				MainForm.ShowMessageBox("Tracking is not licensed.",
						"Unable to Print", MessageBoxButtons.OK, MessageBoxIcon.Error,
						MessageBoxDefaultButton.Button1);
				return;
			}

			ISet<Feature> unsortedTrajs = fov.GetTrajectories();
			if (unsortedTrajs == null || unsortedTrajs.Count == 0)
			{
				return;
			}

			List<Feature> trajs = SortTracks(unsortedTrajs);
			if (trajs == null || trajs.Count == 0)
			{
				return;
			}

			// The first track defines the column set; a track with other statistics still gets
			// values looked up by these names.
			int id = DataManager.Instance.GetSampleID(trajs[0]);
			string[] unsortedStatMeasurementNames = DataManager.Instance.GetStatMeasures(id, true);

			if (unsortedStatMeasurementNames == null || unsortedStatMeasurementNames.Length == 0)
			{
				throw new Exception("No measurements are available to be saved.");
			}

			// sort them out a little bit witout using any technique
			List<String> ctMeasNames = new List<String>();
			List<String> regMeasNames = new List<String>();

			// Names containing "#%" are moved to the front and the rest follow, each group in its
			// original order, rewritten into the same array. For example, {Speed, A#%B, Length}
			// becomes {A#%B, Speed, Length}.
			for (int i = 0; i < unsortedStatMeasurementNames.Length; i++)
			{
				if (unsortedStatMeasurementNames[i].Contains("#%"))
				{
					ctMeasNames.Add(unsortedStatMeasurementNames[i]);
				}
				else
				{
					regMeasNames.Add(unsortedStatMeasurementNames[i]);
				}
			}

			int idx = 0;
			for (int i = 0; i < ctMeasNames.Count; i++)
			{
				unsortedStatMeasurementNames[idx++] = ctMeasNames[i];
			}

			for (int i = 0; i < regMeasNames.Count; i++)
			{
				unsortedStatMeasurementNames[idx++] = regMeasNames[i];
			}

			// One column per statistic plus the Name column.
			int numCols = unsortedStatMeasurementNames.Length + 1;
			int numRows = trajs.Count + 1;
			string[,] csvData = new string[numRows, numCols];
			csvData[0, 0] = "Name";

			for (int i = 0; i < unsortedStatMeasurementNames.Length; i++)
			{
				csvData[0, i + 1] = unsortedStatMeasurementNames[i];
			}

			int row = 1;

			foreach (Feature traj in trajs)
			{
				csvData[row, 0] = traj.Name;

				// GetValues returns values in the order of the names array, which is what lines
				// them up with the header cells.
				double[] measurements = DataManager.Instance.GetValues(unsortedStatMeasurementNames, traj);

				// convert each from pixels to user units (usually this is microns)
				for (int i = 0; i < measurements.Length; i++)
				{
					// ScaleConverter.Scale uses the degree of each measurement, looked up by its
					// name, to apply the XY and T resolutions.
					double converted = ScaleConverter.Scale(measurements[i], fov.BaseRes.XRes,
						fov.BaseRes.TRes, DataManager.Instance.GetDegree(unsortedStatMeasurementNames[i]), false);

					csvData[row, i + 1] = converted.ToString("0.00000");
				}
				row++;
			}

			for (int i = 0; i < unsortedStatMeasurementNames.Length; i++)
			{
				unsortedStatMeasurementNames[i] = GlobalOperations.FormatMeasurementNamesWithCalibration(
					fov, unsortedStatMeasurementNames[i], fov.BaseRes, false);
			}

			TableUtil.WriteCsv(csvData, outputPath);

			csvData = null;
		}

		/// <summary>
		/// Orders tracks by the integer after the first space in their names, for example "Track
		/// 3". Names with no space, or whose second token does not parse as an integer, follow in
		/// set enumeration order. For example, {Track 3, Cell, Track 1} gives Track 1, Track 3,
		/// Cell.
		/// </summary>
		protected static List<Feature> SortTracks(ISet<Feature> unsortedTrajs)
		{
			List<Feature> sortedRestoredTrajs = new List<Feature>();
			List<Feature> otherUnsortedTrajs = new List<Feature>();
			List<int> restoredTIndexes = new List<int>();

			int maxTIndex = 0;
			int currTIndex = 0;

			// get the ordered trajs first
			foreach (Feature traj in unsortedTrajs)
			{
				// Only the second token is parsed, so "Track 12 copy" still sorts as 12.
				string[] ss = traj.Name.Split(' ');
				if (ss.Length < 2)
				{
					otherUnsortedTrajs.Add(traj);
					continue;
				}

				try
				{
					// The parse failure is caught per name, and the track is sent to the unsorted
					// tail instead of stopping the sort.
					currTIndex = Convert.ToInt32(ss[1]);
				}
				catch
				{
					otherUnsortedTrajs.Add(traj);
					continue;
				}

				if (currTIndex > maxTIndex)
				{
					maxTIndex = currTIndex;
				}

				sortedRestoredTrajs.Add(traj);
				restoredTIndexes.Add(currTIndex);
			}

			// The slot array is sized by the largest number found; numbers that never occur leave
			// null slots, and those are skipped below.
			Feature[] orderedTrajs = new Feature[maxTIndex + 1];
			for (int i = 0; i < sortedRestoredTrajs.Count; i++)
			{
				// When two tracks carry the same number, the one enumerated later takes the slot
				// and the earlier one is left out of the result.
				orderedTrajs[restoredTIndexes[i]] = sortedRestoredTrajs[i];
			}

			List<Feature> finalTrajLocationList = new List<Feature>();
			for (int i = 0; i < orderedTrajs.Length; i++)
			{
				if (orderedTrajs[i] != null)
				{
					finalTrajLocationList.Add((Feature)orderedTrajs[i]);
				}
			}

			// Unnumbered tracks are appended after all numbered ones.
			finalTrajLocationList.AddRange(otherUnsortedTrajs);

			sortedRestoredTrajs = null;
			otherUnsortedTrajs = null;
			restoredTIndexes = null;
			orderedTrajs = null;

			return finalTrajLocationList;
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Returns seed features extracted from one mask plane, or null when the mask is missing,
		/// its (z, t) block is empty or it yields no pixels.
		/// </summary>
		protected static Feature[] getTrackPointsFromMask(Field field, int seedMaskChannelIndex, int seedMaskIndex,
			int z, int t)
		{
			Image seedMask = ImagingUtility.GetMask(field, seedMaskChannelIndex, seedMaskIndex);
			if (seedMask == null || seedMask.IsEmptyBlock(z, t) == true || seedMask.GetPixels(z, t, false) == null)
			{
				//no track points as the mask is empty.
				return null;
			}

			Feature[] trackPoints = null;
			// The converted SVImage is disposed right after extraction; only the extracted
			// features leave this method.
			using (SVImage seedMaskImg = FENDEVOManagedInterface.ConvertToSVImage(seedMask, z, t))
			{
				trackPoints = ImagingUtility.ExtractObjectsFromImage(seedMaskImg, z, t);
			}

			return trackPoints;
		}

		/// <summary>
		/// Calls the core tracking learning function to learn the tracking parameters from a manual
		/// tracking results.
		/// </summary>
		/// <param name="subRecip"></param>
		/// <param name="fovs"></param>
		/// <param name="trajEditData"></param>
		/// <param name="tFreq"></param>
		/// <param name="SampleWindowSize"></param>
		/// <param name="userSpecifiedRadius"></param>
		/// <param name="radii"></param>
		/// <returns></returns>
		protected SoftTrackingParamsWrapper learnSoftTracking(SoftTrackingSubRecipe subRecip, 
			List<Field> fovs,  TrajectoryEditingData trajEditData,
			int tFreq, int SampleWindowSize, int userSpecifiedRadius, ref int[] radii)
		{
			// Learns soft-tracking parameters from the trajectories of the first field that has
			// usable tracks. It builds native track data, steps the learner frame by frame over
			// the tracks' frame span with the previous and current confidence images, and copies
			// the recipe's user-set values into the result. Teaching is marked on the recipe only
			// when every frame succeeds.
			if (subRecip == null)
			{
				throw new ArgumentNullException("No recipe specified for soft-tracking learning.");
			}

			if (fovs == null || fovs.Count == 0)
			{
				throw new ArgumentNullException("No FOV specified for soft-tracking learning.");
			}

			// Only one field is used for teaching: the first non-null field that produces at least
			// one trajectory ends the search.
			List<Feature> editedTrajs = new List<Feature>();
			Field fovForTeaching = null;

			foreach (Field fov in fovs)
			{
				//
				// Get trajectories to parepare for learning.
				//
				if (fov != null)
				{
					Feature[] unsortedTrajs = fov.GetTrajectoriesArray();
					if (unsortedTrajs != null || unsortedTrajs.Length > 0)
					{
						// In model-based mode only trajectories whose TrackingState lies in 0..3
						// are taught from. Otherwise every point of every trajectory is set to
						// state 3, which changes the field's features themselves.
						if (trajEditData.UseModeledBasedTracking)
						{
							foreach (Feature steTraj in unsortedTrajs)
							{
								Feature head = steTraj;
								if (head.TrackingState >= 0 &&
									head.TrackingState <= 3)
								{
									editedTrajs.Add(head);
								}
							}
						}
						else
						{
							foreach (Feature traj in unsortedTrajs)
							{
								Feature head = traj;
								for (Feature f = head; f != null; f = f.Successor)
								{
									f.TrackingState = 3;
								}
								editedTrajs.Add(head);
							}
						}

					}
					if (editedTrajs.Count > 0)
					{
						fovForTeaching = fov;
						break;
					}
				}
			}

			if (fovForTeaching == null || editedTrajs.Count == 0)
			{
				throw new ApplicationException("No trajectories for soft-tracking learning.");
			}

			//
			// Do the learning.
			//
			Feature[] sortedTrajs = editedTrajs.ToArray();
			// The learning span runs from the earliest head frame to the latest tail frame. For
			// example, tracks 2..10 and 5..20 give the span 2..20.
			int firstFrame = int.MaxValue;
			int lastFrame = 0;
			int current = 0;

			foreach (Feature traj in sortedTrajs)
			{
				current = (int)traj.TrajectoryHead.Location.T;
				if (current < firstFrame)
				{
					firstFrame = current;
				}

				current = (int)traj.TrajectoryTail.Location.T;
				if (current > lastFrame)
				{
					lastFrame = current;
				}
			}

			// Combine trajectories.
			SoftTrackingDataWrapper tracks = new SoftTrackingDataWrapper();
			// On failure the native track data is disposed before the throw, as at every early
			// exit below, because it holds native memory.
			if (SVCellAlgInterfaceWrapper.CombineTrajectories(sortedTrajs, tracks) == false)
			{
				if (tracks != null)
					tracks.Dispose();

				throw new ApplicationException("Failed to combine trajectories for soft-tracking learning.");
			}

			//
			// Get confidence images.
			//

			Image confidenceImgVol = null;
			// Slot 0 must name an existing confidence channel; slot 1 is read as intensity only
			// when it is enabled.
			int confChanIdx = subRecip.ChannelIndexes[0];
			if (confChanIdx >= 0)
			{
				confidenceImgVol = ImagingUtility.GetChannel(fovForTeaching, confChanIdx);
			}
			else
			{
				if (tracks != null)
					tracks.Dispose();

				throw new ApplicationException(
					String.Concat("Invalid channel index (", confChanIdx, ") of the confidence image."));
			}

			if (confidenceImgVol == null)
			{
				if (tracks != null)
					tracks.Dispose();

				throw new ApplicationException(
					String.Concat("Failed to find confidence image at channel ", confChanIdx, "."));
			}

			// Intensity
			Image intensityImgVol = null;
			if (subRecip.ChannelEnabled[1])
			{
				int intensityChanIdx = subRecip.ChannelIndexes[1];
				if (intensityChanIdx >= 0)
				{
					intensityImgVol = ImagingUtility.GetChannel(fovForTeaching, intensityChanIdx);
				}
				else
				{
					if (tracks != null)
						tracks.Dispose();

					throw new ApplicationException(
						String.Concat("Invalid channel index (", intensityChanIdx, ") of the intensity image."));
				}

				if (intensityImgVol == null)
				{
					if (tracks != null)
						tracks.Dispose();

					throw new ApplicationException(
						String.Concat("Failed to find intensity image at channel ", intensityChanIdx, "."));
				}
			}

			// One radius per trajectory, all set to the same user value; a value of 0 or less
			// becomes 5.
			radii = new int[sortedTrajs.Length];
			if (userSpecifiedRadius <= 0)
			{
				userSpecifiedRadius = 5;
			}

			for (int i = 0; i < radii.Length; i++)
			{
				radii[i] = userSpecifiedRadius;
			}

			SoftTrackingParamsWrapper softParams = new SoftTrackingParamsWrapper();

			//
			// Learn soft-tracking parameters frame by frame.
			//
			SVImage currConfImg = null;
			SVImage currIntensityImg = null;
			SVImage prevConfImg = null;
			bool learningCompleted = false;

			try
			{
				int f;
				int t;

				// The very first current image is taken from the trajectory-editing data's
				// FirstEditFrame, so on the first iteration the learner's previous image is that
				// frame rather than firstFrame - 1.
				f = 0;
				t = trajEditData.FirstEditFrame;
				currConfImg = new SVImage(confidenceImgVol.GetPixels(f, t, true), confidenceImgVol.Width, confidenceImgVol.Height);
				int index = 0;
				bool isFirstFrame = false;
				bool isLastFrame = false;

				// Each iteration shifts the current image to previous, loads frame t as current,
				// calls the learner and then disposes the previous image, so each confidence image
				// lives for two iterations.
				for (t = firstFrame; t <= lastFrame; t++)
				{
					isFirstFrame = (t == firstFrame) ? true : false;
					isLastFrame = (t == lastFrame) ? true : false;

					prevConfImg = currConfImg;

					try
					{
						currConfImg = new SVImage(confidenceImgVol.GetPixels(f, t, true), confidenceImgVol.Width, confidenceImgVol.Height);

						// Without an intensity channel the confidence image doubles as intensity;
						// it is therefore disposed only when a separate intensity image was
						// created.
						if (intensityImgVol == null)
						{
							// Use the confidence as the intensity
							currIntensityImg = currConfImg;
						}
						else
						{
							currIntensityImg = new SVImage(intensityImgVol.GetPixels(f, t, true), intensityImgVol.Width, intensityImgVol.Height);
						}

						MainForm.Debug("Processing frame {0} (t = {1})", index, t);

						// A false result from the native learner stops teaching with an exception
						// naming the frame; the outer catch logs it and rethrows.
						if (!SVCellAlgInterfaceWrapper.SoftTrackLearn(t, prevConfImg, currConfImg, currIntensityImg, tracks,
							radii, softParams, isFirstFrame, isLastFrame, tFreq, SampleWindowSize))

						{
							throw new ApplicationException(String.Concat("Error encountered on frame ", t, "."));
						}

						if (intensityImgVol != null && currIntensityImg != null)
							currIntensityImg.Dispose();
					}
					finally
					{
						if (prevConfImg != null)
							prevConfImg.Dispose();
					}

					index++;
				}

				learningCompleted = true;
			}
			catch
			{
				MainForm.Error("Failed to finish the soft-track learning.");
				throw;
			}
			finally
			{
				// The recipe's global new-object flag and its radius and search values are copied
				// into the result even when learning failed; the result is still discarded in that
				// case because the exception propagates.
				softParams.setUseGlobalNewObjectsFlag(subRecip.UseGlobalNewObjects);
				softParams.TrackPointRadius = subRecip.LearnedParams.TrackPointRadius;
				softParams.OutsideRingRadius = subRecip.LearnedParams.OutsideRingRadius;
				softParams.UserDefinedSearchRange = subRecip.LearnedParams.UserDefinedSearchRange;

				// Clear all native memory
				currConfImg.Dispose();

				MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, String.Format("Soft-track learning completed."));

				if (Msg.TraceOn)
				{
					Console.WriteLine("Learned params:");
					softParams.Display();
				}

				// Taught is set only after every frame succeeded, so a failed teaching leaves the
				// recipe's taught state as it was.
				if (learningCompleted)
					subRecip.Taught = true;

				if (tracks != null)
					tracks.Dispose();
			}

			return softParams;
		}

		/// <summary>
		/// Creates one track point with a 3x3 box around the rounded position and a fresh unique
		/// track label and name. It is added to fov.Objects without notification, so the caller is
		/// expected to trigger the update. For x = 10.6 and y = 4.2 the box starts at (10, 3).
		/// </summary>
		public static Feature createFeatureAt(Field fov, double x, double y, int z, int t)
		{
			RectangleF rect = new RectangleF((int)Math.Round(x) - 1, (int)Math.Round(y) - 1, 3, 3);
			Feature feat = new Feature(null, null, rect);

			feat.Type = FeatureType.Marker;
			feat.Field = fov;
			// XY and ZT are set in two steps; each FourCoord call keeps the other components of
			// the current location.
			feat.Location = FourCoord.FromXY(x, y, feat.Location);
			feat.Location = FourCoord.FromZT(z, t, feat.Location);

			int currTIndex = 0;
			int maxTIndex = -1;

			// The label is unique among the channel/mask trajectories that exist at the time of
			// the call; ProcessTrackingDataV2 later overwrites head labels with its own counter.
			feat.TrajectoryHead.Label = TrackEditUtil.GetUniqueNewTrackLabel(
				TrackEditUtil.GetChannelMaskTrajectories(fov, ref currTIndex, ref maxTIndex));

			feat.Name = "Track " + feat.TrajectoryHead.Label;

			//
			// Only add the object to the list and do not notify to avoid unnecessary updating.
			// The notification shall be done at the caller level.
			//
			fov.Objects.Add(feat);

			return feat;
		}

		/// <summary>
		/// Currently this is a wrapper of the core tracking function.
		/// </summary>
		/// <param name="field">FOV</param>
		/// <param name="confidenceImage">Confidence image</param>
		/// <param name="originalImage">Original image</param>
		/// <param name="trackPoints">Track points as Feature objects</param>
		/// <returns></returns>
		[Spec(1587)]
		public static bool PerformSoftTracking(Field field, int channelIndex, int maskIndex,
			Image confidenceImage, Image segmentationMask,
			Image originalImage, Image motionEnergyImage, Image eventDetectionImage, Feature[] trackPoints, SoftTrackingSubRecipe recipe,
			int tStart, int tStop, int tFreq, IJobController controller)
		{
			//
			// Do tracking on original image
			//
			if (confidenceImage == null)
			{
				// A missing confidence image is the only case reported by returning false; every
				// other failure throws.
				return false;
			}

			if (recipe == null)
			{
				throw new NullReferenceException("Invalid recipe.");
			}

			// Runs the native tracker over tStart..tStop in two passes: first frame-by-frame
			// tracking with previous and current images, then a 2D Gaussian fit on each original
			// frame. The tracking data is then converted into field objects through
			// ProcessTrackingData. The native tracking data is disposed on every exit.
			SoftTrackingParamsWrapper learnedParams = null;
			if (recipe.LearnedParams != null)
			{
				learnedParams = recipe.LearnedParams;
			}
			else
			{
				throw new ApplicationException("Invalid teaching parameters.");
			}

			// Don't modify the prelearned data, i.e., the parameters. Otherwise this will also change
			// what is taught in teaching dialogue. 
			if (recipe.UseMotionEnergy)
			{
				// With motion energy, a reset clone is used so that the taught parameters stored
				// in the recipe stay unchanged.
				learnedParams = learnedParams.Clone() as SoftTrackingParamsWrapper;
				learnedParams.resetParameters();
			}

			// for now we only support two-d processing
			int zStart = 0;

			int t;
			int tProcInterval = 1; // user specified, now it is always consecutive frames
			bool trackingFailed = false;
			int failedFrame = tStart;

			// With the step fixed at 1 this is just the frame count; for example, 10..19 gives 10
			// progress steps in each pass.
			int numIterations = (int)Math.Ceiling(((double)(tStop - tStart + 1)) / tProcInterval);

			//
			// find the track points
			//
			SoftTrackingDataWrapper trackingData = new SoftTrackingDataWrapper();

			// Seeding failure disposes the native data before throwing, since nothing else owns it
			// yet.
			if (SVCellAlgInterfaceWrapper.CombineTrajectories(trackPoints, trackingData) == false)
			{
				MainForm.Error("Failed to initialize track points.");

				trackingData.Dispose();
				throw new ApplicationException("Failed to create seed track points.");
			}

			// Only the current images outlive one iteration; the previous ones are scoped to each
			// step so that each frame's native buffers are released one frame later.
			SVImage currConfImg = null, currOrgImg = null, prevSegMask = null, currSegMask = null, currMotionEnergy = null, currEventDetctionImg = null;

			// The outer job has two steps, tracking and fitting, each advanced once.
			using (IJob job = controller.StartNestedJob(2))
			{
				try
				{
					// The current images are primed with frame tStart, so on the first iteration
					// the previous and current images are both that frame.
					currConfImg = new SVImage(confidenceImage.GetPixels(zStart, tStart, true), confidenceImage.Width, confidenceImage.Height);
					currOrgImg = new SVImage(originalImage.GetPixels(zStart, tStart, true), originalImage.Width, originalImage.Height);

					// The previous segmentation mask starts as an empty SVImage, which is what the
					// first frame is compared against.
					prevSegMask = new SVImage();

					if (segmentationMask != null && !segmentationMask.IsEmptyBlock(zStart, tStart))
					{
						currSegMask = new SVImage(segmentationMask.GetPixels(zStart, tStart, true), segmentationMask.Width, segmentationMask.Height);
					}
					else
					{
						currSegMask = new SVImage();
					}

					// The inner job advances once per tracked frame, including a frame whose
					// tracking fails.
					using (IJob subJob = controller.StartNestedJob(numIterations, "Tracking frames..."))
					{
						for (t = tStart; t <= tStop; t += tProcInterval)
						{
							using (SVImage prevConfImg = currConfImg) using (SVImage prevOrgImg = currOrgImg)
								{
									currConfImg = new SVImage(confidenceImage.GetPixels(zStart, t, true), confidenceImage.Width, confidenceImage.Height);
									currOrgImg = new SVImage(originalImage.GetPixels(zStart, t, true), originalImage.Width, originalImage.Height);

									// The mask pair shifts only when frame t has a non-empty mask
									// block; otherwise the last non-empty pair is kept. With masks
									// on frames 0, 1 and 3, frame 2 reuses the pair (mask 0, mask
									// 1) and frame 3 gets (mask 1, mask 3).
									if (segmentationMask != null && !segmentationMask.IsEmptyBlock(zStart, t))
									{
										prevSegMask.Dispose();
										prevSegMask = currSegMask;
										currSegMask = new SVImage(segmentationMask.GetPixels(zStart, t, true), segmentationMask.Width, segmentationMask.Height);
									}

									// Motion energy and event images are per frame: an empty
									// SVImage stands in when the channel is off or the block is
									// empty, and both are disposed at the end of the step.
									if (motionEnergyImage != null && !motionEnergyImage.IsEmptyBlock(zStart, t))
									{
										currMotionEnergy = new SVImage(motionEnergyImage.GetPixels(zStart, t, true), motionEnergyImage.Width, motionEnergyImage.Height);
									}
									else
									{
										currMotionEnergy = new SVImage();
									}

									// The event image is read whenever the learned
									// EventDetectionEnabled flag is set, so eventDetectionImage
									// must be non-null in that case.
									if (recipe.LearnedParams.EventDetectionEnabled && !eventDetectionImage.IsEmptyBlock(zStart, t))
									{
										currEventDetctionImg = new SVImage(eventDetectionImage.GetPixels(zStart, t, true), eventDetectionImage.Width, eventDetectionImage.Height);
									}
									else
									{
										currEventDetctionImg = new SVImage();
									}

									MainForm.Debug("Processing frame {0} (t = {1})", t, t);

									// If only one frame is processed, it is both the first frame and the last frame
									bool isFirstFrame = (t == tStart) ? true : false;
									// With a step of 1, only t == tStop counts as last; a
									// one-frame range is both first and last.
									bool isLastFrame = (tStop - t < tProcInterval) ? true : false;

									if (!SVCellAlgInterfaceWrapper.SoftTrackApply(t, prevOrgImg,
										prevConfImg, prevSegMask, currOrgImg, currConfImg, currSegMask, currMotionEnergy, currEventDetctionImg,
										trackingData, learnedParams, isFirstFrame, isLastFrame, tProcInterval, recipe.SampleWindowSize))
									{
										// A false result stops the loop; the using scopes still
										// dispose the previous images, and the failure is raised
										// after the finally block has released the current ones.
										trackingFailed = true;
										failedFrame = t;
										MainForm.Error("Error encountered on frame {0}.", t);
										if (currMotionEnergy != null)
											currMotionEnergy.Dispose();

										if (currEventDetctionImg != null)
											currEventDetctionImg.Dispose();

										break;
									}

									//
									// Keep the current frame for next frame
									//

									if (currMotionEnergy != null)
										currMotionEnergy.Dispose();

									if (currEventDetctionImg != null)
										currEventDetctionImg.Dispose();
								}

							subJob.Advance();
						}

					}

					job.Advance();
				}
				catch (Exception ex)
				{
					MainForm.Error("Exception encountered during tracking: {0}", ex.Message);

					// Native data is disposed here only for exceptions; a false result from the
					// tracker is handled by the trackingFailed check below.
					trackingData.Dispose();
					throw ex;
				}
				finally
				{
					// Discard the allocated memory after trackig finished.
					if (currConfImg != null)
						currConfImg.Dispose();

					if (currSegMask != null)
						currSegMask.Dispose();

					if (prevSegMask != null)
						prevSegMask.Dispose();
				}

				// Raised after cleanup so that the message names the first frame the tracker
				// rejected.
				if (trackingFailed)
				{
					trackingData.Dispose();
					throw new ApplicationException( String.Concat("Tracking error encountered on frame ", failedFrame, "."));
				}

				// The fitting pass reloads each original frame, since the tracking pass kept only
				// two frames in memory at a time.
				using (IJob fittingMasterJob = controller.StartNestedJob(numIterations, "Performing fitting..."))
				{
					for (t = tStart; t <= tStop; t += tProcInterval)
					{
						using (currOrgImg = new SVImage(originalImage.GetPixels(zStart, t, true),
							originalImage.Width, originalImage.Height))
						{
							SVCellAlgInterfaceWrapper.Perform2DGaussianFitting(currOrgImg, trackingData, t);
							if (currOrgImg != null)
							{
								currOrgImg.Dispose();
								currOrgImg = null;
							}
						}
						fittingMasterJob.Advance();
					}
				}

				job.Advance();

				// The learned track-point radius and the sample window are passed on so that they
				// are stored on each track's head point.
				if (ProcessTrackingData(field, channelIndex, maskIndex, recipe, trackingData,
					recipe.MeasurementConfig, recipe.LearnedParams.TrackPointRadius, recipe.SampleWindowSize, controller) == false)
				{
					trackingData.Dispose();
					throw new ApplicationException("Tracking completed, but failed to create tracking data.");
				}

				trackingData.Dispose();
			}

			return true;
		}

		/// <summary>
		/// Recalculates measurements for tracks tagged "TrackEdited", or for all tracks when
		/// updateAllTracks is set, over the union of their frame spans. The "TrackEdited" tags are
		/// removed afterwards. Returns false when no track qualifies.
		/// </summary>
		public static bool UpdateMeasurementsOnEditedTracks(Field field, SoftTrackingSubRecipe recipe, bool updateAllTracks = false)
		{
			if (field == null || recipe == null)
			{
				throw new ArgumentNullException(field == null ? "field" : "recipe");
			}

			// The span starts inverted so that the first selected track sets both ends. For
			// example, tracks 3..10 and 5..20 give 3..20.
			int firstFrame = int.MaxValue;
			int lastFrame = int.MinValue;

			HashSet<Feature> trackBoundaries = field.GetTrajectories();
			List<Feature> recalilatedTrajs = new List<Feature>();

			foreach (Feature traj in trackBoundaries)
			{
				if (updateAllTracks || traj.Tags.Contains("TrackEdited"))
				{
					recalilatedTrajs.Add(traj);

					if (firstFrame > (int)traj.TrajectoryHead.Location.T)
					{
						firstFrame = (int)traj.TrajectoryHead.Location.T;
					}

					if (lastFrame < (int)traj.TrajectoryTail.Location.T)
					{
						lastFrame = (int)traj.TrajectoryTail.Location.T;
					}
				}

				// With updateAllTracks, every track's DataManager entries are dropped and
				// re-registered under a new sample ID before the recalculation writes new values.
				if (updateAllTracks)
				{
					// Remove the track data from lookup table
					DataManager.Instance.RemoveTrackByLabel(traj.Field.ID, traj.Label);

					// Remove the existing data first
					DataManager.Instance.Remove(traj);

					// Acquire a new id
					traj.SampleID = DataManager.Instance.AcquireSampleID(traj);

					// Add the track data to lookup table
					DataManager.Instance.AddTrackToLookup(traj, false);
				}
			}

			// Nothing is recalculated when no track qualifies, and the tags stay as they were.
			if (recalilatedTrajs.Count == 0)
			{
				return false;
			}

			TrackingMeasurementTemplate measurementConfig = recipe.MeasurementConfig;
			int windowSampleSize = recipe.SampleWindowSize;
			int zProxRadius = recipe.LearnedParams.TrackZoneWindowSize;
			int neighborWindowSize = recipe.DiffusionWindowSize;
			int refDirectionAngle = recipe.ReferenceDirectionAngle;
			int ringSampleRadius = recipe.LearnedParams.OutsideRingRadius;
			int trackPointRadius = recipe.LearnedParams.TrackPointRadius;
			// A disabled slot is passed as channel -1; slots 1 and 3 are the ones read here.
			int intensityChannelIdx = recipe.ChannelEnabled[1] == true ? recipe.ChannelIndexes[1] : -1;
			int motionEnergyChannelIdx = recipe.ChannelEnabled[3] == true ? recipe.ChannelIndexes[3] : -1;

			// Recalculate measurements

			SoftTrackingDataWrapper trackingData = SoftTrackingMeasurementsCalculator.UpdateTrajectoryMeasurements(field, firstFrame, lastFrame,
				recalilatedTrajs, measurementConfig, windowSampleSize, zProxRadius, neighborWindowSize, refDirectionAngle, ringSampleRadius, trackPointRadius,
				new DummyJobController(), intensityChannelIdx, motionEnergyChannelIdx);

			foreach (Feature traj in recalilatedTrajs)
			{
				// Remove the tag indicating that the trajectory has been retouched
				traj.Tags.Remove("TrackEdited");
			}

			// The calculator returns native tracking data that this method owns and releases once
			// the tags are cleared.
			trackingData.Dispose();

			return true;
		}


		/// <summary>
		/// Appends "Mean Intensity Center" and "Mean Intensity Boundary" when the list contains
		/// "Mean Intensity" or "Average Intensity". The extended map is returned through
		/// objMeasMap. Without either name, the original array comes back and the map is left as it
		/// was.
		/// </summary>
		protected static string[] AddEnhancedMeasurements(string[] objMeasures, ref int[] objMeasMap)
		{
			string[] newObjMeasures = objMeasures;
			int[] newObjMeasMap = objMeasMap;

			// The scan stops early once both names have been seen; one of them is enough to add
			// the two extra entries.
			bool hasMeanIntensity = false;
			bool hasAvgIntensity = false;

			foreach (string objMeas in objMeasures)
			{
				if ("Mean Intensity".Equals(objMeas))
				{
					hasMeanIntensity = true;

					if (hasAvgIntensity)
					{
						break;
					}
				}
				if ("Average Intensity".Equals(objMeas))
				{
					hasAvgIntensity = true;

					if (hasMeanIntensity)
					{
						break;
					}
				}
			}

			bool addMeanIntensity = true;

			if (hasMeanIntensity || hasAvgIntensity)
			{
				// Add 2 more entries
				int addCount = 0;
				if (addMeanIntensity)
				{
					addCount += 2;
				}

				// The new arrays are two longer, and the existing names and map values are copied
				// into the leading slots unchanged.
				newObjMeasures = new string[objMeasures.Length + addCount];
				newObjMeasMap = new int[objMeasures.Length + addCount];

				int i = 0;
				int maxIdx = int.MinValue;
				for (i = 0; i < objMeasures.Length; i++)
				{
					newObjMeasures[i] = objMeasures[i];
					newObjMeasMap[i] = objMeasMap[i];
					if (maxIdx < objMeasMap[i])
					{
						maxIdx = objMeasMap[i];
					}
				}

				// Center takes the largest existing map value and Boundary the next one. For a map
				// of {0, 1}, the added values are 1 and 2.
				if (addMeanIntensity)
				{
					newObjMeasures[i] = "Mean Intensity Center";
					newObjMeasMap[i] = maxIdx;

					i++;
					maxIdx++;
					newObjMeasures[i] = "Mean Intensity Boundary";
					newObjMeasMap[i] = maxIdx;

					i++;
					maxIdx++;
				}

				objMeasMap = newObjMeasMap;
			}

            return newObjMeasures;
		}


		/// <summary>
		/// Recipes of version 1 use the V1 converter; every other version number goes to V2.
		/// </summary>
		protected static bool ProcessTrackingData(Field field, 
			int channelIndex, int maskIndex,
			SoftTrackingSubRecipe recipe, SoftTrackingDataWrapper trackingData,
			TrackingMeasurementTemplate measurementConfig, int learnedRadius, int windSampleSize, IJobController controller)
		{
			if (recipe.VersionNumber == 1)
			{
				return ProcessTrackingDataV1(field, channelIndex, maskIndex, recipe, trackingData, measurementConfig, learnedRadius, windSampleSize, controller);
			}
			else
			{
				return ProcessTrackingDataV2(field, channelIndex, maskIndex, recipe, trackingData, measurementConfig, learnedRadius, windSampleSize, controller);
			}
		}

		protected static bool ProcessTrackingDataV1(Field field,
			int channelIndex, int maskIndex,
			SoftTrackingSubRecipe recipe, SoftTrackingDataWrapper trackingData,
			TrackingMeasurementTemplate measurementConfig, int learnedRadius, int windSampleSize, IJobController controller)
		{
			/*
			 * Here we need to handle both the obj measurement and traj measurement
			 */
			field.DeleteObjects();

			// Replaces all objects of the field with tracks built from the native trajectories,
			// attaching per-point series and per-track statistics in DataManager.
			// Intensity-channel measurements follow, and the list of head points goes into the
			// channel/mask "Trajectories" tag. Existing objects are deleted before anything is
			// built.
			int i = 0;
			int fN = 0; // frame NO
            
			SoftTrackingTrajectory[] trajs = trackingData.Trajectories;

			int idx = 0;
			int[] soObjMeasMap = null;
			int[] sotjMeasMap = null;

			// With nothing selected in the measurement template, every object and trajectory
			// feature name is used.
			ISet<String> selects = measurementConfig.GetSelectedNames();
			if (selects == null || selects.Count == 0)
			{
                selects = new HashSet<string>();
                selects.UnionWith(SoftTrackingMeasurementsCalculator.AllObjectFeatureNames);
                selects.UnionWith(SoftTrackingMeasurementsCalculator.SoftTrackingTrajectoryFeatureNames);
			}

            // GetSelectedMeasures fills the maps; the object map is replaced below by the identity
            // 0..n-1 before the enhanced names are appended.
            string[] objMeasures = TrackingMeasurementCalculator.GetSelectedMeasures(
				selects, 
				SoftTrackingMeasurementsCalculator.AllObjectFeatureNames, 
				ref soObjMeasMap);

            string[] trajMeasures = TrackingMeasurementCalculator.GetSelectedMeasures(
				selects, 
				SoftTrackingMeasurementsCalculator.SoftTrackingTrajectoryFeatureNames, 
				ref sotjMeasMap);

			idx = 0;
			// Interning makes equal names share one string instance before they are handed to
			// DataManager.
			for (i = 0; i < trajMeasures.Length; i++)
			{
				trajMeasures[i] = string.Intern(trajMeasures[i]);
			}

			List<int> measIndexes = new List<int>();

			for (i = 0; i < objMeasures.Length; i++)
			{
				measIndexes.Add(i);
			}

			// After this, column k of the point table holds measurement k.
			soObjMeasMap = measIndexes.ToArray();

			// May add two columns; their map values can point past the calculator's result, and
			// such cells stay 0 through the swallowed exception in the fill loop.
			objMeasures = AddEnhancedMeasurements(objMeasures, ref soObjMeasMap);

			for (i = 0; i < objMeasures.Length; i++)
			{
				objMeasures[i] = string.Intern(objMeasures[i]);
			}

			List<Feature> createdTrackPoints = new List<Feature>();
			List<int> createdTIndex = new List<int>();
			Feature sTrackPt = null;
			double[] measCalcs = null;
			double[,] objFeatureCts = null;
			int currTrackID = 1;
			Hashtable trackPointMap = new Hashtable();
			Hashtable itlpObjCtsMap = new Hashtable();
			// The mask may be null, for example for the channel 0 / mask -1 pair used by the
			// recipe paths; points then get no "Mask" tags.
			Image mask = ImagingUtility.GetMask(field, channelIndex, maskIndex);
			Hashtable newTrackPointMap = new Hashtable();
			// The parent is cast directly, so a parent of any other non-null type throws here.
			TrackingChannelSubRecipe trkRecipe = (TrackingChannelSubRecipe)recipe.ParentRecipe;

			//
			// Note that the following operations are turned into one single transaction so that we could
			// revert the changes as a whole when an error occurs.
			//

            double xBound = field.Extent.Width - 1;
            // Inclusive pixel bounds for the radius clamping below, one less than the width and
            // height.
            double yBound = field.Extent.Height - 1;

            // The ambient transaction has a one-hour timeout and is completed only after all
            // trajectories have been converted.
            using (TransactionScope scope = new TransactionScope(
					TransactionScopeOption.Required, TimeSpan.FromHours(1)))
			{
				//
				// Convert soft-tracking trajectories to regular trajectory features
				//
				int numTrajs = 0;
				int numTrajPoints = 0;

				using (IJob job = controller.StartNestedJob(trajs.Length))
				{
					for (int tIdx = 0; tIdx < trajs.Length; tIdx++, job.Advance())
					{
						SoftTrackingTrajectory steTraj = trajs[tIdx];

						// A trajectory whose start and end are both 0 is skipped.
						if (steTraj.StartFrame == 0 && steTraj.EndFrame == 0)
						{
							continue;
						}

						//
						// if the minimum traj length is less than 1, meaning no filtering is applied.
						//
						if (trkRecipe != null && (trkRecipe.MinimumTrajLength >= 1) && (steTraj.FrameCount < trkRecipe.MinimumTrajLength)
							&& (!steTraj.hasEvent()))
						{
							// Trajectories shorter than the channel sub-recipe's minimum length
							// are dropped unless they contain an event; a minimum below 1 keeps
							// all.
							continue;
						}

						// With RemoveUnfinishedTrajectories, any trajectory that reaches the
						// field's last frame is dropped.
						if (recipe.RemoveUnfinishedTrajectories && steTraj.EndFrame == field.BaseSpan - 1)
							continue;

						i = 0;
						fN = 0;
						numTrajs++;
						sTrackPt = null;
						// One row per frame of the trajectory and one column per object
						// measurement; row i is filled for frame StartFrame + i.
						objFeatureCts = new double[steTraj.FrameCount, objMeasures.Length];

						Feature prevFeature = null;
						Feature currFeature = null;

						// s walks the absolute frames while i indexes the trajectory's points from
						// 0.
						for (int s = steTraj.StartFrame; s <= steTraj.EndFrame; s++, i++)
						{
							numTrajPoints++;

							SoftTrackPoint stp = steTraj[i];

							// Each point becomes its own feature at z 0; heads and later points
							// differ only in the tags and names set below.
							currFeature = createFeatureAt(field, stp.XLoc, stp.YLoc, fN, s);

							currFeature.Tags["PrimaryObject"] = true;
							currFeature.Tags["TrackPoint"] = true;
							if (mask != null)
							{
								currFeature.Tags["Mask"] = mask;
							}
							if (mask != null)
							{
								currFeature.Tags["MaskID"] = mask.ID;
							}

							//
							// Set up the new feature
							//

							currFeature.TrackingState = stp.State;

							//
							// Set up the size of feature
							//
							currFeature.TrackBoundingBoxCenter = new PointF(currFeature.XFloat, currFeature.YFloat);
							double radius = recipe.LearnedParams.TrackPointRadius;


							// make sure the selected feature won't go over boundaries
							// adjust the radius on boundaries and corners to make the feature inside the boundaries
							if (currFeature.XFloat - radius < 0)
							{
								// Each clamp compares against the radius left by the previous one,
								// so the result is the smallest distance to any edge. On a
								// 100-pixel field (bound 99), a radius of 5 at (2, 98) becomes 2
								// and then 1.
								radius = currFeature.XFloat;
							}

							if (currFeature.XFloat + radius > xBound)
							{
								radius = xBound - currFeature.XFloat;
							}

							if (currFeature.YFloat - radius < 0)
							{
								radius = currFeature.YFloat;
							}

							if (currFeature.YFloat + radius > yBound)
							{
								radius = yBound - currFeature.YFloat;
							}

							// The radius never drops below 0.5, so even a point on the edge gets a
							// 1x1 extent.
							if (radius < .5)
							{
								radius = .5;
							}

							// Depth and span are kept from the feature; only the XY size follows
							// the clamped radius.
							currFeature.Extent = new FourSpace(radius * 2, radius * 2, currFeature.Depth, currFeature.Span);

							if (currFeature.XYLocation.X != double.NaN && currFeature.XYLocation.Y != double.NaN)
							{
								currFeature.Location = FourCoord.FromXY(currFeature.XYLocation.X, currFeature.XYLocation.Y, currFeature.Location);
							}

							// The first point becomes the head: it carries the learned radius and
							// window size and is the one collected and named.
							if (sTrackPt == null)
							{
								sTrackPt = currFeature;
								sTrackPt.Tags["SoftTrackLearnedRadius"] = learnedRadius;
								sTrackPt.Tags["windSampleSize"] = windSampleSize;

								// remember the first frame of this track
								if (steTraj.Tags.Contains("trackPoint")
									&& steTraj.Tags["trackPoint"] is Feature)
								{
									Feature tp = steTraj.Tags["trackPoint"] as Feature;

									// This means this trajectory is split from its parent.
									// remember the map relationship(traj = parent) for the future use
									trackPointMap[tp] = sTrackPt;
								}
							}

							// Points are chained both ways, so that head-to-tail walks such as the
							// XYZ export can follow Successor links.
							currFeature.Predecessor = prevFeature;

							if (prevFeature != null)
							{
								prevFeature.Successor = currFeature;
							}

							prevFeature = currFeature;

							// Measurements for point i are computed from the native trajectory
							// itself, with the recipe's diffusion window and reference angle.
							measCalcs = SoftTrackingMeasurementsCalculator.CalculateTrackPointMeasurements(
								steTraj, i, objMeasures, recipe.DiffusionWindowSize, recipe.ReferenceDirectionAngle);

							// Names count only the trajectories kept so far, so "Track 1", "Track
							// 2" and so on have no gaps even when earlier ones were skipped.
							if (currFeature == sTrackPt)
							{
								// set the name of the whole track
								sTrackPt.Name = string.Format("Track {0}", currTrackID++);
							}

							ZTRange tRange = new ZTRange(s, s);

							// A map value below 0 leaves the cell at 0; an index past measCalcs
							// does the same through the swallowed exception.
							for (int j = 0; j < soObjMeasMap.Length; j++)
							{
								int mapVal = soObjMeasMap[j];
								if (mapVal >= 0)
								{
									try
									{
										objFeatureCts[i, mapVal] = measCalcs[mapVal];
									}
									catch
									{
										// do nothing
									}
								}
							}

							// A trajectory whose last point has state 15 registers its head under
							// its own ID, so that later trajectories can name it as parent.
							if (s == steTraj.EndFrame)
							{
								if (stp.State == 15)
								{
									newTrackPointMap[steTraj.ID] = sTrackPt;
								}
							}

							// A trajectory whose first point has state 16 looks up its parent by
							// SharingTIndex; only parents converted earlier in array order are
							// found.
							if (s == steTraj.StartFrame)
							{
								if (stp.State == 16)
								{
									Feature parent = newTrackPointMap[stp.SharingTIndex] as Feature;
									if (parent != null)
									{
										// The first child fills Child1LabelID while it is still
										// int.MinValue, and any later child goes to Child2LabelID.
										if (parent.Child1LabelID == int.MinValue)
										{
											parent.Child1LabelID = sTrackPt.Label;
										}
										else
										{
											parent.Child2LabelID = sTrackPt.Label;
										}

										sTrackPt.ParentLabelID = parent.Label;
									}
								}
							}
						}

						if (sTrackPt != null)
						{
							createdTrackPoints.Add(sTrackPt);
							createdTIndex.Add(tIdx);

							// Each head gets its own sample ID; the point series cover
							// StartFrame..EndFrame, one row per frame.
							int sampleID = DataManager.Instance.AcquireSampleID(sTrackPt);

							ZTRange fullTRange = new ZTRange(steTraj.StartFrame, steTraj.EndFrame);
							DataManager.Instance.AddSeries(objMeasures, sampleID, fullTRange, objFeatureCts, true);

							double[] trajMeasCalcs = SoftTrackingMeasurementsCalculator.CalculateTrajectoryMeasurements(
								steTraj, trajMeasures, recipe.ReferenceDirectionAngle);

							// create a list for trajMeasures length. Invalid measures will have value -1.
							double[] trajCorrectMeasures = new double[trajMeasures.Length];
							// Entries mapped to -1 are not copied from the calculator's result.
							for (int p = 0; p < sotjMeasMap.Length; p++)
							{
								if (sotjMeasMap[p] != -1)
									trajCorrectMeasures[sotjMeasMap[p]] = trajMeasCalcs[sotjMeasMap[p]];
							}
							if (trajMeasCalcs != null && trajMeasCalcs.Length > 0)
							{
								DataManager.Instance.AddStats(trajMeasures, sampleID, trajCorrectMeasures);
							}

							itlpObjCtsMap[sTrackPt] = objFeatureCts;	// Dup Meas Frames
						}
					}
				}

				// Completing the scope commits the conversion; an exception before this point
				// leaves the scope uncompleted.
				scope.Complete();
			}

			foreach (Feature traj in createdTrackPoints)
			{
				// When a parent has exactly one linked child, the link is undone on both sides, so
				// only parents with two children keep lineage.
				if (traj.Child1 != null && traj.Child2 == null)
				{
					traj.Child1.Parent = null;
					traj.Child1 = null;
				}
				else if (traj.Child1 == null && traj.Child2 != null)
				{
					traj.Child2.Parent = null;
					traj.Child2 = null;
				}
			}

            // Slot 1 and slot 3 each add intensity measurements from their own channel for the
            // created tracks, when enabled.
            if (recipe.ChannelEnabled[1])
                SoftTrackingMeasurementsCalculator.CalculateIntensityChannelMeasV1(field, 
                    recipe.SampleWindowSize,
                    recipe.LearnedParams.OutsideRingRadius, recipe.LearnedParams.TrackPointRadius, 
                    recipe.DiffusionWindowSize, recipe.ReferenceDirectionAngle, 
                    recipe.ChannelIndexes[1],
                    trackingData, createdTrackPoints, createdTIndex, objMeasures);

            if (recipe.ChannelEnabled[3])
                SoftTrackingMeasurementsCalculator.CalculateIntensityChannelMeasV1(field,
                    recipe.SampleWindowSize, 
                    recipe.LearnedParams.OutsideRingRadius, recipe.LearnedParams.TrackPointRadius,
                    recipe.DiffusionWindowSize, recipe.ReferenceDirectionAngle, 
                    recipe.ChannelIndexes[3],
                    trackingData, createdTrackPoints, createdTIndex, objMeasures);

			//
			// Track data on each layer have to be in a seperate channel-mask trajectories tag so
			// that future retrieval could distinguish them.
			// 
			ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex,
				"Trajectories", createdTrackPoints.ConvertAll(f => f));

			// The list stored in the tag is a new copy made by ConvertAll, so later changes to
			// createdTrackPoints do not reach it.
			return true;
		}

		/// <summary>
		/// Like V1, this rebuilds the field's objects from the native trajectories. It differs in
		/// four ways: measurement names come from named template groups, head points get labels
		/// from a running counter and are imported through ObjectManager, event results and a
		/// per-frame mean of Directedness are recorded, and intensity measurements run over the
		/// whole span.
		/// </summary>
		protected static bool ProcessTrackingDataV2(Field field,
			int channelIndex, int maskIndex,
			SoftTrackingSubRecipe recipe, SoftTrackingDataWrapper trackingData,
			TrackingMeasurementTemplate measurementConfig, int learnedRadius, int windSampleSize, IJobController controller)
		{
			/*
			 * Here we need to handle both the obj measurement and traj measurement
			 */
			field.DeleteObjects();

			int i = 0;
			int fN = 0; // frame NO

			SoftTrackingTrajectory[] trajs = trackingData.Trajectories;

			int idx = 0;

			// A missing template is replaced by a default one, so the name lists below never come
			// from null.
			if (measurementConfig == null)
			{
				measurementConfig = new TrackingMeasurementTemplate();
			}
			// Point measurements come from the "Track Point Measurements" groups DEFAULT, KINETIC
			// and GAUSSIAN FITTING, in the set's enumeration order.
			Set<String> selectss = measurementConfig.GetSelectedFullNames("Track Point Measurements", "DEFAULT", "KINETIC", 
				"GAUSSIAN FITTING");
			String[] objMeasures = new string[selectss.Count];
			i = 0;
			foreach (String selects in selectss)
			{
				objMeasures[i] = string.Intern(selects);
				i = i + 1;
			}


			// Trajectory statistics come from the "Trajectory Measurements" groups DEFAULT,
			// KINETIC and CONFIDENCE.
			Set<String> trajSelects = measurementConfig.GetSelectedFullNames("Trajectory Measurements", 
				"DEFAULT", "KINETIC", "CONFIDENCE");
			String[] trajMeasures = trajSelects.ToArray();
			
			// assumption here is that trajMeasures like objMeasures does not need sorting
			for (i = 0; i < trajMeasures.Length; i++)
			{
				trajMeasures[i] = string.Intern(trajMeasures[i]);

			}

			List<Feature> createdTrackPoints = new List<Feature>();
			List<int> createdTIndex = new List<int>();
			Feature sFeature = null;
			double[] measCalcs = null;
			double[,] objFeatureCts = null;
			int currTrackID = 1;
			Hashtable trackPointMap = new Hashtable();
			Hashtable itlpObjCtsMap = new Hashtable();
			Image mask = ImagingUtility.GetMask(field, channelIndex, maskIndex);
			Hashtable newTrackPointMap = new Hashtable();
			TrackingChannelSubRecipe trkRecipe = (TrackingChannelSubRecipe)recipe.ParentRecipe;

			//
			// Note that the following operations are turned into one single transaction so that we could
			// revert the changes as a whole when an error occurs.
			//

			double xBound = field.Extent.Width - 1;
			double yBound = field.Extent.Height - 1;

			// The learned event flag decides whether "Event Detected" statistics and series are
			// written.
			bool inclEventDetData = recipe.LearnedParams.EventDetectionEnabled;

			double[] directedness = null;
			int[] directednessCount = null;
			int indexofDirectedness = -1;
			// Directedness sums and counts are kept per absolute frame only when that measurement
			// is selected.
			if (selectss.Contains("Directedness")) 
			{
				for (int k = 0; k < objMeasures.Length; k++)
				{
					if ("Directedness".Equals(objMeasures[k]))
					{
						indexofDirectedness = k;
						break;
					}
				}
				if (indexofDirectedness >= 0)
				{
					// Both arrays span the whole field, so every trajectory frame must lie below
					// BaseSpan.
					directedness = new double[field.BaseSpan];
					directednessCount = new int[field.BaseSpan];
				}

			}
			
			// One ambient transaction with a one-hour timeout covers the conversion and the import
			// of heads.
			using (TransactionScope scope = new TransactionScope(
					TransactionScopeOption.Required, TimeSpan.FromHours(1)))
			{
				//
				// Convert soft-tracking trajectories to regular trajectory features
				//
				int numTrajs = 0;
				int numTrajPoints = 0;

				// Heads are collected here and imported in one ImportAll call after all
				// trajectories are converted.
				List<Feature> listToAdd = new List<Feature>();

				using (IJob job = controller.StartNestedJob(trajs.Length))
				{
					for (int tIdx = 0; tIdx < trajs.Length; tIdx++, job.Advance())
					{
						SoftTrackingTrajectory steTraj = trajs[tIdx];

						// Trajectories shorter than 2 frames are skipped; on a field with a single
						// frame the limit is 1.
						int frameCount = Math.Min(field.FrameCount, 2);
						int trajActualFrameNO = (steTraj.EndFrame - steTraj.StartFrame) + 1;

						if (trajActualFrameNO < frameCount)
						{
							continue;
						}

						//
						// if the minimum traj length is less than 1, meaning no filtering is applied.
						//
						if (trkRecipe != null && (trkRecipe.MinimumTrajLength >= 1) && (steTraj.FrameCount < trkRecipe.MinimumTrajLength)
							&& (!steTraj.hasEvent()))
						{
							continue;
						}

						// With RemoveUnfinishedTrajectories, any trajectory that reaches the
						// field's last frame is dropped.
						if (recipe.RemoveUnfinishedTrajectories && steTraj.EndFrame == field.BaseSpan - 1)
							continue;

						i = 0;
						fN = 0;
						numTrajs++;
						sFeature = null;

						// One row per frame of the trajectory; unlike V1, every column j is filled
						// straight from the calculator's result j.
						objFeatureCts = new double[steTraj.FrameCount, objMeasures.Length];

						Feature prevFeature = null;
						Feature currFeature = null;

						for (int s = steTraj.StartFrame; s <= steTraj.EndFrame; s++, i++)
						{
							numTrajPoints++;

							SoftTrackPoint stp = steTraj[i];

							// Each point becomes its own feature at z 0, chained to the previous
							// one below.
							currFeature = createFeatureAt(field, stp.XLoc, stp.YLoc, fN, s);

							currFeature.Tags["PrimaryObject"] = true;
							currFeature.Tags["TrackPoint"] = true;
							if (mask != null)
							{
								currFeature.Tags["Mask"] = mask;
							}
							if (mask != null)
							{
								currFeature.Tags["MaskID"] = mask.ID;
							}

							//
							// Set up the new feature
							//

							currFeature.TrackingState = stp.State;

							//
							// Set up the size of feature
							//
							currFeature.TrackBoundingBoxCenter = new PointF(currFeature.XFloat, currFeature.YFloat);
							// The radius is clamped as in V1: it ends as the smallest distance to
							// any edge, with a floor of 0.5.
							double radius = recipe.LearnedParams.TrackPointRadius;


							// make sure the selected feature won't go over boundaries
							// adjust the radius on boundaries and corners to make the feature inside the boundaries
							if (currFeature.XFloat - radius < 0)
							{
								radius = currFeature.XFloat;
							}

							if (currFeature.XFloat + radius > xBound)
							{
								radius = xBound - currFeature.XFloat;
							}

							if (currFeature.YFloat - radius < 0)
							{
								radius = currFeature.YFloat;
							}

							if (currFeature.YFloat + radius > yBound)
							{
								radius = yBound - currFeature.YFloat;
							}

							if (radius < .5)
							{
								radius = .5;
							}

							currFeature.Extent = new FourSpace(radius * 2, radius * 2, currFeature.Depth, currFeature.Span);

							if (currFeature.XYLocation.X != double.NaN && currFeature.XYLocation.Y != double.NaN)
							{
								currFeature.Location = FourCoord.FromXY(currFeature.XYLocation.X, currFeature.XYLocation.Y, currFeature.Location);
							}

							// The first point becomes the head; the label and name set on it
							// replace the ones given by createFeatureAt.
							if (sFeature == null)
							{
								sFeature = currFeature;
								sFeature.Tags["SoftTrackLearnedRadius"] = learnedRadius;
								sFeature.Tags["windSampleSize"] = windSampleSize;

								// remember the first frame of this track
								if (steTraj.Tags.Contains("trackPoint")
									&& steTraj.Tags["trackPoint"] is Feature)
								{
									Feature tp = steTraj.Tags["trackPoint"] as Feature;

									// This means this trajectory is split from its parent.
									// remember the map relationship(traj = parent) for the future use
									trackPointMap[tp] = sFeature;
								}

								// Generate the label and the name
								sFeature.TrajectoryHead.Label = currTrackID;
								// The counter starts at 1 and advances only for kept trajectories,
								// so labels and names run without gaps.
								sFeature.Name = string.Format("Track {0}", currTrackID++);

								// The head is added to the field and linked to DataManager
								// immediately; ObjectManager receives it with the batch after the
								// loop.
								field.Objects.Add(sFeature);
								sFeature.AddToLinkToDataManager(false);
								listToAdd.Add(sFeature);

							}

							currFeature.Predecessor = prevFeature;

							if (prevFeature != null)
							{
								prevFeature.Successor = currFeature;
							}

							prevFeature = currFeature;

							measCalcs = SoftTrackingMeasurementsCalculator.CalculateTrackPointMeasurements(
								steTraj, i, objMeasures, recipe.DiffusionWindowSize, recipe.ReferenceDirectionAngle);

							ZTRange tRange = new ZTRange(s, s);

							for (int j = 0; j < objMeasures.Length; j++)
							{
								try
								{
									// A result shorter than the column count leaves the remaining
									// cells at 0 through the swallowed exception.
									objFeatureCts[i, j] = measCalcs[j];
								}
								catch
								{
									// do nothing
								}
							}

							// State 15 on a last point and state 16 on a first point link
							// trajectories into parent and children, as in V1.
							if (s == steTraj.EndFrame)
							{
								if (stp.State == 15)
								{
									newTrackPointMap[steTraj.ID] = sFeature;
								}
							}

							if (s == steTraj.StartFrame)
							{
								if (stp.State == 16)
								{
									Feature parent = newTrackPointMap[stp.SharingTIndex] as Feature;
									if (parent != null)
									{
										if (parent.Child1LabelID == int.MinValue)
										{
											parent.Child1LabelID = sFeature.Label;
										}
										else
										{
											parent.Child2LabelID = sFeature.Label;
										}

										sFeature.ParentLabelID = parent.Label;
									}
								}
							}
						}

						if (sFeature != null)
						{
							createdTrackPoints.Add(sFeature);
							createdTIndex.Add(tIdx);

							// The point series cover StartFrame..EndFrame under the head's sample
							// ID.
							int sampleID = DataManager.Instance.AcquireSampleID(sFeature);

							ZTRange fullTRange = new ZTRange(steTraj.StartFrame, steTraj.EndFrame);
							DataManager.Instance.AddSeries(objMeasures, sampleID, fullTRange, objFeatureCts, true);

							double[] trajMeasures2 = SoftTrackingMeasurementsCalculator.CalculateTrajectoryMeasurements(
								steTraj, trajMeasures, recipe.ReferenceDirectionAngle);

							if (trajMeasures2 != null && trajMeasures2.Length > 0)
							{
								DataManager.Instance.AddStats(trajMeasures, sampleID, trajMeasures2);
							}

							// The track gets a 1/0 "Event Detected" statistic from hasEvent, plus
							// a per-frame series when the trajectory provides one.
							if (inclEventDetData)
							{
								DataManager.Instance.AddStat("Event Detected", sampleID, steTraj.hasEvent() ? 1 : 0);
								double[] eventDetectionResults = steTraj.GetTrackPointEvents();
								if (eventDetectionResults != null)
								{
									DataManager.Instance.AddSeries("Event Detected", sampleID, fullTRange, eventDetectionResults, false);
								}
							}

							itlpObjCtsMap[sFeature] = objFeatureCts;	// Dup Meas Frames
							// Each frame of the track adds its Directedness value and one count,
							// indexed by absolute frame.
							if (indexofDirectedness >= 0)
							{
								for (int j = steTraj.StartFrame; j <= steTraj.EndFrame; j++)
								{
									directedness[j] += objFeatureCts[j - steTraj.StartFrame, indexofDirectedness];
									directednessCount[j]++;
								}

							}
						}
					}
				}
				// Heads are passed to ObjectManager together, inside the transaction, after every
				// trajectory has been converted.
				if (listToAdd.Count > 0)
				{
					Feature[] createdTrackPts = new Feature[listToAdd.Count];
					for (i = 0; i < listToAdd.Count; i++)
					{
						createdTrackPts[i] = listToAdd[i];
					}
					ObjectManager.Instance.ImportAll(createdTrackPts);
				}

				scope.Complete();
			}

			// When only one child label is set, the child's ParentLabelID is reset to
			// int.MinValue, so that single-child links are not kept.
			foreach (Feature traj in createdTrackPoints)
			{
				if (traj.Child1LabelID != int.MinValue && traj.Child2LabelID == int.MinValue)
				{
					traj.Child1.ParentLabelID = int.MinValue;
					traj.Child1LabelID = int.MinValue;
				}
				else if (traj.Child1LabelID == int.MinValue && traj.Child2LabelID != int.MinValue)
				{
					traj.Child2.ParentLabelID = int.MinValue;
					traj.Child1LabelID = int.MinValue;
				}
			}
			{
				int firstFrameNO = 0;
				int lastFrameNO = field.BaseSpan - 1;
					// Intensity measurements from slots 1 and 3 run over frames 0..BaseSpan-1,
					// independent of where the tracks lie.
					if (recipe.ChannelEnabled[1])
						SoftTrackingMeasurementsCalculator.CalculateIntensityChannelMeasV2(field, recipe.MeasurementConfig,
							recipe.SampleWindowSize,
							recipe.LearnedParams.TrackZoneWindowSize,
							recipe.LearnedParams.OutsideRingRadius, 
							recipe.LearnedParams.TrackPointRadius,
							recipe.DiffusionWindowSize, 
							recipe.ReferenceDirectionAngle,
							recipe.ChannelIndexes[1],
							trackingData, createdTrackPoints, createdTIndex, 
							objMeasures, firstFrameNO, lastFrameNO);

					if (recipe.ChannelEnabled[3])
						SoftTrackingMeasurementsCalculator.CalculateIntensityChannelMeasV2(field, 
							recipe.MeasurementConfig,
							recipe.SampleWindowSize,
							recipe.LearnedParams.TrackZoneWindowSize,
							recipe.LearnedParams.OutsideRingRadius, 
							recipe.LearnedParams.TrackPointRadius,
							recipe.DiffusionWindowSize, 
							recipe.ReferenceDirectionAngle,
							recipe.ChannelIndexes[3],
							trackingData, createdTrackPoints, createdTIndex, 
							objMeasures, firstFrameNO, lastFrameNO);

				// The field gets a "Mean of Directedness" series. Frames covered by tracks get the
				// average of their values, so two tracks with 0.2 and 0.6 on frame 4 give 0.4;
				// frames without tracks get 0.
				if (indexofDirectedness >= 0)
				{
					int sampleID = DataManager.Instance.AcquireSampleID(field);
					ZTRange fullTRange = new ZTRange(0, field.BaseSpan - 1);
					double[] directednessSeries = new double[field.BaseSpan];
					for (int j = 0; j < field.BaseSpan; j++)
					{
						directednessSeries[j] = directednessCount[j] > 0 ? directedness[j] / directednessCount[j] : 0;
					}
					DataManager.Instance.AddSeries("Mean of Directedness", sampleID, fullTRange, directednessSeries, true).ForFovs = true;
				}

				//
				// Track data on each layer have to be in a seperate channel-mask trajectories tag so
				// that future retrieval could distinguish them.
				// 
				ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex,
					"Trajectories", createdTrackPoints.ConvertAll(f => f));
			}
			// Any failure surfaces as an exception, so a completed run always returns true.
			return true;
		}


		#endregion // Learning

		#region Tuning and Utilities

		/// <summary>
		/// Fills the popup for "TrackObjectsTParams" with a T-range control and hands every other
		/// item to the base class.
		/// </summary>
		public override void OnPopupContainerLoad(BaseItem item)
		{
			ButtonItem Item = item as ButtonItem;
			if (Item == null)
			{
				return;
			}

			Control payload = null;

			String itemName = ToolBarAndMenuManager.Instance.GetItemBaseName(Item.Name);
			switch (itemName)
			{
				case "TrackObjectsTParams":
				{
					//
					// Setup the T-range control load
					//

					ZTRangeControl trangeControl = new ZTRangeControl();
					// The control's bounds come from the first FOV selected in the tree, or 0..0
					// without a selection.
					ObjectTreeView tree = MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView;
					Field fov = (tree.SelectedObjects.Length > 0)
						? tree.SelectedObjects[0] as Field : null;

					trangeControl.TMin = 0;
					trangeControl.TMax = (fov != null) ? fov.BaseSpan - 1 : 0;

					// A range saved by OnPopupContainerUnload in the item's Tag is restored, so
					// the user's last choice reappears.
					trangeControl.Ranges = item.Tag as ZTRange;

					payload = trangeControl;
				}
				break;
			}

			if (payload == null)
			{
				base.OnPopupContainerLoad(item);
				return;
			}

			PopupContainerControl popCtrl = Item.PopupContainerControl;
			popCtrl.Controls.Add(payload);

			// The control sits at the container's client origin, and the container is resized to
			// fit it exactly.
			payload.Location = popCtrl.ClientRectangle.Location;
			popCtrl.ClientSize = payload.Size;
		}

		public override void OnPopupContainerUnload(BaseItem item)
		{
			ButtonItem Item = item as ButtonItem;
			if (Item == null)
			{
				return;
			}

			string itemName = ToolBarAndMenuManager.Instance.GetItemBaseName(item);
			// Saves the control's range into the item's Tag, which OnPopupContainerLoad reads on
			// the next open.
			if (itemName == "TrackObjectsTParams")
			{
				//
				// Pick and save the T-range control unload data
				//
				ZTRangeControl trangeControl = Item.PopupContainerControl.ActiveControl as ZTRangeControl;
				if (trangeControl != null)
				{
					Item.Tag = trangeControl.Ranges;
				}
			}
		}

		#region Incremental Recipe Process/Apply

		/// <summary>
		/// Looks up, for the per-frame path, the images that PerformIncrementalSoftTracking reads
		/// on every call and stores them in the incremental state. It uses the same slots as the
		/// whole-range path, and each missing or invalid required image throws. Unlike that path,
		/// the event image is always taken from the channel, never from a mask.
		/// </summary>
		private static bool GetRequiredImagesForSoftTracking(SoftTrackingSubRecipe recipe,
			SoftTrackingIncrementalData incrementalData, Field fov)
		{
			/*
			 * Confidence/prob image
			 */
			Image confidenceImage = null;
			// Slot 0 is the confidence image and is required.
			int confChanIdx = recipe.ChannelIndexes[0];
			if (confChanIdx >= 0)
			{
				confidenceImage = ImagingUtility.GetChannel(fov, confChanIdx);
			}
			else
			{
				throw new ApplicationException(
					String.Concat("Invalid channel index (", confChanIdx, ") of the confidence image."));
			}

			if (confidenceImage == null)
			{
				throw new ApplicationException(
					String.Concat("Failed to find confidence image at channel ", confChanIdx, "."));
			}

			// The image objects themselves are kept; PerformIncrementalSoftTracking reads one
			// frame from them per call.
			incrementalData.ConfidenceImg = confidenceImage;

			// get original image
			Image originalImage = null;
			int origChanIdx = recipe.ChannelIndexes[4];
			if (origChanIdx >= 0)
			{
				originalImage = ImagingUtility.GetChannel(fov, origChanIdx);
			}
			else
			{
				throw new ApplicationException(
					String.Concat("Invalid channel index (", confChanIdx, ") of the original image."));
			}

			if (originalImage == null)
			{
				throw new ApplicationException(
					String.Concat("Failed to find original image at channel ", confChanIdx, "."));
			}

			incrementalData.OriginalImg = originalImage;

			// motion energy image
			Image motionEnergyImage = null;
			// Motion energy is stored only when slot 2 is enabled; otherwise MotionEnergyImg is
			// not set here.
			if (recipe.ChannelEnabled[2])
			{
				int energyChanIdx = recipe.ChannelIndexes[2];
				if (energyChanIdx >= 0)
				{
					motionEnergyImage = ImagingUtility.GetChannel(fov, energyChanIdx);
				}
				else
				{
					throw new ApplicationException(
						String.Concat("Invalid channel index (", energyChanIdx, ") of the motion energy image."));
				}

				if (motionEnergyImage == null)
				{
					throw new ApplicationException(
						String.Concat("Failed to find motion energy image at channel ", energyChanIdx, "."));
				}

				incrementalData.MotionEnergyImg = motionEnergyImage;
			}

			// event detection image
			Image eventDetectionImage = null;
			// The event image is stored only when slot 5 is enabled; the per-frame step reads it
			// whenever the learned event flag is set.
			if (recipe.ChannelEnabled[5])
			{
				int eventDetChanIdx = recipe.ChannelIndexes[5];
				if (eventDetChanIdx >= 0)
				{
					eventDetectionImage = ImagingUtility.GetChannel(fov, eventDetChanIdx);
				}
				else
				{
					throw new ApplicationException(
						String.Concat("Invalid channel index (", eventDetChanIdx, ") of the event detection image."));
				}

				if (eventDetectionImage == null)
				{
					throw new ApplicationException(
						String.Concat("Failed to find event detection image at channel ", eventDetChanIdx, "."));
				}

				incrementalData.EventDetectionImg = eventDetectionImage;
			}

			// Get the segmentation mask
			Image segmentationMask = null;
			// The segmentation mask must have non-negative indexes and report IsValid, or the run
			// is refused before any frame is tracked.
			if (recipe.UseSegmentationMask == true)
			{
				if (recipe.ChannelIndex >= 0 && recipe.MaskIndex >= 0)
				{
					segmentationMask = ImagingUtility.GetMask(fov, recipe.ChannelIndex, recipe.MaskIndex);
				}
				else
				{
					throw new ApplicationException(
						String.Concat("Invalid channel index (", recipe.ChannelIndex,
						") or mask index (", recipe.MaskIndex, ") of the segmentation mask."));
				}

				if (segmentationMask == null || segmentationMask.IsValid == false)
				{
					throw new ApplicationException(
						String.Concat("Failed to find valid segmentation mask at channel ", recipe.ChannelIndex, "."));
				}

				incrementalData.SegmentationMask = segmentationMask;
			}

			// Failures throw, so a completed lookup always returns true.
			return true;
		}

		/// <summary>
		/// Performs one step of a per-frame run. The first frame only seeds the native track data
		/// and caches that frame's images. Each later frame runs the tracker with the cached images
		/// and the images of currFrameIdx, and then caches the new ones. A failure or the last
		/// frame converts the tracking data into field objects, releases it and removes the field's
		/// incremental state.
		/// </summary>
		public static bool PerformIncrementalSoftTracking(Field field, SoftTrackingIncrementalData incrementalData, SoftTrackingSubRecipe recipe,
			int currFrameIdx, bool isFirstFrame, bool isLastFrame, IJobController controller)
		{

			//
			// Do tracking on original image
			//

			SoftTrackingParamsWrapper learnedParams = null;
			// Without learned parameters the step reports false without touching the state.
			if (recipe.LearnedParams != null)
			{
				learnedParams = recipe.LearnedParams;
			}
			else
			{
				return false;
			}

			// for now we only support two-d processing
			int zStart = 0;

			// The step is fixed at 1, so currFrameIdx is expected to be exactly one past
			// LastProcessedFrame.
			int tProcInterval = 1; // user specified, now it is always consecutive frames

			//
			// find the track points
			//
			SoftTrackingDataWrapper trackingData = incrementalData.TrackingData;

			// The first frame performs no tracking: it seeds the native data and caches its images
			// as the previous frame for the next call.
			if (isFirstFrame)
			{
				Feature[] trackPointsAsFeature = null;
				// perform the initialization 
				if (recipe.UseSeedMask)
				{
					// Seeds come from the mask plane at currFrameIdx; negative indexes leave the
					// seed array null.
					int chanIdx = recipe.ChannelIndex;
					int maskIdx = recipe.MaskIndex;
					if (chanIdx >= 0 && maskIdx >= 0)
					{
						trackPointsAsFeature = getTrackPointsFromMask(field, chanIdx, maskIdx, zStart, currFrameIdx);
					}
				}
				else
				{
					// Seeds from any source other than a mask are refused; the native data is
					// released first.
					if (trackingData != null)
						trackingData.Dispose();

					throw new ApplicationException("Currently soft-tracking can only get seed track points from a mask.");
				}

				// CombineTrajectories fills the native data that the incremental state carries
				// through every later call.
				if (SVCellAlgInterfaceWrapper.CombineTrajectories(trackPointsAsFeature, trackingData) == false)
				{
					if (trackingData != null)
						trackingData.Dispose();

					throw new ApplicationException("Failed to get seed track points from the mask.");
				}

				// The first frame's confidence and original images are cached as the previous
				// images for the next call.
				incrementalData.PrevConfImg = new SVImage(incrementalData.ConfidenceImg.GetPixels(zStart, currFrameIdx, true),
					incrementalData.ConfidenceImg.Width, incrementalData.ConfidenceImg.Height);
				if (incrementalData.PrevConfImg == null)
				{
					if (trackingData != null)
						trackingData.Dispose();

					throw new ApplicationException(
						String.Concat("Failed to get confidence image at frame ", currFrameIdx, "."));
				}

				incrementalData.PrevOrgImg = new SVImage(incrementalData.OriginalImg.GetPixels(zStart, currFrameIdx, true),
					incrementalData.OriginalImg.Width, incrementalData.OriginalImg.Height);
				if (incrementalData.PrevConfImg == null)
				{
					incrementalData.PrevConfImg.Dispose();

					if (trackingData != null)
						trackingData.Dispose();

					throw new ApplicationException(
						String.Concat("Failed to get confidence image at frame ", currFrameIdx, "."));
				}

				if (recipe.UseSegmentationMask)
				{
					// An empty mask block leaves PrevSegMask unset, and the check below then
					// aborts the run with a message naming the frame.
					if (incrementalData.SegmentationMask.IsEmptyBlock(zStart, currFrameIdx) == false)
					{
						incrementalData.PrevSegMask = new SVImage(incrementalData.SegmentationMask.GetPixels(
							zStart, currFrameIdx, true), incrementalData.SegmentationMask.Width, incrementalData.SegmentationMask.Height);
					}

					if (incrementalData.PrevSegMask == null)
					{
						incrementalData.PrevConfImg.Dispose();
						incrementalData.PrevOrgImg.Dispose();

						if (trackingData != null)
							trackingData.Dispose();

						throw new ApplicationException(
							String.Concat("Failed to get mask at frame ", currFrameIdx, "."));
					}
				}

				// Returning here skips the tracker for the first frame.
				return true;
			}

			// The images cached by the previous call are passed in the leading image arguments of
			// SoftTrackApply, and the images of currFrameIdx loaded below follow them.
			SVImage currConfImg = incrementalData.PrevConfImg;
			SVImage currOrgImg = incrementalData.PrevOrgImg;
			SVImage currSegMask = null;
			SVImage prevSegMask = null;

			// Without a segmentation mask both mask slots stay null; with one, an empty block for
			// this frame also leaves its slot null.
			if (recipe.UseSegmentationMask)
			{
				currSegMask = incrementalData.PrevSegMask;
				if (incrementalData.SegmentationMask != null && incrementalData.SegmentationMask.IsEmptyBlock(zStart, currFrameIdx) == false)
				{
					prevSegMask = new SVImage(incrementalData.SegmentationMask.GetPixels(
						zStart, currFrameIdx, true), incrementalData.SegmentationMask.Width, incrementalData.SegmentationMask.Height);
				}
			}

			// Empty blocks leave the frame's original or confidence slot null instead of reading
			// pixels.
			SVImage prevOrgImg = null;
			if (incrementalData.OriginalImg.IsEmptyBlock(zStart, currFrameIdx) == false)
			{
				prevOrgImg = new SVImage(incrementalData.OriginalImg.GetPixels(
					zStart, currFrameIdx, true), incrementalData.OriginalImg.Width, incrementalData.OriginalImg.Height);
			}

			SVImage prevConfImg = null;
			if (incrementalData.ConfidenceImg.IsEmptyBlock(zStart, currFrameIdx) == false)
			{
				prevConfImg = new SVImage(incrementalData.ConfidenceImg.GetPixels(
					zStart, currFrameIdx, true), incrementalData.OriginalImg.Width, incrementalData.OriginalImg.Height);
			}

			// An empty SVImage stands in for a missing event or motion energy image, so the native
			// call always receives an object.
			SVImage currEventDetectionImg = null;
			if (recipe.LearnedParams.EventDetectionEnabled && incrementalData.EventDetectionImg.IsEmptyBlock(zStart, currFrameIdx) == false)
			{
				currEventDetectionImg = new SVImage(incrementalData.EventDetectionImg.GetPixels(
					zStart, currFrameIdx, true), incrementalData.EventDetectionImg.Width, incrementalData.EventDetectionImg.Height);
			}
			else
			{
				currEventDetectionImg = new SVImage();
			}

			SVImage currMotionEnergy = null;
			if (recipe.ChannelEnabled[2] && incrementalData.MotionEnergyImg.IsEmptyBlock(zStart, currFrameIdx) == false)
			{
				currMotionEnergy = new SVImage(incrementalData.MotionEnergyImg.GetPixels(
					zStart, currFrameIdx, true), incrementalData.MotionEnergyImg.Width, incrementalData.MotionEnergyImg.Height);
			}
			else
			{
				currMotionEnergy = new SVImage();
			}

			try
			{
				// One tracker step. isFirstFrame is always false here, because first frames
				// returned earlier; isLastFrame comes from the caller.
				if (!SVCellAlgInterfaceWrapper.SoftTrackApply(currFrameIdx, currOrgImg, currConfImg,
					currSegMask, prevOrgImg, prevConfImg, prevSegMask, currMotionEnergy, currEventDetectionImg,
					trackingData, learnedParams, isFirstFrame, isLastFrame, tProcInterval, recipe.SampleWindowSize))
				{
					// On a false result every image is released, the data tracked so far is still
					// converted into field objects, the state is removed, and the step throws.
					if (currOrgImg != null)
						currOrgImg.Dispose();

					if (currConfImg != null)
						currConfImg.Dispose();

					if (currSegMask != null)
						currSegMask.Dispose();

					if (currMotionEnergy != null)
						currMotionEnergy.Dispose();

					if (currEventDetectionImg != null)
						currEventDetectionImg.Dispose();

					if (prevConfImg != null)
						prevConfImg.Dispose();

					if (prevOrgImg != null)
						prevOrgImg.Dispose();

					if (prevSegMask != null)
						prevSegMask.Dispose();


					// Generate the track points and measurements and display (they will be shown in the next call edit dlg)
					int channelIndex = 0;
					int maskIndex =-1;
					// Partial results are converted into the channel 0 / mask -1 slot before the
					// native data is released.
					ProcessTrackingData(field, channelIndex, maskIndex, recipe, trackingData,
						recipe.MeasurementConfig, recipe.LearnedParams.TrackPointRadius, recipe.SampleWindowSize, controller);
					
					if (trackingData != null)
						trackingData.Dispose();

					field.Tags.Remove("Soft-tracking Incremental Data");

					throw new ApplicationException(
						String.Concat("Failed soft-tracking at frame ", currFrameIdx, "."));
				}

				//
				// Discard the current frame for next frame
				// after trackig finished.
				//
				if (currMotionEnergy != null)
					currMotionEnergy.Dispose();

				// After success, only the images cached by the previous call and this call's
				// per-frame extras are released; the images of currFrameIdx are kept for the next
				// call.
				if (currEventDetectionImg != null)
					currEventDetectionImg.Dispose();

				if (currOrgImg != null)
					currOrgImg.Dispose();

				if (currConfImg != null)
					currConfImg.Dispose();

				if (currSegMask != null)
					currSegMask.Dispose();
			}
			catch(Exception ex)
			{
				// An exception from the tracker gets the same treatment as a false result: images
				// released, partial tracks converted, native data disposed and state removed
				// before rethrowing.
				if (currOrgImg != null)
					currOrgImg.Dispose();

				if (currConfImg != null)
					currConfImg.Dispose();

				if (currSegMask != null)
					currSegMask.Dispose();

				if (currMotionEnergy != null)
					currMotionEnergy.Dispose();

				if (currEventDetectionImg != null)
					currEventDetectionImg.Dispose();

				if (prevConfImg != null)
					prevConfImg.Dispose();

				if (prevOrgImg != null)
					prevOrgImg.Dispose();

				if (prevSegMask != null)
					prevSegMask.Dispose();

				// Generate the track points and measurements and diplay (they will be shown in the next call edit dlg)
				int channelIndex = 0;
				int maskIndex = -1;
				ProcessTrackingData(field, channelIndex, maskIndex, recipe, trackingData,
					recipe.MeasurementConfig, recipe.LearnedParams.TrackPointRadius, recipe.SampleWindowSize, controller);
				
				if (trackingData != null)
					trackingData.Dispose();

				field.Tags.Remove("Soft-tracking Incremental Data");
				throw ex;
			}

			// Note that current frame becomes previous frame
			incrementalData.PrevOrgImg = prevOrgImg;
			// The images of currFrameIdx become the cached previous images, and LastProcessedFrame
			// records the step.
			incrementalData.PrevConfImg = prevConfImg;
			incrementalData.PrevSegMask = prevSegMask;
			incrementalData.LastProcessedFrame = currFrameIdx;

			// On the last frame the cached images are released at once, since no later call will
			// use them.
			if (isLastFrame)
			{
				if (prevConfImg != null)
					prevConfImg.Dispose();

				if (prevOrgImg != null)
					prevOrgImg.Dispose();

				if (prevSegMask != null)
					prevSegMask.Dispose();
			}

			//
			// Generate the track points and measurements and display (they will be shown in the next all edit dlg)
			//
			if (isLastFrame)
			{
				int channelIndex = 0;
				int maskIndex = -1;
				// The last frame converts all tracking data into field objects, then releases the
				// native data and removes the state, so the field is ready for a new run.
				if (ProcessTrackingData(field, channelIndex, maskIndex, recipe, trackingData,
					recipe.MeasurementConfig, recipe.LearnedParams.TrackPointRadius, recipe.SampleWindowSize, controller) == false)
				{
					if (trackingData != null)
						trackingData.Dispose();

					return false;
				}

				if (trackingData != null)
					trackingData.Dispose();

				field.Tags.Remove("Soft-tracking Incremental Data");
			}

			return true;
		}

		#endregion

		#endregion // Tuning and Utilities


		#region Edit Mode

		/// <summary>
		/// True when the "ToggleTrackEditing" toolbar item exists and is checked; a missing item
		/// counts as not editing.
		/// </summary>
		public static bool InEditMode
		{
			get
			{
				ButtonItem itemToggleEdit = ToolBarAndMenuManager.Instance.GetToolBarItem("ToggleTrackEditing") as ButtonItem;

				if (itemToggleEdit != null && itemToggleEdit.Checked == true)
				{
					return true;
				}

				return false;
			}
		}


		/// <summary>
		/// True only when the teaching recipe is a TrackingRecipe whose first channel's first
		/// sub-recipe tracks with a SoftTrackingSubRecipe.
		/// </summary>
		public static bool InSoftTrackingTeachingMode
		{
			get
			{
				bool inSoftTrackingTeachMode = false;

				if (CoreModule.TeachingRecipe is TrackingRecipe)
				{
					TrackingRecipe trkRecipe = CoreModule.TeachingRecipe as TrackingRecipe;

					// The length checks guard the [0] lookups, so a teaching recipe without
					// channels or sub-recipes reads as not soft-tracking.
					if (trkRecipe.ChannelRecipes.Length >= 1
						&& trkRecipe.ChannelRecipes[0].SubRecipes.Length >= 1
						&& trkRecipe.ChannelRecipes[0].SubRecipes[0].TrackingRecipe is SoftTrackingSubRecipe)
					{
						inSoftTrackingTeachMode = true;
					}
				}

				return inSoftTrackingTeachMode;
			}
		}

		#endregion


		#region Event Handling

		/// <summary>
		/// Reacts to learn mode switching while a soft-tracking recipe is being taught. Entering
		/// learn mode checks for exactly one FOV, turns the track editor on and copies the recipe's
		/// model-based flag to it. Leaving learn mode turns the editor off, learns parameters from
		/// the edited tracks and stores them in the recipe.
		/// </summary>
		private void CoreModule_LearnModeChanged(object sender, EventArgs e)
		{
			// only handle the soft-tracking teaching
			if (!InSoftTrackingTeachingMode)
			{
				return;
			}

			// The active frame and its "TrackEditor" tool are required; without them the change is
			// ignored in both directions.
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery == null)
			{
				return;
			}

			TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

			if (editorTool == null)
			{
				return;
			}

			if (CoreModule.InLearnMode)
			{
				// Teaching needs exactly one FOV; otherwise learn mode is switched back off with
				// an error.
				if (frame.FList == null)
				{
					CoreModule.InLearnMode = false;

					MainForm.Error( "No FOV for soft-tracking teaching.");
					return;
				}

				if (frame.FList.Fields.Count != 1)
				{
					CoreModule.InLearnMode = false;

					MainForm.Error("Cannot not perform soft-tracking teaching on multiple FOVs.");
					return;
				}

				// The editor toggle is clicked only when it is not already checked, so entering
				// learn mode twice does not turn editing off.
				if (!InEditMode)
				{
					ButtonItem itemToggleEdit = ToolBarAndMenuManager.Instance.GetToolBarItem("TrackEditor") as ButtonItem;
					if (itemToggleEdit != null && itemToggleEdit.Checked == false)
					{
						ToolBarAndMenuManager.Instance.Click(itemToggleEdit, false);
					}
				}

				// Model-based tracking defaults to off and takes the recipe's setting when a
				// soft-tracking sub-recipe is present.
				TrackingRecipe trkRecipe = CoreModule.TeachingRecipe as TrackingRecipe;

				// Disable the tag of autoTrackingState first since soft-tracking can handle
				// new/continuing track
				editorTool.TrajEditData.UseModeledBasedTracking = false;

				if (trkRecipe != null)
				{
					SoftTrackingSubRecipe softTSubRecipe = trkRecipe.ChannelRecipes[0].SubRecipes[0].TrackingRecipe as SoftTrackingSubRecipe;
					if (softTSubRecipe != null)
					{
						editorTool.TrajEditData.UseModeledBasedTracking = softTSubRecipe.UseModeledBasedTracking;
					}
				}
			}
			else
			{
				// just toggle the editing mode off
				ButtonItem itemToggleEdit = ToolBarAndMenuManager.Instance.GetToolBarItem("TrackEditor") as ButtonItem;
				// Leaving learn mode clicks the editor toggle only when it is checked, so editing
				// ends exactly once.
				if (itemToggleEdit != null && itemToggleEdit.Checked == true)
				{
					ToolBarAndMenuManager.Instance.Click(itemToggleEdit, false);
				}

				TrackingRecipe trkRecipe = CoreModule.TeachingRecipe as TrackingRecipe;
				SoftTrackingSubRecipe softTSubRecipe = null;
				if (trkRecipe != null)
				{
					softTSubRecipe = trkRecipe.ChannelRecipes[0].SubRecipes[0].TrackingRecipe as SoftTrackingSubRecipe;
				}

				// the soft-tracking recipe shouldn't be null as the switching button will be disabled
				if (softTSubRecipe == null)
				{
					softTSubRecipe = new SoftTrackingSubRecipe();
					trkRecipe.ChannelRecipes[0].SubRecipes[0].TrackingRecipe = softTSubRecipe;
				}

				SoftTrackingParamsWrapper learnedParams = null;
				int[] radii = null;

				// Learning uses every frame (tFreq 1), with the recipe's sample window and
				// track-point radius as the user radius.
				int tFreq = 1;
				try
				{
					// A failed teaching reports the reason and leaves the recipe's learned
					// parameters unchanged.
					learnedParams = learnSoftTracking(softTSubRecipe,
						frame.FList.Fields, editorTool.TrajEditData, tFreq,
						softTSubRecipe.SampleWindowSize,
						softTSubRecipe.LearnedParams.TrackPointRadius, ref radii);
				}
				catch (Exception ex)
				{
					MainForm.Error( "Failed to finish soft-tracking teaching. " +
						"\nReason: " + ex.Message);
					return;
				}

				// Set the learned parameters
				if (learnedParams != null)
				{
					// The new parameters replace the recipe's, and the user-defined values and the
					// display are refreshed from them.
					softTSubRecipe.LearnedParams = learnedParams;

					// upload user defined parameters to the UI
					softTSubRecipe.UpdateUserDefinedParameters();

					// Display the parsed result with values
					softTSubRecipe.Display();
				}
			}
		}

		/// <summary>
		/// When a recognition frame goes away, an active editing session of its "TrackEditor" tool
		/// is stopped, deactivated and cleared.
		/// </summary>
		private void HandleFrameDisposed(Object sender, EventArgs e)
		{
			RecognitionFrame frame = sender as RecognitionFrame;

			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery == null)
			{
				return;
			}

			TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

			if (editorTool == null)
			{
				return;
			}

			if (editorTool.TrajEditData.EditingEnabled == true)
			{
				editorTool.TrajEditData.StopTrackEditingSection();
				editorTool.Active = false;
				editorTool.Clear();
			}
		}

		#endregion



		/// <summary>
		/// Creates a 3x3 track point at the rounded position with the track-point tags, learned
		/// radius 6 and state 1. AddObject notifies listeners, unlike the plain add in
		/// createFeatureAt. No label or name is assigned.
		/// </summary>
		public static Feature CreateTrackPtAt(Field fov, double x, double y, int z, int t)
		{
			RectangleF rect = new RectangleF((int)Math.Round(x) - 1, (int)Math.Round(y) - 1, 3, 3);
			Feature feat = new Feature(null, null, rect);

			feat.Type = FeatureType.Marker;
			feat.Field = fov;
			feat.Location = FourCoord.FromXY(x, y, feat.Location);
			feat.Location = FourCoord.FromZT(z, t, feat.Location);
			feat.Tags["PrimaryObject"] = true;
			feat.Tags["TrackPoint"] = true;
			feat.Tags["SoftTrackLearnedRadius"] = 6;

			feat.TrackingState = 1;

			fov.AddObject(feat);	// Notify auto shapes

			return feat;
		}

		/// <summary>
		/// Same point setup as CreateTrackPtAt, but the field's object list is left untouched, so
		/// the caller decides when and how to add it.
		/// </summary>
		public static Feature CreateTrackPtWithoutAddingToFOV(Field fov, double x, double y, int z, int t)
		{
			RectangleF rect = new RectangleF((int)Math.Round(x) - 1, (int)Math.Round(y) - 1, 3, 3);
			Feature feat = new Feature(null, null, rect);

			feat.Type = FeatureType.Marker;
			feat.Field = fov;
			feat.Location = FourCoord.FromXY(x, y, feat.Location);
			feat.Location = FourCoord.FromZT(z, t, feat.Location);
			feat.Tags["PrimaryObject"] = true;
			feat.Tags["TrackPoint"] = true;
			feat.Tags["SoftTrackLearnedRadius"] = 6;

			feat.TrackingState = 1;

			return feat;
		}

		/// <summary>
		/// Sets a point's state from its place in the track and from movement. A first point is
		/// detached from its predecessor and marked new, a last point is marked as end, and any
		/// other point is unstable or stable depending on whether its XY differs from its
		/// predecessor's. A point that is both first and last is marked new.
		/// </summary>
		public static void UpdateTrackPointState(bool isFirstFrame, bool isLastFrame, Feature trajPoint)
		{
			if (trajPoint == null)
			{
				return;
			}

			if (isFirstFrame == true)
			{
				trajPoint.Predecessor = null;
			}

			if (isFirstFrame == true)
			{
				trajPoint.TrackingState = TrajectoryPoint.ALG_NEW_SL_STATE_VAL();
			}
			else if (isLastFrame == true)
			{
				trajPoint.TrackingState = TrajectoryPoint.ALG_END_SL_STATE_VAL();
			}
			else
			{
				// A middle point without a predecessor keeps its current state.
				Feature prevFeature = trajPoint.Predecessor;
				if (prevFeature != null)
				{
					if (prevFeature.Location.X != trajPoint.Location.X ||
						prevFeature.Location.Y != trajPoint.Location.Y)
					{
						trajPoint.TrackingState = TrajectoryPoint.ALG_UNSTABLE_STATE_VAL();
					}
					else
					{
						trajPoint.TrackingState = TrajectoryPoint.ALG_STABLE_STATE_VAL();
					}
				}
			}

			//
			// Adjust the sucessor's tracking state if necessary
			//
			if (trajPoint.Successor != null)
			{
				// The successor, if any, is re-marked against this point, so that moving or
				// inserting a point keeps its neighbour's state consistent. For example, a
				// successor at (5, 5) after a point at (5, 5) is stable.
				if (trajPoint.Successor.Location.X != trajPoint.Location.X ||
					trajPoint.Successor.Location.Y != trajPoint.Location.Y)
				{
					trajPoint.Successor.TrackingState = TrajectoryPoint.ALG_UNSTABLE_STATE_VAL();
				}
				else
				{
					trajPoint.Successor.TrackingState = TrajectoryPoint.ALG_STABLE_STATE_VAL();
				}
			}
		}


		/// <summary>
		/// This and each of the following command handlers look up the active RecognitionFrame's
		/// gallery tool named "TrackEditor" and forward one editing command to it. A missing frame,
		/// gallery or tool makes the call do nothing, and the BaseItem argument is not read.
		/// </summary>
		public void OnEndTrajectory(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnEndTrajectory();
				}
			}
		}

		public void OnMoveTrackPoint(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnMoveTrackPoint();
				}
			}
		}

		public void OnSetAsDiffuseState(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnSetAsDiffuseState();
				}
			}
		}

		public void OnSetAsIdleState(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnSetAsIdleState();
				}
			}
		}

		public void OnSetAsDirectionalState(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnSetAsDirectionalState();
				}
			}
		}

		public void OnDeleteTrajectory(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnDeleteTrajectory();
				}
			}
		}

		[Spec(1597)]
		public void OnCreateNewTrajectory(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;

			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnCreateNewTrajectory();
				}
			}
		}

		public void OnDeletePoint(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnDeletePoint();
				}
			}
		}

		public void OnConnectLineage(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnConnectLineage();
				}
			}
		}

		public void OnDisconnectLineage(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnDisconnectLineage();
				}
			}
		}

		public void OnExtendTrack(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnExtendTrack();
				}
			}
		}

		public void OnHideTrajectory(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnHideTrajectory();
				}
			}
		}

		public void OnUnhideTrajectories(BaseItem item)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (frame == null)
			{
				return;
			}

			FieldGallery gallery = frame.Gallery;

			if (gallery != null)
			{
				TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

				if (editorTool != null)
				{
					editorTool.OnUnhideTrajectory();
				}
			}
		}

		/// <summary>
		/// Replaces a field's tracks with those in a CSV written in the location layout of
		/// ExportTrackLocationsCsv. Each row becomes a chain of track points, and measurements are
		/// then recalculated through the active frame's track editor. Without an active recognition
		/// frame, nothing is read or changed.
		/// </summary>
		public static void LoadTrackLocationsFromCSV(Field fov, string csvFilePath)
		{
			RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
			if (frame == null)
			{
				return;
			}

			string[,] csvData = null;
			try
			{
				// Any read error is reported as a load failure with the path; the original
				// exception is not attached.
				csvData = TableUtil.ReadCsv(csvFilePath);
			}
			catch
			{
				throw new ApplicationException("Failed to load CSV file: " + csvFilePath + ".");
			}

			if (csvData == null)
			{
				throw new ApplicationException("Invalid CSV file: " + csvFilePath + ".");
			}

			int numRows = csvData.GetLength(0);
			int numCols = csvData.GetLength(1);
			// The column count must give one X/Y pair per frame after the name column. Integer
			// division lets both 2*BaseSpan+1 and 2*BaseSpan+2 columns pass; for a 3-frame field,
			// 7 or 8 columns are accepted.
			int FOVFrameNO = (numCols - 1) / 2;	// consider the Name col first
			if (FOVFrameNO != fov.BaseSpan)
			{
				throw new ApplicationException("Invalid track data for FOV (" + fov.Name + ").");
			}

			// The deletion is committed in its own scope before any row is parsed, so a failure
			// while building tracks leaves the field without its old objects.
			using (TransactionScope scope1 = new TransactionScope(
				TransactionScopeOption.Required, TimeSpan.FromHours(1)))
			{
				// Remove the existing track objects of it
				fov.DeleteObjects();

				scope1.Complete();
			}

			using (TransactionScope scope2 = new TransactionScope(
				TransactionScopeOption.Required, TimeSpan.FromHours(1)))
			{
				// Row 0 is the header and is skipped; each later row becomes one track.
				for (int j = 1; j < numRows; j++)
				{
					Msg.Write( "At row " + j + "\n");

					//
					// now let's parse the strings
					//
					int startFrame = 0;
					int endFrame = 0;
					// Both arrays span the whole field, so that index k is the frame number.
					double[] xLocations = new double[FOVFrameNO];
					double[] yLocations = new double[FOVFrameNO];
					string name = csvData[j, 0];
					int k = 0;
					int p = 0;
					for (k = 0; k < FOVFrameNO; k++)
					{
						// Frame k is read from columns 2k+1 and 2k+2, the inverse of the export
						// layout. Parsing uses the current culture, as does the ToString used by
						// the export.
						p = k * 2 + 1;

						try
						{
							// Cells that fail to parse, such as empty gap cells, are marked as
							// no point.
							xLocations[k] = Convert.ToDouble(csvData[j, p]);
							yLocations[k] = Convert.ToDouble(csvData[j, p + 1]);
						}
						catch
						{
							// The failure is caught per frame, so one bad cell marks only that
							// frame as having no point.
							xLocations[k] = -1;
							yLocations[k] = -1;
						}
					}

					//
					// Since this CSV could be a modified one, it could 
					// contain some frames of no data, then we ignore those frames.
					//
					k = 0;
					// The track runs from the first to the last frame whose X is not negative; Y
					// is not checked. A row with no usable X leaves both ends at 0, and one point
					// at frame 0 with coordinates -1 is created.
					for (k = 0; k < FOVFrameNO; k++)
					{
						if (xLocations[k] >= 0)
						{
							startFrame = k;
							break;
						}
					}
					k = FOVFrameNO - 1;
					for (; k >= 0; k--)
					{
						if (xLocations[k] >= 0)
						{
							endFrame = k;
							break;
						}
					}

					// now let's create the soft tracks
					Feature feature = null;
					// Frames between the ends are created even when they had no data, so such gaps
					// become points at -1, -1.
					k = startFrame;
					for (; k <= endFrame; k++)
					{
						// Points are added with notification; only the head receives the row's
						// name.
						Feature createdFeature = CreateTrackPtAt(fov, xLocations[k], yLocations[k], 0, k);

						if (k == startFrame)
						{
							createdFeature.Name = name;
							feature = createdFeature;
						}
						else
						{
							// Linking happens before the state update below, so each new point
							// already sees its predecessor and has no successor yet.
							feature.Successor = createdFeature;
							createdFeature.Predecessor = feature;
							feature = createdFeature;
						}

						//
						// update the information for the track points created
						// according to the csv data as the last step
						//
						UpdateTrackPointState((k == startFrame), (k == endFrame), createdFeature);
					}
				}

				scope2.Complete();
			}

			{
				// Measurements need the active frame's "TrackEditor" tool; without it, the tracks
				// are loaded but no measurements are computed.
				FieldGallery gallery = frame.Gallery;

				if (gallery != null)
				{
					TrackComposeTool editorTool = gallery.GetTool("TrackEditor") as TrackComposeTool;

					if (editorTool != null)
					{
						// The fixed channel 0 / mask -1 pair matches the slot used by the tracking
						// paths; the window sample size of 0 and the z proximity jump of 10 are
						// passed unchanged to the editor.
						int chanIdx = 0;
						int maskIdx = -1;
						int refMaskZProxJump = 10;
						int windSampleSize = 0;

						editorTool.CalculateEditedTrajsMeasurements(fov.GetTrajectoriesArray(),
							fov, chanIdx, maskIdx, refMaskZProxJump, windSampleSize, new DummyJobController());
					}
				}

				// ObjectManager is told about the field once, after all rows are loaded and
				// measured.
				ObjectManager.Instance.Update(fov);
			}
		}

	}
}
