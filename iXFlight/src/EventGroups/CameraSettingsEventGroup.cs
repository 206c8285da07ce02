/*
 * Holds one camera's identity, connection and capture-folder settings as named data events, and
 * keeps the capture folders on disk in step with them. The constructor builds each event under a
 * name prefixed by the camera id, registers most of them with the static Storage, and subscribes
 * to the flight plan, serial and both base folder events through a dispatcher. HandleDataEvent
 * then rebuilds the matching full capture folder (base folder, flight plan, serial) whenever one
 * of those changes. Default base folders come from GetCaptureFolder, which spreads cameras over
 * the fixed non-C drives using a count shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using VelvaTo.CameraSystem;
using P1Infrastructure.DataEvents;
using P1Infrastructure.DataEventStorage;
using P1Infrastructure.Logging;
using iXFlight.UiSettings;
using CaptureEngine.Contract;
using System.Windows.Threading;
using iXFlight.FlightManagement;

namespace iXFlight.EventGroups
{
    internal class CameraSettingsEventGroup : IDataEventHandler
    {
        private readonly FlightControlEventGroup _flightControlEventGroup;

        public DataEvent<string>? Id { get; set; }
        public DataEvent<string>? Serial { get; set; }
        public DataEvent<bool>? IsMultiHeadCamera { get; set; }
        public DataEvent<bool> IsCameraLive { get; set; }
        public DataEvent<string>? Ip { get; set; }
        public SettingsDataEvent<string>? CameraName { get; set; }
        public SettingsDataEvent<string>? Description { get; set; }
        public SettingsDataEvent<string>? BaseCaptureFolder { get; set; }
        public SettingsDataEvent<string>? BaseCaptureFolderSlave { get; set; }
        public SettingsDataEvent<ulong> LocalDiskFreeSpace { get; }
        public DataEvent<LinkType> ConnectionType { get; }

        public DataEvent<string> FlightPlanName { get; set; }

        /// <summary>
        /// Joins the base folder, the flight plan name and the serial with backslashes. For base
        /// D:\iXFlight, plan Plan1 and serial AB12 the result is D:\iXFlight\Plan1\AB12; an empty
        /// plan drops its part, giving D:\iXFlight\AB12, and an empty serial becomes NoSerial.
        /// </summary>
        public string FullCaptureFolder(DataEvent<string> folderEvent)
        {
            return (folderEvent.Data + (FlightPlanName.Data != "" ? "\\" + FlightPlanName.Data : "") + "\\" +(Serial.Data != "" ? Serial.Data : "NoSerial"));
        }

        public DataEvent<string>? FileNameExample { get; set; }
        public SettingsDataEvent<string>? FileNameBlocks { get; set; }
        public SettingsDataEvent<string>? InstalledOrientation { get; set; }

        public SettingsDataEvent<int>? GroupId { get; set; }
        public SettingsDataEvent<bool>? Link { get; set; }


        /// <summary>
        /// Allowed values for GroupId, 0 to 6, passed to its setting in the constructor.
        /// </summary>
        public List<int> GroupIdList = new() { 0, 1, 2, 3, 4, 5, 6 };
        /// <summary>
        /// These three statics are shared by every camera and read in the constructor, so they must
        /// be set before the first instance is built; Storage must be non-null by then.
        /// </summary>
        public static DataEventStorage? Storage { private get; set; }
        public static DataEventStorage? AccessLevelStorage { private get; set; }
        public static string SettingsGroup { private get; set; }

        /// <summary>
        /// Returns the configuration name, with a dash and the serial appended only when that name
        /// is empty: a name of Left gives Left, and an empty name with serial AB12 gives -AB12. Any
        /// exception, such as an unset CameraConfiguration, is logged and yields the
        /// dash-and-serial form.
        /// </summary>
        public string UniqueOrientationName
        {
            get
            {
                try
                {
                    return this.CameraConfiguration.Name +
                        (this.CameraConfiguration.Name == "" ? "-" + Serial.Data : "");
                }
                catch (Exception ex)
                {
                    Logger.LogError("CameraSettingEventGroup: failed generating UniqueOrientationName. " + ex.Message);
                    return "-" + Serial.Data;
                }
            }
        }

        public DataEvent<uint> FocusEncoderValue { get; set; }
        public CameraConfiguration CameraConfiguration { get; set; }

        public enum SettingId
        {
            Id, Serial, Ip, CameraName, Description, CaptureFolder, CaptureFolderSalve, FileNameExample, FileNameBlocks, GroupId, Link,
            InstalledOrientation
        }

        private DataEventDispatcher? _dataEventDispatcher;

        /// <summary>
        /// Static, so all cameras share one usage count per drive; it is built once, on the first
        /// GetCaptureFolder call, and never refreshed.
        /// </summary>
        private static Dictionary<string, int>? _drives; // drive and count step

        /// <summary>
        /// Every event name is the camera id followed by the member name, so cameras with different
        /// ids get distinct names. The dispatcher is bound to the Dispatcher of the thread that
        /// runs this constructor.
        /// </summary>
        public CameraSettingsEventGroup(string id, FlightControlEventGroup flightControlEventGroup)
        {
            this._flightControlEventGroup = flightControlEventGroup;

            Id = new DataEvent<string>(id + nameof(Id), id);
            Serial = new DataEvent<string>(id + nameof(Serial), "");
            IsMultiHeadCamera = new DataEvent<bool>(id + nameof(IsMultiHeadCamera), false);
            IsCameraLive = new DataEvent<bool>(id + nameof(IsCameraLive), false);
            Ip = new DataEvent<string>(id + nameof(Ip), "");

            CameraName = new SettingsDataEvent<string>(id + nameof(CameraName), "", UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, id);
            Description = new SettingsDataEvent<string>(id + nameof(Description), "", UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, id);

            this.FlightPlanName = new DataEvent<string>(id + nameof(FlightPlanName), "");
            LocalDiskFreeSpace = new SettingsDataEvent<ulong>(id + nameof(LocalDiskFreeSpace), 0, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, id);

            ConnectionType = new DataEvent<LinkType>(id + nameof(ConnectionType), default(LinkType));
            // Calling GetCaptureFolder here takes one drive slot per constructed camera, so
            // successive cameras default to different drives. The name is CaptureFolder rather
            // than the member name, and the registration below uses the same string.
            BaseCaptureFolder = new SettingsDataEvent<string>(id + "CaptureFolder", GetCaptureFolder(), UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, id);
            BaseCaptureFolderSlave = new SettingsDataEvent<string>(id + "CaptureFolderSlave", "", UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, id);
            FileNameExample = new DataEvent<string>(id + nameof(FileNameExample), "");
            FileNameBlocks = new SettingsDataEvent<string>(id + nameof(FileNameBlocks), "", UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, id);
            GroupId = new SettingsDataEvent<int>(id + nameof(GroupId), 0, GroupIdList, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, id);
            Link = new SettingsDataEvent<bool>(id + nameof(Link), true, UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, id);
            InstalledOrientation = new SettingsDataEvent<string>(id + nameof(InstalledOrientation), "", UiConfigurationEventGroup.SettingAccessLevels.User, AccessLevelStorage, id);
            FocusEncoderValue = new DataEvent<uint>(id + nameof(FocusEncoderValue), 0);

            // Flight plan name, file name example, live flag and disk free space are not
            // registered here. The identity events pass false as the fourth argument, where the
            // user settings pass true.
            Storage.RegisterDataEvent(Id, id + nameof(Id), SettingsGroup, false, true);
            Storage.RegisterDataEvent(Serial, id + nameof(Serial), SettingsGroup, false, true);
            Storage.RegisterDataEvent(IsMultiHeadCamera, id + nameof(IsMultiHeadCamera), SettingsGroup, false, true);
            Storage.RegisterDataEvent(Ip, id + nameof(Ip), SettingsGroup, false, true);
            Storage.RegisterDataEvent(ConnectionType, id + nameof(ConnectionType), SettingsGroup, false, true);
            Storage.RegisterDataEvent(CameraName, id + nameof(CameraName), SettingsGroup, true, true);
            Storage.RegisterDataEvent(Description, id + nameof(Description), SettingsGroup, true, true);
            Storage.RegisterDataEvent(BaseCaptureFolder, id + "CaptureFolder", SettingsGroup, true, true);
            Storage.RegisterDataEvent(BaseCaptureFolderSlave, id + "CaptureFolderSlave", SettingsGroup, true, true);
            Storage.RegisterDataEvent(FileNameBlocks, id + nameof(FileNameBlocks), SettingsGroup, true, true);
            Storage.RegisterDataEvent(GroupId, GroupId.Name, SettingsGroup, true, true);
            Storage.RegisterDataEvent(InstalledOrientation, id + nameof(InstalledOrientation), SettingsGroup, true, true);
            Storage.RegisterDataEvent(Link, id + nameof(Link), SettingsGroup, true, true);
            Storage.RegisterDataEvent(FocusEncoderValue, id + nameof(FocusEncoderValue), SettingsGroup, false, true);

            _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);

            // Each subscription passes an EventId as its client id, and HandleDataEvent switches
            // on that id; delivery goes through the dispatcher at Normal priority.
            FlightPlanName.Subscribe(_dataEventDispatcher, (int)EventId.kFlightPlanName);
            Serial.Subscribe(_dataEventDispatcher, (int)EventId.kSerial);
            BaseCaptureFolder.Subscribe(_dataEventDispatcher, (int)EventId.kBaseCaptureFolder);
            BaseCaptureFolderSlave.Subscribe(_dataEventDispatcher, (int)EventId.kBaseCaptureFolderSlave);
        }

        private enum EventId
        {
            kFlightPlanName, kSerial, kBaseCaptureFolder, kBaseCaptureFolderSlave
        };

        /// <summary>
        /// A new flight plan or serial changes every full path, so both paths are rebuilt, the
        /// slave one only on a multi-head camera. A base folder change rebuilds only its own path.
        /// Unknown client ids are ignored.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch (clientId)
            {
                case (int)EventId.kFlightPlanName:
                    CreateFullCaptureFolder(BaseCaptureFolder);
                    if(IsMultiHeadCamera.Data)
                    {
                        CreateFullCaptureFolder(BaseCaptureFolderSlave);
                    }
                    break;

                case (int)EventId.kSerial:
                    CreateFullCaptureFolder(BaseCaptureFolder);
                    if (IsMultiHeadCamera.Data)
                    {
                        CreateFullCaptureFolder(BaseCaptureFolderSlave);
                    }
                    break;

                case (int)EventId.kBaseCaptureFolder:
                    CreateFullCaptureFolder(BaseCaptureFolder);
                    break;

                case (int)EventId.kBaseCaptureFolderSlave:
                    CreateFullCaptureFolder(BaseCaptureFolderSlave);
                    break;
            }
        }

        /// <summary>
        /// The slave default is set first, so that CreateBaseCaptureFolder, which resets an empty
        /// slave folder to its default, picks up the new drive. This takes one more drive slot per
        /// multi-head camera.
        /// </summary>
        public void SetupDefaults()
        {
            if (this.IsMultiHeadCamera.Data)
            {
                this.BaseCaptureFolderSlave.SetDefaultValue(GetCaptureFolder());
            }
            CreateBaseCaptureFolder();
        }

        /// <summary>
        /// Returns &lt;drive&gt;\iXFlight on the fixed, non-C drive used least so far, or &lt;My
        /// Pictures&gt;\iXFlight when there is no such drive, and raises the chosen drive's count
        /// by one.
        /// </summary>
        public string GetCaptureFolder( )
        {
            if (_drives == null)
            {
                _drives = new Dictionary<string, int>();
                foreach (var drive in DriveInfo.GetDrives())
                {
                    if ((drive.DriveType == DriveType.Fixed) && !drive.Name.ToUpper().StartsWith("C:"))
                    {
                        _drives.Add(drive.Name, 0); // initialize counter to 0
                    }
                }
            }

            // Find drive that have been used by the min number of times
            int index = 0;
            var name = "";
            var path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (_drives.Count > 0)
            {
                // The index climbs from 0 until some drive has that count, so the first drive with
                // the lowest count wins. The loop ends because every count starts at 0 and grows
                // only by one. With D and E both at 0, calls return D, E, D, E in turn.
                while (name == "")
                {
                    foreach (var kvp in _drives)
                    {
                        if (kvp.Value == index)
                        {
                            name = kvp.Key;
                            break;
                        }
                    }
                    index++; // next step
                }

                if (name != "")
                {
                    path = name;
                    _drives[name] = _drives[name]+1; // increment count
                }
            }

            return (Path.Combine(path, "iXFlight"));
        }

        /// <summary>
        /// Resets the registered identity and user settings. ConnectionType, FocusEncoderValue and
        /// the unregistered events keep their values.
        /// </summary>
        public void RestoreToDefaults()
        {
            Id.SetToDefault();
            Serial.SetToDefault();
            IsMultiHeadCamera.SetToDefault();
            Ip.SetToDefault();
            CameraName.SetToDefault();
            Description.SetToDefault();
            BaseCaptureFolder.SetToDefault();
            BaseCaptureFolderSlave.SetToDefault();
            FileNameBlocks.SetToDefault();
            GroupId.SetToDefault();
            InstalledOrientation.SetToDefault();
            Link.SetToDefault();
        }

        /// <summary>
        /// Does nothing until a flight plan name is set, so folders are made only per plan and
        /// never directly under the base folder. A failure is passed to ExceptionManager as
        /// unrecoverable, with the full path in the message.
        /// </summary>
        private void CreateFullCaptureFolder(DataEvent<string> folderEvent)
        {
            if (FlightPlanName.Data == "")
            {
                return;
            }

            var fullPath = FullCaptureFolder(folderEvent);
            try
            {
                // CreateDirectory also creates missing parent folders and does nothing if the
                // folder already exists, so repeated events cause no harm.
                Directory.CreateDirectory(fullPath);
            }
            catch (Exception ex)
            {
                Logger.LogDebug($"CameraSettingsEventGroup: can't create folder {folderEvent.Data} - {ex.Message}");
                var message = new StringBuilder();
                message.AppendLine( "Folder cannot be created" );
                message.AppendLine();
                message.AppendLine( fullPath );
                ExceptionManager.OnUnrecoverableException( ex.Message, message.ToString() );
            }
        }

        /// <summary>
        /// Checks the base folder and, on a multi-head camera, the slave folder. An empty value is
        /// reset to its default and is not created in this pass. A set value is created, and a
        /// failure only shows a warning popup and is logged, unlike the full-folder case.
        /// </summary>
        private void CreateBaseCaptureFolder()
        {
            SettingsDataEvent<string>?[] events = { BaseCaptureFolder, IsMultiHeadCamera.Data ? BaseCaptureFolderSlave : null };

            foreach (var folderEvent in events)
            {
                if (folderEvent == null)
                {
                    // Null can only be the slave slot, which is last, so returning here ends the
                    // loop.
                    return;
                }

                if (folderEvent.Data == "")
                {
                    folderEvent.SetToDefault();
                }
                else
                {
                    try
                    {
                        Directory.CreateDirectory(folderEvent.Data);
                    }
                    catch (Exception e)
                    {
                        var message = new StringBuilder();

                        message.AppendLine("Folder does not exist and cannot be created:");
                        message.AppendLine();
                        message.AppendLine(folderEvent.Data);
                        message.AppendLine();

                        PopupMessage.Show("Warning - Cannot Create Capture Folder", message.ToString());
                        Logger.LogDebug(
                            $"CameraSettingsEventGroup: can't create folder {folderEvent.Data} - {e.Message}");
                    }
                }
            }
        }
    }
}
