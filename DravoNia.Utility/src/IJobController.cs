namespace DravoNia.Utility
{
	/// <summary>
	/// Starts jobs, tracks their progress and carries the abort request of long operations.
	/// </summary>
	public interface IJobController
	{
		int JobCount { get; }
		IJob StartJob();
		IJob StartJob(bool trackProgress);
		IJob StartJob(string description);
		IJob StartJob(int itemCount, string description);
		/// <summary>Starts a job that takes <paramref name="share"/> of the current job's item.</summary>
		IJob StartNestedJob(double share);
		IJob StartNestedJob(double share, string description);
		bool IsAbortFlag();
		void ResetProgress();
		void KillAllJobs();
	}
}
