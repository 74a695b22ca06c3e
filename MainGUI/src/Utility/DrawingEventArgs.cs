/*
 * Event data carrying a list of drawings. Drawing returns the first one, or null when the list is
 * null or empty. The constructors replace a null list with an empty array.
 */
namespace ValbeVio.MainGUI.Utility
{
	public class DrawingEventArgs : System.EventArgs
	{
		public System.Collections.Generic.IList<IDrawing> Drawings;

		public IDrawing Drawing
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				if (Drawings == null || Drawings.Count == 0)
				{
					return null;
				}
				return Drawings[0];
			}
		}

		[System.Diagnostics.DebuggerStepThrough]
		public DrawingEventArgs(IDrawing drawing)
			: this(new IDrawing[1] { drawing })
		{
		}

		[System.Diagnostics.DebuggerStepThrough]
		public DrawingEventArgs(System.Collections.Generic.IList<IDrawing> drawings)
		{
			Drawings = drawings ?? new IDrawing[0];
		}
	}
}
