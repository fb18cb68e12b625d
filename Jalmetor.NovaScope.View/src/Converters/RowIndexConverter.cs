/*
 * Gives the 1-based position of an item within an ItemsControl for row numbering, and can be
 * placed straight into markup as its own markup extension.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Jalmetor.NovaScope.View.Converters
{
  public class RowIndexConverter : MarkupExtension, IMultiValueConverter
  {
    public object Convert(
      object[] values,
      Type targetType,
      object? parameter,
      System.Globalization.CultureInfo culture)
    {
      // The binding must supply the item first and the control second.
      object item = values[0];
      if (values[1] is not ItemsControl grid)
      {
        return -1;
      }
      int index = grid.Items.IndexOf(item);
      if (index < 0)
      {
        // An item not found in Items, such as a new-item placeholder row, is labelled "new"
        // instead of a number.
        return "new";
      }
      return index + 1;
    }

    public object[] ConvertBack(
      object value,
      Type[] targetTypes,
      object? parameter,
      System.Globalization.CultureInfo culture)
    {
      return Array.Empty<object>();
    }

    /// <summary>
    /// Returning itself lets markup use the converter inline without a resource entry.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }
}
