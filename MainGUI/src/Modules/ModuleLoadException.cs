/*
 * Defines the exception raised when a module fails to load. The constructor passes the message to
 * the ApplicationException base and keeps the failing module in a public field.
 */
using System;


namespace ValbeVio.MainGUI.Modules
{	 
	   
	/// <summary>
    /// Exception throws when module load failed
    /// </summary>
	public class ModuleLoadException : System.ApplicationException
	{
		public SVModule SVModule = null;
        public Exception InnerException = null;
		public string Message = "";

		public ModuleLoadException(SVModule module, string message)
			: base(message)
		{
			this.SVModule = module;
		}
	}
}
