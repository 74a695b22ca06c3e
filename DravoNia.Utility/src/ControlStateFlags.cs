namespace DravoNia.Utility
{
	/// <summary>
	/// Bits of the non-public state of a WinForms Control, read and written by FormsUtil.GetState
	/// and SetState through reflection. No bit is named by its callers.
	/// </summary>
	[System.Flags]
	public enum ControlStateFlags
	{
	}
}
