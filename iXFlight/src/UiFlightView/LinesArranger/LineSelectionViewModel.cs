/*
 * Presents the flight plan's lines as a wrapping grid of LinesArrangerItem entries, from which the
 * user picks a line to make current. It also exposes an auto/manual switch for line auto-progress.
 * Data events from the flight control and flight view groups arrive on the dispatcher that is
 * current at construction, and HandleDataEvent routes them by EventId. A new flight plan or a
 * line-order change rebuilds NumberList from the plan. Text scaling follows the flight view font
 * size, relative to 16.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using iXFlight.FlightManagement.Plan;
using P1Infrastructure.DataEvents;

namespace iXFlight.UiFlightView.LinesArranger;

internal class LineSelectionViewModel : Screen, IDataEventHandler
{
    private enum EventId
    {
        kFlightLineOrder,
        kCurrentFlightLine,
        kAutoProgress,
        kFontSize,
    };

	private FlightControlEventGroup	  _flightControlEventGroup;
	private FlightViewEventGroup _flightViewEventGroup;
	private DataEventDispatcher		  _dataEventDispatcher;
	private FlightPlan				  _flightPlan;
	private bool _isOnValue;
	private bool _isOffValue;
	private double _scaling = 1;

	public int NumColumns => GetNumColumns();

	public double Scaling
	{
		get => _scaling;
		set
		{
			// Clamped to the range 1 to 1.6: font size 20 gives 1.25, 12 gives 0.75 raised to 1,
			// and 32 gives 2 capped at 1.6.
			var newScaling = Math.Max(value, 1);
			_scaling = Math.Min(newScaling, 1.6);
			NotifyOfPropertyChange("Scaling");
		}
	}

	public bool Toggle
	{
		get => _flightControlEventGroup.AutoProgressFlightLine.Data;
		set
		{
			// Writes straight to the shared auto-progress value; the Toggle, IsOnValue and
			// IsOffValue notifications come from the kAutoProgress case in HandleDataEvent.
			_flightControlEventGroup.AutoProgressFlightLine.Data = value;
			if (value)
			{
				IsOnValue = true;
				IsOffValue = false;
			}
			else
			{
				IsOnValue = false;
				IsOffValue = true;
			}
		}
	}

	public void OnToggle()
	{
		bool toggle = Toggle;
		Toggle = !toggle;
	}

	public bool IsOnValue
	{
		get
		{
			// The getter recomputes from Toggle on every read, so a value stored by the setter is
			// replaced on the next read.
			_isOnValue = Toggle;
			return _isOnValue;
		}
		set
		{
			_isOnValue = value;
		}
	}
	public bool IsOffValue
	{
		get
		{
			_isOffValue = !Toggle;
			return _isOffValue;
		}
		set
		{
			_isOffValue = value;
		}
	}

	public bool HasChanges
	{
		get
		{
			if (_flightPlan == null)
			{
				return false;
			}

			// True when the ID order of NumberList differs from the plan's line order; false while
			// there is no plan.
			return !NumberList.Select(item => item.ID).SequenceEqual(_flightPlan.FlightLines.Select(item => item.ID));
		}
	}

	public bool HasSelection => FindSelected() != null;

	public string OnText { get; private set; } = "Auto";
	public string OffText { get; private set; } = "Manual";

	public ObservableCollection<LinesArrangerItem> NumberList { get; set; } = new();

	public LineSelectionViewModel(FlightControlEventGroup flightControlEventGroup, FlightViewEventGroup flightViewEventGroup)
	{
		_flightControlEventGroup = flightControlEventGroup;
		_flightViewEventGroup = flightViewEventGroup;
		_dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);
		flightControlEventGroup.FlightLineOrderChanged.Subscribe(_dataEventDispatcher, (int)EventId.kFlightLineOrder);
		flightControlEventGroup.CurrentFlightLine.Subscribe(_dataEventDispatcher, (int)EventId.kCurrentFlightLine);
		flightControlEventGroup.AutoProgressFlightLine.Subscribe(_dataEventDispatcher, (int)EventId.kAutoProgress);
		flightControlEventGroup.NewFlightPlan += UpdateFlightPlan;

		flightViewEventGroup.FlightViewFontSize.Subscribe(_dataEventDispatcher, (int) EventId.kFontSize);
		Scaling = flightViewEventGroup.FlightViewFontSize.Data / 16.0f;
	}

	public void HandleDataEvent(int clientId, DataEventBase dataEvent)
	{
		switch ((EventId)clientId)
		{
			case EventId.kFlightLineOrder:
				{
					UpdateNumbersFromPlan();
					break;
				}
			case EventId.kCurrentFlightLine:
				{
					_ = _flightControlEventGroup.CurrentFlightLine.Data;
					UpdateCurrentNumber();
					NotifyOfPropertyChange("CurrentItem");
					break;
				}
			case EventId.kAutoProgress:
				NotifyOfPropertyChange("Toggle");
				NotifyOfPropertyChange("IsOnValue");
				NotifyOfPropertyChange("IsOffValue");
				break;
			case EventId.kFontSize:
				Scaling = _flightViewEventGroup.FlightViewFontSize.Data / 16.0f;
				break;
		}
	}

	public void OnButtonSetCurrent()
	{
		if (_flightPlan == null)
		{
			return;
		}

		// Needs a selected item: First throws InvalidOperationException when no item is selected.
		LinesArrangerItem item = GetSelectedItem();

		int pointIndexNewCurrent = _flightPlan.FlightLines.FindIndex(line => line.ID == item.ID);
		_flightPlan.SelectFlightLineByIndex(pointIndexNewCurrent);

		NotifyOfPropertyChange("CurrentItem");
	}

	public void Cancel()
	{
		UpdateNumbersFromPlan();
	}

	public void UpdateSelection()
	{
		NotifyOfPropertyChange("HasSelection");
	}

	private void UpdateNumbersFromPlan()
	{
		if (_flightPlan == null)
		{
			return;
		}

		// Invoke runs the rebuild synchronously on the UI thread, so NumberList is complete when
		// this method returns.
		Application.Current.Dispatcher?.Invoke(new Action(() =>
		{
			NumberList.Clear();
			foreach (FlightLine line in _flightPlan.FlightLines)
			{
				NumberList.Add(new LinesArrangerItem(line));
			}
			UpdateOrderChanged();
			UpdateCurrentNumber();
			UpdateSelection();
		}));
	}

	private void UpdateCurrentNumber()
	{
		// Tell all items to update whether they are current or not.
		NumberList.ToList().ForEach(i=> i.NotifyIsCurrent());
	}

	private int FindSelectedIndex()
	{
		return NumberList.ToList().FindIndex(i => i.IsSelected);
	}

	private LinesArrangerItem GetSelectedItem()
	{
		return NumberList.First(item => item.IsSelected);
	}

	private LinesArrangerItem FindSelected(out int x, out int y)
	{
		LinesArrangerItem result;

		int index = FindSelectedIndex();
		if (index >= 0)
		{
			// Items are laid out row by row: with 3 columns, index 7 gives column 1, row 2. With
			// no selection both outputs are 0 and the result is null.
			x = index % NumColumns;
			y = index / NumColumns;
			result = NumberList[index];
		}
		else
		{
			x = 0;
			y = 0;
			result = null;
		}

		return result;
	}
    private LinesArrangerItem FindSelected()
    {
	    return FindSelected(out int x, out int y);
    }


	private void UpdateOrderChanged()
	{
		if (this.GetView() is LineSelectionView view)
		{
			ItemsControl ic = view.FindName("ItemsControl") as ItemsControl;
			int index = FindSelectedIndex();

			// Scrolls the selected item's container into view; this step is skipped when nothing
			// is selected.
			if (index >= 0)
			{
				(ic.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement).BringIntoView();
			}
		}

		NotifyOfPropertyChange("HasChanges");
	}

	private void UpdateFlightPlan(FlightPlan flightPlan)
	{
		_flightPlan = flightPlan;
		UpdateNumbersFromPlan();
	}

	private int GetNumColumns()
	{
		// Without an attached view, the grid is treated as a single column.
		if (this.GetView() is not LineSelectionView view)
		{
			return 1;
		}

		int result = 1;
		ItemsControl ic = view.FindName("ItemsControl") as ItemsControl;
		ContentPresenter cp0 = ic.ItemContainerGenerator.ContainerFromIndex(0) as ContentPresenter;
		// Counts the items on the first row by comparing each container's top-left corner with
		// that of item 0; the first container lying lower marks the wrap. Offsets of 0, 0, 0 and
		// 40 give 3 columns.
		for (int i = 1; i < ic.Items.Count; ++i)
		{
			ContentPresenter cp = ic.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
			GeneralTransform relativeTransform = cp.TransformToVisual(cp0);
			if (relativeTransform.Transform(new Point(0, 0)).Y > 0)
			{
				// Have wrapped
				return result;
			}

			result++;
		}

		return result;
	}

	public string CurrentItem
	{
		get
		{
			LinesArrangerItem item = NumberList.FirstOrDefault(item => item.IsCurrent);
			// Empty when there is no plan or no item reports itself current; otherwise the current
			// item's Number.
			return _flightPlan == null || item == null ? "" : $"{item.Number}";
		}
	}
}
