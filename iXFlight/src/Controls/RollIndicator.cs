/*
 * Draws a roll scale as an arc with ticks at 0, ±5, ±10, ±15 and ±20 degrees, plus a pair of
 * pointers, and turns the canvas held in _indicatorTopCanvas by the control's Value, limited to
 * ±25 degrees. OnApplyTemplate fetches the named template parts and lays them out with a fixed
 * design size. OnRenderSizeChanged then fits the arc to the real size and moves the rotation
 * pivot. OnValueChanged only rewrites the angle of the shared RotateTransform. All of these share
 * the pivot _center and that transform, so a new Value shows on screen only once the template has
 * been applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace iXFlight.Controls
{
     /// <summary>
     /// RangeBase supplies Value, Minimum and Maximum, and calls OnValueChanged whenever Value
     /// changes.
     /// </summary>
     public class RollIndicator : RangeBase
    {
        static RollIndicator()
        {
            // Makes WPF look up the default style, and so the template, under the RollIndicator
            // type key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RollIndicator), new FrameworkPropertyMetadata(typeof(RollIndicator)));
        }

        /// <summary>
        /// Text property with default "angle"; no code in this class reads it.
        /// </summary>
        public static readonly DependencyProperty AngleTextProperty = DependencyProperty.Register("AngleText", typeof(string), typeof(RollIndicator), new PropertyMetadata("angle"));

        /// <summary>
        /// Pivot for every tick rotation and for the roll rotation; each layout method sets it
        /// before it builds any transform.
        /// </summary>
        private Point _center;  // the center of the attitude indicator

        private Rectangle _frame;       // the frame around the attitude indicator
        private Line _tick0;            // small tick at the center of rotation (when the wings are level)
        private Line _tickRight5;       // small tick at 5 ° to the right of the center
        private Line _tickRight10;      // small tick at 10 ° to the right of the center
        private Line _tickRight15;      // small tick at 15 ° to the right of the center
        private Line _tickRight20;      // small tick at 20 ° to the right of the center
        private Line _tickLeft5;       // small tick at 5 ° to the left of the center
        private Line _tickLeft10;      // small tick at 10 ° to the left of the center
        private Line _tickLeft15;      // small tick at 15 ° to the left of the center
        private Line _tickLeft20;      // small tick at 20 ° to the left of the center

        private Ellipse _circle;        // the circle

        private Path _indicatorTop;           // the top pointer
        private Path _indicatorBottom;        // the bottom pointer
        private Canvas _indicatorTopCanvas;
        private Canvas _indicatorBottomCanvas;

        /// <summary>
        /// Multiplier from roll degrees to drawn degrees; at 1, a 10° roll turns the pointer canvas
        /// by 10°.
        /// </summary>
        private double _angleScale = 1; // attitude scale
        /// <summary>
        /// Displayed angles are clamped to ±25, even though Value may range over ±180.
        /// </summary>
        private const double _maxAngle = 25;  // maximum displayed roll angle

        private double _rollAngle; // the displayed roll angle
        /// <summary>
        /// The single instance whose Angle OnValueChanged updates; any code that replaces it must
        /// assign it to the canvas again.
        /// </summary>
        private RotateTransform _rollTransform; // the rotation transformation applied to the rotating part of the instrument


        public override void OnApplyTemplate()
        {
            // Value can hold any roll from -180 to 180; only the drawn angle is limited further.
            Maximum = 180;
            Minimum = - 180;

            _frame = GetTemplateChild<Rectangle>("Frame");
           
            _tick0 = GetTemplateChild<Line>("Tick0");
            
            _tickLeft5 = GetTemplateChild<Line>("TickLeft5");
            _tickLeft10 = GetTemplateChild<Line>("TickLeft10");
            _tickLeft15 = GetTemplateChild<Line>("TickLeft15");
            _tickLeft20 = GetTemplateChild<Line>("TickLeft20");

            _tickRight5 = GetTemplateChild<Line>("TickRight5");
            _tickRight10 = GetTemplateChild<Line>("TickRight10");
            _tickRight15 = GetTemplateChild<Line>("TickRight15");
            _tickRight20 = GetTemplateChild<Line>("TickRight20");
            _circle = GetTemplateChild<Ellipse>("Circle");
            
            // Fixed design values (circle diameter 1000, pivot at (300, 520)) that hold only until
            // the first size change recomputes them.
            int d = 500;  //  because the design is fixed, we know the size of the indicator

            int y_offset = 20;
            _circle.Height = d * 2;
            _circle.Width = d * 2;
            _circle.Margin = new System.Windows.Thickness { Left = 0, Top = y_offset, Bottom = 0, Right = 0 };
            _center = new Point(300, d + y_offset);

            // With y_offset at 28, the 5° and 15° ticks run from y 15 to 33, the 10° and 20° ticks
            // from 3 to 33, and the centre tick from -2 to 33.
            y_offset += 8;
            var ytick1 = y_offset - 13;
            var ytick2 = y_offset - 25;
            var ypointer = y_offset - 30;
            _tick0.Y1 = ypointer;
            _tickLeft5.Y1 = ytick1;
            _tickLeft10.Y1 = ytick2;
            _tickLeft15.Y1 = ytick1;
            _tickLeft20.Y1 = ytick2;
            _tickRight5.Y1 = ytick1;
            _tickRight10.Y1 = ytick2;
            _tickRight15.Y1 = ytick1;
            _tickRight20.Y1 = ytick2;
            y_offset += 5;
            _tick0.Y2 = y_offset;
            _tickLeft5.Y2 = y_offset;
            _tickLeft10.Y2 = y_offset;
            _tickLeft15.Y2 = y_offset;
            _tickLeft20.Y2 = y_offset;
            _tickRight5.Y2 = y_offset;
            _tickRight10.Y2 = y_offset;
            _tickRight15.Y2 = y_offset;
            _tickRight20.Y2 = y_offset;
            

            // Each tick starts as the same vertical line and is turned about the pivot, so it
            // lands on the arc at its angle.
            _tickLeft5.RenderTransform = new RotateTransform(-5 * _angleScale, _center.X, _center.Y);
            _tickLeft10.RenderTransform = new RotateTransform(-10 * _angleScale, _center.X, _center.Y);
            _tickLeft15.RenderTransform = new RotateTransform(-15 * _angleScale, _center.X, _center.Y);
            _tickLeft20.RenderTransform = new RotateTransform(-20 * _angleScale, _center.X, _center.Y);
            _tickRight5.RenderTransform = new RotateTransform(5 * _angleScale, _center.X, _center.Y);
            _tickRight10.RenderTransform = new RotateTransform(10 * _angleScale, _center.X, _center.Y);
            _tickRight15.RenderTransform = new RotateTransform(15 * _angleScale, _center.X, _center.Y);
            _tickRight20.RenderTransform = new RotateTransform(20 * _angleScale, _center.X, _center.Y);

            _indicatorBottomCanvas = GetTemplateChild<Canvas>("IndicatorTopCanvas");
            _indicatorBottom = GetTemplateChild<Path>("IndicatorBottom");
            var width = _indicatorBottom.Width;
            // Turns the path half a turn about (width/2, width/2), so this pointer faces the other
            // way.
            _indicatorBottom.RenderTransform = new RotateTransform(180, width / 2, width / 2);

            _indicatorTopCanvas = GetTemplateChild<Canvas>("IndicatorBottomCanvas");
            _indicatorTop = GetTemplateChild<Path>("IndicatorTop");

            // The roll angle stored before the template existed is applied here.
            _rollTransform = new RotateTransform(_rollAngle, _center.X, _center.Y);

            _indicatorTopCanvas.RenderTransform = _rollTransform;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            var W = sizeInfo.NewSize.Width;
            var H = sizeInfo.NewSize.Height;


            var margin_top = 20;
            var margin_left= 15;
            // The arc height is 1.1 times the space below the top margin, and the chord is the
            // width less both side margins.
            var r = (H - margin_top) * 1.1;
            var chord = W - margin_left * 2;
            var cx = W / 2;
            // The radius of a circle through the chord ends with that arc height: for W 330 and H
            // 120, r is 110, chord 300, R about 157.27, and the pivot is about (165, 167.27).
            var R = chord * chord / (8 * r) + r / 2;
            var cy = H - r + R;
            _center = new Point(cx, cy);
            _circle.Height = R * 2;
            _circle.Width = R * 2;
            _circle.Margin = new Thickness { Left = 0, Top = margin_top, Bottom = 0, Right = 0 };
            // Both pointers are centred horizontally; the bottom one sits its own width above the
            // top margin, and the top one sits 4 below it.
            var width = _indicatorBottom.Width;
            Canvas.SetLeft(_indicatorBottom, (W - width) / 2);
            Canvas.SetTop(_indicatorBottom, margin_top - width);
            Canvas.SetLeft(_indicatorTop, (W - width) / 2);
            Canvas.SetTop(_indicatorTop, margin_top + 4);
            
            // A new transform is built because the pivot moved; it is assigned to the canvas again
            // so that later value changes reach it.
            _rollTransform = new RotateTransform(_angleScale * _rollAngle, _center.X, _center.Y);
            _indicatorTopCanvas.RenderTransform = _rollTransform;

            // Every tick is reset to the vertical line x = W/2 before its rotation about the new
            // pivot.
            var center = W / 2;
            _tick0.X1 = center;
            _tick0.X2 = center;
            _tickLeft5.X1 = center;
            _tickLeft5.X2 = center;
            _tickLeft5.RenderTransform = new RotateTransform(-5 * _angleScale, _center.X, _center.Y);
            _tickLeft10.X1 = center;
            _tickLeft10.X2 = center;
            _tickLeft10.RenderTransform = new RotateTransform(-10 * _angleScale, _center.X, _center.Y);
            _tickLeft15.X1 = center;
            _tickLeft15.X2 = center;
            _tickLeft15.RenderTransform = new RotateTransform(-15 * _angleScale, _center.X, _center.Y);
            _tickLeft20.X1 = center;
            _tickLeft20.X2 = center;
            _tickLeft20.RenderTransform = new RotateTransform(-20 * _angleScale, _center.X, _center.Y);
            _tickRight5.X1 = center;
            _tickRight5.X2 = center;
            _tickRight5.RenderTransform = new RotateTransform(5 * _angleScale, _center.X, _center.Y);
            _tickRight10.X1 = center;
            _tickRight10.X2 = center;
            _tickRight10.RenderTransform = new RotateTransform(10 * _angleScale, _center.X, _center.Y);
            _tickRight15.X1 = center;
            _tickRight15.X2 = center;
            _tickRight15.RenderTransform = new RotateTransform(15 * _angleScale, _center.X, _center.Y);
            _tickRight20.X1 = center;
            _tickRight20.X2 = center;
            _tickRight20.RenderTransform = new RotateTransform(20 * _angleScale, _center.X, _center.Y);
            
            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// Every named part is required: a missing part, or one of the wrong type, throws a
        /// NullReferenceException that carries the part name.
        /// </summary>
        private T GetTemplateChild<T>(string name) where T : DependencyObject
        {
            var child = GetTemplateChild(name) as T;
            if (child == null)
            {
                throw new System.NullReferenceException(name);
            }
            return child;
        }


        /// <summary>
        /// The Value property keeps the unclamped number; only the drawn angle is clamped, so a
        /// Value of 40 draws 25 and -30 draws -25.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            _rollAngle = newValue;

            // maximum is bounded
            if (_rollAngle < -_maxAngle)
                _rollAngle = -_maxAngle;
            else if (_rollAngle > +_maxAngle)
                _rollAngle = +_maxAngle;

            // Before the template is applied, the angle is only stored; OnApplyTemplate picks it
            // up when it builds the transform.
            if (_rollTransform != null)
                _rollTransform.Angle = _angleScale * _rollAngle;
        }

        /// <summary>
        /// CLR wrapper around AngleTextProperty, so bindings and styles go through the dependency
        /// property system.
        /// </summary>
        public string AngleText
        {
            get { return (string)GetValue(AngleTextProperty); }
            set { SetValue(AngleTextProperty, value); }
        }

    }

}
