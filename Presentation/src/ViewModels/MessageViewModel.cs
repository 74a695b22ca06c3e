/*
 * Holds one message and its warning level for display. It raises a property change notification
 * only when either value actually changes.
 */
using System;

namespace ValbeVio.Presentation.ViewModels
{
    public class MessageViewModel : DravoNia.Utility.ViewModelBase
    {
        #region Declarations

        private WarningLevel level;
        private string message;

        #endregion

        #region Properties

        public WarningLevel Level
        {
            get
            {
                return this.level;
            }
            set
            {
                // Nothing is raised when the assigned value equals the current one.
                if (this.level != value)
                {
                    this.level = value;
                    this.OnPropertyChanged("Level");
                }
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                // Strings compare by value here, so assigning equal text raises nothing.
                if (this.message != value)
                {
                    this.message = value;
                    this.OnPropertyChanged("Message");
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor goes through the setters, so any notifications fire during construction,
        /// before anyone can subscribe. The level defaults to Info.
        /// </summary>
        public MessageViewModel(String message, WarningLevel level = WarningLevel.Info)
        {
            this.Message = message;
            this.Level = level;
        }

        #endregion
    }
}
