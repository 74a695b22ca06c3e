/*
 * Holds one mask's measurement choices for a wizard recipe: a morphology group, one intensity
 * group per channel, one external group per channel, and an operation group drawn from the
 * measurement-operation manager. The constructors build these from mask and channel info plus
 * templates. The count, selection and hide members walk every group and combine the results. Clone
 * copies everything except the parent link, so UpdateParentProprogate has to be called on a clone
 * before its children can reach this category or its config. ToExportString writes the mask, the
 * channel and the selected measurements as delimited recipe lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ValbeVio.SVMeasurement.MeasurementOperations;

namespace ValbeVio.SVMeasurement.WizardRecipes
{
    [Serializable]
    public class WizardMeasurementCategory : ICloneable
    {
        /// <summary>
        /// Back-reference to the owning config; set only through the property or
        /// UpdateParentProprogate, and left null by Clone.
        /// </summary>
        protected WizardMeasurementConfig parent = null;
        public WizardMeasurementConfig Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Has no accessor here; it is carried along only by Clone and Reconfigure.
        /// </summary>
        protected bool isPrimary;

        protected string categoryName = string.Empty;
        public string CategoryName
        {
            get { return categoryName; }
            set { categoryName = value; }
        }

        protected WizardMeasurementGroup morphologyGroup = new WizardMeasurementGroup();
        public WizardMeasurementGroup MorphologyGroup
        {
            get { return morphologyGroup; }
            set { morphologyGroup = value; }
        }

        protected List<WizardMeasurementGroup> intensityGroups = new List<WizardMeasurementGroup>();
        public List<WizardMeasurementGroup> IntensityGroups
        {
            get { return intensityGroups; }
            set { intensityGroups = value; }
        }

        protected List<WizardMeasurementGroup> externalGroups = new List<WizardMeasurementGroup>();
        public List<WizardMeasurementGroup> ExternalGroups
        {
            get { return externalGroups; }
            set { externalGroups = value; }
        }

        protected MeasureOpGroup measureOpGroup = null;
        public MeasureOpGroup MeasurementOpGroup
        {
            get { return measureOpGroup; }
            set { measureOpGroup = value; }
        }

        protected string maskName = string.Empty;
        public string MaskName
        {
            get { return maskName; }
            set { maskName = value; }
        }

        /// <summary>
        /// Stays -1 until a MaskInfo constructor fills it; ToExportString writes the value as is,
        /// so an unset mask is exported as -1.
        /// </summary>
        protected int maskIndex = -1;
        public int MaskIndex
        {
            get { return maskIndex; }
            set { maskIndex = value; }
        }

        protected string maskChannelName = string.Empty;
        public string MaskChannelName
        {
            get { return maskChannelName; }
            set { maskChannelName = value; }
        }

        protected int maskChannelIndex = -1;
        public int MaskChannelIndex
        {
            get { return maskChannelIndex; }
            set { maskChannelIndex = value; }
        }

        /// <summary>
        /// Adds up the totals of the morphology group, each intensity group, the operation group
        /// and each external group; for example, 5 morphology features, two channels of 3 intensity
        /// features, 4 operations and no external groups give 5 + 6 + 4 = 15.
        /// </summary>
        public int FeatureCount
        {
            get
            {
                int cnt = 0;
                cnt += morphologyGroup.FeatureCount;
                for (int i = 0; i < intensityGroups.Count; ++i)
                {
                    cnt += intensityGroups[i].FeatureCount;
                }
                cnt += measureOpGroup.MeasurementCount;
                for (int i = 0; i < externalGroups.Count; ++i)
                {
                    cnt += externalGroups[i].FeatureCount;
                }

                return cnt;
            }
        }

        public int SelectedFeatureCount
        {
            get
            {
                int cnt = 0;
                cnt += morphologyGroup.SelectedFeatureCount;
                for (int i = 0; i < intensityGroups.Count; ++i)
                {
                    cnt += intensityGroups[i].SelectedFeatureCount;
                }
                cnt += measureOpGroup.SelectedMeasurementCount;
                for (int i = 0; i < externalGroups.Count; ++i)
                {
                    cnt += externalGroups[i].SelectedFeatureCount;
                }

                return cnt;
            }
        }

        /// <summary>
        /// Takes the supported-and-selected counts from the feature groups, but the operation group
        /// has no such split, so its plain selected count is added here.
        /// </summary>
        public int SelectedSupportedFeatureCount
        {
            get
            {
                int cnt = 0;
                cnt += morphologyGroup.SelectedSupportedFeatureCount;
                for (int i = 0; i < intensityGroups.Count; ++i)
                {
                    cnt += intensityGroups[i].SelectedSupportedFeatureCount;
                }
                cnt += measureOpGroup.SelectedMeasurementCount;
                for (int i = 0; i < externalGroups.Count; ++i)
                {
                    cnt += externalGroups[i].SelectedSupportedFeatureCount;
                }

                return cnt;
            }
        }

        /// <summary>
        /// Builds a new list on every read, in the order morphology, intensity groups, operation
        /// group, external groups; that order is the order in which measurements are exported.
        /// </summary>
        public List<WizardSingleMeasurement> SelectedFeatures
        {
            get
            {
                List<WizardSingleMeasurement> list = new List<WizardSingleMeasurement>();
                list.AddRange(morphologyGroup.SelectedFeatures);
                foreach (WizardMeasurementGroup group in intensityGroups)
                {
                    list.AddRange(group.SelectedFeatures);
                }
                list.AddRange(measureOpGroup.SelectedFeatures);
                foreach (WizardMeasurementGroup group in externalGroups)
                {
                    list.AddRange(group.SelectedFeatures);
                }

                return list;
            }
        }

        /// <summary>
        /// The operation group starts with the manager's full measurement list so that the count
        /// and select members have a group to read even when no template is given.
        /// </summary>
        public WizardMeasurementCategory()
        {
            measureOpGroup = new MeasureOpGroup(MeasureOpManager.GetMeasurementList());
        }

        /// <summary>
        /// Intensity groups are cloned from one template, one per entry in channelInfo and in array
        /// order, each tagged with that channel's name and index; an empty array leaves the list
        /// empty.
        /// </summary>
        public WizardMeasurementCategory(MaskInfo maskInfo, ChannelInfo[] channelInfo,
            WizardMeasurementGroup morphologyhTmpl, WizardMeasurementGroup intensityTmpl)
        {
            this.categoryName = maskInfo.Name;
            this.measureOpGroup = new MeasureOpGroup(MeasureOpManager.GetMeasurementList());

            this.maskIndex = maskInfo.Index;
            this.maskName = maskInfo.Name;
            this.maskChannelIndex = maskInfo.ChannelInfo.Index;
            this.maskChannelName = maskInfo.ChannelInfo.Name;

            this.morphologyGroup = morphologyhTmpl.Clone();
            for (int i = 0; i < channelInfo.Length; ++i)
            {
                WizardMeasurementGroup group = intensityTmpl.Clone();
                group.GroupType = channelInfo[i].Name;
                group.ChannelName = channelInfo[i].Name;
                group.ChannelIndex = channelInfo[i].Index;

                intensityGroups.Add(group);
            }
        }

        /// <summary>
        /// The chained constructor runs first and builds the morphology and intensity groups; this
        /// body then replaces its operation group with a clone of the confocal template and adds
        /// external groups.
        /// </summary>
        public WizardMeasurementCategory(MaskInfo maskInfo, ChannelInfo[] channelInfo,
            WizardMeasurementGroup morphologyhTmpl, WizardMeasurementGroup intensityTmpl,
            MeasureOpGroup confocalTmpl, MeasureOpGroup externalTmpl) :
            this(maskInfo, channelInfo, morphologyhTmpl, intensityTmpl)
        {
            this.measureOpGroup = confocalTmpl.Clone() as MeasureOpGroup;
            
            // Process external groups
            Hashtable groupTable = new Hashtable();
            foreach (MeasureOp measure in externalTmpl.MeasurementList)
            {
                List<MeasureOp> measureGroup = groupTable[measure.BaseOp.Group] as List<MeasureOp>;
                if (measureGroup == null)
                {
                    measureGroup = new List<MeasureOp>();
                    groupTable[measure.BaseOp.Group] = measureGroup;
                }
                measureGroup.Add(measure);
            }

            // Each channel gets its own external group holding one list per bucket, with new
            // WizardSingleMeasurement objects built per channel; for example, ops A and B in one
            // group and C in another, across two channels, give two external groups of two lists
            // each (two and one measurements).
            for (int i = 0; i < channelInfo.Length; ++i)
            {
                WizardMeasurementGroup channelGroup = new WizardMeasurementGroup();
                channelGroup.GroupType = channelInfo[i].Name;
                channelGroup.ChannelName = channelInfo[i].Name;
                channelGroup.ChannelIndex = channelInfo[i].Index;

                // Hashtable enumeration order is unspecified, so the order of the lists within a
                // channel group is not tied to the template's order.
                foreach (List<MeasureOp> measureGroup in groupTable.Values)
                {
                    WizardMeasurementList measureWizList = new WizardMeasurementList();
                    foreach (MeasureOp measure in measureGroup)
                    {
                        // A list's type comes from the Category of the first operation added to
                        // it; later operations do not change it.
                        if (string.IsNullOrEmpty(measureWizList.ListType))
                        {
                            measureWizList.ListType = measure.BaseOp.Category;
                        }
                        measureWizList.Add(new WizardSingleMeasurement(measure));
                    }
                    channelGroup.Add(measureWizList);
                }

                externalGroups.Add(channelGroup);
            }
        }

        /// <summary>
        /// Deserialization does not run constructors or field initializers, so fields absent from
        /// the stored data come back null; this restores the defaults so that the count, select and
        /// export members don't dereference null.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized()]
        protected void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            if (this.measureOpGroup == null)
            {
                this.measureOpGroup = new MeasureOpGroup(MeasureOpManager.GetMeasurementList());
            }

            if (this.externalGroups == null)
            {
                this.externalGroups = new List<WizardMeasurementGroup>();
            }
        }

        public bool SelectAllFeatures()
        {
            morphologyGroup.SelectAllFeatures();
            for (int i = 0; i < intensityGroups.Count; ++i)
            {
                intensityGroups[i].SelectAllFeatures();
            }
            for (int i = 0; i < externalGroups.Count; ++i)
            {
                externalGroups[i].SelectAllFeatures();
            }
            // Unlike the feature groups, the operation group uses SelectAll and DeselectAll.
            measureOpGroup.SelectAll();

            return true;
        }

        public bool DeselectAllFeatures()
        {
            morphologyGroup.DeselectAllFeatures();
            for (int i = 0; i < intensityGroups.Count; ++i)
            {
                intensityGroups[i].DeselectAllFeatures();
            }
            for (int i = 0; i < externalGroups.Count; ++i)
            {
                externalGroups[i].DeselectAllFeatures();
            }
            measureOpGroup.DeselectAll();

            return true;
        }

        /// <summary>
        /// Each group receives the same keep-list and decides for itself which of its measurements
        /// to hide.
        /// </summary>
        public void HideAllFeaturesExcept(List<WizardSingleMeasurement> measurementsToKeep)
        {
            morphologyGroup.HideAllMeasurementsExcept(measurementsToKeep);
            for (int i = 0; i < intensityGroups.Count; ++i)
            {
                intensityGroups[i].HideAllMeasurementsExcept(measurementsToKeep);
            }
            for (int i = 0; i < externalGroups.Count; ++i)
            {
                externalGroups[i].HideAllMeasurementsExcept(measurementsToKeep);
            }
            measureOpGroup.HideAllMeasurementsExcept(measurementsToKeep);
        }

        /// <summary>
        /// Only the intensity groups are searched, in list order, and the search stops at the first
        /// group that reports a match, so at most one group is changed; a null name returns false
        /// without searching.
        /// </summary>
        public bool SelectAMorphologyFeature(string featName, int intensityGroupIndex, bool selection)
        {
            if (featName == null) return false;
            for (int i = 0; i < intensityGroups.Count; ++i)
            {
                if (intensityGroups[i].SelectAFeature(featName, selection))
                    return true;
            }

            return false;
        }

        #region ICloneable Members

        /// <summary>
        /// Fills a new default instance, so the manager-built operation group created by that
        /// constructor is replaced by a clone of this one; each group is cloned, so changing the
        /// copy does not change this category's groups.
        /// </summary>
        public object Clone()
        {
            WizardMeasurementCategory clonedObj = new WizardMeasurementCategory();

            clonedObj.categoryName = this.categoryName;

            clonedObj.morphologyGroup = this.morphologyGroup.Clone();

            clonedObj.intensityGroups = new List<WizardMeasurementGroup>();
            for (int i = 0; i < this.intensityGroups.Count; ++i)
            {
                clonedObj.intensityGroups.Add(this.intensityGroups[i].Clone());
            }

            clonedObj.externalGroups = new List<WizardMeasurementGroup>();
            for (int i = 0; i < this.externalGroups.Count; ++i)
            {
                clonedObj.externalGroups.Add(this.externalGroups[i].Clone());
            }

            clonedObj.measureOpGroup = this.measureOpGroup.Clone() as MeasureOpGroup;

            clonedObj.maskName = this.maskName;
            clonedObj.maskIndex = this.maskIndex;

            clonedObj.maskChannelName = this.maskChannelName;
            clonedObj.maskChannelIndex = this.maskChannelIndex;

            clonedObj.isPrimary = this.isPrimary;

            return clonedObj;
        }

        #endregion

        /// <summary>
        /// Pairs groups by index and stops at the shorter list; for example, with three intensity
        /// groups here and two in the other category, the first two are reconfigured and the third
        /// is left as is.
        /// </summary>
        public void Reconfigure(WizardMeasurementCategory otherCategory)
        {
            this.morphologyGroup.Reconfigure(otherCategory.MorphologyGroup);
            for (int i = 0; i < otherCategory.IntensityGroups.Count; ++i)
            {
                if (i >= this.intensityGroups.Count) break;
                this.intensityGroups[i].Reconfigure(otherCategory.IntensityGroups[i]);
            }
            for (int i = 0; i < otherCategory.ExternalGroups.Count; ++i)
            {
                if (i >= this.externalGroups.Count) break;
                this.externalGroups[i].Reconfigure(otherCategory.ExternalGroups[i]);
            }
            // The operation group is replaced outright with a clone rather than reconfigured in
            // place.
            this.measureOpGroup = otherCategory.MeasurementOpGroup.Clone() as MeasureOpGroup;
            this.isPrimary = otherCategory.isPrimary;
        }

        /// <summary>
        /// Sets the parent, then passes this category down to every child group, so the whole
        /// subtree points back to one config.
        /// </summary>
        public void UpdateParentProprogate(WizardMeasurementConfig theParent)
        {
            this.parent = theParent;
            this.morphologyGroup.UpdateParentProprogate(this);
            for (int i = 0; i < intensityGroups.Count; ++i)
            {
                intensityGroups[i].UpdateParentProprogate(this);
            }
            for (int i = 0; i < externalGroups.Count; ++i)
            {
                externalGroups[i].UpdateParentProprogate(this);
            }
            measureOpGroup.UpdateParentProprogate(this);
        }
        #region Exporting

        /// <summary>
        /// For Measurement recipe exporting
        /// </summary>
        /// <returns></returns>
        public string ToExportString()
        {
            // Each line holds delimiter-separated values, and the header lines end with the
            // comment character followed by a label.
            string delimiter = DravoNia.Recipe.RecipeBase.DELIMITER;
            string comment_char = DravoNia.Recipe.RecipeBase.COMMENT_CHAR;

            StringBuilder sb = new StringBuilder();

            // With channel index 1 and an empty channel name, this line comes out as "1",
            // delimiter, "N/A", delimiter, comment char, "Measurement channel".
            sb.Append(MaskChannelIndex);                                                                  // Measurement channel index
            sb.Append(delimiter);
            sb.Append(string.IsNullOrEmpty(MaskChannelName) ? "N/A" : MaskChannelName);                 // Measurement channel name
            sb.AppendLine(delimiter + comment_char + "Measurement channel");

            sb.Append(MaskIndex);                                                                          // Measurement mask index
            sb.Append(delimiter);
            sb.Append(string.IsNullOrEmpty(MaskName) ? "N/A" : MaskName);                                 // Measurement mask name
            sb.AppendLine(delimiter + comment_char + "Measurement mask");

            // The count line and the loop below each read SelectedFeatures, which builds the list
            // again on each read, so the two reads agree only if the selection does not change
            // between them.
            sb.Append(SelectedFeatures.Count);                                                             // Number of measurements
            sb.AppendLine(delimiter + comment_char + "Number of measurements");

            foreach (WizardSingleMeasurement measure in SelectedFeatures)
            {
                sb.Append(measure.ToString());
                sb.Append(delimiter);
                // The given name is replaced by "N/A" when it is empty, is "None" or equals the
                // measurement's own Name; only a distinct custom name is exported.
                sb.Append(string.IsNullOrEmpty(measure.GivenName) || measure.GivenName.Equals("None") || 
                    measure.GivenName.Equals(measure.Name) ? 
                    "N/A" : measure.GivenName);
                sb.AppendLine();
            }

            return sb.ToString();
        }
        #endregion
    }
}
