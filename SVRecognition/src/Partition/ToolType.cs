/*
 * Three partition tool kinds: a pointer plus cut and keep region tools.
 */
namespace ValbeVio.SVRecognition.Partition
{
	public enum ToolType
	{
		Pointer,
		CutRegion,
		KeepRegion,
	}
}
