/*
 * Shows one fixed drive as rows in a shared status collection and works out whether the drive is
 * healthy. The constructor throws for any drive that is not of type Fixed and then adds a name
 * row. The first Update adds the free-space row and then the status row; later Update calls change
 * the text and colour of those same rows instead of adding new ones. Health comes from S.M.A.R.T.
 * data read through the Krugertech SmartDrive library, and callers read the outcome from Status.
 */
namespace iXFlight.UiDevice
{
    using iXFlight.UiDevice.DeviceStatusItems;
    using P1Infrastructure.Logging;

    internal class HardDriveInfoItem
    {
        public DeviceStatusItemText _nameItem;
        public DeviceStatusItemText _capacityItem;
        public DeviceStatusItemText _statusItem;

        private readonly Caliburn.Micro.BindableCollection<DeviceStatusItemBase> _statusItems;
        private readonly System.IO.DriveInfo _driveInfo;
        private readonly P1Infrastructure.DataEvents.DataEvent<string> _skinDataEvent;

        private const string NormalColor = "ControlForegroundBrush";
        protected static string WarningColor = "DeviceStatusWarningTextBrush";
        protected static string BadColor = "DeviceStatusBadTextBrush";

        public HardDriveInfoItem(System.IO.DriveInfo driveInfo, P1Infrastructure.DataEvents.DataEvent<string> skinDataEvent,
            Caliburn.Micro.BindableCollection<DeviceStatusItemBase> statusItems)
        {
            // Callers rely on this throw to skip removable, network and other drive types.
            if (driveInfo.DriveType != System.IO.DriveType.Fixed) throw new System.Exception("Wrong type of drive");

            _driveInfo = driveInfo;
            _statusItems = statusItems;
            _skinDataEvent = skinDataEvent;

            _nameItem = new DeviceStatusItemText("Drive Name", _driveInfo.Name ?? "", NormalColor, _skinDataEvent);
            _statusItems.Add(_nameItem);

            this.Update();
        }

        /// <summary>
        /// Stays false until a S.M.A.R.T. query gets as far as setting it, for example when the
        /// first query throws early.
        /// </summary>
        public bool Status { get; private set; }

        public void Update()
        {
            this.GetDriveFreeSpace();
            this.QuerySMARTInfo();
        }

        private void GetDriveFreeSpace()
        {
            // Converts bytes to GiB with one decimal: 53687091200 bytes gives "50.0 GB".
            var freeSpace = _driveInfo.TotalFreeSpace / 1024.0 / 1024.0 / 1024.0;
            var value = $"{freeSpace:N1} GB";
            if (_capacityItem == null)
            {
                _capacityItem = new DeviceStatusItemText("Drive Free Space", value, NormalColor, _skinDataEvent);
                _statusItems.Add(_capacityItem);
                return;
            }
            _capacityItem.Text = value;
        }

        private void QuerySMARTInfo()
        {
            try
            {
                var drives = Krugertech.IO.Smart.SmartDrive.GetDrives();
                // Matches on the first two characters of the root, so "C:\" gives "C:". A drive
                // without S.M.A.R.T. support counts as healthy and shows NOT SUPPORTED, while the
                // row colour follows IsOK directly.
                var drive = drives.FirstOrDefault(d => d.DriveLetters.Contains(_driveInfo.Name[..2]));
                this.Status = drive.IsSupported ? drive.IsOK : true;
                var statusText = drive.IsSupported ? Status ? "OK" : "BAD" : "NOT SUPPORTED";

                // Add Status item
                if (_statusItem == null)
                {
                    _statusItem = new DeviceStatusItemText("Status", statusText, drive.IsOK ? NormalColor : BadColor, _skinDataEvent);
                    _statusItems.Add(_statusItem);
                }
                else
                {
                    _statusItem.Text = statusText;
                    _statusItem.ForegroundName = drive.IsOK ? NormalColor : BadColor;
                }

                Logger.LogDebug($" DRIVE ({statusText}): {drive.Serial} - {drive.Model} - {drive.Type}");
                if (drive.IsSupported)
                {
                    var innerStatus = true;
                    Logger.LogDebug($"Attribute    Current    Worst    Threshold    Data    Status");

                    // The longest attribute name sets the width of the padded name column, so the
                    // logged table lines up.
                    var maxNameLength = drive.SmartAttributes.Max(s => s.Name.Length);
                    foreach (var attribute in drive.SmartAttributes)
                    {
                        if (!attribute.HasData) continue;
                        Logger.LogDebug($"{attribute.Name.PadRight(maxNameLength, ' ')}    {attribute.Current}    {attribute.Worst}    {attribute.Threshold}    {attribute.Data.ToString().PadRight(9, ' ')}    {(attribute.IsOK ? "OK" : "BAD")}");
                        if (attribute.IsOK == false)
                            innerStatus = false;
                    }

                    // One failing attribute that has data overrides a drive-level OK and turns the
                    // row BAD.
                    if (innerStatus == false)
                    {
                        this.Status = false;
                        _statusItem.Text = "BAD";
                        _statusItem.ForegroundName = HardDriveInfoItem.BadColor;
                    }
                    Logger.LogDebug("HardDriveInfoItem: inner status: " + (innerStatus ? "OK" : "BAD"));
                }
            }
            catch (Exception e)
            {
                // Query failures are logged as a warning and leave Status and the rows as they
                // were.
                Logger.LogWarning("HardDriveInfoItem: failed getting S.M.A.R.T info. " + e.Message);
            }
        }
    }
}
