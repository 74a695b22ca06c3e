/*
 * Red, green and blue channel values as integers, plus the read-only brush they produce.
 */
using System.Windows.Media;

namespace ValbeVio.Presentation.Interfaces {
    public interface IColorSelectorViewModel {
        int RedValue { get; set; }
        int BlueValue { get; set; }
        int GreenValue { get; set; }
        Brush EndColor { get; }
    }
}
