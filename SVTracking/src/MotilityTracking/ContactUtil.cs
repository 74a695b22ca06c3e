/*
 * Finds where two channel masks overlap across frames and turns the overlaps into contact
 * features. For each frame, createContactChannelFeatures labels the connected components of both
 * masks, ANDs the labelled stacks and labels the overlap again, so each resulting component is one
 * contact region. Each region is tied to the pair of track features whose mask labels it covers.
 * Regions of one pair in adjacent frames are chained into a single ContactFeature, and new
 * features are numbered after the highest existing contact label. GetBoundingBoxes and
 * getRoiProjection work on one labelled mask, giving per-label 3D boxes and a label's voxels
 * within its box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Imaging;
using System.Collections;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Plotting;
using ValbeVio.SVTracking.VisualTracking;
using DravoNia.Utility;
using ValbeVio.MainGUI.Views.Utility;
using FENDEVO;

using TrackDescriptor = DravoNia.Modeling.IModel;

namespace ValbeVio.SVTracking.MotilityTracking
{
    public static class ContactUtil
 {
         internal static LogMessenger Msg = new LogMessenger("MotilityTracking.ContactUtil");

        /// <summary>
        /// Returns only the features created in this call; a region that continues a feature from
        /// this call changes that feature in place instead. tStart and tStop are both inclusive.
        /// Each created feature is also added to field.Objects and registered with DataManager, so
        /// running twice over the same frames creates a second set.
        /// </summary>
        public static List<ContactFeature> createContactChannelFeatures(Field field, int firstChan, int secondChan, int firstMask, int secondMask, int tStart, int tStop, int zStart, int zEnd)
        {

            Image cellBodyMask1 = ImagingUtility.GetMask(field, firstChan, firstMask);
            Image cellBodyMask2 = ImagingUtility.GetMask(field, secondChan, secondMask);

            List<ContactFeature> feats = new List<ContactFeature>();
            // Numbering continues from the highest label among Contact features whose names
            // contain "Ch Contact ", or starts at 1 when there are none, because each new feature
            // takes ++label.
            int label = GetMaxLabel(field, FeatureType.Contact, "Ch Contact ");

            // bail out if either of the masks don't exist
            if (cellBodyMask1 == null || cellBodyMask2 == null)
                return feats;

            // Each dictionary maps a label value in that mask to the feature label of its track
            // over tStart..tStop; a contact region is kept only when both of its mask labels are
            // keys here.
            Dictionary<int, int> FirstTrackFeatDictionary = ImagingUtility.GetColorLabelFeatureLabelDict(field, firstChan, firstMask, tStart, tStop);
            Dictionary<int, int> SecondTrackFeatDictionary = ImagingUtility.GetColorLabelFeatureLabelDict(field, secondChan, secondMask, tStart, tStop);

            // Features built in this call, grouped by their (first track, second track)
            // feature-label pair, so a region in a later frame can find the feature it continues.
            // It starts empty, so features from earlier calls are never extended.
            Dictionary<Tuple<int, int>, List<ContactFeature>> activeFeatures = new Dictionary<Tuple<int, int>, List<ContactFeature>>();

            List<int> mcList = new List<int>();

            if (FirstTrackFeatDictionary.Count == 0 || SecondTrackFeatDictionary.Count == 0)
                return feats;

            // Frames run in increasing order, so a feature begun at frame t - 1 is already in
            // activeFeatures when frame t is handled.
            for (int t = tStart; t <= tStop; t++)
            {
                SVImageStack firstStack = FENDEVOManagedInterface.ConvertToSVImageStack(cellBodyMask1, t);
                if (!firstStack.IsAllocated)
                    throw new OutOfMemoryException(String.Format("T:{0} ... firstStack is not allocated", t));

                SVImageStack secondStack = FENDEVOManagedInterface.ConvertToSVImageStack(cellBodyMask2, t);
                if (!secondStack.IsAllocated)
                    throw new OutOfMemoryException(String.Format("T:{0} ... secondStack is not allocated", t));

                SVImageStack firstLabeledStack = new SVImageStack();
                if (firstLabeledStack == null)
                    throw new OutOfMemoryException(String.Format("T:{0} ... firstLabledStack", t));

                // All working stacks take the first mask's dimensions, so the second mask must
                // have the same size for the voxel-by-voxel AND below.
                firstLabeledStack.Allocate(firstStack.Width, firstStack.Height, firstStack.Depth, firstStack.NumImages);
                if (!firstLabeledStack.IsAllocated)
                    throw new OutOfMemoryException(String.Format("T:{0} ... firstLabledStack is not allocated", t));

                SVImageStack secondLabeledStack = new SVImageStack();
                if (secondLabeledStack == null)
                    throw new OutOfMemoryException(String.Format("T:{0} ... secondLabledStack", t));

                secondLabeledStack.Allocate(firstStack.Width, firstStack.Height, firstStack.Depth, firstStack.NumImages);
                if (!secondLabeledStack.IsAllocated)
                    throw new OutOfMemoryException(String.Format("T:{0} ... secondLabledStack is not allocated", t));

                SVImageStack maskedContactStack = new SVImageStack();
                if (maskedContactStack == null)
                    throw new OutOfMemoryException(String.Format("T:{0} ... contactAndStack", t));

                maskedContactStack.Allocate(firstStack.Width, firstStack.Height, firstStack.Depth, firstStack.NumImages);
                if (!maskedContactStack.IsAllocated)
                    throw new OutOfMemoryException(String.Format("T:{0} ... contactAndStack is not allocated", t));

                SVImageStack labeledContactStack = new SVImageStack();
                if (labeledContactStack == null)
                    throw new OutOfMemoryException(String.Format("T:{0} ... contactLabeledStack", t));

                labeledContactStack.Allocate(firstStack.Width, firstStack.Height, firstStack.Depth, firstStack.NumImages);
                if (!labeledContactStack.IsAllocated)
                    throw new OutOfMemoryException(String.Format("T:{0} ... contactLabeledStack is not allocated", t));


                SVConnComponentsResult3D firstResult = new SVConnComponentsResult3D();
                SVConnComponentsResult3D secondResult = new SVConnComponentsResult3D();
                SVConnComponentsResult3D outputResult = new SVConnComponentsResult3D();

                try
                {
                    // The order matters: each mask is labelled into components, the labelled
                    // stacks are ANDed so only voxels set in both remain, and that overlap is
                    // labelled again so outputResult lists one component per separate contact
                    // region with its bounds.
                    SVImageProcessor.Default.Labeling3D(firstStack, firstLabeledStack, 0, 0f, 0f, firstResult, true, true, 999, 0, 999, true);
                    SVImageProcessor.Default.Labeling3D(secondStack, secondLabeledStack, 0, 0f, 0f, secondResult, true, true, 999, 0, 999, true);
                    SVImageProcessor.Default.LogicalAnd3D(firstLabeledStack, secondLabeledStack, maskedContactStack);
                    SVImageProcessor.Default.Labeling3D(maskedContactStack, labeledContactStack, 0, 0f, 0f, outputResult, true, true, 999, 0, 999, true);
                }
                catch
                {
                    // Any failure in the labelling steps or the AND is replaced by an Exception
                    // naming the frame.
                    throw new Exception(String.Format("Failed on Labeling3D...{0}", t));
                }



                // Components are numbered 1 to numCC inclusive, so the result arrays are read from
                // index 1.
                for (int i = 1; i <= outputResult.numCC; i++)
                {
                    List<DravoNia.Utility.Point3F> labelPoints = ImagingUtility.GetLabelPoints(labeledContactStack, i, (int)outputResult.CCXMin[i],
                        (int)outputResult.CCXMax[i], (int)outputResult.CCYMin[i], (int)outputResult.CCYMax[i], (int)outputResult.CCZMin[i], (int)outputResult.CCZMax[i]);
                    // The track labels are read from both masks at a voxel that belongs to the
                    // component.
                    int label1 = cellBodyMask1.GetPixel((int)labelPoints[0].X, (int)labelPoints[0].Y, (int)labelPoints[0].Z, t);
                    int label2 = cellBodyMask2.GetPixel((int)labelPoints[0].X, (int)labelPoints[0].Y, (int)labelPoints[0].Z, t);
                    if (FirstTrackFeatDictionary.ContainsKey(label1) && SecondTrackFeatDictionary.ContainsKey(label2))
                    {
                        Tuple<int, int> currContactTuple = new Tuple<int, int>(FirstTrackFeatDictionary[label1], SecondTrackFeatDictionary[label2]);

                        ContactFeature feat = null;


                        // A new feature's span is 3, 3, the region's z bound difference (2 for z 4
                        // to 6) and 1.
                        FourSpace span = new FourSpace(3, 3, outputResult.CCZMax[i] - outputResult.CCZMin[i], 1);

                        ContactPoint currentPoint = new ContactPoint(labelPoints);
                        FourCoord location = new FourCoord(currentPoint.Location.X, currentPoint.Location.Y, currentPoint.Location.Z, t);

                        ContactFeature currentFeature = null;


                        // The first feature of the same track pair for which CoversT holds at t, t
                        // + 1 or t - 1 is continued; for example, a feature covering frame 5 picks
                        // up a region in frame 6.
                        if (activeFeatures.ContainsKey(currContactTuple))
                        {
                            foreach (ContactFeature currActiveFeature in activeFeatures[currContactTuple])
                            {
                                if (currActiveFeature.CoversT(t) || currActiveFeature.CoversT(t + 1) || currActiveFeature.CoversT(t - 1))
                                {
                                    currentFeature = currActiveFeature;
                                    break;
                                }

                            }
                        }

                        if (currentFeature != null)
                        {
                            // When the feature's T is the current frame, this region is merged:
                            // the point at index t - FirstT is rebuilt from its old positions plus
                            // this region's voxels, so the frame keeps one ContactPoint.
                            if (currentFeature.T == t)
                            {
                                ContactPoint originalPoint = currentFeature.Points[t - currentFeature.FirstT];
                                List<DravoNia.Utility.Point3F> holdingListOfOriginalPoints = new List<DravoNia.Utility.Point3F>();
                                holdingListOfOriginalPoints.AddRange(originalPoint.ContactPositions);
                                holdingListOfOriginalPoints.AddRange(labelPoints);
                                currentFeature.Points[t - currentFeature.FirstT] =
                                                        new ContactPoint(holdingListOfOriginalPoints);
                                ContactPoint referencePoint = currentFeature.Points[t - currentFeature.FirstT];
                                // Width and height are kept; depth and duration come from the
                                // feature's Location. For Location z 2 and t 4, with the rebuilt
                                // point at z 5 in frame 6, depth is 4 and duration 3.
                                currentFeature.Extent = new FourSpace(currentFeature.Extent.Width, currentFeature.Extent.Height, Math.Abs(currentFeature.Location.Z - referencePoint.Location.Z) + 1, Math.Abs(currentFeature.Location.T - t) + 1);

                            }
                            else
                            {
                                // Otherwise the point is appended, one entry per frame in
                                // processing order.
                                currentFeature.Points.Add(currentPoint);
                                currentFeature.Extent = new FourSpace(currentFeature.Extent.Width, currentFeature.Extent.Height,
                                    Math.Abs(currentFeature.Location.Z - currentPoint.Location.Z) + 1, Math.Abs(currentFeature.Location.T - t) + 1);
                            }


                        }

                        else
                        {
                            List<ContactPoint> currPointList = new List<ContactPoint>();
                            currPointList.Add(currentPoint);
                            // The two track feature labels are passed twice, as the first pair of
                            // arguments and again as the second pair.
                            feat = new ContactFeature(field,
                                FirstTrackFeatDictionary[label1],
                                SecondTrackFeatDictionary[label2],
                                FirstTrackFeatDictionary[label1],
                                SecondTrackFeatDictionary[label2],
                                 span
                                , location, 
                                   currPointList, new Hashtable());

                            if (!activeFeatures.ContainsKey(currContactTuple))
                            {
                                activeFeatures[currContactTuple] = new List<ContactFeature>();
                            }

                            activeFeatures[currContactTuple].Add(feat);

                            // The pre-increment means each new feature takes the next number
                            // after the previous one.
                            feat.Label = ++label;

                            TrackDescriptor firstTrack = DataManager.Instance.GetTrackByLabel(field.ID, feat.TrackID1);
                            TrackDescriptor secondTrack = DataManager.Instance.GetTrackByLabel(field.ID, feat.TrackID2);

                            feat.ContactType = ContactType.Auto;
                            feat.MaskID1 = cellBodyMask1.ID;
                            feat.MaskID2 = cellBodyMask2.ID;
                            feat.Tags["PrimaryObject"] = true;
                            DataManager.Instance.AddTrackToLookup(feat, true);
                            feat.Tags["TrackID"] = feat.Label;
                            // The name keeps the "Ch Contact " prefix that GetMaxLabel searches
                            // for, so later calls continue the numbering.
                            feat.Name = String.Format("Ch Contact {0}", feat.Label);
                            mcList.Add(feat.Label);
                            field.Objects.Add(feat);
                            feats.Add(feat);


                            DataManager.Instance.AddContactIDToMask(feat.MaskID1, feat.Label, field.ID);
                            DataManager.Instance.AddContactIDToMask(feat.MaskID2, feat.Label, field.ID);
                            feat.SetContactColor();

                        }

                    }
                }

                // deallocate all the images
                firstResult.deallocate();
                secondResult.deallocate();
                outputResult.deallocate();
                firstLabeledStack.Deallocate();
                secondLabeledStack.Deallocate();
                maskedContactStack.Deallocate();
                labeledContactStack.Deallocate();
                // Every buffer made for this frame, including the converted mask stacks, is freed
                // before the next frame is converted.
                firstStack.Deallocate();
                secondStack.Deallocate();
            }
            Msg.Write("done with label3d...");

            return feats;
        }


        /// <summary>
        /// Returns the largest Label among features of the given type, limited to those whose Name
        /// contains searchStr when it is not null; 0 when none match.
        /// </summary>
        public static int GetMaxLabel(Field fov, FeatureType type, string searchStr = null)
        {
            int maxLabel = 0;
            foreach (Feature feat in fov.Objects)
            {
                if (feat.Type == type)
                {
                    if (searchStr == null || feat.Name.Contains(searchStr))
                    {
                        maxLabel = Math.Max(maxLabel, feat.Label);
                    }
                }
            }
            return maxLabel;
        }



        /// <summary>
        /// Builds a bounding box for every label value in frame t, indexed by label, with index 0
        /// holding the background box. Only 8-bit and 16-bit masks are read. The result is trimmed
        /// to the largest label seen, so a mask whose highest label is 5 yields six entries; labels
        /// with no voxels stay Roi3D.Empty.
        /// </summary>
        public static Roi3D[] GetBoundingBoxes(DravoNia.Imaging.Image mask, int t)
        {
            int max = 0;
            int localMax = 0;

            // One slot per possible pixel value, 256 for 8-bit and 65536 for 16-bit, so any label
            // can index it directly.
            Roi3D[] bounds = new Roi3D[1 << mask.Precision];
            for (int i = 0; i < bounds.Length; i++)
            {
                bounds[i] = Roi3D.Empty;
            }

            // The update step also runs after each continue, folding that plane's maximum into max
            // before z advances.
            for (int z = 0; z < mask.Depth; max = Math.Max(localMax, max), z++)
            {
                byte[] buffer = mask.GetPixels(z, t);
                switch (mask.Precision)
                {
                    case 8: localMax = getBoundingBox(z, buffer, mask, bounds); continue;
                    case 16:
                        {
                            // 16-bit planes arrive as bytes; each pair is read with BitConverter,
                            // which uses the machine's byte order.
                            ushort[] buffer2 = new ushort[buffer.Length / 2];
                            for (int i = 0, j = 0; i < buffer2.Length; i++, j += 2)
                            {
                                buffer2[i] = BitConverter.ToUInt16(buffer, j);
                            }
                            localMax = getBoundingBox(z, buffer2, mask, bounds);
                            continue;
                        }
                }
            }

            Roi3D[] output = new Roi3D[max + 1];
            Array.Copy(bounds, output, output.Length);
            return output;
        }

        private static int getBoundingBox<Pixel>(int z, Pixel[] pixels, DravoNia.Imaging.Image mask, Roi3D[] rois) where Pixel : IConvertible
        {
            int max = 0;
            for (int i = 0; i < pixels.Length; i++)
            {
                int label = pixels[i].ToInt32(null);
                max = Math.Max(label, max);
                // The flat index becomes x and y through the mask width: with width 100, index 250
                // is x 50, y 2. Coordinates are cast to short to match Roi3D.
                rois[label].ExtendBounds((short)(i % mask.Width), (short)(i / mask.Width), (short)z);
            }
            return max;
        }

        /// <summary>
        /// Creates an 8-bit image the size of bounds and, for every voxel in the inclusive box
        /// whose value in frame t equals label, writes 1 at offsets x - MinX and y - MinY.
        /// </summary>
        public static DravoNia.Imaging.Image getRoiProjection(int label, Roi3D bounds, DravoNia.Imaging.Image mask, int t)
        {
            DravoNia.Imaging.Image output = new DravoNia.Imaging.Image(null, bounds.Width, bounds.Height, bounds.Depth, 1, 8);
            for (int x = bounds.MinX; x <= bounds.MaxX; x++)
            {
                for (int y = bounds.MinY; y <= bounds.MaxY; y++)
                {
                    for (int z = bounds.MinZ; z <= bounds.MaxZ; z++)
                    {
                        if (mask.GetPixel(x, y, z, t) == label)
                        {
                            output.SetPixel(0, 0, x - bounds.MinX, y - bounds.MinY, 1);
                        }
                    }
                }
            }
            return output;
        }
    }
}
