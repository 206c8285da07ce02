/*
 * Read-only display of a selectable camera setting as text: it prefers the value's presentation
 * string and falls back to the raw value. Both property hooks only refresh that text.
 */
using CaptureEngine.Contract;
using P1Infrastructure.Logging;
using iXFlight.EventGroups;
using P1Infrastructure.DataEventStorage;

namespace iXFlight.UiSettings.AllCamerasView.Settings;

class ReadOnlyCameraSelectableSettingViewModel<T> : SelectableCameraSettingViewModel<T>
    where T : System.IComparable<T>
{
    public ReadOnlyCameraSelectableSettingViewModel(ISelectableCameraProperty<T> property, string propertyId, SettingsElement settingsElement, 
        DataEventStorage dataEventStorage, DataEventStorage accessLevelStorage, string cameraId, string settingsGroupName)
        : base(property, propertyId, false, null, settingsElement, dataEventStorage, accessLevelStorage, cameraId, settingsGroupName)
    {
    }

    /// <summary>
    /// Neither hook calls the base method, so base work on replacement or change does not run for
    /// this type.
    /// </summary>
    protected override void OnCameraPropertyReplaced()
    {
        NotifyOfPropertyChange(nameof(SettingPresentationValue));
    }

    protected override void OnCameraPropertyChanged()
    {
        NotifyOfPropertyChange(nameof(SettingPresentationValue));
    }

    public virtual string SettingPresentationValue
    {
        get
        {
            if (Property.IsEnabled)
            {
                // Example: an empty presentation string with raw 42 shows "42", a null raw value
                // shows nothing, and a disabled property shows an empty string.
                if (Property.Value.PresentationString == null || Property.Value.PresentationString == "")
                {
                    if (Property.Value.Raw == null)
                        return null;
                    return Property.Value.Raw.ToString();
                }
                else
                    return Property.Value.PresentationString;
            }
            return "";
        }
      
    }

    public override void OnDebug()
    {
        base.OnDebug();
    }
}
