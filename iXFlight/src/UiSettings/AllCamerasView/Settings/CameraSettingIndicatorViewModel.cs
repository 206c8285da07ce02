/*
 * View model for a boolean camera setting shown as an on/off indicator. It refreshes Value
 * whenever the camera property changes.
 */
using CaptureEngine.Contract;
using iXFlight.EventGroups;
using P1Infrastructure.DataEventStorage;

namespace iXFlight.UiSettings.AllCamerasView.Settings;

class CameraSettingIndicatorViewModel : SelectableCameraSettingViewModel<bool>
{
    public CameraSettingIndicatorViewModel(ISelectableCameraProperty<bool> property, string propertyId, SettingsElement settingsElement, 
        DataEventStorage dataEventStorage, DataEventStorage accessLevelStorage, string cameraId, string settingsGroupName)
        : base(property, propertyId, false, null, settingsElement, dataEventStorage, accessLevelStorage, cameraId, settingsGroupName)
    {
    }

    protected override void OnCameraPropertyChanged()
    {
        base.OnCameraPropertyChanged();
        // Value is computed from the property, so it needs its own change notice here.
        NotifyOfPropertyChange(nameof(Value));
    }

    /// <summary>
    /// A disabled property reads as false whatever its raw value is.
    /// </summary>
    public bool Value => Property.IsEnabled ? Property.Value.Raw : false;
}
