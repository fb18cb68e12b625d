/*
 * Builds and tidies data-file paths. Create joins a data-type tag, an axis tag and any extra parts
 * with underscores into a name ending in .nsd, replaces characters the platform rejects, and
 * combines the result with a root folder. Cleanup removes those tags again, leaving the
 * caller-supplied parts. An enum value without a tag is logged as an error, and its enum name is
 * used as the tag.
 */
using System.Globalization;
using System.IO;

using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Model
{
    public static class DataFileName
    {
        private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars();
        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();

        public static string Create(string rootPath, EDataType dataType, EAxis axis, params object[] parts)
        {
            // For example, Create(root, EDataType.Signal, EAxis.AxisX, "ch1") yields the name
            // "Signal_X_ch1.nsd".
            string fileName = $"{ToString(dataType)}_{ToString(axis)}_{ToString(parts)}.nsd";
            // File-name characters are replaced before the name is combined with the root, so a
            // separator inside a part cannot create a subfolder. For example, part "/b" becomes
            // "_b".
            foreach (char invalidChar in InvalidFileNameChars)
            {
                fileName = fileName.Replace(invalidChar, '_');
            }

            string filePath = Path.Combine(rootPath, fileName);
            foreach (char invalidChar in InvalidPathChars)
            {
                filePath = filePath.Replace(invalidChar, '_');
            }

            // The collapse runs over the whole path, root included. In the "/b" example,
            // "Signal_X__b.nsd" becomes "Signal_X_b.nsd".
            filePath = filePath.Replace("___", "_");
            filePath = filePath.Replace("__", "_");
            return filePath;
        }

        public static string Cleanup(string fileName)
        {
            string cleanName = fileName;
            // Tags are removed wherever they occur, including inside the caller's text. For
            // example, "Signal_X_heart.nsd" becomes "__heart.nsd", then "_heart.nsd", and trimming
            // gives "heart.nsd".
            foreach (EDataType type in Enum.GetValues(typeof(EDataType)))
            {
                cleanName = cleanName.Replace(ToString(type), string.Empty);
            }

            foreach (EAxis axis in Enum.GetValues(typeof(EAxis)))
            {
                cleanName = cleanName.Replace(ToString(axis), string.Empty);
            }

            cleanName = cleanName.Replace("___", "_");
            cleanName = cleanName.Replace("__", "_");
            cleanName = cleanName.TrimStart('_');
            // If removing the tags leaves nothing, the original name is returned unchanged.
            return !string.IsNullOrEmpty(cleanName) ? cleanName : fileName;
        }

        private static string ToString(params object[] parts)
        {
            // Each part is followed by an underscore, and the trailing underscores are trimmed.
            // Underscores at the end of the last part are trimmed as well, and no parts gives an
            // empty string.
            string name = string.Empty;
            foreach (object part in parts)
            {
                name += part.ToString();
                name += "_";
            }

            return name.TrimEnd('_');
        }

        private static string ToString(EDataType dataType) => dataType switch
        {
            EDataType.Signal => "Signal",
            EDataType.Algorithm => "Algo",
            EDataType.DeviceStatus => "DeviceStatus",
            EDataType.Unknown => "Unknown",
            _ => Log("dataType", dataType.ToString()),
        };

        private static string ToString(EAxis axis) => axis switch
        {
            EAxis.AxisX => "X",
            EAxis.AxisY => "Y",
            _ => Log("axis", axis.ToString()),
        };

        /// <summary>
        /// Returning the enum name lets the switch arms use the logging call as their value.
        /// </summary>
        private static string Log(string kind, string type)
        {
            Logger.Error(CultureInfo.InvariantCulture, "DataFileName: unknown " + kind + " '" + type + "'.");
            return type;
        }
    }
}
