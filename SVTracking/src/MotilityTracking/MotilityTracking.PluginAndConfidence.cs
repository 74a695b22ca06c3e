/*
 * Tracks objects frame by frame over a time range of a field's image and mask sequences, visiting
 * frames tStart to tStop in steps of tFreq. It does so either by calling an external tracking
 * plugin on consecutive frame pairs or by running a confidence-image tracker that keeps a rolling
 * pipeline of seed masks before a separate post-processing pass. Both paths report progress
 * through nested jobs, stop at the first failing frame and hand the accumulated tracking data to a
 * processing routine. SetMotilityTrackingParams copies recipe settings into the parameter object
 * that the confidence path passes on every native call, and SetMotilityPolarState turns selected
 * measurement names into polar flags. SetupPreviousMotilityData rebuilds trajectories for frames
 * before tStart from existing field features and replays measurements over them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;


using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;

using DravoNia.Modeling.Documentation;

using DravoNia.Recipe;

using DravoNia.Utility;

using DravoNia.Imaging;
using DravoNia.Imaging.Processors;

using FENDEVO;

using AlgInterface_m;

using TrackingPlugin_m;
using MotilityTracking_m;

using SVCell.CyriRex;
using SVCell.CyriRex.Analysis;
using ValbeVio.SVTracking;
using ValbeVio.SVTracking.Recipes;

using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVTracking.MotilityTracking
{
	public partial class MotilityTracking : SVModule
	{
		/// <summary>
		/// Returns true only when every frame pair, the final tracking update, any short-trajectory
		/// removal and the tracked-object processing all succeed; a null image sequence or recipe,
		/// a failed parameter load, an empty frame or an exception gives false.
		/// </summary>
		public static bool TrackFramesPlugin(Field field, int channelIndex, int maskIndex, Image imageSequence, Image maskSequence, PluginTrackingSubRecipe recipe, int tStart, int tStop, int tFreq, IJobController controller)
		{
			if (imageSequence == null)
			{
				return false;
			}

			if (recipe == null)
			{
				return false;
			}

			int sequenceIndex = 0;

			int retVal = 0;

			// The plugin parameters are loaded from the recipe's file before any image is
			// allocated, so a nonzero result aborts with nothing to dispose.
			retVal = TrackingPluginWrapper.LoadParameters_m(recipe.ParameterFilePath);

			if(retVal != 0)
			{
				MainForm.Error("LoadParameters function returned ERROR.");

				return false;
			}

			bool hasError = false;

			int tIndex = 0;

			// Number of sampled frames, rounded up: tStart 0, tStop 10, tFreq 3 gives ceil(11 / 3)
			// = 4 frames (0, 3, 6, 9).
			int frameCount = (int)Math.Ceiling((tStop - tStart + 1) / (double)(tFreq));

			Image resultMasks = null;

			SVImage prevMask = null;
			SVImage prevImage = null;
			SVImage segMask = null;

			// The outer job is advanced once after tracking and once more only if short-trajectory
			// removal runs.
			using (IJob job = controller.StartNestedJob(3))
			{
				using (MotilityTrackingDataWrapper trackingData = new MotilityTrackingDataWrapper())
				{
					Dictionary<int, Feature> trackIdsToFeatures = new Dictionary<int, Feature>();

					try
					{
						// Blank images the size of the sequences act as the previous frame for the
						// first pair; segMask is the buffer the plugin fills with each frame's
						// segmentation.
						prevMask = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
						prevImage = new SVImage(imageSequence.Width, imageSequence.Height, imageSequence.Precision);

						segMask = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);

						using (IJob innerJob = controller.StartNestedJob(frameCount, "Tracking frames..."))
						{
							for (int t = tStart; t <= tStop; t += tFreq)
							{
								if (maskSequence.IsEmptyBlock(sequenceIndex, t) || imageSequence.IsEmptyBlock(sequenceIndex, t))
								{
									MainForm.Error("The image or mask is empty at frame {0}/{1}.", t, sequenceIndex);

									return false;
								}

								// These using blocks take over the previous frame's images:
								// prevMask and prevImage are reassigned to the current frame
								// inside, so the old pair is passed to the plugin as the earlier
								// frame and then disposed at the end of the iteration.
								using (SVImage tempMaskSegFailure = prevMask)
								{
									using (SVImage tempPrevImageSegFailure = prevImage)
									{
										MainForm.Debug("Processing frame {0} (t = {1})", tIndex, t);

										prevMask = new SVImage(maskSequence.GetPixels(sequenceIndex, t, true), maskSequence.Width, maskSequence.Height);
										prevImage = new SVImage(imageSequence.GetPixels(sequenceIndex, t, true), imageSequence.Width, imageSequence.Height);

										// tIndex is the 0-based count of processed frames, not the
										// time index t; trackingData accumulates trajectory state
										// across every call.
										retVal = TrackingPluginWrapper.TrackFramePair_m
										(
											tIndex,
											tempPrevImageSegFailure,
											tempMaskSegFailure,
											prevImage,
											prevMask,
											segMask,
											trackingData
										);

										if (retVal != 0)
										{
											hasError = true;

											MainForm.Error("TrackFramePair function returned ERROR at frame {0}.", t);

											// Breaking here still disposes the previous pair
											// through the using blocks, and UpdateTracking_m below
											// still runs.
											break;
										}

										MainForm.Debug("Finished processing frame {0} (t = {1})", tIndex, t);

										// resultMasks is created on the first successful frame, so
										// a failure on the very first frame leaves it null and the
										// method returns false further down without touching the
										// field.
										if (resultMasks == null)
										{
											resultMasks = maskSequence.Clone(false, true);

											resultMasks.Precision = segMask.Precision;
										}

										segMask.ConvertFromSVImage(resultMasks, sequenceIndex, t);
									}
								}

								++tIndex;

								innerJob.Advance();
							}

							// Called once after the loop to finish the accumulated tracking data,
							// even when a frame failed.
							retVal = TrackingPluginWrapper.UpdateTracking_m(trackingData);

							if (retVal != 0)
							{
								hasError = true;

								MainForm.Error("UpdateTracking function returned ERROR.");
							}
						}

						job.Advance();
					}
					catch (Exception e)
					{
						MainForm.Error("Exception encountered during tracking: {0}", e.Message);

						return false;
					}
					finally
					{
						// Disposes the last frame pair on every exit from the try, including the
						// early return for an empty frame.
						if (prevMask != null)
						{
							prevMask.Dispose();
						}

						if (prevImage != null)
						{
							prevImage.Dispose();
						}
					}

					if (!hasError)
					{
						int minTrajLength = ((TrackingChannelSubRecipe)recipe.ParentRecipe).MinimumTrajLength;

						// Removal runs only for a minimum above 1 and a field span longer than it;
						// for example minimum 3 with span 10 runs, minimum 1 is skipped.
						if (minTrajLength > 1 && field.BaseSpan > minTrajLength)
						{
							using (IJob innerJob = controller.StartNestedJob(frameCount, "Post-processing..."))
							{
								for (int t = tStart; t <= tStop; t += tFreq)
								{
									// Each sampled result frame is reloaded, stripped of masks
									// whose trajectory is shorter than the minimum according to
									// trackingData, and written back at the same t.
									segMask = resultMasks.GetSVImage(sequenceIndex, t);

									Msg.Debug("Removing short trajectory masks...");

									if (!SVCellAlgInterfaceWrapper.RemoveShortTrajectoryMasks(t, segMask, trackingData, minTrajLength))
									{
										hasError = true;

										MainForm.Error("Error encountered on frame {0}.", t);

										break;
									}

									segMask.ConvertFromSVImage(resultMasks, sequenceIndex, t);

									++tIndex;

									innerJob.Advance();
								}
							}

							job.Advance();
						}
					}

					if (resultMasks == null)
					{
						return false;
					}

					// Every frame of resultMasks still left as an empty block is filled with the
					// original mask frame, so the inserted mask has data at each time point.
					for (int t = 0; t < resultMasks.Span; t++)
					{
						if (resultMasks.IsEmptyBlock(sequenceIndex, t))
						{
							prevMask = maskSequence.GetSVImage(sequenceIndex, t);
							segMask = resultMasks.GetSVImage(sequenceIndex, t);

							SVImageProcessor.Default.CopyImage(prevMask, segMask);

							segMask.ConvertFromSVImage(resultMasks, sequenceIndex, t);
						}
					}

					// This insertion and removal run even after a frame error, so the partial
					// results replace the field's mask; only the object processing below is
					// skipped.
					field.InsertMask(resultMasks, channelIndex, maskIndex);
					field.RemoveMask(channelIndex, maskIndex + 1);

					if (!hasError)
					{
						Msg.Debug("Processing tracked objects...");

						// Trajectories are read from the plugin's tracking data; a failure here
						// only marks the result as false.
						if (!processTrackedObjects(field, channelIndex, maskIndex, trackingData.ManagedTrajectories, recipe, tStart, tStop, tFreq, controller))
						{
							hasError = true;
						}
					}
				}
			}

			// The LUT colouring tag is set on any path that reaches this point, including when
			// hasError is true, but not after the early returns.
			ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, "ColorByLUT", bool.TrueString);

			return !hasError;
		}

		/// <summary>
		/// Does nothing when tStart is 0; otherwise loads trajectories and measurements for frames
		/// 0 to tStart - 1 into trackingData and maps each trajectory ID to its first feature in
		/// tracksToFeatures.
		/// </summary>
		private static void SetupPreviousMotilityData(int channelIndex, int maskIndex, MotilityTrackingDataWrapper trackingData, Dictionary<int, Feature> tracksToFeatures, Field field, int tStart, int tStop)
		{
			if (tStart == 0)
			{
				return;
			}

			List<MotilityTrajectory> tracks = new List<MotilityTrajectory>();

			// Assume the labels in mask are consistent with tracking indices.
			// Relabel masks to make sure the assumption holds.

			Image labelImg = field.GetMask(channelIndex, maskIndex);

			// Frame tStart - 1 is copied before the whole label image is relabeled, then given its
			// own 8-connected component labeling and written back, so that frame ends with the
			// CCLabel result.
			SVImage tempFrame = new SVImage(labelImg.GetPixels(0, tStart - 1, true), labelImg.Width, labelImg.Height);
			FendevoRowWiseProcessor.Default.Labeling8(labelImg, ref labelImg, false);
			SVImageProcessor.Default.CCLabel(8, tempFrame, tempFrame, new SVConnComponentsResult(), tempFrame.Precision);
			labelImg.SetPixels(0, tStart - 1, tempFrame.GetData());

			foreach (Feature feature in field.GetTrajectories())
			{
				Feature firstFeature = feature;

				if (firstFeature.T <= tStart - 1)
				{
					// The trajectory is clipped to end before tStart: a track from t = 2 to 10
					// with tStart 6 gets EndFrame 5 and FrameCount 4, while its capacity comes
					// from the full track extent.
					MotilityTrajectory mt = new MotilityTrajectory(firstFeature.GetTrackRange().T.Extent);

					mt.StartFrame = firstFeature.T;
					mt.EndFrame = Math.Min(firstFeature.GetTrackRange().T.Max, tStart - 1);
					mt.FrameCount = mt.EndFrame - mt.StartFrame + 1;
					mt.ID = firstFeature.Label;
					mt.MaxLength = mt.FrameCount;

					Feature curFeature = firstFeature;
					int i = 0;

					// Follows the successor chain one point per step; t counts steps from
					// StartFrame, so at most tStart - StartFrame points are filled, or fewer if
					// the chain ends early.
					for (int t = mt.StartFrame; curFeature != null && t < tStart; curFeature = curFeature.Successor)
					{
						mt[i].XLoc = curFeature.X;
						mt[i].YLoc = curFeature.Y;
						mt[i].ZLoc = curFeature.Z;

						mt[i].FrameNum = curFeature.T;

						RectangleF rect = curFeature.GetBoundingBox();
						mt[i].RoiX0 = rect.X;
						mt[i].RoiX1 = rect.X + rect.Width;
						mt[i].RoiY0 = rect.Y;
						mt[i].RoiY1 = rect.Y + rect.Height;

						mt[i].TrajPos = i;
						// Points carry the feature's mask colour as ID, while the trajectory
						// itself uses the feature Label.
						mt[i].ID = (int)curFeature.GetMaskColorOfFeature();
						mt[i].State = 1;

						t++;
						i++;
					}

					tracks.Add(mt);

					// A repeated Label overwrites the earlier entry, so the map keeps the last
					// feature seen for that ID.
					tracksToFeatures[mt.ID] = feature;
				}
			}

			trackingData.Trajectories = tracks.ToArray();

			Image alt = field.Channels[channelIndex] as Image;

			// Measurements are replayed for every frame before tStart using the channel image and
			// the relabeled mask; firstFrame is true only at t = 0, and the first failing frame
			// stops the replay with only a logged error.
			for (int t = 0; t < tStart; t++)
			{
				using (SVImage curMask = new SVImage(labelImg.GetPixels(0, t, true), labelImg.Width, labelImg.Height))
				{
					using (SVImage curImage = new SVImage(alt.GetPixels(0, t, true), alt.Width, alt.Height))
					{
						bool firstFrame = t == 0;
						bool polarFlag = false;

						if (!SVCellAlgInterfaceWrapper.CalMotilitiyMeasurements(t, curImage, curMask, trackingData, firstFrame, polarFlag, false, false))
						{
							Msg.Error("Error retracking encountered on frame {0}.", t);

							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// A null measurement config yields an empty name set. The polar flag sets both outputs and
		/// the local polar flag sets only doPolar. The flags are only ever switched on, so values
		/// passed in as true stay true.
		/// </summary>
		private static ISet<string> SetMotilityPolarState(MotilityTrackingSubRecipe recipe, ref bool doPolar, ref bool doPolarLocal)
		{
			ISet<string> names;

			if (recipe.MeasurementConfig == null)
			{
				names = new HashSet<string>();
			}
			else
			{
				names = recipe.MeasurementConfig.GetSelectedNames();
			}

			if (checkPolarFlag(names))
			{
				doPolar = true;
				doPolarLocal = true;
			}

			if (!doPolar && checkPolarLocalFlag(names))
			{
				doPolar = true;
			}

			return names;
		}

		/// <summary>
		/// Copies recipe settings one to one; minTrajLengthForMerge comes from the parent recipe,
		/// so ParentRecipe must be a TrackingChannelSubRecipe or the cast throws.
		/// </summary>
		[Spec(1584)]
		public static void SetMotilityTrackingParams(MotilityTrackingSubRecipe recipe, MotilityTrackingParamsWrapper trackingParameters)
		{
			trackingParameters.minObjectSize = recipe.MinObjectSize;
			trackingParameters.maxObjectSize = recipe.MaxObjectSize;
			trackingParameters.splitThreshold = recipe.SplitThreshold;
			trackingParameters.mergeThreshold = recipe.MergeThreshold;
			trackingParameters.cutUsingCentroids = recipe.CutUsingCentroids;
			trackingParameters.ignoreSmallMatches = recipe.IgnoreSmallMatches;
			trackingParameters.uniqueMutualMatchesOnly = recipe.UniqueMutualMatchesOnly;
			trackingParameters.objToObjOverlap = recipe.ObjToObjOverlap;

			trackingParameters.mergeOption = recipe.MergeOption;

			trackingParameters.allowSplit = recipe.AllowSplit;
			trackingParameters.sizeConstraintPct = recipe.SizeConstraintPct;

			trackingParameters.minTrajLengthForMerge = ((TrackingChannelSubRecipe)recipe.ParentRecipe).MinimumTrajLength;
			trackingParameters.removeShortTrackWhenMerging = recipe.RemoveShortTrackWhenMerging;
			trackingParameters.detect3DContacts = recipe.Detect3DSingleChannelContacts;
			trackingParameters.minFramesToBecomeClustered = recipe.MinFramesToBecomeClustered;

			trackingParameters.maxSearchRange = recipe.MaxSearchRange;

			trackingParameters.trackWithConfidenceImg = recipe.TrackWtihConfidenceImageEnabled;
			trackingParameters.trackWithConfidenceType = recipe.TrackWtihConfidenceType;

			trackingParameters.bimodalThresholdOffset = recipe.BimodalThresholdOffset;
			trackingParameters.seedContrastThreshold = recipe.SeedContrastThreshold;
			trackingParameters.stabilityFrames = recipe.StabilityFrames;
			trackingParameters.minSeedSize = recipe.MinSeedSize;
			trackingParameters.smoothingKernelSize = recipe.SmoothingKernelSize;
			trackingParameters.confScaleFactor = recipe.ConfScaleFactor;
			trackingParameters.maskShrinkingKernelSize = recipe.MaskShrinkingKernelSize;

			trackingParameters.considerOpticalFlowOnChannelImage = recipe.ConsiderOpticalFlow;
		}

		/// <summary>
		/// Runs a tracking pass that writes seed masks back into seedMaskSequence, then a
		/// post-processing pass over the same frames, then processes the tracked objects; returns
		/// false on null inputs, an empty frame, the first failing frame, any exception or a
		/// processing failure.
		/// </summary>
		public static bool TrackFramesOnConfidence(Field field, int channelIndex, int maskIndex, Image imageSequence, Image maskSequence, Image confidenceImageSequence, Image seedMaskSequence, Image seedCandidateMaskSequence, MotilityTrackingSubRecipe recipe, int tStart, int tStop, int tFreq, IJobController controller)
		{
			if (imageSequence == null)
			{
				return false;
			}

			if (recipe == null)
			{
				return false;
			}

			int sequenceIndex = 0;

			MotilityTrackingParamsWrapper trackingParameters = new MotilityTrackingParamsWrapper();

			SetMotilityTrackingParams(recipe, trackingParameters);

			bool hasError = false;

			bool trackWithConf = recipe.TrackWtihConfidenceImageEnabled;

			int tIndex = 0;

			int frameCount = (int)Math.Ceiling((tStop - tStart + 1) / (double)(tFreq));

			SVImage seedMask = null;
			SVImage seedCandidateMask = null;
			SVImage image = null;
			SVImage ci = null;
			SVImage f0 = null;
			SVImage f1 = null;
			SVImage nextSeedMask = null;
			SVImage trackingMask = null;

			using (MotilityTracking_DataWrapper trackingData = new MotilityTracking_DataWrapper())
			{
				using (IJob job = controller.StartNestedJob(3, "Tracking..."))
				{
					try
					{
						// The initial buffers fill the pipeline slots for the first frames; the
						// ci, f1 and trackingMask chain is 8-bit, matching the 8-bit confidence
						// image passed to the tracker.
						seedMask = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
						image = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
						ci = new SVImage(maskSequence.Width, maskSequence.Height, 8);
						f0 = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
						f1 = new SVImage(maskSequence.Width, maskSequence.Height, 8);
						nextSeedMask = new SVImage(maskSequence.Width, maskSequence.Height, maskSequence.Precision);
						trackingMask = new SVImage(maskSequence.Width, maskSequence.Height, 8);

						using (IJob innerJob = controller.StartNestedJob(frameCount, "Tracking frames..."))
						{
							for (int t = tStart; t <= tStop; t += tFreq)
							{
								if (maskSequence.IsEmptyBlock(sequenceIndex, t) || imageSequence.IsEmptyBlock(sequenceIndex, t))
								{
									MainForm.Error("The image or mask is empty at frame {0}/{1}.", t, sequenceIndex);

									return false;
								}

								// Seed masks rotate seedMask to f0 to nextSeedMask to temp0 and
								// are then disposed, and confidence images rotate ci to f1 to
								// trackingMask to temp1, so each frame's buffers are passed to
								// four consecutive calls as current, one, two and three steps
								// back.
								using (SVImage temp0 = nextSeedMask)
								{
									using (SVImage temp1 = trackingMask)
									{
										using (image = new SVImage(maskSequence.GetPixels(sequenceIndex, t, true), maskSequence.Width, maskSequence.Height))
										{
											nextSeedMask = f0;
											trackingMask = f1;

											MainForm.Debug("Processing frame {0} (t = {1})", tIndex, t);

											bool firstFrame = (t == tStart);
											// lastFrame is true for the final sampled frame: with
											// tStop 10 and tFreq 3 only t = 9 satisfies 10 - t <
											// 3.
											bool lastFrame = (tStop - t < tFreq);

											f0 = seedMask;
											f1 = ci;

											seedMask = new SVImage(seedMaskSequence.GetPixels(sequenceIndex, t, true), seedMaskSequence.Width, seedMaskSequence.Height);

											// A 16-bit confidence image is converted into a new
											// 8-bit image with LimitLeft mapping; any other
											// precision is loaded as it is.
											if (confidenceImageSequence.Precision == 16)
											{
												SVImage tempConfSrc = new SVImage(confidenceImageSequence.GetPixels(sequenceIndex, t, true), confidenceImageSequence.Width, confidenceImageSequence.Height);

												ci = new SVImage(confidenceImageSequence.Width, confidenceImageSequence.Height, 8);

												SVImageProcessor.Default.ConvertImageDepths(tempConfSrc, ImageMappingType.LimitLeft, ci);
											}
											else
											{
												ci = new SVImage(confidenceImageSequence.GetPixels(sequenceIndex, t, true), confidenceImageSequence.Width, confidenceImageSequence.Height);
											}

											// Without a candidate sequence a 0 by 0 image is
											// passed, and nothing is written back for it.
											if (seedCandidateMaskSequence != null)
											{
												seedCandidateMask = new SVImage(seedCandidateMaskSequence.GetPixels(sequenceIndex, t, true), seedCandidateMaskSequence.Width, seedCandidateMaskSequence.Height);
											}
											else
											{
												seedCandidateMask = new SVImage(0, 0, 8);
											}

											bool retVal = SVCellAlgInterfaceWrapper.Mt2d_MotilityTrackApplyOnConf(t, temp1, temp0, trackingMask, nextSeedMask, f1, f0, ci, seedMask, seedCandidateMask, image, trackingParameters, trackingData, firstFrame, lastFrame);

											if (!retVal)
											{
												hasError = true;

												MainForm.Error("Error encountered on frame {0}.", t);

												break;
											}

											if (seedCandidateMaskSequence != null)
											{
												seedCandidateMask.ConvertFromSVImage(seedCandidateMaskSequence, sequenceIndex, t);
											}

											seedCandidateMask.Dispose();

											// move the frame out of storage
											if (t >= tStart + 3 * tFreq)
											{
												int sequenceIndexOut = t - 3 * tFreq;

												// At t, temp0 holds the seed mask of frame t - 3 *
												// tFreq after its last use, so it is stored at that
												// frame; for example t = 9 with tFreq 3 stores frame
												// 0.
												temp0.ConvertFromSVImage(seedMaskSequence, sequenceIndex, sequenceIndexOut);
											}
										}
									}
								}

								++tIndex;

								innerJob.Advance();
							}
						}

						job.Advance();
					}
					catch (Exception e)
					{
						MainForm.Error("Exception encountered during tracking: {0}", e.Message);

						return false;
					}
					finally
					{
						// The finally block flushes the seed masks still held in the pipeline: the
						// one two steps back, the one a step back, and the current one at the last
						// sampled frame. The range guards skip slots that never held a frame.
						int tLast = tStart + (tStop - tStart) / tFreq * tFreq;

						// With tStart 0, tStop 10 and tFreq 3, tLast is 0 + 10 / 3 * 3 = 9, so the
						// seed masks of frames 3, 6 and 9 are written here, frame 0 having been
						// written inside the loop.
						if (tLast - 2 * tFreq >= tStart)
						{
							int sequenceIndexOut = tLast - 2 * tFreq;

							nextSeedMask.ConvertFromSVImage(seedMaskSequence, sequenceIndex, sequenceIndexOut);
						}

						if (nextSeedMask != null)
						{
							nextSeedMask.Dispose();
						}

						if (trackingMask != null)
						{
							trackingMask.Dispose();
						}

						if (tLast - tFreq >= tStart)
						{
							int sequenceIndexOut = tLast - tFreq;

							f0.ConvertFromSVImage(seedMaskSequence, sequenceIndex, sequenceIndexOut);
						}

						if (f0 != null)
						{
							f0.Dispose();
						}

						if (f1 != null)
						{
							f1.Dispose();
						}

						int sO = tLast;
						seedMask.ConvertFromSVImage(seedMaskSequence, sequenceIndex, sO);

						if (seedMask != null)
						{
							seedMask.Dispose();
						}

						if (ci != null)
						{
							ci.Dispose();
						}
					}

					try
					{
						bool doPolar = false;
						bool doPolarLocal = false;

						// The polar flags start false, so they are set only by the recipe's
						// selected measurement names.
						ISet<string> names = SetMotilityPolarState(recipe, ref doPolar, ref doPolarLocal);

						using (IJob innerJob = controller.StartNestedJob(tStop - tStart + 1, "Post-processing frames..."))
						{
							// Post-processing reads the seed masks stored by the first pass and
							// writes both the seed mask and the tracking mask back at each sampled
							// t.
							for (int t = tStart; t <= tStop; t += tFreq)
							{
								using (image = new SVImage(imageSequence.GetPixels(sequenceIndex, t, true), imageSequence.Width, imageSequence.Height))
								{
									using (seedMask = new SVImage(seedMaskSequence.GetPixels(sequenceIndex, t, true), seedMaskSequence.Width, seedMaskSequence.Height))
									{
										// we do not need to copy to a separate buffer. we can use the same buffer and later put the data pack.
										using (trackingMask = new SVImage(maskSequence.GetPixels(sequenceIndex, t, true), seedMaskSequence.Width, seedMaskSequence.Height))
										{
											// The minimum trajectory length and tStop are passed
											// to every frame, along with the polar flags computed
											// above.
											if (!SVCellAlgInterfaceWrapper.Mt2d_MotilityTrackingPostProcessing(t, image, seedMask, trackingMask, trackingParameters, trackingData, ((TrackingChannelSubRecipe)recipe.ParentRecipe).MinimumTrajLength, tStop, doPolar, doPolarLocal))
											{
												hasError = true;

												MainForm.Error("Error encountered on frame {0}.", t);

												break;
											}

											seedMask.ConvertFromSVImage(seedMaskSequence, sequenceIndex, t);
											trackingMask.ConvertFromSVImage(maskSequence, sequenceIndex, t);
										}
									}
								}

								++tIndex;

								innerJob.Advance();
							}
						}

						job.Advance();
					}
					catch (Exception e)
					{
						MainForm.Error("Exception encountered during tracking: {0}", e.Message);

						return false;
					}

					if (hasError)
					{
						return false;
					}

					else
					{
						// Exceptions while processing the tracked objects are logged only at debug
						// level and turn into a false result.
						using (IJob dataJob = controller.StartNestedJob(1, "Processing data..."))
						{
							try
							{
								if (!processTrackedObjectsOnConfidence(field, channelIndex, maskIndex, trackingData, recipe, tStart, tStop, tFreq, controller))
								{
									return false;
								}
							}
							catch (Exception dataE)
							{
								Msg.Debug(dataE);

								return false;
							}
						}

						job.Advance();
					}
				}
			}

			// On this path the LUT colouring tag is set only after every pass has succeeded.
			ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, "ColorByLUT", bool.TrueString);

			return true;
		}
	}
}
