namespace VolumeRender
{
	public partial class Render3DFrame
	{
		private Axis cameraAxis = Axis.Down;

		/// <summary>The axis the camera was last reset to look along.</summary>
		public Axis CameraAxis
		{
			get { return cameraAxis; }
		}

		public virtual void ResetCamera(Axis down)
		{
			cameraAxis = down;
			RaiseOnCameraChanged();
		}
	}
}
