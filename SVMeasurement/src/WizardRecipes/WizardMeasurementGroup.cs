/*
 * Holds one measurement group: a group type, a channel name and index, and an ordered list of
 * WizardMeasurementList objects. Almost every member works by walking those lists in order, either
 * adding up their counts or passing a selection, hiding, cloning or reconfiguring call on to each
 * one. A group links upward to its WizardMeasurementCategory and downward to its lists through
 * UpdateParentProprogate. Clone does not copy the parent, so a cloned group has no parent links
 * until UpdateParentProprogate is called on it.
 */
#region IDE Generated Heads And Using
using System;
using System.Windows;
using System.Collections.Generic;
using Wintellect.PowerCollections;

// add reference of SVCell
using SVCell;
using ValbeVio.SVMeasurement;
using ValbeVio.SVMeasurement.Scripts;
using ValbeVio.SVMeasurement.MeasurementOperations;
using ValbeVio.SVMeasurement.FileOperations;
using ValbeVio.SVMeasurement.WizardRecipes;
using ValbeVio.SVMeasurement.WizardRecipes.Utilities;

#endregion

namespace ValbeVio.SVMeasurement.WizardRecipes
{
    /// <summary>
    /// 用於儲存與度量配方有關的類別
    /// </summary>
    [Serializable]
    public class WizardMeasurementGroup
    {
        // 參數區(唯一向WizardMeasurementCategory借的部分)
        protected WizardMeasurementCategory parent = null;
        // 群集類型
        protected string groupType = string.Empty;
        // 度量項目串列
        protected List<WizardMeasurementList> measurementLists =
            new List<WizardMeasurementList>();
        // channel name
        protected string channelName = string.Empty;
        // channel index
        protected int channelIndex = -1;

        // 暫存完整的族群資訊
        protected MeasureOpGroup opGroup = null;

        #region 屬性區
        /// <summary>
        /// parent of this 
        /// </summary>
        public WizardMeasurementCategory Parent
        {
            // Only stores the reference; unlike UpdateParentProprogate it does not relink the
            // contained lists to this group.
            set
            {
                parent = value;
            }
            get
            {
                return parent;
            }
        }
        /// <summary>
        /// 取得或設定群集類型
        /// </summary>
        /// <value>群集類型</value>
        public string GroupType
        {
            set
            {
                groupType = value;
            }
            get
            {
                return groupType;
            }
        }

        /// <summary>
        /// 取得或設定度量項目串列
        /// </summary>
        /// <value>度量項目串列</value>
        public List<WizardMeasurementList> MeasurementLists
        {
            set
            {
                // 如果設定的值是空的
                if (value == null)
                {
                    // A null value empties the current list in place instead of storing null, so
                    // the field stays non-null through this setter, and anyone holding the old
                    // list sees it emptied too.
                    measurementLists.Clear();

                }
                else
                {
                    // The caller's list object becomes the group's own storage, so later changes
                    // made through either reference show up in both.
                    measurementLists = value;
                }
            }
            get
            {
                return measurementLists;
            }
        }

        /// <summary>
        /// 取得或設定群集的 ChannelName
        /// </summary>
        /// <value>群集 ChannelName</value>
        public string ChannelName
        {
            set
            {
                channelName = value;
            }
            get
            {
                return channelName;
            }
        }
        /// <summary>
        /// 取得或設定群集的 ChannelIndex
        /// </summary>
        /// <value>群集 ChannelIndex</value>
        public int ChannelIndex
        {
            set
            {
                channelIndex = value;
            }
            // Reads -1, the field's initial value, until a channel index has been assigned.
            get
            {
                return channelIndex;
            }
        }

        /// <summary>
        /// 取得群集的項目數
        /// </summary>
        /// <value>群集的項目數</value>
        public int ListCount
        {
            get
            {
                // Counts lists, not features: two lists holding 3 and 4 features give ListCount 2
                // and FeatureCount 7.
                return this.measurementLists.Count;
            }
        }
        /// <summary>
        /// 取得 FeatureCount
        /// </summary>
        /// <value>FeatureCount</value>
        public int FeatureCount
        {
            get
            {
                int fCnt = 0;
                // Null entries are skipped, so they add nothing to the total.
                foreach (WizardMeasurementList one in this.measurementLists)
                {
                    if (one != null)
                        fCnt += one.Count;
                }
                return fCnt;
            }
        }

