/*
 * Shows a string-valued setting as a path that the user can change by picking a folder or a file
 * in a WinForms dialog, and writes the choice back into the data object. Each change through
 * browsing, the SettingsValue setter or set-to-default first stores the old value in _previous.
 * OnUndo can then restore that one earlier value. When the data event is a
 * SettingsDataEvent<string>, its access-level event is subscribed, so each signal refreshes the
 * displayed value and the access level.
 */
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;
using System.IO;
using System.Windows.Forms;
using static iXFlight.EventGroups.UiConfigurationEventGroup;

namespace iXFlight.UiSettings.DataObjectSettings
{
    internal class SettingsBrowseViewModel : SettingsDataObjectBase<SettingsBrowseView>
    {
        /// <summary>
        /// Chooses whether OnBrowse shows a folder picker or an open-file dialog; any other value
        /// makes OnBrowse do nothing.
        /// </summary>
        public enum BrowserType { Folder, File };

        IStringDataObject _dataObject;
        /// <summary>
        /// Holds one step of undo history; null means there is nothing to restore.
        /// </summary>
        string _previous;
        DataEvent<SettingAccessLevels> _levelEvent;

        public SettingsBrowseViewModel(IStringDataObject dataObject) : base(dataObject.DataEventBase)
        {
            _dataObject = dataObject;
            Title = SettingsName;

            if (_dataObject.DataEventBase is SettingsDataEvent<string> settingsDataEvent)
            {
                _levelEvent = settingsDataEvent.AccessLevelEvent;
                _levelEvent.Subscribe(DataEventHandler);

                AccessLevelSetting = settingsDataEvent.Level;
            }
        }

        protected override void DataEventSignalled()
        {
            NotifyOfPropertyChange("SettingsValue");

            // The level is assigned only when it differs, so a signal that does not change the
            // level leaves AccessLevelSetting untouched.
            if (AccessLevelSetting != _levelEvent.Data)
            {
                AccessLevelSetting = _levelEvent.Data;
            }
        }

        public override void OnBrowse()
        {
            if (Type == BrowserType.Folder)
            {
                using var dlg = new FolderBrowserDialog();

                // The dialog is seeded only with an existing folder; otherwise it opens at its own
                // default location.
                if (System.IO.Directory.Exists(SettingsValue) == true)
                {
                    dlg.SelectedPath = SettingsValue;
                }

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Save previous value
                    _previous = _dataObject.ValueAsString;

                    SettingsValue = dlg.SelectedPath;
                }
            }
            else if (Type == BrowserType.File)
            {
                using var dlg = new OpenFileDialog();

                // For a file path such as C:\data\log.txt the dialog starts in C:\data, provided
                // that folder exists.
                if (System.IO.Directory.Exists(Path.GetDirectoryName(SettingsValue)) == true)
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(SettingsValue);
                }

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Save previous value
                    _previous = _dataObject.ValueAsString;

                    SettingsValue = dlg.FileName;
                }
            }
        }

        public override void OnUndo()
        {
            // Undo is a single step: after one undo, or before any change, _previous is null and
            // the call does nothing.
            if (_previous == null) { return; }

            _dataObject.ValueAsString = _previous;
            _previous = null;
            IsUndoMenuItemEnabled = false;
            NotifyOfPropertyChange("SettingsValue");
        }

        public override void OnSetToDefault()
        {
            // Save previous value
            _previous = _dataObject.ValueAsString;
            IsUndoMenuItemEnabled = true;

            // Set new value
            _dataObject.DataEventBase.SetToDefault();
            // Compares the default value with the stored old value, so HasChanged is set only if
            // resetting actually changed the value.
            HasValueChanged();
        }

        public override void OnChangeSettingLevel(int level)
        {
            if (_dataObject.DataEventBase is SettingsDataEvent<string> settingsDataEvent)
            {
                settingsDataEvent.Level = (SettingAccessLevels)level;
                AccessLevelSetting = settingsDataEvent.Level;
            }
        }

        public void HasValueChanged()
        {
            // This only ever raises HasChanged. For example, an old value of C:\a and a new value
            // of C:\b sets it, while reselecting C:\a leaves the flag as it was.
            if (_previous != _dataObject.ValueAsString)
            {
                HasChanged = true;
            }
        }

        public string SettingsName
        {
            get
            {
                return _dataObject.Name;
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
                // The old value is captured before the write, so a later OnUndo returns to the
                // value shown before this change.
                _previous = _dataObject.ValueAsString;
                IsUndoMenuItemEnabled = true;
                _dataObject.ValueAsString = value;
                NotifyOfPropertyChange("SettingsValue");
                HasValueChanged();
            }
        }

        public BrowserType Type { get; set; }
    }
}
