/*
 * Shows a channel selection set as a toolbar button whose text names the selected channels and
 * which opens a menu of choices when clicked. PopulateChannelMenu rebuilds that menu with check
 * images taken from the set's current state. It runs on construction, on each click and whenever
 * the set's target FOV changes. Menu clicks go to HandleChannelChanged, which edits the set,
 * refreshes the button text and raises ChannelSelectionChanged.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using ValbeVio.MainGUI.Utility;

namespace ValbeVio.MainGUI.Controls
{
	/// <summary>
	/// A tool strip button that manages a channel selection set. It will create and display a
	/// tooltip that always stays in sync with the current set of selected channels.
	/// </summary>
	public class ChannelSelectionSetDropdown : ToolStripButton, IDisposable
	{
		/// <summary>
		/// Created in the constructor and only read through Set, so the FOV handler hooked there
		/// stays on the same set.
		/// </summary>
		private ChannelSelectionSet set;
		public ChannelSelectionSet Set
		{
			get
			{
				return this.set;
			}
			private set
			{
			}
		}
		
		protected ToolStripDropDownMenu channelMenu;

		/// <summary>
		/// Base tool strip button, with no image.
		/// </summary>
		public ChannelSelectionSetDropdown() : 
			base(string.Empty, Properties.Resources.SmallDownArrow.ToBitmap())
		{
			this.set = new ChannelSelectionSet();
			this.channelMenu = new ToolStripDropDownMenu();

			this.AutoSize = false;
			this.ImageAlign = ContentAlignment.MiddleLeft;
			this.TextAlign = ContentAlignment.MiddleLeft;
			this.ToolTipText = "Channels";
			this.Width = 200;

			this.PopulateChannelMenu();

			// Removing the handler before adding it keeps it attached once, never twice.
			this.Set.TargetFOVChanged -= new EventHandler(HandleTargetFOVChanged);
			this.Set.TargetFOVChanged += new EventHandler(HandleTargetFOVChanged);
		}

		protected void PopulateChannelMenu()
		{
			// Items are cleared and rebuilt on every call, so the check images always follow the
			// set rather than earlier menus.
			this.channelMenu.Items.Clear();
			if (this.Set.FOV != null)
			{
				this.channelMenu.Items.Add(new ToolStripMenuItem("All",
					this.Set.IsAllSelected() ? 
					Properties.Resources.Checked.ToBitmap() : null, 
					new EventHandler(this.HandleChannelChanged)));
				this.channelMenu.Items.Add(new ToolStripMenuItem("RGB",
					this.Set.IsRGBSelected() ? 
					Properties.Resources.Checked.ToBitmap() : null, 
					new EventHandler(this.HandleChannelChanged)));
				this.channelMenu.Items.Add(new ToolStripMenuItem("None",
					this.Set.IsNoneSelected() ? 
					Properties.Resources.Checked.ToBitmap() : null, 
					new EventHandler(this.HandleChannelChanged)));
				// Each channel item carries its index i in Tag. All, RGB and None have no Tag, and
				// HandleChannelChanged uses this to tell the two kinds apart.
				for (int i = 0; i < this.Set.FOV.Channels.Count; i++)
				{
					DravoNia.Imaging.Image image = this.Set.FOV.Channels[i] as DravoNia.Imaging.Image;
					ToolStripMenuItem selectMenuItem = new ToolStripMenuItem(image.Name,  this.Set.IsSelected(i) ?  Properties.Resources.Checked.ToBitmap() : null,
						new EventHandler(this.HandleChannelChanged));
					selectMenuItem.Tag = i;
					this.channelMenu.Items.Add(selectMenuItem);
				}
			}
			else
			{
				// With no FOV there are no channels to offer, so only a checked None entry is
				// shown.
				this.channelMenu.Items.Add(new ToolStripMenuItem("None",
					Properties.Resources.Checked.ToBitmap(),
					new EventHandler(this.HandleChannelChanged)));
			}
			this.Text = this.Set.GetSelectedChannelName();
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);

			this.PopulateChannelMenu();
			// Opens under the button's left edge, 2 pixels below its bottom, in the coordinates of
			// the strip that holds it.
			this.channelMenu.Show(this.GetCurrentParent(),
				this.Bounds.Left, this.Bounds.Bottom + 2);
		}

		protected void HandleTargetFOVChanged(object sender, EventArgs e)
		{
			this.PopulateChannelMenu();
		}

		/// <summary>
		/// Handle a change in the selected channel (either to no channel,
		/// a specific channel, RBG or all)!
		/// </summary>
		protected void HandleChannelChanged(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			if (item != null)
			{
				// The Tag test comes first, so a channel item toggles its own channel even if it
				// is named All, RGB or None. For example, clicking the item tagged 2 while channel
				// 2 is selected deselects it.
				if (item.Tag is int)
				{
					int idx = (int)item.Tag;
					this.Set.SetSelected(idx, !this.Set.IsSelected(idx));
				}
				else if (item.Text == "All")
				{
					this.Set.SelectAll();
				}
				else if (item.Text == "None")
				{
					this.Set.DeselectAll();
				}
				else if (item.Text == "RGB")
				{
					this.Set.SelectRGB();
				}
				// The label is refreshed before listeners are told. The event passes the clicked
				// menu item as sender, not this button.
				this.Text = this.Set.GetSelectedChannelName();

				if (this.ChannelSelectionChanged != null)
				{
					this.ChannelSelectionChanged(sender, e);
				}
			}
		}

		public event EventHandler ChannelSelectionChanged;
	}
}
