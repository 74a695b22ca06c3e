using System;
using System.Runtime;

namespace FENDEVO
{
	/// <summary>
	/// FENDEVO-specific managed exception.
	/// </summary>
	[System.Serializable]
	public class FENDEVOException:Exception
	{
		/// <summary>
		/// The default message to apply to managed FENDEVO exceptions.
		/// </summary>
		static public string DefaultMessage = "An exception occurred during FENDEVO processing.";

		public FENDEVOException(string message,Exception innerException):base(message,innerException)
		{
		}
		
		public FENDEVOException(string message):base(message)
		{
		}

		/// <summary>
		/// Uses whatever DefaultMessage holds at the moment of construction.
		/// </summary>
		public FENDEVOException():base(DefaultMessage)
		{
		}
	}

}
