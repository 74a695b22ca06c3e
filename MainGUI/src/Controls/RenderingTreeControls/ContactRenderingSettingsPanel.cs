/*
 * Lists the contacts for one channel, mask and time point in a grid, and controls how visible and
 * opaque they are in the active recognition frame's volume renderer. The constructor and
 * UpdateContacts fill a BindingList of ContactBinding wrappers that the grid is bound to. A
 * CurrencyManager suspends binding while the list or the rows change. Show, Hide and the opacity
 * slider act on one of two scopes: the selected rows, through per-mask renderer calls keyed by
 * contact ID, or all time points, by pushing the shared RenderSettingsModel to the renderer. Cell
 * colors mirror this state, and selecting rows moves the slider to the opacity stored in the last
 * selected row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.MainGUI.Controls.RenderingTreeControls
{
    /// <summary>
    /// This control gives a detailed view of the contacts being rendered and the ability to edit them.
    /// 
    /// How to access: [[File:Icon_ContactRenderingSettings.png]]
    /// 
    /// [[File:ContactRenderingSettings_Example.png]]
    /// 
    /// </summary>
    [DravoNia.Modeling.Documentation.Documentation("Contact Rendering Settings Panel",
            Category = "Controls",
            Summary = "\r\n" +
            "This control gives a detailed view of the contacts being rendered and the ability to edit them.\r\n\r\n" +
            "How to access: [[File:Icon_ContactRenderingSettings.png]]\r\n\r\n" +
            "[[File:ContactRenderingSettings_Example.png]]",
            Actions = "\r\n" + 
            "*Using this control:\r\n" +
            "*# Apply to...\r\n" +
            "*#* Selected : Applies the changes from Show/Hide and Opacity to only the selected contacts\r\n" +
            "*#* All T : Applies the changes from Show/Hide and Opactity to all contacts on all T's of the given channel\r\n" +
            "*# Show/Hide enables or disables the rendering of the given contacts\r\n" +
            "*# Opacity sets the transparency of the given contacts defaults to 65 with a range from {0..100}\r\n" +
            "*Contact Values\r\n" +
            "*# Centroid gives the center location of the given contact\r\n" +
            "*# Opacity gives the transparency value of the given contact\r\n" +
            "*# Color shows the current color of the given contact\r\n",
            Misc = "\r\n\r\n")]
    public partial class ContactRenderingSettingsPanel : UserControl
    {
        /// <summary>
        /// Renderer-scale opacity (0 to 1). It matches the slider's default of 65 after the scroll
        /// handler divides by 100.
        /// </summary>
        public static readonly float CONTACT_DEFAULT_OPACITY = (float)0.65;
        /// <summary>
        /// Sentinel outside the 0 to 1 range. UpdateModelOpacity stores it when contacts are not
        /// shown and swaps it back to the default when they are shown again.
        /// </summary>
        public static readonly float CONTACT_HIDDEN_OPACITY = -1;

        /// <summary>
        /// Row object for the grid. Its public properties (Centroid, Opacity, Color) become the
        /// grid's columns when the grid is bound to the list. The methods stay out of the grid and
        /// give the handlers access to the underlying contact.
        /// </summary>
        private class ContactBinding
        {
            ContactFeature contact;
            int opacity;
            Point3F tempCentroid;

            public ContactBinding(ContactFeature inContact)
            {
                contact = inContact;
                tempCentroid = new Point3F(0, 0, 0);
                // Raw slider units, not the 0 to 1 renderer scale. The value is in range for
                // transSlider.Value, which contactDataGrid_SelectionChanged copies it into.
                opacity = 65;
            }

            public ContactFeature GetContact()
            {
                return contact;
            }

            public Point3F Centroid
            {
                get
                {
                    return tempCentroid;
                }
            }

            public int Opacity
            {
                get
                {
                    return opacity;
                }
                set
                {
                    opacity = value;
                }
            }

            /// <summary>
            /// The bound text is always empty, so the column shows no text. The contact's color
            /// appears only through the cell background set in contactDataGrid_RowsAdded and the
            /// Show handler.
            /// </summary>
            public string Color
            {
                get
                {
                    return "";
                }
                set
                {
                }
            }

            /// <summary>
            /// Reads the color straight from the wrapped contact. SetColor writes through to the
            /// contact, not to a copy.
            /// </summary>
            public System.Drawing.Color GetColor()
            {
                return contact.Color;
            }

            public void SetColor(System.Drawing.Color c)
            {
                contact.Color = c;
            }

        }

        /// <summary>
        /// ContactBinding does not raise property-change notifications. Changing Opacity on an item
        /// therefore does not update the grid by itself, which is why the scroll handler calls
        /// Refresh.
        /// </summary>
        private BindingList<ContactBinding> contactObjects;
        /// <summary>
        /// Taken from the grid's BindingContext for contactObjects. Suspending it keeps the grid
        /// from reacting to each item while the list is cleared and refilled.
        /// </summary>
        CurrencyManager currManager;
        private RenderSettingsModel settings;

        /// <summary>
        /// Overwritten in the constructor and never changed afterwards. UpdateContacts changes only
        /// the mask index and the time point.
        /// </summary>
        private int channelIndex = -2;
        private int tFrame = -1;
        private int currMaskIndex = -1;

        /// <summary>
        /// Set in the constructor by matching DataPropertyName "Color". Both RowsAdded and the Show
        /// handler rely on it to tell the color cell apart from the others.
        /// </summary>
        int colorColumnIndex;
        private const string DIALOG_ICON = "[[File:Icon_ContactRenderingSettings.png]]";
        private const string DIALOG_EXAMPLE = "[[File:ContactRenderingSettings_Example.png]]";

        /// <summary>
        /// Builds the grid from ImagingUtility.GetContacts using the given channel, mask and time
        /// point. Each contact found becomes one row.
        /// </summary>
        public ContactRenderingSettingsPanel(Field fov, int chanIndex, int maskIndex, int t, RenderSettingsModel set)
        {

            InitializeComponent();

            contactObjects = new BindingList<ContactBinding>();

            channelIndex = chanIndex;
            tFrame = t;

            settings = set;
            // The settings object is shared with the caller, so tagging it as a contact setting
            // changes it for the caller too.
            settings.Type = NodeTag.NodeTypes.Contact;
            settings.Shown = set.Shown;

            currMaskIndex = maskIndex;

            List<ContactFeature> result = ImagingUtility.GetContacts(fov, channelIndex, currMaskIndex, tFrame);

            foreach (ContactFeature a in result)
            {
                contactObjects.Add(new ContactBinding(a));
            }

            // Binding the data source generates the grid columns. The column scan below must run
            // after this line, or it would find no columns to inspect.
            contactDataGrid.DataSource = contactObjects;
            currManager = (CurrencyManager)contactDataGrid.BindingContext[contactObjects];

            //Find index of color column to allow row updating
            for (int i = 0; i < contactDataGrid.Columns.Count; i++)
            {
                if (contactDataGrid.Columns[i].DataPropertyName.Equals("Color"))
                {
                    colorColumnIndex = i;
                    contactDataGrid.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
                }
                else
                {
                    contactDataGrid.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
            }

            groupBox.Text = "Contact Rendering Settings: " + contactDataGrid.Rows.Count + " contacts";
        }

        public RenderSettingsModel Settings
        {
            get { return settings; }
            set
            {
                settings = value;
            }
        }

        /// <summary>
        /// Only the channel is fixed for the panel's lifetime; the mask and time point can change
        /// through UpdateContacts.
        /// </summary>
        public int GetChannelIndex()
        {
            return channelIndex;
        }

        /// <summary>
        /// Reloads contacts for a new mask or time point on the same channel.
        /// </summary>
        public void UpdateContacts(Field fov, int maskIndex, int t, bool skipReturnCheck)
        {
            this.tFrame = t;
            this.currMaskIndex = maskIndex;
            List<ContactFeature> result = ImagingUtility.GetContacts(fov, channelIndex, currMaskIndex, tFrame);
            // Skips the rebuild when the first returned contact is the same object already shown,
            // so the rows and their per-row opacities are kept. An empty result or an empty list
            // always rebuilds. Passing true for skipReturnCheck forces a rebuild.
            if (!skipReturnCheck && result.Count > 0 && contactObjects.Count > 0 && result[0] == contactObjects[0].GetContact())
            {
                
                return;
            }
            // Rebuilding fires RowsAdded for the new rows, which repaints each color cell and
            // refreshes the count in the title.
            currManager.SuspendBinding();
            contactObjects.Clear();
            foreach (ContactFeature a in result)
            {
                contactObjects.Add(new ContactBinding(a));
            }
            currManager.ResumeBinding();

            groupBox.Text = "Contact Rendering Settings: " + contactDataGrid.Rows.Count + " contacts";
        }

        /// <summary>
        /// Returns quietly when no recognition frame is active.
        /// </summary>
        public void UpdateGlobalContact()
        {
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            if (frame == null)
                return;

            // Pushes the shared settings as the global contact setting for this channel. The
            // MaskGlobalUpdate that follows passes 0 as the mask index, not currMaskIndex.
            frame.Viewer.VolumeRenderer.SetGlobalSetting(settings, NodeTag.NodeTypes.Contact, channelIndex);
            frame.Viewer.VolumeRenderer.RefreshManagedRenderables();
            frame.Viewer.VolumeRenderer.MaskGlobalUpdate(this.channelIndex, this.tFrame, 0, NodeTag.NodeTypes.Contact);

        }

        /// <summary>
        /// Keeps Opacity consistent with Shown. For example, if Shown is true and Opacity is -1,
        /// Opacity becomes 0.65; if Shown is false, Opacity is set to -1 whatever it was.
        /// </summary>
        private void UpdateModelOpacity()
        {
            if (settings.Shown)
            {
                settings.Opacity = settings.Opacity == CONTACT_HIDDEN_OPACITY ? CONTACT_DEFAULT_OPACITY : settings.Opacity;
            }
            else
            {
                settings.Opacity = CONTACT_HIDDEN_OPACITY;
            }
        }

        /// <summary>
        /// Sets Shown for all contacts on this channel through the global setting, without touching
        /// per-row grid styles.
        /// </summary>
        public void ToggleContacts(bool on)
        {
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            if (frame == null)
                return;

            // The flag is raised only around the renderer calls and is cleared afterwards, so
            // later global updates through the same settings object do not carry it.
            settings.OnlyEditShow = true;
            settings.Shown = on;
            frame.Viewer.VolumeRenderer.SetGlobalSetting(settings, NodeTag.NodeTypes.Contact, channelIndex);
            frame.Viewer.VolumeRenderer.MaskGlobalUpdate(channelIndex, tFrame, 0, NodeTag.NodeTypes.Contact);
            frame.Viewer.VolumeRenderer.RefreshManagedRenderables();
            settings.OnlyEditShow = false;
        }

        /// <summary>
        /// Runs for every batch of rows the binding adds. SelectionBackColor is set as well so that
        /// a selected row still shows the contact's own color instead of the selection highlight.
        /// </summary>
        private void contactDataGrid_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            for (int r = e.RowIndex; r < e.RowIndex + e.RowCount; r++)
            {
                System.Drawing.Color cellColor = ((ContactBinding)contactDataGrid.Rows[r].DataBoundItem).GetColor();

                contactDataGrid[colorColumnIndex, r].Style.BackColor = cellColor;
                contactDataGrid[colorColumnIndex, r].Style.SelectionBackColor = cellColor;
            }
            groupBox.Text = "Contact Rendering Settings: " + contactDataGrid.Rows.Count + " contacts";
        }

        /// <summary>
        /// Both branches send NewValue to the renderer on the 0 to 1 scale and store the raw
        /// NewValue in the row.
        /// </summary>
        private void transSlider_Scroll_1(object sender, ScrollEventArgs e)
        {
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;

            if (frame == null || frame.Viewer == null)
                return;

            currManager.SuspendBinding();
            if (applyToAllTRadio.Checked)
            {
                // The scroll bar runs 0..109, but with LargeChange at its default of 10 user
                // scrolling tops out at 100, so the value is divided by that reachable range:
                // 65 maps to 0.65 in the renderer, while the row keeps the raw 65.
                float value = ((float)e.NewValue - transSlider.Minimum) / (transSlider.Maximum - transSlider.LargeChange + 1 - transSlider.Minimum);
                settings.Opacity = value;
                settings.DontEditShow = true;
                // This path passes currMaskIndex, whereas UpdateGlobalContact and ToggleContacts
                // pass 0. DontEditShow is raised only for this call.
                frame.Viewer.VolumeRenderer.MaskGlobalUpdate(this.channelIndex, this.tFrame, this.currMaskIndex, NodeTag.NodeTypes.Contact);
                settings.DontEditShow = false;
                // Every row takes the new raw value, so a later selection moves the slider back to
                // it.
                for (int i = 0; i < contactDataGrid.Rows.Count; i++)
                {
                    ((ContactBinding)contactDataGrid.Rows[i].DataBoundItem).Opacity = e.NewValue;
                }
            }
            else
            {
                for (int i = 0; i < contactDataGrid.SelectedRows.Count; i++)
                {
                    // Same mapping as the all-T branch: the renderer gets NewValue over the
                    // reachable range, so 65 becomes 0.65, and the row stores the raw NewValue.
                    float value = ((float)e.NewValue - transSlider.Minimum) / (transSlider.Maximum - transSlider.LargeChange + 1 - transSlider.Minimum);
                    ContactBinding current = ((ContactBinding)contactDataGrid.SelectedRows[i].DataBoundItem);

                    // Uses the contact's own T, while the Show and Hide handlers use the panel's
                    // tFrame.
                    frame.Viewer.VolumeRenderer.SetOpacityForMask(value, current.GetContact().ID.ToString(), current.GetContact().T);
                    ((ContactBinding)contactDataGrid.SelectedRows[i].DataBoundItem).Opacity = e.NewValue;
                }
            }
            currManager.ResumeBinding();
            // Needed because the row objects do not notify the grid, so the Opacity column would
            // otherwise keep showing its old values.
            contactDataGrid.Refresh();
        }

        /// <summary>
        /// Restores the normal look of the affected rows: the contact's color in the Color column
        /// and white in the other cells, undoing the gray applied by Hide.
        /// </summary>
        private void showButton_Click(object sender, EventArgs e)
        {
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            if (frame == null || frame.Viewer == null)
                return;

            currManager.SuspendBinding();
            if (applyToAllTRadio.Checked)
            {
                settings.Shown = true;
                settings.OnlyEditShow = true;
                // OnlyEditShow is set before UpdateGlobalContact and cleared after it, so it
                // applies only to this update.
                UpdateGlobalContact();
                settings.OnlyEditShow = false;
                for (int i = 0; i < contactDataGrid.Rows.Count; i++)
                {
                    for (int j = 0; j < contactDataGrid.Rows[i].Cells.Count; j++)
                    {
                        if (contactDataGrid.Rows[i].Cells[j].ColumnIndex == colorColumnIndex)
                        {
                            contactDataGrid.Rows[i].Cells[j].Style.BackColor = ((ContactBinding)contactDataGrid.Rows[i].DataBoundItem).GetColor();
                        }
                        else
                        {
                            contactDataGrid.Rows[i].Cells[j].Style.BackColor = System.Drawing.Color.White;
                        }
                    }
                }
                // Selects every row to show that all rows were affected. This also raises
                // SelectionChanged, which moves the slider to the last selected row's opacity.
                contactDataGrid.SelectAll();
            }
            else
            {
                for (int i = 0; i < contactDataGrid.SelectedRows.Count; i++)
                {
                    // Shows one contact, identified by its ID string and the panel's time point.
                    frame.Viewer.VolumeRenderer.SetShowForMask(true, ((ContactBinding)contactDataGrid.SelectedRows[i].DataBoundItem).GetContact().ID.ToString(), tFrame);
                    for (int j = 0; j < contactDataGrid.SelectedRows[i].Cells.Count; j++)
                    {
                        if (contactDataGrid.SelectedRows[i].Cells[j].ColumnIndex == colorColumnIndex)
                        {
                            contactDataGrid.SelectedRows[i].Cells[j].Style.BackColor = ((ContactBinding)contactDataGrid.SelectedRows[i].DataBoundItem).GetColor();
                        }
                        else
                        {
                            contactDataGrid.SelectedRows[i].Cells[j].Style.BackColor = System.Drawing.Color.White;
                        }
                    }
                }
            }
            currManager.ResumeBinding();
        }

        /// <summary>
        /// Mirrors the Show handler but paints every cell light gray, including the Color cell, so
        /// hidden rows are visibly distinct until Show restores them.
        /// </summary>
        private void hideButton_Click(object sender, EventArgs e)
        {
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            if (frame == null || frame.Viewer == null)
                return;

            currManager.SuspendBinding();
            if (applyToAllTRadio.Checked)
            {
                settings.OnlyEditShow = true;
                settings.Shown = false;
                UpdateGlobalContact();
                settings.OnlyEditShow = false;
                settings.OnlyEditShow = false;
                for (int i = 0; i < contactDataGrid.Rows.Count; i++)
                {
                    for (int j = 0; j < contactDataGrid.Rows[i].Cells.Count; j++)
                    {
                        // SelectionBackColor is not changed here, so a selected hidden row still
                        // shows its contact color in the Color cell.
                        contactDataGrid.Rows[i].Cells[j].Style.BackColor = contactDataGrid.Rows[i].Cells[j].Style.BackColor = System.Drawing.Color.LightGray;
                    }
                }
                contactDataGrid.SelectAll();
            }
            else
            {
                for (int i = 0; i < contactDataGrid.SelectedRows.Count; i++)
                {
                    frame.Viewer.VolumeRenderer.SetShowForMask(false, ((ContactBinding)contactDataGrid.SelectedRows[i].DataBoundItem).GetContact().ID.ToString(), tFrame);
                    for (int j = 0; j < contactDataGrid.SelectedRows[i].Cells.Count; j++)
                    {
                        contactDataGrid.SelectedRows[i].Cells[j].Style.BackColor = contactDataGrid.SelectedRows[i].Cells[j].Style.BackColor = System.Drawing.Color.LightGray;
                    }
                }
            }
            currManager.ResumeBinding();
        }

        /// <summary>
        /// With a multi-row selection, the slider follows only the last entry in SelectedRows.
        /// </summary>
        private void contactDataGrid_SelectionChanged(object sender, EventArgs e)
        {
            if (contactDataGrid.SelectedRows.Count > 0)
            {
                // Setting Value outside the slider's Minimum to Maximum range (0 to 109) would
                // throw ArgumentOutOfRangeException. The stored values stay in range because they
                // come from the default 65 or from the slider's own NewValue.
                transSlider.Value = ((ContactBinding)contactDataGrid.SelectedRows[contactDataGrid.SelectedRows.Count - 1].DataBoundItem).Opacity;
            }
        }
    }
}
