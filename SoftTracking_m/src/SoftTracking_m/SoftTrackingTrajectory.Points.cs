// The hook the engine stand-ins (stubs/AlgInterface_m) need to build or extend a trajectory's point chain;
// the native engine set these fields itself.
namespace SoftTracking_m
{
	public partial class SoftTrackingTrajectory
	{
		/// <summary>Sets the first and last points of the trajectory's chain of track points.</summary>
		public void SetTrackPoints(SoftTrackPoint first, SoftTrackPoint last)
		{
			firstTrackPoint = first;
			lastTrackPoint = last;
		}
	}
}
