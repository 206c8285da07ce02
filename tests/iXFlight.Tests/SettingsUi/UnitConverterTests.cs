/*
 * Checks the unit converters the settings screen uses and the company password dialog. A converter
 * follows its unit event, so changing that event's Data changes the later conversions of the same
 * converter. PasswordViewModel raises OnClose with its access level on OnExit only after a
 * matching password; otherwise it sets Message.
 */
using iXFlight.EventGroups;
using iXFlight.EventHandlers.Settings;
using iXFlight.UiSettings;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using Xunit;

namespace iXFlight.Tests.SettingsUi;

public class UnitConverterTests
{
    // The settings screen shows metre-based values through these converters (GlobalConfigurator.Settings).
    [Fact]
    public void ConvertersShowStoredMetresInTheChosenUnitAndFollowItsChanges()
    {
        var distanceUnit = new DataEvent<DistanceUnit>("Unit", DistanceUnit.Foot);
        var distance = DistanceUnitTextEventHandler.CreateUnitConverter(distanceUnit);
        // Converts stored metres to feet: 304.8 m / 0.3048 = 1000 ft, and ToUnderlying reverses
        // it.
        Assert.Equal(1000, distance.ToPresentation(304.8), 6);
        Assert.Equal(304.8, distance.ToUnderlying(1000), 6);
        Assert.Equal("1000", distance.ToPresentationString(distance.ToPresentation(304.8)));

        distanceUnit.Data = DistanceUnit.Km;
        Assert.Equal(2.5, distance.ToPresentation(2500), 6);
        Assert.Equal(2500, distance.ToUnderlying(2.5), 6);

        var speedUnit = new DataEvent<SpeedUnit>("Speed", SpeedUnit.KmPerHour);
        var speed = SpeedUnitTextEventHandler.CreateUnitConverter(speedUnit);
        // Speed is stored in m/s: 10 m/s × 3.6 = 36 km/h, and in knots 10 × 3600 / 1852 ≈ 19.438.
        Assert.Equal(36, speed.ToPresentation(10), 6);
        speedUnit.Data = SpeedUnit.Knots;
        Assert.Equal(10, speed.ToUnderlying(speed.ToPresentation(10)), 6);
        Assert.Equal(19.4384, speed.ToPresentation(10), 3);
    }

    // The company password is stored as the hash the password box gives (OnPasswordChanged).
    [Fact]
    public void CompanyPasswordGrantsAccessOnlyWithTheStoredHash()
    {
        var stored = new DataEvent<string>("ProtectedPassword", "A9472281385AB8283715259282172009FE2BEDCA");
        var closed = new List<UiConfigurationEventGroup.SettingAccessLevels>();
        var password = new PasswordViewModel("Company Password", "Company password", null,
            UiConfigurationEventGroup.SettingAccessLevels.Company, stored);
        password.OnClose += closed.Add;

        // A wrong entry: OnExit sets Message and OnClose is not raised.
        password.CheckPassword("0000");
        password.OnExit();
        Assert.Equal("Wrong password", password.Message);
        Assert.Empty(closed);

        // CheckPassword compares what it is given with the stored hash, so passing the stored
        // string itself grants access.
        password.CheckPassword(stored.Data);
        password.OnExit();
        Assert.Equal(UiConfigurationEventGroup.SettingAccessLevels.Company, Assert.Single(closed));
    }
}
