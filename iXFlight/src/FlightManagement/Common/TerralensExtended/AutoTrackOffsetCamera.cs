/*
 * Keeps a 2D map camera centred on the aircraft. Each Update call moves the center to the given
 * position plus the user's pan, turns the map with the heading when required, and then applies the
 * pilot screen offsets. Panning and offset changes only store values and signal a request for a
 * new aircraft update, so the view moves on the next Update. A restore-panning data event reloads
 * the stored pilot offsets and clears the pan. Offsets and pan share one lock because the handlers
 * write them and Update reads them.
 */
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using SolviZa;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Windows.Threading;

namespace iXFlight.FlightManagement.Common.TerralensExtended
{
    sealed class AutoTrackOffsetCamera :
    Camera2D, IDataEventHandler, ICameraWithOffset
    {
        /// <summary>
        /// Client id used when subscribing; HandleDataEvent compares against it to recognise the
        /// restore-panning event.
        /// </summary>
        private const int kRestorePanning = 1;
        private ScreenDistance _offsetX;
        private ScreenDistance _offsetY;
        private object _locker = new object();
        private bool _isEnabled = true;
        private WorldPoint _panOffset = new WorldPoint();
        private DataEventDispatcher _dataEventDispatcher;

        private ViewportSpecificEventGroup _viewportSpecificEventGroup;
        private DataEvent<ZoomedView> _zoomedViewEvent;
        private TriggerEvent _requestAircraftUpdate;
        private Meter _range;

        private bool _disposed;

        #region init

        public AutoTrackOffsetCamera(
            TriggerEvent requestAircraftUpdate,
            ViewportSpecificEventGroup viewportSpecificEventGroup,
            DataEvent<ZoomedView> zoomedViewEvent)
        {

            this._requestAircraftUpdate = requestAircraftUpdate;
            this._offsetX = new ScreenDistance(0);
            this._offsetY = new ScreenDistance(0);
            this._viewportSpecificEventGroup = viewportSpecificEventGroup;
            this._zoomedViewEvent = zoomedViewEvent;

            // Data events reach HandleDataEvent through a dispatcher bound to the thread that
            // built this camera.
            this._dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            this._viewportSpecificEventGroup.RestorePanningOffsets.Subscribe(_dataEventDispatcher, kRestorePanning);

            // Range captured at construction; Update writes it back each time, so only SetRange
            // changes the range this camera shows.
            _range = new Meter(base.Range.MeterValue);

            RestoreCameraOffsets();
        }
        #endregion

        #region ICameraWithOffset
        public void Pan(WorldPoint distance) { }
        public void PanScreen(WorldPoint relativeDistance)
        {
            lock (_locker)
            {
                // Pans accumulate, so two pans of (10, 0) give a total pan of (20, 0) until
                // restored.
                _panOffset += relativeDistance;
                _requestAircraftUpdate.Signal(); ;
            }
        }
        public void SetOffsets(ScreenDistance offsetX, ScreenDistance offsetY)
        {
            lock (_locker)
            {
                this.OffsetX = offsetX;
                this.OffsetY = offsetY;
                this._requestAircraftUpdate.Signal();
            }
        }
        #endregion ICameraWithOffset

        #region Update
        internal void Update(GeoPoint position, Azimuth heading, DateTime startTime)
        {
            if (_disposed) { return; }

            // set range because it can be change from other camera
            base.Range = _range;

            // The map turns with the heading in TrackUp mode or when zoomed to a single line, and
            // stays north-up otherwise.
            if ((_viewportSpecificEventGroup.TrackingCameraOrientation.Data == TrackingCameraMode.TrackUp)
                || this._zoomedViewEvent.Data == ZoomedView.SingleLine)
            {
                // Heading is negated so the travel direction points up the screen; a heading of
                // 90° gives an orientation of −90°.
                Orientation = new Angle(-heading.AngleValue.Radians);
            }
            else
            {
                Orientation = new Angle(0.0);
            }

            lock (_locker)
            {
                // The pan is added to each incoming position rather than kept in Center, so it
                // stays in effect across updates.
                position = position.move(_panOffset);
                if (Center != position)
                {
                    Center = position;

                    // When disabled, the camera still follows the aircraft but without the pilot
                    // screen offsets.
                    if (_isEnabled)
                    {
                        base.panViewCenter(this.OffsetX, this.OffsetY);
                    }
                }
            }
            // With no control attached, the update changes only the camera's own state.
            Control?.Release();
            Control?.RequestUpdate();
        }
        #endregion Update

        private void RestoreCameraOffsets()
        {
            // Pilot offsets come from the viewport's stored data; the pan is reset and an aircraft
            // update is requested so the change shows.
            OffsetX = new ScreenDistance(_viewportSpecificEventGroup.PilotCameraOffset.Data.X);
            OffsetY = new ScreenDistance(_viewportSpecificEventGroup.PilotCameraOffset.Data.Y);
            _panOffset = new WorldPoint();
            _requestAircraftUpdate.Signal();
        }

        #region IDataEventHandler
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if (clientId == kRestorePanning)
            {
                RestoreCameraOffsets();
            }
        }
        #endregion IDataEventHandler
        private ScreenDistance OffsetX
        {
            get { lock (_locker) { return _offsetX; } }
            set { lock (_locker) { _offsetX = value; } }
        }

        private ScreenDistance OffsetY
        {
            get { lock (_locker) { return _offsetY; } }
            set { lock (_locker) { _offsetY = value; } }
        }

        #region implements ICameraWithOffset
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
            }
        }

        public TerraLensUserControlLibrary.TerraLensUserControl Control { get; set; }

        public void SetRange(Meter range)
        {
            _range = range;
        }
        #endregion IPilotCamera
        #region dispose
        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing, and once this flag is set Update also returns
            // early.
            if (_disposed) { return; }
            if (disposing)
            {
                _viewportSpecificEventGroup.RestorePanningOffsets.Unsubscribe(_dataEventDispatcher, kRestorePanning);
                this._dataEventDispatcher = null;
            }
            _disposed = true;

            base.Dispose(disposing); // Call base class implementation.
        }
        #endregion dispose
    }
}
