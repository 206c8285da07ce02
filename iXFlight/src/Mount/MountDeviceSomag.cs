/*
 * Drives a stabilizing mount over a port with ASCII frames made of VM, three checksum digits, an
 * acknowledge character, a space and a slash, then slash-separated KEY value commands and a CRLF.
 * A read thread rebuilds frames from raw bytes and verifies their checksums. It turns status
 * words, angle telemetry, limits, version and error lists into records published on the mount
 * event groups and into _status. A write thread runs a state machine that polls that _status to
 * take remote control, request information and telemetry, and start and stop stabilization around
 * flight lines, streaming attitude angles while on a line. Both threads send frames through
 * SendMessage under the write mutex, which keeps the last frame so the read thread can resend it.
 * Raw traffic is logged with millisecond offsets from EnableDevice.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using iXFlight.EventGroups;
using P1Infrastructure.Logging;

namespace iXFlight.Mount
{
    /// <summary>
    /// Implements the base device hooks for this mount's text protocol: thread bodies, control,
    /// telemetry and line commands. The base supplies _port, the read and write mutexes, the thread
    /// objects, _isRunning and the event groups used throughout.
    /// </summary>
    internal class MountDeviceSomag : MountDevice
    {
        #region Private sub-types

        /// <summary>
        /// First digit of the MS status word; after sending StartControl, the write thread waits
        /// until this reads RemoteControl before requesting information.
        /// </summary>
        private enum SourceOfControlEnum
        {
            NoSource = 0,
            ControlPanel = 1,
            RemoteControl = 2
        }
        /// <summary>
        /// Second digit of the MS word. The numeric order matters: WaitingForControl treats any
        /// value from ManualMode (3) upward as a mount ready to be taken over, so 4 or 7 passes but
        /// 2 does not.
        /// </summary>
        private enum MajorStatusEnum
        {
            MountOff = 0,
            Initialization = 1,
            BuiltInTest = 2,
            ManualMode = 3,
            StabilizationMode = 4,
            PredefinedPosition = 5,
            HoldCurrentPosition = 6,
            MovesToPredefinedPosition = 7
        }
        /// <summary>
        /// Third digit of the MS word; only NoProblem counts as healthy when the general status is
        /// evaluated.
        /// </summary>
        private enum MotionStatusEnum
        {
            NoProblem = 0,
            HorizonLimitReached = 1,
            DriftLimitReached = 2,
            FastLevelingHorizon = 3,
            FastLevelingDrift = 4,
            HydraulicLevelHight = 5,
            HydraulicLevelLow = 6,
            PredefinedPositionReached = 7
        }
        /// <summary>
        /// Fourth digit of the MS word; Finished is required for a Good general status, and the two
        /// in-progress values give NotReady while the major status is Initialization or
        /// BuiltInTest.
        /// </summary>
        private enum BuiltInTestEnum
        {
            Finished = 0,
            InProgressAutomatic = 1,
            InProgressManually = 2,
            Failed = 3,
            NotFinished = 4
        }
        /// <summary>
        /// Fifth digit of the MS word; any value other than NoError makes UpdateMountStatus ask for
        /// the detailed error list.
        /// </summary>
        private enum ErrorEnum
        {
            NoError = 0,
            MinorError = 1,
            CriticalError = 2
        }
        /// <summary>
        /// Decoded copy of the five MS digits, written by UpdateMountStatus on the read thread and
        /// polled by the write thread's state machine.
        /// </summary>
        private struct MountStatus
        {
            public SourceOfControlEnum SourceOfControl { get; set; }
            public MajorStatusEnum MajorStatus { get; set; }
            public MotionStatusEnum MotionStatus { get; set; }
            public BuiltInTestEnum BuiltInTest { get; set; }
            public ErrorEnum Error { get; set; }
        }
        /// <summary>
        /// States of the loop in WriteData; it passes once through WaitingForPort,
        /// WaitingForControl, StartingRemoteControl and RequestingInformation, then cycles
        /// OutOfFlightLine, StartingFlightLine, InFlightLine, EndingFlightLine and back to
        /// OutOfFlightLine.
        /// </summary>
        private enum MountOperationState
        {
            WaitingForPort,
            WaitingForControl,
            StartingRemoteControl,
            RequestingInformation,
            EndingFlightLine,
            OutOfFlightLine,
            StartingFlightLine,
            InFlightLine
        }

        #endregion

        #region Private fields

        private const ushort Protocol601 = 601;
        private const ushort Protocol602 = 602;
        /// <summary>
        /// Protocol versions reported in the VER reply; RequestUnlockedFeatures sends its FAO query
        /// only when the reported version is at least Protocol603.
        /// </summary>
        private const ushort Protocol603 = 603;

        private const ushort OF002 = 2;
        private const ushort OF003 = 4;
        private const ushort OF004 = 8;
        /// <summary>
        /// Bit masks for the FAO unlocked-features word. OF005 (16) must be set in
        /// _optionalFeatures before RequestListOfErrors or ResetErrors send anything; for example,
        /// a word of 0x10 enables them and 0x0F does not.
        /// </summary>
        private const ushort OF005 = 16;
        private const ushort OF006 = 32;
        private const ushort OF007 = 64;
        private const ushort OF008 = 128;
        private const ushort OF009 = 256;
        private const ushort OF010 = 512;
        private const ushort OF011 = 1024;

        protected static CultureInfo _culture = new CultureInfo("en-US");

        /// <summary>
        /// Receives up to 256 bytes per read; the text is appended to an accumulator in ReadData,
        /// so one frame may span several reads.
        /// </summary>
        private byte[] _inBuffer;
        /// <summary>
        /// Holds the bytes of the most recently sent frame, checksum digits included, so
        /// ResendLastMessage can repeat it exactly; filled and read under _writeMutex.
        /// </summary>
        private byte[] _outBuffer;
        /// <summary>
        /// Length of the frame in _outBuffer; stays 0 until the first send, which makes
        /// ResendLastMessage do nothing before then.
        /// </summary>
        private int _outMsgLenght;

        private MountStatus _status;
        /// <summary>
        /// Reference time for the millisecond offsets written to the raw log.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// Protocol version from the last VER reply; it is 0 until then, so no FAO request is sent
        /// earlier.
        /// </summary>
        private ushort _protocolId;
        /// <summary>
        /// Unlocked-features bits from the FAO reply; it is 0 until that reply arrives, which keeps
        /// error-list requests and resets off.
        /// </summary>
        private ushort _optionalFeatures;
        /// <summary>
        /// Current write-thread state; it starts at WaitingForPort, the enum's default value.
        /// </summary>
        private MountOperationState _state;
        private bool _isTimeTriggering;
        /// <summary>
        /// Set when ER is sent and cleared when the ERG reply is processed, so successive status
        /// words that keep an error flag cause only one outstanding ER request.
        /// </summary>
        private bool _listOfErrorsRequested;
        /// <summary>
        /// True when the last error list reported a motor off or a mechanical axis failure; while
        /// true, the general status is forced to Error unless the mount is off.
        /// </summary>
        private bool _errorConcerningMotors;
        /// <summary>
        /// Value of _errorConcerningMotors when the general status was last computed; a mismatch
        /// makes UpdateMountStatus evaluate again even when the status word repeats.
        /// </summary>
        private bool _evaluatedErrorConcerningMotors;

        #endregion

        #region Public constructor and methods

        /// <summary>
        /// Allocates the fixed 256-byte receive and transmit buffers; all communication starts
        /// later, in EnableDevice.
        /// </summary>
        public MountDeviceSomag(MountDataEventGroup dataEventGroup, MountSettingsEventGroup settingsEventGroup, GpsDataEventGroup gpsEventGroup, FlightViewEventGroup flightViewGroup, ApplicationLog mountLog, ApplicationLog mountRawLog)
            : base(dataEventGroup, settingsEventGroup, gpsEventGroup, flightViewGroup, mountLog, mountRawLog)
        {
            _inBuffer = new byte[256];
            _outBuffer = new byte[256];
        }

        /// <summary>
        /// Starts the read and write threads, then records _startTime, so the marker line logged
        /// here carries an offset of about 0 ms.
        /// </summary>
        public override void EnableDevice()
        {
            StartDeviceThreads("SomagReadThread", "SomagWriteThread");

            _startTime = DateTime.Now;
            var tm = new TimeSpan(DateTime.Now.Ticks - _startTime.Ticks);
            _mountRawLog.LogInformation($":{(long)tm.TotalMilliseconds}:Somag Mount");
        }

        /// <summary>
        /// Sends stop-telemetry and then release-control as separate frames, each followed by a 10
        /// ms pause, and only then stops the threads; both sends are skipped if the port is not
        /// open.
        /// </summary>
        public override void DisableDevice()
        {
            StopTelemetry();
            Thread.Sleep(10);

            StopControl();
            Thread.Sleep(10);

            StopDeviceThread();
        }

        public override MountDeviceEnum GetDeviceType()
        {
            return MountDeviceEnum.Somag_iXFlightPro_Controlled;
        }

        #endregion

        #region Thread functions

        /// <summary>
        /// Read-thread body. It repeatedly reads raw bytes under _readMutex and passes them,
        /// together with any incomplete tail from earlier reads, to GetMessage, which processes
        /// every complete frame and returns what is left.
        /// </summary>
        protected override void ReadData()
        {
            try
            {
                _mountLog.LogInformation("{0} started", _mountDeviceReadThread.Name);

                string inStr = "";

                // Refreshes the timestamps of the published status and angle records at thread
                // start, before any frame has been parsed.
                var status = _mountDataEventGroup.Status.Data;
                status.TimeStampTicks = DateTime.Now.Ticks;
                _mountDataEventGroup.Status.Data = status;

                var angles = _mountDataEventGroup.Angles.Data;
                angles.TimeStampTicks = DateTime.Now.Ticks;
                _mountDataEventGroup.Angles.Data = angles;

                while (_isRunning)
                {
                    // The mutex is held only for the port read. It is released in the finally
                    // block, so a throwing read does not leave it owned, and in the else branch
                    // when no port is open.
                    _readMutex.WaitOne();
                    if (_port != null && _port.IsPortOpen())
                    {
                        int readout;
                        try
                        {
                            readout = _port.ReadData(_inBuffer, _inBuffer.Length);
                        }
                        finally
                        {
                            _readMutex.ReleaseMutex();
                        }

                        if (readout > 0)
                        {
                            // Bytes are decoded as ASCII and appended to the leftover text. The
                            // string returned by GetMessage replaces it, so a read ending in a
                            // partial VM1 keeps that fragment for the next read.
                            inStr += Encoding.GetEncoding("ASCII").GetString(_inBuffer, 0, readout);

                            inStr = GetMessage(inStr);
                        }
                    }
                    else
                    {
                        _readMutex.ReleaseMutex();
                        // With no open port, the loop polls once per second.
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (ThreadInterruptedException ex)
            {
                // Interrupting the thread ends the loop; the finally block logs the stop in every
                // case.
                _mountLog.LogInformation("{0} Interrupted {1}", _mountDeviceReadThread.Name, ex.Message);
            }
            finally
            {
                _mountLog.LogInformation("{0} stopped", _mountDeviceReadThread.Name);
            }
        }

        /// <summary>
        /// Write-thread body: a state machine over _state that takes control of the mount, requests
        /// information and telemetry, and starts and stops stabilization as the own ship enters and
        /// leaves flight lines, streaming attitude while on a line.
        /// </summary>
        protected override void WriteData()
        {
            // True when time triggering is started and set to activate the mount. While true,
            // leaving the flight line does not end stabilization, although a Bad flight plan still
            // does.
            bool isTimeTrigerring()
            {
                return (_mountSettingsEventGroup.TimeTriggeringStartStop.Data && _mountSettingsEventGroup.TimeTriggeringActivatesMount.Data) ? true : false;
            }

            // True when the own ship is on a flight line, not in the exit-line delay, and the next
            // image event is closer than the configured stabilization start lead time.
            bool isEnteringFlightLine()
            {
                return (_flightViewEventGroup.OwnShipOnFlightLine.Data && !_flightViewEventGroup.InExitLineDelay.Data && _flightViewEventGroup.TimeToNextImageDataEvent.Data < _mountSettingsEventGroup.TimeToStartStabMode.Data) ? true : false;
            }

            // Absolute stop time in milliseconds on the DateTime tick scale, scheduled near the
            // end of a line; 0 means no stop is scheduled.
            long stopTimeMs = 0;

            try
            {
                _mountLog.LogInformation("{0} started", _mountDeviceWriteThread.Name);

                while (_isRunning)
                {
                    switch (_state)
                    {
                        case MountOperationState.WaitingForPort:
                            // Polls once per second until the port is open.
                            if (_port != null && _port.IsPortOpen())
                            {
                                _state = MountOperationState.WaitingForControl;
                            }
                            else
                            {
                                Thread.Sleep(1000);
                            }
                            break;
                        case MountOperationState.WaitingForControl:
                            // Polls the status with an MST request every 250 ms until the major
                            // status reaches ManualMode or higher; _status itself changes only
                            // when the read thread processes the MS reply.
                            if ((int)_status.MajorStatus >= (int)MajorStatusEnum.ManualMode)
                            {
                                _state = MountOperationState.StartingRemoteControl;
                            }
                            else
                            {
                                RequestStatus();
                                Thread.Sleep(250);
                            }
                            break;
                        case MountOperationState.StartingRemoteControl:
                            // StartControl is sent on every pass, roughly every 100 ms, until a
                            // status reply shows RemoteControl as the source of control.
                            StartControl();

                            if (_status.SourceOfControl == SourceOfControlEnum.RemoteControl)
                            {
                                _state = MountOperationState.RequestingInformation;
                            }
                            else
                            {
                                RequestStatus();
                                Thread.Sleep(100);
                            }
                            break;
                        case MountOperationState.RequestingInformation:
                            // Sent once: the about requests and the telemetry start. Their replies
                            // are handled later by the read thread.
                            GetAboutInfo();

                            RequestTelemetry();

                            _state = MountOperationState.OutOfFlightLine;
                            break;
                        case MountOperationState.OutOfFlightLine:
                            // Starts a line only when the flight plan is not Bad and either time
                            // triggering is active or the own ship is about to enter a line.
                            if (_flightViewEventGroup.FlightPlanStatusDataEvent.Data != FlightPlanState.Bad && 
                               (isTimeTrigerring() || isEnteringFlightLine()))
                            {
                                StartLine();

                                Thread.Sleep(100);

                                _state = MountOperationState.StartingFlightLine;

                                _isTimeTriggering = isTimeTrigerring();
                            }
                            break;
                        case MountOperationState.StartingFlightLine:
                            // Repeats StartLine every 100 ms until the mount reports
                            // StabilizationMode, then clears any stop time left from an earlier
                            // line.
                            if (_status.MajorStatus == MajorStatusEnum.StabilizationMode)
                            {
                                _state = MountOperationState.InFlightLine;
                                stopTimeMs = 0;
                            }
                            else
                            {
                                StartLine();
                                Thread.Sleep(100);
                            }
                            break;
                        case MountOperationState.InFlightLine:
                            // Immediate end: a Bad flight plan always ends the line, and leaving
                            // the line ends it unless time triggering is active.
                            if (_flightViewEventGroup.FlightPlanStatusDataEvent.Data == FlightPlanState.Bad ||
                               (!_flightViewEventGroup.OwnShipOnFlightLine.Data && !isTimeTrigerring()))
                            {
                                StopLine();

                                Thread.Sleep(100);

                                _state = MountOperationState.EndingFlightLine;
                            }
                            else
                            {
                                // Current time as a span since the DateTime epoch, compared in
                                // milliseconds with stopTimeMs.
                                TimeSpan needTime = new TimeSpan(DateTime.Now.Ticks);

                                // Scheduled end: once fewer than 2 remain to the line end, a stop
                                // time is fixed only once, guarded by stopTimeMs == 0, at now plus
                                // TimeToStopStabMode plus the remaining time, taken as seconds.
                                // The cast applies to the sum, so any fraction is dropped; a sum
                                // of 4.5 adds 4000 ms.
                                if (_flightViewEventGroup.FlightPlanStatusDataEvent.Data != FlightPlanState.Bad && 
                                    _flightViewEventGroup.OwnShipOnFlightLine.Data && 
                                         _flightViewEventGroup.TimeToLineEndDataEvent.Data < 2 && 
                                         stopTimeMs == 0)
                                {
                                    stopTimeMs = (long)needTime.TotalMilliseconds + 
                                                 (long)(_mountSettingsEventGroup.TimeToStopStabMode.Data + _flightViewEventGroup.TimeToLineEndDataEvent.Data) * 1000;
                                }

                                // Without time triggering, the line ends once the scheduled stop
                                // time has passed. The break leaves the switch without sending
                                // angles on that pass.
                                if (!isTimeTrigerring() &&
                                    ((stopTimeMs == 0 && (_flightViewEventGroup.FlightPlanStatusDataEvent.Data == FlightPlanState.Bad || !_flightViewEventGroup.OwnShipOnFlightLine.Data))||
                                     (stopTimeMs > 0 && (long)needTime.TotalMilliseconds >= stopTimeMs)))
                                {
                                    StopLine();

                                    Thread.Sleep(100);

                                    _state = MountOperationState.EndingFlightLine;

                                    break;
                                }

                                // While stabilizing, the current roll, pitch, heading, ground
                                // track and planned line heading are sent each pass, with the
                                // configured update rate as the loop delay.
                                SendImuAngles(_gpsDataEventGroup.Attitude.Data.Roll,
                                              _gpsDataEventGroup.Attitude.Data.Pitch,
                                              _gpsDataEventGroup.Attitude.Data.Heading,
                                              _gpsDataEventGroup.Speed.Data.GroundTrack,
                                              _flightViewEventGroup.LineHeadingDataEvent.Data);

                                Thread.Sleep((int)_mountSettingsEventGroup.MountAnglesUpdateRateMs.Data);
                            }
                            break;
                        case MountOperationState.EndingFlightLine:
                            // Repeats StopLine every 100 ms until the mount is back in ManualMode,
                            // then waits for the next line.
                            if (_status.MajorStatus == MajorStatusEnum.ManualMode)
                            {
                                _state = MountOperationState.OutOfFlightLine;
                            }
                            else
                            {
                                StopLine();

                                Thread.Sleep(100);
                            }
                            break;
                    }
                }
            }
            catch (ThreadInterruptedException ex)
            {
                _mountLog.LogInformation("{0} Interrupted {1}", _mountDeviceWriteThread.Name, ex.Message);
            }
            finally
            {
                _mountLog.LogInformation("{0} stopped", _mountDeviceWriteThread.Name);
            }
        }

        #endregion

        #region private tread methods

        /// <summary>
        /// Extracts complete frames from the accumulated text and returns the unconsumed rest. A
        /// frame runs from VM to the next CRLF. It is processed only if its checksum digits match
        /// and characters 6 and 7 are a space and a slash. Valid and invalid frames are both
        /// removed, along with anything before them. Without VM, text from the first V on is kept
        /// so a VM split across two reads is not lost; text with no V is dropped.
        /// </summary>
        protected virtual string GetMessage(string inStr)
        {
            while (true)
            {
                int indStart = inStr.IndexOf("VM");

                int indStop;

                if (indStart < 0)
                {
                    int indStartStep2 = inStr.IndexOf("V");

                    if (indStartStep2 < 0)
                    {
                        return "";
                    }
                    else
                    {
                        return inStr.Substring(indStartStep2);
                    }
                }
                else
                {
                    // Searching from indStart + 1 finds the CRLF that closes this frame; without
                    // one, the frame is incomplete and is kept from VM onward for the next read.
                    indStop = inStr.IndexOf("\r\n", indStart + 1);

                    if (indStop < 0 || inStr.Length - indStop < 2)
                    {
                        return inStr.Substring(indStart);
                    }
                    else
                    {
                        // The frame includes its CRLF because the checksum covers every character
                        // from index 5 to the end; for a 20-character frame the sum spans indices
                        // 5 to 19.
                        string frameStr = inStr.Substring(indStart, indStop - indStart + 2);

                        if (ChecksumVerification(frameStr) && frameStr.Substring(6, 2) == " /")
                        {
                            // Index 5 carries the acknowledge flags, and ProcessAck may resend the
                            // last outgoing frame before this frame's commands are handled.
                            ProcessAck(frameStr[5]);

                            // The payload passed on skips the 8-character header (VM, three
                            // digits, flag, space, slash) and excludes the CRLF.
                            ProcessFrame(inStr.Substring(indStart + 8, indStop - indStart - 8));

                            var tm = new TimeSpan(DateTime.Now.Ticks - _startTime.Ticks);
                            _mountRawLog.LogInformation($":{(long)tm.TotalMilliseconds}:< :{inStr.Substring(indStart, indStop - indStart)}");

                            // Drops the processed frame and any junk before it, then loops to look
                            // for the next frame.
                            inStr = inStr.Substring(indStop + 2);
                        }
                        else
                        {
                            inStr = inStr.Substring(indStop + 2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the three decimal checksum digits at indices 2 to 4 and compares them with
        /// CalculateChecksum; the text 089 yields 0 + 80 + 9 = 89.
        /// </summary>
        protected virtual bool ChecksumVerification(string frameStr)
        {
            byte crc = (byte)((frameStr[2] - '0') * 100);

            crc += (byte)((frameStr[3] - '0') * 10);

            crc += (byte)(frameStr[4] - '0');

            if (CalculateChecksum(frameStr) == crc)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Computes the checksum of a frame whose indices 2 to 4 are placeholders and writes it as
        /// three ASCII digits both into _outBuffer and into the string, so 89 becomes 0, 8, 9. The
        /// placeholders lie outside the summed range, so their content does not affect the result.
        /// The frame bytes must already be in _outBuffer.
        /// </summary>
        protected virtual void WriteChecksum(ref string frameStr)
        {
            byte crc = CalculateChecksum(frameStr);

            _outBuffer[2] = (byte)(crc / 100 + '0');
            crc = (byte)(crc - ((crc / 100) * 100));

            _outBuffer[3] = (byte)(crc / 10 + '0');
            crc = (byte)(crc - ((crc / 10) * 10));

            _outBuffer[4] = (byte)(crc + '0');

            StringBuilder strb = new StringBuilder(frameStr);
            strb[2] = (char)_outBuffer[2];
            strb[3] = (char)_outBuffer[3];
            strb[4] = (char)_outBuffer[4];

            frameStr = strb.ToString();
        }

        /// <summary>
        /// Sums the one's complement of the low byte of each character from index 5 on into 16
        /// bits, folds the high byte into the low byte and keeps the low 8 bits. For @, space,
        /// slash, CR and LF the complements 191, 223, 208, 242 and 245 total 1109 (0x455); 0x55 +
        /// 0x04 = 0x59, so the checksum is 89.
        /// </summary>
        protected virtual byte CalculateChecksum(string frameStr)
        {
            ushort sum = 0;

            for (int i = 5; i < frameStr.Length; i++)
            {
                sum += (byte)~(frameStr[i]);
            }

            ushort rem_lo = (ushort)(sum & 0x00FF);
            ushort rem_hi = (ushort)((sum & 0xFF00) >> 8);
            sum = (ushort)(rem_lo + rem_hi);

            return (byte)(sum & 0xFF);
        }

        /// <summary>
        /// Tests the low three bits of the acknowledge character: 4 logs an unknown command, 2 a
        /// checksum error, and 1 a re-transmission request, which also resends the last frame.
        /// Several bits may be set at once; an @ (0x40) logs nothing, while an A (0x41) triggers a
        /// resend.
        /// </summary>
        protected virtual void ProcessAck(char ack)
        {
            if ((ack & 4) != 0)
            {
                _mountLog.LogWarning("ACK: Unknown or wrong command detected");
            }

            if ((ack & 2) != 0)
            {
                _mountLog.LogWarning("ACK: Checksum error detected");
            }

            if ((ack & 1) != 0)
            {
                _mountLog.LogWarning("ACK: Request for re-transmission");
                ResendLastMessage();
            }
        }

        /// <summary>
        /// Splits the payload on slashes into KEY value pieces and dispatches each piece by key.
        /// Angle and limit values are integers in hundredths, so GR -1234 gives a roll of -12.34.
        /// Limits and the two angle sets are collected into fresh records and published once after
        /// the loop, only for groups that appeared in this frame, so fields absent from the frame
        /// keep their constructor values.
        /// </summary>
        protected virtual void ProcessFrame(string frameStr)
        {
            MountAngleLimits mountAngleLimits = new MountAngleLimits();
            MountAngles mountAngles = new MountAngles();
            MountEventAngles mountEventAngles = new MountEventAngles();

            bool limitUpdated = false;
            bool updatedStatus = false;
            bool updatedEventStatus = false;

            try
            {
                string[] frames = frameStr.Split('/');

                for (int i = 0; i < frames.Length; i++)
                {
                    //Empty frame
                    if (frames[i].Length <= 0) continue;

                    var p = frames[i].Split(' ');
                    if (p[1] == null) continue;

                    // A parse failure in one command is logged, and the loop continues with the
                    // next piece.
                    try
                    {
                        switch (p[0])
                        {
                            case "VER": // Version indication
                                ProcessVersionMessage(p[1]);
                                break;
                            case "FAO": // Unlocked freatures
                                _optionalFeatures = ushort.Parse(p[1]);
                                _mountLog.LogInformation("Mount unlocked features: 0x{0:X}", _optionalFeatures);
                                break;
                            case "SPA": // Mount attitude controller gain
                                _mountLog.LogInformation("Mount attitude controller gain: {0}%", byte.Parse(p[1]));
                                break;
                            case "SPD": // Mount heading controller gain
                                _mountLog.LogInformation("Mount heading controller gain: {0}%", byte.Parse(p[1]));
                                break;
                            case "MRP": // Limit axis positive roll
                                mountAngleLimits.RollMax = (float)(int.Parse(p[1]) / 100d);
                                limitUpdated = true;
                                break;
                            case "MRN": // Limit axis negative roll
                                mountAngleLimits.RollMin = (float)(int.Parse(p[1]) / 100d);
                                limitUpdated = true;
                                break;
                            case "MPP": // Limit axis positive pitch
                                mountAngleLimits.PitchMax = (float)(int.Parse(p[1]) / 100d);
                                limitUpdated = true;
                                break;
                            case "MPN": // Limit axis negative pitch
                                mountAngleLimits.PitchMin = (float)(int.Parse(p[1]) / 100d);
                                limitUpdated = true;
                                break;
                            case "MYP": // Limit axis positive yaw
                                mountAngleLimits.YawMax = (float)(int.Parse(p[1]) / 100d);
                                limitUpdated = true;
                                break;
                            case "MYN": // Limit axis negative yaw
                                mountAngleLimits.YawMin = (float)(int.Parse(p[1]) / 100d);
                                limitUpdated = true;
                                break;
                            case "MS": // Mount status
                                UpdateMountStatus(p[1]);
                                break;
                            case "SVC": // Service request by SOMAG
                                ProcessServiceRequestMessage(p[1]);
                                break;
                            case "ERG": // Message that contains all known errors
                                // An error list is logged and evaluated, the mount's errors are
                                // reset with RER, and the flag is cleared so a later error status
                                // can request a new list.
                                ProcessErrorMessage(p[1]);
                                ResetErrors();
                                _listOfErrorsRequested = false;
                                break;
                            case "GR": // Angle telemetry that is easy to compute by the mount
                                mountAngles.Roll = (float)(int.Parse(p[1]) / 100d);
                                updatedStatus = true;
                                break;
                            case "GP":
                                mountAngles.Pitch = (float)(int.Parse(p[1]) / 100d);
                                updatedStatus = true;
                                break;
                            case "GY":
                                mountAngles.Yaw = (float)(int.Parse(p[1]) / 100d);
                                updatedStatus = true;
                                break;
                            case "GRE": // Angle telemetry that is hard to compute by the mount
                                mountEventAngles.Roll = (float)(int.Parse(p[1]) / 100d);
                                updatedEventStatus = true;
                                break;
                            case "GPE":
                                mountEventAngles.Pitch = (float)(int.Parse(p[1]) / 100d);
                                updatedEventStatus = true;
                                break;
                            case "GYE":
                                mountEventAngles.Yaw = (float)(int.Parse(p[1]) / 100d);
                                updatedEventStatus = true;
                                break;
                            case "NAC":
                                _mountLog.LogWarning("Not activated FW feature: {0} {1}", p[0], p[1]);
                                break;
                            case "TME":
                                break;
                            case "TM":
                                break;
                            default:
                                _mountLog.LogWarning("Received unsupported command: {0} {1}", p[0], p[1]);
                                break;
                        }
                    }
                    catch
                    {
                        _mountLog.LogWarning("Wrong message {0} data {1}", p[0], p[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception abandons the whole frame, so none of the collected limits or
                // angles are published.
                string err = "Failed processing frame: " + frameStr + " - " + ex.Message;
                _mountLog.LogWarning(err);
                Logger.LogWarning("MountDeviceSomag: " + err);
                return;
            }

            if(limitUpdated)
            {
                _mountDataEventGroup.AngleLimits.Data = mountAngleLimits;

                _mountLog.LogInformation("Mount Angle Limits: Roll {0} - {1}, Pitch {2} - {3}, Yaw {4} - {5}",
                                         mountAngleLimits.RollMin,
                                         mountAngleLimits.RollMax,
                                         mountAngleLimits.PitchMin,
                                         mountAngleLimits.PitchMax,
                                         mountAngleLimits.YawMin,
                                         mountAngleLimits.YawMax);
            }

            if(updatedStatus)
            {
                // Each published angle set is stamped with the time of parsing.
                mountAngles.TimeStampTicks = DateTime.Now.Ticks;
                _mountDataEventGroup.Angles.Data = mountAngles;
            }

            if(updatedEventStatus)
            {
                mountEventAngles.TimeStampTicks = DateTime.Now.Ticks;
                _mountDataEventGroup.EventAngles.Data = mountEventAngles;
            }
        }

        /// <summary>
        /// Decodes a five-digit MS word into _status and readable texts, publishes them, derives
        /// the general mount state, requests the error list when an error is flagged and logs
        /// general-state changes. For example, 23000 decodes as RemoteControl, ManualMode,
        /// NoProblem, Finished and NoError, which yields GoodInManMode.
        /// </summary>
        protected void UpdateMountStatus(string status)
        {
            MountState oldStatus = _mountDataEventGroup.GeneralStatus.Data;

            var r = _mountDataEventGroup.Status.Data;

            r.TimeStampTicks = DateTime.Now.Ticks;

            // An unchanged word only refreshes the timestamp. Enum decoding, general-status
            // evaluation and the error-list request are skipped, unless an error list has changed
            // the motor error since the general status was last evaluated.
            if(status.Equals(_mountDataEventGroup.Status.Data.State) && _errorConcerningMotors == _evaluatedErrorConcerningMotors)
            {
                _mountDataEventGroup.Status.Data = r;
                return;
            }

            r.State = status;

            // Each digit is parsed on its own. A digit outside an enum's range still casts and
            // falls to the default branches below, which give an empty text.
            _status.SourceOfControl = (SourceOfControlEnum)byte.Parse(status.Substring(0, 1));
            _status.MajorStatus = (MajorStatusEnum)byte.Parse(status.Substring(1, 1));
            _status.MotionStatus = (MotionStatusEnum)byte.Parse(status.Substring(2, 1));
            _status.BuiltInTest = (BuiltInTestEnum)byte.Parse(status.Substring(3, 1));
            _status.Error = (ErrorEnum)byte.Parse(status.Substring(4, 1));

            switch (_status.SourceOfControl)
            {
                case SourceOfControlEnum.NoSource:
                    r.SourceOfControl = "No Source";
                    break;
                case SourceOfControlEnum.ControlPanel:
                    r.SourceOfControl = "Control Panel";
                    break;
                case SourceOfControlEnum.RemoteControl:
                    r.SourceOfControl = "Remote Control";
                    break;
                default:
                    r.SourceOfControl = "";
                    break;
            }

            switch (_status.MajorStatus)
            {
                case MajorStatusEnum.MountOff:
                    r.MajorStatus = "Mount Off";
                    break;
                case MajorStatusEnum.Initialization:
                    r.MajorStatus = "Initialization";
                    break;
                case MajorStatusEnum.BuiltInTest:
                    r.MajorStatus = "Built-In Test";
                    break;
                case MajorStatusEnum.ManualMode:
                    r.MajorStatus = "Manual Mode";
                    break;
                case MajorStatusEnum.StabilizationMode:
                    r.MajorStatus = "Stabilization Mode";
                    break;
                case MajorStatusEnum.PredefinedPosition:
                    r.MajorStatus = "Predefined Position";
                    break;
                case MajorStatusEnum.HoldCurrentPosition:
                    r.MajorStatus = "Hold Current Position";
                    break;
                case MajorStatusEnum.MovesToPredefinedPosition:
                    r.MajorStatus = "Moves To Predefined Position";
                    break;
                default:
                    r.MajorStatus = "";
                    break;
            }

            switch (_status.MotionStatus)
            {
                case MotionStatusEnum.NoProblem:
                    r.MotionStatus = "No Problem";
                    break;
                case MotionStatusEnum.HorizonLimitReached:
                    r.MotionStatus = "Horizon Limit Reached";
                    break;
                case MotionStatusEnum.DriftLimitReached:
                    r.MotionStatus = "Drift Limit Reached";
                    break;
                case MotionStatusEnum.FastLevelingHorizon:
                    r.MotionStatus = "Fast Leveling Horizon";
                    break;
                case MotionStatusEnum.FastLevelingDrift:
                    r.MotionStatus = "Fast Leveling Drift";
                    break;
                case MotionStatusEnum.HydraulicLevelHight:
                    r.MotionStatus = "Hydraulic Level Hight";
                    break;
                case MotionStatusEnum.HydraulicLevelLow:
                    r.MotionStatus = "Hydraulic Level Low";
                    break;
                case MotionStatusEnum.PredefinedPositionReached:
                    r.MotionStatus = "Predefined Position Reached";
                    break;
                default:
                    r.MotionStatus = "";
                    break;
            }

            switch (_status.BuiltInTest)
            {
                case BuiltInTestEnum.Finished:
                    r.BuiltInTest = "Finished";
                    break;
                case BuiltInTestEnum.InProgressAutomatic:
                    r.BuiltInTest = "In Progress Automatic";
                    break;
                case BuiltInTestEnum.InProgressManually:
                    r.BuiltInTest = "In Progress Manually";
                    break;
                case BuiltInTestEnum.Failed:
                    r.BuiltInTest = "Failed";
                    break;
                case BuiltInTestEnum.NotFinished:
                    r.BuiltInTest = "Not Finished";
                    break;
                default:
                    r.BuiltInTest = "";
                    break;
            }

            switch (_status.Error)
            {
                case ErrorEnum.NoError:
                    r.Error = "No Error";
                    break;
                case ErrorEnum.MinorError:
                    r.Error = "Minor Error";
                    break;
                case ErrorEnum.CriticalError:
                    r.Error = "Critical Error";
                    break;
                default:
                    r.Error = "";
                    break;
            }

            _mountDataEventGroup.Status.Data = r;

            //General status calculation
            _evaluatedErrorConcerningMotors = _errorConcerningMotors;
            // Order decides precedence: MountOff wins over a motor error, which wins over the
            // not-ready cases. && binds tighter than ||, so the in-progress test only qualifies
            // Initialization and BuiltInTest. A word matching no branch, such as 26000, keeps the
            // previous general state and is logged as unknown.
            if (_status.MajorStatus == MajorStatusEnum.MountOff)
            {
                _mountDataEventGroup.GeneralStatus.Data = MountState.NotConnected;
            }
            else if (_errorConcerningMotors)
            {
                _mountDataEventGroup.GeneralStatus.Data = MountState.Error;
            }
            else if (_status.SourceOfControl == SourceOfControlEnum.NoSource || _status.SourceOfControl == SourceOfControlEnum.ControlPanel ||
                     (_status.MajorStatus == MajorStatusEnum.Initialization || _status.MajorStatus == MajorStatusEnum.BuiltInTest) &&
                     (_status.BuiltInTest == BuiltInTestEnum.InProgressAutomatic || _status.BuiltInTest == BuiltInTestEnum.InProgressManually))
            {
                _mountDataEventGroup.GeneralStatus.Data = MountState.NotReady;
            }
            else if (_status.SourceOfControl == SourceOfControlEnum.RemoteControl && _status.MajorStatus == MajorStatusEnum.StabilizationMode)
            {
                if (_status.MotionStatus == MotionStatusEnum.NoProblem && _status.BuiltInTest == BuiltInTestEnum.Finished && _status.Error == ErrorEnum.NoError)
                {
                    _mountDataEventGroup.GeneralStatus.Data = MountState.GoodInStabMode;
                }
                else
                {
                    _mountDataEventGroup.GeneralStatus.Data = MountState.WarningInStabMode;
                }
            }
            else if (_status.SourceOfControl == SourceOfControlEnum.RemoteControl && _status.MajorStatus == MajorStatusEnum.ManualMode)
            {
                if (_status.MotionStatus == MotionStatusEnum.NoProblem && _status.BuiltInTest == BuiltInTestEnum.Finished && _status.Error == ErrorEnum.NoError)
                {
                    _mountDataEventGroup.GeneralStatus.Data = MountState.GoodInManMode;
                }
                else
                {
                    _mountDataEventGroup.GeneralStatus.Data = MountState.WarningInManMode;
                }
            }
            else
            {
                _mountLog.LogError($"Mount State: Unknown ({r.SourceOfControl}, {r.MajorStatus}, {r.MotionStatus}, {r.BuiltInTest}, {r.Error})");
            }

            // Runs for every changed word with an error flag; RequestListOfErrors itself
            // suppresses repeats while a list is outstanding.
            if (_status.Error != ErrorEnum.NoError)
            {
                RequestListOfErrors();
            }

            // Logs only transitions of the general state: error level for NotConnected and Error,
            // warning for NotReady, and information otherwise.
            if (oldStatus != _mountDataEventGroup.GeneralStatus.Data)
            {
                switch (_mountDataEventGroup.GeneralStatus.Data)
                {
                    case MountState.NotConnected:
                        _mountLog.LogError($"Mount State: Not Connected ({r.SourceOfControl}, {r.MajorStatus}, {r.MotionStatus}, {r.BuiltInTest}, {r.Error})");
                        break;
                    case MountState.Error:
                        _mountLog.LogError($"Mount State: Error ({r.SourceOfControl}, {r.MajorStatus}, {r.MotionStatus}, {r.BuiltInTest}, {r.Error})");
                        break;
                    case MountState.NotReady:
                        _mountLog.LogWarning($"Mount State: Not Ready ({r.SourceOfControl}, {r.MajorStatus}, {r.MotionStatus}, {r.BuiltInTest}, {r.Error})");
                        break;
                    case MountState.GoodInManMode:
                        _mountLog.LogInformation($"Mount State: MAN mode ({r.SourceOfControl}, {r.MajorStatus}, {r.MotionStatus}, {r.BuiltInTest}, {r.Error})");
                        break;
                    case MountState.GoodInStabMode:
                        _mountLog.LogInformation($"Mount State: STAB mode ({r.SourceOfControl}, {r.MajorStatus}, {r.MotionStatus}, {r.BuiltInTest}, {r.Error})");
                        break;
                    case MountState.WarningInManMode:
                        _mountLog.LogInformation($"Mount State: MAN mode with Warning ({r.SourceOfControl}, {r.MajorStatus}, {r.MotionStatus}, {r.BuiltInTest}, {r.Error})");
                        break;
                    case MountState.WarningInStabMode:
                        _mountLog.LogInformation($"Mount State: STAB mode with Warning ({r.SourceOfControl}, {r.MajorStatus}, {r.MotionStatus}, {r.BuiltInTest}, {r.Error})");
                        break;
                }
            }
        }

        /// <summary>
        /// Parses a VER value of five dot-separated fields, the second holding serial number and
        /// identifier joined by an underscore. X.12_AB.603.1.4 gives type X, serial 12, identifier
        /// AB, protocol 603 and firmware numbers 1 and 4. It then stores the protocol and asks for
        /// unlocked features, which requires protocol 603 or later.
        /// </summary>
        protected void ProcessVersionMessage(string versionMsg)
        {
            _mountLog.LogInformation("Mount Version: VER {0}", versionMsg);

            var r = _mountDataEventGroup.About.Data;

            var s = versionMsg.Split('.');
            var d = s[1].Split('_');

            r.Type = s[0];
            r.SerialNumber = d[0];
            r.GeneralIdentifier = d[1];
            r.ProtocolVersion = int.Parse(s[2]);
            r.FirmwareGeneralNumber = int.Parse(s[3]);
            r.FirmwareReleaseNumber = int.Parse(s[4]);

            _mountDataEventGroup.About.Data = r;

            _protocolId = (ushort)r.ProtocolVersion;

            RequestUnlockedFeatures();
        }

        /// <summary>
        /// Maps SVC 0 and 1 to service texts; any other value clears the text.
        /// </summary>
        protected void ProcessServiceRequestMessage(string serviceRequestMsg)
        {
            var r = _mountDataEventGroup.About.Data;

            if (serviceRequestMsg.Equals("0"))
            {
                r.ServiceRequest = "No service required";
                _mountLog.LogInformation("No Mount service by SOMAG AG Jena required");
            }
            else if (serviceRequestMsg.Equals("1"))
            {
                r.ServiceRequest = "Call for inspection";
                _mountLog.LogInformation("Mount service: Call for general inspection");
            }
            else
            {
                r.ServiceRequest = "";
            }

            _mountDataEventGroup.About.Data = r;
        }

        /// <summary>
        /// Evaluates up to four dot-separated groups in a fixed order: minor failures, sensors,
        /// motors and built-in test. A group equal to 000 logs no heading. Flags are tested on the
        /// ASCII codes of the digits; since 0 to 9 are codes 0x30 to 0x39, masks 1, 2, 4 and 8 test
        /// the bits of the digit value. Each group's checks form an else-if chain, so at most one
        /// detail line is logged per group.
        /// </summary>
        protected void ProcessErrorMessage(string errorMsg)
        {
            var errors = errorMsg.Split('.');

            int i = 4;
            if (errors.Length < i)
            {
                i = errors.Length;
            }

            // Recomputed from scratch for each list. Only motor-off and mechanical-axis failures
            // in the third group set it; temperature and current faults do not.
            _errorConcerningMotors = false;

            for (int y = 0; y < i; y++)
            {
                bool withError = true;

                if (errors[y].Equals("000"))
                {
                    withError = false;
                }

                if (y == 0)
                {
                    if (withError)
                    {
                        _mountLog.LogError("Failures with minor priority:");
                    }

                    // For a first group of 012, the first digit has bit 1 clear and the second
                    // digit fails mask 2 but passes mask 1, so the Control Panel communication
                    // line is logged and the remaining checks are skipped.
                    if ((errors[0][0] & 1) != 0)
                    {
                        _mountLog.LogError("Low voltage detected at power input");
                    }
                    else if ((errors[0][1] & 2) != 0)
                    {
                        _mountLog.LogError("Communication problems to FMS");
                    }
                    else if ((errors[0][1] & 1) != 0)
                    {
                        _mountLog.LogError("Communication problems between Control Panel and Mount");
                    }
                    else if ((errors[0][2] & 2) != 0)
                    {
                        _mountLog.LogError("Position deviation too large during stabilization mode");
                    }
                    else if ((errors[0][2] & 1) != 0)
                    {
                        _mountLog.LogError("Stabilization not achieved, problem with axis velocity");
                    }
                }
                else if (y == 1)
                {
                    if (withError)
                    {
                        _mountLog.LogError("Failures detected at Sensors:");
                    }

                    if ((errors[1][0] & 2) != 0)
                    {
                        _mountLog.LogError("Gyro failure detected at sensor output");
                    }
                    else if ((errors[1][0] & 1) != 0)
                    {
                        _mountLog.LogError("Gyro temperature failure");
                    }
                    else if ((errors[1][1] & 2) != 0)
                    {
                        _mountLog.LogError("Inclinometer failure detected at sensor output");
                    }
                    else if ((errors[1][1] & 1) != 0)
                    {
                        _mountLog.LogError("Inclinometer temperature failure");
                    }
                    else if ((errors[1][2] & 8) != 0)
                    {
                        _mountLog.LogError("Level at hydraulic system too high, discharge manually");
                    }
                    else if ((errors[1][2] & 4) != 0)
                    {
                        _mountLog.LogError("Level at hydraulic system too low, automatic refill");
                    }
                    else if ((errors[1][2] & 2) != 0)
                    {
                        _mountLog.LogError("Position sensor failure detected at sensor output");
                    }
                }
                else if (y == 2)
                {
                    if (withError)
                    {
                        _mountLog.LogError("Errors concerning Motors:");
                    }

                    if ((errors[2][0] & 2) != 0)
                    {
                        _mountLog.LogError("Horizon motor is OFF");
                        _errorConcerningMotors = true;
                    }
                    else if ((errors[2][0] & 1) != 0)
                    {
                        _mountLog.LogError("Drift motor is OFF");
                        _errorConcerningMotors = true;
                    }
                    else if ((errors[2][1] & 4) != 0)
                    {
                        _mountLog.LogError("Horizon motor temperature failure");
                    }
                    else if ((errors[2][1] & 2) != 0)
                    {
                        _mountLog.LogError("Horizon motor draws too large current");
                    }
                    else if ((errors[2][1] & 1) != 0)
                    {
                        _mountLog.LogError("Mechanical failure at horizon axis");
                        _errorConcerningMotors = true;
                    }
                    else if ((errors[2][2] & 4) != 0)
                    {
                        _mountLog.LogError("Drift motor temperature failure");
                    }
                    else if ((errors[2][2] & 2) != 0)
                    {
                        _mountLog.LogError("Drift motor draws too large current");
                    }
                    else if ((errors[2][2] & 1) != 0)
                    {
                        _mountLog.LogError("Mechanical failure at drift axis");
                        _errorConcerningMotors = true;
                    }
                }
                else
                {
                    if (withError)
                    {
                        _mountLog.LogError("Failures detected during Built-In-Test:");
                    }

                    if ((errors[3][1] & 2) != 0)
                    {
                        _mountLog.LogError("Horizon motor current fault");
                    }
                    else if ((errors[3][1] & 1) != 0)
                    {
                        _mountLog.LogError("Drift motor current fault");
                    }
                    else if ((errors[3][2] & 2) != 0)
                    {
                        _mountLog.LogError("End positions of horizon axis not reached");
                    }
                    else if ((errors[3][2] & 1) != 0)
                    {
                        _mountLog.LogError("End positions of drift axis not reached");
                    }
                }
            }
        }

        #endregion

        #region private device operations

        //Messages to controller
        protected void RequestStatus()
        {
            // Each outgoing frame is built the same way: VM, three spaces reserved for the
            // checksum, @, a space and a slash, the slash-terminated commands and CRLF, with
            // SendMessage filling in the checksum. This one sends MST 0, and the state machine
            // sees the reply through _status.
            if (_port != null && _port.IsPortOpen())
            {
                string outStr = "VM" + "   ";
                outStr += "@" + " " + "/";
                outStr += "MST" + " " + "0" + "/";
                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        public override void StartControl()
        {
            // The write thread repeats this frame until a status reply shows RemoteControl; it
            // carries the control request, MA 0 and three zeroed angles.
            if (_port != null && _port.IsPortOpen())
            {
                string outStr = "VM" + "   ";
                outStr += "@" + " " + "/";

                //Start mode control of Mount by Remote Control - Get the source of control
                outStr += "RC" + " " + "1" + "/";

                //Stop mode control of Mount by Remote Control
                outStr += "MA" + " " + "0" + "/";

                //Put the angles to zero
                outStr += "ARN" + " " + "0" + "/" +
                          "APN" + " " + "0" + "/" +
                          "AYN" + " " + "0" + "/";

                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        public override void StopControl()
        {
            // DisableDevice sends this after stopping telemetry; MA 0 comes before RC 0 within the
            // frame.
            if (_port != null && _port.IsPortOpen())
            {
                string outStr = "VM" + "   ";
                outStr += "@" + " " + "/";

                //Stop mode control of Mount by Remote Control
                outStr += "MA" + " " + "0" + "/";

                //Stop mode control of Mount by Remote Control - Source of control is Control Panel
                outStr += "RC" + " " + "0" + "/";

                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        public override void GetAboutInfo()
        {
            // Requests version, GML, controller gains and service state in one frame; the VER
            // reply in turn triggers the FAO request.
            if (_port != null && _port.IsPortOpen())
            {
                string outStr = "VM" + "   ";

                //Request about information
                outStr += "@" + " " + "/";
                outStr += "VER" + "/";
                outStr += "GML" + "/";
                outStr += "SPA" + "/";
                outStr += "SPD" + "/";
                outStr += "SVC" + "/";

                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        public void RequestUnlockedFeatures()
        {
            // Skipped until a VER reply has reported protocol 603 or later.
            if (_protocolId < Protocol603)
            {
                return;
            }

            if (_port != null && _port.IsPortOpen())
            {
                string outStr = "VM" + "   ";

                //Request unlocked features
                outStr += "@" + " " + "/";
                outStr += "FAO" + "/";

                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        public override void RequestTelemetry()
        {
            if (_port != null && _port.IsPortOpen())
            {
                // The interval is sent in 10 ms units and truncated, so both 50 ms and 55 ms
                // become 5.
                byte gaInterval = (byte)(_mountSettingsEventGroup.MountAnglesReceiveRateMs.Data / 10);

                string outStr = "VM" + "   ";             
                outStr += "@" + " " + "/";

                //Start telemetry with interval set to 200 ms for MST telemetry
                outStr += "MST" + " " + "20" + "/";

                //Start getting angles with rate gaInterval * 10 ms;
                outStr += "GA" + " " + gaInterval + "/";

                //Start getting extended angles with rate 100 ms;
                outStr += "GAE" + " " + "1" + "/";

                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        public override void StopTelemetry()
        {
            if (_port != null && _port.IsPortOpen())
            {
                string outStr = "VM" + "   ";
                outStr += "@" + " " + "/";

                //Stop telemetry
                outStr += "MST" + " " + "0" + "/";

                //Stop getting angles;
                outStr += "GA" + " " + "0" + "/";

                //Stop getting extended angles;
                outStr += "GAE" + " " + "0" + "/";

                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        public override void StartLine()
        {
            // Chooses the ST argument from the correction settings, only in Stabilized mode:
            // roll/pitch and heading together give 0, roll/pitch alone 1, heading alone 2. Any
            // other combination sends MA 0 instead of ST. The write thread resends this until the
            // mount reports StabilizationMode.
            if (_port != null && _port.IsPortOpen())
            {
                string outStr = "VM" + "   ";
                outStr += "@" + " " + "/";

                outStr += "SCA" + " " + "1" + "/" +
                          "SCD" + " " + "1" + "/";

                if (_mountSettingsEventGroup.MountRollPitchCorrectionEnabled.Data && 
                    _mountSettingsEventGroup.MountHeadingCorrectionEnabled.Data &&
                    _mountSettingsEventGroup.MountCorrectionMode.Data == MountMode.Stabilized)
                {
                    outStr += "ST" + " " + "0" + "/";
                }
                else if (_mountSettingsEventGroup.MountRollPitchCorrectionEnabled.Data &&
                         _mountSettingsEventGroup.MountCorrectionMode.Data == MountMode.Stabilized)
                {
                    outStr += "ST" + " " + "1" + "/";
                }
                else if (_mountSettingsEventGroup.MountHeadingCorrectionEnabled.Data &&
                         _mountSettingsEventGroup.MountCorrectionMode.Data == MountMode.Stabilized)
                {
                    outStr += "ST" + " " + "2" + "/";
                }
                else
                {
                    outStr += "MA" + " " + "0" + "/";
                }

                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        public override void StopLine()
        {
            // Clears MA, SCA and SCD and zeroes the three angles in one frame; the write thread
            // repeats it until ManualMode is reported.
            if (_port != null && _port.IsPortOpen())
            {
                string outStr = "VM" + "   ";
                outStr += "@" + " " + "/";

                outStr += "MA" + " " + "0" + "/" +
                          "SCA" + " " + "0" + "/" +
                          "SCD" + " " + "0" + "/" +
                          "ARN" + " " + "0" + "/" +
                          "APN" + " " + "0" + "/" +
                          "AYN" + " " + "0" + "/";

                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        protected void StartBuiltInTest()
        {
            // Sends BIT to start the built-in test.
            if (_port != null && _port.IsPortOpen())
            {
                string outStr = "VM" + "   ";

                //Start Built in Test
                outStr += "@" + " " + "/";
                outStr += "BIT" + "/";

                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        public override void SendImuAngles(double imuRoll, double imuPitch, double imuHeading, double groundTrack, double lineHeading)
        {
            // Sends roll and pitch in hundredths, truncated toward zero. The yaw adds a heading
            // error to the mount's current yaw: the planned line heading or the ground track,
            // depending on the heading-direction setting, minus the IMU heading.
            if (_port != null && _port.IsPortOpen())
            {
                int AR = (int)(imuRoll * 100);
                int AP = (int)(imuPitch * 100);

                double yaw = _mountDataEventGroup.Angles.Data.Yaw;
                double AY;

                if(_mountSettingsEventGroup.MountHeadingDirectionMode.Data == MountHeadingDirection.Planned_Heading)
                {
                    AY = yaw + (lineHeading - imuHeading);
                }
                else
                {
                    AY = yaw + (groundTrack - imuHeading);
                }

                int AYN = (int)(AY * 100);
                
                // Wraps the yaw in hundredths into -18000 to 18000. C# % keeps the dividend's
                // sign, and values beyond ±18000 are then shifted by a full turn. Yaw 10, line
                // heading 350 and IMU heading 5 give 355°, which becomes 35500 and then -500, that
                // is -5.00°.
                AYN = AYN % 36000;
                if(AYN > 18000)
                {
                    AYN -= 36000;
                }
                else if(AYN < -18000)
                {
                    AYN = 36000 + AYN;
                }

                string outStr = "VM" + "   ";
                
                outStr += "@" + " " + "/";

                //Send mount angles to controller
                outStr += "AR" + " " + AR + "/" +
                          "AP" + " " + AP + "/" +
                          "AYN" + " " + AYN + "/";

                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        public void RequestListOfErrors()
        {
            // Sends ER only when the mount has unlocked OF005 and no list is outstanding; the flag
            // is set only when the frame is actually sent, so with a closed port it stays clear.
            if ((_optionalFeatures & OF005) == 0)
            {
                return;
            }

            if (_listOfErrorsRequested)
            {
                return;
            }

            if (_port != null && _port.IsPortOpen())
            {
                string outStr = "VM" + "   ";
                outStr += "@" + " " + "/";
                outStr += "ER" + "/";

                outStr += "\r\n";

                SendMessage(outStr);

                _listOfErrorsRequested = true;
            }
        }

        public void ResetErrors()
        {
            // Sends RER after each processed error list, provided OF005 is unlocked.
            if ((_optionalFeatures & OF005) == 0)
            {
                return;
            }

            if (_port != null && _port.IsPortOpen())
            {
                string outStr = "VM" + "   ";
                outStr += "@" + " " + "/";
                outStr += "RER" + "/";

                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        public override void SendGenericCommand(string cmd)
        {
            // The caller's text is appended verbatim after the header, with no separator added.
            if (_port != null && _port.IsPortOpen())
            {
                string outStr = "VM" + "   ";
                outStr += "@" + " " + "/";
                outStr += cmd;

                outStr += "\r\n";

                SendMessage(outStr);
            }
        }

        protected void SendMessage(string outStr)
        {
            // The read thread resends and sends requests too, so the shared buffer is filled
            // under the write mutex as well.
            _writeMutex.WaitOne();

            // Copies the frame into _outBuffer one byte per character; WriteChecksum then patches
            // the digits into both the buffer and the string, so the buffer holds the exact bytes
            // written and later reused by ResendLastMessage.
            _outMsgLenght = outStr.Length;

            // clear memory is used to clear the data associated with the buffer
            Array.Clear(_outBuffer, 0, _outBuffer.Length);

            for (int i = 0; i < _outMsgLenght; i++)
            {
                _outBuffer[i] = (byte)outStr[i];
            }

            WriteChecksum(ref outStr);

            if (_port != null && _port.IsPortOpen())
            {
                _port.WriteData(_outBuffer, _outMsgLenght);
            }

            _writeMutex.ReleaseMutex();

            var tm = new TimeSpan(DateTime.Now.Ticks - _startTime.Ticks);
            // Logged after the mutex is released, with the checksum digits already filled in.
            _mountRawLog.LogInformation($":{(long)tm.TotalMilliseconds}: >:{outStr}");
        }

        protected void ResendLastMessage()
        {
            // Writes the stored buffer again under the write mutex; it runs on the read thread
            // from ProcessAck. The string rebuilt from the buffer is used only for the raw log,
            // where >> marks a resend.
            if (_outMsgLenght > 0)
            {
                _writeMutex.WaitOne();

                string outStr = "";

                for (int i = 0; i < _outMsgLenght; i++)
                {
                    outStr += ((char)_outBuffer[i]).ToString();
                }

                if (_port != null && _port.IsPortOpen())
                {
                    _port.WriteData(_outBuffer, _outMsgLenght);
                }

                _writeMutex.ReleaseMutex();

                var tm = new TimeSpan(DateTime.Now.Ticks - _startTime.Ticks);
                _mountRawLog.LogInformation($":{(long)tm.TotalMilliseconds}:>>:{outStr}");
            }
        }

        #endregion
    }
}
