/*
 * Defines a bit-plane mapper whose only constructor always throws NotImplementedException, so no
 * instance can be created; the control argument is never read.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using System.Windows;

using PresentationCore = System.Windows.Media.Imaging;
using Image = DravoNia.Imaging.Image;
using DravoNia.Imaging;

namespace ValbeVio.RalnoTec.ColorMapping
{
    public class ImageBitPlaneMapper
    {
        public ImageBitPlaneMapper(BitPlaneControlPanel control)
        {
            throw new NotImplementedException("Bitplane mapping is not implemented for the current display architecture.");
        }
    }
}
