using System;
using System.Collections.Generic;
using System.Linq;
using Wintellect.PowerCollections;

namespace ValbeVio.SVMeasurement.WizardRecipes
{
    [Serializable]
    public class WizardMeasurementList : ICloneable
    {
        protected WizardMeasurementGroup parent = null;
        public WizardMeasurementGroup Parent
        {
            get
            {
                return parent;
            }

            set
            {
                parent = value;
            }
        }

        protected string listType = String.Empty;
        public string ListType
        {
            get { return listType; }
            set { listType = value; }
        }

        protected List<WizardSingleMeasurement> features = new List<WizardSingleMeasurement>();
        public List<WizardSingleMeasurement> Features
        {
            get { return features; }
            set
            {
                if (value == null)
                {
                    features.Clear();
                }
                else
                {
                    features = value;
                }

            }
        }

        public int Count
        {
            get
            {
                if (features == null)
                    return 0;
                else
                    return features.Count;
            }
        }

        public int SelectedFeatureCount
        {
            get
            {
                if (features == null)
                    return 0;

                int cnt = 0;
                for (int i = 0; i < features.Count; i++)
                {
                    if (features[i].IsSelected)
                    {
                        cnt++;
                    }
                }

                return cnt;
            }
        }

        public int SelectedSupportedFeatureCount
        {
            get
            {
                bool showAll = false;
#if _DEBUG
                showAll = true;
#endif
                if (features == null)
                    return 0;

                int cnt = 0;
                for (int i = 0; i < features.Count; i++)
                {
                    if (features[i].IsSelected
                        && (showAll || DravoNia.Measurement.FeatureCalculation.SVCellFeatureMgr.GetFeatureType(features[i].Feature) != DravoNia.Measurement.FeatureCalculation.OfcMeasure.OFC_UNSUPPORTED)
                        )
                    {
                        cnt++;
                    }
                }

                return cnt;
            }
        }

        public List<WizardSingleMeasurement> SelectedFeatures
        {
            get
            {
                List<WizardSingleMeasurement> selectedList = new List<WizardSingleMeasurement>();
                foreach (var f in features)
                {
                    if (f.IsSelected)
                        selectedList.Add(f);
                }
                return selectedList;
            }
        }

        public WizardMeasurementList()
        {
        }

        public WizardMeasurementList(string type)
        {
            this.listType = type;
        }

        public bool IsSelected(string name)
        {
            for (int i = 0; i < features.Count; i++)
            {
                if (features[i].Name == name)
                {
                    return features[i].IsSelected;
                }
            }
            return false;
        }

        public bool Add(WizardSingleMeasurement feat)
        {
            if (feat == null)
            {
                return false;
            }

            features.Add(feat);
            return true;
        }

        public void AddRange(IEnumerable<WizardSingleMeasurement> measures)
        {
            if (measures == null)
                return;

            foreach (var m in measures)
            {
                features.Add(m);
            }
        }

        public void AddRange(IEnumerable<string> measures)
        {
            if (measures == null)
                return;

            foreach (var m in measures)
            {
                features.Add(new WizardSingleMeasurement(m));
            }
        }

        public void HideAllMeasurementsExcept(List<WizardSingleMeasurement> keep)
        {
            List<WizardSingleMeasurement> noHidden = new List<WizardSingleMeasurement>();
            foreach (var m in features)
            {
                if (keep.Contains(m))
                    noHidden.Add(m);
            }

            this.features = noHidden;
        }

        public bool SelectAFeature(string featName, bool selection)
        {
            if (featName == null)
            {
                return false;
            }

            bool retVal = false;
            for (int i = 0; i < features.Count; i++)
            {
                if (features[i].Name.Equals(featName))
                {
                    features[i].IsSelected = selection;
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        public bool SelectAllFeatures()
        {
            if (features.Count == 0)
            {
                return true;
            }

            for (int i = 0; i < features.Count; i++)
            {
                if (features[i] != null)
                {
                    features[i].IsSelected = true;
                }
            }

            return true;
        }

        public bool DeselectAllFeatures()
        {
            if (features.Count == 0)
            {
                return true;
            }

            WizardSingleMeasurement feat = null;
            for (int i = 0; i < features.Count; i++)
            {
                feat = features[i];
                if (feat != null)
                {
                    feat.IsSelected = false;
                }
            }

            return true;
        }

        public bool GetSelectedFeatures(List<WizardSingleMeasurement> selectedFeatures)
        {
            if (selectedFeatures == null)
            {
                return false;
            }

            if (features.Count == 0)
            {
                return true;
            }

            WizardSingleMeasurement feat = null;
            for (int i = 0; i < features.Count; i++)
            {
                feat = features[i];

                if (feat != null && feat.IsSelected && (DravoNia.Measurement.FeatureCalculation.SVCellFeatureMgr.GetFeatureType(feat.Feature) != DravoNia.Measurement.FeatureCalculation.OfcMeasure.OFC_UNSUPPORTED))
                {
                    selectedFeatures.Add(feat);
                }
            }

            return true;
        }

        public Wintellect.PowerCollections.Set<string> GetSelectedNames()
        {
            Wintellect.PowerCollections.Set<string> set = new Wintellect.PowerCollections.Set<string>();

            if (features.Count == 0)
            {
                return set;
            }

            WizardSingleMeasurement feat = null;
            for (int i = 0; i < features.Count; i++)
            {
                feat = features[i];

                if (feat != null && feat.IsSelected)
                {
                    set.Add(feat.Feature);
                }
            }

            return set;
        }

        public object Clone()
        {
            WizardMeasurementList result = new WizardMeasurementList();
            result.ListType = this.listType;
            for (int i = 0; i < features.Count; i++)
            {
                result.Features.Add(features[i].Clone() as WizardSingleMeasurement);
            }

            return result;
        }

        public void Reconfigure(WizardMeasurementList otherList)
        {
            for (int i = 0; i < otherList.Features.Count; i++)
            {
                if (i >= features.Count)
                    return;
                this.features[i].Reconfigure(otherList.Features[i]);
            }
        }

        public void UpdateParentProprogate(WizardMeasurementGroup theParent)
        {
            this.parent = theParent;
            for (int i = 0; i < features.Count; i++)
            {
                features[i].Parent = this;
            }
        }
    }
}
