/*
 * Shows a live camera feed with an RGB histogram beside it. The view model registers with the
 * capture-engine event group and adopts the first camera that opens while it holds none. It
 * releases the camera when that same camera closes. SetCamera is the single place that swaps the
 * viewer source, enables live view and raises HasCamera. Every bitmap the viewer receives is
 * reduced to per-channel histograms and pushed into Histogram. The auto and manual exposure
 * properties are two opposite views of one flag.
 */
using System;
using Caliburn.Micro;
using P1WindowsFoundation.Window;
using iXFlight.ImageSDK.Viewer;
using CaptureEngine.Contract;
using iXFlight.EventGroups;
using P1Infrastructure.Utils;
using AppEngine.Contract;
using System.Windows;
using CaptureEngine;
using iXFlight.ImageSDK;
using System.Windows.Controls;

namespace iXFlight
{
    class LiveViewModel : ClosableViewModel, IOpenCameraObserver
    {

        #region Fields
        #endregion

        #region Properties

        public ViewerViewModel ViewerViewModel { get; }

        /// <summary>
        /// ExposureManual is always the negation of this flag, so both setters notify both names to
        /// keep bound controls, such as a radio-button pair, in step.
        /// </summary>
        public bool ExposureAuto
        {
            get => _autoExposure;
            set
            {
                _autoExposure = value;
                NotifyOfPropertyChange(nameof(ExposureAuto));
                NotifyOfPropertyChange(nameof(ExposureManual));
            }
        }

        public bool ExposureManual
        {
            get => !_autoExposure;
            set
            {
                _autoExposure = !value;
                NotifyOfPropertyChange(nameof(ExposureAuto));
                NotifyOfPropertyChange(nameof(ExposureManual));
            }
        }

        bool _autoExposure = true;

        CaptureEngine.Contract.ICamera _camera = null;

        /// <summary>
        /// This is false both when no camera is set and when the held camera reports it is not
        /// opened.
        /// </summary>
        public bool HasCamera => _camera?.IsOpened == true;

        public HistogramViewModel Histogram { get; } = new HistogramViewModel();


        #endregion

        #region Constructors

        public LiveViewModel(FlightControlEventGroup flightControlEventGroup, 
                             CaptureEngineEvents captureEngineEventsGroup)
        : base ("Close")
        {
            ViewerViewModel = new ViewerViewModel(100);
            
            // This registers the view model as the observer whose OnCameraOpened and
            // OnCameraClosed callbacks are defined below.
            captureEngineEventsGroup.SubscribeForCameraOpened(this);

            // This uses the three-channel overload, so the grey curve is also recomputed for every
            // received frame.
            ViewerViewModel.OnBitmapReceived += (ViewerBitmap bitmap) => {
                var hist = bitmap.GetHistogram();
                Histogram.Update(hist.Red, hist.Green, hist.Blue);
            };

        }

        #endregion

        #region Methods

        public void SetCamera(CaptureEngine.Contract.ICamera camera)
        {
            _camera = camera;

            if (_camera != null)
            {
                ViewerViewModel.SelectSource(new ViewerSourceCamera(_camera));
                // Live view is switched on only after the viewer is already pointed at this
                // camera.
                _camera.IsLiveViewEnable = true;
            }
            else
            {
                ViewerViewModel.SelectSource(null);
            }

            // Notified in both branches, because HasCamera depends on _camera and is not a stored
            // value.
            NotifyOfPropertyChange(nameof(HasCamera));
        }

        #endregion

        #region Event Subscribings

        public Action<IAppCamera> OnCameraOpened => (IAppCamera camera) => {

            Invoker.DispatchNow(() => {

                // Only the first opened camera is taken; further opens are ignored while a camera
                // is held.
                if (_camera == null)
                {
                    SetCamera(camera.Camera);
                }
            });
        };

        public Action<IAppCamera, bool> OnCameraClosed => (IAppCamera camera, bool wasRemoved) => {

            Invoker.DispatchNow(() => {

                // This is a reference comparison, so closing any camera other than the held one
                // leaves the view unchanged.
                if (camera.Camera == _camera)
                {
                    SetCamera(null);
                }
            });
        };

        #endregion
    }
}
