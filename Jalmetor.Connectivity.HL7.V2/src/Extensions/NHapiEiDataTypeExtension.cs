/*
 * Copies the entity identifier and namespace ID of an EntityIdentifierType into an NHapi EI field.
 */
using Jalmetor.Connectivity.HL7.V2.DataTypes;
using NHapi.Model.V251.Datatype;

namespace Jalmetor.Connectivity.HL7.V2.Extensions;

internal static class NHapiEiDataTypeExtension
{
    internal static void Set(this EI nHapiEi, EntityIdentifierType ei)
    {
        nHapiEi.EntityIdentifier.Value = ei.EntityIdentifier;
        nHapiEi.NamespaceID.Value = ei.NamespaceId;
    }
}
