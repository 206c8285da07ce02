using System;
using System.Linq;


using System.Runtime.InteropServices;

namespace SolviZa {
	public class SensorModel:PositionedModel
	{
		#region Attributes
		// data members
		private int m_sensorID;
		private int m_scanRate;
		private int m_sectorsPerScan;
		private int m_numberOfAges;
		private int m_currentSectorID;
		private int m_currentAge;
		private int m_numberOfPlotTypes;
		private int m_numberOfStrobeTypes;
		private bool m_GenerateTree;

		// tracking range of the sensor
		private WorldDistance m_range;

		// collection of sectors 
		private SectorModel[] m_sectors;
		#endregion

		#region Operations

		// constructors
		public SensorModel(int sensorID, int scanRate, int sectorsPerScan, int numberOfAges,
												int numberOfPlotTypes, int numberOfStrobeTypes, [MarshalAs(UnmanagedType.U1)] bool generateTree)
		{
			m_sensorID = sensorID;
			m_scanRate = scanRate;
			// Every count is clamped to at least 1, so the arrays are never empty and the sector
			// and age moduli never divide by zero.
			m_sectorsPerScan = ( 1 > sectorsPerScan)?  1:sectorsPerScan;
			m_numberOfAges = (1 > numberOfAges)? 1: numberOfAges;
			m_currentSectorID = 0;
			m_currentAge = 0;
			m_numberOfPlotTypes = (1 > numberOfPlotTypes)? 1 : numberOfPlotTypes;
			m_numberOfStrobeTypes = (1 > numberOfStrobeTypes)? 1: numberOfStrobeTypes;
		m_GenerateTree = generateTree;

		m_range = new Meter();

		try {
		    // With generateTree false, m_sectors is allocated empty and the sectors are supplied
		    // through addSector.
		    if (generateTree) { buildModelTree(); } else { m_sectors = new SectorModel[m_sectorsPerScan]; }
		} catch (Exception ) {
		    Dispose(true);
		    throw;
		}

	}

		// data member accessor methods
		public int  SensorID { get { return m_sensorID; } }
		public int  NumberOfAges { get { return m_numberOfAges; } }
		public int  NumberOfPlotTypes { get { return m_numberOfPlotTypes; } }
		public int  NumberOfStrobeTypes { get { return m_numberOfStrobeTypes; } }

		// While it is incorrect in a typical 'singular' sense for these variables to be
		// 'set' externally to the sensor, (they are really functions of sensor's
		// model complexity), the sensor is made public to preserve functionality
		// for legacy code that needs to alter the scan rate.
		public int  ScanRate { set { m_scanRate = value; } get { return m_scanRate; } }
		public WorldDistance Range  { set { m_range = value; } get { return m_range; } }
		public int NumberOfSectors { get { return m_sectorsPerScan; } }

		// sensor methods

		// add a plot to the current sector
		public void addPlot(GeoPlotModel plot) {
			// Overwrites any sensor ID the caller set, so every plot carries the ID of the sensor
			// that received it.
			plot.SensorID = m_sensorID;
			m_sectors[m_currentSectorID].addPlot(plot);
			GC.KeepAlive(this);
		}

		// add a strobe to the current sector
		public void addStrobe(StrobeModel strobe) {
			strobe.SensorID = m_sensorID;
			m_sectors[m_currentSectorID].addStrobe(strobe);
			GC.KeepAlive(this);
		}



		// age the current sector
		public virtual void  age()
		{
			// refreshes the PlotAgeModels that are currently displayed
			m_sectors[m_currentSectorID].completeCurrentAge();

			// age the current sector
			m_sectors[m_currentSectorID].age();

			// move to next sector;
	    	m_currentSectorID = (++m_currentSectorID % m_sectorsPerScan);

			// notify our clients that we have been updated.
			notifyUpdate();
		}

		// get the sector indexed by sectorID
		public SectorModel getSector(int sectorID) {
			return m_sectors[sectorID];
		}

		public int CurrentSectorID { get {return m_currentSectorID;} }

		public Angle CurrentAzimuth {
			get {
				int totalSectors = m_sectorsPerScan;
				// The azimuth is the start of the current sector. Example: with 8 sectors, sector
				// 3 gives 3 * 45 = 135 degrees.
				double currentAzimuthInDegrees = (m_currentSectorID % totalSectors)*(360.0/totalSectors);
				return new DegreeAngle(currentAzimuthInDegrees);
			}
		}

		public void addSector(SectorModel sector) {
			// Stored by the sector's own SectorID, which must be 0 to sectorsPerScan-1. Any sector
			// already there is replaced without being disposed.
			m_sectors[sector.SectorID] = sector;
			GC.KeepAlive(this);
		}

		//
		// protected methods
		//

		// build the model tree for this sensor
		protected virtual void buildModelTree() {
			// Builds the full tree: sectors, then plot and strobe types per sector, then one age
			// model per age.
			m_sectors = new SectorModel[m_sectorsPerScan];

			for (int k = 0; k < m_sectorsPerScan; k++) {
				SectorModel s = new SectorModel(k, m_numberOfAges, m_numberOfPlotTypes, m_numberOfStrobeTypes);

					// create plotType models for this sector
				for (int j = 0; j < m_numberOfPlotTypes; j++) {
					// create plot age models for this plot type
					PlotTypeModel t = new PlotTypeModel(m_numberOfAges);
					for (int i = 0; i < m_numberOfAges; i++) {
							// Every slot is filled before t.age(), because age() skips null slots
							// and would leave them unlabelled.
							PlotAgeModel a = new PlotAgeModel(m_numberOfAges);
						t.addPlotAge(a, i);
					}

					// age the plot type from -1 to 0 so current age is age 0
					t.age();

					// add plot type model to sector
					s.addPlotType(t, j);
				}

					// create strobeType models for this sector
				for (int j = 0; j < m_numberOfStrobeTypes; j++) {
					// create strobe age models for this strobe type
					StrobeTypeModel u = new StrobeTypeModel(m_numberOfAges);
					for (int i = 0; i < m_numberOfAges; i++) {
						// Same rule as for plots: all strobe ages must exist before u.age() runs.
						StrobeAgeModel a = new StrobeAgeModel();
						u.addStrobeAge(a, i);
					}

					// age the strobe type from -1 to 0 so current age is age 0
					u.age();

					// add strobe type model to sector
					s.addStrobeType(u, j);
				}

				// finally add the sector model to the sensor
				addSector(s);
			}
		}

		#endregion
	}
}
