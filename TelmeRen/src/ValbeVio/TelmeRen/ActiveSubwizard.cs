using SVCell.TelmeRen;
using System;

namespace ValbeVio.TelmeRen
{
    /// <summary>
    /// Helper class to set the status of a subwizard: active or not active
    /// If subwizard is active, it means it appeared at least once.
    /// E.g., at the begining of a wizard, only the main page appear, so all the subwizards other than SubMainPage are not considered as active.
    /// For main page, it is always considered as active cause it will be visible immediately after the step page is back to main page.
    /// </summary>
    public class ActiveSubwizard
    {
        /// <summary>
        /// Only the type and an active flag are kept; the summary's rule that the main page counts
        /// as active is up to whoever creates the instance with status true.
        /// </summary>
        private SubwizardType type;
        private bool isActive;

        /// <summary>
        /// Indicates if the subwizard is active or not.
        /// </summary>
        public bool IsActive 
        {
            get { return isActive; }
            set { isActive = value; }
        }

        /// <summary>
        /// The type of the subwizard
        /// </summary>
        public SubwizardType Type 
        {
            get { return type; }
            set { type = value; }
        }        

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">type of the subwizard</param>
        /// <param name="status">active or not</param>
        public ActiveSubwizard(SubwizardType type, bool status)
        {
            // The status is stored as given, so a subwizard can start out active without ever
            // having been shown.
            this.type = type;
            isActive = status;
        }
    }

}
