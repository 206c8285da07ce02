/*
 * Links one selectable camera property to the settings data event system, in the same way as
 * SettingsCameraProperty. The constructor keys a SettingsDataEvent<T> by the id plus the name with
 * spaces removed, and seeds it with the property's raw value. It stores the event when the element
 * is persistent and subscribes through a DataEventDispatcher. HandleDataEvent raises OnChangeValue
 * only when the event's data differs from the property's current value.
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
    internal class SettingsSelectableCameraProperty<T> : BaseSettingsCameraProperty
    {
        #region Fields

        private T _selectedValue;

        private readonly SettingsDataEvent<T> _dataEvent;

        private ISelectableCameraProperty<T> _property;

        private readonly DataEventDispatcher _dataEventDispatcher;


        #endregion Fields

        #region Constructors

        public SettingsSelectableCameraProperty(string name, ISelectableCameraProperty<T> selectableCameraProperty, SettingsElement element, DataEventStorage storage, DataEventStorage accessLevelStorage, string id, string settingsGroupName)
        {
            SelectableCameraProperty = selectableCameraProperty;

            // Unlike SettingsCameraProperty, a null raw value is passed on as is, even for
            // strings.
            var value = SelectableCameraProperty.Value.Raw;
            if (name == "StatusAction")
            {
                // Properties named "StatusAction" take their key from the element's setting name
                // instead. This lets several such properties under one id get distinct keys.
                name = element.SettingName.Replace(" ", "");
            }

            name = name.Replace(" ", "");

            // Example: id "Cam1" and setting name "Low Battery" turn "StatusAction" into the key
            // "Cam1LowBattery".
            _dataEvent = new SettingsDataEvent<T>($"{id}{name}", value, element.AccessLevelSetting, accessLevelStorage, id);
            if (element.IsPersistent)
            {
                storage.RegisterDataEvent(_dataEvent, $"{id}{name}", settingsGroupName);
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
                if (IsTerminating || SelectableCameraProperty == null || SelectableCameraProperty.Value.Raw == null || SelectableCameraProperty.IsReadOnly)
                {
                    return;
                }

                // A change that carries the value the property already has raises nothing.
                if (!SelectableCameraProperty.Value.Raw.Equals(_dataEvent.Data))
                {
                    OnChangeValue?.Invoke(this, _dataEvent.Data);
                }
            }
            catch (Exception e)
            {
                // Subscriber exceptions are logged and not rethrown.
                Logger.LogError("SelectableCameraProperty: failed invoking OnChangeValue. " + e.Message);
            }
        }

        #endregion Methods

        #region Events

        public event EventHandler<T> OnChangeValue;

        #endregion Events

        #region Properties

        public ISelectableCameraProperty<T> SelectableCameraProperty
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
                // Keeps the local copy and the event's data equal on every set.
                _dataEvent.Data = value;
            }
        }

        #endregion Properties
    }
}
