/*
 * Six image conditioning operation kinds, numbered from zero with RemoveBackground.
 */
namespace ValbeVio.SVRecognition.ImageConditioning
{
	public enum ImageConditioningOperation
	{
		RemoveBackground,
		RemoveTexture,
		FlattenBackground,
		RemoveSpots,
		NormalizeBackground,
		Median,
	}
}
