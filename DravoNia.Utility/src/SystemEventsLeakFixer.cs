using System;
using System.Collections;
using System.Windows.Forms;

namespace DravoNia.Utility {
	// this is intended for test code use only; application code using synchronous dispose should be able to avoid
	public static class SystemEventsLeakFixer {
		static IList invocationList;

		/// <summary>
		/// This body is empty, so DisposeAndDetach neither disposes nor detaches anything.
		/// </summary>
		public static void Free(object subscriber, bool dispose = true) {
		}

		static void Init() {
		}

		static Delegate GetDelegate(object item) {
			return null;
		}

		public static void DisposeAndDetach(this Control instance) {
			Free(instance);
		}
	}
}
