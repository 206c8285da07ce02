/*
 * Shows live temperatures for each open camera in the device status panel and feeds each camera's
 * temperature log. When a camera opens, the OnCameraOpened lambda builds its status rows and a
 * CameraTemperatures entry keyed by the camera's serial. OnCameraClosed removes those rows and the
 * entry. Readings are taken for every tracked camera on a 60-second timer and when a capture
 * sequence starts or ends. Project load changes are passed on to each camera so it opens or closes
 * its log. Data events arrive through the base class dispatcher and are told apart by the private
 * EventId values.
 */
using AppEngine.Contract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using iXFlight.UiDevice.Charts;
using iXFlight.UiDevice.DeviceStatusItems;
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;
#nullable enable

namespace iXFlight.UiDevice
{
    /// <summary>
    /// View model to manage temperature information that is displayed in the DeviceStatus view.
    /// </summary>
    /// <remarks>Last Updated: 01/21/2025</remarks>
    internal class TemperatureDeviceViewModel : DeviceStatusViewModel, IOpenCameraObserver
    {
        /// <summary>
        /// Handed to every status item created here, so each one reloads its foreground brush when
        /// the skin changes.
        /// </summary>
        private readonly DataEvent<string> _skinDataEvent;
        /// <summary>Dictionary to manage system temperature information for each camera connection.</summary>
        private readonly Dictionary<string, CameraTemperatures> _cameras;
        /// <summary>Timer for updating monitoring temperatures.</summary>
        private readonly DispatcherTimer _dispatcherTimer;
        /// <summary>Capture engine event group.</summary>
        private readonly CaptureEngineEvents _captureEngineEvents;
        /// <summary>Event group for all aspects of FlightView.</summary>
        private readonly FlightViewEventGroup _flightViewEventGroup;
        /// <summary>Reference to the line that we last updated our temps for.</summary>
        private int _currentLine;

        /// <summary>Initializes a new instance of the <see cref="TemperatureDeviceViewModel"/>.</summary>
        /// <param name="captureEngineEvents">Reference to the capture engine event group.</param>
        /// <param name="flightViewEventGroup">Reference to FlightView's event group.</param>
        /// <param name="skinDataEvent">The skin data event.</param>
        /// <remarks>UPDATED: 01/21/2025</remarks>
        public TemperatureDeviceViewModel(CaptureEngineEvents captureEngineEvents, FlightViewEventGroup flightViewEventGroup, DataEvent<string> skinDataEvent) :
            base("Temperature Info")
        {
            _skinDataEvent = skinDataEvent;
            // Keyed by the camera serial string; the open handler fills it and the close handler
            // empties it.
            _cameras = new Dictionary<string, CameraTemperatures>();
            _flightViewEventGroup = flightViewEventGroup;
            _captureEngineEvents = captureEngineEvents;
            _captureEngineEvents.SubscribeForCameraOpened(this);
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += TimerTick;
            // Sixty seconds between readings; each tick logs with the reason "Monitor" and never
            // marks a line start.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 60);
            _dispatcherTimer.Start();
            UpdateTemperatures("Init", false);
            // Both subscriptions use this class's EventId values as client IDs, so
            // DataEventHandler can tell the two events apart.
            _flightViewEventGroup.IsInCaptureSequence.Subscribe(_dataEventDispatcher,(int)EventId.kIsInCaptureSequence);
            _flightViewEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoaded); 
        }

        private void TimerTick(object? sender, EventArgs e)
        {
            UpdateTemperatures("Monitor", false);
        }

        /// <inheritdoc />
        public override Task RunTests()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        protected override void DataEventHandler(int clientId, DataEventBase dataEvent)
        {
            // The base handler runs first, then only the two IDs below are acted on; any other ID
            // passes through unchanged.
            base.DataEventHandler(clientId, dataEvent);
            switch ((EventId)clientId)
            {
                case EventId.kIsInCaptureSequence:
                {
                    if (_flightViewEventGroup.IsInCaptureSequence.Data)
                    {
                        _currentLine = _flightViewEventGroup.CurrentLineNoDataEvent.Data.Id;
                        // Passing true also draws a line-start mark on each camera's main chart
                        // after the new reading.
                        UpdateTemperatures($"Start Line {_currentLine}", true);
                    }
                    else
                    {
                        UpdateTemperatures($"End Line {_currentLine}", false);
                        _currentLine = -1;
                    }

                    break;
                }
                case EventId.kIsProjectLoaded:
                {   // The project state has changed. Get everything in alignement with our current captures
                    UpdateProjectLoadedState();
                    break;
                }
            }
        }

        /// <summary>Handles a change in the project loaded state.</summary>
        /// <remarks>CREATED: 10/17/2024</remarks>
        private void UpdateProjectLoadedState()
        {
            // Each camera opens a new log if a project is now loaded, or ends and drops its log if
            // not.
            foreach (var camera in _cameras.Values)
            {
                camera.OnProjectLoaded();
            }
        }

        /// <summary>Updates the temperatures of all the cameras.</summary>
        /// <param name="reason">Reason why the update is occurring (for logging).</param>
        /// <param name="isLineStart">Flag indicating whether this occurred at the start of a flight line.</param>
        /// <remarks>UPDATED: 07/12/2019</remarks>
        private void UpdateTemperatures(string reason, bool isLineStart)
        {
            // Each camera takes a fresh reading first; a line-start mark is added afterwards, and
            // only to the main chart.
            foreach (var camera in _cameras.Values)
            {
                camera.UpdateTemps(reason);
                if (isLineStart)
                {
                    camera.UpdateLineStart();
                }
            }
        }

