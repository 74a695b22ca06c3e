/*
 * Keeps one FieldViewModel per Field, creating it on first request and handing back the same
 * instance afterwards. When the assigned model manager raises ObjectsRemoved, the entries for any
 * removed fields are dropped.
 */
using System.Collections.Generic;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Utility.WPF;
using DravoNia.Modeling;

namespace ValbeVio.MainGUI.ViewModels
{
    public class ViewModelManager
    {
        /// <summary>
        /// Entries are added only by GetFieldViewModel and removed only by RemoveViewModel, which
        /// the ObjectsRemoved handler also calls.
        /// </summary>
        Dictionary<Field, FieldViewModel> fieldToVM;

        private IModelManager modelManager;
        public IModelManager ModelManager 
        {
            get { return modelManager; }
            // The handler is detached from the old manager before the swap, so only the current
            // manager's removals evict entries.
            set
            {
                if (modelManager != null)
                {
                    modelManager.ObjectsRemoved -= this.modelManager_ObjectsRemoved;
                }
                modelManager = value;
                if (modelManager != null)
                {
                    modelManager.ObjectsRemoved += this.modelManager_ObjectsRemoved;
                }
            }
        }


        void modelManager_ObjectsRemoved(object sender, ObjectsEventArgs e)
        {
            foreach (object o in e.Objects)
            {
                // Objects in the removed batch that are not Fields are skipped.
                if(o is Field)
                {
                    this.RemoveViewModel(o as Field);
                }
            }
        }

        public ViewModelManager()
        {
            fieldToVM = new Dictionary<Field, FieldViewModel>();
        }

        //Use this carefully.  Creates View Model if it doesn't exist. Ok for some View Models, but not for others.
        public FieldViewModel GetFieldViewModel(Field field)
        {
            if(!fieldToVM.ContainsKey(field))
            {
                fieldToVM.Add(field, new FieldViewModel(field));
            }
            return fieldToVM[field];
        }

        public void RemoveViewModel(Field field)
        {
            fieldToVM.Remove(field);
        }
    }
}