        /// <summary>
        /// 取得所有被選取的項目的數量
        /// </summary>
        /// <value>所有被選取的項目的數量</value>
        public int SelectedFeatureCount
        {
            // An empty group returns 0 early, the same result the loop would give; null lists are
            // skipped.
            get
            {
                // 如果沒有任何清單
                if (this.measurementLists.Count == 0)
                    return 0;

                // 所有的數目
                int features = 0;

                // 陣列中的每一個項目
                foreach (WizardMeasurementList one in this.measurementLists)
                {
                    if (one != null)
                        features += one.SelectedFeatureCount;
                }

                return features;
            }
        }
        /// <summary>
        /// 取得所有SVIP已識別的被選取的項目的數量
        /// </summary>
        /// <value>所有被選取且SVIP已識別的項目的數量</value>
        public int SelectedSupportedFeatureCount
        {
            // Same walk as SelectedFeatureCount, but it sums each list's count of selected
            // features that are also marked as supported.
            get
            {
                // 如果沒有任何清單
                if (this.measurementLists.Count == 0)
                    return 0;

                // 所有的數目
                int features = 0;

                // 陣列中的每一個項目
                foreach (WizardMeasurementList one in this.measurementLists)
                {
                    if (one != null)
                        features += one.SelectedSupportedFeatureCount;
                }

                return features;
            }
        }

        /// <summary>
        /// 取得集合中各個被選取的項目
        /// </summary>
        /// <value>集合中各個被選取的項目</value>
        public List<WizardSingleMeasurement> SelectedFeatures
        {
            get
            {
                // 建構
                List<WizardSingleMeasurement> temp = new List<WizardSingleMeasurement>();

                // 申請
                foreach (WizardMeasurementList one in this.measurementLists)
                {
                    // A new list is built on every read, with each list's selected features
                    // appended in list order, so changing the result does not change the group.
                    temp.AddRange(one.SelectedFeatures);
                }

                return temp;
            }
        }
        #endregion

        #region 建構函式
        /// <summary>
        /// 建立一個量測項目群集
        /// </summary>
        public WizardMeasurementGroup()
        {
            // no implementation
        }

        /// <summary> 
        /// 建立一個量測項目群集，並存入群集類型
        /// </summary>
        /// <param name="type">群集類型</param>
        public WizardMeasurementGroup(string type)
        {
            // Only the type is set; the channel index stays at -1 and the list starts empty.
            groupType = type;
        }

        #endregion

