/*
 * Reports whether a recipe was generated: any RecipeGeneratedType other than None converts to
 * true.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using DravoNia.Recipe;

namespace ValbeVio.Presentation.Converters
{
    public class RecipeTypeToBoolConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed RecipeGeneratedType; a null or differently typed value
            // throws on the cast.
            return ((RecipeGeneratedType)value != RecipeGeneratedType.None);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
