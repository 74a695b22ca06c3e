// Stand-in for the DotNetBar bar definition file: own plain XML format, read (LoadDefinition) and written (Bar.Definition).
//
//   <DotNetBar>
//     <Bar Name="MenuBar" Text="Main Menu" MenuBar="true" Layout="Toolbar" Dock="Top">
//       <Item Name="FileMenu" Text="&amp;File">                      (Type defaults to ButtonItem)
//         <Item Name="FileExit#Enable:a#Handle:e{CoreModule}" Text="E&amp;xit" BeginGroup="true"/>
//       </Item>
//     </Bar>
//     <Bar Name="Tools" Layout="DockContainer" Dock="Right">
//       <Item Type="DockContainerItem" Name="ToolsPanel" Text="Tools"/>
//     </Bar>
//     <ContextMenu Name="ImageContextMenu" Text="">                  (an item: Type, Name, Text, sub items)
//       <Item Name="..." Text="..."/>
//     </ContextMenu>
//   </DotNetBar>
//
// Bar attributes: Name, Text, MenuBar, Layout (Toolbar | DockContainer), Dock (Top | Bottom | Left | Right | None),
// Visible, DockLine, DockOffset.
// Item attributes: Type (ButtonItem, LabelItem, ComboBoxItem, TextBoxItem, ControlContainerItem, DockContainerItem,
// ColorPickerDropDown), Name, Text, Tooltip, BeginGroup, Enabled, Visible, Checked, PopupType (Menu | Container |
// ContainerControl), Shortcut (eShortcut names, comma separated), OptionGroup (button items of one group under one parent:
// checking one unchecks the others).
using System;
using System.Xml.Linq;

namespace DevComponents.DotNetBar
{
    internal static class BarDefinition
    {
        public static void ReadManager(DotNetBarManager manager, XElement root)
        {
            foreach (XElement e in root.Elements())
            {
                if (e.Name.LocalName == "Bar")
                {
                    Bar bar = new Bar();
                    manager.Bars.Add(bar);
                    ReadBar(bar, e);
                }
                else if (e.Name.LocalName == "ContextMenu")
                {
                    manager.ContextMenus.Add(ReadItem(e));
                }
            }
        }

        public static void ReadBar(Bar bar, XElement e)
        {
            bar.Name = Attr(e, "Name", "");
            bar.Text = Attr(e, "Text", "");
            bar.MenuBar = Flag(e, "MenuBar", false);
            bar.LayoutType = Enum<eLayoutType>(e, "Layout", eLayoutType.Toolbar);
            bar.DockLine = int.Parse(Attr(e, "DockLine", "0"));
            bar.DockOffset = int.Parse(Attr(e, "DockOffset", "0"));
            bar.Items.Clear();
            foreach (XElement itemElement in e.Elements("Item")) bar.Items.Add(ReadItem(itemElement));
            bar.DockSide = Enum<eDockSide>(e, "Dock", eDockSide.Top);
            bar.Visible = Flag(e, "Visible", true);
            if (bar.Owner == null) return;
            LoadControls(bar.Owner, bar.Items);
        }

        /// <summary>Raises ContainerLoadControl for each dock or control container item, at any depth.</summary>
        private static void LoadControls(DotNetBarManager manager, SubItemsCollection items)
        {
            foreach (BaseItem item in items)
            {
                if (item is DockContainerItem || item is ControlContainerItem) manager.OnContainerLoadControl(item);
                LoadControls(manager, item.SubItems);
            }
        }

        public static XElement WriteBar(Bar bar)
        {
            XElement e = new XElement("Bar",
                new XAttribute("Name", bar.Name ?? ""),
                new XAttribute("Text", bar.Text ?? ""),
                new XAttribute("MenuBar", bar.MenuBar),
                new XAttribute("Layout", bar.LayoutType),
                new XAttribute("Dock", bar.DockSide),
                new XAttribute("Visible", bar.Shown),
                new XAttribute("DockLine", bar.DockLine),
                new XAttribute("DockOffset", bar.DockOffset));
            foreach (BaseItem item in bar.Items) e.Add(WriteItem(item));
            return e;
        }

