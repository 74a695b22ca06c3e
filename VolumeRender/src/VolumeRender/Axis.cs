namespace VolumeRender
{
	/// <summary>The axis the camera looks along when it is reset; Down looks down onto the X/Y plane.</summary>
	public enum Axis
	{
		X,
		Y,
		Z,
		Down
	}
}
