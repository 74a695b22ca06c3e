using System.Collections;
using System.Collections.Generic;

namespace DravoNia.Imaging.Interfaces
{
    /// <summary>A field of view as seen by code that must not depend on Field itself.</summary>
    public interface IField : System.ICloneable
    {
        string Name { get; set; }
        ISet<Feature> Objects { get; set; }
        IImage[] ChannelsAndMasks { get; }
        IList Channels { get; set; }
        IList Masks { get; set; }
        int BaseDepth { get; }
        int BaseSpan { get; }
    }
}
