/*
 * Draws a time value as a bar along the control's height, with three marker lines at 10, 20 and 30
 * time units. The bar is anchored at the top when Upwards is true and at the bottom otherwise.
 * Time, Upwards and size changes all lead to Update, which scales the bar and marks against a full
 * scale of at least 40, and Update returns until the template parts are found.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace iXFlight.Controls
{
    class LineTimeIndicator : Control
    {
        #region override
        public LineTimeIndicator()
        {
            // OverrideMetadata may be called only once per type, so only the first instance
            // registers the default style key.
            if (!_isDefaultStyleOverridden)
            {
                DefaultStyleKeyProperty.OverrideMetadata(typeof(LineTimeIndicator), new FrameworkPropertyMetadata(typeof(LineTimeIndicator)));
                _isDefaultStyleOverridden = true;
            }
        }

        public override void OnApplyTemplate()
        {
            var wPanel = GetTemplateChild<Canvas>("canvas");
            _time10 = GetTemplateChild<Line>("time10");
            _time20 = GetTemplateChild<Line>("time20");
            _time30 = GetTemplateChild<Line>("time30");

            // _indicator is looked up last, and GetTemplateChild throws on a missing part. So a
            // non-null _indicator in Update means the three lines were found too.
            _indicator = GetTemplateChild<Rectangle>("indicator");

            OnTimeChange();
        }

        private T GetTemplateChild<T>(string name) where T : DependencyObject
        {
            var child = GetTemplateChild(name) as T;
            if (child == null)
            {
                throw new System.NullReferenceException(name);
            }

            return child;
        }
        #endregion
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(double), typeof(LineTimeIndicator), new PropertyMetadata(0.0, OnTimeChanged));
        public static readonly DependencyProperty UpwardsProperty = DependencyProperty.Register("Upwards", typeof(bool), typeof(LineTimeIndicator), new PropertyMetadata(false, OnUpwardsChanged));

        #region binding properties
        public double Time
        {
            get { return (double)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }
        private static void OnTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LineTimeIndicator)?.OnTimeChange();
        }

        public bool Upwards
        {
            get { return (bool)GetValue(UpwardsProperty); }
            set { SetValue(UpwardsProperty, value); }
        }
        private static void OnUpwardsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LineTimeIndicator)?.OnTimeChange();
        }
        #endregion

        private void OnTimeChange()
        {
            Update();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            Update();
            base.OnRenderSizeChanged(sizeInfo);
        }

        private void Update()
        {
            if (_indicator == null)
                return;

            // Full scale is 40, or Time itself when larger, so the bar never overflows. At
            // ActualHeight 200, Time 20 gives a bar of 100 and marks every 50. Time 80 fills the
            // bar to 200 and moves the marks to 25, 50 and 75. Negative Time yields a zero-height
            // bar.
            var maxTime = System.Math.Max(40.0, Time);
            var width = System.Math.Max(0.0, ActualHeight * Time / maxTime);
            _indicator.Height = width;
            double timeHeight;
            if (Upwards)
            {
                Canvas.SetTop(_indicator, 0);
                // Marks are measured down from the top edge at one, two and three times
                // timeHeight.
                timeHeight = ActualHeight * 10 / maxTime;
                _time10.Y1 = timeHeight;
                _time10.Y2 = timeHeight;
                _time20.Y1 = timeHeight * 2;
                _time20.Y2 = timeHeight * 2;
                _time30.Y1 = timeHeight * 3;
                _time30.Y2 = timeHeight * 3;
            }
            else
            {
                // For bottom anchoring, the bar's top is moved down so the bar ends at the bottom
                // edge, and the marks are measured up from that edge.
                Canvas.SetTop(_indicator, ActualHeight - width);
                timeHeight = ActualHeight * 10 / maxTime;
                _time10.Y1 = ActualHeight - timeHeight;
                _time10.Y2 = ActualHeight - timeHeight;
                _time20.Y1 = ActualHeight - timeHeight * 2;
                _time20.Y2 = ActualHeight - timeHeight * 2;
                _time30.Y1 = ActualHeight - timeHeight * 3;
                _time30.Y2 = ActualHeight - timeHeight * 3;
            }
        }

        Rectangle? _indicator = null;
        Line? _time10 = null;
        Line? _time20 = null;
        Line? _time30 = null;
        static bool _isDefaultStyleOverridden = false;
    }
}