        private static BaseItem ReadItem(XElement e)
        {
            string type = Attr(e, "Type", "ButtonItem");
            BaseItem item;
            switch (type)
            {
                case "ButtonItem": item = new ButtonItem(); break;
                case "LabelItem": item = new LabelItem(); break;
                case "ComboBoxItem": item = new ComboBoxItem(); break;
                case "TextBoxItem": item = new TextBoxItem(); break;
                case "ControlContainerItem": item = new ControlContainerItem(); break;
                case "DockContainerItem": item = new DockContainerItem(); break;
                case "ColorPickerDropDown": item = new ColorPickerDropDown(); break;
                default: throw new FormatException("Unknown item type '" + type + "' in bar definition.");
            }
            item.Name = Attr(e, "Name", "");
            item.Text = Attr(e, "Text", "");
            item.Tooltip = (string)e.Attribute("Tooltip");
            item.BeginGroup = Flag(e, "BeginGroup", false);
            item.Enabled = Flag(e, "Enabled", true);
            item.Visible = Flag(e, "Visible", true);
            string shortcuts = (string)e.Attribute("Shortcut");
            if (!string.IsNullOrEmpty(shortcuts))
                foreach (string s in shortcuts.Split(','))
                    item.Shortcuts.Add((eShortcut)System.Enum.Parse(typeof(eShortcut), s.Trim()));
            PopupItem popup = item as PopupItem;
            if (popup != null) popup.PopupType = Enum<ePopupType>(e, "PopupType", ePopupType.Menu);
            ButtonItem button = item as ButtonItem;
            if (button != null) button.Checked = Flag(e, "Checked", false);
            if (button != null) button.OptionGroup = (string)e.Attribute("OptionGroup");
            foreach (XElement sub in e.Elements("Item")) item.SubItems.Add(ReadItem(sub));
            return item;
        }

        private static XElement WriteItem(BaseItem item)
        {
            XElement e = new XElement("Item",
                new XAttribute("Type", item.GetType().Name),
                new XAttribute("Name", item.Name),
                new XAttribute("Text", item.Text));
            if (item.Tooltip != null) e.Add(new XAttribute("Tooltip", item.Tooltip));
            if (item.BeginGroup) e.Add(new XAttribute("BeginGroup", true));
            if (!item.Enabled) e.Add(new XAttribute("Enabled", false));
            if (!item.Visible) e.Add(new XAttribute("Visible", false));
            if (item.Shortcuts.Count > 0)
            {
                string[] names = new string[item.Shortcuts.Count];
                for (int i = 0; i < names.Length; i++) names[i] = item.Shortcuts[i].ToString();
                e.Add(new XAttribute("Shortcut", string.Join(",", names)));
            }
            PopupItem popup = item as PopupItem;
            if (popup != null && popup.PopupType != ePopupType.Menu) e.Add(new XAttribute("PopupType", popup.PopupType));
            ButtonItem button = item as ButtonItem;
            if (button != null && button.Checked) e.Add(new XAttribute("Checked", true));
            if (button != null && button.OptionGroup != null) e.Add(new XAttribute("OptionGroup", button.OptionGroup));
            foreach (BaseItem sub in item.SubItems) e.Add(WriteItem(sub));
            return e;
        }

        private static string Attr(XElement e, string name, string fallback)
        {
            XAttribute a = e.Attribute(name);
            return a != null ? a.Value : fallback;
        }

        private static bool Flag(XElement e, string name, bool fallback)
        {
            XAttribute a = e.Attribute(name);
            return a != null ? bool.Parse(a.Value) : fallback;
        }

        private static T Enum<T>(XElement e, string name, T fallback) where T : struct
        {
            XAttribute a = e.Attribute(name);
            return a != null ? (T)System.Enum.Parse(typeof(T), a.Value) : fallback;
        }
    }
}
