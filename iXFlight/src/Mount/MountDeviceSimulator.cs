/*
 * Simulates a gimbal mount without hardware by running a state machine across two loops that share
 * this class's fields. The write loop moves the state from not connected through not ready and
 * manual mode into stabilised mode and back. It decides when a line starts and stops from the
 * flight plan, the flight line and the time-triggering settings. While stabilised, it feeds GPS
 * attitude into SendImuAngles, which stores negated roll and pitch plus a heading difference as
 * yaw. Every 100 ms the read loop publishes those angles and status codes, can push the state into
 * a warning or Error when limits are passed, and publishes a general status mapped from the state.
 */
using iXFlight.EventGroups;
using P1Infrastructure.Logging;
using System;
using System.Threading;

namespace iXFlight.Mount
{
    /// <summary>
    /// Stands in for a real mount: commands only change fields here, and outgoing angle messages
    /// are written only to the raw log.
    /// </summary>
    internal class MountDeviceSimulator : MountDevice
    {
        /// <summary>
        /// The read loop maps each state to a MountState for GeneralStatus, and the write loop
        /// picks its action and sleep time from it.
        /// </summary>
        private enum SimulatorState
        {
            NotConnected,
            Error,
            NotReady,
            ManMode,
            ManModeWarning,
            StabMode,
            StabModeWarning,
        }

        /// <summary>
        /// Written by both loops and by the control methods; the read loop can move it to a warning
        /// or Error, while the write loop and control methods move it between the other states.
        /// </summary>
        private SimulatorState _state;

        private bool _telemetryRequested;
        /// <summary>
        /// One-shot request set by GetAboutInfo and cleared by the read loop once it has published
        /// the about and status data.
        /// </summary>
        private bool _getAboutInfo;

        /// <summary>
        /// Last attitude handed over from SendImuAngles on the write loop; the read loop only uses
        /// these values while in a stabilised state.
        /// </summary>
        private float _roll, _pitch, _yaw;

        public MountDeviceSimulator(MountDataEventGroup dataEventGroup, MountSettingsEventGroup settingsEventGroup, GpsDataEventGroup gpsEventGroup, 
            FlightViewEventGroup flightViewGroup, ApplicationLog mountLog, ApplicationLog mountRawLog) :
            base(dataEventGroup, settingsEventGroup, gpsEventGroup, flightViewGroup, mountLog, mountRawLog)
        {
            // Starting in NotConnected makes the write loop's first pass call StartControl.
            _state = SimulatorState.NotConnected;

            _telemetryRequested = false;
            _getAboutInfo = false;
        }

        #region iGimbal device interface ############################################

        public override void EnableDevice()
        {
            // Passes the read and write thread names, which ReadData and WriteData log when they
            // start and stop.
            StartDeviceThreads("SimulatorReadThread", "SimulatorWriteThread");
        }

        public override void DisableDevice()
        {
            StopDeviceThread();
        }

        public override MountDeviceEnum GetDeviceType()
        {
            return MountDeviceEnum.Simulator;
        }

