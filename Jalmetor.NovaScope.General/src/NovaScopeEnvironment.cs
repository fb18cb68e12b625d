using System.IO;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// Where the program runs from.
/// </summary>
public static class NovaScopeEnvironment
{
    /// <summary>
    /// The folder of the executable, without a trailing separator. The files that ship with the
    /// program (factory and default settings, languages, printer drivers, firmware) lie here.
    /// </summary>
    public static string? ApplicationRootPath { get; } =
        Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
}
