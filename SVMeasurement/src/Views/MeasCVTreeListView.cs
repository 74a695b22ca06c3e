using System;
using System.Collections;
using System.Windows.Forms;

using ValbeVio.MainGUI.Utility;
using DevComponents.DotNetBar;
using DravoNia.Modeling;
using DravoNia.Imaging;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// A UserControl showing the coefficient of variation (CV) of measurement features in a tree list.
    /// </summary>
    public partial class MeasCVTreeListView : UserControl
    {
        public MeasCVTreeListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Updates CV tree list.
        /// </summary>
        /// <param name="groupNames">Group names. Feature sets for up to different channels can be accommodated.</param>
        /// <param name="featNameList">Feature names corresponding to group names.</param>
        /// <param name="featDataList">Feature data corresponding to group names and features.</param>
        /// <param name="uncheckedList">List of unchecked</param>
        /// <returns>True if done.</returns>
        public bool UpdateCV(ArrayList groupNames, ArrayList channelImages, ArrayList featNameList, ArrayList featDBNameList, ArrayList featDataList, ArrayList uncheckedList)
        {
            // Every per-group list is indexed by the same i, so featNameList and featDataList must
            // match in length. featDBNameList is not checked and must be at least as long as
            // featNameList.
            if (groupNames == null || channelImages == null || featNameList == null || featDataList == null ||
                groupNames.Count == 0 || featNameList.Count == 0 || featDataList.Count == 0 ||
                featNameList.Count != featDataList.Count || uncheckedList == null)
            {
                return false;
            }

            // The columns are rebuilt on each call, so any width a user set by dragging is lost.
            cvTreeListView.Items.Clear();
            cvTreeListView.Columns.Clear();
            cvTreeListView.BeginUpdate();

            cvTreeListView.Columns.Add("Measurements");
            cvTreeListView.Columns.Add("CV");
            cvTreeListView.Columns.Add("Boosting Score");
            cvTreeListView.GridLines = false;

            // for each feature set
            for (int i = 0; i < featNameList.Count; i++)
            {
                // Get the feature group name (e.g. Channel B, etc)
                string groupName = (string)groupNames[i];
                // Both the group row text and the reset loop below match on this exact "name
                // (image)" string. The two builds must stay identical.
                string groupText = (string)groupNames[i] + " (" + (channelImages[i] as Image).Name + ")";

                // Get the feature names array 
                string[] featNames = (string[])featNameList[i];
                // Get the database names array 
                string[] featDBNames = (string[])featDBNameList[i];
                // Get the feature data array 
                double[,] featData = (double[,])featDataList[i];
                // Get the unchecked feature set
                bool[] uncheckedFlags = (bool[])uncheckedList[i];

                // One failing group ends the update early. Groups added
                // before it stay in the tree.
                if (!UpdateCVForConfig(groupName, groupText, featNames, featDBNames, featData, uncheckedFlags))
                {
                    cvTreeListView.EndUpdate();
                    return false;
                }
            }
            cvTreeListView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

            //reset unchecked 
            for (int i = 0; i < groupNames.Count; i++)
            {
                // Assumes row i is the i-th group added. A group that fails to match keeps
                // groupIndex 0 and takes its flags from the first group.
                TreeListViewItem grpItem = cvTreeListView.Items[i];
                int groupIndex = 0;
                int j = 0;
                for (j = 0; j < groupNames.Count; j++)
                {
                    string groupText = (string)groupNames[j] + " (" + (channelImages[j] as Image).Name + ")";
                    if (grpItem.Text.Equals(groupText))
                    {
                        groupIndex = j;
                        break;
                    }
                }
                bool[] uncheckedFlags = (bool[])uncheckedList[groupIndex];
                string[] featDBNames = (string[])featDBNameList[groupIndex];

                // Children are matched by database name, not by position. A feature missing from
                // the tree is skipped.
                for (int k = 0; k < featDBNames.Length; k++)
                {
                    for (int m = 0; m < grpItem.Items.Count; m++)
                    {
                        if (grpItem.Items[m].Name.Equals(featDBNames[k]))
                        {
                            // Setting Checked raises ItemChecked. For children this has no
                            // cascade, because their Tag is the group name, not "Config".
                            grpItem.Items[m].Checked = (uncheckedFlags[k]) ? false : true;
                            break;
                        }
                    }
                }
            }
            // Sort the items descending by the CV column
            cvTreeListView.Items.Comparer = new MeasCvTreeListViewItemComparer(1, SortOrder.Descending);
            // Sort errors are swallowed, so the tree keeps its current order rather than failing
            // the update.
            try
            {
                cvTreeListView.Items.Sort(true);
            }
            catch
            {
            }

            resizeColumns();

            cvTreeListView.EndUpdate();

            return true;
        }

        /// <summary>
        /// Shrink the first column so that the first two columns fit
        /// </summary>
        private void resizeColumns()
        {
            if (cvTreeListView.Columns[0].Width + cvTreeListView.Columns[1].Width > cvTreeListView.Width)
            {
                // The 10-pixel margin leaves room for the border or scrollbar. Example: width 250
                // and CV column 60 give a first column of 180.
                cvTreeListView.Columns[0].Width = cvTreeListView.Width - cvTreeListView.Columns[1].Width - 10;
            }
        }

        /// <summary>
        /// Update CV tree for a specific config
        /// </summary>
        /// <param name="groupName">Config name</param>
        /// <param name="featNames">The features set</param>
        /// <param name="featDBNames">The features name used by DB</param>
        /// <param name="featData">The data of features</param>
        /// <param name="isUnchecked">Unchecked list</param>
        public bool UpdateCVForConfig(string groupName, string groupText, string[] featNames, string[] featDBNames, 
                                      double[,] featData, bool[] isUnchecked)
        {
            // Rows of featData are samples and columns are features. Column j pairs with
            // featNames[j] and featDBNames[j].
            if (featNames == null || featData == null || featData.GetLength(0) == 0 ||
                featData.GetLength(1) != featNames.Length)
            {
                return false;
            }
            int rowNum = featData.GetLength(0);

            // Add a config item. Use epxaned icon because we want to have its childrent features
            TreeListViewItem groupItem = new TreeListViewItem(groupText, 0);
            groupItem.Expand();
            groupItem.Name = groupName;
            // The "Config" tag marks group rows. The check handler cascades only from rows
            // carrying it.
            groupItem.Tag = "Config";
            groupItem.ToolTipText = groupItem.Name;

            double[] values = new double[rowNum];

            // add its children
            int cnt = 1;
            foreach (string featName in featNames)
            {
                for (int j = 0; j < rowNum; j++)
                {
                    // cnt is 1-based, so feature n reads column n-1.
                    values[j] = featData[j, cnt - 1];
                }
                double cv = CalculateCV(values);

                TreeListViewItem childItem = new TreeListViewItem(featName, 1);
                childItem.Name = featDBNames[cnt - 1];
                childItem.Tag = groupName;
                // Very large values, including the float.MaxValue returned for zero mean or no
                // data, switch to exponent format. NaN also fails this test and takes the exponent
                // format.
                if (Math.Abs(cv) < 1E10)
                {
                    childItem.SubItems.Add(cv.ToString("0.0000"));
                    childItem.ToolTipText = childItem.Name + ", CV= " + cv.ToString("0.0000");
                }
                else
                {
                    childItem.SubItems.Add(cv.ToString("0.0000e000"));
                    childItem.ToolTipText = childItem.Name + ", CV= " + cv.ToString("0.0000e000");
                }
                
                groupItem.Items.Add(childItem);
                cnt++;
            }

            //add the group item into the CV tree
            cvTreeListView.Items.Add(groupItem);

            return true;
        }

        /// <summary>
        /// Add a group of features, showing the CV of their boosted data.
        /// </summary>
        public TreeListViewItem AddFeatureGroup(string groupName, string[] featureNames, string[] featureDBNames, string[] featureTooltips, double[][] boostedData)
        { 
            // Add a group
            TreeListViewItem groupItem = new TreeListViewItem(groupName, 0);
            groupItem.Expand();
            groupItem.Name = groupName;
            groupItem.Tag = "Config";
            groupItem.ToolTipText = groupItem.Name;
            cvTreeListView.Items.Add(groupItem);

            // Add group members
            for (int j = featureNames.Length - 1; j >= 0; j--)
            {
                string featName = featureNames[j];
                double cv = CalculateCV(boostedData[j]);

                TreeListViewItem childItem = new TreeListViewItem(featName, 1);
                childItem.Name = featureDBNames[j];
                // Children here carry "Config" too, so checking one runs the cascade over its own
                // (empty) child list.
                childItem.Tag = "Config";
                if (Math.Abs(cv) < 1E10)
                {
                    childItem.SubItems.Add(cv.ToString("0.0000"));
                }
                else
                {
                    childItem.SubItems.Add(cv.ToString("0.0000e000"));
                }
                childItem.ToolTipText = featureTooltips[j];
                groupItem.Items.Add(childItem);
            }
            return groupItem;
        }

        public bool RemoveFeatureGroup(TreeListViewItem item)
        {
            cvTreeListView.Items.Remove(item);
            return true;
        }

        /// <summary>
        /// Update the boosting scores shown last to the features of each group
        /// </summary>
        /// <param name="cbScores">Scores keyed by the feature's database name.</param>
        public bool UpdateCBScores(Hashtable cbScores)
        {
            int colIdxForScores = 2;
             // Only two levels are walked: groups and their direct children.
             foreach (TreeListViewItem item in cvTreeListView.Items)
            {
                foreach (TreeListViewItem childItem in item.Items)
                {
                    // Features without a score keep their old score cell, or none at all.
                    if (cbScores[childItem.Name] != null)
                    {
                        string strScore = cbScores[childItem.Name].ToString();
                        // The score cell is appended only when the row has exactly the name and CV
                        // cells. A shorter row would put the score in the CV column.
                        if (childItem.SubItems.Count <= colIdxForScores)
                        {
                            childItem.SubItems.Add(strScore);
                        }
                        else
                        {
                            childItem.SubItems[colIdxForScores].Text = strScore;
                        }
                    }
                }
            }

            // After scores arrive, the order switches from CV to score, highest first.
            cvTreeListView.Items.Comparer = new MeasCvTreeListViewItemComparer(2, SortOrder.Descending);
            try
            {
                cvTreeListView.Items.Sort(true);
            }
            catch
            {
            }
            resizeColumns();
            return true;
        }


        /// <summary>
        /// Calculate the cv for values
        /// </summary>
        /// <param name="values">The values</param>
        /// <returns>cv</returns>
        private double CalculateCV(double[] values)
        {
            // Empty input returns float.MaxValue, which the display treats as "too large".
            if (values == null || values.Length == 0)
            {
                return float.MaxValue;
            }

            //step 1.1. So, for mean
            double sum = 0.0;
            double cnt = 0.0;

            for(int i=0;i<values.Length; i++)
            {
                // Values of 1E30 or more are treated as missing and left out of both the mean and
                // the count.
                if(values[i]<1E30)
                {
                    sum += values[i];
                    cnt++;
                }
            }

            double mean = 0.0;
            if (cnt > 0.0)
            {
                mean = sum / cnt;
            }
            else
            {
                // NaN means every value was missing.
                return double.NaN;
            }

            sum = 0.0;
            for(int i=0;i<values.Length; i++)
            {
                if(values[i]<1E30)
                {
                    sum += (values[i] - mean) * (values[i] - mean);
                }
            }

            //step 1.2. SD
            double variance = (sum)/(cnt);
            double sd = Math.Sqrt(variance);

            // A zero mean would divide by zero, so float.MaxValue is returned instead.
            double cv = (mean == 0.0) ? float.MaxValue : (sd / mean);

            return cv;
        }

        /// <summary>
        /// Clear up the tree
        /// </summary>
        public void Clear()
        {
            cvTreeListView.Items.Clear();
        }

        /// <summary>
        /// Handle checked status change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cvTreeListView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            string tag = (string)e.Item.Tag;
            // A row with a null Tag would throw here. All rows built in this class get a Tag.
            if (tag.Equals("Config"))
            {
                bool isChecked = e.Item.Checked;
                TreeListViewItem gItem = e.Item as TreeListViewItem;
                foreach (TreeListViewItem cItem in gItem.Items)
                {
                    // The value is compared before it is set, which skips a redundant ItemChecked
                    // event for each child.
                    if (cItem.Checked != isChecked) 
                    {
                        cItem.Checked = isChecked;
                    }
                }
            }
        }


        /// <summary>
        /// This class is to sort on a particular column using number if possible.
        /// </summary>
        private class MeasCvTreeListViewItemComparer : ITreeListViewItemComparer
        {
            private int column;
            private SortOrder sortorder = SortOrder.Ascending;

            public SortOrder SortOrder
            {
                get
                {
                    return sortorder;
                }
                set
                {
                    sortorder = value;
                }
            }

            public int Column
            {
                get
                {
                    return column;
                }
                set
                {
                    column = value;
                }
            }

            public MeasCvTreeListViewItemComparer(int column, SortOrder order)
            {
                this.column = column;
                this.sortorder = order;
            }

            public int Compare(object x, object y)
            {
                TreeListViewItem tvx = (TreeListViewItem)x;
                TreeListViewItem tvy = (TreeListViewItem)y;

                int result = 0;

                // A row missing the column always returns 1, before any order is applied. The
                // result depends on argument order, so those rows do not sort stably.
                if (column >= tvx.SubItems.Count || column >= tvy.SubItems.Count)
                {
                    return 1;
                }
                else if (column == 0)
                {
                    // Upper-casing first gives an ordinal comparison that ignores letter case.
                    result = string.CompareOrdinal(tvx.Text.ToUpper(), tvy.Text.ToUpper());
                }
                else 
                {
                    try
                    {
                        // Cells are parsed as numbers so that "10" sorts after "9". Text that
                        // fails to parse falls back to an ordinal string comparison.
                        result = (double.Parse(tvx.SubItems[column].Text)).CompareTo(double.Parse(tvy.SubItems[column].Text));
                    }
                    catch (FormatException)
                    {
                        result = string.CompareOrdinal(tvx.SubItems[column].Text.ToUpper(), tvy.SubItems[column].Text.ToUpper());
                    }
                    catch
                    {
                        //do not change order
                    }                    	
                }

                //Sort
                if (sortorder == SortOrder.Ascending)
                {
                    return result;
                }
                else
                {
                    return -result;
                }
            }
        }
    }
}
