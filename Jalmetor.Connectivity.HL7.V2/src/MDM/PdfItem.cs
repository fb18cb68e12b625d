/*
 * Holds the PDF file path, unique document number and result status that MdmSender needs to build
 * an MDM message, checks that they are usable, and formats them for logging. MdmSender checks
 * IsValid before it reads the file and writes the document number into TXA.
 */
using System.IO;
using Jalmetor.Connectivity.Enums;
using System.Text;
using Jalmetor.Connectivity.HL7.V2.Extensions;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.Connectivity.HL7.V2.MDM;

internal class PdfItem
{
    internal PdfItem()
    {
        FilePath = string.Empty;
        ObservationResultStatus = null;
        UniqueDocumentNumber = string.Empty;
    }

    internal string FilePath { get; set; }

    /// <summary>
    /// Every check runs and logs its own warning instead of stopping at the first failure, so one
    /// call reports all problems; the file-existence check runs only for a non-empty path.
    /// </summary>
    internal bool IsValid
    {
        get
        {
            var result = true;

            if (string.IsNullOrEmpty(FilePath))
            {
                Logger.Warn("PdfItem.FilePath is null or empty.");
                result = false;
            }
            else if (!File.Exists(FilePath))
            {
                Logger.Warn("PdfItem.FilePath does not point to an existing file.");
                result = false;
            }

            if (string.IsNullOrEmpty(UniqueDocumentNumber))
            {
                Logger.Warn("PdfItem.UniqueDocumentNumber is null or empty.");
                result = false;
            }

            if (ObservationResultStatus == null)
            {
                Logger.Warn("PdfItem.ObservationResultStatus does not have a value.");
                result = false;
            }

            return result;
        }
    }

    public EObservationResultStatus? ObservationResultStatus { get; set; }

    public string UniqueDocumentNumber { get; set; }
    
    public override string ToString() => ToString(true);

    /// <summary>
    /// Example with anonymization on and status FinalResult: ... (FilePath), ...
    /// (UniqueDocumentNumber), "FinalResult" (ObservationResultStatus); the status is never hidden,
    /// and a null status prints as nothing.
    /// </summary>
    public string ToString(bool performAnonymization)
    {
        StringBuilder stringBuilder = new();
        stringBuilder.Append(FilePath.ToAnonymizedString(performAnonymization));
        stringBuilder.Append(" (FilePath)");
        stringBuilder.Append(", ");
        stringBuilder.Append(UniqueDocumentNumber.ToAnonymizedString(performAnonymization));
        stringBuilder.Append(" (UniqueDocumentNumber)");
        stringBuilder.Append(", ");
        stringBuilder.Append(ObservationResultStatus?.ToString()?.ToAnonymizedString(false) ?? string.Empty);
        stringBuilder.Append(" (ObservationResultStatus)");
        
        return stringBuilder.ToString();
    }
}
