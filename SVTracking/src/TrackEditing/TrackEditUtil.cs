using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;
using ValbeVio.MainGUI.Views.Imaging;
using System.Collections;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.SVTracking.SoftTracking;
using DravoNia.Imaging.History;
using ValbeVio.MainGUI;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using Image = DravoNia.Imaging.Image;

namespace ValbeVio.SVTracking.TrackEditing
{
    /// <summary>
    /// Builds edit results for track changes. Edits never modify the passed-in tracks in place.
    /// Each edit returns a TrackAddRemoveArgs that lists copies to add (featureHeadsToAdd) and
    /// originals to remove (completeFeatureToRemove), so the caller can apply or undo it as one
    /// swap.
    /// </summary>
    public static class TrackEditUtil
    {
        internal static LogMessenger Msg = new LogMessenger("TrackEditing");
        const int INTERPOLATE_SAMPLE_WIDTH = 25;
        const int INTERPOLATE_SAMPLE_HEIGHT = 25;

        /// <summary>
        /// Copies a chain of trajectory points inclusive of start and end frames from a base trajectory
        /// </summary>
        /// <param name="trajToCopy">The trajectory that will be copied from</param>
        /// <param name="startFrame">The start frame of the copy (inclusive)</param>
        /// <param name="endFrame">The end frame of the copy (inclusive)</param>
        /// <returns>The new copied trajectory</returns>
        public static Feature CopyTrajectories(Feature trajToCopy, int startFrame, int endFrame, bool keepNameAndLabel, bool connectToFOV, List<Feature> existingTrackNamesToConsider)
        {
            if (trajToCopy == null)
            {
                return null;
            }

            Feature baseTrackHead = trajToCopy.TrajectoryHead;
            int trackHeadT = baseTrackHead.T;
            int trackTailT = trajToCopy.TrajectoryTail.T;

            if (startFrame < trackHeadT || endFrame > trackTailT)
            {
                return null;
            }

            Field currentFOV = baseTrackHead.Field;

            // Lookup starts from the head, so trajToCopy may be any point of the track and the
            // range is still read in absolute frames.
            Feature toCopy = baseTrackHead.GetTrajectoryPointAt(startFrame);

            Feature curHead = null;
            if (connectToFOV)
                curHead = SoftTracking.SoftTracking.CreateTrackPtAt(currentFOV, toCopy.X, toCopy.Y, (int)toCopy.Z, toCopy.T);
            else
                curHead = SoftTracking.SoftTracking.CreateTrackPtWithoutAddingToFOV(currentFOV, toCopy.X, toCopy.Y, (int)toCopy.Z, toCopy.T);

            // MotilityState is copied per point because it belongs to each point, not to the track
            // head.
            if(toCopy.Tags.Contains("MotilityState"))
                curHead.Tags["MotilityState"] = (int)toCopy.Tags["MotilityState"];
                
            if (keepNameAndLabel)
            {
                curHead.TrajectoryHead.Label = toCopy.TrajectoryHead.Label;
                curHead.Name = toCopy.TrajectoryHead.Name;
                curHead.TrackingState = toCopy.TrajectoryHead.TrackingState;
                curHead.Color = toCopy.TrajectoryHead.Color;
            }
            else
            {
                curHead.Name = "";
                curHead.TrajectoryHead.Label = 0; // reset label
            }

            // The first argument marks this point as the head. The tail flag is false here even
            // for a one-frame copy, because the loop below never runs in that case.
            SoftTracking.SoftTracking.UpdateTrackPointState(true, false, curHead);

            toCopy = toCopy.Successor;

            Feature current = curHead;
            bool isTail = false;
            // The first point past endFrame stops the loop. If the source track ends first, the
            // last copied point is flagged as tail inside the loop.
            while (toCopy != null && toCopy.Location.T <= endFrame)
            {
                //create strack point
                Feature newPointClone = null;
                if (connectToFOV)
                {
                    newPointClone = SoftTracking.SoftTracking.CreateTrackPtAt(currentFOV, toCopy.X, toCopy.Y, (int)toCopy.Z, toCopy.T);
                     newPointClone.Color = baseTrackHead.Color;
                }   
                else
                {
                    newPointClone = SoftTracking.SoftTracking.CreateTrackPtWithoutAddingToFOV(currentFOV, toCopy.X, toCopy.Y, (int)toCopy.Z, toCopy.T);
                    newPointClone.Color = baseTrackHead.Color;
                }

                if (toCopy.Tags.Contains("MotilityState"))
                    newPointClone.Tags["MotilityState"] = (int)toCopy.Tags["MotilityState"];

                newPointClone.Predecessor = current;
                current.Successor = newPointClone;

                // Tail is judged against the source track, not against endFrame. A copy that stops
                // before the source tail therefore never flags its last point as tail.
                isTail = toCopy.Successor != null ? false : true; //we copied the last node

                SoftTracking.SoftTracking.UpdateTrackPointState(false, isTail, newPointClone);

                toCopy = toCopy.Successor;
                current = newPointClone;
            }

            //final details
            if (baseTrackHead.Tags.Contains("windSampleSize"))
                curHead.Tags["windSampleSize"] = (int)baseTrackHead.Tags["windSampleSize"];
            if (baseTrackHead.Tags.Contains("Mask"))
                curHead.Tags["Mask"] = baseTrackHead.Tags["Mask"];
            if (baseTrackHead.Tags.Contains("ChannelImg"))
                curHead.Tags["ChannelImg"] = baseTrackHead.Tags["ChannelImg"];
            if (baseTrackHead.Tags.Contains("MaskID"))
                curHead.Tags["MaskID"] = baseTrackHead.Tags["MaskID"];

            // If no key then set it to a new unique label
            if (curHead.Name == "" || curHead.TrajectoryHead.Label == 0)
            {
                // channelIndex stays 0, so GetChannelMaskTrajectories takes its direct-lookup
                // branch for each mask. The extra -1 index picks up the field-level list that is
                // stored under mask -1.
                int channelIndex = 0;

                List<int> masks = ImagingUtility.GetFovMaskIndexes(curHead.Field, channelIndex).ToList();
                masks.Add(-1);
                int[] maskIndexes = masks.ToArray();

                List<Feature> trajectories = new List<Feature>();
                for (int i = 0; i < maskIndexes.ToArray().Length; i++)
                {
                    List<Feature> newTrajs = GetChannelMaskTrajectories(curHead.Field, ref channelIndex, ref maskIndexes[i]);
                    if (newTrajs != null)
                    {
                        trajectories.AddRange(newTrajs);
                    }
                }
                if (existingTrackNamesToConsider != null)
                {
                    foreach (Feature f in existingTrackNamesToConsider)
                    {
                        trajectories.Add(f);
                    }
                }

                curHead.TrajectoryHead.Label = GetUniqueNewTrackLabel(trajectories);
                curHead.Name = "Track New " + curHead.Label;
                curHead.Color = DrawUtil.GetRandomColor(curHead.TrajectoryHead.Label);
            }

            // if first frame copied is a track head, then connect to the parent
            if (trackHeadT == startFrame)
                curHead.Parent = trajToCopy.TrajectoryHead.Parent;

            // if last frame copied was a track tail, then connect to the child
            if (trackTailT == endFrame)
            {
                curHead.Child1 = trajToCopy.TrajectoryHead.Child1;
                curHead.Child2 = trajToCopy.TrajectoryHead.Child2;
            }

            return curHead;
        }

