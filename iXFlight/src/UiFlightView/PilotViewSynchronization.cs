/*
 * Mirrors zoom steps and camera orientation between the flight view and pilot view event groups,
 * but only while a shared boolean event is true. When that flag turns true, the pilot view first
 * takes the flight view's single-line zoom, multi-line zoom and orientation. After that, each
 * zoom-in, zoom-out, zoom-reset or orientation change in one group is replayed on the other.
 * Before replaying a zoom step, the handler turns off its own subscription link on the target
 * event and turns it back on afterwards, so the replayed step is not caught again and sent back to
 * the source.
 */
using iXFlight.EventGroups;
using iXFlight.UiFlightView;
using P1Infrastructure.DataEvents;
using System;
using System.Linq;
using System.Windows.Threading;

namespace iXFlight.UiFlightView
{
    // Class that links important events pointing towards group A from group B, so a change of an event in group B results in the same event in group A being changed
    // See eventgroup definition for what's in the groups
    class PilotViewSynchronization : IDataEventHandler
    {
        /// <summary>
        /// One dispatcher carries every subscription. The client ID it passes back tells which
        /// group and which event changed.
        /// </summary>
        DataEventDispatcher _dataEventDispatcher;
        ViewportSpecificEventGroup _flightViewGroup;
        ViewportSpecificEventGroup _pilotViewGroup;
        DataEvent<bool> _isSynchronizedEvent;

        /// <summary>
        /// Keys returned by Subscribe, one per zoom event and group, passed to SetEnableLink to
        /// mute and unmute this handler's own link on that event.
        /// </summary>
        int _pilotZoomInKey;
        int _pilotZoomOutKey;
        int _pilotZoomResetKey;

        int _flightZoomInKey;
        int _flightZoomOutKey;
        int _flightZoomResetKey;

        /// <summary>
        /// The first three values are fixed at 1 to 3, and the zoom and orientation IDs continue
        /// numbering from 4.
        /// </summary>
        private enum EventId
        {
            kIsSynchronizedEvent = 1,
            kPilotViewEvent = 2,
            kFlightViewEvent = 3,
            kPilotViewZoomInEvent,
            kPilotViewZoomOutEvent,
            kPilotViewZoomResetEvent,
            kPilotViewOrientation,
            kFlightViewZoomInEvent,
            kFlightViewZoomOutEvent,
            kFlightViewZoomResetEvent,
            kFlightViewOrientation
        }

        public PilotViewSynchronization(ViewportSpecificEventGroup flightViewGroup, ViewportSpecificEventGroup pilotViewGroup, DataEvent<bool> isSynchronizedEvent)
        {
            _isSynchronizedEvent = isSynchronizedEvent;
            _flightViewGroup = flightViewGroup;
            _pilotViewGroup = pilotViewGroup;

            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, DispatcherPriority.Send);

            _isSynchronizedEvent.Subscribe(_dataEventDispatcher, (int)EventId.kIsSynchronizedEvent);
            _pilotZoomInKey = _pilotViewGroup.UserZoomedIn.Subscribe(_dataEventDispatcher, (int)EventId.kPilotViewZoomInEvent);
            _pilotZoomOutKey = _pilotViewGroup.UserZoomedOut.Subscribe(_dataEventDispatcher, (int)EventId.kPilotViewZoomOutEvent);
            _pilotZoomResetKey = _pilotViewGroup.UserZoomReset.Subscribe(_dataEventDispatcher, (int)EventId.kPilotViewZoomResetEvent);
            _pilotViewGroup.TrackingCameraOrientation.Subscribe(_dataEventDispatcher, (int)EventId.kPilotViewOrientation);

            _flightZoomInKey = _flightViewGroup.UserZoomedIn.Subscribe(_dataEventDispatcher, (int)EventId.kFlightViewZoomInEvent);
            _flightZoomOutKey = _flightViewGroup.UserZoomedOut.Subscribe(_dataEventDispatcher, (int)EventId.kFlightViewZoomOutEvent);
            _flightZoomResetKey = _flightViewGroup.UserZoomReset.Subscribe(_dataEventDispatcher, (int)EventId.kFlightViewZoomResetEvent);
            _flightViewGroup.TrackingCameraOrientation.Subscribe(_dataEventDispatcher, (int)EventId.kFlightViewOrientation);
        }

        /// <summary>
        /// The sync-flag check runs before the gate, so the flag event itself is processed even
        /// when it turns false. It then reaches the switch, where no case matches it.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if (clientId == (int)EventId.kIsSynchronizedEvent)
            {
                // On turning synchronization on, the flight view's state wins and is copied onto
                // the pilot view.
                if (_isSynchronizedEvent.Data)
                {
                    // Have been synchronized, update pilot view data to match flight view data
                    _pilotViewGroup.SingleLineZoom.Data = _flightViewGroup.SingleLineZoom.Data;
                    _pilotViewGroup.MultiLineZoom.Data = _flightViewGroup.MultiLineZoom.Data;
                    _pilotViewGroup.TrackingCameraOrientation.Data = _flightViewGroup.TrackingCameraOrientation.Data;
                }
            }

            // Every other event, and the flag event when it is false, stops here while
            // synchronization is off.
            if (_isSynchronizedEvent.Data == false)
            {
                // Ignore changes unless synchronized
                return;
            }

