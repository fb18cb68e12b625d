using System.Globalization;
using System.IO;

using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Model
{
    /// <summary>
    /// The MeasurementDirectory class is a public API support class
    /// </summary>
    public static class MeasurementDirectory
    {
        /// <summary>
        /// Creates the directory and marks the directory as a measurement directory
        /// </summary>
        /// <param name="path">The new path to create</param>
        public static void CreateDirectory(string path)
        {
            // The marker file is only written when this call creates the directory, so an existing
            // unmarked directory stays unmarked.
            if (!Directory.Exists(path))
            {
                _ = Directory.CreateDirectory(path);
                MarkMeasurementDirectory(path);
            }
        }

        /// <summary>
        /// Marks a directory as a measurement directory
        /// </summary>
        /// <param name="path">The directory to mark</param>
        public static void MarkMeasurementDirectory(string path)
        {
            // The presence of this file is what IsValidMeasurementDirectory checks; its content is
            // only the local time of marking.
            var fileName = Path.Combine(path, "is_measurement");
            var content = string.Format(CultureInfo.InvariantCulture, "{0}", SettingsManager.Instance.GetSettingOnly<RegionalSettings>("RegionalSettings").CurrentTimeZoneNow);
            File.WriteAllText(fileName, content);
        }

        /// <summary>
        /// Checks that a directory contains a measurement
        /// </summary>
        /// <param name="path">The directory to evaluate</param>
        /// <returns>True if the directory contains a measurement</returns>
        public static bool IsValidMeasurementDirectory(string path)
        {
            return File.Exists(Path.Combine(path, "is_measurement"));
        }
        /// <summary>
        /// Checks a separate marker file, so a directory can be both valid and invalid at once.
        /// </summary>
        public static bool IsInvalidMeasurementDirectory(string path)
        {
            return File.Exists(Path.Combine(path, "is_invalidMeasurement"));
        }
    }
}
