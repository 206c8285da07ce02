using System.Collections.Generic;

namespace SolviZa
{
	partial class BorderedScreenGroup
	{
		/// <summary>
		/// Where a screen point falls on the group: outside, on one of the four borders (the band
		/// between the outer size and the content), or inside.
		/// </summary>
		public HitTestType hitTest(ScreenPoint point)
		{
			int x = point.X.PixelValue - Position.X.PixelValue, y = point.Y.PixelValue - Position.Y.PixelValue;
			int width = getWidth().PixelValue, height = getHeight().PixelValue;
			if (x < 0 || y < 0 || x >= width || y >= height)
				return HitTestType.Outside;
			int borderX = (width - contentWidth.PixelValue) / 2, borderY = (height - contentHeight.PixelValue) / 2;
			if (x < borderX)
				return HitTestType.LeftBorder;
			if (y < borderY)
				return HitTestType.TopBorder;
			if (x >= width - borderX)
				return HitTestType.RightBorder;
			if (y >= height - borderY)
				return HitTestType.BottomBorder;
			return HitTestType.Inside;
		}
	}

	public partial class CompassRosePresentation
	{
		/// <summary>Shows or hides every ring (and whatever else) the presentation holds.</summary>
		private static void setRingVisibility(IEnumerator<DisplayObject> children, bool visible)
		{
			while (children.MoveNext())
				children.Current.Visibility = visible;
		}
	}

	public partial class GridLinePresentation
	{
		/// <summary>Shows or hides every child; the caller restores the grid line itself.</summary>
		private static void setGLabelVisibility(IEnumerator<DisplayObject> children, bool visible)
		{
			while (children.MoveNext())
				children.Current.Visibility = visible;
		}
	}
}
