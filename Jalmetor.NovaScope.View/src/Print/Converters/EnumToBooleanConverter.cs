/*
 * Binds an enum property to a group of radio buttons. Each button passes its enum value as the
 * converter parameter and is checked when the bound value matches it. Since it is also a markup
 * extension that returns itself, XAML can create it inline.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Jalmetor.NovaScope.View.Print.Converters
{
    /// <summary>
    /// Converts enum to boolen and vice versa.
    /// </summary>
    /// <remarks>See http://stackoverflow.com/questions/398341/how-can-i-bind-the-selectedvalue-of-a-group-of-radiobuttons-to-an-enum</remarks>
    [ValueConversion(typeof(Enum), typeof(bool))]
    public class EnumToBooleanConverter : MarkupExtension, IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both arguments must be boxed enums with an int underlying type, or ints, for the
            // casts to work; for example, bound value 2 and parameter 2 give true.
            return value != null && parameter != null && (int)value == (int)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A checked button returns its parameter. An unchecked one maps to the enum's None
            // member, or else Unknown, or else the call throws.
            if (value != null && value.Equals(true))
            {
                return parameter;
            }
            else if (Enum.IsDefined(targetType, "None"))
            {
                return Enum.Parse(targetType, "None");
            }
            else if (Enum.IsDefined(targetType, "Unknown"))
            {
                return Enum.Parse(targetType, "Unknown");
            }
            else
			{
                throw new ArgumentException("cannot convert 'false' to a valid instance of '" + targetType.Name + "'");
            }
        }

        #endregion

        #region MarkupExtension Members

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #endregion
    }
}
