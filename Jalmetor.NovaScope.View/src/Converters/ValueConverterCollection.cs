using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Jalmetor.NovaScope.View.Converters
{
  /// <summary>
  /// Chains converters in list order; each step targets its intermediate type, or the final target
  /// type when that type is unset.
  /// </summary>
  public class ValueConverterCollection : List<IValueConverter>, IValueConverter
  {
    /// <summary>
    /// Gets or sets the cached value of <see cref="IntermediateTypes"/>.
    /// </summary>
    private Type?[]? intermediateTypesCache;

    /// <summary>
    /// Gets or sets the the cached <see cref="string"/> representation of the list of
    /// intermediate <see cref="Type"/> arguments to be used for conversions i.e. for
    /// converter "A" -> "B" -> "C" this property would be hold type "B".
    /// </summary>
    private string? intermediateTypesRepresentation;

    /// <summary>
    /// Gets or sets a a value indicating whether this instance is two way converter.
    /// </summary>
    /// <value><c>true</c> if this instance is two way converter; otherwise, <c>false</c>.
    /// </value>
    public bool IsTwoWayConverter { get; set; }

    /// <summary>
    /// Gets or sets the list of intermediate <see cref="Type"/> arguments to be 
    /// used for conversions
    /// i.e. for converter "A" -> "B" -> "C" this property would be hold type "B".
    /// </summary>
    public string? IntermediateTypes
    {
      get
      {
        return this.intermediateTypesRepresentation;
      }

      set
      {
        this.intermediateTypesRepresentation = value;
        this.intermediateTypesCache = null;
      }
    }

    /// <summary>
    /// This converter applies all sub converters in the intended order i.e. 
    /// A -> B -> C.
    /// Uses the <see cref="IntermediateTypes"/> properties to determine types of 
    /// intermediate values.
    /// </summary>
    /// <param name="value">The value produced by the binding source.</param>
    /// <param name="targetType">The <see cref="Type"/> of the binding target property.
    /// </param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>A converted value.  If the method returns <c>null</c>, 
    /// the valid <c>null</c> value is used.</returns>
    public object? Convert(
      object? value,
      Type targetType,
      object? parameter,
      CultureInfo? culture)
    {
      object? result = value;
      Type?[] types = GetIntermediateTypes();
      for (int i = 0; i < Count; i++)
      {
        // Index i is in range because the cached types array has Count entries.
        result = this[i].Convert(result, types[i] ?? targetType, parameter, culture);
      }

      return result;
    }

    /// <summary>
    /// This converter applies all sub converters in the reverse intended order
    /// i.e. C -> B -> A.
    /// <br />
    /// Uses the <see cref="IntermediateTypes"/> properties to determine types of 
    /// intermediate values.
    /// </summary>
    /// <param name="value">The value that is produced by the binding target.</param>
    /// <param name="targetType">The type to convert to.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>A converted value.  If the method returns <c>null</c>, 
    /// the valid <c>null</c> value is used.</returns>
    public object? ConvertBack(
      object value,
      Type targetType,
      object? parameter,
      CultureInfo? culture)
    {
      // Returns DoNothing unless IsTwoWayConverter is set. Each step's ConvertBack runs in reverse
      // order.
      if (!IsTwoWayConverter)
      {
        return Binding.DoNothing;
      }

      object? result = value;
      if (Count > 0)
      {
        Type?[] types = GetIntermediateTypes();

        for (int i = Count - 1; 0 < i; i--)
        {
          // Step i outputs the type between converters i-1 and i, which is types[i - 1]; converter
          // 0 then targets the final type.
          result = this[i].ConvertBack(result!, types[i - 1] ?? targetType, parameter, culture);
        }

        result = this[0].ConvertBack(result!, targetType, parameter, culture);
      }

      return result;
    }


    /// <summary>
    /// Returns a <see cref="string"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      var parts = new StringBuilder(this.GetType().Name);
      parts.Append('(');
      if (this.Count > 0)
      {
        Type?[] types = GetIntermediateTypes();
        parts.Append(this[0].GetType().Name);
        for (int i = 1; i < Count; i++)
        {
          // A two-way chain is shown with arrows in both directions, like "A<-[Int32]->B".
          parts.Append(this.IsTwoWayConverter ? "<-" : "-");
          if (types[i - 1] != null)
          {
            parts.Append("[" + types[i - 1]?.Name + "]");
          }

          parts.Append("->");
          parts.Append(this[i].GetType().Name);
        }
      }

      parts.Append(')');
      return parts.ToString();
    }

    /// <summary>
    /// Evaluates a <see cref="string"/> representation for <see cref="Type"/>.
    /// </summary>
    /// <param name="typeRepresentation">The <see cref="string"/> representation of a
    /// <see cref="Type"/>.</param>
    /// <returns>The <see cref="Type"/> represented by the given <see cref="string"/>.
    /// </returns>
    private static Type? ParseType(string typeRepresentation)
    {
      // A full type name is tried first; short names such as "int" are the fallback, and "target"
      // maps to null, meaning the final target type.
      var type = Type.GetType(typeRepresentation);
      if (type != null)
        return type;

      switch (typeRepresentation)
      {
        case "target":
          return null;
        case "bool":
          return typeof(bool);
        case "bool?":
          return typeof(bool?);
        case "string":
          return typeof(string);
        case "int":
          return typeof(int);
        case "double":
          return typeof(double);
        default:
          // An unknown name throws when the chain is first used, not when IntermediateTypes is
          // set.
          throw new ArgumentException("The type reference cannot find a public type "
                                       +"named '" + typeRepresentation + "'.");
      }
    }

    /// <summary>
    /// Evaluates an array of <see cref="string"/> representations of <see cref="Type"/>s.
    /// <br />
    /// This methods determines how many types where given and creates and populates an
    /// array of a given size accordingly.
    /// </summary>
    /// <param name="typeArrayRepresentation">The type array representation where
    /// single types are seperated by semicolons.</param>
    /// <param name="count">The number of <see cref="Type"/>s the resulting array shall
    /// hold.</param>
    /// <param name="result">The <see cref="Type"/> array.</param>
    /// <returns>The number of types that were represented by the given
    /// <paramref name="typeArrayRepresentation"/>
    /// </returns>
    private static int ParseTypes(
      string? typeArrayRepresentation,
      int count,
      out Type?[] result)
    {
      // An unset IntermediateTypes means every step uses the final target type.
      string[] typesStrings = typeArrayRepresentation?.Split(';')
        ?? Array.Empty<string>();
      int numberOfTypes = typesStrings.Count();
      // Only Count - 1 entries are used, one for each gap between converters, so extra names are
      // ignored; the last slot always stays null.
      int numberOfParsableTypes = Math.Min(numberOfTypes, count - 1);
      result = new Type[count];
      for (int i = 0; i < count; i++)
      {
        if (i < numberOfParsableTypes)
        {
          result[i] = ParseType(typesStrings[i]);
        }
        else
        {
          result[i] = null; // No value parsed.
        }
      }

      return numberOfTypes;
    }

    /// <summary>
    /// This method tries to get the intermediate types from the cache.
    /// <br />
    /// If the method cannot find an entry in the cache it tries 
    /// to prepare an array of <see cref="Type"/> from the representation given in
    /// <see cref="IntermediateTypes"/>.
    /// <br />
    /// If the representation is missing or invalid, <see cref="Type"/>s will be filled
    /// up with <c>null</c> values.
    /// </summary>
    /// <returns>An array of <see cref="Type"/> that has
    /// <see cref="List{T}.Count"/> elements.</returns>
    private Type?[] GetIntermediateTypes()
    {
      // If we do not yet have types cached
      if (this.intermediateTypesCache == null)
      {
        // Read the types from the representation or create an empty array.
        ParseTypes(
          this.intermediateTypesRepresentation, this.Count,
          out this.intermediateTypesCache);
      }

      return this.intermediateTypesCache;
    }
  }
}
