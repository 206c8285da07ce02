using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using VelvaTo.CameraSystem;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using static VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using System;
using System.IO;
using System.IO.Compression;
using System.Text.Json.Serialization;
using ImageEngine;
using ImageEngine.Contract;
using System.Text.Json;

namespace iXFlight.ImageSDK;

// Represents a base IXImage (raw)
// derived instances must implement certain features
// or default to other methods to run standard code
internal abstract class IXImage
{
    // preview is not saved with path and not serialized in json
    protected IXBitmap? _preview;
    protected IXBitmap? _lowResPreview;

    public delegate void ImageSaved(IXImage image);
    public delegate void Loaded(IXImage image);
    public delegate void Unloaded(IXImage image);

    /// <summary>
    /// Subscribes only when a parent is given; otherwise PostDeserialize attaches the parent later.
    /// </summary>
    protected IXImage(Capture parent, CameraConfiguration cameraConfiguration)
    {
        CameraConfiguration = cameraConfiguration;
        Parent = parent;

        if (Parent != null)
        {
            Parent.MarkedBadChanged += OnCaptureMarkedBadChanged;
            _subscribedToParent = true;
        }
    }

    /// <summary>
    /// The flag stops a second handler being added when the parent was already set in the
    /// constructor.
    /// </summary>
    public void PostDeserialize(Capture capture)
    {
        Parent = capture;
        if (!_subscribedToParent)
        {
            Parent.MarkedBadChanged += OnCaptureMarkedBadChanged;
            _subscribedToParent = true;
        }
        
        /* if we have a capture and we changed mission we need to fix the preview path
           if we have a preview path, since it is probably saved with the old one
        */
        if (PreviewPath != null && capture.FlightPlan != null && capture.FlightPlan.CurrentMission != null)
        {
            // get the name
            string name = System.IO.Path.GetFileName(PreviewPath);
            // Only the file name is kept; the folder is replaced with the current mission's
            // previews folder.
            string dir = capture.FlightPlan.CurrentMission.PreviewsFolder;
            PreviewPath = System.IO.Path.Combine(dir, name);
        }
    }
    public void PostInit()
    {

    }


    // callbacks for when the image is loaded or unloaded
    public event Loaded OnLoaded = a => { };
    public event Unloaded OnUnloaded = a => { };
    public event ImageSaved OnImageSaved = a => { };

    [JsonIgnore]
    public Capture Parent { get; private set; }

    // size of the image
    public Size<int> Size { get; set; } = new Size<int>(0, 0);

    // success flag
    [JsonIgnore]
    public bool IsValid => Size.Width > 0 && Size.Height > 0;

    // Camera Properties
    [JsonIgnore]
    public string CameraId => CameraSerialNo;
    [JsonPropertyName("Date")]
    public string CameraTime { get; set; } = "";
    public string CameraModel { get; set; } = "";
    public string CameraName { get; set; } = "";
    public string CameraSerialNo { get; set; } = "";
    public string SoftwareVersion { get; set; } = "";

    // Exposure
    public int ISO { get; set; }
    public double Shutter { get; set; }
    public double Aperture { get; set; }
    public double EV { get; set; }
    [JsonIgnore]
    public DateTime CameraDateTime
    {
        get
        {
            // Expects the "yyyy:MM:dd HH:mm:ss" format and throws on anything else, including an
            // empty CameraTime. The parsed time is treated as local before conversion to UTC.
            return DateTime.ParseExact(CameraTime, "yyyy:MM:dd HH:mm:ss", null).ToUniversalTime();
        }
    }

    public string Path { get; set; }

    [JsonIgnore]
    public string Filename
    {
        get {
            //file
            if (Path == null) return null;
            return System.IO.Path.GetFileName(Path);
        }
    }
    public double FocalLength { get; set; }

    public string YawRef { get; set; }
    public uint GPSEventId { get; set; }
    public ulong ImageNumber { get; set; }
    [JsonIgnore]
    public string CameraAndNumber => $"{CameraSerialNo}_{ImageNumber}";

    public int NumCameras { get; set; }
    public double ExposureDeviation { get; set; }

    public string PreviewPath { get; set; }
    public string LowResPreviewPath { get; set; }

    public double PixelSizeUm { get; set; }

    public RawRotationAngle Orientation { get; set; }

    public Position GPSPosition { get; set; } = new Position();

    [JsonPropertyName("GpsTimeStamp")]
    public DateTime GpsTimeStampUTC { get; set; } = DateTime.MinValue;

    public CameraConfiguration CameraConfiguration { get; set; }

    public double ShutterTemperature { get; set; } = double.NaN;

    public double ImageFrameTemperature { get; set; }

    [JsonIgnore]
    public string ShutterPresentation
    {
        get
        {
            // Shutter is in stops: 2^Shutter is truncated, then rounded up to a multiple of 10,
            // e.g. Shutter 9 gives 512, shown as 1/520.
            var denominator = (int)Math.Pow(2, Shutter);   
            denominator = (denominator%10 != 0) ? denominator + (10-(denominator%10)) : denominator;
            return $"1/{denominator}";
        }
    }

    [JsonIgnore]
    public string EVPresentation => EV.ToString("0.#");

    [JsonIgnore]
    public string AperturePresentation => Math.Pow(Math.Sqrt(2), Aperture).ToString("0.#");

    // static job queue for retrieval of data
    protected static JobQueue _jobQueuePreview = new JobQueue();
    protected static JobQueue _jobQueueBitmap = new JobQueue();

    #region ImageLog

