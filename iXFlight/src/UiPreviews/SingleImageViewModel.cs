/*
 * Shows one image in a viewer: live video from a camera when the live-view flag is set, otherwise
 * the captured image for the selected camera configuration in the selected collection. Four data
 * events reach HandleDataEvent through a dispatcher. Changes to the collection, camera id or live
 * view call Update, which rebuilds the viewer source, while the full-view flag only changes the
 * viewer mode. When no captured image matches, the old one stays for LingerTime milliseconds, 400
 * by default, before it is cleared; a dispatcher timer drives this, together with a flag that
 * showing a new image cancels. EnableView refreshes the view and DisableView does nothing.
 */
using System;
using CaptureEngine.Contract;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using iXFlight.FlightManagement;
using iXFlight.FlightManagement.Viewports.Common.PositionedModels.CaptureModel;
using iXFlight.ImageSDK;
using System.Windows.Threading;
using ImageEngine;
using System.Windows.Media.Imaging;
using iXFlight.ImageSDK.Viewer;

namespace iXFlight.UiPreviews {

    internal class SingleImageViewModel : Caliburn.Micro.Screen, IDataEventHandler {

        /// <summary>
        /// Each value is the client id given at subscription, and HandleDataEvent casts it back to
        /// choose the reaction.
        /// </summary>
        private enum EventId {
            kSelectedCollection,
            kSelectedCameraOrientation,
            kLiveView,
            kPreviewUseIIQ
        }

        private readonly DataEvent<CaptureImageCollection> _selectedCollection;
        private readonly DataEvent<int> _selectedCameraOrientation;
        private readonly DataEvent<bool> _liveView;
        private readonly ActiveCameras _activeCameras;
        private readonly DataEvent<bool> _previewUseIIQ;

        private readonly DispatcherTimer _imageLingerTimer;
        /// <summary>
        /// True while a pending timer tick should still clear the viewer; showing a new image sets
        /// it back to false.
        /// </summary>
        private bool _isLingeringActive;

        public SingleImageViewModel(DataEvent<CaptureImageCollection> selectedCollection,
                                    DataEvent<int> selectedCameraOrientation,
                                    DataEvent<bool> liveView,
                                    ActiveCameras activeCameras,
                                    DataEvent<bool> previewUseIIQ)
        {
            _selectedCollection         = selectedCollection;
            _selectedCameraOrientation  = selectedCameraOrientation;
            _liveView = liveView;
			_activeCameras = activeCameras;
            _previewUseIIQ = previewUseIIQ;

            _imageLingerTimer = new DispatcherTimer();
            _imageLingerTimer.Tick += OnLingerTimeout;
            // The field initializer has already run at this point, so the interval starts at 400
            // ms.
            _imageLingerTimer.Interval = TimeSpan.FromMilliseconds(_lingerTime);

            Viewer = new ViewerViewModel(300);
            Viewer.UseFullView = previewUseIIQ.Data;
            
            // Captures the dispatcher of the thread that constructs this object, with Normal
            // priority.
            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            ((DataEventBase)selectedCollection).Subscribe(_dataEventDispatcher, (int)EventId.kSelectedCollection);
            ((DataEventBase)selectedCameraOrientation).Subscribe(_dataEventDispatcher, (int)EventId.kSelectedCameraOrientation);
            ((DataEventBase)liveView).Subscribe(_dataEventDispatcher, (int)EventId.kLiveView);
            ((DataEventBase)previewUseIIQ).Subscribe(_dataEventDispatcher, (int)EventId.kPreviewUseIIQ);

            // Shows whatever the events hold at construction.
            Update();
        }

        public void EnableView()
        {
            Update();
        }

        public void DisableView()
        {
        }

	    public ViewerViewModel Viewer { get; }

        public double LingerTime
        {
            get => _lingerTime;
            set
            {
                // The interval is set first, so if DispatcherTimer rejects the value, _lingerTime
                // keeps its old value; a value of 0 makes clearing immediate.
                _imageLingerTimer.Interval = TimeSpan.FromMilliseconds(value);
                _lingerTime = value;
            }
        }

        private void OnImageReceived(CaptureImageCollection collection, IXImage image)
        {
            // The arguments are ignored, and the view is rebuilt from the current event data.
            Update();
        }

