/*
 * Defines the library's base exception, which carries a flag saying whether its message is meant
 * for users, and a low-memory subclass that also records an estimated operation cost and the
 * observed memory usage.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace DravoNia.Utility {
    [Serializable]
    public class DravoNiaException : Exception {
        /// <summary>
        /// Used by the parameterless constructor, and by the inner-exception constructor when the
        /// inner exception is null.
        /// </summary>
        public static readonly string DefaultMessage = "An exception was thrown.";
        /// <summary>
        /// Stays false unless a constructor taking userRelevant sets it, or a subclass such as
        /// LowMemoryException sets it.
        /// </summary>
        public bool MessageHasUserRelevance;

        public DravoNiaException()
            : base(DefaultMessage) {
        }

        public DravoNiaException(string message)
            : base(message) {
        }

        public DravoNiaException(string message, bool userRelevant)
            : base(message) {
            this.MessageHasUserRelevance = userRelevant;
        }

        /// <summary>
        /// The message is copied from the inner exception, so the wrapper shows the same text.
        /// </summary>
        public DravoNiaException(Exception innerException)
            : base(innerException == null ? DefaultMessage : innerException.Message, innerException) {
        }

        public DravoNiaException(string message, bool userRelevant, Exception innerException)
            : base(message, innerException) {
            this.MessageHasUserRelevance = userRelevant;
        }

        protected DravoNiaException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }

    public class LowMemoryException : DravoNiaException {
        /// <summary>
        /// Hides the base DefaultMessage, so DravoNiaException.DefaultMessage and
        /// LowMemoryException.DefaultMessage are separate values.
        /// </summary>
        public static readonly new string DefaultMessage = "Program memory is too scarce for the requested operation.";
        public long OperationCostEstimate;

        public long ObservedMemoryUsage;

        public LowMemoryException()
            : this(DefaultMessage) {
        }

        /// <summary>
        /// Every LowMemoryException constructor chains into this one, so each instance marks its
        /// message as user-relevant.
        /// </summary>
        public LowMemoryException(string message)
            : base(message) {
            this.MessageHasUserRelevance = true;
        }

        public LowMemoryException(string message, long operationCostEstimate, long observedMemoryUsage)
            : this(message) {
            this.OperationCostEstimate = operationCostEstimate;
            this.ObservedMemoryUsage = observedMemoryUsage;
        }

        public LowMemoryException(long operationCostEstimate, long observedMemoryUsage)
            : this(DefaultMessage, operationCostEstimate, observedMemoryUsage) {
        }

        public static long GetCurrentMemoryUsage() {
            return Runtime.GetCurrentMemoryUsage();
        }
    }
}
