/*
 * Builds image file names from an ordered list of segments in BuildingList, chosen from a fixed
 * catalogue of metadata segments created in the constructor. GetResolvedString joins each
 * segment's content for one image, and ExampleString joins their examples plus an extension for
 * preview. The list round-trips through a pipe-delimited string via SerializeUsedBlocks and
 * DeserializeBlocks. Changes to the list, or to a listed segment's Example, raise ExampleString
 * notifications. A sync data event replaces the list from its serialized string and raises
 * FileNameSynced, and a camera name event refreshes the preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Caliburn.Micro;
using EngineUtils;
using ImageEngine.Contract;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using P1WindowsFoundation.FileNameBuilder;
using iXFlight.UiSettings.AllCamerasView.FileNameBuilder.Segments;
using P1WindowsFoundation.FileNameBuilder.Segments;

using JulianDays = EngineUtils.DateTimeExtensions;

namespace iXFlight.UiSettings.AllCamerasView.FileNameBuilder.FileNameBuildingService
{
    internal class FileNameBuildingService : PropertyChangedBase, IFileNameBuildingService, IDataEventHandler
    {
        /// <summary>
        /// These values are passed to Subscribe as client ids and come back as clientId in
        /// HandleDataEvent, which casts them back to choose the action.
        /// </summary>
        private enum EventId
        {
            kFileNameSync = 1,
            kCameraName = 2
        }

        public ObservableCollection<ISegment> BuildingList { get; } = new ObservableCollection<ISegment>();

        /// <summary>
        /// The catalogue of selectable segments is fixed after construction. The same instances are
        /// placed into BuildingList, so their IsInUse flags mark which catalogue entries the
        /// current list uses.
        /// </summary>
        private readonly IReadOnlyList<ISegment>    _allBlocksList;
        private readonly DataEventDispatcher        _dataEventDispatcher;
        private readonly DataEvent<string>          _syncFileName;
        private readonly DataEvent<string>          _cameraName;

        /// <summary>
        /// Appended only to ExampleString, never to the result of GetResolvedString.
        /// </summary>
        public string ExampleFileNameExtension { get; set; } = ".IIQ";
        public string ProducedName { get; set; } = "";
        public event Action FileNameSynced;

        public FileNameBuildingService(DataEvent<string> cameraName,
                                       DataEvent<string> syncFileName,
                                       DataEvent<bool> constantLength,
                                       Func<ISegment, bool>? segmentValidator = null)
        {
            // Each segment gets a bracketed display name, a function computing content from the
            // file name parameters, an example value and a placeholder pattern. The leading
            // bracket is what DeserializeBlocks uses to recognise catalogue names.
            var comboSegments = new List<ISegment>();

            comboSegments.Add(new BindableSegment("[GPS DATE]",
                                                  t => FormatGpsTimeStamp(t, "yyyy-MM-dd") ?? "",
                                                  DateTime.Now.ToString("yyyy-MM-dd") ?? "", "XXXX-XX-XX"){ToolTip = "Gps date from IIQ file"});
            comboSegments.Add(new BindableSegment("[GPS TIME]",
                                                  t => FormatGpsTimeStamp(t, "HH-mm-ss.fff") ?? "",
                                                  DateTime.Now.ToString("HH-mm-ss.fff") ?? "", "XX-XX-XX.XX"){ToolTip = "Gps time from IIQ file"});
            comboSegments.Add(new BindableSegment("[GPS WEEK.SEC]",
                                                  t => t.Image.Metadata.GpsTimeStampUTC.FormattedGpsTime() ?? "",
                                                  DateTime.Now.FormattedGpsTime() ?? "", "XXXX_XXXXXX.XXX"){ToolTip = "Gps Week:Seconds from IIQ file"});
            // The second formatter zero-pads, so event id 7 gives 0007 with D4, and it is passed
            // together with constantLength. LINE NUM (D4), NUM IN LINE and CAP NUM (D6) follow the
            // same pattern.
            comboSegments.Add(new BindableSegment("[GPS EVENT]",
                                                  t => $"{t.Image.Metadata.GpsEventId}",
                                                  "7", "XX",
                                                  t => $"{t.Image.Metadata.GpsEventId:D4}", constantLength){ToolTip = "Gps event Id from IIQ file"});
            comboSegments.Add(new BindableSegment("[LINE NUM]",
                                                  t => $"{t.LineNum.Id}",
                                                  "2", "XXXX",
                                                  t => $"{t.LineNum.Id:D4}", constantLength){ToolTip = "Image line number"});
            comboSegments.Add(new BindableSegment("[NUM IN LINE]",
                                                  t => $"{t.NumInLine}",
                                                  "34", "XXXXXX",
                                                  t => $"{t.NumInLine:D6}", constantLength){ToolTip = "Image number in line"});
            comboSegments.Add(new BindableSegment("[FOCAL LENGTH]",
                                                  t => $"F{t.Image.Metadata.FocalLength}",
                                                  "F150", "FXXX", null, constantLength){ToolTip = "Lens focal length"});
            comboSegments.Add(new BindableSegment("[CAM ID]",
                                                  t => "C" + t.Image.Metadata.CameraSerialNo,
                                                  "C1234", "CXXXX", null, constantLength){ToolTip = "Camera serial number"});
            comboSegments.Add(new BindableSegment("[CAP NUM]",
                                                  t => $"{t.Image.Metadata.CaptureNumber}",
                                                  "1234", "XXXXXX",
                                                  t => $"{t.Image.Metadata.CaptureNumber:D6}", constantLength){ToolTip = "Internal camera image number"});
            // Only this segment receives the cameraName event, in the last argument position.
            comboSegments.Add(new BindableSegment("[CAM NAME]",
                                                  t => t.CameraName,
                                                  "MyCam", "XXXX", null, null, cameraName){ToolTip = "Camera name defined by the user"});
            comboSegments.Add(new CounterSegment("[COUNTER]", this){ToolTip = "ENTER: start/stop edit the block; ESC: stop edit the block"});
            // With a validator, only the segments it accepts remain selectable, in their original
            // order; without one the whole catalogue is used.
            _allBlocksList = segmentValidator is null ? comboSegments : comboSegments.Where(segmentValidator).ToList();

            BuildingList.CollectionChanged += RaiseBuildingListChangedEvent;
            // The dispatcher of the thread running this constructor is captured here and handed to
            // the DataEventDispatcher together with this service as the handler.
            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _syncFileName = syncFileName;
            _cameraName = cameraName;
            _syncFileName.Subscribe(_dataEventDispatcher, (int)EventId.kFileNameSync);
            _cameraName.Subscribe(_dataEventDispatcher, (int)EventId.kCameraName);
        }

        /// <summary>
        /// When the image has no GPS stamp (DateTime.MinValue) this throws, and the exception
        /// propagates out of the calling segment lambda rather than reaching its ?? "". Otherwise
        /// the UTC stamp is shifted by GpsLeapSeconds before formatting. With yyyy-MM-dd, a shift
        /// that crosses midnight changes the date shown.
        /// </summary>
        internal static string FormatGpsTimeStamp(IFileNameParams param, string format)
        {
            if (param.Image.Metadata.GpsTimeStampUTC == DateTime.MinValue)
            {
                throw new Exception("Image missing GPS timestamp");
            }

            var metadata = param.Image.Metadata;
            return metadata.GpsTimeStampUTC.AddSeconds(JulianDays.GpsLeapSeconds).ToString(format);
        }

        #region Interface

        /// <summary>
        /// A negative or out-of-range index appends. With three blocks, index -1 or 5 adds at the
        /// end, while index 1 inserts before the second block. Null throws, and IsInUse is not
        /// touched here.
        /// </summary>
        public void AddBlock(ISegment block, int index = -1)
        {
            if (block is null)
            {
                throw new Exception("Attempt to add null Building Block");
            }

            if (index < 0 || index >= BuildingList.Count)
            {
                BuildingList.Add(block);
            }
            else
            {
                BuildingList.Insert(index, block);
            }
        }

        /// <summary>
        /// Null is ignored, and removing a block that is not in the list does nothing.
        /// </summary>
        public void RemoveBlock(ISegment block)
        {
            if (block is not null)
            {
                BuildingList.Remove(block);
            }
        }

        public IReadOnlyList<ISegment> GetAllBlocks()
        {
            return _allBlocksList;
        }

        /// <summary>
        /// Clears IsInUse on every catalogue segment and leaves a single new FreeTextSegment, the
        /// same reset that DeserializeBlocks starts with.
        /// </summary>
        public void SetToDefault()
        {
            foreach (var block in _allBlocksList)
            {
                block.IsInUse = false;
            }

            BuildingList.Clear();
            BuildingList.Add(new FreeTextSegment());
        }

        /// <summary>
        /// Joins each segment's Content for param in list order, stores the result in ProducedName
        /// and notifies. An empty list yields an empty string.
        /// </summary>
        public string GetResolvedString(Object param)
        {
            ProducedName = BuildingList.Aggregate("", (current, segment) => current + segment.Content(param));
            NotifyOfPropertyChange(nameof(ProducedName));
            return ProducedName;
        }

        /// <summary>
        /// Every block is followed by a pipe. Free text writes its text, the counter writes CNT_
        /// plus its content, and catalogue segments write their bracketed DisplayName. For example,
        /// free text A, then [LINE NUM], then free text _ gives A|[LINE NUM]|_|.
        /// </summary>
        public string SerializeUsedBlocks()
        {
            var s = "";
            const string delimiter = "|";

            foreach (var block in BuildingList)
            {
                if (block is FreeTextSegment ft)
                {
                    s += ft.MutableContent;
                }
                else if (block is CounterSegment counter)
                {
                    s += $"CNT_{counter.MutableContent}";
                }
                else
                {
                    s += block.DisplayName;
                }

                s += delimiter;
            }

            return s;
        }

        /// <summary>
        /// Rebuilds BuildingList from the SerializeUsedBlocks format after the same reset as
        /// SetToDefault. Bracketed entries must match a catalogue DisplayName exactly, CNT_ entries
        /// restore the counter, and anything else becomes free text.
        /// </summary>
        public void DeserializeBlocks(string serialized)
        {
            foreach (var block in _allBlocksList)
            {
                block.IsInUse = false;
            }

            BuildingList.Clear();
            BuildingList.Add(new FreeTextSegment());

            // A list holding only one free text with empty content serializes to "|", so the reset
            // list is kept as it is.
            if (serialized == "|")
            {
                Logger.LogDebug("FileNameBuilderService: Deserialized empty building list");
                return;
            }

            var buildingString = "";
            // The trailing delimiter yields a final empty entry. A|[LINE NUM]|_| splits into A,
            // [LINE NUM], _ and an empty string, and the empty entry merges into the preceding
            // free text without changing it.
            var serialList = serialized.Split("|");

            foreach (var entry in serialList)
            {
                if (entry.StartsWith("["))
                {
                    var seg = _allBlocksList.FirstOrDefault(s => s.DisplayName == entry);
                    if (seg is not null)
                    {
                        // Each restored catalogue segment is followed by a new FreeTextSegment, so
                        // the next text entry joins that segment instead of needing one of its
                        // own.
                        BuildingList.Add(seg);
                        seg.IsInUse = true;
                        BuildingList.Add(new FreeTextSegment());
                        buildingString += seg.DisplayName;
                    }
                    else
                    {
                        Logger.LogError("FileNameBuildingService: Couldn't deserialize segment with name: " + entry);
                    }
                }
                else if (entry.StartsWith("CNT_"))
                {
                    // Only the first CounterSegment in the catalogue is restored. Its content is
                    // the second piece when the entry is split on underscores, so CNT_5 gives 5.
                    var seg = _allBlocksList.FirstOrDefault(s => s is CounterSegment);
                    if (seg is not null)
                    {
                        ((CounterSegment)seg).MutableContent = entry.Split("_")[1];
                        BuildingList.Add(seg);
                        seg.IsInUse = true;
                        BuildingList.Add(new FreeTextSegment());
                        buildingString += seg.DisplayName;
                    }
                    else
                    {
                        Logger.LogError("FileNameBuildingService: Couldn't deserialize segment with name: CounterSegment");
                    }
                }
                else
                {
                    // Because a new FreeTextSegment always follows a restored segment, a text
                    // entry normally lands in that free text, and consecutive text entries end up
                    // joined.
                    if (BuildingList.Last() is FreeTextSegment freeText)
                    {
                        // this case, when we deserialize 01|01, and the previous segment is FreeTextSegment
                        freeText.MutableContent += entry;
                    }
                    else
                    {
                        BuildingList.Add(new FreeTextSegment{MutableContent = entry});
                    }

                    buildingString += entry;
                }
            }

            // A final new FreeTextSegment is added after all entries have been processed.
            BuildingList.Add(new FreeTextSegment());
        }

        #endregion

        #region Events

        /// <summary>
        /// A Reset event carries no item lists, so this overload only refreshes the BuildingList
        /// and ExampleString notifications and leaves segment subscriptions unchanged.
        /// </summary>
        public void RaiseBuildingListChangedEvent()
        {
            RaiseBuildingListChangedEvent(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from removed segments to added ones, so an
        /// Example change on a listed segment refreshes ExampleString.
        /// </summary>
        private void RaiseBuildingListChangedEvent(object sender, NotifyCollectionChangedEventArgs args)
        {
            args.OldItems?.OfType<ISegment>().Apply<ISegment>(segment => segment.PropertyChanged -= SegmentOnPropertyChanged);
            args.NewItems?.OfType<ISegment>().Apply<ISegment>(segment => segment.PropertyChanged += SegmentOnPropertyChanged);

            NotifyOfPropertyChange(nameof(BuildingList));
            NotifyOfPropertyChange(nameof(ExampleString));
        }

        /// <summary>
        /// Any other property change on a segment is ignored.
        /// </summary>
        private void SegmentOnPropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(ISegment.Example))
            {
                return;
            }

            NotifyOfPropertyChange(nameof(ExampleString));
        }

        #endregion

        #region IDataEventHandler
        
        /// <summary>
        /// kFileNameSync rebuilds the list from the event's string before FileNameSynced fires, so
        /// handlers already see the new list. kCameraName only refreshes the preview string.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId)clientId)
            {
                case EventId.kFileNameSync:
                    DeserializeBlocks(_syncFileName.Data);
                    FileNameSynced?.Invoke();
                    NotifyOfPropertyChange(nameof(HandleDataEvent));
                break;
                case EventId.kCameraName:
                    NotifyOfPropertyChange(nameof(ExampleString));
                break;
            }
        }

        #endregion

        /// <summary>
        /// Recomputed on every read. Two segments whose examples are 2 and 1234 give 21234.IIQ with
        /// the default extension.
        /// </summary>
        public string ExampleString =>
            BuildingList.Aggregate("", (current, segment) => current + segment.Example) + ExampleFileNameExtension;
    }
}
