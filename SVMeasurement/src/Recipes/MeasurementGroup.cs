using System;
using System.Collections;
using System.Collections.Generic;
using Wintellect.PowerCollections;

namespace ValbeVio.SVMeasurement.Recipes {
    /// <summary>
    /// Container class to group measurements into categories (types)
    /// </summary>
    [Serializable]
    public class MeasurementGroup : ICloneable {
        #region fields
        private string		groupType = string.Empty;
        /// <summary>
        /// Can be set to null through MeasurementLists. The count and select-all members handle
        /// null, as do IsSelected, SelectAFeature, CheckAFeature, GetSelectedNames and Clone.
        /// </summary>
        private ArrayList	measurementLists = new ArrayList();

        #endregion

        #region prop
        /// <summary>
        /// The group type may be "Custom" or a classical analysis type such a "Intensity", "SpaceAndShape".
        /// This type is forwarded to the measurement lists in this container.
        /// </summary>
        public string GroupType {
			get {
				return groupType;
			}
			set {
 				groupType = value;
			}
		}

        /// <summary>
        /// An array of measurement lists.
        /// </summary>
        public MeasurementList[] MeasurementLists {
            get {
                if (measurementLists == null)
                    return null;
                // Returns a new array each time, so changing the array does not change the group.
                return measurementLists.ToArray(typeof(MeasurementList)) as MeasurementList[];
            }
            set {
                if (value == null) {
                    measurementLists = null;
                    return;
                }
                // Copies the lists into a new ArrayList. The list objects themselves are shared,
                // not cloned.
                MeasurementList[] values = value as MeasurementList[];
                this.measurementLists = new ArrayList(values);
            }
        }

        /// <summary>
        /// The number of sup-lists managed by this parent list
        /// </summary>
        public int ListCount {
            get {
                if (measurementLists == null)
                    return 0;
                return measurementLists.Count;
            }
        }

        /// <summary>
        /// The number of measurements
        /// </summary>
        public int FeatureCount {
            get {
                if (measurementLists == null)
                    return 0;
                int sum = 0;
                // Null entries are skipped, so they count as zero.
                foreach (MeasurementList ml in measurementLists) {
                    if (ml != null)
                        sum += ml.Count;
                }
                return sum;
            }
        }

        /// <summary>
        /// The number of selected measurements
        /// </summary>
        public int SelectedFeatureCount {
            get {
                if (measurementLists == null)
                    return 0;
                int sum = 0;
                foreach (MeasurementList ml in measurementLists) {
                    if (ml != null)
                        sum += ml.SelectedFeatureCount;
                }
                return sum;
            }
        }

        /// <summary>
        /// The number of selected operations of type SVOperation.Supported
        /// </summary>
        public int SelectedSupportedFeatureCount {
            get {
                if (measurementLists == null)
                    return 0;
                int sum = 0;
                foreach (MeasurementList ml in measurementLists) {
                    if (ml != null)
                        sum += ml.SelectedSupportedFeatureCount;
                }
                return sum;
            }
        }
        #endregion

        #region public
        public MeasurementGroup() {}
        public MeasurementGroup(string type) {
            groupType = type;
        }

        /// <summary>
        /// Returns true if any sub-list has the measurement with the specified name selected
        /// </summary>
        /// <param name="name">The name of the measurement to investigate</param>
        /// <returns></returns>
        public bool IsSelected(string name) {
            // Stops at the first list that reports the name as selected.
            if (measurementLists == null)
                return false;
            foreach (MeasurementList ml in measurementLists) {
                if (ml.IsSelected(name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Add a MeasurementList to the existing collection.
        /// </summary>
        /// <param name="newList"></param>
        /// <returns></returns>
		public bool Add(MeasurementList newList) {
			// Null lists are rejected here, so null entries can only come in through the
			// MeasurementLists setter.
			if (newList == null)
				return false;
			if (measurementLists == null)
				measurementLists = new ArrayList();
			measurementLists.Add(newList);
            return true;
        }

        /// <summary>
        /// Always returns true, including when there are no lists.
        /// </summary>
        public bool SelectAllFeatures() {
            if (measurementLists == null || measurementLists.Count == 0)
				return true;
            foreach (MeasurementList ml in measurementLists) {
                if (ml != null)
                    ml.SelectAllFeatures();
            }
            return true;
        }
        public bool DeselectAllFeatures() {
            if (measurementLists == null || measurementLists.Count == 0)
                return true;
            foreach (MeasurementList ml in measurementLists) {
                if (ml != null)
                    ml.DeselectAllFeatures();
            }
            return true;
        }
        /// <summary>
        /// Grows the candidate list by any found features
        /// </summary>
        /// <returns></returns>
        public bool GetSelectedFeatures(List<SingleMeasurement> selectedFeatures) {
            // Appends to the caller's list. Any entries already in it stay there.
            if (selectedFeatures == null)
                return false;
            if (measurementLists == null || measurementLists.Count == 0)
                return true;

            foreach (MeasurementList ml in measurementLists) {
                if (ml != null)
                    ml.GetSelectedFeatures(selectedFeatures);
            }
            return true;
        }
        public Set<string> GetSelectedNames() {
            Set<string> result = new Set<string>();
            if (this.measurementLists == null)
                return result;
            foreach (MeasurementList ml in this.measurementLists) {
                // Set union, so a name selected in several lists appears only once.
                result.UnionWith(ml.GetSelectedNames());
            }
            return result;
        }
        public Set<string> GetSelectedFullNames() {
            Set<string> result = new Set<string>();
            if (this.measurementLists == null)
                return result;
            foreach (MeasurementList ml in this.measurementLists) {
                result.UnionWith(ml.GetSelectedFullNames());
            }
            return result;
        }

        public bool SelectAFeature(string featName, bool selection) {
            if (featName == null || measurementLists == null) return false;

            foreach (MeasurementList ml in measurementLists) {
                // Only the first list that accepts the name is changed. A feature of the same name
                // in later lists is left as it was.
                if (ml.SelectAFeature(featName, selection))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Finds a measurement by it's unique name (optional channel + global name)
        /// </summary>
        /// <param name="featName"></param>
        /// <param name="selection"></param>
        /// <returns></returns>
        public bool CheckAFeature(string featName, string channelImageName, bool selection) {
            if (featName == null || measurementLists == null) return false;

            foreach (MeasurementList ml in measurementLists) {
                // Matching uses the feature name plus the optional channel. As with
                // SelectAFeature, it stops at the first match.
                if (ml.CheckAFeature(featName, channelImageName, selection))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Create a clone of this.
        /// </summary>
        /// <returns></returns>
        public object Clone() {
            MeasurementGroup newGroup = new MeasurementGroup();
            newGroup.GroupType = this.groupType;
            if (this.measurementLists == null) {
                newGroup.MeasurementLists = null;
                return newGroup;
            }
            MeasurementList[] newMls = new MeasurementList[this.measurementLists.Count];
            int i = 0;
            foreach (MeasurementList ml in this.measurementLists) {
                // Deep copy: each list is cloned, so changes to the clone do not reach the
                // original.
                newMls[i] = ml.Clone() as MeasurementList;
                i++;
            }
            newGroup.MeasurementLists = newMls;
            return newGroup;
        }

        #endregion //public
    }
}
