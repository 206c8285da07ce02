/*
 * Builds a per-line and overall capture summary for the active flight plan. A plan delivered by
 * NewFlightPlan rebuilds LineList with one StatusLine per flight line, each wrapping that line's
 * captures as StatusCapture items, and hooks the plan's capture-state event so the counts and the
 * affected item are re-announced. Totals are never stored: Planned, Captured, Missed and Deleted
 * are summed over the lines on every read. Data events reorder the lines to the plan's order, mark
 * the current line and rescale the font, while OnMagnify and OnMinify step a separate zoom factor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Caliburn.Micro;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Plan;
using P1Infrastructure.Logging;

namespace iXFlight.UiFlightView {
    class StatusViewModel : Screen, IDataEventHandler
    {
        private enum EventId
        {
            kLineOrder = 0,
            kCurrentFlightLine,
            kFontSize
        }

        private FlightControlEventGroup _flightControlEventGroup = null;
        private FlightViewEventGroup _flightViewEventGroup = null;
        private DataEventDispatcher _dataEventDispatcher = null;
        private FlightPlan _flightPlan = null;

        /// <summary>
        /// Refilled only in UpdateFlightPlan; everywhere else its entries are moved or flagged,
        /// never added or removed.
        /// </summary>
        public ObservableCollection<StatusLine> LineList { get; } = new ObservableCollection<StatusLine>();
        public int Lines => LineList.Count;
        public int Planned => LineList.Select(line => line.CaptureList.Count).Sum();
        /// <summary>
        /// Captures in Captured or CapturedPreviously, minus every capture marked bad; e.g. 10
        /// captures in those states with 2 marked bad gives 8.
        /// </summary>
        public int Captured => CountStates(CaptureState.Captured, CaptureState.CapturedPreviously) - Deleted;
        public int Missed => CountStates(CaptureState.Missed);
        public int Deleted => CountMarkedBad();

        private double _fontSizeScaling = 1.0;

        public double FontSizeScaling
        {
            get { return _fontSizeScaling; }
            set {
                // The cap of 2.25 matches a font size of 36 under the division by 16 used below;
                // any smaller value, including zero, is kept as given.
                _fontSizeScaling = Math.Min(value, 2.25);
                NotifyOfPropertyChange(nameof(FontSizeScaling));
            }
        }
        private int _scaling = 0;
        /// <summary>
        /// _scaling is held between -5 and 1, so Scaling runs from 1.3^-5, about 0.27, up to 1.3,
        /// and starts at 1.0.
        /// </summary>
        public double Scaling { get { return Math.Pow(1.3, _scaling); } }

        public StatusViewModel(FlightControlEventGroup flightControlEventGroup,
                               FlightViewEventGroup flightViewEventGroup) {
            // rememeber event groups
            _flightControlEventGroup = flightControlEventGroup;
            _flightViewEventGroup = flightViewEventGroup;

            // create dispatcher
             _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            // and subscribe to flight line order change events
             flightControlEventGroup.FlightLineOrderChanged.Subscribe(_dataEventDispatcher, (int)EventId.kLineOrder);
             // Subscribed directly rather than through _dataEventDispatcher, so UpdateFlightPlan
             // runs in whatever call raises NewFlightPlan.
             flightControlEventGroup.NewFlightPlan += UpdateFlightPlan;
             flightControlEventGroup.CurrentFlightLine.Subscribe(_dataEventDispatcher, (int)EventId.kCurrentFlightLine);

            // subscribe to font size change event
            flightViewEventGroup.FlightViewFontSize.Subscribe(_dataEventDispatcher, (int)EventId.kFontSize);
            // A font size of 16 maps to 1.0, e.g. 24 gives 1.5; the setter applies the cap.
            FontSizeScaling = flightViewEventGroup.FlightViewFontSize.Data / 16.0;
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId) {
                case EventId.kLineOrder:
                    UpdateLinePriority();
                    break;

                case EventId.kCurrentFlightLine:
                    // The current line is read from the event group, not from dataEvent.
                    var flightLine = _flightControlEventGroup.CurrentFlightLine.Data;
                    SetCurrentLine(flightLine.ID);
                    break;

                case EventId.kFontSize:
                    FontSizeScaling = _flightViewEventGroup.FlightViewFontSize.Data / 16.0;
                    break;
            }
        }

        public void OnMagnify() {
            // Each step multiplies Scaling by 1.3, stopping at one step above normal.
            _scaling = Math.Min(_scaling + 1, 1);
            NotifyOfPropertyChange(nameof(Scaling));
        }

        public void OnMinify() {
            // Each step divides Scaling by 1.3, stopping at five steps below normal.
            _scaling = Math.Max(_scaling - 1, -5);
            NotifyOfPropertyChange(nameof(Scaling));
        }

        private void UpdateFlightPlan(FlightPlan flightPlan) {
            // The old plan's handler is removed first, so the view never stays attached to two
            // plans at once.
            if (_flightPlan != null) {
                _flightPlan.OnCaptureStateChanged -= OnCaptureStateChange;
            }

            // For a large plan the method returns right after unhooking: LineList and _flightPlan
            // keep the previous plan, and no capture-state handler is attached.
            if (_flightControlEventGroup.IsLargeFlightPlan.Data) return;

            _flightPlan = flightPlan;
            LineList.Clear();
            // Each StatusLine copies its line's captures when constructed, so the list reflects
            // the plan as it is at this moment.
            foreach (var flightLine in flightPlan.FlightLines) { LineList.Add(new StatusLine(flightLine)); }
            var line = flightPlan.GetSelectedFlightLine();
            // With no selected line, no entry is marked current until the next current-line event.
            if (line != null) { SetCurrentLine(line.ID); }

            // Hooked only after the list is filled, so the handler always sees the new lines.
            flightPlan.OnCaptureStateChanged += OnCaptureStateChange;

            NotifyOfPropertyChange(nameof(Lines));
            NotifyOfPropertyChange(nameof(Planned));
            NotifyOfPropertyChange(nameof(Captured));
            NotifyOfPropertyChange(nameof(Missed));
            NotifyOfPropertyChange(nameof(Deleted));
        }

        /// <summary>
        /// Totals and every line's counts are re-announced because any line may own the capture;
        /// only the item wrapping this capture, compared with ==, re-announces its state and bad
        /// mark.
        /// </summary>
        private void OnCaptureStateChange(Capture capture) {
            NotifyOfPropertyChange(nameof(Captured));
            NotifyOfPropertyChange(nameof(Missed));
            NotifyOfPropertyChange(nameof(Deleted));
            LineList.ToList().ForEach(line => {
                line.NotifyOfPropertyChange(nameof(line.Captured));
                line.NotifyOfPropertyChange(nameof(line.Missed));
                line.NotifyOfPropertyChange(nameof(line.Deleted));
                line.CaptureList.ToList().ForEach(lpc => {
                    if (capture == lpc.Capture) {
                        lpc.NotifyOfPropertyChange(nameof(lpc.State));
                        lpc.NotifyOfPropertyChange(nameof(lpc.MarkedBad));
                    }
                });
            });
        }

        private void UpdateLinePriority() {
              try {
                // Moves the entry whose Id matches the plan's i-th line into position i, so
                // LineList ends up in plan order; e.g. plan B,A with list A,B moves B from 1 to 0.
                // Lines that are not found stay where they are, and an exception is logged and
                // leaves the order partly updated.
                for (var i = 0; i < LineList.Count(); ++i) {
                    var next = LineList.ToList().FindIndex(line => line.Id == _flightPlan.FlightLines[i].ID);
                    if (next >= 0) { LineList.Move(next, i); }
                }
            }
            catch (Exception) {
                Logger.LogError($"StatusViewModel: Fail updating lines order");
            }
        }

        private void SetCurrentLine(FlightLineId id) {
            // Every entry is set, true only where the Id matches, so the previous current line is
            // cleared in the same pass.
            LineList.ToList().ForEach(line => line.IsCurrent = line.Id == id);
        }

        /// <summary>
        /// Adds up each line's count of captures whose state is one of states.
        /// </summary>
        private int CountStates(params CaptureState[] states) {
            return LineList.ToList()
                           .Select(line => line.CountStates(states))
                           .Sum();
        }

        private int CountMarkedBad() {
            return LineList.ToList()
                           .Select(line => line.CountMarkedBad())
                           .Sum();
        }

        public void Test() {
            var random = new Random();

            var timer = new DispatcherTimer();
            timer.Tick += (sender, e) => {

                var lineNo = random.Next() % LineList.Count;
                var capNo = random.Next() % LineList[lineNo].CaptureList.Count;
                var capture = LineList[lineNo].CaptureList[capNo].Capture;
                var newState = random.Next() % Enum.GetNames(typeof(CaptureState)).Length;
            };
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer.Start();
        }
    }

    /// <summary>
    /// Holds the same counts as StatusViewModel, but for one flight line; IsCurrent is set by
    /// SetCurrentLine.
    /// </summary>
    class StatusLine : PropertyChangedBase {
        public FlightLine Line;
        public FlightLineId Id => Line.ID;
        public int Planned => CaptureList.Count;
        public int Captured => CountStates(CaptureState.Captured, CaptureState.CapturedPreviously) - Deleted;
        public int Missed => CountStates(CaptureState.Missed);
        public int Deleted => CountMarkedBad();
        public ObservableCollection<StatusCapture> CaptureList { get; }

        private bool _isCurrent = false;
        public bool IsCurrent {
            get { return _isCurrent; }
            set {
                _isCurrent = value;
                NotifyOfPropertyChange(nameof(IsCurrent));
            }
        }

        public StatusLine(FlightLine line)
        {
            Line = line;
            // The wrappers are created once here, so captures added to the line afterwards are not
            // listed.
            List<StatusCapture> captureList = new List<StatusCapture>();
            foreach (var capture in line.Captures) {
                captureList.Add(new StatusCapture(capture));
            }
            CaptureList = new ObservableCollection<StatusCapture>(captureList);
        }

        /// <summary>
        /// Counts captures whose current state matches any of states; called with no states it
        /// returns 0.
        /// </summary>
        public int CountStates(params CaptureState[] states) {
            return CaptureList.ToList()
                              .FindAll(cap => states.Contains(cap.State))
                              .Count();
        }

        public int CountMarkedBad() {
            return CaptureList.ToList()
                              .FindAll(cap => cap.MarkedBad)
                              .Count();
        }
    }

    /// <summary>
    /// Each property reads the live Capture on every get, so raising NotifyOfPropertyChange is
    /// enough to refresh the view.
    /// </summary>
    class StatusCapture : PropertyChangedBase {
        public Capture Capture { get; }
        public int Id => Capture.OriginalIndex;
        public CaptureState State => Capture.State;
        public bool MarkedBad => Capture.MarkedBad;

        public StatusCapture(Capture capture) {
            Capture = capture;
        }
    }
}
