/*
 * Keeps a list of per-line view models in step with the flight plan and ties a list index to the
 * plan's current line. Each NewFlightPlan event stores the plan and rebuilds Lines on the UI
 * dispatcher, then re-announces SelectedLineIndex. That index is read from whichever line reports
 * IsSelected, and writing it asks the plan to select that line and raises OnLineSelected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using Caliburn.Micro;
using iXFlight.FlightManagement.Plan;

namespace iXFlight.UiFlightView
{
    /// <summary>
    /// Interaction logic for LineSelectorView.xaml
    /// </summary>
    public partial class LineSelectorView : UserControl
    {
        public LineSelectorView()
        {
            InitializeComponent();
        }
    }

    class LineSelectorViewModel : PropertyChangedBase, IViewAware
    {
        FlightControlEventGroup _flightControlEventGroup;

        public BindableCollection<LineViewModel> Lines { get; } = new BindableCollection<LineViewModel>();

        public LineSelectorViewModel(FlightControlEventGroup flightControlEventGroup)
        {
            _flightControlEventGroup = flightControlEventGroup;
            // Lines stays empty until the first NewFlightPlan event arrives.
            flightControlEventGroup.NewFlightPlan += UpdateFlightPlan;
        }

        LineSelectorView _view;

        public void AttachView(object view, object context = null)
        {
            // Any view that is not a LineSelectorView leaves _view null, which turns Update into a
            // no-op.
            _view = view as LineSelectorView;
            ViewAttached?.Invoke(this, null);
        }

        public object GetView(object context = null)
        {
            return _view;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        public void Update()
        {
            var selectedIndex = SelectedLineIndex;
            // The getter gives 0 for an empty list and -1 with no selection, so both checks are
            // needed before indexing Lines.
            if (_view != null && selectedIndex >= 0 && Lines.Count > selectedIndex)
            {
                _view.LineListBox.ScrollIntoView(Lines[selectedIndex]);
            }
        }

        public void UpdateLineNo()
        {
            foreach (var line in Lines)
            {
                line.Update();
            }
        }

        FlightPlan _flightPlan = null;

        private void UpdateFlightPlan(FlightPlan flightPlan)
        {
            _flightPlan = flightPlan;
            UpdateNumbersFromPlan();
        }

        private void UpdateNumbersFromPlan()
        {
            if (_flightPlan == null)
            {
                return;
            }

            // BeginInvoke queues the rebuild and returns at once, so Lines can still hold the
            // previous plan's entries right after this call.
            Application.Current.Dispatcher?.BeginInvoke(() =>
            {
                Lines.Clear();
                foreach (var line in _flightPlan.FlightLines)
                {
                    Lines.Add(new LineViewModel(line));
                }
                // The selection lives on the plan's lines, so the index is re-announced once the
                // new entries exist.
                NotifyOfPropertyChange(nameof(SelectedLineIndex));
            });
        }

        private int FindSelectedIndex()
        {
            if (Lines.Count == 0)
            {
                return 0;
            }
            return Lines.ToList().FindIndex(i => i.Line.IsSelected);
        }

        public int SelectedLineIndex
        {
            get
            {
                return FindSelectedIndex();
            }
            set
            {
                if (value < 0)
                {
                    return;
                }
                // Negative values, such as the getter's -1 with nothing selected, were dropped
                // above; with no plan yet the event still fires.
                _flightPlan?.SelectFlightLineByIndex(value);
                OnLineSelected?.Invoke();
            }
        }

        public event Action OnLineSelected;
    }
}
