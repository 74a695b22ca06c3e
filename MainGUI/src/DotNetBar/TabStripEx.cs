using DevComponents.DotNetBar;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Views.Recipe.Element;
using DravoNia.Imaging;
using DravoNia.Recipe.Models.Cell;
using DravoNia.Utility;
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
namespace ValbeVio.MainGUI.DotNetBar
{
	[Obsolete]
	public class TabStripEx : DevComponents.DotNetBar.TabStrip
	{
		protected bool renameTabItemOnDblClick = true;
		protected bool allowDrag = true;
        protected bool showTabItemCheckbox = false;

        /// <summary>
        /// Occurs only when an empty portion of tabstrip is right-clicked.
        /// </summary>
        public event MouseEventHandler TabStripRightClick;

		public FieldViewer Viewer { get; set; }
		private TextBox nameLabel;
        protected TabItem clickedTabItem = null;
        protected TabItem renamingTabItem = null;
        protected Point mouseDownLocation = Point.Empty;

        public bool AllowDrag
        {
            get { return allowDrag; }
            set { allowDrag = value; }
        }

        public bool ShowTabItemCheckbox
        {
            get
            {
                return showTabItemCheckbox;
            }
            set
            {
                showTabItemCheckbox = value;
            }
        }

		public bool RenameTabItemOnDblClick
		{
			get { return renameTabItemOnDblClick; }
			set { renameTabItemOnDblClick = value; }
		}

        #region Channel Logic


        // This property was brought into circulation because channel tab logic is tricky.
        public bool RGBFirst
        {
            get
            {
                bool hasCombinedChannel = false;
                foreach(var tabItem in Tabs)
                {
                    // The combined tab is recognised only by this exact Name; renaming the item's
                    // Name would shift every channel index below.
                    hasCombinedChannel |= (tabItem as TabItem).Name == "CombinedTabItem";
                }
                // The offset applies only when a combined tab exists, the global setting puts it
                // first, and there is at least one other tab.
                return hasCombinedChannel && GlobalInfo.RGBTabFirst && (Tabs.Count >= 2);
            }
        }

        // This property should be used whenever you need to know how many staging channels you have, excluding the RGB tab
        public int ChanCount
        {
            get
            {
                if (RGBFirst)
                {
                    // With the combined tab first, a strip of 4 tabs holds 3 channels.
                    return Tabs.Count - 1;
                }
                else
                {
                    return Tabs.Count;
                }
            }
        }

        // This is for when you're wondering which index the given tab occupies according to the user
        public int IndexOfChan(TabItem item)
        {
            if (RGBFirst)
            {
                // With the combined tab first, the combined tab itself maps to -1 and a tab not in
                // the strip maps to -2.
                return Tabs.IndexOf(item) - 1;
            }
            else
            {
                return Tabs.IndexOf(item);
            }
        }

        // GetChanAtIndex and GetChanIndex should not be used - use Tabs property directly instead! It's no longer valid to treat the Tabs count as channel count
        [Obsolete]
        public TabItem GetChanAtIndex(int index)
        {
            if (RGBFirst)
            {
                return Tabs[index + 1];
            }
            else
            {
                return Tabs[index];
            }
        }

        // GetChanIndex should not be used - use Tabs property directly instead!
        [Obsolete]
        public int GetChanIndex(TabItem item)
		{
			if (RGBFirst)
			{
				return Tabs.IndexOf(item) - 1;
			}
			else
			{
				return Tabs.IndexOf(item);
			}
		}

        // Selection changed event handler needs to know which channel tab is selected to take appropriate action
		public TabItem SelectedChanTab
		{
			get
			{
				// An index equal to Tabs.Count passes this check and would throw on the indexer.
				if (SelectedTabIndex > Tabs.Count || SelectedTabIndex == -1)
				{
					return null;
				}

				return Tabs[SelectedTabIndex];
			}
		}

