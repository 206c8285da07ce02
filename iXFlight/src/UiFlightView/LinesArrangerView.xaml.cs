/*
 * Lets the user rearrange the plan's flight lines in a wrapped grid before committing the new
 * order. NumberList holds one item per line. Arrow buttons move the selected item by one cell or
 * one row, with the row length measured from the rendered layout, and other buttons sort, reverse,
 * undo or make an item the plan's current line. Each edit is bracketed by an undo snapshot before
 * and after, and an edit that leaves the order unchanged drops its snapshot. Plan changes arrive
 * through NewFlightPlan and a DataEventDispatcher; Apply writes the grid order to the plan and
 * Cancel reloads it.
 */
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using Caliburn.Micro;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using P1Infrastructure.DataEvents;
using System.Windows.Threading;
using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using P1Infrastructure.Logging;
using iXFlight.FlightManagement.Plan;

namespace iXFlight.UiFlightView
{
    /// <summary>
    /// Interaction logic for LinesArrangerView.xaml
    /// </summary>
    public partial class LinesArrangerView : UserControl
    {
        public LinesArrangerView()
        {
            InitializeComponent();
        }
    }

    class LinesArrangerViewModel : Screen, IDataEventHandler
    {
        FlightControlEventGroup _flightControlEventGroup;
        FlightViewEventGroup _flightViewEventGroup;

        public ObservableCollection<LinesArrangerItem> NumberList { get; set; } = new ObservableCollection<LinesArrangerItem>();

        public int NumColumns => GetNumColumns();
        double _scaling = 1.0;
        public double Scaling
        {
            get { return _scaling; }
            set
            {
                // Clamps to 1.0–1.6: a font size of 20 gives 1.25, 12 gives 0.75 which becomes 1,
                // and 32 gives 2 which becomes 1.6.
                var v1 = Math.Max(value, 1);
                _scaling = Math.Min(v1, 1.6);
                NotifyOfPropertyChange(nameof(Scaling));
            }
        }
        DataEventDispatcher _dataEventDispatcher;
        /// <summary>
        /// Client ids passed with each subscription so HandleDataEvent can tell the four sources
        /// apart.
        /// </summary>
        enum EventId
        {
            kLineOrder,
            kCurrentFlightLine,
            kAutoProgress,
            kFontSize
        }

        public LinesArrangerViewModel(FlightControlEventGroup flightControlEventGroup, FlightViewEventGroup flightViewEventGroup)
        {
            _flightControlEventGroup = flightControlEventGroup;
            _flightViewEventGroup = flightViewEventGroup;

            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            flightControlEventGroup.FlightLineOrderChanged.Subscribe(_dataEventDispatcher, (int)EventId.kLineOrder);
            flightControlEventGroup.CurrentFlightLine.Subscribe(_dataEventDispatcher, (int)EventId.kCurrentFlightLine);
            flightControlEventGroup.AutoProgressFlightLine.Subscribe(_dataEventDispatcher, (int)EventId.kAutoProgress);

            flightControlEventGroup.NewFlightPlan += UpdateFlightPlan;

            flightViewEventGroup.FlightViewFontSize.Subscribe(_dataEventDispatcher, (int)EventId.kFontSize);
            // Initial scaling from the current font size, with 16 mapping to 1.0; later changes
            // come through kFontSize.
            Scaling = flightViewEventGroup.FlightViewFontSize.Data / 16.0;
        }

        public void OnButtonUp()
        {
            var selected = FindSelected();
            if (selected != null)
            {
                // Snapshot of the order before the move; PushUndoFinish discards it again if the
                // move changes nothing.
                PushUndoStart();

                var index = NumberList.IndexOf(selected);
                // One row up means NumColumns places back; with 4 columns index 6 goes to 2, while
                // index 2 gives -2 and is clamped to the first position.
                var newIndex = Math.Max(0, index - NumColumns);
                NumberList.Move(index, newIndex);

                UpdateOrderChanged();

                PushUndoFinish();
            }
        }

        public void OnButtonDown()
        {
            var selected = FindSelected();
            if (selected != null)
            {
                PushUndoStart();

                var index = NumberList.IndexOf(selected);
                // One row down, clamped to the last item; with 4 columns and 10 items index 7
                // gives 11, which becomes 9.
                var newIndex = Math.Min(index + NumColumns, NumberList.Count - 1);
                NumberList.Move(index, newIndex);

                UpdateOrderChanged();

                PushUndoFinish();
            }
        }

        public void OnButtonLeft()
        {
            var selected = FindSelected();
            if (selected != null)
            {
                PushUndoStart();

                var index = NumberList.IndexOf(selected);
                // At the first item this stays 0, the move does nothing and its undo entry is
                // dropped.
                var newIndex = Math.Max(0, index - 1);
                NumberList.Move(index, newIndex);

                UpdateOrderChanged();

                PushUndoFinish();
            }
        }

