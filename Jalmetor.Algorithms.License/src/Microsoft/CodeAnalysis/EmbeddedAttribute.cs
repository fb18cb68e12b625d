namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates that the compiler can emit the attribute.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
