/*
 * Stores HL7 messages as .hl7 files named by local time to the millisecond, in a folder that is
 * created on demand. The string overload encodes the text with the given character set and hands
 * the bytes to the byte overload. Both overloads catch and log errors instead of throwing. A lock
 * on one per-instance object serialises writes made through the same MessageFiles. Once the folder
 * holds more than 99 files, the file whose name sorts first is deleted before the new file is
 * added.
 */
using Jalmetor.Connectivity.Enums;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.Connectivity.HL7.V2;

internal class MessageFiles
{
    internal void Write(string messagesDirectoryPath, string messageAsString, ECharacterSet eCharacterSet)
    {
        try
        {
            var messageAsBytes = CharacterEncoding.GetMessageAsBytes(messageAsString, eCharacterSet);

            Write(messagesDirectoryPath, messageAsBytes);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Unable to write message to file.");
        }
    }

    /// <summary>
    /// Returns the full path of the file written, or an empty string when the folder could not be
    /// used, for example when a blank path makes CreateDirectory throw.
    /// </summary>
    internal string Write(string messagesDirectoryPath, byte[] messageAsBytes)
    {
        var filePath = string.Empty;

        // Guarantee that multiple tasks cannot write a message to the same file simultaneously
        // and that Directory.Exists(...) and File.Exists(...) will not interfere.
        lock (lockObject)
        {
            try
            {
                // Conditional check because this may have taken some time the first time.
                // AIP/TCP may have time out because it fails to start.
                if (!Directory.Exists(messagesDirectoryPath))
                {
                    Directory.CreateDirectory(messagesDirectoryPath);
                }

                if (!string.IsNullOrWhiteSpace(messagesDirectoryPath) && Directory.Exists(messagesDirectoryPath))
                {
                    var isFileWritten   = false;
                    var timestamp       = DateTime.Now;
                    var existingFiles   = Directory.GetFiles(messagesDirectoryPath);

                    // With 100 files present, one is deleted and one is written, so the folder
                    // stays at 100 files. The smallest name is the oldest because names begin with
                    // the timestamp, from year to millisecond.
                    if (existingFiles.Length > MaxNumberOfMessageFiles)
                    {
                        var oldestFile = existingFiles.Min();
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(oldestFile))
                            {
                                File.Delete(oldestFile);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex, $"Unable to delete oldest HL7 message file \"{oldestFile}\".");
                        }
                    }
                    do
                    {
                        filePath = Path.Combine(messagesDirectoryPath, $"{timestamp:yyyy_MM_dd HH_mm_ss_fff}.hl7");

                        if (!File.Exists(filePath))
                        {
                            File.WriteAllBytes(filePath, messageAsBytes);
                            isFileWritten = true;
                        }
                        else
                        {
                            // On a name clash the timestamp moves forward 1 ms, for example from a
                            // name ending _123 to one ending _124, until a free name is found.
                            timestamp = timestamp.AddMilliseconds(1);
                        }
                    }
                    while (!isFileWritten);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Unable to write message to file \"{filePath}\".");
            }
        }

        return filePath;
    }

    private const int MaxNumberOfMessageFiles = 99;

    private readonly object lockObject = new object();
}
