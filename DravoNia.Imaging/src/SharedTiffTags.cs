namespace DravoNia.Imaging.Readers
{
    /// <summary>
    /// Tag values shared by the image readers (written from SVRecipeExecutor's CQDist reader): the layer
    /// type of a channel (0) and of a mask (1), as ImageMetaData.LayerTypes holds them in the readers.
    /// </summary>
    public static class SharedTiffTags
    {
        public enum ChannelType
        {
            RawChannel = 0,
            Mask = 1,
        }
    }
}
