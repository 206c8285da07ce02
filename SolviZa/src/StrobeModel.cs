/*
 * Holds one strobe's sensor and type IDs, azimuth, width, maximum range and age as plain settable
 * properties.
 */
namespace SolviZa
{
	// Strobe representation as specified in section 6.4 'Plot Mdoeling' of
	// The Spec.
	//
	public class StrobeModel: PositionedModel
	{
		#region Attributes
		private int m_sensorID;
		private int m_strobeTypeID;
		private WorldDistance m_range;
		private Angle m_azimuth;
		private Angle m_width;


		// age of the strobe
		int m_age;
		#endregion

		#region Operations


		public StrobeModel() {
			// -1 marks no sensor until SensorModel.addStrobe stamps its own ID; the type defaults
			// to 0 and the range to 10000 meters.
			m_sensorID = -1;
			m_strobeTypeID = 0;
			m_range = new Meter(10000);
			m_azimuth = new DegreeAngle(0.0);
			m_width = new DegreeAngle(0.0);
		}

		public int SensorID { get { return m_sensorID;} set { m_sensorID = value; }}
		public Angle Azimuth { get { return m_azimuth;} set { m_azimuth = value; }}
		public Angle StrobeWidth { get { return m_width;} set { m_width = value; }}
		public WorldDistance MaximumRange { get { return m_range;} set { m_range = value; }}
		public int StrobeTypeID { get { return m_strobeTypeID;} set { m_strobeTypeID = value; }}
		/// <summary>
		/// Stored as int and exposed as uint, with a cast each way.
		/// </summary>
		public uint Age { get { return (uint) m_age;} set { m_age = (int) value; }}
		#endregion
	}
}
