/*
 * Shows live GPS receiver data as labelled text rows on a device status page, and sets the page's
 * checklist status from the receiver's general state. The constructor builds the rows in screen
 * order and fills lookup tables that turn state enums and integer codes into text and colours. It
 * then subscribes twelve data events under integer client ids and passes the current GPS values
 * through HandleDataEvent once. After that, each published event reaches DataEventHandler. The
 * handler picks a branch by client id, reads the latest data from the event groups and rewrites
 * only the rows that event affects. Altitude and speed rows also depend on the flight view group's
 * display unit events, and OnTerminate removes every subscription made in SubscribeDataEvents.
 */
using iXFlight.EventGroups;
using iXFlight.UiDevice.DeviceStatusItems;
using iXFlight.UiPreFlight;
using iXFlight.UiPreFlight.ChecklistItems;
using iXFlight.Utils;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace iXFlight.UiDevice
{
    /// <summary>
    /// Provides information on whether the device is ready for preflight,
    /// flight, or post flight operations.
    /// </summary>
    internal class GpsDeviceStatusViewModel : DeviceStatusViewModel
    {
        // Data event client ids
        private const int kStatusId = 0;
        /// <summary>
        /// The handler tells events apart only by this number, so each id must be distinct across
        /// both event groups. Adding an event needs a new id, matching subscribe and unsubscribe
        /// lines, and a handler branch. Ids 1 to 3 (general status, message, description) all lead
        /// to one branch.
        /// </summary>
        private const int kGeneralStatusId = 1;
        private const int kStatusMessageId = 2;
        private const int kStatusDescriptionId = 3;
        private const int kPosition = 4;
        private const int kAttitude = 5;
        private const int kGeoid = 6;
        private const int kSpeed = 7;
        /// <summary>
        /// Ids 8 and 9 come from the flight view group's display unit events, not the GPS group.
        /// They have no branch of their own and share the position/geoid branch and the speed
        /// branch.
        /// </summary>
        private const int kAltitudeUnit = 8;
        private const int kSpeedUnit = 9;
        private const int kGpsLoggingStatus = 10;
        private const int kGpsMountDataStatus = 11;

        // Status items
        private DeviceStatusItemText _stateItem;
        /// <summary>
        /// Unlabelled row directly under the state row. It shows the status description in the same
        /// colour as the state.
        /// </summary>
        private DeviceStatusItemText _descriptionItem;
        private DeviceStatusItemText _fixTypeItem;
        private DeviceStatusItemText _gnssStatusItem;
        private DeviceStatusItemText _imuAlignmentItem;
        private DeviceStatusItemText _numSatellitesItem;
        private DeviceStatusItemText _dilutionOfPrecisionItem;
        private DeviceStatusItemText _verticalDilutionOfPrecisionItem;
        private DeviceStatusItemText _horizontalDilutionOfPrecisionItem;
        private DeviceStatusItemText _timeDilutionOfPrecisionItem;
        /// <summary>
        /// One instance serves as every blank separator row and is added to StatusItems five times,
        /// so a change to its text or colour shows on all separators at once.
        /// </summary>
        private DeviceStatusItemText _emptyLine;
        private DeviceStatusItemText _latitude;
        private DeviceStatusItemText _longitude;
        private DeviceStatusItemText _altitude;
        private DeviceStatusItemText _roll;
        private DeviceStatusItemText _pitch;
        private DeviceStatusItemText _yaw;
        private DeviceStatusItemText _groundSpeed;
        private DeviceStatusItemText _groundTrack;
        private DeviceStatusItemText _heightOfGeoid;
        private DeviceStatusItemText _gpsLoggingStatus;
        private DeviceStatusItemText _gpsMountDataStatus;

        /// <summary>
        /// Source of all GPS values. The handler reads the latest Data from these events, not from
        /// its dataEvent argument.
        /// </summary>
        private GpsDataEventGroup _eventGroup;
        /// <summary>
        /// Used only for the altitude and speed display unit events, which decide the unit each
        /// distance or speed row is converted to.
        /// </summary>
        private FlightViewEventGroup _flightViewEventGroup;

        /// <summary>
        /// Each state maps to row text and a colour. For logging and mount data, a value missing
        /// from its map shows Unknown in NormalColor. For the general state, a missing value shows
        /// Unknown and the rows keep their previous colour.
        /// </summary>
        private Dictionary<GpsState, TextWithColor> _gpsStateStrings;
        private Dictionary<GpsLoggingState, TextWithColor> _gpsLoggingStateStrings;
        private Dictionary<GpsMountDataState, TextWithColor> _gpsMountDataStateStrings;
        /// <summary>
        /// Map raw integer codes from GpsStatus to text. A code with no entry shows a question mark
        /// followed by its value in parentheses. Fix code 0 itself maps to a bare question mark.
        /// </summary>
        private Dictionary<int, string> _fixStrings;
        private Dictionary<int, string> _gnssStrings;
        private Dictionary<int, string> _imuStrings;

        public GpsDeviceStatusViewModel(
            GpsDataEventGroup eventGroup, FlightViewEventGroup flightViewEventGroup, DataEvent<string> skinDataEvent)
            : base("GPS")
        {
            _eventGroup = eventGroup;
            _flightViewEventGroup = flightViewEventGroup;

            // Rows are added in the order they appear on screen, grouped by blank separators. Each
            // row reads "?" until its data arrives.
            _stateItem = new DeviceStatusItemText("State", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_stateItem);
            _descriptionItem = new DeviceStatusItemText("", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_descriptionItem);

            _emptyLine = new DeviceStatusItemText("", "", NormalColor, skinDataEvent);
            StatusItems.Add(_emptyLine);

            _numSatellitesItem = new DeviceStatusItemText("GPS Satellites", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_numSatellitesItem);
            _fixTypeItem = new DeviceStatusItemText("Fix Type", "?", NormalColor, skinDataEvent);
            _gnssStatusItem = new DeviceStatusItemText("GNSS Status", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_gnssStatusItem);
            _imuAlignmentItem = new DeviceStatusItemText("IMU Alignment", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_imuAlignmentItem);
            _dilutionOfPrecisionItem =
                new DeviceStatusItemText("Dilution Of Precision", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_dilutionOfPrecisionItem);
            _verticalDilutionOfPrecisionItem =
                new DeviceStatusItemText("Vert. Dilution Of Precision", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_verticalDilutionOfPrecisionItem);
            _horizontalDilutionOfPrecisionItem =
                new DeviceStatusItemText("Horiz. Dilution Of Precision", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_horizontalDilutionOfPrecisionItem);
            _timeDilutionOfPrecisionItem =
                new DeviceStatusItemText("Time Dilution Of Precision", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_timeDilutionOfPrecisionItem);

            StatusItems.Add(_emptyLine);

            _latitude = new DeviceStatusItemText("Latitude", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_latitude);
            _longitude = new DeviceStatusItemText("Longitude", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_longitude);
            _altitude = new DeviceStatusItemText("Altitude", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_altitude);
            _heightOfGeoid = new DeviceStatusItemText("Height Of Geoid", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_heightOfGeoid);

            StatusItems.Add(_emptyLine);

            _roll = new DeviceStatusItemText("Roll", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_roll);
            _pitch = new DeviceStatusItemText("Pitch", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_pitch);
            _yaw = new DeviceStatusItemText("Yaw", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_yaw);

            StatusItems.Add(_emptyLine);

            _groundSpeed = new DeviceStatusItemText("Ground Speed", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_groundSpeed);
            _groundTrack = new DeviceStatusItemText("Ground Track", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_groundTrack);

            StatusItems.Add(_emptyLine);

            _gpsLoggingStatus = new DeviceStatusItemText("GPS Logging", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_gpsLoggingStatus);
            _gpsMountDataStatus = new DeviceStatusItemText("GPS Mount Data", "?", NormalColor, skinDataEvent);
            StatusItems.Add(_gpsMountDataStatus);

            // For the general state only the colour of each entry is used. The row text comes from
            // the status message and description events instead.
            _gpsStateStrings = new Dictionary<GpsState, TextWithColor>();
            _gpsStateStrings.Add(
                GpsState.NotConnected, new TextWithColor() { Text = "Not Connected", Color = BadColor });
            _gpsStateStrings.Add(
                GpsState.Connected, new TextWithColor() { Text = "Connected", Color = WarningColor });
            _gpsStateStrings.Add(
                GpsState.Good, new TextWithColor() { Text = "Good", Color = GoodColor });

            _gpsLoggingStateStrings = new Dictionary<GpsLoggingState, TextWithColor>();
            _gpsLoggingStateStrings.Add(
                GpsLoggingState.Disabled, new TextWithColor() { Text = "Disabled", Color = DisabledColor });
            _gpsLoggingStateStrings.Add(
                GpsLoggingState.Logging, new TextWithColor() { Text = "Logging", Color = GoodColor });
            _gpsLoggingStateStrings.Add(
                GpsLoggingState.Timeout, new TextWithColor() { Text = "Timeout", Color = BadColor });

            _gpsMountDataStateStrings = new Dictionary<GpsMountDataState, TextWithColor>();
            _gpsMountDataStateStrings.Add(
                GpsMountDataState.Disabled, new TextWithColor() { Text = "Disabled", Color = DisabledColor });
            _gpsMountDataStateStrings.Add(
                GpsMountDataState.Good, new TextWithColor() { Text = "Good", Color = GoodColor });
            _gpsMountDataStateStrings.Add(
                GpsMountDataState.Timeout, new TextWithColor() { Text = "Timeout", Color = BadColor });

            _fixStrings = new Dictionary<int, string>();
            _fixStrings.Add(0, "?");
            _fixStrings.Add(1, "No Fix");
            _fixStrings.Add(2, "2D Fix");
            _fixStrings.Add(3, "3D Fix");

            _gnssStrings = new Dictionary<int, string>();
            _gnssStrings.Add(0, "No Fix");
            _gnssStrings.Add(1, "GNSS SPS");
            _gnssStrings.Add(2, "Differential SPS");
            _gnssStrings.Add(3, "GNSS PPS");
            _gnssStrings.Add(4, "Fixed RTK");
            _gnssStrings.Add(5, "Float RTK");
            _gnssStrings.Add(6, "DR Mode");
            _gnssStrings.Add(7, "Manual");
            _gnssStrings.Add(8, "Simulator");

            _imuStrings = new Dictionary<int, string>();
            _imuStrings.Add(0, "GPS Only");
            _imuStrings.Add(1, "Coarse Leveling");
            _imuStrings.Add(2, "Degraded");
            _imuStrings.Add(3, "Aligned");
            _imuStrings.Add(4, "Full Navigation");

            // Subscribing happens before the initial pass, so a value published in between arrives
            // through the dispatcher instead of being missed.
            SubscribeDataEvents();
            // StatusMessage, StatusDescription and the two unit events get no separate pass. The
            // general status branch reads message and description itself, and the position, geoid
            // and speed branches read the current units.
            HandleDataEvent(kGeneralStatusId, _eventGroup.GeneralStatus);
            HandleDataEvent(kStatusId, _eventGroup.Status);
            HandleDataEvent(kPosition, _eventGroup.Position);
            HandleDataEvent(kGeoid, _eventGroup.Geoid);
            HandleDataEvent(kAttitude, _eventGroup.Attitude);
            HandleDataEvent(kSpeed, _eventGroup.Speed);
            HandleDataEvent(kGpsLoggingStatus, _eventGroup.LoggingStatus);
            HandleDataEvent(kGpsMountDataStatus, _eventGroup.MountDataStatus);
        }

        /// <summary>
        /// Routes each event by client id to the rows it affects. Every branch reads current values
        /// from the event groups, so handling the same id twice just redraws identical text.
        /// </summary>
        protected override void DataEventHandler(int clientId, DataEventBase dataEvent)
        {
            // Events arriving after termination has been requested are dropped without touching
            // any row or the checklist status.
            if (TerminationRequested)
            {
                return;
            }

            // A new message or description re-runs the whole branch because the rows combine all
            // three events: text from message and description, colour and checklist status from
            // the general state.
            if (clientId == kGeneralStatusId || clientId == kStatusMessageId || clientId == kStatusDescriptionId)
            {
                // Update status device status if we get new data
                GpsState systemState = _eventGroup.GeneralStatus.Data;
                // Only NotConnected counts as Bad. Connected, although coloured WarningColor,
                // still sets the checklist status to Good.
                if (systemState == GpsState.NotConnected)
                {
                    Status = ICheckListItem.CheckListItemStatus.Bad;
                }
                else
                {
                    Status = ICheckListItem.CheckListItemStatus.Good;
                }

                // For a state outside the map, the Good or Bad status set above is replaced by
                // Unknown. StatusText and the row colours are left as they were.
                if (_gpsStateStrings.ContainsKey(systemState))
                {
                    _stateItem.Text = _eventGroup.StatusMessage.Data;
                    _stateItem.ForegroundName = _gpsStateStrings[systemState].Color;
                    _descriptionItem.Text = _eventGroup.StatusDescription.Data;
                    _descriptionItem.ForegroundName = _gpsStateStrings[systemState].Color;
                    StatusText = _stateItem.Text;
                }
                else
                {
                    _stateItem.Text = "Unknown";
                    _descriptionItem.Text = "";
                    Status = ICheckListItem.CheckListItemStatus.Unknown;
                }

                return;
            }

            if (clientId == kStatusId)
            {
                GpsStatus gpsStatus = _eventGroup.Status.Data;
                // Codes are cast to int so the int-keyed maps apply. For example, a GnssStatus of
                // 4 shows Fixed RTK, while 9 has no entry and shows "? (" plus its ToString and
                // ")". The fix type, GNSS and IMU lookups each fall back this way independently.
                if (_fixStrings.ContainsKey((int)gpsStatus.FixType))
                {
                    _fixTypeItem.Text = _fixStrings[(int)gpsStatus.FixType];
                }
                else
                {
                    _fixTypeItem.Text = string.Format("? ({0})", gpsStatus.FixType.ToString());
                }
                if (_gnssStrings.ContainsKey((int)gpsStatus.GnssStatus))
                {
                    _gnssStatusItem.Text = _gnssStrings[(int)gpsStatus.GnssStatus];
                }
                else
                {
                    _gnssStatusItem.Text = string.Format("? ({0})", gpsStatus.GnssStatus.ToString());
                }
                if (_imuStrings.ContainsKey((int)gpsStatus.ImuAlignmentStatus))
                {
                    _imuAlignmentItem.Text = _imuStrings[(int)gpsStatus.ImuAlignmentStatus];
                }
                else
                {
                    _imuAlignmentItem.Text = string.Format("? ({0})", gpsStatus.ImuAlignmentStatus.ToString());
                }

                // Dilution values show one decimal (1.26 becomes 1.3), except time dilution, which
                // keeps five. The decimal separator follows the current culture, as with every
                // ToString format in this handler.
                _numSatellitesItem.Text = gpsStatus.NumSatellitesBeingTracked.ToString();
                _dilutionOfPrecisionItem.Text = gpsStatus.DilutionOfPrecision.ToString("F1");
                _verticalDilutionOfPrecisionItem.Text = gpsStatus.VerticalDilutionOfPrecision.ToString("F1");
                _horizontalDilutionOfPrecisionItem.Text = gpsStatus.HorizontalDilutionOfPrecision.ToString("F1");
                _timeDilutionOfPrecisionItem.Text = gpsStatus.TimeDilutionOfPrecision.ToString("F5");

                return;
            }

            // Altitude unit changes also enter here. For kPosition the branch ends after the
            // altitude row, but kAltitudeUnit falls through to the geoid branch, so both distance
            // rows are redrawn in the new unit.
            if (clientId == kPosition || clientId == kAltitudeUnit)
            {
                GpsPosition position = _eventGroup.Position.Data;
                // Latitude and longitude keep six decimals; for example, 47.1234567 is shown as
                // 47.123457.
                _latitude.Text = position.Latitude.ToString("F6");
                _longitude.Text = position.Longitude.ToString("F6");
                // The stored altitude is converted into the selected display unit, and that unit's
                // text is appended after a space.
                double altitude = StandardToUiUnitConverter.GetDistance(
                    position.Altitude, _flightViewEventGroup.AltitudeDisplayUnitDataEvent.Data);
                _altitude.Text = altitude.ToString("F1") + " " +
                    StandardToUiUnitConverter.GetDistanceUnitText(
                        _flightViewEventGroup.AltitudeDisplayUnitDataEvent.Data);
                if (clientId == kPosition)
                {
                    return;
                }
            }

            if (clientId == kGeoid || clientId == kAltitudeUnit)
            {
                // Reached either directly for kGeoid or after the altitude row for kAltitudeUnit.
                // The geoid height gets the same conversion and unit suffix as altitude.
                GpsGeoid geoid = _eventGroup.Geoid.Data;
                double heightOfGeoid = StandardToUiUnitConverter.GetDistance(
                    geoid.HeightOfGeoid, _flightViewEventGroup.AltitudeDisplayUnitDataEvent.Data);
                _heightOfGeoid.Text = heightOfGeoid.ToString("F1") + " " +
                    StandardToUiUnitConverter.GetDistanceUnitText(
                        _flightViewEventGroup.AltitudeDisplayUnitDataEvent.Data);
                return;
            }

            if (clientId == kAttitude)
            {
                GpsAttitude attitude = _eventGroup.Attitude.Data;
                // Roll, pitch and heading get one decimal and no unit suffix. The Yaw row shows
                // the Heading field of the attitude.
                _roll.Text = attitude.Roll.ToString("F1");
                _pitch.Text = attitude.Pitch.ToString("F1");
                _yaw.Text = attitude.Heading.ToString("F1");
                return;
            }

            // A speed unit change redraws ground speed from the last stored Speed value. Ground
            // track is rewritten too, but it takes no unit.
            if (clientId == kSpeed || clientId == kSpeedUnit)
            {
                GpsSpeed speed = _eventGroup.Speed.Data;
                // GroundSpeed is treated as knots. It is converted to metres per second first,
                // then from there to the chosen display unit.
                double convertedSpeed = StandardToUiUnitConverter.GetSpeed(
                    StandardToUiUnitConverter.GetSpeedInMeterPerSecond(speed.GroundSpeed, SpeedUnit.Knots), 
                    _flightViewEventGroup.SpeedDisplayUnitDataEvent.Data);
                _groundSpeed.Text = convertedSpeed.ToString("F1") + " " + 
                    StandardToUiUnitConverter.GetSpeedUnitText(_flightViewEventGroup.SpeedDisplayUnitDataEvent.Data);
                _groundTrack.Text = speed.GroundTrack.ToString("F1");
                return;
            }

            if (clientId == kGpsLoggingStatus)
            {
                // LoggingStatus.Data is read again for the lookup and for both assignments. A
                // value outside the map shows Unknown in NormalColor.
                if (_gpsLoggingStateStrings.ContainsKey(_eventGroup.LoggingStatus.Data))
                {
                    _gpsLoggingStatus.Text = _gpsLoggingStateStrings[_eventGroup.LoggingStatus.Data].Text;
                    _gpsLoggingStatus.ForegroundName = _gpsLoggingStateStrings[_eventGroup.LoggingStatus.Data].Color;
                }
                else
                {
                    _gpsLoggingStatus.Text = "Unknown";
                    _gpsLoggingStatus.ForegroundName = NormalColor;
                }
                return;
            }

            if (clientId == kGpsMountDataStatus)
            {
                // Same pattern as the logging branch. A mount data state with no map entry shows
                // Unknown in NormalColor.
                if (_gpsMountDataStateStrings.ContainsKey(_eventGroup.MountDataStatus.Data))
                {
                    _gpsMountDataStatus.Text = _gpsMountDataStateStrings[_eventGroup.MountDataStatus.Data].Text;
                    _gpsMountDataStatus.ForegroundName = _gpsMountDataStateStrings[_eventGroup.MountDataStatus.Data].Color;
                }
                else
                {
                    _gpsMountDataStatus.Text = "Unknown";
                    _gpsMountDataStatus.ForegroundName = NormalColor;
                }
                return;
            }

            // Reached only by an id with no branch. Every id subscribed in SubscribeDataEvents,
            // including both unit ids and the message and description ids, has one.
            Logger.LogWarning("Unexpected event received: " + dataEvent.Name);
        }

        /// <summary>
        /// Only the general status event is signalled here. The other rows keep their last text
        /// until their events publish again.
        /// </summary>
        public override void ClearOldData()
        {
            _eventGroup.GeneralStatus.Signal();
        }

        /// <summary>
        /// The GPS page defines no device tests, so this returns an already completed task.
        /// </summary>
        public override Task RunTests()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes every subscription from SubscribeDataEvents. Events already queued are still
        /// stopped by the handler's TerminationRequested check.
        /// </summary>
        protected override void OnTerminate()
        {
            UnsubscribeDataEvents();
        }

        /// <summary>
        /// Registers all twelve events with the shared dispatcher under their client ids. Each pair
        /// must match the ids used in UnsubscribeDataEvents and in the handler branches.
        /// </summary>
        private void SubscribeDataEvents()
        {
            // Subscribe to data events.
            _eventGroup.Status.Subscribe(_dataEventDispatcher, kStatusId);
            _eventGroup.GeneralStatus.Subscribe(_dataEventDispatcher, kGeneralStatusId);
            _eventGroup.StatusMessage.Subscribe(_dataEventDispatcher, kStatusMessageId);
            _eventGroup.StatusDescription.Subscribe(_dataEventDispatcher, kStatusDescriptionId);
            _eventGroup.Position.Subscribe(_dataEventDispatcher, kPosition);
            _eventGroup.Attitude.Subscribe(_dataEventDispatcher, kAttitude);
            _eventGroup.Geoid.Subscribe(_dataEventDispatcher, kGeoid);
            _eventGroup.Speed.Subscribe(_dataEventDispatcher, kSpeed);
            _eventGroup.LoggingStatus.Subscribe(_dataEventDispatcher, kGpsLoggingStatus);
            _eventGroup.MountDataStatus.Subscribe(_dataEventDispatcher, kGpsMountDataStatus);
            _flightViewEventGroup.AltitudeDisplayUnitDataEvent.Subscribe(_dataEventDispatcher, kAltitudeUnit);
            _flightViewEventGroup.SpeedDisplayUnitDataEvent.Subscribe(_dataEventDispatcher, kSpeedUnit);
        }

        /// <summary>
        /// Mirrors SubscribeDataEvents line for line with the same ids. An id left out here would
        /// stay registered with the dispatcher after termination.
        /// </summary>
        private void UnsubscribeDataEvents()
        {
            _eventGroup.Status.Unsubscribe(_dataEventDispatcher, kStatusId);
            _eventGroup.GeneralStatus.Unsubscribe(_dataEventDispatcher, kGeneralStatusId);
            _eventGroup.StatusMessage.Unsubscribe(_dataEventDispatcher, kStatusMessageId);
            _eventGroup.StatusDescription.Unsubscribe(_dataEventDispatcher, kStatusDescriptionId);
            _eventGroup.Position.Unsubscribe(_dataEventDispatcher, kPosition);
            _eventGroup.Attitude.Unsubscribe(_dataEventDispatcher, kAttitude);
            _eventGroup.Geoid.Unsubscribe(_dataEventDispatcher, kGeoid);
            _eventGroup.Speed.Unsubscribe(_dataEventDispatcher, kSpeed);
            _eventGroup.LoggingStatus.Unsubscribe(_dataEventDispatcher, kGpsLoggingStatus);
            _eventGroup.MountDataStatus.Unsubscribe(_dataEventDispatcher, kGpsMountDataStatus);
            _flightViewEventGroup.AltitudeDisplayUnitDataEvent.Unsubscribe(_dataEventDispatcher, kAltitudeUnit);
            _flightViewEventGroup.SpeedDisplayUnitDataEvent.Unsubscribe(_dataEventDispatcher, kSpeedUnit);
        }
    }
}
