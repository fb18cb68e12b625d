/*
 * Reduces an NHapi CX to its ID number and the namespace ID of its assigning authority, stored as
 * init-only strings. Create warns separately for a missing ID number, a missing assigning
 * authority, or an authority without a namespace. In each case it stores an empty string. ToString
 * anonymizes by default.
 */
using Jalmetor.Connectivity.HL7.V2.Extensions;
using Jalmetor.NovaScope.Logging;
using NHapi.Model.V251.Datatype;

namespace Jalmetor.Connectivity.HL7.V2.DataTypes;

internal class ExtendedCompositeId
{
    public ExtendedCompositeId()
    {
        AssigningAuthority = string.Empty;
        IdNumber = string.Empty;
    }

    internal string AssigningAuthority { get; init; }
    internal string IdNumber { get; init; }

    internal static ExtendedCompositeId Create(CX nHapiCx)
    {
        var idNumber = nHapiCx.IDNumber;
        if (idNumber == null)
        {
            Logger.Warn("idNumber was null");
        }


        var assigningAuthority = nHapiCx.AssigningAuthority;
        if (assigningAuthority == null)
        {
            Logger.Warn("assigningAuthority was null");
        }
        else if (assigningAuthority.NamespaceID == null)
        {
            Logger.Warn("assigningAuthority.NamespaceID was null");
        }

        // Only the namespace ID of the assigning authority is kept, and its other components are
        // dropped.
        return new ExtendedCompositeId
        {
            IdNumber = idNumber?.Value ?? string.Empty,
            AssigningAuthority = assigningAuthority?.NamespaceID?.Value ?? string.Empty
        };
    }

    public override string ToString()
    {
        return ToString(performAnonymization: true);
    }

    internal string ToString(bool performAnonymization)
    {
        return $"{IdNumber.ToAnonymizedString(performAnonymization)} (ID number), " +
               $"{AssigningAuthority.ToAnonymizedString(performAnonymization)} (assigning authority)";
    }
}
