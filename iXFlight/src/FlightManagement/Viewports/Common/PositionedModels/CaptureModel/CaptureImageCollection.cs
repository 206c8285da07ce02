/*
 * Gathers the images produced by one capture trigger, one per camera, and tracks the capture
 * through the Created, Receiving and Completed states. Add accepts only IXImageIIQ images, stores
 * them under a lock on the image list, notifies OnImageReceived and hooks each image's save event.
 * The collection becomes Completed only once NumCameras images have reported being saved, not when
 * they arrive. State and bad-marking changes go out through OnChanged, except that reaching
 * Completed raises OnComplete instead. Reads of the image list take the same lock, so other
 * threads can read while images are being added.
 */
using VelvaTo.FlightManagement.Helpers;
using P1Infrastructure.Logging;
using iXFlight.FlightManagement.Common.PositionedModels.CaptureModel;
using iXFlight.ImageSDK;

namespace iXFlight.FlightManagement.Viewports.Common.PositionedModels.CaptureModel;

using System;
using System.Linq;
using System.Collections.Generic;

internal class CaptureImageCollection : IComparable
{
    #region Nested Types

    public enum StateType
    {
        Created,
        Receiving,
        Completed
    }

    public delegate void Changed(CaptureImageCollection collection, StateType state, bool isMarkedBad, int imageCount, int cameraCount);

    public delegate void ImageReceived(CaptureImageCollection collection, IXImage image);

    #endregion Nested Types

    #region Events

    public event Changed? OnChanged;
    public event Changed? OnComplete;
    /// <summary>
    /// Starts with an empty handler so Add can raise it without a null check.
    /// </summary>
    public event ImageReceived OnImageReceived = (_, _) => { };

    #endregion Events

    #region Fields

    private bool _markedBad;
    private StateType _state;
    private readonly List<IXImageIIQ> _images = new();
    /// <summary>
    /// Counts save notifications; compared with NumCameras to decide completion.
    /// </summary>
    private int _noOfSavedImages;

    /// <summary>
    /// Shared by all instances; it hands out Id values in creation order, starting at 0.
    /// </summary>
    private static int _instanceCount;

    #endregion Fields

    #region .ctor

    public CaptureImageCollection(Capture capture, ulong gpsEventId, int numCameras)
    {
        Id = _instanceCount++;
        Capture = capture;
        GPSEventId = gpsEventId;
        NumCameras = numCameras;
        TriggerPosition = capture.TriggerPosition;
        TriggerTime = capture.TriggerTime;
    }

    #endregion .ctor

    #region Public Methods

    /// <summary>
    /// Returns the image's index in the collection, or -1 when image is not an IXImageIIQ, in which
    /// case nothing is stored or raised.
    /// </summary>
    public int Add(IXImage image, bool fromDisk = false)
    {
        var imageIIQ = image as IXImageIIQ;

        if (imageIIQ == null)
        {
            return -1;
        }

        var ret = AddImage(imageIIQ);

        // images loaded from disk may have numCameras less that this collection's numCamaras
        if (!fromDisk)
        {
            imageIIQ.NumCameras = NumCameras;
        }

        try
        {
            OnImageReceived(this, imageIIQ);
        }
        catch (Exception ex)
        {
            Logger.LogError("OnImageReceived caused an exception: " + ex.Message);
        }

        // With NumCameras 3, the first and second images each set Receiving and raise OnChanged;
        // the third leaves the state alone, because completion waits for the saves.
        if (ImageCount < NumCameras)
        {
            State = StateType.Receiving;
        }

        // Hooked after the image is stored; OnImageSaved unhooks itself, so each image is counted
        // once.
        image.OnImageSaved += OnImageSaved;
        return ret;
    }

    private void OnImageSaved(IXImage image)
    {
        image.OnImageSaved -= OnImageSaved;
        _noOfSavedImages++;
        // Only an exact match sets Completed, for example the third save when NumCameras is 3.
        if (_noOfSavedImages == NumCameras)
        {
            State = StateType.Completed;
        }
    }

