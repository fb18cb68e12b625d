using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// Which kind of program is running; this build is the NOVAScope program.
/// </summary>
public static class ApplicationType
{
    public static EApplicationType TypeOfApplication => EApplicationType.Nova;
}
