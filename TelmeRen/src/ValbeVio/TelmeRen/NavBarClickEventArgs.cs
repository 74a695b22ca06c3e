/*
 * Carries the sub-wizard step chosen by a navigation-bar click as event data. The constructor
 * turns the step's name into a SubwizardType value by exact, case-sensitive string match.
 */
using SVCell.TelmeRen;
using System;

namespace ValbeVio.TelmeRen
{
    public class NavBarClickEventArgs : System.EventArgs
    {
        #region Fields
        /// <summary>
        /// Holds the matched step; for example, "Thresholding" yields SubwizardType.Thresholding.
        /// </summary>
        public SubwizardType wType;
        #endregion

        #region Constructor
        /// <summary>
        /// An unrecognized type string leaves wType at the enum's default value instead of
        /// throwing.
        /// </summary>
        public NavBarClickEventArgs(string type)
        {
            // Six names are recognised. A null type reaches the default branch, since a string
            // switch does not throw on null.
            switch (type)
            {
                case "SelectFOV":
                    this.wType = SubwizardType.SelectFOV;
                    break;
                case "PreProcessing":
                    this.wType = SubwizardType.PreProcessing;
                    break;
                case "Thresholding":
                    this.wType = SubwizardType.Thresholding;
                    break;
                case "SoftMatching":
                    this.wType = SubwizardType.SoftMatching;
                    break;
                case "ConfMapEnhancement":
                    this.wType = SubwizardType.ConfMapEnhancement;
                    break;
                case "PostProcessing":
                    this.wType = SubwizardType.PostProcessing;
                    break;
                default:
                    return;
            }
        }
        #endregion
    }
}