            switch (clientId)
            {
                case (int)EventId.kPilotViewEvent:
                    {
                        CopyEvents(_pilotViewGroup, _flightViewGroup);
                    }
                    break;

                case (int)EventId.kFlightViewEvent:
                    {
                        CopyEvents(_flightViewGroup, _pilotViewGroup);
                    }
                    break;

                case (int)EventId.kPilotViewZoomInEvent:
                    {
                        // Muting the flight view's zoom-in link stops the write below from
                        // reaching this handler as a flight view zoom, which would replay it onto
                        // the pilot view.
                        _flightViewGroup.UserZoomedIn.SetEnableLink(_flightZoomInKey, false);
                        // When both groups already hold the same value, Signal fires the event
                        // without changing it so the flight view still gets the step; otherwise
                        // the pilot value is assigned.
                        if (_flightViewGroup.UserZoomedIn.Data == _pilotViewGroup.UserZoomedIn.Data)
                        {
                            _flightViewGroup.UserZoomedIn.Signal();
                        }
                        else
                        {
                            _flightViewGroup.UserZoomedIn.Data = _pilotViewGroup.UserZoomedIn.Data;
                        }
                        // Re-enabling must follow the write, or later flight view zoom-ins would
                        // stop reaching the pilot view.
                        _flightViewGroup.UserZoomedIn.SetEnableLink(_flightZoomInKey, true);
                    }
                    break;

                case (int)EventId.kPilotViewZoomOutEvent:
                    {
                        _flightViewGroup.UserZoomedOut.SetEnableLink(_flightZoomOutKey, false);
                        if (_flightViewGroup.UserZoomedOut.Data == _pilotViewGroup.UserZoomedOut.Data)
                        {
                            _flightViewGroup.UserZoomedOut.Signal();
                        }
                        else
                        {
                            _flightViewGroup.UserZoomedOut.Data = _pilotViewGroup.UserZoomedOut.Data;
                        }
                        _flightViewGroup.UserZoomedOut.SetEnableLink(_flightZoomOutKey, true);
                    }
                    break;

                case (int)EventId.kPilotViewZoomResetEvent:
                    {
                        // A reset carries no value to copy, so the mute, signal and unmute
                        // sequence is enough.
                        _flightViewGroup.UserZoomReset.SetEnableLink(_flightZoomResetKey, false);
                        _flightViewGroup.UserZoomReset.Signal();
                        _flightViewGroup.UserZoomReset.SetEnableLink(_flightZoomResetKey, true);
                    }
                    break;

                case (int)EventId.kPilotViewOrientation:
                    {
                        // Orientation is copied by assignment alone, with no link muted around it.
                        _flightViewGroup.TrackingCameraOrientation.Data = _pilotViewGroup.TrackingCameraOrientation.Data;
                    }
                    break;

                case (int)EventId.kFlightViewZoomInEvent:
                    {
                        // This is the mirror of the pilot view case: the pilot view's link is
                        // muted while the flight view's zoom-in value or signal is applied to it.
                        _pilotViewGroup.UserZoomedIn.SetEnableLink(_pilotZoomInKey, false);
                        if (_pilotViewGroup.UserZoomedIn.Data == _flightViewGroup.UserZoomedIn.Data)
                        {
                            _pilotViewGroup.UserZoomedIn.Signal();
                        }
                        else
                        {
                            _pilotViewGroup.UserZoomedIn.Data = _flightViewGroup.UserZoomedIn.Data;
                        }
                        _pilotViewGroup.UserZoomedIn.SetEnableLink(_pilotZoomInKey, true);
                    }
                    break;

                case (int)EventId.kFlightViewZoomOutEvent:
                    {
                        _pilotViewGroup.UserZoomedOut.SetEnableLink(_pilotZoomOutKey, false);
                        if (_pilotViewGroup.UserZoomedOut.Data == _flightViewGroup.UserZoomedOut.Data)
                        {
                            _pilotViewGroup.UserZoomedOut.Signal();
                        }
                        else
                        { 
                            _pilotViewGroup.UserZoomedOut.Data = _flightViewGroup.UserZoomedOut.Data;
                        }
                        _pilotViewGroup.UserZoomedOut.SetEnableLink(_pilotZoomOutKey, true);
                    }
                    break;

                case (int)EventId.kFlightViewZoomResetEvent:
                {
                    // Resets the pilot view with the same mute, signal and unmute sequence used
                    // for the flight view reset.
                    _pilotViewGroup.UserZoomReset.SetEnableLink(_pilotZoomResetKey, false);
                    _pilotViewGroup.UserZoomReset.Signal();
                    _pilotViewGroup.UserZoomReset.SetEnableLink(_pilotZoomResetKey, true);
                    }
                    break;

                case (int)EventId.kFlightViewOrientation:
                {
                        // Copies the flight view orientation to the pilot view, again without
                        // muting a link.
                        _pilotViewGroup.TrackingCameraOrientation.Data = _flightViewGroup.TrackingCameraOrientation.Data;
                    }
                    break;
            }
        }

        private void CopyEvents(ViewportSpecificEventGroup sourceGroup, ViewportSpecificEventGroup destinationGroup)
        {

        }
    }
}