        // Selection changed event handler needs to know which channel tab is selected to take appropriate action
        public int SelectedChanTabIndex
		{
			get
			{
				if (RGBFirst)
				{
					// -1 means nothing is selected and is kept as -1 rather than shifted to -2;
					// selecting the combined tab gives -1 as well.
					return (SelectedTabIndex != -1 ) ? SelectedTabIndex - 1 : -1;
				}
				else
				{
					return SelectedTabIndex;
				}
			}
			set
			{
				if (RGBFirst)
				{
					// Channel index 0 selects the second tab when the combined tab is first.
					SelectedTabIndex = value + 1;
				}
				else
				{
					SelectedTabIndex = value;
				}
			}
		}

        #endregion

		/// <summary>
		/// Occurs when a TabItem is left-clicked, before the click is processed (can be cancelled)
		/// </summary>
		public event CancelEventHandler BeforeTabItemClick;

        /// <summary>
        /// Occurs when a TabItem is left-clicked.
        /// </summary>
        public event MouseEventHandler TabItemClick;
		/// <summary>
		/// Occurs when a TabItem is right-clicked.
		/// </summary>
		public event MouseEventHandler TabItemRightClick;
        /// <summary>
        /// Occurs when TabItem is double clicked
        /// </summary>
        public event MouseEventHandler TabItemMouseDoubleClick;
		/// <summary>
		/// Occurs when the TabItem name has changed.
		/// </summary>
		public event EventHandler TabItemRenamed;
        /// <summary>
        /// Occurs when the TabItem check state has changed.
        /// </summary>
        public event EventHandler TabItemCheckChanged;

        /// <summary>
        /// For some reason, creating a ImageList() in the constructor and assigning it to CheckBoxImageList is
        /// leaving the image index unassigned in TabItems - so we pull the image list up here to the class for now
        /// </summary>
        protected static ImageList checkBoxImageList = new ImageList();

        public TabStripEx()
        {
            // The image list is static and shared by all strips, so images are added only by the
            // first instance; the checked state depends on the "checked" and "unchecked" keys
            // existing.
            if (checkBoxImageList.Images.Count <= 0)
            {
                checkBoxImageList.ImageSize = Resource.expanded.Size;
                checkBoxImageList.Images.Add("unchecked", Resource._unchecked);
                checkBoxImageList.Images.Add("checked", Resource._checked);
                checkBoxImageList.Images.Add("expandedUnchecked", Resource.expanded);
                checkBoxImageList.Images.Add("expandedChecked", Resource.expandedChecked);
                checkBoxImageList.Images.Add("crossout", Resource.crossout);
            }

			this.ImageList = checkBoxImageList;
            // Only the family is replaced; size and style are kept from the inherited font.
            this.Font = new Font("Microsoft Sans Serif", this.Font.SizeInPoints, this.Font.Style);
		}

		/// <summary>
		/// Accepts name change of a tab which is being renamed.
		/// </summary>
		private void nameLabel_LostFocus(object sender, EventArgs e)
		{
			TextBox nameBox = sender as TextBox;
			TabItem tabItem = nameBox.Tag as TabItem;
			acceptTabItemNameChange(tabItem, nameBox);
		}

		/// <summary>
		/// Handles tab name changing as names are typed.
		/// </summary>
		private void nameLabel_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox nameBox = sender as TextBox;
            TabItem tabItem = nameBox.Tag as TabItem;

            switch (e.KeyCode)
            {
                case Keys.Tab:
                case Keys.Return:
                    acceptTabItemNameChange(tabItem, nameBox);
                    break;
                case Keys.Escape:
                    cleanupTabItemNameChange(tabItem, nameBox);
                    break;
            }
        }

		/// <summary>
		/// Do not allow switching tabs while renaming.
		/// </summary>
		private void cancelingTabChangingHandler(object sender, TabStripTabChangingEventArgs e)
		{
			e.Cancel = true;
		}

		/// <summary>
		/// Add a tab to the tabstrip.
		/// </summary>
		public void AddTabItem(TabItem tabItem)
		{
			if (tabItem == null) return;

            // New tabs start unchecked when checkboxes are shown, which also raises
            // TabItemCheckChanged for each added tab.
            if(ShowTabItemCheckbox)
                setTabCheckState(tabItem, false);
            this.Tabs.Add(tabItem);
		}

