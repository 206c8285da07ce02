/*
 * Shows deviation as a row of circular LEDs on the template canvas "indicators". The row holds an
 * odd count, 2 · NoOfLeds + 1, with a larger centre LED and a vertical tick at the middle.
 * OnApplyTemplate adds the tick and builds the LEDs through AddLeds, and OnRenderSizeChanged
 * re-spaces them for the new size. OnDeviationChange fills the run of LEDs between the centre and
 * the Deviation position, and changing NoOfLeds tears down and rebuilds the row. _width and
 * _height start at 400 × 30 and only OnRenderSizeChanged replaces them, so the first build uses
 * those values.
 */
using P1Infrastructure.Logging;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace iXFlight.Controls
{
    class LedIndicator : Control
    {
        #region consts & readonlys
        private double _width = 400;
        private double _height = 30;
        private List<Ellipse> _leds = new List<Ellipse>();
        /// <summary>
        /// Replaced by 2 · NoOfLeds + 1 in OnApplyTemplate and OnNoOfLedsChange. Every LED loop and
        /// the deviation scale read this value, not NoOfLeds.
        /// </summary>
        private int _noOfLeds = 10;

        private SolidColorBrush _greenBrush = new SolidColorBrush { Color = Colors.Green };
        private SolidColorBrush _yellowBrush = new SolidColorBrush { Color = Colors.Orange };
        private SolidColorBrush _blackBrush = new SolidColorBrush { Color = Colors.Black };
        private SolidColorBrush _whiteBrush = new SolidColorBrush { Color = Colors.White };
        private SolidColorBrush _redBrush = new SolidColorBrush { Color = Colors.Red };

        private Line _middleTickMark;
        private Canvas _canvas;

        public static readonly DependencyProperty MaxDeviationProperty;
        public static readonly DependencyProperty DeviationProperty;
        public static readonly DependencyProperty NoOfLedsProperty;
        #endregion

        #region constructors

        /// <summary>
        /// Registers the properties and the default style key once for the type. With the default
        /// NoOfLeds of 10, the control draws 21 LEDs.
        /// </summary>
        static LedIndicator()
        {
            MaxDeviationProperty = DependencyProperty.Register("MaxDeviation", typeof(double), typeof(LedIndicator), new PropertyMetadata(20.0, OnMaxDeviationChanged));
            DeviationProperty = DependencyProperty.Register("Deviation", typeof(double), typeof(LedIndicator), new PropertyMetadata(0.0, OnDeviationChanged));
            NoOfLedsProperty = DependencyProperty.Register("NoOfLeds", typeof(int), typeof(LedIndicator), new PropertyMetadata(10, OnNoOfLedsChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(LedIndicator), new FrameworkPropertyMetadata(typeof(LedIndicator)));
        }
        #endregion
        public override void OnApplyTemplate()
        {
            _canvas = GetTemplateChild<Canvas>("indicators");
            var tickHeight = 2;
            _middleTickMark = new Line()
            {
                X1 = 0,
                Y1 = 0,
                X2 = 0,
                Y2 = _height,
                Stroke = _blackBrush,
                StrokeThickness = tickHeight
            };
            _canvas.Children.Add(_middleTickMark);

            // Recomputed here so a NoOfLeds value set before the template existed takes effect,
            // since OnNoOfLedsChange could build nothing at that time.
            _noOfLeds = 2 * NoOfLeds + 1;
            AddLeds();
            OnDeviationChange();
        }

        #region local methods
        private void AddLeds()
        {
            // Before a template is applied there is no canvas, so no LEDs are created and _leds
            // stays empty.
            if (_canvas == null)
            {
                return;
            }

            var diameter = 16.0;
            var threshold = 3;
            // Example with the 400-wide default and 21 LEDs: ledWidth ≈ 19.05 and residualWidth is
            // zero up to rounding. So ledPositionsOffset ≈ (19.05 − 16) / 2 − 1 ≈ 0.52, and LED i
            // starts near i · 19.05 + 0.52.
            var ledWidth = _width / _noOfLeds;
            var residualWidth = _width - (ledWidth * _noOfLeds);
            var ledPositionsOffset = (ledWidth - diameter + residualWidth) / 2 - 1;

            for (int i = 0; i < _noOfLeds; i++)
            {
                var colorBrush = _greenBrush; //set led color
                // The three LEDs at each end get the _yellowBrush stroke and the rest get green.
                // OnDeviationChange later switches the two outermost LEDs between this brush and
                // red.
                if (i < threshold || i >= _noOfLeds - threshold)
                {
                    colorBrush = _yellowBrush;
                }

                var thickness = diameter;
                // Index (n − 1) / 2 is the centre of the odd-sized row, 10 of 21, and it is drawn
                // 1.3 times larger: 20.8 instead of 16.
                if (i == (_noOfLeds - 1) / 2)
                {
                    thickness *= 1.3;
                }
                _leds.Add(new Ellipse() { Height = thickness, Width = thickness, StrokeThickness = 2.0, Stroke = colorBrush });
                _canvas.Children.Add(_leds[i]);
                Canvas.SetTop(_leds[i], (_height - thickness) / 2);

                // A larger LED is shifted left by half its extra size so it stays centred on its
                // slot. The centre LED moves by (20.8 − 16) / 2 = 2.4, and its top is (30 − 20.8)
                // / 2 = 4.6.
                var left = i * ledWidth + ledPositionsOffset - (thickness - diameter) / 2;
                Canvas.SetLeft(_leds[i], left);
            }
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

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            _width = sizeInfo.NewSize.Width;
            _height = sizeInfo.NewSize.Height;

            var noOfLeds = _noOfLeds;

            // resize led placement
            if (noOfLeds > 0)
            {
                // The first LED's width is the base diameter, and each LED's own width centres it,
                // repeating the spacing AddLeds uses at the new size.
                var diameter = _leds[0].Width;
                var ledWidth = _width / noOfLeds;
                var residualWidth = _width - (ledWidth * noOfLeds);
                var ledPositionsOffset = (ledWidth - diameter + residualWidth) / 2 - 1;

                for (int i = 0; i < _noOfLeds; i++)
                {
                    var thickness = _leds[i].Width;
                    Canvas.SetTop(_leds[i], (_height - thickness) / 2);

                    var left = i * ledWidth + ledPositionsOffset - (thickness - diameter) / 2;
                    Canvas.SetLeft(_leds[i], left);
                }
            }

            if (_middleTickMark != null)
            {
                var tickThickness = _middleTickMark.StrokeThickness;
                // The middle tick is centred by subtracting its stroke width before halving.
                var left = (_width - tickThickness) / 2;
                Canvas.SetLeft(_middleTickMark, left);
            }
            base.OnRenderSizeChanged(sizeInfo);
        }
        #endregion

        #region binding properties

        public double MaxDeviation
        {
            get { return (double)GetValue(MaxDeviationProperty); }
            set { SetValue(MaxDeviationProperty, value); }
        }
        private static void OnMaxDeviationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LedIndicator)?.OnDeviationChange();
        }

        public double Deviation
        {
            get { return (double)GetValue(DeviationProperty); }
            set { SetValue(DeviationProperty, value); }
        }
        private static void OnDeviationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LedIndicator)?.OnDeviationChange();
        }

        public int NoOfLeds
        {
            get { return (int)GetValue(NoOfLedsProperty); }
            set
            {
                // Through this setter, values outside 3 to 10 are logged and dropped, which keeps
                // the row between 7 and 21 LEDs.
                if (value > 2 && value <= 10)
                {
                    SetValue(NoOfLedsProperty, value);
                }
                else
                {
                    Logger.LogWarning($"Illegal noOfLeds: {value}");
                }
            }
        }
        private static void OnNoOfLedsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LedIndicator)?.OnNoOfLedsChange();
        }
        #endregion

        #region change methods
        public void OnDeviationChange()
        {
            if (_leds.Count == 0)
                return;

            var deviation = this.Deviation;
            // Each LED step covers 2 · MaxDeviation / (n − 1) of deviation. With MaxDeviation 20
            // and 21 LEDs, interval is 2 and middle is 10.
            var interval = (MaxDeviation * 2) / (_noOfLeds - 1);
            var middle = (_noOfLeds - 1) / 2;
            var from = middle;
            var to = middle;

            // Deviation becomes a signed step count from the centre, and Math.Round by default
            // rounds halves to even. Deviation 5 gives round(2.5) = 2 and lights LEDs 10 to 12;
            // −25 gives −12 and lights 0 to 10.
            var added = (int)System.Math.Round(deviation / interval);
            if (added > 0)
            {
                to = added + middle;
            }
            else if (added < 0)
            {
                from = added + middle;
            }

            // A step count past the last LED on a side turns that outermost LED red; otherwise it
            // goes back to the _yellowBrush stroke, so the colour follows each update. In the −25
            // example, LED 0 turns red.
            if (added > middle)
            {
                _leds[_noOfLeds - 1].Stroke = _redBrush;
            }
            else
            {
                _leds[_noOfLeds - 1].Stroke = _yellowBrush;
            }

            if (added < -middle)
            {
                _leds[0].Stroke = _redBrush;
            }
            else
            {
                _leds[0].Stroke = _yellowBrush;
            }

            // Lit LEDs are filled with their own stroke colour and the rest with white. from may
            // fall below 0 and to may exceed n − 1; the loop then simply fills up to the ends.
            for (int i = 0; i < _noOfLeds; i++)
            {
                if (i >= from && i <= to)
                {
                    _leds[i].Fill = _leds[i].Stroke;
                }
                else
                {
                    _leds[i].Fill = _whiteBrush;
                }
            }
        }

        /// <summary>
        /// Before a template exists, _leds is empty and _canvas is null, so only _noOfLeds changes
        /// and the build and recolour steps return early. Otherwise the old ellipses are removed
        /// from the canvas before the list is cleared, so none stay drawn.
        /// </summary>
        public void OnNoOfLedsChange()
        {
            _noOfLeds = 2 * NoOfLeds + 1; // odd number
            foreach (Ellipse led in _leds)
            {
                _canvas.Children.Remove(led);
            }
            _leds.Clear();
            AddLeds();
            OnDeviationChange();
            Logger.LogInformation("NoOfLeds is changed to {0}", NoOfLeds);
        }
        #endregion
    }
}