        /// <summary>
        /// Links two track points together: 'obj' becomes the successor of 'prevObj' and 'prevObj' the predecessor of 'obj'.
        /// </summary>
        /// <param name="prevObj"> track point that will precede obj </param>
        /// <param name="obj"> track point that will follow prevObj </param>
        public static void ConnectTrackPoints(Feature prevObj, Feature obj)
        {
            Feature curHead1 = obj;
            Feature tail2 = prevObj;

            //link them
            curHead1.Predecessor = tail2;
            tail2.Successor = curHead1;
        }

        /// <summary>
        /// Gets all trajectories from a the mask passed by index or the first set of masks containing trajectories if index are -1
        /// </summary>
        /// <param name="fov">Field of view containing the masks with the trajectories</param>
        /// <param name="channelIndex">Channel index</param>
        /// <param name="maskIndex">Mask index</param>
        public static List<Feature> GetChannelMaskTrajectories(Field fov, ref int channelIndex, ref int maskIndex)
        {
            if (fov == null)
            {
                return null;
            }

            List<Feature> newTrajList = null;

            if (channelIndex == -1)
            {
                bool foundMask = false;
                for (int i = -1; i < fov.Channels.Count && !foundMask; i++)
                {
                    Image[] masks = ImagingUtility.GetMasks(fov, i);
                    for (int j = -1; j < masks.Length && !foundMask; j++)
                    {
                        newTrajList = ImagingUtility.GetChannelMaskTagObject(fov, i, j, "Trajectories") as List<Feature>;
                        if (newTrajList != null && newTrajList.Count > 0)
                        {
                            foundMask = true;
                            channelIndex = i;
                            maskIndex = j;
                        }
                    }
                }

                // if there is alread a mask with trajectories, then return that....
                if (foundMask)
                {
                    return newTrajList;
                }

                // otherwise create a new mask
                // first check old format
                HashSet<Feature> trajs = fov.GetTrajectories();
                if (trajs != null && trajs.Count > 0)
                {
                    newTrajList = new List<Feature>(trajs.Count);
                    foreach (Feature f in trajs)
                    {
                        newTrajList.Add(f);
                    }
                    channelIndex = 0;
                    maskIndex = -1;
                    ImagingUtility.SetChannelMaskTagObject(fov, channelIndex, maskIndex, "Trajectories", newTrajList); //save under invalid mask index for fov trajectories
                    return newTrajList;
                }

                // if still nothing, just create a new list and set an empty trajectory list to the the default index
                newTrajList = new List<Feature>();
                channelIndex = 0;
                maskIndex = -1;
                ImagingUtility.SetChannelMaskTagObject(fov, channelIndex, maskIndex, "Trajectories", newTrajList); //save under invalid mask index for fov trajectories
                return newTrajList;
            }
            else
            {
                newTrajList = ImagingUtility.GetChannelMaskTagObject(fov, channelIndex, maskIndex, "Trajectories") as List<Feature>;
                return newTrajList;
            }
        }

        /// <summary>
        /// Copies the whole track with its lineage links. Returns null for a null feature or one
        /// with no head or tail.
        /// </summary>
        public static Feature CopyFullTrajectory(Feature f, bool keepNameAndLabel, bool connectToFOV)
        {
            if (f == null || f.TrajectoryHead == null || f.TrajectoryTail == null)
            {
                return null;
            }
            Feature newFeature = CopyTrajectories(f, f.TrajectoryHead.T, f.TrajectoryTail.T, keepNameAndLabel, connectToFOV, null);
            return newFeature;
        }

