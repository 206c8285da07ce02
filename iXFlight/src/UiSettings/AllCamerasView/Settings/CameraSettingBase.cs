/*
 * Base view model for one camera setting row. It creates a DataEventDispatcher over the
 * constructing thread's current dispatcher and subscribes it to the optional synced-property
 * event. Incoming events reach derived classes through HandleDataEvent(int) and ApplySyncedValue.
 * It also keeps the attached view for the context menu and derives IsVisible from the access level
 * and three Show* switches, re-announcing it whenever any of them is assigned.
 */
using Caliburn.Micro;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using iXFlight.EventGroups;
using System;
using System.Windows.Media;

namespace iXFlight.UiSettings.AllCamerasView.Settings
{
  internal abstract class CameraSettingBase : PropertyChangedBase, IViewAware, IIsAdvancedSetting, IDataEventHandler
  {
    /// <summary>
    /// Client ids passed to Subscribe. kSyncedCameraProperty is 0 and is the only id this class
    /// handles itself.
    /// </summary>
    protected enum EventId
    {
      kSyncedCameraProperty,
      kDiskEvent,
      kDiskAccessLevelEvent
    }

    /// <summary>
    /// Backing field for GroupColor, so a row is blue until a group colour is assigned.
    /// </summary>
    public Brush _groupColor = Brushes.Blue;

    private bool _isSupported;
    protected DataEvent<EventGroups.SyncedCameraProperty> _syncedCameraProperty;
    protected DataEventDispatcher _dataEventDispatcher;
    #region Menu Items
    private EventGroups.UiConfigurationEventGroup.SettingAccessLevels _accessLevelSetting;
    private bool _showAdvancedSettings;
    private bool _showProtectedSettings;
    private bool _showServiceSettings;
    #endregion
    private bool _isInGroup;

    /// <summary>
    /// Raised with the new value only when IsInGroup actually changes.
    /// </summary>
    public event EventHandler<bool>? InGroupEvent;

    #region IIsAdvancedSetting
    
    public event EventHandler<EventGroups.UiConfigurationEventGroup.SettingAccessLevels>? AccessLevelChanged;

    #endregion

    /// <summary>
    /// Dispatcher.CurrentDispatcher returns the calling thread's dispatcher, creating one if the
    /// thread has none. Construct instances on the thread that should handle their data events.
    /// IsSupported starts true, and only subclasses can change it.
    /// </summary>
    protected CameraSettingBase(string id, string name, bool isInGroup, DataEvent<EventGroups.SyncedCameraProperty> syncedCameraProperty = null)
    {
      PropertyId = id;
      SettingsName = name;

      IsInGroup = isInGroup;

      IsSupported = true;

      _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);

      if (syncedCameraProperty != null)
      {
        _syncedCameraProperty = syncedCameraProperty;
        _syncedCameraProperty.Subscribe(_dataEventDispatcher, (int)EventId.kSyncedCameraProperty);
      }
    }

    #region IViewAware

    private object? _view;

    /// <summary>
    /// Stores the view, lets subclasses react, then raises ViewAttached with null arguments.
    /// EnterPopup needs the stored view to be a FrameworkElement.
    /// </summary>
    public void AttachView(object view, object? context = null)
    {
      _view = view;
      OnViewAttached();
      ViewAttached?.Invoke(this, null);
    }

    public object? GetView(object? context = null)
    {
      return _view;
    }
    public event EventHandler<ViewAttachedEventArgs>? ViewAttached;

    #endregion

    protected virtual void OnViewAttached()
    {

    }

    #region DataEventHandler
    /// <summary>
    /// Hook for subclasses, called with the subscription's client id before any synced value is
    /// applied.
    /// </summary>
    protected virtual void HandleDataEvent(int eventId)
    {

    }

