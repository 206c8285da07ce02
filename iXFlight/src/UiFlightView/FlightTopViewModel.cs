/*
 * Turns flight data from a FlightViewEventGroup into bindable numbers and formatted strings for
 * the flight view's top strip: roll, headings, line and heading deviation with their tolerances,
 * sun angle, UTC time and an empty-plan flag. The constructor subscribes one DataEventDispatcher
 * to each data source and tags it with an EventId. HandleDataEvent switches on that tag to refresh
 * any cached field and raise PropertyChanged for every property built from that source. Most
 * getters read the source data live, but position, line deviation and its display unit are cached
 * when their events arrive. A one-second DispatcherTimer refreshes the clock text, and the font
 * and size properties are plain settable values.
 */
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.EventHandlers;
using iXFlight.Utils;
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Windows;
using System.Windows.Threading;

namespace iXFlight.UiFlightView
{
	class FlightTopViewModel : PropertyChangedBase, IDataEventHandler
	{
		/// <summary>
		/// Raised by OnLongPressed; the empty lambda gives the event a target even when nobody has
		/// subscribed.
		/// </summary>
		public event Action OnLongPress = () => { };

		FlightViewEventGroup _flightViewEventGroup;
		/// <summary>
		/// Built with this model as its handler, so data events from every subscribed source end up
		/// in HandleDataEvent.
		/// </summary>
		private DataEventDispatcher _dataEventDispatcher;

		/// <summary>
		/// Cached copies, updated only in HandleDataEvent (and the constructor for position and
		/// unit); _lineDeviation stays 0 until its first event, so both side deviation texts start
		/// empty.
		/// </summary>
		private Position _position;
		private double _lineDeviation;
		private DistanceUnit _lineDeviationUnit;
		private GpsTime _lastGpsTime;

		/// <summary>
		/// Tags passed to Subscribe; each value comes back as clientId in HandleDataEvent, so
		/// adding a source needs a new member here, a Subscribe call and a switch case.
		/// </summary>
		enum EventId
		{
			kPositionEvent = 1,
			kHeadingEvent,
			kOnFlightLineEvent,
			kLineDeviationEvent,
			kLineDeviationToleranceEvent,
			kLineDeviationUnitEvent,
			kLineDeviationNoOfLedsEvent,
			kLineHeadingEvent,
			kHeadingDeviationEvent,
			kHeadingDeviationToleranceEvent,
			kSunAngleEvent,
			kIsEmptyFlightPlan,
		};

