using System.Windows;

namespace ValbeVio.Presentation.Styles
{
	/// <summary>
	/// An empty ResourceDictionary subclass that adds no resources of its own.
	/// </summary>
	public class TemplateStyles : ResourceDictionary
    {
	    public TemplateStyles()
	    {
	    }
	}
}
