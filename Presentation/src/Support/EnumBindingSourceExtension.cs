/*
 * A XAML markup extension that hands a binding the array of an enum's values; for a nullable enum
 * type the array gains one extra leading slot.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows;

namespace ValbeVio.Presentation.Support
{
    /// <summary>
    /// Provides an easy means to access the enums directly from JUST Xaml
    /// This gives an ObjectDataProvider that returns the enum values
    /// </summary>
    /// <example>
    /// Example usage
    ///  ItemsSource="{Binding Path=BaseDepth, Source={ext:EnumBindingSource {x:Type src:TestEnum}}, Converter={StaticResource EnumToDisplayName}}"
    /// </example>
    public class EnumBindingSourceExtension : MarkupExtension
    {
        private Type _EnumType;
        public Type EnumType
        {
            get { return this._EnumType; }
            set
            {
                // Assigning the same type again is skipped; null is accepted here and only
                // rejected later by ProvideValue.
                if (value != this._EnumType)
                {
                    if (null != value)
                    {
                        // A Nullable of an enum passes because the check looks at its underlying
                        // type.
                        Type enumType = Nullable.GetUnderlyingType(value) ?? value;
                        if (!enumType.IsEnum)
                            throw new ArgumentException("Expected an enum type.");
                    }

                    this._EnumType = value;
                }
            }
        }

        public EnumBindingSourceExtension()
        {
        }

        public EnumBindingSourceExtension(Type enumType)
        {
            this.EnumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == this._EnumType)
                throw new InvalidOperationException("EnumType must be specified.");

            Type actualEnumType = Nullable.GetUnderlyingType(this._EnumType) ?? this._EnumType;
            Array enumValues = Enum.GetValues(actualEnumType);

            // For a plain enum the Enum.GetValues result is returned as it is.
            if (actualEnumType == this._EnumType)
                return enumValues;

            // For a nullable enum the values are copied from index 1, so an enum A, B, C gives
            // length 4 and slot 0 keeps the enum's zero value.
            Array tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }
    }
}
