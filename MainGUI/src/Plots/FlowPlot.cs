using System;
using System.Linq;
using System.Windows.Forms;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// Flow (cluster) scatter plot of the recognition frame's charts; also gives the measure list
    /// and measure menu the cylinder plot uses.
    /// </summary>
    public class FlowPlot : ScatterPlot
    {
        public static new readonly Measure MEASURE_NONE = new Measure(DataPlot.MEASURE_NONE);

        /// <summary>
        /// Sorted measures of a sample (sampleId &lt; 0: every known measure of objects or of
        /// fields), "None" first when asked; colorMeasureIndex is the index of the first
        /// classification measure, -1 without one.
        /// </summary>
        public static Measure[] GetMeasures(int sampleId, bool includeNone, bool forFovs, out int colorMeasureIndex)
        {
            DataManager dm = DataManager.Instance;
            Measure[] measures = sampleId < 0
                ? dm.FindMeasures(forFovs).Select(dm.GetInfo).Where(m => m != null).ToArray()
                : dm.GetMeasuresFromIDs(new[] { sampleId });
            Array.Sort(measures);
            if (includeNone)
                measures = new[] { MEASURE_NONE }.Concat(measures).ToArray();
            colorMeasureIndex = Array.FindIndex(measures, m => m.ForClassifying);
            return measures;
        }

        /// <summary>
        /// Fills the menu (a new one when null) with one item per measure, named after it, the
        /// current one checked; a separator goes before the colour measures.
        /// </summary>
        public static ToolStripDropDown UpdateMenu(ContextMenuStrip menu, Measure[] measures, int colorMeasureIndex, Measure current, EventHandler callback)
        {
            menu = menu ?? new ContextMenuStrip();
            menu.Items.Clear();
            for (int i = 0; i < measures.Length; i++)
            {
                if (i == colorMeasureIndex && i > 0)
                    menu.Items.Add(new ToolStripSeparator());
                var item = new ToolStripMenuItem(measures[i].Name.Replace("&", "&&"), null, callback, measures[i].Name);
                item.Tag = measures[i];
                item.Checked = current != null && measures[i].Name == current.Name;
                menu.Items.Add(item);
            }
            return menu;
        }
    }
}