    /// <summary>
    /// Writes the logged image to the ImageLog at most once per instance; the check and the set
    /// share a lock, so concurrent callers cannot both write.
    /// </summary>
    public void CheckAndWriteImageLog(string imageIdentifier)
    {
        if (LoggedImage == null)
        {
            Logger.LogDebug($"IXImage: skipped writing {imageIdentifier} to ImageLog. (null) wasWritten {_wasImageLogWritten} | isNull {LoggedImage == null} | isValid {LoggedImage?.IsValid}");
            return;
        }
        if (!LoggedImage.IsValid)
        {
            Logger.LogDebug($"IXImage: skipped writing {imageIdentifier} to ImageLog. (invalid) wasWritten {_wasImageLogWritten} | isNull {LoggedImage == null} | isValid {LoggedImage?.IsValid}");
            return;
        }
        if (!ApplicationLog.Logs.TryGetValue("ImageLog", out var imageLog))
        {
            Logger.LogDebug($"IXImage: skipped writing {imageIdentifier} to ImageLog. Can't grab ImageLog");
            return;
        }

        lock (_wasImageLogWrittenLock)
        {
            if (_wasImageLogWritten)
            {
                Logger.LogDebug($"IXImage: skipped writing {imageIdentifier} to ImageLog. (already written) wasWritten {_wasImageLogWritten} | isNull {LoggedImage == null} | isValid {LoggedImage?.IsValid}");
                return;
            }
            _wasImageLogWritten = true;

            imageLog.LogInformation(JsonSerializer.Serialize(LoggedImage) ?? "");
            Logger.LogDebug($"IXImage: wrote {imageIdentifier} to ImageLog");
        }
    }
    private void OnCaptureMarkedBadChanged()
    {
        if (LoggedImage == null || !LoggedImage.IsValid || Parent == null)
            return;

        lock (_wasImageLogWrittenLock)
        {
            // This rewrites the log entry on every bad/good change, even if the first write has
            // not happened yet.
            LoggedImage.State = Parent.MarkedBad ? LoggedImageState.Bad : LoggedImageState.Good;
            if (ApplicationLog.Logs.TryGetValue("ImageLog", out var imageLog))
            {
                imageLog.LogInformation(JsonSerializer.Serialize(LoggedImage) ?? "");
            }
        }
    }

    private bool _wasImageLogWritten;
    private bool _subscribedToParent;
    private object _wasImageLogWrittenLock = new();
    [JsonIgnore]
    public LoggedImage? LoggedImage { get => _loggedImage; set => _loggedImage = value; }
    private LoggedImage? _loggedImage;

    #endregion ImageLog

    // these methods are not implemented because the image base class
    // does not maintain any data
    public abstract bool HasImage();
    public abstract bool HasPreview();

    // get or load the preview image (should enqueue)
    public Action GetPreview(Action<IXBitmap> loaded)
    {
        var job = new Action(() =>
        {
            var xb = GetPreview();
            if (xb != null)
                loaded(xb);
        });
        _jobQueuePreview.Add(job);
        // The returned action cancels the queued job; it has no effect once the job has run.
        return () => { _jobQueuePreview.Cancel(job); };
    }

    public abstract IXBitmap GetPreview();

    // get the optimal level preview bitmap (should enqueue)
    public Action GetBitmap(Action<IXBitmap> loaded, int level)
    {
        var job = new Action(()=>
        {
            var xb = GetBitmap(level);
            if (xb != null)
                loaded(xb);
        });
        _jobQueueBitmap.Add(job);
        return () =>
        {
            _jobQueueBitmap.Cancel(job);
        };
    }

    public abstract IXBitmap GetBitmap(int level);

    // get a cutout at a specific level of detail (should enqueue)
    public Action GetBitmap(Action<IXBitmap> loaded, int level, int x0, int y0, int width, int height)
    {
        var job = new Action(() =>
        {
            var xb = GetBitmap(level, x0, y0, width, height);
            if (xb != null)
                loaded(xb);
        });
        _jobQueueBitmap.Add(job);
        return () =>
        {
            _jobQueueBitmap.Cancel(job);
        };
    }

    public abstract IXBitmap GetBitmap(int level, int x0, int y0, int width, int height);

    // returns whether the original data in the image format parsed with length etc
    public abstract bool FileIsValid();

    // This method should be called after the image path is set.
    // This will forward the notification to registered callbacks that
    // this image has been saved to disk (equivalent to the OnLoaded events)
    public void OnImageSavedToDisk(string path)
    {
        // set the path
        Path = path;

        // notify all listening parties
        OnImageSaved?.Invoke(this);
    }

    // save the current preview to disk
    public bool MakePreviewPersistent(string filename, string lowResFilename)
    {
        // save
        try
        {
            // Paths are recorded only after both files have saved; a failed save leaves them
            // unchanged.
            if (_preview != null && _preview.Save(filename, lowResFilename))
            {
                PreviewPath = filename;
                LowResPreviewPath = lowResFilename;
                Logger.LogDebug($"=====Save to file {filename}========================================");
                return true;
            }
            return false;
        }
        catch (Exception e)
        {
            Logger.LogWarning($"Unable to store previews: {filename} and {lowResFilename}. Exception: {e.Message}");
            return false;
        }
    }

    public static void Terminate(bool waitCompleted = true)
    {
        // Both queues are first told to stop without waiting, so neither blocks the other's
        // shutdown. The optional second pass then waits for them to finish.
        _jobQueuePreview.Terminate(false);
        _jobQueueBitmap.Terminate(false);
        if(waitCompleted)
        {
            _jobQueuePreview.Terminate(true);
            _jobQueueBitmap.Terminate(true);
        }
    }
}
