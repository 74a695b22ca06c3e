/*
 * Base for observable models: NotifyPropertyChanged raises PropertyChanged on this object with the
 * given property name, and does nothing while no handler is attached.
 */
using System;
using System.ComponentModel;

namespace ValbeVio.MainGUI.Model.GalleryViewer
{
    /// <summary>
    /// 觀察屬性的基底類別
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
