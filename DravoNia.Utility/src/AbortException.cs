using System;
using System.Runtime.Serialization;

namespace DravoNia.Utility
{
	/// <summary>
	/// Specifies an exception that is thrown when the user clicks F2 in an abortable dialog.
	/// Extending classes should hide the base constructors; recover these later simply by
	/// nesting two pairs of parenthesis in the line "throw new ...".
	/// </summary>
	[Serializable]
	public class AbortException : Exception
	{
		/// <summary>
		/// Represents the default message if this exception is created programmatically.
		/// Not otherwise thrown by this class.
		/// </summary>
		public static readonly string DefaultMessage = "The operation was aborted.";

		/// <summary>
		/// In an abortable dialog, specifies whether the F2 key has been pressed repeatedly
		/// within a short time interval; contexts are encouraged to honor this flag.
		/// </summary>
		public bool AbortAll;

		/// <summary>
		/// With no message given, the default message is used.
		/// </summary>
		public AbortException() : base(DefaultMessage) { }
		public AbortException(string message) : base(message) { }
		/// <summary>
		/// A null inner exception falls back to the default message. Otherwise the inner
		/// exception's message is reused.
		/// </summary>
		public AbortException(Exception innerException) : base(innerException == null ? DefaultMessage : innerException.Message, innerException) { }
		public AbortException(string message, Exception innerException) : base(message, innerException) { }
		/// <summary>
		/// This is the only constructor that sets AbortAll. All the others leave it false.
		/// </summary>
		public AbortException(string message, bool abortAll, Exception innerException) : base(message, innerException) { AbortAll = abortAll;}

		/// <summary>
		/// This constructor is required for deserialization. AbortAll is not written to or read
		/// from the serialized data, so it comes back false.
		/// </summary>
		protected AbortException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
