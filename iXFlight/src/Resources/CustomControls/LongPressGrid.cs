/*
 * Grid that raises LongPress when the left button is held for 500 ms without moving more than 8
 * units on either axis. A press marks the event handled, records the point and starts a worker
 * task that waits on a fresh token. Moving too far or releasing clears _isMouseDown and cancels
 * that wait. LongPress is raised through the dispatcher captured when the press began.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace iXFlight.Resources.CustomControls
{
    internal class LongPressGrid : Grid
    {
        static LongPressGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LongPressGrid),
                new FrameworkPropertyMetadata(typeof(LongPressGrid)));
        }

        public event RoutedEventHandler LongPress;

        private CancellationTokenSource _tokenSource;
        private bool _isMouseDown;
        private Point _mouseDownPoint;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Handling the press stops it from routing further while it may still become a long
            // press.
            e.Handled = true;

            _mouseDownPoint = e.GetPosition(this);
            _isMouseDown = true;

            _tokenSource = new CancellationTokenSource();

            Dispatcher diapatcher = Dispatcher.CurrentDispatcher;
            Task.Factory.StartNew(() =>
            {
                // _isMouseDown is checked again because a move or release clears it as well as
                // cancelling the token.
                if (!_tokenSource.Token.WaitHandle.WaitOne(500) && _isMouseDown)
                {
                    diapatcher.Invoke(() => OnLongPress());
                }
            }, _tokenSource.Token);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var position = e.GetPosition(this);

            // From a press at (10,10), a move to (19,12) is 9 units on X and ends the press, while
            // a move to (15,14) stays inside and is marked handled.
            if (Math.Abs(position.X - _mouseDownPoint.X) > 8 || Math.Abs(position.Y - _mouseDownPoint.Y) > 8)
            {
                _isMouseDown = false;
                if (_tokenSource != null)
                {
                    _tokenSource.Cancel();
                }
                // Once the press is abandoned, the move is left unhandled so other listeners still
                // receive it.
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            _isMouseDown = false;
            // The release is left unhandled so other listeners still receive it.
            e.Handled = false;
            if (_tokenSource != null)
            {
                _tokenSource.Cancel();
            }
        }

        protected void OnLongPress()
        {
            LongPress?.Invoke(this, new RoutedEventArgs());
        }
    }
}
