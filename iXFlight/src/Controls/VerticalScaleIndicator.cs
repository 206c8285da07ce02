/*
 * Draws a vertical deviation scale as a WPF control. It shows a column of 21 ticks, a scale line,
 * a boxed current value at the middle, a target marker offset by Value minus Target, up and down
 * deviation readouts and an optional change bar. OnApplyTemplate finds the canvas and
 * SetupControlUnsafe builds the shapes with a provisional 5-pixel tick spacing.
 * OnRenderSizeChanged then rebuilds them, derives spacing, midpoint and bottom from the real
 * height, and calls DrawIndicator. Property callbacks take one of three routes: value and target
 * changes redraw, some colour changes restyle through ChangeColor, and font, line and orientation
 * changes rerun the size path through ChangeLayout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using P1Infrastructure.Logging;

namespace iXFlight.Controls
{
    /// <summary>
    /// The template must provide a Canvas part named canvas. Everything visible is a child shape
    /// placed on that canvas in absolute coordinates.
    /// </summary>
    internal class VerticalScaleIndicator : Control
    {
        /// <summary>
        /// The values -1 and 1 line up with the sign of ScaleOrientation that selects them in
        /// OnScaleOrientationChange.
        /// </summary>
        enum OrientationType
        {
            kLeftOrientation = -1,
            kRightOrientation = 1
        };

        #region Private members

        /// <summary>
        /// Stays false until the first full setup. Once true, later rebuilds leave it set.
        /// </summary>
        private bool _isSetupControlDone = false;
        /// <summary>
        /// Holds the 21 tick rectangles after each setup: index 0 is the top and index 10 the
        /// middle. Setup clears the list and refills it.
        /// </summary>
        private List<Rectangle> _tickLines = new List<Rectangle>();

        private Canvas _canvas;

        /// <summary>
        /// Shapes rebuilt by each setup. DrawIndicator and the change handlers reach them only
        /// through these fields.
        /// </summary>
        private Polygon _targetArrow;
        private Polygon _valueArrowBox;
        private Line _scaleLine;
        private Line _targetLine;
        private TextBox _targetTextBox;
        private TextBox _valueTextBox;
        private TextBox _upperDeviationTextBox;
        private TextBox _lowerDeviationTextBox;
        private Polygon _upArrow;
        private Polygon _downArrow;
        private StackPanel _upperDeviationStackPanel;
        private StackPanel _lowerDeviationStackPanel;
        private Line _changeLine;

        /// <summary>
        /// Canvas Y coordinates of the scale. The top is fixed at 25 by setup, while the middle and
        /// bottom come from the control height in OnRenderSizeChanged.
        /// </summary>
        private double _topPointY;
        private double _midPointY;
        private double _bottomPointY;
        /// <summary>
        /// Spacing between ticks. It stays 0 until the first size pass, and DrawIndicator uses that
        /// to skip tick scrolling.
        /// </summary>
        private double _tickSpace;
        /// <summary>
        /// Pixel height of the whole scale. DrawIndicator maps twice MaxDeviation onto it.
        /// </summary>
        private double _tickScaleSpan;
        private double _targetArrowHeight;
        private double _targetArrowWidth;
        private double _targetArrowLineWidth;
        private double _textBoxHeight;
        private double _textBoxWidth;
        /// <summary>
        /// Measured size of the target text path, rewritten by every GetPathData call that writes
        /// to it.
        /// </summary>
        private double _targetTextHeight;
        private double _targetTextWidth;
        private double _upperDeviationTextHeight;
        private double _upperDeviationTextWidth;
        private double _lowerDeviationTextHeight;
        private double _lowerDeviationTextWidth;
        private Rectangle _boundingBox;
        /// <summary>
        /// Last size reported to OnRenderSizeChanged, reused when ChangeLayout passes null.
        /// </summary>
        private double _width;
        private double _height;
        private Typeface _typeface;
        private Path _targetText;
        private Path _upperDeviationText;
        private Path _lowerDeviationText;
        /// <summary>
        /// Changed only by OnScaleOrientationChange. Setup and drawing read it to mirror every
        /// horizontal position.
        /// </summary>
        private OrientationType _orientation = OrientationType.kRightOrientation;
        /// <summary>
        /// Composite format strings used by FormatValue: no decimals for values of 10 and over, two
        /// decimals below that.
        /// </summary>
        private string _format = "{0:0}";
        private string _formatSmall = "{0:0.00}";
        #endregion
        #region Constructor
        public VerticalScaleIndicator() : base()
        {
            // The default style key is overridden only once per process, guarded by the static
            // flag.
            if (!_isInitialized)
            {
                DefaultStyleKeyProperty.OverrideMetadata(typeof(VerticalScaleIndicator),
                    new FrameworkPropertyMetadata(typeof(VerticalScaleIndicator)));
                _isInitialized = true;
            }
            // The typeface is built from the TextFontName default here, because no property values
            // have been applied yet when the constructor runs.
            _typeface = new Typeface(TextFontName);
        }        
        #endregion

        #region Overrides
        public override void OnApplyTemplate()
        {
            // Every shape is placed on this Canvas part. The generic overload below looks the part
            // up by the name canvas and checks its type.
            _canvas = GetTemplateChild<Canvas>("canvas");
            if (_canvas == null)
            {
                Logger.LogError("No canvas in template for VerticalScaleIndcator");
                return;
            }

            // Builds the shapes now with provisional spacing. The real size arrives later in
            // OnRenderSizeChanged, which builds them again.
            SetupControl(_canvas, TextFontSize);

        }
        
        /// <summary>
        /// Nothing extra is drawn here. All visuals are child shapes of the canvas.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Builds a seven-point arrow pointing along +x, then rotates it. WPF angles turn clockwise
        /// with Y growing downward, so 90 points the arrow down and 270 points it up. With the
        /// target arrow's length 20, shaft 15 and width 20, the head starts at x1 + 10 and the tip
        /// is at x1 + 20, centred on y1 = 10.25.
        /// </summary>
        private Polygon CreateArrow(double angle, double arrowLength, double arrowLineWidth, double arrowWidth, SolidColorBrush fillBrush, SolidColorBrush strokeBrush)
        {
            var arrow = new Polygon();
            // Half the stroke offsets x1 and y1, so the outer edge of the outline starts at zero
            // rather than half a stroke before it.
            double strokeThickness = 0.5;

            double x1 = strokeThickness / 2;
            double y1 = strokeThickness / 2 + (arrowWidth / 2);

            // For vertical arrows the start is shifted so the rotated shape stays centred on its
            // layout slot.
            if (angle == 90 || angle == -90)
            {
                // Only exactly 90 and -90 match here. The 270 used for the up arrow keeps x1 at
                // half the stroke.
                x1 = -(arrowLength - arrowWidth) / 2;
            }
            // The head is a triangle of length half the arrow width; the shaft fills the rest.
            double arrowHeadLength = arrowLength - arrowWidth / 2;

            // The points go round the outline: shaft top edge, upper corner of the head, tip,
            // lower corner of the head, shaft bottom edge, and back to the tail.
            arrow.Points.Add(new Point(x1, y1 - arrowLineWidth / 2));
            arrow.Points.Add(new Point(x1 + arrowHeadLength, y1 - arrowLineWidth / 2));
            arrow.Points.Add(new Point(x1 + arrowHeadLength, y1 - arrowWidth / 2));
            arrow.Points.Add(new Point(x1 + arrowLength, y1));
            arrow.Points.Add(new Point(x1 + arrowHeadLength, y1 + arrowWidth / 2));
            arrow.Points.Add(new Point(x1 + arrowHeadLength, y1 + arrowLineWidth / 2));
            arrow.Points.Add(new Point(x1, y1 + arrowLineWidth / 2));
            // An angle of zero leaves the arrow pointing right, and 180 turns it to point left.
            if (angle != 0)
            {
                var rotate = new RotateTransform(angle);

                // A LayoutTransform is used so the rotated arrow takes up its rotated size inside
                // a StackPanel.
                arrow.LayoutTransform = rotate;
            }
            arrow.Fill = fillBrush;
            arrow.Stroke = strokeBrush;
            arrow.StrokeThickness = strokeThickness;
            return arrow;
        }

        /// <summary>
        /// Builds a five-point pointer box for the value readout, with the tip on the left and a
        /// flat right end. With width 56, height 20.8 and stroke 2 (font size 14), the tip is at
        /// (1, 11.4), the slanted edges reach x 11.4 and the far corners sit at x 57.
        /// </summary>
        private Polygon CreateArrowBox(double angle, double arrowWidth, double arrowHeight, double strokeThickness, SolidColorBrush fillBrush, SolidColorBrush strokeBrush)
        {
            // Only the two horizontal directions are supported, since the box must point at a
            // vertical scale.
            if ((angle != 0) && (angle != 180))
            {
                throw new NotSupportedException("Angle must be 0 or 180");
            }

            var arrow = new Polygon();

            double x1 = strokeThickness / 2;
            double y1 = strokeThickness / 2 + (arrowHeight / 2);

            // The first point is the tip; the box body extends arrowWidth to the right of it.
            arrow.Points.Add(new Point(x1, y1));
            arrow.Points.Add(new Point(x1 + (arrowHeight / 2), y1 - (arrowHeight / 2)));
            arrow.Points.Add(new Point(x1 + arrowWidth, y1 - (arrowHeight / 2)));
            arrow.Points.Add(new Point(x1 + arrowWidth, y1 + (arrowHeight / 2)));
            arrow.Points.Add(new Point(x1 + (arrowHeight / 2), y1 + (arrowHeight / 2)));
            // A RenderTransform, unlike a LayoutTransform, leaves the Canvas position and the
            // layout size unchanged.
            if (angle != 0)
            {
                var rotate = new RotateTransform(angle);
                // Rotation is about the box centre so a flipped box stays in the same slot.
                rotate.CenterX = (arrowWidth + strokeThickness) / 2;
                rotate.CenterY = (arrowHeight + strokeThickness) / 2;

                arrow.RenderTransform = rotate;
            }
            arrow.Fill = fillBrush;
            arrow.Stroke = strokeBrush;
            arrow.StrokeThickness = strokeThickness;
            return arrow;
        }

        /// <summary>
        /// Stretches or shrinks the box body by moving the two far corners, points 2 and 3, to the
        /// tip's X plus the new width. The tip and the slanted corners stay where they are. For a
        /// box whose tip is at x 1, width 80 moves both corners to x 81.
        /// </summary>
        private void SetArrowBoxWidth(Polygon arrowBox, double arrowWidth)
        {
            try
            {
                // When the box is flipped the body runs the other way, so the width is applied
                // negatively.
                if (arrowBox.Points[0].X > arrowBox.Points[2].X)
                {
                    arrowWidth = -arrowWidth;
                }
                var p = arrowBox.Points[2];
                p.X = arrowBox.Points[0].X + arrowWidth;
                arrowBox.Points[2] = p;

                p = arrowBox.Points[3];
                p.X = arrowBox.Points[0].X + arrowWidth;
                arrowBox.Points[3] = p;
            }
            catch (Exception)
            {
                // A polygon with fewer than four points throws when indexed, and that error is
                // reported here as NotSupportedException.
                throw new NotSupportedException("Polygon seems to be malformed");
            }
        }

        /// <summary>
        /// The text is turned into a geometry so it can be drawn with fill and an outline stroke;
        /// width and height report its size.
        /// </summary>
        private Geometry GetPathData(string text, out double width, out double height)
        {
            // CurrentCulture affects only text shaping here. Callers have already formatted any
            // number into the string.
            var culture = CultureInfo.CurrentCulture;

            // The last argument is pixelsPerDip, fixed at 1.25. The font is rebuilt from
            // TextFontName on each call, at TextFontSize.
            FormattedText formattedText = new FormattedText(
                text,
                culture,
                FlowDirection.LeftToRight,
                new Typeface(TextFontName),
                TextFontSize,
                Brushes.Black,
                1.25);
            // Bold is applied to the whole string before the size is read, so the width and height
            // match the bold glyphs.
            formattedText.SetFontWeight(FontWeights.Bold);
            // These values are the layout box of the text, including line spacing, not only the
            // ink of the glyphs.
            width = formattedText.Width;
            height = formattedText.Height;
            return formattedText.BuildGeometry(new Point(0, 0));
        } 

        /// <summary>
        /// OnApplyTemplate and OnRenderSizeChanged both call this wrapper.
        /// </summary>
        private void SetupControl(Canvas canvas, double fontSize)
        {
            try
            {
                // Layout failures are logged as warnings instead of propagating out of template or
                // size handling.
                SetupControlUnsafe(canvas, fontSize);
            }
            catch (Exception e)
            {
                Logger.LogWarning("Exception in VerticalScaleIndicator: " + e.Message);
            }
        }

        /// <summary>
        /// Creates every shape from scratch, gives each provisional coordinates and adds them to
        /// the canvas in a fixed order. It then applies the target text, the value text and the
        /// colours. Positions that depend on the height (ticks, scale ends, value box) are
        /// overwritten afterwards by OnRenderSizeChanged, which calls this method first.
        /// </summary>
        private void SetupControlUnsafe(Canvas canvas, double fontSize)
        {
            #region Clearing of the children

            // Setup rebuilds every shape, so all old children are removed first to avoid
            // duplicates on repeated layouts.
            _canvas.Children.Clear();
            // The old panels are dropped after this method, and clearing them first detaches their
            // arrow and text children.
            if (_upperDeviationStackPanel != null)
            {
                _upperDeviationStackPanel.Children.Clear();
            }
            if (_lowerDeviationStackPanel != null)
            {
                _lowerDeviationStackPanel.Children.Clear();
            }
            _tickLines.Clear();
            #endregion

            // Colors
            var textBoxBackground = new SolidColorBrush(Colors.Transparent);
            // The resource indexer gives null for a missing key, and the as cast gives null for a
            // brush that is not a SolidColorBrush. Either way, the shapes using these brushes are
            // left unpainted.
            var targetArrowFill = Application.Current.Resources["GreenBrush"] as SolidColorBrush;
            var targetArrowStroke = Application.Current.Resources["MagentaBrush"] as SolidColorBrush;
            var textBoxForeground = new SolidColorBrush(Colors.Black);
            var boundingBoxBrush = new SolidColorBrush(Colors.Gray);
            var targetLineStroke = Application.Current.Resources["MagentaBrush"] as SolidColorBrush;

            // Some items shapes are overlapping - these configs in here are based on testing.

            double x, y, x2, y2, width, height;

            // With the default font size 14, each text box is 14 × 1.2 + 4 = 20.8 high and 56
            // wide. The value box is built with the same size.
            _topPointY = 25;
            _targetArrowHeight = 20;
            _targetArrowWidth = 20;
            _targetArrowLineWidth = 15;
            _textBoxHeight = TextFontSize * 1.2 + 4;
            _textBoxWidth = TextFontSize * 4;

            height = _textBoxHeight;
            width = _textBoxWidth;
            var arrowAngle = 0;

            // The arrow angle matches the value box: 0 when facing right and 180 when facing left.
            if (_orientation == OrientationType.kRightOrientation)
            {
                arrowAngle = 0;
            }
            else
            {
                arrowAngle = 180;
            }

            canvas.SnapsToDevicePixels = false;
            canvas.Background = textBoxBackground;

            // Bounding box that is used to visualise the scale in the middle, mostly for 
            // development time
            var canvasWidth = canvas.ActualWidth;
            // OnRenderSizeChanged sizes this rectangle to the whole control.
            _boundingBox = new Rectangle { Fill = boundingBoxBrush };

            #region Small ticks

            // The tick height and the scale and target line thicknesses all follow LineThickness.
            double verticalTickHeight = LineThickness;
            double scaleLineThickness = LineThickness;
            double targetLineThickness = LineThickness;
            double changeLineThickness = LineThickness;

            // Twenty-one ticks are built; index 10 is the middle and is the anchor for most
            // horizontal placements below.
            for (int i = 0; i < 21; i++)
            {
                // Short ticks are 5 wide and long ones 13, and the rectangle adds 2 to that, so
                // the drawn widths are 7 and 15.
                int width2 = 5;
                // Every fifth tick is major, giving indices 0, 5, 10, 15 and 20.
                bool isMajorTick = (i % 5 == 0);

                // Provisional 5-pixel spacing: with LineThickness 1, tick 0 gets y 26 and tick 10
                // gets y 76, and each is placed one pixel higher below.
                y = (5 * i) + verticalTickHeight + _topPointY;

                if (ShowMinorTicks)
                {
                    if (isMajorTick)
                    {
                        width2 = 5 + 8;
                    }
                }
                else
                {
                    // Without minor ticks only the top, middle and bottom ticks are drawn long.
                    switch (i)
                    {
                        // Ticks 5 and 15 still count as major, so they stay visible below but keep
                        // the short width.
                        case 0:
                        case 20:
                        case 10:
                            width2 = 5 + 8;
                            break;
                    }
                }
                var tick = new Rectangle
                {
                    Width = width2 + 2,
                    Height = verticalTickHeight + 3,
                    Stroke = LineStrokeBrush,
                    StrokeThickness = 1.5,
                    Fill = LineBrush
                };

                // When facing right, the ticks start at the canvas's left edge.
                if (_orientation == OrientationType.kRightOrientation)
                {
                    Canvas.SetLeft(tick, 0);
                }
                else
                {
                    // Facing left, ticks hang from the right edge of the canvas.
                    Canvas.SetLeft(tick, canvasWidth - tick.Width);
                }

                Canvas.SetTop(tick, y - 1);
                // A Hidden tick stays in the canvas without being drawn.
                if (isMajorTick || ShowMinorTicks)
                {
                    tick.Visibility = Visibility.Visible;
                }
                else
                {
                    tick.Visibility = Visibility.Hidden;
                }
                _tickLines.Add(tick);
            }

            #endregion

            #region Scale line
            // The scale line sits half its thickness inside the canvas edge on the tick side. It
            // ends at _bottomPointY as of the last size pass, which is 0 before the first pass.
            if (_orientation == OrientationType.kLeftOrientation)
            {
                x = canvasWidth - scaleLineThickness / 2;
            }
            else
            {
                x = scaleLineThickness / 2;
            }
            _scaleLine = new Line
            {
                X1 = x,
                Y1 = _topPointY,
                X2 = x,
                Y2 = _bottomPointY,
                Stroke = ScaleLineBrush,
                StrokeThickness = scaleLineThickness
            };
            #endregion

            #region Target line
            // Both thicknesses are LineThickness, so the offset is zero and the target line
            // overlays the scale line in either orientation.
            x = (scaleLineThickness - targetLineThickness) / 2 + _scaleLine.X1;

            if (_orientation == OrientationType.kLeftOrientation)
            {
                x = _scaleLine.X1;
            }

            _targetLine = new Line
            {
                X1 = x,
                Y1 = _topPointY,
                X2 = x,
                Y2 = _bottomPointY,
                Stroke = targetLineStroke,
                StrokeThickness = targetLineThickness
            };
            #endregion

            // This is a provisional middle; OnRenderSizeChanged recomputes it once the height is
            // known.
            _midPointY = Canvas.GetTop(_tickLines[10]) + _topPointY;

            #region Text boxes for  deviations
            // DrawIndicator gives these text boxes the same strings as the deviation paths, and
            // their Text is written to the debug log when drawing fails.
            _upperDeviationTextBox = new TextBox
            {
                Height = _textBoxHeight,
                Width = _textBoxWidth,
                Foreground = targetLineStroke,
                BorderThickness = new Thickness(0),
                TextAlignment = _orientation == OrientationType.kRightOrientation ? TextAlignment.Left : TextAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Top,
                Focusable = false,
                FontSize = fontSize,
                FontWeight = FontWeights.Bold,
                Background = textBoxBackground
            };

            _lowerDeviationTextBox = new TextBox
            {
                Height = _textBoxHeight,
                Width = _textBoxWidth,
                Foreground = targetLineStroke,
                BorderThickness = new Thickness(0),
                TextAlignment = _orientation == OrientationType.kRightOrientation ? TextAlignment.Left : TextAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                Focusable = false,
                FontSize = fontSize,
                FontWeight = FontWeights.Bold,
                Background = textBoxBackground
            };
            #endregion

            // Horizontal gap on both sides of each deviation number, keeping it apart from its
            // arrow.
            double spaceBetwenItems = 5;

            // DrawIndicator overwrites this path's text on every draw.
            _upperDeviationText = new Path();
            _upperDeviationText.Data = GetPathData("1", out _upperDeviationTextWidth, out _upperDeviationTextHeight);
            _upperDeviationText.Fill = targetLineStroke;
            _upperDeviationText.StrokeThickness = 0.5;
            _upperDeviationText.Stroke = LineStrokeBrush;
            // The negative top margin of a seventh of the font size, 2 at size 14, lifts the upper
            // number.
            _upperDeviationText.Margin = new Thickness(spaceBetwenItems, -TextFontSize / 7, spaceBetwenItems, 0);

            _lowerDeviationText = new Path();
            _lowerDeviationText.Data = GetPathData("1", out _lowerDeviationTextWidth, out _lowerDeviationTextHeight);
            _lowerDeviationText.Fill = targetLineStroke;
            _lowerDeviationText.StrokeThickness = 0.5;
            _lowerDeviationText.Stroke = LineStrokeBrush;
            _lowerDeviationText.Margin = new Thickness(spaceBetwenItems, 0, spaceBetwenItems, 0);

            // The arrow size follows the height of a rendered digit so the arrows match the
            // deviation text.
            GetPathData("1", out _, out var arrowFromTextHeight);

            var arrowLength = arrowFromTextHeight;
            // Arrow head width is four fifths of the length and the shaft a third, e.g. length 15
            // gives width 12 and shaft 5.
            var arrowWidth = 4 * arrowLength / 5;
            var arrowLineWidth = arrowLength / 3;


            // Both arrows use the deviation text brush, so each arrow and its number share a
            // colour.
            _upArrow = CreateArrow(270, arrowLength, arrowLineWidth, arrowWidth, targetLineStroke, LineStrokeBrush);

            _upArrow.Margin = new Thickness(0, 0, 0, 0);

            _downArrow = CreateArrow(90, arrowLength, arrowLineWidth, arrowWidth, targetLineStroke, LineStrokeBrush);

            _downArrow.Margin = new Thickness(0, 0, 0, 0);

            #region Stack panel for deviations
            // Each panel lays its arrow and number side by side. Its height is fixed to the digit
            // height, so its top and bottom are known when it is positioned.
            _upperDeviationStackPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Background = textBoxBackground,
                Height = arrowFromTextHeight

            };

            _lowerDeviationStackPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Background = textBoxBackground,
                Height = arrowFromTextHeight
                
            };
            #endregion
            // Facing right the arrow comes before the number, facing left after it, so the arrow
            // sits nearest the scale.
            if (_orientation == OrientationType.kRightOrientation)
            {

                // The upper panel shows a down arrow and the lower one an up arrow, pointing
                // toward the value.
                _upperDeviationStackPanel.Children.Add(_downArrow);
                _upperDeviationStackPanel.Children.Add(_upperDeviationText);
                _lowerDeviationStackPanel.Children.Add(_upArrow);
                _lowerDeviationStackPanel.Children.Add(_lowerDeviationText);
                // When facing right, both panels start at the middle tick's left edge, which is 0.
                x = Canvas.GetLeft(_tickLines[10]);
            }
            else
            {
                _upperDeviationStackPanel.Children.Add(_upperDeviationText);
                _upperDeviationStackPanel.Children.Add(_downArrow);
                _lowerDeviationStackPanel.Children.Add(_lowerDeviationText);
                _lowerDeviationStackPanel.Children.Add(_upArrow);

                // When facing left, the panels start one tick width further left than the middle
                // tick. DrawIndicator later right-aligns them to the right edge of tick 0.
                x = Canvas.GetLeft(_tickLines[10]) - _tickLines[10].Width;
            }

            // The upper panel sits at the top of the canvas. The lower panel's top here is
            // provisional; OnRenderSizeChanged moves it to the bottom edge.
            Canvas.SetLeft(_upperDeviationStackPanel, x);
            Canvas.SetTop(_upperDeviationStackPanel, 0);
            Canvas.SetLeft(_lowerDeviationStackPanel, x);
            Canvas.SetTop(_lowerDeviationStackPanel,
                _topPointY - (_targetArrowHeight / 2));

            #region Target and value arrow box
            // When facing right, the box starts at the middle tick's right edge, 15 for a long
            // tick. When facing left, its right end sits on the middle tick's left edge.
            if (_orientation == OrientationType.kRightOrientation)
            {
                x = Canvas.GetLeft(_tickLines[10]) + _tickLines[10].Width;
            }
            else
            {
                x = Canvas.GetLeft(_tickLines[10]) - width;
            }
            y = _midPointY;
            // The box outline is first drawn with GreenBrush. ChangeColor, run at the end of
            // setup, replaces it with ScaleBrush.
            double strokeThickness = 2;

            // The value box points toward the scale, flipped 180 degrees when facing left.
            _valueArrowBox = CreateArrowBox(arrowAngle, width, height, strokeThickness, TextBackgroundBrush, targetArrowFill);
            Canvas.SetLeft(_valueArrowBox, x);
            Canvas.SetTop(_valueArrowBox, y - (height / 2));

            // The value text box overlays the arrow box exactly, with the same left edge, height
            // and vertical centre. Its text is aligned to the flat end, away from the tip, and it
            // ignores hit testing so clicks pass through.
            _valueTextBox = new TextBox
            {
                Height = _textBoxHeight,
                Width = _textBoxWidth,
                Foreground = textBoxForeground,
                BorderThickness = new Thickness(0),
                TextAlignment = _orientation == OrientationType.kRightOrientation ? TextAlignment.Right : TextAlignment.Left,
                Padding = new Thickness
                {
                    Left = 4,
                    Top = 0,
                    Right = 4,
                    Bottom = 0
                },
                VerticalAlignment = VerticalAlignment.Top,
                VerticalContentAlignment = VerticalAlignment.Top,
                Focusable = false,
                FontSize = fontSize,
                FontWeight = FontWeights.Bold,
                Background = textBoxBackground,
                IsHitTestVisible = false
            };
            Canvas.SetLeft(_valueTextBox, x);
            Canvas.SetTop(_valueTextBox, y - (_textBoxHeight / 2));

            // Here y is half a text box height, so the target items start near the top until
            // DrawIndicator moves them to the target's Y.
            x = scaleLineThickness / 2;
            y = _textBoxHeight / 2;

            _targetTextBox = new TextBox
            {
                Height = _textBoxHeight,
                Width = _textBoxWidth,
                Foreground = targetLineStroke,
                BorderThickness = new Thickness(0),
                TextAlignment = _orientation == OrientationType.kRightOrientation ? TextAlignment.Left : TextAlignment.Right,
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness
                {
                    Left = 4,
                    Top = 0,
                    Right = 4,
                    Bottom = 0
                },
                Focusable = false,
                FontSize = fontSize,
                FontWeight = FontWeights.Bold,
                Background = textBoxBackground
            };
            // When facing right, the target text starts one arrow length right of the middle
            // tick's left edge, leaving room for the target arrow. When facing left, it ends one
            // arrow length inside the middle tick's right edge.
            if (_orientation == OrientationType.kRightOrientation)
            {
                x = Canvas.GetLeft(_tickLines[10]) + _targetArrowWidth;
            }
            else
            {
                x = Canvas.GetLeft(_tickLines[10]) + _tickLines[10].Width - _targetArrowWidth - _targetTextBox.Width;
            }
            Canvas.SetLeft(_targetTextBox, x);
            Canvas.SetTop(_targetTextBox, y - (_targetArrowHeight / 2));

            _targetText = new Path();
            // OnTargetChange, called at the end of setup, replaces this text with the formatted
            // Target. It uses the width measured here to keep left-facing text right-aligned.
            _targetText.Data = GetPathData("target", out _targetTextWidth, out _targetTextHeight);
            _targetText.Fill = targetLineStroke;
            _targetText.StrokeThickness = 0.5;
            _targetText.Stroke = LineStrokeBrush;
            if (_orientation == OrientationType.kRightOrientation)
            {
                x = Canvas.GetLeft(_tickLines[10]) + _targetArrowWidth;
            }
            else
            {
                x = Canvas.GetLeft(_tickLines[10]) + _tickLines[10].Width - _targetArrowWidth - _targetTextWidth;
            }
            Canvas.SetLeft(_targetText, x);
            Canvas.SetTop(_targetText, y - (_targetTextHeight / 2));

            // Target arrow
            _targetArrow = CreateArrow(arrowAngle, _targetArrowWidth,
                _targetArrowLineWidth, _targetArrowHeight,
                targetLineStroke, LineStrokeBrush);

            // The target arrow takes the tick-side slot left free beside the target text. It has
            // length 20, shaft 15 and head width 20, and points right, or left when facing left.
            if (_orientation == OrientationType.kRightOrientation)
            {
                x = Canvas.GetLeft(_tickLines[10]);
            }
            else
            {
                x = Canvas.GetLeft(_tickLines[10]) + _tickLines[10].Width - _targetArrowWidth;
            }
            Canvas.SetLeft(_targetArrow, x);
            Canvas.SetTop(_targetArrow, y - (_targetArrowHeight / 2));

            #endregion

            #region Change line

            // The change bar is a vertical line at the middle tick's tick-side edge, inset by half
            // its thickness. With the default thickness 10 it sits at x 5 when facing right and is
            // drawn 12 wide.
            x2 = 0;
            if (_orientation == OrientationType.kRightOrientation)
            {
                x2 = Canvas.GetLeft(_tickLines[10]) + ChangeLineThickness / 2;
            }
            else
            {
                x2 = Canvas.GetLeft(_tickLines[10]) + _tickLines[10].Width - ChangeLineThickness / 2;
            }

            _changeLine = new Line
            {
                X1 = x2,
                Y1 = 0,
                X2 = x2,
                Y2 = 0,
                Stroke = ChangeLineBrush,
                StrokeThickness = ChangeLineThickness + 2
            };
            // The bar is Collapsed rather than Hidden. A change to ShowChangeLine triggers a full
            // rebuild, which reapplies this.
            _changeLine.Visibility = ShowChangeLine ? Visibility.Visible : Visibility.Collapsed;
            #endregion

            #region Adding items to the canvas control

            // Children are added in order, so the change line goes first to sit behind everything
            // and the target arrow last on top.
            _canvas.Children.Add(_changeLine);

            _canvas.Children.Add(_boundingBox);
            foreach (var tick in _tickLines)
            {
                _canvas.Children.Add(tick);
            }
            _canvas.Children.Add(_scaleLine);
            _canvas.Children.Add(_targetLine);
            _canvas.Children.Add(_upperDeviationStackPanel);
            _canvas.Children.Add(_lowerDeviationStackPanel);
            _canvas.Children.Add(_targetText);
            _canvas.Children.Add(_valueArrowBox);
            _canvas.Children.Add(_valueTextBox);
            _canvas.Children.Add(_targetArrow);

            #endregion

            // Drawing is skipped until this flag is set, because DrawIndicator reads all the
            // shapes made above.
            _isSetupControlDone = true;

            // The order matters. Target text is set first so OnTargetChange measures the new
            // width, then the value text, then ChangeColor restyles the value box and change line.
            // The first two each end in a DrawIndicator call.
            OnTargetChange();
            OnValueChange();
            OnScaleBrushChange();
        }

        /// <summary>
        /// Moves the dynamic parts for the current Value, Target and Change: the target marker and
        /// line, the change bar, the deviation readouts and the scrolling ticks. Errors are caught
        /// and go to the debug log. Worked case with span 246 and MaxDeviation 500: Value 1200 and
        /// Target 1000 give diff 200, so the target arrow centre moves to 148.5 + 49.2 = 197.7,
        /// below the middle.
        /// </summary>
        private void DrawIndicator()
        {
            try
            {
                if (!_isSetupControlDone)
                {
                    return;
                }

                double diff = Value - Target;
                // A full span covers MaxDeviation on each side of the target; with span 246 and
                // MaxDeviation 500, the default, one unit moves 0.246 pixels.
                double tickSpanPerValue = _tickScaleSpan / (MaxDeviation * 2);

                // Position that matches the target value
                double scaleY = _midPointY + diff * tickSpanPerValue;

                // Change in value
                double changeVisY;

                // The bar grows upward for a positive Change, so the sign is inverted before
                // scaling.
                changeVisY = -Change * tickSpanPerValue;
                // Y1 is kept as the smaller coordinate so the line runs top to bottom whichever
                // way the change points.
                if (Change < 0)
                {
                    // At the default scale, Change -100 gives changeVisY 24.6, so the bar runs
                    // from the middle down to 24.6 pixels below it.
                    _changeLine.Y1 = _midPointY + changeVisY;
                    _changeLine.Y2 = _midPointY;
                }
                else
                {
                    // Change 100 gives changeVisY -24.6, so Y2 lands 24.6 pixels above the middle.
                    // Change 0 gives a zero-length line.
                    _changeLine.Y1 = _midPointY;
                    _changeLine.Y2 = _midPointY + changeVisY;
                }

                // This flag is always true here, so the hiding branch below is never taken.
                bool isAdjustVisibility = true;

                // Past MaxDeviation the target marker is pinned to the scale end instead of
                // leaving the drawn scale.
                if (diff > MaxDeviation || diff < -MaxDeviation)
                {
                    if (isAdjustVisibility)
                    {
                        // Target indicator is off the scale
                        if (diff > MaxDeviation)
                        {
                            scaleY = _bottomPointY;
                        }
                        else if (diff < -MaxDeviation)
                        {
                            scaleY = _topPointY;
                        }
                        _targetArrow.Visibility = Visibility.Visible;
                        _targetTextBox.Visibility = Visibility.Visible;
                        _targetLine.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _targetArrow.Visibility = Visibility.Hidden;
                        _targetTextBox.Visibility = Visibility.Hidden;
                        _targetLine.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    _targetArrow.Visibility = Visibility.Visible;
                    _targetTextBox.Visibility = Visibility.Visible;
                    _targetLine.Visibility = Visibility.Visible;
                }
                double y = scaleY;

                // The arrow and the texts are centred on scaleY. The target text path is centred
                // using the text box height rather than its own measured height.
                Canvas.SetTop(_targetArrow, y - (_targetArrowHeight / 2));
                Canvas.SetTop(_targetTextBox, y - (_textBoxHeight / 2));
                Canvas.SetTop(_targetText, y - (_textBoxHeight / 2));

                // Line between the value box and target
                if (diff < 0)
                {
                    // When the target is above the middle, the line runs from the top of the arrow
                    // shaft (scaleY - 7.5) down to the middle.
                    _targetLine.Y1 = scaleY - _targetArrowLineWidth / 2;
                    _targetLine.Y2 = _midPointY;
                }
                else
                {
                    // When the target is at or below the middle, the line runs from the middle
                    // down to the bottom of the arrow shaft (scaleY + 7.5). With diff 0 it is a
                    // 7.5-pixel stub.
                    _targetLine.Y1 = _midPointY;
                    _targetLine.Y2 = scaleY + _targetArrowLineWidth / 2;
                }
                // Deviation
                double deviation = -Math.Round(diff * 1);
                // Math.Round rounds halves to even, so diff 2.5 gives deviation -2 and diff 3.5
                // gives -4. The sign flip makes deviation equal to Target minus Value.
                deviation /= 1;

                // After rounding, only a zero deviation falls in this window, and then both
                // readouts are hidden.
                if (deviation > -0.05 && deviation < 0.05)
                {
                    // A zero deviation hides both panels whatever ShowDeviation is set to.
                    _upperDeviationText.Data = GetPathData("0", out _upperDeviationTextWidth, out _upperDeviationTextHeight);
                    _lowerDeviationText.Data = GetPathData("0", out _lowerDeviationTextWidth, out _lowerDeviationTextHeight);
                    _upperDeviationTextBox.Text = "0";
                    _lowerDeviationTextBox.Text = "0";

                    _upperDeviationStackPanel.Visibility = Visibility.Hidden;
                    _lowerDeviationStackPanel.Visibility = Visibility.Hidden;

                }
                else if (deviation > 0)
                {
                    //don't show 0 under upper deviation
                    _upperDeviationText.Data = GetPathData("", out _upperDeviationTextWidth, out _upperDeviationTextHeight);
                    // A positive deviation means Value is below Target, and it is shown in the
                    // lower panel beside the up arrow. Deviation 150 reads 150, and 7 reads 7.00.
                    _lowerDeviationText.Data = GetPathData(FormatValue(deviation), out _lowerDeviationTextWidth, out _lowerDeviationTextHeight);

                    //don't show 0 under upper deviation
                    _upperDeviationTextBox.Text = "";
                    _lowerDeviationTextBox.Text = FormatValue(deviation);
                    // When ShowDeviation is false the panels keep whatever visibility they had
                    // before.
                    if (ShowDeviation)
                    {
                        _upperDeviationStackPanel.Visibility = Visibility.Hidden;
                        _lowerDeviationStackPanel.Visibility = Visibility.Visible;
                    }

                }
                else
                {
                    //don't show 0 under lower deviation
                    _upperDeviationText.Data = GetPathData(FormatValue(deviation), out _upperDeviationTextWidth, out _upperDeviationTextHeight);
                    // A negative deviation means Value is above Target, and it goes in the upper
                    // panel beside the down arrow. Being below 10, it always uses the two-decimal
                    // format, so Value 1200 with Target 1000 reads -200.00.
                    _lowerDeviationText.Data = GetPathData("", out _lowerDeviationTextWidth, out _lowerDeviationTextHeight);

                    //don't show 0 under lower deviation

                    _upperDeviationTextBox.Text = FormatValue(deviation);
                    _lowerDeviationTextBox.Text = "";
                    if (ShowDeviation)
                    {
                        _upperDeviationStackPanel.Visibility = Visibility.Visible;
                        _lowerDeviationStackPanel.Visibility = Visibility.Hidden;
                    }
                }
                // Forcing layout makes ActualWidth reflect the new text before the panels are
                // right-aligned below.
                _upperDeviationStackPanel.UpdateLayout();
                _lowerDeviationStackPanel.UpdateLayout();

                // Right align stack panels
                if (_orientation == OrientationType.kLeftOrientation)
                {
                    // Tick 0 is always a long tick, so its right edge is the canvas's right edge
                    // and each panel ends exactly there.
                    var x = Canvas.GetLeft(_tickLines[0]) + _tickLines[0].Width - _upperDeviationStackPanel.ActualWidth; ;
                    Canvas.SetLeft(_upperDeviationStackPanel, x);

                    x = Canvas.GetLeft(_tickLines[0]) + _tickLines[0].Width - _lowerDeviationStackPanel.ActualWidth; ;
                    Canvas.SetLeft(_lowerDeviationStackPanel, x);
                }

                #region Move ticks
                // Tick spacing is only known after a size pass; before that the ticks stay where
                // setup put them.
                if (_tickSpace > 0)
                {
                    // C#'s % on doubles keeps the sign of the dividend, so a negative diff gives
                    // an offset above the top, which the loop then wraps back down.
                    var tickSpan = _tickScaleSpan;
                    // The ticks scroll with the difference modulo one full span, so they wrap
                    // rather than run off the scale.
                    var position = _topPointY + (diff * tickSpanPerValue) % tickSpan;

                    int n = 0;
                    foreach (var tick in _tickLines)
                    {
                        // Each tick that leaves the top or bottom is moved one span the other way
                        // to keep all 21 on the scale.
                        if (position < _topPointY)
                        {
                            // Trace with span 246, spacing 12.3 and diff 80: the offset is 19.68,
                            // so tick 0 starts at 44.68 and tick 18 lands at 266.08. Tick 19, at
                            // 278.38, passes 271 and wraps to 32.38.
                            position = position + tickSpan;
                        }
                        else if (position > _bottomPointY - LineThickness)
                        {
                            position = position - tickSpan;
                        }
                        Canvas.SetTop(tick, position);
                        // Each following tick continues from the wrapped position, so ticks after
                        // a wrap keep the 12.3 spacing from the top.
                        position += _tickSpace;
                        n++;
                    }
                    // When the offset sits on a multiple of five spacings the first tick is shown,
                    // even if minor ticks are hidden.
                    if (Math.Abs(diff * tickSpanPerValue) % (_tickSpace * 5) <= LineThickness / 2)
                    {
                        _tickLines[0].Visibility = Visibility.Visible;
                    }

                }
                #endregion
            }
            catch (Exception e)
            {
                // Drawing errors are logged at debug level together with both deviation strings,
                // and they never reach the caller.
                Logger.LogDebug("Exception when drawing VerticalScale " + e.Message);
                Logger.LogDebug("UpperDeviation: data:" + _upperDeviationText.Data.ToString() + " text:" + _upperDeviationTextBox.Text);
                Logger.LogDebug("LowerDeviation: data:" + _lowerDeviationText.Data.ToString() + " text:" + _lowerDeviationTextBox.Text);
            }
        }
        /// <summary>
        /// String.Format uses the current culture, so the decimal separator follows it; for example
        /// 7.5 shows as 7,50 where a comma is the separator.
        /// </summary>
        private string FormatValue(double value)        
        {
            // Values under 10 get two decimals and larger ones none, so 7.5 shows "7.50" and 12.6
            // shows "13". Negative values are always under 10.
            if (value < 10.0)
            {
                return String.Format(_formatSmall, value);
            }
            else
            {
                return String.Format(_format, value);
            }
        }
            
        /// <summary>
        /// Wraps the framework's GetTemplateChild with a type check. It throws
        /// NullReferenceException carrying the part name when the part is missing or has another
        /// type.
        /// </summary>
        private T GetTemplateChild<T>(string name) where T : DependencyObject
        {
            if(!(this.GetTemplateChild(name) is T child))
            {
                throw new NullReferenceException(name);
            }
            return child;
        }

        /// <summary>
        /// Called with null from ChangeLayout, this reuses the last known size to rebuild
        /// everything.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Only a real size event updates _width, _height and the bounding box.
            if (sizeInfo != null)
            {
                _width = sizeInfo.NewSize.Width;
                _height = sizeInfo.NewSize.Height;
                _boundingBox.Width = _width;
                _boundingBox.Height = _height;
            }


            // Without a real size there is nothing to lay out.
            if ((double.IsNaN(_width) || double.IsNaN(_height)))
            {
                return;
            }

            // Before a template is applied there is no canvas, so layout waits for
            // OnApplyTemplate.
            if (_canvas == null)
            {
                return;
            }

            // The control is rebuilt on every size change, then tick spacing and positions are
            // recomputed for the new height.
            SetupControl(_canvas, TextFontSize);

            // After the SetupControl call above, tickCount is 21, and all the arithmetic below
            // depends on that freshly refilled list.
            var tickCount = _tickLines.Count;
            // With 21 ticks this is (21 + 1) / 2 - 1 = 10, the zero-based index of the middle
            // tick.
            var midTickNumber = (tickCount + 1) / 2 - 1; // mid tick is zero index member of list
            // The span is the height minus 25 at each end and minus one tick height. A 300-pixel
            // control with LineThickness 1 gives 300 - 50 - 4 = 246, the span used in the examples
            // here.
            var topPoint = _topPointY;

            // Ticks are about the mid tick which is placed at Y
            _tickScaleSpan = _height - topPoint * 2 - _tickLines[0].Height;

            // Twenty-one ticks make twenty gaps, so a span of 246 gives a spacing of 12.3 per
            // tick.
            _tickSpace = _tickScaleSpan / (tickCount - 1);
            // Middle tick 10 at spacing 12.3 and top 25 with line thickness 1 gives 10 * 12.3 + 25
            // + 0.5 = 148.5.
            _midPointY = midTickNumber * _tickSpace + _topPointY + LineThickness / 2;
            // The bottom is the last tick position plus one line thickness, so 20 * 12.3 + 25 + 1
            // = 272.
            _bottomPointY = ((tickCount - 1) * _tickSpace) + _topPointY + LineThickness;

            // The ticks are restacked from the top at the new spacing, which undoes any scroll.
            // The DrawIndicator call at the end reapplies the offset.
            double tickPlacerY = _topPointY;
            foreach (var tick in _tickLines)
            {
                Canvas.SetTop(tick, tickPlacerY);
                tickPlacerY = tickPlacerY + _tickSpace;
            }

            // The scale line now spans the real top and bottom, 25 to 272 for a 300-pixel control.
            _scaleLine.Y1 = _topPointY;
            _scaleLine.Y2 = _bottomPointY;


            // Items on the right side

            double x = 0;
            // The value box and value text are recentred on the new middle, at 148.5 - 10.4 =
            // 138.1 for the example size.
            double y = _midPointY - _textBoxHeight / 2;
            double y2 = _midPointY - _textBoxHeight / 2;
            // This places the lower deviation panel's bottom on the control's bottom edge, while
            // the upper panel's top goes to 0.
            double y3 = _height - _lowerDeviationStackPanel.Height;

            Canvas.SetTop(_upperDeviationStackPanel, x);
            Canvas.SetTop(_valueTextBox, y);
            Canvas.SetTop(_valueArrowBox, y2);
            Canvas.SetTop(_lowerDeviationStackPanel, y3);

            // The target and value handlers redraw with the new geometry, and the final
            // DrawIndicator draws once more.
            OnTargetChange();
            OnValueChange();

            DrawIndicator();
        }
        #endregion Private methods

        #region Dependency properties

        /// <summary>
        /// Guards the style-key override in the constructor. It is set on first construction and
        /// never reset.
        /// </summary>
        private static bool _isInitialized = false;


        /// <summary>
        /// Value and Target share units. Their difference times span / (2 × MaxDeviation) gives the
        /// target marker's offset in pixels.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(VerticalScaleIndicator),
                new PropertyMetadata(0.0, OnValueChanged));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set
            {
                this.SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Routes a property change to the instance. The as cast gives null for any other owner
        /// type, and then the call is skipped.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnValueChange();
        }

        public static readonly DependencyProperty TargetProperty =
          DependencyProperty.Register("Target", typeof(double), typeof(VerticalScaleIndicator),
              new PropertyMetadata(0.0, OnTargetChanged));

        public double Target
        {
            get { return (double)GetValue(TargetProperty); }
            set
            {
                this.SetValue(TargetProperty, value);
            }
        }

        private static void OnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnTargetChange();
        }

        /// <summary>
        /// Change sets the length of the change bar, using the same pixel scale as the target
        /// offset. Its callback only redraws.
        /// </summary>
        public static readonly DependencyProperty ChangeProperty =
          DependencyProperty.Register("Change", typeof(double), typeof(VerticalScaleIndicator),
              new PropertyMetadata(0.0, OnChangeChanged));

        public double Change
        {
            get { return (double)GetValue(ChangeProperty); }
            set
            {
                this.SetValue(ChangeProperty, value);
            }
        }

        private static void OnChangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnChangeChange();
        }

        /// <summary>
        /// Half the value range shown by the scale, 500 by default. Its registered callback is
        /// OnValueChanged, so a new value reformats the value text and redraws.
        /// </summary>
        public static readonly DependencyProperty MaxDeviationProperty =
          DependencyProperty.Register("MaxDeviation", typeof(double), typeof(VerticalScaleIndicator),
              new PropertyMetadata(500.0, OnValueChanged));

        public double MaxDeviation
        {
            get { return (double)GetValue(MaxDeviationProperty); }
            set
            {
                this.SetValue(MaxDeviationProperty, value);
            }
        }

        private static void OnMaxDeviationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnMaxDeviationChange();
        }

        /// <summary>
        /// Registered without metadata, so it defaults to false and has no callback. A new value
        /// shows only after the next rebuild, such as after a size or layout change.
        /// </summary>
        public static readonly DependencyProperty ShowMinorTicksProperty =
            DependencyProperty.Register("ShowMinorTicks", typeof(bool), typeof(VerticalScaleIndicator));

        public bool ShowMinorTicks
        {
            get { return (bool)GetValue(ShowMinorTicksProperty); }
            set
            {
                this.SetValue(ShowMinorTicksProperty, value);
            }
        }

        /// <summary>
        /// Default brushes in metadata are single instances, shared by every control of this type
        /// that keeps the default.
        /// </summary>
        public static readonly DependencyProperty ScaleBrushProperty =
            DependencyProperty.Register("ScaleBrush", typeof(SolidColorBrush), typeof(VerticalScaleIndicator),
                new PropertyMetadata(new SolidColorBrush() { Color = Colors.Black }, OnScaleBrushChanged));

        public SolidColorBrush ScaleBrush
        {
            get { return (SolidColorBrush)GetValue(ScaleBrushProperty); }
            set
            {
                this.SetValue(ScaleBrushProperty, value);
            }
        }

        /// <summary>
        /// Brush changes take two routes. ScaleBrush, TextBackgroundBrush and TextBrush only
        /// restyle through ChangeColor, while the line brushes rebuild through ChangeLayout.
        /// </summary>
        private static void OnScaleBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnScaleBrushChange();
        }

        /// <summary>
        /// LineBrush fills the ticks, and changing it rebuilds the whole control.
        /// </summary>
        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register("LineBrush", typeof(SolidColorBrush), typeof(VerticalScaleIndicator),
                new PropertyMetadata(new SolidColorBrush() { Color = Colors.Black }, OnLineBrushChanged));

        public SolidColorBrush LineBrush
        {
            get { return (SolidColorBrush)GetValue(LineBrushProperty); }
            set
            {
                this.SetValue(LineBrushProperty, value);
            }
        }

        private static void OnLineBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnLineBrushChange();
        }

        /// <summary>
        /// Colours the scale line. Its change callback is OnLineBrushChanged, so a change also
        /// triggers a full rebuild.
        /// </summary>
        public static readonly DependencyProperty ScaleLineBrushProperty =
            DependencyProperty.Register("ScaleLineBrush", typeof(SolidColorBrush), typeof(VerticalScaleIndicator),
                new PropertyMetadata(new SolidColorBrush() { Color = Colors.LightGray }, OnLineBrushChanged));

        public SolidColorBrush ScaleLineBrush
        {
            get { return (SolidColorBrush)GetValue(ScaleLineBrushProperty); }
            set
            {
                this.SetValue(ScaleLineBrushProperty, value);
            }
        }

        private static void OnScaleLineBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnScaleLineBrushChange();
        }

        /// <summary>
        /// Outlines the ticks, arrows and text paths. The default is parsed from an ARGB hex
        /// string, and any change rebuilds the control.
        /// </summary>
        public static readonly DependencyProperty LineStrokeBrushProperty =
            DependencyProperty.Register("LineStrokeBrush", typeof(SolidColorBrush), typeof(VerticalScaleIndicator),
                new PropertyMetadata(new SolidColorBrush() { Color = (Color)ColorConverter.ConvertFromString("#80FFFFFF") }, OnLineStrokeBrushChanged));

        public SolidColorBrush LineStrokeBrush
        {
            get { return (SolidColorBrush)GetValue(LineStrokeBrushProperty); }
            set
            {
                this.SetValue(LineStrokeBrushProperty, value);
            }
        }

        private static void OnLineStrokeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnLineStrokeBrushChange();
        }

        /// <summary>
        /// Fill of the value box, applied by ChangeColor without a rebuild.
        /// </summary>
        public static readonly DependencyProperty TextBackgroundBrushProperty =
            DependencyProperty.Register("TextBackgroundBrush", typeof(SolidColorBrush), typeof(VerticalScaleIndicator),
                new PropertyMetadata(new SolidColorBrush() { Color = Colors.White }, OnTextBackgroundBrushChanged));

        public SolidColorBrush TextBackgroundBrush
        {
            get { return (SolidColorBrush)GetValue(TextBackgroundBrushProperty); }
            set
            {
                this.SetValue(TextBackgroundBrushProperty, value);
            }
        }

        private static void OnTextBackgroundBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnTextBackgroundBrushChange();
        }

        /// <summary>
        /// Foreground of the value text, applied by ChangeColor.
        /// </summary>
        public static readonly DependencyProperty TextBrushProperty =
            DependencyProperty.Register("TextBrush", typeof(SolidColorBrush), typeof(VerticalScaleIndicator),
                new PropertyMetadata(new SolidColorBrush() { Color = Colors.Black }, OnTextBrushChanged));

        public SolidColorBrush TextBrush
        {
            get { return (SolidColorBrush)GetValue(TextBrushProperty); }
            set
            {
                this.SetValue(TextBrushProperty, value);
            }
        }

        private static void OnTextBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnTextBrushChange();
        }

        /// <summary>
        /// Drives the text box height (size × 1.2 + 4), the text box width (size × 4) and the
        /// measured text paths, so a change rebuilds everything.
        /// </summary>
        public static readonly DependencyProperty TextFontSizeProperty =
            DependencyProperty.Register("TextFontSize", typeof(double), typeof(VerticalScaleIndicator),
                new PropertyMetadata(14.0, OnTextFontSizeChanged));

        public double TextFontSize
        {
            get { return (double)GetValue(TextFontSizeProperty); }
            set
            {
                this.SetValue(TextFontSizeProperty, value);
            }
        }

        private static void OnTextFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnTextFontSizeChange();
        }

        /// <summary>
        /// GetPathData reads this on every call, and the change handler copies it into _typeface.
        /// </summary>
        public static readonly DependencyProperty TextFontNameProperty =
         DependencyProperty.Register("TextFontName", typeof(string), typeof(VerticalScaleIndicator),
             new PropertyMetadata("Segoe UI", OnTextFontNameChanged));

        public string TextFontName
        {
            get { return (string)GetValue(TextFontNameProperty); }
            set
            {
                this.SetValue(TextFontNameProperty, value);
            }
        }

        private static void OnTextFontNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnTextFontNameChange();
        }

        /// <summary>
        /// Sets the tick height and the scale and target line thickness. The change handler resets
        /// values below 1 to 1.
        /// </summary>
        public static readonly DependencyProperty LineThicknessProperty =
          DependencyProperty.Register("LineThickness", typeof(double), typeof(VerticalScaleIndicator),
              new PropertyMetadata(1.0, OnLineThicknessChanged));

        public double LineThickness
        {
            get { return (double)GetValue(LineThicknessProperty); }
            set
            {
                this.SetValue(LineThicknessProperty, value);
            }
        }

        private static void OnLineThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnLineThicknessChange();
        }

        /// <summary>
        /// A plain int whose sign picks the side: negative faces left, zero or positive faces
        /// right. The default is 1.
        /// </summary>
        public static readonly DependencyProperty ScaleOrientationProperty =
          DependencyProperty.Register("ScaleOrientation", typeof(int), typeof(VerticalScaleIndicator),
              new PropertyMetadata(1, OnScaleOrientationChanged));

        public int ScaleOrientation
        {
            get { return (int)GetValue(ScaleOrientationProperty); }
            set
            {
                this.SetValue(ScaleOrientationProperty, value);
            }
        }

        private static void OnScaleOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnScaleOrientationChange();
        }

        /// <summary>
        /// Stroke of the change bar. ChangeColor applies it, and a change also triggers a rebuild.
        /// </summary>
        public static readonly DependencyProperty ChangeLineBrushProperty =
          DependencyProperty.Register("ChangeLineBrush", typeof(SolidColorBrush), typeof(VerticalScaleIndicator),
              new PropertyMetadata(new SolidColorBrush() { Color = Colors.Black }, OnChangeBrushChanged));

        public SolidColorBrush ChangeLineBrush
        {
            get { return (SolidColorBrush)GetValue(ChangeLineBrushProperty); }
            set
            {
                this.SetValue(ChangeLineBrushProperty, value);
            }
        }

        private static void OnChangeBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnChangeBrushChange();
        }

        /// <summary>
        /// Width of the change bar before setup adds 2. The change handler clamps it to the range 1
        /// to 30.
        /// </summary>
        public static readonly DependencyProperty ChangeLineThicknessProperty =
          DependencyProperty.Register("ChangeLineThickness", typeof(double), typeof(VerticalScaleIndicator),
              new PropertyMetadata((double)10, OnChangeLineThicknessChanged));

        public double ChangeLineThickness
        {
            get { return (double)GetValue(ChangeLineThicknessProperty); }
            set
            {
                this.SetValue(ChangeLineThicknessProperty, value);
            }
        }

        private static void OnChangeLineThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnChangeLineThicknessChange();
        }

        /// <summary>
        /// Shows or collapses the change bar, and a change rebuilds the control.
        /// </summary>
        public static readonly DependencyProperty ShowChangeLineProperty =
         DependencyProperty.Register("ShowChangeLine", typeof(bool), typeof(VerticalScaleIndicator),
             new PropertyMetadata(false, OnShowChangeLine));

        public bool ShowChangeLine
        {
            get
            {
                return (bool)GetValue(ShowChangeLineProperty);
            }
            set
            {
                SetValue(ShowChangeLineProperty, value);
            }
        }

        private static void OnShowChangeLine(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var m = (d as VerticalScaleIndicator);
            m?.OnShowChangeLineChange();
        }

        /// <summary>
        /// Registered with no callback and a default of false. DrawIndicator sets deviation panel
        /// visibility only when it is true, apart from the zero case.
        /// </summary>
        public static readonly DependencyProperty ShowDeviationProperty =
         DependencyProperty.Register("ShowDeviation", typeof(bool), typeof(VerticalScaleIndicator));

        public bool ShowDeviation
        {
            get
            {
                return (bool)GetValue(ShowDeviationProperty);
            }
            set
            {
                SetValue(ShowDeviationProperty, value);
                // The colours are reapplied when set through this property, though not when set by
                // binding or style.
                ChangeColor();
            }
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Does nothing until setup has made the value text box. After that it reformats the text
        /// and redraws the whole indicator.
        /// </summary>
        private void OnValueChange()
        {
            if (_valueTextBox != null)
            {
                _valueTextBox.Text = FormatValue(Value);
                DrawIndicator();
            }
        }

        /// <summary>
        /// Replaces the target text path with the formatted Target and redraws. Target 1234.4 reads
        /// 1234, and 5 reads 5.00.
        /// </summary>
        private void OnTargetChange()
        {
            if (_targetText != null)
            {
                // The old width is kept so the left-facing text stays aligned on its right edge
                // when the number changes length.
                var width = _targetTextWidth;

                _targetText.Data = GetPathData(FormatValue(Target), out _targetTextWidth, out _targetTextHeight);

                if (_orientation == OrientationType.kLeftOrientation)
                {
                    var x = Canvas.GetLeft(_targetText);
                    // Shifting by the old width minus the new width keeps the right edge fixed. An
                    // old width of 30 and a new width of 40 move the text 10 pixels left.
                    Canvas.SetLeft(_targetText, x + width - _targetTextWidth);
                }
                DrawIndicator();
            }
        }
        private void OnChangeChange()
        {
            DrawIndicator();
        }

        private void OnScaleBrushChange()
        {
            ChangeColor();
        }
        private void OnTextBackgroundBrushChange()
        {
            ChangeColor();
        }

        private void OnTextBrushChange()
        {
            ChangeColor();
        }

        private void OnTextFontSizeChange()
        {
            ChangeLayout();
        }

        /// <summary>
        /// If the Typeface cannot be made, the previous one is kept, but the rebuild still runs,
        /// since GetPathData reads TextFontName directly.
        /// </summary>
        private void OnTextFontNameChange()
        {
            try
            {
                Typeface typeface = new Typeface(TextFontName);
                _typeface = typeface;
            }
            catch
            {
                Logger.LogWarning("Cannot create typeface with font name " + TextFontName);
            }
            ChangeLayout();
        }

        /// <summary>
        /// The stroke brush is set on each shape when it is created, so a change needs a rebuild.
        /// </summary>
        private void OnLineStrokeBrushChange()
        {
            ChangeLayout();
        }

        private void OnLineBrushChange()
        {
            ChangeLayout();
        }

        private void OnScaleLineBrushChange()
        {
            ChangeLayout();
        }

        /// <summary>
        /// Setting LineThickness inside its own callback raises the callback again with 1. A value
        /// such as 0.5 therefore rebuilds twice: once in the nested call and once here.
        /// </summary>
        private void OnLineThicknessChange()
        {
            // Line thickness is held at one or more because the tick and scale positions depend on
            // it.
            if (LineThickness < 1)
            {
                LineThickness = 1;
            }
            ChangeLayout();
        }

        private void OnChangeBrushChange()
        {
            ChangeLayout();
        }

        /// <summary>
        /// A value of 50 is set to 30, which re-enters this handler and rebuilds there, and then
        /// this call rebuilds again.
        /// </summary>
        private void OnChangeLineThicknessChange()
        {
            // Change line thickness is kept between 1 and 30.
            if (ChangeLineThickness < 1)
            {
                ChangeLineThickness = 1;
            }
            else if (ChangeLineThickness > 30)
            {
                ChangeLineThickness = 30;
            }
            ChangeLayout();
        }

        private void OnShowChangeLineChange()
        {
            ChangeLayout();
        }

        private void OnScaleOrientationChange()
        {
            // Any negative value faces left; zero and positive face right.
            if (ScaleOrientation < 0)
            {
                this._orientation = OrientationType.kLeftOrientation;
            }
            else
            {
                this._orientation = OrientationType.kRightOrientation;
            }
            ChangeLayout();
        }
        private void OnMaxDeviationChange()
        {
        }

        /// <summary>
        /// Layout changes rerun the full size-change path, which rebuilds all shapes.
        /// </summary>
        private void ChangeLayout()
        {
            OnRenderSizeChanged(null);
        }
        /// <summary>
        /// Applies colours to whichever shapes exist, so it does nothing before setup.
        /// SetupControlUnsafe calls it through OnScaleBrushChange once the shapes are built.
        /// </summary>
        private void ChangeColor()
        {
            if (_valueArrowBox != null)
            {
                _valueArrowBox.Stroke = ScaleBrush;
                _valueArrowBox.Fill = TextBackgroundBrush;
            }
            if (_valueTextBox != null)
            {
                _valueTextBox.Foreground = TextBrush;
            }
            if (_changeLine != null)
            {
                _changeLine.Stroke = ChangeLineBrush;
            }

        }
        #endregion
    }
}
