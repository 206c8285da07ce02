/*
 * Binds one string data object to a settings editor, keeping a one-step undo value and its access
 * level. Edits through SettingsValue or OnSetToDefault save the old string in _previous and enable
 * undo, and OnUndo writes it back and clears it. When the object's event is a
 * SettingsDataEvent<string>, the constructor subscribes to its access-level event, so signals
 * refresh the shown value and level.
 */
using System;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;

namespace iXFlight.UiSettings.DataObjectSettings
{
    class SettingsStringViewModel : SettingsDataObjectBase<SettingsStringView>
    {
        public SettingsStringViewModel(IStringDataObject dataObject) : base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;
            Title = SettingsName;
            if(_dataObject.DataEventBase is SettingsDataEvent<string> sdEvent)
            {
                _levelEvent = sdEvent.AccessLevelEvent;
                _levelEvent.Subscribe(DataEventHandler);
                AccessLevelSetting = sdEvent.Level; ;
            }
        }
        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange("SettingsValue");
            // The level is copied from the event only when it differs from the current one.
            if (AccessLevelSetting != _levelEvent.Data)
            {
                AccessLevelSetting = _levelEvent.Data;

            }
        }
        public override void OnSetToDefault()
        {
            // The current string is saved before the reset so the reset can be undone and compared
            // afterwards.
            _previous = _dataObject.ValueAsString;
            IsUndoMenuItemEnabled = true;
            _dataObject.DataEventBase.SetToDefault();
            HasValueChanged();
        }
        public override void OnUndo()
        {
            // Undo holds one step only: once it has run, or before any edit, this returns without
            // change.
            if (_previous == null) return;
            _dataObject.ValueAsString = _previous;
            _previous = null;
            IsUndoMenuItemEnabled = false;
            NotifyOfPropertyChange("SettingsValue");
        }
        public override void OnChangeSettingLevel(int level)
        {
            if (_dataObject.DataEventBase is SettingsDataEvent<string> sdEvent)
            {
                // The int is cast straight to the enum, with no range check here.
                sdEvent.Level = (UiConfigurationEventGroup.SettingAccessLevels)level;
                AccessLevelSetting = sdEvent.Level;

            }
        }
        public string SettingsName{get => _dataObject.Name;}
        //----------------------------------------------------------------------
        public virtual string SettingsValue
        {
            get => _dataObject.ValueAsString;
            set
            {
                // The old string is saved before writing, so HasValueChanged compares old and new;
                // writing "a" over "a" leaves HasChanged as it was.
                _previous = _dataObject.ValueAsString;
                IsUndoMenuItemEnabled = true;
                _dataObject.ValueAsString = value;
                NotifyOfPropertyChange("SettingsValue");
                HasValueChanged();
            }
        }
        public override bool GroupIsEnabled
        {
            get => base.GroupIsEnabled;
            set
            {
                base.GroupIsEnabled = value;
                // Changing group enablement re-raises SettingsValue and resyncs the access level.
                DataEventSignalled();
            }
        }
        public void HasValueChanged()
        {
            // This only ever sets the flag and never clears it, so an undo leaves HasChanged true.
            if(_previous != _dataObject.ValueAsString)
            {
                HasChanged = true;
            }
        }
        //----------------------
        private IStringDataObject _dataObject;
        private string _previous;
        private DataEvent<UiConfigurationEventGroup.SettingAccessLevels> _levelEvent;
    }
}
