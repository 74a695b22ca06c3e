using System;

namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// Type of limits to check.
    /// </summary>
    public enum LimitHitTestType
    {
        /// <summary>
        /// None is -1, so 0 is not a named value; do not treat default(LimitHitTestType) as None.
        /// </summary>
        None = -1,
        xLowerLimit = 1,
        xUpperLimit = 2,
        yLowerLimit = 3,
        yUpperLimit = 4
    }
}
