/*
 * Draws a horizontal deviation scale from two template parts: tick lines taken from the canvas and
 * a rectangle marker placed by Deviation relative to MaxDeviation. OnApplyTemplate collects both
 * parts, and OnRenderSizeChanged spreads the ticks across the new width. Every path that can move
 * the marker ends in OnDeviationChange. Property callbacks can fire before a template exists, so
 * OnDeviationChange does nothing until _indicator is set, and OnApplyTemplate then calls it once
 * to catch up.
 */
using P1Infrastructure.Logging;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace iXFlight.Controls
{
    class HeadingIndicator : Control
    {
        #region override
        public HeadingIndicator()
        {
            // OverrideMetadata may be called only once per type. The static flag lets the first
            // instance register the default style key and makes every later instance skip it.
            if (!_isDefaultStyleOverridden)
            {
                DefaultStyleKeyProperty.OverrideMetadata(typeof(HeadingIndicator), new FrameworkPropertyMetadata(typeof(HeadingIndicator)));
                _isDefaultStyleOverridden = true;
            }
        }

        /// <summary>
        /// Every Line child of the canvas named "canvas" becomes a tick, in the canvas's child
        /// order, and that order decides each tick's slot and length.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // 挂载Canvas下的ticks
            Canvas wPanel = GetTemplateChild<Canvas>("canvas");
            if (wPanel is not null)
            {
                foreach (var item in wPanel.Children)
                {
                    Line tick = item as Line;
                    if (tick is not null)
                    {
                        _scaleMarks.Add(tick);
                    }
                }
            }

            // 挂载Indicator UI
            _indicator = GetTemplateChild<Rectangle>("indicator");

            OnDeviationChange();
        }

        /// <summary>
        /// Looks up a named template part by type. A part that is missing or of another type throws
        /// NullReferenceException carrying the part name.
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

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            var width = sizeInfo.NewSize.Width;
            var height = sizeInfo.NewSize.Height;

            // resize tick placement
            if (_scaleMarks.Count > 0)
            {
                var thickness = _scaleMarks[0].StrokeThickness;
                // Ticks share the width in Count + 1 equal gaps, with no tick at either edge: 5
                // ticks on a 300-wide control sit at x = 50, 100, 150, 200 and 250.
                var separation = width / (_scaleMarks.Count + 1);
                var left = separation;

                var evenTickHeight = 5.0;   // top, bottom
                var oddTickHeight = 8.0;   // middle

                var idx = 0;
                foreach (var t in _scaleMarks)
                {
                    t.X1 = 0;
                    t.X2 = 0;
                    // Even indexes are inset 5 from top and bottom and odd indexes 8, so tick
                    // lengths alternate: at height 30, tick 0 runs from 5 to 25 and tick 1 from 8
                    // to 22.
                    t.Y1 = 0 + (idx + 1) % 2 * evenTickHeight + idx % 2 * oddTickHeight;
                    t.Y2 = height - t.Y1;
                    Canvas.SetLeft(t, left + separation * idx);
                    idx += 1;
                }
            }

            OnDeviationChange();
            base.OnRenderSizeChanged(sizeInfo);
        }

        #endregion
        public static readonly DependencyProperty DeviationProperty = DependencyProperty.Register("Deviation", typeof(double), typeof(HeadingIndicator), new PropertyMetadata(0.0, OnDeviationChanged));
        public static readonly DependencyProperty MaxDeviationProperty = DependencyProperty.Register("MaxDeviation", typeof(double), typeof(HeadingIndicator), new PropertyMetadata(3.0, OnMaxDeviationChanged));
        public static readonly DependencyProperty IndicatorBrushProperty = DependencyProperty.Register("IndicatorBrush", typeof(SolidColorBrush), typeof(HeadingIndicator), new PropertyMetadata(new SolidColorBrush { Color = Colors.Black }, OnIndicatorBrushChanged));


        #region binding properties
        public double Deviation
        {
            get { return (double)GetValue(DeviationProperty); }
            set { SetValue(DeviationProperty, value); }
        }
        private static void OnDeviationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as HeadingIndicator)?.OnDeviationChange();
        }

        public double MaxDeviation
        {
            get { return (double)GetValue(MaxDeviationProperty); }
            set { SetValue(MaxDeviationProperty, value); }
        }
        private static void OnMaxDeviationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as HeadingIndicator)?.OnDeviationChange();
        }

        public SolidColorBrush IndicatorBrush
        {
            get { return (SolidColorBrush)GetValue(IndicatorBrushProperty); }
            set { SetValue(IndicatorBrushProperty, value); }
        }
        private static void OnIndicatorBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as HeadingIndicator)?.OnIndicatorBrushChange();
        }
        #endregion

        #region change methods

        public void OnDeviationChange()
        {
            if (_indicator != null)
            {
                var offset = -1.5;
                var deviation = this.Deviation;
                SolidColorBrush maxBrush = IndicatorBrush;
                SolidColorBrush currBrush = IndicatorBrush;
                // Deviation is clamped to ±MaxDeviation, so the marker stops at the scale's edge
                // instead of leaving the control.
                if (deviation < -MaxDeviation)
                {
                    deviation = -MaxDeviation;
                    _indicator.Fill = maxBrush;
                }
                else if (deviation > MaxDeviation)
                {
                    deviation = MaxDeviation;
                    _indicator.Fill = maxBrush;
                }
                else
                {
                    _indicator.Fill = currBrush;
                }

                // Example: ActualWidth 200, MaxDeviation 3 and Deviation 1.5 give distance 1.5 / 3
                // · 100 = 50. A marker 10 wide gives indicatorSize √2 · 10 ≈ 14.14, so left = 100
                // + 50 − 7.07 − 1.5 ≈ 141.43.
                var distance = deviation / MaxDeviation * (ActualWidth / 2.0);
                // √2 times the width is the diagonal of a square of that side. Half of it is
                // subtracted below to centre the marker on the computed point.
                var indicatorSize = System.Math.Sqrt(2.0) * _indicator.ActualWidth;
                var left = ActualWidth / 2.0 + distance - indicatorSize / 2 + offset;
                Canvas.SetLeft(_indicator, left);
            }
        }

        private void OnIndicatorBrushChange()
        {
            // Reruns the full placement so the new IndicatorBrush is written to the marker's Fill.
            OnDeviationChange();
        }
        #endregion

        #region local members

        /// <summary>
        /// Filled only by OnApplyTemplate; while it is empty, OnRenderSizeChanged skips tick
        /// layout.
        /// </summary>
        private List<Line> _scaleMarks = new List<Line>();
        private Rectangle _indicator;
        private static bool _isDefaultStyleOverridden = false;
        #endregion
    }
}
