/*
 * Finds bright local peaks near a point in one plane of an image and picks one to snap to.
 * GetNearbyPeaks cuts a window around the point, clamped to the image, and reduces it to 8-bit. It
 * marks pixels that pass a threshold after normalisation and equal their grey dilation, then
 * returns each connected group as a SnapPoint in full-image coordinates. The GetClosest and
 * GetBestScoring methods choose among those points by squared distance or by SnapPoint.Score.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using DravoNia.Imaging;
using FENDEVO;
using ImageUtil = DravoNia.Utility.ImageUtil;


namespace ValbeVio.SVTracking.TrackEditing
{
    public static class SnapUtil
    {
        public static List<SnapPoint> GetNearbyPeaks(int searchWidth, int searchHeight, System.Drawing.PointF areaToSearch, DravoNia.Imaging.Image baseImage, int Z, int T)
        {
            List<SnapPoint> output = new List<SnapPoint>();

            SVImage inSvImg = null;
            SVImage erodedImg = null;
            SVImage radiatedImg = null;
            SVImage enhancedImg = null;
            SVImage difImg = null;

            Rectangle searchingRectangle = clampAndCenterAboutImage(searchWidth, searchHeight, baseImage.Width, baseImage.Height, areaToSearch);
            byte[] pixels = baseImage.GetPixels(searchingRectangle, Z, T);
            byte[] pixelsU8;
            if (baseImage.Precision == 8)
            {
                pixelsU8 = new byte[searchingRectangle.Width * searchingRectangle.Height * baseImage.Bpp];
                pixels.CopyTo(pixelsU8, 0);

            }
            else
            {
                // convert to 8-bit
                pixelsU8 = new byte[searchingRectangle.Width * searchingRectangle.Height];
                ImageUtil.Convert(pixels, baseImage.Precision, 8).CopyTo(pixelsU8, 0);
            }


            if (pixels != null)
            {
                inSvImg = new SVImage(pixelsU8, searchingRectangle.Width, searchingRectangle.Height);
                erodedImg = new SVImage(inSvImg);
                enhancedImg = new SVImage(inSvImg);
                difImg = new SVImage(inSvImg);
                radiatedImg = new SVImage(inSvImg);

                // difImg receives the normalised window and radiatedImg its pixels at or above 25.
                // The window is then dilated, first 3x3 and then by DilateDisc with 10, and that
                // result is ANDed with the threshold mask.
                SVImageProcessor.Default.HistogramNormalization2nd(inSvImg, difImg);
                SVImageProcessor.Default.GreaterThanOrEquals(difImg, 25, radiatedImg);
                SVImageProcessor.Default.Dilate3x3Center(inSvImg, erodedImg);
                SVImageProcessor.Default.DilateDisc(erodedImg, 10, enhancedImg);
                SVImageProcessor.Default.PixelAnd(enhancedImg, radiatedImg, erodedImg);
                // Pixels where the masked dilation equals the original window are the local peaks,
                // written to radiatedImg; buffers are reused, so each step overwrites an image
                // named for an earlier one.
                SVImageProcessor.Default.Equals(erodedImg, inSvImg, radiatedImg);


                SVConnComponentsResult output_ = new SVConnComponentsResult();
                // 8-connected labelling of the peak mask; components are numbered from 1 to NumCC.
                SVImageProcessor.Default.CCLabel((int)SVConnComponentDirection.SVConnComponent8, radiatedImg, difImg, output_);
                erodedImg.Dispose();
                enhancedImg.Dispose();
                difImg.Dispose();
                radiatedImg.Dispose();

                if (output_ != null && output_.NumCC >= 1)
                {
                    for (int i = 1; i < output_.NumCC + 1; i++)
                    {
                        // Bounds are shifted by the window origin back to image coordinates, and
                        // the last value is the component's pixel area.
                        output.Add(new SnapPoint(searchingRectangle.X + output_.CCXMin[i], searchingRectangle.X + output_.CCXMax[i],
                                                 searchingRectangle.Y + output_.CCYMin[i], searchingRectangle.Y + output_.CCYMax[i],
                                                      (int)output_.CCArea[i]));
                       
                    }

                }
            }
            return output;
        }

        /// <summary>
        /// Returns the Location of the peak nearest areaToSearch; when no peak is found it is the
        /// Location of a default SnapPoint.
        /// </summary>
        public static PointF GetClosestPeak(int searchWidth, int searchHeight, System.Drawing.PointF areaToSearch, DravoNia.Imaging.Image baseImage, int Z, int T)
        {
            var snapPoints = GetNearbyPeaks(searchWidth, searchHeight, areaToSearch, baseImage, Z, T);
            return GetClosestPoint(areaToSearch, snapPoints).Location;
        }

        /// <summary>
        /// Takes the same path as GetClosestPeak, choosing the nearest peak by distance.
        /// </summary>
        public static PointF GetClosestPeakWeighted(int searchWidth, int searchHeight, System.Drawing.PointF areaToSearch, DravoNia.Imaging.Image baseImage, int Z, int T)
        {
            var snapPoints = GetNearbyPeaks(searchWidth, searchHeight, areaToSearch, baseImage, Z, T);
            return GetClosestPoint(areaToSearch, snapPoints).Location;
        }

        /// <summary>
        /// Starts the window half its size up and left of the point, clamped at 0, then shrinks it
        /// where it would pass the far edge. For a 50 by 50 window at (10, 300) in a 512 by 320
        /// image, X is 0 and Y is 275. Because 50 + 275 exceeds 320, the height becomes 45, and the
        /// window is not shifted back to stay centred.
        /// </summary>
        private static Rectangle clampAndCenterAboutImage(int smallerImageWidth, int smallerImageHeight, int parentImageWidth, int parentImageHeight, PointF areaToCenterAround)
        {
            Rectangle toReturn = new Rectangle();
            toReturn.X = Math.Max(0, (int)areaToCenterAround.X - (smallerImageWidth / 2));
            toReturn.Y = Math.Max(0, (int)areaToCenterAround.Y - (smallerImageHeight / 2));

            // Near the far edge the window is clipped to the image.
            if (smallerImageHeight + toReturn.Y > parentImageHeight)
            {
                smallerImageHeight = parentImageHeight - toReturn.Y;
            }

            if (smallerImageWidth + toReturn.X > parentImageWidth)
            {
                smallerImageWidth = parentImageWidth - toReturn.X;
            }


            toReturn.Size = new Size(smallerImageWidth, smallerImageHeight);

            return toReturn;
        }


        /// <summary>
        /// Compares squared distances, which rank the same as true distances; the first of equally
        /// close points wins, and an empty list returns PointF.Empty.
        /// </summary>
        public static PointF GetClosestPoint(PointF basePoint, List<PointF> inputList)
        {
            PointF closestPoint = PointF.Empty;
            double closestDistance = double.MaxValue;

            foreach (PointF currPoint in inputList)
            {
                double currentDistance = Math.Pow(currPoint.X - basePoint.X, 2) + Math.Pow(currPoint.Y - basePoint.Y, 2);
                if (currentDistance < closestDistance)
                {
                    closestDistance = currentDistance;
                    closestPoint = currPoint;
                }
            }

            return closestPoint;

        }


        /// <summary>
        /// Same rule over SnapPoint.Location; an empty list returns a new default SnapPoint.
        /// </summary>
        public static SnapPoint GetClosestPoint(PointF basePoint, List<SnapPoint> inputList)
        {
            SnapPoint closestSnapPoint = new SnapPoint();
            double closestDistance = double.MaxValue;

            foreach (SnapPoint currSnapPoint in inputList)
            {
                var currPoint = currSnapPoint.Location;
                double currentDistance = Math.Pow(currPoint.X - basePoint.X, 2) + Math.Pow(currSnapPoint.Location.Y - basePoint.Y, 2);
                if (currentDistance < closestDistance)
                {
                    closestDistance = currentDistance;
                    closestSnapPoint = currSnapPoint;
                }
            }

            return closestSnapPoint;
        }

        /// <summary>
        /// Returns the squared distance, without a square root.
        /// </summary>
        public static double Distance(PointF p1, PointF p2)
        {
            return Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2);
        }

        /// <summary>
        /// Picks the point with the highest Score for baseLocation, the first winning ties; an
        /// empty list returns null.
        /// </summary>
        public static SnapPoint GetBestScoringSnapPoint(PointF baseLocation, List<SnapPoint> snapList)
        {
            SnapPoint bestSnap = null;
            double bestScore = double.MinValue;

            foreach (SnapPoint point in snapList)
            {
                double snapScore = point.Score(baseLocation);

                if (snapScore > bestScore)
                {
                    bestSnap = point;
                    bestScore = snapScore;
                }
            }
            return bestSnap;
        }
    }






}
