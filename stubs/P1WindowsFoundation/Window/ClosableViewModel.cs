// Replaces P1WindowsFoundation.Window.ClosableViewModel and its delegates CloseDelegate and
// OpenViewDelegate (the maker's WPF foundation, not here). A screen that holds items, one of them
// active, and can be closed: OnClose hands it to the close delegate its host set (with the text its
// close button shows), GoToView asks the host to open another view.
using System.Threading;
using Caliburn.Micro;

namespace P1WindowsFoundation.Window;

public delegate void CloseDelegate(PropertyChangedBase model);

public delegate void OpenViewDelegate(object model);

public class ClosableViewModel : Conductor<object>.Collection.OneActive
{
    private string _onCloseText;

    public ClosableViewModel(string closeText)
    {
        _onCloseText = closeText;
    }

    /// <summary>Set at start-up: busy indication through UiBusyNoCursorViewModel instead of the wait cursor.</summary>
    public static bool UseCustomBusyCursor { get; set; }

    public string OnCloseText
    {
        get => _onCloseText;
        set => Set(ref _onCloseText, value);
    }

    public CloseDelegate OnCloseDelegate { get; set; }

    public OpenViewDelegate OnOpenViewDelegate { get; set; }

    public virtual void OnClose()
    {
        OnCloseDelegate?.Invoke(this);
    }

    public void Activate(object item)
    {
        ActivateItemAsync(item, CancellationToken.None);
    }

    protected void GoToView(object view)
    {
        OnOpenViewDelegate?.Invoke(view);
    }
}