		public FlightTopViewModel(FlightViewEventGroup flightViewEventGroup)
		{
			_flightViewEventGroup = flightViewEventGroup;
			// Dispatcher.CurrentDispatcher belongs to the calling thread, so the model must be
			// constructed on the UI thread that owns the bound view.
			_dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
			_flightViewEventGroup.OwnShipPosition.Subscribe(_dataEventDispatcher, (int)EventId.kPositionEvent);
			_flightViewEventGroup.OwnShipHeading.Subscribe(_dataEventDispatcher, (int)EventId.kHeadingEvent);
			_flightViewEventGroup.LineDeviationDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kLineDeviationEvent);
			_flightViewEventGroup.LineDeviationToleranceDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kLineDeviationToleranceEvent);
			_flightViewEventGroup.LineDeviationDisplayUnitDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kLineDeviationUnitEvent);
			_flightViewEventGroup.LineDeviationNoOfLedsDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kLineDeviationNoOfLedsEvent);
			_flightViewEventGroup.LineHeadingDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kLineHeadingEvent);
			_flightViewEventGroup.HeadingDeviationDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kHeadingDeviationEvent);
			_flightViewEventGroup.HeadingDeviationToleranceDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kHeadingDeviationToleranceEvent);
			_flightViewEventGroup.SunAngleDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kSunAngleEvent);
			_flightViewEventGroup.IsEmptyFlightPlan.Subscribe(_dataEventDispatcher, (int)EventId.kIsEmptyFlightPlan);

			// Seeds the cached values so bindings have data before the first event arrives.
			_position = _flightViewEventGroup.OwnShipPosition.Data;
			_lineDeviationUnit = _flightViewEventGroup.LineDeviationDisplayUnitDataEvent.Data;
			_lastGpsTime = _flightViewEventGroup.GpsTime.Data;

			DispatcherTimer dispatcherTimer = new DispatcherTimer();
			dispatcherTimer.Tick += new EventHandler(OnUtcTick);
			// Ticks every second although only hours and minutes are shown, so a new minute
			// appears within about a second.
			dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
			dispatcherTimer.Start();

			// Sets MinWidth to 400 and raises its change.
			CalculateMinWidth();
		}

		/// <summary>
		/// Runs for each subscribed event; the case raises changes for every property that reads
		/// the changed source, so a new property must also be added to its case here.
		/// </summary>
		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			switch (clientId)
			{
				case (int)EventId.kPositionEvent:
					_position = _flightViewEventGroup.OwnShipPosition.Data;
					// A NaN roll is logged and no change is raised, so bound views are not told to
					// re-read Roll or RollText for that update.
					if (Double.IsNaN(_position.Roll))
					{
						Logger.LogWarning("Position.Roll=NaN");
					}
					else
					{
						NotifyOfPropertyChange(() => RollText);
						NotifyOfPropertyChange(() => Roll);
					}
					break;

				case (int)EventId.kHeadingEvent:
					NotifyOfPropertyChange(() => HeadingText);
					break;

				case (int)EventId.kHeadingDeviationEvent:
					NotifyOfPropertyChange(() => HeadingDeviation);
					break;

				// Both properties read HeadingDeviationToleranceDataEvent, so both are refreshed.
				case (int)EventId.kHeadingDeviationToleranceEvent:
					NotifyOfPropertyChange(() => MaxHeadingDeviation);
					NotifyOfPropertyChange(() => LineHeadingTolerance);
					break;

				case (int)EventId.kLineHeadingEvent:
					NotifyOfPropertyChange(() => LineHeading);
					break;

				case (int)EventId.kLineDeviationEvent:
					_lineDeviation = _flightViewEventGroup.LineDeviationDataEvent.Data;
					NotifyOfPropertyChange(() => LineDeviation);
					NotifyOfPropertyChange(() => LeftLineDeviationText);
					NotifyOfPropertyChange(() => RightLineDeviationText);
					NotifyOfPropertyChange(() => RightLineDeviationVisibility);
					NotifyOfPropertyChange(() => LeftLineDeviationVisibility);
					NotifyOfPropertyChange(() => LineDeviationCorrection);
					break;

				case (int)EventId.kLineDeviationToleranceEvent:
					NotifyOfPropertyChange(() => LineDeviationTolerance);
					NotifyOfPropertyChange(() => MaxLineDeviation);
					break;

				case (int)EventId.kLineDeviationUnitEvent:
					// A unit change alters the formatted texts, so they are raised even though the
					// deviation value itself is unchanged.
					_lineDeviationUnit = _flightViewEventGroup.LineDeviationDisplayUnitDataEvent.Data;
					NotifyOfPropertyChange(() => LineDeviationTolerance);
					NotifyOfPropertyChange(() => LeftLineDeviationText);
					NotifyOfPropertyChange(() => RightLineDeviationText);
					NotifyOfPropertyChange(() => RightLineDeviationVisibility);
					NotifyOfPropertyChange(() => LeftLineDeviationVisibility);
					break;

				case (int)EventId.kLineDeviationNoOfLedsEvent:
					CalculateMinWidth();
					NotifyOfPropertyChange(() => LineDeviationNoOfLeds);
					break;

				case (int)EventId.kSunAngleEvent:
					NotifyOfPropertyChange(() => SunAngleText);
					break;

				case (int)EventId.kIsEmptyFlightPlan:
					NotifyOfPropertyChange((nameof(IsEmptyProject)));
					break;

				default:
					// Reached only for a clientId outside the cases above.
					Logger.LogWarning("Unhandled event " + dataEvent.Name + " in FlightTopViewModel");
					break;
			}
		}

		private void OnUtcTick(object sender, EventArgs e)
		{
			NotifyOfPropertyChange(() => UtcText);
		}

		/// <summary>
		/// Shows hours unpadded and minutes as two digits: 7:05 from a PC source gives "PC-UTC
		/// 7:05", any other source gives "UTC 7:05".
		/// </summary>
		private string GetUtcTime()
		{
			var utcTime = _flightViewEventGroup.UtcTimeDataEvent.Data;
			var time = utcTime.Time;

			String header = "UTC";

			if (utcTime.Source == UtcSource.UtcSourcePC)
				header = "PC-UTC";

			return String.Format("{0} {1}:{2:D2}", header, time.Hour, time.Minute);
		}

		private string FormatDouble2(double number) {
			return String.Format("{0:0.00}", number);
		}

		private string FormatDouble1(double number) {
			return String.Format("{0:0.0}", number);
		}

		private string FormatDouble0(double number) {
			Math.Round(number);
			return String.Format("{0:0}", number);
		}

		/// <summary>
		/// Rounds to a whole degree before wrapping: -10.4 becomes -10, then (-10 + 360) % 360 =
		/// 350; 359.6 becomes 360 and wraps to 0. Only inputs from -360 up come out in 0..359.
		/// </summary>
		private string FormatDoubleDegrees0(double number) {
			int n = (int)(Math.Round(number));
			return String.Format("{0:0}°", (n + 360) % 360);
		}

		/// <summary>
		/// Wraps without rounding first: -12.5 gives 347.5°.
		/// </summary>
		private string FormatDoubleDegrees1(double number) {
			return String.Format("{0:0.0}°", (number + 360) % 360);
		}

		private string FormatDoubleDegrees2(double number) {
			return String.Format("{0:0.00}°", (number + 360) % 360);
		}

		public string UtcText {
			get {
				return GetUtcTime();
			}
		}

		public string SunAngleText {
			get {
				double angle = _flightViewEventGroup.SunAngleDataEvent.Data;
				// Any negative angle shows as "SUN -"; otherwise 12.34 gives "SUN 12.3°" and 23.0
				// gives "SUN 23°".
				if (angle < 0.0) {
					return "SUN -";
				} else { 
					return String.Format("SUN {0:0.#}°", angle);
				}
			}
		}

		/// <summary>
		/// Sign is inverted for the bound view, while RollText shows the unchanged value: a roll of
		/// 5 gives Roll -5 and RollText "5".
		/// </summary>
		public double Roll {
			get {
				return -_position.Roll;
			}
		}

		public string RollText {
			get {
				return FormatDouble0(_position.Roll);
			}
		}

		public string HeadingText {
			get {
				return FormatDoubleDegrees0(_flightViewEventGroup.OwnShipHeading.Data);
			}
		}

		public double HeadingDeviation {
			get {
				return _flightViewEventGroup.HeadingDeviationDataEvent.Data;
			}
		}

		public double MaxHeadingDeviation {
			get {
				return _flightViewEventGroup.HeadingDeviationToleranceDataEvent.Data;
			}
		}

		public string LineHeading {
			get {
				return FormatDoubleDegrees0(_flightViewEventGroup.LineHeadingDataEvent.Data);
			}
		}

		public string LineHeadingTolerance {
			get {
				return FormatDoubleDegrees0(_flightViewEventGroup.HeadingDeviationToleranceDataEvent.Data);
			}
		}

		public double LineDeviation {
			get {
				return _flightViewEventGroup.LineDeviationDataEvent.Data;
			}
		}

		public double MaxLineDeviation {
			get {
				return _flightViewEventGroup.LineDeviationToleranceDataEvent.Data;
			}
		}

		/// <summary>
		/// Meter and Foot show whole numbers, Km, NauticalMile and Mile show two decimals, and any
		/// other unit falls back to whole numbers; the number is converted to the display unit and
		/// followed by its unit text.
		/// </summary>
		public string LineDeviationTolerance {
			get {
				switch (_lineDeviationUnit) {
					case DistanceUnit.Meter:
					case DistanceUnit.Foot:
						return String.Format("{0:0}{1}", StandardToUiUnitConverter.GetDistance(_flightViewEventGroup.LineDeviationToleranceDataEvent.Data, _lineDeviationUnit), StandardToUiUnitConverter.GetDistanceUnitText(_lineDeviationUnit));

					case DistanceUnit.Km:
					case DistanceUnit.NauticalMile:
					case DistanceUnit.Mile:
						return String.Format("{0:0.00}{1}", StandardToUiUnitConverter.GetDistance(_flightViewEventGroup.LineDeviationToleranceDataEvent.Data, _lineDeviationUnit), StandardToUiUnitConverter.GetDistanceUnitText(_lineDeviationUnit));

					default:
						return String.Format("{0:0}{1}", StandardToUiUnitConverter.GetDistance(_flightViewEventGroup.LineDeviationToleranceDataEvent.Data, _lineDeviationUnit), StandardToUiUnitConverter.GetDistanceUnitText(_lineDeviationUnit));
				}
			}
		}

		/// <summary>
		/// Same unit rules as LineDeviationTolerance, but on the absolute line deviation, so the
		/// side is dropped: -12.3 m shows as 12 followed by the unit text.
		/// </summary>
		public string LineDeviationCorrection {
			get {
				switch (_lineDeviationUnit) {
					case DistanceUnit.Meter:
					case DistanceUnit.Foot:
						return String.Format("{0:0}{1}", StandardToUiUnitConverter.GetDistance(Math.Abs(_flightViewEventGroup.LineDeviationDataEvent.Data), _lineDeviationUnit), StandardToUiUnitConverter.GetDistanceUnitText(_lineDeviationUnit));

					case DistanceUnit.Km:
					case DistanceUnit.NauticalMile:
					case DistanceUnit.Mile:
						return String.Format("{0:0.00}{1}", StandardToUiUnitConverter.GetDistance(Math.Abs(_flightViewEventGroup.LineDeviationDataEvent.Data), _lineDeviationUnit), StandardToUiUnitConverter.GetDistanceUnitText(_lineDeviationUnit));

					default:
						return String.Format("{0:0}{1}", StandardToUiUnitConverter.GetDistance(Math.Abs(_flightViewEventGroup.LineDeviationDataEvent.Data), _lineDeviationUnit), StandardToUiUnitConverter.GetDistanceUnitText(_lineDeviationUnit));
				}
			}
		}

		public int LineDeviationNoOfLeds {
			get {
				return _flightViewEventGroup.LineDeviationNoOfLedsDataEvent.Data;
			}
		}

		/// <summary>
		/// Compared with the raw deviation before unit conversion; deviations from -1.0 to 1.0 show
		/// no side text.
		/// </summary>
		double _lineDeviationTextThreshold = 1.0;

		/// <summary>
		/// Positive deviations go on the left, negative ones on the right: 0.8 shows nothing, 5
		/// shows on the left only.
		/// </summary>
		public string LeftLineDeviationText {
			get {
				if (_lineDeviation > _lineDeviationTextThreshold) {
					double d = StandardToUiUnitConverter.GetDistance(_lineDeviation, _lineDeviationUnit);
					// Caps the text at three digits, so a converted 1234.7 shows as ">999" plus
					// the unit text.
					if (d > 999.5) {
						return String.Format(">999{0}", StandardToUiUnitConverter.GetDistanceUnitText(_lineDeviationUnit));
					} else {
						return String.Format("{0:0}{1}", d, StandardToUiUnitConverter.GetDistanceUnitText(_lineDeviationUnit));
					}
				} else {
					return "";
				}
			}
		}

		public string RightLineDeviationText {
			get {
				// Mirrors LeftLineDeviationText: the deviation is negated before conversion so the
				// shown distance is positive.
				if (_lineDeviation < -_lineDeviationTextThreshold) {
					double d = StandardToUiUnitConverter.GetDistance(-_lineDeviation, _lineDeviationUnit);
					if (d > 999.5) {
						return String.Format(">999{0}", StandardToUiUnitConverter.GetDistanceUnitText(_lineDeviationUnit));
					} else {
						return String.Format("{0:0}{1}", d, StandardToUiUnitConverter.GetDistanceUnitText(_lineDeviationUnit));
					}
				} else {
					return "";
				}
			}
		}

		/// <summary>
		/// Uses the same threshold test as the matching text; Hidden keeps the element's layout
		/// space while it is not shown.
		/// </summary>
		public Visibility LeftLineDeviationVisibility {
			get {
				if (_lineDeviation > _lineDeviationTextThreshold) {
					return Visibility.Visible;
				} else {
					return Visibility.Hidden;
				}
			}
		}

		public Visibility RightLineDeviationVisibility {
			get {
				if (_lineDeviation < -_lineDeviationTextThreshold) {
					return Visibility.Visible;
				} else {
					return Visibility.Hidden;
				}
			}
		}

		double _minWidth = 200.0;

		public double MinWidth {
			get {
				return _minWidth;
			}
		}

		void CalculateMinWidth() {
			_minWidth = 400.0;
			NotifyOfPropertyChange(() => MinWidth);
		}

		double _upperFontSize = 16.0;

		public double UpperFontSize {
			get {
				return _upperFontSize;
			}

			// Setters raise change by string name, so the string must match the property name if
			// it is renamed.
			set {
				_upperFontSize = value;
				NotifyOfPropertyChange("UpperFontSize");
			}
		}

		double _innerFontSize = 16.0;

		public double InnerFontSize {
			get {
				return _innerFontSize;
			}

			set {
				_innerFontSize = value;
				NotifyOfPropertyChange("InnerFontSize");
			}
		}

		double _outerFontSize = 16.0;

		public double OuterFontSize {
			get {
				return _outerFontSize;
			}

			set {
				_outerFontSize = value;
				NotifyOfPropertyChange("OuterFontSize");
			}
		}

		double _outerTextWidth = 60.0;

		public double OuterTextWidth {
			get {
				return _outerTextWidth;
			}

			set {
				_outerTextWidth = value;
				NotifyOfPropertyChange("OuterTextWidth");
			}
		}

		double _innerArrowSize = 16.0;

		public double InnerArrowSize {
			get {
				return _innerArrowSize;
			}

			set {
				_innerArrowSize = value;
				NotifyOfPropertyChange("InnerArrowSize");
			}
		}

		double _lineDeviationFontSize = 16;

		public double LineDeviationFontSize {
			get {
				return _lineDeviationFontSize;
			}

			set {
				_lineDeviationFontSize = value;
				NotifyOfPropertyChange("LineDeviationFontSize");
			}
		}

		/// <summary>
		/// Read live from IsEmptyFlightPlan and raised by name in HandleDataEvent.
		/// </summary>
		public bool IsEmptyProject {
			get {
				return _flightViewEventGroup.IsEmptyFlightPlan.Data;
			}
		}

		/// <summary>
		/// Called from the view to pass a long press on to OnLongPress subscribers.
		/// </summary>
		public void OnLongPressed() {
			OnLongPress?.Invoke();
		}
	}
}
