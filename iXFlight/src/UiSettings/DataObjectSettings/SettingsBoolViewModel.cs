using static iXFlight.EventGroups.UiConfigurationEventGroup;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;
using System;

namespace iXFlight.UiSettings.DataObjectSettings
{
    /// <summary>
    /// Settings row for a boolean data object, with set-to-default, one-step undo and per-setting
    /// access level.
    /// </summary>
    internal class SettingsBoolViewModel : SettingsDataObjectBase<SettingsBoolView>
    {
        private IBoolDataObject _dataObject;
        private bool _previous;
        private DataEvent<SettingAccessLevels> _levelEvent;
     
        public SettingsBoolViewModel(IBoolDataObject dataObject) : base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;
            _previous = _dataObject.Value;

            Title = SettingsName;

            // if _view is already shown, get information about possible SettingsAccessLevelChanges
            if (dataObject.DataEventBase is SettingsDataEvent<bool> dataEvent)
            {
                _levelEvent = dataEvent.AccessLevelEvent;
                // Only SettingsDataEvent<bool> sources get a level event. For any other source
                // _levelEvent stays null and DataEventSignalled would throw.
                _levelEvent.Subscribe(DataEventHandler);
                AccessLevelSetting = dataEvent.Level;
            }
        }

        /// <summary>
        /// any dataEvent will end here
        /// </summary>
        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange("SettingsValue");
            // The access level is assigned only when it differs, which avoids raising change
            // notifications for equal values.
            if(AccessLevelSetting != _levelEvent.Data)
            {
                AccessLevelSetting = _levelEvent.Data;
            }
        }

        /// <summary>
        /// set to Default BUTTON pressed, undo is possible
        /// </summary>
        public override void OnSetToDefault()
        {
            // The value is saved before the reset so one undo can restore it.
            _previous = _dataObject.Value;
            IsUndoMenuItemEnabled = true;
            _dataObject.DataEventBase.SetToDefault();
            HasValueChanged();
        }

        /// <summary>
        /// undo BUTTON pressed
        /// </summary>
        public override void OnUndo()
        {
            // Undo goes back only one step and then disables itself.
            _dataObject.Value = _previous;
            IsUndoMenuItemEnabled = false;
            NotifyOfPropertyChange("SettingsValue");
        }

        public override void OnChangeSettingLevel( int level)
        {
            if (_dataObject.DataEventBase is SettingsDataEvent<bool> dataEvent)
            {
                // The int is cast to the enum unchecked, so an out-of-range number is stored as
                // is.
                dataEvent.Level = (SettingAccessLevels)level;
                AccessLevelSetting = dataEvent.Level;
            }
        }

        /// <summary>
        /// Checks whether the actual value differs from the last stored
        /// so that it can be determined that a save is necessary
        /// </summary>
        public void HasValueChanged()
        {
            // see if the value has changed
            // if so, this has to be saved in any case
            if (_previous != _dataObject.Value)
            {
                // HasChanged is only ever set here, never cleared, so undoing back to the old
                // value still leaves it true.
                HasChanged = true;
            }
        }

        public string SettingsName => _dataObject.Name;
        public bool SettingsValue
        {
            get
            {
                return _dataObject.Value;
            }
            set
            {
                // Every edit replaces the undo point, so undo returns only to the value just
                // before the latest change.
                _previous = _dataObject.Value;
                IsUndoMenuItemEnabled = true;
                _dataObject.Value = value;
                NotifyOfPropertyChange("SettingsValue");
                HasValueChanged();
            }
        }

        public override bool GroupIsEnabled {
            get => base.GroupIsEnabled;
            set
            {
                base.GroupIsEnabled = value;
                // Refreshes the value and access level after the group's enabled state changes.
                DataEventSignalled();
            }
        }
    }
}