        protected override void ReadData()
        {
            try
            {
                _mountLog.LogInformation("{0} started", _mountDeviceReadThread.Name);

                while (_isRunning)
                {
                    // The 100 ms pause is the refresh period for every value published in this
                    // loop.
                    Thread.Sleep((int)100); // Free the data without time for next cycle

                    // This block comes before the telemetry block and is what first publishes a
                    // Status object; the telemetry block later reads that object back and edits
                    // its State and MotionStatus.
                    if (_getAboutInfo)
                    {
                        _getAboutInfo = false;

                        AboutMount mountInfo = new();
                        mountInfo.Type = "Simulator";
                        mountInfo.SerialNumber = "000";
                        mountInfo.GeneralIdentifier = "S";
                        mountInfo.ProtocolVersion = 0;
                        mountInfo.FirmwareGeneralNumber = 0;
                        mountInfo.FirmwareReleaseNumber = 0;
                        mountInfo.ServiceRequest = "No service required";

                        _mountLog.LogInformation("Mount About: Mount Simulator");
                        _mountDataEventGroup.About.Data = mountInfo;

                        MountStatusStr mountStatus = new();
                        mountStatus.State = "23000";
                        mountStatus.SourceOfControl = "Remote Control";
                        mountStatus.MajorStatus = "Manual Mode";
                        mountStatus.MotionStatus = "No Problem";
                        mountStatus.BuiltInTest = "Finished";
                        mountStatus.Error = "No Error";
                        mountStatus.TimeStampTicks = DateTime.Now.Ticks;
                        _mountDataEventGroup.Status.Data = mountStatus;
                    }

                    // telemetry refresh
                    if (_telemetryRequested)
                    {
                        MountAngles mountAngles = new();
                        MountStatusStr mountStatus = _mountDataEventGroup.Status.Data;

                        // Limits are checked in order and the first match wins: roll 4 and pitch 4
                        // sum to 8 and give the horizon warning even if yaw is over 25, while roll
                        // 6 and pitch 5 sum to 11 and give Error.
                        if ((_state == SimulatorState.StabMode) || (_state == SimulatorState.StabModeWarning))
                        {
                            mountAngles.Roll = _roll;
                            mountAngles.Pitch = _pitch;
                            mountAngles.Yaw = _yaw;

                            if ((Math.Abs(_roll) + Math.Abs(_pitch)) > 10)
                            {
                                // Setting Error hands control to the write loop, which waits three
                                // seconds and then returns to StabMode.
                                _state = SimulatorState.Error;
                                mountStatus.State = "24002";
                                mountStatus.MotionStatus = "Critical Error";
                            }
                            else if ((Math.Abs(_roll) + Math.Abs(_pitch)) > 7)
                            {
                                _state = SimulatorState.StabModeWarning;
                                mountStatus.State = "24100";
                                mountStatus.MotionStatus = "Horizon Limit Reached";
                            }
                            else if (Math.Abs(_yaw) > 25)
                            {
                                // Reached only when yaw is beyond 25 in either direction and roll
                                // plus pitch is at most 7.
                                _state = SimulatorState.StabModeWarning;
                                mountStatus.State = "24200";
                                mountStatus.MotionStatus = "Drift Limit Reached";
                            }
                            else
                            {
                                // Falling back to StabMode here clears a warning from an earlier
                                // cycle once the angles are back within limits.
                                _state = SimulatorState.StabMode;
                                mountStatus.State = "24000";
                                mountStatus.MotionStatus = "No Problem";
                            }
                        }
                        else
                        {
                            // Outside the stabilised states, Error included, zero angles and the
                            // manual-mode code are published.
                            mountAngles.Roll = 0;
                            mountAngles.Pitch = 0;
                            mountAngles.Yaw = 0;
                            mountStatus.State = "23000";
                            mountStatus.MotionStatus = "No Problem";
                        }

                        // Reassigning Status publishes the edited object again on every telemetry
                        // cycle.
                        _mountDataEventGroup.Status.Data = mountStatus;

                        mountAngles.TimeStampTicks = DateTime.Now.Ticks;
                        _mountDataEventGroup.Angles.Data = mountAngles;

                        _mountRawLog.LogInformation("< :Angles: Roll " + mountAngles.Roll + ", Pitch " + mountAngles.Pitch + ", Yaw " + mountAngles.Yaw);
                    }

                    // GeneralStatus
                    switch (_state)
                    {
                        // This mapping runs on every cycle whether or not telemetry is on, so
                        // state changes from either loop show up within about 100 ms.
                        case SimulatorState.NotConnected:
                            _mountDataEventGroup.GeneralStatus.Data = MountState.NotConnected;
                            break;

                        case SimulatorState.NotReady:
                            _mountDataEventGroup.GeneralStatus.Data = MountState.NotReady;
                            break;

                        case SimulatorState.ManMode:
                            _mountDataEventGroup.GeneralStatus.Data = MountState.GoodInManMode;
                            break;

                        case SimulatorState.ManModeWarning:
                            _mountDataEventGroup.GeneralStatus.Data = MountState.WarningInManMode;
                            break;

                        case SimulatorState.StabMode:
                            _mountDataEventGroup.GeneralStatus.Data = MountState.GoodInStabMode;
                            break;

                        case SimulatorState.StabModeWarning:
                            _mountDataEventGroup.GeneralStatus.Data = MountState.WarningInStabMode;
                            break;

                        case SimulatorState.Error:
                            _mountDataEventGroup.GeneralStatus.Data = MountState.Error;
                            break;
                    }

                }
            }
            catch (ThreadInterruptedException exception)
            {
                // An interrupt during a sleep ends the loop here, and the finally block still logs
                // the stop.
                _mountLog.LogInformation("{0} Interrupted {1}",
                    _mountDeviceReadThread.Name,
                    exception.Message);
            }
            finally
            {
                _mountLog.LogInformation("{0} stopped", _mountDeviceReadThread.Name);
            }
        }

