using System;
using System.Collections.Concurrent;
using System.Windows.Forms;

namespace DravoNia.Utility
{
	/// <summary>
	/// Invokes on a WinForm control.
	/// </summary>
	public class WinFormsInvoker : IInvoker
	{
		private Control invokeTarget;
		public Control InvokeTarget
		{
			get { return invokeTarget; }
			set { invokeTarget = value; }
		}

		public WinFormsInvoker( Control invokeTarget )
		{
			this.invokeTarget = invokeTarget;
		}

		/// <summary>
		/// Invokes the action on the thread that the control was created on.  This safe to call
		/// from any thread.
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		public object Invoke( Action action )
		{
			// Blocks the caller until the action has run on the UI thread, and exceptions from the
			// action come back to the caller. An Action returns nothing, so this returns null.
			return invokeTarget.Invoke( action );
		}

		/// <summary>
		/// Begin an asynchronous invoke on the action.  This is safe to call from any thread.  The action will
		/// be queued to run on the UI thread.
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		public object BeginInvoke( Action action )
		{
			// Returns without waiting. The result is the control's IAsyncResult, typed as object.
			return invokeTarget.BeginInvoke( action );
		}
	}
}
