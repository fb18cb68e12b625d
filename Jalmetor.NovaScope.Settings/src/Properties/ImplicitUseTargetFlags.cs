using System;

namespace Jalmetor.NovaScope.Settings.Properties
{
    /// <summary>
    /// Represents usage scopes.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Equivalent of <see cref="Itself"/>.
        /// </summary>
        Default = 1,

        /// <summary>
        /// Entity marked with attribute is itself accessed.
        /// </summary>
        Itself = 1,

        /// <summary>
        /// Members of the marked entity are accessed. Applicable for types only.
        /// </summary>
        Members = 2,

        /// <summary>
        /// Inheritors of the marked entity are accessed. Applicable for types only.
        /// </summary>
        WithInheritors = 4,

        /// <summary>
        /// Entity marked with attribute and all its members are accessed.
        /// </summary>
        WithMembers = Itself | Members,
    }
}