		/// <summary>
		/// Insert a tab into the tabstrip.
		/// </summary>
		public void InsertTabItem(TabItem tabItem, int index)
		{
			if (tabItem == null) return;

            if (ShowTabItemCheckbox)
                setTabCheckState(tabItem, false);
            this.Tabs.Insert(index, tabItem);
		}

		/// <summary>
		/// Place textbox over tab for renaming.
		/// </summary>
		public void DoRenameTab(TabItem tabItem)
		{
			nameLabel = new TextBox();
			Parent.Controls.Add(nameLabel);
			nameLabel.BorderStyle = BorderStyle.FixedSingle;

			// Tab coordinates are relative to the strip, so they are shifted by the strip's bounds
			// and display origin to place the box in the parent's coordinate space.
			Rectangle tabRected = tabItem.DisplayRectangle;
			tabRected.Offset(Bounds.X, Bounds.Y);
			tabRected.Offset(DisplayRectangle.X, DisplayRectangle.Y);

			nameLabel.Bounds = tabRected;
            // Asterisks are stripped from the text shown for editing, so they do not carry into
            // the new name.
            nameLabel.Text = tabItem.Text.Replace("*", string.Empty);
            nameLabel.Font = tabItem.GetTabFont();

			nameLabel.Focus();
			nameLabel.SelectAll();

			nameLabel.Tag = tabItem;

			// The KeyUp handler is attached to KeyDown, so Return, Tab and Escape act on key
			// press, before the key reaches anything else.
			nameLabel.KeyDown += nameLabel_KeyUp;
			nameLabel.LostFocus += nameLabel_LostFocus;

			nameLabel.BringToFront();

			// Clicks anywhere on the main form commit the rename; this handler must be removed in
			// cleanup or every later form click would try to accept again.
			MainForm.Instance.MouseClick += Parent_MouseClick;
			this.Parent.Refresh();

			// While renaming, tab changes are cancelled so the box cannot end up over a different
			// tab than the one being renamed.
			this.SelectedTabChanging += cancelingTabChangingHandler;
			renamingTabItem = tabItem;
		}

		private void RefreshRenameBoxPosition()
		{
			if (renamingTabItem == null) return;

			Rectangle tabRected = renamingTabItem.DisplayRectangle;
			tabRected.Offset(Bounds.X, Bounds.Y);
			tabRected.Offset(DisplayRectangle.X, DisplayRectangle.Y);

			nameLabel.Bounds = tabRected;
		}

		/// <summary>
		/// Accept the name change when tab rename is in effect.
		/// </summary>
		void Parent_MouseClick(object sender, MouseEventArgs e)
		{
			if (nameLabel == null) return;
            acceptTabItemNameChange(nameLabel.Tag as TabItem, nameLabel);
		}

		/// <summary>
		/// Destroys the tab rename UI.
		/// </summary>
		private void cleanupTabItemNameChange(TabItem tabItem, TextBox nameBox)
		{
			if (tabItem == null || nameBox == null || nameBox.IsDisposed || tabItem.Parent != this)
			{
				return;
			}

			// Cleanup is reached from both accept and Escape, and LostFocus is detached before the
			// box is removed; the guard on IsDisposed and on the tab still belonging to this strip
			// makes a second call a no-op.
			renamingTabItem = null;
			nameBox.LostFocus -= nameLabel_LostFocus;
			Parent.Controls.Remove(nameBox);
			MainForm.Instance.MouseClick -= Parent_MouseClick;

			this.SelectedTabChanging -= cancelingTabChangingHandler;
			nameBox.Dispose();
		}

