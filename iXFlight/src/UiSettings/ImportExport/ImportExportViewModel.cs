/*
 * Backs one dialog that restores settings to default, imports them, or exports them, according to
 * the DialogType fixed at construction. The constructor fills OptionList with one checkbox per
 * storage group; each action turns the ticked options into a group-name-to-bool map and passes it,
 * with the persistent entries, to the shared DataEventStorageFile. An import first writes a silent
 * backup export into the config backup folder, and that folder's files later enable the
 * restore-from-backup action. The access-level storage is added alongside the main storage, and
 * HasAccess compares each entry's stored level with the current user level before a restore to
 * default.
 */
using iXFlight.EventGroups;
using static iXFlight.EventGroups.UiConfigurationEventGroup;
using iXFlight.Utils;
using VelvaTo.CameraSystem;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.DataObjects;
using P1Infrastructure.Logging;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using P1WindowsFoundation.Window;

namespace iXFlight.UiSettings.ImportExport
{
    internal class ImportExportViewModel : ClosableViewModel
    {
        /// <summary>
        /// Chooses which action button is visible, which headline is shown and which per-group
        /// default flag pre-ticks each option.
        /// </summary>
        public enum DialogType
        {
            Restore,
            Import,
            Export
        }

        /// <summary>
        /// Holds one option per storage group. The option text must match the storage group key,
        /// because it becomes the key of the map that actions send to the storage file.
        /// </summary>
        public BindableCollection<OptionViewModel> OptionList { get; private set; } = new BindableCollection<OptionViewModel>();
        /// <summary>
        /// These visibilities have private setters with no change notification, so the view only
        /// picks up values set before binding, or values raised explicitly as in OnActivateAsync.
        /// </summary>
        public Visibility IsRestoreToDefaultEnabled { get; private set; } = Visibility.Hidden;
        public Visibility IsImportEnabled { get; private set; } = Visibility.Hidden;
        public Visibility IsExportEnabled { get; private set; } = Visibility.Hidden;
        public Visibility IsRestoreToBackupEnabled { get; private set; } = Visibility.Hidden;

        /// <summary>
        /// Stamped with the running application's major, minor and build numbers, and shared by
        /// every import, export and restore in this dialog.
        /// </summary>
        private DataEventStorageFile _storageFile = new DataEventStorageFile(SemanticVersion.Version.Major, SemanticVersion.Version.Minor,
                                                                             SemanticVersion.Version.Build);


        /// <summary>
        /// Overwritten with an empty string on activation, so this initial text is replaced before
        /// the dialog is shown.
        /// </summary>
        private string _message = "Result";
        private string _popupWindowTitle = "";

        private readonly CameraSystemSettingsEventGroup _cameraSystemSettingsEventGroup;
        /// <summary>
        /// Name of the storage group holding camera settings; CheckCameraSystemConfiguration looks
        /// up the option with this name, so it must match one of the storage group keys.
        /// </summary>
        private readonly string _cameraSettingsGroup;

        readonly P1Infrastructure.DataEventStorage.DataEventStorage _storage;
        private readonly P1Infrastructure.DataEventStorage.DataEventStorage _accessLevelStorage;
        private readonly ImportExportViewModel.DialogType _dialogType;
        private readonly DataEvent<SettingAccessLevels> _accessLevelDataEvent;

        public string HeadlineText { get; private set; }

        public string Message
        {
            get => _message;
            set => Set(ref _message, value);
        }

        /// <summary>
        /// Backups are written to and searched in the application's config backup folder, the same folder
        /// DeleteOldFiles prunes.
        /// </summary>
        private readonly string _backupFolder = ((App)Application.Current).ConfigBackupFolder;

