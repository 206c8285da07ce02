/*
 * Keeps the skin manager in step with a requested-skin data event. Requested names are checked
 * against SkinManager.SkinNames. Each request is applied to SkinManager, announced through
 * OnSkinChanged, then echoed on the current-skin event.
 */
using P1Infrastructure.DataEvents;
using System;
using System.Windows.Threading;

namespace iXFlight.Infrastructure.SkinManager;

internal class SkinSwitcher : IDataEventHandler
{
    public event Action OnSkinChanged;
    DataEvent<string> _requestSkinDataEvent;
    DataEvent<string> _currentSkinDataEvent;


    private const int kClientId = 0;      // gui data goes in all directions on one client link (which is typically the main class)

    DataEventDispatcher _dispatcher;
    private SkinManager _skinManager;

    //---------------------------------------------------------------------------------------------
    public SkinSwitcher(SkinManager skinManager, DataEvent<string> requestSkinDataEvent, DataEvent<string> currentSkinDataEvent)
    {
        // Captures the dispatcher of the thread running this constructor.
        _dispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
        _skinManager = skinManager;
        _requestSkinDataEvent = requestSkinDataEvent;
        _currentSkinDataEvent = currentSkinDataEvent;

        // validate the requested skin name against the stored list
        _requestSkinDataEvent.Validator = new DataEventValidatorList<string>(_skinManager.SkinNames);
        _requestSkinDataEvent.Subscribe(_dispatcher, kClientId);

        // Applies the value the request event already holds, so a skin is set before any change
        // arrives.
        HandleDataEvent(kClientId, _requestSkinDataEvent);
    }

    //---------------------------------------------------------------------------------------------
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        string newSkinName;

        // Reads the request event whatever client or event triggered the call; both arguments are
        // ignored.
        newSkinName = _requestSkinDataEvent.Data;

        _skinManager.CurrentSkinName = newSkinName;
        OnSkinChanged?.Invoke();
        // The current-skin event is published only after SkinManager and OnSkinChanged listeners
        // have seen the new name.
        _currentSkinDataEvent.Data = newSkinName;

    }
}
