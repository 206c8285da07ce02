/*
 * Turns keyboard input into edits of the simulator's shared event-group values: F1/F2 change
 * horizontal speed, the arrows turn and climb, number-pad keys change pitch and heading, and
 * Space/P and S toggle pause and status. SimulatorTurnBehavior picks one of two ways to turn. In
 * Constant mode each key event nudges GroundTrack directly and publishes a turn rate that key
 * release clears. Otherwise StartTurning accumulates a stored rate, and a thread-pool timer adds
 * it to GroundTrack every 110 ms until the rate returns to zero. Project unload and
 * altitude-behavior changes arrive as data events and reset the turn timer or the vertical speed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using P1Infrastructure.Logging;
using P1WindowsFoundation.KeyboardManager;
using P1Infrastructure.DataEvents;
using iXFlight.EventGroups;
using System.Threading;
namespace iXFlight.Gps
{
    class GpsSimulatorModel : IDataEventHandler, IKeyboardHandler
    {
        private GpsSimulatorEventGroup _gpsSimulatorEventGroup;

        private GpsPortSettingsEventGroup _gpsPortEventGroup;

        private UserDisplayEventGroup _userDisplayEventGroup;

        /// <summary>
        /// Routes subscribed events back to HandleDataEvent on the dispatcher of the thread that
        /// built this object; Unsubscribe must be given this same instance.
        /// </summary>
        private DataEventDispatcher _dataEventDispatcher = null;

        /// <summary>
        /// Created on the first non-constant turn step and disposed when the accumulated rate
        /// returns to zero or the project unloads; its callback runs on a thread-pool thread and
        /// reads _turnRate and the event group from there.
        /// </summary>
        private System.Threading.Timer _dispatcherTimer;

        /// <summary>
        /// Accumulated turn step, in degrees added to GroundTrack per timer tick, kept within ±0.89
        /// by StartTurning; the published TurnRate is ten times this value.
        /// </summary>
        private double _turnRate = 0;

        /// <summary>
        /// Time the current Left/Right hold began; a key repeat uses the seconds since then as its
        /// rate.
        /// </summary>
        private DateTime _pressed;

        /// <summary>
        /// Time GroundTrack was last nudged in Constant mode, used to keep nudges at least 50 ms
        /// apart.
        /// </summary>
        private DateTime _lastChange;

        /// <summary>
        /// Client ids passed to Subscribe and switched on in HandleDataEvent to tell the two events
        /// apart.
        /// </summary>
        const int kUnloadProject = 1, kSimulatorAltBeahvior = 2;

        // constructor
        public GpsSimulatorModel(GpsSimulatorEventGroup simulatorEventGroup, GpsPortSettingsEventGroup gpsPortEventGroup, UserDisplayEventGroup userDisplayEventGroup)
        {
            // store the argument(s)
            _gpsSimulatorEventGroup = simulatorEventGroup;

            _gpsPortEventGroup = gpsPortEventGroup;

            _userDisplayEventGroup = userDisplayEventGroup;

            // subscribe to receive data events
            SubscribeToDataEvents();
        }

        private void SubscribeToDataEvents()
        {
            // subscribe to receive data events (fire up the Dispatcher with a priority higher than GUI events)
            _dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Threading.Dispatcher.CurrentDispatcher, System.Windows.Threading.DispatcherPriority.Normal);

            _userDisplayEventGroup.UnloadProject.Subscribe(_dataEventDispatcher, kUnloadProject);

            _gpsSimulatorEventGroup.SimulatorAltitudeBehavior.Subscribe(_dataEventDispatcher, kSimulatorAltBeahvior);
        }

        private void UnsubscribeToDataEvents()
        {
            // unsubscribe to receive data events
            _userDisplayEventGroup.UnloadProject.Unsubscribe(_dataEventDispatcher, kUnloadProject);

            _gpsSimulatorEventGroup.SimulatorAltitudeBehavior.Unsubscribe(_dataEventDispatcher, kSimulatorAltBeahvior);
        }

        public void OnKeyDown(KeyEventArgs args)
        {
            // Because && binds tighter than ||, the key is ignored when no project is loaded, or
            // when the simulator is inactive while the selected device is the simulator and the
            // port is not a GPS log file.
            if (!_gpsSimulatorEventGroup.Active.Data && _gpsSimulatorEventGroup.GpsDevice.Data == EventGroups.GpsDevice.Simulator && _gpsPortEventGroup.GpsPort.Data != GpsPortType.FromGpsLogFile || !_gpsSimulatorEventGroup.IsProjectLoaded.Data)
            {
                return;
            }

            // Keys typed into a text box are left to the text box so they do not also drive the
            // simulator.
            if (args.OriginalSource is System.Windows.Controls.TextBox)
            {
                return;
            }

            // Marks the key as consumed, even for keys the switch below does not handle.
            args.Handled = true;

            SolviZa.Azimuth heading = null;

            // Rate used on a first press; repeats replace it with the hold duration.
            double rate = 0.05;

            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            if (args.IsRepeat)
            {
                // Worked: a key held for 2 s gives rate 2.0; the cap stops the rate at 5.9 after
                // about six seconds.
                rate = (DateTime.Now - _pressed).TotalSeconds;

                rate = rate > 5.9 ? 5.9 : rate;
            }

            switch (args.Key)
            {
                case Key.F1:
                    _gpsSimulatorEventGroup.HorizontalSpeed.Data -= new SolviZa.Knots(shift ? 100 : 1).MetersPerSecondValue;
                    break;

                case Key.F2:
                    _gpsSimulatorEventGroup.HorizontalSpeed.Data += new SolviZa.Knots(shift ? 100 : 1).MetersPerSecondValue;
                    break;

                case Key.Left:
                    if (!args.IsRepeat)
                    {
                        // Both stamps restart on a fresh press, so the 50 ms check below skips the
                        // nudge on that first event and only repeats move the track.
                        _pressed = _lastChange = DateTime.Now;
                    }

                    if (_gpsSimulatorEventGroup.SimulatorTurnBehavior.Data == SimulatorTurnBehaviors.Constant)
                    {
                        if ((DateTime.Now - _lastChange).TotalMilliseconds > 50)
                        {
                            _lastChange = DateTime.Now;

                            // Adding 360 before subtracting keeps the sum positive; with track 10
                            // and rate 2.0 the sum is 369.88 before the % 360 wrap. The step is
                            // rate × 0.06, at most 0.354 degrees with the 5.9 cap.
                            heading = new SolviZa.Azimuth(new SolviZa.DegreeAngle(_gpsSimulatorEventGroup.GroundTrack.Data + (360 - rate * .06)));

                            _gpsSimulatorEventGroup.GroundTrack.Data = heading.AngleValue.Degrees % 360;
                        }
                        // Published negative for left turns; OnKeyUp sets it back to 0 in this
                        // mode.
                        _gpsSimulatorEventGroup.TurnRate.Data = -rate;
                    }
                    else
                    {
                        // Each Left event, repeats included, lowers the stored rate by one 0.01
                        // step.
                        StartTurning(-0.1);
                    }
                    break;

                case Key.Right:
                    if (!args.IsRepeat)
                    {
                        _pressed = _lastChange = DateTime.Now;
                    }

                    if (_gpsSimulatorEventGroup.SimulatorTurnBehavior.Data == SimulatorTurnBehaviors.Constant)
                    {
                        if ((DateTime.Now - _lastChange).TotalMilliseconds > 50)
                        {
                            _lastChange = DateTime.Now;

                            heading = new SolviZa.Azimuth(new SolviZa.DegreeAngle(_gpsSimulatorEventGroup.GroundTrack.Data + (360 + rate * .06)));

                            _gpsSimulatorEventGroup.GroundTrack.Data = heading.AngleValue.Degrees % 360;
                        }
                        _gpsSimulatorEventGroup.TurnRate.Data = rate;
                    }
                    else
                    {
                        StartTurning(0.1);
                    }
                    break;

                case Key.Up:
                    // In ConstantMargin mode the key changes vertical speed in 0.25 steps;
                    // otherwise it moves altitude at once by 5 feet, converted to meters, and
                    // raises Update.
                    if (_gpsSimulatorEventGroup.SimulatorAltitudeBehavior.Data == SimulatorAltitudeBehaviors.ConstantMargin)
                    {
                        _gpsSimulatorEventGroup.VerticalSpeed.Data += 0.25;
                    }
                    else
                    {
                        _gpsSimulatorEventGroup.Altitude.Data += new SolviZa.Foot(5.0).MeterValue;

                        _gpsSimulatorEventGroup.Update.Data = true;
                    }
                    break;

                case Key.Down:
                    if (_gpsSimulatorEventGroup.SimulatorAltitudeBehavior.Data == SimulatorAltitudeBehaviors.ConstantMargin)
                    {
                        _gpsSimulatorEventGroup.VerticalSpeed.Data -= 0.25;
                    }
                    else
                    {
                        _gpsSimulatorEventGroup.Altitude.Data -= new SolviZa.Foot(5.0).MeterValue;

                        _gpsSimulatorEventGroup.Update.Data = true;
                    }
                    break;

                case Key.NumPad4:
                    _gpsSimulatorEventGroup.Pitch.Data -= 1;
                    break;

                case Key.NumPad5:
                    _gpsSimulatorEventGroup.Pitch.Data += 1;
                    break;

                case Key.NumPad7:
                    _gpsSimulatorEventGroup.Heading.Data -= 1;
                    break;

                case Key.NumPad8:
                    _gpsSimulatorEventGroup.Heading.Data += 1;
                    break;

                case Key.Space:
                case Key.P:
                    // Space and P flip the same pause flag, which ConstantTurn also checks.
                    _gpsSimulatorEventGroup.Pause.Data = !_gpsSimulatorEventGroup.Pause.Data;
                    break;

                case Key.S:
                    _gpsSimulatorEventGroup.Status.Data = !_gpsSimulatorEventGroup.Status.Data;
                    break;
            }
        }

        public void OnKeyUp(KeyEventArgs args)
        {
            // Only the Active flag gates key release, unlike the wider condition in OnKeyDown.
            if (!_gpsSimulatorEventGroup.Active.Data)
            {
                return;
            }

            args.Handled = true;

            switch (args.Key)
            {
                case Key.Left:
                case Key.Right:
                    // Only Constant mode clears the rate on release; in the other mode the timer
                    // keeps turning at the stored rate after the key is let go.
                    if (_gpsSimulatorEventGroup.SimulatorTurnBehavior.Data == SimulatorTurnBehaviors.Constant)
                    {
                        _gpsSimulatorEventGroup.TurnRate.Data = 0;
                    }
                    break;
            }
        }

        private void StartTurning(double turnRate)
        {
            const double kMaxTurn = 0.89;

            // The step is a tenth of the argument; rounding to three decimals lets a Left followed
            // by a Right bring the sum back to exactly 0 (-0.01 + 0.01), so the zero check below
            // stops the timer.
            _turnRate = Math.Round(_turnRate + turnRate / 10, 3);

            // Clamps the magnitude to 0.89 and keeps the sign: -0.9 becomes -0.89.
            _turnRate = Math.Abs(_turnRate) > kMaxTurn ? _turnRate < 0 ? -kMaxTurn : kMaxTurn : _turnRate;

            // Published ×10, so the largest value shown is ±8.9.
            _gpsSimulatorEventGroup.TurnRate.Data = _turnRate * 10;

            if (_turnRate == 0)
            {
                StopTurning();
            }
            else
            {
                if (_dispatcherTimer == null)
                {
                    // Fires at once (due time 0) and then every 110 ms; a timer that is already
                    // running is kept and simply reads the new _turnRate.
                    _dispatcherTimer = new System.Threading.Timer(ConstantTurn, null, 0, 110);
                }
            }
        }

        private void StopTurning()
        {
            // Also reached when no timer exists, for example on project unload without any
            // turning.
            if (_dispatcherTimer != null)
            {
                _dispatcherTimer.Dispose();
            }
            _dispatcherTimer = null;
        }

        private void ConstantTurn(object state)
        {
            if (!_gpsSimulatorEventGroup.Pause.Data)
            {
                // Adding 360 before % 360 keeps the result in [0, 360) for negative rates: 0.02 -
                // 0.05 + 360 wraps to 359.97. While paused the timer keeps running but the track
                // does not move.
                _gpsSimulatorEventGroup.GroundTrack.Data = (_gpsSimulatorEventGroup.GroundTrack.Data + _turnRate + 360) % 360;
            }
        }

        // handle the specified data event
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // determine the client ID
            switch (clientId)
            {
                case kUnloadProject:
                    // Clears the timer and both the stored and the published rate, so the next
                    // project starts with no turn.
                    StopTurning();
                    _turnRate = 0;
                    _gpsSimulatorEventGroup.TurnRate.Data = 0;
                    break;

                case kSimulatorAltBeahvior:
                    // Switching into ConstantMargin starts vertical speed from 0, so Up/Down steps
                    // begin from level.
                    if (_gpsSimulatorEventGroup.SimulatorAltitudeBehavior.Data == SimulatorAltitudeBehaviors.ConstantMargin)
                    {
                        _gpsSimulatorEventGroup.VerticalSpeed.Data = 0;
                    }
                    break;
            }
        }
    }
}
