/*
 * Reduces an NHapi XPN to the family name's surname and the given name, as two strings. Create
 * checks the family name and its surname separately, so the warning shows which level was missing.
 * Any null falls back to an empty string. ToString anonymizes both parts unless told otherwise.
 */
using Jalmetor.Connectivity.HL7.V2.Extensions;
using Jalmetor.NovaScope.Logging;
using NHapi.Model.V251.Datatype;

namespace Jalmetor.Connectivity.HL7.V2.DataTypes;

internal class ExtendedPersonName
{
    public ExtendedPersonName()
    {
        FamilyName = string.Empty;
        GivenName = string.Empty;
    }

    internal string FamilyName { get; set; }

    internal string GivenName { get; set; }

    internal static ExtendedPersonName Create(XPN nHapiXpn)
    {
        var fn = nHapiXpn.FamilyName;
        if (fn == null)
        {
            Logger.Warn("FamilyName was null");
        }
        else if (fn.Surname == null)
        {
            Logger.Warn("FamilyName.Surname was null");
        }

        var givenName = nHapiXpn.GivenName;
        if (givenName == null)
        {
            Logger.Warn("GivenName was null");
        }

        // No other XPN components are read.
        return new ExtendedPersonName
        {
            FamilyName = fn?.Surname?.Value ?? string.Empty,
            GivenName = givenName?.Value ?? string.Empty
        };
    }

    public override string ToString()
    {
        return ToString(performAnonymization: true);
    }

    internal string ToString(bool performAnonymization)
    {
        return $"{FamilyName.ToAnonymizedString(performAnonymization)} (family name), " +
               $"{GivenName.ToAnonymizedString(performAnonymization)} (given name)";
    }
}
