/*
 * A gallery viewer view model with an empty constructor and no members.
 */
using GalaSoft.MvvmLight;
using DravoNia.Recipe;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
    public class RemoveLabelVM : ViewModelBase
    {
        public RemoveLabelVM()
        {
            
        }



    }
}
