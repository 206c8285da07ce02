/*
 * Drives a speed scale display. It subscribes to speed-related data events of a
 * FlightViewEventGroup, and each event comes back through a DataEventDispatcher into
 * HandleDataEvent under its EventId, where it raises property-change notifications so bindings
 * re-read the read-only properties. Those properties compute their values from the event group's
 * current Data on every read, converting speeds to the unit cached in _speedUnit. A skin change
 * reloads all brushes from application resources, falling back to fixed colours, and picks a green
 * or red scale brush from the tolerance flag. A long press on the scale is passed on to
 * OnLongPress subscribers.
 */
using System;
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace iXFlight.UiFlightView
{
    class SpeedViewModel : PropertyChangedBase, IDataEventHandler
    {
        // event definitions
        private enum EventId
        {
            /// <summary>
            /// Each value is the client id passed to Subscribe and switched on in HandleDataEvent,
            /// so a new event needs both a value here and a case there; numbering starts at 0 and
            /// follows declaration order.
            /// </summary>
            kSpeedEvent = 0,
            kTargetSpeedEvent,
            kSpeedUnitEvent,
            kSpeedWithinToleranceEvent,
            kFontSizeEvent,
            kMaxSpeedEvent,
            kMinSpeedEvent,
            kSkinChanged,
            kIsEmptyProject
        }

        // attributes
        private FlightViewEventGroup _flightViewEventGroup = null;
        private DataEventDispatcher _dataEventDispatcher = null;
        /// <summary>
        /// Cached from SpeedDisplayUnitDataEvent in the constructor and on each unit event; every
        /// speed property converts with it, so it must be updated before those properties are
        /// notified.
        /// </summary>
        private SpeedUnit _speedUnit = SpeedUnit.Knots; 
        private SolidColorBrush _scaleBrush;
        private SolidColorBrush _speedTextBackgroundBrush;
        private SolidColorBrush _speedTextBrush;
        private SolidColorBrush _outlineTextBorderBrush;
        private SolidColorBrush _outlineTextBrush;
        /// <summary>
        /// These starting colours are replaced by the GreenBrush and RedBrush resources, or black,
        /// as soon as the constructor runs the skin case; _scaleBrush always refers to one of the
        /// two.
        /// </summary>
        private SolidColorBrush greenBrush = new() { Color = Colors.Green };
        private SolidColorBrush redBrush = new() { Color = Colors.Red };

        // event
        public event Action OnLongPress = () => { };

        // construct
        public SpeedViewModel(FlightViewEventGroup flightViewEventGroup)
        {
            // save event group
            _flightViewEventGroup = flightViewEventGroup;

            // and data event dispatcher
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            // and subscribe to events
            _flightViewEventGroup.TargetSpeedDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kTargetSpeedEvent);
            _flightViewEventGroup.OwnShipSpeed.Subscribe(_dataEventDispatcher, (int)EventId.kSpeedEvent);
            _flightViewEventGroup.SpeedDisplayUnitDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kSpeedUnitEvent);
            _flightViewEventGroup.SpeedWithinTolerance.Subscribe(_dataEventDispatcher, (int)EventId.kSpeedWithinToleranceEvent);
            _flightViewEventGroup.FlightViewFontSize.Subscribe(_dataEventDispatcher, (int)EventId.kFontSizeEvent);
            _flightViewEventGroup.MaxSpeedForCaptureDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kMaxSpeedEvent);
            _flightViewEventGroup.MinSpeedForCaptureDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kMinSpeedEvent);
            _flightViewEventGroup.SkinDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kSkinChanged);
            _flightViewEventGroup.IsEmptyFlightPlan.Subscribe(_dataEventDispatcher, (int)EventId.kIsEmptyProject);
            // This initial green is overwritten two lines later, when the skin case chooses the
            // brush from the current tolerance flag.
            _scaleBrush = greenBrush;
            // No unit event has been delivered yet, so the unit is read directly; otherwise speeds
            // would convert with the Knots default until a unit event arrives.
            _speedUnit = _flightViewEventGroup.SpeedDisplayUnitDataEvent.Data;
            // Runs the skin case synchronously to load the text brushes, which would otherwise
            // stay null until the first skin event; passing null works because no case reads
            // dataEvent.
            HandleDataEvent((int)EventId.kSkinChanged, null);
        }

        // event handler
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // clientId is the EventId given at subscription; every case fetches its value from the
            // event group instead of from dataEvent.
            switch ((EventId)clientId)
            {
                case EventId.kSpeedEvent:
                    NotifyOfPropertyChange(() => Speed);
                    break;

                case EventId.kTargetSpeedEvent:
                    NotifyOfPropertyChange(() => TargetSpeed);
                    break;

                case EventId.kSpeedUnitEvent:
                    {
                        // A unit change alters every speed-derived value, so the cached unit is
                        // updated first and then all five unit-dependent properties are
                        // re-announced.
                        _speedUnit = _flightViewEventGroup.SpeedDisplayUnitDataEvent.Data;
                        NotifyOfPropertyChange(() => TargetSpeed);
                        NotifyOfPropertyChange(() => Speed);
                        NotifyOfPropertyChange(() => SpeedMaxText);
                        NotifyOfPropertyChange(() => SpeedMinText);
                        NotifyOfPropertyChange(() => SpeedUnitText);
                    }
                    break;

                case EventId.kSpeedWithinToleranceEvent:
                    {
                        // Only the _scaleBrush reference is switched; the green and red brush
                        // objects themselves are not modified.
                        if (_flightViewEventGroup.SpeedWithinTolerance.Data)
                            _scaleBrush = greenBrush;
                        else
                            _scaleBrush = redBrush;

                        NotifyOfPropertyChange(() => SpeedScaleBrush);
                    }
                    break;

                case EventId.kFontSizeEvent:
                    NotifyOfPropertyChange(() => FontSize);
                    break;

                case EventId.kMaxSpeedEvent:
                    NotifyOfPropertyChange(() => SpeedMaxText);
                    break;

                case EventId.kMinSpeedEvent:
                    NotifyOfPropertyChange(() => SpeedMinText);
                    break;

                case EventId.kSkinChanged:
                    // Each fallback is used when the resource is missing, is not a
                    // SolidColorBrush, or reading it throws; the text background fallback is white
                    // at alpha 192 of 255, about 75% opaque.
                    _speedTextBackgroundBrush = GetBrushFromResource("VerticalScaleTextBackground", Color.FromArgb(192, 255, 255, 255));
                    _speedTextBrush = GetBrushFromResource("VerticalScaleText", Color.FromRgb(0, 0, 0));
                    _outlineTextBrush = GetBrushFromResource("VerticalScaleOutlineTextBrush", Color.FromRgb(0, 0, 0));
                    _outlineTextBorderBrush = GetBrushFromResource("VerticalScaleOutlineTextBorderBrush", Color.FromRgb(255, 255, 255));
                    // Green and red are reloaded before _scaleBrush is chosen again, so the scale
                    // takes the new skin's colours instead of the previous brush objects.
                    greenBrush = GetBrushFromResource("GreenBrush", Color.FromRgb(0, 0, 0));
                    redBrush = GetBrushFromResource("RedBrush", Color.FromRgb(0, 0, 0));
                    if (_flightViewEventGroup.SpeedWithinTolerance.Data)

                        _scaleBrush = greenBrush;
                    else
                        _scaleBrush = redBrush;

                    NotifyOfPropertyChange(() => SpeedScaleBrush);
                    NotifyOfPropertyChange(() => SpeedTextBackgroundBrush);
                    NotifyOfPropertyChange(() => SpeedTextBrush);
                    NotifyOfPropertyChange(() => OutlineTextBorderBrush);
                    NotifyOfPropertyChange(() => OutlineTextBrush);

                    break;

                case EventId.kIsEmptyProject:
                    break;

                default:
                    // Reached only for an id that is not one of the EventId cases above.
                    Logger.LogWarning("Unhandled event in SpeedViewModel");
                    break;
            }
        }

        private SolidColorBrush GetBrushFromResource(string resourceName, Color defaultColor)
        {
            try
            {
                // A resource with this name but another type falls through to the default brush
                // below.
                if (Application.Current.Resources.Contains(resourceName) &&
                    Application.Current.Resources[resourceName] is SolidColorBrush)
                {
                    // Returns the instance stored in the application resources, so it is shared
                    // with everything else that uses that resource.
                    return Application.Current.Resources[resourceName] as SolidColorBrush;
                }
            }
            catch (Exception)
            {
                // The failure is logged at information level only; execution then falls through to
                // the default colour.
                Logger.LogInformation("Unable to get SolodColorBrush from resource " + resourceName);
            }

            return new SolidColorBrush { Color = defaultColor };
        }


        // properties
        public double Speed { get { return StandardToUiUnitConverter.GetSpeed(_flightViewEventGroup.OwnShipSpeed.Data, _speedUnit); } }
        public double TargetSpeed { get { return StandardToUiUnitConverter.GetSpeed(_flightViewEventGroup.TargetSpeedDataEvent.Data, _speedUnit); } }
        public string SpeedUnitText { get { return StandardToUiUnitConverter.GetSpeedUnitText(_speedUnit); } }
        /// <summary>
        /// Rounded to whole units by F0 and followed by a space and the unit text, e.g. a converted
        /// 152.6 gives "153" plus SpeedUnitText.
        /// </summary>
        public string SpeedMaxText { get { return $"{StandardToUiUnitConverter.GetSpeed(_flightViewEventGroup.MaxSpeedForCaptureDataEvent.Data, _speedUnit):F0} {SpeedUnitText}"; } }
        public string SpeedMinText { get { return $"{StandardToUiUnitConverter.GetSpeed(_flightViewEventGroup.MinSpeedForCaptureDataEvent.Data, _speedUnit):F0} {SpeedUnitText}"; } }
        /// <summary>
        /// Read from the event group on every get; kFontSizeEvent only tells the view to read it
        /// again.
        /// </summary>
        public int FontSize { get { return _flightViewEventGroup.FlightViewFontSize.Data; } }
        public bool IsEmptyProject { get { return _flightViewEventGroup.IsEmptyFlightPlan.Data; } }

        // functions
        public void OnScaleLongPress()
        {
            // OnLongPress starts with an empty handler, so invoking it with no other subscribers
            // does nothing.
            OnLongPress?.Invoke();
        }

        public SolidColorBrush SpeedScaleBrush { get { return _scaleBrush; } }
        public SolidColorBrush SpeedTextBackgroundBrush { get { return _speedTextBackgroundBrush; } }
        public SolidColorBrush SpeedTextBrush { get { return _speedTextBrush; } }
        public SolidColorBrush OutlineTextBorderBrush { get { return _outlineTextBorderBrush; } }
        public SolidColorBrush OutlineTextBrush { get { return _outlineTextBrush; } }
    }
}
