/*
 * Drives the restore-to-default button over a bool selectable camera property. Pressing it opens a
 * yes/no popup that embeds a dialog view model holding the two exclusion checkboxes. Only the Yes
 * answer writes to the camera property.
 */
using CaptureEngine.Contract;
using Caliburn.Micro;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using System.Windows;
using System.Windows.Controls;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    internal class RestoreToDefaultButtonViewModel : SelectableCameraSettingViewModel<bool>
    {
        private readonly RestoreToDefaultDialogViewModel _restoreDialog;

        public RestoreToDefaultButtonViewModel(ISelectableCameraProperty<bool> restoreToDefault, string propertyId, SelectableCameraSettingViewModel<bool> excludeNetwork, SelectableCameraSettingViewModel<bool> excludeWb, SettingsElement settingsElement, P1Infrastructure.DataEventStorage.DataEventStorage dataEventStorage, P1Infrastructure.DataEventStorage.DataEventStorage accessLevelStorage, string cameraId, string settingsGroupName) : base(restoreToDefault, propertyId, false, null, settingsElement, dataEventStorage, accessLevelStorage, cameraId, settingsGroupName)
        {
            // The dialog view model is built once here and reused every time the popup opens, so
            // checkbox state persists between openings.
            _restoreDialog = new RestoreToDefaultDialogViewModel(excludeNetwork, excludeWb);
        }

        public void OpenDialog()
        {
            // Yes selects true on the restore property, which asks the camera to restore. No runs
            // an empty callback and changes nothing.
            PopupMessage.ShowYesNoWithContent("Restore To Default", _restoreDialog, () =>
            {
                this.Property.SelectValue(true);
            }, () =>
            {
            });
        }
    }
}
