/*
 * Keeps a Hashtable that maps Feature objects to ObjectLabel instances. It gets each label through
 * DataManager.Instance.AcquireLabel and copies the label's name into the feature's Tags, under
 * "Truth Label" or "Manual Label" depending on IsTruth. AllowAdd gates both Assign overloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DravoNia.Imaging
{
    [Serializable]
    public class ObjectLabelManager : ICloneable
    {
        private Hashtable labelTable = new Hashtable();
        private LabelTemplate labelTmpl;
        private LabelingType type;
        private bool allowAdd = true;
        private bool isTruth = true;

        public Hashtable LabelTable
        {
            get { return this.labelTable; }
            set { this.labelTable = value; }
        }

        public LabelTemplate LabelTmpl
        {
            get { return this.labelTmpl; }
            set { this.labelTmpl = value; }
        }

        public bool AllowAdd
        {
            get { return this.allowAdd; }
            set { this.allowAdd = value; }
        }

        public bool IsTruth
        {
            get { return this.isTruth; }
            set { this.isTruth = value; }
        }

        public LabelingType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public ObjectLabelManager()
        {
        }

        public bool Assign(Feature obj, string name)
        {
            // AllowAdd is checked first, so while adding is off even a null name returns false
            // instead of clearing.
            if (!this.allowAdd) return false;
            if (name == null) return Clear(obj);
            if (obj == null) return false;

            ObjectLabel label = DataManager.Instance.AcquireLabel(name);
            // The indexer replaces any label the feature already had.
            labelTable[obj] = label;
            
            // The tag is written only here. Clear and ClearAll remove table entries but leave the
            // tag on the feature.
            if(isTruth)
                obj.Tags["Truth Label"] = label.Name;
            else
                obj.Tags["Manual Label"] = label.Name;

            return true;
        }

        public bool Assign(Feature obj, ObjectLabel label)
        {
            if (!this.allowAdd) return false;
            if (label == null) return Clear(obj);
            if (obj == null) return false;

            label = DataManager.Instance.AcquireLabel(label);
            this.labelTable[obj] = label;

            if (isTruth)
                obj.Tags["Truth Label"] = label.Name;
            else
                obj.Tags["Manual Label"] = label.Name;

            return true;
        }

        public bool Clear(Feature obj)
        {
            // Returns true whether or not the feature had an entry.
            if (obj == null) return false;
           
            this.labelTable.Remove(obj);
            return true;
        }
	
       public void ClearAll()
	   {
		 this.labelTable.Clear();
		
	   }
        public ObjectLabel GetLabel(Feature obj)
        {
            if (obj == null) return null;
            // A missing key makes the Hashtable indexer return null, so unlabeled features give
            // null.
            return this.labelTable[obj] as ObjectLabel;
        }

        public object Clone()
        {
            ObjectLabelManager mgr = new ObjectLabelManager();
            // Hashtable.Clone is shallow, so the copy shares its Feature keys and label objects.
            // Type and IsTruth are not copied, so the clone keeps its defaults.
            mgr.LabelTable = this.LabelTable.Clone() as Hashtable;

            if (this.labelTmpl != null)
                mgr.LabelTmpl = labelTmpl.Clone() as LabelTemplate;

            mgr.AllowAdd = this.allowAdd;
            return mgr;
        }
    }
}
