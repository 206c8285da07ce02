/*
 * Dialog view model that holds an optional IP address, null until assigned.
 */
using System.Net;
using Caliburn.Micro;

namespace iXFlight.UiSettings.AllCamerasView
{
    class AddIpCameraDialogViewModel : PropertyChangedBase
    {
        public IPAddress? IpValue { get; set; } = null;
    }
}
