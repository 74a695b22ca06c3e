/*
 * Turns tracked objects and contacts in a 3D time series into named measurements stored in the
 * shared DataManager instance. Per-frame values go in as series keyed by sample ID and frame, and
 * whole-track values go in as stats. Each static name list is copied twice, once kept bare for the
 * switch statements that compute values and once passed through the addUnit helpers to build
 * display names with units. The two copies stay index-aligned, so entry i of a result array is
 * stored under display name i. createAndMeasureMip instead projects each labeled mask object per
 * frame and records polar shape measures for its owning trajectory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI;
using DravoNia.Utility;
using DravoNia.Imaging.Processors;
using DravoNia.Modeling;
using DravoNia.Recipe;
using System.Drawing;

using PixType=System.Byte;
using Image = DravoNia.Imaging.Image;
using AlgInterface_m;
using ObjectTracking_m;
using MotilityTracking_m;


namespace ValbeVio.SVTracking.MotilityTracking
{
	public partial class	MotilityTracking : SVModule
	{
		internal static LogMessenger Msg = new LogMessenger("MotilityTracking");

		#region enums
		/// <summary>
		/// stateColors holds one color per member of this enum, in declaration order.
		/// </summary>
		protected enum MotilityState_e
		{
		    DoNotUse,
		    Undefined,
		    Idle,
		    Search,
		    Go
		}
		#endregion
		#region static arrays
		protected static System.Drawing.Color[] stateColors = {Color.Red, Color.Red, Color.Brown, Color.Yellow, Color.Green};
	
		internal static string[] MotilityObjectMeasureNames_3D = {"Channel", "X", "Y", "Z", "Volume", "Velocity", "Direction Change Angle"};
		
		public static string[] MotilityTrajectoryMeasureNames_3D = {"Channel", "Start Time", "Total Time", 
																"First Frame", "Last Frame"};
		
		/// <summary>
		/// The order here sets the order of the values returned by calcContactPointMeasurements and
		/// of the series written for each contact point.
		/// </summary>
		public static string[] MotilityContactPtMeasureNames_3D = {"Track ID 1", "Track ID 2", "Channel 1",
																"Channel 2", "X", "Y", "Z", "Volume", "Velocity", "Direction Change Angle"};

		public static string[] MotilityContactTrackMeasureNames_3D = {"Track ID 1", "Track ID 2", "Channel 1", "Channel 2",
																"Start Time", "Total Time", "First Frame", "Last Frame"};
		#endregion

		#region 3D methods
		/// <summary>
		/// Rewrites each entry in place, appending a unit suffix built from baseRes; identifier
		/// names, Curvature Rate and unknown names stay unchanged. Any unit equal to Pixel adds no
		/// suffix.
		/// </summary>
		public static void addUnitForTrackPtFeatures3D(string[] featureNamesWithUnit, FourRes baseRes)
		{
			for(int i=0; i < featureNamesWithUnit.Length; i++)
			{
				string name = featureNamesWithUnit[i];
				switch(name)
				{
					case "Channel":
					case "Object ID":
					case "Channel 1":
					case "Channel 2":
					case "Track ID 1":
					case "Track ID 2":
						featureNamesWithUnit[i] = name;
						break;
					case "X":
						featureNamesWithUnit[i] = name + DistanceUnitString(baseRes.XYUnit);
						break;
					case "Y":
						featureNamesWithUnit[i] = name + DistanceUnitString(baseRes.XYUnit);
						break;
					case "Z":
						featureNamesWithUnit[i] = name + DistanceUnitString(baseRes.ZUnit);
						break;
					case "Volume":
						// Volume takes the XY unit raised to the power 3, giving a suffix shaped
						// like " (abbr^3)".
						featureNamesWithUnit[i] = name + DistanceUnitString(baseRes.XYUnit, 3);
						break;
					case "Velocity":
						featureNamesWithUnit[i] = name + VelocityUnitString(baseRes.XYUnit, baseRes.TUnit);
						break;
					case "Curvature Rate":
						featureNamesWithUnit[i] = name;
						break;
					case "Direction Change Angle":
						featureNamesWithUnit[i] = name + " (deg)";
						break;
					default:
						featureNamesWithUnit[i] = name;
						break;
				}	
			}
		}
		
		/// <summary>
		/// Returns one value per requested name, in the same order; names with no case stay NaN.
		/// Times are frame numbers multiplied by TRes, so a trajectory starting at frame 4 with
		/// TRes 0.5 has Start Time 2.
		/// </summary>
		public static double[] calcTrajectoryFeatures3D(Trajectory traj, string[] featureNames,
												int tStart, int tStop, int tFreq, FourRes baseRes,
												int channelIndex)
		{
			double[] results = new double[featureNames.Length];
			for(int i = 0; i < featureNames.Length; i++)
			{
				results[i] = double.NaN;
			}
			// Runs the trajectory's own measurement step before its frame properties are read
			// below.
			traj.calculateTrajectoryMeasurement();
			for(int i = 0; i < featureNames.Length; i++)
			{
				switch(featureNames[i])
				{
					case "Channel":
						results[i] = channelIndex;
						break;
					case "Total Time":
						// For example 10 frames with TRes 2 give a Total Time of 20.
						results[i] = traj.FrameCount * baseRes.TRes;
						break;
					case "First Frame":
						results[i] = traj.StartFrame;
						break;
					case "Last Frame":
						results[i] = traj.EndFrame;
						break;
					case "Start Time":
						results[i] = traj.StartFrame * baseRes.TRes;
						break;
					case "End Time":
						results[i] = traj.EndFrame * baseRes.TRes;
						break;
					default:
						results[i] = double.NaN;
						break;
				}				
			}
			return results;

		}
		
		/// <summary>
		/// For each frame from tStart to tStop in steps of tFreq, crops every mask object that
		/// belongs to a tracked feature, projects it and hands it to measureMip with the sample ID
		/// of its trajectory.
		/// </summary>
		public static void createAndMeasureMip(Field field, int channelIndex, int maskIndex, 
											int tStart, int tStop, int tFreq, FourRes baseRes,
											MotilityTrackingDataWrapper wrapper)
		{

			Image mask = ImagingUtility.GetMask(field, channelIndex, maskIndex);

			// Maps each trajectory label to its sample ID; Dictionary.Add throws if two
			// trajectories share a label.
			Dictionary<int,int> oidToSampleId = new Dictionary<int,int>();
			HashSet<Feature> trajs = field.GetTrajectories();
			int minTrackLabel = Int32.MaxValue;
			foreach(Feature traj in trajs)
			{
				oidToSampleId.Add(traj.Label, traj.SampleID);
				minTrackLabel = Math.Min(traj.Label, minTrackLabel);
			}
			

			// Maps a color label in the mask to a feature label, which oidToSampleId then turns
			// into a sample ID.
			Dictionary<int, int> idDict = ImagingUtility.GetColorLabelFeatureLabelDictAllTrackPts(field, channelIndex, maskIndex, tStart, tStop);
			for(int t = tStart; t <= tStop; t += tFreq)
			{
				// The array is indexed by color label; the loop starts at 1, so entry 0 is never
				// measured.
				Roi3D[] roiArr = ContactUtil.GetBoundingBoxes(mask, t);

				for(int colorLable = 1; colorLable < roiArr.Length; colorLable++ )
				{
					// Empty boxes and labels with no tracked feature are skipped; a feature label
					// that is not among the field's trajectories makes the oidToSampleId lookup
					// throw.
					if(roiArr[colorLable].IsEmpty == false && idDict.ContainsKey(colorLable))
					{
						Image mip = ContactUtil.getRoiProjection(colorLable, roiArr[colorLable], mask, t);
						measureMip(field, mip, oidToSampleId[idDict[colorLable]], t, roiArr[colorLable]);
					}
				}
			}
		}

		/// <summary>
		/// Runs the polar measurement on one projection and stores its results as series for the
		/// given sample ID at frame t. Only index 1 of each output array is read. Radii and
		/// centroids are scaled by XRes into distance units; angles are stored as returned.
		/// </summary>
		private static void measureMip(Field field, Image mip, int trackSampleId, int t, Roi3D bound)
		{	
			float[] tmp1,tmp2;
			int[] tmp3,tmp13;
			float[,] tmp4,tmp6;
			int[] tmp9;
			float[,] tmp7,tmp10,tmp11,tmp12;
			float[] tmp14,tmp17,tmp18, tmp19, tmp20;
			
			// The using block disposes the converted image once the measurement call returns.
			using(FENDEVO.SVRowWiseImage inImage = FENDEVOManagedInterface.ConvertToSVRowWiseImage(mip, 0, 0))
			{
				ValbeVioAlgInterfaceWrapper.GetPolarMeasurements(inImage, 1, 
										out tmp1, out tmp2, out tmp3, out tmp4, out tmp6, 
										out tmp9, out tmp7, out tmp10, out tmp11, out tmp12, 
										out tmp14, out tmp17, out tmp18, out tmp19, out tmp20);
			}
									
			double xyRes = field.BaseRes.XRes;
			string dUnit = DistanceUnitString(field.BaseRes.XYUnit);
			
			//base measurements
			DataManager.Instance.AddSeries("Polar Local Min Radii (cnt)", trackSampleId, t, tmp3[1], false);
			DataManager.Instance.AddSeries("Polar Local Max Radii (cnt)", trackSampleId, t, tmp9[1], false);
			// The centroid comes back relative to the crop, so the box origin is added before
			// scaling: centroid 3 in a box starting at x 10 with XRes 0.5 gives 6.5.
			DataManager.Instance.AddSeries("Polar Centroid X " + dUnit, trackSampleId, t, 
								(double)(tmp1[1] + bound.MinX)  * xyRes, false);
			DataManager.Instance.AddSeries("Polar Centroid Y " + dUnit, trackSampleId, t, 
								(double)(tmp2[1] + bound.MinY) * xyRes, false);
								
			// Writes four series per column of tmp4, so tmp6, tmp7 and tmp10 need at least as many
			// columns in row 1.
			for(int topK = 0; topK < tmp4.GetLength(1); topK++)
			{
				DataManager.Instance.AddSeries("Polar Local Min Radius " + topK + dUnit, trackSampleId, t, 
									tmp4[1,topK] * xyRes, false);
				DataManager.Instance.AddSeries("Polar Local Min Angle " + topK + " (deg)", trackSampleId, t, 
									tmp6[1, topK], false);
				DataManager.Instance.AddSeries("Polar Local Max Radius " + topK + dUnit, trackSampleId, t, 
									tmp7[1,topK] * xyRes, false);
				DataManager.Instance.AddSeries("Polar Local Max Angle " + topK + " (deg)", trackSampleId, t, 
									tmp10[1, topK], false);
			}
			

				
		}		

		
		/// <summary>
		/// Same in-place scheme as addUnitForTrackPtFeatures3D, but only the time names get a
		/// suffix; identifiers and frame numbers are unitless.
		/// </summary>
		public static void addUnitForTrajectoryFeatures3D(string[] featureNamesWithUnit, FourRes baseRes)
		{
			for(int i=0; i < featureNamesWithUnit.Length; i++)
			{
				string name = featureNamesWithUnit[i];
				switch(name)
				{
					case "Channel":
					case "Track ID 1":
					case "Track ID 2":
					case "Channel 1":
					case "Channel 2":
					case "First Frame":
					case "Last Frame":
						featureNamesWithUnit[i] = name;
						break;
					case "Total Time":
						featureNamesWithUnit[i] = name + TimeUnitString(baseRes.TUnit);
						break;
					case "Start Time":
						featureNamesWithUnit[i] = name + TimeUnitString(baseRes.TUnit);
						break;
					case "End Time":
						featureNamesWithUnit[i] = name + TimeUnitString(baseRes.TUnit);
						break;
					default:
						featureNamesWithUnit[i] = name;
						break;
				}	
			}
		}
		
		/// <summary>
		/// A Pixel time unit gives an empty suffix; any other gives its abbreviation in parentheses
		/// with a leading space.
		/// </summary>
		public static string TimeUnitString(TimeUnit unit)
		{
			if(unit == TimeUnit.Pixel) return "";
			return " (" + FourRes.Abbreviate(unit) + ")";
		}

		public static string DistanceUnitString(DistanceUnit unit)
		{
			if(unit == DistanceUnit.Pixel) return "";
			return " (" + FourRes.Abbreviate(unit) + ")";
		}
		/// <summary>
		/// Degree 1 falls back to the plain form, so only other degrees show a caret and exponent.
		/// </summary>
		public static string DistanceUnitString(DistanceUnit unit, int degree)
		{
			if(unit == DistanceUnit.Pixel) return "";
			if(degree == 1) return DistanceUnitString(unit);
			return " (" + FourRes.Abbreviate(unit) + "^" + degree + ")";
		}

		/// <summary>
		/// Four cases: both Pixel gives no suffix, Pixel distance gives " (1/t)", Pixel time gives
		/// " (d)", and otherwise " (d/t)".
		/// </summary>
		public static string VelocityUnitString(DistanceUnit dUnit, TimeUnit tUnit)
		{
			if(dUnit == DistanceUnit.Pixel)
			{
				if(tUnit == TimeUnit.Pixel) return "";
				return " (1/" + FourRes.Abbreviate(tUnit) + ")";
			}
			if(tUnit == TimeUnit.Pixel) return " (" + FourRes.Abbreviate(dUnit) + ")";
			return " (" + FourRes.Abbreviate(dUnit) + "/" + FourRes.Abbreviate(tUnit) + ")";
		}

		/// <summary>
		/// Builds a ContactFeature for each contact trajectory whose two track IDs both appear in
		/// idToFeature, registers it with DataManager, links it to both tracks, measures it and
		/// finally records all created contact labels on the channel mask. Contact trajectories
		/// with a missing track are passed over.
		/// </summary>
		public static void processTrackedContacts(Field field, 
										int channelIndex, int maskIndex,
										MotilityTrackingSubRecipe recipe,
										MotilityTrackingDataWrapper motilityData,
										Dictionary<int,Feature> idToFeature,
										int tStart, int tStop, int tFreq)
		{
			// contactPtMeas holds interned bare names for the switch lookups, and
			// contactPtMeasWithUnit holds the same names at the same indexes with units added,
			// used as DataManager keys.
			string[] contactPtMeas = new string[MotilityContactPtMeasureNames_3D.Length];
			string[] contactPtMeasWithUnit = new string[MotilityContactPtMeasureNames_3D.Length];
			for(int i =0; i < MotilityContactPtMeasureNames_3D.Length; i++)
			{
				contactPtMeas[i] = String.Intern(MotilityContactPtMeasureNames_3D[i]);
				contactPtMeasWithUnit[i] = MotilityContactPtMeasureNames_3D[i];
			}
			addUnitForTrackPtFeatures3D(contactPtMeasWithUnit, field.BaseRes);

			string[] contactTrackMeas = new string[MotilityContactTrackMeasureNames_3D.Length];
			string[] contactTrackMeasWithUnit = new string[MotilityContactTrackMeasureNames_3D.Length];
			for(int i =0; i < MotilityContactTrackMeasureNames_3D.Length; i++)
			{
				contactTrackMeas[i] = String.Intern(MotilityContactTrackMeasureNames_3D[i]);
				contactTrackMeasWithUnit[i] = MotilityContactTrackMeasureNames_3D[i];
			}
			addUnitForTrajectoryFeatures3D(contactTrackMeasWithUnit, field.BaseRes);
			
			
			ContactTrajectory[] trajArr = motilityData.ContactTrajectories;
			
			Image mask = ImagingUtility.GetMask(field, channelIndex, maskIndex);
			
			
			//Contacts for Masks
			List<int> contactLabels = new List<int>();

			if(trajArr.Length > 0)
			{
				int[] sizes = new int[trajArr.Length];
				for(int i = 0; i < trajArr.Length; i++)
				{
					ContactTrajectory traj = trajArr[i];

					sizes[i] = -1;
					if(idToFeature.ContainsKey(traj.FirstTrajectoryID) && 
						idToFeature.ContainsKey(traj.SecondTrajectoryID))
					{
						Feature track1 = idToFeature[traj.FirstTrajectoryID];
						Feature track2 = idToFeature[traj.SecondTrajectoryID];

						ContactFeature contact = SVTracking.createContactFeature(field, track1, track2, traj);
						contact.Tags["PrimaryObject"] = true;
						contact.Tags["Mask"] = mask;
						contact.Tags["MaskID"] = mask.ID;
						// The sample ID is set on the contact before measureContactTrack, which
						// writes its per-point series under contact.SampleID.
						int sampleId = DataManager.Instance.AcquireSampleID(contact);
						contact.SampleID = sampleId;
						DataManager.Instance.AddTrackToLookup(contact, true);
						contact.Tags["TrackID"] = contact.Label;
						contact.Name = String.Format("Contact {0}",contact.Label);
						// Both tracks record the contact label so each can find its contacts
						// later.
						track1.ContactPointAssociations.Add(contact.Label);
						track2.ContactPointAssociations.Add(contact.Label);

						contactLabels.Add(contact.Label);

						{

							// Channel 2 is recorded as NaN for contacts built here; only
							// channelIndex is known.
							measureContactTrack( contact, contactPtMeas, contactPtMeasWithUnit,
											 contactTrackMeas, contactTrackMeasWithUnit,
											 field.BaseRes, channelIndex, double.NaN);
						}
						DataManager.Instance.AddContactIDToMask(mask.ID, contact.Label, field.ID);
						contact.SetContactColor();
					}
				}
			}
			
			// Runs even when no contact was created, in which case an empty label array is stored
			// under "Contacts".
			ImagingUtility.SetChannelMaskTagObject(field, channelIndex, maskIndex, "Contacts", contactLabels.ToArray(), false);
			

		}
		
		/// <summary>
		/// Measures contact features that already exist, passing both channel indexes so each point
		/// and track records which channels met.
		/// </summary>
		public static void processCrossChannelContacts(Field field, 
										int channel1Index, int channel2Index, 
										List<ContactFeature> ContactTracks)
		{
			string[] contactPtMeas = new string[MotilityContactPtMeasureNames_3D.Length];
			string[] contactPtMeasWithUnit = new string[MotilityContactPtMeasureNames_3D.Length];
			for(int i =0; i < MotilityContactPtMeasureNames_3D.Length; i++)
			{
				contactPtMeas[i] = String.Intern(MotilityContactPtMeasureNames_3D[i]);
				contactPtMeasWithUnit[i] = MotilityContactPtMeasureNames_3D[i];
			}
			addUnitForTrackPtFeatures3D(contactPtMeasWithUnit, field.BaseRes);

			string[] contactTrackMeas = new string[MotilityContactTrackMeasureNames_3D.Length];
			string[] contactTrackMeasWithUnit = new string[MotilityContactTrackMeasureNames_3D.Length];
			for(int i =0; i < MotilityContactTrackMeasureNames_3D.Length; i++)
			{
				contactTrackMeas[i] = String.Intern(MotilityContactTrackMeasureNames_3D[i]);
				contactTrackMeasWithUnit[i] = MotilityContactTrackMeasureNames_3D[i];
			}
			addUnitForTrajectoryFeatures3D(contactTrackMeasWithUnit, field.BaseRes);
						
			if(ContactTracks.Count > 0)
			{
				foreach(ContactFeature track in ContactTracks)
				{
					measureContactTrack(track, contactPtMeas, contactPtMeasWithUnit,
									 contactTrackMeas, contactTrackMeasWithUnit,
									 field.BaseRes, channel1Index, channel2Index);
				}
			}

		}
		
		/// <summary>
		/// Walks the contact's points from its first frame T for Span frames, storing one series
		/// value per measure per frame, then stores whole-track stats. previousPoint starts as the
		/// first point, so at offset 0 previous and current are the same point and Velocity comes
		/// out 0.
		/// </summary>
		private static void measureContactTrack(ContactFeature contactTrack, 
									string[] contactPtMeas, string[] contactPtMeasWithUnit,
									string[] contactTrackMeas, string[] contactTrackMeasWithUnit,
									FourRes baseRes, double channel1Index, double channel2Index)
		{

			double[] contactPtMeasurements;

			ContactPoint previousPoint = null, currentPoint = null;

			if(contactTrack.Span >= 1)
			{
				previousPoint = contactTrack.Points[0];
			}
			int offset = 0;
			int frameNum = 0;
			// frameNum tracks T plus offset, so a contact starting at frame 12 writes its third
			// point at frame 14.
			for(offset = 0, frameNum = ((FourDimensional)contactTrack).T; 
				offset < contactTrack.Span; offset++,frameNum++)
			{
				currentPoint = contactTrack.Points[offset];


				contactPtMeasurements = calcContactPointMeasurements(offset,
								contactTrack, previousPoint, currentPoint, contactPtMeas,
								baseRes, channel1Index, channel2Index);

				for(int i = 0; i < contactPtMeasurements.Length; i++)
				{
					DataManager.Instance.AddSeries(contactPtMeasWithUnit[i], 
												contactTrack.SampleID, 
												frameNum, 
												contactPtMeasurements[i], 
												false);
				}

				previousPoint = currentPoint;
			}
			// The stats are stored under the ID returned here, while the series above used
			// contactTrack.SampleID.
			int sampleId = DataManager.Instance.AcquireSampleID(contactTrack);
			double[] contactTrackMeasurements = calcContactTrackMeasurements(contactTrack, contactTrackMeas, 
																baseRes, channel1Index, channel2Index);
			for(int i = 0; i < contactTrackMeasurements.Length; i++)
			{
				DataManager.Instance.AddStat(contactTrackMeasWithUnit[i], sampleId, contactTrackMeasurements[i]);
			}
		}

		/// <summary>
		/// Returns one value per requested name in the same order; unknown names yield -1 rather
		/// than NaN. X, Y and Z scale the point location by the matching resolution. Volume is the
		/// voxel count times the three resolutions, so 20 voxels at 0.5, 0.5 and 2 give 10.
		/// </summary>
		private static double[] calcContactPointMeasurements(int offset, ContactFeature parentFeature,
												ContactPoint previousContact, ContactPoint currentContact,
												string[] featureNames,
												FourRes baseRes,
												double chaanel1Index, double channel2Index)
		{

			double[] results = new double[featureNames.Length];
			for(int i = 0; i < featureNames.Length; i++)
			{
				results[i] = double.NaN;
			}
			for(int i = 0; i < featureNames.Length; i++)
			{
				switch(featureNames[i])
				{
					case "X":
						results[i] = currentContact.Location.X * baseRes.XRes;
						break;
					case "Y":
						results[i] = currentContact.Location.Y * baseRes.YRes;
						break;						
					case "Z":
						results[i] = currentContact.Location.Z * baseRes.ZRes;
						break;			
					case "Volume":
						results[i] = currentContact.ContactPositions.Count * baseRes.XRes * baseRes.YRes *  baseRes.ZRes;
						break;
					case "Track ID 1":
						results[i] = parentFeature.TrackID1;
						break;
					case "Track ID 2":
						results[i] = parentFeature.TrackID2;
						break;
					case "Channel 1":
						results[i] = chaanel1Index;
						break;
					case "Channel 2":
						results[i] = channel2Index;
						break;
					case "Velocity":
                		// The pixel step length is scaled by XRes and divided by TRes: a step of
                		// (3, 4, 0) with XRes 0.5 and TRes 2 gives 5 × 0.5 / 2 = 1.25.
                		Point3F cLoc = currentContact.Location;
						float dx = cLoc.X - previousContact.Location.X;
						float dy = cLoc.Y - previousContact.Location.Y;
						float dz = currentContact.Location.Z - previousContact.Location.Z;
                		results[i] = Math.Sqrt(dx * dx + dy * dy + dz * dz) * baseRes.XRes / baseRes.TRes;	
						break;
					case "Direction Change Angle":
						results[i] = calcContactPointDirectionChangeAngle(offset, parentFeature,
										previousContact, currentContact);
						break;
					default:
						results[i] = -1.0;
						break;
				}
			}
			return results;
		}
	

		/// <summary>
		/// Whole-track values come from the contact's start frame T and its Span; unknown names
		/// yield -1.
		/// </summary>
		private static double[] calcContactTrackMeasurements(ContactFeature trackHead, string[] featureNames,
														FourRes baseRes,
														double channel1Index, double channel2Index)
		{
			double[] results = new double[featureNames.Length];
			for(int i = 0; i < featureNames.Length; i++)
			{
				results[i] = double.NaN;
			}
			for(int i = 0; i < featureNames.Length; i++)
			{
				switch(featureNames[i])
				{
					case "Track ID 1":
						results[i] = trackHead.TrackID1;
						break;
					case "Track ID 2":
						results[i] = trackHead.TrackID2;
						break;
					case "Channel 1":
						results[i] = channel1Index;
						break;
					case "Channel 2":
						results[i] = channel2Index;
						break;
					case "Start Time":
						results[i] = ((FourDimensional)trackHead).T * baseRes.TRes;
						break;
					case "First Frame":
						results[i] = ((FourDimensional)trackHead).T;
						break;
					case "Last Frame":
						// The last frame is inclusive: T 5 with Span 3 gives 7.
						results[i] = ((FourDimensional)trackHead).T + ((FourDimensional)trackHead).Span - 1;
						break;
					case "Total Time":
						results[i] = ((FourDimensional)trackHead).Span * baseRes.TRes;
						break;
					default:
						results[i] = -1.0;
						break;
				}
			}
			return results;
		}
		
		/// <summary>
		/// Returns an angle in degrees, from raw pixel steps. It is 0 for the first point or a
		/// track with at most one point. At offset 1 it is the angle between the first step and the
		/// X axis. Later it is the angle between the previous and current steps, from the dot
		/// product over the product of lengths; a zero-length step leaves it 0. For example, steps
		/// (1, 0, 0) then (0, 1, 0) give a dot of 0 and 90 degrees.
		/// </summary>
		private static double calcContactPointDirectionChangeAngle(int offset, ContactFeature parentFeature, 
												ContactPoint previousContact, ContactPoint currentContact)
		
		{
			double angle = 0.0;

			//eliminate nan values
			if(parentFeature.Count <= 1 || offset == 0)
			{
				return angle;
			}
			
			Point3F cloc = currentContact.Location;
			double dx = cloc.X - previousContact.Location.X;
			double dy = cloc.Y - previousContact.Location.Y;
			double dz = currentContact.Location.Z - previousContact.Location.Z;
			double currentDist = Math.Sqrt(dx * dx + dy * dy + dz * dz);

			if(offset == 1)
			{
				//second point
				angle= currentDist == 0.0 ? 0.0 : Math.Acos(dx / currentDist) * 180.0 / Math.PI;
				return angle;
			}

			// Offset is at least 2 here, so the point two frames back exists.
			ContactPoint prePrevPoint = parentFeature.Points[offset-2];
			Point3F prev = previousContact.Location;
			double prevDx = prev.X - prePrevPoint.Location.X;
			double prevDy = prev.Y - prePrevPoint.Location.Y;
			double prevDz = prev.Z - prePrevPoint.Location.Z;
			
			double prevDist = Math.Sqrt(prevDx * prevDx + prevDy * prevDy + prevDz * prevDz);
		
			//eliminate bad values		
			if(prevDist > 0.0 && currentDist > 0.0)
			{
				double dot = prevDx * dx + prevDy * dy + prevDz * dz;
				angle = Math.Acos(dot / (prevDist * currentDist)) * 180.0 / Math.PI;	
			}
							
			return angle;
		}
		#endregion
	}
}
