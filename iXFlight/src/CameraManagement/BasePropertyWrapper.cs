/*
 * Group-sync observers that sit between one camera property and a group: when the camera's
 * property reports a new Value, its raw value goes to the group's applyToAll callback, and
 * TrySetValue pushes a group value back into the property. A group value given before any property
 * arrives is held and applied when OnPropertyReplaced delivers one. The two generic classes take
 * the same steps, one for selectable and one for plain properties; BasePropertyWrapper carries the
 * ids and a Cleanup hook for detaching.
 */
using System;
using AppEngine.Contract;

namespace iXFlight.CameraManagement
{
    /// <summary>
    /// Common base holding the ids a wrapper was created for; Cleanup detaches from the current
    /// property's change events.
    /// </summary>
    internal abstract class BasePropertyWrapper
    {
        public abstract void Cleanup();
        public BasePropertyWrapper(string propertyId, string cameraId)
        {
            PropertyId = propertyId;
            CameraId = cameraId;
        }
        public string PropertyId { get; }
        public string CameraId { get; }
    }

    /// <summary>
    /// This is a property observer that is common for a group. The _value_ can be set at creation
    /// and can be reset by ApplyGroupToAll
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class SelectablePropertyWrapper<T> : BasePropertyWrapper, IAppSelectableCameraPropertyObserver<T>
    {
        /// <summary>
        /// Pending group value and its flag, set when TrySetValue runs before any property is
        /// attached; the last call wins, e.g. TrySetValue(2) then TrySetValue(4) later applies 4.
        /// </summary>
        private T? _initialGroupValue;
        private bool _shouldInitializeByGroupValue;
        /// <summary>
        /// Callback receiving this camera's raw value whenever its Value changes.
        /// </summary>
        private readonly Action<T> _applyToAll;
        private CaptureEngine.Contract.ISelectableCameraProperty<T>? _cameraProperty;

        public SelectablePropertyWrapper(string propertyId, string cameraId, Action<T> applyToAll) : base(propertyId, cameraId)
        {
            _applyToAll = applyToAll;
        }

        /// <summary>
        /// Changes to other members of the property object are ignored; only a Value change is
        /// forwarded.
        /// </summary>
        private void OnPropertyValueChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
                return;
            _applyToAll(_cameraProperty!.Value.Raw);
        }

        /// <summary>
        /// Skips disabled or read-only properties with a debug log instead of an error; any other
        /// failure of SelectValue is shown to the user and logged as a warning.
        /// </summary>
        public void TrySetValue(T groupValue)
        {
            if (_cameraProperty == null)
            {
                _shouldInitializeByGroupValue = true;
                _initialGroupValue = groupValue;
                return;
            }

            try
            {
                if (!_cameraProperty.IsEnabled || _cameraProperty.IsReadOnly)
                {
                    P1Infrastructure.Logging.Logger.LogDebug($"Sync: {CameraId} skipping group value (readonly or disabled) {_cameraProperty.PropertyName}={groupValue}");
                    return;
                }
                _cameraProperty.SelectValue(groupValue);
                P1Infrastructure.Logging.Logger.LogDebug($"Sync: {CameraId} applying group value {_cameraProperty.PropertyName}={groupValue}");
            }
            catch (Exception ex)
            {
                // Rechecks state after the failure: if the property is disabled or read-only by
                // now, the failure is only logged at debug level.
                if (!_cameraProperty.IsEnabled || _cameraProperty.IsReadOnly)
                {
                    P1Infrastructure.Logging.Logger.LogDebug($"Sync: {CameraId} group value fasiled (readonly or disabled) {_cameraProperty.PropertyName}={groupValue}");
                    return;
                }
                PopupMessage.Show(
                    "Grouping Error",
                    $"Failed setting {CameraId} {_cameraProperty.PropertyName} to {groupValue}");
                P1Infrastructure.Logging.Logger.LogWarning($"Sync: {_cameraProperty.PropertyName} - applying group value !!!FAILED!!! - {ex.Message}");
            }
        }