        /// <summary>
        /// The constructor only shows and fills options; nothing is read or written until one of
        /// the On* actions runs. restoreWindowsEvent is signalled only by OnRestoreToDefault.
        /// </summary>
        public ImportExportViewModel(P1Infrastructure.DataEventStorage.DataEventStorage storage, ImportExportViewModel.DialogType dialogType,
                                     CameraSystemSettingsEventGroup cameraSystemSettingsEventGroup, string cameraSettingsGroup,
                                     P1Infrastructure.DataEventStorage.DataEventStorage accessLevelStorage,
                                     DataEvent<SettingAccessLevels> accessLevelDataEvent,
                                     TriggerEvent restoreWindowsEvent = null)
                                  : base("Close")
        {
            _storage = storage;
            _dialogType = dialogType;
            _restoreWindowsEvent = restoreWindowsEvent;
            _cameraSystemSettingsEventGroup = cameraSystemSettingsEventGroup;
            _cameraSettingsGroup = cameraSettingsGroup;
            _accessLevelStorage = accessLevelStorage;
            _accessLevelDataEvent = accessLevelDataEvent;

            switch (dialogType)
            {
                case DialogType.Restore:
                    IsRestoreToDefaultEnabled = Visibility.Visible;
                    HeadlineText = "Select Groups of Settings to Restore:";
                    _popupWindowTitle = "Restore To Default";
                    // Restore lists only groups flagged for restore to default, and each listed
                    // option starts ticked, since the flag passed in is true whenever the group is
                    // added.
                    foreach (var group in _storage.GroupList)
                    {
                        if (group.Value.IncludeInRestoreDefault)
                            OptionList.Add(new OptionViewModel(group.Key, group.Value.Description, group.Value.IncludeInRestoreDefault));
                    }
                    // The window layout option has no storage group of its own; it starts unticked
                    // and is handled through the trigger event, not through the storage file.
                    _restoreWindowsOption = new OptionViewModel("Window Sizes And Positions", description: "", false);
                    // Inserted at index 0 so that it appears first, above the storage groups.
                    OptionList.Insert(0, _restoreWindowsOption);
                    break;

                case DialogType.Import:
                    IsImportEnabled = Visibility.Visible;
                    HeadlineText = "Select Groups of Settings to Import:";
                    _popupWindowTitle = "Import";
                    // Import and export list every group, unlike restore, and pre-tick each one
                    // from its group-specific import or export default flag.
                    foreach (var group in _storage.GroupList)
                    {
                        OptionList.Add(new OptionViewModel(group.Key, group.Value.Description, group.Value.IncludeInImportDefault));
                    }
                    break;

                case DialogType.Export:
                    IsExportEnabled = Visibility.Visible;
                    HeadlineText = "Select Groups of Settings to Export:";
                    _popupWindowTitle = "Export";
                    foreach (var group in _storage.GroupList)
                    {
                        OptionList.Add(new OptionViewModel(group.Key, group.Value.Description, group.Value.IncludeInExportDefault));
                    }
                    break;
            }
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            Message = "";

            // check for backup files
            var isFileExists = Directory.GetFiles(_backupFolder).Any(f => f.Contains("iXFlightProSettings"));

            // Restoring from backup is offered only in the Import dialog, and only when some file
            // path in the backup folder contains the settings file prefix used by exports and
            // silent backups.
            IsRestoreToBackupEnabled = isFileExists    &&
                                      IsImportEnabled == Visibility.Visible
                                    ? Visibility.Visible : Visibility.Hidden;
            // Raised by hand because the property setter does not notify, and the check runs each
            // time the dialog is activated.
            NotifyOfPropertyChange(() => IsRestoreToBackupEnabled);

            return base.OnActivateAsync(cancellationToken);
        }

        /// <summary>
        /// Keys come from the option names, so two options with the same name would make
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private Dictionary<string, bool> GetGroupList()
        {
            var groupList = new Dictionary<string, bool>();
            foreach (var option in OptionList)
            {
                groupList.Add(option.OptionName, option.IsEnabled);
            }

            return groupList;
        }

        /// <summary>
        /// Returns true as soon as one option is ticked; otherwise it shows a popup and returns
        /// false, and every action then stops before opening any file dialog.
        /// </summary>
        private bool IsAnyGroupSelected()
        {
            foreach (var option in OptionList)
            {
                if (option.IsEnabled)
                    return true;
            }

            PopupMessage.Show(_popupWindowTitle, "Please select at least one group");

            return false;
        }

        public void OnReturn()
        {
            OnClose();
        }

        // we need to map old configs, which don't have the serial imaged, while new ones have
        private string MapSerialToName(string dataEventKey)
        {
            if (dataEventKey.Contains("USB:"))
            {
                var usbToNameDict = _cameraSystemSettingsEventGroup.CameraSerialToName.Data;
                // if key is USB:1984-1110-125900000651ZEG or USB:1-USB-125900000651ZEG we want to map the serial to the 
                // stable camera name, which is CAM_AREA1

                string serial = "";
                string rest = "";
                // find substring for serial
                foreach (string s in usbToNameDict.Keys)
                {
                    // Whole key substring match: every dictionary serial found inside the key is
                    // checked, and the last match in enumeration order wins. Example: key
                    // "USB:ABC.Gain" with entry ABC to CAM1 gives serial "ABC" and rest
                    // "USB:.Gain".
                    if (dataEventKey.Contains(s))
                    {
                        serial = s;
                        rest = dataEventKey.Replace(serial, "");
                    }
                }

                // Continuing that example, the method returns "CAM1USB:.Gain". With no match, or
                // an empty mapped name, the key is returned unchanged.
                if (serial != "")
                {
                    usbToNameDict.TryGetValue(serial, out string newName);

                    if (!string.IsNullOrEmpty(newName))
                        return newName + rest;
                }

                return dataEventKey;
            }
            else
                return dataEventKey;
        }

