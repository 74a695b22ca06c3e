/*
 * Holds a command name with its implementation text and two extra values, and shows them as text
 * or as a two-column list view row.
 */
using DravoNia.Utility;
using System;
using System.Windows;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Utility
{
    public class CmdItem
    {
        public  int Index;
        public string Command;
        public string Impl;
        public string Val1;
        public string Val2;

        public override string ToString()
        {
            return StringUtil.With("{}  [{}]", Command, Impl);
        }

        public ListViewItem ToItem()
        {
            var ret = new ListViewItem(new[] { Command, Impl });
            // The row keeps a reference to this object, so a selected row leads back to its
            // command.
            ret.Tag = this;
            return ret;
        }
    }
}
