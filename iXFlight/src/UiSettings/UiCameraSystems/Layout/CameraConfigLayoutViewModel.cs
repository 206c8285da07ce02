/*
 * Sorts a camera system's cameras into five position layouts (front, left, center/nadir, right,
 * back) and keeps at most one camera selected. SetCameraSystem swaps the source system: it unhooks
 * the old CameraAdded handler, empties every layout, then hooks the new system and replays its
 * existing cameras through OnCameraAdded. When a camera's position changes, its layout drops it
 * and raises RemovedCameraConfig, and this class re-adds it so it lands in its new layout.
 * Selecting any camera deselects all others and raises CameraSelectionChanged.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using VelvaTo.CameraSystem;

namespace iXFlight.UiSettings.UiCameraSystems.Layout;

class CameraConfigLayoutViewModel : PropertyChangedBase
{
    /// <summary>
    /// Holds the source whose CameraAdded event is currently hooked, so it can be unhooked on the
    /// next swap.
    /// </summary>
    private CameraSystemConfigViewModel? _cameraSystem;
    private readonly List<PositionLayoutViewModel> _positions;
    /// <summary>
    /// Highest rank auto-selected so far. It is only ever raised, never reset, not even by
    /// ClearLayout.
    /// </summary>
    private int _selectedCameraRank;

    /// <summary>
    /// The five layouts are also kept in _positions so that remove, select and clear can loop over
    /// them. Each layout's RemovedCameraConfig is routed back into OnCameraAdded.
    /// </summary>
    public CameraConfigLayoutViewModel()
    {
        _positions = new List<PositionLayoutViewModel>();

        ForwardCameras = new PositionLayoutViewModel(CameraPosition.Front);
        LeftCameras = new PositionLayoutViewModel(CameraPosition.Left);
        NadirCameras = new PositionLayoutViewModel(CameraPosition.Center);
        RightCameras = new PositionLayoutViewModel(CameraPosition.Right);
        AfterCameras = new PositionLayoutViewModel(CameraPosition.Back);

        _positions.Add(ForwardCameras);
        _positions.Add(LeftCameras);
        _positions.Add(NadirCameras);
        _positions.Add(RightCameras);
        _positions.Add(AfterCameras);

        foreach (var position in _positions)
        {
            position.RemovedCameraConfig += OnRemovedCameraConfig;
        }
    }

    public PositionLayoutViewModel ForwardCameras { get; }
    public PositionLayoutViewModel LeftCameras { get; }
    public PositionLayoutViewModel NadirCameras { get; }
    public PositionLayoutViewModel RightCameras { get; }
    public PositionLayoutViewModel AfterCameras { get; }

    /// <summary>
    /// Order matters: the layouts are cleared before the new system is stored, and InitLayout
    /// relies on _cameraSystem already being set. Passing null leaves all layouts empty and nothing
    /// hooked.
    /// </summary>
    public void SetCameraSystem(CameraSystemConfigViewModel cameraSystem)
    {
        if (_cameraSystem != null)
        {
            _cameraSystem.CameraAdded -= OnCameraAdded;
        }

        ClearLayout();
        _cameraSystem = cameraSystem;

        if (cameraSystem != null)
        {
            _cameraSystem.CameraAdded += OnCameraAdded;
            InitLayout();
        }
    }

    /// <summary>
    /// Places the camera by position and gives it a rank (center 5, front 4, back 3, left 2, right
    /// 1, anything else 0). A camera is auto-selected only if its rank beats every rank seen
    /// before. For example, adding right, center, then front selects right, then center, and leaves
    /// front unselected because 4 &lt; 5.
    /// </summary>
    public void OnCameraAdded(CameraConfigViewModel cameraConfig)
    {
        var rank = 0;
        switch (cameraConfig.CameraConfiguration.Position)
        {
            case CameraPosition.Center:
            {
                NadirCameras.AddCamera(cameraConfig);
                rank = 5;
                break;
            }
            case CameraPosition.Front:
            {
                ForwardCameras.AddCamera(cameraConfig);
                rank = 4;
                break;
            }
            case CameraPosition.Left:
            {
                LeftCameras.AddCamera(cameraConfig);
                rank = 2;
                break;
            }
            case CameraPosition.Right:
            {
                RightCameras.AddCamera(cameraConfig);
                rank = 1;
                break;
            }
            case CameraPosition.Back:
            {
                AfterCameras.AddCamera(cameraConfig);
                rank = 3;
                break;
            }
        }
        
        cameraConfig.SelectedChanged += OnCameraSelected;
        
        if (rank > _selectedCameraRank)
        {
            _selectedCameraRank = rank;
            cameraConfig.OnSelected();
        }
    }

    /// <summary>
    /// Every layout is asked to remove the camera; layouts that do not hold it just re-notify their
    /// bindings.
    /// </summary>
    public void Remove(CameraConfigViewModel cameraConfig)
    {
        foreach (var position in _positions)
        {
            position.RemoveCameraIfExist(cameraConfig);
        }
        cameraConfig.SelectedChanged -= OnCameraSelected;
    }

    /// <summary>
    /// Each layout whose cameras have this Id marks them selected. The deselection of the others
    /// then follows from OnCameraSelected.
    /// </summary>
    public void SelectCamera(int id)
    {
        foreach (var position in _positions)
        {
            position.SelectCameraIfExist(id);
        }
    }

    public event Action<CameraConfigViewModel>? CameraSelectionChanged;

    private void ClearLayout()
    {
        foreach (var position in _positions)
        {
            position.RemoveAllCameras();
        }
    }

    /// <summary>
    /// Called only after _cameraSystem is assigned. Layout notifications are raised once more after
    /// all cameras are placed.
    /// </summary>
    private void InitLayout()
    {
        foreach (var item in _cameraSystem!.Cameras)
        {
            OnCameraAdded(item);
        }

        foreach (var position in _positions)
        {
            position.NotifyAll();
        }
    }

    private void OnRemovedCameraConfig(CameraConfigViewModel cameraConfig)
    {
        OnCameraAdded(cameraConfig);
    }
    
    /// <summary>
    /// When a camera turns selected, every other camera in both color lists of all layouts is set
    /// unselected. Listeners are told about the change in either direction.
    /// </summary>
    private void OnCameraSelected(CameraConfigViewModel cameraConfigViewModel)
    {
        if (cameraConfigViewModel.IsSelected)
        {
            foreach (var config in GetAllCameras())
            {
                if (config != cameraConfigViewModel)
                {
                    config.IsSelected = false;
                }
            }
        }

        CameraSelectionChanged?.Invoke(cameraConfigViewModel);
    }

    /// <summary>
    /// Collects RGB cameras first and NIR cameras second. Cameras of other color types are not in
    /// these lists, so they are never deselected here.
    /// </summary>
    private IList<CameraConfigViewModel> GetAllCameras()
    {
        var cameras = new List<CameraConfigViewModel>();
        cameras.AddRange(ForwardCameras.RgbCameras);
        cameras.AddRange(LeftCameras.RgbCameras);
        cameras.AddRange(NadirCameras.RgbCameras);
        cameras.AddRange(RightCameras.RgbCameras);
        cameras.AddRange(AfterCameras.RgbCameras);

        cameras.AddRange(ForwardCameras.NirCameras);
        cameras.AddRange(LeftCameras.NirCameras);
        cameras.AddRange(NadirCameras.NirCameras);
        cameras.AddRange(RightCameras.NirCameras);
        cameras.AddRange(AfterCameras.NirCameras);

        return cameras;
    }
}
