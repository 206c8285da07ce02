/*
 * Runs a pre-flight check that the mount obeys stabilize and manual commands, and can also check
 * that the GPS sees each mode change. StartTest uses the configured mount device type to pick the
 * pair of actions that drive the mount and to decide whether GPS gimbal data is checked. It then
 * hands them to TestConnection on a pool thread. TestConnection polls the mount data event group
 * after each command and the GPS gimbal data after each confirmed mode, and sets Result and
 * ResultText. The selection flag is mirrored into the mount settings event group.
 */
using iXFlight.EventGroups;
using iXFlight.Gps;
using iXFlight.Mount;
using iXFlight.UiPreFlight.ChecklistItems;
using System;
using System.Threading;
using System.Threading.Tasks;
using static iXFlight.UiPreFlight.ChecklistItems.IPreFlightTest;

namespace iXFlight.UiDevice
{
    class MountConnectionTest : PreFlightTestBase
    {
        /// <summary>
        /// The constructor hands in these event groups and managers, and the test only reads them;
        /// the one exception is the test-enabled flag, which IsSelected writes back.
        /// </summary>
        MountSettingsEventGroup _mountSettingsEventGroup = null;
        MountDataEventGroup _mountDataEventGroup = null;
        GpsDataEventGroup _gpsDataEventGroup = null;
        GpsManager _gpsManager = null;
        MountManager _mountManager = null;
        /// <summary>
        /// Milliseconds waited after each mode command and between GPS polls, so one GPS wait lasts
        /// at most 50 × 100 ms = 5 s.
        /// </summary>
        const int kTimeout = 100;

        public MountConnectionTest(MountSettingsEventGroup mountSettingsEventGroup, MountDataEventGroup mountDataEventGroup,
            GpsDataEventGroup gpsDataEventGroup, GpsManager gpsManager, MountManager mountManager, ICheckListItem parent)
            : base("Connection Test", "Checking if the connection is working", parent, 1u)
        {
            _mountSettingsEventGroup = mountSettingsEventGroup;
            _mountDataEventGroup = mountDataEventGroup;
            _gpsDataEventGroup = gpsDataEventGroup;
            _gpsManager = gpsManager;
            _mountManager = mountManager;
            // The starting selection comes from the stored setting; going through the property
            // writes the same value back, so setting and selection start equal.
            IsSelected = _mountSettingsEventGroup.IsMountTestEnabled.Data;
        }

        public override bool IsSelected
        {
            get
            {
                return base.IsSelected;
            }

            set
            {
                base.IsSelected = value;
                // Every change of selection, including the one made in the constructor, is stored
                // in the mount settings so the choice carries across runs.
                _mountSettingsEventGroup.IsMountTestEnabled.Data = value;
            }
        }

        public override Task StartTest()
        {
            // Runs on a pool thread because TestConnection blocks with Thread.Sleep for several
            // seconds; the returned task ends once the chosen branch has finished.
            return Task.Factory.StartNew(() =>
            {
                switch (_mountSettingsEventGroup.MountDeviceType.Data)
                {
                    case MountDeviceEnum.Somag_iXFlightPro_Controlled:
                        // Commands go through the current mount device; without one there is
                        // nothing to drive, so the test fails at once.
                        MountDevice mountDevice = _mountManager.GetCurrentDevice();
                        if (mountDevice == null)
                        {
                            Result = TestResult.Fail;
                            ResultText = "Failed to set mount device";
                            return;
                        }

                        // GPS gimbal feedback is checked only when the binary GPS device is a
                        // PosAV one; otherwise only the mount's own status reply is judged.
                        if (_gpsManager.GetBinaryDevice() is GpsDeviceApplanixPosav)
                        {
                            // StartLine acts as the stabilize command and StopLine as the manual
                            // command.
                            TestConnection(mountDevice.StartLine, mountDevice.StopLine, true);
                        }
                        else
                        {
                            TestConnection(mountDevice.StartLine, mountDevice.StopLine, false);
                        }
                        return;

                    case MountDeviceEnum.Somag_GNSS_Controlled:
                        Gps.GpsDevice gpsDevice = _gpsManager.GetBinaryDevice();
                        if (gpsDevice != null)
                        {
                            // Here the GSOF device's flight-line start and stop are the mode
                            // commands, and its gimbal data is always checked; other GPS device
                            // types reach the return without calling TestConnection.
                            if (gpsDevice is GpsDeviceApplanixGsof gsof)
                            {
                                TestConnection(gsof.StartFlightLine, gsof.StopFlightLine, true);
                            }
                        }
                        return;

                    default:
                        // Any other device type has no physical mount to command, so the test
                        // fails.
                        Result = TestResult.Fail;
                        ResultText = "No physical mount connected";
                        break;
                }
            });
        }

