/*
 * Exposes the recognition frame an editor works on, readable and replaceable.
 */
namespace ValbeVio.MainGUI.Views
{
    public interface IFloatingEditor
    {
        Imaging.RecognitionFrame DataModel { get; set; }
    }
}
