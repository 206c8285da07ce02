// Replaces P1WindowsFoundation.Window.BusyCursor and UiBusyNoCursorViewModel (the maker's WPF
// foundation, not here). BusyCursor shows that the program is busy for the span of a using block:
// the wait cursor, or, with ClosableViewModel.UseCustomBusyCursor, a UiBusyNoCursorViewModel.
// UiBusyNoCursorViewModel counts in BusyCursorEvent the busy spans open without a cursor change
// (the pilot window shows its spinner while the count is not zero).
using System;
using System.Windows;
using System.Windows.Input;
using P1Infrastructure.DataEvents;

namespace P1WindowsFoundation.Window;

public sealed class BusyCursor : IDisposable
{
    private readonly UiBusyNoCursorViewModel _custom;
    private Cursor _previous;
    private bool _disposed;

    public BusyCursor()
    {
        if (ClosableViewModel.UseCustomBusyCursor)
        {
            _custom = new UiBusyNoCursorViewModel();
            return;
        }
        OnUiThread(() =>
        {
            _previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        });
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        if (_custom != null)
            _custom.Close();
        else
            OnUiThread(() => Mouse.OverrideCursor = _previous);
    }

    private static void OnUiThread(System.Action action)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
            action();
        else
            dispatcher.Invoke(action);
    }
}

public sealed class UiBusyNoCursorViewModel
{
    private static readonly object Lock = new();
    private bool _closed;

    public UiBusyNoCursorViewModel()
    {
        lock (Lock)
            BusyCursorEvent.Data++;
    }

    /// <summary>The number of busy spans open; zero when the program is not busy.</summary>
    public static DataEvent<int> BusyCursorEvent { get; } = new("BusyCursor", 0);

    public void Close()
    {
        lock (Lock)
        {
            if (_closed)
                return;
            _closed = true;
            BusyCursorEvent.Data--;
        }
    }
}
