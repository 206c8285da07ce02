using System.Linq;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using VelvaTo.CameraSystem;

namespace iXFlight.ImageSDK;

// choose the correct instance of a IXImage object or derivative
// based upon the current store data
internal static class Factory
{
    // Images coming from the DLL
    public static IXImage Create(ImageEngine.Contract.ImageMetadata imageData, ImageEngine.Contract.IBitmapImage thumbnail, Capture? parent, CameraConfiguration? cameraConfiguration)
    {
        // Every image from the engine becomes an IXImageIIQ, whatever the metadata says.
        return new IXImageIIQ(imageData, thumbnail, parent, cameraConfiguration);
    }
}
