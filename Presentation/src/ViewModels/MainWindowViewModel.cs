/*
 * Exposes a window title whose setter raises a change notification on every assignment, even when
 * the value is unchanged.
 */
using System;

using DravoNia.Utility;

using ValbeVio.Presentation.Interfaces;

namespace ValbeVio.Presentation.ViewModels
{
    public class MainWindowViewModel : ViewModelBase, IMainWindowViewModel
    {
        private String title;
        public String Title
        {
            get { return title; }
            set { title = value; this.OnPropertyChanged("Title"); }
        }


    }
}
