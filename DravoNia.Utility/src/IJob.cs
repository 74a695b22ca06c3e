using System;

namespace DravoNia.Utility
{
	/// <summary>
	/// One unit of work started by an IJobController; disposing it ends the work.
	/// </summary>
	public interface IJob : IDisposable
	{
		string Description { get; set; }
		TimeSpan Elapsed { get; }
		/// <summary>One more item done; throws AbortException when the controller was aborted.</summary>
		void Advance();
		/// <summary>Throws AbortException when the controller was aborted.</summary>
		void AbortThrow();
	}
}
