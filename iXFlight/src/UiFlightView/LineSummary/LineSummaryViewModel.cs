/*
 * Shows a status summary of the flight lines of large flight plans as a list of LineInfoViewModel
 * entries built from the plan. A NewFlightPlan event attaches to the plan's capture-state changes
 * and rebuilds the list on the UI dispatcher. After that, capture-state changes refresh only the
 * line last found to be selected. While the screen is open, current-line data events recompute
 * every line and the status text, and record which line is selected.
 */
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.FlightManagement.Plan;
using P1Infrastructure.DataEvents;

namespace iXFlight.UiFlightView.LineSummary;

internal class LineSummaryViewModel : Screen, IDataEventHandler, IViewAware
{
    private readonly Dispatcher	_uiDispatcher;
    public BindableCollection<LineInfoViewModel> Lines { get; } = new();

    private enum EventId { kLineNoEvent, kImageNoEvent };

    private DataEventDispatcher   _dataEventDispatcher;
    private string				  _statusText = "";
    private FlightControlEventGroup        _flightControlEventGroup;
    private FlightViewEventGroup _flightViewEventGroup;
    private FlightPlan            _flightPlan;
    private LineSummaryView       _view;
    private int                   _selectedLineIndex;

    public LineSummaryViewModel(FlightControlEventGroup flightControlEventGroup, FlightViewEventGroup flightViewEventGroup)
    {
	    _flightControlEventGroup = flightControlEventGroup;
	    _flightViewEventGroup = flightViewEventGroup;
		flightControlEventGroup.NewFlightPlan += UpdateFlightPlan;
		_uiDispatcher = Application.Current.Dispatcher;
        // Data events subscribed through this dispatcher reach HandleDataEvent with the EventId
        // given at subscribe time as clientId.
        _dataEventDispatcher = new DataEventDispatcher(this, _uiDispatcher, DispatcherPriority.Normal);
    }

    public void AttachView(object view, object context = null)
    {
        _view = view as LineSummaryView;
    }

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        switch ((EventId)clientId)
        {
            case EventId.kLineNoEvent:
            {
                OnSelectedLineChanged();
                break;
            }
            case EventId.kImageNoEvent:
            {
                UpdateSelectedLine();
                break;
            }
        }
    }

	private void UpdateFlightPlan(FlightPlan flightPlan)
	{
		// Detaches from the previous plan first so that its capture changes stop refreshing this
		// summary.
		if (_flightPlan != null)
		{
            _flightPlan.OnCaptureStateChanged -= OnCaptureStateChange;
		}
		// For plans that are not large, the list is left untouched and _flightPlan keeps its old
		// reference.
		if (!_flightControlEventGroup.IsLargeFlightPlan.Data)
		{
			return;
		}
		_flightPlan = flightPlan;
		_flightPlan.OnCaptureStateChanged += OnCaptureStateChange;
		UpdateNumbersFromPlan();
	}

	private void OnCaptureStateChange(Capture capture)
	{
		Application.Current.Dispatcher?.BeginInvoke(UpdateSelectedLine, DispatcherPriority.Background);
	}

	private void UpdateNumbersFromPlan()
	{
		if (_flightPlan is null)
		{
			return;
		}
		// Old entries are disposed before the list is cleared so their MarkedBadChanged handlers
		// are removed from the captures.
		_uiDispatcher?.BeginInvoke(() =>
							 {
								 foreach (LineInfoViewModel line in Lines)
								 {
									 line.Dispose();
								 }
								 Lines.Clear();
								 foreach (var line in _flightPlan.FlightLines)
								 {
									 Lines.Add(new LineInfoViewModel(line));
								 }
							 });
	}

    private void UpdateSelectedLine()
    {
        if (Lines is not null)
        {
            // _selectedLineIndex comes from the last OnSelectedLineChanged; the bound check covers
            // a list rebuilt with fewer lines since then.
            if(_selectedLineIndex < Lines.Count)
            { 
                Lines[_selectedLineIndex].Update();
            }
        }
    }

	public void OnSelectedLineChanged()
	{
        int numCompleted = 0;
        int numIncomplete = 0;
        int lineIndex = 0;
        foreach (var line in Lines)
        {
            line.Update();
            if (line.IsSelected)
            {
                // If several lines report selected, the last one wins; if none does, the previous
                // index is kept.
                _selectedLineIndex = lineIndex;
            }
            // Completed is checked first, and IsIncomplete excludes the selected line. With 12
            // lines, 5 complete and 2 incomplete, the text is "5 of 12 completed (2 incomplete)".
            if (line.IsCompleted)
            {
                numCompleted++;
            }
            else if(line.IsIncomplete)
            {
                numIncomplete++;
            }

            lineIndex++;
        }
        if (numIncomplete == 0)
        {
            StatusText = $"{numCompleted} of {Lines.Count} completed";
        }
        else
        {
            StatusText = $"{numCompleted} of {Lines.Count} completed ({numIncomplete} incomplete)";
        }

    }

	public string	StatusText
	{
		get => _statusText;
		set => Set(ref _statusText, value);
	}

	public void OnOpen()
    {
        // Current-line events are received only between OnOpen and OnClose.
        _flightViewEventGroup.CurrentLineNoDataEvent.Subscribe(_dataEventDispatcher, (int) EventId.kLineNoEvent);
        OnSelectedLineChanged();
        // ScrollIntoView needs an attached view and an index inside the list.
        if (_view is not null && Lines.Count > _selectedLineIndex)
        {
            _view.LineListBox.ScrollIntoView(Lines[_selectedLineIndex]);
        }
    }

	public void OnClose()
    {
        _flightViewEventGroup.CurrentLineNoDataEvent.Unsubscribe(_dataEventDispatcher, (int) EventId.kLineNoEvent);
    }

    private int FindSelectedIndex()
    {
        if (Lines.Count == 0) return 0;
        return Lines.ToList().FindIndex(i => i.Line.IsSelected);
    }
}
