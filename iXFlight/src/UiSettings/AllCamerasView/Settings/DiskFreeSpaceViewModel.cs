/*
 * Shows how much recording space remains for a camera, as gigabytes and as a file count based on
 * the typical file size property. The count comes from a storage capacity camera property when one
 * is available and enabled; otherwise it is derived from a disk free-space data event divided by
 * the file size. Each property replacement drops the previous disk subscription and picks the
 * source again, and every change from either source recomputes the display string. A settings data
 * event, when present, also supplies an access level that is kept in step with the settings
 * element.
 */
using System;
using System.Windows.Input;
using CaptureEngine.Contract;
using EngineUtils;
using P1Infrastructure.DataEvents;
using static iXFlight.EventGroups.UiConfigurationEventGroup;

namespace iXFlight.UiSettings.AllCamerasView.Settings;

class DiskFreeSpaceViewModel : CameraSettingViewModel<uint>
{
    private readonly Func<ICameraProperty<uint>> _storageCapacityProvider;
    private readonly Func<DataEvent<ulong>> _diskFreSpaceEventProvider;
    private Action _unsubscribeDiskFreSpaceEvent;
    private Func<uint> _getStorageCapacity;
    private DataEvent<SettingAccessLevels> _levelEvent;

    private string _diskFreeSpaceInGb;
    private SettingsElement _settingsElement;

    public DiskFreeSpaceViewModel(ICameraProperty<uint> typicalFileSize, string propertyId, 
        Func<ICameraProperty<uint>> storageCapacityProvider, ICommand updateDiskFreeSpace, 
        Func<DataEvent<ulong>> diskFreSpaceEventProvider, SettingsElement settingsElement) 
        : base(typicalFileSize, propertyId, false, null)
    {
        _storageCapacityProvider = storageCapacityProvider;
        _diskFreSpaceEventProvider = diskFreSpaceEventProvider;
        UpdateDiskFreeSpace = updateDiskFreeSpace;
        _settingsElement = settingsElement;

        // Replaces the range tooltip that the base Property setter built.
        Tooltip = "";
        // The base constructor already ran this override while the providers were still null,
        // which left the display at "Unknown"; calling it again now picks a real source.
        OnCameraPropertyReplaced();

        if (diskFreSpaceEventProvider.Invoke() is SettingsDataEvent<ulong> settingsDiskEvent)
        {
            _levelEvent = settingsDiskEvent.AccessLevelEvent;
            // Client id 2 routes access level changes to HandleDataEvent.
            _levelEvent.Subscribe(_dataEventDispatcher, 2);
            AccessLevelSetting = settingsDiskEvent.Level;
            _settingsElement.AccessLevelSetting = AccessLevelSetting;
        }
    }

    public string DiskFreeSpaceInGb
    {
        get => _diskFreeSpaceInGb;
        private set => Set(ref _diskFreeSpaceInGb, value, nameof(DiskFreeSpaceInGb));
    }

    public ICommand UpdateDiskFreeSpace { get; }

    public override void OnChangeSettingLevel(int level)
    {
        if (_diskFreSpaceEventProvider.Invoke() is SettingsDataEvent<ulong> settingsDiskEvent)
        {
            settingsDiskEvent.Level = (SettingAccessLevels)level;
            AccessLevelSetting = settingsDiskEvent.Level;
            _settingsElement.AccessLevelSetting = AccessLevelSetting;
        }
    }

    protected override void OnCameraPropertyChanged()
    {
        base.OnCameraPropertyChanged();
        UpdateDiskFreeSpaceStatus();
    }

    protected override void OnCameraPropertyReplaced()
    {
        base.OnCameraPropertyReplaced();

        // The old disk subscription and getter are removed first, so a replaced property never
        // reads from the previous source.
        _unsubscribeDiskFreSpaceEvent?.Invoke();
        _unsubscribeDiskFreSpaceEvent = null;
        _getStorageCapacity = null;

        // A disabled file size property leaves no source, so the display shows "Unknown".
        if (!Property.IsEnabled)
        {
            UpdateDiskFreeSpaceStatus();
            return;
        }

        // Storage capacity is preferred, and the disk event is used only as the fallback.
        if (!TryObserveStorageCapacity())
        {
            SubscribeForDiskFreeSpaceEvent();
        }

        UpdateDiskFreeSpaceStatus();
    }

    private bool TryObserveStorageCapacity()
    {
        // Returns false, so the fallback runs, when there is no provider, no property or a
        // disabled property.
        ICameraProperty<uint> storageCapacity = _storageCapacityProvider?.Invoke();
        if (storageCapacity == null)
        {
            return false;
        }

        if (!storageCapacity.IsEnabled)
        {
            return false;
        }

        // The getter asks the provider afresh on each read and yields 0 if the provider or its
        // property is gone.
        _getStorageCapacity = () => _storageCapacityProvider?.Invoke()?.Value.Raw ?? 0;
        WeakEventHandler.PropertyChanged<ICameraProperty<uint>, DiskFreeSpaceViewModel>(storageCapacity, this,
            OnStorageCapacityChanged);
        return true;
    }

    private static void OnStorageCapacityChanged(ICameraProperty<uint> storageCapacity, 
        DiskFreeSpaceViewModel @this, System.ComponentModel.PropertyChangedEventArgs args)
    {
        if (args.PropertyName != nameof(ICameraProperty<uint>.Value))
        {
            return;
        }

        @this.UpdateDiskFreeSpaceStatus();
    }

    private void SubscribeForDiskFreeSpaceEvent()
    {
        if (_diskFreSpaceEventProvider == null)
        {
            return;
        }

        DataEvent<ulong> diskEvent = _diskFreSpaceEventProvider.Invoke();
        _getStorageCapacity = () =>
        {
            uint typicalFileSize = Property.Value.Raw;
            // Free bytes divided by file size gives the file count, for example 10 GiB / 20 MiB =
            // 512 files. A file size of 0 gives a count of 0.
            if (typicalFileSize == 0)
            {
                return 0;
            }
            return (uint)(diskEvent.Data / typicalFileSize);
        };

        // Client id 1 routes free-space updates to HandleDataEvent, and the stored closure
        // unsubscribes by that id.
        int subscriptionId = diskEvent.Subscribe(_dataEventDispatcher, 1);
        _unsubscribeDiskFreSpaceEvent = () => diskEvent.Unsubscribe(subscriptionId);
    }

    protected override void HandleDataEvent(int clientId)
    {
        switch (clientId)
        {
            case 1:
                UpdateDiskFreeSpaceStatus();
                break;
            // _levelEvent is set, and id 2 subscribed, only when the provider gave a settings data
            // event.
            case 2:
                // Only a changed level is copied to the view model and the settings element.
                if (AccessLevelSetting != _levelEvent.Data)
                {
                    AccessLevelSetting = _levelEvent.Data;
                    _settingsElement.AccessLevelSetting = AccessLevelSetting;
                }
                break;
        }
    }

    private void UpdateDiskFreeSpaceStatus()
    {
        if (!Property.IsEnabled || _getStorageCapacity == null)
        {
            DiskFreeSpaceInGb = "Unknown";
            return;
        }

        uint typicalFileSize = Property.Value.Raw;
        ulong maximumFileCount = _getStorageCapacity();
        // The product is formed as ulong before the division. For example, 512 files of 20 MiB
        // give 10737418240 bytes, divided by 1073741824 to show "10.000 GB  / 512 files".
        double freeSpace = maximumFileCount * typicalFileSize / (double) (1024 * 1024 * 1024);
        DiskFreeSpaceInGb = $"{freeSpace:F3} GB  / {maximumFileCount} files";
    }
}
