using System;
using System.Runtime.Serialization;

namespace DravoNia.Imaging
{
	/// <summary>
	/// An exception that occurs in the data storage layer.
	/// </summary>
	[Serializable()]
	public class StorageException : Exception
	{
		/// <summary>
		/// Default message for any StorageException.
		/// </summary>
		public static readonly string DefaultMessage = "An exception occurred in the data storage layer.";

		/// <summary>
		/// Only the four-argument constructor sets this; every other constructor, including the
		/// serialization one, leaves it null unless a caller assigns it afterwards.
		/// </summary>
		public string Path { get; set; } // These will provide additional information about the exception.

		/// <summary>
		/// Constructs a new StorageException.
		/// </summary>
		public StorageException() : base(StorageException.DefaultMessage)
		{
		}

		/// <summary>
		/// Constructs a new StorageException with a custom message.
		/// </summary>
		/// <param name="message">The custom message.</param>
		public StorageException(string message) : base (message)
		{
		}
		
		/// <summary>
		/// Constructs a new StorageException with an inner exception.
		/// </summary>
		/// <param name="innerException">The inner Exception.</param>
		public StorageException(Exception innerException) : 
				base((innerException != null) ? innerException.Message : StorageException.DefaultMessage, innerException)
		{
		}
		
		/// <summary>
		/// Constructs a new StorageException with a custom message and an 
		/// inner exception.
		/// </summary>
		/// <param name="message">The custom message.</param>
		/// <param name="innerException">The inner exception.</param>
		/// <param name="path">The path that threw the exception. Does not have to be set.</param>
		public StorageException(string message, Exception innerException, string path = null) : base (message, innerException)
		{
			// Path defaults to null, so callers with no location can still use this constructor.
			// The message goes to the base as given, even when innerException is null.
			this.Path = path;
		}


		// Constructor needed for serialization when exception propagates 
		// from a remoting server to the client.
		/// <summary>
		/// Constructor needed for serialization when exception propagates 
		/// from a remoting server to the client.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Streaming context.</param>
		protected StorageException(System.Runtime.Serialization.SerializationInfo info, 
		System.Runtime.Serialization.StreamingContext context) : base(info, context){}


	}
}
