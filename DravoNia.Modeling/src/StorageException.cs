/*
 * Exception for failures in the storage layer, with the usual message and inner-exception
 * constructors plus the serialization one. Wrapping a non-null inner exception reuses its message.
 * A null inner exception falls back to DefaultMessage, as the parameterless constructor does.
 */
using System;
using System.Runtime.Serialization;

namespace DravoNia.Modeling
{
	[Serializable]
	public class StorageException : Exception
	{
		public static readonly string DefaultMessage = "An exception occurred in the data storage layer.";


		public StorageException()
			: base(DefaultMessage)
		{}


		public StorageException(string message)
			: base(message)
		{}


		public StorageException(Exception innerException)
			: base(innerException == null ? DefaultMessage : innerException.Message, innerException)
		{}


		public StorageException(string message, Exception innerException)
			: base(message, innerException)
		{}


		protected StorageException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{}
	}
}
