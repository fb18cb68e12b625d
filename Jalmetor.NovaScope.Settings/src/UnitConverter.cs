/*
 * Converts patient age, weight and height between stored units and the units chosen in regional
 * settings, through one lazily created shared instance. Each conversion reads the settings through
 * a property that refreshes the reference when it reports a change. With nothing attached, values
 * pass through unchanged.
 */
namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     Converts patient values between the units they are kept in (age in months, weight in kg,
///     height in cm) and the units the regional settings show them in. Without regional settings
///     attached, values stay in those units.
/// </summary>
public sealed class UnitConverter
{
    private const double PoundsPerKilogram = 2.20462262;
    private const double CentimetersPerInch = 2.54;
    private const int MonthsPerYear = 12;

    private static readonly Lazy<UnitConverter> LazyInstance = new(() => new UnitConverter());

    private SettingReference<RegionalSettings>? regionalSettingsRef;

    private UnitConverter()
    {
    }

    public static UnitConverter Instance => LazyInstance.Value;

    public void AttachRegionalSettings(SettingReference<RegionalSettings> regionalSettings) =>
        regionalSettingsRef = regionalSettings;

    /// <summary>
    /// Integer division truncates: 30 months shows as 2 years, and converting back gives 24.
    /// </summary>
    public int ConvertAgeFromSi(int ageInMonths) =>
        RegionalSettings?.AgeUnit == EAgeUnit.Years ? ageInMonths / MonthsPerYear : ageInMonths;

    public int ConvertAgeToSi(int age) =>
        RegionalSettings?.AgeUnit == EAgeUnit.Years ? age * MonthsPerYear : age;

    /// <summary>
    /// 70 kg gives 154.32, shown as 154 lb; 154 lb converts back to 69.85, stored as 70.
    /// </summary>
    public int ConvertWeightFromSi(int weightInKg) =>
        RegionalSettings?.WeightUnit == EWeightUnit.Pounds ? Round(weightInKg * PoundsPerKilogram) : weightInKg;

    public int ConvertWeightToSi(int weight) =>
        RegionalSettings?.WeightUnit == EWeightUnit.Pounds ? Round(weight / PoundsPerKilogram) : weight;

    public int ConvertHeightFromSi(int heightInCm) =>
        RegionalSettings?.HeightUnit == EHeightUnit.Inches ? Round(heightInCm / CentimetersPerInch) : heightInCm;

    public int ConvertHeightToSi(int height) =>
        RegionalSettings?.HeightUnit == EHeightUnit.Inches ? Round(height * CentimetersPerInch) : height;

    private RegionalSettings? RegionalSettings
    {
        // Update runs only when the reference reports a change.
        get
        {
            if (regionalSettingsRef?.IsChanged == true)
            {
                regionalSettingsRef.Update();
            }

            return regionalSettingsRef?.Setting;
        }
    }

    /// <summary>
    /// AwayFromZero rounds midpoints like 2.5 up to 3, not to 2.
    /// </summary>
    private static int Round(double value) => (int)Math.Round(value, MidpointRounding.AwayFromZero);
}
