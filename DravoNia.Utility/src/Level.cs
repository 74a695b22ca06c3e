namespace DravoNia.Utility
{
	/// <summary>
	/// Log verbosity, most severe first: a message is written when its level is at most the
	/// verbosity. None is never written; Timing passes under every verbosity but None. The
	/// upper-case and short names are the same values under the names other callers use.
	/// </summary>
	public enum Level
	{
		None = -1,
		Timing = 0,
		Fatal = 1,
		Error = 2,
		Warning = 3,
		Warn = Warning,
		Note = 4,
		Log = Note,
		Debug = 5,
		DEBUG = Debug,
		Info = 6,
		Everything = 7,
		VERBOSE = Everything,
	}
}
