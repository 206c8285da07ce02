/*
 * Presents a camera's set-time property as a setting with a button that writes the PC's local
 * clock into it, and exposes a separate current-time setting unchanged through
 * CurrentTimeProperty. The button's enabled state follows the property's read-only flag and is
 * re-announced whenever the base class swaps in a new camera property.
 */
namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    using System;
    using CaptureEngine.Contract;
    using P1Infrastructure.DataEventStorage;
    using P1WindowsFoundation;

    internal class SyncTimeCameraSettingViewModel : CameraSettingViewModel<string>
    {
        public SyncTimeCameraSettingViewModel(ICameraProperty<string> setTimeProperty, string propertyId, CameraSettingViewModel<string> currentTimeProperty,
            SettingsElement settingsElement, DataEventStorage dataEventStorage, DataEventStorage accessLevelStorage, string cameraId, string settingsGroupName)
            : base(setTimeProperty, propertyId, false, null, settingsElement, dataEventStorage, accessLevelStorage, cameraId, settingsGroupName)
        {
            // The tooltip holds the raw value the property had at construction and is not
            // refreshed afterwards.
            this.Tooltip = setTimeProperty.Value.Raw;
            this.CurrentTimeProperty = currentTimeProperty;
        }

        public CameraSettingViewModel<string> CurrentTimeProperty { get; }

        public string ButtonText
        {
            get
            {
                return "Sync To PC";
            }
        }

        public void OnButtonPressAction()
        {
            // Seconds are dropped and the hour uses the 24-hour clock, so 14:05:59 local time is
            // sent as 14:05.
            var timeString = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            this.Property.SetValue(timeString);
        }

        public bool IsButtonEnabled
        {
            get
            {
                return !this.Property.IsReadOnly;
            }
        }

        /// <summary>
        /// IsButtonEnabled reads this.Property, so bindings must re-read it after a replacement.
        /// </summary>
        protected override void OnCameraPropertyReplaced()
        {
            NotifyOfPropertyChange(nameof(IsButtonEnabled));
        }
    }
}
