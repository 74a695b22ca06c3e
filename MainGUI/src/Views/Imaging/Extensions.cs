/*
 * Maps a viewport plane to the two axes it spans, returned as x and y.
 */
using System;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public static class Extensions
    {
        public static void GetAxis(this Viewports vp, out Axis x, out Axis y)
        {
            switch (vp)
            {
                case Viewports.XY:
                    x = Axis.X;
                    y = Axis.Y;
                    break;

                case Viewports.XZ:
                    x = Axis.X;
                    y = Axis.Z;
                    break;

                // YZ puts Z on x and Y on y, so Y stays the vertical-out axis as in XY.
                case Viewports.YZ:
                    x = Axis.Z;
                    y = Axis.Y;
                    break;

                // Any other value throws, leaving x and y unassigned.
                default:
                    throw new ArgumentException("vp must be XY, XZ, or YZ in GetAxis");
            }
        }
    }
}
