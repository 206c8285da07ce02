/*
 * Links one camera property to the settings data event system. The constructor seeds a
 * SettingsDataEvent<T> with the camera's current raw value, under a key made of the id and the
 * name with spaces removed. It registers the event in storage when the element is persistent. It
 * then subscribes through a DataEventDispatcher built on Dispatcher at Normal priority.
 * HandleDataEvent raises OnChangeValue with the event's data when it differs from the camera's
 * current value. SelectedValue writes into the same event's data.
 */
using CaptureEngine.Contract;
using static iXFlight.EventGroups.UiConfigurationEventGroup;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.Logging;
using System;
using System.Diagnostics.CodeAnalysis;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "This enum will replace that")]
    internal class SettingsCameraProperty<T> : BaseSettingsCameraProperty
    {
        #region Fields

        private T _selectedValue;

        private readonly SettingsDataEvent<T> _dataEvent;

        private ICameraProperty<T> _property;

        private readonly DataEventDispatcher _dataEventDispatcher;

        #endregion Fields

        #region Constructors

        public SettingsCameraProperty(string name, ICameraProperty<T> cameraProperty, SettingsElement element, DataEventStorage storage, DataEventStorage accessLevelStorage, string id, string settingsGroupName)
        {
            CameraProperty = cameraProperty;

            // A null string value becomes empty, so string properties never seed the event with
            // null; other types keep a null raw value.
            var value = CameraProperty.Value.Raw;
            if (value == null && typeof(T) == typeof(string))
            {
                value = (T)(object)string.Empty;
            }

            //Replace all white space and replace Serial with CameraSerial.
            if (name == CaptureConstants.CameraSettings.Serial)
            {
                name = CaptureConstants.CameraSettings.CameraSerial;
            }

            // Example: id "Cam1" and name "Exposure Time" give the key "Cam1ExposureTime"; a
            // Serial name becomes CameraSerial before spaces are removed.
            name = name.Replace(" ", "");

            _dataEvent = new SettingsDataEvent<T>($"{id}{name}", value, element.AccessLevelSetting, accessLevelStorage, id);

            //No need to store in settings.json
            if (element.IsPersistent)
            {
                // Non-persistent elements still get an event, it is just not stored; a null
                // storage also skips registration.
                storage?.RegisterDataEvent(_dataEvent, $"{id}{name}", settingsGroupName);
            }

            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher, System.Windows.Threading.DispatcherPriority.Normal);
            _dataEvent.Subscribe(_dataEventDispatcher);
        }

        #region Users

        internal void SetAccessLevel(int level)
        {
            if (_dataEvent != null)
            {
                // Sets the level on the event itself; AccessLevelSetting reads it back from there.
                _dataEvent.Level = (SettingAccessLevels)level;
            }
        }

        #endregion Users

        #endregion Constructors

        #region Methods

        public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            try
            {
                // The null check on the raw value guards the Equals call below; read-only
                // properties never raise OnChangeValue.
                if (IsTerminating || CameraProperty == null || CameraProperty.Value.Raw == null || CameraProperty.IsReadOnly)
                {
                    return;
                }

                // A change that carries the value the camera already has raises nothing.
                if (!CameraProperty.Value.Raw.Equals(_dataEvent.Data))
                {
                    OnChangeValue?.Invoke(this, _dataEvent.Data);
                }
            }
            catch (Exception e)
            {
                // Exceptions from subscribers are logged and not rethrown, so they do not leave
                // HandleDataEvent.
                Logger.LogError("CameraProperty: failed invoking OnChangeValue. " + e.Message);
            }
        }

        #endregion Methods

        #region Events

        public event EventHandler<T> OnChangeValue;

        #endregion Events

        #region Properties

        public ICameraProperty<T> CameraProperty
        {
            get { return _property; }
            set { Set(ref _property, value); }
        }

        public SettingAccessLevels AccessLevelSetting
        {
            get { return _dataEvent.Level; }
        }

        public T SelectedValue
        {
            get { return _selectedValue; }
            internal set
            {
                Set(ref _selectedValue, value);
                // Setting the property also writes the event's data, so the local copy and the
                // event hold the same value.
                _dataEvent.Data = value;
            }
        }

        #endregion Properties
    }
}
