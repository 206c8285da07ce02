/*
 * Plain generic width/height and X/Y pairs; the multiply operator goes through dynamic, so T must
 * support multiplication at run time.
 */
namespace iXFlight.ImageSDK
{
	public class Size<T>
	{
		public T Width { get; set; }
		public T Height { get; set; }

		public Size()
		{
		}
		public Size(T w, T h)
		{
			Width = w;
			Height = h;
		}

		public static Size<T> operator *(Size<T> lhs, T rhs) => new Size<T>(lhs.Width * (dynamic)rhs, lhs.Height * (dynamic)rhs);
	}

	public class Point<T>
	{
		public T X { get; set; }
		public T Y { get; set; }

		public Point()
		{
		}
		public Point(T xx, T yy)
		{
			X = xx;
			Y = yy;
		}
	}
}
