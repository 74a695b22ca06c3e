using System;

namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// How far measurements of a kind may be edited, from not applicable to several editable
    /// settings.
    /// </summary>
    public enum MeasurementsAllowed
    {
        /// <summary>
        /// Not generally applicable to any relevant case.
        /// </summary>
        None,

        /// <summary>
        /// Generally restricted to relevant use cases but has fixed, non-editable settings.
        /// </summary>
        Fixed,

        /// <summary>
        /// Generally restricted to relevant use cases may be edited but only one setting
        /// available.
        /// </summary>
        Single,

        /// <summary>
        /// Generally restricted to relevant use cases and can be edited with more than one
        /// setting allowed.
        /// </summary>
        Multiple
    }
}
