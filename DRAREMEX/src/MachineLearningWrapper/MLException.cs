/*
 * Defines the exception the wrappers throw for native-data problems. Its constructors mirror those
 * of Exception, and the parameterless one uses DefaultMessage.
 */
using System;
using System.Runtime.CompilerServices;

namespace DRAREMEX.MachineLearningWrapper
{
    public class MLException : Exception
    {
        /// <summary>
        /// This field is static and writable, so changing it affects every later parameterless
        /// construction.
        /// </summary>
        public static string DefaultMessage = "An exception occurred during DRVML processing.";

        #region Constructors
        public MLException(string message, Exception innerException)
            : base(message, innerException) { }
        public MLException(string message)
            : base(message) { }
        public MLException()
            : base(DefaultMessage){ }

        #endregion
    }
}
