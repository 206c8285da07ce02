// Replaces part of the missing P1Infrastructure.DataEvents library: a named, observable event.
// Every event is kept in a registry by name (DataEventList, read by the debug screens and the
// recorder). Subscribers are links, each with a key: a handler reached through its
// DataEventDispatcher (delivered on the dispatcher's thread), or a callback. A muted link
// (SetEnableLink(key, false)) delivers nothing until it is enabled again.
using System.Collections.Concurrent;

namespace P1Infrastructure.DataEvents;

public abstract class DataEventBase
{
    private static readonly ConcurrentDictionary<string, DataEventBase> _dataEventList = new();
    private static int _lastKey;
    private readonly object _linksLock = new();
    private List<Link> _links = new();

    protected DataEventBase(string name)
    {
        Name = name;
        _dataEventList[name] = this;
    }

    public static IDictionary<string, DataEventBase> DataEventList => _dataEventList;

    public string Name { get; }

    public int Subscribe(DataEventDispatcher dispatcher, int clientId = (int)DataEvents.ClientIds.eCAP_CLIENT_ID) =>
        AddLink(new Link { Dispatcher = dispatcher, ClientId = clientId });

    public int Subscribe(DataEventCallback callback, int clientId) =>
        AddLink(new Link { Callback = callback, ClientId = clientId });

    public int Subscribe(Action<DataEventBase> handler, ThreadKind threadKind)
    {
        var post = DataEventDispatcher.PostToCurrentThread(handler);
        return AddLink(new Link { Callback = (key, clientId, dataEvent, action) => post(dataEvent) });
    }

    public void Unsubscribe(DataEventDispatcher dispatcher, int clientId) =>
        RemoveLinks(l => l.Dispatcher == dispatcher && l.ClientId == clientId);

    public void Unsubscribe(int key) => RemoveLinks(l => l.Key == key);

    public void SetEnableLink(int key, bool enable)
    {
        lock (_linksLock)
            foreach (var link in _links.Where(l => l.Key == key))
                link.Enabled = enable;
    }

    /// <summary>Notifies every subscriber without changing the value.</summary>
    public void Signal()
    {
        List<Link> links;
        lock (_linksLock)
            links = _links;
        foreach (var link in links)
        {
            if (!link.Enabled)
                continue;
            if (link.Dispatcher != null)
                link.Dispatcher.Post(link.ClientId, this);
            else
                link.Callback(link.Key, link.ClientId, this, null);
        }
    }

    public abstract void SetToDefault();

    public override string ToString() => Name;

    private int AddLink(Link link)
    {
        link.Key = Interlocked.Increment(ref _lastKey);
        lock (_linksLock)
            _links = new List<Link>(_links) { link };
        return link.Key;
    }

    private void RemoveLinks(Predicate<Link> match)
    {
        lock (_linksLock)
        {
            var links = new List<Link>(_links);
            links.RemoveAll(match);
            _links = links;
        }
    }

    private sealed class Link
    {
        public int Key;
        public int ClientId;
        public DataEventDispatcher Dispatcher;
        public DataEventCallback Callback;
        public volatile bool Enabled = true;
    }
}
