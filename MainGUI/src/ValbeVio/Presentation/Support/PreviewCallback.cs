/*
 * Delegate signature that receives a preview field list and whether the preview was cancelled.
 */
using DravoNia.Imaging;


namespace ValbeVio.Presentation.Support
{
    public delegate void PreviewCallback(DravoNia.Imaging.FieldList preview, bool cancelled);
}
