using System.Drawing;

namespace ValbeVio.RalnoTec.Controls
{
    /// <summary>
    /// Raised by ROIProperties with the edited rectangle.
    /// </summary>
    public delegate void OnROIModified(Rectangle modifiedRect);
}
