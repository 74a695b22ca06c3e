/*
 * Delegate signature taking the sender and an EditPolyDrawingEventArgs for polygon edits.
 */
namespace ValbeVio.MainGUI.Views.Imaging
{
    public delegate void PolygonEditedHandler(object sender, EditPolyDrawingEventArgs e);
}