        private void Update()
        {
            bool isLiveView = _liveView.Data;

            CaptureImageCollection selectedCollection = _selectedCollection.Data;
            int camConfigId = _selectedCameraOrientation.Data;

            // unreference sender
            var currentFile = (Viewer.ViewerSource as ViewerSourceFile)?.Image;
            // Live view on the current camera is turned off first on every call; when the same
            // camera stays selected the source is not reselected, and its live view is turned
            // back on below.
            var currentCamSource = Viewer.ViewerSource as ViewerSourceCamera;
            var currentCam = currentCamSource?.Camera;
            if (currentCam != null)
            {
                currentCam.IsLiveViewEnable = false;
            }

            if (isLiveView)
            {
                // Looks up the active camera by configuration id; if there is no match or no
                // camera, the viewer is left empty.
                var cam = _activeCameras.Find(camConfigId)?.Camera;
                if (cam != null)
                {
                    // A camera that is not already shown gets a new source; a failure is logged
                    // and reported in a popup.
                    if (cam != currentCam)
                    {
                        try
                        {
                            var viewerSource = new ViewerSourceCamera(cam);
                            Viewer.SelectSource(viewerSource);
                            cam.IsLiveViewEnable = true;
                        }
                        catch (Exception e)
                        {
                            Logger.LogError("ViewerCamera: cannot start LiveView " + e.Message);
                            PopupMessage.Show("Error", "Cannot start Live View");
                        }
                    }
                    else
                    {
                        cam.IsLiveViewEnable = true;
                    }
                }
                else
                {
                    Viewer.SelectSource(null);
                }
            }
            else
            {
                try
                {
                    // If either null-conditional returns null, because there is no collection or
                    // no image list, the linger path below is taken.
                    var image = selectedCollection?.GetImages()?.Find(i => i.CameraConfiguration.Id == camConfigId);
                    if (image != null)
                    {
                        // The image already on screen is left alone, so its source and rotation
                        // are kept.
                        if (image != currentFile)
                        {
                            RawRotationAngle orientation = image.Orientation;
                            Rotation rotation = Rotation.Rotate0;
                            // Only 90, 180 and 270 map to a rotation; any other orientation leaves
                            // the image at Rotate0.
                            switch (orientation)
                            {
                                case RawRotationAngle.RRA90:  rotation = Rotation.Rotate90;  break;
                                case RawRotationAngle.RRA180: rotation = Rotation.Rotate180; break;
                                case RawRotationAngle.RRA270: rotation = Rotation.Rotate270; break;
                            }
                            Viewer.SelectSource(new ViewerSourceFile(image));
                            Viewer.ImageRotation = rotation;
                            // Stops a pending timer tick from clearing the image that was just
                            // shown.
                            _isLingeringActive = false;
                        }
                    }
                    else
                    {
                        ClearWithLingering();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError("ViewerCamera: cannot show image " + e.Message);
                    Viewer.SelectSource(null);
                }
            }

	    }

        private void ClearWithLingering()
        {
            // For example, a value of 400 starts the timer and the old image stays for about 400
            // ms, while 0 or less clears the viewer at once.
            if(_lingerTime > 0)
            {
                _isLingeringActive = true;
                _imageLingerTimer.Start();
            }
            else
                Viewer.SelectSource(null);
        }

        private void OnLingerTimeout(object sender, EventArgs e)
        {
            // Stopping on the first tick makes each start act only once, and the viewer is cleared
            // only if no image was shown in the meantime.
            _imageLingerTimer.Stop();
            if(_isLingeringActive)
            {
                _isLingeringActive = false;
                Viewer.SelectSource(null);
            }
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kSelectedCollection:
                    var collection = _selectedCollection.Data;
                    // Hooks the new collection so that images arriving in it refresh the view; a
                    // null selection just updates.
                    if(collection != null)
                        collection.OnImageReceived += OnImageReceived;
                    Update();
                    break;
                case EventId.kSelectedCameraOrientation:
                    Update();
                    break;
                case EventId.kLiveView:
                    Update();
                    break;
                case EventId.kPreviewUseIIQ:
                    // Only the viewer's full-view mode changes here; the source is not rebuilt.
                    Viewer.UseFullView = _previewUseIIQ.Data;
                    break;
            }
        }

        /// <summary>
        /// Milliseconds; the constructor reads it to set the first timer interval.
        /// </summary>
        private double _lingerTime = 400;
        private DataEventDispatcher _dataEventDispatcher;

    }
}
