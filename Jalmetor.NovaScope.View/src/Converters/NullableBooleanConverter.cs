/*
 * Turns bound values into bool, bool? or other IConvertible targets, using the parameter as a
 * fallback when a value cannot be read as a boolean. The multi-value path folds all inputs into
 * one bool with AND or OR, then sends the result through the single-value path so the target type
 * decides the returned shape.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalmetor.NovaScope.View.Converters
{
  [ValueConversion(typeof(object), typeof(object))]
  public class NullableBooleanConverter : IValueConverter, IMultiValueConverter
  {
    public object Convert(
      object[] values,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      // The parameter text picks the default: it is true only if the text ends with "True" in any
      // case, so "OR true" gives an OR fold with default true.
      bool defaultValue = parameter?.ToString()?.TrimEnd().EndsWith(bool.TrueString, StringComparison.OrdinalIgnoreCase) == true;
      bool useOrOperator = parameter?.ToString()?.TrimStart().TrimStart().StartsWith("OR", StringComparison.OrdinalIgnoreCase) == true;
      // Null is passed as the parameter here because the default has already been applied inside
      // the fold.
      return Convert(
        Convert(values, defaultValue, useOrOperator),
        targetType, null, culture);
    }

    public object[] ConvertBack(
      object value,
      Type[] targetTypes,
      object? parameter,
      CultureInfo culture)
    {
      return Array.Empty<object>();
    }

    public object Convert(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      if (targetType == typeof(bool))
      {
        return ConvertToBool(value, parameter);
      }
      else if (targetType == typeof(bool?))
      {
        return ConvertToNullableBool(value, parameter);
      }
      else if (typeof(IConvertible).IsAssignableFrom(targetType))
      {
        var b = ConvertToNullableBool(value, parameter);
        try
        {
          // A null bool? cannot become a value type, so ChangeType throws InvalidCastException and
          // the parameter is tried as the value instead.
          return System.Convert.ChangeType(b, targetType, culture);
        }
        catch (InvalidCastException)
        {
          if (parameter is null)
          {
            return DependencyProperty.UnsetValue;
          }
          else
          {
            // The nested call gets a null parameter, so the fallback happens only once.
            return Convert(parameter, targetType, null, culture);
          }
        }
      }
      // Any target that is not bool, bool? or IConvertible leaves the target unchanged.
      return Binding.DoNothing;
    }

    public object ConvertBack(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo culture)
    {
      return Convert(value, targetType, parameter, culture);
    }

    internal static bool? ConvertToNullableBool(object value, object? defaultValue)
    {
      if (value is bool b0)
      {
        return b0;
      }

      if (value is bool b1)
      {
        return b1;
      }

      if (TryConvertToBool(value, out bool b))
      {
        return b;
      }
      else if (defaultValue is not null)
      {
        // The default is converted with a null default of its own, so an unreadable default ends
        // as null.
        return ConvertToNullableBool(defaultValue, null);
      }
      else
      {
        return default;
      }
    }

    internal static bool ConvertToBool(object value, object? defaultValue)
    {
      if (value is bool b0)
      {
        return b0;
      }
      else if (value is bool b1)
      {
        return b1;
      }
      else if (TryConvertToBool(value, out bool b))
      {
        return b;
      }
      else if (defaultValue is null)
      {
        return default;
      }
      else
      {
        return ConvertToBool(defaultValue, null);
      }
    }

    internal static bool TryConvertToBool(object value, out bool result)
    {
      if (value is null)
      {
        result = false;
        return false;
      }
      // Strings and non-IConvertible values are parsed from their text, so only "true" or "false"
      // in any case succeed.
      if (value is not IConvertible convertible || value is string)
      {
        return bool.TryParse(value.ToString(), out result);
      }
      // Other IConvertible values use their own boolean conversion; for numbers, any nonzero value
      // is true.
      result = convertible.ToBoolean(null);
      return true;
    }

    /// <summary>
    /// The first input that is not UnsetValue seeds the result, and the fold stops as soon as the
    /// outcome is fixed: a true under OR, a false under AND. For example, AND over [true, Unset,
    /// false] gives false. Null or all-unset input returns the default.
    /// </summary>
    internal static bool Convert(
      object[] values,
      bool defaultValue,
      bool useOrOperator)
    {
      if (values is null)
      {
        return defaultValue;
      }

      int i;
      var result = defaultValue;
      for (i = 0; i < values.Length; i++)
      {
        if (values[i] == DependencyProperty.UnsetValue)
        {
          continue;
        }

        result = ConvertToBool(values[i], defaultValue);

        // The index moves past the seeding element so the loops below do not read it again.
        i++;
        break;
      }

      if (useOrOperator)
      {
        while (!result && i < values.Length)
        {
          if (values[i] != DependencyProperty.UnsetValue)
          {
            result |= ConvertToBool(values[i], defaultValue);
          }

          i++;
        }
      }
      else
      {
        while (result && i < values.Length)
        {
          if (values[i] != DependencyProperty.UnsetValue)
          {
            result &= ConvertToBool(values[i], defaultValue);
          }

          i++;
        }
      }

      return result;
    }
  }
}
