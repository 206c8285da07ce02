/*
 * Recalculates the sun's altitude every five seconds from the latest GPS position and UTC time
 * held in the two input data events, and writes it to the output event. The constructor creates a
 * dispatcher and a DispatcherTimer on the calling thread, so ticks, and thus UpdateSunAngle, run
 * there. HandleDataEvent takes no action; updates are driven by the timer.
 */
using System;
using System.Windows.Threading;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using iXFlight.EventHandlers;

namespace iXFlight.SunAngle
{
    class SunAngleEventHandler : IDataEventHandler
    {
        DataEventDispatcher _dataEventDispatcher;
        DataEvent<GpsPosition> _positionEvent;
        DataEvent<UtcTime> _utcTimeEvent;
        DataEvent<double> _sunAngleEvent;

        public SunAngleEventHandler(DataEvent<GpsPosition> positionEvent, DataEvent<UtcTime> utcTimeEvent, DataEvent<double> sunAngleEvent)
        {
            _positionEvent = positionEvent;
            _sunAngleEvent = sunAngleEvent;
            _utcTimeEvent = utcTimeEvent;

            _dataEventDispatcher = new DataEventDispatcher(
                this,
                System.Windows.Threading.Dispatcher.CurrentDispatcher,
                DispatcherPriority.Normal);

            // The timer starts at once, so the first update comes five seconds after construction
            // and reads whatever the input events hold then.
            var dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += OnTimeout;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            dispatcherTimer.Start();
        }

        private void OnTimeout(object sender, EventArgs e)
        {
            UpdateSunAngle();
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
        }

        private void UpdateSunAngle()
        {
            GpsPosition p = _positionEvent.Data;
            UtcTime t = _utcTimeEvent.Data;
            DateTime utcTime = t.Time;

            double sunAzimuth;
            double sunAltitude;
            SunAngleCalculator.GetSunPosition(
                utcTime.Hour, utcTime.Minute, utcTime.Second,
                utcTime.Year, utcTime.Month, utcTime.Day,
                p.Latitude, p.Longitude, out sunAltitude, out sunAzimuth);
            // Only altitude is published; the computed azimuth is dropped.
            _sunAngleEvent.Data = sunAltitude;
        }
    }
}
