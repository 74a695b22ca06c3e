using System;
using System.Linq;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Comparison type from inclusive low index to inclusive upper index.
    /// </summary>
    public enum GatingComparisonType
    {
        /// <summary>
        /// Represents no comparison.
        /// </summary>
        None,

        /// <summary>
        /// Represents equal comparison [low..high].
        /// </summary>
        Equal,

        /// <summary>
        /// Represents not equal comparison.
        /// </summary>
        NotEqual,

        /// <summary>
        /// Represents less than comparison.
        /// </summary>
        LessThan,

        /// <summary>
        /// Represents greater than comparison.
        /// </summary>
        GreaterThan,

        /// <summary>
        /// Represents between indices [low..high].
        /// </summary>
        Between,

        /// <summary>
        /// Represents not between indices [low..high].
        /// </summary>
        NotBetween
    }
}
