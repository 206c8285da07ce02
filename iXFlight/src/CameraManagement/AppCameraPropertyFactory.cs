/*
 * These are the factory contracts that descriptors are visited with. The ForType overloads pick a
 * typed factory by descriptor kind, and that factory's Create then handles the descriptor.
 */
namespace iXFlight.CameraManagement
{
	interface IAppCameraPropertyFactory
	{
		IAppCameraPropertyFactory<T> ForType<T>(IAppCameraPropertyDescriptor<T> descriptor);
		IAppSelectableCameraPropertyFactory<T> ForType<T>(IAppSelectableCameraPropertyDescriptor<T> descriptor);
	}

	interface IAppCameraPropertyFactory<T>
	{
		void Create(IAppCameraPropertyDescriptor<T> descriptor);
	}

	interface IAppSelectableCameraPropertyFactory<T>
	{
		void Create(IAppSelectableCameraPropertyDescriptor<T> descriptor);
	}
}
