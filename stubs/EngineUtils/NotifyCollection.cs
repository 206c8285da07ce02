// Replaces the maker's utility library (EngineUtils): an observable list and the change arguments
// that split a collection change into added and removed items.
using System.Collections;
using System.Collections.Specialized;

namespace EngineUtils;

public interface INotifyCollection<T> : ICollection<T>, IReadOnlyCollection<T>, INotifyCollectionChanged
{
}

public class NotifyCollection<T> : INotifyCollection<T>
{
    private readonly List<T> _items = new List<T>();

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public int Count => _items.Count;

    public bool IsReadOnly => false;

    public void Add(T item)
    {
        _items.Add(item);
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, _items.Count - 1));
    }

    public bool Remove(T item)
    {
        var index = _items.IndexOf(item);
        if (index < 0)
            return false;
        _items.RemoveAt(index);
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        return true;
    }

    public void Clear()
    {
        _items.Clear();
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public bool Contains(T item) => _items.Contains(item);

    public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class CollectionChangedArgs<T>
{
    /// <summary>Every current item counts as added (the first look at a collection).</summary>
    public CollectionChangedArgs(IEnumerable<T> current)
    {
        Current = current.ToList();
        Added = Current;
        Removed = new List<T>();
    }

    /// <summary>A Reset counts every current item as added and removes nothing it cannot name.</summary>
    public CollectionChangedArgs(IEnumerable<T> current, NotifyCollectionChangedEventArgs args)
    {
        Current = current.ToList();
        Removed = args.OldItems?.Cast<T>().ToList() ?? new List<T>();
        Added = args.Action == NotifyCollectionChangedAction.Reset
            ? Current
            : args.NewItems?.Cast<T>().ToList() ?? new List<T>();
    }

    public IEnumerable<T> Current { get; }

    public IEnumerable<T> Added { get; }

    public IEnumerable<T> Removed { get; }
}

/// <summary>
/// A named snapshot of a collection, renewed in the given context after each change, until disposed.
/// </summary>
public sealed class DataEventForCollection<T> : IDisposable
{
    private readonly INotifyCollection<T> _collection;
    private readonly TaskScheduler _context;

    public DataEventForCollection(string name, INotifyCollection<T> collection, TaskScheduler context)
    {
        Name = name;
        _collection = collection;
        _context = context;
        Data = collection.ToList();
        _collection.CollectionChanged += OnChanged;
    }

    public string Name { get; }

    public IReadOnlyList<T> Data { get; private set; }

    private void OnChanged(object sender, NotifyCollectionChangedEventArgs e) =>
        Task.Factory.StartNew(() => Data = _collection.ToList(), CancellationToken.None, TaskCreationOptions.None, _context);

    public void Dispose() => _collection.CollectionChanged -= OnChanged;
}
