/*
 * Button that tells a long press apart from a click. A press starts a worker task that waits 500
 * ms, and if nothing cancels that wait it raises LongPress on the UI dispatcher. Click is passed
 * on only while _isPressed is still set, so a release after a long press raises no Click. Each
 * press replaces the token source, and release or click cancels it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Threading;

namespace iXFlight.Resources.CustomControls
{
    public class LongPressButton : Button
    {
        static LongPressButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LongPressButton), new FrameworkPropertyMetadata(typeof(LongPressButton)));
        }

        public event RoutedEventHandler LongPress;

        private bool _isPressed = false;
        private CancellationTokenSource _tokenSource;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            _isPressed = true;

            _tokenSource = new CancellationTokenSource();

            // Captured on the UI thread so the worker task can raise the event back on it.
            Dispatcher diapatcher = Dispatcher.CurrentDispatcher;
            Task.Factory.StartNew(() =>
            {
                // WaitOne returns true as soon as the token is cancelled, so only an uninterrupted
                // 500 ms wait reaches the long press.
                if (!_tokenSource.Token.WaitHandle.WaitOne(500))
                {
                    // Clearing the flag before raising LongPress makes the later OnClick swallow
                    // this press's click.
                    _isPressed = false;
                    diapatcher.Invoke(() => OnLongPress());
                }
            }, _tokenSource.Token);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Any release ends the press, including one outside the button that raises no Click.
            _tokenSource?.Cancel();

            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnClick()
        {
            if (_isPressed)
            {
                _isPressed = false;
                _tokenSource.Cancel();

                base.OnClick();
            }
        }

        protected void OnLongPress()
        {
            LongPress?.Invoke(this, new RoutedEventArgs());
        }
    }
}
