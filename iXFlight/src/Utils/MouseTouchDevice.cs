using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace iXFlight.Utils
{
    /// <summary>
    /// Turns a mouse drag into touch input, so a control that pans with touch (a ScrollViewer with
    /// a PanningMode) also pans when dragged with the mouse. One drag is tracked at a time.
    /// </summary>
    internal class MouseTouchDevice : TouchDevice
    {
        private static MouseTouchDevice _device;

        private Point _position;

        private MouseTouchDevice(int deviceId) : base(deviceId)
        {
        }

        public static void MouseDown(UIElement sender, MouseButtonEventArgs e)
        {
            // A new press ends a drag that was not closed.
            End();
            var source = PresentationSource.FromVisual(sender);
            if (source == null)
                return;

            _device = new MouseTouchDevice(e.MouseDevice.GetHashCode());
            _device.SetActiveSource(source);
            _device._position = e.GetPosition(null);
            _device.Activate();
            _device.ReportDown();
        }

        public static void MouseMove(UIElement sender, MouseEventArgs e)
        {
            if (_device == null || !_device.IsActive)
                return;

            _device._position = e.GetPosition(null);
            _device.ReportMove();
        }

        public static void MouseUp(UIElement sender, MouseButtonEventArgs e)
        {
            if (_device != null && _device.IsActive)
                _device._position = e.GetPosition(null);
            End();
        }

        public static void MouseLeave(UIElement sender, MouseEventArgs e)
        {
            End();
        }

        public static void LostMouseCapture(UIElement sender, MouseEventArgs e)
        {
            End();
        }

        private static void End()
        {
            if (_device == null)
                return;

            if (_device.IsActive)
            {
                _device.ReportUp();
                _device.Deactivate();
            }
            _device = null;
        }

        public override TouchPoint GetTouchPoint(IInputElement relativeTo)
        {
            // The position is kept relative to the root visual; other elements get it transformed.
            Point point = _position;
            if (relativeTo is Visual visual && ActiveSource?.RootVisual is Visual root && root.IsAncestorOf(visual))
                point = root.TransformToDescendant(visual).Transform(_position);

            return new TouchPoint(this, point, new Rect(point, new Size(1, 1)), TouchAction.Move);
        }

        public override TouchPointCollection GetIntermediateTouchPoints(IInputElement relativeTo)
        {
            return new TouchPointCollection();
        }
    }
}
