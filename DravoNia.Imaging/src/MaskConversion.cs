namespace DravoNia.Imaging
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using FENDEVO;
    using DravoNia.Utility;

    ///<summary>
    /// Converts Masks to Features(ROIs) and back.
    ///</summary>
    public static class MaskConversion
    {
        /// <summary>
        /// Converts the specifed Mask into an array of trigger/analysis features.
        /// </summary>
        /// <param name="mask">
        /// The Mask that will be converted.
        /// </param>
        /// <param name="channelImg">
        /// The channel imag where this mask was applied. It can be null.
        /// </param>
        /// <param name="theLabeledMask">
        /// The labled mask in a 16-bit grayscale image where each connected
        /// component (object) has a unique label (bin value).
        /// </param>
        /// <param name="objectCount">
        /// The number of unique objects in the mask.
        /// </param>
        /// <param name="removeExisting">
        /// Set to True to remove any existing Features for the mask.
        /// </param>
        /// <param name="boxROIs">
        /// Set to True to draw box ROIs around the objects, or false to 
        /// draw polygons.
        /// </param>
        /// <param name="createOutline">
        /// Set to True to also create outline ROIs around connected objects.
        /// </param>
        /// <param name="z">
        /// The depth of the mask to convert.
        /// </param>
        /// <param name="t">
        /// The time point of the mask to convert.
        /// </param>
        /// <returns> Returns the created list of features. </returns>
        public static Feature[] ConvertMaskToROIs(Image mask, Image channelImg, SVRowWiseImage theLabeledMask, int objectCount,
                                                    bool removeExisting, bool boxROIs,
                                                        bool createOutline, int z, int t)
        {
            if (mask == null)
                throw new ArgumentNullException("mask");
            
            if (theLabeledMask == null)
                throw new ArgumentNullException("theLabeledMask");
            
            if (mask.Field == null)
                throw new ArgumentException("The mask must belong to a Field.");

            if (!mask.CoversT(t))
                throw new ArgumentException("The specified time is outside of mask bounds.");

            if (!mask.CoversZ(z))
                throw new ArgumentException("The specified depth is outside of mask bounds.");
                                                    
            Field aField = mask.Field;

            // Just so we don't have to keep calling it.
            bool isFT = mask.IsFixedT;

            // Remove any existing features from this mask if we need to.
            if (removeExisting)
            {
                List<Feature> featureList = new List<Feature>();

                if (isFT)
                {
                    foreach (Feature aFeature in aField.Objects)
                    {
                        // For fixed-T masks, features are matched only by MaskID and the fixed-T
                        // flag, whatever their z or t.
                        if ((mask.ID.Equals(aFeature.Tags["MaskID"])) && (aFeature.IsFixedT))
                        {
                            featureList.Add(aFeature);
                        }
                    }
                }
                else
                {
                    foreach (Feature aFeature in aField.Objects)
                    {
                                    // A feature also counts as belonging to this mask when its
                                    // "Mask" tag holds an image with the same ID. The cast yields
                                    // null for a non-Image tag, which would throw here.
                                    bool isMaskFeature = mask.ID.Equals(aFeature.Tags["MaskID"]) ||
                                        (aFeature.Tags.Contains("Mask") && (aFeature.Tags["Mask"] != null) &&
                                            mask.ID.Equals((aFeature.Tags["Mask"] as Image).ID));
                        if (isMaskFeature
                            && (aFeature.Location.T ==  t) && (aFeature.Location.Z == z))
                        {
                            featureList.Add(aFeature);
                        }
                    }
                }

                // Removal is done after the scan, because changing aField.Objects while
                // enumerating it would break the enumeration.
                for (int i = 0; i < featureList.Count; ++i)
                {
                    aField.Objects.Remove(featureList[i]);
                }
            }

            // Get the connected component rois from the labeled image.
            if (boxROIs)
            {
                Rectangle[] compRois = ImagingUtility.GetComponentRois(theLabeledMask);
                List<Feature> createdFeatures = new List<Feature>(compRois.Length);
                Feature aFeature = null;
                for (int i = 0; i < compRois.Length; ++i)
                {
                                        // Empty rectangles are skipped, but their label numbers
                                        // (i+1) are still used up, so the labels can have gaps.
                                        if (!compRois[i].IsEmpty)
                                        {
                        if (createOutline)
                        {
                            // The rectangle is given to the feature only when an outline is
                            // wanted; otherwise the feature has no shape and only the centre
                            // location set below.
                            aFeature = new Feature(null, null, compRois[i]);
                        } else {
                            aFeature = new Feature(null, null);
                        }

                        aFeature.Field = aField;

                        aFeature.Tags["Mask"] = mask;


                        // Ensure we create the objects with the same settings as the mask
                        aFeature.Tags["MaskID"] = mask.ID;
                        aFeature.Tags["ChannelImg"] = channelImg;
                        aFeature.Label = i + 1;
                        aFeature.Name = @"Object " + (i + 1);
                        //Computing the middle point of the feature
                        float xMiddle = compRois[i].X + compRois[i].Width / 2;
                        float yMiddle = compRois[i].Y + compRois[i].Height / 2;

                        aFeature.Location = FourCoord.FromXY(xMiddle, yMiddle, aFeature.Location);

                        if (isFT)
                        {
                            aFeature.IsFixedT = true;
                        }

                        // Unlike the polygon branch, fixed-T features still get this z and t.
                        aFeature.Location = FourCoord.FromZT(z, t, aFeature.Location);
                        aField.Objects.Add(aFeature);
                        createdFeatures.Add(aFeature);
                    }
                }

                return createdFeatures.ToArray();
            }
            else
            {
                // Create Polygon ROIs

                // Get the baseline objects rois as polygons.
                ArrayList objectsPolygonList = getObjectsRoisAsPolygons(theLabeledMask, z, t);

                // This assumes that the labels run from 1 to the number of polygons with no gaps.
                // A label above that count throws an IndexOutOfRange at the bucket step below.
                int numPolygons = objectsPolygonList.Count;

                int cnt = 1;

                //Organize by ccount into buckets.
                int y = 0;
                // The array has one slot per label; index 0 (the background) stays unused.
                ArrayList[] buckets = new ArrayList[numPolygons + 1];
                for (y = 1; y <= numPolygons; y++)
                {
                    buckets[y] = new ArrayList(3);
                }

                foreach (SVPolygon pl in objectsPolygonList)
                {
                    buckets[pl.Label].Add(pl);
                }

                Feature[] createdFeatures = new Feature[numPolygons];
                for (y = 1; y <= numPolygons; ++y)
                {
                    try
                    {
                        Feature curFeature = null;

                        // The bucket shouldn't have a count of zero, since the labeling algorithm
                        // (connected components) won't identify any objects where there is no foreground.
                        // But we'll double check just in case they change the algorithm.
                        if (buckets[y].Count == 0)
                        {
                            // A label with no polygon becomes an empty feature tagged ZeroArea, so
                            // the label numbering stays complete.
                            curFeature = new Feature();
                            curFeature.Tags["ZeroArea"] = true;
                        }
                        else if (buckets[y].Count == 1)
                        {
                            SVPolygon sourcePoly = buckets[y][0] as SVPolygon;
                            ImagingUtility.SVPolygonToFeature(sourcePoly, ref curFeature);
                        }
                        else if (buckets[y].Count > 1)
                        {
                            SVPolygon[] sourcePolyArray = buckets[y].ToArray(typeof(SVPolygon)) as SVPolygon[];
                            ImagingUtility.MultiSVPolygonToFeature(sourcePolyArray, ref curFeature);
                        }

                        curFeature.Field = aField;

                        curFeature.Tags["Mask"] = mask;
                        curFeature.Tags["MaskID"] = mask.ID;
                        curFeature.Tags["ChannelImg"] = channelImg;

                        // Set the feature name.
                        curFeature.Label = y;
                        curFeature.Name = @"Object " + y;

                        if (isFT)
                        {
                            curFeature.IsFixedT = true;
                            // Fixed-T features have their time cleared to NaN, and their z is left
                            // as it was.
                            curFeature.Location = FourCoord.FromT(double.NaN, curFeature.Location);
                        }
                        else
                        {
                            curFeature.Location = FourCoord.FromZT(z, t, curFeature.Location);
                        }

                        //The Area is computed when the polygon is created.
                        aField.Objects.Add(curFeature);

                        // When conversion fails, the slot stays null, so the returned array can
                        // contain null entries.
                        createdFeatures[cnt - 1] = curFeature;
                    }
                    catch (Exception e)
                    {
                        Msg.Debug(e);
                    }

                    cnt++;
                }

                return createdFeatures;
            }
        }

        // Creates bounding rectangle polygons for each labeled object of the mask
        private static ArrayList getObjectsRoisAsPolygons(SVRowWiseImage svMask, int z, int t)
        {
            Hashtable roiMap = new Hashtable();

            // Need to compute the bounding rectangle in the region map
            if (svMask.Precision == 8)
            {
                for (int i = 0; i < svMask.Height; ++i)
                {
                    int index = 0;
                    byte[] aRow = svMask.GetRow(i);
                    for (int j = 0; j < svMask.Width; ++j)
                    {
                        int pixel = aRow[index++];
                        // The map is keyed by label and holds {minX, minY, maxX, maxY}. Rows are
                        // scanned top to bottom, so the first pixel seen already sets the smallest
                        // y.
                        int[] roiCoords = (int[])roiMap[pixel];
                        if (roiCoords == null)
                        {
                            roiMap[pixel] = new int[] {j, i, j, i};
                        }
                        else
                        {                                                                                                                                    
                            if (j < roiCoords[0]) roiCoords[0] = j;
                            if (j > roiCoords[2]) roiCoords[2] = j;
                            if (i > roiCoords[3]) roiCoords[3] = i;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < svMask.Height; ++i)
                {
                    int index = 0;
                    ushort[] aRow = svMask.GetRowAsShort(i);
                    for (int j = 0; j < svMask.Width; ++j)
                    {
                        int pixel = aRow[index++];
                        int[] roiCoords = (int[])roiMap[pixel];
                        if (roiCoords == null)
                        {
                            roiMap[pixel] = new int[] {j, i, j, i};
                        }
                        else
                        {                                                                                                                                    
                            if (j < roiCoords[0]) roiCoords[0] = j;
                            if (j > roiCoords[2]) roiCoords[2] = j;
                            if (i > roiCoords[3]) roiCoords[3] = i;
                        }
                    }
                }
            }

            // Now create a map of rois associated with each object
            ArrayList objectsPolygonList = new ArrayList();
            foreach (Int32 objectLabel in roiMap.Keys)
            {
                // Label 0 is the background and gets no polygon.
                if (objectLabel != 0)
                {
                    int[] roiCoords = (int[])roiMap[objectLabel];
                    // The maximum coordinates get +1 so that the box covers whole pixels: pixels 3
                    // to 5 give edges 3 and 6.
                    PointF[] pts = new PointF[]
                    {
                        new PointF((float) roiCoords[0], (float) roiCoords[1] ),
                        new PointF((float) roiCoords[2] + 1, (float) roiCoords[1]),
                        new PointF((float) roiCoords[2] + 1, (float) roiCoords[3] + 1),
                        new PointF((float) roiCoords[0], (float) roiCoords[3] + 1)
                    };
                    SVPolygon tmpPoly = new SVPolygon((IList)pts ) ;
                    tmpPoly.Label = objectLabel;
                    objectsPolygonList.Add( tmpPoly );
                }
            }

            return objectsPolygonList;
        }

        /// <summary>
        /// Computes all the rectangular ROIs that surround each connected component.
        /// Then it returns the polygons for the objects.
        /// </summary>
        /// <param name="mask">
        /// The mask to label.
        /// </param>
        /// <param name="t">
        /// The time point.
        /// </param>
        /// <param name="z">
        /// The depth.
        /// </param>
        /// <returns>
        /// Returns the list of created ROIs.
        /// </returns>
        private static ArrayList getObjectsRoisAsPolygons(Image mask, int z, int t)
        {
            SVConnComponentsResult result = null;
            SVRowWiseImage lblImg = null;

            // Both ref arguments start null, so LabelObjectMask creates them.
            LabelObjectMask(mask, z, t, ref result, ref lblImg);

            // We don't need the lblImg for this.
            if (lblImg != null)
            {
                lblImg.Dispose();
            }

            ArrayList baselineObjectPolygonsList = new ArrayList();

            // The connected-component arrays are indexed from 1, one entry per label.
            for (int i = 1; i <= result.NumCC; ++i)
            {
                PointF[] pts = new PointF[]
                {
                    new PointF((float) result.CCXMin[i], (float) result.CCYMin[i]),
                    new PointF((float) result.CCXMax[i] + 1, (float) result.CCYMin[i]),
                    new PointF((float) result.CCXMax[i] + 1, (float) result.CCYMax[i] + 1),
                    new PointF((float) result.CCXMin[i], (float) result.CCYMax[i] + 1)
                };
                SVPolygon aPolygon = new SVPolygon( (IList)pts );
                aPolygon.Label = i;
                baselineObjectPolygonsList.Add(aPolygon);
            }

            return baselineObjectPolygonsList;
        }

        /// <summary>
        /// Uses the FENDEVO Processor to compute the labeled mask.  After calling this function the
        /// <paramref name="result"/> and <paramref name="labeledImg"/> parameters can be used for
        /// the rest of the calculations.
        /// </summary>
        /// <param name="mask">
        /// The Mask to work with.
        /// </param>
        /// <param name="z">
        /// The depth to label.
        /// </param>
        /// <param name="t">
        /// The time point to label.
        /// </param>
        /// <param name="result">
        /// This will be populated in the FENDEVO::CCLabel and contains the bounding rois per label.
        /// </param>
        /// <param name="labeledImg">
        /// This is the labeled mask (16-bit).
        /// </param>
        public static void LabelObjectMask(Image mask, int z, int t
                                                    , ref SVConnComponentsResult result
                                                        , ref SVRowWiseImage labeledImg)
        {

            using (SVRowWiseImage aMask = FENDEVOManagedInterface.ConvertToSVRowWiseImage(mask, z, t))
            {
                // The mask is thresholded in place to a binary foreground (pixel > 0) before
                // labeling.
                SVRowWiseImageProcessor.Default.GreaterThan(aMask, 0, aMask);

                if (result == null)
                {
                    result = new SVConnComponentsResult();
                }

                if (labeledImg == null)
                {
                    labeledImg = new SVRowWiseImage();
                }

                // 8-connectivity with a 16-bit label image; at most 65535 labels fit.
                SVRowWiseImageProcessor.Default.CCLabel(8, aMask, labeledImg, result, 
                        16, false, false, 65535, -1, -1, -1f, -1f, false, BoundaryObjectsTreatmentType.PRIMARY);
            }
        }

        /// <summary>
        /// Uses the FENDEVO Processor to compute the labeled mask.  After calling this function the
        /// <paramref name="result"/> and <paramref name="labeledImg"/> parameters can be used for
        /// the rest of the calculations.
        /// 
        /// This version is different from the others, because we want to use SVRowWiseImageProcessor::CCLabelXL.
        /// NOTE: The Connection type is hardcoded to USE_8_CONNECTIVITY since this is the only one that is currently
        /// supported with the extra large image labeling algorithm.
        /// </summary>
        /// <param name="mask">
        /// The Mask to work with.
        /// </param>
        /// <param name="z">
        /// The depth to label.
        /// </param>
        /// <param name="t">
        /// The time point to label.
        /// </param>
        /// <param name="result">
        /// This will be populated in the FENDEVO::CCLabel and contains the bounding rois per label.
        /// </param>
        /// <param name="labeledImg">
        /// This is the labeled mask.
        /// </param>
        public static void LabelObjectMaskXL(Image mask, int z, int t
                                                    , ref SVConnComponentsResult result
                                                        , ref SVRowWiseImage labeledImg)
        {
            using (SVRowWiseImage aMask = FENDEVOManagedInterface.ConvertToSVRowWiseImage(mask, z, t))
            {
                SVRowWiseImageProcessor.Default.GreaterThan(aMask, 0, aMask);

                if (result == null)
                {
                    result = new SVConnComponentsResult();
                }

                if (labeledImg == null)
                {
                    labeledImg = new SVRowWiseImage();
                }

                // The XL call is given 4194304 as its label limit, and -1 for the output
                // precision.
                SVRowWiseImageProcessor.Default.CCLabelXL(8, aMask, labeledImg, result, 
                        -1, false, false, 4194304, -1, -1, -1f, -1f, false, 
                            BoundaryObjectsTreatmentType.PRIMARY);
            }
        }
        
        /// <summary>
        /// This overloaded function lets the user specify the labeled image precision.
        /// </summary>
        /// <param name="mask">
        /// The Mask to work with.
        /// </param>
        /// <param name="z">
        /// The depth to label.
        /// </param>
        /// <param name="t">
        /// The time point to label.
        /// </param>
        /// <param name="precision">
        /// The bits per channel of the labeled image; 8 or 16.
        /// </param>
        /// <param name="result">
        /// This will be populated in the FENDEVO::CCLabel and contains the bounding rois per label.
        /// </param>
        /// <param name="labeledImg">
        /// This is the labeled mask with the specified precision.
        /// </param>
        public static void LabelObjectMask(Image mask, int z, int t, int precision
                                                    , ref SVConnComponentsResult result
                                                        , ref SVRowWiseImage labeledImg)
        {

            using (SVRowWiseImage aMask = FENDEVOManagedInterface.ConvertToSVRowWiseImage(mask, z, t))
            {
                SVRowWiseImageProcessor.Default.GreaterThan(aMask, 0, aMask);

                if (result == null)
                {
                    result = new SVConnComponentsResult();
                }

                if (labeledImg == null)
                {
                    labeledImg = new SVRowWiseImage();
                }

                // The label limit follows the precision: 8 bits gives 255 labels, 16 bits gives
                // 65535.
                SVRowWiseImageProcessor.Default.CCLabel(8, aMask, labeledImg, result, 
                        precision, false, false, ((1 << precision) - 1), -1, -1, -1f, -1f, false,
                        BoundaryObjectsTreatmentType.PRIMARY);
            }
        }
        
        #region Attributes
        
        internal static LogMessenger Msg = new LogMessenger("MaskConversion");

        #endregion //Attributes
    }
}
