/*
 * Binds a boolean data object to a settings row. SettingsValue reads and writes the object's value
 * and keeps the prior value for a one-step undo, which set-to-default also records. When the
 * object's data event is a SettingsDataEvent<bool>, the view model subscribes to its access-level
 * event and copies the level into itself and into the SettingsElement, whose visibility depends on
 * it. DataEventSignalled and OnChangeSettingLevel keep both copies in step afterwards.
 */
using Caliburn.Micro;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataObjects;
using iXFlight.UiSettings.DataObjectSettings;
using System;
using System.Windows;
using P1Infrastructure.Logging;
using iXFlight.EventGroups;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
  internal class BoolDataObjectViewModel : SettingsDataObjectBase<BoolDataObjectView>, IIsAdvancedSetting
  {
    IBoolDataObject _dataObject;
    SettingsElement _settingsElement;
    /// <summary>
    /// Holds a single value, so undo restores only the value before the most recent write or reset.
    /// </summary>
    bool _previous;
    DataEvent<UiConfigurationEventGroup.SettingAccessLevels> _levelEvent;

    public BoolDataObjectViewModel(IBoolDataObject dataObject, SettingsElement settingsElement) : base(dataObject.DataEventBase)
    {
      _dataObject = dataObject;
      _settingsElement = settingsElement;

      Title = SettingsName;


      if (_dataObject.DataEventBase is SettingsDataEvent<bool> settingsDataEvent)
      {
        _levelEvent = settingsDataEvent.AccessLevelEvent;
        _levelEvent.Subscribe(DataEventHandler, 0);
        AccessLevelSetting = settingsDataEvent.Level;
        _settingsElement.AccessLevelSetting = AccessLevelSetting;   // Required to set settings visibilty
      }
    }

    /// <summary>
    /// Re-announces SettingsValue each time it runs. The access level is copied on only when it
    /// differs, which avoids an extra IsVisible notification from the SettingsElement setter.
    /// </summary>
    protected override void DataEventSignalled()
    {
      NotifyOfPropertyChange(nameof(SettingsValue));
      if(AccessLevelSetting != _levelEvent.Data)
      {
        AccessLevelSetting = _levelEvent.Data;
        _settingsElement.AccessLevelSetting = AccessLevelSetting;   // Required to set settings visibilty
      }
    }

    /// <summary>
    /// Records the current value before resetting so OnUndo can restore it, and enables the undo
    /// menu item.
    /// </summary>
    public override void OnSetToDefault()
    {
      _previous = _dataObject.Value;
      IsUndoMenuItemEnabled = true;
      _dataObject.DataEventBase.SetToDefault();
    }

    /// <summary>
    /// Undo is one level deep: it writes _previous back and disables the menu item, so no further
    /// undo is offered until another write or reset.
    /// </summary>
    public override void OnUndo()
    {
      _dataObject.Value = _previous;
      IsUndoMenuItemEnabled = false;
      NotifyOfPropertyChange(nameof(SettingsValue));
    }
    /// <summary>
    /// The int from the menu is cast straight to SettingAccessLevels. For any other data event type
    /// the call does nothing.
    /// </summary>
    public override void OnChangeSettingLevel(int level)
    {
      if(_dataObject.DataEventBase is SettingsDataEvent<bool> settingsDataEvent)
      {
        settingsDataEvent.Level = (UiConfigurationEventGroup.SettingAccessLevels)level;
        AccessLevelSetting = settingsDataEvent.Level;
        _settingsElement.AccessLevelSetting = AccessLevelSetting;   // Required to set settings visibilty
      }
    }

    #region SettingsElement model

    public string SettingsName => _dataObject.Name;

    public virtual bool SettingsValue
    {
      get { return _dataObject.Value; }
      // Every write overwrites _previous, even when the value is unchanged. Example: false, then
      // set true, then set true again leaves _previous true, so undo keeps true.
      set
      {
        _previous = _dataObject.Value;
        IsUndoMenuItemEnabled = true;
        _dataObject.Value = value;
        NotifyOfPropertyChange(nameof(SettingsValue));
      }
    }

    /// <summary>
    /// Defines the start of a group of Settings elements
    /// </summary>
    public bool IsSectionStart { get; set; }
    /// <summary>
    /// Defines the end of a group of Settings elements
    /// </summary>
    public bool IsSectionEnd { get; set; }

    #endregion

    #region IPopupMenu

    public bool IsSetToDefaultMenuItemEnabled => true;
    #endregion
  }
}
