/*
 * Menu item that acts as a radio button among items of the same parent that share its Group
 * string. A click toggles it through SetChecked. Checking unchecks the rest of the group;
 * unchecking falls back to the item tagged UncheckToTag. The static helpers find an item by Tag
 * anywhere in a menu tree and set its state.
 */
namespace ValbeVio.MainGUI.Utility
{
	public class RadioToolStripMenuItem : System.Windows.Forms.ToolStripMenuItem
	{
		private string group;

		private object uncheckto;

		public string Group
		{
			get
			{
				return group;
			}
			set
			{
				group = value;
			}
		}

		public object UncheckToTag
		{
			get
			{
				return uncheckto;
			}
			set
			{
				uncheckto = value;
			}
		}

		public RadioToolStripMenuItem(string text, System.EventHandler onClick)
			: this(text, null, onClick)
		{
		}

		public RadioToolStripMenuItem(string text, string group, System.EventHandler onClick)
			: base(text, null, onClick)
		{
			this.group = group;
		}

		public RadioToolStripMenuItem(string text, string group, object tag, object tagDefault, bool uncheckToDefault, System.EventHandler onClick)
			: base(text, null, onClick)
		{
			this.group = group;
			base.Name = text;
			base.Tag = tag;
			// The item starts checked only when its tag equals the default tag. If
			// uncheckToDefault is set, that default becomes the fallback for unchecking.
			base.Checked = tag != null && tag.Equals(tagDefault);
			if (uncheckToDefault)
			{
				UncheckToTag = tagDefault;
			}
		}

		public void SetChecked(bool check = true)
		{
			if (base.Checked == check)
			{
				return;
			}
			// Unchecking is refused unless a fallback tag is set and differs from this item's tag.
			// Otherwise each group member is checked exactly when its Tag equals the fallback.
			// Example: with items tagged 1 and 2 and fallback 1, unchecking item 2 checks item 1,
			// while unchecking item 1 leaves it checked.
			if (base.Checked)
			{
				if (uncheckto == null || uncheckto.Equals(base.Tag))
				{
					return;
				}
				foreach (System.Windows.Forms.ToolStripItem item in base.Parent.Items)
				{
					RadioToolStripMenuItem radioToolStripMenuItem = item as RadioToolStripMenuItem;
					if (radioToolStripMenuItem != null && radioToolStripMenuItem.group == group)
					{
						radioToolStripMenuItem.Checked = uncheckto.Equals(radioToolStripMenuItem.Tag);
					}
				}
				return;
			}
			// Both loops read Parent.Items, so the item must belong to a ToolStrip. Only direct
			// siblings are changed.
			foreach (System.Windows.Forms.ToolStripItem item2 in base.Parent.Items)
			{
				RadioToolStripMenuItem radioToolStripMenuItem2 = item2 as RadioToolStripMenuItem;
				if (radioToolStripMenuItem2 != null)
				{
					if (radioToolStripMenuItem2 == this)
					{
						radioToolStripMenuItem2.Checked = true;
					}
					else if (radioToolStripMenuItem2.group == group)
					{
						radioToolStripMenuItem2.Checked = false;
					}
				}
			}
		}

		protected override void OnClick(System.EventArgs e)
		{
			// The state changes before base.OnClick, so Click handlers see the new Checked value.
			SetChecked(!base.Checked);
			base.OnClick(e);
		}

		public static void SetChecked(System.Windows.Forms.ToolStrip menu, object tag, bool check = true)
		{
			RadioToolStripMenuItem radioToolStripMenuItem = Find(menu, tag);
			if (radioToolStripMenuItem != null)
			{
				radioToolStripMenuItem.SetChecked(check);
			}
		}

		public static RadioToolStripMenuItem Find(System.Windows.Forms.ToolStrip menu, object tag)
		{
			RadioToolStripMenuItem result;
			if (!Find(menu.Items, tag, out result))
			{
				return null;
			}
			return result;
		}

		public static bool Find(System.Windows.Forms.ToolStripItemCollection items, object tag, out RadioToolStripMenuItem result)
		{
			result = null;
			// Depth-first search through drop-down submenus. The out value is only meaningful when
			// true is returned.
			foreach (object item in items)
			{
				result = item as RadioToolStripMenuItem;
				if (result != null && result.Tag != null && result.Tag.Equals(tag))
				{
					return true;
				}
				System.Windows.Forms.ToolStripMenuItem toolStripMenuItem = item as System.Windows.Forms.ToolStripMenuItem;
				if (toolStripMenuItem != null && Find(toolStripMenuItem.DropDownItems, tag, out result))
				{
					return true;
				}
			}
			return false;
		}
	}
}
