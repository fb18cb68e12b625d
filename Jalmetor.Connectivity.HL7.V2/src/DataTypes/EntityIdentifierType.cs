/*
 * Turns NHapi EI fields into an entity-identifier and namespace pair, chooses between two
 * candidate EI fields and compares results by value. The public Create builds both candidates
 * through the private one. The private one logs missing components and stores empty strings in
 * their place. Equals and GetHashCode both use the two strings, so instances behave as value keys
 * in sets and dictionaries.
 */
using Jalmetor.Connectivity.HL7.V2.Extensions;
using Jalmetor.NovaScope.Logging;
using NHapi.Model.V251.Datatype;

namespace Jalmetor.Connectivity.HL7.V2.DataTypes;

internal class EntityIdentifierType
{
    public EntityIdentifierType()
    {
        EntityIdentifier = string.Empty;
        NamespaceId = string.Empty;
    }

    internal string EntityIdentifier { get; set; }
    internal string NamespaceId { get; set; }

    private static EntityIdentifierType Create(EI nHapiEi)
    {
        var entityIdentifier = nHapiEi.EntityIdentifier;
        if (entityIdentifier == null)
        {
            Logger.Warn("EntityIdentifier was null");
        }

        var namespaceId = nHapiEi.NamespaceID;
        if (namespaceId == null)
        {
            Logger.Warn("namespaceId was null");
        }

        return new EntityIdentifierType
        {
            EntityIdentifier = entityIdentifier?.Value ?? string.Empty,
            NamespaceId = namespaceId?.Value ?? string.Empty
        };
    }

    /// <summary>
    /// The first candidate wins unless only the second has an identifier. Example: ei1 empty and
    /// ei2 "A" returns ei2. When both identifiers are empty, ei1 is returned even if ei2 carries a
    /// namespace.
    /// </summary>
    internal static EntityIdentifierType Create(EI nHapiEi1, EI nHapiEi2)
    {
        var ei1 = Create(nHapiEi1);
        var ei2 = Create(nHapiEi2);

        if (string.IsNullOrEmpty(ei1.EntityIdentifier) && !string.IsNullOrEmpty(ei2.EntityIdentifier))
        {
            return ei2;
        }

        return ei1;
    }

    public override string ToString()
    {
        return ToString(performAnonymization: true);
    }

    internal string ToString(bool performAnonymization)
    {
        return
            $"{EntityIdentifier.ToAnonymizedString(performAnonymization)} (entity identifier), " +
            $"{NamespaceId.ToAnonymizedString(performAnonymization)} (namespace ID)";
    }

    public override bool Equals(object? obj)
    {
        return obj is EntityIdentifierType other && Equals(other);
    }

    private bool Equals(EntityIdentifierType other)
    {
        return EntityIdentifier == other.EntityIdentifier && NamespaceId == other.NamespaceId;
    }

    public override int GetHashCode()
    {
        // Multiplying the first hash by 397 before the XOR makes swapped values unlikely to
        // collide.
        return (EntityIdentifier.GetHashCode() * 397) ^ NamespaceId.GetHashCode();
    }
}
