// Replaces the maker's utility library (EngineUtils): event subscriptions that do not keep the
// listener alive. The handler gets the source and the listener; once the listener is collected the
// subscription removes itself at the next event.
using System.Collections.Specialized;
using System.ComponentModel;

namespace EngineUtils;

public static class WeakEventHandler
{
    public static void PropertyChanged<TSource, TListener>(TSource source, TListener listener,
        Action<TSource, TListener, PropertyChangedEventArgs> handler)
        where TSource : INotifyPropertyChanged where TListener : class
    {
        var weak = new WeakReference<TListener>(listener);
        PropertyChangedEventHandler h = null;
        h = (_, args) =>
        {
            if (weak.TryGetTarget(out var target))
                handler(source, target, args);
            else
                source.PropertyChanged -= h;
        };
        source.PropertyChanged += h;
    }

    public static void CollectionChanged<TSource, TListener>(TSource source, TListener listener,
        Action<TSource, TListener, NotifyCollectionChangedEventArgs> handler)
        where TSource : INotifyCollectionChanged where TListener : class
    {
        var weak = new WeakReference<TListener>(listener);
        NotifyCollectionChangedEventHandler h = null;
        h = (_, args) =>
        {
            if (weak.TryGetTarget(out var target))
                handler(source, target, args);
            else
                source.CollectionChanged -= h;
        };
        source.CollectionChanged += h;
    }
}
