namespace DravoNia.Imaging.Readers {
    /// <summary>
    /// Image row - this can be used to pass portions of large images around.
    /// </summary>
    public struct RowData
    {
        /// <summary>
        /// Position of row in original image.
        /// </summary>
        public int Index;

        /// <summary>
        /// Contents of row.
        /// </summary>
        public byte[ ] Data;

        /// <summary>
        /// Constructs a row data object.
        /// </summary>
        public RowData(int index, byte[ ] data)
        {
            this.Index = index;
            // The array is kept by reference, so the caller and every copy of this struct share
            // one buffer.
            this.Data = data;
        }
    }
}
