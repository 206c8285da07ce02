/*
 * Shows own-ship altitude, target altitude, vertical speed and the capture-altitude limits as
 * bindable properties, converted into the currently selected altitude unit. Each flight-view data
 * event is subscribed through one DataEventDispatcher created on the constructing thread's
 * dispatcher, so HandleDataEvent runs on that thread and only raises change notifications; most
 * getters read the event group's current data on demand. Position and unit are cached in fields
 * because several getters depend on them. Skin changes reload every brush from application
 * resources and reselect the scale brush from the tolerance flag; the constructor runs that same
 * path once so the brushes exist before the view binds.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace iXFlight.UiFlightView
{
    class AltitudeViewModel : PropertyChangedBase, IDataEventHandler
    {
        /// <summary>
        /// Source of every value this view model shows; getters read its current data rather than
        /// the event payload.
        /// </summary>
        private FlightViewEventGroup _flightViewEventGroup;
        /// <summary>
        /// Kept for the lifetime of the view model because all subscriptions deliver through it.
        /// </summary>
        private DataEventDispatcher _dataEventDispatcher;
        private VelvaTo.FlightManagement.Helpers.Position _position;
        private DistanceUnit _altitudeUnit;

        /// <summary>
        /// Either greenBrush or redBrush, depending on whether altitude is within tolerance.
        /// </summary>
        private SolidColorBrush _scaleBrush;
        private SolidColorBrush _altitudeTextBackgroundBrush;
        private SolidColorBrush _altitudeTextBrush;
        private SolidColorBrush _outlineTextBorderBrush;
        private SolidColorBrush _outlineTextBrush;
        private SolidColorBrush _altitudeVerticalSpeedBrush;

        public event Action OnLongPress = delegate { };

        /// <summary>
        /// Defaults, replaced by the "GreenBrush" and "RedBrush" resources on every skin change.
        /// </summary>
        private SolidColorBrush greenBrush = new SolidColorBrush { Color = Colors.Green };
        private SolidColorBrush redBrush = new SolidColorBrush { Color = Colors.Red };

        /// <summary>
        /// Client ids passed to Subscribe and switched on in HandleDataEvent; min and max capture
        /// altitude share one id because both refresh the same two texts.
        /// </summary>
        private enum EventId
        {
            kPositionEvent,
            kTargetAltitudeEvent,
            kAltitudeUnitEvent,
            kAltitudeWithinToleranceEvent,
            kFontSizeEvent,
            kMinMaxAltitude,
            kSkinChanged,
            kVerticalSpeedEvent,
            kShowVerticalSpeedEvent,
            kVerticalSpeedIndicatorWidthEvent,
            kIsEmptyProject
        }
        public AltitudeViewModel(FlightViewEventGroup flightViewEventGroup)
        {
            this._flightViewEventGroup = flightViewEventGroup;
            // Events are marshalled to the dispatcher of the thread running this constructor,
            // which should be the UI thread so that the notifications reach bindings.
            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            _flightViewEventGroup.OwnShipPosition.Subscribe(_dataEventDispatcher, (int)EventId.kPositionEvent);
            _flightViewEventGroup.TargetAltitudeDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kTargetAltitudeEvent);
            _flightViewEventGroup.AltitudeDisplayUnitDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kAltitudeUnitEvent);
            _flightViewEventGroup.AltitudeWithinTolerance.Subscribe(_dataEventDispatcher, (int)EventId.kAltitudeWithinToleranceEvent);
            _flightViewEventGroup.FlightViewFontSize.Subscribe(_dataEventDispatcher, (int)EventId.kFontSizeEvent);
            _flightViewEventGroup.MinAltitudeForCaptureDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kMinMaxAltitude);
            _flightViewEventGroup.MaxAltitudeForCaptureDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kMinMaxAltitude);
            _flightViewEventGroup.SkinDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kSkinChanged);
            _flightViewEventGroup.OwnShipVerticalSpeed.Subscribe(_dataEventDispatcher, (int)EventId.kVerticalSpeedEvent);
            _flightViewEventGroup.ShowVerticalSpeedIndicator.Subscribe(_dataEventDispatcher, (int)EventId.kShowVerticalSpeedEvent);
            _flightViewEventGroup.VerticalSpeedIndicatorWidth.Subscribe(_dataEventDispatcher, (int)EventId.kVerticalSpeedIndicatorWidthEvent);
            _flightViewEventGroup.IsEmptyFlightPlan.Subscribe(_dataEventDispatcher, (int)EventId.kIsEmptyProject);

            // Provisional value; the skin handling below reselects it from the tolerance flag.
            _scaleBrush = greenBrush;
            // Seeds the cached unit and position so that Altitude is valid before the first
            // position or unit event arrives.
            _altitudeUnit = _flightViewEventGroup.AltitudeDisplayUnitDataEvent.Data;
            _position = _flightViewEventGroup.OwnShipPosition.Data;
            // Runs the skin branch once with a null payload to fill the text and outline brushes,
            // which otherwise stay null.
            HandleDataEvent((int)EventId.kSkinChanged, null);
        }

        /// <summary>
        /// The dataEvent argument is never read, so callers may pass null; each branch updates any
        /// cached field first and then notifies the properties that depend on it.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase? dataEvent)
        {

            switch (clientId)
            {
                case (int)EventId.kPositionEvent:
                    _position = _flightViewEventGroup.OwnShipPosition.Data;
                    NotifyOfPropertyChange(() => Altitude);
                    break;
                case (int)EventId.kTargetAltitudeEvent:
                    NotifyOfPropertyChange(() => TargetAltitude);
                    break;
                case (int)EventId.kAltitudeUnitEvent:
                    // A unit change affects every converted value, so all four dependent
                    // properties are notified.
                    _altitudeUnit = _flightViewEventGroup.AltitudeDisplayUnitDataEvent.Data;
                    NotifyOfPropertyChange(() => TargetAltitude);
                    NotifyOfPropertyChange(() => Altitude);
                    NotifyOfPropertyChange(() => AltitudeUnitMaxText);
                    NotifyOfPropertyChange(() => AltitudeUnitMinText);
                    break;
                case (int)EventId.kMinMaxAltitude:
                    NotifyOfPropertyChange(() => AltitudeUnitMaxText);
                    NotifyOfPropertyChange(() => AltitudeUnitMinText);
                    break;
                case (int)EventId.kAltitudeWithinToleranceEvent:
                    if (_flightViewEventGroup.AltitudeWithinTolerance.Data)
                    {
                        _scaleBrush = greenBrush;
                    }
                    else
                    {
                        _scaleBrush = redBrush;
                    }
                    NotifyOfPropertyChange(() => AltitudeScaleBrush);
                    break;
                case (int)EventId.kVerticalSpeedEvent:
                    NotifyOfPropertyChange(() => VerticalSpeed);
                    break;
                case (int)EventId.kShowVerticalSpeedEvent:
                    NotifyOfPropertyChange(() => ShowVerticalSpeed);
                    break;
                case (int)EventId.kVerticalSpeedIndicatorWidthEvent:
                     NotifyOfPropertyChange(() => VerticalSpeedIndicatorWidth);
                    break;
                case (int)EventId.kFontSizeEvent:
                    NotifyOfPropertyChange(() => FontSize);
                    break;
                case (int)EventId.kSkinChanged:
                    // Each brush falls back to a built-in colour when its resource is missing or
                    // is not a SolidColorBrush; for the green and red brushes that fallback is
                    // black.
                    _altitudeTextBackgroundBrush = GetBrushFromResource("VerticalScaleTextBackground", Color.FromArgb(192, 255, 255, 255));
                    _altitudeTextBrush = GetBrushFromResource("VerticalScaleText", Color.FromRgb(0, 0, 0));
                    _outlineTextBrush = GetBrushFromResource("VerticalScaleOutlineTextBrush", Color.FromRgb(0, 0, 0));
                    _outlineTextBorderBrush = GetBrushFromResource("VerticalScaleOutlineTextBorderBrush", Color.FromRgb(255, 255, 255));
                    _altitudeVerticalSpeedBrush = GetBrushFromResource("VerticalScaleSpeedBrush", Color.FromRgb(0, 0, 0));
                    greenBrush = GetBrushFromResource("GreenBrush", Color.FromRgb(0, 0, 0));
                    redBrush = GetBrushFromResource("RedBrush", Color.FromRgb(0, 0, 0));
                    // Reselected here because greenBrush and redBrush were just replaced, and
                    // _scaleBrush would otherwise keep the old instance.
                    if (_flightViewEventGroup.AltitudeWithinTolerance.Data)
                    {
                        _scaleBrush = greenBrush;
                    }
                    else
                    {
                        _scaleBrush = redBrush;
                    }

                    NotifyOfPropertyChange(() => AltitudeScaleBrush);
                    NotifyOfPropertyChange(() => AltitudeTextBackgroundBrush);
                    NotifyOfPropertyChange(() => AltitudeTextBrush);
                    NotifyOfPropertyChange(() => AltitudeVerticalSpeedBrush);
                    NotifyOfPropertyChange(() => OutlineTextBorderBrush);
                    NotifyOfPropertyChange(() => OutlineTextBrush);
                    break;
                case (int)EventId.kIsEmptyProject:
                    // Notified by string name, so renaming IsEmptyProject requires changing this
                    // text as well.
                    NotifyOfPropertyChange("IsEmptyProject");
                    break;
                default:
                    // Reached for any subscribed id that has no case here.
                    Logger.LogWarning("Unhandled event in AltitudeViewModel");
                    break;
            }
        }

        /// <summary>
        /// Returns the application resource only when the key exists and holds a SolidColorBrush; a
        /// missing key, a wrong type or an exception while reading resources all give a new brush
        /// of defaultColor, and only the exception is logged.
        /// </summary>
        private SolidColorBrush GetBrushFromResource(string resourceName, Color defaultColor)
        {
            try
            {
                if (Application.Current.Resources.Contains(resourceName))
                {
                    if (Application.Current.Resources[resourceName] is SolidColorBrush)
                    {
                        return Application.Current.Resources[resourceName] as SolidColorBrush; ;
                    }
                }
            }
            catch (Exception)
            {
                Logger.LogInformation("Unable to get SolodColorBrush from resource " + resourceName);
            }
            return new SolidColorBrush { Color = defaultColor };
        }

        public double Altitude
        {
            // Uses the cached position, which is refreshed only on position events.
            get { return StandardToUiUnitConverter.GetDistance(_position.Altitude, _altitudeUnit); }
        }

        public double TargetAltitude
        {
            get { return StandardToUiUnitConverter.GetDistance(_flightViewEventGroup.TargetAltitudeDataEvent.Data, _altitudeUnit); }
        }
        public double VerticalSpeed
        {
            // The raw value is multiplied by 60 and clamped to ±60.69 before unit conversion; for
            // example 0.5 gives 30, while 2 gives 120 and is clamped to 60.69.
            get { return StandardToUiUnitConverter.GetDistance(Math.Min(Math.Max(_flightViewEventGroup.OwnShipVerticalSpeed.Data * 60, -60.69), 60.69), _altitudeUnit); }
        }
        public double VerticalSpeedIndicatorWidth  
        {
            get { return _flightViewEventGroup.VerticalSpeedIndicatorWidth.Data; }
        }
        public bool ShowVerticalSpeed
        {
            get { return _flightViewEventGroup.ShowVerticalSpeedIndicator.Data; }
        }
        public string AltitudeUnitMaxText
        {
            get
            {
                // The unit text is appended directly after the number with no separator.
                var altitudeUnitText = StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit);
                var formatString = "F0";
                // Kilometres and nautical miles get two decimals; for example a converted 1.234 is
                // shown as "1.23", while other units are rounded to whole numbers.
                if (_altitudeUnit == DistanceUnit.Km || _altitudeUnit == DistanceUnit.NauticalMile)
                {
                    formatString = "F2";
                }
                return StandardToUiUnitConverter.GetDistance(_flightViewEventGroup.MaxAltitudeForCaptureDataEvent.Data, _altitudeUnit).ToString(formatString) + altitudeUnitText;
            }
        }
        public string AltitudeUnitMinText
        {
            get
            {
                var altitudeUnitText = StandardToUiUnitConverter.GetDistanceUnitText(_altitudeUnit);
                var formatString = "F0";
                if (_altitudeUnit == DistanceUnit.Km || _altitudeUnit == DistanceUnit.NauticalMile)
                {
                    formatString = "F2";
                }
                return StandardToUiUnitConverter.GetDistance(_flightViewEventGroup.MinAltitudeForCaptureDataEvent.Data, _altitudeUnit).ToString(formatString) + altitudeUnitText;
            }
        }

        public int FontSize => _flightViewEventGroup.FlightViewFontSize.Data;

        public bool IsEmptyProject => _flightViewEventGroup.IsEmptyFlightPlan.Data;

        public void OnScaleLongPress()
        {
            // OnLongPress starts as an empty delegate, so this only does nothing if a subscriber
            // has set it to null.
            OnLongPress?.Invoke(); ;
        }

        public SolidColorBrush AltitudeScaleBrush => _scaleBrush;

        public SolidColorBrush AltitudeTextBackgroundBrush => _altitudeTextBackgroundBrush;

        public SolidColorBrush AltitudeTextBrush => _altitudeTextBrush;

        public SolidColorBrush AltitudeVerticalSpeedBrush => _altitudeVerticalSpeedBrush;

        public SolidColorBrush OutlineTextBorderBrush => _outlineTextBorderBrush;

        public SolidColorBrush OutlineTextBrush => _outlineTextBrush;
    }


}
