namespace DravoNia.Utility
{
	/// <summary>
	/// A control that repaints itself its own way; FormsUtil.Invalidate, Refresh and Update call
	/// these instead of the Control methods.
	/// </summary>
	public interface ICustomRefresher
	{
		void Invalidate();
		void Refresh();
		void Update();
	}
}
