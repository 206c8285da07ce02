// Replaces P1WindowsFoundation.Window.ConductorEx<T> (the maker's WPF foundation, not here): a
// conductor of items with one active, which remembers the items it came from, so that GoBack
// returns to the one before.
using System.Collections.Generic;
using System.Threading;
using Caliburn.Micro;

namespace P1WindowsFoundation.Window;

public class ConductorEx<T> : Conductor<T>.Collection.OneActive where T : class
{
    private readonly Stack<T> _history = new();

    public void Activate(T item)
    {
        if (item == null || ReferenceEquals(item, ActiveItem))
            return;
        if (ActiveItem != null)
            _history.Push(ActiveItem);
        ActivateItemAsync(item, CancellationToken.None);
    }

    /// <summary>Activates the item that was active before the current one; nothing when there is none.</summary>
    public void GoBack()
    {
        while (_history.Count > 0)
        {
            var previous = _history.Pop();
            if (!Items.Contains(previous))
                continue;
            ActivateItemAsync(previous, CancellationToken.None);
            return;
        }
    }
}
