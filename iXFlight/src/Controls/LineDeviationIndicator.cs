/*
 * Shows a signed deviation as a bar growing from the control's centre, coloured green, orange or
 * red by how close it is to MaxDeviation. Correction text and an arrow appear on the left or the
 * right. OnApplyTemplate finds the template parts, collects the Line children of "indicators" as
 * ticks and builds a six-point polygon marker. Only then does it set _isInitialized, which gates
 * OnDeviationChange. OnRenderSizeChanged stores the new size, rebuilds the marker and ticks, and
 * calls OnDeviationChange, which rewrites only the marker's X coordinates.
 */
using P1Infrastructure.Logging;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace iXFlight.Controls
{
    class LineDeviationIndicator : Control
    {
        #region consts & readonlys
        private double _width = 400;
        private double _height = 30;
        private List<Ellipse> _leds = new List<Ellipse>();
        private List<Line> _scaleMarks = new List<Line>();

        public static readonly DependencyProperty MaxDeviationProperty;
        public static readonly DependencyProperty DeviationProperty;
        public static readonly DependencyProperty DeviationCorrectionTextProperty;
        public static readonly DependencyProperty DeviationFontSizeProperty;
        #endregion

        #region constructors

        /// <summary>
        /// Set only after every template part has been found. GetTemplateChild throws on a missing
        /// part, so a true value means the part fields below are all non-null.
        /// </summary>
        bool _isInitialized = false;
        Canvas _canvas;

        TextBlock _leftDeviation;
        TextBlock _rightDeviation;
        Image _leftArrow;
        Image _rightArrow;
        Polygon _marker;

        static LineDeviationIndicator()
        {
            // MaxDeviation defaults to 20 and DeviationFontSize to 24.
            MaxDeviationProperty = DependencyProperty.Register("MaxDeviation", typeof(double), typeof(LineDeviationIndicator), new PropertyMetadata(20.0, OnMaxDeviationChanged));
            DeviationProperty = DependencyProperty.Register("Deviation", typeof(double), typeof(LineDeviationIndicator), new PropertyMetadata(0.0, OnDeviationChanged));
            DeviationCorrectionTextProperty = DependencyProperty.Register("DeviationCorrectionText", typeof(string), typeof(LineDeviationIndicator), new PropertyMetadata("", OnDeviationCorrectionTextChanged));
            DeviationFontSizeProperty = DependencyProperty.Register("DeviationFontSize", typeof(double), typeof(LineDeviationIndicator), new PropertyMetadata(24.0, OnDeviationFontSizeChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(LineDeviationIndicator), new FrameworkPropertyMetadata(typeof(LineDeviationIndicator)));
        }
        #endregion

        public override void OnApplyTemplate()
        {
            _canvas = GetTemplateChild<Canvas>("indicators");
            // Line children of the canvas become ticks in child order, and that order decides
            // their slots and lengths in OnRenderSizeChanged.
            foreach (var item in _canvas.Children)
            {
                Line mark = item as Line;
                if (mark is not null)
                {
                    _scaleMarks.Add(mark);
                }
            }

            // deviation textblock
            _leftDeviation = GetTemplateChild<TextBlock>("LeftDeviationText");
            _rightDeviation = GetTemplateChild<TextBlock>("RightDeviationText");
            // Font size is copied here because OnDeviationFontSizeChange finds no text blocks if
            // the property changes before the template is applied.
            _rightDeviation.FontSize = DeviationFontSize;
            _leftDeviation.FontSize = DeviationFontSize;

            _leftArrow = GetTemplateChild<Image>("LeftArrow");
            _rightArrow = GetTemplateChild<Image>("RightArrow");

            // pointer marker
            _marker = GetTemplateChild<Polygon>("Marker");
            // The marker is a square of side _height. Points 0 and 3 are the midpoints of the left
            // and right edges, 1 and 2 the top corners, and 5 and 4 the bottom corners. Splitting
            // each vertical edge at its midpoint lets OnDeviationChange pull that point inward.
            // Before any resize, _height is still 30.
            var height = _height;
            var width = _height;
            var left = 0.0;
            var centerY = height / 2;
            _marker.Points.Clear();
            _marker.Points.Add(new System.Windows.Point(left, centerY));
            _marker.Points.Add(new System.Windows.Point(left, centerY - height / 2));
            _marker.Points.Add(new System.Windows.Point(left + width, centerY - height / 2));
            _marker.Points.Add(new System.Windows.Point(left + width, centerY));
            _marker.Points.Add(new System.Windows.Point(left + width, centerY + height / 2));
            _marker.Points.Add(new System.Windows.Point(left, centerY + height / 2));

            _isInitialized = true;

            OnDeviationChange();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            _width = sizeInfo.NewSize.Width;
            _height = sizeInfo.NewSize.Height;

            // resize pointer marker
            if (_marker != null)
            {
                // Rebuilt at the new height because the Y coordinates are set only here and in
                // OnApplyTemplate. OnDeviationChange below places the X coordinates again.
                var height = _height;
                var width = _height;
                var left = 0.0;
                var centerY = height /2;
                _marker.Points.Clear();
                _marker.Points.Add(new System.Windows.Point(left, centerY));
                _marker.Points.Add(new System.Windows.Point(left, centerY - height / 2));
                _marker.Points.Add(new System.Windows.Point(left + width, centerY - height / 2));
                _marker.Points.Add(new System.Windows.Point(left + width, centerY));
                _marker.Points.Add(new System.Windows.Point(left + width, centerY + height / 2));
                _marker.Points.Add(new System.Windows.Point(left, centerY + height / 2));
            }
            // resize tick placement
            if (_scaleMarks.Count > 0)
            {
                var thickness = _scaleMarks[0].StrokeThickness;
                // Ticks are spaced in Count + 1 equal gaps. Even-index ticks are inset 5 from top
                // and bottom and odd-index ticks 8, so 7 ticks at width 400 sit every 50 from x =
                // 50.
                var separation = _width / (_scaleMarks.Count + 1);
                var left = separation;

                var evenTickHeight = 5.0;   // top, bottom
                var oddTickHeight = 8.0;   // middle

                var idx = 0;
                foreach (var t in _scaleMarks)
                {
                    t.X1 = 0;
                    t.X2 = 0;
                    t.Y1 = 0 + (idx + 1) % 2 * evenTickHeight + idx % 2 * oddTickHeight;
                    t.Y2 = _height - t.Y1;
                    Canvas.SetLeft(t, left + separation * idx);
                    idx += 1;
                }

                
            }

            OnDeviationChange();
            base.OnRenderSizeChanged(sizeInfo);
        }

        #region binding properties

        public double MaxDeviation
        {
            get { return (double)GetValue(MaxDeviationProperty); }
            set { SetValue(MaxDeviationProperty, value); }
        }
        private static void OnMaxDeviationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LineDeviationIndicator)?.OnDeviationChange();
        }

        public double Deviation
        {
            get { return (double)GetValue(DeviationProperty); }
            set { SetValue(DeviationProperty, value); }
        }
        private static void OnDeviationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LineDeviationIndicator)?.OnDeviationChange();
        }

        public string DeviationCorrectionText
        {
            get { return (string)GetValue(DeviationCorrectionTextProperty); }
            set { SetValue(DeviationCorrectionTextProperty, value); }
        }
        private static void OnDeviationCorrectionTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LineDeviationIndicator)?.OnDeviationCorrectionTextChange();
        }

        private static void OnDeviationFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LineDeviationIndicator)?.OnDeviationFontSizeChange();
        }
        public double DeviationFontSize
        {
            get { return (double)GetValue(DeviationFontSizeProperty); }
            set { SetValue(DeviationFontSizeProperty, value); }
        }

        #endregion

        #region change methods
        public void OnDeviationChange()
        {
            // Property callbacks before the template is complete return here, so the marker and
            // text fields are never used while null.
            if (!_isInitialized)
                return;

            var deviation = Deviation;
            var deadZone = 1.0;
            // Within the dead zone, −1 < Deviation < 1, the texts and arrows are hidden. A
            // positive deviation shows the left text and arrow, a negative one the right pair.
            // Hidden keeps their layout space.
            if (deviation < deadZone && deviation > -deadZone)
            {
                _rightDeviation.Visibility = System.Windows.Visibility.Hidden;
                _leftDeviation.Visibility = System.Windows.Visibility.Hidden;
                _rightArrow.Visibility = System.Windows.Visibility.Hidden;
                _leftArrow.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (deviation > 0)
            {
                _rightDeviation.Visibility = System.Windows.Visibility.Hidden;
                _leftDeviation.Visibility = System.Windows.Visibility.Visible;
                _rightArrow.Visibility = System.Windows.Visibility.Hidden;
                _leftArrow.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _rightDeviation.Visibility = System.Windows.Visibility.Visible;
                _leftDeviation.Visibility = System.Windows.Visibility.Hidden;
                _rightArrow.Visibility = System.Windows.Visibility.Visible;
                _leftArrow.Visibility = System.Windows.Visibility.Hidden;
            }

            // Both text blocks get the current correction text on every update, whichever one is
            // visible.
            _rightDeviation.Text = DeviationCorrectionText;
            _leftDeviation.Text = DeviationCorrectionText;

            // The bar starts at the centre. left is the far-edge distance, clamped to [_height /
            // 2, _width / 2]; actualLeft is half a height shorter, with the same clamp; right is
            // how far the opposite edge reaches back past the centre.
            var initialLeft = _width / 2;
            // Example with width 400, height 30, MaxDeviation 20 and Deviation 10: distance = 10 ·
            // 200 / 20 = 100, left = 100, actualLeft = 85 and right = max(30 − 85, 0) = 0. Points
            // 2 and 4 sit at x = 300, point 3 at 285, and points 0, 1 and 5 at the centre, 200.
            var distance = System.Math.Abs(Deviation) * (_width / 2) / MaxDeviation;
            var deadZoneMarker = _height /2;
            var maxMarker = _width / 2;
            var left = distance;
            left = System.Math.Max(left, deadZoneMarker);
            left = System.Math.Min(left, maxMarker);
            var actualLeft = left - _height / 2;
            actualLeft = System.Math.Max(actualLeft, deadZoneMarker);
            actualLeft = System.Math.Min(actualLeft, maxMarker);
            // Small deviations keep a minimum size across the centre. At Deviation 0, left and
            // actualLeft clamp to 15 and right = 15, so the else branch draws a rectangle from 185
            // to 215 with all right-side points at 215.
            var right = System.Math.Max(_height - actualLeft, 0.0);
            // The sign test uses the raw Deviation, while distance used its absolute value; zero
            // and negative deviations share the else branch.
            if (deviation > 0)
            {
                var point3 = _marker.Points[3];
                point3.X = initialLeft + actualLeft;
                _marker.Points[3] = point3;
                var point2 = _marker.Points[2];
                point2.X = initialLeft + left;
                _marker.Points[2] = point2;
                var point4 = _marker.Points[4];
                point4.X = initialLeft + left;
                _marker.Points[4] = point4;

                var point0 = _marker.Points[0];
                point0.X = initialLeft - right;
                _marker.Points[0] = point0;
                var point1 = _marker.Points[1];
                point1.X = initialLeft - right;
                _marker.Points[1] = point1;
                var point5 = _marker.Points[5];
                point5.X = initialLeft - right;
                _marker.Points[5] = point5;
            }
            else
            {
                var point0 = _marker.Points[0];
                point0.X = initialLeft - actualLeft;
                _marker.Points[0] = point0;
                var point1 = _marker.Points[1];
                point1.X = initialLeft - left;
                _marker.Points[1] = point1;
                var point5 = _marker.Points[5];
                point5.X = initialLeft - left;
                _marker.Points[5] = point5;

                var point3 = _marker.Points[3];
                point3.X = initialLeft + right;
                _marker.Points[3] = point3;
                var point2 = _marker.Points[2];
                point2.X = initialLeft + right;
                _marker.Points[2] = point2;
                var point4 = _marker.Points[4];
                point4.X = initialLeft + right;
                _marker.Points[4] = point4;
            }

            // Colour bands by |Deviation|: red at MaxDeviation or beyond, orange above 70 % of it,
            // green otherwise. With MaxDeviation 20, 20 and up is red and above 14 orange. Brushes
            // are looked up by key in the application resources on each update.
            var deviationAbs = System.Math.Abs(Deviation);
            if (deviationAbs >= MaxDeviation)
            {
                _marker.Fill = Application.Current.Resources["RedBrush"] as SolidColorBrush;
            }
            else if (deviationAbs > 7 * MaxDeviation / 10)
            {
                _marker.Fill = Application.Current.Resources["OrangeBrush"] as SolidColorBrush;
            }
            else
            {
                _marker.Fill = Application.Current.Resources["GreenBrush"] as SolidColorBrush;
            }
        }

        public void OnDeviationCorrectionTextChange()
        {
        }

        public void OnDeviationFontSizeChange()
        {
            // The null checks cover a font size change before the template supplies the text
            // blocks; OnApplyTemplate copies the value in that case.
            if (_rightDeviation != null)
            {
                _rightDeviation.FontSize = DeviationFontSize;
            }
            if (_leftDeviation != null)
            {
                _leftDeviation.FontSize = DeviationFontSize;
            }
        }
        #endregion

        #region helper function

        private T GetTemplateChild<T>(string name) where T : DependencyObject
        {
            // A missing or wrongly typed part throws NullReferenceException naming the part, so
            // OnApplyTemplate stops before _isInitialized is set.
            var child = GetTemplateChild(name) as T;
            if (child == null)
            {
                throw new System.NullReferenceException(name);
            }

            return child;
        }

        #endregion
    }
}
