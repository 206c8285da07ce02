/*
 * Reports unrecoverable errors: logs them, then shows a popup chosen by whether the flight control
 * group was supplied and whether a project is loaded. The constructor stores that group in a
 * static field, which the static handler reads.
 */
using iXFlight.EventGroups;
using P1Infrastructure.Logging;

namespace iXFlight.FlightManagement
{
    class ExceptionManager
    {
        private static FlightControlEventGroup _flightControlEventGroup;

        public static System.Action OnClose;

        #region init
        public ExceptionManager(FlightControlEventGroup flightControlEventGroup)
        {
            _flightControlEventGroup = flightControlEventGroup;
        }
        #endregion

        public static void OnUnrecoverableException(string exceptionMessage, string customMessage = "")
        {
            Logger.LogError("Unrecoverable Error: " + exceptionMessage);

            if (_flightControlEventGroup == null)
            {
                PopupMessage.Show("Unrecoverable Error", "iXFlight is not ready.\nFlight cannot be done");
            }
            else if (_flightControlEventGroup.IsProjectLoaded.Data)
            {
                // While the OK popup is showing, further errors are only logged and not shown
                // again; the flag clears after the close callback has run.
                if (!_isOpen)
                {
                    _isOpen = true;
                    PopupMessage.ShowOK("Unrecoverable Error", "Flight cancelled.\n" + customMessage, () =>
                    {
                        // cancel flight and close project window
                        OnClose?.Invoke();
                        _isOpen = false;
                    });
                }
            }
            else
            {
                PopupMessage.Show("Unrecoverable Error", "Flight cannot be done");
            }
        }
        static bool _isOpen = false;
    }

}
