/*
 * Delegate signatures that take a settings data event, one of them also taking a camera settings
 * view model.
 */
using P1Infrastructure.DataEvents;
using System.Windows;

namespace iXFlight.UiSettings.AllCamerasView
{
    delegate void ApplyToAllCamerasDelegate(
        SettingsCameraViewModel cameraModel,
        DataEventBase dataEvent);

    delegate void ApplyToAllDataEventDelegate(DataEventBase dataEvent);
}
