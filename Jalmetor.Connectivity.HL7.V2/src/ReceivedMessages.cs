/*
 * Collects OrmItem orders parsed from received HL7 messages in a concurrent dictionary keyed by
 * each item's hash code. Items arrive through HandleReceivedMessage, which first archives the raw
 * bytes through the listener's MessageFiles, or through LoadMessagesFromFiles, which re-reads
 * archived files. Both paths decode with CharacterEncoding, parse with OrmParser, tag each item
 * with its file path and skip items whose WorkItemId is already stored. Remove drops an item and
 * deletes its file once no other stored item points to that file.
 */
using Jalmetor.Connectivity.Enums;
using Jalmetor.Connectivity.HL7.V2.ORM;
using Jalmetor.NovaScope.Logging;
using NHapi.Base.Parser;
using NHapi.Model.V251.Message;
using System.Collections;
using System.Collections.Concurrent;

namespace Jalmetor.Connectivity.HL7.V2;

internal class ReceivedMessages : IEnumerable<OrmItem>
{
    internal ReceivedMessages(Hl7Listener hl7Listener)
    {
        this.hl7Listener = hl7Listener;
    }

    /// <summary>
    /// id is a position in a list copied from the dictionary at call time, not a dictionary key.
    /// ConcurrentDictionary keeps no order, so a position may point to a different item after items
    /// are added or removed.
    /// </summary>
    internal OrmItem this[int id] => items.Select(x => x.Value).ToList()[id];

    public IEnumerator<OrmItem> GetEnumerator()
    {
        return items.Select(x => x.Value).ToList().GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    internal void LoadMessagesFromFiles(DateTime fromTime)
    {
        try
        {
            if (!string.IsNullOrEmpty(hl7Listener.ConfigurationItems.MessagesDirectoryPath))
            {
                foreach (var file in Directory.EnumerateFiles(hl7Listener.ConfigurationItems.MessagesDirectoryPath))
                {
                    // The creation time serves as the message time. HandleReceivedMessage parses
                    // with DateTime.Now taken just before it writes the file, so reloading gives
                    // the parser nearly the same time.
                    var timestamp = File.GetCreationTime(file);
                    if (timestamp >= fromTime)
                    {
                        // Each file gets its own try block in LoadMessageFromFile, so one
                        // unreadable file does not stop the scan.
                        LoadMessageFromFile(file, timestamp);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Problem occurred while reading HL7 files from directory \"{hl7Listener.ConfigurationItems.MessagesDirectoryPath}\".");
        }
    }

    private void LoadMessageFromFile(string filePath, DateTime fileCreationTime)
    {
        try
        {
            var messageAsBytes      = File.ReadAllBytes(filePath);
            var eCharacterSet       = CharacterEncoding.GetCharacterSet(messageAsBytes);

            if (eCharacterSet != null)
            {
                var messageAsString = CharacterEncoding.GetMessageAsString(messageAsBytes, (ECharacterSet)eCharacterSet);
                var items = OrmParser.ParseMessage(fileCreationTime, messageAsString, out var isMessageCorrect, out var messageProblemDescription);
                // The path lets Remove delete the file later and shows it which items share one
                // file.
                items.ForEach(x => x.FilePath = filePath);
                AddRangeOfItems(items);

                // Items are kept even when the message is not fully correct; an empty list means
                // nothing in the file could be used.
                if (items.Any())
                {
                    if (!isMessageCorrect)
                    {
                        Logger.Error($"HL7 file \"{filePath}\" is not correct: {messageProblemDescription}.");
                    }
                }
                else
                {
                    Logger.Error($"HL7 file \"{filePath}\" could not be handled.");
                }
            }
            else
            {
                Logger.Error($"Character set not supported for HL7 file \"{filePath}\"");
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Problem occurred while reading HL7 file \"{filePath}\".");
        }
    }

    /// <summary>
    /// When the character set is null, the message counts as handled but not correct, so
    /// SendResponseAck answers AR with the problem text. The raw bytes are already archived by that
    /// point.
    /// </summary>
    internal void HandleReceivedMessage(byte[] messageAsBytes, out string messageAsString, out bool isMessageHandled, out bool isMessageCorrect, out string messageProblemDescription)
    {
        messageAsString = string.Empty;
        var fileCreationTime = DateTime.Now;
        var messageFilePath = string.Empty;
        if (!string.IsNullOrWhiteSpace(hl7Listener.ConfigurationItems.MessagesDirectoryPath))
        {
            messageFilePath = hl7Listener.MessageFiles.Write(hl7Listener.ConfigurationItems.MessagesDirectoryPath, messageAsBytes);
        }
        var eCharacterSet = CharacterEncoding.GetCharacterSet(messageAsBytes);
        if (eCharacterSet == null)
        {
            isMessageHandled = true;
            isMessageCorrect = false;
            messageProblemDescription = "Invalid message or character set not supported";
            return;
        }
        messageAsString             = CharacterEncoding.GetMessageAsString(messageAsBytes, (ECharacterSet)eCharacterSet);
        var items                   = OrmParser.ParseMessage(fileCreationTime, messageAsString, out isMessageCorrect, out messageProblemDescription);

        items.ForEach(x => x.FilePath = messageFilePath);
        AddRangeOfItems(items);
        // An ORM_O01 is handled even when no order in it is correct: it is answered AR with the
        // problem found, not AE as a message type that is not supported.
        isMessageHandled = new PipeParser().Parse(messageAsString, "2.5.1") is ORM_O01;
    }

    private void AddRangeOfItems(List<OrmItem> itemsToAdd)
    {
        itemsToAdd.ForEach(AddItem);
    }

    private void AddItem(OrmItem item)
    {
        // An item whose WorkItemId is already stored is dropped, so reloading a file or receiving
        // the same order twice adds it only once. If TryAdd finds the hash-code key already in
        // use, the new item is dropped as well.
        if (items.All(x => x.Value.WorkItemId != item.WorkItemId))
        {
            items.TryAdd(item.GetHashCode(), item);
        }
    }

    public void Remove(OrmItem message)
    {
        try
        {
            // Items parsed from one message share a file: with two such items, removing the first
            // keeps the file and removing the second deletes it. An empty FilePath fails
            // File.Exists, so nothing is deleted.
            var isFileShared = items.Any(x => x.Key != message.GetHashCode() && x.Value.FilePath == message.FilePath);
            if (!isFileShared && File.Exists(message.FilePath))
            {
                File.Delete(message.FilePath);
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, nameof(ReceivedMessages) + $": Error while removing {nameof(OrmItem)} file");
        }

        // This runs whether or not deleting the file succeeded.
        try
        {
            items.TryRemove(message.GetHashCode(), out _);
        }
        catch (Exception e)
        {
            Logger.Error(e, nameof(ReceivedMessages) + $": Error while removing {nameof(OrmItem)} from dictionary");
        }
    }

    private readonly Hl7Listener hl7Listener;
    private readonly ConcurrentDictionary<int, OrmItem> items = new ConcurrentDictionary<int, OrmItem>();
}
