/*
 * Drives a zoomable, pannable image view. SelectSource builds a ViewerBase around the chosen
 * source with callbacks back into this model. Mouse, wheel, key and size events then change its
 * zoom, position and view size before calling Update. ViewerBase answers through NotifyBitmap1,
 * NotifyBitmap2 and NotifyClippings, which turn its RGB24 buffers into ImageSources and raise
 * property changes for the bound view. Most handlers return early until Ready holds, meaning the
 * view has a nonzero size and a source is selected.
 */
using Caliburn.Micro;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace iXFlight.ImageSDK.Viewer
{
    internal class ViewerViewModel : Screen
    {
        public delegate void BitmapReceived(ViewerBitmap bitmap);

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event BitmapReceived OnBitmapReceived = (a) => { };

        ViewerBase _base;
        bool _mouseDown;
        Point _mouseDownPosition;
        /// <summary>
        /// Set when a new source is chosen, so the next size change with a ready view zooms out to
        /// fit, and does so once.
        /// </summary>
        bool _signalZoomOut;
        readonly int _margin;

        public FrameRateViewModel FrameRateViewModel { get; } = new();

        /// <summary>
        /// Each zoom step multiplies or divides the zoom by this factor.
        /// </summary>
        readonly double _zoomAmount = 1.3;

        public ViewerViewModel(int margin)
        {
            _margin = margin;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            if (Application.Current.MainWindow is not null)
            {
                // Removing before adding keeps a repeated view load from subscribing the handlers
                // twice. They are hooked on the main window so a drag that leaves the view still
                // ends on release.
                Application.Current.MainWindow.MouseUp -= OnMouseUp;
                Application.Current.MainWindow.MouseMove -= OnMouseMove;
                Application.Current.MainWindow.MouseUp += OnMouseUp;
                Application.Current.MainWindow.MouseMove += OnMouseMove;
            }

            OnSizeChanged();
        }

        public void SelectSource(ViewerSource source)
        {
            if (source != null)
            {
                Reset();
                _base = new ViewerBase(source, NotifyBitmap1, NotifyBitmap2, NotifyClippings, UseFullView) { Margin = _margin };
                _signalZoomOut = true;
                // If the view has no size yet, the pending zoom-out waits for a later
                // OnSizeChanged.
                if (ViewReady)
                    OnSizeChanged();

                FrameRateVisible = source.IsVideo;
                NotifyOfPropertyChange("FrameRateVisible");
            }
            else if (_base != null)
            {
                Reset();
            }
        }

        public void OnSizeChanged()
        {
            // A resize cancels any drag in progress.
            _mouseDown = false;

            if (!Ready)
                return;

            var pointPixelSize = PointPixelSize;

            // The view size is in device pixels: the view's device-independent size times the DPI
            // scale, so 800 wide at 144 DPI gives 1200.
            _base.ViewSize.Width = (int)(Size.Width * pointPixelSize.Width);
            _base.ViewSize.Height = (int)(Size.Height * pointPixelSize.Height);

            if (_signalZoomOut)
            {
                _signalZoomOut = false;
                _base.ZoomOut();
            }

            _base.Update();
        }

        void Reset()
        {
            // Disposes the current ViewerBase and clears both images, then raises notifications so
            // the view drops them.
            _base?.Dispose();
            Source = null;
            Source2 = null;
            _base = null;
            _mouseDown = false;
            NotifyOfPropertyChange(nameof(Source));
            NotifyOfPropertyChange(nameof(Source2));
            NotifyOfPropertyChange(nameof(Clipping));
            NotifyOfPropertyChange(nameof(Clipping2));
        }

        private Size PointPixelSize
        {
            get
            {
                // Reads the screen DPI through a desktop Graphics object; 96 DPI gives a scale of
                // 1.
                using (var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                {
                    return new Size(g.DpiX / 96.0, g.DpiY / 96.0);
                }
            }
        }

        public bool UseFullView { get; set; }

        public void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var shape = sender as Rectangle;
            _mouseDown = true;
            _mouseDownPosition = e.GetPosition(GetView() as IInputElement);
        }

        public void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = false;
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!Ready)
                return;

            if (_mouseDown)
            {
                var shape = sender as Rectangle;
                var mousePosition = e.GetPosition(GetView() as IInputElement);
                // The move is measured from the last position, not from the press point, so each
                // event pans only by the new delta, given as a fraction of the view size.
                var move = mousePosition - _mouseDownPosition;
                _mouseDownPosition = mousePosition;

                if (move.X != 0 || move.Y != 0)
                {
                    _base.Move(move.X / Size.Width, move.Y / Size.Height);
                    _base.Update();
                }
            }
        }

        public void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!Ready)
                return;

            DoZoom(e.Delta > 0 ? _zoomAmount : 1 / _zoomAmount);
        }

        public void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!Ready)
                return;

            if (e.Key == Key.OemPlus)
                DoZoom(_zoomAmount);
            else if (e.Key == Key.OemMinus)
                DoZoom(1 / _zoomAmount);
        }

        void DoZoom(double scale)
        {
            // Zoom is capped at 4 but has no lower bound here.
            _base.Zoom = Math.Min(_base.Zoom * scale, 4);
            _base.UseFullView = true;
            _base.Update();
        }

        public void OnDoubleClick(object sender, MouseButtonEventArgs args)
        {
            if (!Ready)
                return;

            var imagePoint = args.GetPosition(GetView() as IInputElement);
            // doubleClickLevel counts the zoom steps between the zoom-out level and 1, and the
            // threshold lies halfway in steps. For example, a zoom-out level of 1/1.69 is two
            // steps, so the threshold is 1/1.69 × 1.3 ≈ 0.77. At or below it, the clicked point is
            // centred at zoom 1; above it, the view zooms out.
            var doubleClickLevel = Math.Log(1 / _base.ZoomOutZoomLevel) / Math.Log(_zoomAmount);
            var zoomScale = _base.ZoomOutZoomLevel * Math.Pow(_zoomAmount, doubleClickLevel / 2);

            if (_base.Zoom <= zoomScale)
            {
                _base.CenterViewPosition(imagePoint.X / Size.Width, imagePoint.Y / Size.Height);
                _base.Zoom = 1;
            }
            else
            {
                _base.ZoomOut();
            }

            _base.UseFullView = true;
            _base.Update();
        }

        void NotifyBitmap1()
        {
            if (Ready && _base.Bitmap != null)
            {
                var bitmap = _base.Bitmap;
                OnBitmapReceived(bitmap);

                // Wraps the buffer as a 96 DPI RGB24 bitmap; the frame rate counter ticks only for
                // the first image.
                Source = BitmapSource.Create(bitmap.Size.Width, bitmap.Size.Height, 96, 96, PixelFormats.Rgb24, null, bitmap.Data, bitmap.Stride);
                FrameRateViewModel.Tick();
            }
            else
            {
                Source = null;
            }
            NotifyOfPropertyChange(nameof(Source));
        }

        void NotifyBitmap2()
        {
            if (Ready && _base.Bitmap2 != null)
            {
                var bitmap = _base.Bitmap2;
                OnBitmapReceived(bitmap);

                Source2 = BitmapSource.Create(bitmap.Size.Width, bitmap.Size.Height, 96, 96, PixelFormats.Rgb24, null, bitmap.Data, bitmap.Stride);
            }
            else
            {
                Source2 = null;
            }
            NotifyOfPropertyChange(nameof(Source2));
        }

        void NotifyClippings()
        {
            NotifyOfPropertyChange(nameof(Clipping));
            NotifyOfPropertyChange(nameof(Clipping2));
        }

        public ViewerSource ViewerSource => _base?.Source;

        public ImageSource Source { get; private set; }

        /// <summary>
        /// Clippings read as a zero Rect while no source is selected.
        /// </summary>
        public Rect Clipping => _base != null ? _base.Clipping : default;

        public ImageSource Source2 { get; private set; }

        public Rect Clipping2 => _base != null ? _base.Clipping2 : default;

        public Rotation ImageRotation
        {
            // Needs a selected source, since _base is null before SelectSource.
            get => _base.ImageRotation;
            set => _base.ImageRotation = value;
        }

        public bool FrameRateVisible { get; private set; }

        public ViewerView View => GetView() as ViewerView;

        public Size Size => new(View.ActualWidth, View.ActualHeight);

        public bool ViewReady => GetView() != null && Size.Width > 0 && Size.Height > 0;

        public bool Ready => ViewReady && _base != null;
    }
}
