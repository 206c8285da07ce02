/*
 * Connects a TerraLensControl to a PilotViewport and starts or stops its updates. The control, set
 * through TerralensControl, and the blackboard and viewport, set through SetBlackboard, may arrive
 * in either order; whichever comes second initializes the control with the blackboard and hands it
 * to the viewport. _isUpdating keeps a start request made before any control existed, and
 * termination stops the control.
 */
using System;
using Caliburn.Micro;
using iXFlight.FlightManagement.Viewports.Common.TerralensExtended;
using iXFlight.FlightManagement.Viewports.EventDriven.Pilot;
using P1Infrastructure.Logging;
using P1Infrastructure.Utils;
using TerraLensUserControlLibrary;
using System.Threading.Tasks;

namespace iXFlight.UiFlightView
{
    class TerraLensPilotViewModel : Screen
    {
        private IXBlackBoard _blackboard = null;
        private TerraLensControl _terralensControl = null;
        private PilotViewport _pilotViewport = null;
        /// <summary>
        /// Set by StartUpdatingViewport even without a control, so a control assigned later is
        /// started straight away.
        /// </summary>
        private bool _isUpdating = false;

        public TerraLensPilotViewModel()
        {
            Termination.OnBeginTerminate += StopUpdatingViewport;
        }

        public void SetBlackboard(IXBlackBoard blackboard, PilotViewport pilotViewport) {
            var oldViewport = _pilotViewport;
            _blackboard = blackboard;
            _pilotViewport = pilotViewport;
            if (_terralensControl != null) {
                // The blackboard must be a TerraLensBlackboard or this cast throws
                // InvalidCastException.
                _terralensControl.Initialize((TerraLensBlackboard)_blackboard, "TerraLensPilot");
                pilotViewport.SetTerraLensControl(_terralensControl);
            }
            StartUpdatingViewport();
            // try to free previous viewport tile cache memory by unloading project in another thread
            if (oldViewport != null) {
                // The replaced viewport is unloaded and disposed on a thread-pool task, so the
                // caller does not wait for it.
                Task.Run(() => {
                    oldViewport?.UnloadProject();
                    oldViewport?.Dispose();
                 } );
            }
        }

        public void StartUpdatingViewport()
        {
            _isUpdating = true;
            _terralensControl?.Start();
        }

        public void StopUpdatingViewport()
        {
            _terralensControl?.Stop();
            _isUpdating = false;
        }

        private void TerraLensUserControlLogging(String msg)
        {
            Logger.LogDebug("Pilot: " + msg);
        }

        public TerraLensControl TerralensControl
        {
            get { return _terralensControl; }
            set {
                _terralensControl = value;
                if (_terralensControl != null)
                    _terralensControl.LogMessageEvent += TerraLensUserControlLogging;
                if (_terralensControl != null && _pilotViewport != null) {
                    _terralensControl.Initialize((TerraLensBlackboard)_blackboard, "TerraLensPilot");
                    _pilotViewport.SetTerraLensControl(_terralensControl);
                    if (_isUpdating) {
                        StartUpdatingViewport();
                    }
                }
            }
        }
    }
}
