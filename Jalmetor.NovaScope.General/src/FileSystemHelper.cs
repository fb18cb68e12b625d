using System.IO;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// Checks and cleans names that become files or folders.
/// </summary>
public static class FileSystemHelper
{
    private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();

    /// <summary>
    /// True for a name that is not blank and holds no character a file or folder name cannot have.
    /// </summary>
    public static bool IsValidDirectoryName(string name)
    {
        return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(InvalidFileNameChars) < 0;
    }

    /// <summary>
    /// Replaces each character a file name cannot have by "_", and collapses the doubled
    /// underscores this gives, e.g. "a:/b" becomes "a_b".
    /// </summary>
    public static string SanitizeFilename(string fileName)
    {
        foreach (char invalidChar in InvalidFileNameChars)
        {
            fileName = fileName.Replace(invalidChar, '_');
        }

        while (fileName.Contains("__"))
        {
            fileName = fileName.Replace("__", "_");
        }

        return fileName;
    }
}
