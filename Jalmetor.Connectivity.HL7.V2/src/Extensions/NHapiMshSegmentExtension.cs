/*
 * Fills the NHapi V2.5.1 MSH header of an outgoing message from sender configuration, the given
 * message type parts and a timestamp, then hands the segment and the configured character set to
 * CharacterEncoding. MdmSender calls it before filling the other segments and passes the same now
 * value that it later reuses for EVN, OBR and TXA, so every timestamp in one message matches.
 */
using Jalmetor.Connectivity.HL7.V2.MDM;
using NHapi.Model.V251.Segment;
using System;

namespace Jalmetor.Connectivity.HL7.V2.Extensions;

internal static class NHapiMshSegmentExtension
{
    internal static void Set(
        this MSH nHapiMshSegment,
        Hl7SenderConfigurationItems hl7SenderConfigurationItems,
        string messageCode,
        string triggerEvent,
        string messageStructure,
        DateTime now)
    {
        nHapiMshSegment.FieldSeparator.Value = "|";
        nHapiMshSegment.EncodingCharacters.Value = "^~\\&";
        // Null or empty configuration values are written as string.Empty, so none of the four
        // application and facility fields receives null.
        nHapiMshSegment.SendingApplication.NamespaceID.Value = string.IsNullOrEmpty(hl7SenderConfigurationItems.LocalApplication) 
            ? string.Empty 
            : hl7SenderConfigurationItems.LocalApplication;
        
        nHapiMshSegment.SendingFacility.NamespaceID.Value = string.IsNullOrEmpty(hl7SenderConfigurationItems.LocalFacility)    
            ? string.Empty
            : hl7SenderConfigurationItems.LocalFacility;
        
        nHapiMshSegment.ReceivingApplication.NamespaceID.Value = string.IsNullOrEmpty(hl7SenderConfigurationItems.RemoteApplication)
            ? string.Empty
            : hl7SenderConfigurationItems.RemoteApplication;
        
        nHapiMshSegment.ReceivingFacility.NamespaceID.Value = string.IsNullOrEmpty(hl7SenderConfigurationItems.RemoteFacility)
            ? string.Empty
            : hl7SenderConfigurationItems.RemoteFacility;
        
        nHapiMshSegment.DateTimeOfMessage.Time.SetLongDateWithSecond(now);
        nHapiMshSegment.MessageType.MessageCode.Value = messageCode;
        nHapiMshSegment.MessageType.TriggerEvent.Value = triggerEvent;
        nHapiMshSegment.MessageType.MessageStructure.Value = messageStructure;
        // The default Guid text is 36 characters long; its first 20 keep three hyphens, in the
        // pattern xxxxxxxx-xxxx-xxxx-x.
        nHapiMshSegment.MessageControlID.Value = Guid.NewGuid().ToString().Substring(0, 20);
        nHapiMshSegment.ProcessingID.ProcessingID.Value = "P";
        nHapiMshSegment.VersionID.VersionID.Value = "2.5.1";
        
        CharacterEncoding.SetCharacterSet(nHapiMshSegment, hl7SenderConfigurationItems.CharacterSet);
    }
}