        protected override void WriteData()
        {
            // True only when both settings are on; the non-short-circuit & evaluates both flags.
            bool isTimeTrigerring() => _mountSettingsEventGroup.TimeTriggeringStartStop.Data & _mountSettingsEventGroup.TimeTriggeringActivatesMount.Data;
            // True when on a flight line, outside the exit-line delay, and the time to the next
            // image is below the configured stab-mode start time.
            bool isEnteringFlightLine() => _flightViewEventGroup.OwnShipOnFlightLine.Data && !_flightViewEventGroup.InExitLineDelay.Data && _flightViewEventGroup.TimeToNextImageDataEvent.Data < _mountSettingsEventGroup.TimeToStartStabMode.Data;

            // Absolute time in milliseconds at which a stabilised line should end; 0 means no
            // shutdown is scheduled.
            long mountShutdownTime = 0;
            try
            {
                _mountLog.LogInformation("{0} started", _mountDeviceWriteThread.Name);

                while (_isRunning)
                {
                    // Connection
                    switch (_state)
                    {
                        case SimulatorState.NotConnected:
                            // Moves the state to NotReady, so after the 250 ms sleep the next pass
                            // runs the NotReady case.
                            StartControl();
                            Thread.Sleep((int)250);
                            break;

                        case SimulatorState.Error:
                            // Recovers from the limit error found by the read loop: after three
                            // seconds stabilising resumes without rechecking flight conditions.
                            Thread.Sleep((int)3000);
                            _state = SimulatorState.StabMode;
                            break;

                        case SimulatorState.NotReady:
                            // AboutMount
                            GetAboutInfo();

                            // Telemetry
                            RequestTelemetry();

                            // RequestTelemetry above switches to ManMode, so this case runs once
                            // per connection unless StopTelemetry returns the state to NotReady.
                            Thread.Sleep((int)250);
                            break;

                        case SimulatorState.ManMode:
                        case SimulatorState.ManModeWarning:
                            // MountControl
                            if (_flightViewEventGroup.FlightPlanStatusDataEvent.Data != FlightPlanState.Bad && (isTimeTrigerring() || isEnteringFlightLine()))
                            {
                                // A line starts when the plan is not Bad and either time
                                // triggering is on or the aircraft is about to take its next image
                                // on a line.
                                StartLine();
                                Thread.Sleep((int)250);
                                break;
                            }
                            else
                            {
                                // Otherwise manual mode polls these conditions every 100 ms.
                                Thread.Sleep((int)100);
                                break;
                            }

                        case SimulatorState.StabMode:
                        case SimulatorState.StabModeWarning:

                            // Leaves stabilised mode at once when the plan is Bad, or when off the
                            // line without time triggering, and drops any scheduled shutdown.
                            if (_flightViewEventGroup.FlightPlanStatusDataEvent.Data == FlightPlanState.Bad || (!_flightViewEventGroup.OwnShipOnFlightLine.Data && !isTimeTrigerring()))
                            {
                                StopLine();
                                mountShutdownTime = 0;
                                Thread.Sleep((int)100);
                            }
                            else
                            {
                                // Ticks are 100 ns units, so this converts the current local time
                                // into milliseconds on the same scale as mountShutdownTime.
                                long millisecondsTimeStamp = (long)new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds;

                                // Scheduled shutdown
                                if (_flightViewEventGroup.FlightPlanStatusDataEvent.Data != FlightPlanState.Bad && _flightViewEventGroup.OwnShipOnFlightLine.Data)
                                {
                                    // Scheduled only once, when less than 2 seconds remain to the
                                    // line end: with TimeToStopStabMode 3 and TimeToLineEnd 1.5,
                                    // the shutdown lands 4500 ms from now.
                                    if (_flightViewEventGroup.TimeToLineEndDataEvent.Data < 2 && mountShutdownTime == 0)
                                    {
                                    mountShutdownTime = millisecondsTimeStamp + (long)((_mountSettingsEventGroup.TimeToStopStabMode.Data + _flightViewEventGroup.TimeToLineEndDataEvent.Data) * 1000);
                                    }
                                }

                                // Time Reached or ExitLine Triggered
                                if ((mountShutdownTime == 0 && (_flightViewEventGroup.FlightPlanStatusDataEvent.Data == FlightPlanState.Bad || !_flightViewEventGroup.OwnShipOnFlightLine.Data)) ||
                                    mountShutdownTime > 0 && millisecondsTimeStamp >= mountShutdownTime)
                                {
                                    // Reaching the time stops the line only when time triggering
                                    // is off; with it on, angles keep being sent past the
                                    // scheduled time.
                                    if (!isTimeTrigerring())
                                    {
                                        StopLine();
                                        mountShutdownTime = 0;
                                        Thread.Sleep((int)250);
                                        // This break leaves the switch, so no angles are sent on
                                        // the pass that stops the line.
                                        break;
                                    }
                                }

                                // Supplies the attitude, ground track and line heading from which
                                // the read loop's published angles are derived.
                                SendImuAngles(_gpsDataEventGroup.Attitude.Data.Roll, _gpsDataEventGroup.Attitude.Data.Pitch, _gpsDataEventGroup.Attitude.Data.Heading,
                                              _gpsDataEventGroup.Speed.Data.GroundTrack, _flightViewEventGroup.LineHeadingDataEvent.Data);

                                // The configured update rate paces angle updates while stabilised.
                                Thread.Sleep((int)_mountSettingsEventGroup.MountAnglesUpdateRateMs.Data);
                            }

                            break;
                    }
                }
            }
            catch (ThreadInterruptedException exception)
            {
                _mountLog.LogInformation("{0} Interrupted {1}",
                    _mountDeviceWriteThread.Name,
                    exception.Message);
            }
            finally
            {
                _mountLog.LogInformation("{0} stopped", _mountDeviceWriteThread.Name);
            }
        }

