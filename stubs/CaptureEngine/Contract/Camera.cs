// Replaces the maker's capture-engine contract (CaptureEngine.Contract): a camera, its link, its
// capture and live-view pipelines.
using System.ComponentModel;
using System.Drawing;
using ImageEngine.Contract;

namespace CaptureEngine.Contract;

/// <summary>Ordered from the slowest to the fastest link.</summary>
public enum LinkType
{
    Unknown,
    Usb,
    Usb2,
    Usb3,
    GigECamera,
    Ethernet,
    Ip,
}

public static class CameraId
{
    /// <summary>The id of a camera: its link and serial number, e.g. "Usb3:SIM00001".</summary>
    public static string Generate(LinkType linkType, string serial) => $"{linkType}:{serial}";
}

public interface ICamera : INotifyPropertyChanged
{
    string CameraId { get; }
    LinkType LinkType { get; }
    bool IsOpened { get; }
    bool IsLiveViewEnable { get; set; }
    bool IsImageTransferInProgress { get; }
    ILiveViewPipelineDelegate LiveViewPipelineDelegate { get; set; }
    ICapturePipelineDelegate CapturePipelineDelegate { get; set; }
    string CaptureFolder { get; set; }
    ICameraPropertyFactory Properties { get; }
    Task Open();
    Task CloseAsync();
    void TriggerCapture();
    ILiveViewConfiguration GetLiveViewConfiguration();
    bool IsMyCamera(ICamera camera);
    void SendDiskFreeSpace();
}

/// <summary>
/// Called for each capture, in this order: IterationStarted, ProcessImageAsync, GetImageFileName,
/// NotifyImageSaved, then IterationDone (or IterationFailed).
/// </summary>
public interface ICapturePipelineDelegate
{
    void IterationStarted(int counter);
    Task ProcessImageAsync(int counter, IHaveAuxAndMetaDataOfImage image, CancellationToken stopper);
    Task NotifyImageSaved(int counter, IHaveAuxAndMetaDataOfImage image, string path, bool status);
    Task<string> GetImageFileName(int counter, IHaveAuxAndMetaDataOfImage image);
    void IterationFailed(int counter);
    void IterationDone(int counter);
    ulong GetDiskFreeSpace(string folder);
    Task NotifyPipelineClosing();
}

public interface ILiveViewPipelineDelegate
{
    void PipelineStarted();
    void ImageReady(ILiveViewImage image);
    void PipelineStopped();
}

public interface ILiveViewImage
{
    int Width { get; }
    int Height { get; }
    uint PixelSize { get; }
    Rectangle RequestedCrop { get; }
    ReadOnlyMemory<byte> GetData();
}

public interface ILiveViewConfiguration
{
    int PreferredMaxDimension { get; set; }
    Size FullImageSize { get; }
    Rectangle Crop { get; set; }
}

public static class CaptureConstants
{
    public static class CameraSettings
    {
        public const string Serial = "Serial";
        public const string CameraSerial = "CameraSerial";
    }
}
