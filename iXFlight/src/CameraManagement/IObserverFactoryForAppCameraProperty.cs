/*
 * Creates a typed observer for a plain or selectable property, with T chosen by the caller.
 */
namespace iXFlight.CameraManagement
{
    interface IObserverFactoryForAppCameraProperty
    {
        IAppCameraPropertyObserver<T> CreateAppCameraPropertyObserver<T>();
        IAppSelectableCameraPropertyObserver<T> CreateSelectableAppCameraPropertyObserver<T>();
    }
}
