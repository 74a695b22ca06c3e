/*
 * Holds a height and width pair as plain settable properties without change notification.
 */
using DravoNia.Utility;
namespace ValbeVio.Presentation.ViewModels
{
	public class ExpandableSplitterViewModel 
	{
		public double Height { get; set; }
		public double Width { get; set; }
	}
}
