/*
 * Carries one typed value as event arguments, set once at construction.
 */
using System;
using System.Diagnostics;

namespace DravoNia.Utility {

	public class EventArg<T> : EventArgs {
		public T Value { get; private set; }

		[DebuggerStepThrough]
		public EventArg(T val) { Value = val; }
	}

}