        /// <summary>
        /// 判斷量測項目群集中是否已選取此項目
        /// </summary>
        /// <param name="name">量測項目名</param>
        /// <returns>bool</returns>
        public bool IsSelected(string name)
        {
            // 陣列中的每一個項目
            for (int i = 0; i < measurementLists.Count; i++)
            {
                // Returns as soon as any list reports the name as selected, so later lists are not
                // checked.
                if (measurementLists[i].IsSelected(name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 存入量測項目串列
        /// </summary>
        /// <param name="newList">量測項目串列</param>
        /// <returns>bool</returns>
        public bool Add(WizardMeasurementList newList)
        {
            // A null list is refused with false; a list that is already present is not checked for
            // and can be added twice.
            if (newList == null)
            {
                return false;
            }
            measurementLists.Add(newList);

            return true;
        }

        /// <summary>
        /// 將所有量測項目設為被選取且隱藏
        /// </summary>
        /// <returns>bool</returns>
        public bool SelectAllFeatures()
        {
            // 如果沒有任何清單
            if (measurementLists.Count == 0)
                return true;

            // 陣列中的每一個項目
            for (int i = 0; i < measurementLists.Count; i++)
            {
                // Null lists are skipped; the method returns true whether or not anything was
                // selected.
                if (measurementLists[i] != null)
                    measurementLists[i].SelectAllFeatures();
            }
            return true;
        }

        /// <summary>
        /// 將所有量測項目設為非被選取且不隱藏(回存配方)
        /// </summary>
        /// <returns>bool</returns>
        public bool DeselectAllFeatures()
        {
            // 如果沒有任何清單
            if (measurementLists.Count == 0)
                return true;

            // 陣列中的每一個項目
            for (int i = 0; i < measurementLists.Count; i++)
            {
                // Mirrors SelectAllFeatures: null lists are skipped and the result is always true.
                if (measurementLists[i] != null)
                    measurementLists[i].DeselectAllFeatures();
            }
            return true;
        }

        public void HideAllMeasurementsExcept(List<WizardSingleMeasurement> keep)
        {
            // The same keep collection is passed to every list, so each list decides for itself
            // which of its own measurements to leave visible.
            foreach (WizardMeasurementList wml in measurementLists)
                wml.HideAllMeasurementsExcept(keep);
        }

        /// <summary>
        /// 取得群集的被選取因子
        /// </summary>
        /// <param name="selectedFeatures">集合用來存量測群集因子</param>
        /// <returns>bool</returns>
        public bool GetSelectedFeatures(List<WizardSingleMeasurement> selectedFeatures)
        {
            // A null target is the only case that returns false; an empty group returns true and
            // leaves the target untouched.
            if (selectedFeatures == null)
                return false;

            // 如果沒有任何清單
            if (measurementLists.Count == 0)
                return true;

            // 陣列中的每一個項目
            for (int i = 0; i < measurementLists.Count; i++)
            {
                // The same target collection is handed to each list in order, so results from
                // every list end up in the one collection the caller passed in.
                if (measurementLists[i] != null)
                    measurementLists[i].GetSelectedFeatures(selectedFeatures);
            }
            return true;
        }

        public Set<string> GetSelectedNames()
        {
            // The Set removes names that occur in more than one list: lists selecting {A, B} and
            // {B, C} give {A, B, C}.
            Set<string> jumboSelectedNames = new Set<string>();
            for (int i = 0; i < measurementLists.Count; ++i)
                jumboSelectedNames.UnionWith(measurementLists[i].GetSelectedNames());
            return jumboSelectedNames;
        }

        /// <summary>
        /// 依據名稱來決定是否要suppress
        /// </summary>
        /// <param name="featName">量測項目名稱</param>
        /// <param name="selection">是否要 分析</param>
        /// <returns>bool</returns>
        public bool SelectAFeature(string featName, bool selection)
        {
            // A null name returns false without searching.
            if (featName == null)
                return false;

            for (int i = 0; i < measurementLists.Count; i++)
            {
                // Stops at the first list that accepts the name, so if the name occurs in several
                // lists only the first one is changed.
                if (measurementLists[i].SelectAFeature(featName, selection))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 複製量測群集
        /// </summary>
        /// <returns>WizardMeasurementGroup 新的物件</returns>
        public WizardMeasurementGroup Clone()
        {
            // Copies the type and channel fields; parent and opGroup are not copied and stay null
            // in the new object.
            WizardMeasurementGroup newOne = new WizardMeasurementGroup();

            newOne.groupType = this.groupType;
            newOne.channelName = this.channelName;
            newOne.channelIndex = this.channelIndex;
            for (int i = 0; i < this.measurementLists.Count; i++)
            {
                // The getter returns the clone's own fresh list, so each cloned list is added to
                // the new group and the source's lists are not shared.
                newOne.MeasurementLists.Add(
                    this.measurementLists[i].Clone() as WizardMeasurementList);
            }

            return newOne;
        }
        #region Utility

        public void Reconfigure(WizardMeasurementGroup otherGroup)
        {
            // Lists are paired by position. The loop runs over the other group's count and stops
            // at this group's count, so only the shorter length is used. For example, if the other
            // group has 5 lists and this one has 3, indices 0 to 2 are reconfigured and the rest
            // are ignored.
            for (int i = 0; i < otherGroup.MeasurementLists.Count; ++i)
            {
                if (i >= measurementLists.Count)
                    break;
                measurementLists[i].Reconfigure(otherGroup.MeasurementLists[i]);
            }
        }

        #endregion Utility

        /// <summary>
        /// 更新 parent，並向下傳播
        /// </summary>
        public void UpdateParentProprogate(WizardMeasurementCategory theParent)
        {
            // Sets this group's own parent first, then passes this group down so that each list
            // points back to it.
            parent = theParent;

            for (int i = 0; i < measurementLists.Count; i++)
            {
                measurementLists[i].UpdateParentProprogate(this);
            }
        }
    }
}
