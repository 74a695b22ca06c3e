using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Properties;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// A ListBox that supports editable item text.
    /// </summary>
    /// <remarks>
    /// This control allows control item text modification and trigger event, similar to the editable treeview node.
    /// </remarks>
    public class EditableListBox 
        : ListBox
    {
        #region Properties

        /// <summary>
        /// Item text changing delegate
        /// </summary>
        public event System.ComponentModel.CancelEventHandler ItemTextChanging;

        /// <summary>
        /// Item text changed delegate
        /// </summary>
        public event System.ComponentModel.CancelEventHandler ItemTextChanged;

        /// <summary>
        /// Edit enabled
        /// </summary>
        public bool EditEnabled = true;

        #endregion //Properties


        #region Fields

        /// <summary>
        /// Edit state
        /// </summary>
        protected bool isEditing = false;

        /// <summary>
        /// Offset of the edit box within the item rectangle
        /// </summary>
        private static int delta;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Textbox control for item text edit
        /// </summary>
        protected TextBox editBox = new TextBox();

        public EditableListBox()
        {
            InitializeComponent();
        }

        public EditableListBox(System.ComponentModel.IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }


        #endregion //Fields


        #region Override

        /// <summary>
        /// Handle DoubleClick event
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            // Check edit flag
            if (this.EditEnabled)
            {
                string itemText = null;

                // Invoke text changing delegate
                if (this.ItemTextChanging != null && this.SelectedItem != null)
                {
                    // The text is read only when someone handles ItemTextChanging; otherwise
                    // CreateEditBox reads it itself.
                    itemText = this.SelectedItem.ToString();

                    // Raise ItemTextChaning event before showing text box to update original item text
                    DataCancelEventArgs args = new DataCancelEventArgs(false, itemText);
                    // A handler can cancel the edit or supply different starting text through
                    // Data.
                    this.ItemTextChanging(this, args);

                    // Edit state cancel check, user want to cancel
                    if (args.Cancel)
                        return;

                    // Replacement text is taken only when it differs from the item's text.
                    if (args.Data != null && args.Data.ToString() != itemText)
                        itemText = args.Data.ToString();
                }

                // Show text box to edit
                this.CreateEditBox(itemText);
            }
            else
            {
                // Base double-click behaviour runs only when editing is off; while editing is
                // enabled it is not raised.
                base.OnDoubleClick(e);
            }
        }

        #endregion //Override


        #region Helper Methods

        /// <summary>
        /// Create text box to edit
        /// </summary>
        /// <param name="itemText">Item text to show</param>
        private void CreateEditBox(string itemText)
        {
            // Exit when no item select
            if (this.SelectedIndex < 0)
                return;
            
            // Get item rectangle && edit state
            Rectangle rect = this.GetItemRectangle(this.SelectedIndex);
            // A null here means no handler supplied text, so the item's own text is shown.
            if (itemText == null)
                itemText = this.SelectedItem.ToString();
            this.isEditing = true;

            // Setup text box
            this.editBox.Location = new Point(rect.X + delta, rect.Y + delta);
            // The box is shrunk by the same offset it is moved down, so it stays inside the item
            // rectangle.
            this.editBox.Size = new Size(rect.Width, rect.Height - delta);
            this.editBox.Show();
            // Each edit adds the box again; the handlers below are detached before being attached,
            // so each fires once per key or focus loss.
            this.Controls.AddRange(new Control[] { this.editBox });
            this.editBox.Text = itemText;

            // Set focus
            this.editBox.Focus();
            this.editBox.SelectAll();
            this.editBox.KeyPress -= new KeyPressEventHandler(EditOver);
            this.editBox.LostFocus -= new EventHandler(FocusOver);
            this.editBox.KeyPress += new KeyPressEventHandler(EditOver);
            this.editBox.LostFocus += new EventHandler(FocusOver);
        }

        /// <summary>
        /// Lose focus event handler
        /// </summary>
        private void FocusOver(object sender, EventArgs e)
        {
            // Only handle event during editing
            if (!this.isEditing)
                return;

            // Lost focus, apply change
            this.applyChange();
        }

        /// <summary>
        /// Key press event handler
        /// </summary>
        private void EditOver(object sender, KeyPressEventArgs e)
        {
            // Only handle event during editing
            if (!this.isEditing)
                return;

            // Enter
            if (e.KeyChar == '\r')
            {
                // Enter accepts the text; a cancelled ItemTextChanged keeps the box open for
                // further editing.
                this.applyChange();
            }
            // Esc
            else if (e.KeyChar == 27)
            {
                // Escape discards the text and raises no event.
                this.isEditing = false;
                this.editBox.Hide();
            }
        }

        /// <summary>
        /// Accept item text change
        /// </summary>
        private void applyChange()
        {
            // Invoke text changed delegate
            if (this.ItemTextChanged != null)
            {
                // Raise ItemTextChanged event before setting up new item text
                DataCancelEventArgs args = new DataCancelEventArgs(false, this.editBox.Text);
                // The event only reports the new text; this control never writes it back to the
                // item, so handlers must do that.
                this.ItemTextChanged(this, args);

                // Cancel item text change, user want to cancel
                if (args.Cancel)
                    return;
            }

            // Reset edit state to normal
            this.isEditing = false;
            // Hiding the box removes focus, but isEditing is already false, so FocusOver does not
            // apply the change a second time.
            this.editBox.Hide();                
        }

        #endregion //Helper Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
