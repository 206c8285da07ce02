/*
 * Checks that a data event calls its subscriber when the value changes and on Signal, but not when
 * the same value is set again or while the subscriber's link is disabled.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using Xunit;

namespace iXFlight.Tests.DataEvents;

public class DataEventTests
{
    [Fact]
    public void SubscribersHearChangesAndSignalsButNotRepeatsOrMutedLinks()
    {
        var status = new GpsDataEventGroup().GeneralStatus;
        var heard = new List<GpsState>();
        var key = status.Subscribe((k, clientId, dataEvent, action) => heard.Add(((DataEvent<GpsState>)dataEvent).Data), 0);

        status.Data = GpsState.Connected;
        status.Data = GpsState.Connected;
        status.Signal();
        status.SetEnableLink(key, false);
        status.Data = GpsState.Good;
        status.SetEnableLink(key, true);
        status.SetToDefault();

        // Set Connected is heard, the repeat is not, Signal repeats Connected, Good is lost while
        // the link is disabled, and SetToDefault gives NotConnected.
        Assert.Equal(new[] { GpsState.Connected, GpsState.Connected, GpsState.NotConnected }, heard);
    }
}