        /// <summary>
        /// Fill missing spaces between tailToConnectFrom and headToConnectTo with new trajectory points; map the trajectory
        /// of tailToConnectFrom to said new points to create a method for connecting the two old tracks chains.  Previous parents
        /// and children of the two to-be-connected track chains will be moved to appropriate task
        /// </summary>
        /// <param name="tailToConnectFrom"> The trajectory point whose trajectory will be remapped to headToConnectTo</param>
        /// <param name="headToConnectTo"> The trajectory head to connect to; this track chain will become the parent of the remapped connected track.</param>
        /// <returns> A TrackAddRemoveArgs argument containing the original trajectory information </returns>
        [Spec(1614)]
        public static TrackAddRemoveArgs interpolateConnection(Feature tailToConnectFrom, Feature headToConnectTo, bool keepUnlinkedTracks, Image baseImage, bool snapToTrajectories)
        {
            TrackAddRemoveArgs ret = new TrackAddRemoveArgs();
            ret.EditTimeframe = headToConnectTo != null ? headToConnectTo.T : ret.EditTimeframe;

            Feature childOfFromTail = tailToConnectFrom.Successor;
            Feature parentOfToHead = headToConnectTo.Predecessor;
            Feature newFrom = null;

            // The difference is tail minus head, so subtracting a share of it moves from the tail
            // toward the head. Its T part is zeroed on line 291, so newCoord.T stays at the tail
            // frame and i is added for the real frame.
            FourCoord difference = tailToConnectFrom.Location - headToConnectTo.Location; //attempting to add back prev-curr changed with curr-prev
            int timeSpan = headToConnectTo.T - tailToConnectFrom.T;

            Field currentFOV = tailToConnectFrom.Field;
            Feature curr = tailToConnectFrom;

            // Gives the tail point its own copy of its tag table before it is relinked.
            curr.ReplaceTags(new Hashtable(tailToConnectFrom.Tags));
            // The links set in this loop and just after it are temporary. They exist only so
            // CopyFullTrajectory can walk tail, gap and head as one chain.
            for (int i = 1; i < timeSpan; i++)
            {
                double diffRatio = ((double)i / (double)timeSpan);
                FourCoord newCoord = tailToConnectFrom.Location;
                newCoord -= new FourCoord(difference.X * diffRatio, difference.Y * diffRatio, difference.Z * diffRatio, 0);
                if (snapToTrajectories)
                {
                    // Snapping searches a 25 by 25 area of baseImage for the nearest weighted
                    // peak. Only X and Y take the snapped values; Z and T stay interpolated.
                    PointF snapLoc = SnapUtil.GetClosestPeakWeighted(INTERPOLATE_SAMPLE_WIDTH, INTERPOLATE_SAMPLE_HEIGHT, new PointF((float)newCoord.X, (float)newCoord.Y), baseImage, (int)newCoord.Z, (int)newCoord.T + i);
                    newCoord = new FourCoord(snapLoc.X, snapLoc.Y, newCoord.Z, newCoord.T);
                    FourCoord snapLocation = new FourCoord(newCoord.X, newCoord.Y, newCoord.Z, (newCoord.T) + i);
                    ret.snappedLocs.Add(snapLocation);
                }
                Feature interpPoint = SoftTracking.SoftTracking.CreateTrackPtWithoutAddingToFOV(currentFOV, newCoord.X, newCoord.Y, (int)newCoord.Z, (int)newCoord.T + i);
                interpPoint.Color = tailToConnectFrom.TrajectoryHead.Color;
                interpPoint.Predecessor = curr;
                curr.Successor = interpPoint;
                SoftTracking.SoftTracking.UpdateTrackPointState(false, false, curr);
                curr = interpPoint;
            }
            // Until line 315 restores the links, the source tail and the target head share one
            // chain. No other code may read them in between.
            curr.Successor = headToConnectTo;
            headToConnectTo.Predecessor = curr;
            SoftTracking.SoftTracking.UpdateTrackPointState(false, false, curr); //update indices and get ndaughter att
            SoftTracking.SoftTracking.UpdateTrackPointState(false, false, headToConnectTo);

            //create the new trajectory
            newFrom = CopyFullTrajectory(tailToConnectFrom, true, true);
            ret.featureHeadsToAdd.Add(newFrom);

            // Restores the original neighbours, so the source tracks stay intact and only the
            // copies change anything.
            tailToConnectFrom.Successor = childOfFromTail;
            headToConnectTo.Predecessor = parentOfToHead;
            Feature interpolatedTrailingTrack = null;
            Feature interpolatedLeadingTrack = null;

            // Without this flag, the part of the source track after the tail and the part of the
            // target track before the head are removed along with their tracks and not re-added.
            if (keepUnlinkedTracks)
            {
                // snip the track we are modifying, and add it back as a new object
                if (tailToConnectFrom != tailToConnectFrom.TrajectoryTail)
                {
                    // The leftover after the tail starts one frame later. It gets a new label that
                    // does not clash with copies already queued.
                    interpolatedTrailingTrack = CopyTrajectories(tailToConnectFrom, tailToConnectFrom.T + 1, tailToConnectFrom.TrajectoryTail.T, false, true, ret.featureHeadsToAdd);
                    ret.featureHeadsToAdd.Add(interpolatedTrailingTrack);
                }

                // snip the end of the track we are losing (the top), and add it back as a new object
                if (headToConnectTo != headToConnectTo.TrajectoryHead)
                {
                    // This leading piece ends one frame before the connected head.
                    interpolatedLeadingTrack = CopyTrajectories(headToConnectTo, headToConnectTo.TrajectoryHead.T, headToConnectTo.T - 1, false, true, ret.featureHeadsToAdd);
                    if (headToConnectTo.TrajectoryHead.Parent != null)
                    {
                        // The parent of the cut track is replaced by a copy whose matching
                        // daughter slot points at the new leading piece. The slot is chosen by
                        // comparing labels.
                        Feature newParentOfCut = CopyFullTrajectory(headToConnectTo.TrajectoryHead.Parent, true, true);
                        if (newParentOfCut.TrajectoryHead.Child1.Label == headToConnectTo.TrajectoryHead.Label)
                        {
                            newParentOfCut.Child1 = interpolatedLeadingTrack;
                        }
                        else
                        {
                            newParentOfCut.Child2 = interpolatedLeadingTrack;
                        }
                        ret.featureHeadsToAdd.Add(newParentOfCut);
                        ret.completeFeatureToRemove.Add(headToConnectTo.TrajectoryHead.Parent);
                    }
                    ret.featureHeadsToAdd.Add(interpolatedLeadingTrack);
                }
            }

            // The bridged copy inherited the source track's daughters. When a trailing leftover
            // exists, the daughters move to that leftover, because it now holds the original track
            // end.
            if (interpolatedTrailingTrack != null && newFrom.Child1 != null && newFrom.Child2 != null)
            {
                //snip the children of the freed part of the original track, and attach them to the end of the new track we are getting out
                Feature children12 = CopyFullTrajectory(newFrom.Child1, true, true);
                Feature children22 = CopyFullTrajectory(newFrom.Child2, true, true);
                children12.Parent = interpolatedTrailingTrack;
                children22.Parent = interpolatedTrailingTrack;
                interpolatedTrailingTrack.Child1 = children12;
                interpolatedTrailingTrack.Child2 = children22;

                ret.completeFeatureToRemove.Add(newFrom.Child1);
                ret.completeFeatureToRemove.Add(newFrom.Child2);
                ret.featureHeadsToAdd.Add(children12);
                ret.featureHeadsToAdd.Add(children22);

                newFrom.TrajectoryHead.Child1 = null;
                newFrom.TrajectoryHead.Child2 = null;
            }

            // The target track's daughters are re-parented onto the bridged copy, which now ends
            // where the target track ended.
            if (headToConnectTo.TrajectoryHead.Child1 != null && headToConnectTo.TrajectoryHead.Child2 != null)
            {
                //snip the children of the original track we want to merge into and attach them to the freed top of the new track we have from the connection
                Feature children1 = CopyFullTrajectory(headToConnectTo.Child1, true, true);
                Feature children2 = CopyFullTrajectory(headToConnectTo.Child2, true, true);
                children1.Parent = newFrom.TrajectoryHead;
                children2.Parent = newFrom.TrajectoryHead;
                newFrom.Child1 = children1;
                newFrom.Child2 = children2;

                ret.completeFeatureToRemove.Add(headToConnectTo.TrajectoryHead.Child1);
                ret.completeFeatureToRemove.Add(headToConnectTo.TrajectoryHead.Child2);
                ret.featureHeadsToAdd.Add(children1.TrajectoryHead);
                ret.featureHeadsToAdd.Add(children2.TrajectoryHead);
            }

            ret.type = TrackEditActionType.Connect;
            return ret;
        }

        /// <summary>
        /// Records the active channel, mask and edit frame in args.info before the history entry is
        /// written. When no mask is active, mask 0 is used.
        /// </summary>
        public static void FillOutHistory(FieldGallery gallery, TrackAddRemoveArgs args)
        {
            args.info.channel = gallery.ActiveChannel;
            args.info.mask = gallery.ActiveChannelMask != null ? gallery.ActiveChannelMask.Mask : 0;
            args.info.zt = new ZTRange(args.EditTimeframe, args.EditTimeframe);
            Image informationMask = ImagingUtility.GetMask(gallery.ActiveFov, args.info.channel, args.info.mask);
            args.info.nameAppliedTo = informationMask != null ? informationMask.Name : "";
        }

