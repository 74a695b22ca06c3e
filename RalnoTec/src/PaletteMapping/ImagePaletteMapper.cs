/*
 * Defines a palette mapper whose only constructor always throws NotImplementedException, so no
 * instance is ever created.
 */
using System;
using System.Drawing.Imaging;

using DravoNia.Imaging;
using ValbeVio.RalnoTec.PaletteMapping;

namespace ValbeVio.RalnoTec.PaletteMapping
{
    public class ImagePaletteMapper
    {
        public ImagePaletteMapper(PaletteMapper control)
        {
            throw new NotImplementedException("Palette mapping is not implemented for the current display architecture.");
        }
    }
}
