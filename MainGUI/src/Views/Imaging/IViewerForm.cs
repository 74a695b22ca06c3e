/*
 * A form that exposes a title and a FieldViewer.
 */
namespace ValbeVio.MainGUI.Views.Imaging
{
    public interface IViewerForm
    {
        string Title { get; }
        FieldViewer Viewer { get;  }
    }
}
