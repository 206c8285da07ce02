/*
 * Holds camera-system-wide settings and state as data events, covering file naming, synced camera
 * properties, coverage and speed limits, time triggering and camera system configurations. Only
 * the group-linked settings dictionary is stored, through RegisterDataEvents.
 * GroupSettingsDictionary reads and writes that same private event. NewImageHandler holds a
 * callback that takes a camera id and an image handler.
 */
using System.Collections.Generic;
using iXFlight.FlightManagement.ImageManagement;
using VelvaTo.CameraSystem;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using iXFlight.FlightManagement.Common.PositionedModels;
using iXFlight.UiSettings;
using System.Text.Json;
using iXFlight.CameraManagement;
using iXFlight.FlightManagement;
using P1Infrastructure.Logging;

namespace iXFlight.EventGroups;

internal class CameraSystemSettingsEventGroup : ICameraSystemSettingsEventGroup
{
    public DataEvent<List<string>> PersistentCameras { get; }
    public DataEvent<int> ActiveCamerasCount { get; }
    public DataEvent<bool> MultiHeadCameraConnected { get; }
    public DataEvent<bool> ConstantFileNameLength { get; }
    public DataEvent<string> SyncedFileName { get; }
    /// <summary>
    /// Paired with SyncedCameraProperty.IsEqual, which always reports a difference, so each
    /// assignment notifies even when the property and value are unchanged. The copy shares the same
    /// Value object.
    /// </summary>
    public SettingsDataEvent<SyncedCameraProperty> SyncedCameraPropertyEvent { get; }
    public GroupSettingsDictionary GroupSettingsDictionary { get; }
    public TriggerEvent ShutterSpeedBiasChanged { get; }
    public SettingsDataEvent<int> AllowedSidelapDeviation { get; set; }
    public SettingsDataEvent<int> MaxAllowedGSD { get; set; }
    public DataEvent<double> MaxAllowedFPS { get; set; }
    public DataEvent<double> TimeTriggeringInterval { get; set; }
    public DataEvent<bool> TimeTriggeringMode { get; set; }
    public DataEvent<bool> TimeTriggeringStartStop { get; set; }
    public DataEvent<List<CameraSystemConfiguration>> CameraSystemConfigurations { get; set; }
    public DataEvent<CameraSystemConfiguration> SelectedCameraSystemConfiguration { get; set; }
    public DataEvent<int> SelectedCameraConfigurationId { get; set; }
    public DataEvent<Dictionary<string, string>> CameraSerialToName { get; set; }

    /// <summary>
    /// Private backing event for GroupSettingsDictionary, mapping strings to lists of strings. It
    /// is the only event here that RegisterDataEvents stores.
    /// </summary>
    private DataEvent<Dictionary<string, List<string>>> _groupSettingsDictDataEvent;
    public static DataEventStorage? AccessLevelStorage { private get; set; }

    /// <summary>
    /// Reads AccessLevelStorage, so it must be set before the group is built. The lists and
    /// dictionaries are edited in place and assigned back, so those events always signal and
    /// keep a copy.
    /// </summary>
    public CameraSystemSettingsEventGroup()
    {
        PersistentCameras = new DataEvent<List<string>>("PersistentCameras", new List<string>(), (_, _) => false, old => new List<string>(old));
        ActiveCamerasCount = new DataEvent<int>("ActiveCamerasCount", 0);
        MultiHeadCameraConnected = new DataEvent<bool>("MultiHeadCameraConnected", false);
        ConstantFileNameLength = new DataEvent<bool>("ConstantFileNameLength", false);
        SyncedFileName = new DataEvent<string>("SyncedFileName", "");
        SyncedCameraPropertyEvent = new SettingsDataEvent<SyncedCameraProperty>("SyncedCameraProperty",
                                                                                new SyncedCameraProperty("", null),
                                                                                SyncedCameraProperty.IsEqual, SyncedCameraProperty.Copy,
                                                                                UiConfigurationEventGroup.SettingAccessLevels.User,
                                                                                AccessLevelStorage);
        _groupSettingsDictDataEvent = new DataEvent<Dictionary<string, List<string>>>("GroupLinkedSettings", new Dictionary<string, List<string>>(),
                                                                                      (_, _) => false, old => new Dictionary<string, List<string>>(old));
        // GroupSettingsDictionary is built on the private event, so its changes go through that
        // one event.
        GroupSettingsDictionary = new GroupSettingsDictionary(_groupSettingsDictDataEvent);
        ShutterSpeedBiasChanged = new TriggerEvent("ShutterSpeedBiasChanged");

        // Percentages, 0 to 100 as the popup sliders allow.
        AllowedSidelapDeviation = new SettingsDataEvent<int>("AllowedSidelapDeviation",
                                                             10,
                                                             0, 100,
                                                             UiConfigurationEventGroup.SettingAccessLevels.User,
                                                             AccessLevelStorage);
        MaxAllowedGSD = new SettingsDataEvent<int>("MaxAllowedGSD",
                                                   10,
                                                   0, 100,
                                                   UiConfigurationEventGroup.SettingAccessLevels.User,
                                                   AccessLevelStorage);
        // Frames per second, 0.2 to 4 as the speed popup's slider allows.
        MaxAllowedFPS = new DataEvent<double>("MaxAllowedFPS", 1.0, 0.2, 4.0);
        // Seconds, 1 to 15 as the settings screen allows.
        TimeTriggeringInterval = new DataEvent<double>("TimeTriggeringInterval", 2.0, 1.0, 15.0);
        TimeTriggeringMode = new DataEvent<bool>("TimeTriggeringMode", false);
        TimeTriggeringStartStop = new DataEvent<bool>("TimeTriggeringStartStop", false);
        CameraSystemConfigurations = new DataEvent<List<CameraSystemConfiguration>>("CameraSystemConfigurations", new List<CameraSystemConfiguration>());
        // No configuration is selected at start, so readers must handle a null Data.
        SelectedCameraSystemConfiguration = new DataEvent<CameraSystemConfiguration>("SelectedCameraSystemConfiguration", null);
        SelectedCameraConfigurationId = new DataEvent<int>("SelectedCameraConfigurationId", 0);
        // Maps serial to camera name, with the same always-changed equality and copying as the
        // other collection events.
        CameraSerialToName = new DataEvent<Dictionary<string, string>>("CameraSerialToName", new Dictionary<string, string>(),
                                                                       (_, _) => false, old => new Dictionary<string, string>(old));
    }

    /// <summary>
    /// Registers only the dictionary event, under the same name it was created with. The other
    /// events here are not stored by this call.
    /// </summary>
    public void RegisterDataEvents(DataEventStorage storage, string group)
    {
        storage.RegisterDataEvent(_groupSettingsDictDataEvent, "GroupLinkedSettings", group, true, true);
    }

    internal delegate void NewImageHandlerDelegate(string camId, ImageHandler handler);

    /// <summary>
    /// Callback slot that takes a camera id and its ImageHandler. It is null until a caller assigns
    /// one, so it must be null-checked before it is invoked.
    /// </summary>
    internal NewImageHandlerDelegate? NewImageHandler;
}
