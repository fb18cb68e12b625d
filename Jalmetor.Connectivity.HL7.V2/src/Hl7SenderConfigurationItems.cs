/*
 * Holds the settings an HL7 sender needs to reach a remote system over MLLP. The empty constructor
 * fills defaults, and the other copies the values from an IHl7SettingsInterface and puts the
 * message archive in an OUT subfolder. Mllp.Connect reads IsValid, which checks host, port and
 * timeout, before it opens a TCP connection. SpecificMessageSender then uses Timeout, CharacterSet
 * and MessagesDirectoryPath for the same send. ToString lists every value with its label for
 * logging.
 */
using System.Text;
using Jalmetor.Connectivity.Enums;
using Jalmetor.Connectivity.HL7.V2.Extensions;
using Jalmetor.Connectivity.HL7.V2.Interfaces;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.Connectivity.HL7.V2;

internal class Hl7SenderConfigurationItems
{
    /// <summary>
    /// These defaults leave the item invalid, because an empty host and a null port both fail
    /// IsValid; the null Timeout is accepted.
    /// </summary>
    internal Hl7SenderConfigurationItems()
    {
        CharacterSet            = ECharacterSet.Ascii;
        LocalApplication        = string.Empty;
        LocalFacility           = string.Empty;
        MessagesDirectoryPath   = string.Empty;
        RemoteApplication       = string.Empty;
        RemoteFacility          = string.Empty;
        RemoteHostName          = string.Empty;
        RemotePortNumber        = null;
        Timeout                 = null;
    }

    internal Hl7SenderConfigurationItems(IHl7SettingsInterface config)
    {
        CharacterSet            = config.CharacterSet;
        LocalApplication        = config.LocalApplication;
        LocalFacility           = config.LocalFacility;
        // The sender archive is the configured folder plus OUT, so a configured "Hl7" becomes
        // "Hl7" and "OUT" joined by the platform separator.
        MessagesDirectoryPath   = Path.Combine(config.MessagesDirectoryPath, SenderDirectoryName);
        RemoteApplication       = config.RemoteApplication;
        RemoteFacility          = config.RemoteFacility;
        RemoteHostName          = config.RemoteHostName;
        RemotePortNumber        = config.RemotePortNumber;
        // TimeoutSender is the sender-specific timeout; SpecificMessageSender applies it in
        // milliseconds to both reading and writing, but only when it is above zero.
        Timeout                 = config.TimeoutSender;
    }

    internal ECharacterSet  CharacterSet            { get; set; }
    internal string         LocalApplication        { get; set; }
    internal string         LocalFacility           { get; set; }
    internal string         MessagesDirectoryPath   { get; set; }
    internal string         RemoteApplication       { get; set; }
    internal string         RemoteFacility          { get; set; }
    internal string         RemoteHostName          { get; set; }
    internal int?           RemotePortNumber        { get; set; }
    internal int?           Timeout                 { get; set; }

    /// <summary>
    /// Every check runs and logs its own warning, so one read can log several problems, and each
    /// later read logs them again. A blank host, a missing port, a port outside 1..65535 (0 or
    /// 70000 fail, 2575 passes) or a negative timeout make the result false; a null or zero timeout
    /// passes.
    /// </summary>
    internal bool IsValid
    {
        get
        {
            var isValid = true;

            if (string.IsNullOrWhiteSpace(RemoteHostName))
            {
                Logger.Warn("RemoteHL7System.RemoteHostName is empty.");
                isValid = false;
            }

            if (RemotePortNumber.HasValue)
            {
                int remotePortNumberAsInt = RemotePortNumber.Value;
                if ((remotePortNumberAsInt < 1) || (remotePortNumberAsInt > 65535))
                {
                    Logger.Warn($"RemoteHL7System.RemotePortNumber is {RemotePortNumber} (not valid value).");
                    isValid = false;
                }
            }
            else
            {
                Logger.Warn("RemoteHL7System.RemotePortNumber does not have a value.");
                isValid = false;
            }

            if (Timeout.HasValue)
            {
                if (Timeout.Value < 0)
                {
                    Logger.Warn($"RemoteHL7System.Timeout is {Timeout} (not valid value).");
                    isValid = false;
                }
            }

            return isValid;
        }
    }

    public override string ToString()
    {
        var resultSB = new StringBuilder();
        // Each value goes through ToAnonymizedString before its label is added, and the pairs are
        // joined with ", ".
        resultSB.Append(CharacterSet.ToString().ToAnonymizedString()        + " (CharacterSet)");      resultSB.Append(", ");
        resultSB.Append(LocalApplication.ToAnonymizedString()               + " (LocalApplication)");  resultSB.Append(", ");
        resultSB.Append(LocalFacility.ToAnonymizedString()                  + " (LocalFacility)");     resultSB.Append(", ");
        resultSB.Append(MessagesDirectoryPath.ToAnonymizedString()          + " (MessagesDirectoryPath)");      resultSB.Append(", ");
        resultSB.Append(RemoteApplication.ToAnonymizedString()              + " (RemoteApplication)");      resultSB.Append(", ");
        resultSB.Append(RemoteFacility.ToAnonymizedString()                 + " (RemoteFacility)");      resultSB.Append(", ");
        resultSB.Append(RemoteHostName.ToAnonymizedString()                 + " (RemoteHostName)");      resultSB.Append(", ");
        resultSB.Append(RemotePortNumber.ToAnonymizedString()               + " (RemotePortNumber)");      resultSB.Append(", ");
        resultSB.Append(Timeout.ToAnonymizedString()                        + " (Timeout)");

        return resultSB.ToString();
    }

    private const string SenderDirectoryName = "OUT";
}
