using System.Collections.Generic;
using System.Windows.Forms;
using DravoNia.Imaging;

namespace ValbeVio.SVRecognition.Views
{
    /// <summary>
    /// The field-of-view layout of a recipe frame: a grid of original fields of view, each holding
    /// its channel fields by key. No layout is set unless one is given.
    /// </summary>
    public class LayoutViewer : Control
    {
        public LayoutInfoGlass LayoutInfo { get; set; }

        public LayoutInfoGlass GetLayoutInfoGlass()
        {
            return LayoutInfo;
        }
    }

    /// <summary>
    /// Columns by rows of cells, read row by row; an empty cell is null.
    /// </summary>
    public class LayoutInfoGlass
    {
        private readonly OriginalFOV[] cells;

        public LayoutInfoGlass(int columns, int rows)
        {
            NumOfColumns = columns;
            NumOfRows = rows;
            cells = new OriginalFOV[columns * rows];
        }

        public int NumOfColumns { get; private set; }

        public int NumOfRows { get; private set; }

        public OriginalFOV this[int index]
        {
            get { return cells[index]; }
            set { cells[index] = value; }
        }
    }

    /// <summary>
    /// A field of view as loaded, with its channel fields by key (null for an unknown key).
    /// </summary>
    public class OriginalFOV
    {
        private readonly Dictionary<string, Field> channelFields = new Dictionary<string, Field>();

        public int Channel { get; set; }

        public Field this[string key]
        {
            get { Field f; return channelFields.TryGetValue(key, out f) ? f : null; }
            set { channelFields[key] = value; }
        }
    }
}