        public override void Cleanup()
        {
            if (_cameraProperty != null)
                _cameraProperty.PropertyChanged -= OnPropertyValueChanged;
        }

        /// <summary>
        /// Valid only after a property has been attached; before that the null-forgiving access
        /// throws.
        /// </summary>
        public T Value => _cameraProperty!.Value.Raw;

        /// <summary>
        /// Moves the change subscription from the old property to the new one; a null property
        /// leaves the wrapper detached.
        /// </summary>
        public void OnPropertyReplaced(CaptureEngine.Contract.ISelectableCameraProperty<T>? cameraProperty)
        {
            if (_cameraProperty != null)
                _cameraProperty.PropertyChanged -= OnPropertyValueChanged;
            _cameraProperty = cameraProperty;
            if (_cameraProperty != null)
            {
                // The pending value is applied before subscribing, so a change raised
                // synchronously by that apply is not forwarded to applyToAll; the flag is cleared
                // even when the apply failed.
                if (_shouldInitializeByGroupValue)
                {
                    TrySetValue(_initialGroupValue!);
                    _shouldInitializeByGroupValue = false;
                }
                _cameraProperty.PropertyChanged += OnPropertyValueChanged!;
            }
        }
    }

    /// <summary>
    /// This is a property observer that is common for a group. The _value_ can be set at creation
    /// and can be reset by ApplyGroupToAll
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class PropertyWrapper<T> : BasePropertyWrapper, IAppCameraPropertyObserver<T>
    {
        private T? _initialGroupValue;
        private bool _shouldInitializeByGroupValue;
        private CaptureEngine.Contract.ICameraProperty<T>? _cameraProperty;
        private readonly Action<T> _applyToAll;

        public PropertyWrapper(string propertyId, string cameraId, Action<T> applyToAll) : base(propertyId, cameraId)
        {
            _applyToAll = applyToAll;
        }

        private void OnPropertyValueChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Value")
                return;
            _applyToAll(_cameraProperty!.Value.Raw);
        }

        /// <summary>
        /// Unlike the selectable wrapper there is no enabled or read-only check: any SetValue
        /// failure shows a popup and logs a warning.
        /// </summary>
        public void TrySetValue(T groupValue)
        {
            if (_cameraProperty == null)
            {
                _shouldInitializeByGroupValue = true;
                _initialGroupValue = groupValue;
                return;
            }

            try
            {
                _cameraProperty.SetValue(groupValue);
                P1Infrastructure.Logging.Logger.LogDebug($"Sync: {_cameraProperty.PropertyName} - applying group value");
            }
            catch (Exception ex)
            {
                PopupMessage.Show(
                    "Grouping Error",
                    $"Failed setting {CameraId} {_cameraProperty.PropertyName} to {groupValue}");
                P1Infrastructure.Logging.Logger.LogWarning($"Sync: {_cameraProperty.PropertyName} - applying group value !!!FAILED!!! - {ex.Message}");
            }
        }

        public override void Cleanup()
        {
            if (_cameraProperty != null)
                _cameraProperty.PropertyChanged -= OnPropertyValueChanged;
        }

        public T Value => _cameraProperty!.Value.Raw;

        /// <summary>
        /// Same handover as the selectable wrapper: unsubscribe, swap, apply the pending value,
        /// then subscribe.
        /// </summary>
        public void OnPropertyReplaced(CaptureEngine.Contract.ICameraProperty<T>? cameraProperty)
        {
            if (_cameraProperty != null)
                _cameraProperty.PropertyChanged -= OnPropertyValueChanged;
            _cameraProperty = cameraProperty;
            if (_cameraProperty != null)
            {
                if (_shouldInitializeByGroupValue)
                {
                    TrySetValue(_initialGroupValue!);
                    _shouldInitializeByGroupValue = false;
                }
                _cameraProperty.PropertyChanged += OnPropertyValueChanged!;
            }
        }
    }
}
