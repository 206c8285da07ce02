/*
 * Records per-flight-line statistics to the mission execution log on its own event thread. It
 * subscribes to the capture-sequence flag. When that flag turns true, it logs the line start,
 * target heading and altitude, and starts a 300 ms timer that samples attitude, ground track,
 * altitude and distance from the planned line while on the line. When the flag turns false, the
 * timer stops and the average, maximum and sample standard deviation of the distances are logged.
 * Start, line and end entries carry a timestamp from the freshest GPS source, and termination logs
 * the mission end and releases the subscription and timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using P1Infrastructure.DataEvents;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Common.PositionedModels.FlightLineModel;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using P1Infrastructure.Logging;

namespace iXFlight.FlightManagement.Logics;

/// <summary>
/// Events are handled on the EventHandlerThread, while System.Threading.Timer callbacks run on
/// thread-pool threads, which is why the distance list is locked.
/// </summary>
internal sealed class MissionStatisticsLogic : EventHandlerThread
{
    private string _planName;
    private FlightLine? _currentLine = null;
    /// <summary>
    /// Client id for the capture-sequence subscription and the only id HandleDataEvent acts on.
    /// </summary>
    private const int kOnFlightLine = 1;
    private FlightControlEventGroup _flightControlGroup;
    private GpsDataEventGroup _gpsDataEventGroup;
    private FlightViewEventGroup _flightViewGroup;
    private Timer? _onLineTimer;
    private ApplicationLog _missionExecutionLog;
    /// <summary>
    /// Distances from the planned line, one per tick while on line; replaced at each line start and
    /// summarised when the line ends.
    /// </summary>
    private List<double> _distanceToLineList;

    public MissionStatisticsLogic(
        string flightPlanName,
        FlightControlEventGroup flightControlGroup,
        GpsDataEventGroup gpsDataEventGroup,
        FlightViewEventGroup flightViewEventGroup,
        ApplicationLog missionExecutionLog
    ) : base("MissionStatisticsLogic", ThreadPriority.Normal, true)
    {
        _planName = flightPlanName;
        _flightControlGroup = flightControlGroup;
        _gpsDataEventGroup = gpsDataEventGroup;
        _flightViewGroup = flightViewEventGroup;
        _missionExecutionLog = missionExecutionLog;
        _distanceToLineList = new List<double>();

        SubscribeToDataEvents();

        LogLineWithTime("Start Mission", _planName);
    }

    private void OnFlightLineEvent(bool isOnLine)
    {
        // The selected line id is read when the event is handled, so the End Line entry names
        // whichever line is selected when the sequence stops.
        var flightLineId = _flightControlGroup.FlightLineSelected.Data;
        if (isOnLine)
        {
            _currentLine = _flightControlGroup.CurrentFlightLine.Data;

            LogLineWithTime("Start Line", flightLineId.ToString());
            double targetHeading = _currentLine.GetGroundTrack();
            // Example: a ground track of 45 on a reversed line logs 225. No wrap into 0 to 360 is
            // applied, so 200 reversed logs 380.
            _missionExecutionLog.LogInformation(";Target Heading;{0}", _currentLine.Reversed ? targetHeading + 180.0 : targetHeading);
            _missionExecutionLog.LogInformation(";Target Altitude;{0}", _flightViewGroup.TargetAltitudeDataEvent.Data);

            // A fresh list per line, so each line's statistics cover only its own samples.
            _distanceToLineList = new List<double>();

            // Fires immediately and then every 300 ms. It relies on the line-end event having
            // disposed the previous timer.
            _onLineTimer = new Timer(OnFlightLineTick, null, 0, 300);
        }
        else
        {
            LogLineWithTime("End Line", flightLineId.ToString());

            if (_onLineTimer != null)
            {
                _onLineTimer.Dispose();
                _onLineTimer = null;
            }

            // Runs even if the timer never sampled; with an empty list nothing is logged.
            CalcLineStatistics(flightLineId);
        }
    }

    private void OnFlightLineTick(Object? state)
    {
        // Ticks while the on-line flag is false log and record nothing.
        if (_flightControlGroup.OwnShipOnFlightLine.Data)
        {
            var attitude = _gpsDataEventGroup.Attitude.Data;
            var position = _gpsDataEventGroup.Position.Data;
            var speed = _gpsDataEventGroup.Speed.Data;
            _missionExecutionLog.LogInformation(";Pitch;{0}", attitude.Pitch);
            _missionExecutionLog.LogInformation(";Roll;{0}", attitude.Roll);
            _missionExecutionLog.LogInformation(";Yaw;{0}", attitude.Heading);
            _missionExecutionLog.LogInformation(";GroundTrack;{0}", speed.GroundTrack);
            _missionExecutionLog.LogInformation(";Altitude;{0}", position.Altitude);

            var currentPosition = new Position { Latitude = position.Latitude, Longitude = position.Longitude };
            // The delegate maps a capture index to its planned position; an index that throws
            // yields Position.Unknown instead of ending the tick.
            var distanceToLine = MathExtended.FindDistanceBetweenLineAndPosition(
                _currentLine!.Captures.Count,
                _currentLine.ExtensionToStart,
                _currentLine.ExtensionFromEnd,
                currentPosition,
                index =>
                {
                    try
                    {
                        return _currentLine.Captures[index].PlannedPosition;
                    }
                    catch (Exception)
                    {
                        return Position.Unknown;
                    }
                },
                out Position _);

            // Ticks add on timer threads while CalcLineStatistics and OnTerminate read or clear
            // the same list elsewhere.
            lock (_distanceToLineList)
            {
                _distanceToLineList.Add(distanceToLine);
            }
        }
    }

    private void CalcLineStatistics(FlightLineId lineId)
    {
        lock (_distanceToLineList)
        {
            if (_distanceToLineList.Count > 0)
            {
                var distanceAvg = _distanceToLineList.Average();
                // Divides by n - 1, the sample standard deviation. Example: distances 1, 2 and 3
                // give average 2 and deviation sqrt(2 / 2) = 1. With a single sample, 0.0 / 0
                // gives NaN, and that is what gets logged.
                var standardDeviation = Math.Sqrt(_distanceToLineList.Sum(val => (val - distanceAvg) * (val - distanceAvg)) /
                                                  (_distanceToLineList.Count - 1));

                _missionExecutionLog.LogInformation(";Dist. AVG;{0};{1}", distanceAvg, lineId);
                _missionExecutionLog.LogInformation(";Dist. MAX;{0};{1}", _distanceToLineList.Max(), lineId);
                _missionExecutionLog.LogInformation(";Dist. STDEV;{0};{1}", standardDeviation, lineId);
            }
        }
    }

    private void LogLineWithTime(string lineType, string lineData)
    {
        var captureInfo = _gpsDataEventGroup.Capture.Data;
        var ticksNow = DateTime.Now.Ticks;

        // Uses the capture's own time only when the capture is valid and stamped within 150 ms of
        // now, in either direction, since the difference is absolute.
        if (captureInfo.IsValid && MillisecBetweenTicks(captureInfo.weeksSeconds.TimeStampTicks, ticksNow) < 150)
        {
            // Last capture was before less the 150 Milliseconds - we can use the capture data.
            var logTime = (captureInfo.weeksSeconds.TimeTag == 'U')
                ? EngineUtils.DateTimeExtensions.FromUtcWeeksAndSeconds((uint)captureInfo.weeksSeconds.Weeks,
                    captureInfo.weeksSeconds.WeekSeconds)
                : EngineUtils.DateTimeExtensions.FromGpsWeeksAndSeconds((uint)captureInfo.weeksSeconds.Weeks,
                    captureInfo.weeksSeconds.WeekSeconds);

            _missionExecutionLog.LogInformation(
                ";" + lineType + ";" + lineData + ";{0}:{1};{2}",
                captureInfo.weeksSeconds.Weeks, captureInfo.weeksSeconds.WeekSeconds, logTime.ToString("HH:mm:ss"));
        }
        else
        {
            // Using the GPS Time data.
            // GPS Time(1hz) may be old (ex. when starting a new line when waiting 3 seconds for repose)
            // In that case, we can use the more accurate weeks & weekSeconds events(which are 5hz)
            // and extrapolate the current time accurately
            var time = _gpsDataEventGroup.Time.Data;
            var weeksSeconds = _gpsDataEventGroup.WeeksSeconds.Data;
            // Example: if the 1 Hz time was stamped 400 ms ago, its hours, minutes and seconds are
            // replaced by those from the week and second value. The logged weeks and seconds come
            // from that value either way.
            if (MillisecBetweenTicks(time.TimeStampTicks, ticksNow) > 150)
            {
                // convert weeks and weekSeconds to datetime
                var weeksSecondsLogTime = (weeksSeconds.TimeTag == 'U')
                    ? EngineUtils.DateTimeExtensions.FromUtcWeeksAndSeconds((uint)weeksSeconds.Weeks,
                        weeksSeconds.WeekSeconds)
                    : EngineUtils.DateTimeExtensions.FromGpsWeeksAndSeconds((uint)weeksSeconds.Weeks,
                        weeksSeconds.WeekSeconds);

                time.Hours = (byte)weeksSecondsLogTime.Hour;
                time.Minutes = (byte)weeksSecondsLogTime.Minute;
                time.Seconds = weeksSecondsLogTime.Second;
            }

            _missionExecutionLog.LogInformation(
                ";" + lineType + ";" + lineData + ";{0}:{1};{2}:{3}:{4}",
                weeksSeconds.Weeks, weeksSeconds.WeekSeconds, time.Hours, time.Minutes, time.Seconds);
        }
    }

    /// <summary>
    /// Absolute difference truncated to whole milliseconds. Example: 1,505,000 ticks apart gives
    /// 150, which the &lt; 150 check above rejects.
    /// </summary>
    private long MillisecBetweenTicks(long ticks1, long ticks2)
    {
        return (Math.Abs(ticks1 - ticks2) / TimeSpan.TicksPerMillisecond);
    }

    private void SubscribeToDataEvents()
    {
        _flightViewGroup.IsInCaptureSequence.Subscribe(DataEventDispatcher, kOnFlightLine);
    }

    private void UnsubscribeToDataEvents()
    {
        _flightViewGroup.IsInCaptureSequence.Unsubscribe(DataEventDispatcher, kOnFlightLine);
    }

    /// <summary>
    /// The payload is ignored. Each event is treated as a line start when the flag currently reads
    /// true and as a line end when it reads false.
    /// </summary>
    public override void HandleDataEvent(int clientId, DataEventBase dataEvent)
    {
        switch (clientId)
        {
            case kOnFlightLine:
                OnFlightLineEvent(_flightViewGroup.IsInCaptureSequence.Data);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Logs End Mission before unsubscribing, then stops any running timer without logging that
    /// line's statistics, and clears the samples.
    /// </summary>
    protected override void OnTerminate()
    {
        LogLineWithTime("End Mission", _planName);

        UnsubscribeToDataEvents();

        if (_onLineTimer != null)
        {
            _onLineTimer.Dispose();
            _onLineTimer = null;
        }

        lock (_distanceToLineList)
        {
            _distanceToLineList.Clear();
        }
    }
}
