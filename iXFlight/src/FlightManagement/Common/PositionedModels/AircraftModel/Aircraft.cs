/*
 * Keeps the own-ship position, altitude, speed, heading and attitude, and pushes them to up to two
 * presentations (operator and pilot) from a dedicated highest-priority dispatcher thread. The
 * constructor creates that thread, wraps it in a DataEventDispatcher that routes subscribed flight
 * control events to HandleDataEvent, and subscribes to two events. A position event goes through
 * the Position overload of SetPosition, which sets altitude and attitude, then reads speed,
 * heading, turn state and roll from the event group before updating the presentations. An update
 * request only re-pushes the current state. Dispose unsubscribes and shuts the thread down, which
 * application termination also does.
 */
using System;
using System.Threading;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightManagement.Viewports.Common;
using SolviZa;
using VelvaTo.CameraSystem;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using Position = VelvaTo.FlightManagement.Helpers.Position;

namespace iXFlight.FlightManagement.Common.PositionedModels.AircraftModel
{
    /// <summary>
    /// Live own-ship state for map presentations, updated on a dedicated high-priority thread from
    /// flight control events.
    /// </summary>
    internal sealed class Aircraft : IDataEventHandler, IDisposable
    {
        /// <summary>
        /// Last received update count, compared with each new count to find skipped updates;
        /// starting at 0 means a first update numbered 5 reports 4 missed.
        /// </summary>
        private int _positionCounter = 0;
        private readonly System.Windows.Threading.Dispatcher _dispatcher;
        private readonly DataEventDispatcher _dataEventDispatcher;
        private FlightControlEventGroup _flightControlGroup;

        /// <summary>
        /// Values are passed as client ids when subscribing and cast back from clientId in
        /// HandleDataEvent.
        /// </summary>
        private enum EventId
        {
            kOwnShipPosition,
            kRequestAircraftUpdate
        }

        public Aircraft(FlightControlEventGroup flightControl)
        {
            Position = new GeoPoint();
            HorizontalSpeed = new Knots();
            Heading = new Azimuth();
            // Starting altitude until the first position update arrives.
            VerticalPosition = new Foot(2000);
            IsTurning = false;
            Roll = 0;
            Pitch = 0;

            _dispatcher = ThreadFactory.CreateThread("AircraftUpdate", ThreadPriority.Highest, true);
            // Events from subscribed groups are marshalled onto the update thread at Normal
            // priority before HandleDataEvent runs.
            _dataEventDispatcher =
                new DataEventDispatcher(this, _dispatcher, System.Windows.Threading.DispatcherPriority.Normal);
            // Shuts the update thread down at application termination even if Dispose is never
            // called.
            Termination.OnTerminate += Terminate;
            SubscribeToOwnShipEvents(flightControl);
        }

        private void Terminate()
        {
            // BeginInvokeShutdown is asynchronous, so it returns before the update thread stops;
            // it can run twice, from Dispose and from termination.
            _dispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void SubscribeToOwnShipEvents(FlightControlEventGroup eventGroup)
        {
            _flightControlGroup = eventGroup;
            _flightControlGroup.RequestAircraftUpdate.Subscribe(_dataEventDispatcher, (int)EventId.kRequestAircraftUpdate);
            _flightControlGroup.OwnShipExtrapolatedPosition.Subscribe(_dataEventDispatcher, (int)EventId.kOwnShipPosition);
        }

        private void UnsubscribeToOwnShipEvents()
        {
            _flightControlGroup.RequestAircraftUpdate.Unsubscribe(_dataEventDispatcher, (int)EventId.kRequestAircraftUpdate);
            _flightControlGroup.OwnShipExtrapolatedPosition.Unsubscribe(_dataEventDispatcher, (int)EventId.kOwnShipPosition);
        }

        /// <summary>
        /// Set on the update thread to the count of the latest position update.
        /// </summary>
        public int PositionNo { get; set; }

        public int MissedPositions { get; set; }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Events already queued on the dispatcher can still arrive after Dispose, so they are
            // dropped here.
            if (_disposed)
            {
                return;
            }

            switch ((EventId)clientId)
            {
                case EventId.kOwnShipPosition:
                    // The data is read from the event group rather than from dataEvent, so it is
                    // whatever the group holds when the queued event is handled.
                    PositionWithTimeStamp aircraftUpdate = _flightControlGroup.OwnShipExtrapolatedPosition.Data;
                    SetPosition(aircraftUpdate.Position);

                    // The gap in the update counter gives the number of skipped updates: a
                    // previous count of 10 and a new count of 13 means 2 missed.
                    if (aircraftUpdate.Count > _positionCounter + 1)
                    {
                        MissedPositions = aircraftUpdate.Count - (_positionCounter + 1);
                    }
                    else
                    {
                        // A repeated or lower count reports no missed updates.
                        MissedPositions = 0;
                    }

                    PositionNo = aircraftUpdate.Count;
                    _positionCounter = aircraftUpdate.Count;
                    break;
                case EventId.kRequestAircraftUpdate:
                    SetPosition();
                    break;
            }
        }

