using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// An XML file that survives a crash while it is written: the new content goes to a temporary file
/// that then replaces the file, whose previous content is kept as a backup. A file that is missing
/// or damaged is read from that backup.
/// </summary>
public class RobustXmlFile
{
    private const string BackupExtension = ".bak";
    private const string TemporaryExtension = ".tmp";

    private readonly object fileLock = new();

    public RobustXmlFile(string fullPath)
    {
        FullName = fullPath;
    }

    protected RobustXmlFile()
    {
        FullName = string.Empty;
    }

    public string FullName { get; }

    /// <summary>
    /// The content of the file, or of its backup; an empty document when neither can be read.
    /// </summary>
    public XDocument Read()
    {
        lock (fileLock)
        {
            return Read(FullName, out XDocument content) && content != null ? content : new XDocument();
        }
    }

    public void Write(XDocument content)
    {
        lock (fileLock)
        {
            Write(FullName, content);
        }
    }

    /// <summary>
    /// Reads the file, or its backup when the file is missing or damaged.
    /// </summary>
    /// <returns>True if one of the two could be read.</returns>
    protected virtual bool Read(string fullName, out XDocument content)
    {
        foreach (var candidate in new[] { fullName, fullName + BackupExtension })
        {
            if (File.Exists(candidate))
            {
                try
                {
                    content = XDocument.Load(candidate);
                    return true;
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException or XmlException)
                {
                    Logger.Error(CultureInfo.InvariantCulture, "RobustXmlFile: cannot read '{0}': {1}", candidate, e.Message);
                }
            }
        }

        content = null!;
        return false;
    }

    /// <summary>
    /// Writes the content to a temporary file first, then puts it in place of the file, whose old
    /// content becomes the backup.
    /// </summary>
    protected virtual void Write(string fullName, XDocument content)
    {
        var temporary = fullName + TemporaryExtension;
        content.Save(temporary);
        if (File.Exists(fullName))
        {
            File.Replace(temporary, fullName, fullName + BackupExtension, true);
        }
        else
        {
            File.Move(temporary, fullName);
        }
    }
}
