/*
 * Tool view model for the kymograph line tool; it only fixes the enabled state to all view modes
 * and adds no behaviour of its own.
 */
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.KymographVM;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Support;

namespace ValbeVio.MainGUI.ViewModels
{
  public class KymographLineToolViewModel : ToolViewModel
  {
    #region Constructors
    public KymographLineToolViewModel(IGalleryTool tool, UIItemID id)
      : base(tool, id, UIItemEnabledState.AllViewModes)
    {
    }

    #endregion
  }
}
