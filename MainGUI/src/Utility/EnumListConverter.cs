/*
 * Serves both as a list of readable enum member names and as a converter between an enum value and
 * its position in that list.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using DravoNia.Utility;


namespace ValbeVio.MainGUI.Utility
{
    public class EnumListConverter<TEnumType> : ObservableCollection<string>, IValueConverter
    {
        public EnumListConverter()
        {
            HumanizeConverter hconv = new HumanizeConverter();
            string[] names = Enum.GetNames(typeof(TEnumType));
            foreach (string name in names)
                Add(hconv.Humanize(name));
        }

        #region IValueConverter Members    
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int selval = (int)value;
            return selval;
        }

        /// <summary>
        /// Maps a list index back to the enum value at that position; this matches the name list
        /// because GetNames and GetValues share value order. An out-of-range index, such as 5 for a
        /// three-member enum, gives the first member.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int selval = (int)value;
            Array enumvals = Enum.GetValues(typeof(TEnumType));
            if (selval < 0 || selval >= enumvals.Length)
                selval = 0;
            TEnumType enumVal = (TEnumType)enumvals.GetValue(selval);
            return enumVal;
        }
        #endregion
    }
}
