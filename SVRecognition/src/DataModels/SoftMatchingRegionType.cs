/*
 * Soft matching region kinds; NumTypes equals the number of members before it.
 */
namespace ValbeVio.SVRecognition.DataModels
{
	public enum SoftMatchingRegionType
	{
		Unassigned,
		Want,
		DontWant,
		Background,
		NumTypes
	}
}
