/*
 * Builds a window that lists history records in a five-column details view. Rows are sorted by
 * their dictionary timestamp key, not by each record's own Time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DravoNia.Imaging.History;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>Lists a field's processing history, oldest first.</summary>
    public class ActionHistoryViewer : Form
    {
        public ActionHistoryViewer(string name, Dictionary<DateTime, ActionHistoryRecord> history)
        {
            Text = "Action History - " + name;
            Width = 700;
            Height = 400;
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            list.Columns.Add("Time", 140);
            list.Columns.Add("Source", 90);
            list.Columns.Add("Operation", 150);
            list.Columns.Add("Applied To", 120);
            list.Columns.Add("Details", 300);
            // A null history leaves only the column headers. Because rows are ordered by key, a
            // record whose Time differs from its key is still placed by the key.
            if (history != null)
                foreach (var record in history.OrderBy(kv => kv.Key).Select(kv => kv.Value))
                    list.Items.Add(new ListViewItem(new[] {
                        record.Time.ToString("G"), record.Source.ToString(), record.Operation, record.AppliedToName, record.Details }));
            Controls.Add(list);
        }
    }
}
