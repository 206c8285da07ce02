/*
 * Pairs the images of two camera heads, a master and a slave, into one compound image per capture
 * and passes that compound through a single capture pipeline delegate. Each head's image is
 * matched to a shared cache entry by GPS event id and/or GPS timestamp. When both halves are
 * present, the compound is built once and stored in a task completion source that file naming and
 * save notification wait on. Naming computes one file name base per entry, and save reports record
 * each head's path until both are known, then send one combined path. Entries whose partner can no
 * longer arrive are completed with a null compound so that waiters are released.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppEngine.Contract;
using CaptureEngine.Contract;
using EngineUtils;
using ImageEngine.Contract;

namespace AppEngine
{
    internal sealed partial class MultiHeadCamera : IMultiHeadCamera, ICamera, INotifyPropertyChanged
    {
        private partial class MultiImageGenerator
        {
            /// <summary>
            /// Matches a processed master image to its queued iteration entry, then stores it in
            /// the cache entry of the nearest GPS id, creating that entry if needed. If the slave
            /// half is already there, the compound is built and sent on under the entry's own
            /// counter.
            /// </summary>
            private Task ProcessMasterImageAsync(int masterCounter, IHaveAuxAndMetaDataOfImage masterImage, CancellationToken stopper)
            {
                Logger.LogDebug("MHI: in ProcessMasterImageAsync()");
                // The GPS id is computed before entering the cache callback, so the callback only
                // reads a value.
                var masterGpsId = CreateGpsImageId(masterImage);
                return _multiImageDataCache.PerformAsync(cache =>
                {
                    // Cancellation is only logged here; the image is still matched and stored.
                    if (stopper.IsCancellationRequested)
                    {
                        Logger.LogInformation("MHI: master image is using after disposing!");
                    }
                    MultiImageData.ImageData iterationEntry = null;
                    // Pops entries from the front of the master queue until the one with this
                    // counter is found, so the queue is expected to be in counter order. For
                    // example, with queued counters 4, 5, 6 and masterCounter 5, entry 4 is
                    // dropped and logged, 5 is taken, and 6 stays.
                    while (_masterImageDataCache.Count > 0)
                    {
                        var entry = _masterImageDataCache[0];
                        _masterImageDataCache.RemoveAt(0);
                        if (entry.Counter == masterCounter)
                        {
                            iterationEntry = entry;
                            break;
                        }
                        Logger.LogError($"MHI: Broken logic - removing 'unreachable' Image Data for master pipeline entry (counter {entry.Counter}).");
                    }
                    // If the queue empties without a match, the image is not stored, and no
                    // compound can form from it.
                    if (iterationEntry == null)
                    {
                        Logger.LogError($"MHI: Broken logic - ProcessMasterImageAsync() can't find master's pipeline iteration entry for counter {masterCounter}.");
                        return;
                    }

                    // IsNearTo returns false for Empty, so an image with an empty id could never
                    // be paired; it is dropped here instead.
                    if (masterGpsId.IsEmpty())
                    {
                        Logger.LogError($"MHI: ProcessMasterImageAsync() bad GPS ID of master image with counter {iterationEntry.Counter}.");
                        return;
                    }
                    // The first near entry in list order wins. The key is the GPS id of whichever
                    // head arrived first.
                    KeyedMultiImageData keyedData = cache.FirstOrDefault(k => masterGpsId.IsNearTo(k.Key));
                    if (keyedData == null)
                    {
                        // The new entry takes the next number from _multiImageDataCounter, which
                        // is its own sequence and is used as the compound's pipeline counter,
                        // independent of the head counters.
                        keyedData = new KeyedMultiImageData(_multiImageDataCounter++, masterGpsId, new MultiImageData { Master = iterationEntry });
                        cache.Add(keyedData);
                        // Entries are not removed here; once more than 15 are held, the oldest
                        // surplus ones are forced complete. With 17 entries, overload is 2, so
                        // cache[0] and cache[1] are released. An entry still missing its master is
                        // told that the master won't come; otherwise it is told that the slave
                        // won't. Both calls do nothing if the compound task has already completed.
                        var overload = cache.Count - 15;
                        for (var i = 0; i < overload; ++i)
                        {
                            var data = cache[i].Data;
                            if (data.Master?.Image == null)
                            {
                                data.MasterWillNeverArrive();
                            }
                            else
                            {
                                data.SlaveWillNeverArrive();
                            }
                        }
                    }
                    else
                    {
                        // The slave arrived first for this position, so the master's iteration
                        // entry is attached to the existing entry.
                        keyedData.Data.Master = iterationEntry;
                    }
                    // The image is set after the entry is attached, so that
                    // TryGetCompoundImageReady sees it.
                    keyedData.Data.Master.Image = masterImage;
                    // Returns true once the compound task is complete, which may carry a null
                    // image if the build failed or the partner was declared missing.
                    if (keyedData.Data.TryGetCompoundImageReady(out var compound))
                    {
                        CapturePipelineDelegate.ProcessImageAsync(keyedData.Counter, compound, CancellationToken.None);
                    }
                });
            }

            /// <summary>
            /// Mirrors ProcessMasterImageAsync for the slave queue and the Slave side of the entry,
            /// including the same eviction rule, which chooses by the master's image.
            /// </summary>
            private Task ProcessSlaveImageAsync(int slaveCounter, IHaveAuxAndMetaDataOfImage slaveImage, CancellationToken stopper)
            {
                Logger.LogDebug("MHI: in ProcessSlaveImageAsync()");
                var slaveGpsId = CreateGpsImageId(slaveImage);
                return _multiImageDataCache.PerformAsync(cache =>
                {
                    if (stopper.IsCancellationRequested)
                    {
                        Logger.LogInformation("MHI: master image is using after disposing!");
                    }
                    MultiImageData.ImageData iterationEntry = null;
                    while (_slaveImageDataCache.Count > 0)
                    {
                        var entry = _slaveImageDataCache[0];
                        _slaveImageDataCache.RemoveAt(0);
                        if (entry.Counter == slaveCounter)
                        {
                            iterationEntry = entry;
                            break;
                        }
                        Logger.LogError($"MHI: Broken logic - removing 'unreachable' Image Data for slave pipeline entry (counter {entry.Counter}).");
                    }
                    if (iterationEntry == null)
                    {
                        Logger.LogError($"MHI: Broken logic - ProcessMasterImageAsync() can't find slave's pipeline iteration entry for counter {slaveCounter}.");
                        return;
                    }

                    if (slaveGpsId.IsEmpty())
                    {
                        Logger.LogError($"MHI: ProcessMasterImageAsync() bad GPS ID of slave image with counter {iterationEntry.Counter}.");
                        return;
                    }
                    KeyedMultiImageData keyedData = cache.FirstOrDefault(k => slaveGpsId.IsNearTo(k.Key));
                    if (keyedData == null)
                    {
                        keyedData = new KeyedMultiImageData(_multiImageDataCounter++, slaveGpsId, new MultiImageData { Slave = iterationEntry });
                        cache.Add(keyedData);
                        var overload = cache.Count - 15;
                        for (var i = 0; i < overload; ++i)
                        {
                            var data = cache[i].Data;
                            if (data.Master?.Image == null)
                            {
                                data.MasterWillNeverArrive();
                            }
                            else
                            {
                                data.SlaveWillNeverArrive();
                            }
                        }
                    }
                    else
                    {
                        keyedData.Data.Slave = iterationEntry;
                    }
                    // Setting the slave image last lets the check below build the compound if the
                    // master is already stored.
                    keyedData.Data.Slave.Image = slaveImage;
                    if (keyedData.Data.TryGetCompoundImageReady(out var compound))
                    {
                        CapturePipelineDelegate.ProcessImageAsync(keyedData.Counter, compound, CancellationToken.None);
                    }
                });
            }

            /// <summary>
            /// Returns the file name base shared by both heads of a pair, computed once per cache
            /// entry after its compound task completes. It returns null if no entry holds the image
            /// or if naming is cancelled inside the cache callback.
            /// </summary>
            private async Task<string> GetFileName(int counter, IHaveAuxAndMetaDataOfImage nativeImage)
            {
                var filename = string.Empty;
                do
                {
                    // The callback returns the entry's compound task and hands the name back
                    // through the captured filename variable.
                    var compoundImageTask = await _multiImageDataCache.PerformAsync(cache =>
                    {
                        try
                        {
                            // First throws when no entry holds this image; the general catch below
                            // logs this and yields null.
                            var pair = cache.First(p => p.Data.Master?.Image == nativeImage || p.Data.Slave?.Image == nativeImage);
                            var imageTask = pair.Data.CompoundImageSource.Task;
                            // The name is computed once; the second head's call finds FilenameBase
                            // already set and reuses it.
                            if (string.IsNullOrEmpty(pair.Data.FilenameBase))
                            {
                                // The task is not ready yet, so it is returned to be awaited
                                // outside the cache callback, and the loop then tries again.
                                if (!imageTask.IsCompletedSuccessfully)
                                {
                                    Logger.LogDebug("MHI: in GetFileName() compound not ready.");
                                    return imageTask;
                                }
                                // A null result means no compound will exist, so the name is
                                // derived from this head's own image instead.
                                var image = imageTask.Result ?? nativeImage;
                                Logger.LogDebug(imageTask.Result != null ? "MHI: in GetFileName() compound received." : "MHI: in GetFileName() can't obtain compound image. Using head image instead.");
                                var nameTask = CapturePipelineDelegate.GetImageFileName(pair.Counter, image);
                                // Blocks inside the callback until naming finishes. If the token
                                // is cancelled, Wait throws OperationCanceledException, which is
                                // caught below.
                                nameTask.Wait(_pipelineRunningToken);
                                pair.Data.FilenameBase = nameTask.Result;
                            }
                            filename = pair.Data.FilenameBase;
                            Logger.LogDebug("MHI: in GetFileName() compound image task filename is " + filename);
                            return imageTask;
                        }
                        catch (OperationCanceledException)
                        {
                            Logger.LogDebug("MHI: waiting for compound name operation been canceled.");
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(ex, "MHI: MultiImageData object is probably missing in a cache.");
                        }
                        return null;
                    });
                    // Null comes from either catch, so the caller gets no name.
                    if (compoundImageTask == null)
                    {
                        return null;
                    }

                    Logger.LogDebug("MHI: in GetFileName() head images cache task is done. compoundImageTask " + (compoundImageTask.IsCompletedSuccessfully ? "Completed" : "NOT completed"));
                    if (compoundImageTask.IsCompletedSuccessfully)
                    {
                        Logger.LogDebug("MHI: in GetFileName() final filename => " + filename);
                        return filename;
                    }

                    Logger.LogDebug("MHI: GetFileName() waiting for compound...");
                    // Waits on the thread pool rather than inside the cache callback. Cancellation
                    // during this wait propagates as an exception instead of returning null.
                    await Task.Run(() => compoundImageTask.Wait(_pipelineRunningToken), _pipelineRunningToken);
                    Logger.LogDebug("MHI: GetFileName() ... compound should be ready.");
                } while (!_pipelineRunningToken.IsCancellationRequested);
                return null;
            }

            /// <summary>
            /// Both wrappers pass the accessor for their own head and the matching never-arrive
            /// action; counter is not used.
            /// </summary>
            private async Task NotifyMasterImageSaved(int counter, IHaveAuxAndMetaDataOfImage image, string path, bool status)
            {
                Logger.LogDebug("MHI: in NotifyMasterImageSaved()");
                await TryNotifyMultiImageSaved(image, path, status, data => data.Master, data => data.MasterWillNeverArrive());
            }

            private async Task NotifySlaveImageSaved(int counter, IHaveAuxAndMetaDataOfImage image, string path, bool status)
            {
                Logger.LogDebug("MHI: in NotifySlaveImageSaved()");
                await TryNotifyMultiImageSaved(image, path, status, data => data.Slave, data => data.SlaveWillNeverArrive());
            }

            /// <summary>
            /// Records a head's save path and status on the entry that holds this image, and
            /// reports the compound as saved once both paths are known. Entries scanned before the
            /// match that do not hold this image on the accessed side are told that this head will
            /// never arrive for them.
            /// </summary>
            private async Task TryNotifyMultiImageSaved(IHaveAuxAndMetaDataOfImage image, string path, bool status, Func<MultiImageData, MultiImageData.ImageData> imageDataAccessor, Action<MultiImageData> notifyNeverArrive)
            {
                // The id itself is not used below, since matching is by image reference; an empty
                // id only stops the report.
                if (CreateGpsImageId(image).IsEmpty())
                {
                    Logger.LogError("MHI: GPS ID is invalid.");
                    return;
                }
                await _multiImageDataCache.PerformAsync(cache =>
                {
                    // The scan order matters: every entry before the match, and all entries when
                    // there is no match, receive notifyNeverArrive.
                    for (var i = 0; i < cache.Count; ++i)
                    {
                        // Cancellation throws out of the callback and so out of the returned task.
                        _pipelineRunningToken.ThrowIfCancellationRequested();
                        var pair = cache[i];
                        var data = pair.Data;
                        var imageData = imageDataAccessor(pair.Data);
                        if (imageData?.Image == image)
                        {
                            imageData.Path = path;
                            imageData.IsSaved = status;
                            // A head is only saved after it was processed, so the compound task is
                            // expected to be complete by now; if it is not, this throws.
                            if (!data.TryGetCompoundImageReady(out var compoundImage))
                            {
                                throw new Exception("Multi-image logic is broken. Compound task should be completed when data been saved.");
                            }

                            // A null compound means nothing was sent down the pipeline, so no
                            // saved report is made for this entry.
                            if (compoundImage != null)
                            {
                                // Counts the save reports that reached this entry with a compound;
                                // the second report is the last one expected.
                                pair.NoOfImages++;
                                var masterPath = data.Master.Path;
                                var slavePath = data.Slave.Path;
                                // A path is empty either because that head has not reported yet or
                                // because its report carried an empty path.
                                if (string.IsNullOrEmpty(masterPath) || string.IsNullOrEmpty(slavePath))
                                {
                                    Logger.LogDebug("MHI: waiting for saving all head images...");
                                    // On the second report with a path still missing, the pipeline
                                    // is notified with a null path so that its iteration is not
                                    // left waiting.
                                    if (pair.NoOfImages == 2) // force unblocking main pipeline
                                    {
                                        CapturePipelineDelegate.NotifyImageSaved(pair.Counter, compoundImage, null, data.Master.IsSaved && data.Slave.IsSaved);
                                    }
                                    return;
                                }

                                Logger.LogDebug("MHI: Notifying NotifyImageSaved()");
                                // Both paths are known: the combined path comes from ImageEngine,
                                // and the status is true only if both heads saved.
                                CapturePipelineDelegate.NotifyImageSaved(pair.Counter, compoundImage, ImageEngine.Contract.EntryPoint.CreateCompoundImagePath(masterPath, slavePath), data.Master.IsSaved && data.Slave.IsSaved);
                            }
                            return;
                        }
                        notifyNeverArrive(pair.Data);
                    }
                });
            }

            /// <summary>
            /// When a head's pipeline closes, every entry still lacking that head gets a null
            /// compound, releasing waiters in GetFileName.
            /// </summary>
            private Task NotifyMasterClosingPipeline() => ForEachCacheEntry(entry => entry.Data.MasterWillNeverArrive());

            private Task NotifySlaveClosingPipeline() => ForEachCacheEntry(entry => entry.Data.SlaveWillNeverArrive());

            /// <summary>
            /// Applies the action to each cache entry inside a single cache callback.
            /// </summary>
            private Task ForEachCacheEntry(Action<KeyedMultiImageData> action)
            {
                return _multiImageDataCache.PerformAsync(cache =>
                {
                    foreach (var entry in cache)
                    {
                        action(entry);
                    }
                });
            }

            /// <summary>
            /// The GPS event id is widened to ulong, and the pair identity is built from that id
            /// together with the UTC timestamp.
            /// </summary>
            private static GpsImageId CreateGpsImageId(IHaveAuxAndMetaDataOfImage image) =>
                new GpsImageId(image.Metadata.GpsEventId, image.Metadata.GpsTimeStampUTC);

            /// <summary>
            /// Holds one master/slave pair, the compound built from it, and the shared file name
            /// base.
            /// </summary>
            private sealed class MultiImageData
            {
                /// <summary>
                /// One head's half of a pair: the image, its saved path and status, and the head's
                /// pipeline counter used for queue matching.
                /// </summary>
                public sealed class ImageData
                {
                    public IHaveAuxAndMetaDataOfImage Image;
                    public string Path;
                    public bool IsSaved;

                    public int Counter { get; private set; }
                    public ImageData(int counter)
                    {
                        Counter = counter;
                    }

                    /// <summary>
                    /// Done marks the entry with -1, which IsDone tests.
                    /// </summary>
                    public void Done() => Counter = -1;
                    public bool IsDone() => Counter == -1;
                }

                public ImageData Master { get; set; }
                public ImageData Slave { get; set; }
                /// <summary>
                /// Completed at most once; a null result means no compound will exist for this
                /// pair.
                /// </summary>
                public TaskCompletionSource<IRawImage> CompoundImageSource { get; }
                /// <summary>
                /// Set by GetFileName and then reused for the other head.
                /// </summary>
                public string FilenameBase { get; set; }

                public MultiImageData()
                {
                    CompoundImageSource = new TaskCompletionSource<IRawImage>();
                }

                /// <summary>
                /// Returns true when the compound task is already complete, or after attempting to
                /// build it once both head images are present. It returns false only while a half
                /// is missing.
                /// </summary>
                public bool TryGetCompoundImageReady(out IRawImage compoundImage)
                {
                    if (CompoundImageSource.Task.IsCompletedSuccessfully)
                    {
                        compoundImage = CompoundImageSource.Task.Result;
                        return true;
                    }

                    compoundImage = null;
                    var masterNativeImage = Master?.Image;
                    var slaveNativeImage = Slave?.Image;
                    if (masterNativeImage == null || slaveNativeImage == null)
                    {
                        return false;
                    }

                    Logger.LogDebug($"MHI: Creating compound image from {masterNativeImage.Metadata.CaptureNumber} + {slaveNativeImage.Metadata.CaptureNumber}...");
                    try
                    {
                        IRawImage image = ImageEngine.Contract.EntryPoint.CreateCompoundImage(masterNativeImage, slaveNativeImage);
                        // The source is only ever completed with a result, so after the check
                        // above SetResult runs on an uncompleted source.
                        CompoundImageSource.SetResult(image);
                        compoundImage = image;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, "Failed to create compound image.");
                        CompoundWillNeverArrive();
                    }
                    // Returns true even if the build failed; compoundImage is then null and the
                    // task holds null.
                    return true;
                }

                /// <summary>
                /// Completes with null only if this pair has no master image and no compound yet.
                /// With a master image present, it does nothing.
                /// </summary>
                public void MasterWillNeverArrive()
                {
                    if (Master?.Image != null || CompoundImageSource.Task.IsCompletedSuccessfully)
                    {
                        return;
                    }
                    CompoundWillNeverArrive();
                }

                public void SlaveWillNeverArrive()
                {
                    if (Slave?.Image != null || CompoundImageSource.Task.IsCompletedSuccessfully)
                    {
                        return;
                    }
                    CompoundWillNeverArrive();
                }

                /// <summary>
                /// TrySetResult leaves an already-set compound unchanged.
                /// </summary>
                public void CompoundWillNeverArrive() => CompoundImageSource.TrySetResult(null);
            }

            private enum CacheEntryAction { Remove, Leave }

            /// <summary>
            /// Adapts separate callbacks to ICapturePipelineDelegate so that each head's pipeline
            /// can be routed to this generator's methods; only the file name and disk space
            /// callbacks are required.
            /// </summary>
            private sealed class RelayCameraPipelineDelegate : ICapturePipelineDelegate
            {
                private readonly Action<int> _iterationStarted;
                private readonly Func<int, IHaveAuxAndMetaDataOfImage, Task<string>> _getImageFilename;
                private readonly Func<int, IHaveAuxAndMetaDataOfImage, CancellationToken, Task> _processImageAsync;
                private readonly Func<int, IHaveAuxAndMetaDataOfImage, string, bool, Task> _notifyImageSaved;
                private readonly Action<int> _iterationFailed;
                private readonly Action<int> _iterationDone;
                private readonly Func<string, ulong> _getDiskFreeSpace;
                private readonly Func<Task> _notifyPipelineClosing;

                public RelayCameraPipelineDelegate(Func<int, IHaveAuxAndMetaDataOfImage, Task<string>> getImageFilename, Func<string, ulong> getDiskFreeSpace,
                    Func<int, IHaveAuxAndMetaDataOfImage, CancellationToken, Task> processImageAsync = null, Func<int, IHaveAuxAndMetaDataOfImage, string, bool, Task> notifyImageSaved = null, Func<Task> notifyPipelineClosing = null,
                    Action<int> iterationStarted = null, Action<int> iterationFailed = null, Action<int> iterationDone = null)
                {
                    _getImageFilename = getImageFilename;
                    _getDiskFreeSpace = getDiskFreeSpace;
                    _processImageAsync = processImageAsync;
                    _notifyImageSaved = notifyImageSaved;
                    _notifyPipelineClosing = notifyPipelineClosing;

                    _iterationStarted = iterationStarted;
                    _iterationFailed = iterationFailed;
                    _iterationDone = iterationDone;
                }

                void ICapturePipelineDelegate.IterationStarted(int counter) => _iterationStarted?.Invoke(counter);
                /// <summary>
                /// When no callback is given, a completed task is returned; the other optional
                /// members use null-conditional calls.
                /// </summary>
                Task ICapturePipelineDelegate.ProcessImageAsync(int counter, IHaveAuxAndMetaDataOfImage image, CancellationToken stopper) => _processImageAsync == null ? Task.CompletedTask : _processImageAsync(counter, image, stopper);
                Task ICapturePipelineDelegate.NotifyImageSaved(int counter, IHaveAuxAndMetaDataOfImage image, string path, bool status) => _notifyImageSaved?.Invoke(counter, image, path, status);
                Task<string> ICapturePipelineDelegate.GetImageFileName(int counter, IHaveAuxAndMetaDataOfImage image) => _getImageFilename(counter, image);
                void ICapturePipelineDelegate.IterationFailed(int counter) => _iterationFailed?.Invoke(counter);
                void ICapturePipelineDelegate.IterationDone(int counter) => _iterationDone?.Invoke(counter);
                public ulong GetDiskFreeSpace(string folder) => _getDiskFreeSpace(folder);
                Task ICapturePipelineDelegate.NotifyPipelineClosing() => _notifyPipelineClosing?.Invoke();
            }

            /// <summary>
            /// A cache entry: the pair data, the GPS key it was created with, and the compound's
            /// own pipeline counter.
            /// </summary>
            private class KeyedMultiImageData
            {
                public readonly int Counter;
                public readonly MultiImageData Data;
                public readonly GpsImageId Key;
                /// <summary>
                /// Incremented in TryNotifyMultiImageSaved for each save report that found a
                /// compound.
                /// </summary>
                public int NoOfImages;

                public KeyedMultiImageData(int counter, GpsImageId key, MultiImageData data)
                {
                    Counter = counter;
                    Data = data;
                    Key = key;
                }
            }
        }

        /// <summary>
        /// Identifies the capture an image belongs to, using a GPS event id, a GPS timestamp, or
        /// both, and matches ids within a time tolerance.
        /// </summary>
        private readonly struct GpsImageId : IEquatable<GpsImageId>, IComparable<GpsImageId>
        {
            /// <summary>
            /// Timestamps closer than this many milliseconds, by time of day, count as the same
            /// capture.
            /// </summary>
            public const double GpsMillisecondsEpsilon = 150;
            public static readonly GpsImageId Empty = new GpsImageId(0, DateTime.MinValue);

            public ulong GpsId { get; }
            public DateTime GpsDateTime { get; }
            public ulong Id { get; }

            public GpsImageId(ulong gpsId) : this(gpsId, DateTime.MinValue) { }
            public GpsImageId(DateTime gpsDateTime) : this(0, gpsDateTime) { }
            /// <summary>
            /// Id uses the GPS id when it is nonzero; otherwise it uses milliseconds since
            /// DateTimeExtensions.UnixEpoch, or 0 if the time is DateTime.MinValue. For example, a
            /// GPS id of 0 with a time 1500 ms after that epoch gives Id 1500.
            /// </summary>
            public GpsImageId(ulong gpsId, DateTime gpsDateTime)
            {
                GpsId = gpsId;
                GpsDateTime = gpsDateTime;
                if (GpsId != 0)
                {
                    Id = GpsId;
                    return;
                }
                if (GpsDateTime.Equals(DateTime.MinValue))
                {
                    Id = 0;
                    return;
                }
                Id = (ulong) (GpsDateTime - DateTimeExtensions.UnixEpoch).TotalMilliseconds;
            }

            public bool IsEmpty() => Equals(Empty);
            /// <summary>
            /// Matching uses only the fields that both sides have set: ids alone, times alone, or
            /// both, which must then all agree. If no field is set on both sides, the ids do not
            /// match.
            /// </summary>
            public bool IsNearTo(GpsImageId other)
            {
                if (Equals(this, Empty) || Equals(other, Empty))
                {
                    return false;
                }

                var isGpsId = GpsId != 0 && other.GpsId != 0;
                var isGpsDateTime = !GpsDateTime.Equals(DateTime.MinValue) && !other.GpsDateTime.Equals(DateTime.MinValue);

                var gpsIdMatches = GpsId == other.GpsId;
                // Only the time of day is compared, so dates are ignored. 12:00:00.100 against
                // 12:00:00.200 differs by 100 ms, which is under 150, so the times match. Times on
                // either side of midnight, such as 23:59:59.950 and 00:00:00.050, differ by almost
                // a full day and do not match.
                var timeDiff = GpsDateTime.ToUniversalTime().TimeOfDay - other.GpsDateTime.ToUniversalTime().TimeOfDay;
                var gpsTimeMatches = Math.Abs(timeDiff.TotalMilliseconds) < GpsMillisecondsEpsilon;

                var isMatching = false;
                if (isGpsId || isGpsDateTime)
                {
                    if (isGpsId && !isGpsDateTime)
                    {
                        isMatching = gpsIdMatches;
                    }
                    else if (!isGpsId && isGpsDateTime)
                    {
                        isMatching = gpsTimeMatches;
                    }
                    else if (isGpsId && isGpsDateTime)
                    {
                        isMatching = gpsTimeMatches && gpsIdMatches;
                    }
                }

                return isMatching;
            }

            /// <summary>
            /// Equality compares GpsId and GpsDateTime exactly; Id and the tolerance are not used.
            /// </summary>
            public bool Equals(GpsImageId other) => GpsId == other.GpsId && GpsDateTime.Equals(other.GpsDateTime);
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }

                return obj is GpsImageId && Equals((GpsImageId) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // The cast keeps only the low 32 bits of GpsId, which unchecked multiplies by
                    // 397 and combines with the time hash.
                    return ((int) GpsId * 397) ^ GpsDateTime.GetHashCode();
                }
            }

            /// <summary>
            /// Orders by GpsId first, then by GpsDateTime for equal ids.
            /// </summary>
            public int CompareTo(GpsImageId other)
            {
                var compareTo = GpsId.CompareTo(other.GpsId);
                return compareTo == 0 ? GpsDateTime.CompareTo(other.GpsDateTime) : compareTo;
            }
        }
    }
}