		/// <summary>
		/// Do rename.
		/// </summary>
		private void acceptTabItemNameChange(TabItem tabItem, TextBox nameBox)
		{
            if (tabItem == null || nameBox == null)
			{
				return;
			}

			// An invalid filename blanks the text, so it takes the same path as an empty name: the
			// old name is kept and only the rename UI is torn down.
			var isValidName = FileUtil.IsValidFilename(nameBox.Text);
			if (!isValidName)
				nameBox.Text = "";

			// A name with restricted characters is discarded
			if (!nameBox.Text.Trim().Equals(""))
			{
                // store text to raise TabItem event
                var oldName = tabItem.Text;
                var newName = nameBox.Text.Trim();

                // Names shorter than four characters are left-padded with spaces to four; "R"
                // becomes "   R", while "Blue" and longer names get no padding. The event receives
                // the unpadded trimmed name.
                int TotalSpace = 4;
                TotalSpace = Math.Max(TotalSpace - newName.Length, 0);
                string space = new string(' ', TotalSpace);
                string newTabItemName = (space + newName);
                tabItem.Text = newTabItemName;

                if (this.TabItemRenamed != null)
				{
					TabItemRenameEventArgs args = new TabItemRenameEventArgs();
                    args.OldName = oldName;
                    args.NewName = newName;
					TabItemRenamed(tabItem, args);
				}
			}
			cleanupTabItemNameChange(tabItem, nameBox);
        }

        /// <summary>
        /// Check for invalid char in tabItem Name 
        /// </summary>
        private bool invalidCharCheck(TabItem tabItem, TextBox nameBox)
        {
            if (tabItem == null || nameBox == null)
            {
                return true;
            }

            char[] InvalidChars = Path.GetInvalidFileNameChars();
            bool isValidChar = false;
            for (int i = 0; i < InvalidChars.Length; i++)
            {
                if (nameBox.Text.Contains(InvalidChars[i].ToString()))
                {
                    isValidChar = true;
                    break;
                }
            }

            return isValidChar;
        }

        /// <summary>
        /// Returns true if the current TabItemEx is "Marked", otherwise false.
        /// </summary>
        private bool isTabChecked(TabItem tabItem)
        {
            // A tab with any other image, such as the expanded or crossout images, reads as
            // unchecked.
            return tabItem.ImageIndex == checkBoxImageList.Images.IndexOfKey("checked");
        }

        /// <summary>
        /// Change the checked state of a tabItem. Checked state is denoted by an image.
        /// </summary>
        private void setTabCheckState(TabItem tabItem, bool isChecked)
        {
            if (tabItem == null)
            {
                return;
            }
            
            if (isChecked)
            {
                tabItem.ImageIndex = checkBoxImageList.Images.IndexOfKey("checked");
            }
            else
            {
                tabItem.ImageIndex = checkBoxImageList.Images.IndexOfKey("unchecked");
            }

            // Raise tabItem checked event
            if (this.TabItemCheckChanged != null)
            {
                // The event is raised with null args, so handlers must not read them.
                TabItemCheckChanged(tabItem, null);
            }
        }

		#region Event Overrides

		protected override void OnResize(EventArgs e)
		{
			// Keeps the rename box over its tab when the strip changes size or position.
			RefreshRenameBoxPosition();

			base.OnResize(e);
		}

		protected override void OnMove(EventArgs e)
		{
			RefreshRenameBoxPosition();

			base.OnMove(e);
		}

