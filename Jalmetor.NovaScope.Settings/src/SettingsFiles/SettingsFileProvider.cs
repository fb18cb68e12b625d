namespace Jalmetor.NovaScope.Settings.SettingsFiles
{
    #region Namespaces

    using System;
    using System.Collections.Generic;

    using System.IO;
    using System.Xml.Linq;
    using Jalmetor.NovaScope.General;
    using Jalmetor.NovaScope.Logging;

    #endregion Namespaces

    /// <summary>
    /// Provides the latest settings files and their content from disk.
    /// </summary>
    public sealed class SettingsFileProvider
    {
        /// <summary>
        /// Gets the settings file name of a settings type.
        /// </summary>
        /// <param name="settingsType">The settings type.</param>
        /// <returns>The settings file name.</returns>
        public static string GetFileName(ESettingsType settingsType)
        {
            switch (settingsType)
            {
                case ESettingsType.System:
                    // The file names are fixed per type; any other type gives an empty name, and
                    // the path combines to a directory only.
                    return "SystemSettings.xml";
                case ESettingsType.Machine:
                    return "MachineSettings.xml";
                case ESettingsType.Instrument:
                    return "InstrumentSettings.xml";
                case ESettingsType.Profile:
                    return "ProfileSettings.xml";
                case ESettingsType.State:
                    return "StateResults.xml";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Gets the settings file location.
        /// </summary>
        /// <param name="settingsType">The settings type.</param>
        /// <param name="profileId">The settings profile factory identifier.</param>
        /// <returns>The settings file name.</returns>
        public static string GetSettingsFileLocation(ESettingsType settingsType, string profileId)
        {
            return GetSettingsFileLocation(settingsType, profileId, string.Empty);
        }

        /// <summary>
        /// Gets the settings file location.
        /// </summary>
        /// <param name="settingsType">Type of the settings.</param>
        /// <param name="profileId">The settings profile factory identifier.</param>
        /// <param name="profilePath">The settings profile path.</param>
        /// <returns>The settings file path and name.</returns>
        private static string GetSettingsFileLocation(ESettingsType settingsType, string profileId, string profilePath)
        {
            switch (settingsType)
            {
                case ESettingsType.System:
                case ESettingsType.Machine:
                    // System, Machine and State files always go in the system directory and ignore
                    // both the profile id and the profile path.
                    return Path.Combine(FactorySettings.Instance.SystemDirectory, GetFileName(settingsType));
                case ESettingsType.Instrument:
                    // An explicit profile path takes priority; otherwise Instrument falls back to
                    // the system directory, while Profile falls back to the user profile
                    // directory.
                    if (!string.IsNullOrEmpty(profilePath))
                    {
                        return Path.Combine(profilePath, GetFileName(settingsType));
                    }
                    else
                    {
                        return Path.Combine(FactorySettings.Instance.SystemDirectory, GetFileName(settingsType));
                    }
                case ESettingsType.State:
                    var fileName = GetFileName(settingsType);
                    return Path.Combine(FactorySettings.Instance.SystemDirectory, fileName);
                case ESettingsType.Profile:
                default:
                    if (!string.IsNullOrEmpty(profilePath))
                    {
                        return Path.Combine(profilePath, GetFileName(settingsType));
                    }
                    else
                    {
                        return Path.Combine(
                            UserProfileManager.Instance.ProfilePath(profileId),
                            GetFileName(settingsType));
                    }
            }
        }

        /// <summary>
        /// Gets the settings file.
        /// </summary>
        /// <param name="settingsType">Type of the settings.</param>
        /// <param name="profileId">The settings profile identifier.</param>
        /// <param name="profilePath">The settings profile path.</param>
        /// <returns>The settings file.</returns>
        public RobustSettingsFile GetSettingsFile(ESettingsType settingsType, string profileId, string profilePath)
        {
            bool updateFile = true;

            if (this.files.TryGetValue(settingsType, out RobustSettingsFile file))
            {
                // Determine if the profile has changed when the profile specific settings are requested,
                // otherwise return the current profile specific settings.
                if (file.FullName.Equals(
                    SettingsFileProvider.GetSettingsFileLocation(settingsType, profileId, profilePath),
                    StringComparison.OrdinalIgnoreCase))
                {
                    updateFile = false;
                }
            }

            if (updateFile)
            {
                this.files[settingsType] = SettingsFileProvider.GetSettingsFromFile(settingsType, profileId, profilePath);
                // When the file is replaced, the cached content is dropped so the next content
                // request reads the new file.
                if (filesContent.ContainsKey(settingsType))
                {
                    filesContent.Remove(settingsType);
                }
            }

            return this.files[settingsType];
        }

        /// <summary>
        /// Gets the settings file content.
        /// </summary>
        /// <param name="settingsType">Type of the settings.</param>
        /// <param name="profileId">The settings profile identifier.</param>
        /// <param name="profilePath">The settings profile path.</param>
        /// <returns>The settings file content.</returns>
        public XDocument GetSettingsFileContent(ESettingsType settingsType, string profileId, string profilePath)
        {
            RobustSettingsFile file = GetSettingsFile(settingsType, profileId, profilePath);
            if (!this.filesContent.ContainsKey(settingsType))
            {
                // Content is read once per type and then reused until the file changes or
                // ReloadFileContent is called.
                XDocument content = file.Read();
                if (content != null)
                {
                    this.filesContent[settingsType] = content;
                }
                else
                {
                    // Null content is not cached, so null is returned and the next request
                    // reads the file again.
                    Logger.Error("SettingsFileProvider.GetSettingsFileContent: content was null");
                    return null;
                }
            }

            return this.filesContent[settingsType];
        }

        /// <summary>
        /// Reload the File content.
        /// </summary>
        public void ReloadFileContent(ESettingsType settingsType)
        {
            // remove the, by this class, cached content of the given settingsType file
            this.files.Remove(settingsType);
            // Both caches are cleared, so the next request builds a new file object and reads the
            // disk again.
            this.filesContent.Remove(settingsType);
        }

        /// <summary>
        /// Gets the settings file.
        /// </summary>
        /// <param name="settingsType">Type of the settings.</param>
        /// <param name="profileId">The settings profile identifier.</param>
        /// <param name="profilePath">The settings profile path.</param>
        /// <returns>The settings file.</returns>
        private static RobustSettingsFile GetSettingsFromFile(ESettingsType settingsType, string profileId, string profilePath)
        {
            return new RobustSettingsFile(SettingsFileProvider.GetSettingsFileLocation(settingsType, profileId, profilePath));
        }

        /// <summary> Files </summary>
        private readonly IDictionary<ESettingsType, RobustSettingsFile> files =
            new Dictionary<ESettingsType, RobustSettingsFile>();

        /// <summary> Files content </summary>
        private readonly IDictionary<ESettingsType, XDocument> filesContent =
            new Dictionary<ESettingsType, XDocument>();
    }
}
