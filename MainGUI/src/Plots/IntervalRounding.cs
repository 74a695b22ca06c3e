using System.Linq;

namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// How interval boundaries are rounded.
    /// </summary>
    public enum IntervalRounding
    {
        /// <summary>
        /// No rounding.
        /// </summary>
        None,

        /// <summary>
        /// Round downward away from interval center.
        /// </summary>
        Downward,

        /// <summary>
        /// Round upward away from interval center.
        /// </summary>
        Upward,

        /// <summary>
        /// Round downward toward interval center.
        /// </summary>
        Inward,
        
        /// <summary>
        /// Round upward toward interval center.
        /// </summary>
        Outward
    }
}
