using System;

namespace ValbeVio.MainGUI.DotNetBar
{
    /// <summary>
    /// One enable or handle part of a bar item name (Base#Enable:&lt;flag&gt;#Handle:&lt;flag&gt;, see
    /// ToolBarAndMenuManager.GetItemNameParts). The flag is a letter, optionally followed by a list in
    /// braces: a (always), g, Global or i (global: every module's Enable method, and a click raises
    /// GlobalItemClicked, where TelmeRen serves the object tree's WizardUpdate/WizardConvert#Handle:i items),
    /// c (owner module of the object selected in the object explorer), e{Module,...} (the named modules),
    /// o{Type,...} (owner modules of the named data types), d{Type,...} or d{*} (enabled while such data
    /// is selected), n (ignored by the menu update).
    /// </summary>
    public class DNBItemNameData
    {
        /// <summary>
        /// The part an item name without enable or handle parts gets: always enabled.
        /// </summary>
        public static DNBItemNameData Default
        {
            get { return new DNBItemNameData("a", new string[0]); }
        }

        public string Flag { get; private set; }

        /// <summary>
        /// The names in braces after the flag letter (module class names or data type names).
        /// </summary>
        public string[] DataTypes { get; private set; }

        public bool IsAlwaysItem { get { return Flag == "a"; } }
        public bool IsGlobalItem { get { return Flag == "g" || Flag == "i"; } }
        public bool IsSelectedDataOwnerItem { get { return Flag == "c"; } }
        public bool IsSpecifiedModuleItem { get { return Flag == "e"; } }
        public bool IsSpecifiedDataOwnerItem { get { return Flag == "o"; } }
        public bool IsDataSelectedItem { get { return Flag == "d"; } }
        public bool IsIgnoredItem { get { return Flag == "n"; } }

        private DNBItemNameData(string flag, string[] dataTypes)
        {
            Flag = flag;
            DataTypes = dataTypes;
        }

        /// <summary>
        /// Reads a flag part ("a", "Global", "e{CoreModule}", "d{*}", ...); null when it is malformed.
        /// </summary>
        public static DNBItemNameData Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            string flag = text.StartsWith("Global", StringComparison.OrdinalIgnoreCase) ? "g" : text.Substring(0, 1).ToLower();
            if ("agceodin".IndexOf(flag, StringComparison.Ordinal) < 0)
                return null;
            string[] dataTypes = new string[0];
            int open = text.IndexOf('{');
            if (open >= 0)
            {
                int close = text.IndexOf('}', open);
                if (close < 0)
                    return null;
                dataTypes = text.Substring(open + 1, close - open - 1).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < dataTypes.Length; i++)
                    dataTypes[i] = dataTypes[i].Trim();
            }
            else if (flag == "g" ? text.Length != 1 && text.Length != 6 : text.Length != 1)
                return null;
            // The module, data owner and data selection forms need their list.
            if ((flag == "e" || flag == "o" || flag == "d") && dataTypes.Length == 0)
                return null;
            return new DNBItemNameData(flag, dataTypes);
        }
    }
}
