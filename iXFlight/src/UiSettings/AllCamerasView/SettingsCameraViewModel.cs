/*
 * Builds and drives the settings panel for one camera. The constructor turns a list of setting
 * descriptions into an ordered list of view models. Camera-driver properties are wired through
 * observers registered at AppCameraPropertyCentral, and other values are bound directly to shared
 * data events. Data events are subscribed under EventId client ids and come back through
 * HandleDataEvent, which pushes capture folders to the camera, recolors items by group id and
 * refreshes which settings are visible for the current access level. Assigning Camera attaches a
 * hardware camera, binds it to the camera configuration named by the installed orientation and
 * replays the folder and position events; Unsubscribe removes the constructor's subscriptions.
 */
using AppEngine.Contract;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using CaptureEngine.Contract;
using Caliburn.Micro;
using iXFlight.UiSettings.AllCamerasView.Settings;
using EngineUtils;
using P1WindowsFoundation.FileNameBuilder;
using iXFlight.UiSettings.AllCamerasView.Settings.UiFileName;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using iXFlight.CameraManagement;
using iXFlight.FlightManagement;
using VelvaTo.CameraSystem;
using iXFlight.Utils.Commanding;
using P1Infrastructure.DataObjects;
using P1Infrastructure.DataEventStorage;
using iXFlight.EventGroups;
using System.Windows.Controls.Primitives;
using static iXFlight.EventGroups.UiConfigurationEventGroup;

// ReSharper disable once CheckNamespace
namespace iXFlight.UiSettings.AllCamerasView
{
    /// <summary>
    /// Settings for a camera-item.
    /// </summary>
    internal class SettingsCameraViewModel : SettingsViewBase, IDataEventHandler
    {
        /// <summary>
        /// Event ids managed by this instance.
        /// </summary>
        private enum EventId
        {
            /// <summary>
            /// Each value is passed as the client id when a data event is subscribed and is cast
            /// back to EventId in HandleDataEvent to choose the handler. The constructor,
            /// Unsubscribe and the replay calls in the Camera setter must therefore use the same
            /// member for the same event, or a change will reach the wrong handler or stay
            /// subscribed after Unsubscribe.
            /// </summary>
            kFlightPlanName, kCaptureFolder, kCaptureFolderSlave, kCameraName, kCameraGroupId, kShowAdvancedSettings
            , kSkinChanged, kCameraPosition, kActiveCameraSystem, kShowPasswordProtectedSettings
        }

        #region ** fields

        /// <summary>
        /// Hardware camera assigned through the Camera property. It is null until a camera is
        /// attached or after one is released; the folder handlers, GetIndexOfValue and the connect
        /// logic check for this and return early or report disconnected while it is null.
        /// </summary>
        private IAppCamera _appCamera;
        /// <summary>
        /// Ordered list of every item shown in the panel, sections included. Section access levels
        /// are derived from positions in this list, so items are appended in the order their
        /// descriptions arrive.
        /// </summary>
        private readonly List<PropertyChangedBase> _settingList;
        /// <summary>
        /// Holds strong references to the property observers handed to AppCameraPropertyCentral
        /// through AddWeakPropertyObserver, so they live as long as this view model does.
        /// </summary>
        private readonly List<object> _appPropertyObservers;
        /// <summary>
        /// Receives every data-event subscription of this instance and forwards each change to
        /// HandleDataEvent, together with the client id given at subscription.
        /// </summary>
        private DataEventDispatcher _dataEventDispatcher;
        private FlightControlEventGroup _flightControlEventGroup;
        private CameraSystemSettingsEventGroup _cameraSystemSettingsEventGroup;
        /// <summary>
        /// Taken from the camera-system event group, so it is shared with other cameras. It maps a
        /// group id to the ids of properties linked within that group; this instance reads it,
        /// writes to it in OnIsInGroupChanged and listens to its added/removed events.
        /// </summary>
        private GroupSettingsDictionary _groupSettingsDictionary;

        /// <summary>
        /// Backing field for both IsConnected and IsDisconnected; the two properties are inverse
        /// views of this value.
        /// </summary>
        private bool _isConnected;
        private bool _isSelected;

        private readonly IFileNameBuildingService _fileNameBuildingService;
        /// <summary>
        /// Shared flag, read when each setting is created and again on every kShowAdvancedSettings
        /// event to set ShowAdvancedSettings on each item.
        /// </summary>
        private readonly DataEvent<bool> _showAdvancedSettings;
        /// <summary>
        /// Current access level. Company or Service shows protected settings and access levels;
        /// only Service shows service settings.
        /// </summary>
        private readonly DataEvent<SettingAccessLevels> _accessLevelsSettings;
        /// <summary>
        /// Only its change notification is used here: a skin change makes the group brushes be
        /// looked up again.
        /// </summary>
        private readonly DataEvent<string> _currentSkin;
        /// <summary>
        /// Invoked by ApplyToAllDataEventDelegate with this instance and the data event to be
        /// copied to the other cameras.
        /// </summary>
        private readonly ApplyToAllCamerasDelegate _applyToAllCamerasDelegate;

        /// <summary>
        /// Position selector, created only for an InstalledOrientation element.
        /// UpdatePositionOptions replaces its choices, so that element must have been created
        /// before the method runs.
        /// </summary>
        private SelectableDataObjectViewModel _cameraConfigurationPosition;
        /// <summary>
        /// Source of the active camera system. Its camera configurations give the position choices
        /// and the configuration bound to this camera.
        /// </summary>
        private readonly CameraSystemConfigurationManager _cameraSystemConfigurationManager;

        #endregion

        #region *** Constructor

