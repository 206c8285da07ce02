/*
 * Hosts a LinesArrangerViewModel built from the same flight control and flight view event groups,
 * and forwards the Apply and Cancel buttons to it. Cancel, and exit through OnExit, also request
 * the window to close and raise OnClose.
 */
using iXFlight.EventGroups;
using iXFlight.UiCommon;
using P1WindowsFoundation.KeyboardManager;

namespace iXFlight.UiFlightView.LinesArranger;

internal class LinesArrangerWindowViewModel : UiWindow
{
    /// <summary>
    /// Raised after a cancel or exit, once closing has been requested.
    /// </summary>
    public event Action OnClose;

    public string Title { get; }
    public LinesArrangerViewModel LinesArrangerViewModel { get; private set; }

	private System.Windows.SizeToContent _windowSizeToContent = System.Windows.SizeToContent.WidthAndHeight;

	public System.Windows.SizeToContent WindowSizeToContent
	{
		get => _windowSizeToContent;
		set => Set(ref _windowSizeToContent, value);
	}

	private FlightControlEventGroup	_flightControlEventGroup;
	private FlightViewEventGroup	_flightViewEventGroup;

	public LinesArrangerWindowViewModel(string windowId, string windowsTitle, IPreviewKeyboardHandler keyboardHandler,
	                                    FlightControlEventGroup flightControlEventGroup, FlightViewEventGroup flightViewEventGroup) :
		base(windowId, windowsTitle, keyboardHandler)
    {
		Title = windowsTitle;
		_flightControlEventGroup = flightControlEventGroup;
		_flightViewEventGroup = flightViewEventGroup;
		LinesArrangerViewModel = new LinesArrangerViewModel(_flightControlEventGroup, _flightViewEventGroup);
    }

	// Set the size to content to the size of the view shown
	// This means that the window is not resizable and autosizes
	protected override void OnViewAttached(object view, object context)
	{
		WindowSizeToContent = System.Windows.SizeToContent.WidthAndHeight;

		base.OnViewAttached(view, context);
    }

	public void OnLinesArrangerButtonApply()
	{
		LinesArrangerViewModel.Apply();
	}

	public void OnLinesArrangerButtonCancel()
	{
		LinesArrangerViewModel.Cancel();
		// TryCloseAsync is not awaited, so OnClose fires without waiting for the close to finish.
		TryCloseAsync();
		OnClose?.Invoke();
	}

	public void OnExit()
	{
		// Exit takes the same path as the Cancel button, including raising OnClose.
		OnLinesArrangerButtonCancel();
	}
}
