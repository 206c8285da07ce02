// Replaces part of the missing P1Infrastructure.DataEvents library: binds a data event handler to
// the WPF Dispatcher of the thread it runs on; each notification is posted there at the given
// priority. The WPF types stay inside the constructor and PostToCurrentThread, so events without
// such subscribers never load WPF.
using System.Windows.Threading;

namespace P1Infrastructure.DataEvents;

public class DataEventDispatcher
{
    private readonly Action<int, DataEventBase> _post;

    public DataEventDispatcher(IDataEventHandler clientHandler, Dispatcher dispatcher,
        DispatcherPriority dispatcherPriority = DispatcherPriority.Normal)
    {
        _post = (clientId, dataEvent) => dispatcher.BeginInvoke(dispatcherPriority,
            new Action(() => clientHandler.HandleDataEvent(clientId, dataEvent)));
    }

    internal void Post(int clientId, DataEventBase dataEvent) => _post(clientId, dataEvent);

    internal static Action<DataEventBase> PostToCurrentThread(Action<DataEventBase> handler)
    {
        var dispatcher = Dispatcher.CurrentDispatcher;
        return dataEvent => dispatcher.BeginInvoke(new Action(() => handler(dataEvent)));
    }
}
