/*
 * Polls the mount data on a background thread once a second and keeps GeneralStatus in step with
 * what it finds. When neither the angles nor the status have been updated within MountTimeout, it
 * marks the mount NotConnected. If the mount stays silent past MountReconnectTimeout, it clears
 * the data and signals MountReconnect, which MountManager answers by rebuilding the device. With
 * no mount selected it keeps the data cleared.
 */
using iXFlight.EventGroups;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System;
using System.Threading;

namespace iXFlight.Mount
{
    class MountStatusMonitor
    {
        MountDataEventGroup _mountDataGroup;
        MountSettingsEventGroup _mountSettingsGroup;
        ApplicationLog _mountLog;
        Thread _mountMonitorThread;
        /// <summary>
        /// Terminate sets this false, and the loop ends after its current sleep.
        /// </summary>
        bool _isRunning = true;
        ApplicationLog _operationLog;


        public MountStatusMonitor(MountDataEventGroup mountDataGroup, MountSettingsEventGroup mountSettingsGroup, ApplicationLog mountLog, ApplicationLog operationLog)
        {
            _mountDataGroup = mountDataGroup;
            _mountSettingsGroup = mountSettingsGroup;
            _mountLog = mountLog;
            _operationLog = operationLog;
            _mountMonitorThread = new Thread(Main);
            _mountMonitorThread.Name = "MountStatusMonitorThread";
            _mountMonitorThread.IsBackground = true;
            _mountMonitorThread.Start();
        }

        /// <summary>
        /// Blocks until the loop finishes its current sleep and pass, about a second at most.
        /// </summary>
        public void Terminate()
        {
            _isRunning = false;
            _mountMonitorThread?.Join();
        }

        void Main()
        {
            long currentTicks, mountTimeout;
            MountAngles mountAngles;
            MountStatusStr mountStatus;
            // Time in milliseconds, on the same scale as currentTime, when the timeout was first
            // seen or the last reconnect was signalled; 0 means the mount is not timed out.
            long ConnectLostTime = 0;
            MountState streamingState;

            while (_isRunning)
            {
                Thread.Sleep(1000);
                // streamingState takes the current value here, so the final check never writes and
                // GeneralStatus stays as other code sets it.
                if (_mountSettingsGroup.MountDeviceType.Data == MountDeviceEnum.Somag_GNSS_Controlled)
                {
                    streamingState = _mountDataGroup.GeneralStatus.Data;
                }
                else if (_mountSettingsGroup.MountDeviceType.Data != MountDeviceEnum.None)
                {
                    streamingState = _mountDataGroup.GeneralStatus.Data;
                    currentTicks = DateTime.Now.Ticks;
                    mountTimeout = _mountSettingsGroup.MountTimeout.Data;
                    mountAngles = _mountDataGroup.Angles.Data;
                    mountStatus = _mountDataGroup.Status.Data;

                    // Mount time
                    TimeSpan currentTime = new TimeSpan(currentTicks);
                    // Ages are in DateTime ticks of 100 ns. Example: with MountTimeout 2000,
                    // angles 2500 ms old and status 300 ms old, the mount still counts as
                    // connected, because both must be older than 2000 ms.
                    TimeSpan mountTimeAngles = new TimeSpan(currentTicks - mountAngles.TimeStampTicks);
                    TimeSpan mountTimeStatus = new TimeSpan(currentTicks - mountStatus.TimeStampTicks);

                    // Check for mount timeout
                    if (mountTimeAngles.TotalMilliseconds > mountTimeout && mountTimeStatus.TotalMilliseconds > mountTimeout)
                    {
                        // Mount lost, clear state
                        streamingState = MountState.NotConnected;
                        // Only the State string is blanked here. Where ClearMountData runs below,
                        // it sets GeneralStatus to Disabled, and the final check then writes
                        // NotConnected over that.
                        ClearMountState();
                        _mountLog.LogError((string.Format("Mount connection timeout {0}ms {1}ms", mountTimeAngles.TotalMilliseconds, mountTimeStatus.TotalMilliseconds)));
                        // Check for automtic mount reconnect
                        if (_mountSettingsGroup.MountReconnectTimeout.Data > 0)
                        {
                            // Example: with MountReconnectTimeout 10000, the first timed-out pass
                            // records the time, and the first pass more than 10 s later signals a
                            // reconnect.
                            if (ConnectLostTime == 0)
                                ConnectLostTime = (long)currentTime.TotalMilliseconds;

                            // Enough time lapsed?
                            if (currentTime.TotalMilliseconds - ConnectLostTime > _mountSettingsGroup.MountReconnectTimeout.Data)
                            {
                                // Time window elapsed, reset mount data to force reconnect
                                _mountLog.LogError("Mount connection lost: Try to reconnect");
                                _operationLog.LogError("Mount connection lost: Try to reconnect");
                                // Restarting the window from now spaces further attempts one full
                                // MountReconnectTimeout apart while the mount stays silent.
                                ConnectLostTime = (long)currentTime.TotalMilliseconds;
                                ClearMountData();

                                // Send reconnect event only if not in capture sequence
                                if (!_mountDataGroup.IsInCaptureSequence.Data)
                                    _mountSettingsGroup.MountReconnect.Signal();
                            }
                        }
                        else
                        {
                            // No reconnect, clear mount data
                            ClearMountData();
                        }
                    }
                    else
                    {
                        // Mount OK
                        ConnectLostTime = 0;
                    }
                }
                else
                {
                    streamingState = MountState.Disabled;
                    ConnectLostTime = 0;
                    ClearMountData();
                }

                // Only update if change, allow MountManager and device to change state before monitor
                if (_mountDataGroup.GeneralStatus.Data != streamingState)
                {
                    _mountDataGroup.GeneralStatus.Data = streamingState;
                }
            }
        }

        /// <summary>
        /// Resets the status strings, identification, angle limits, angles and event angles to new
        /// empty values, and sets GeneralStatus to Disabled.
        /// </summary>
        private void ClearMountData()
        {
            _mountDataGroup.GeneralStatus.Data = MountState.Disabled;

            MountStatusStr mountStatus = new MountStatusStr();
            mountStatus.State = "";
            mountStatus.SourceOfControl = "";
            mountStatus.MajorStatus = "";
            mountStatus.MotionStatus = "";
            mountStatus.BuiltInTest = "";
            mountStatus.Error = "";
            _mountDataGroup.Status.Data = mountStatus;

            AboutMount mountAbout = new AboutMount();
            mountAbout.Type = "";
            mountAbout.SerialNumber = "";
            mountAbout.GeneralIdentifier = "";
            _mountDataGroup.About.Data = mountAbout;

            _mountDataGroup.AngleLimits.Data = new MountAngleLimits();
            _mountDataGroup.Angles.Data = new MountAngles();
            _mountDataGroup.EventAngles.Data = new MountEventAngles();
        }

        /// <summary>
        /// Blanks only State and writes the status back to the group; the other fields and the
        /// status timestamp are left as they were.
        /// </summary>
        private void ClearMountState()
        {
            MountStatusStr mountStatus = _mountDataGroup.Status.Data;
            mountStatus.State = "";
            _mountDataGroup.Status.Data = mountStatus;
        }
    }
}
