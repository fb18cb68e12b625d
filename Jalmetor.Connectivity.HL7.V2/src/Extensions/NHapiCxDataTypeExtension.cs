/*
 * Copies an ExtendedCompositeId into an NHapi CX field, putting its assigning authority into that
 * component's namespace ID only.
 */
using Jalmetor.Connectivity.HL7.V2.DataTypes;
using NHapi.Model.V251.Datatype;

namespace Jalmetor.Connectivity.HL7.V2.Extensions;

internal static class NHapiCxDataTypeExtension
{
    internal static void Set(this CX nHapiCx, ExtendedCompositeId cx)
    {
        nHapiCx.IDNumber.Value = cx.IdNumber;
        nHapiCx.AssigningAuthority.NamespaceID.Value = cx.AssigningAuthority;
    }
}