        public override void StartControl()
        {
            // The write loop acts on the new state on its next pass.
            _state = SimulatorState.NotReady;
        }

        public override void StopControl()
        {
            // While the write loop runs, its NotConnected case calls StartControl again on the
            // next pass.
            _state = SimulatorState.NotConnected;
        }

        public override void GetAboutInfo()
        {
            _getAboutInfo = true;
        }

        public override void RequestTelemetry()
        {
            // Enables angle publishing in the read loop and enters manual mode.
            _telemetryRequested = true;
            _state = SimulatorState.ManMode;
        }

        public override void StopTelemetry()
        {
            _telemetryRequested = false;
            // From NotReady the write loop calls RequestTelemetry again, so while it runs this
            // pause lasts only until its next pass.
            _state = SimulatorState.NotReady;
        }

        public override void StartLine()
        {
            // In stabilised mode the read loop publishes the stored angles and checks their
            // limits.
            _state = SimulatorState.StabMode;
        }

        public override void StopLine()
        {
            // Back in manual mode the read loop publishes zero angles.
            _state = SimulatorState.ManMode;
        }

        public override void SendImuAngles(double imuRoll, double imuPitch, double imuHeading, double groundTrack, double lineHeading)
        {
            // Angles are scaled by 100 and truncated toward zero, so 1.234 becomes 123 and -0.456
            // becomes -45.
            int rOut = (int)(imuRoll * 100);
            int pOut = (int)(imuPitch * 100);
            double syn;

            // The yaw reference is either the planned line heading or the ground track, depending
            // on the heading mode.
            if (_mountSettingsEventGroup.MountHeadingDirectionMode.Data == MountHeadingDirection.Planned_Heading)
                syn = lineHeading - imuHeading;
            else
                syn = groundTrack - imuHeading;
 
            // Roll and pitch are stored with the opposite sign to the IMU values.
            _roll = -1f * (float)imuRoll;
            _pitch = -1f * (float)imuPitch;
            // The difference is wrapped into -180..180 before it is stored, so a yaw of 190 counts
            // as -170, still drift over 25 in the read thread.
            if (syn > 180)
                syn -= 360;
            else if (syn < -180)
                syn += 360;
            _yaw = (float)syn;

            // With line heading 90 and IMU heading 350, the difference -260 wraps to 100, which is
            // stored as yaw 100 and sent as 10000.
            int yOut;
            if (syn > 180)
                yOut = (int)((syn - 360) * 100);
            else
                yOut = (int)(syn * 100);

            // Builds a message such as /AR 123/AP -45/AYN 10000/, which is written only to the raw
            // log.
            string message = new string("/");

            // send AngularRate X  [ /AR nn ]
            message = message.Insert(message.Length, "AR " + rOut.ToString() + "/");

            // send AngularRate Y  [ /AP nn ]
            message = message.Insert(message.Length, "AP " + pOut.ToString() + "/");

            // send AngularRate Z  [ /AYN nn ]
            message = message.Insert(message.Length, "AYN " + yOut.ToString() + "/");

            // Add log without <CR><LF>
            _mountRawLog.LogInformation(" >:" + message);
        }

        /// <summary>
        /// Generic commands are accepted and ignored.
        /// </summary>
        public override void SendGenericCommand(string cmd) { }

        #endregion
    }
}