        protected virtual void OnTabItemMouseDoubleClick(TabItem tabItem, MouseEventArgs e)
        {
            // Rename needs both the double-click setting and Ctrl held; the double-click event is
            // raised either way.
            bool renameKeyIsDown = (ModifierKeys & Keys.Control) != 0;
            if(renameTabItemOnDblClick && renameKeyIsDown)
            {
                DoRenameTab(tabItem);
            }

            if(TabItemMouseDoubleClick != null)
            {
                TabItemMouseDoubleClick(tabItem, e);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            TabItem tabItem = this.HitTest(e.X, e.Y);

            // Using checkStates to detect the checkbox press was kind of flakey but it seems only the new way works, so call it done and move onto the next
            if (tabItem != null)
            {
                clickedTabItem = tabItem;
                mouseDownLocation = new Point(e.X, e.Y);
                if (e.Button == MouseButtons.Left && ShowTabItemCheckbox)
                {
                    // when we click on, calc bounds of checkbox and compare with region to see if it was within
					var tabRect = tabItem.DisplayRectangle;
					// The hit box is the image-list size placed 3 px right and 2 px down from the
					// tab's top-left; with 16x16 images on a tab at (40, 0) it spans x 43..58, y
					// 2..17. Clicks outside it fall through to normal selection.
					var checkBoxSize = checkBoxImageList.ImageSize;
					Rectangle checkBoxBounds = new Rectangle(tabRect.Left + 3, tabRect.Top + 2, checkBoxSize.Width, checkBoxSize.Height);
					if (checkBoxBounds.Contains(e.Location))
					{
						setTabCheckState(tabItem, !isTabChecked(tabItem));
					}
                }
                else if (e.Button == MouseButtons.Right && this.TabItemRightClick != null)
                {
                    this.TabItemRightClick(tabItem, e);
                }
            }
			else if (e.Button == MouseButtons.Right && this.TabStripRightClick != null)
			{
				this.TabStripRightClick(this, e);
			}

            // Select a tabItem if left button pressed
            bool leftClickOnTab = e.Button == MouseButtons.Left && tabItem != null;
            // A cancelled BeforeTabItemClick skips base handling, so the tab is not selected and
            // TabItemClick is not raised; the checkbox toggle above has already happened.
            if (leftClickOnTab && this.BeforeTabItemClick != null)
            {
                CancelEventArgs cancelEvent = new CancelEventArgs();
                this.BeforeTabItemClick(tabItem, cancelEvent);

                // cancel selection of tabItem
                if (cancelEvent.Cancel)
                {
                    return;
                }
            }

            base.OnMouseDown(e);

            if (leftClickOnTab && this.TabItemClick != null)
            {
                this.TabItemClick(tabItem, e);
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
			var item = HitTest(e.X, e.Y);
			if (item != null)
			{
				OnTabItemMouseDoubleClick(item, e);
				return;
			}
            else if (this.TabLayoutType == eTabLayoutType.FixedWithNavigationBox ||
                this.TabLayoutType == eTabLayoutType.FixedWithNavigationBoxSplit)
            {
                // Double-clicks in the rightmost 35 px are ignored when the layout has a
                // navigation box, so clicks on its buttons do not reach the base handler.
                if (Tabs.Count > 0 && e.X >= this.Right - 35)
                    return;
            }
            
            base.OnMouseDoubleClick(e);
		}

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            //Disable mouse scrolling to prevent visible tab cycling
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if(this.AllowDrag && e.Button == MouseButtons.Left && clickedTabItem != null)
            {
                //Detect drag
                Size dragSize = SystemInformation.DragSize;
                Rectangle dragRectangle = new Rectangle(new Point(mouseDownLocation.X - dragSize.Width / 2, mouseDownLocation.Y - dragSize.Height / 2), dragSize);

                if(!dragRectangle.Contains(e.X, e.Y))
                {
                }
            }
            base.OnMouseMove(e);
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (this.Focused)
            {
                bool retVal = false;

                // if the pressed keys were ctrl + arrow keys
                retVal = base.ProcessCmdKey(ref msg, keyData);

                // if the retVal is already true, return true anyways
                // if the keyData was an arrow key but base.ProcessCmdKey returned false, return true
                if (retVal == false && IsArrowKey(keyData))
                {
                    return true;
                }

                return retVal;
            }
            // When the strip is not focused, command keys are left entirely to other controls.
            return false;
        }

        private bool IsArrowKey(Keys keyData)
        {
            switch(keyData)
            {
                case Keys.Up: return true;
                case Keys.Down: return true;
                case Keys.Left: return true;
                case Keys.Right: return true;
            }
            return false;
        }

        #endregion
    }

    /// <summary>
	/// Arguments for TabItemRenamed event.
	/// </summary>
    public class TabItemRenameEventArgs : EventArgs
    {
        public string OldName = "";
        public string NewName = "";
    }
}
