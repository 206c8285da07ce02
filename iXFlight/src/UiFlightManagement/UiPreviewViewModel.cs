/*
 * Closable view model for the preview pane. It stores the settings view given at construction and
 * opens it through GoToView when OnSettings is called.
 */
using Caliburn.Micro;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1WindowsFoundation.KeyboardManager;
using P1WindowsFoundation.Window;

namespace iXFlight.UiFlightManagement
{
    internal class UiPreviewViewModel : ClosableViewModel
    {
        private PropertyChangedBase _settingsView;
        public UiPreviewViewModel(PropertyChangedBase settingsView,
            CaptureEngineEvents captureEngineEvents,
            CameraSystemSettingsEventGroup cameraSystemsettingsEvents,
            DataEvent<string> previewCameraPositionSelector,
            DataEvent<string> currentSkinName,
            TriggerEvent requestTrigger,
            DataEvent<bool> markedBad
        ) : base("Close")
        {
            _settingsView = settingsView;
        }
        public void OnSettings()
        {
            GoToView(_settingsView);
        }
        public ExposureControlViewModel ExposureControl { get; }
    }
}
