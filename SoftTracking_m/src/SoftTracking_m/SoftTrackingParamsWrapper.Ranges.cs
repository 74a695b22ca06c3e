// The learned-parameter accessors 018 sets that the wrapper's other halves lack (y search range, largest object size).
namespace SoftTracking_m
{
	public partial class SoftTrackingParamsWrapper
	{
		public int YSearchRange { get { unsafe { return trackingParams->ySearchRange; } } set { unsafe { trackingParams->ySearchRange = value; } } }
		public int MaxSize { get { unsafe { return trackingParams->maxSize; } } set { unsafe { trackingParams->maxSize = value; } } }
	}
}
