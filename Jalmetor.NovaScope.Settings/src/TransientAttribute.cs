namespace Jalmetor.NovaScope.Settings;

/// <summary>
///     Marks a settings property that is built from other settings rather than stored on its own.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class TransientAttribute : Attribute
{
}
