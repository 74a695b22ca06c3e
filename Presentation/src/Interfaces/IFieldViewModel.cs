/*
 * One field as a list row: an editable name, the underlying field, its channels as a read-only
 * observable collection, an icon bitmap, and a settable pixel resolution.
 */
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Imaging;

namespace ValbeVio.Presentation.Interfaces
{
    public interface IFieldViewModel
    {
        string FieldName { get; set; }

        Field Field { get; }
        ReadOnlyObservableCollection<ChannelDataItem> Channels { get; }

        BitmapSource Icon { get; }

        FourRes PixelResolution { get; set; }
    }
}