        #region Implementation of IOpenCameraObserver
        /// <inheritdoc />
        public Action<IAppCamera>? OnCameraOpened
        {
            get
            {
                // Each get returns a new lambda; it builds the rows in display order (header,
                // sensor, lens, chart, then the right-side rows for multihead cameras).
                return camera =>
                {
                    // The multihead check decides the labels and whether the right-side rows are
                    // built; a serial X gets the header "X Multihead".
                    var isMultihead = camera.TryGetMultiHeadCamera(out var multiheadCamera);

                    var headerText = camera.Serial.Value.Raw + (isMultihead ? " Multihead" : string.Empty);
                    var cameraHeader = new DeviceStatusItemText(headerText, "", NormalColor, _skinDataEvent);
                    StatusItems.Add(cameraHeader);

                    var sensorLabel = $"{(isMultihead ? "Left Sensor" : "Sensor")}";
                    // The legend's swatch uses the "MarkBrush" resource for sensors and
                    // "SelectionBrush" for lenses, so left and right rows share the same colors.
                    var sensorLegendItem = new ChartLegendViewModel(sensorLabel, "MarkBrush");
                    // The two leading spaces indent the temperature rows under the camera header.
                    var sensorTemp = new DeviceStatusItemWithContent($"  {sensorLabel} Temperature", sensorLegendItem, NormalColor, _skinDataEvent);
                    StatusItems.Add(sensorTemp);

                    var shutterLabel = $"{(isMultihead ? "Left Lens" : "Lens")}";
                    var shutterLegendItem = new ChartLegendViewModel(shutterLabel, "SelectionBrush");
                    var shutterTemp = new DeviceStatusItemWithContent($"  {shutterLabel} Temperature", shutterLegendItem, NormalColor, _skinDataEvent);
                    StatusItems.Add(shutterTemp);

                    var chartItem = new TemperatureChartViewModel();
                    var chartMarker = new DeviceStatusItemWithContent(string.Empty, chartItem, NormalColor, _skinDataEvent);
                    StatusItems.Add(chartMarker);

                    // Slave items
                    DeviceStatusItemWithContent? sensorTempSlave = null;
                    DeviceStatusItemWithContent? shutterTempSlave = null;
                    TemperatureChartViewModel? chartItemSlave = null;
                    DeviceStatusItemWithContent? chartMarkerSlave = null;
                    // For a single-head camera the slave values stay null, and CameraTemperatures
                    // leaves null rows out of its item list.
                    if (isMultihead)
                    {
                        var sensorLabelSlave = "Right Sensor";
                        var sensorLegendItemSlave = new ChartLegendViewModel(sensorLabelSlave, "MarkBrush");
                        sensorTempSlave = new DeviceStatusItemWithContent($"  {sensorLabelSlave} Temperature", sensorLegendItemSlave, NormalColor, _skinDataEvent);
                        StatusItems.Add(sensorTempSlave);

                        var shutterLabelSlave = "Right Lens";
                        var shutterLegendItemSlave = new ChartLegendViewModel(shutterLabelSlave, "SelectionBrush");
                        shutterTempSlave = new DeviceStatusItemWithContent($"  {shutterLabelSlave} Temperature", shutterLegendItemSlave, NormalColor, _skinDataEvent);
                        StatusItems.Add(shutterTempSlave);

                        chartItemSlave = new TemperatureChartViewModel();
                        chartMarkerSlave = new DeviceStatusItemWithContent(string.Empty, chartItemSlave, NormalColor, _skinDataEvent);
                        StatusItems.Add(chartMarkerSlave);
                    }

                    // Get our camera settings event group
                    var cameraSettingsEventGroup = _captureEngineEvents.GetCameraSettingsEventGroup(camera.Camera.CameraId);
                    // The chart row wrappers fill the chart item slots, and the chart view models
                    // fill the chart slots. The constructor opens a log at once if a project is
                    // already loaded.
                    var cameraTemperatures = new CameraTemperatures(
                        camera,
                        cameraSettingsEventGroup,
                        _flightViewEventGroup,
                        cameraHeader,
                        sensorTemp,
                        sensorTempSlave,
                        shutterTemp,
                        shutterTempSlave,
                        chartMarker,
                        chartMarkerSlave,
                        chartItem,
                        chartItemSlave);
                    // Dictionary.Add throws if this serial is already present. By then the rows
                    // above are already in StatusItems.
                    _cameras.Add(camera.Serial.Value.Raw, cameraTemperatures);
                };
            }
        }

        /// <inheritdoc />
        public Action<IAppCamera, bool>? OnCameraClosed
        {
            get
            {
                return (camera, wasRemoved) =>
                {
                    var key = camera.Serial.Value.Raw;
                    // A close for a serial that is not tracked, such as a second close, returns
                    // without changing anything.
                    if (!_cameras.ContainsKey(key))
                        return;

                    // The callback removes each of the camera's rows from the panel;
                    // CameraTemperatures then drops its own references and clears its list.
                    _cameras[key].RemoveAllLines(item => StatusItems.Remove(item));

                    _ = _cameras.Remove(key);
                };
            }
        }
        #endregion

        /// <inheritdoc/>
        public override void Terminate()
        {
            base.Terminate();
            // Stopping the timer ends the "Monitor" readings.
            _dispatcherTimer.Stop();
        }

        /// <summary>Event ID's needed by this class.</summary>
        private enum EventId
        {
            kIsInCaptureSequence,
            kIsProjectLoaded
        }
    }
}
