/*
 * Supports Shift-click range selection over the replan view model's lines, driven by the replan
 * manager's line-click event. A plain click, or any click when no anchor exists, makes the clicked
 * line the anchor. A later Shift-click copies the anchor's fully-selected state to every line
 * between the two, inclusive, and then clears the anchor. Callers must pair the subscribe and
 * unsubscribe calls.
 */
using iXFlight.Replan;
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using System.Windows.Input;

namespace iXFlight.UiReplan
{
    class LinesDataViewModel : Screen, IDataViewModel
    {
        private readonly ReplanManager _replanManager;
        /// <summary>
        /// Anchor for range selection; null means the next click only sets a new anchor.
        /// </summary>
        private ReplanLine _lastSelected;

        public LinesDataViewModel(ReplanViewModel replanViewModel, ReplanManager replanManager)
        {
            ReplanViewModel = replanViewModel;
            _replanManager = replanManager;
        }

        public override Task TryCloseAsync(bool? dialogResult = null)
        {
            ReplanViewModel = null;
            return base.TryCloseAsync(dialogResult);
        }

        public void SubscribeToCaptureSelection()
        {
            // Each call adds another handler, so repeated calls would run LineSelected more than
            // once per click.
            _replanManager.LineClickedEvent += LineSelected;
        }

        public void UnsubscribeToCaptureSelection()
        {
            _replanManager.LineClickedEvent -= LineSelected;
        }

        // Selections changed by the user through the checkbox on a row reset the anchor of a range selection.
        public void SelectionChanged()
        {
            _lastSelected = null;
        }

        private void LineSelected(ReplanLine line)
        {
            // Select (or deselect) all intermediate lines if a Shift key is held down.
            if (_lastSelected != null)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    ShiftSelectCaptures(_lastSelected, line);
                    // Returning skips setting the anchor, because ShiftSelectCaptures has already
                    // cleared it and updated the counters.
                    return;
                }
            }
            _lastSelected = line;
            ReplanViewModel.UpdateSelectionCounters();
        }

        private void ShiftSelectCaptures(ReplanLine from, ReplanLine to)
        {
            // Find the range of lines to select
            int i1 = ReplanViewModel.Lines.IndexOf(from);
            int i2 = ReplanViewModel.Lines.IndexOf(to);
            // Order-independent range: an anchor at 7 and a click at 3 give 3..7; the clamp turns
            // an index of -1 into 0.
            int i1Orig = System.Math.Min(i1, i2);
            int i2Orig = System.Math.Max(i1, i2);
            i1Orig = Math.Max(0, i1Orig);
            

            void SelectCapsOnLine(int start, int end, bool selection)
            {
                for (int idx = start; idx <= end; idx++)
                {
                    ReplanViewModel.Lines[idx].SetSelectionForEntireLine(selection);
                }
            }

            // Select all captures within the range
            SelectCapsOnLine(i1Orig, i2Orig, from.SelectionStatus == SelectionStatus.kFullySelected ? true : false);

            // After a range is applied, the next click starts a new anchor rather than extending
            // the range.
            _lastSelected = null;
            ReplanViewModel.UpdateSelectionCounters();
        }

        public ReplanViewModel ReplanViewModel { get; private set; }


    }
}
