// Replaces P1WindowsFoundation.KeyboardManager (the maker's WPF foundation, not here): the handler
// interfaces, GlobalKeyboardManager, which hands the key presses that reach a window unhandled to
// each client added, and WindowsKeyboardHandler, which passes the keys of a window on to the window
// that owns it.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace P1WindowsFoundation.KeyboardManager;

/// <summary>Takes a window's key events, the tunnelling (preview) ones and the bubbling ones.</summary>
public interface IPreviewKeyboardHandler
{
    void OnPreviewKeyDown(KeyEventArgs args);
    void OnPreviewKeyUp(KeyEventArgs args);
    void OnKeyDown(KeyEventArgs args);
    void OnKeyUp(KeyEventArgs args);
}

public interface IKeyboardHandler
{
    void OnKeyDown(KeyEventArgs args);
    void OnKeyUp(KeyEventArgs args);
}

public class GlobalKeyboardManager : IPreviewKeyboardHandler
{
    private readonly List<IKeyboardHandler> _clients = new();

    public void AddClient(IKeyboardHandler client)
    {
        lock (_clients)
        {
            if (!_clients.Contains(client))
                _clients.Add(client);
        }
    }

    /// <summary>Preview events go on to the controls; clients see the keys when they bubble up.</summary>
    public void OnPreviewKeyDown(KeyEventArgs args)
    {
    }

    public void OnPreviewKeyUp(KeyEventArgs args)
    {
    }

    public void OnKeyDown(KeyEventArgs args)
    {
        foreach (var client in Clients())
            client.OnKeyDown(args);
    }

    public void OnKeyUp(KeyEventArgs args)
    {
        foreach (var client in Clients())
            client.OnKeyUp(args);
    }

    private List<IKeyboardHandler> Clients()
    {
        lock (_clients)
            return _clients.ToList();
    }
}

public class WindowsKeyboardHandler : IPreviewKeyboardHandler
{
    private readonly System.Windows.Window _window;

    public WindowsKeyboardHandler(System.Windows.Window window)
    {
        _window = window;
    }

    public void OnPreviewKeyDown(KeyEventArgs args)
    {
    }

    public void OnPreviewKeyUp(KeyEventArgs args)
    {
    }

    public void OnKeyDown(KeyEventArgs args) => PassToOwner(args, Keyboard.KeyDownEvent);

    public void OnKeyUp(KeyEventArgs args) => PassToOwner(args, Keyboard.KeyUpEvent);

    /// <summary>A key not handled in the window is raised again on its owner.</summary>
    private void PassToOwner(KeyEventArgs args, System.Windows.RoutedEvent routedEvent)
    {
        var owner = _window.Owner;
        if (owner == null || args.Handled || args.InputSource == null)
            return;
        owner.RaiseEvent(new KeyEventArgs(args.KeyboardDevice, args.InputSource, args.Timestamp, args.Key)
        {
            RoutedEvent = routedEvent
        });
    }
}
