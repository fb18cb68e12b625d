using Jalmetor.Connectivity.HL7.V2.Interfaces;

namespace Jalmetor.Connectivity.HL7.V2.Extensions;

/// <summary>
/// Builds the configuration objects only to check them. Their IsValid rules apply to each value on
/// its own, not to how values combine.
/// </summary>
public static class Hl7SettingsInterfaceExtensions
{
    /// <summary>
    /// Checks if the values are valid for this interface independent of each other.
    /// </summary>
    public static bool AreListenerSettingValid(this IHl7SettingsInterface theInterface)
    {
        return new Hl7ListenerConfigurationItems(theInterface).IsValid;
    }

    /// <summary>
    /// Checks if the values are valid for this interface independent of each other.
    /// </summary>
    public static bool AreSenderSettingValid(this IHl7SettingsInterface theInterface)
    {
        return new Hl7SenderConfigurationItems(theInterface).IsValid;
    }  
}