    /// <summary>
    /// Orders by descending Id: comparing Id 3 with Id 5 returns 1, so newer collections sort
    /// first.
    /// </summary>
    public int CompareTo(object? obj)
    {
        var collection = obj as CaptureImageCollection;
        if (collection!.Id != Id)
        {
            return (collection.Id > Id) ? 1 : -1;
        }

        return 0;
    }

    public List<IXImageIIQ> GetImages()
    {
        lock (_images)
        {
            // Returns a copy so callers can enumerate it while other threads keep adding.
            return new List<IXImageIIQ>(_images);
        }
    }

    private int AddImage(IXImageIIQ image)
    {
        lock (_images)
        {
            _images.Add(image);
            return _images.Count - 1;
        }
    }

    public IXImageIIQ? GetImageAtIndex(int index)
    {
        lock (_images)
        {
            try
            {
                // An index outside the list yields null instead of an exception.
                return _images[index];
            }
            catch (Exception)
            {
                return (null);
            }
        }
    }

    public IXImageIIQ? GetImageWithCameraPosition(int cameraId)
    {
        lock (_images)
        {
            // Returns the first image whose camera configuration id matches, or null if none does.
            return _images.Find(i => i.CameraConfiguration.Id == cameraId);
        }
    }

    #endregion Public Methods

    #region Properties

    public Capture Capture { get; private set; }

    public int CaptureId { get; set; } = -1;

    // images that should have been captured but have been lost
    public int NoOfImagesNotSaved
    {
        get
        {
            lock (_images)
            {
                // Counts images whose HasImage is true and subtracts that count from NumCameras,
                // floored at zero: 4 cameras with 3 such images gives 1, and 4 cameras with 5
                // gives 0.
                var noOfImagesNotSaved = _images.FindAll(image => image.HasImage()).Count;
                return Math.Max(NumCameras - noOfImagesNotSaved, 0);
            }
        }
    }

    public bool CompleteAndOk
    {
        get
        {
            lock (_images)
            {
                // CompleteAndOk and PartialAndOk split on whether the count has reached
                // NumCameras; both are false once the collection is marked bad.
                return _images.Count >= NumCameras && !MarkedBad;
            }
        }
    }

    public bool PartialAndOk
    {
        get
        {
            lock (_images)
            {
                return _images.Count < NumCameras && !MarkedBad;
            }
        }
    }

    public int ImageCount
    {
        get
        {
            lock (_images)
            {
                return _images.Count;
            }
        }
    }

    public bool MarkedBad
    {
        get
        {
            return (_markedBad);
        }

        set
        {
            // OnChanged fires only when the flag actually changes.
            if (_markedBad != value)
            {
                _markedBad = value;
                OnChanged?.Invoke(this, State, MarkedBad, ImageCount, NumCameras);
            }
        }
    }

    public ulong GPSEventId { get; set; }

    public int NumCameras { get; set; }

    public int Id { get; }

    public int HistoryIndex { get; set; } = -1;

    public Position TriggerPosition { get; set; }
    public DateTime TriggerTime { get; set; }
    public DateTime Time { get; set; } = DateTime.Now;

    public StateType State
    {
        get
        {
            return (_state);
        }

        set
        {
            // Unlike MarkedBad, every assignment raises an event even when the state is unchanged;
            // exceptions from handlers are logged and swallowed.
            _state = value;
            try
            {
                if (State == StateType.Completed)
                {
                    OnComplete?.Invoke(this, State, MarkedBad, ImageCount, NumCameras);
                }
                else
                {
                    OnChanged?.Invoke(this, State, MarkedBad, ImageCount, NumCameras);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("CaptureImageCollection caused exception: " + ex.Message);
            }
        }
    }

    #endregion Properties
}
