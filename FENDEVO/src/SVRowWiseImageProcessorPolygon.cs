/*
 * Draws SVPolygon shapes into an SVRowWiseImage, or three projections into an SVRowWiseImageStack,
 * through the native DrawPolygon and DrawVolumePolygon. A null polygon makes a call do nothing. A
 * non-null polygon with a null output raises ArgumentNullException from CheckOutput, and a false
 * native return becomes a FENDEVOException.
 */
using DravoNia.Utility;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace FENDEVO
{
    public partial class SVRowWiseImageProcessor
    {
        /// <summary>
        /// fill, closed and pixelValue go to native code unchanged. The output only has to be
        /// non-null.
        /// </summary>
        [GroupAttribute("Polygon")]
        public unsafe void DrawPolygon(SVPolygon polygon,
                
                [ResultAttribute]
                 SVRowWiseImage output,
                 [MarshalAs(UnmanagedType.U1)]
                 bool fill,
                 [MarshalAs(UnmanagedType.U1)]
                 bool closed,
                 int pixelValue)
        {
            if (polygon != null)
            {
                // A null output is refused: an image created here would never reach the caller.
                CheckOutput(output);

                if (!processorHandle->DrawPolygon((IpPolygon*)polygon.Native.ToPointer(),
                    (IpRowWiseImage*)output.Native.ToPointer(), fill, closed, pixelValue))
                    throw new FENDEVOException("DrawPolygon failed");
            }
        }

        /// <summary>
        /// Shortcut that always passes fill true, closed true and a pixel value of -1. DrawPolygons
        /// in the main class file calls it for each entry of its array.
        /// </summary>
        [GroupAttribute("Polygon")]
        public unsafe void DrawPolygon(SVPolygon polygon,

                [ResultAttribute]
                 SVRowWiseImage output)
        {
            // A null polygon returns silently, so an array given to DrawPolygons may contain null
            // entries without raising an error.
            if (polygon != null)
            {
                CheckOutput(output);

                if (!processorHandle->DrawPolygon((IpPolygon*)polygon.Native.ToPointer(),
                    (IpRowWiseImage*)output.Native.ToPointer(), true, true, -1))
                    throw new FENDEVOException("DrawPolygon failed");
            }
        }

        [GroupAttribute("Polygon")]
        public unsafe void DrawVolumePolygon(SVPolygon polygonXY,
            SVPolygon polygonYZ,
            SVPolygon polygonXZ,
            [ResultAttribute]
                 SVRowWiseImageStack output,
            [MarshalAs(UnmanagedType.U1)]
                 bool fill,
            [MarshalAs(UnmanagedType.U1)]
                 bool closed,
            int pixelValue)
        {
            // All three projections must be non-null. If any is missing, nothing is drawn and no
            // error is raised.
            if (polygonXY != null && polygonYZ != null && polygonXZ != null)
            {
                // A null output is refused: a stack created here would never reach the caller.
                CheckOutput(output);

                if (!processorHandle->DrawVolumePolygon((IpPolygon*)polygonXY.Native.ToPointer(),
                     (IpPolygon*)polygonYZ.Native.ToPointer(),
                     (IpPolygon*)polygonXZ.Native.ToPointer(),
                    (RawRowWiseImageStack*)output.Native.ToPointer(), fill, closed, pixelValue))
                    throw new FENDEVOException("DrawVolumePolygon failed");
            }
        }
    }
}