        public void OnButtonRight()
        {
            var selected = FindSelected();
            if (selected != null)
            {
                PushUndoStart();

                var index = NumberList.IndexOf(selected);
                var newIndex = Math.Min(index + 1, NumberList.Count - 1);
                NumberList.Move(index, newIndex);

                UpdateOrderChanged();

                PushUndoFinish();
            }
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kLineOrder:
                    UpdateNumbersFromPlan();
                    break;

                case EventId.kCurrentFlightLine:
                    // The event's value is not used; only the IsCurrent flags and the CurrentItem
                    // text are refreshed from the plan's lines.
                    _ = _flightControlEventGroup.CurrentFlightLine.Data;
                    UpdateCurrentNumber();
                    NotifyOfPropertyChange(nameof(CurrentItem));
                    break;

                case EventId.kAutoProgress:
                    // Both properties derive from the same flag, so each change must notify both.
                    NotifyOfPropertyChange(nameof(AutoProgressOn));
                    NotifyOfPropertyChange(nameof(AutoProgressOff));
                    break;

                case EventId.kFontSize:
                    Scaling = _flightViewEventGroup.FlightViewFontSize.Data / 16.0;
                    break;

            };
        }

        public bool AutoProgressOn
        {
            get
            {
                return _flightControlEventGroup.AutoProgressFlightLine.Data;
            }
            set
            {
                _flightControlEventGroup.AutoProgressFlightLine.Data = value;
            }
        }
        /// <summary>
        /// Inverse view of the same flag: setting AutoProgressOff to true writes false to
        /// AutoProgressFlightLine.
        /// </summary>
        public bool AutoProgressOff
        {
            get
            {
                return !_flightControlEventGroup.AutoProgressFlightLine.Data;
            }
            set
            {
                _flightControlEventGroup.AutoProgressFlightLine.Data = !value;
            }
        }

        public void OnButton123()
        {
            PushUndoStart();
            // With dir 1 the sort gives ascending line numbers.
            Sort(1);
            UpdateOrderChanged();
            PushUndoFinish();
        }

        #region Undo

        Undo<UndoInstance> _undo = new Undo<UndoInstance>(100);

        public void OnButtonUndo()
        {
            if (!_undo.IsEmpty())
            {
                UndoInstance undo = _undo.Pop();
                // Snapshots hold only IDs, so items are rebuilt from the plan and start
                // unselected; the saved selection is reapplied next.
                UpdateNumbersFromList(undo._numbers);
                SelectNumber(undo._selected);
                NotifyOfPropertyChange(nameof(HasUndo));
                NotifyOfPropertyChange(nameof(HasSelection));
            }
        }

        public bool HasUndo => _undo.Count > 0;

        #endregion

        public void OnButtonSwap()
        {
            PushUndoStart();
            // Reverses the order: each pass moves the current first item just before the already
            // reversed tail; A,B,C becomes B,C,A, then C,B,A, and the last pass leaves it.
            for (var i = 1; i <= NumberList.Count; i++)
            {
                NumberList.Move(0, NumberList.Count - i);
            }
            UpdateOrderChanged();
            PushUndoFinish();
        }

        public void OnButtonSetCurrent()
        {
            if (_flightPlan == null)
            {
                return;
            }

            // Expects a selected item, as First throws when there is none; the index is looked up
            // in the plan's own order, since the grid may hold moves not yet applied.
            var selectedFlightLine = GetSelectedItem();
            var index = _flightPlan.FlightLines.FindIndex(currentFlightLine => (currentFlightLine.ID == selectedFlightLine.ID));
            _flightPlan.SelectFlightLineByIndex(index);

            NotifyOfPropertyChange(nameof(CurrentItem));
        }

        public string CurrentItem
        {
            get
            {
                // The current line is the one the plan marks selected, which is separate from the
                // grid selection.
                LinesArrangerItem item = NumberList.FirstOrDefault(item => item.IsCurrent);
                if ((_flightPlan == null) || (item == null))
                {
                    return "";
                }
                return $"{item.Number}";
            }
        }

        #region Configuration flight lines

        public void Apply()
        {
            if (_flightPlan == null)
            {
                return;
            }

            // The plan is reordered by line ID in the grid's present order, and the undo history
            // is then cleared.
            var uniqueIdOrder = NumberList.Select(item => item.ID).ToList();

            _flightPlan.UpdateLinesOrder(uniqueIdOrder);
            ClearUndo();
        }

        public void Cancel()
        {
            // Discards local moves by rebuilding the grid from the plan's order.
            UpdateNumbersFromPlan();
            ClearUndo();
        }