        /// <summary>
        /// Handed to the storage file import as a callback. It returns (true, "") when the camera
        /// group is not ticked, or when the imported configuration name equals the active one. It
        /// returns false with the imported name when they differ, and false with an empty name when
        /// the file carries no camera configuration.
        /// </summary>
        private (bool, string) CheckCameraSystemConfiguration(string importedCameraSystemConfig)
        {
            var cameraSettingView = OptionList.FirstOrDefault(i => i.OptionName == _cameraSettingsGroup);
            if (cameraSettingView.IsEnabled) // import camera settings
            {
                if (!string.IsNullOrEmpty(importedCameraSystemConfig))
                {
                    // Deserialize here uses the default options of System.Text.Json, so property
                    // names in the imported JSON must match the CameraSystemConfiguration member
                    // names exactly, including case.
                    var config = JsonSerializer.Deserialize<CameraSystemConfiguration>(importedCameraSystemConfig);
                    if (_cameraSystemSettingsEventGroup.SelectedCameraSystemConfiguration.Data.Name != config.Name)
                    {
                        // import cameraSystemConfigurationName doesn't match... user has to restart
                        return (false, config.Name);
                    }
                }
                else
                {
                    return (false, "");
                }
            }
            return (true, "");
        }

        /// <summary>
        /// Import filter callback that accepts every key.
        /// </summary>
        private bool ShouldImportBeDone(string dataEventKey)
        {
            return true;
        }

