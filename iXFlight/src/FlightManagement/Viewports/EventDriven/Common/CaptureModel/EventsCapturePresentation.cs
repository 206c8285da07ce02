/*
 * Keeps one capture's map marker and number label in step with user settings, the zoom mode and
 * the selected flight line. The constructor subscribes to five data events through a
 * DataEventDispatcher that runs handlers on the given WPF dispatcher at Render priority. It then
 * sizes the label, colours the marker by capture state, and shows both only if the capture belongs
 * to the current flight line. HandleDataEvent first calls a virtual hook for subclasses, then
 * routes each event id to a handler that recomputes visibility or size from the current group
 * values. Dispose sets its flag before unsubscribing, so events still queued are ignored.
 */
using SolviZa;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Windows.Threading;


namespace iXFlight.FlightManagement.Viewports.EventDriven.Common.CaptureModel
{
    internal class EventsCapturePresentation : BasicCapturePresentation, IDataEventHandler
    {
        /// <summary>
        /// Hides the base class's EventId. These numbers are the client ids passed to Subscribe and
        /// switched on in HandleDataEvent, so each subscribed value needs a distinct id.
        /// </summary>
        protected new enum EventId
        {
            kMarkerVisibility = 1,
            kNumberVisibility,
            kActiveZoomMode,
            kFlightLineSelected,
            kSymbolSize,
            kUserDisplayMode
        }

        /// <summary>
        /// Set first in Dispose so that HandleDataEvent ignores events already queued on the
        /// dispatcher.
        /// </summary>
        private bool _disposed = false;

        private readonly TerralensViewsEventGroup _terralensViewsGroup;
        protected readonly FlightControlEventGroup _flightControlGroup;
        /// <summary>
        /// Created in SubscribeToDataEvents and set to null again on unsubscribe.
        /// </summary>
        protected DataEventDispatcher _dataEventDispatcher;

        public EventsCapturePresentation(
            Capture capture,
            Dispatcher dispatcher,
            TerralensViewsEventGroup terralensViewsGroup,
            FlightControlEventGroup flightControlGroup,
            ViewportSpecificEventGroup viewportSpecificEventGroup
            ) : base(capture, viewportSpecificEventGroup)
        {
            _terralensViewsGroup = terralensViewsGroup;
            _flightControlGroup = flightControlGroup;

            SubscribeToDataEvents(dispatcher as Dispatcher);

            // Label text is 70 percent of the point size, truncated, so a point size of 20 gives
            // 14.
            _capNumLabel.FontSize = (uint)(_viewportSpecificEventGroup.CapturePointSize.Data * 0.7);
            _capNumLabel.PrimitiveColor = new Color(0, 0, 0);
            SetColorByState(capture);

            // Initial visibility depends only on membership in the current line, not on the
            // visibility settings; later events refine it.
            if (!_flightControlGroup.CurrentFlightLine.Data.Captures.Contains(_capture))
            {
                _capNumLabel.Visibility = _marker.Visibility = false;
            }
            else
            {
                _capNumLabel.Visibility = _marker.Visibility = true;
            }
        }

        /// <summary>
        /// Public entry point for state changes. It recolours the marker only and leaves visibility
        /// alone.
        /// </summary>
        public void OnCaptureStateChanged(Capture capture)
        {
            SetColorByState(capture);
        }

        private void OnMarkerVisibilityChange()
        {
            // In pilot mode a marker shows only when it is enabled and on the current line;
            // otherwise the setting alone decides.
            if (_viewportSpecificEventGroup.UserDisplayMode.Data == DisplayMode.Pilot)
            {
                if (_viewportSpecificEventGroup.CapturePointsVisibility.Data && _flightControlGroup.CurrentFlightLine.Data.Captures.Contains(_capture))
                {
                    _marker.Visibility = true;
                }
                else
                {
                    _marker.Visibility = false;
                }
            }
            else
            {
                _marker.Visibility = _viewportSpecificEventGroup.CapturePointsVisibility.Data;
            }
        }

        private void OnActiveZoomViewChange()
        {
            // Markers are drawn larger in single-line zoom with pilot mode, at twice the point
            // size; otherwise they are 1.5 times, for example 20 gives 30.
            if (_terralensViewsGroup.ActiveZoomMode.Data == ZoomedView.SingleLine && _viewportSpecificEventGroup.UserDisplayMode.Data == DisplayMode.Pilot)
            {
                _marker.SymbolSize = _viewportSpecificEventGroup.CapturePointSize.Data * 2;
            }
            else
            {
                _marker.SymbolSize = (uint)(_viewportSpecificEventGroup.CapturePointSize.Data * 1.5);
            }
        }

        /// <summary>
        /// Uses the same rule as markers, applied to the number label with the numbers setting.
        /// </summary>
        private void OnNumbersVisibilityChange()
        {
            if (_viewportSpecificEventGroup.UserDisplayMode.Data == DisplayMode.Pilot)
            {
                if (_viewportSpecificEventGroup.CaptureNumbersVisibility.Data && _flightControlGroup.CurrentFlightLine.Data.Captures.Contains(_capture))
                {
                    _capNumLabel.Visibility = true;
                }
                else
                {
                    _capNumLabel.Visibility = false;
                }
            }
            else
            {
                _capNumLabel.Visibility = _viewportSpecificEventGroup.CaptureNumbersVisibility.Data;
            }
        }

