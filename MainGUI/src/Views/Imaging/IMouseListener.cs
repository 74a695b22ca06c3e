/*
 * Handles pointer down, up and move events, each with a ref cancel flag the listener may set.
 */
using DravoNia.Utility;


namespace ValbeVio.MainGUI.Views.Imaging
{
    public interface IMouseListener
    {
        void OnMouseDown(PointerEventArgs e, ref bool cancel);
        void OnMouseUp(PointerEventArgs e, ref bool cancel);
        void OnMouseMove(PointerEventArgs e, float xwOffset, float ywOffset, ref bool cancel);
    }
}
