/*
 * Copies an ExtendedPersonName's surname and given name into the matching NHapi XPN components,
 * overwriting their values.
 */
using Jalmetor.Connectivity.HL7.V2.DataTypes;
using NHapi.Base.Model;
using NHapi.Model.V251.Datatype;

namespace Jalmetor.Connectivity.HL7.V2.Extensions;

internal static class NHapiXpnDataTypeExtension
{
    internal static void Set(this XPN nHapiXpn, ExtendedPersonName xpn)
    {
        nHapiXpn.FamilyName.Surname.Value = xpn.FamilyName;
        nHapiXpn.GivenName.Value = xpn.GivenName;
    }
}
