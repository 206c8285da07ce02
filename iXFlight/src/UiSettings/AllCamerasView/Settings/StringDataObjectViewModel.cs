using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;
using System;
using System.Windows.Controls;
using static iXFlight.EventGroups.UiConfigurationEventGroup;
using iXFlight.UiSettings.DataObjectSettings;
using System.Windows.Threading;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
    /// <summary>
    /// View model for a free-text setting. It has single-step undo, and it tracks access level only
    /// when its data event is a SettingsDataEvent&lt;string&gt;.
    /// </summary>
    internal class StringDataObjectViewModel :
        SettingsDataObjectBase<StringDataObjectView>, IIsAdvancedSetting
    {
        #region Fields

        private readonly IStringDataObject _dataObject;

        private readonly SettingsElement _settingsElement;

        private string _previous;

        /// <summary>
        /// This is null for any other event type, and DataEventSignalled dereferences it without a
        /// check.
        /// </summary>
        private DataEvent<SettingAccessLevels> _levelEvent;

        #endregion Fields

        #region Constructors

        public StringDataObjectViewModel(IStringDataObject dataObject, SettingsElement settingsElement)
            : base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;
            _settingsElement = settingsElement;

            Title = SettingsName;

            // Get the DataEvent<SettingAccessLevels> that's used when the UI gets reconstructed
            // Doing so, we intentionally omit this for a StringValueList as this is a standard windows control
            // and can't really fit into our categories of entities (well, IsValueList would possibly work out OK too)
            if (_dataObject.DataEventBase is SettingsDataEvent<string> x)
            {
                _levelEvent = x.AccessLevelEvent;
                _levelEvent.Subscribe(DataEventHandler);

                AccessLevelSetting = x.Level;

                // keep element synced
                _settingsElement.AccessLevelSetting = AccessLevelSetting;
            }
        }

        #endregion Constructors

        #region Methods

        protected override void DataEventSignalled()
        {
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
            _previous = _dataObject.ValueAsString;
            IsUndoMenuItemEnabled = true;

            _dataObject.DataEventBase.SetToDefault();
            // The change is notified explicitly here, so the reset is shown even if the data event
            // does not raise a notification.
            NotifyOfPropertyChange(nameof(SettingsValue));
        }

        public override void OnUndo()
        {
            // Undo is a single step. After it runs, _previous is null and further Undo calls do
            // nothing.
            if (_previous == null)
            {
                return;
            }

            _dataObject.ValueAsString = _previous;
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
            // Level changes apply only to string-typed settings events. For other types the level
            // is left unchanged.
            if (_dataObject.DataEventBase is SettingsDataEvent<string> x)
            {
                x.Level = (SettingAccessLevels)level;
                AccessLevelSetting = x.Level;

                // keep element synced
                _settingsElement.AccessLevelSetting = AccessLevelSetting;
            }
        }

        #endregion Methods

        #region Properties

        public string SettingsName
        {
            get { return _dataObject.Name; }
        }
        public virtual string SettingsValue
        {
            get
            {
                return _dataObject.ValueAsString;
            }
            set
            {
                // Each edit replaces the undo value, so only the most recent change can be
                // reverted.
                _previous = _dataObject.ValueAsString;
                IsUndoMenuItemEnabled = true;

                _dataObject.ValueAsString = value;
                NotifyOfPropertyChange(nameof(SettingsValue));
            }
        }

        public bool IsSectionStart { get; set; }

        public bool IsSectionEnd { get; set; }

        public bool IsSetToDefaultMenuItemEnabled
        {
            get { return true; }
        }

        #endregion Properties
    }
}
