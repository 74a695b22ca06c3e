namespace DravoNia.Utility
{
	/// <summary>
	/// What a load, save or display does when it fails. The other names are the same values
	/// under the names their callers use.
	/// </summary>
	public enum ErrorPolicy
	{
		/// <summary>The error reaches the caller.</summary>
		Throw = 0,
		Default = Throw,
		Normal = Throw,
		Fatal = Throw,
		/// <summary>The error is dropped; the call returns a failure.</summary>
		Ignore = 1,
		Silent = Ignore,
		Null = Ignore,
		Continue = Ignore,
		/// <summary>The user is asked what to do.</summary>
		Prompt = 2,
		Ask = Prompt,
		/// <summary>The user is told; the call returns a failure.</summary>
		Notify = 3,
		Warn = Notify,
		/// <summary>The error is handed back to the caller without being thrown.</summary>
		Nothrow = 4,
		/// <summary>The error is only logged.</summary>
		Logged = 5,
		Log = Logged,
		/// <summary>The user may retry, skip or abort.</summary>
		Repeatable = 6,
		/// <summary>The error is reported and the work goes on.</summary>
		Interactive = 7,
		SkipAndReport = Interactive,
		/// <summary>One attempt; the error reaches the caller unhandled.</summary>
		TryOnce = 8,
		/// <summary>The error is reported and the rest of the batch stops.</summary>
		Propagate = 9,
		/// <summary>The error is logged and the user may retry, skip or abort.</summary>
		OutputOnly = 10,
	}
}
