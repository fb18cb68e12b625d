using System;
using System.IO;
using System.Text;
using Jalmetor.Connectivity.Enums;
using Jalmetor.Connectivity.HL7.V2.Extensions;
using Jalmetor.Connectivity.HL7.V2.ORM;
using NHapi.Base.Model;
using NHapi.Model.V251.Datatype;
using NHapi.Model.V251.Group;
using NHapi.Model.V251.Message;
using NHapi.Base.Parser;
using Jalmetor.NovaScope.Logging;
using NHapi.Model.V251.Segment;

namespace Jalmetor.Connectivity.HL7.V2.MDM;

/// <summary>
/// Builds an MDM_T02 message that carries the PDF report back for a previously received order, and
/// passes it to the shared HL7 sender.
/// </summary>
internal class MdmSender : SpecificMessageSender
{
    internal MdmSender(Hl7Sender hl7Sender) : base(hl7Sender)
    {
    }

    #region Methods

    /// <summary>
    /// Never throws. Every failure is mapped to an ESendResult, and an empty built message leaves
    /// the result at Unknown.
    /// </summary>
    internal ESendResult Send(
        OrmItem ormItem,
        PdfItem pdfItem
    )
    {
        var result = ESendResult.Unknown;

        try
        {
            // The ormItem and pdfItem ToString() overloads used here anonymize by default, so
            // patient data stays out of this log line.
            LoggerExtensions.LogInterfaceCalled("MDMSender.Send(...) method", nameof(ormItem), ormItem.ToString(), nameof(pdfItem), pdfItem.ToString(), "this.hl7Sender.ConfigurationItems", Hl7Sender.ConfigurationItems.ToString());
            
            // Calling the three checks separately logs each problem on its own. The || still stops
            // at the first invalid part.
            if (!Hl7Sender.ConfigurationItems.IsValid || !ormItem.IsValid(out _) || !pdfItem.IsValid)
            {
                Logger.Error("Unable to send HL7 V2 MDM message because input is not valid.");
                result = ESendResult.IncorrectArguments;
            }
            else
            {
                var mdmMessageAsString = CreateMessage(ormItem, pdfItem, out var mshSegmentAsString);
                if (string.IsNullOrEmpty(mdmMessageAsString))
                {
                    Logger.Error("Unable to send HL7 V2 MDM message as message could not be created.");
                }
                else
                {
                    result = Send(mdmMessageAsString, mshSegmentAsString, out _);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Unable to send HL7 V2 MDM message.");
            result = ESendResult.Unknown;
        }
        
        LoggerExtensions.LogInterfaceEnded("MDMSender.Send(...) method", "return", result.ToString());
        return result;
    }

    private string CreateMessage(
        OrmItem ormItem, 
        PdfItem pdfItem,
        out string mshSegmentAsString
    )
    {
        // MDM_T02
        var nHapiMdmMessage = new MDM_T02();

        // MSH ----------------------------------------------------------------------------
        var parser = new PipeParser();
        // A single timestamp is used for MSH-7, EVN-2, OBR-7 and TXA-7, so all segments show the
        // same time.
        var now = DateTime.Now;
        var mdmMessageAsString = string.Empty;

        // Create MSH-segment
        nHapiMdmMessage.MSH.Set(Hl7Sender.ConfigurationItems, "MDM", "T02", "MDM_T02", now);
        // The MSH is encoded before any other segment is added, so this string holds the header
        // only. The base Send uses it separately from the full message.
        mshSegmentAsString = parser.Encode(nHapiMdmMessage);

        // EVN ----------------------------------------------------------------------------
        var evnSegment = nHapiMdmMessage.EVN;
        evnSegment.EventTypeCode.Value = "T02";
        evnSegment.RecordedDateTime.Time.SetLongDateWithSecond(now);

        // PID ----------------------------------------------------------------------------
        nHapiMdmMessage.PID.Set(ormItem.PatientIdentifierList, ormItem.PatientNameList);

        // PV1 ----------------------------------------------------------------------------
        nHapiMdmMessage.PV1.PatientClass.Value = "N"; // "Not applicable" - the only valid value as of HL7 Table 0004 Version 2.5.1.

        // ORC/OBR group ------------------------------------------------------------------
        var orderGroup = nHapiMdmMessage.AddCOMMON_ORDER();
        var commonOrderSegment = orderGroup.ORC;
        commonOrderSegment.OrderControl.Value = "RE"; // Status changed, "RE" = "Observations/Performed Service to follow"
        commonOrderSegment.PlacerOrderNumber.Set(ormItem.PlacerOrderNumber);       
        commonOrderSegment.FillerOrderNumber.Set(ormItem.FillerOrderNumber);
        // ORC and OBR both repeat the placer and filler numbers, so the report can be matched to
        // the order by ORC-2 or OBR-2.
        var orderDetailSegment = orderGroup.OBR;
        orderDetailSegment.PlacerOrderNumber.Set(ormItem.PlacerOrderNumber);
        orderDetailSegment.FillerOrderNumber.Set(ormItem.FillerOrderNumber);
        orderDetailSegment.UniversalServiceIdentifier.Set(ormItem.UniversalServiceIdentifier);
        orderDetailSegment.ObservationDateTime.Time.SetLongDateWithSecond(now);

        // TXA ----------------------------------------------------------------------------
        // According to "IHE Exercise Stress Testing for Evidence (ESTe) Profile, Revision 1.0 - Trial Implementation, July 6, 2018":
        // Step 1 in "3.4.4.2 Order Filling Use Case Scenario" states: "The PDM system creates an HL7 message to the Wearable ECG Scanner
        // using HL7 ORM_O01 message and DICOM Modality Worklist SCU in “Transmit Schedule Order” workflow from IHE HCC technical framework".
        // Further, in section "E.1.4 Files as Documents of HL7 V2" of EVIDENCE White Paper, Revision 1.5.3, official specifications state: 
        // "Tag value: TXA.12.1.1 “Unique document number”, Cautionary note: The Unique document number is NOT the same as the placer 
        // document number or filler document number."

        var txaSegment = nHapiMdmMessage.TXA;
        txaSegment.SetIDTXA.Value = "1";
        txaSegment.DocumentType.Value = "CD"; // CD = Cardiology, "Referral & Summary note"
        txaSegment.DocumentContentPresentation.Value = "AP"; // AP = "Appended", "Use when the content of the document is Base64-encoded and contained in OBX-5 of the same message."
        txaSegment.TranscriptionDateTime.Time.SetLongDateWithSecond(now);
        // Must come from the PDF item, not from the order numbers, because the unique document
        // number has to differ from the placer and filler numbers.
        txaSegment.UniqueDocumentNumber.EntityIdentifier.Value = pdfItem.UniqueDocumentNumber;
        txaSegment.DocumentCompletionStatus.Value = "DO"; // "Documented".

        // OBX ----------------------------------------------------------------
        //  Exercise stress test study
        var observationSegment = nHapiMdmMessage.AddOBSERVATION().OBX;
        observationSegment.ValueType.Value = "ED"; // "Encapsulate Data"
        // LOINC code for the exercise stress test study. "LN" in the next line names LOINC as the
        // coding system.
        observationSegment.ObservationIdentifier.Identifier.Value = "18752-6";
        observationSegment.ObservationIdentifier.Text.Value = "Exercise stress test study";
        observationSegment.ObservationIdentifier.NameOfCodingSystem.Value = "LN";
        if (pdfItem.ObservationResultStatus != null)
            switch (pdfItem.ObservationResultStatus)
            {
                case EObservationResultStatus.FinalResult:
                    observationSegment.ObservationResultStatus.Value = "F";
                    break;
                case EObservationResultStatus.Correction:
                    observationSegment.ObservationResultStatus.Value = "C";
                    break;
                default:
                    // Reached only for an enum value other than FinalResult or Correction. It is caught
                    // by Send and reported as Unknown.
                    throw new ArgumentOutOfRangeException();
            }
        var observationValue = CreatePdfObservationValue(nHapiMdmMessage, pdfItem.FilePath);
        if (observationValue == null)
        {
            // Clearing the message makes CreateMessage return an empty string, which Send treats
            // as "message could not be created".
            nHapiMdmMessage = null;
        }
        else
        {
            observationSegment.GetObservationValue(0).Data = observationValue;
        }

        if (nHapiMdmMessage is not null)
        {
            // Encode message as string
            try
            {
                mdmMessageAsString = parser.Encode(nHapiMdmMessage);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Problem while converting NHapi instance to HL7 message.");
                mdmMessageAsString = string.Empty;
            }
        }

        return mdmMessageAsString;
    }

    /// <summary>
    /// Read and base64 encode the PDF file.
    /// </summary>
    private static ED? CreatePdfObservationValue(
        IMessage nHapiMdmMessage,
        string pdfFilePath)
    {
        var observationValue = new ED(nHapiMdmMessage)
        {
            TypeOfData = { Value = "AP" },
            DataSubtype = { Value = "PDF" },
            Encoding = { Value = "Base64" }
        };

        try
        {
            // Read PDF
            if (!File.Exists(pdfFilePath))
            {
                Logger.Error("PDF file does not exist, unable to create HL7 OBX observation value.");
                observationValue = null;
            }
            else
            {
                // Check the file size in bytes. If greater than 100MB, log error and return null 
                var fileInfo = new FileInfo(pdfFilePath);

                if (fileInfo.Length > 100000000)
                {
                    Logger.Error($"PDF file too large ({fileInfo.Length} bytes), unable to create HL7 OBX observation value");
                    observationValue = null;
                }
                else
                {
                    var bytes = File.ReadAllBytes(pdfFilePath);
                    observationValue.Data.Value = Convert.ToBase64String(bytes);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Problem while reading PDF file, unable to create HL7 OBX observation value");
            observationValue = null;
        }

        return observationValue;
    }

    #endregion
}