        private void OnFlightLineSelected()
        {
            // This does nothing outside pilot mode, so in other modes the user's choices stay
            // as they are.
            if (_viewportSpecificEventGroup.UserDisplayMode.Data != DisplayMode.Pilot || _capNumLabel == null || _marker == null)
            {
                return;
            }

            // In pilot mode, a capture that is off the current line or no longer active is hidden.
            // Otherwise each element is only switched on when its setting allows and is never
            // switched off here, so an element already shown stays shown. Exceptions are logged at
            // debug level and swallowed.
            try
            {
                if (!_flightControlGroup.CurrentFlightLine.Data.Captures.Contains(_capture) || !_capture.IsActive)
                {
                    _capNumLabel.Visibility = _marker.Visibility = false;
                }
                else
                {
                    if (_viewportSpecificEventGroup.CaptureNumbersVisibility.Data)
                    {
                        _capNumLabel.Visibility = true;
                    }
                    if (_viewportSpecificEventGroup.CapturePointsVisibility.Data)
                    {
                        _marker.Visibility = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug($"{nameof(EventsCapturePresentation)}: failed {nameof(OnFlightLineSelected)}. {ex.Message}");
            }
        }

        /// <summary>
        /// Captured and CapturedPreviously share the same green, and MarkedBad overrides any state
        /// with orange. A state not listed here, when not marked bad, leaves color null and keeps
        /// the marker's current colour.
        /// </summary>
        private void SetColorByState(Capture capture)
        {
            Color color = null;
            switch (capture.State)
            {
                case CaptureState.Captured:
                    color = new Color(0, 200, 0);
                    break;

                case CaptureState.CapturedPreviously:
                    color = new Color(0, 200, 0);
                    break;

                case CaptureState.Missed:
                    color = new Color(255, 0, 0);
                    break;

                case CaptureState.Waiting:
                    color = new Color(0, 225, 235);
                    break;

                case CaptureState.ReceivedMep:
                    color = new Color(0, 255, 0, 200);
                    break;
            }

            if (capture.MarkedBad)
            {
                color = new Color(255, 115, 0);
            }

            if (color != null)
            {
                _marker.PrimitiveColor = color;
            }
        }

        /// <summary>
        /// Ties each value to a client id from EventId. The dispatcher queues the callbacks to
        /// HandleDataEvent on the UI dispatcher at Render priority.
        /// </summary>
        private void SubscribeToDataEvents(Dispatcher dispatcher)
        {
            _dataEventDispatcher = new DataEventDispatcher(this, dispatcher as Dispatcher, DispatcherPriority.Render);

            _viewportSpecificEventGroup.CapturePointsVisibility.Subscribe(_dataEventDispatcher, (int)EventId.kMarkerVisibility);
            _terralensViewsGroup.ActiveZoomMode.Subscribe(_dataEventDispatcher, (int)EventId.kActiveZoomMode);
            _viewportSpecificEventGroup.CaptureNumbersVisibility.Subscribe(_dataEventDispatcher, (int)EventId.kNumberVisibility);
            _flightControlGroup.CurrentFlightLine.Subscribe(_dataEventDispatcher, (int)EventId.kFlightLineSelected);
            _viewportSpecificEventGroup.CapturePointSize.Subscribe(_dataEventDispatcher, (int)EventId.kSymbolSize);
        }

        /// <summary>
        /// Must pass the same dispatcher and ids as the matching Subscribe calls; the dispatcher is
        /// dropped afterwards.
        /// </summary>
        private void UnsubscribeToDataEvents()
        {
            _terralensViewsGroup.ActiveZoomMode.Unsubscribe(_dataEventDispatcher, (int)EventId.kActiveZoomMode);
            _viewportSpecificEventGroup.CaptureNumbersVisibility.Unsubscribe(_dataEventDispatcher, (int)EventId.kNumberVisibility);
            _flightControlGroup.CurrentFlightLine.Unsubscribe(_dataEventDispatcher, (int)EventId.kFlightLineSelected);
            _viewportSpecificEventGroup.CapturePointsVisibility.Unsubscribe(_dataEventDispatcher, (int)EventId.kMarkerVisibility);
            _viewportSpecificEventGroup.CapturePointSize.Unsubscribe(_dataEventDispatcher, (int)EventId.kSymbolSize);

            _dataEventDispatcher = null;
        }

        /// <summary>
        /// Derived class can implement additional logic handling
        /// </summary>
        /// <param name="clientId">The client id.</param>
        protected virtual void HandleDataEvent(int clientId)
        {
        }

        /// <summary>
        /// Execute the logic when a given Data Event triggers the event
        /// </summary>
        /// <param name="clientId">The id of the event, equals to the one set on Subscribe</param>
        /// <param name="dataEvent">The Data event that contains information about what triggered the event</param>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            if (_disposed)
                return;

            // The subclass hook runs before the built-in handling, for every id including ones not
            // listed below.
            HandleDataEvent(clientId);

            switch ((EventId)clientId)
            {
                case EventId.kMarkerVisibility:
                    {
                        OnMarkerVisibilityChange();
                        break;
                    }
                case EventId.kActiveZoomMode:
                    {
                        OnActiveZoomViewChange();
                        break;
                    }
                case EventId.kNumberVisibility:
                    {
                        OnNumbersVisibilityChange();
                        break;
                    }
                case EventId.kFlightLineSelected:
                    {
                        OnFlightLineSelected();
                        break;
                    }
                // A new point size changes both the marker, using the same rule as a zoom change,
                // and the label, at 70 percent.
                case EventId.kSymbolSize:
                    {
                        OnActiveZoomViewChange();
                        _capNumLabel.FontSize = (uint)(_viewportSpecificEventGroup.CapturePointSize.Data * 0.7);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Order matters: the flag is set before unsubscribing so callbacks already queued return
        /// early, and the base class disposes last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _disposed = true;
            UnsubscribeToDataEvents();
            base.Dispose(disposing);
        }
    }
}
