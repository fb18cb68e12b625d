/*
 * Looks up a localized factory-setting text by key in the LanguageStore, under the prefix
 * "FactorySettings." followed by the setting's enum name.
 */
namespace Jalmetor.NovaScope.Settings.Helpers
{
    using Jalmetor.NovaScope.General.Enums;
    using Jalmetor.NovaScope.Settings.LanguageStore;

    public static class FactoryStringToLocalizedFactoryString
    {
        public static string GetLocalizedFactoryValue(ELocalizableFactorySetting factorySetting, string key)
        {
            string prefix = "FactorySettings." + factorySetting.ToString();

            return LanguageStore.Instance.GetString(key, prefix);
        }
    }
}
