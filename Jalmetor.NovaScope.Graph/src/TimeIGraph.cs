namespace Jalmetor.NovaScope.Graph;

/// <summary>
/// Constants shared by the time graph layers and tools.
/// </summary>
internal static class TimeIGraph
{
    /// <summary>
    /// Added to a pixel position before the int cast, so that it rounds to the nearest pixel.
    /// </summary>
    public const double HalfPixelCorrection = 0.5;
}
