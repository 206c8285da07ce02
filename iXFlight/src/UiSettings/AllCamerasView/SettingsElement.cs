/*
 * Describes the settings list as data. Each SettingsElement records a row's name, the camera
 * property id or setting id it reads, its model and control type, section flags and access-level
 * visibility. The Build helpers register a camera-property expression with
 * AppCameraPropertyCentral to get the property id, then run an optional initializer on the new
 * element. AggregatorOfSettingElements bundles elements under a joined id, HideableSettingsElement
 * ties its visibility to a bool data event, and SyncFocusEncoderEventHandler keeps a camera's
 * focus encoder target and a uint data event in step.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using iXFlight.CameraManagement;
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Utils;
using AppEngine.Contract;
using CaptureEngine.Contract;
using EngineUtils;
using System.Diagnostics.CodeAnalysis;
using iXFlight.UiSettings.AllCamerasView.Settings;
using P1Infrastructure.DataObjects;
using iXFlight.UiSettings.DataObjectSettings;


namespace iXFlight.UiSettings.AllCamerasView
{
  /// <summary>
  /// Carries the on/off labels and per-camera value getters for a selectable setting shown with a
  /// switch. All fields are readonly and set only by the constructor.
  /// </summary>
  internal readonly struct ArgsForSelectableCameraSettingWithSwitchViewModel
  {
    public readonly Func<IAppCamera, long> GetOnValue;
    public readonly Func<IAppCamera, long> GetOffValue;
    public readonly string OnValueString;
    public readonly string OffValueString;

    public ArgsForSelectableCameraSettingWithSwitchViewModel(string onValueString, string offValueString, Func<IAppCamera, long> getOnValue, Func<IAppCamera, long> getOffValue)
    {
      OnValueString = onValueString;
      OffValueString = offValueString;
      GetOnValue = getOnValue;
      GetOffValue = getOffValue;
    }
  }

  /// <summary>
  /// View models copy their access level into AccessLevelSetting here, and IsVisible applies the
  /// same rule as CameraSettingBase.IsVisible.
  /// </summary>
  internal class SettingsElement : PropertyChangedBase, IIsAdvancedSetting
  {
    
    /// <summary>
    /// Section marks a header row with no setting behind it. The other values name the kind of row
    /// content to build.
    /// </summary>
    public enum ModelTypes
    {
      // Non-camera properties
      Section,
      #region Data Objects

      StringDataObject,
      SelectableDataObject,
      BoolDataObject,
      FolderDataObject,

      #endregion

      CameraSelectableDouble,

      CameraLong,
      CameraUint,
      CameraDouble,
      CameraString,
      CameraSelectableLong,
      CameraSelectableBool,
      CameraSelectableWithSwitchLong,
      CameraIndicatorBool,
      FileNameBuilder,
      CameraIp,
      Aggregator,
      /// <summary>
      /// Disk Free Space Indicator String Data Object
      /// </summary>
      DiskFreeSpace,
    }

    /// <summary>
    /// ReadWrite is the default for the protected constructor and for the Build overloads that take
    /// no control type.
    /// </summary>
    public enum ControlTypes
    {
        ReadWrite,
        ReadOnly,
        ButtonAction,
    }

    private bool _showAccessLevels;
    private UiConfigurationEventGroup.SettingAccessLevels _accessLevelSetting;
    private bool _showAdvancedSettings;
    private bool _showServiceSetting;
    private bool _showProtectedSetting;

    /// <summary>
    /// Used by the Build helpers with a property id returned by AppCameraPropertyCentral; SettingId
    /// keeps its default.
    /// </summary>
    protected SettingsElement(string settingName, string propertyId, ModelTypes modelType, ControlTypes controlType = ControlTypes.ReadWrite, bool isPersistent = true)
    {
      SettingName = settingName;
      SectionName = "";
      PropertyId = propertyId;
      ModelType = modelType;
      IsSectionStart = false;
      IsSectionEnd = false;
      IsSection = false;
      IsPersistent = isPersistent;
      AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
      ControlType = controlType;
    }
    /// <summary>
    /// For settings addressed by SettingId instead of a camera property. PropertyId is left null,
    /// and ControlType keeps its default, ReadWrite, the first enum value.
    /// </summary>
    public SettingsElement(string settingName, CameraSettingsEventGroup.SettingId settingId, ModelTypes modelType, bool isPersistent = true)
    {
      SettingName = settingName;
      SectionName = "";
      SettingId = settingId;
      ModelType = modelType;
      IsSectionStart = false;
      IsSectionEnd = false;
      IsSection = false;
      IsPersistent = isPersistent;
      AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
    }
    /// <summary>
    /// Create a section break, with the group name
    /// </summary>
    /// <param name="sectionName"></param>
    public SettingsElement(string sectionName)
    {
      // The header's title is stored in SettingName, while SectionName stays empty for the header
      // itself.
      SettingName = sectionName;
      SectionName = string.Empty;
      SettingId = CameraSettingsEventGroup.SettingId.Id;
      PropertyId = string.Empty;
      ModelType = ModelTypes.Section;
      IsSectionStart = true;
      IsSectionEnd = false;
      IsSection = true;
      IsPersistent = false;
      AccessLevelSetting = UiConfigurationEventGroup.SettingAccessLevels.User;
    }

    #region Properties

    /// <summary>
    /// Gets the setting id to query setting from the <see cref="MachineConfigurationModule.LastUserSettings"/>
    /// </summary>
    public CameraSettingsEventGroup.SettingId SettingId { get; }

    /// <summary>
    /// Gets the property to query from property cache.
    /// </summary>
    public string PropertyId { get; }

    /// <summary>
    /// Gets the model type to pick content template accordingly.
    /// </summary>
    public ModelTypes ModelType { get; }

    /// <summary>
    /// Gets the setting's name.
    /// </summary>
    public string SettingName { get; }

    /// <summary>
    /// Any additional arguments to instantiate settings elements
    /// </summary>
    /// <remarks>This might be anything from change event, to array of available values.</remarks>
    public object Args { get; set; }

    /// <summary>
    /// Gets the section name. Section names are the same for sequential elements.
    /// </summary>
    /// <remarks>This is used for GroupStyle.ContainerStyle.</remarks>
    public string SectionName { get; }

    /// <summary>
    /// Flags this element as starting a section.
    /// </summary>
    public bool IsSectionStart { get; set; }

    /// <summary>
    /// Flags this element as ending a section.
    /// </summary>
    public bool IsSectionEnd { get; set; }

    /// <summary>
    /// Flags this view model as being a section, which doesn't refer to a UI counterpart.
    /// </summary>
    public bool IsSection { get; set; }
    
    /// <summary>
    /// Flags setting as persistent between electronic resets.
    /// </summary>
    public bool IsPersistent { get; set; }

    /// <summary>
    /// Gets or sets the Camera Setting Access Level Restriction
    /// </summary>
    public UiConfigurationEventGroup.SettingAccessLevels AccessLevelSetting  // Setting to indicate the access level this setting has to be accessed. (User, Advanced, Service)
    {
      get { return _accessLevelSetting; }
      // Stores the value without a change check and raises only IsVisible, not AccessLevelSetting.
      set
      {
        _accessLevelSetting = value;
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
      get { return _showProtectedSetting; }
      set
      {
        // ShowProtectedSettings and ShowServiceSettings announce their own change through Set, and
        // announce IsVisible on every assignment.
        Set(ref _showProtectedSetting, value, nameof(ShowProtectedSettings));
        NotifyOfPropertyChange(() => IsVisible);
      }
    }
    public bool ShowServiceSettings
    {
      get { return _showServiceSetting; }
      set
      {
        Set(ref _showServiceSetting, value, nameof(ShowServiceSettings));
        NotifyOfPropertyChange(() => IsVisible);
      }
    }
    public bool ShowAccessLevels
    {
      get { return _showAccessLevels; }
      set
      {
        Set(ref _showAccessLevels, value, nameof(ShowAccessLevels));
      }
    }
    /// <summary>
    /// Advanced needs ShowAdvancedSettings, Company needs ShowProtectedSettings and Service needs
    /// ShowServiceSettings; every other level is visible. Example: a Company element with
    /// ShowProtectedSettings false is hidden whatever the other switches are.
    /// </summary>
    public bool IsVisible
    {
      get
      {
        if (_accessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Advanced)
        {
          if (!_showAdvancedSettings)
          {
            return false;
          }
        }
        if (_accessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Company)
        {
          if (!_showProtectedSetting)
          {
            return false;
          }
        }
        if (_accessLevelSetting == UiConfigurationEventGroup.SettingAccessLevels.Service)
        {
          if (!_showServiceSetting)
          {
            return false;
          }
        }
        return true;
      }
    }

    public ControlTypes ControlType { get; internal set; }

    public Func<IAppCamera, long> ButtonActionPropertyId { get; internal set; }

    #endregion

    #region Build Helpers

    /// <summary>
    /// Fixes the control type to ReadWrite. Unlike the overload that takes a control type, the
    /// initializer is required here.
    /// </summary>
    public static SettingsElement Build<T>(string settingName, System.Linq.Expressions.Expression<Func<AppEngine.Contract.IAppCamera, ISelectableCameraProperty<T>>> cameraPropertyExpression, SettingsElement.ModelTypes modelType, Action<SettingsElement> initializer, bool isPersistent = true)
    {
      return Build(settingName, cameraPropertyExpression, modelType, SettingsElement.ControlTypes.ReadWrite, initializer, isPersistent);
    }
    /// <summary>
    /// AddPropertyDescriptor turns the expression into the id stored as PropertyId, which the
    /// property cache is queried with.
    /// </summary>
    public static SettingsElement Build<T>(string settingName, System.Linq.Expressions.Expression<Func<AppEngine.Contract.IAppCamera, ISelectableCameraProperty<T>>> cameraPropertyExpression, SettingsElement.ModelTypes modelType, SettingsElement.ControlTypes controlType, Action<SettingsElement>? initializer = null, bool isPersistent = true)
    {
      var id = AppCameraPropertyCentral.Instance.AddPropertyDescriptor(cameraPropertyExpression);
      return CreateAndInitializeElement(settingName, id, modelType, controlType, initializer, isPersistent);
    }

    /// <summary>
    /// Counterpart of the first overload for expressions returning ICameraProperty&lt;T&gt;.
    /// </summary>
    public static SettingsElement Build<T>(string settingName, System.Linq.Expressions.Expression<Func<AppEngine.Contract.IAppCamera, ICameraProperty<T>>> cameraPropertyExpression, SettingsElement.ModelTypes modelType, Action<SettingsElement> initializer, bool isPersistent = true)
    {
      return Build(settingName, cameraPropertyExpression, modelType, SettingsElement.ControlTypes.ReadWrite, initializer, isPersistent);
    }

    public static SettingsElement Build<T>(string settingName, System.Linq.Expressions.Expression<Func<AppEngine.Contract.IAppCamera, ICameraProperty<T>>> cameraPropertyExpression, SettingsElement.ModelTypes modelType, SettingsElement.ControlTypes controlType, Action<SettingsElement>? initializer = null, bool isPersistent = true)
    {
      var id = AppCameraPropertyCentral.Instance.AddPropertyDescriptor(cameraPropertyExpression);
      return CreateAndInitializeElement(settingName, id, modelType, controlType, initializer, isPersistent);
    }

    /// <summary>
    /// The initializer runs after construction, so it can override defaults such as the User access
    /// level or the section flags before the element is returned.
    /// </summary>
    private static SettingsElement CreateAndInitializeElement(string settingName, string propertyId, SettingsElement.ModelTypes modelType, ControlTypes controlType, Action<SettingsElement>? initializer = null, bool isPersistent = true)
    {
      var element = new SettingsElement(settingName, propertyId, modelType, controlType, isPersistent);

      if (initializer != null)
      {
        initializer(element);
      }

      return element;
    }

    #endregion

  }

  /// <summary>
  /// The id uses the same dash-joined form as CameraSettingAggregatorViewModel; for example,
  /// children X and Y give "-X-Y". Access level and control type keep the base defaults.
  /// </summary>
  internal class AggregatorOfSettingElements : SettingsElement, IAggregatorOfSettingsElements
  {
    public AggregatorOfSettingElements(string settingName, params SettingsElement[] subElements) : base(settingName, subElements.Aggregate(string.Empty, (id, m) => $"{id}-{m.PropertyId}"), ModelTypes.Aggregator)
    {
      SubElements = subElements;
    }

    public SettingsElement[] SubElements { get; }
  }

  /// <summary>
  /// Subclass of <see cref="SettingsElement"/> which is only visible when <see cref="IsVisible"/> is set to true
  /// </summary>
  /// <remarks>This View must subscribe to a <see cref="DataEvent{T}"/> element to sense when the underlying Camera property support changes in availability</remarks>
  internal class HideableSettingsElement : SettingsElement, IDataEventHandler
  {
    private bool _isVisible;
    /// <summary>
    /// The only source of visibility. HandleDataEvent reacts only to client id 0, the id used in
    /// the constructor's Subscribe.
    /// </summary>
    DataEvent<bool> _visibiltyDataEvent;
    DataEventDispatcher _dataEventDispatcher;

    public HideableSettingsElement(string settingName, CameraSettingsEventGroup.SettingId settingId, ModelTypes modelType, DataEvent<bool> visibiltyDataEvent) : base(settingName, settingId, modelType)
    {
      _visibiltyDataEvent = visibiltyDataEvent;

      // Handling goes through a DataEventDispatcher built on the constructing thread's current
      // dispatcher at Normal priority.
      _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);
      _visibiltyDataEvent.Subscribe(_dataEventDispatcher, 0);

      // Reads the current value once so the element starts in the right state before any event
      // arrives.
      IsVisible = _visibiltyDataEvent.Data;
    }

    #region IDataEventHandler

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
      if (clientId == 0)
      {
        IsVisible = _visibiltyDataEvent.Data;
      }
    }

    #endregion

    /// <summary>
    /// Hides the base IsVisible with new, so the value read depends on the static type. Read as
    /// SettingsElement, the access-level rule applies; read as HideableSettingsElement, this
    /// data-event flag applies.
    /// </summary>
    public new bool IsVisible
    {
      get { return _isVisible; }
      set
      {
        Set(ref _isVisible, value, nameof(IsVisible));
      }
    }

  }

  internal class SyncFocusEncoderEventHandler : IOpenCameraObserver
  {
    readonly ICameraProperty<uint> _encoderProperty;
    readonly DataEvent<uint> _focusEncoderEvent;

    public SyncFocusEncoderEventHandler(IAppCamera camera, DataEvent<uint> focusEncoderEvent)
    {
      _focusEncoderEvent = focusEncoderEvent;
      // Only a present, enabled and writable encoder target is synced. Otherwise nothing is
      // subscribed and both callback properties stay null.
      if (camera.FocusDriveEncoderTarget != null && camera.FocusDriveEncoderTarget.IsEnabled && !camera.FocusDriveEncoderTarget.IsReadOnly)
      {
        _encoderProperty = camera.FocusDriveEncoderTarget;
        _encoderProperty.PropertyChanged += OnEncoderPropertyChanged;
        // if no value was loaded from the property file then use the 
        // value loaded from the UI config file
        if(_encoderProperty.Value.Raw == uint.MaxValue) 
        {
          _encoderProperty.SetValue(focusEncoderEvent.Data);
        }
        else
        {
          // When the camera already has a value, the camera wins and its raw value overwrites the
          // data event.
          _focusEncoderEvent.Data = _encoderProperty.Value.Raw;
        }
        // Opening needs no action. Closing detaches the handler so the closed camera's property no
        // longer writes to the event.
        OnCameraOpened = (camera) =>
        {
          return;
        };
        OnCameraClosed = (camera, wasRemoved) =>
        {
          if (_encoderProperty != null)
          {
            _encoderProperty.PropertyChanged -= OnEncoderPropertyChanged;
          }
        };
      }
    }

    public Action<IAppCamera> OnCameraOpened { get; }
    public Action<IAppCamera, bool> OnCameraClosed { get; }

    /// <summary>
    /// Copies the raw value on any change notification from the encoder property, whatever property
    /// name it reports.
    /// </summary>
    void OnEncoderPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (_encoderProperty != null)
      {
        _focusEncoderEvent.Data = _encoderProperty.Value.Raw;
      }
    }
  }

}
