/*
 * Binds two checkboxes to the bool exclusion settings passed in, reading and writing their camera
 * properties directly. Each checkbox property re-raises change notification whenever its setting
 * view model raises PropertyChanged.
 */
using Caliburn.Micro;
using EngineUtils;
using P1WindowsFoundation.Views.UiUtils;
using System.Windows;
using iXFlight.EventGroups;
using CaptureEngine.Contract;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    internal class RestoreToDefaultDialogViewModel : PropertyChangedBase
    {
        readonly SelectableCameraSettingViewModel<bool> _excludeNetwork;
        readonly SelectableCameraSettingViewModel<bool> _excludeWB;

        public RestoreToDefaultDialogViewModel(SelectableCameraSettingViewModel<bool> excludeNetwork, SelectableCameraSettingViewModel<bool> excludeWb)
        {
            _excludeNetwork = excludeNetwork;
            _excludeWB = excludeWb;
            // The handler receives this dialog as its second argument instead of capturing this.
            // Any property change on the setting re-raises NetIsChecked, not only value changes.
            WeakEventHandler.PropertyChanged(this._excludeNetwork, this, (prop, a, args) =>
            {
                a.NotifyOfPropertyChange(nameof(NetIsChecked));
            });

            WeakEventHandler.PropertyChanged(this._excludeWB, this, (prop, b, args) =>
            {
                b.NotifyOfPropertyChange(nameof(WBIsChecked));
            });
        }

        public bool NetIsChecked
        {
            get
            {
                // No field is stored here; the checkbox always reflects the camera property's
                // current raw value.
                return this._excludeNetwork.Property.Value.Raw;
            }
            set
            {
                // Writes straight to the camera. The displayed state updates only when the setting
                // view model reports the change back.
                this._excludeNetwork.Property.SelectValue(value);
            }
        }

        public bool WBIsChecked
        {
            get
            {
                return this._excludeWB.Property.Value.Raw;
            }
            set
            {
                this._excludeWB.Property.SelectValue(value);
            }
        }
    }
}
