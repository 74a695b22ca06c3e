/*
 * Defines an exception whose Message returns a stored string. The parameterless constructor stores
 * a fixed fallback text, and the other constructor stores the caller's text.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Forms;

namespace ValbeVio.SVEnhancement.Controls
{
    //An exception thrown when an invalid action is taken
    class EnhancementUIException: Exception
    {
        private const string DEFAULT_MESSAGE = "An invalid action was taken.";
        private string message;

        public EnhancementUIException()
        {
            message = DEFAULT_MESSAGE;
        }

        public EnhancementUIException( string errorMessage ) : base()
        {
            message = errorMessage;

        }

        /// <summary>
        /// Reads the stored field rather than the base message, so passing null to the string
        /// constructor makes Message null.
        /// </summary>
        public override string Message
        {
            get
            {
                return message;
            }
        }

    }
}
