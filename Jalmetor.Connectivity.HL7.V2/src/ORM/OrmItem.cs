/*
 * Turns each order group of a parsed ORM_O01 message into a work item that carries the patient
 * data from the PID segment, plus the order numbers, service identifier and scheduled start of
 * that order. Create reads the PID once, then builds one item per ORDER repetition with the same
 * patient lists, and discards every item if anything throws. Several setters also copy the first
 * list entry or identifier into inherited WorkItem members such as PatientId and
 * RequestedProcedureId. IsValid then checks the fields an MDM reply needs, and ToString writes
 * them for logs, hiding patient data on request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Jalmetor.Connectivity.HL7.V2.DataTypes;
using Jalmetor.Connectivity.HL7.V2.Extensions;
using Jalmetor.NovaScope.Logging;
using NHapi.Model.V251.Message;
using NHapi.Model.V251.Segment;

namespace Jalmetor.Connectivity.HL7.V2.ORM;

internal class OrmItem : WorkItem
{
    #region Constants

    /// <summary>
    /// The full HL7 timestamp with seconds, for example "20240131143000", in which Requested shows
    /// the scheduled start.
    /// </summary>
    private const string DateFormatString = "yyyyMMddHHmmss";

    /// <summary>
    /// OBR-6 as it comes: with or without seconds or fractions of a second, with or without a
    /// +/-ZZZZ time zone offset.
    /// </summary>
    private static readonly string[] RequestedFormatStrings = [DateFormatString, "yyyyMMddHHmm", "yyyyMMddHHmmss.FFFF", "yyyyMMddHHmmsszzz", "yyyyMMddHHmmzzz", "yyyyMMddHHmmss.FFFFzzz"];

    #endregion

    #region Fields

    /// <summary>
    /// Set once through PatientIdentifierList's init; Create hands the same list instance to every
    /// item from one message, so a change made through one item shows in all of them.
    /// </summary>
    private readonly List<ExtendedCompositeId> patientIdentifierList;

    /// <summary>
    /// Shares its instance across the items of one message in the same way, which matters because
    /// the PatientName getter can add an entry to it.
    /// </summary>
    private readonly List<ExtendedPersonName> patientNameList;

    /// <summary>
    /// Written only through UniversalServiceIdentifier, so RequestedProcedureId stays in step with
    /// it.
    /// </summary>
    private CodedElement universalServiceIdentifier;

    #endregion

    internal string FilePath { get; set; } = string.Empty;

    /// <summary>
    /// Empty constructor
    /// </summary>
    public OrmItem()
    {
        // Runs before any object initializer; the empty lists assigned here copy nothing into
        // PatientId or the name members, and Create's initializer then runs the init setters again
        // with the parsed lists.
        AdministrativeSex = string.Empty;
        MessageReceived = DateTime.MinValue;
        PatientDateOfBirth = string.Empty;
        PatientIdentifierList = [];
        PatientNameList = [];
        PlacerOrderNumber = new EntityIdentifierType();
        FillerOrderNumber = new EntityIdentifierType();
        UniversalServiceIdentifier = new CodedElement();   
    }
    
    #region Properties

    /// <summary>
    /// Example: a start of 31 Jan 2024 14:30 and family name Doe give 20240131143000 - Doe, and
    /// without a start it reads No date provided - Doe; reading it goes through PatientName, which
    /// adds an empty name when the list is empty.
    /// </summary>
    public override string WorkItemId => Requested + " - " + PatientName.FamilyName;

    private string Requested
    {
        // Reading gives the scheduled start in DateFormatString, or the fixed text No date
        // provided when there is none.
        get => ScheduledProcedureStepStart?.ToString(DateFormatString) ?? "No date provided";
        // An empty value leaves no scheduled start, and a time with an offset becomes local time.
        // Any other form throws FormatException, which in Create drops every order in the message.
        set => ScheduledProcedureStepStart = string.IsNullOrEmpty(value)
            ? null
            : DateTimeOffset.ParseExact(value, RequestedFormatStrings, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal).LocalDateTime;
    }

    /// <summary>
    /// Init-only alias over the inherited PatientSex, so the value is stored in one place.
    /// </summary>
    public string AdministrativeSex
    {
        get => PatientSex;
        init => PatientSex = value;
    }

    /// <summary>
    /// Holds the yyyyMMdd date taken from the PID birth timestamp, or an empty string, and stores
    /// it in the inherited PatientBirthDate.
    /// </summary>
    public string PatientDateOfBirth
    {
        get => PatientBirthDate;
        init => PatientBirthDate = value;
    }

    public List<ExtendedCompositeId> PatientIdentifierList
    {
        get => patientIdentifierList;
        // Besides storing the list, copies the first identifier's IdNumber into PatientId; an
        // empty list leaves PatientId as it was.
        private init
        {
            patientIdentifierList = value;
            var patientIdentifier = patientIdentifierList.FirstOrDefault();
            if (patientIdentifier != null)
            {
                PatientId = patientIdentifier.IdNumber;
            }
        }
    }

    internal List<ExtendedPersonName> PatientNameList
    {
        get => patientNameList;
        // Copies the first name's family and given names into the inherited name members; later
        // entries are kept only in the list.
        private init
        {
            patientNameList = value;
            var patientName = patientNameList.FirstOrDefault();
            if (patientName != null)
            {
                PatientFamilyName = patientName.FamilyName;
                PatientGivenName = patientName.GivenName;
            }
        }
    }

    /// <summary>
    /// With an empty list it appends a new ExtendedPersonName and returns it, so reading this
    /// property, or WorkItemId, changes PatientNameList and, through the shared list, every item
    /// from the same message.
    /// </summary>
    public ExtendedPersonName PatientName
    {
        get
        {
            ExtendedPersonName patientName;
            if (PatientNameList.Count > 0)
            {
                patientName = PatientNameList[0];
            }
            else
            {
                patientName = new ExtendedPersonName();
                PatientNameList.Add(patientName);
            }
            return patientName;
        }
    }

    /// <summary>
    /// Built in Create from the ORC and OBR placer numbers together; IsValid requires its
    /// EntityIdentifier.
    /// </summary>
    public EntityIdentifierType PlacerOrderNumber { get; private set; }

    /// <summary>
    /// Built the same way from the ORC and OBR filler numbers; IsValid requires its
    /// EntityIdentifier.
    /// </summary>
    public EntityIdentifierType FillerOrderNumber { get; private set; }

    public CodedElement UniversalServiceIdentifier
    {
        get => universalServiceIdentifier;
        // Each assignment also copies Identifier into RequestedProcedureId, so the two agree after
        // every assignment.
        private set 
        {
            universalServiceIdentifier = value;
            RequestedProcedureId = universalServiceIdentifier.Identifier;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Static factory method. If there is a segment group failure,
    /// then nothing is added to the output.
    /// </summary>
    internal static List<OrmItem> Create(
        DateTime messageReceived,
        ORM_O01 nHapiOrmMessage)
    {
        var ormItems = new List<OrmItem>();
        
        try
        {
            // Patient data is read once per message; if reading the PID fails, no order is
            // examined and the result is empty.
            if (GetPatientRelatedInformation(
                    nHapiOrmMessage.PATIENT.PID, 
                    out var patientIdentifierList, 
                    out var patientNameList,
                    out var administrativeSex,
                    out var dateOfBirth
                ))
            {
                // One ORM message may contain multiple ORDER segments.
                if (nHapiOrmMessage.ORDERRepetitionsUsed > 0)
                {
                    // Each pass builds one item from one ORDER repetition, so a message with three
                    // ORDER groups and a readable PID yields three items in that order, each also
                    // taking its scheduled start from the OBR requested date/time.
                    for (var index = 0; index < nHapiOrmMessage.ORDERRepetitionsUsed; index++)
                    {
                        // Create ORM_O01_ORDER input for further processing
                        var ormItem = new OrmItem
                        {
                            MessageReceived = messageReceived,
                            PatientIdentifierList = patientIdentifierList,
                            PatientNameList = patientNameList,
                            PatientDateOfBirth = dateOfBirth,
                            AdministrativeSex = administrativeSex
                        };

                        var orderGroup = nHapiOrmMessage.GetORDER(index);
                        var commonOrderSegment = orderGroup.ORC;
                        var orderDetailSegment = orderGroup.ORDER_DETAIL.OBR;

                        // According to "IHE Exercise Stress Testing for Evidence (ESTe) Profile, Revision 1.0 - Trial Implementation, July 6, 2018",
                        // Section "3.4.4.5 Requirements on the Order Placer and Filler":
                        // - According to requirement #10, PlacerOrderNumber must be present in Common Order (ORC) segment.
                        // - According to requirement #1, it is expected that actor "Order Placer" sets a value that has to match with
                        //   field 2 (ORC.2/OBR.2) in the corresponding report (which is done by downstream systems).
                        // According to requirement #12, FillerOrderNumber must be present in Common Order (ORC) segment.
                        ormItem.PlacerOrderNumber = EntityIdentifierType.Create(commonOrderSegment.PlacerOrderNumber, orderDetailSegment.PlacerOrderNumber);
                        ormItem.FillerOrderNumber = EntityIdentifierType.Create(commonOrderSegment.FillerOrderNumber, orderDetailSegment.FillerOrderNumber);
                        
                        // Universal service identifier
                        ormItem.UniversalServiceIdentifier = CodedElement.Create(orderDetailSegment.UniversalServiceIdentifier);
                        
                        // Date/"time of requested procedure"
                        ormItem.Requested = orderDetailSegment.RequestedDateTime.Time.ToString()!;
                        
                        // Add the order
                        ormItems.Add(ormItem);
                    }
                }
                else
                {
                    Logger.Warn("Order segment group(s) not found in ORM message.");
                    ormItems.Clear();
                }
            }
            else
            {
                Logger.Error("Unable to create ORM item(s).");
                ormItems.Clear();
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Problem occurred while trying to get values from HL7 ORM message, unable to create ORM item(s).");
            // Orders added before the exception are removed as well, so the caller receives either
            // all orders of the message or none.
            ormItems.Clear();
        }

        return ormItems;
    }

    public override string ToString() => ToString(true);

    public override string ToString(bool performAnonymization)
    {
        StringBuilder stringBuilder = new();
        // When MessageReceived is left at the constructor's DateTime.MinValue, this prints
        // 0001-01-01 00:00:00.
        stringBuilder.AppendLine($"Message received: {MessageReceived:yyyy-MM-dd HH:mm:ss}");

        if (PatientIdentifierList.Count == 0)
        {
            stringBuilder.AppendLine("Patient identifier list: empty");
        }
        else
        {
            stringBuilder.AppendLine("Patient identifier list:");
            foreach (var patientIdentifier in PatientIdentifierList)
            {
                stringBuilder.AppendLine($"  Patient identifier: {patientIdentifier.ToString(performAnonymization)}");
            }
        }

        if (PatientNameList.Count == 0)
        {
            stringBuilder.AppendLine("Patient name list: empty");
        }
        else
        {
            stringBuilder.AppendLine("Patient name list:");
            foreach (var patientName in PatientNameList)
            {
                stringBuilder.AppendLine($"  Patient name: {patientName.ToString(performAnonymization)}");
            }
        }

        stringBuilder.AppendLine($"Patient date of birth: {PatientDateOfBirth.ToAnonymizedString(performAnonymization)}");
        stringBuilder.AppendLine($"Administrative sex: {AdministrativeSex.ToAnonymizedString(performAnonymization)}");
        stringBuilder.AppendLine($"Placer order number: {PlacerOrderNumber.ToString(performAnonymization)}");
        stringBuilder.AppendLine($"Filler order number: {FillerOrderNumber.ToString(performAnonymization)}");
        // The service identifier is always printed in full, because ToString(false) ignores
        // performAnonymization.
        stringBuilder.AppendLine($"Universal service identifier: {UniversalServiceIdentifier.ToString(false)}");
        
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Reads every repetition of the PID identifier and name fields, the sex and the birth date;
    /// the out values are set to empty first, so on false the caller still gets empty lists and
    /// strings.
    /// </summary>
    private static bool GetPatientRelatedInformation(
        PID nHapiPidSegment,
        out List<ExtendedCompositeId> patientIdentifierList,
        out List<ExtendedPersonName> patientNameList,
        out string administrativeSex,
        out string dateOfBirth)
    {
        patientIdentifierList = [];       
        patientNameList = [];
        administrativeSex = string.Empty;
        dateOfBirth = string.Empty;

        try
        {
            for (var i = 0; i < nHapiPidSegment.PatientIdentifierListRepetitionsUsed; i++)
            {
                var patientIdentifier = ExtendedCompositeId.Create(nHapiPidSegment.GetPatientIdentifierList(i));
                patientIdentifierList.Add(patientIdentifier);
            }

            for (var i = 0; i < nHapiPidSegment.PatientNameRepetitionsUsed; i++)
            {
                var patientName = ExtendedPersonName.Create(nHapiPidSegment.GetPatientName(i));
                patientNameList.Add(patientName);
            }

            // A missing sex value becomes an empty string rather than null.
            administrativeSex = nHapiPidSegment.AdministrativeSex.Value ?? string.Empty;

            // Only the first eight characters, the yyyyMMdd part, are kept: 19800215123000 gives
            // 19800215, while a value shorter than eight characters, such as 1980, leaves the date
            // empty.
            if (!string.IsNullOrEmpty(nHapiPidSegment.DateTimeOfBirth.Time.Value) && nHapiPidSegment.DateTimeOfBirth.Time.Value.Length > 7)
            {
                dateOfBirth = nHapiPidSegment.DateTimeOfBirth.Time.Value.Substring(0, 8);
            }
        }
        catch (Exception e)
        {
            // Any exception from the NHapi accessors or the Create calls makes the whole PID count
            // as unreadable.
            Logger.Error(e, "Problem occurred while trying to get patient related data from PID segment.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks run in a fixed order and only the first missing field is reported, so an item lacking
    /// both the patient ID and the placer number is described as missing the patient ID alone; only
    /// the first identifier and the first name are examined.
    /// </summary>
    internal bool IsValid(out string problemDescription)
    {
        var isValid = true;
        problemDescription = string.Empty;

        if (PatientIdentifierList.Count == 0 || string.IsNullOrEmpty(PatientIdentifierList[0].IdNumber))
        {
            isValid = false;
            problemDescription = "Missing \"Patient identifier\" - \"ID number\".";
        }
        else if (PatientNameList.Count == 0 || string.IsNullOrEmpty(PatientNameList[0].FamilyName))
        {
            isValid = false;
            problemDescription = "Missing \"Patient name\" - \"Family name\".";
        }
        else if (string.IsNullOrEmpty(PlacerOrderNumber.EntityIdentifier))
        {
            isValid = false;
            problemDescription = "Missing \"Placer order number\" - \"Entity identifier\".";
        }
        else if (string.IsNullOrEmpty(FillerOrderNumber.EntityIdentifier))
        {
            isValid = false;
            problemDescription = "Missing \"Filler order number\" - \"Entity identifier\".";
        }
        else if (string.IsNullOrEmpty(UniversalServiceIdentifier.Identifier))
        {
            isValid = false;
            problemDescription = "Missing \"Universal service identifier\" - \"Identifier\".";
        }

        // A non-empty description is set exactly when isValid became false, so this logs once per
        // invalid item.
        if (!string.IsNullOrEmpty(problemDescription))
        {
            Logger.Error("ORMItem is not valid."+problemDescription);
        }
        
        return isValid;
    }

    #endregion
}