        /// <summary>
        /// Create settings for given camera.
        /// </summary>
        /// <param name="cameraId">Identifies the camera, that is used connecting the AppModel with UI models (-> viewModels).</param>
        /// <param name="settingsElements">List of UI element declarations, clients.</param>
        /// <param name="cameraSettingsEventGroup">EventGroup containing group settings shared by all cameras of a class (e.g. Ground and optional Air camera's).</param>
        /// <param name="fileNameBuildingService">Service for UI. A UI control (file-name-builder) interacting with this class.</param>
        /// <param name="flightControlEventGroup">Another eventGroup used for this class.</param>
        /// <param name="applyToAllCamerasDelegate">Handler for a click on ApplyToAll button.</param>
        /// <param name="showAdvancedSettings">Is shared event (copy overriden on camera level) indicating if advanced setting should be shown.</param>
        /// <param name="accessLevelsSettings">Is shared event (copy overriden on camera level) indicating if company protected setting should be shown.</param>
        /// <param name="storage">Storage for properties values</param>
        /// <param name="accessLevelStorage">Storage for camera properties' access levels</param>
        /// <param name="settingsGroupName">Group name for access level</param>
        public SettingsCameraViewModel(string cameraId,
            BindableCollection<SettingsElement> settingsElements,
            CameraSettingsEventGroup cameraSettingsEventGroup,
            IFileNameBuildingService fileNameBuildingService,
            CameraSystemSettingsEventGroup cameraSystemSettingsEventGroup,
            CameraSystemConfigurationManager cameraSystemConfigurationManager,
            FlightControlEventGroup flightControlEventGroup,
            ApplyToAllCamerasDelegate applyToAllCamerasDelegate,
            DataEvent<bool> showAdvancedSettings,
            DataEvent<SettingAccessLevels> accessLevelsSettings,
            DataEvent<string> currentSkin,
            DataEventStorage storage,
            DataEventStorage accessLevelStorage,
            string settingsGroupName)
        {
            // CameraId and CameraSettingsEventGroup are set first because the local functions
            // below and the Update methods read them while the list is being built.
            CameraId = cameraId;
            CameraSettingsEventGroup = cameraSettingsEventGroup;

            _fileNameBuildingService = fileNameBuildingService;
            _cameraSystemSettingsEventGroup = cameraSystemSettingsEventGroup;
            _cameraSystemConfigurationManager = cameraSystemConfigurationManager;
            // The dictionary is read once from the system event group. The same instance receives
            // the handlers attached below and has them removed in Unsubscribe.
            _groupSettingsDictionary = _cameraSystemSettingsEventGroup.GroupSettingsDictionary;
            // The dispatcher is created with the constructing thread's Dispatcher at Normal
            // priority. Every Subscribe call below passes it along with an EventId client id.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _flightControlEventGroup = flightControlEventGroup;
            _showAdvancedSettings = showAdvancedSettings;
            _accessLevelsSettings = accessLevelsSettings;
            _currentSkin = currentSkin;
            _applyToAllCamerasDelegate = applyToAllCamerasDelegate;

            // Per-camera events: flight plan name and folders drive the capture paths, name and
            // group id drive the title and colors, and installed orientation drives the camera
            // configuration.
            CameraSettingsEventGroup.FlightPlanName.Subscribe(_dataEventDispatcher, (int)EventId.kFlightPlanName);
            CameraSettingsEventGroup.BaseCaptureFolder.Subscribe(_dataEventDispatcher, (int)EventId.kCaptureFolder);
            CameraSettingsEventGroup.BaseCaptureFolderSlave.Subscribe(_dataEventDispatcher, (int)EventId.kCaptureFolderSlave);
            CameraSettingsEventGroup.CameraName.Subscribe(_dataEventDispatcher, (int)EventId.kCameraName);
            CameraSettingsEventGroup.GroupId.Subscribe(_dataEventDispatcher, (int)EventId.kCameraGroupId);
            CameraSettingsEventGroup.InstalledOrientation.Subscribe(_dataEventDispatcher, (int)EventId.kCameraPosition);
            // A change of the active camera system refreshes the position choices and the
            // configuration binding through UpdatePositionOptions.
            _cameraSystemSettingsEventGroup.SelectedCameraSystemConfiguration.Subscribe(_dataEventDispatcher, (int)EventId.kActiveCameraSystem);

            // UI-wide events shared by all cameras. Each change re-applies visibility flags or
            // colors to every item of this panel.
            _showAdvancedSettings.Subscribe(_dataEventDispatcher, (int)EventId.kShowAdvancedSettings);
            _accessLevelsSettings.Subscribe(_dataEventDispatcher, (int)EventId.kShowPasswordProtectedSettings);
            _currentSkin.Subscribe(_dataEventDispatcher, (int)EventId.kSkinChanged);

            // Add 'this' to event subscription
            _groupSettingsDictionary.PropertyAdded += OnPropertyAddedToGroup;
            // Both handlers ignore changes for any group id other than this camera's current one.
            _groupSettingsDictionary.PropertyRemoved += OnPropertyRemovedFromGroup;
            // Properties already linked in this camera's group, read once so that each editable
            // camera setting is created with its linked state. The result may be null, which the
            // null-conditional checks below treat as not linked.
            var groupList = _groupSettingsDictionary.GetProperties(CameraSettingsEventGroup.GroupId.Data);

            // The capacities are only initial sizes; both lists grow as needed.
            _settingList = new List<PropertyChangedBase>(20);
            _appPropertyObservers = new List<object>(100);
            // Item kinds that are not camera properties are appended inside ToSetting and return
            // null, so only returned view models are added here. Either way an item lands in the
            // list in description order.
            foreach (var item in settingsElements)
            {
                var setting = ToSetting(item);
                if (setting != null)
                    _settingList.Add(setting);
            }

            // Here we initialize section view models by AccessLevel values of nested camera setting view models.
            foreach (var item in SettingList)
            {
                // If we found section's view model
                if (item is SectionViewModel sectionViewModel)
                {
                    // This runs only after the whole list is built, because a section's level
                    // depends on the items that follow it.
                    UpdateAccessLevelOnSection(sectionViewModel);
                }
            }

            // Applies the current visibility flags and group membership to every item. ToSetting
            // already set the flags on camera settings; these calls also reach the data-object
            // items and the sub-models of aggregators.
            UpdateShowAdvancedSettings();
            UpdateShowProtectedSettings();
            UpdateShowServiceSettings();
            UpdateIsInGroupForAllSettings();
            // Registers this camera id with its current installed orientation in the shared
            // serial-to-name map.
            AddOrUpdateSerialToName(CameraId, CameraSettingsEventGroup.InstalledOrientation.Data);

            // Registers the observer at the central camera property registry and keeps it alive.
            void AddCameraPropertyEvent<T>(SettingsElement element, AppCameraPropertyViewModel<T> appPropertyObserver) where T : IComparable<T>
            {
                // The observer is registered under this camera's id and the element's property id.
                // Its OnPropertyReplaced method is where the setting view model is created from
                // the supplied camera property.
                AppCameraPropertyCentral.Instance.AddWeakPropertyObserver<T>(appPropertyObserver, cameraId, element.PropertyId);
                _appPropertyObservers.Add(appPropertyObserver);
            }

            // Registers the selectable observer at the central camera property registry and keeps it alive.
            void AddSelectableCameraPropertyEvent<T>(SettingsElement element, AppSelectableCameraPropertyViewModel<T> appPropertyObserver) where T : IComparable<T>
            {
                // Same as the non-selectable variant, for properties that carry a list of allowed
                // values.
                AppCameraPropertyCentral.Instance.AddWeakPropertyObserver<T>(appPropertyObserver, cameraId, element.PropertyId);
                _appPropertyObservers.Add(appPropertyObserver);
            }

            #region ** cameraPropertyViewModelCreator

            // Translate a UI-Description to an UI-element.
            CameraSettingBase ToSetting(SettingsElement item)
            {
                // Stays null for item kinds that add themselves to _settingList and for
                // descriptions that cannot be built. Only a non-null result receives the common
                // initialization at the end of this function.
                CameraSettingBase settingViewModel = null;
                switch (item.ModelType)
                {
                    case SettingsElement.ModelTypes.Section:
                        // Sections carry only a name and an access level. Their level is
                        // recomputed afterwards by UpdateAccessLevelOnSection from the items that
                        // follow them.
                        _settingList.Add(new SectionViewModel(item.SectionName) { AccessLevelSetting = item.AccessLevelSetting });
                        break;

                    // Data objects bound directly to event-group events are added to _settingList
                    // here and leave settingViewModel null, so the constructor's loop does not add
                    // them a second time.
                    case SettingsElement.ModelTypes.StringDataObject:
                        switch (item.SettingId)
                        {
                            case CameraSettingsEventGroup.SettingId.CameraName:
                                var stringOb = new StringDataObjectViewModel(
                                    new StringDataObject(item.SettingName, CameraSettingsEventGroup.CameraName),
                                    item)
                                {
                                    IsSectionStart = item.IsSectionStart,
                                    IsSectionEnd = item.IsSectionEnd,
                                    AccessLevelSetting = item.AccessLevelSetting,
                                };
                                // Access-level changes of each item are forwarded through
                                // OnUpdateAccessLevel and raised as AccessLevelChanged with this
                                // camera as sender.
                                stringOb.AccessLevelChanged += OnUpdateAccessLevel;
                                _settingList.Add(stringOb);
                                break;
                            case CameraSettingsEventGroup.SettingId.Description:
                                var desctSettings = new StringDataObjectViewModel(
                                    new StringDataObject(item.SettingName, CameraSettingsEventGroup.Description),
                                    item)
                                {
                                    IsSectionStart = item.IsSectionStart,
                                    IsSectionEnd = item.IsSectionEnd,
                                    AccessLevelSetting = item.AccessLevelSetting,
                                };
                                desctSettings.AccessLevelChanged += OnUpdateAccessLevel;
                                _settingList.Add(desctSettings);
                                break;
                            default:
                                // Unknown setting ids are only logged; nothing is added to the
                                // list for them.
                                Logger.LogWarning(
                                    "Settings2CameraViewModel: Unhandled StringDataObject given. Don't know how to create ID: " +
                                    item.PropertyId);
                                break;
                        }

                        break;

                    case SettingsElement.ModelTypes.FolderDataObject:
                        switch (item.SettingId)
                        {
                            case CameraSettingsEventGroup.SettingId.CaptureFolder:
                                var FileIOSetting = new FolderDataObjectViewModel(
                                    new StringDataObject(item.SettingName, CameraSettingsEventGroup.BaseCaptureFolder),
                                    item)
                                {
                                    IsSectionStart = item.IsSectionStart,
                                    IsSectionEnd = item.IsSectionEnd,
                                    AccessLevelSetting = item.AccessLevelSetting,
                                };
                                FileIOSetting.AccessLevelChanged += OnUpdateAccessLevel;
                                _settingList.Add(FileIOSetting);
                                break;

                            case CameraSettingsEventGroup.SettingId.CaptureFolderSalve: //Slave folder must only be available if this is aa multihead camera
                                // The slave folder item receives the event telling whether a
                                // multi-head camera is connected, and this camera's
                                // IsMultiHeadCamera value as it is at construction time.
                                var FileIOSetting2 = new SlaveImageFolderDataObject(
                                    new StringDataObject(item.SettingName, CameraSettingsEventGroup.BaseCaptureFolderSlave),
                                    _cameraSystemSettingsEventGroup.MultiHeadCameraConnected,
                                    CameraSettingsEventGroup.IsMultiHeadCamera.Data,
                                    item)
                                {
                                    IsSectionStart = item.IsSectionStart,
                                    IsSectionEnd = item.IsSectionEnd,
                                    AccessLevelSetting = item.AccessLevelSetting,
                                };
                                FileIOSetting2.AccessLevelChanged += OnUpdateAccessLevel;
                                _settingList.Add(FileIOSetting2);
                                break;

                            default:
                                Logger.LogWarning(
                                    "Settings2CameraViewModel: Unhandled StringDataObject given. Don't know how to create ID: " +
                                    item.PropertyId);
                                break;
                        }
                        break;

                    case SettingsElement.ModelTypes.SelectableDataObject:
                        switch (item.SettingId)
                        {
                            case CameraSettingsEventGroup.SettingId.GroupId:
                                var NumericOb = new SelectableDataObjectViewModel(
                                    new NumericListDataObject<int>(item.SettingName, CameraSettingsEventGroup.GroupId),
                                    item)
                                {
                                    IsSectionStart = item.IsSectionStart,
                                    IsSectionEnd = item.IsSectionEnd,
                                    AccessLevelSetting = item.AccessLevelSetting,
                                };
                                NumericOb.AccessLevelChanged += OnUpdateAccessLevel;
                                _settingList.Add(NumericOb);
                                break;

                            case CameraSettingsEventGroup.SettingId.InstalledOrientation:
                                // Kept in a field so that UpdatePositionOptions can replace its
                                // choices later. The choices are filled right after it is added to
                                // the list.
                                _cameraConfigurationPosition = new SelectableDataObjectViewModel(
                                    new StringDataObject(item.SettingName,
                                        CameraSettingsEventGroup.InstalledOrientation),
                                    item)
                                {
                                    IsSectionStart = item.IsSectionStart,
                                    IsSectionEnd = item.IsSectionEnd,
                                    AccessLevelSetting = item.AccessLevelSetting,
                                };
                                _cameraConfigurationPosition.AccessLevelChanged += OnUpdateAccessLevel;
                                _settingList.Add(_cameraConfigurationPosition);
                                // Fills the choices from the active camera system and binds the
                                // camera configuration that matches the current orientation.
                                UpdatePositionOptions();
                                break;
                            case CameraSettingsEventGroup.SettingId.Link:
                                // A Link element is accepted both as SelectableDataObject and as
                                // BoolDataObject and produces the same bool view model in both
                                // cases.
                                var CameraLinkButtonSetting = new BoolDataObjectViewModel(
                                    new BoolDataObject(item.SettingName,
                                        CameraSettingsEventGroup.Link),
                                    item)
                                {
                                    IsSectionStart = item.IsSectionStart,
                                    IsSectionEnd = item.IsSectionEnd,
                                    AccessLevelSetting = item.AccessLevelSetting,
                                };
                                CameraLinkButtonSetting.AccessLevelChanged += OnUpdateAccessLevel;
                                _settingList.Add(CameraLinkButtonSetting);
                                break;
                            default:
                                Logger.LogWarning("Settings2CameraViewModel: Unhandled SelectableDataObject given. Don't know how to create ID: " + item.PropertyId);
                                break;
                        }
                        break;
                    case SettingsElement.ModelTypes.BoolDataObject:
                        switch (item.SettingId)
                        {
                            case CameraSettingsEventGroup.SettingId.Link:
                                var CameraLinkButtonSetting = new BoolDataObjectViewModel(
                                    new BoolDataObject(item.SettingName, CameraSettingsEventGroup.Link),
                                    item)
                                {
                                    IsSectionStart = item.IsSectionStart,
                                    IsSectionEnd = item.IsSectionEnd,
                                    AccessLevelSetting = item.AccessLevelSetting,
                                };
                                CameraLinkButtonSetting.AccessLevelChanged += OnUpdateAccessLevel;
                                _settingList.Add(CameraLinkButtonSetting);
                                break;
                            default:
                                Logger.LogWarning("Settings2CameraViewModel: Unhandled BoolDataObject given. Don't know how to create ID: " + item.PropertyId);
                                break;
                        }

                        break;

                    // Camera property kinds: the observer builds its view model lazily from the
                    // camera property the registry supplies. The view model is returned so that
                    // the common initialization below applies and the constructor adds it.
                    case SettingsElement.ModelTypes.CameraSelectableDouble:
                    {
                        // Linked means the property id is in this camera's group at construction
                        // time. A null group list counts as not linked.
                        var isPropertyLinked = groupList?.Contains(item.PropertyId) ?? false;
                        var appPropertyObserver = new AppSelectableCameraPropertyViewModel<double>(p =>
                            new SelectableCameraSettingViewModel<double>(p, item.PropertyId, isPropertyLinked,
                                _cameraSystemSettingsEventGroup.SyncedCameraPropertyEvent, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                        AddSelectableCameraPropertyEvent(item, appPropertyObserver);
                        // ViewModel is assigned only inside OnPropertyReplaced. If that has not
                        // run by the time this line executes, the value read here is null and the
                        // item is neither initialized nor added.
                        settingViewModel = appPropertyObserver.ViewModel;
                    }
                        break;
                    case SettingsElement.ModelTypes.CameraLong:
                    {
                        var isPropertyLinked = groupList?.Contains(item.PropertyId) ?? false;
                        var appPropertyObserver = new AppCameraPropertyViewModel<long>(p =>
                            new CameraSettingViewModel<long>(p, item.PropertyId, isPropertyLinked, _cameraSystemSettingsEventGroup.SyncedCameraPropertyEvent, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                        AddCameraPropertyEvent(item, appPropertyObserver);
                        settingViewModel = appPropertyObserver.ViewModel;
                    }
                        break;
                    case SettingsElement.ModelTypes.CameraUint:
                        // Read-write creates an editable setting that can be linked and synced;
                        // read-only creates a view-only setting without link flag or sync event.
                        switch (item.ControlType)
                        {
                            case SettingsElement.ControlTypes.ReadWrite:
                            {
                                var isPropertyLinked = groupList?.Contains(item.PropertyId) ?? false;
                                var appPropertyObserver = new AppCameraPropertyViewModel<uint>(p =>
                                    new CameraSettingViewModel<uint>(p, item.PropertyId, isPropertyLinked, _cameraSystemSettingsEventGroup.SyncedCameraPropertyEvent, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                                AddCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;
                            }
                                break;

                            case SettingsElement.ControlTypes.ReadOnly:
                            {
                                var appPropertyObserver = new AppCameraPropertyViewModel<uint>(p =>
                                    new ReadOnlyCameraSettingViewModel<uint>(p, item.PropertyId, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                                AddCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;
                            }
                                break;

                            // Button actions are not handled for this type and reach the warning
                            // like any unlisted control type.
                            case SettingsElement.ControlTypes.ButtonAction:
                            default:
                                Logger.LogWarning(
                                    $"Settings2CameraViewModel: Unhandled control type={item.ControlType} for property id={item.PropertyId}");
                                break;
                        }

                        break;
                    case SettingsElement.ModelTypes.CameraDouble:
                        switch (item.ControlType)
                        {
                            case SettingsElement.ControlTypes.ReadWrite:
                            {
                                var isPropertyLinked = groupList?.Contains(item.PropertyId) ?? false;
                                var appPropertyObserver = new AppCameraPropertyViewModel<double>(p =>
                                    new CameraSettingViewModel<double>(p, item.PropertyId, isPropertyLinked, _cameraSystemSettingsEventGroup.SyncedCameraPropertyEvent, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                                AddCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;
                            }
                                break;

                            case SettingsElement.ControlTypes.ReadOnly:
                            {
                                var appPropertyObserver = new AppCameraPropertyViewModel<double>(p =>
                                    new ReadOnlyCameraSettingViewModel<double>(p, item.PropertyId, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                                AddCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;
                            }
                                break;

                            case SettingsElement.ControlTypes.ButtonAction:
                            default:
                                Logger.LogWarning(
                                    $"Settings2CameraViewModel: Unhandled control type={item.ControlType} for property id={item.PropertyId}");
                                break;
                        }

                        break;
                    case SettingsElement.ModelTypes.CameraString:
                        // For strings a ButtonAction builds the time-sync pair below. A control
                        // type not listed in this switch leaves settingViewModel null without a
                        // warning.
                        switch (item.ControlType)
                        {
                            case SettingsElement.ControlTypes.ReadWrite:
                            {
                                var isPropertyLinked = groupList?.Contains(item.PropertyId) ?? false;
                                var appPropertyObserver = new AppCameraPropertyViewModel<string>(p =>
                                    new CameraSettingViewModel<string>(p, item.PropertyId, isPropertyLinked, _cameraSystemSettingsEventGroup.SyncedCameraPropertyEvent, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                                AddCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;
                            }
                                break;

                            case SettingsElement.ControlTypes.ReadOnly:
                            {
                                var appPropertyObserver = new AppCameraPropertyViewModel<string>(p =>
                                    new ReadOnlyCameraSettingViewModel<string>(p, item.PropertyId, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                                AddCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;
                            }
                                break;

                            case SettingsElement.ControlTypes.ButtonAction:
                            {
                                #region ** Create and connect the two pieces of information about the time: CurrentTime and TimeSync-Control

                                // An extra element, built here rather than taken from the
                                // descriptions, binds the camera's CurrentTime. Its view model is
                                // created unlinked, without sync event and without value storage.
                                var currentTimeElement = SettingsElement.Build("Current Time", (IAppCamera c) => c.CurrentTime,
                                    SettingsElement.ModelTypes.CameraString, s => { }, true);

                                var appPropertyObserver = new AppCameraPropertyViewModel<string>(p =>
                                    new CameraSettingViewModel<string>(p, currentTimeElement.PropertyId, false, null, item, null, accessLevelStorage, cameraId, settingsGroupName));
                                AddCameraPropertyEvent(currentTimeElement, appPropertyObserver);
                                var currentTimeViewModel = appPropertyObserver.ViewModel;

                                // The variable is reused for the sync button. Only this second
                                // view model is returned; the current-time model is not added to
                                // the list and is only handed to the sync view model, while both
                                // observers are kept alive in _appPropertyObservers.
                                appPropertyObserver = new AppCameraPropertyViewModel<string>(p =>
                                    new SyncTimeCameraSettingViewModel(p, item.PropertyId, currentTimeViewModel, item, null, accessLevelStorage, cameraId, settingsGroupName));
                                AddCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;
                                #endregion
                            }
                                break;
                        }

                        break;
                    case SettingsElement.ModelTypes.CameraSelectableLong:
                        switch (item.ControlType)
                        {
                            case SettingsElement.ControlTypes.ReadWrite:
                            {
                                var isPropertyLinked = groupList?.Contains(item.PropertyId) ?? false;
                                var appPropertyObserver = new AppSelectableCameraPropertyViewModel<long>(p =>
                                    new SelectableCameraSettingViewModel<long>(p, item.PropertyId, isPropertyLinked, _cameraSystemSettingsEventGroup.SyncedCameraPropertyEvent, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                                AddSelectableCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;
                            }
                                break;

                            case SettingsElement.ControlTypes.ReadOnly:
                            {
                                var appPropertyObserver = new AppSelectableCameraPropertyViewModel<long>(p =>
                                    new ReadOnlyCameraSelectableSettingViewModel<long>(p, item.PropertyId, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                                AddSelectableCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;
                            }
                                break;

                            case SettingsElement.ControlTypes.ButtonAction:
                            {
                                // Apply button: the index function reads the camera's current
                                // value through ButtonActionPropertyId and maps it to a position
                                // in the property's values with GetIndexOfValue, which gives -1
                                // when the camera is disconnected or the value is missing.
                                var appPropertyObserver = new AppSelectableCameraPropertyViewModel<long>(p =>
                                    new CameraSettingButtonActionViewModel<long>(p, item.PropertyId,
                                        prop => GetIndexOfValue(prop, item.ButtonActionPropertyId), item, storage, accessLevelStorage, cameraId, settingsGroupName, "Apply"));

                                AddSelectableCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;
                            }
                                break;

                            default:
                                Logger.LogWarning(
                                    $"Settings2CameraViewModel: Unhandled control type={item.ControlType} for property id={item.PropertyId}");
                                break;
                        }

                        break;
                    case SettingsElement.ModelTypes.CameraSelectableBool:
                        switch (item.ControlType)
                        {
                            case SettingsElement.ControlTypes.ReadWrite:
                            {
                                var isPropertyLinked = groupList?.Contains(item.PropertyId) ?? false;
                                var appPropertyObserver = new AppSelectableCameraPropertyViewModel<bool>(p =>
                                    new SelectableCameraSettingViewModel<bool>(p, item.PropertyId, isPropertyLinked, _cameraSystemSettingsEventGroup.SyncedCameraPropertyEvent, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                                AddSelectableCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;
                            }
                                break;

                            case SettingsElement.ControlTypes.ReadOnly:
                            {
                                var appPropertyObserver = new AppSelectableCameraPropertyViewModel<bool>(p =>
                                    new ReadOnlyCameraSelectableSettingViewModel<bool>(p, item.PropertyId, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                                AddSelectableCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;
                            }
                                break;

                            case SettingsElement.ControlTypes.ButtonAction:
                            {
                                #region ** Create and connect the two pieces of information:  disabled for setting external hardware (Enable AWB, Disable AWB)

                                // Helper models for NetworkSetup and CustomWB, built from ad-hoc
                                // elements and created unlinked without sync event, are passed to
                                // the restore-to-default button. Only the button is returned and
                                // added to the list.
                                var networkElement = SettingsElement.Build("NetworkSetup", (IAppCamera c) => c.NetworkSetup,
                                    SettingsElement.ModelTypes.CameraSelectableBool, s => { }, true);

                                var appPropertyObserver = new AppSelectableCameraPropertyViewModel<bool>(p =>
                                    new SelectableCameraSettingViewModel<bool>(p, networkElement.PropertyId, false, null, item, storage, accessLevelStorage, cameraId, settingsGroupName));
                                AddSelectableCameraPropertyEvent(networkElement, appPropertyObserver);
                                var networkViewModel = appPropertyObserver.ViewModel;

                                var customWbElement = SettingsElement.Build("CustomWB", (IAppCamera c) => c.CustomWB,
                                    SettingsElement.ModelTypes.CameraSelectableBool, s => { }, true);

                                appPropertyObserver = new AppSelectableCameraPropertyViewModel<bool>(p =>
                                    new SelectableCameraSettingViewModel<bool>(p, customWbElement.PropertyId, false, null, item, storage, accessLevelStorage, cameraId, settingsGroupName));
                                AddSelectableCameraPropertyEvent(customWbElement, appPropertyObserver);
                                var customWbViewModel = appPropertyObserver.ViewModel;

                                appPropertyObserver = new AppSelectableCameraPropertyViewModel<bool>(p =>
                                    new RestoreToDefaultButtonViewModel(p, item.PropertyId, networkViewModel, customWbViewModel,
                                        item, storage, accessLevelStorage, cameraId, settingsGroupName));

                                AddSelectableCameraPropertyEvent(item, appPropertyObserver);
                                settingViewModel = appPropertyObserver.ViewModel;

                                #endregion
                            }
                                break;

                            default:
                                Logger.LogWarning(
                                    $"Settings2CameraViewModel: Unhandled control type={item.ControlType} for property id={item.PropertyId}");
                                break;
                        }

                        break;
                    case SettingsElement.ModelTypes.CameraSelectableWithSwitchLong:
                    {
                        // A switch setting needs its on/off labels and value getters in Args. Any
                        // other Args type is logged and no model is created.
                        var args = item.Args;
                        if (args is ArgsForSelectableCameraSettingWithSwitchViewModel settingArgs)
                        {
                            var isPropertyLinked = groupList?.Contains(item.PropertyId) ?? false;
                            // GetOnIndex and GetOffIndex translate the camera's on and off values
                            // into indices in the selectable values, or -1 when GetIndexOfValue
                            // cannot find them.
                            var appPropertyObserver = new AppSelectableCameraPropertyViewModel<long>(p =>
                                new SelectableCameraSettingWithSwitchViewModel(p, item.PropertyId, isPropertyLinked, _cameraSystemSettingsEventGroup.SyncedCameraPropertyEvent, new SelectableCameraSettingWithSwitchViewModelArgs
                                {
                                    OffValueString = settingArgs.OffValueString,
                                    OnValueString = settingArgs.OnValueString,
                                    GetOnIndex = prop => GetIndexOfValue(prop, settingArgs.GetOnValue),
                                    GetOffIndex = prop => GetIndexOfValue(prop, settingArgs.GetOffValue)
                                }));

                            AddSelectableCameraPropertyEvent(item, appPropertyObserver);
                            settingViewModel = appPropertyObserver.ViewModel;
                        }
                        else
                        {
                            Logger.LogWarning("Argument to SelectableCameraSettingWithSwitchViewModel is of wrong type");
                        }
                    }
                        break;
                    case SettingsElement.ModelTypes.CameraIndicatorBool:
                    {
                        // The indicator is a read-only bool display, so it gets neither a link
                        // flag nor the sync event.
                        var appPropertyObserver = new AppSelectableCameraPropertyViewModel<bool>(p =>
                            new CameraSettingIndicatorViewModel(p, item.PropertyId, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                        AddSelectableCameraPropertyEvent(item, appPropertyObserver);
                        settingViewModel = appPropertyObserver.ViewModel;
                    }
                        break;

                    case SettingsElement.ModelTypes.FileNameBuilder:
                        // The file-name builder edits this camera's file-name blocks and uses the
                        // system-wide synced file name and constant-length settings.
                        var FilenameSetting = new FileNameBuildingViewModel(
                            _fileNameBuildingService,
                            CameraSettingsEventGroup.FileNameBlocks,
                            _cameraSystemSettingsEventGroup.SyncedFileName,
                            _cameraSystemSettingsEventGroup.ConstantFileNameLength,
                            item)
                        {
                            IsSectionStart = item.IsSectionStart,
                            IsSectionEnd = item.IsSectionEnd,
                            AccessLevelSetting = item.AccessLevelSetting,
                        };
                        FilenameSetting.AccessLevelChanged += OnUpdateAccessLevel;
                        _settingList.Add(FilenameSetting);
                        break;
                    case SettingsElement.ModelTypes.CameraIp:
                    {
                        var isPropertyLinked = groupList?.Contains(item.PropertyId) ?? false;
                        var appPropertyObserver = new AppCameraPropertyViewModel<string>(p =>
                            new IpCameraSettingViewModel(p, item.PropertyId, isPropertyLinked, _cameraSystemSettingsEventGroup.SyncedCameraPropertyEvent, item, storage, accessLevelStorage, cameraId, settingsGroupName));

                        AddCameraPropertyEvent(item, appPropertyObserver);
                        settingViewModel = appPropertyObserver.ViewModel;
                    }
                        break;
                    case SettingsElement.ModelTypes.Aggregator:
                        // Sub-elements go through ToSetting recursively and the results become the
                        // aggregator's children. Only the aggregator itself gets the common
                        // initialization below; the visibility update methods later pass flags to
                        // its sub-models.
                        if (item is IAggregatorOfSettingsElements aggregator)
                        {
                            var subModels = aggregator.SubElements.Select(ToSetting).ToArray();
                            settingViewModel = new CameraSettingAggregatorViewModel(item.SettingName, subModels, item);
                        }
                        else
                        {
                            Logger.LogWarning("Aggregator of App camera properties does not implement IAggregatorOfSettingsElements interface.");
                        }
                        break;
                    case SettingsElement.ModelTypes.DiskFreeSpace:
                    {
                        // The command asks the camera to send its disk free space and is available
                        // only while IsConnected is true. It re-evaluates its availability each
                        // time IsConnected changes.
                        var updateFreeDickSpaceCommand = new AvailabilityTrackingCommand(_ => _appCamera.Camera.SendDiskFreeSpace(), _ => IsConnected)
                            .RequeryOnPropertyChanged(this, nameof(IsConnected));

                        // Storage capacity is read through a lambda, so it follows whichever
                        // camera is attached later and yields null while none is attached.
                        var appPropertyObserver = new AppCameraPropertyViewModel<uint>(p =>
                            new DiskFreeSpaceViewModel(p, item.PropertyId,
                                () => _appCamera?.StorageCapacity,
                                updateFreeDickSpaceCommand, () => CameraSettingsEventGroup.LocalDiskFreeSpace, item));

                        AddCameraPropertyEvent(item, appPropertyObserver);
                        settingViewModel = appPropertyObserver.ViewModel;
                    }
                    break;

                    default:
                        // Unknown model types are logged and produce no item.
                        Logger.LogWarning($"Settings2CameraViewModel: Unhandled model-type: {item.ModelType}");
                        break;
                }

                // Common initialization for camera settings: brush of the current group,
                // group-membership callback, section flags, current visibility flags and access
                // level. Example: access level Company gives ShowProtectedSettings true and
                // ShowServiceSettings false; Service gives both true.
                if (settingViewModel is not null)
                {
                    settingViewModel.GroupColor = CameraColor;
                    settingViewModel.InGroupEvent += OnIsInGroupChanged;
                    settingViewModel.IsSectionStart = item.IsSectionStart;
                    settingViewModel.IsSectionEnd = item.IsSectionEnd;
                    settingViewModel.ShowAdvancedSettings = _showAdvancedSettings.Data;
                    settingViewModel.ShowProtectedSettings = 
                                           (_accessLevelsSettings.Data == SettingAccessLevels.Company ||
                                                _accessLevelsSettings.Data == SettingAccessLevels.Service);
                    settingViewModel.ShowServiceSettings = _accessLevelsSettings.Data == SettingAccessLevels.Service;
                    settingViewModel.AccessLevelSetting = item.AccessLevelSetting;
                    settingViewModel.AccessLevelChanged += OnUpdateAccessLevel;
                }

                // null is returned for items that don't correspond to a camera setting.
                return settingViewModel;
            }

            #endregion
        }

        /// <summary>
        /// Stores the mapping camId to installedOrientation in the shared map. An existing entry is
        /// removed first so that Add is never given a key already present, and the map is then
        /// assigned back to the event's Data.
        /// </summary>
        void AddOrUpdateSerialToName(string camId, string installedOrientation)
        {
            var cameraSerialToName = _cameraSystemSettingsEventGroup.CameraSerialToName.Data;
            if (cameraSerialToName.ContainsKey(camId))
            {
                cameraSerialToName.Remove(camId);
            }
            cameraSerialToName.Add(camId, installedOrientation);
            _cameraSystemSettingsEventGroup.CameraSerialToName.Data = cameraSerialToName;
        }

        /// <summary>
        /// Function that invokes passed delegate for getting long value and search across values for getting index for that value.
        /// </summary>
        private int GetIndexOfValue(ISelectableCameraProperty<long> property, Func<IAppCamera, long> onValueFunc)
        {
            // Aperture / Shutter speed can be unavaiable (NonLiveMode and not properly loaded camera properties).
            // Prevent potential exceptions caused by accessing non-available properties of the driver.
            // IsEnabled is used for this purpose.
            if (!IsConnected || !property.IsEnabled)
                return -1;

            // Reads the target value from the attached camera and returns the position of the
            // first value whose Raw equals it. Example: raw values 100, 200 and 400 with a target
            // of 200 give index 1.
            var onValue = onValueFunc(_appCamera);
            try
            {
                return property
                    .Values
                    .Select((val, idx) => (val, idx))
                    .First(t => t.val.Raw == onValue)
                    .idx;
            }
            catch (Exception)
            {
                // First throws when no value matches. That case, and any other exception during
                // the lookup, yields -1.
                return -1;
            }

        }

        /// <summary>
        /// All tasks to undo the constructor's global-hooks.
        /// </summary>
        public void Unsubscribe()
        {
            // Each call mirrors a Subscribe in the constructor with the same EventId, so a handler
            // added there must be removed here with the same client id.
            CameraSettingsEventGroup.FlightPlanName.Unsubscribe(_dataEventDispatcher, (int)EventId.kFlightPlanName);
            CameraSettingsEventGroup.BaseCaptureFolder.Unsubscribe(_dataEventDispatcher, (int)EventId.kCaptureFolder);
            CameraSettingsEventGroup.BaseCaptureFolderSlave.Unsubscribe(_dataEventDispatcher, (int)EventId.kCaptureFolderSlave);
            CameraSettingsEventGroup.CameraName.Unsubscribe(_dataEventDispatcher, (int)EventId.kCameraName);
            CameraSettingsEventGroup.GroupId.Unsubscribe(_dataEventDispatcher, (int)EventId.kCameraGroupId);
            CameraSettingsEventGroup.InstalledOrientation.Unsubscribe(_dataEventDispatcher, (int)EventId.kCameraPosition);
            _cameraSystemSettingsEventGroup.SelectedCameraSystemConfiguration.Unsubscribe(_dataEventDispatcher, (int)EventId.kActiveCameraSystem);

            _showAdvancedSettings.Unsubscribe(_dataEventDispatcher, (int)EventId.kShowAdvancedSettings);
            _accessLevelsSettings.Unsubscribe(_dataEventDispatcher, (int)EventId.kShowPasswordProtectedSettings);
            _currentSkin.Unsubscribe(_dataEventDispatcher, (int)EventId.kSkinChanged);

            _groupSettingsDictionary.PropertyAdded -= OnPropertyAddedToGroup;
            _groupSettingsDictionary.PropertyRemoved -= OnPropertyRemovedFromGroup;
        }
        public void ApplyToAllDataEventDelegate(DataEventBase dataEvent)
        {
            // Forwards to the delegate given at construction, with this camera view model as the
            // source.
            _applyToAllCamerasDelegate.Invoke(this, dataEvent);
        }
        public void UpdatePositionOptions()
        {
            // Without an active camera system the choices stay as they are;
            // UpdateCameraConfiguration is still called and returns early for the same reason.
            var cameraSystemConfig = _cameraSystemConfigurationManager.ActiveCameraSystem;
            if (cameraSystemConfig != null)
            {
                // The choices are the configuration names of the active system, in its order.
                var choices = cameraSystemConfig.Cameras.Select(c => c.Name).ToList();
                _cameraConfigurationPosition.OverrideSettingsList(choices);

                //check if current camConfig exists in new system
                if (cameraSystemConfig.Cameras.Contains(CameraSettingsEventGroup.CameraConfiguration))
                {
                    // The configuration already bound to this camera exists in the new system, so
                    // the orientation is set to that configuration's name.
                    CameraSettingsEventGroup.InstalledOrientation.Data = CameraSettingsEventGroup.CameraConfiguration.Name;
                }
                else
                {
                    // Otherwise the orientation is kept when a configuration of the same name
                    // exists, and set to an empty string when none does, which leaves no
                    // configuration to bind.
                    var dataItem = CameraSettingsEventGroup.InstalledOrientation.Data;
                    if (!choices.Contains(dataItem))
                        CameraSettingsEventGroup.InstalledOrientation.Data = "";
                }
            }

            // Binds the configuration named by the possibly changed orientation.
            UpdateCameraConfiguration();
        }
        /// <summary>
        /// Sets a section's level from the items between it and the next section, checking User,
        /// Company, Service and Advanced in that order, so the first found wins. Example: for the
        /// list S0, a, b, S1, c, S0 is at 0, sectionIndex is 1, the next section is at 3 and
        /// Take(2) yields a and b.
        /// </summary>
        public void UpdateAccessLevelOnSection(SectionViewModel sectionVM)
        {
            // To know scope of settings in section we work with above and below sections of current section.
            var sectionIndex = SettingList.ToList().IndexOf(sectionVM) + 1;
            // Items after the section; they are only scanned to find the next section.
            var aboveRange = SettingList.ToList().GetRange(sectionIndex, SettingList.Count() - sectionIndex);
            // Stays 0 when no later section exists. The Take count is then negative, the range is
            // empty and the section keeps the level it was created with.
            var bellowSectionIndex = 0;

            // Gets index of closest section below
            foreach (var sequent in aboveRange)
            {
                if (sequent is SectionViewModel)
                {
                    bellowSectionIndex = SettingList.ToList().IndexOf(sequent);
                    break;
                }
            }

            // From all setting view models we leave only those which between sections.
            var camSetInRange = SettingList.ToList().Skip(sectionIndex).Take(bellowSectionIndex - sectionIndex).ToList();

            //Form a list of all access levels values in this 'range' 
            var accessLevels = new List<SettingAccessLevels>();

            // Only items implementing IIsAdvancedSetting contribute a level; others are ignored.
            foreach (var item in camSetInRange)
            {
                if (item is IIsAdvancedSetting adv)
                {
                    accessLevels.Add(adv.AccessLevelSetting);
                }
            }

            //Compare access levels values and set correspond level to 'this' section
            if (accessLevels.Any(i => i == SettingAccessLevels.User))
            {
                // A single User item makes the whole section User. If no level in the range
                // matches any of the four checks, the section is left unchanged.
                sectionVM.AccessLevelSetting = SettingAccessLevels.User;
                return;
            }
            if (accessLevels.Any(i => i == SettingAccessLevels.Company))
            {
                sectionVM.AccessLevelSetting = SettingAccessLevels.Company;
                return;
            }
            if (accessLevels.Any(i => i == SettingAccessLevels.Service))
            {
                sectionVM.AccessLevelSetting = SettingAccessLevels.Service;
                return;
            }
            if (accessLevels.Any(i => i == SettingAccessLevels.Advanced))
            {
                sectionVM.AccessLevelSetting = SettingAccessLevels.Advanced;
            }
        }

        private void UpdateShowAdvancedSettings()
        {
            // Items implementing IIsAdvancedSetting receive the flag, and aggregators also pass it
            // to each sub-model. Other items are only logged.
            var advSettings = _showAdvancedSettings.Data;
            foreach (var item in SettingList)
            {
                if (item is IIsAdvancedSetting setting)
                {
                    if (setting is CameraSettingAggregatorViewModel aggregator)
                    {
                        foreach (var camSet in aggregator.SubModels)
                            camSet.ShowAdvancedSettings = advSettings;
                    }
                    setting.ShowAdvancedSettings = advSettings;
                }
                else
                {
                    Logger.LogInformation("Forgot to make an cameraSetting implement IsAdvancedSetting interface");
                }
            }
        }
        private void UpdateShowProtectedSettings()
        {
            // Protected settings and the access-level display are shown for the Company and
            // Service levels and hidden for any other level.
            bool showPasswordProtectedSettings =
                _accessLevelsSettings.Data == SettingAccessLevels.Company ||
                    _accessLevelsSettings.Data == SettingAccessLevels.Service;

            foreach (var item in SettingList)
            {
                if (item is IIsAdvancedSetting setting)
                {
                    if (setting is CameraSettingAggregatorViewModel aggregator)
                    {
                        foreach (var camSet in aggregator.SubModels)
                        {
                            camSet.ShowProtectedSettings = showPasswordProtectedSettings;
                            camSet.ShowAccessLevels = showPasswordProtectedSettings;
                        }
                    }
                    setting.ShowProtectedSettings = showPasswordProtectedSettings;
                    setting.ShowAccessLevels = showPasswordProtectedSettings;
                }
                else
                {
                    Logger.LogInformation("Forgot to make an cameraSetting implement IsAdvancedSetting interface");
                }
            }
        }
        private void UpdateShowServiceSettings()
        {
            // Only the Service level shows service settings.
            var advSettings = _accessLevelsSettings.Data == SettingAccessLevels.Service;
            foreach (var item in SettingList)
            {
                if (item is IIsAdvancedSetting setting)
                {
                    if (setting is CameraSettingAggregatorViewModel aggregator)
                    {
                        foreach (var camSet in aggregator.SubModels)
                            camSet.ShowServiceSettings = advSettings;
                    }
                    setting.ShowServiceSettings = advSettings;
                }
                else
                {
                    Logger.LogInformation("Forgot to make an cameraSetting implement IsAdvancedSetting interface");
                }
            }
        }
        private void OnPropertyRemovedFromGroup(int groupId, string propertyId)
        {
            // Changes in other groups are ignored; only this camera's current group id counts.
            if (CameraSettingsEventGroup.GroupId.Data == groupId)
            {
                UpdateIsInGroupAndColor(propertyId, false);
            }
        }

        private void OnPropertyAddedToGroup(int groupId, string propertyId)
        {
            if (CameraSettingsEventGroup.GroupId.Data == groupId)
            {
                UpdateIsInGroupAndColor(propertyId, true);
            }
        }

        /// <summary>
        /// Marks every camera setting with the given property id as linked or unlinked and
        /// refreshes its brush from the current group id.
        /// </summary>
        private void UpdateIsInGroupAndColor(string propertyId, bool Enable)
        {
            foreach (var item in SettingList)
            {
                if (item is CameraSettingBase cameraSetting && cameraSetting.PropertyId == propertyId)
                {
                    cameraSetting.IsInGroup = Enable;
                    cameraSetting.GroupColor = CameraColor;
                }
            }
        }
        /// <summary>
        /// Only IsOpened is handled. Connection state follows the camera's IsOpened and is false
        /// while no camera is attached.
        /// </summary>
        private void OnCameraPropertyChange(PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsOpened")
            {
                if (_appCamera != null && _appCamera.Camera.IsOpened)
                {
                    IsConnected = true;
                }
                else
                {
                    IsConnected = false;
                }
                // Update boolean combinations in XAML-bindings.
                NotifyOfPropertyChange("IsIpCamera");
            }
        }
        /// <summary>
        /// Group id 0 is not treated as a group here, so toggling a setting's link does nothing
        /// then. Otherwise the property is added to or removed from the shared dictionary under
        /// this camera's group id.
        /// </summary>
        private void OnIsInGroupChanged(object sender, bool value)
        {
            if (CameraSettingsEventGroup.GroupId.Data == 0)
                return;

            Logger.LogInformation("IsInGroup changed to " + value);
            // Notify everybody that a new camera was added to the GroupId.
            if (sender is CameraSettingBase cameraSetting)
            {
                if (value)
                {
                    _groupSettingsDictionary.AddProperty(CameraSettingsEventGroup.GroupId.Data, cameraSetting.PropertyId);
                }
                else
                {
                    _groupSettingsDictionary.RemoveProperty(CameraSettingsEventGroup.GroupId.Data, cameraSetting.PropertyId);
                }
            }
            else
            {
                Logger.LogWarning("Unexpected CameraSetting is added to group");
            }
        }
        /// <summary>
        /// Resolves a display name for the changed item: a Settings2Item title first, then a camera
        /// setting's property id, then the file-name builder's title, otherwise an empty string.
        /// The level and name are passed on with this instance as sender.
        /// </summary>
        private void OnUpdateAccessLevel(object sender, SettingAccessLevels value)
        {
            string titleValue = "";
            
            //To see setting title by setting view type
            if (sender is Settings2Item settings2Item)
            {
                titleValue = settings2Item.Title;
            }
            else
            {
                if (sender is CameraSettingBase cameraSetting)
                {
                    titleValue = cameraSetting.PropertyId;
                }
                else
                {
                    if (sender is FileNameBuildingViewModel fileNameBuildingViewModel)
                    {
                        titleValue = fileNameBuildingViewModel.Title;
                    }
                }
            }
            AccessLevelChanged?.Invoke(this, value, titleValue);
        }
        #endregion

        /// <summary>
        /// Raised when the access level of one of the settings changes.
        /// </summary>
        public event Action<SettingsCameraViewModel, SettingAccessLevels, string> AccessLevelChanged;

        #region ** private utils

        /// <summary>
        /// Setting the folder on the camera may throw, for example for a path that is too long or a
        /// folder that cannot be created; such failures are reported as unrecoverable instead of
        /// propagating.
        /// </summary>
        private void SetCaptureFolder(string captureFolder)
        {
            // For too-long-paths, exceptions must be catched, e.g.:
            /*System.IO.PathTooLongException: The specified path, file name, or both are too long. The fully qualified file name must be less than 260
               characters, and the directory name must be less than 248 characters.
               bei CaptureEngine.Spinnaker7ImageReception.CreateFileNameAvoidingOverwriting(String captureFolder, UInt64 imageCounter, String mediaExtension)
               bei CaptureEngine.Spinnaker7CaptureSystem.StartPropertyingDriverBeforeCapture()
               bei CaptureEngine.ImageReception.CheckFilenameRequestMode(Object listItem, SerialAndTimeBasedFileNameBuilding& fileNameBuilding, Int64& imageCounter, Int32& nsX, Int32& nsY, Byte& imageType, FileNameContainingEcefCenterCoord& fileNameContainingEcefCenterCoord)
               */
            try
            {
                _appCamera.Camera.CaptureFolder = captureFolder;
            }
            catch (Exception exc)
            {
                // The report message names the folder on a line of its own.
                var message = new StringBuilder();
                message.AppendLine("Folder does not exist and cannot be created:");
                message.AppendLine();
                message.AppendLine(captureFolder);
                ExceptionManager.OnUnrecoverableException(exc.Message, message.ToString());
            }
        }

        #endregion

        #region ** IDataEventHandler

        /// <inheritdoc/>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Any exception in a handler is caught and logged with the client id, so one failing
            // event does not escape into the dispatcher.
            try
            {
                switch ((EventId) clientId)
                {
                    case EventId.kFlightPlanName:
                    {
                        // Nothing to do without a camera, and an empty flight plan name leaves the
                        // folders as they are.
                        if (_appCamera is null || CameraSettingsEventGroup.FlightPlanName.Data == "")
                            return;

                        Logger.LogDebug(CameraName + " - received new flight plan name " + CameraSettingsEventGroup.FlightPlanName.Data);
                        // The full folder is built by FullCaptureFolder from the base folder
                        // event; the slave folder is set in the same way when the camera is
                        // multi-head.
                        SetCaptureFolder(CameraSettingsEventGroup.FullCaptureFolder(CameraSettingsEventGroup.BaseCaptureFolder));
                        if (_appCamera.TryGetMultiHeadCamera(out IMultiHeadCamera mhCamera))
                            mhCamera.CaptureFolderSlave = CameraSettingsEventGroup.FullCaptureFolder(CameraSettingsEventGroup.BaseCaptureFolderSlave);
                    }
                        break;

                    case EventId.kCaptureFolder:
                    {
                        if (_appCamera is null)
                            return;

                        Logger.LogDebug(CameraName + " - received new base capture folder " + CameraSettingsEventGroup.BaseCaptureFolder.Data);
                        // With a flight plan name the full folder is used, otherwise the bare base
                        // folder.
                        if (CameraSettingsEventGroup.FlightPlanName.Data != "")
                            SetCaptureFolder(CameraSettingsEventGroup.FullCaptureFolder(CameraSettingsEventGroup.BaseCaptureFolder));
                        else
                            SetCaptureFolder(CameraSettingsEventGroup.BaseCaptureFolder.Data);
                    }
                        break;

                    case EventId.kCaptureFolderSlave:
                    {
                        // Only a multi-head camera has a slave folder; for any other camera this
                        // event is ignored.
                        if (!_appCamera.TryGetMultiHeadCamera(out IMultiHeadCamera mhCamera))
                            return;

                        if (CameraSettingsEventGroup.FlightPlanName.Data != "")
                            mhCamera.CaptureFolderSlave = CameraSettingsEventGroup.FullCaptureFolder(CameraSettingsEventGroup.BaseCaptureFolderSlave);
                        else
                            mhCamera.CaptureFolderSlave = CameraSettingsEventGroup.BaseCaptureFolderSlave.Data;
                    }
                        break;

                    case EventId.kCameraName:
                        // The title is recomputed from CameraName, which falls back to CameraId
                        // when the name is empty.
                        NotifyOfPropertyChange(nameof(CameraName));
                        break;

                    case EventId.kCameraGroupId:
                    {
                        // A new group id means a different set of linked properties and a
                        // different color.
                        UpdateIsInGroupForAllSettings();
                        ChangeColorAccordingToGroup();
                    }
                        break;

                    case EventId.kShowAdvancedSettings:
                    {
                        UpdateShowAdvancedSettings();
                    }
                        break;

                    case EventId.kShowPasswordProtectedSettings:
                    {
                        // The access level controls both the protected and the service visibility,
                        // so both are refreshed.
                        UpdateShowProtectedSettings();
                        UpdateShowServiceSettings();
                    }
                        break;

                    case EventId.kSkinChanged:
                    {
                        // Brushes are looked up again in the application resources, for the title
                        // and for every camera setting.
                        NotifyOfPropertyChange(nameof(CameraColor));
                        ChangeColorAccordingToGroup();
                    }
                        break;
                    case EventId.kCameraPosition:
                    {
                        // A new installed orientation rebinds this camera to the configuration of
                        // that name.
                        UpdateCameraConfiguration();
                    }
                        break;
                    case EventId.kActiveCameraSystem:
                    {
                        // Refreshes choices and the configuration binding for the new system.
                        UpdatePositionOptions();
                    }
                        break;
                } //switch eventID
            }
            catch (Exception exception)
            {
                Logger.LogWarning($"SettingsCameraViewModel: failed HandleDataEvent: {clientId}.{exception.Message}");
            }
        }

        /// <summary>
        /// Binds this camera to the configuration whose name equals InstalledOrientation. Unless
        /// forced, nothing happens when that configuration is already bound; the Camera setter
        /// forces it so that the connected flag and serial are rewritten even when the
        /// configuration did not change.
        /// </summary>
        void UpdateCameraConfiguration(bool forceUpdate = false)
        {
            // #definition installedOrientation is a config with the same name
            //The cameraSystem is expected to be activated
            var cameraSystem = _cameraSystemConfigurationManager.ActiveCameraSystem;
            if (cameraSystem == null)
                return;

            // Null when no configuration of that name exists, for example after the orientation
            // was cleared; binding null then only releases the old configuration.
            CameraConfiguration cameraConfiguration = FindCameraConfigurationInSystemByName(cameraSystem);

            //Check change
            if (!forceUpdate && CameraSettingsEventGroup.CameraConfiguration == cameraConfiguration)
                return;

            // Camera configurations are implemented as singleton objects.
            // If one camera is removed the configuration should be free for the remaining cameras.
            // It is not allowed to connect multiple cameras to the same camera configuration.
            DisconnectHwCameraFromConfiguration();

            // Binds the new configuration, then refreshes the serial-to-name map with the current
            // orientation.
            ConnectedHwCameraToConfiguration(cameraConfiguration);
            AddOrUpdateSerialToName(CameraId, CameraSettingsEventGroup.InstalledOrientation.Data);
        }
        private CameraConfiguration FindCameraConfigurationInSystemByName(CameraSystemConfiguration cameraSystem)
        {
            // FirstOrDefault takes the first configuration with this name and returns null when
            // none has it.
            var cameraConfigName = CameraSettingsEventGroup.InstalledOrientation.Data;
            // iXCamera => Find the camera configuration by name. There should be at most one of a given name.

            return cameraSystem.Cameras.FirstOrDefault(cam => cam.Name == cameraConfigName);
        }

        private void DisconnectHwCameraFromConfiguration()
        {
            if (CameraSettingsEventGroup.CameraConfiguration != null)
            {
                // Releasing the old configuration lets another camera bind it.
                CameraSettingsEventGroup.CameraConfiguration.IsConnectedToHwCamera = false;
                CameraSettingsEventGroup.CameraConfiguration.HwCameraSerial = "";
            }
        }

        private void ConnectedHwCameraToConfiguration(CameraConfiguration cameraConfiguration)
        {
            CameraSettingsEventGroup.CameraConfiguration = cameraConfiguration;
            if (CameraSettingsEventGroup.CameraConfiguration != null)
            {
                // Clears HwCameraConfiguration and records whether a camera is attached and its
                // serial; with no camera attached the serial is an empty string.
                CameraSettingsEventGroup.CameraConfiguration.HwCameraConfiguration = null;
                CameraSettingsEventGroup.CameraConfiguration.IsConnectedToHwCamera = _appCamera != null;
                CameraSettingsEventGroup.CameraConfiguration.HwCameraSerial = _appCamera != null ? _appCamera.Serial.Value.Raw : "";
            }
        }

        private void UpdateIsInGroupForAllSettings()
        {
            // A group with no entry gives null, which is treated as an empty list so every setting
            // becomes unlinked.
            var groupList = _groupSettingsDictionary.GetProperties(CameraSettingsEventGroup.GroupId.Data);
            groupList ??= new List<string>();

            foreach (var item in SettingList)
            {
                if (item is CameraSettingBase cameraSetting)
                {
                    var Enable = groupList.Contains(cameraSetting.PropertyId);
                    cameraSetting.IsInGroup = Enable;
                }
            }
        }
        private void ChangeColorAccordingToGroup()
        {
            // Every camera setting gets the brush of the current group id, then the title color
            // and foreground bindings are notified.
            var brush = CameraColor;

            foreach (var item in SettingList)
            {
                if (item is CameraSettingBase cameraSetting)
                {
                    cameraSetting.GroupColor = brush;
                }
            }
            NotifyOfPropertyChange(nameof(CameraColor));
            NotifyOfPropertyChange(nameof(CameraTitleForeground));
        }
        #endregion

        #region ** UI handlers

        /// <summary>
        /// Click on image named by CameraName.
        /// </summary>
        public void OnTitleClick()
        {
            IsSelected = !_isSelected; // flipping IsSelected toggles the outer glow of the button
            Logger.LogInformation("Title is clicked: " + _isSelected);
        }

        /// <summary>
        /// Double-click on image named by CameraName.
        /// </summary>
        public void EnterPopup(object sender)
        {
            Logger.LogInformation("Popup is clicked");
            // Requires the attached view to be a SettingsCameraView; otherwise the click is
            // ignored.
            if (GetView(null) is not SettingsCameraView view)
                return;

            // The popup menu is a resource of the view; when found it is opened below the element
            // that was clicked.
            var ctxMenu = view.FindResource("PopupMenu") as ContextMenu;
            if (ctxMenu != null)
            {
                ctxMenu.Placement = PlacementMode.Bottom;
                ctxMenu.PlacementTarget = sender as UIElement;
                ctxMenu.IsOpen = true;
            }
        }
        public void OnConnect()
        {
            Logger.LogInformation("Connect");
            try
            {
                // Opens the camera when one is attached and still closed. With no camera, or an
                // already open one, the request is raised as TryConnectEvent instead.
                if (_appCamera != null && !_appCamera.Camera.IsOpened)
                {
                    // Open camera asynchronously so UI is responsive in case of long camera connect times.
                    _appCamera.Camera.Open().ContinueWith((t) =>
                    {
                        // The continuation runs only when the open task faults. It shows the inner
                        // exception message, or "unknown" when there is none.
                        var excMessage = t.Exception?.InnerException?.Message ?? "unknown";
                        PopupMessage.Show("Camera Error", $"Failed open camera {_appCamera.CameraId}. Exception: {excMessage}");

                    }, TaskContinuationOptions.OnlyOnFaulted);
                }
                else
                    TryConnectEvent?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                // Only exceptions thrown while starting the open reach this catch; failures of the
                // open task itself go to the continuation.
                Logger.LogError(exception, "Unexpected camera close exception.");
            }
        }

        public void OnDisconnect()
        {
            Logger.LogInformation("Disconnect");
            try
            {
                if (_appCamera != null && _appCamera.Camera.IsOpened)
                {
                    // Closing is started without waiting, and the view shows disconnected right
                    // away.
                    _appCamera.Camera.CloseAsync();
                    IsConnected = false;
                }
                // Also disconnect even if camera is already disconnected to update connection state.
                IsConnected = false;
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "Unexpected camera close exception.");
            }
        }

        public void OnRemove()
        {
            // Raises IsRemovedEvent with true; nothing is removed within this class.
            IsRemovedEvent?.Invoke(this, true);
        }

        public void OnMoveLeft()
        {
            Logger.LogInformation("Move Left");
        }

        public void OnMoveRight()
        {
            Logger.LogInformation("Move Right");
        }

        #endregion

        #region ** callbacks

        /// <summary>
        /// Raised by OnRemove with the value true.
        /// </summary>
        public event EventHandler<bool> IsRemovedEvent;
        /// <summary>
        /// Raised by OnConnect when no camera is attached or the camera is already open.
        /// </summary>
        public event EventHandler TryConnectEvent;
        #endregion

        #region ** properties

        public string CameraName
        {
            get
            {
                // An empty name falls back to the camera id, so the title is never blank for a
                // camera with an id.
                if (CameraSettingsEventGroup.CameraName.Data == "")
                    return CameraId;
                return CameraSettingsEventGroup.CameraName.Data;
            }
            set
            {
                // Writes to the shared event. The kCameraName handler also notifies, so the title
                // updates whichever side changes the name.
                CameraSettingsEventGroup.CameraName.Data = value;
                // Also update the title in CameraSettingsView
                NotifyOfPropertyChange(nameof(CameraName));
            }
        }

        ///<summary>
        /// EventGroup holds all events of a camera.
        ///</summary>
        public CameraSettingsEventGroup EventGroup => CameraSettingsEventGroup;

        public bool IsSelected
        {
            get => _isSelected;
            // Set only raises the change notification when the value differs.
            set => Set(ref _isSelected, value);
        }

        /// <summary>
        /// Write-only. Attaching a camera sets the connection state, binds the configuration,
        /// listens to the camera's property changes and replays the folder and position events;
        /// assigning null marks the configuration as not connected.
        /// </summary>
        public IAppCamera Camera
        {
            set
            {
                //--- Check changed value

                if (_appCamera == value)
                    return;

                // Replacing one camera with another is logged but still proceeds.
                if (_appCamera != null)
                    Logger.LogWarning("CameraViewModel: Unexpected camera within the camera view model");
                _appCamera = value;

                // Below we simulate a property changed event for "IsOpened" to set the IsConnected property to: 
                //   "True" if the camera is connected, "False" otherwize.
                // _appCamera.PropertyChanged event is not raised for "IsOpened", it happens when IsOpened is set.
                OnCameraPropertyChange(new PropertyChangedEventArgs("IsOpened"));

                // A previously used camera might have been released.
                if (_appCamera == null)
                {
                    // After release the configuration stays assigned but is marked as not
                    // connected to a hardware camera.
                    if (CameraSettingsEventGroup.CameraConfiguration != null)
                        CameraSettingsEventGroup.CameraConfiguration.IsConnectedToHwCamera = false;
                    return;
                }
                // Forced so that the configuration records this camera's serial even if the same
                // configuration was bound before.
                UpdateCameraConfiguration(true);

                // Register for AppModel->UI updates
                WeakEventHandler.PropertyChanged<ICamera, SettingsCameraViewModel>(_appCamera.Camera, this,
                    (cam, viewModel, args) => viewModel.OnCameraPropertyChange(args));

                // Initialize from group
                HandleDataEvent((int)EventId.kCaptureFolder, CameraSettingsEventGroup.BaseCaptureFolder);
                // Replays the current values as if they had just changed, so the new camera gets
                // its folders and configuration without waiting for the next change; the slave
                // handler does nothing for a camera that is not multi-head.
                HandleDataEvent((int)EventId.kCaptureFolderSlave, CameraSettingsEventGroup.BaseCaptureFolderSlave);
                HandleDataEvent((int)EventId.kCameraPosition, CameraSettingsEventGroup.InstalledOrientation);
            }
        }

        ///<summary>
        /// Identifying camera within subsettings. Provide a bindable name.
        ///</summary>
        public string CameraId { get; }

        public Brush CameraColor
        {
            get
            {
                // Group id modulo 7 selects one of the resources CameraColor0 to CameraColor6.
                // Example: group 9 gives 2, so the brush is CameraColor2.
                var val = CameraSettingsEventGroup.GroupId.Data % 7;
                return (Brush)System.Windows.Application.Current.Resources["CameraColor" + val];
            }
        }

        public Brush CameraTitleForeground
        {
            get
            {
                // Same modulo as CameraColor. When no key with the digit suffix exists, the plain
                // CameraSettingsTitleForeground resource is used.
                var val = CameraSettingsEventGroup.GroupId.Data % 7;
                var resourceKey = "CameraSettingsTitleForeground" + val;
                if (System.Windows.Application.Current.Resources.Contains(resourceKey))
                    return (Brush)Application.Current.Resources[resourceKey];

                return (Brush)Application.Current.Resources["CameraSettingsTitleForeground"];
            }
        }

        public bool IsConnected
        {
            get => _isConnected;
            set => Set(ref _isConnected, value);
        }

        /// <summary>
        /// Reads and writes the same field as IsConnected, inverted.
        /// </summary>
        public bool IsDisconnected
        {
            get => !_isConnected;
            set => Set(ref _isConnected, !value);
        }

        /// <summary>
        /// Notified from OnCameraPropertyChange each time an IsOpened change is handled.
        /// </summary>
        public bool IsIpCamera => CameraSettingsEventGroup.ConnectionType.Data == LinkType.Ip;

        public CameraSettingsEventGroup CameraSettingsEventGroup { get; set; }
        /// <summary>
        /// Returns the backing list itself, so callers see items added later.
        /// </summary>
        public IEnumerable<PropertyChangedBase> SettingList => _settingList;

        #endregion

        #region ** AppProperty wrapper

        /// <summary>
        /// Host property-changed event from Camera-driver (App-Model) and forward property-changed event (w data-value) to UI like IASpectrum.Camera (design-pattern).
        /// </summary>
        /// <typeparam name="T">any type</typeparam>
        private class AppCameraPropertyViewModel<T> : IAppCameraPropertyObserver<T> where T: IComparable<T>
        {
            private readonly Func<ICameraProperty<T>, CameraSettingViewModel<T>> _viewModelCreator;

            public AppCameraPropertyViewModel(Func<ICameraProperty<T>, CameraSettingViewModel<T>> viewModelCreator)
            {
                _viewModelCreator = viewModelCreator;
            }

            /// <summary>
            /// Null until OnPropertyReplaced first runs.
            /// </summary>
            public CameraSettingViewModel<T> ViewModel { get; private set; }

            /// <summary>
            /// The view model is created once, from the first property supplied. Later calls reuse
            /// it and hand it the new property through Perform, so bindings to the view model
            /// survive a replaced camera property.
            /// </summary>
            public void OnPropertyReplaced(ICameraProperty<T> cameraProperty)
            {
                ViewModel ??= _viewModelCreator(cameraProperty);
                ViewModel.Perform(cameraProperty);
            }
        }

        /// <summary>
        /// Same pattern as AppCameraPropertyViewModel for selectable properties; unlike that class,
        /// T carries no IComparable constraint here.
        /// </summary>
        private class AppSelectableCameraPropertyViewModel<T> : IAppSelectableCameraPropertyObserver<T>
        {
            private readonly Func<ISelectableCameraProperty<T>, SelectableCameraSettingViewModel<T>> _viewModelCreator;

            public AppSelectableCameraPropertyViewModel(Func<ISelectableCameraProperty<T>, SelectableCameraSettingViewModel<T>> viewModelCreator)
            {
                _viewModelCreator = viewModelCreator;
            }

            public SelectableCameraSettingViewModel<T> ViewModel { get; private set; }

            public void OnPropertyReplaced(ISelectableCameraProperty<T> cameraProperty)
            {
                // Created on the first call, then reused with each replacement property.
                ViewModel ??= _viewModelCreator(cameraProperty);
                ViewModel.Perform(cameraProperty);
            }
        }

        #endregion
    }
}
