/*
 * Wraps a FieldList and turns its PropertyChanged notices into view-model change events. The List
 * setter moves the PropertyChanged subscription from the old list to the new one, so only the
 * current list drives events. A "Fields changed" notice re-raises the List property change plus
 * ListChanged, while "Fields ordering" raises only ListOrderChanged.
 */
using System;
using System.Collections.Generic;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.Presentation.ViewModels
{
    public class FieldListSource : ViewModelBase, IFieldListSource
    {
        /// <summary>
        /// Matches the List property name, so bindings to List refresh when NotifyListChanged
        /// raises it.
        /// </summary>
        public const string ListKey = "List";

        FieldList list;
        public FieldList List
        {
            get { return list; }
            set {
                if (list != value)
                {
                    if (list != null)
                        list.PropertyChanged -= list_PropertyChanged;
                    list = value;
                    if (list != null)
                        list.PropertyChanged += list_PropertyChanged;
                    NotifyListChanged();
                }
            }
        }

        void list_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property names other than these two are ignored.
            switch (e.PropertyName)
            {
                case "Fields changed":
                    NotifyListChanged();
                    break;
                case "Fields ordering":
                    if (ListOrderChanged != null)
                        ListOrderChanged(this, EventArgs.Empty);
                    break;
            }
        }

        public event EventHandler ListChanged;
        public event EventHandler ListOrderChanged;

        public bool HasFields
        {
            // False for a null list, a list with no fields, or one that FieldList.IsEmptyFieldList
            // reports as empty; the parameterless constructor therefore starts out false.
            get { return (list != null && list.Fields.Count > 0 
                && !FieldList.IsEmptyFieldList(list)); }
        }

        public FieldListSource() { }
        /// <summary>
        /// Sets the field directly and attaches the change handler; no change is raised at
        /// construction.
        /// </summary>
        public FieldListSource(FieldList sourceList)
        {
            this.list = sourceList;
            if (list != null)
                list.PropertyChanged += list_PropertyChanged;
        }

        public void NotifyListChanged()
        {
            this.OnPropertyChanged(ListKey);
            if (ListChanged != null)
                ListChanged(this, EventArgs.Empty);
        }
    }
}
