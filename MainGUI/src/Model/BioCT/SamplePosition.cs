namespace ValbeVio.MainGUI.Model.BioCT
{
    /// <summary>
    /// Where a sample (well) sits on a vessel: its ID and its rectangle in the vessel's unit.
    /// </summary>
    public class SamplePosition
    {
        public string ID { get; private set; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }

        public SamplePosition(string id, float x, float y, float width, float height)
        {
            ID = id;
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
