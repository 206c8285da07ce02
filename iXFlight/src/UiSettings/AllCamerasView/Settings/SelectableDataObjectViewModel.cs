/*
 * Presents a list data object as a settings entry: the current value as a string, plus a list of
 * string choices. Before each edit or reset it saves the old value so one step can be undone. It
 * keeps the access level of the underlying SettingsDataEvent in step between the event, this view
 * model and the SettingsElement. The constructor picks up the event's level and subscribes to its
 * level event, and DataEventSignalled copies any level difference back. OnChangeSettingLevel
 * writes a level chosen here into the event. OverrideSettingsList replaces the choices shown
 * without touching the data object.
 */
using static iXFlight.EventGroups.UiConfigurationEventGroup;
using iXFlight.UiSettings.DataObjectSettings;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;
using System;
using System.Collections.Generic;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    internal class SelectableDataObjectViewModel :
        SettingsDataObjectBase<SelectableDataObjectView>, IIsAdvancedSetting
    {
        #region Fields

        /// <summary>
        /// Replacement choices set by OverrideSettingsList; while null, SettingsList falls back to
        /// the data object's own list.
        /// </summary>
        private List<string> _settingsList;

        private readonly IListDataObject _dataObject;

        /// <summary>
        /// Value from before the last edit or reset; null means there is nothing to undo. Only one
        /// step is kept, so a second edit overwrites it.
        /// </summary>
        private string _previous;

        private readonly SettingsElement _settingsElement;

        /// <summary>
        /// Access level event of the underlying SettingsDataEvent; it stays null when the data
        /// event is not one of the four element types tested below.
        /// </summary>
        private DataEvent<SettingAccessLevels> _levelEvent;

        #endregion Fields

        public bool IsValueListEnabled { get; } = true;

        #region Constructors

        public SelectableDataObjectViewModel(IListDataObject dataObject, SettingsElement settingsElement)
            : base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;
            Title = dataObject.Name;

            _settingsElement = settingsElement;

            // Get the DataEvent<SettingAccessLevels> that's used when the UI gets reconstructed
            // Doing so, we intentionally omit this for a StringValueList as this is a standard windows control
            // and can't really fit into our categories of entities (well, IsValueList would possibly work out OK too)
            dynamic x = null;
            // Only SettingsDataEvent of int, string, double or uint is recognised; any other event
            // type leaves x null and skips the access level wiring. x is dynamic so
            // AccessLevelEvent and Level can be read without naming the element type.
            if (dataObject.DataEventBase is SettingsDataEvent<int>)
            {
                x = (dataObject.DataEventBase as SettingsDataEvent<int>);
            }
            else if (dataObject.DataEventBase is SettingsDataEvent<string>)
            {
                x = (dataObject.DataEventBase as SettingsDataEvent<string>);
            }
            else if (dataObject.DataEventBase is SettingsDataEvent<double>)
            {
                x = (dataObject.DataEventBase as SettingsDataEvent<double>);
            }
            else if (dataObject.DataEventBase is SettingsDataEvent<uint>)
            {
                x = (dataObject.DataEventBase as SettingsDataEvent<uint>);
            }

            if (x != null)
            {
                _levelEvent = x.AccessLevelEvent;
                _levelEvent.Subscribe(DataEventHandler);

                // The level is read from the event and copied to the element, so the element
                // follows the event and not the reverse.
                AccessLevelSetting = x.Level;

                // keep element synced
                _settingsElement.AccessLevelSetting = AccessLevelSetting;
            }
        }

        #endregion Constructors

        #region Methods

        protected override void DataEventSignalled()
        {
            // The value is re-announced on every signal, whether or not the access level differs.
            NotifyOfPropertyChange(nameof(SettingsValue));

            // Access Level changed but no property did
            // Might potentially catch up changes to '_settingsElement.AccessLevelSetting'
            // by somebody else
            if (AccessLevelSetting != _levelEvent.Data)
            {
                AccessLevelSetting = _levelEvent.Data;

                // keep element synced
                _settingsElement.AccessLevelSetting = AccessLevelSetting;
            }
        }

        public override void OnSetToDefault()
        {
            // Saved before resetting so OnUndo can bring back the value the user had.
            _previous = _dataObject.ValueAsString;
            IsUndoMenuItemEnabled = true;

            _dataObject.DataEventBase.SetToDefault();
        }

        public override void OnUndo()
        {
            // Null means nothing changed since the last undo, so there is nothing to restore.
            if (_previous == null)
            {
                return;
            }

            _dataObject.ValueAsString = _previous;
            // Cleared so a second undo does nothing.
            _previous = null;
            IsUndoMenuItemEnabled = false;
            NotifyOfPropertyChange(nameof(SettingsValue));
        }

        /// <summary>
        /// Called when the sender changes the level
        /// We need to change our entity and notify our UI
        /// </summary>
        /// <param name="level"></param>
        public override void OnChangeSettingLevel(int level)
        {
            // Same type test as in the constructor; for an unrecognised event type the level
            // request is ignored.
            dynamic x = null;

            if (_dataObject.DataEventBase is SettingsDataEvent<int>)
            {
                x = (_dataObject.DataEventBase as SettingsDataEvent<int>);
            }
            else if (_dataObject.DataEventBase is SettingsDataEvent<string>)
            {
                x = (_dataObject.DataEventBase as SettingsDataEvent<string>);
            }
            else if (_dataObject.DataEventBase is SettingsDataEvent<double>)
            {
                x = (_dataObject.DataEventBase as SettingsDataEvent<double>);
            }
            else if (_dataObject.DataEventBase is SettingsDataEvent<uint>)
            {
                x = (_dataObject.DataEventBase as SettingsDataEvent<uint>);
            }

            if (x != null)
            {
                // The int is cast to SettingAccessLevels, then read back from the event, so the
                // view model and element hold the level the event keeps.
                x.Level = (SettingAccessLevels)level;
                AccessLevelSetting = x.Level;

                // keep element synced
                _settingsElement.AccessLevelSetting = AccessLevelSetting;
            }
        }

        #endregion Methods

        #region Users

        /// <summary>
        /// Swaps the choices shown without changing the data object; passing null brings back the
        /// data object's own list. SettingsValue is also announced so bindings re-read the current
        /// value against the new list.
        /// </summary>
        public void OverrideSettingsList(List<string> settingList)
        {
            _settingsList = settingList;
            NotifyOfPropertyChange(nameof(SettingsList));
            NotifyOfPropertyChange(nameof(SettingsValue));
        }

        #endregion Users

        #region Properties

        public bool IsSetToDefaultMenuItemEnabled
        {
            get { return true; }
        }

        public List<string> SettingsList
        {
            get
            {
                return _settingsList ?? _dataObject.ValueAsStringList;
            }
        }

        public string SettingsValue
        {
            get
            {
                return _dataObject.ValueAsString;
            }
            set
            {
                // Every set saves the old value and enables undo, even when the new value equals
                // the old one.
                _previous = _dataObject.ValueAsString;
                IsUndoMenuItemEnabled = true;

                _dataObject.ValueAsString = value;
                NotifyOfPropertyChange(nameof(SettingsValue));
            }
        }

        public bool IsSectionStart { get; set; }

        public bool IsSectionEnd { get; set; }

        #endregion Properties
    }
}
