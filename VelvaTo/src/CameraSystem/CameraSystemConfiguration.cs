/*
 * Holds a named set of camera configurations that the UI can bind to, and re-raises each
 * subscribed camera's property changes as its own, so listeners on the system see camera edits.
 * AddNewCamera and AddAndSubscribeToCamera subscribe a camera, and RemoveCamera unsubscribes it. A
 * counter hands out ids, and UpdateCamerasIdCount resets it to the highest id plus one after
 * cameras arrive by other means. Hardware settings come from the first camera that has them, or
 * else from a default that is built on first use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using VelvaTo.JsonConverters;
using System.Text.Json.Serialization;

namespace VelvaTo.CameraSystem;

[JsonConverter(typeof(CameraSystemConfigurationJsonConverter))]
public class CameraSystemConfiguration : PropertyChangedBase
{
    private string _name;
    private HwCameraConfiguration _defaultHwCameraConfiguration;
    /// <summary>
    /// Next id to hand out; it starts at 1 and only AddNewCamera and UpdateCamerasIdCount change
    /// it.
    /// </summary>
    private int _camerasIdCount = 1;

    public CameraSystemConfiguration()
    {
        Cameras = new BindableCollection<CameraConfiguration>();
        Name = "";
    }

    public BindableCollection<CameraConfiguration> Cameras { get; private set; }
    /// <summary>
    /// Built on the first call and reused on every later call.
    /// </summary>
    private HwCameraConfiguration DefaultHwCameraConfiguration =>
        _defaultHwCameraConfiguration ??= CreateDefaultHwConfiguration();

    public string Name
    {
        get => _name;
        set => Set(ref _name, value);
    }

    public CameraConfiguration AddNewCamera()
    {
        // Id reads the counter and Name reads it again before the post-increment, so with the
        // counter at 3 the camera gets Id 3 and Name "3", and the counter becomes 4.
        var cam = new CameraConfiguration(this)
        {
            Id = _camerasIdCount,
            Name = $"{_camerasIdCount++}",
        };

        cam.PropertyChanged += CameraConfigurationPropertyChanged;
        // New cameras go to the front of the list, while AddAndSubscribeToCamera appends.
        Cameras.Insert(0, cam);
        return cam;
    }

    public void AddAndSubscribeToCamera(CameraConfiguration cameraConfiguration)
    {
        cameraConfiguration.PropertyChanged += CameraConfigurationPropertyChanged;
        Cameras.Add(cameraConfiguration);
    }

    private void CameraConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Passes on the camera's own event args, so PropertyName names the camera's property, not
        // a property of this class.
        OnPropertyChanged(e);
    }

    public void RemoveCamera(CameraConfiguration cameraConfiguration)
    {
        cameraConfiguration.PropertyChanged -= CameraConfigurationPropertyChanged;
        Cameras.Remove(cameraConfiguration);
    }

    public HwCameraConfiguration GetHwCameraConfiguration()
    {
        var camera = Cameras.FirstOrDefault(c => c.HwCameraConfiguration != null);
        // The default is returned both when the list is empty and when no camera has hardware
        // configuration.
        return camera?.HwCameraConfiguration ?? DefaultHwCameraConfiguration;
    }


    public void UpdateCamerasIdCount()
    {
        // Max throws on an empty sequence, so the empty case resets the counter to 1 here.
        if (Cameras.Count == 0)
        {
            _camerasIdCount = 1;
            return;
        }

        int maxId = Cameras.Max(cam => cam.Id);
        _camerasIdCount = maxId + 1;
    }

    public void AddCameras(List<CameraConfiguration> cameraConfigurations)
    {
        // The caller's list is changed: current cameras are appended after the incoming ones, and
        // that list then backs the new collection.
        cameraConfigurations.AddRange(Cameras);
        Cameras = new BindableCollection<CameraConfiguration>(cameraConfigurations);

        if (HasDuplicateIds())
        {
            // Renumbering starts at 0 and follows list order, so ids 1, 1, 2 become 0, 1, 2; the
            // counter is left as is until UpdateCamerasIdCount runs.
            SetNewIdsToCameras();
        }
    }

    private bool HasDuplicateIds()
    {
        var idGroups = Cameras.GroupBy(c => c.Id);
        foreach (var group in idGroups)
        {
            if (group.Count() > 1)
            {
                return true;
            }
        }

        return false;
    }

    private void SetNewIdsToCameras()
    {
        for (int i = 0; i < Cameras.Count; i++)
        {
            Cameras[i].Id = i;
        }
    }

    private HwCameraConfiguration CreateDefaultHwConfiguration()
    {
        // Pixel size, width, height and pixel counts; 150.1 is passed as the focal length both for
        // the field of view and for the configuration, with orientation 0.
        var sensor = new Sensor(3.76, 43.8566, 32.9, 11664, 8750);
        var fov = new FieldOfView(sensor, 150.1);
        return new HwCameraConfiguration("Default Camera", fov, sensor, 0, 150.1);
    }
}
