/*
 * Sets up for iXFlightPro with no licence key and checks that neither feature is reported
 * available, even when a re-read is forced.
 */
using SeldeTra;
using Xunit;

namespace iXFlight.Tests.Licence;

public class LicenseManagerTests
{
    [Fact]
    public void WithNoKeyPresentNoFeatureIsAvailable()
    {
        LicenseManager.Setup(LicenseManager.ProductId.iXFlightPro);

        Assert.False(LicenseManager.IsFeatureAvailable(LicenseManager.Feature.CameraControl));
        Assert.False(LicenseManager.IsFeatureAvailable(LicenseManager.Feature.FlightManagement, forceReread: true));
    }
}