        private int _frameNo = 0;
        private long NowMs()
        {
            // Ticks are 100 ns units, so dividing by TicksPerMillisecond (10,000) gives whole
            // milliseconds of local time.
            return (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
        }

        public GeoPoint Position { get; private set; }
        public WorldDistance VerticalPosition { get; private set; }
        public Knots HorizontalSpeed { get; set; }   
        public Azimuth Heading { get; private set; }

        public BasicAircraftPresentation OperatorAircraftPresentation { get; set; }
        public BasicAircraftPresentation PilotAircraftPresentation { get; set; }

        public double TurnRatePerSec { get; private set; }
        public bool IsTurning { get; private set; }
        public double Roll { get; set; }
        public double Pitch { get; set; }
        public double Yaw { get; set; }
        /// <summary>
        /// A null argument refreshes the presentations from the current state without reading new
        /// flight control data.
        /// </summary>
        private void SetPosition(GeoPoint newPosition = null)
        {
            var test = NowMs();
            _frameNo++;

            if (newPosition != null)
            {
                Position = newPosition;
                Knots newHorizontalSpeed = new Knots();
                // The event group gives meters per second; the Knots setter takes that unit
                // directly.
                newHorizontalSpeed.MetersPerSecondValue = _flightControlGroup.OwnShipSpeed.Data;
                HorizontalSpeed = newHorizontalSpeed;
                // The heading value is taken as degrees and wrapped into an Azimuth.
                Heading = new Azimuth(new DegreeAngle(_flightControlGroup.OwnShipHeading.Data));
                IsTurning = _flightControlGroup.IsOwnShipTurning.Data;
                TurnRatePerSec = _flightControlGroup.OwnShipTurnRate.Data;
                // This overwrites the roll just set by the Position overload, so the event group's
                // roll wins while Pitch and Yaw keep the position's values.
                Roll = _flightControlGroup.OwnShipRollAngle.Data;
            }
            try
            {
                // Either presentation may be unset; only assigned ones receive the update.
                if (OperatorAircraftPresentation != null)
                {
                    OperatorAircraftPresentation.Update(this);
                }

                if (PilotAircraftPresentation != null)
                {
                    PilotAircraftPresentation.Update(this);
                }
                // Exceptions from presentation updates are swallowed so the update thread keeps
                // running.
                Thread.Sleep(5);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Altitude and attitude are set before the shared overload runs, so presentations see them
        /// in the same update.
        /// </summary>
        private void SetPosition(Position newPosition)
        {
            // Altitude is taken as meters and replaces the initial 2000-foot value, so
            // presentations get the real altitude only once the first position event arrives.
            VerticalPosition = new Meter(newPosition.Altitude);
            Roll = newPosition.Roll;
            Pitch = newPosition.Pitch;
            Yaw = newPosition.Yaw;
            // The cast makes the call bind to the GeoPoint overload, which then copies the
            // remaining fields from the event group and updates the presentations.
            SetPosition((GeoPoint)new LatLongPoint(new DegreeAngle(newPosition.Latitude), new DegreeAngle(newPosition.Longitude)));
        }

        private bool _disposed;
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Unsubscribing first stops new events from being queued before the thread shutdown is
            // requested; a second Dispose call returns early.
            UnsubscribeToOwnShipEvents();
            Terminate();
            _disposed = true;
        }
    }
}
