namespace VolumeRender
{
	/// <summary>Raised when the user moves the camera of a 3-D frame.</summary>
	public delegate void CamChangedEventHandler();
}