        public bool HasChanges
        {
            get
            {
                if (_flightPlan == null)
                {
                    return false;
                }
                // True when the grid's ID order differs from the plan's, for example after any
                // move not yet applied.
                return !(NumberList.Select(item => item.ID).SequenceEqual(_flightPlan.FlightLines.Select(item => item.ID)));
            }
        }

        public void UpdateSelection()
        {
            NotifyOfPropertyChange(nameof(HasSelection));
        }

        public bool HasSelection => (FindSelected() != null);

        #endregion

        #region Flight plan update

        private void UpdateNumbersFromPlan()
        {
            if (_flightPlan == null)
            {
                return;
            }

            // Invoke runs the rebuild synchronously on the UI thread, so NumberList is complete
            // when this method returns.
            Application.Current.Dispatcher?.Invoke(() =>
            {
                NumberList.Clear();
                foreach (var line in _flightPlan.FlightLines)
                {
                    NumberList.Add(new LinesArrangerItem(line));
                }
                UpdateOrderChanged();
                UpdateCurrentNumber();
                UpdateSelection();
            });
        }

        private void UpdateNumbersFromList(List<FlightLineId> list)
        {
            if (_flightPlan == null)
            {
                return;
            }

            Application.Current.Dispatcher?.Invoke(() =>
            {
                NumberList.Clear();
                foreach (var id in list)
                {
                    // Snapshot IDs are resolved against the current plan; an ID with no matching
                    // line is logged and left out.
                    var line = _flightPlan.FlightLines.FirstOrDefault(line => (line.ID == id));
                    if (line != null)
                    {
                        NumberList.Add(new LinesArrangerItem(line));
                    }
                    else
                    {
                        Logger.LogError($"LinesArranger: couldn't add all flight lines to list. UniqueID: {id}");
                    }
                }
                UpdateOrderChanged();
                UpdateCurrentNumber();
                UpdateSelection();
            });
        }

        private void UpdateCurrentNumber()
        {
            // IsCurrent is computed from the flight line, so each item must be told to raise it
            // again.
            NumberList.ToList().ForEach(i => i.NotifyIsCurrent());
        }

        #endregion

        #region Number item selection

        private int FindSelectedIndex()
        {
            return NumberList.ToList().FindIndex(i => i.IsSelected);
        }

        private LinesArrangerItem GetSelectedItem()
        {
            return NumberList.First(item => item.IsSelected);
        }

        private FlightLineId GetSelectedItemID()
        {
            var item = NumberList.FirstOrDefault(item => item.IsSelected);
            
            return item == null ? FlightLineId.Unknown : item.ID;
        }

        private void SelectNumber(FlightLineId number)
        {
            // An ID not above zero leaves the selection as it is; otherwise only items with that
            // ID are marked and all others cleared.
            if (number.Id > 0)
            {
                NumberList.ToList().ForEach(i => i.IsSelected = (i.ID == number));
            }
        }
        
        /// <summary>
        /// Also gives the grid column and row of the selection: with 4 columns index 6 is x 2, y 1;
        /// with no selection both are 0 and null is returned.
        /// </summary>
        private LinesArrangerItem FindSelected(out int x, out int y)
        {
            LinesArrangerItem selected;
            int s = FindSelectedIndex();

            if (s >= 0)
            {
                x = s % NumColumns;
                y = s / NumColumns;
                selected = NumberList[s];
            }
            else
            {
                x = y = 0;
                selected = null;
            }
            return selected;
        }

        private LinesArrangerItem FindSelected()
        {
            return FindSelected(out _, out _);
        }

        #endregion

        private void Sort(int dir)
        {
            // Bubble sort made of adjacent Moves; with dir 1 a pair is swapped when the left item
            // compares greater, which yields ascending order.
            for (var i = 0; i < NumberList.Count - 1; i++)
            {
                for (var j = 0; j < NumberList.Count - 1 - i; j++)
                {
                    if (NumberList[j].CompareTo(NumberList[j + 1]) == dir)
                    {
                        NumberList.Move(j, j + 1);
                    }
                }
            }
        }

        #region UpdateOrderChanged

        void UpdateOrderChanged()
        {
            // Without an attached LinesArrangerView only HasChanges is refreshed.
            var view = GetView() as LinesArrangerView;

            if (view != null)
            {
                // Bring selected item into view
                var itemsControl = view.FindName("ItemsControl") as ItemsControl;
                int s = FindSelectedIndex();
                if (s >= 0)
                {
                    // Scrolls the selected item's container into view after a move or rebuild.
                    ContentPresenter o = itemsControl.ItemContainerGenerator.ContainerFromIndex(s) as ContentPresenter;
                    o.BringIntoView();
                }
            }
            NotifyOfPropertyChange(nameof(HasChanges));

        }
        #endregion

