/*
 * Copies the identifier, coding-system name and text of a CodedElement into an NHapi V2.5.1 CE
 * field, leaving its other components untouched.
 */
using Jalmetor.Connectivity.HL7.V2.DataTypes;
using NHapi.Model.V251.Datatype;

namespace Jalmetor.Connectivity.HL7.V2.Extensions;

internal static class NHapiCeDataTypeExtension
{
    internal static void Set(this CE nHapiCe, CodedElement ce)
    {
        nHapiCe.Identifier.Value = ce.Identifier;
        nHapiCe.NameOfCodingSystem.Value = ce.NameOfCodingSystem;
        nHapiCe.Text.Value = ce.Text;
    }
}
