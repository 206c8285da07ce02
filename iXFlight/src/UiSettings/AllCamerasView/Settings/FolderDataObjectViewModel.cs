/*
 * View model for a folder path setting: it lets the user browse for a folder, open it in Explorer
 * and see whether it exists. Existence is checked again after every action that can change the
 * path. When the data object's event carries an access level, that level is tracked and copied to
 * the settings element whenever the event fires.
 */
using System;
using Caliburn.Micro;
using P1Infrastructure.DataObjects;
using P1Infrastructure.DataEvents;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using static iXFlight.EventGroups.UiConfigurationEventGroup;

namespace iXFlight.UiSettings.AllCamerasView.Settings;

class FolderDataObjectViewModel : StringDataObjectViewModel
{
    private bool _isReadOnly;
    private bool _isFolderPresent;
    private DataEventBase _dataEvent;
    private DataEvent<SettingAccessLevels> _levelEvent;
    private readonly SettingsElement _settingsElement;

    public FolderDataObjectViewModel(IStringDataObject dataObject, SettingsElement settingsElement) 
        : base(dataObject, settingsElement)
    {
        _dataEvent = dataObject.DataEventBase;
        IsEnabled = true;
        CheckFolder();
        _settingsElement = settingsElement;
        if (dataObject.DataEventBase is SettingsDataEvent<string> setting)
        {
            _levelEvent = setting.AccessLevelEvent;
            // Level changes arrive through DataEventSignalled, which also refreshes the displayed
            // path.
            _levelEvent.Subscribe(DataEventHandler, 0);
            AccessLevelSetting = setting.Level;
            settingsElement.AccessLevelSetting = AccessLevelSetting;
        }
    }

    protected override void DataEventSignalled()
    {
        NotifyOfPropertyChange(() => SettingsValue);
        if (AccessLevelSetting != _levelEvent.Data)
        {
            AccessLevelSetting = _levelEvent.Data;
            _settingsElement.AccessLevelSetting = AccessLevelSetting;
        }
    }
    public void OnVerifyFolder()
    {
        CheckFolder();
    }

    public override void OnBrowse()
    {
        using (var openFileDlg = new FolderBrowserDialog())
        {
            // Only an existing folder is preselected in the dialog, and cancelling leaves the
            // value unchanged.
            if (Directory.Exists(SettingsValue))
            {
                openFileDlg.SelectedPath = SettingsValue;
            }

            if (openFileDlg.ShowDialog() == DialogResult.OK)
            {
                SettingsValue = openFileDlg.SelectedPath;
                CheckFolder();
            }
        }
    }

     public override void OnSetToDefault()
     {
         base.OnSetToDefault();
         // Default can change the path, so folder presence is computed again.
         CheckFolder();    
     }

     public override void OnUndo()
     {
         base.OnUndo();
         // Undo can change the path, so folder presence is computed again.
         CheckFolder();      
     }

     public override void OnChangeSettingLevel(int level)
     {
         base.OnChangeSettingLevel(level);
     }

    public void OnOpenFolder()
    {
        // Checks again right before opening, because the folder may have been removed since the
        // last check. The path is quoted so spaces survive.
        CheckFolder();
        if (IsFolderPresent)
        {
            Process.Start("explorer.exe", $"\"{SettingsValue}\"");
        }
    }

    private bool CheckFolder()
    {
        // Directory.Exists returns false for null, empty or invalid paths instead of throwing.
        IsFolderPresent = Directory.Exists(SettingsValue);
        return IsFolderPresent;
    }

     public bool IsFolderPresent
     {
         get => _isFolderPresent;
         set => Set(ref _isFolderPresent, value, nameof(IsFolderPresent));
     }

     public bool IsEnabled
     {
         get => _isReadOnly;
         set => Set(ref _isReadOnly, value, nameof(IsEnabled));
     }
}