        /// <summary>
        /// Deletes trajectories connecting to trajectoriesDeleted
        /// </summary>
        /// <param name="trajsToDelete">List of features representing a track</param>
        [Spec(1611)]
        public static TrackAddRemoveArgs DeleteTrajectories(List<Feature> trajsToDelete)
        {
            TrackAddRemoveArgs ret = new TrackAddRemoveArgs();
            Dictionary<Feature, List<Feature>> tracksInvolved = new Dictionary<Feature, List<Feature>>();
            List<Feature> splitTrajectories = new List<Feature>();
            Dictionary<int, Feature> serviceParentsAdded = new Dictionary<int, Feature>();

            List<int> labelsToLeaveOff = new List<int>();

            // Each affected track is listed once by its head and removed in full. The points that
            // survive are re-added later as copies.
            foreach (Feature f in trajsToDelete)
            {
                if (!tracksInvolved.ContainsKey(f.TrajectoryHead))
                {
                    labelsToLeaveOff.Add(f.TrajectoryHead.Label);

                    tracksInvolved.Add(f.TrajectoryHead, new List<Feature>());
                    ret.completeFeatureToRemove.Add(f.TrajectoryHead);
                }

                tracksInvolved[f.TrajectoryHead].Add(f);

                // Deleting a head breaks the link to its parent, and deleting the tail of a
                // dividing track breaks the link to its daughters. Either way, that division is
                // queued to be cut.
                if (f == f.TrajectoryHead && f.Parent != null && !splitTrajectories.Contains(f.Parent))
                {
                    splitTrajectories.Add(f.Parent);
                }

                if (f == f.TrajectoryTail && f.TrajectoryHead.Child1 != null && f.TrajectoryHead.Child2 != null && !splitTrajectories.Contains(f.TrajectoryHead))
                {
                    splitTrajectories.Add(f.TrajectoryHead);
                }
            }

            foreach (Feature deletedAndSplit in splitTrajectories)
            {
                //check if parent has been created
                Feature parentOfLeaf = null;
                Feature child1OfLeaf = null;
                Feature child2OfLeaf = null;
                // A track may appear in several divisions, as parent in one and daughter in
                // another. A copy made for one division is reused by label, not made twice.
                if (deletedAndSplit.Child1 != null && deletedAndSplit.Child2 != null)
                {
                    serviceParentsAdded.TryGetValue(deletedAndSplit.Label, out parentOfLeaf);
                    serviceParentsAdded.TryGetValue(deletedAndSplit.Child1.Label, out child1OfLeaf);
                    serviceParentsAdded.TryGetValue(deletedAndSplit.Child2.Label, out child2OfLeaf);

                    if (parentOfLeaf == null)
                    {
                        int currentLabel = deletedAndSplit.TrajectoryHead.Label;
                        // Tracks that are being deleted are copied without being added to the
                        // field. They serve only as a base for splitting and are not re-added on
                        // line 544.
                        serviceParentsAdded.Add(currentLabel, CopyFullTrajectory(deletedAndSplit, true, !labelsToLeaveOff.Contains(currentLabel)));
                        if (!ret.completeFeatureToRemove.Contains(deletedAndSplit))
                        {
                            ret.completeFeatureToRemove.Add(deletedAndSplit);
                        }
                    }

                    if (child1OfLeaf == null)
                    {
                        //need to create child node for deleted parent
                        int child1Label = deletedAndSplit.Child1.TrajectoryHead.Label;
                        serviceParentsAdded.Add(child1Label, CopyFullTrajectory(deletedAndSplit.Child1, true, !labelsToLeaveOff.Contains(child1Label)));
                        if (!ret.completeFeatureToRemove.Contains(deletedAndSplit.Child1))
                        {
                            ret.completeFeatureToRemove.Add(deletedAndSplit.Child1);
                        }
                    }

                    if (child2OfLeaf == null)
                    {
                        //need to create child node for deleted parent
                        int child2Label = deletedAndSplit.Child2.TrajectoryHead.Label;
                        serviceParentsAdded.Add(child2Label, CopyFullTrajectory(deletedAndSplit.Child2, true, !labelsToLeaveOff.Contains(child2Label)));
                        if (!ret.completeFeatureToRemove.Contains(deletedAndSplit.Child2))
                        {
                            ret.completeFeatureToRemove.Add(deletedAndSplit.Child2);
                        }
                    }

                    // The lineage is cut on the copies. The originals stay untouched until the
                    // caller swaps them out.
                    serviceParentsAdded[deletedAndSplit.TrajectoryHead.Label].Child1 = null;
                    serviceParentsAdded[deletedAndSplit.TrajectoryHead.Label].Child2 = null;
                    serviceParentsAdded[deletedAndSplit.TrajectoryHead.Child1.Label].Parent = null;
                    serviceParentsAdded[deletedAndSplit.TrajectoryHead.Child2.Label].Parent = null;
                }
            }

            // Every track that now has a lineage-free copy is replaced by that copy, and its
            // deleted points are mapped to the matching frames on it. The split below then works
            // on the copy.
            Dictionary< Feature, List<Feature>> fakeOut = new Dictionary<Feature,List<Feature>>();
            foreach (var valPair in tracksInvolved)
            {
                if(serviceParentsAdded.ContainsKey(valPair.Key.Label))
                {
                    Feature featureToUse = serviceParentsAdded[valPair.Key.Label];
                    List<Feature> newFeatures = new List<Feature>();

                    foreach (Feature v in valPair.Value)
                    {
                        newFeatures.Add(featureToUse.GetTrajectoryPointAt(v.T));
                    }
                    fakeOut.Add(featureToUse, newFeatures);
                }
                else
                {
                    fakeOut.Add(valPair.Key, valPair.Value);
                }
            }
            
            tracksInvolved = fakeOut;

            // Walks each track and copies each run of kept frames as its own track. Only a run
            // that starts at the track head keeps the original name and label. Example: with
            // frames 1 to 10 and frame 4 deleted, the result is 1 to 3 with the old label and 5 to
            // 10 with a new one.
            foreach (Feature f in tracksInvolved.Keys)
            {
                Feature curr = f.TrajectoryHead;
                int lastCopiedStartFrame = f.T;
                int lastCopiedEndFrame = f.TrajectoryTail.T;
                while (curr != null)
                {
                    if (tracksInvolved[f].Contains(curr)) // we found a point to be deleted!  copy up to it
                    {
                        lastCopiedEndFrame = curr.T - 1;
                        // Skips empty runs, such as a deleted head or two deleted frames in a row.
                        if (lastCopiedEndFrame - lastCopiedStartFrame >= 0)
                        {
                            Feature newCopy = CopyTrajectories(f, lastCopiedStartFrame, lastCopiedEndFrame, (f.TrajectoryHead.T == lastCopiedStartFrame), true, ret.featureHeadsToAdd);
                            ret.featureHeadsToAdd.Add(newCopy);
                        }
                        if (curr.Successor != null)
                        {
                            lastCopiedStartFrame = curr.Successor.T;
                        }
                    }
                    else if(curr.T == curr.TrajectoryTail.T)//we reached the end of the track, see if we need to copy
                    {
                        Feature newCopy = CopyTrajectories(f, lastCopiedStartFrame, curr.TrajectoryTail.T, (f.TrajectoryHead.T == lastCopiedStartFrame), true, ret.featureHeadsToAdd);
                        ret.featureHeadsToAdd.Add(newCopy);
                        break;
                    }

                    curr = curr.Successor;
                }
            }

            // Copies of deleted tracks are left out, so only the surviving lineage pieces are
            // added back.
            foreach(int label in serviceParentsAdded.Keys)
            {
                if(!labelsToLeaveOff.Contains(label))
                {
                    ret.featureHeadsToAdd.Add(serviceParentsAdded[label]);
                }
            }

            ret.type = TrackEditActionType.Delete;
            ret.Track1Involved = trajsToDelete.Count > 0 ? trajsToDelete[0] : null;

            return ret;
        }

