/*
 * Picks the fill brush for an ECG electrode. The bound value selects the colour-coding scheme (IEC
 * or AHA), and the converter parameter names the electrode. Each scheme has its own private lookup
 * from electrode to a shared Brushes instance. The conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.View.Converters;

/// <summary>
/// Converts from a <see cref="EEcgElectrodes"/> enumeration item
/// to a <see cref="SolidColorBrush"/> to fill it with.
/// </summary>
public class ElectrodeToBrushConverter : IValueConverter
{
    public object Convert(object     value,
                          Type       targetType,
                          object     parameter,
                          CultureInfo culture)
    {
        // These are unboxing casts to nullable enums. A null unboxes to null, but a boxed value of
        // any other type, such as a plain string parameter, throws InvalidCastException.
        var electrode = (EEcgElectrodes?)parameter;
        var colorCoding = (EEcgColorCodingScheme?)value;

        if (electrode is null || colorCoding is null)
        {
            // When either the scheme or the electrode is missing, the target receives a null
            // brush.
            return null;
        }

        // Scheme values other than IEC and AHA throw rather than falling back to a default colour.
        return colorCoding switch
        {
            EEcgColorCodingScheme.IEC => IecColor(electrode.Value),
            EEcgColorCodingScheme.AHA => AhaColor(electrode.Value),
            _ => throw new ArgumentException("invalid ECG color scheme!"),
        };
    }

    public object ConvertBack(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
    {
        // Brushes cannot be mapped back to an electrode, so the source is left untouched.
        return Binding.DoNothing;
    }

    /// <summary>
    /// Each electrode position gets a distinct colour per scheme, and the same position differs
    /// between schemes, e.g. LeftLeg is red here but green under IEC.
    /// </summary>
    private static SolidColorBrush AhaColor(EEcgElectrodes electrode)
    {
        return electrode switch
        {
            EEcgElectrodes.LeftLeg => Brushes.Red,
            EEcgElectrodes.RightLeg => Brushes.Green,
            EEcgElectrodes.LeftArm => Brushes.Black,
            EEcgElectrodes.RightArm => Brushes.White,
            EEcgElectrodes.Chest => Brushes.Brown,
            _ => throw new ArgumentException("invalid ECG electrode!"),
        };
    }

    /// <summary>
    /// Covers the same five positions as AhaColor but with IEC colours; for example, RightArm is
    /// red here and white under AHA. Any other electrode value throws.
    /// </summary>
    private static SolidColorBrush IecColor(EEcgElectrodes electrode)
    {
        return electrode switch
        {
            EEcgElectrodes.LeftLeg => Brushes.Green,
            EEcgElectrodes.RightLeg => Brushes.Black,
            EEcgElectrodes.LeftArm => Brushes.Yellow,
            EEcgElectrodes.RightArm => Brushes.Red,
            EEcgElectrodes.Chest => Brushes.White,
            _ => throw new ArgumentException("invalid ECG electrode!"),
        };
    }
}
