/*
 * Bindable state for the partition procedure: a type label and the selected field. Each setter
 * stores the value and raises a change notification named after its property, even when the new
 * value equals the old one.
 */
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Thumbnails;
using DravoNia.Utility;
using DravoNia.Imaging.Interfaces;
using Microsoft.Practices.Prism.Events;
using ValbeVio.Presentation.Events;
using ValbeVio.Presentation.Plugins;

namespace ValbeVio.Presentation.ViewModels.ProcedureViewModels
{
    public class PartitionViewModel: ViewModelBase, IProcedureViewModel
    {
        private string typeText;
        private IField selectedField;

        public string TypeText
        {
            get
            {
                return this.typeText;
            }
            set
            {
                this.typeText = value;
                OnPropertyChanged("TypeText");
            }
        }

        public IField SelectedField
        {
            get { return this.selectedField; }
            set
            {
                this.selectedField = value;
                OnPropertyChanged("SelectedField");
            }
        }

        /// <summary>
        /// Both properties start out null.
        /// </summary>
        public PartitionViewModel()
        {

        }
    }

}
