using System.IO;

namespace Jalmetor.NovaScope.General;

/// <summary>
/// Stand-in for the service-key check on USB drives. How a key is recognised lies in the
/// instrument's hardware layer, which is not part of this program, so no drive is ever taken for
/// a key and no key feature is granted.
/// </summary>
public static class UsbKey
{
    /// <summary>
    /// The features of the key on the drive; <see cref="EKeyFeatures.None"/> when it holds none.
    /// </summary>
    public static EKeyFeatures GetKey(DriveInfo drive) => EKeyFeatures.None;
}
