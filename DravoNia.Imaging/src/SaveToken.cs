namespace DravoNia.Imaging
{
	/// <summary>
	/// Extremely basic implementation of a save token.
	/// </summary>
	public class SaveToken : ISaveToken
	{
		/// <summary>
		/// Whether the save token is valid or not.
		/// </summary>
		public bool IsValid { get; set; }
		
		/// <summary>
		/// The version of the last save.
		/// </summary>
		public long Saved { get; set; }

		/// <summary>
		/// The version of the last activation.
		/// </summary>
		public long Activated { get; set; }

		/// <summary>
		/// Initializes the save token.
		/// </summary>
		/// <param name="ver">The version of this save token.</param>
		public SaveToken(long ver)
		{
			IsValid = true;
			// A new token starts valid with Saved and Activated both equal to ver, so the saved
			// version is also the active one.
			Saved = Activated = ver;
		}
	}
}
