/*
 * Turns the flight view's line-navigation data events into display strings and flags for the line
 * status panel. The constructor subscribes one dispatcher to twelve events, each tagged with an
 * EventId value, and HandleDataEvent maps each ID to the properties that read that event and
 * raises change notifications for them. Every property pulls its value from the event group when
 * read, so the only state kept here is the distance unit and its format string. Those two are
 * refreshed together on the distance unit event and must be set before any distance text is read.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;

using Caliburn.Micro;

using System;
using System.Windows.Threading;
using iXFlight.Utils;

namespace iXFlight.UiFlightView
{
    class LineStatusViewModel : PropertyChangedBase, IDataEventHandler
    {
        /// <summary>
        /// Source of every value shown; the properties read its events' current Data on each get
        /// rather than caching it.
        /// </summary>
        FlightViewEventGroup _flightViewEventGroup;
        P1Infrastructure.DataEvents.DataEventDispatcher? _dataEventDispatcher;
        DistanceUnit _distanceUnit;
        /// <summary>
        /// Composite format in which {0} is the converted distance and {1} the unit text; it starts
        /// as whole numbers and is replaced on each unit change.
        /// </summary>
        string _distanceFormat = "{0:0}{1}";

        /// <summary>
        /// Each value is passed to Subscribe as a client ID and comes back as clientId in
        /// HandleDataEvent, so values must stay distinct but their order does not matter.
        /// </summary>
        private enum EventId
        {
            kIsProjectLoadedEvent,
            kTimeToLineEndEvent,
            kDistanceToLineEndEvent,
            kTimeToLineStartEvent,
            kDistanceToLineStartEvent,
            kHeadingToLineStartEvent,
            kTimeToNextImageEvent,
            kCurrentLineNoEvent,
            kCurrentImageNoEvent,
            kIsInSequenceEvent,
            kFontSizeEvent,
            kDistanceUnitEvent
        }

        public LineStatusViewModel(FlightViewEventGroup flightViewEventGroup)
        {
            _flightViewEventGroup = flightViewEventGroup;

            // Captures the constructing thread's WPF dispatcher and uses Send, the highest
            // dispatcher priority, for routing subscribed events to HandleDataEvent.
            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, DispatcherPriority.Send);

            _flightViewEventGroup.IsProjectLoaded.Subscribe(_dataEventDispatcher, (int)EventId.kIsProjectLoadedEvent);
            _flightViewEventGroup.TimeToLineEndDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kTimeToLineEndEvent);
            _flightViewEventGroup.DistanceToLineEndDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kDistanceToLineEndEvent);
            _flightViewEventGroup.TimeToLineStartDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kTimeToLineStartEvent);
            _flightViewEventGroup.DistanceToLineStartDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kDistanceToLineStartEvent);
            _flightViewEventGroup.HeadingToLineStartDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kHeadingToLineStartEvent);
            _flightViewEventGroup.TimeToNextImageDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kTimeToNextImageEvent);
            _flightViewEventGroup.CurrentLineNoDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kCurrentLineNoEvent);
            _flightViewEventGroup.CurrentImageNoDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kCurrentImageNoEvent);
            _flightViewEventGroup.IsInCaptureSequence.Subscribe(_dataEventDispatcher, (int)EventId.kIsInSequenceEvent);
            _flightViewEventGroup.FlightViewFontSize.Subscribe(_dataEventDispatcher, (int)EventId.kFontSizeEvent);
            _flightViewEventGroup.DistanceDisplayUnitDataEvent.Subscribe(_dataEventDispatcher, (int)EventId.kDistanceUnitEvent);

            _distanceUnit = _flightViewEventGroup.DistanceDisplayUnitDataEvent.Data;
            // Force the initial distance unit setup
            HandleDataEvent((int)EventId.kDistanceUnitEvent, null);
        }

        /// <summary>
        /// Only clientId selects the work: each case raises notifications for the properties that
        /// depend on the event, and the view then re-reads them from the event group.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                case (int)EventId.kTimeToLineEndEvent:
                    NotifyOfPropertyChange(() => TimeToLineEndText);
                    break;

                case (int)EventId.kDistanceToLineEndEvent:
                    NotifyOfPropertyChange(() => DistanceToLineEndText);
                    break;

                case (int)EventId.kTimeToLineStartEvent:
                    NotifyOfPropertyChange(() => TimeToLineStartText);
                    break;

                case (int)EventId.kDistanceToLineStartEvent:
                    NotifyOfPropertyChange(() => DistanceToLineStartText);
                    break;

                case (int)EventId.kHeadingToLineStartEvent:
                    NotifyOfPropertyChange(() => HeadingToLineStartText);
                    break;

                // Both the image text and the line text embed the time to the next image, so both
                // must be refreshed.
                case (int)EventId.kTimeToNextImageEvent:
                    NotifyOfPropertyChange(() => CurrentImageNoText);
                    NotifyOfPropertyChange(() => CurrentLineNoText);
                   break;

                case (int)EventId.kCurrentLineNoEvent:
                    NotifyOfPropertyChange(() => CurrentLineNoText);
                    break;

                case (int)EventId.kCurrentImageNoEvent:
                    NotifyOfPropertyChange(() => CurrentImageNoText);
                    break;

                // Both active flags combine the project-loaded state with the capture sequence
                // state, so they are refreshed on either event.
                case (int)EventId.kIsProjectLoadedEvent:
                    NotifyOfPropertyChange(() => StartLineActive);
                    NotifyOfPropertyChange(() => EndLineActive);
                    break;

                // Entering or leaving the capture sequence flips which of the start and end
                // indicators is active.
                case (int)EventId.kIsInSequenceEvent:
                {
                    NotifyOfPropertyChange(() => ToStartBorder);
                    NotifyOfPropertyChange(() => ToEndBorder);

                    NotifyOfPropertyChange(() => EndLineActive);
                    NotifyOfPropertyChange(() => StartLineActive);
                }
                break;

                case (int)EventId.kFontSizeEvent:
                {
                    NotifyOfPropertyChange(() => FontSize);
                }
                break;

                case (int)EventId.kDistanceUnitEvent:
                    {
                        _distanceUnit = _flightViewEventGroup.DistanceDisplayUnitDataEvent.Data;

                        // Meter and Foot show whole numbers, so 1234.6 gives "1235" before the
                        // unit text; Km and NauticalMile show two places, so 1.2345 gives "1.23".
                        // A unit not listed here keeps the previous format.
                        switch (_distanceUnit)
                        {
                            case DistanceUnit.Meter:
                            case DistanceUnit.Foot:
                                _distanceFormat = "{0:0}{1}";
                                break;

                            case DistanceUnit.Km:
                            case DistanceUnit.NauticalMile:
                                _distanceFormat = "{0:0.00}{1}";
                                break;
                        }

                        // Both the converted value and the format depend on the unit, so both
                        // distance texts are re-raised.
                        NotifyOfPropertyChange(() => DistanceToLineStartText);
                        NotifyOfPropertyChange(() => DistanceToLineEndText);
                    }
                    break;

                // All twelve subscribed IDs have a case above, so this is reached only by an ID
                // with no case.
                default:
                    P1Infrastructure.Logging.Logger.LogWarning("Unhandled event in LineStatusViewModel");
                    break;
            }
        }

        /// <summary>
        /// The "0.00" custom format rounds to two places in the current culture, for example
        /// 3.14159 gives "3.14".
        /// </summary>
        private string FormatDouble2(double number)
        {
            return (string.Format("{0:0.00}", number));
        }

        private string FormatDouble1(double number)
        {
            return (string.Format("{0:0.0}", number));
        }

        /// <summary>
        /// Whole minutes come from integer division and the remainder is rounded to seconds, for
        /// example 125.7 gives 2 and Round(5.7) = 6, shown as "2m06s". A negative value stands for
        /// an unknown time and is shown as "?".
        /// </summary>
        private string FormatSeconds(double seconds)
        {
            if (seconds < 0.0)
            {
                return "?";
            }
            else
            {
                int minutes = ((int)seconds) / 60;
                int sec = (int)Math.Round(seconds - (minutes * 60));
                return (string.Format("{0}m{1:D2}s", minutes, sec));
            }
        }

        /// <summary>
        /// The seconds are truncated, not rounded, so 7.9 gives "07s"; 99.0 still gives "99s" and
        /// anything above it is capped as "+99s".
        /// </summary>
        private string FormatSecondsOnly(double seconds)
        {
            if (seconds < 0.0)
            {
                return "?";
            }
            else if (seconds > 99.0)
            {
                return "+99s";
            }
            else
            {
                return ($"{(int)seconds:D2}s");
            }
        }

        private string FormatDouble0(double number)
        {
            double rounded = Math.Round(number);
            return (string.Format("{0:0}", number));
        }

        /// <summary>
        /// The heading is rounded, then wrapped into 0 to 359 by adding 360 before the modulo:
        /// -10.4 becomes -10 and then 350°, and 370 becomes 10°. A rounded value below -360 stays
        /// negative.
        /// </summary>
        private string FormatDoubleDegrees0(double number)
        {
            int rounded = (int)Math.Round(number);
            return (string.Format("{0:0}°", (rounded + 360) % 360));
        }

        public string CurrentLineNoText
        {
            get
            {
                var lineNo = _flightViewEventGroup.CurrentLineNoDataEvent.Data;

                // Only a positive line ID gets the full line, image and countdown text. Any other
                // ID shows just "L:0".
                if (lineNo.Id > 0)
                {
                    // The result looks like "L:<line> I:<image> 07s". The line value is written
                    // through its own string conversion, and the countdown uses the short
                    // seconds-only form.
                    return (string.Format("L:{0}", lineNo) 
                        + string.Format(" I:{0} {1}",
                            _flightViewEventGroup.CurrentImageNoDataEvent.Data, 
                            FormatSecondsOnly(_flightViewEventGroup.TimeToNextImageDataEvent.Data)));
                }
                else
                {
                    // Shouldn't be line ID 0
                    return ("L:0");
                }
            }
        }

        /// <summary>
        /// Gives the image number with the full minutes-and-seconds countdown, for example "I:12
        /// 2m06s".
        /// </summary>
        public string CurrentImageNoText { get { return (string.Format("I:{0} {1}", 
            _flightViewEventGroup.CurrentImageNoDataEvent.Data,
            FormatSeconds(_flightViewEventGroup.TimeToNextImageDataEvent.Data))); } }

        public string TimeToLineEndText
        {
            get {
                return (FormatSeconds(_flightViewEventGroup.TimeToLineEndDataEvent.Data));
            }
        }

        /// <summary>
        /// The stored distance is converted to the chosen unit by StandardToUiUnitConverter, then
        /// written with the unit's format string and unit text.
        /// </summary>
        public string DistanceToLineEndText { get { return (string.Format(_distanceFormat,
            StandardToUiUnitConverter.GetDistance(_flightViewEventGroup.DistanceToLineEndDataEvent.Data, _distanceUnit),
            StandardToUiUnitConverter.GetDistanceUnitText(_distanceUnit))); } }

        public string TimeToLineStartText 
        {
            get {
                return (FormatSeconds(_flightViewEventGroup.TimeToLineStartDataEvent.Data));
            }
        }

        public string DistanceToLineStartText { get { return (string.Format(_distanceFormat,
            StandardToUiUnitConverter.GetDistance(_flightViewEventGroup.DistanceToLineStartDataEvent.Data, _distanceUnit),
            StandardToUiUnitConverter.GetDistanceUnitText(_distanceUnit))); } }
        
        /// <summary>
        /// Shows the heading to the line start as whole degrees in the 0 to 359 range.
        /// </summary>
        public string HeadingToLineStartText { get { return (FormatDoubleDegrees0(_flightViewEventGroup.HeadingToLineStartDataEvent.Data)); } }

        public int FontSize { get {
                return (_flightViewEventGroup.FlightViewFontSize.Data);
            } 
        }

        /// <summary>
        /// Being in the capture sequence is what this view model treats as being on the line.
        /// </summary>
        private bool IsOnLine()
        {
            return _flightViewEventGroup.IsInCaptureSequence.Data;
        }

        /// <summary>
        /// Returns 2.0 in both states. Its notification is raised on capture sequence changes.
        /// </summary>
        public double ToStartBorder
        {
            get {
                bool onLine = IsOnLine();
                bool projectLoaded = _flightViewEventGroup.IsProjectLoaded.Data;
                if (!onLine)
                {
                    // We're on the way to the start of a line
                    return 2.0;
                }
                else
                {
                    return 2.0;
                }
            }
        }

        public double ToEndBorder
        {
            get
            {
                bool onLine = IsOnLine();
                bool projectLoaded = _flightViewEventGroup.IsProjectLoaded.Data;
                if (!onLine)
                {
                    // We're on the way to the start of a line
                    return 2.0;
                }
                else
                {
                    return 2.0;
                }
            }
        }

        /// <summary>
        /// True only when a project is loaded and capture is not running. EndLineActive is the
        /// reverse for the capture state, so at most one is true, and both are false when no
        /// project is loaded.
        /// </summary>
        public bool StartLineActive
        {
            get
            {
                bool onLine = IsOnLine();
                bool projectLoaded = _flightViewEventGroup.IsProjectLoaded.Data;

                return !onLine && projectLoaded;
            }
        }

        public bool EndLineActive
        {
            get {
                bool onLine = IsOnLine();
                bool projectLoaded = _flightViewEventGroup.IsProjectLoaded.Data;

                return onLine && projectLoaded;
            }
        }
    }
}
