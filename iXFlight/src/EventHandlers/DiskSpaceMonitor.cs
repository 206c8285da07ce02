/*
 * Polls every fixed drive, once at construction and then every 30 seconds on a DispatcherTimer,
 * and shows popup and log warnings when free space drops under an absolute MB limit or a
 * percentage limit. Each warning is remembered per drive name in a list, so it appears once rather
 * than on every tick. The name is removed again when the drive recovers, which allows a later
 * warning. Below a lower MB limit it also switches capturing off through the flight view event
 * group, at most once per monitor instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;

namespace iXFlight.EventHandlers
{
    /// <summary>
    /// This class implements a simple "file system monitor" to help
    /// prevent running out of space on a hard drive.
    /// </summary>
    class DiskSpaceMonitor
    {
        private FlightViewEventGroup _flightViewEventGroup;
        /// <summary>
        /// Drive names that have already had a percentage or absolute warning, so the popup is not
        /// repeated on each tick.
        /// </summary>
        private List<string> _percentageWarningIssued = new List<string>();
        private List<string> _absoluteWarningIssued = new List<string>();
        private bool _isCapturingStopped;

        private float _absoluteLimitMB = 500f;
        private float _percentageLimit = 10f;
        private float _stopCapturingLimitMB = 200f;

        public DiskSpaceMonitor(FlightViewEventGroup flightViewEventGroup)
        {
            // These values replace the field initializers, so the percentage limit in effect is
            // 15, not 10.
            _absoluteLimitMB = 500f;
            _percentageLimit = 15f;
            _stopCapturingLimitMB = 200f;
            _isCapturingStopped = false;

            //setting up timer
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += new EventHandler(OnTimeout);
            // set to timeout of every 30 seconds
            timer.Interval = new TimeSpan(0, 0, 30);

            timer.Start();

            _flightViewEventGroup = flightViewEventGroup;

            // Runs the first check now rather than waiting 30 seconds for the first tick.
            CheckDiskSpace();
        }

        private void OnTimeout(object sender, EventArgs e)
        {
            CheckDiskSpace();
        }

        private void CheckDiskSpace()
        {
            try
            {
                foreach (var drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType == DriveType.Fixed)
                    {
                        //left over space
                        var perSpace = (100.0 * drive.AvailableFreeSpace) / drive.TotalSize;
                        // Free space in MB (bytes / 1024 / 1024), e.g. 400 MB, which shows as 0.4
                        // GB in the message. The percentage above uses AvailableFreeSpace, while
                        // this uses TotalFreeSpace.
                        var ampSpace = drive.TotalFreeSpace / 1024d / 1024d;
                        var ampSpaceGB = ampSpace / 1024d;
                        // Example: at 400 MB the absolute warning fires, but capturing continues
                        // because 400 is not under 200. At 150 MB both fire.
                        if (ampSpace < _absoluteLimitMB)
                        {
                            if (!_absoluteWarningIssued.Contains(drive.Name))
                            {
                                var msg = $"Drive {drive.Name} is almost out of space. Only {ampSpaceGB.ToString("0.0")}GB available";
                                PopupMessage.Show("Out of harddisk space", msg);
                                Logger.LogWarning(msg);
                                _absoluteWarningIssued.Add(drive.Name);
                            }

                            if (ampSpace < _stopCapturingLimitMB)
                            {
                                // Nothing in this class clears the flag, so capturing is switched
                                // off only once, even if several drives run low.
                                if (!_isCapturingStopped)
                                {
                                    _isCapturingStopped = true;
                                    var msg = "Capturing will stop due to drive " + drive.Name + " being out of space";
                                    PopupMessage.Show("Out of harddisk space", msg);
                                    Logger.LogWarning(msg);
                                    _flightViewEventGroup.EnableCapturing.Data = false;
                                }
                            }
                        }
                        else
                        {
                            // When the drive is back at or above the limit, forgetting it lets a
                            // later drop warn again.
                            if (_absoluteWarningIssued.Contains(drive.Name))
                            {
                                _absoluteWarningIssued.Remove(drive.Name);
                            }
                        }

                        if (perSpace < _percentageLimit)
                        {
                            // A drive that already has an absolute warning gets no percentage
                            // popup, so a nearly full drive shows one message, not two.
                            if (!_percentageWarningIssued.Contains(drive.Name) && !_absoluteWarningIssued.Contains(drive.Name))
                            {
                                var msg = $"Drive {drive.Name} is running out of space. Only {perSpace.ToString("0.0")}% available";
                                PopupMessage.Show("Out of harddisk space", msg);
                                Logger.LogWarning(msg);
                                _percentageWarningIssued.Add(drive.Name);
                            }
                        }
                        else
                        {
                            if (_percentageWarningIssued.Contains(drive.Name))
                            {
                                _percentageWarningIssued.Remove(drive.Name);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception, such as from a drive that is not ready, ends the pass over the
                // remaining drives and is only logged. The next tick tries again.
                Logger.LogInformation("Unable to get drive info", e);
            }
        }
    }
}