        FlightPlan _flightPlan = null;

        private void UpdateFlightPlan(FlightPlan flightPlan)
        {
            _flightPlan = flightPlan;
            UpdateNumbersFromPlan();
            ClearUndo();
        }

        int GetNumColumns()
        {
            int n = 1;

            // Counts items until one sits below the first; with 5 per row, item 5 has a positive Y
            // offset and 5 is returned, a single row returns the item count, and no view or no
            // items returns 1.
            if (GetView() is not LinesArrangerView view)
            {
                return 1;
            }

            var itemsControl = view.FindName("ItemsControl") as ItemsControl;

            ContentPresenter o0 = itemsControl.ItemContainerGenerator.ContainerFromIndex(0) as ContentPresenter;

            for (var i = 1; i < itemsControl.Items.Count; i++)
            {
                ContentPresenter o = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
                GeneralTransform gt = o.TransformToVisual(o0);
                var p = new Point(0.0, 0.0);
                var gp = gt.Transform(p);
                if (gp.Y > 0)
                {
                    return n;
                }
                n++;
            }
            return n;
        }

        private List<FlightLineId> GetNumberList()
        {
            return NumberList.Select<LinesArrangerItem, FlightLineId>(i => i.ID).ToList();
        }

        void PushUndoStart()
        {
            _undo.Push(new UndoInstance { _numbers = GetNumberList(), _selected = GetSelectedItemID() });
        }

        void PushUndoFinish()
        {
            // Runs right after the edit while the start snapshot is on top; if the order matches
            // it, that snapshot is popped so a no-op edit leaves no undo step.
            _undo.PushCompare(new UndoInstance { _numbers = GetNumberList(), _selected = GetSelectedItemID() });
            NotifyOfPropertyChange(nameof(HasUndo));
        }

        void ClearUndo()
        {
            _undo.Clear();
            NotifyOfPropertyChange(nameof(HasUndo));
        }
    }

    /// <summary>
    /// One grid cell: Number and ID both come from the line's ID, and IsSelected is grid-local
    /// state, apart from the line's own IsSelected, which IsCurrent exposes.
    /// </summary>
    class LinesArrangerItem : PropertyChangedBase, IComparable<LinesArrangerItem>
    {
        private FlightLine _flightLine;

        public FlightLineId ID => _flightLine.ID;
        public FlightLineId Number => _flightLine.ID;

        public bool ButtonVisibility => HasNumber;

        bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set { _isSelected = value; NotifyOfPropertyChange(nameof(IsSelected)); }
        }

        public bool IsCurrent => _flightLine.IsSelected;
        public void NotifyIsCurrent()
        {
            NotifyOfPropertyChange(nameof(IsCurrent));
        }

        /// <summary>
        /// Lines whose Id is not above zero get no button, through ButtonVisibility.
        /// </summary>
        bool HasNumber => Number.Id > 0;

        public LinesArrangerItem(FlightLine line) { _flightLine = line; }

        /// <summary>
        /// Orders items by line number; Sort relies on the 1 returned for a greater number.
        /// </summary>
        public int CompareTo(LinesArrangerItem other)
        {
            if (Number == other.Number)
            {
                return 0;
            }
            return (Number > other.Number) ? 1 : -1;
        }
    }

    class UndoInstance
    {
        public List<FlightLineId> _numbers;
        public FlightLineId _selected;

        /// <summary>
        /// Only the ID order is compared, so a selection change alone counts as no change in
        /// PushCompare.
        /// </summary>
        public override bool Equals(object obj)
        {
            return _numbers.SequenceEqual((obj as UndoInstance)._numbers);
        }

        public override int GetHashCode()
        {
            return _numbers.GetHashCode();
        }
    }

    /// <summary>
    /// Bounded stack on a list whose end is the top; with the 100 passed above, the 101st push
    /// drops the oldest entry from the front.
    /// </summary>
    class Undo<T> : List<T> where T : class
    {
        private int _maxSize;

        public Undo(int maxSize)
        {
            _maxSize = maxSize;
        }

        public void Push(T element)
        {
            Add(element);
            while (Count > _maxSize)
            {
                RemoveAt(0);
            }
        }

        public void PushCompare(T element)
        {
            if (element.Equals(Peek()))
            {
                Pop();
            }
        }

        public T Pop()
        {
            // OnButtonUndo checks IsEmpty first, and PushCompare pops only after matching the top
            // element.
            T r = Peek();
            RemoveAt(Count - 1);
            return r;
        }

        private T Peek()
        {
            if (IsEmpty())
            {
                return default;
            }
            return this[Count - 1];
        }

        public bool IsEmpty()
        {
            return Count == 0;
        }
    }
}