        /// <summary>
        /// Disconnects a trajectory from a provided parent feature from its two daughters and stores the information for up/redo
        /// </summary>
        /// <param name="baseParentFeature">The feature whose daughters will be disconnected from</param>
        public static TrackAddRemoveArgs disconnectLineage(Feature baseParentFeature)
        {
            TrackAddRemoveArgs ret = new TrackAddRemoveArgs();

            if (baseParentFeature == null || baseParentFeature.Child1 == null || baseParentFeature.Child2 == null)
            {
                return ret;
            }

            Feature baseChild1 = baseParentFeature.Child1;
            Feature baseChild2 = baseParentFeature.Child2;

            Feature baseSplit = CopyFullTrajectory(baseParentFeature, true, true);
            Feature basedChild1 = CopyFullTrajectory(baseChild1, true, true);
            Feature basedChild2 = CopyFullTrajectory(baseChild2, true, true);

            baseSplit.Child1 = null;
            baseSplit.Child2 = null;
            basedChild1.Parent = null;
            basedChild2.Parent = null;

            ret.featureHeadsToAdd.Add(baseSplit);
            ret.featureHeadsToAdd.Add(basedChild1);
            ret.featureHeadsToAdd.Add(basedChild2);

            ret.completeFeatureToRemove.Add(baseParentFeature);
            ret.completeFeatureToRemove.Add(baseChild1);
            ret.completeFeatureToRemove.Add(baseChild2);

            ret.type = TrackEditActionType.DeleteLineage;
            return ret;
        }

        /// <summary>
        /// Connects a trajectory from a provided parent feature child to a separate cut-off trajectory with arguments stored for redo/undo operations
        /// </summary>
        /// <param name="baseParent"> The parent that will be cut short </param>
        /// <param name="baseChild1"> The child trajectory that will be added </param>
        /// <param name="cutPoint"> The frame at which the parent is cut; must match the head frame of baseChild1 </param>
        /// <returns></returns>
        public static TrackAddRemoveArgs connectLineage(Feature baseParent, Feature baseChild1, int cutPoint)
        {
            TrackAddRemoveArgs ret = new TrackAddRemoveArgs();

            //sanity check that the label given matches the time
            if (baseParent == null | baseChild1 == null)
            {
                return ret;
            }
            if (baseChild1.TrajectoryHead.T != cutPoint)
            {
                return ret;
            }

            // The parent is split at cutPoint. Frames before it keep the parent's identity. Frames
            // from cutPoint on become a newly labelled track, which serves as the second daughter.
            Feature newParent = CopyTrajectories(baseParent.TrajectoryHead, baseParent.TrajectoryHead.T, cutPoint - 1, true, true, ret.featureHeadsToAdd);
            ret.featureHeadsToAdd.Add(newParent);

            // This call and line 612 both receive the add list, so the split-off piece gets a
            // label distinct from the parent copy already queued.
            Feature newChild2 = CopyTrajectories(baseParent.GetTrajectoryPointAt(cutPoint), cutPoint, baseParent.TrajectoryTail.T, false, true, ret.featureHeadsToAdd);
            ret.featureHeadsToAdd.Add(newChild2);

            Feature newChild1 = CopyFullTrajectory(baseChild1.TrajectoryHead, true, true);
            ret.featureHeadsToAdd.Add(newChild1);

            newParent.Child1 = newChild1;
            newParent.Child2 = newChild2;

            newChild1.Parent = newParent;
            newChild2.Parent = newParent;

            ret.completeFeatureToRemove.Add(baseParent);
            ret.completeFeatureToRemove.Add(baseChild1);

            //if base parent had child1 or child2, attach them to the original section
            if (baseParent.Child1 != null && baseParent.Child2 != null)
            {
                Feature oldChild1 = CopyFullTrajectory(baseParent.Child1, true, true);
                ret.featureHeadsToAdd.Add(oldChild1);
                Feature oldChild2 = CopyFullTrajectory(baseParent.Child2, true, true);
                ret.featureHeadsToAdd.Add(oldChild2);

                oldChild1.Parent = newChild2;
                oldChild2.Parent = newChild2;

                newChild2.Child1 = oldChild1;
                newChild2.Child2 = oldChild2;

                ret.completeFeatureToRemove.Add(baseParent.Child1);
                ret.completeFeatureToRemove.Add(baseParent.Child2);
            }
            ret.type = TrackEditActionType.ConnectLineage;
            ret.Track1Involved = baseParent;
            return ret;
        }

        /// <summary>
        /// Creates a new lineage tree by creating a new track whose 'parent' is 'baseParent'.
        /// Nominally, this task will be used to assign the mitosed-off daughter tracks of a cell.
        /// </summary>
        /// <param name="baseParent">The trajectory that a newly made track will be assigned as a parent </param>
        /// <param name="baseChild1">The first daughter trajectory </param>
        /// <param name="baseChild2">The second daughter trajectory </param>
        public static TrackAddRemoveArgs connectLineage(Feature baseParent, Feature baseChild1, Feature baseChild2)
        {
            TrackAddRemoveArgs ret = new TrackAddRemoveArgs();

            if (baseParent == null | baseChild1 == null || baseChild2 == null)
            {
                return ret;
            }

            Feature newParent = CopyFullTrajectory(baseParent.TrajectoryHead, true, true);
            Feature newChild1 = CopyFullTrajectory(baseChild1.TrajectoryHead, true, true);
            Feature newChild2 = CopyFullTrajectory(baseChild2.TrajectoryHead, true, true);

            newParent.Child1 = newChild1;
            newParent.Child2 = newChild2;

            newChild1.Parent = newParent;
            newChild2.Parent = newParent;

            ret.completeFeatureToRemove.Add(baseParent);
            ret.completeFeatureToRemove.Add(baseChild1);
            ret.completeFeatureToRemove.Add(baseChild2);

            ret.featureHeadsToAdd.Add(newParent);
            ret.featureHeadsToAdd.Add(newChild1);
            ret.featureHeadsToAdd.Add(newChild2);
            ret.type = TrackEditActionType.ConnectLineage;
            ret.Track1Involved = baseParent;

            return ret;
        }

