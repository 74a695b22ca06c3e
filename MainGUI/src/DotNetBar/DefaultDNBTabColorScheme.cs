/*
 * Supplies two shared tab color schemes for DotNetBar tab strips. Each is built the first time its
 * property is read and kept in a protected static field, so later reads return the same instance.
 * Both start from the VS2010TabForm style and then override its colors.
 */
using DevComponents.DotNetBar;
using System.Drawing;

namespace ValbeVio.MainGUI.DotNetBar
{
	public class DefaultDNBTabColorScheme
	{
		static DefaultDNBTabColorScheme()
		{

		}
		/// <summary>
		/// Stays null until VS2005Dock is first read. Because subclasses can reach it, setting it
		/// back to null makes the next read build a fresh scheme.
		/// </summary>
		protected static TabColorScheme vs2005Dock;
		public static TabColorScheme VS2005Dock
		{
			get
			{
				// Every caller gets this one object, so changing one of its colors changes it for
				// all later readers too.
				if (vs2005Dock == null)
				{
					vs2005Dock = new TabColorScheme(eTabStripStyle.VS2010TabForm);

					vs2005Dock.TabBackground = Color.FromArgb(196, 218, 250);
					vs2005Dock.TabBackground2 = Color.FromArgb(253, 254, 255);
					vs2005Dock.TabBorder = Color.White;

					vs2005Dock.TabItemBackground = Color.FromArgb(191, 214, 246);
					vs2005Dock.TabItemBackground2 = Color.FromArgb(191, 214, 246);
					vs2005Dock.TabItemBorder = Color.FromArgb(0, 53, 154);
					vs2005Dock.TabItemBorderDark = Color.FromArgb(117, 166, 241);

					vs2005Dock.TabItemHotBackground = Color.FromArgb(255, 249, 237);
					vs2005Dock.TabItemHotBackground2 = Color.FromArgb(255, 240, 199);
					vs2005Dock.TabItemHotBorder = Color.Navy;
					vs2005Dock.TabItemHotBorderDark = Color.Navy;
					vs2005Dock.TabItemHotBorderLight = Color.Navy;

					vs2005Dock.TabItemSelectedBackground = Color.FromArgb(223, 237, 254);
					vs2005Dock.TabItemSelectedBackground2 = Color.FromArgb(142, 179, 231);
					vs2005Dock.TabItemSelectedBorder = Color.FromArgb(59, 97, 156);

					vs2005Dock.TabPanelBackground = Color.FromArgb(142, 179, 231);   //最下层的背景
					vs2005Dock.TabPanelBackground2 = Color.FromArgb(223, 237, 254);
					vs2005Dock.TabPanelBorder = Color.FromArgb(59, 97, 156);
				}
				return vs2005Dock;
			}
		}

		protected static TabColorScheme defaultTabScheme;
		public static TabColorScheme DefaultTabScheme
		{
			get
			{
				if (defaultTabScheme == null)
				{
					defaultTabScheme = new TabColorScheme(eTabStripStyle.VS2010TabForm);

					// Most colors come from SystemColors rather than fixed RGB values. Only the
					// hot gradient and TabItemBackground2 are fixed, and properties not set here
					// keep whatever the constructor gave them.
					defaultTabScheme.TabBackground = SystemColors.ControlLight;
					defaultTabScheme.TabBackground2 = SystemColors.ControlLight;
					defaultTabScheme.TabBorder = SystemColors.ControlDarkDark;

					defaultTabScheme.TabItemBackground = SystemColors.Highlight;
					defaultTabScheme.TabItemBackground2 = Color.White;
					defaultTabScheme.TabItemBorder = SystemColors.ControlDarkDark;

					defaultTabScheme.TabItemHotBackground = Color.FromArgb(244, 247, 222);
					defaultTabScheme.TabItemHotBackground2 = Color.FromArgb(255, 207, 139);

					defaultTabScheme.TabItemSelectedBackground = SystemColors.ControlLightLight;
					defaultTabScheme.TabItemSelectedBackground2 = SystemColors.Control;
					defaultTabScheme.TabItemSelectedBorder = SystemColors.ControlDarkDark;
				}
				return defaultTabScheme;
			}
		}

	}
}
