/*
 * Inputs for building a file name: an image with aux and meta data, flight line id, position in
 * line and camera name.
 */
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using ImageEngine.Contract;

namespace iXFlight.UiSettings.AllCamerasView.FileNameBuilder.FileNameBuildingService
{
    interface IFileNameParams
    {
        /// <summary>
        /// Nullable, so an implementer may supply no image.
        /// </summary>
        IHaveAuxAndMetaDataOfImage? Image { get; }
        FlightLineId LineNum { get; }
        int NumInLine { get; }
        string CameraName { get; }
    }
}
