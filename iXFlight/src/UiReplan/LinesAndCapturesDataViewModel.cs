/*
 * Handles click selection of replan lines and captures, including Shift-click range selection, and
 * keeps two horizontal scroll viewers aligned. Clicks arrive through ReplanManager events once
 * SubscribeToCaptureSelection is called. TryCloseAsync unsubscribes and then drops the
 * ReplanViewModel reference. The last plain-clicked line or capture is kept as a range anchor;
 * clicking the other kind of item, or calling SelectionChanged, clears it. A range selection
 * copies the anchor's selection state onto every item between the anchor and the new click, clears
 * the anchor and refreshes the selection counters. The scroll viewers are taken from the view when
 * it loads.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using iXFlight.Resources.CustomControls;
using iXFlight.Replan;

namespace iXFlight.UiReplan
{
    internal class LinesAndCapturesDataViewModel: Screen, IDataViewModel
    {
        public LinesAndCapturesDataViewModel(ReplanViewModel replanViewModel, ReplanManager replanManager)
        {
            ReplanViewModel = replanViewModel;
            _replanManager = replanManager;
        }

        public void SubscribeToCaptureSelection()
        {            
            // C# events accept duplicate handlers, so each call here needs a matching
            // UnsubscribeToCaptureSelection.
            _replanManager.CaptureClickedEvent += CaptureSelected;
            _replanManager.LineClickedEvent += LineSelected;
        }

        public void UnsubscribeToCaptureSelection()
        {
            _replanManager.CaptureClickedEvent -= CaptureSelected;
            _replanManager.LineClickedEvent -= LineSelected;
        }

        public void SelectionChanged()
        {
            _lastSelectedCapturePoint = null;
            _lastSelectedLine = null;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // Only a LinesAndCapturesDataView supplies the scrollers; with any other view both
            // stay null, and OnScrollChange dereferences them.
            if (view is LinesAndCapturesDataView linesDataView)
            {
                _capturesScroller = linesDataView.CapturesScroller;
                _linesScroller = linesDataView.LinesScroller;
            }
        }

        public override Task TryCloseAsync(bool? dialogResult = null)
        {
            // Unsubscribing first stops click events from reaching the handlers once
            // ReplanViewModel has been set to null.
            UnsubscribeToCaptureSelection();
            ReplanViewModel = null;
            return base.TryCloseAsync(dialogResult);
        }

        // ------------------ Properties ------------------
        public ReplanViewModel ReplanViewModel { get; private set; }

        // ------------------ Public Methods ------------------
        public void OnScrollChange(object sender, ScrollChangedEventArgs e)
        {
            // ScrollChanged bubbles up from scrollable elements nested inside the viewers; those
            // events are marked handled and ignored, so only the viewers' own scrolling is synced.
            if (sender != e.Source)
            {
                e.Handled = true;
                return;
            }

            if (sender == _capturesScroller)
            {
                // From the captures viewer only horizontal movement is mirrored, so its vertical
                // scrolling stays independent of the lines viewer.
                if (e.HorizontalChange != 0)
                    _linesScroller.ScrollToHorizontalOffset(e.HorizontalOffset);
            }
            else if (sender == _linesScroller)
            {
                // From the lines viewer the offset is copied even when only the vertical position
                // changed.
                _capturesScroller.ScrollToHorizontalOffset(e.HorizontalOffset);
            }

            // sync scrolling
            if (_linesScroller.HorizontalOffset < _capturesScroller.HorizontalOffset)
            {
                // Both branches move the lines viewer to the captures offset, so the captures
                // viewer's offset always wins; for example, lines at 120 and captures at 100 puts
                // lines at 100.
                _linesScroller.ScrollToHorizontalOffset(_capturesScroller.HorizontalOffset);
            }
            else if (_linesScroller.HorizontalOffset > _capturesScroller.HorizontalOffset)
            {
                _linesScroller.ScrollToHorizontalOffset(_capturesScroller.HorizontalOffset);
            }
        }

        // ------------------ Private Methods ------------------
        void LineSelected(ReplanLine line)
        {
            _lastSelectedCapturePoint = null;

            // A Shift-click with an existing anchor selects a range and keeps the anchor out of
            // the update; otherwise the clicked line becomes the new anchor.
            if (_lastSelectedLine != null)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    ShiftSelectLines(_lastSelectedLine, line);
                    return;
                }
            }

            _lastSelectedLine = line;
            ReplanViewModel?.UpdateSelectionCounters();
        }

        private void ShiftSelectLines(ReplanLine from, ReplanLine to)
        {
            var llines = ReplanViewModel.Lines;
            var i = llines.IndexOf(from);
            var j = llines.IndexOf(to);
            var start = Math.Min(i, j);
            var end = Math.Max(i, j);

            start = Math.Max(0, start);

            // Every line in the range gets the anchor's state: a fully selected anchor selects all
            // of them, and any other status, including partial, deselects them.
            SelectCapsOnLine(start, end, (from.SelectionStatus == SelectionStatus.kFullySelected));

            void SelectCapsOnLine(int start, int end, bool selection)
            {
                for (var k = start; k <= end; k++)
                {
                    ReplanViewModel.Lines[k].SetSelectionForEntireLine(selection);
                }
            }

            // Clearing the anchor means the next Shift-click needs a fresh plain click first.
            _lastSelectedLine = null;

            ReplanViewModel.UpdateSelectionCounters();
        }

        void CaptureSelected(ReplanCapture capture)
        {
            _lastSelectedLine = null;

            if (_lastSelectedCapturePoint != null)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    ShiftSelectCaptures(_lastSelectedCapturePoint, capture);
                    return;
                }
            }

            // Like the line anchor, this one is replaced only by a plain click or the first click.
            _lastSelectedCapturePoint = capture as ReplanCapture;
            ReplanViewModel.UpdateSelectionCounters();
        }

        void ShiftSelectCaptures(ReplanCapture from, ReplanCapture to)
        {
            void OneLine(ReplanLine line, int start, int end, bool selection)
            {
                // The upper bound is clamped to this line's capture count, so a range of 2..7 on a
                // line with 5 captures changes only indices 2 to 4.
                for (var j = start; j <= System.Math.Min(end, line.Captures.Count - 1); j++)
                {
                    line.Captures[j].IsSelected = selection;
                }
            }

            // On one line, the captures between the two positions are set whatever the click order
            // was.
            if (from.LineId == to.LineId)
            {
                var line = ReplanViewModel.Lines.FirstOrDefault(l => (l.LineId == from.LineId));
                // The null-forgiving operator assumes Lines contains a line with the anchor's
                // LineId.
                var start = line!.Captures.IndexOf(from);
                var end = line.Captures.IndexOf(to);

                if (start <= end)
                {
                    // The anchor's current IsSelected, read at the moment of the Shift-click, is
                    // applied to the whole range.
                    OneLine(line, start, end, from.IsSelected);
                }
                else
                {
                    OneLine(line, end, start, from.IsSelected);
                }
            }
            else
            {
                var startLine = Math.Min(from.LineId, to.LineId);
                var endLine = Math.Max(from.LineId, to.LineId);
                var sLine = ReplanViewModel.Lines.FirstOrDefault(l => (l.LineId == from.LineId));
                var eLine = ReplanViewModel.Lines.FirstOrDefault(l => (l.LineId == to.LineId));
                var start = sLine!.Captures.IndexOf(from);
                var end = eLine!.Captures.IndexOf(to);

                var startIndx = Math.Min(start, end);
                var endIndx = Math.Max(start, end);

                foreach (var line in ReplanViewModel.Lines.Where(l => (l.LineId >= startLine) && (l.LineId <= endLine)))
                {
                    OneLine(line, startIndx, endIndx, from.IsSelected);
                }
            }

            _lastSelectedCapturePoint = null;

            ReplanViewModel.UpdateSelectionCounters();
        }

        // ------------------ private members ------------------
        private readonly ReplanManager _replanManager;
        private ReplanCapture _lastSelectedCapturePoint;
        private ReplanLine _lastSelectedLine;

        private TouchScrollViewer _capturesScroller;
        private TouchScrollViewer _linesScroller;
    }
}
