/*
 * Holds the cameras at one mounting position, split into RGB and NIR collections sorted by camera
 * Id, and derives flags and border brushes from them for the view. It listens to each added
 * camera's PropertyChanged. A color-type change swaps the camera between the two collections. A
 * position change away from this layout removes the camera and raises RemovedCameraConfig so the
 * owner can re-place it. Every mutation ends in NotifyAll, which recomputes the brushes and raises
 * changes for all derived properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using VelvaTo.CameraSystem;

namespace iXFlight.UiSettings.UiCameraSystems.Layout;

class PositionLayoutViewModel : PropertyChangedBase
{
    private static Brush? _normalBrush;
    private static Brush _transparentBrush;

    /// <summary>
    /// Runs once, on first use of the type, and needs Application.Current. _normalBrush is null if
    /// the resource is missing or is not a SolidColorBrush.
    /// </summary>
    static PositionLayoutViewModel()
    {
        _normalBrush = Application.Current.TryFindResource("ButtonRegularBorderBrush") as SolidColorBrush;
        // Alpha 0 gives a fully transparent brush, used to hide borders that are not needed.
        _transparentBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
    }
    /// <summary>
    /// Every camera added here, whatever its color type, including types that go into neither
    /// collection. Select and remove-all work from this list.
    /// </summary>
    private List<CameraConfigViewModel> _cameraConfigs;
    private readonly CameraPosition _position;

    public PositionLayoutViewModel(CameraPosition position)
    {
        _position = position;
        _cameraConfigs = new List<CameraConfigViewModel>();
        NirCameras = new BindableCollection<CameraConfigViewModel>();
        RgbCameras = new BindableCollection<CameraConfigViewModel>();
        NotifyAll();
    }

    public Brush? OuterBorderBrush { get; set; }
    public Brush? NirBorderBrush { get; set; }
    public Brush? RgbBorderBrush { get; set; }
    
    /// <summary>
    /// Counts only cameras flagged IsAlwaysVisible, so a NIR list whose cameras are all unflagged
    /// reports no NIR.
    /// </summary>
    public bool HasNir =>
        NirCameras.Any(c => c.IsAlwaysVisible);

    /// <summary>
    /// Needs more than one NIR camera of any visibility, plus at least one that is always visible.
    /// Two NIR cameras with one flagged gives true.
    /// </summary>
    public bool HasMultiNir =>
        NirCameras.Count > 1 && HasNir;

    public bool HasRgb =>
        RgbCameras.Any(c => c.IsAlwaysVisible);

    public bool HasMultiRgb =>
        RgbCameras.Count > 1 && HasRgb;

    public bool HasBothColorTypes =>
        HasNir && HasRgb;

    public BindableCollection<CameraConfigViewModel> NirCameras { get; private set; }
    public BindableCollection<CameraConfigViewModel> RgbCameras { get; private set; }

    /// <summary>
    /// The color collection is rebuilt as a new sorted instance rather than inserted into. Adding
    /// Id 2 to cameras 3 and 1 yields 1, 2, 3. Because the property now points to a new object,
    /// NotifyAll must raise its change for bindings to follow.
    /// </summary>
    public void AddCamera(CameraConfigViewModel cameraConfig)
    {
        _cameraConfigs.Add(cameraConfig);

        switch (cameraConfig.CameraConfiguration.ColorType)
        {
            case CameraColor.RGB:
            {
                var l = RgbCameras.ToList();
                l.Add(cameraConfig);
                RgbCameras = new BindableCollection<CameraConfigViewModel>(l.OrderBy(cam => cam.CameraConfiguration.Id));
                break;
            }
            case CameraColor.NIR:
            {
                var l = NirCameras.ToList();
                l.Add(cameraConfig);
                NirCameras = new BindableCollection<CameraConfigViewModel>(l.OrderBy(cam => cam.CameraConfiguration.Id));
                break;
            }
        }

        cameraConfig.PropertyChanged += OnCameraPropertyChanged;

        NotifyAll();
    }

    /// <summary>
    /// Iterates a copy because each removal also removes from _cameraConfigs.
    /// </summary>
    public void RemoveAllCameras()
    {
        foreach (var camera in _cameraConfigs.ToList())
        {
            RemoveCameraConfigFromList(camera);
        }
    }

    public void RemoveCameraIfExist(CameraConfigViewModel cameraConfig)
    {
        RemoveCameraConfigFromList(cameraConfig);
    }

    /// <summary>
    /// Tries RGB first, then NIR. A camera held by neither is only unhooked, and notifications
    /// still fire.
    /// </summary>
    public void RemoveCameraConfigFromList(CameraConfigViewModel cameraConfig)
    {
        if (!TryRemove(RgbCameras, cameraConfig))
        {
            TryRemove(NirCameras, cameraConfig);
        }

        TryRemove(_cameraConfigs, cameraConfig);

        cameraConfig.PropertyChanged -= OnCameraPropertyChanged;
        NotifyAll();
    }

    /// <summary>
    /// Only sets the first match to selected. Clearing other selections is left to SelectedChanged
    /// subscribers.
    /// </summary>
    public void SelectCameraIfExist(int id)
    {
        var camera = _cameraConfigs.FirstOrDefault(cam => cam.CameraConfiguration.Id == id);
        if (camera != null)
        {
            camera.IsSelected = true;
        }
    }

    public event Action<CameraConfigViewModel>? RemovedCameraConfig;

    /// <summary>
    /// Called from the view with the clicked item. Anything that is not a camera view model is
    /// ignored.
    /// </summary>
    public void OnSelected(object obj)
    {
        if (obj is CameraConfigViewModel cameraConfig)
        {
            cameraConfig.OnSelected();
        }
    }

    /// <summary>
    /// Property names are matched against CameraConfiguration member names, so the camera view
    /// model must raise its changes under those names.
    /// </summary>
    private void OnCameraPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (sender is not CameraConfigViewModel cameraConfigVm)
        {
            return;
        }
        
        if (e.PropertyName == nameof(CameraConfiguration.ColorType))
        {
            MoveCameraToCorrectColorType(cameraConfigVm);
        }
        else if (e.PropertyName == nameof(CameraConfiguration.Position) &&
                 cameraConfigVm.CameraConfiguration.Position != _position)
        {
            // Removal happens before the event, so the camera is gone from this layout when the
            // owner re-adds it to its new one.
            RemoveCameraConfigFromList(cameraConfigVm);
            RemovedCameraConfig?.Invoke(cameraConfigVm);
            NotifyAll();
        }
    }

    /// <summary>
    /// Swaps the camera into whichever collection does not hold it, without reading the new
    /// ColorType. The moved camera is appended at the end, not sorted by Id.
    /// </summary>
    private void MoveCameraToCorrectColorType(CameraConfigViewModel cameraConfig)
    {
        TryMove(RgbCameras, NirCameras, cameraConfig);
        NotifyAll();
    }

    /// <summary>
    /// Brushes are assigned before notifying, because neither they nor the computed flags raise
    /// changes on their own. A brush shows only when more than one camera of a color, or both
    /// colors, share this position.
    /// </summary>
    public void NotifyAll()
    {
        NirBorderBrush = HasMultiNir ? _normalBrush : _transparentBrush;
        RgbBorderBrush = HasMultiRgb ? _normalBrush : _transparentBrush;
        OuterBorderBrush = HasBothColorTypes ? _normalBrush : _transparentBrush;

        NotifyOfPropertyChange(nameof(RgbCameras));
        NotifyOfPropertyChange(nameof(NirCameras));
        NotifyOfPropertyChange(nameof(HasNir));
        NotifyOfPropertyChange(nameof(HasRgb));
        NotifyOfPropertyChange(nameof(HasMultiNir));
        NotifyOfPropertyChange(nameof(HasMultiRgb));
        NotifyOfPropertyChange(nameof(HasBothColorTypes));
        NotifyOfPropertyChange(nameof(NirBorderBrush));
        NotifyOfPropertyChange(nameof(RgbBorderBrush));
        NotifyOfPropertyChange(nameof(OuterBorderBrush));
    }

    /// <summary>
    /// list1 is checked first. An item found in neither list is left untouched.
    /// </summary>
    private void TryMove(IList<CameraConfigViewModel> list1, IList<CameraConfigViewModel> list2,
        CameraConfigViewModel item)
    {
        if (TryRemove(list1, item))
        {
            list2.Add(item);
        }
        else if (TryRemove(list2, item))
        {
            list1.Add(item);
        }
    }

    /// <summary>
    /// Reports whether the item was present, which lets callers fall through to the next list.
    /// </summary>
    private bool TryRemove(IList<CameraConfigViewModel> list, CameraConfigViewModel item)
    {
        var contains = list.Contains(item);

        if (contains)
        {
            list.Remove(item);
            return true;
        }

        return false;
    }
}