        private void DeleteOldFiles()
        {
            try
            {
                // Runs only before a silent backup export, so the folder is pruned each time an
                // import starts; any exception is logged as a warning and the export still goes
                // on.
                var fileList = Directory.GetFiles(_backupFolder);
                foreach (var file in fileList)
                {
                    FileInfo fi = new FileInfo(file);
                    // Every file in the backup folder older than one day by creation time is deleted.
                    if (fi.CreationTime < DateTime.Now.AddDays(-1))
                        fi.Delete();
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not delete old backup settings files. " + e.Message);
            }
        }

        /// <summary>
        /// Decides whether the current user may change one entry. Its access level is looked up in
        /// the access-level storage under the entry key with "AccessLevel" appended. Example: key
        /// "Exposure" becomes "ExposureAccessLevel"; a user at Company level is refused if that
        /// stored level is Service.
        /// </summary>
        private bool HasAccess(PersistentDataEventEntry dataEvent, SettingAccessLevels currentAccessLevel)
        {
            // service should always have the full access
            if (currentAccessLevel == SettingAccessLevels.Service)
            {
                return true;
            }

            var settingsAccessList = _accessLevelStorage.DataEventList;
            var accessLevelKey = dataEvent.Key;
            // The suffix is not doubled for keys that already end with it, so access-level entries
            // map to their own key.
            if (!accessLevelKey.EndsWith("AccessLevel"))
                accessLevelKey += "AccessLevel";
            DataEvent<SettingAccessLevels> currentSettingAccessLevel;

            foreach (var item in settingsAccessList)
            {
                if (accessLevelKey == item.Key)
                {
                    currentSettingAccessLevel = (DataEvent<SettingAccessLevels>)item.DataEvent;
                    // An entry whose data event is null after the cast is treated as unrestricted.
                    if (currentSettingAccessLevel == null)
                        return true;

                    // no defined or Advanced access level can only change settings with no defined access level or Advanced access level
                    if (currentAccessLevel == SettingAccessLevels.User ||
                        currentAccessLevel == SettingAccessLevels.Advanced)
                    {
                        // User and Advanced users may only change entries whose stored level is
                        // User or Advanced.
                        return currentSettingAccessLevel.Data == SettingAccessLevels.User ||
                               currentSettingAccessLevel.Data == SettingAccessLevels.Advanced;
                    }
                    // Company can also change settings, that have access level Company
                    else if (currentAccessLevel == SettingAccessLevels.Company)
                    {
                        if (currentSettingAccessLevel.Data == SettingAccessLevels.User ||
                            currentSettingAccessLevel.Data == SettingAccessLevels.Advanced ||
                            currentSettingAccessLevel.Data == SettingAccessLevels.Company)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            // Keys with no access-level entry are unrestricted.
            return true;
        }

        /// <summary>
        /// Shared by restore to backup, restore to default and import. Access-level entries, with
        /// all their groups ticked, are added only for Company or Service users, so lower levels
        /// never import or restore access levels.
        /// </summary>
        private void BuildDataEventList(out List<PersistentDataEventEntry> dataEventList, out Dictionary<string, bool> groupList)
        {
            dataEventList = _storage.DataEventList;
            groupList = GetGroupList();

            if (_accessLevelDataEvent.Data == SettingAccessLevels.Company || _accessLevelDataEvent.Data == SettingAccessLevels.Service)
            {
                dataEventList.AddRange(_accessLevelStorage.DataEventList);
                foreach (var group in _accessLevelStorage.GroupList)
                {
                    // Dictionary.Add throws if an access-level group key equals an option name
                    // already in the map.
                    groupList.Add(group.Key, true);
                }
            }
        }

        public void OnRestoreToBackup()
        {
            if (!IsAnyGroupSelected())
                return;

            // holding Ctrl forces copying
            bool forceCopy = false;
            // The Ctrl state is read when the action is clicked, before the file dialog opens.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                forceCopy = true;

            var restoreFileDialog = new System.Windows.Forms.OpenFileDialog();
            // Opens in the backup folder, where the silent exports made before each import are
            // written.
            restoreFileDialog.InitialDirectory = _backupFolder;
            restoreFileDialog.Title = "Restore Settings From Backup";
            restoreFileDialog.Filter = "Settings file (*.set)|*.set";

            if (restoreFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = restoreFileDialog.FileName;

                // now we can import the settings
                BuildDataEventList(out List<PersistentDataEventEntry> dataEventList, out Dictionary<string, bool> groupList);

                // Uses the same callbacks as OnImport, but takes no new backup before overwriting
                // the current values.
                if (_storageFile.Import(dataEventList, fileName, groupList, forceCopy: forceCopy,
                                MapSerialToName, CheckCameraSystemConfiguration, ShouldImportBeDone))
                {
                    Message = $"Settings successfully imported from:\n{fileName}";
                }
                else
                {
                    Message = $"Failed to import settings. {_storageFile.Message}";
                }
            }
        }

        public void OnRestoreToDefault()
        {
            // The BusyCursor is disposed on every exit, including the early return when nothing is
            // ticked.
            using (new BusyCursor())
            {
                if (!IsAnyGroupSelected())
                    return;

                // Signals the window trigger only if this dialog was built for Restore, which is
                // the only type that creates this option.
                if (_restoreWindowsOption != null && _restoreWindowsOption.IsEnabled)
                {
                    _restoreWindowsEvent.Signal();
                }

                // we want to restore everything
                BuildDataEventList(out List<PersistentDataEventEntry> dataEventList, out Dictionary<string, bool> groupList);
                // Read once, so every entry in this run is checked against the same level.
                var currentAccessLevel = _accessLevelDataEvent.Data;

                // before restoring get a list of dataEvents       
                var selectedDataEventList = new List<PersistentDataEventEntry>();

                // if user doesn't have access for the room settings, the listing has to be reduced to selected items only
                // this is exactly like we do it for the import
                foreach (var dataEvent in dataEventList)
                {
                    bool gr = true;
                    // TryGetValue leaves gr false for a group missing from the map, so such
                    // entries are skipped along with unticked groups.
                    if (groupList != null)
                        groupList.TryGetValue(dataEvent.Group, out gr);
                    if (gr && HasAccess(dataEvent, currentAccessLevel))
                    {
                        selectedDataEventList.Add(dataEvent);
                    }
                }

                // The group map is passed again with the already filtered list.
                if (_storageFile.RestoreToDefault(selectedDataEventList, groupList))
                {
                    Message = "Settings successfully restored to default";
                }
                else
                {
                    Message = "Restore to default failed";
                }
            }
        }

        public void OnImport()
        {
            if (!IsAnyGroupSelected())
                return;

            // holding Ctrl forces copying
            bool forceCopy = false;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                forceCopy = true;

            var importFileDialog = new System.Windows.Forms.OpenFileDialog();
            // The file name is pre-filled but no initial directory is set, so the file dialog
            // picks the starting folder.
            importFileDialog.FileName = "iXFlightProSettings.set";
            importFileDialog.Title = "Import Settings";
            importFileDialog.Filter = "Settings file (*.set)|*.set";

            if (importFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = importFileDialog.FileName;

                // save settings before importing, as we may need to "undo" by restoring a backup
                OnExport(silentExport: true);

                // now we can import the settings
                BuildDataEventList(out List<PersistentDataEventEntry> dataEventList, out Dictionary<string, bool> groupList);

                // MapSerialToName rewrites old USB keys to camera names, and
                // CheckCameraSystemConfiguration can reject a camera configuration that does not
                // match; on failure the storage file's own message is appended.
                if (_storageFile.Import(dataEventList, fileName, groupList, forceCopy: forceCopy,
                                MapSerialToName, CheckCameraSystemConfiguration, ShouldImportBeDone))
                {
                    Message = $"Settings successfully imported from:\n{fileName}";
                }
                else
                {
                    Message = $"Failed to import settings. {_storageFile.Message}";
                }
            }
        }

        /// <summary>
        /// With silentExport set, no dialog or popup is shown and a time-stamped backup is written
        /// instead. OnImport uses this before every import.
        /// </summary>
        public void OnExport(bool silentExport = false)
        {
            if (!IsAnyGroupSelected())
                return;

            string fileName = "";

            if (silentExport)
            {
                DeleteOldFiles();
                // The name holds day, month, hour, minute and second but no year, and it starts
                // with the prefix that OnActivateAsync looks for.
                string date = DateTime.Now.ToString("dd-MM_HH-mm-ss");
                fileName = Path.Combine(_backupFolder, $"iXFlightProSettingsBackup_{date}.set");
            }
            else
            {
                var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.FileName = "iXFlightProSettings.set";
                saveFileDialog.Title = "Export Settings";
                saveFileDialog.Filter = "Settings file (*.set)|*.set";

                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                fileName = saveFileDialog.FileName;
            }

            // now we can export the settings
            var dataEventList = _storage.DataEventList;
            var groupList = GetGroupList();

            // insert access settings dataEvents and add groups with true
            dataEventList.AddRange(_accessLevelStorage.DataEventList);
            // Export always adds the access-level entries with their groups ticked, whatever the
            // user's level, unlike BuildDataEventList.
            foreach (var group in _accessLevelStorage.GroupList)
            {
                groupList.Add(group.Key, true);
            }

            // Serial mapping is applied on export too, so written keys use camera names wherever a
            // serial is known.
            if (_storageFile.Export(dataEventList, fileName, DataEventStorageFile.VersionEnforcement.Enabled, groupList, MapSerialToName, forceCopy: true))
            {
                Message = $"Settings successfully exported to:\n{fileName}";
            }
            else
            {
                Message = "Failed to export settings";
            }

            // A silent export leaves its result only in Message, where OnImport's own result later
            // replaces it.
            if (silentExport == false)
                PopupMessage.Show("Export", Message);
        }

        /// <summary>
        /// Exports only the entry keyed "CameraSystemConfigurations", with no group map or key
        /// mapping. It ignores option ticks and runs no group-selection check.
        /// </summary>
        public void OnExportCameraSystemConfigurationList()
        {
            var cameraSystemConfiguration = _storage.DataEventList.
                                 FirstOrDefault(item => item.Key == "CameraSystemConfigurations");
            var dataEventList = new List<PersistentDataEventEntry>() { cameraSystemConfiguration };

            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.FileName = "iXFlightProSettings.set";
            saveFileDialog.Title = "Export Settings";
            saveFileDialog.Filter = "Settings file (*.set)|*.set";

            if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            var fileName = saveFileDialog.FileName;

            if (_storageFile.Export(dataEventList, fileName, DataEventStorageFile.VersionEnforcement.Enabled, null, null, forceCopy: true))
            {
                Message = $"Camera System Configuration successfully exported to:\n{fileName}";
            }
            else
            {
                Message = "Failed to export settings";
            }
            PopupMessage.Show("Export", Message);
        }

        /// <summary>
        /// Set only by the constructor; null means no window-restore action is available.
        /// </summary>
        private TriggerEvent _restoreWindowsEvent;
        private OptionViewModel _restoreWindowsOption;
    }
}