        /// <summary>
        /// Makes up to five attempts to reach a stab state, then up to five to reach a manual
        /// state; it passes once manual is reached and otherwise fails, naming the mode that never
        /// came. With isCheckGpsMountData, each confirmed mode is followed by up to 50 polls of GPS
        /// gimbal data, and that result changes only ResultText, never Result.
        /// </summary>
        void TestConnection(Action setStabMode, Action setManMode, bool isCheckGpsMountData)
        {
            int i;
            int j;
            bool foundStabResponse = false;
            bool foundManResponse = false;
            // Baseline angles for telling a live stabilized gimbal from a frozen one; they stay
            // zero unless the GPS already reports the unfreeze flag before any command.
            double roll1 = 0;
            double pitch1 = 0;
            double yaw1 = 0;
            GimbalStabilization stabilization = GimbalStabilization.Unknown;
            if (_gpsDataEventGroup.GimbalData.Data.Stabilization == (int)GimbalStabilization.GimbalUnfreeze)
            {
                // GSOF reports stabilization only when stabilized
                roll1 = _gpsDataEventGroup.GimbalData.Data.GimbalRoll;
                pitch1 = _gpsDataEventGroup.GimbalData.Data.GimbalPitch;
                yaw1 = _gpsDataEventGroup.GimbalData.Data.GimbalYaw;
            }

            // Each attempt resends the stab command, waits 100 ms and reads the mount's general
            // status; either the good or the warning stab state counts.
            for (i = 0; i < 5; i++)
            {
                // Set mount stab mode
                setStabMode();
                Thread.Sleep(kTimeout);

                if (_mountDataEventGroup.GeneralStatus.Data == MountState.GoodInStabMode || _mountDataEventGroup.GeneralStatus.Data == MountState.WarningInStabMode)
                {
                    if (isCheckGpsMountData == true)
                    {
                        // Check to see if GPS is receiving stabilized mount data
                        for (j = 0; j < 50 && foundStabResponse == false; j++)
                        {
                            if (_gpsDataEventGroup.GimbalData.Data.Stabilization == (int)GimbalStabilization.GimbalUnfreeze)
                            {
                                // GSOF reports stabilization only when stabilized
                                double roll2 = _gpsDataEventGroup.GimbalData.Data.GimbalRoll;
                                double pitch2 = _gpsDataEventGroup.GimbalData.Data.GimbalPitch;
                                double yaw2 = _gpsDataEventGroup.GimbalData.Data.GimbalYaw;
                                // Under the unfreeze flag, the angles count as live only if one of
                                // them moved more than 0.01 from the baseline: roll1 1.00 and
                                // roll2 1.02 differ by 0.02, giving Unfreeze, while 1.000 and
                                // 1.005 give Freeze.
                                if (Math.Abs(roll2 - roll1) > 0.01 || Math.Abs(pitch2 - pitch1) > 0.01 ||
                                    Math.Abs(yaw2 - yaw1) > 0.01)
                                {
                                    stabilization = GimbalStabilization.GimbalUnfreeze;
                                }
                                else
                                {
                                    stabilization = GimbalStabilization.GimbalFreeze;
                                }
                            }
                            else
                            {
                                // GSOF clears stabilization when NOT stabilized
                                stabilization = (GimbalStabilization)_gpsDataEventGroup.GimbalData.Data.Stabilization;
                            }
                            if (stabilization == GimbalStabilization.GimbalUnfreeze)
                            {
                                // Looks like GPS is able to decode mount stabilized data. Let's try setting mount to manual mode
                                foundStabResponse = true;
                            }
                            else
                            {
                                Thread.Sleep(kTimeout);
                            }
                        }
                    }

                    // A one-second pause between the stab phase and the manual commands, reached
                    // whether or not the GPS check saw stabilized data.
                    Thread.Sleep(1000);
                    // Set mount to manual mode
                    for (i = 0; i < 5; i++)
                    {
                        // Set mount to manual mode
                        setManMode();
                        Thread.Sleep(kTimeout);

                        if (_mountDataEventGroup.GeneralStatus.Data == MountState.GoodInManMode || _mountDataEventGroup.GeneralStatus.Data == MountState.WarningInManMode)
                        {
                            if (isCheckGpsMountData == true)
                            {
                                // Check to see if GPS is receiving normal mount data 
                                for (j = 0; j < 50 && foundManResponse == false; j++)
                                {
                                    if (_gpsDataEventGroup.GimbalData.Data.Stabilization == (int)GimbalStabilization.GimbalUnfreeze)
                                    {
                                        // GSOF reports stabilization only when stabilized
                                        double roll2 = _gpsDataEventGroup.GimbalData.Data.GimbalRoll;
                                        double pitch2 = _gpsDataEventGroup.GimbalData.Data.GimbalPitch;
                                        double yaw2 = _gpsDataEventGroup.GimbalData.Data.GimbalYaw;
                                        if (Math.Abs(roll2 - roll1) > 0.01 || Math.Abs(pitch2 - pitch1) > 0.01 ||
                                            Math.Abs(yaw2 - yaw1) > 0.01)
                                        {
                                            stabilization = GimbalStabilization.GimbalUnfreeze;
                                        }
                                        else
                                        {
                                            stabilization = GimbalStabilization.GimbalFreeze;
                                        }
                                    }
                                    else
                                    {
                                        // GSOF clears stabilization when NOT stabilized
                                        stabilization = (GimbalStabilization)_gpsDataEventGroup.GimbalData.Data.Stabilization;
                                    }
                                    // On the GPS side, manual mode is confirmed only by a Freeze
                                    // state: either the flag itself or angles that did not move
                                    // while the flag read unfreeze.
                                    if (stabilization == GimbalStabilization.GimbalFreeze)
                                    {
                                        // Looks like GPS is able to decode mount manual data. Let's exit
                                        foundManResponse = true;
                                    }
                                    else
                                    {
                                        Thread.Sleep(kTimeout);
                                    }
                                }
                            }

                            // Reaching a manual state is enough to pass; GPS feedback only picks
                            // the message, and with isCheckGpsMountData false the message is
                            // always "Connection is good".
                            Result = TestResult.Pass;
                            // Both phases must have seen their expected GPS state; & on two bools
                            // gives the same answer as && here.
                            if (isCheckGpsMountData == false || (foundStabResponse & foundManResponse) == true)
                            {
                                ResultText = "Connection is good";
                            }
                            else
                            {
                                ResultText = "Connection is good, but GPS is not receiving mount data";
                            }

                            return;
                        }
                    }

                    // Setting mount to manual failed
                    Result = TestResult.Fail;
                    ResultText = "Failed setting mount to manual mode";
                    return;
                }
            }

            // Setting mount to stablized failed
            Result = TestResult.Fail;
            ResultText = "Failed setting mount to stablized mode";
        }
    }
}
