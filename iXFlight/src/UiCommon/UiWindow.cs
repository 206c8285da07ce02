/*
 * Caliburn screen base that, once its view is attached, finds the hosting WPF window, forwards its
 * four keyboard events to an optional keyboard handler and registers the window with App under its
 * id so its position is restored. WindowTitle raises change notification through Set, and Window
 * stays null until a view attaches to a window.
 */
using Caliburn.Micro;
using P1WindowsFoundation.KeyboardManager;
using Window = System.Windows.Window;
using UserControl = System.Windows.Controls.UserControl;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace iXFlight.UiCommon;

internal class UiWindow : Screen
{
    private string _windowId;
    protected Window _window;
    private string _windowTitle;
    private readonly IPreviewKeyboardHandler _keyboardHandler;

    public UiWindow(string windowId, string Title, IPreviewKeyboardHandler keyboardHandler)
    {
        _windowId = windowId;
        _keyboardHandler = keyboardHandler;
        WindowTitle = Title;
    }

    /// <summary>
    /// View attached and view model set
    /// </summary>
    /// <param name="view"></param>
    /// <param name="context"></param>
    protected override void OnViewAttached(object view, object context)
    {
        _window = view as Window;

        if (_window == null)
        {
            // Presenter adds user control to a window
            var userControl = view as UserControl;
            if (userControl != null)
            {
               // GetWindow returns null if the control is not yet in a window, and then no events
               // are hooked and no position is registered.
               _window = Window.GetWindow(userControl);
            }
        }

        if (_window != null)
        {
            // Preview events arrive before the focused element sees the key; the plain events
            // arrive only if nothing on the way marked them handled.
            _window.PreviewKeyDown += OnPreviewKeyDown;
            _window.PreviewKeyUp += OnPreviewKeyUp;
            _window.KeyDown += OnKeyDown;
            _window.KeyUp += OnKeyUp;

            // Restore window position
            var application = (App)System.Windows.Application.Current;
            application.RegisterWindowPlace(_window,_windowId);
        }
    }

    public void OnPreviewKeyDown(object sender, KeyEventArgs args)
    {
        // A null handler makes each of these forwarders do nothing.
        _keyboardHandler?.OnPreviewKeyDown(args);
    }

    public void OnPreviewKeyUp(object sender, KeyEventArgs args)
    {
        _keyboardHandler?.OnPreviewKeyUp(args);
    }

    public void OnKeyDown(object sender, KeyEventArgs args)
    {
        _keyboardHandler?.OnKeyDown(args);
    }

    public void OnKeyUp(object sender, KeyEventArgs args)
    {
        _keyboardHandler?.OnKeyUp(args);
    }
    
    public virtual string WindowTitle
    {
        get
        {
            return _windowTitle;
        }
        protected set
        {
            // Set raises PropertyChanged only when the value actually changes.
            Set(ref _windowTitle, value);
        }
    }

    /// <summary>
    /// Returns the window currently on screen for this view
    /// </summary>
    public Window Window => _window;
}
