/*
 * Model holding a geographic position, altitude, orientation, and horizontal and vertical speeds.
 * Setters replace a stored value only when the new one differs, and none of them raises an event,
 * so listeners learn of changes only when notifyUpdate is called afterwards.
 */
using System;
namespace SolviZa
{
	public class PositionedModel : Model
	{
		protected Orientation3D orientation3d;
		protected Meter verticalDistance;
		protected LatLongPoint geoPosition;
		protected MetersPerSecond horizontalSpeed;
		protected MetersPerSecond vertSpeed;

		public PositionedModel()
		{
			bool constructed;
			constructed = false;
			// If building any field throws, the model is disposed, which raises the destroy event,
			// before the exception leaves the constructor.
			try
			{
				orientation3d = new Orientation3D();
				verticalDistance = new Meter();
				geoPosition = new LatLongPoint();
				horizontalSpeed = new MetersPerSecond();
				vertSpeed = new MetersPerSecond();
				constructed = true;
			}
			finally
			{
				if (!constructed)
					Dispose(true);
			}
		}

		public GeoPoint Position
		{
			set
			{
				if ((GeoPoint)geoPosition != value)
					geoPosition = new LatLongPoint(value);
			}
			get
			{
				return geoPosition;
			}
		}

		public GeoPoint3D Position3D
		{
			set
			{
				LatLongPoint newPosition;
				Meter meterAltitude;
				// Latitude/longitude and altitude are split out and compared separately, so one
				// can change without the other being replaced.
				newPosition = new LatLongPoint(value);
				meterAltitude = new Meter(value.Altitude);
				if ((GeoPoint)geoPosition != (GeoPoint)(newPosition))
					geoPosition = newPosition;
				if ((WorldDistance)verticalDistance != (WorldDistance)(meterAltitude))
					verticalDistance = meterAltitude;
			}
			get
			{
				GeoPoint3D gpt;
				// Latitude, longitude and altitude are reassembled into a new GeoPoint3D on each
				// read.
				gpt = new GeoPoint3D();
				gpt.Latitude = geoPosition.Latitude;
				gpt.Longitude = geoPosition.Longitude;
				gpt.Altitude = verticalDistance;
				GC.KeepAlive(this);
				return gpt;
			}
		}

		public WorldDistance VerticalPosition
		{
			set
			{
				if ((WorldDistance)verticalDistance != value)
					verticalDistance = new Meter(value);
			}
			get
			{
				return verticalDistance;
			}
		}

		public Orientation3D Orientation
		{
			set
			{
				orientation3d = (Orientation3D)value;
			}
			get
			{
				return orientation3d;
			}
		}

		public Azimuth Heading
		{
			set
			{
				Angle geoYaw;
				// Heading and yaw have opposite signs: a heading of 0.5 radians is stored as a yaw
				// of -0.5 radians, and the getter negates it back.
				geoYaw = new Angle(-value.AngleValue.Radians);
				if (orientation3d.Yaw.Radians != geoYaw.Radians)
					orientation3d.Yaw = (Angle)geoYaw;
				GC.KeepAlive(this);
			}
			get
			{
				Azimuth geoHeading;
				geoHeading = new Azimuth(new Angle(-orientation3d.Yaw.Radians));
				GC.KeepAlive(this);
				return geoHeading;
			}
		}

		public Speed HorizontalSpeed
		{
			set
			{
				if ((Speed)horizontalSpeed != value)
					horizontalSpeed = new MetersPerSecond(value.MetersPerSecondValue);
				GC.KeepAlive(this);
			}
			get
			{
				return horizontalSpeed;
			}
		}

		public Speed VerticalSpeed
		{
			set
			{
				if ((Speed)vertSpeed != value)
					vertSpeed = new MetersPerSecond(value.MetersPerSecondValue);
				GC.KeepAlive(this);
			}
			get
			{
				return vertSpeed;
			}
		}
	}
}
