/*
 * Hosts the flight view and the preview view side by side and keeps their star-sized column widths
 * in step with two shared split data events. The settings button is enabled only while neither the
 * capture-sequence event nor the on-flight-line event is set. The constructor subscribes all four
 * events through one DataEventDispatcher, tags each with an EventId that HandleDataEvent switches
 * on, then calls HandleDataEvent directly to load the starting widths. The width setters write the
 * new star factor back to the events. Closing, including a close requested through
 * ExceptionManager.OnClose, asks the user for confirmation first.
 */
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.FlightManagement;
using iXFlight.UiFlightView;
using P1Infrastructure.DataEvents;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.Window;
using System;
using System.Windows;
using System.Windows.Threading;

namespace iXFlight.UiFlightManagement
{
    internal class UiFlightManagementViewModel : ClosableViewModel, IDataEventHandler
    {
        private DataEventDispatcher _dataEventDispatcher;

        private DataEvent<double> _previewViewSplitEvent;
        private DataEvent<double> _flightViewSplitEvent;
        private DataEvent<bool> _isInCaptureSequenceEvent;
        private DataEvent<bool> _ownShipOnFlightLineEvent;

        private enum EventId
        {
            kPreviewSplitEvent = 1,
            kFlightSplitEvent = 2,
            kIsInCaptureSequenceEvent = 3,
            kOwnShipOnFlightLineEvent = 4
        };

        /// <summary>
        /// With these defaults the preview gets one third and the flight view two thirds of the
        /// width until the split events are read.
        /// </summary>
        private GridLength _previewViewWidth = new GridLength(1, GridUnitType.Star);
        private GridLength _flightViewWidth = new GridLength(2, GridUnitType.Star);

        private PropertyChangedBase _settingsView;
        private PropertyChangedBase _flightViewModel;
        private PropertyChangedBase _previewViewModel;

        public UiFlightManagementViewModel(PropertyChangedBase settingsView, DataEvent<double> previewViewSplitEvent,
            DataEvent<double> flightViewSplitEvent, DataEvent<bool> isInCaptureSequenceEvent,
            DataEvent<bool> ownShipOnFlightLineEvent,
            PropertyChangedBase previewViewModel, UiFlightView.FlightViewModel flightViewModel) : base("Close")
        {
            _settingsView = settingsView;
            _flightViewModel = flightViewModel;
            _previewViewModel = previewViewModel;
            _isInCaptureSequenceEvent = isInCaptureSequenceEvent;
            _ownShipOnFlightLineEvent = ownShipOnFlightLineEvent;

            // Lets the flight view model ask this view model to navigate to a given view through
            // GoToView.
            flightViewModel.OpenView = OnOpenView;

            _previewViewSplitEvent = previewViewSplitEvent;
            _flightViewSplitEvent = flightViewSplitEvent;

            // Built with this view model as the handler, the constructing thread's dispatcher and
            // ApplicationIdle priority.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher,
                DispatcherPriority.ApplicationIdle);
            _previewViewSplitEvent.Subscribe(_dataEventDispatcher, (int)EventId.kPreviewSplitEvent);
            _flightViewSplitEvent.Subscribe(_dataEventDispatcher, (int)EventId.kFlightSplitEvent);
            _isInCaptureSequenceEvent.Subscribe(_dataEventDispatcher, (int)EventId.kIsInCaptureSequenceEvent);
            _ownShipOnFlightLineEvent.Subscribe(_dataEventDispatcher, (int)EventId.kOwnShipOnFlightLineEvent);

            // HandleDataEvent reads the stored events' Data rather than its argument, so passing
            // null is enough to load the current split values.
            HandleDataEvent((int)EventId.kPreviewSplitEvent, null);
            HandleDataEvent((int)EventId.kFlightSplitEvent, null);

            ExceptionManager.OnClose += ForceClose;
        }

        public void OnSettings()
        {
            GoToView(_settingsView);
        }

        public void OnOpenView(object view) => GoToView(view);

        public void ForceClose()
        {
            OnClose();
        }

        public override void OnClose()
        {
            // base.OnClose runs only if the user answers yes; answering no does nothing.
            PopupMessage.ShowYesNo("Wait", "Are you sure you want to end the flight?", () => base.OnClose(),null);
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kPreviewSplitEvent:
                    double previewX = _previewViewSplitEvent.Data;
                    // The event data is the star factor: a value of 1.5 becomes a 1.5* column.
                    _previewViewWidth = new GridLength(previewX, GridUnitType.Star);
                    NotifyOfPropertyChange(nameof(PreviewViewWidth));
                    break;

                case EventId.kFlightSplitEvent:
                    double flightX = _flightViewSplitEvent.Data;
                    _flightViewWidth = new GridLength(flightX, GridUnitType.Star);
                    NotifyOfPropertyChange(nameof(FlightViewWidth));
                    break;
                case EventId.kIsInCaptureSequenceEvent:
                case EventId.kOwnShipOnFlightLineEvent:
                    NotifyOfPropertyChange(nameof(EnableSettingsButton));
                    break;
            }
        }

        public GridLength PreviewViewWidth
        {
            get { return _previewViewWidth; }
            set
            {
                // No change notification is raised here; the value written to the split event is
                // what the event's subscribers receive.
                _previewViewWidth = value;

                _previewViewSplitEvent.Data = _previewViewWidth.Value;
            }
        }

        public GridLength FlightViewWidth
        {
            get { return _flightViewWidth; }
            set
            {
                _flightViewWidth = value;

                _flightViewSplitEvent.Data = _flightViewWidth.Value;
            }
        }

        public PropertyChangedBase FlightViewModel => _flightViewModel;
        public PropertyChangedBase PreviewViewModel => _previewViewModel;
        public bool EnableSettingsButton
        {
            get
            {
                // Settings are allowed only while the app is not in a capture sequence and not on
                // a flight line.
                return !_isInCaptureSequenceEvent.Data && !_ownShipOnFlightLineEvent.Data;
            }
        }
    }
}
