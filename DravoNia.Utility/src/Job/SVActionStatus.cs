namespace DravoNia.Utility.Job
{
	/// <summary>
	/// Where an SVAction is in its life: created, initialized, running, done, failed, finalized.
	/// </summary>
	public enum SVActionStatus
	{
		NotInitialized,
		Ready,
		Running,
		Executed,
		Failed,
		Finalized,
	}
}
