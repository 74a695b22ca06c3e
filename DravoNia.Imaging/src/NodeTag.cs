namespace DravoNia.Imaging
{
    /// <summary>Tag of a node in the 3-D rendering settings tree: what the node stands for and its index.</summary>
    public class NodeTag
    {
        public enum NodeTypes
        {
            Channel,
            RawVolume,
            RawVolumeMask,
            VolumeRenderingSettings,
            Surface,
            SurfaceVolume,
            Masks,
            Mask,
            MASK,
            Contacts,
            Contact,
            Tracks
        }

        public NodeTag(NodeTypes type, int index)
        {
            Type = type;
            Index = index;
        }

        public NodeTypes Type { get; set; }

        public int Index { get; set; }
    }
}
