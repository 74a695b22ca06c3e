using System.Windows.Forms;

namespace ValbeVio.RalnoTec.ColorMapping
{
    /// <summary>
    /// Panel that ImageBitPlaneMapper is built on (bit plane mapping is not available in this display).
    /// </summary>
    public class BitPlaneControlPanel : UserControl
    {
    }
}
