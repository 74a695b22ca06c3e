/*
 * Static helpers bridging file paths and SVImage objects to the PixelClassifierToolCLI routines.
 * Each helper copies the path to unmanaged ANSI memory, passes it as sbyte*, and frees it after
 * the native call.
 */
using System;
using System.Runtime.InteropServices;

namespace DRAREMEX.PixelClassifierWrapper
{
    public class Utility
    {
        /// <summary>
        /// A null path yields null. Otherwise a fresh SVImage is returned after the native loader
        /// writes into it.
        /// </summary>
        public static unsafe FENDEVO.SVImage LoadSingleChannelBMP(string filepath)
        {
            if (filepath == null)
                return null;

            FENDEVO.SVImage image = new FENDEVO.SVImage();
            IpImage* target = (IpImage*)image.Native.ToPointer();
            IntPtr path = Marshal.StringToHGlobalAnsi(filepath);
            DRAREMEX.PixelClassifierToolCLI.Utility.LoadSingleChannelBMP(target, (sbyte*)path.ToPointer());
            Marshal.FreeHGlobal(path);
            return image;
        }

        /// <summary>
        /// Any null argument makes this return silently without writing anything. The trailing -1
        /// is passed to the native call unchanged on every call.
        /// </summary>
        public static unsafe void CreateOverlayImage(string filepath, FENDEVO.SVImage intensityImage, FENDEVO.SVImage labelImage, float opacity)
        {
            if (filepath == null || intensityImage == null || labelImage == null)
                return;

            IpImage* intensity = (IpImage*)intensityImage.Native.ToPointer();
            IpImage* labels = (IpImage*)labelImage.Native.ToPointer();
            IntPtr path = Marshal.StringToHGlobalAnsi(filepath);
            DRAREMEX.PixelClassifierToolCLI.Utility.CreateOverlayImage(intensity, labels, (sbyte*)path.ToPointer(), opacity, -1);
            Marshal.FreeHGlobal(path);
        }
    }
}
