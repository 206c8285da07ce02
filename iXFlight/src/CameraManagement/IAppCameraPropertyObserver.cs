/*
 * Observer contracts that receive the replacement plain or selectable camera property of type T.
 */
using CaptureEngine.Contract;

namespace iXFlight.CameraManagement
{
    interface IAppCameraPropertyObserver<T>
    {
        void OnPropertyReplaced(ICameraProperty<T> cameraProperty);
    }

    interface IAppSelectableCameraPropertyObserver<T>
    {
        void OnPropertyReplaced(ISelectableCameraProperty<T> cameraProperty);
    }
}
