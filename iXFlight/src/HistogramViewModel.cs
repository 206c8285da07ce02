/*
 * Turns 256-bin histogram counts into WPF path segments that draw each curve inside a unit box,
 * with bin index mapped to x from 0 to 1 and count mapped to y from 0 to 1. The single-array
 * Update fills Points and clears the three colour curves. The three-channel Update derives a grey
 * curve by averaging the channels and scales all four by one shared maximum. Property-change
 * notifications are raised only after every curve has been replaced. Reset draws a flat all-zero
 * curve.
 */
using Caliburn.Micro;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace iXFlight
{
    class HistogramViewModel : Screen
    {
        #region Properties

        public PathSegmentCollection Points { get; private set; }

        public PathSegmentCollection PointsRed { get; private set; }

        public PathSegmentCollection PointsGreen { get; private set; }

        public PathSegmentCollection PointsBlue { get; private set; }

        #endregion

        public HistogramViewModel()
        {

        }

        public void Update(int[] data)
        {
            // data must hold at least 256 entries, since the static Update reads indices 0 to 255,
            // and it must not be empty, because Max() throws on an empty sequence.
            Points = Update(data, data.Max());

            // reset count values (not used with single data)
            PointsRed = null;
            PointsGreen = null;
            PointsBlue = null;

            NotifyOfPropertyChange(nameof(Points));
            NotifyOfPropertyChange(nameof(PointsRed));
            NotifyOfPropertyChange(nameof(PointsGreen));
            NotifyOfPropertyChange(nameof(PointsBlue));

        }

        public void Update(int[] red, int[] green, int[] blue)
        {
            int[] grey = CreateGrey(red, green, blue);
            // One maximum across all four arrays keeps the curves on a common vertical scale: if
            // the red peak is 500 and the grey peak is 300, every curve is divided by 500, so grey
            // tops out at 0.6.
            int max = (new int[] { grey.Max(), red.Max(), green.Max(), blue.Max() }).Max();

            Points = Update(grey, max);
            PointsRed = Update(red, max);
            PointsGreen = Update(green, max);
            PointsBlue = Update(blue, max);

            NotifyOfPropertyChange(nameof(Points));
            NotifyOfPropertyChange(nameof(PointsRed));
            NotifyOfPropertyChange(nameof(PointsGreen));
            NotifyOfPropertyChange(nameof(PointsBlue));
        }

        public void Reset()
        {
            Update(new int[256]);
        }

        static PathSegmentCollection Update(int[] data, int max)
        {
            var points = new PathSegmentCollection();

            // An all-zero histogram gives max 0, and 0.0 / 0 would yield NaN points; clamping to 1
            // keeps every y at 0.
            if (max <= 0)
                max = 1;

            // The unstroked segments at (0,0) and (1,0) pin the curve's ends to the baseline
            // without drawing those edges, so the path can be filled as an area under the curve.
            points.Add(new LineSegment(new Point(0, 0), false));

            for (int i = 0; i < 256; i++)
                points.Add(new LineSegment(new Point((double)i / 255, 1.0 * data[i] / max), true));

            points.Add(new LineSegment(new Point(1, 0), false));

            return points;
        }

        static int[] CreateGrey(int[] red, int[] green, int[] blue)
        {
            var grey = new int[256];

            for (int i = 0; i < 256; i++)
            {
                // Integer division truncates, so counts 1, 1 and 2 give a grey value of 1.
                grey[i] = (red[i] + green[i] + blue[i]) / 3;
            }

            return grey;
        }
    }
}
