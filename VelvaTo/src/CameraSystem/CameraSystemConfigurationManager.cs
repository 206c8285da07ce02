/*
 * Keeps the list of camera systems in step with a shared data event that persists them. The
 * constructor loads from the event and adds a default system if none exist. It then subscribes
 * with client id 0 through a dispatcher bound to the constructing thread, so later updates to the
 * event reload the list on that thread. Each change writes a copy of the list back to the event,
 * while the selected system goes to a second event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;

namespace VelvaTo.CameraSystem;

public interface ICameraSystemSettingsEventGroup
{
    DataEvent<List<CameraSystemConfiguration>> CameraSystemConfigurations { get; set; }
    DataEvent<CameraSystemConfiguration> SelectedCameraSystemConfiguration { get; set; }
}

public class CameraSystemConfigurationManager : IDataEventHandler
{
    private readonly ICameraSystemSettingsEventGroup _cameraSystemSettingsEventGroup;
    private DataEventDispatcher _dataEventDispatcher;
    /// <summary>
    /// Makes writing the list and reloading it from the event exclude each other.
    /// </summary>
    private readonly object _updateFromImportLock = new object();

    public CameraSystemConfiguration ActiveCameraSystem { get; private set; }

    public List<CameraSystemConfiguration> CameraSystems { get; }
    /// <summary>
    /// Raised after each reload; the first load runs inside the constructor, before any handler can
    /// be attached.
    /// </summary>
    public event Action OnCamerasRestored;

    public CameraSystemConfigurationManager(ICameraSystemSettingsEventGroup cameraSystemSettingsEventGroup)
    {
        _cameraSystemSettingsEventGroup = cameraSystemSettingsEventGroup;
        CameraSystems = new List<CameraSystemConfiguration>();
        InitFromPersistence();
        AddDefaultIfNeeded();
        // Dispatcher.CurrentDispatcher ties event delivery to the thread that runs this
        // constructor.
        _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
        cameraSystemSettingsEventGroup.CameraSystemConfigurations.Subscribe(_dataEventDispatcher, 0);
    }

    public void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        // Only the subscription made with id 0 triggers a reload, and the event's payload is not
        // read here; the list is read again from the event's Data.
        if (clientId == 0)
        {
            UpdateCameraSystemFromImport(dataEvent);
        }
    }

    public CameraSystemConfiguration NewCameraSystem()
    {
        var camSystem = new CameraSystemConfiguration();
        CameraSystems.Add(camSystem);
        UpdatePersistentList();
        return camSystem;
    }

    public void RemoveSystem(CameraSystemConfiguration cameraSystem)
    {
        try
        {
            CameraSystems.Remove(cameraSystem);

            // AddDefaultIfNeeded already writes the list when it adds a default, so a write is
            // needed here only when it did not.
            if (!AddDefaultIfNeeded())
            {
                UpdatePersistentList();
            }
        }
        catch (Exception e)
        {
            // Any failure is logged at debug level and not rethrown, so the caller gets no signal.
            Logger.LogDebug("CameraSystemConfigurationManager: failed remove camera system. " + e.Message);
        }
    }

    public void SaveCameraSystems()
    {
        UpdatePersistentList();
    }

    public void SetActiveCameraSystem(CameraSystemConfiguration cameraSystem)
    {
        ActiveCameraSystem = cameraSystem;
        _cameraSystemSettingsEventGroup.SelectedCameraSystemConfiguration.Data = cameraSystem;
    }

    private void InitFromPersistence()
    {
        CameraSystems.Clear();
        var systems = _cameraSystemSettingsEventGroup.CameraSystemConfigurations.Data;

        foreach (var camSys in systems)
        {
            CameraSystems.Add(camSys);
        }

        OnCamerasRestored?.Invoke();
    }

    private bool AddDefaultIfNeeded()
    {
        if (CameraSystems.Count == 0)
        {
            var defaultCamSystem = new CameraSystemConfiguration();
            CameraSystems.Add(defaultCamSystem);
            // The default system ends up with one camera, Id 1, renamed from "1" to "C".
            defaultCamSystem.Name = "Default";

            var cam1 = defaultCamSystem.AddNewCamera();
            cam1.Name = "C";

            UpdatePersistentList();
            return true;
        }

        return false;
    }

    private void UpdatePersistentList()
    {
        lock (_updateFromImportLock)
        {
            // ToList hands the event a fresh list, so later edits to CameraSystems do not change
            // what was published until the next write.
            _cameraSystemSettingsEventGroup.CameraSystemConfigurations.Data = CameraSystems.ToList();
        }
    }

    private void UpdateCameraSystemFromImport(DataEventBase dataEvent)
    {
        lock (_updateFromImportLock)
        {
            // OnCamerasRestored handlers run while this lock is held.
            InitFromPersistence();
        }
    }
}
