/*
 * Builds color-scale menus on a WinForms tool strip, menu item, item collection or DotNetBar
 * button, and runs the load, save and remove actions they offer. The convenience overload wraps
 * one apply callback into click handlers and passes them to the general overload. That overload
 * adds items in groups: None or the unsaved current scale, then Load, Save and Remove, then user
 * scales, then known scales. AddItem creates each item for the parent's kind, and a shared flag
 * puts a separator or group start before the first item of each new group.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DravoNia.Utility;
using DevComponents.DotNetBar;
using Image = System.Drawing.Image;

namespace ValbeVio.MainGUI.Utility
{
    public static class ColorMenuUtil
    {
        private static Image LoadIcon => Presentation.Properties.Resources.OpenIcon;
        private static Image SaveIcon => Presentation.Properties.Resources.SaveIcon;
        private static Image RemoveIcon => Presentation.Properties.Resources.Delete;

        /// <summary>
        /// Add color scale menu items who call apply with resulting color scale.
        /// User can reset scale to null 
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="allowNone"></param>
        /// <param name="currScale"></param>
        /// <param name="apply">A function to call on color scale changed</param>
        /// <param name="suggestedSaveName"></param>
        /// <returns></returns>
        public static bool AddColorScaleMenu(object parent, bool allowNone, ColorScale currScale, Action<ColorScale> apply, string suggestedSaveName = null)
        {
            // Each scale item carries its scale, or whatever asTag made of it, in Tag, and the
            // click handler reads it back from the sender.
            EventHandler onClick = (s, e) => { apply((ColorScale)TypeUtil.GetPropertyValue(s, "Tag")); };
            EventHandler onNone = (s, e) => { apply(null); };
            EventHandler onLoad = (s, e) => { var cs = LoadColorScale(); if (cs != null) apply(cs); };
            EventHandler onSave = (s, e) => { var cs = SaveColorScale(currScale, suggestedSaveName); if (cs != null) apply(cs); };
            // After a confirmed removal the scale is cleared only when None is allowed; otherwise
            // the caller keeps the current scale.
            EventHandler onDelete = (s, e) => { bool removed = DeleteColorScale(currScale); if (removed && allowNone)apply(null); };

            return AddColorScaleMenu(parent, onClick, allowNone ? onNone : null, onLoad, onSave, onDelete, currScale);
        }

        /// <summary>
        /// Add a collection of menu items who return tag when color scale item is clicked.
        /// Set tag to null for unset.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="onSelect"></param>
        /// <param name="onNone"></param>
        /// <param name="onLoad"></param>
        /// <param name="onSave"></param>
        /// <param name="onDelete"></param>
        /// <param name="currScale"></param>
        /// <param name="asTag">A function to move from color scale to tag (if other than the scale itself)</param>
        /// <returns></returns>
        public static bool AddColorScaleMenu(object parent, EventHandler onSelect = null, EventHandler onNone = null, EventHandler onLoad = null, EventHandler onSave = null, EventHandler onDelete = null, ColorScale currScale = null, Func<ColorScale, object> asTag = null)
        {
            // By default the tag is the scale itself, and null for the None item.
            asTag = asTag ?? (s => s);
            var matchScale = ColorScale.Match(currScale);
            bool breakMenu = false;

            // None is added only when onNone is given and is checked when no scale is current. A
            // current scale that matches no saved one is shown as its menu name with an asterisk,
            // checked.
            bool changed = AddClickItem(parent, ref breakMenu, "None", "None", null, true, currScale == null, onNone, asTag(null));
            if (currScale != null && matchScale == null)
                changed |= AddClickItem(parent, ref breakMenu, "Unsaved", currScale.MenuName + "*", currScale.ToIcon(), true, true, onSelect, asTag(currScale));
            // Setting the flag from whether this group added anything makes the next group start
            // with a separator only when something precedes it.
            breakMenu = changed;

            changed = AddClickItem(parent, ref breakMenu, "Load", "Load...", LoadIcon, true, false, onLoad);
            changed |= AddClickItem(parent, ref breakMenu, "Save", "Save...", SaveIcon, currScale != null, false, onSave);
            changed |= AddClickItem(parent, ref breakMenu, "Remove", "Remove", RemoveIcon, currScale != null, false, onDelete);
            breakMenu = changed;

            // Without a select handler no scale lists are shown, and the result only reports
            // whether the None item reflects the current state.
            if (onSelect == null)
                return currScale == null && onNone != null;

            // The counter gives each item a distinct subname for ButtonItem names. It restarts for
            // known scales because their "known" prefix already keeps them apart from "user"
            // items.
            int index = 1; // unique id for each descriptor
            if (ColorScale.UserColorScales.Count > 0)
            {
                foreach (var colorMap in ColorScale.UserColorScales)
                    AddClickItem(parent, ref breakMenu, "user"+(index++), colorMap.MenuName, colorMap.ToIcon(), true, colorMap == matchScale, onSelect, asTag(colorMap));
                index = 1;
                breakMenu = true;
            }
            var super = AddMenuItem(parent, ref breakMenu, "Basic");
            foreach (var colorMap in ColorScale.KnownColorScales)
            {
                // Scales with Complexity above 5 go straight into the parent, the rest into the
                // Basic submenu. When the match sits inside Basic, Basic itself is checked so the
                // selection stays visible from the top level.
                AddClickItem((int)colorMap.Complexity > 5 ? parent : super, ref breakMenu, "known" + (index++), colorMap.MenuName, colorMap.ToIcon(), true, colorMap == matchScale, onSelect, asTag(colorMap));
                if (colorMap == matchScale && (int)colorMap.Complexity <= 5)
                    TypeUtil.SetPropertyValue(super, "Checked", true);
            }
            // True means some added item is checked for the current state: either None for no
            // scale, or the saved scale that the current one matches.
            return (currScale == null && onNone != null) || matchScale != null;
        }

        private static object AddMenuItem(object parent, ref bool brk, string text)
        {
            return AddItem(parent, ref brk, text, text, null, true, false, null, null);
        }

        private static bool AddClickItem(object parent, ref bool brk, string subname, string text, Image icon, bool enable, bool check, EventHandler onClick, object tag = null)
        {
            // Returns false without adding anything when there is no click handler or the parent
            // is of no supported kind.
            return onClick != null && AddItem(parent, ref brk, subname, text, icon, enable, check, tag, onClick) != null;
        }

        private static object AddItem(object parent, ref bool brk, string subname, string text, Image icon, bool enable, bool check, object tag, EventHandler onClick)
        {
            var toolStrip = parent as ToolStrip;
            var menuItem = parent as ToolStripMenuItem;
            var mitems = parent as ToolStripItemCollection;
            var button = parent as ButtonItem;

            // Tool strips and menu items are reduced to their item collections so one branch adds
            // to all three WinForms kinds.
            if (toolStrip != null) mitems = toolStrip.Items;
            if (menuItem != null) mitems = menuItem.DropDownItems;

            if (mitems != null)
            {
                if (brk)
                    mitems.Add(new ToolStripSeparator());

                var item = new ToolStripMenuItem(text, icon, onClick) { Enabled = enable, Checked = check, Tag = tag };
                mitems.Add(item);
                // Clearing the flag after adding means only the first item of a group gets a
                // separator.
                brk = false;
                return item;
            }
            if (button != null)
            {
                // needs unique name!
                var child = new ButtonItem(button.Name + subname.RemoveSeperators(false), text)
                {
                    BeginGroup = brk,
                    Image = icon,
                    Enabled = enable,
                    Checked = check,
                    Tag = tag,
                };
                child.Click += onClick;
                button.SubItems.Add(child);
                brk = false;
                return child;
            }
            // Any other parent kind gets nothing and yields null.
            return null;
        }

        public static ColorScale LoadColorScale()
        {
            // Returns null when the dialog is cancelled, and also when loading fails, after
            // reporting the error.
            if (!CommonFileDialog.OpenFile("Load Color Map", "Color map", new[] { "txt", "lut" }))
                return null;

            var cs = ColorScale.Load(CommonFileDialog.OpenFileName);
            if (cs == null)
                MainForm.Error("Unable to load");
            return cs;
        }

        public static ColorScale SaveColorScale(ColorScale currScale, string suggestedFileName = null)
        {
            if (!CommonFileDialog.SaveFile("Save Color Map", new[] { "Color map", "LUT" }, new[] { "txt", "lut" }, suggestedFileName)) return null;
            try
            {
                // The saved copy is renamed after the chosen file's base name, and that copy, not
                // the original, is returned for apply.
                currScale = currScale.Clone(CommonFileDialog.SaveFileName.GetBaseName());
                ColorScale.Save(CommonFileDialog.SaveFileName, currScale);
                return currScale;
            }
            catch (Exception e)
            {
                // Failures are logged and reported, then null is returned so the caller applies
                // nothing.
                MainForm.Debug(e);
                MainForm.Error("Unable to save");
            }
            return null;
        }

        public static bool DeleteColorScale(ColorScale scale)
        {
            // The scale is removed only when the user answers Yes, and the result tells the caller
            // whether to clear its selection.
            if (MessageBox.Show("Remove '{}' from the set of available color maps?".With(scale.Name), "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                ColorScale.RemoveInstance(scale);
                return true;
            }
            return false;
        }
    }
}
