/*
 * Folder setting for slave camera images. Its visibility follows a data event saying whether a
 * multi-head camera is connected, and it is disabled outright when the camera is not multi-head.
 */
using System.Windows.Threading;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;
using static iXFlight.EventGroups.UiConfigurationEventGroup;

namespace iXFlight.UiSettings.AllCamerasView.Settings;

class SlaveImageFolderDataObject : FolderDataObjectViewModel, IDataEventHandler
{
    private bool _isVisible;
    private DataEventDispatcher _dataEventDispatcher;
    private DataEvent<bool> _isMultiHeadCameraConnected;

    public SlaveImageFolderDataObject(IStringDataObject dataObject, 
        DataEvent<bool> isMultiHeadCameraConnected, bool isMultiHeadCamera, SettingsElement settingsElement
        ) 
        : base(dataObject, settingsElement)
    {
        // The dispatcher is bound to the constructing thread's Dispatcher, so updates are
        // delivered to that thread.
        _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher);
        _isMultiHeadCameraConnected = isMultiHeadCameraConnected;
        _isMultiHeadCameraConnected.Subscribe(_dataEventDispatcher, 0);
        // The initial state is read directly instead of waiting for an event.
        IsVisible = _isMultiHeadCameraConnected.Data;
        if (isMultiHeadCamera == false)
        {
            IsEnabled = false;
        }
    }

    public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        // Client id 0 is the connection event subscribed in the constructor.
        if (clientId == 0)
        {
            IsVisible = _isMultiHeadCameraConnected.Data;
        }
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => Set(ref _isVisible, value, nameof(IsVisible));
    }
}
