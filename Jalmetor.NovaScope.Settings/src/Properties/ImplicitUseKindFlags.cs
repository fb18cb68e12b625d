using System;

namespace Jalmetor.NovaScope.Settings.Properties
{
    /// <summary>
    /// Specifies the usage kind.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Combination of access, assignment and instantiation with a fixed constructor signature.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Field, property or parameter of a type is used.
        /// If the containing type is an attribute type, it is considered marked implicitly.
        /// 
        /// Otherwise (type attribute) usage is considered assignment.
        /// </summary>
        Access = 1,

        /// <summary>
        /// Used or outputted in assignment expression.
        /// It's the default flag value too; can be used explicitly in combination with others flags.
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Type is instantiated and a <see langword="public"/> constructor with the signature matching the attribute constructor request is called.
        /// For non-attributes the usage kind is set implicitly to <see cref="Default"/>.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Type is instantiated and any <see langword="public"/> constructor is called.
        /// For non-attributes the usage kind is set implicitly to <see cref="Default"/>.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
