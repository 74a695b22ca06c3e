/*
 * A field gallery's mask override and mask layer lists, its active channel and a switch for mask
 * layers.
 */
using System.Collections.Generic;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Interfaces
{
    public interface IFieldGallery
    {
        List<ChannelMaskPair> MaskOverrides { get; set; }
        List<ChannelMaskPair> MaskLayers { get; set; }

        int ActiveChannel { get; }
        bool MaskLayersOn { get; set; }
    }
}
