/*
 * Shows a camera property as text that the user cannot edit. Both the property-replaced and
 * property-changed hooks re-raise SettingPresentationValue, so the text stays current. The tooltip
 * reuses that same text.
 */
using CaptureEngine.Contract;
using Caliburn.Micro;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using System;
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    internal class ReadOnlyCameraSettingViewModel<T> : CameraSettingViewModel<T>
        where T : IComparable<T>
    {
        public ReadOnlyCameraSettingViewModel(ICameraProperty<T> property, string propertyId, SettingsElement settingsElement, P1Infrastructure.DataEventStorage.DataEventStorage dataEventStorage, P1Infrastructure.DataEventStorage.DataEventStorage accessLevelStorage, string cameraId, string settingsGroupName) : base(property, propertyId, false, null, settingsElement, dataEventStorage, accessLevelStorage, cameraId, settingsGroupName)
        {
        }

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
                // A disabled property shows an empty string rather than a stale value.
                if (!Property.IsEnabled)
                {
                    return "";
                }

                // Falls back to the raw value's ToString when the presentation string is null or
                // empty, for example a raw value of 42 with no presentation string shows "42". A
                // null raw value yields null.
                return Property.Value.PresentationString is null or "" ? Property.Value.Raw?.ToString() : Property.Value.PresentationString;
            }
        }

        /// <summary>
        /// No separate change notification is raised for Tooltip; it reads SettingPresentationValue
        /// each time it is asked.
        /// </summary>
        public override string Tooltip
        {
            get
            {
                return SettingPresentationValue;
            }
        }

        public override void OnDebug()
        {
            base.OnDebug();
        }
    }
}
