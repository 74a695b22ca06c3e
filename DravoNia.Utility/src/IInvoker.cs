using System;

namespace DravoNia.Utility
{
	/// <summary>
	/// Runs actions on one thread (for WinForms, the UI thread: WinFormsInvoker).
	/// </summary>
	public interface IInvoker
	{
		object Invoke(Action action);
		object BeginInvoke(Action action);
	}
}
