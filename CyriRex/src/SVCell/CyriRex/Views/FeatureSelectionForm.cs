/*
 * Dialog that lists measurement names with checkboxes, seeded from a parallel array of initial
 * check states. Select All and Clear All set every entry at once. OK only asks the form to close;
 * the FormClosing handler cancels any close while no entry is checked. After closing, callers read
 * the choices as a name-to-checked map through GetFeatureSelectionTable or
 * GetSelectedMeasurements, which build the same pairs in different collection types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DravoNia.Utility;

namespace SVCell.CyriRex.Views
{
    public partial class FeatureSelectionForm : Form
    {
        protected static LogMessenger Msg = new LogMessenger(typeof(FeatureSelectionForm).Name);

        /// <summary>
        /// featureSelection is read at the same positions as features, so it needs at least as many
        /// entries. A null features array leaves the list empty. The list sorts ascending, so the
        /// display order can differ from the array order.
        /// </summary>
        public FeatureSelectionForm(string[] features, bool[] featureSelection)
        {
            InitializeComponent();

            if (features != null)
            {
                for (int i = 0; i < features.Length; i++)
                {
                    ListViewItem item = new ListViewItem(features[i]);
                    item.Checked = featureSelection[i];
                    measSelectionListView.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Select all listed feature to be mining
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectAllButton_Click(object sender, EventArgs e)
        {
            if (measSelectionListView.Items == null || measSelectionListView.Items.Count == 0)
                return;

            foreach (ListViewItem item in measSelectionListView.Items)
            {
                item.Checked = true;
            }
        }

        /// <summary>
        /// Clear all selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deselectAllButton_Click(object sender, EventArgs e)
        {
            if (measSelectionListView.Items == null || measSelectionListView.Items.Count == 0)
                return;

            foreach (ListViewItem item in measSelectionListView.Items)
            {
                item.Checked = false;
            }
        }

        
        /// <summary>
        /// Confirm the selections
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void okButton_Click(object sender, EventArgs e)
        {
            this.Close();
           }

        /// <summary>
        /// Upon form changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void measSelectionListView_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the single headerless column one pixel narrower than the list, so the column
            // tracks the list's width as the form is resized.
            measSelectionListView.Columns[0].Width = measSelectionListView.Width - 1;
        }


        /// <summary>
        /// Returns null rather than an empty table when the list has no entries. If two entries
        /// share a name, they collapse to one key and the later entry's check state wins.
        /// </summary>
        public Hashtable GetFeatureSelectionTable()
        {
            if (measSelectionListView.Items.Count==0)
            {
                return null;
            }

           
            Hashtable FeatureSelectionTable = new Hashtable();
            foreach (var item in measSelectionListView.Items)
            {
                ListViewItem listViewItem = item as ListViewItem;
                if (listViewItem == null) continue;

                FeatureSelectionTable[listViewItem.Text] = listViewItem.Checked;
            }
            return FeatureSelectionTable;
       }

        /// <summary>
        /// Builds the same pairs as GetFeatureSelectionTable, typed as
        /// Dictionary&lt;string,bool&gt;. It likewise returns null for an empty list, and the later
        /// entry wins on duplicate names.
        /// </summary>
        public Dictionary<string, bool> GetSelectedMeasurements()
        {
            if (measSelectionListView.Items.Count == 0)
            {
                return null;
            }

          
            Dictionary<string,bool> newFeatureDetector = new Dictionary<string,bool>();
            foreach (var item in measSelectionListView.Items)
            {
                ListViewItem listViewItem = item as ListViewItem;
                if (listViewItem == null) continue;

                newFeatureDetector[listViewItem.Text] = listViewItem.Checked;
            }

            return newFeatureDetector;
        }

        private void FeatureSelectionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            bool check = false;
            foreach (var item in measSelectionListView.Items)
            {
                ListViewItem listViewItem = item as ListViewItem;
                if (listViewItem == null) continue;

                if (listViewItem.Checked == true)
                {
                    check = true;
                    break;
                }
            }

            // With no checked entry, the close is cancelled and a warning is logged. As a result,
            // a form with an empty list cannot be closed.
            if (!check)
            {
                Msg.Warning("Please select at least one measurement.");
                e.Cancel = true;
                return;
            }
        }

        

    }
}
