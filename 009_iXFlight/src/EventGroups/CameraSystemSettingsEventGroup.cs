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

/// <summary>
/// System-wide camera settings shared by all cameras. Only the group-linked settings dictionary is
/// registered for storage, under the key "GroupLinkedSettings". The other events here are not
/// stored by this class, and the caller chooses the storage group.
/// </summary>
internal class CameraSystemSettingsEventGroup : ICameraSystemSettingsEventGroup
{
    public DataEvent<List<string>> PersistentCameras { get; }
    public DataEvent<int> ActiveCamerasCount { get; }
    public DataEvent<bool> MultiHeadCameraConnected { get; }
    public DataEvent<bool> ConstantFileNameLength { get; }
    public DataEvent<string> SyncedFileName { get; }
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

    private DataEvent<Dictionary<string, List<string>>> _groupSettingsDictDataEvent;
    public static DataEventStorage? AccessLevelStorage { private get; set; }

    /// <summary>
    /// The storage key "GroupLinkedSettings" must not change, or values already saved will no
    /// longer load.
    /// </summary>
    public void RegisterDataEvents(DataEventStorage storage, string group)
    {
        storage.RegisterDataEvent(_groupSettingsDictDataEvent, "GroupLinkedSettings", group, true, true);
    }

    /// <summary>
    /// Called with a camera id and its image handler, so that listeners can attach to a newly
    /// created handler.
    /// </summary>
    internal delegate void NewImageHandlerDelegate(string camId, ImageHandler handler);

    internal NewImageHandlerDelegate? NewImageHandler;
}
