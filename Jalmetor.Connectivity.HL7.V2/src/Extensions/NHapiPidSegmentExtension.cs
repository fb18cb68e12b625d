/*
 * Writes lists of patient identifiers and names into the repetitions of an NHapi PID segment,
 * position by position. Each repetition is handed to a per-type Set extension.
 */
using Jalmetor.Connectivity.HL7.V2.DataTypes;
using NHapi.Base.Model;
using NHapi.Model.V251.Datatype;
using NHapi.Model.V251.Segment;

namespace Jalmetor.Connectivity.HL7.V2.Extensions;

internal static class NHapiPidSegmentExtension
{
    internal static void Set(this PID nHapiPidSegment, List<ExtendedCompositeId> patientIdentifierList, List<ExtendedPersonName> patientNameList)
    {
        for (var i = 0; i < patientIdentifierList.Count; i++)
        {
            // Repetition i receives list item i. Repetitions beyond the list's count are left
            // untouched.
            var cx = nHapiPidSegment.GetPatientIdentifierList(i);
            var cxDataType = patientIdentifierList[i];
            cx.Set(cxDataType);
        }

        for (var i = 0; i < patientNameList.Count; i++)
        {
            var xpnDataType = nHapiPidSegment.GetPatientName(i);
            var xpn = patientNameList[i];
            xpnDataType.Set(xpn);
        }
    }
}