    /// <summary>
    /// Every event first goes to the int overload, so subclasses see all client ids. Only
    /// kSyncedCameraProperty also triggers ApplySyncedValue with the event's current data.
    /// </summary>
    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
      HandleDataEvent(clientId);
      if (clientId == (int)EventId.kSyncedCameraProperty)
      {
        ApplySyncedValue(_syncedCameraProperty.Data);
      }
    }
    #endregion

    #region IPopupMenu

    /// <summary>
    /// Does nothing without an attached FrameworkElement view. FindResource throws if no
    /// "PopupMenu" resource exists, and a resource that is not a ContextMenu opens nothing. Holding
    /// either Shift key enables the debug entry, and the menu opens below the sender.
    /// </summary>
    public virtual void EnterPopup(object sender)
    {
      if (_view is not System.Windows.FrameworkElement view)
      {
        return;
      }

      if (view.FindResource("PopupMenu") is System.Windows.Controls.ContextMenu popup)
      {
        if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) ||
            System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
        {
          IsDebugMenuEnabled = true;
        }
        else
        {
          IsDebugMenuEnabled = false;
        }
        popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        popup.PlacementTarget = sender as System.Windows.UIElement;
        popup.IsOpen = true;
      }
    }

    public bool IsDebugMenuEnabled { get; set; }
    public bool IsSetToDefaultMenuItemEnabled { get; set; }

    public bool IsSetToDefaultMenuItemVisible { get; set; }

    #region Context Menu Methods
    /// <summary>
    /// The context menu actions do nothing here; subclasses override the ones they support.
    /// </summary>
    public virtual void OnSetToDefault()
    {

    }

    public virtual void OnUndo()
    {

    }

    public virtual void OnApplyToAll()
    {

    }

    public virtual void OnDebug()
    {
      Logger.LogInformation("OnDebug called");
    }

    public virtual void OnChangeSettingLevel(int level)
    {

    }
    #endregion
    #endregion

    protected virtual void OnCameraPropertyReplaced()
    { }

    protected virtual void OnCameraPropertyChanged()
    { }

    public virtual void ApplySyncedValue(EventGroups.SyncedCameraProperty syncedCameraProperty)
    { }

    #region SettingsElement model

    public string PropertyId { get; }

    public string SettingsName { get; }

    public bool IsInGroup
    {
      get { return _isInGroup; }
      set
      {
        if (Set(ref _isInGroup, value, nameof(IsInGroup)))
        {
          InGroupEvent?.Invoke(this, _isInGroup);
        }
      }
    }

    public System.Windows.Media.Brush GroupColor
    {
      get { return _groupColor; }
      set
      {
        Set(ref _groupColor, value, nameof(GroupColor));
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

    /// <summary>
    /// AccessLevelAsInt and AccessLevelChanged follow only real changes, but IsVisible is
    /// re-announced on every assignment.
    /// </summary>
    public UiConfigurationEventGroup.SettingAccessLevels AccessLevelSetting  // Setting to indicate the access level this setting has to be accessed. (User, Advanced, Service)
    {
      get { return _accessLevelSetting; }
      set
      {
        if(Set(ref _accessLevelSetting, value, nameof(AccessLevelSetting)))
        {
          AccessLevelAsInt = (int)_accessLevelSetting;

          AccessLevelChanged?.Invoke(this, _accessLevelSetting);
        }
        NotifyOfPropertyChange(nameof(IsVisible));
      }
    }
    public bool ShowAdvancedSettings
    {
      get { return _showAdvancedSettings; }
      set
      {
        _showAdvancedSettings = value;
        NotifyOfPropertyChange(nameof(IsVisible));
      }
    }
    public bool ShowProtectedSettings
    {
      get { return _showProtectedSettings; }
      set
      {
        _showProtectedSettings = value;
        NotifyOfPropertyChange(() => IsVisible);
      }
    }

    public bool ShowServiceSettings
    {
      get { return _showServiceSettings; }
      set
      {
        _showServiceSettings = value;
        NotifyOfPropertyChange(() => IsVisible);
      }
    }

    public bool ShowAccessLevels { get; set; }

    /// <summary>
    /// A row is hidden only when its level is Advanced, Company or Service and the matching switch
    /// is off; Company maps to ShowProtectedSettings. Every other level is visible. Example:
    /// Service with ShowServiceSettings false returns false, even if ShowAdvancedSettings is true.
    /// </summary>
    public bool IsVisible
    {
      get
      {
        if(_accessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Advanced)
        {
          if(!_showAdvancedSettings)
          {
            return false;
          }
        }
        if(_accessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Company)
        {
          if(!_showProtectedSettings)
          {
            return false;
          }
        }
        if(_accessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Service)
        {
          if(!_showServiceSettings)
          {
            return false;
          }
        }
        return true;
      }
    }

    /// <summary>
    /// Set notifies only on a real change. CameraSettingAggregatorViewModel listens for this
    /// notification to switch its active child.
    /// </summary>
    public bool IsSupported
    {
      get { return _isSupported; }
      protected set
      {
        Set(ref _isSupported, value, nameof(IsSupported));
      }
    }

    #endregion

    #region ISettingsParentViewModel

    /// <summary>
    /// Stays equal to (int)AccessLevelSetting: both start at zero, and the AccessLevelSetting
    /// setter updates this on every change.
    /// </summary>
    public int AccessLevelAsInt { get; private set; }

    #endregion

  }
}
