/*
 * Without the native licence library, no licence is found and every ELicenseFeature reports as
 * unavailable.
 */
using Jalmetor.Algorithms.License;
using Xunit;

namespace Jalmetor.Tests;

public class LicenseTests
{
    [Fact]
    public void WithoutTheNativeLibraryThereIsNoLicenseAndNoFeature()
    {
        Assert.False(LicenseAPI.License.Found);
        Assert.All(Enum.GetValues<ELicenseFeature>(), feature => Assert.False(LicenseAPI.HasFeature(feature)));
    }
}
