/*
 * A view model for the teaching frame that adds no members to ViewModelBase.
 */
using DravoNia.Utility;

namespace ValbeVio.Presentation.ViewModels
{
    public class TeachingFrameViewModel : ViewModelBase
    {

        public TeachingFrameViewModel()
        {
        }
    }
}
