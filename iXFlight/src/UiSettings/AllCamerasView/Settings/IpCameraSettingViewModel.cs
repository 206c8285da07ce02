/*
 * Exposes a string camera property as an IPAddress for an address editor, converting in both
 * directions with IPAddressHelper. Each property replacement hooks the new property, so raw value
 * changes raise IpValue again on the UI thread.
 */
using System.Net;
using CaptureEngine.Contract;
using EngineUtils;
using iXFlight.EventGroups;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;

namespace iXFlight.UiSettings.AllCamerasView.Settings;

class IpCameraSettingViewModel : CameraSettingViewModel<string>
{
    public IpCameraSettingViewModel(ICameraProperty<string> property, string propertyId, bool isInGroup, 
        DataEvent<SyncedCameraProperty> syncedCameraProperty, SettingsElement settingsElement, 
        DataEventStorage dataEventStorage, DataEventStorage accessLevelStorage, string cameraId, string settingsGroupName) 
        : base(property, propertyId, isInGroup, syncedCameraProperty, settingsElement, dataEventStorage, accessLevelStorage, cameraId, settingsGroupName)
    {
    }

    protected override void OnCameraPropertyReplaced()
    {
        base.OnCameraPropertyReplaced();
        // The handler takes the view model as @this and only reacts to changes of Value.
        WeakEventHandler.PropertyChanged<ICameraProperty<string>, IpCameraSettingViewModel>(Property, this, (m, @this, args) =>
        {
            if (args.PropertyName == nameof(Property.Value))
            {
                Caliburn.Micro.Execute.BeginOnUIThread(() => @this.NotifyOfPropertyChange(nameof(IpValue)));
            }
        });

        // Raised at once so the editor shows the new property's address.
        NotifyOfPropertyChange(nameof(IpValue));
    }

    public IPAddress IpValue
    {
        get
        {
            return IPAddressHelper.ConvertFromString(Property.Value.Raw);
        }
        set
        {
            string ip = IPAddressHelper.ConvertToString(value);
            // Input that does not convert is dropped; unlike SettingsValue, no range check or undo
            // value is involved.
            if (ip != null)
                Property.SetValue(ip);
        }
    }
}
