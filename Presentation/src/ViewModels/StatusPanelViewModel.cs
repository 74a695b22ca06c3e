/*
 * Holds four status strings (index, size, name and other) for a view to bind to. Each setter
 * stores its value and raises a change notification for that one property, even when the new value
 * equals the old one.
 */
using System.Collections.Generic;
using ValbeVio.Data;
using DravoNia.Utility.Imaging.DataModel;
using DravoNia.Utility.Imaging;
using DravoNia.Utility.Imaging.DataModel.Layers;

namespace ValbeVio.Presentation.ViewModels
{
    public class StatusPanelViewModel : DravoNia.Utility.ViewModelBase
    {
        private List<string> _model;
        private string indexText;
        private string sizeText;
        private string nameText;
        private string otherText;

        public string IndexText
        {
            get { return indexText; }
            set 
            {
                indexText = value;
                // The notification is passed as an array holding one property name and is raised
                // without an equality check, so bound targets refresh on every assignment.
                OnPropertyChanged(new[] { "IndexText" });
            }
        }
        public string SizeText
        {
            get { return sizeText; }
            set 
            {
                sizeText = value;
                OnPropertyChanged(new[] { "SizeText" });
            }
        }
        public string NameText
        {
            get { return nameText; }
            set
            {
                nameText = value;
                OnPropertyChanged(new[] { "NameText" });
            }
        }
        public string OtherText
        {
            get { return otherText; }
            set 
            {
                otherText = value;
                OnPropertyChanged(new[] { "OtherText" });
            }
        }
    }
}