        /// <summary>
        /// Returns a value indicating whether or not the input feature exists within the object manager.
        /// </summary>
        /// <param name="featureToFind"> Feature to search in object manager</param>
        public static bool FeatureExistsInObjectManager(Feature featureToFind)
        {
            if(featureToFind == null)
            {
                return false;
            }

            bool returnValue = false;
            Feature retrievedFeature = null;

            retrievedFeature = DataManager.Instance.GetTrackByLabel(featureToFind.Field.ID, featureToFind.TrajectoryHead.Label) as Feature;
            
            if(retrievedFeature != null)
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Runs only when the feature has an empty name or a zero label. The new label avoids every
        /// label in the field's mask lists and its field-level list. Unlike CopyTrajectories, it
        /// does not consider copies that are pending but not yet added.
        /// </summary>
        public static void SetUniqueFeatureLabel(Feature inputFeature)
        {
            // if this is a new track, assign a new default label.
            if (inputFeature.Name == "" || inputFeature.Label == 0)
            {
                int channelIndex = 0;
                List<int> masks = ImagingUtility.GetFovMaskIndexes(inputFeature.Field, channelIndex).ToList();
                masks.Add(-1);
                int[] maskIndexes = masks.ToArray();

                List<Feature> trajectories = new List<Feature>();
                for (int i = 0; i < maskIndexes.ToArray().Length; i++)
                {
                    List<Feature> newTrajs = GetChannelMaskTrajectories(inputFeature.Field, ref channelIndex, ref maskIndexes[i]);
                    if (newTrajs != null)
                    {
                        trajectories.AddRange(newTrajs);
                    }
                }

                int newLabel = GetUniqueNewTrackLabel(trajectories);
                inputFeature.Label = newLabel;
                inputFeature.Name = "Track New " + inputFeature.Label;
                inputFeature.Color = DrawUtil.GetRandomColor(inputFeature.TrajectoryHead.Label);
            }
        }

        /// <summary>
        /// Returns the integer key of the next track to be added to the input trajectory list
        /// </summary>
        /// <param name="trajectories">
        /// The list of existing trajectories over which to assig an unused new label
        /// </param>
        /// <returns>
        /// The integer label assigned to the new track
        /// </returns>
        public static int GetUniqueNewTrackLabel(List<Feature> trajectories)
        {
            int newIndex = 0;
            if (trajectories != null && trajectories.Count > 0)
            {
                trajectories = trajectories.Distinct().ToList<Feature>();

                newIndex = trajectories.Count + 1;
                bool keyFound = false;
                while (!keyFound)
                {
                    bool existingIndex = false;
                    for (int i = 0; i < trajectories.Count && !existingIndex; i++)
                    {
                        if (trajectories[i].TrajectoryHead.Label == newIndex)
                        {
                            existingIndex = true;
                        }
                    }

                    if(existingIndex)
                    {
                        newIndex++;
                    }
                    else
                    {
                        keyFound = true;
                    }
                }
            }

            if (newIndex == 0)
                return 1;
            else
                return newIndex;
        }

        /// <summary>
        /// Finds the track point closest to the input location on the passed in trajectory
        /// </summary>
        /// <param name="location">The sample location from which to find the closest track point</param>
        /// <param name="traj">The trajectory of which to look for the closest track point in</param>
        /// <returns>The closest trajectory point</returns>
        public static Feature getClosestTrajPoint(PointF location, TrackView traj, float allowedDistance)
        {
            Feature currentPoint = traj.Feature.GetTrajectoryPointAt(traj.Feature.TrajectoryHead.T);
            Feature closestPoint = currentPoint;

            if (currentPoint == null)
            {
                return null;
            }

            double closestDist = double.MaxValue;
            PointF samplePoint = location;

            double dist = 0;
            //while curr doesn't equal null
            for (; currentPoint.Successor != null; currentPoint = currentPoint.Successor)
            {
                dist = Math.Sqrt(Math.Pow(samplePoint.X - currentPoint.Location.X, 2) + Math.Pow(samplePoint.Y - currentPoint.Location.Y, 2));
                if (dist < closestDist)
                {
                    closestDist = dist;
                    closestPoint = currentPoint;
                }
            }

            dist = Math.Sqrt(Math.Pow(samplePoint.X - currentPoint.Location.X, 2) + Math.Pow(samplePoint.Y - currentPoint.Location.Y, 2));
            if (dist < closestDist)
            {
                closestDist = dist;
                closestPoint = currentPoint;
            }

            if (allowedDistance != -1 && closestDist > allowedDistance)
            {
                return null;
            }

            return closestPoint;
        }

        /// <summary>
        /// Finds the track point closest to the input location on the passed in trajectory
        /// </summary>
        /// <param name="location">The sample location from which to find the closest track point</param>
        /// <param name="traj">The trajectory of which to look for the closest track point in</param>
        /// <returns>The closest trajectory point</returns>
        public static Feature getClosestTrajPoint(PointF location, TrackView traj)
        {
            return getClosestTrajPoint(location, traj, -1);
        }

        /// <summary>
        /// Determines if an input trajectory should be visible given a previsouly hidden list of track points
        /// </summary>
        /// <param name="traj"> The input trajectory </param>
        /// <returns>Returns a boolean dictating whether the input trajectory should be shown</returns>
        public static bool trajectoryVisibleInFOV(FieldTracksController controller, Feature traj)
        {
            bool retValue = (traj != null && !controller.SampleIDsToHide.Contains(traj.SampleID));
            return retValue;
        }

        /// <summary>
        /// Finds the track point closest to the input location on the passed in trajectory
        /// </summary>
        /// <param name="location">The sample location from which to find the closest track point</param>
        /// <param name="traj">The trajectory of which to look for the closest track point in</param>
        /// <param name="startT"> First time frame to search over </param>
        /// <param name="endT"> Last time frame to search over </param>
        /// <param name="allowedDistance"> Maximum allowable distance from input point to query time points </param>
        /// <returns>The closest trajectory point</returns>
        public static Feature getClosestTrajPointWindow(PointF location, TrackView traj, int startT, int endT, float allowedDistance)
        {
            if (startT < 0)
            {
                startT = 0;
            }
            Feature currentPoint = traj.Feature.GetTrajectoryPointAt(Math.Max(traj.Feature.TrajectoryHead.T, startT));
            Feature closestPoint = currentPoint;

            if (currentPoint == null)
            {
                return null;
            }

            double closestDist = double.MaxValue;
            PointF samplePoint = location;

            double dist = 0;
            //while curr doesn't equal null
            for (; currentPoint.Successor != null && currentPoint.Successor.T <= endT; currentPoint = currentPoint.Successor)
            {
                dist = Math.Sqrt(Math.Pow(samplePoint.X - currentPoint.Location.X, 2) + Math.Pow(samplePoint.Y - currentPoint.Location.Y, 2));
                if (dist < closestDist)
                {
                    closestDist = dist;
                    closestPoint = currentPoint;
                }
            }

            dist = Math.Sqrt(Math.Pow(samplePoint.X - currentPoint.Location.X, 2) + Math.Pow(samplePoint.Y - currentPoint.Location.Y, 2));
            if (dist < closestDist)
            {
                closestDist = dist;
                closestPoint = currentPoint;
            }

            if (allowedDistance != -1 && closestDist > allowedDistance)
            {
                return null;
            }

            return closestPoint;
        }

        /// <summary>
        /// Finds the track point closest to the input location on the passed in trajectory
        /// </summary>
        /// <param name="location">The sample location from which to find the closest track point</param>
        /// <param name="traj">The trajectory of which to look for the closest track point in</param>
        /// <param name="startT"> First time frame to search over </param>
        /// <param name="endT"> Last time frame to search over </param>
        /// <returns>The closest trajectory point</returns>
        public static Feature getClosestTrajPointWindow(PointF location, TrackView traj, int startT, int endT)
        {
            return getClosestTrajPointWindow(location, traj, startT, endT, -1);
        }

        /// <summary>
        /// Finds the track point closest to the input location on the passed in trajectory
        /// </summary>
        /// <param name="location">The sample location from which to find the closest track point</param>
        /// <param name="traj">The trajectory of which to look for the closest track point in</param>
        /// <param name="allowedDistance"> Maximum allowable distance from input point to query time points </param>
        /// <param name="gallery"> FieldGallery containing information regarding time window parameter </param>
        /// <returns>The closest trajectory point</returns>
        public static Feature getClosestTrajPointWindow(PointF location, TrackView traj, float allowedDistance, FieldGallery gallery, RecognitionFrame rf)
        {
            if (rf.TrajectoryWindowSize == -1)
            {
                return getClosestTrajPoint(location, traj, allowedDistance);
            }
            else if (rf.TrajectoryWindowSize == 0)
            {
                int startT = 0;
                int endT = rf.T;
                return getClosestTrajPointWindow(location, traj, startT, endT, allowedDistance);
            }
            else
            {
                int startT = gallery.T - rf.TrajectoryWindowSize + 1;
                int endT = gallery.T + rf.TrajectoryWindowSize;
                return getClosestTrajPointWindow(location, traj, startT, endT, allowedDistance);
            }



        }

        /// <summary>
        /// Sets the selected property of all a feature's trajectory points to false
        /// </summary>
        /// <param name="inputFeature"> feature whose selected state we wish to modify </param>
        public static void UnselectTrajectory(Feature inputFeature)
        {
            for (Feature curr = inputFeature.TrajectoryHead; curr != null; curr = curr.Successor)
            {
                curr.Selected = false;
            }
        }

        /// <summary>
        /// Converts a generic List of features into an aray of IModel objects.  Typically used to get input into the object manager's "Trash()" method
        /// </summary>
        /// <param name="inputFeatures"> List of features to be converted to an array of Modelss </param>
        /// <returns> An IModel array </returns>
        public static IModel[] TrajListToIModelArray(List<Feature> inputFeatures)
        {
            List<Feature> effectedTrajs = new List<Feature>();
            foreach(Feature f in inputFeatures)
            {
                if (!effectedTrajs.Contains(f.TrajectoryHead))
                {
                    effectedTrajs.Add(f.TrajectoryHead);
                }
            }
            // Keeps one head per track, so each track goes into the array only once.
            return effectedTrajs.ToArray<IModel>();
        }

        /// <summary>
        /// Convert a  list of features into a list of feature trajectories; useed quite often, mostly for debugging purpose.
        /// </summary>
        /// <param name="inputFeatureList">List of feature objects to be converted to a list of Features representing trajectory heads</param>
        /// <returns>List of features representing trajectory points</returns>
        public static List<Feature> GetTrajHeadList(List<Feature> inputFeatureList)
        {
            List<Feature> returnFeatureList = new List<Feature>();
            foreach (Feature f in inputFeatureList)
            {
                if (!returnFeatureList.Contains(f.TrajectoryHead))
                {
                    returnFeatureList.Add(f.TrajectoryHead);
                }
            }
            return returnFeatureList;
        }

        /// <summary>
        /// Checks whether or not baseFeature could be joined to featureToConnectTo:
        /// baseFeature must lie in an earlier frame and belong to a differently named track.
        /// </summary>
        /// <param name="baseFeature"> Base feature for conneciton purposes</param>
        /// <param name="featureToConnectTo"> Feature to connect to, "after" baseFeature</param>
        /// <returns> A boolean indicating whether or not the input features can be joined</returns>
        public static bool isValidToConnectTo(Feature baseFeature, Feature featureToConnectTo)
        {
            return baseFeature.T < featureToConnectTo.T && baseFeature.TrajectoryHead.Name != featureToConnectTo.TrajectoryHead.Name;
        }

        /// <summary>
        /// Adjusts the X and Y offset of snap points so that they map to the coordinates of the visible field
        /// </summary>
        /// <param name="spList"> List of SnapPoints to be modified </param>
        /// <param name="offsetX"> The drawing offset in the X direction to be applied to the snap point </param>
        /// <param name="offsetY"> The drawing offset in the Y direction to be applied to the snap point </param>
        public static void ApplySnapPointOffset(List<SnapPoint> spList, float offsetX, float offsetY)
        {
            foreach (SnapPoint sp in spList)
            {
                sp.Location = new PointF(sp.Location.X + offsetX, sp.Location.Y + offsetY);
            }
        }

        /// <summary>
        /// Needs an exact float match on both coordinates. When several points match, only the last
        /// one found is removed.
        /// </summary>
        public static void RemoveSnapPoint(PointF pointToRemove, List<SnapPoint> spList)
        {
            SnapPoint sp = null;
            foreach (SnapPoint cur in spList)
            {
                PointF location = cur.Location;
                if (location.X == pointToRemove.X)
                {
                    if (cur.Location.Y == pointToRemove.Y)
                    {
                        sp = cur;
                    }
                }
            }

            if (sp != null)
            {
                spList.Remove(sp);
            }
        }


        /// <summary>
        /// Attempts to measure all tracking and/or measurement features in an entire Field Of View based on a given segmentation + tracking procedure.
        /// </summary>
        /// <param name="myFrame"> frame containing an object of type FieldGallery; this object's propoerties is used to extract peronalized tracking recipe selected ProcedureGuid.</param>
        /// <returns> Null, but populates measurements object of all objects matching the tracking processing if criteria regarding new objects being added and maintaining time consistency are met </returns>
        [Spec(1591)]
        public static void RemeasureFromRFrameTrackingRecipe(RecognitionFrame myFrame, bool updateAllTracks = false)
        {
            //make sure the recipe frame exists
            if (myFrame != null)
            {
                if (myFrame.TrackingProcedureGuid == Guid.Empty)
                {
                    Msg.Error("Please select a tracking procedure for measurement update.");
                    return;
                }

                ExecuteTrackingProcedureFromSuperRecipe(myFrame, updateAllTracks);
                return;
            }
        }

        /// <summary>
        /// Builds the history text from the edit type and the undo or redo status. Label details
        /// are added only when Track1Involved is set. A null field means nothing is recorded.
        /// </summary>
        public static void addHistory(Field field, TrackAddRemoveArgs args)
        {
            if (field == null)
            {
                return;
            }

            string activityString = "";
            string undoRedoString = "";
            string taJobDetails = "";

            switch (args.type)
            {
                case TrackEditActionType.Delete:
                    activityString = "Track Delete";
                    break;
                case TrackEditActionType.Create:
                    activityString = "Track Create";
                    break;
                case TrackEditActionType.Move:
                    activityString = "Track Move";
                    break;
                case TrackEditActionType.DeleteLineage:
                    activityString = "Remove Lineage";
                    break;
                case TrackEditActionType.ConnectLineage:
                    activityString = "Connect Lineage";
                    break;
                case TrackEditActionType.Unlink:
                    activityString = "Unlink Track";
                    break;
                case TrackEditActionType.Connect:
                    activityString = "Connect Track";
                    break;
                case TrackEditActionType.Extend:
                    activityString = "Extend Track";
                    break;
                case TrackEditActionType.None:
                default:
                    break;
            }

            switch (args.undoRedoStatus)
            {
                case UndoRedoStatus.Undo:
                    undoRedoString = "Undo ";
                    break;
                case UndoRedoStatus.Redo:
                    undoRedoString = "Redo ";
                    break;
                case UndoRedoStatus.None:
                default:
                    break;
            }

            if(args.Track1Involved != null)
            {
                string leastRecentTrack = args.Track2Involved != null ? args.Track2Involved.TrajectoryHead.Label.ToString() : "";
                taJobDetails = string.Format("Track {0}...{1}", args.Track1Involved.TrajectoryHead.Label, leastRecentTrack, args.EditTimeframe);
            }

            string finalActivityString = string.Format("{0}{1}", undoRedoString, activityString);
            ActionHistoryRecord record = new DravoNia.Imaging.History.ActionHistoryRecord(HistorySource.Track, finalActivityString, taJobDetails, DateTime.Now, GlobalInfo.ProductVersionText, args.info);
            field.AddActionHistory(record);
        }

        /// <summary>
        /// Executes the tracking procedure associated with a recipe frame's ProcedureGuid Property, after converting it to a Super Recipe.
        /// </summary>
        /// <param name="myFrame"> frame containing an object of type FieldGallery; this object's propoerties is used to extract peronalized tracking recipe selected ProcedureGuid.</param>
        /// <returns> Null, but populates measurements object of all objects matching the tracking processing if criteria regarding new objects being added and maintaining time consistency are met </returns>
        public static void ExecuteTrackingProcedureFromSuperRecipe(RecognitionFrame myFrame, bool updateAllTracks = false)
        {
            List<Tuple<String, DravoNia.Recipe.IRecipe>> procedures = FieldManagement.GetRecipesInProcedures<ValbeVio.SVTracking.Recipes.TrackingRecipe>(false);
            List<Tuple<String, DravoNia.Recipe.IRecipe>> measurementsProcedures = FieldManagement.GetRecipesInProcedures<ValbeVio.SVMeasurement.WizardRecipes.WizardMeasurementRecipe>(false);
            ValbeVio.SVTracking.Recipes.TrackingRecipe theTrackingRecipe = null;
            string currentProcedureName = null;

            ValbeVio.SVMeasurement.WizardRecipes.WizardMeasurementRecipe theMeasurementRecipe = null;
            bool wasTrackMeasured = false;
            //get the IDs and names of all procedures with tracking recipess
            foreach (Tuple<String, DravoNia.Recipe.IRecipe> procedure in procedures)
            {
                if (procedure.Item2.ID == myFrame.TrackingProcedureGuid)
                {
                    currentProcedureName = procedure.Item1;
                    theTrackingRecipe = procedure.Item2 as ValbeVio.SVTracking.Recipes.TrackingRecipe;
                }
            }

            if (theTrackingRecipe == null)
            {
                Msg.Error("The tracking procedure for measurement update no longer exists. Please select a new tracking procedure.");
                return;
            }

            //get the measurement recipe of the procedure with the same name
            foreach (Tuple<String, DravoNia.Recipe.IRecipe> procedure in measurementsProcedures)
            {
                if (procedure.Item1 == currentProcedureName)
                {
                    theMeasurementRecipe = procedure.Item2 as ValbeVio.SVMeasurement.WizardRecipes.WizardMeasurementRecipe;
                }
            }

            if (theTrackingRecipe.ActiveChannelRecipe != null && theTrackingRecipe.ActiveChannelRecipe.SubRecipes != null && theTrackingRecipe.ActiveChannelRecipe.SubRecipes[0] != null)
            {
                if (theTrackingRecipe.ActiveChannelRecipe.SubRecipes[0].TrackingRecipe is SoftTracking.SoftTrackingSubRecipe)
                {
                    //this is the call that actually reruns the measurement.  myFrame.ActiveFov comes from the gallery of the myFrame passed into this method.
                    wasTrackMeasured = SoftTracking.SoftTracking.UpdateMeasurementsOnEditedTracks(myFrame.ActiveFov, theTrackingRecipe.ActiveChannelRecipe.SubRecipes[0].TrackingRecipe as SoftTracking.SoftTrackingSubRecipe, updateAllTracks);
                }
                else if (theTrackingRecipe.ActiveChannelRecipe.SubRecipes[0].TrackingRecipe is ValbeVio.SVTracking.MotilityTracking.MotilityTrackingSubRecipe)
                {
                    //this is the call that actually reruns the measurement.  myFrame.ActiveFov comes from the gallery of the myFrame passed into this method.
                    wasTrackMeasured = ValbeVio.SVTracking.MotilityTracking.MotilityTracking.UpdateMeasurementsOnEditedTracks(myFrame.ActiveFov, theTrackingRecipe.ActiveChannelRecipe.SubRecipes[0].TrackingRecipe as ValbeVio.SVTracking.MotilityTracking.MotilityTrackingSubRecipe, updateAllTracks);
                }

                if (wasTrackMeasured && theMeasurementRecipe != null)
                {
                    DravoNia.Utility.Job.ProgressJobController jc = new DravoNia.Utility.Job.ProgressJobController();
                    string messages = "";
                    DravoNia.Imaging.ZTRange zt = new DravoNia.Imaging.ZTRange(myFrame.ActiveFov.BaseSpan - 1);
                    theMeasurementRecipe.ApplyMeasurementRecipe(myFrame.ActiveFov, jc, zt, ref messages);
                }

                // The data controls are refreshed whenever a usable sub-recipe list exists, even
                // if nothing was measured.
                myFrame.InitDataControls();
            }

            string message = wasTrackMeasured == true ? "Measurements have been updated." : "No measurements required an update.";
            MainForm.ShowMessageBox(message, "Re-Measurement", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
        }
    }
}
