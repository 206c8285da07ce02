using System;
using System.Linq;



namespace SolviZa {
	// A SectorModel represents a segment of the surveillance volume
	// that is covered by a sensor.  This is a cylindrical cut that
	// spans from the bore-earth center, out to the sensor's maximum range.
	//
	// It's top and bottom faces are the elevation surfaces of the sensor.
	// The sides of the sector are the left and right boundaries of the
	// tracking radar during the azimuth scan.
	//
	// An azimuth scan consists of a number of sectors.  The sensor constantly
	// cycles throuth a series of slewing through azimuth, updating plot and model
	// information along the way.

	// Spec Section 6.5 Presenting Plots
	public class SectorModel {
		#region Attributes
		// data members
		private PlotTypeModel[] m_plotTypes;
		private StrobeTypeModel[] m_strobeTypes;

		// sector ID tells us which SectorModel this is for the sensor
		private int m_sectorID;

		// number of ages of plot types and of strobe types for this sector
		private int m_numberOfAges;
		private int m_numberOfStrobeTypes;
		private int m_numberOfPlotTypes;
		#endregion

		#region Operations

		// constructor
		public SectorModel(int sectorID, int numberOfAges, int numberOfPlotTypes, int numberOfStrobeTypes) {
			m_sectorID = sectorID;
			m_numberOfAges = numberOfAges;
			m_numberOfStrobeTypes = numberOfStrobeTypes;
			m_numberOfPlotTypes = numberOfPlotTypes;

			// allocate data members
			m_plotTypes = new PlotTypeModel[numberOfPlotTypes];
			m_strobeTypes = new StrobeTypeModel[numberOfStrobeTypes];
		}

		// add a plot to this sector
		public void addPlot(GeoPlotModel plot) {
			// An out-of-range type ID throws. A null type slot drops the plot silently.
			if (m_plotTypes[plot.PlotTypeID] != null) {
				m_plotTypes[plot.PlotTypeID].addPlot(plot);
			}
		}

		// add a strobe to this sector
		public void addStrobe(StrobeModel strobe) {
					if (m_strobeTypes[strobe.StrobeTypeID] != null) {
				m_strobeTypes[strobe.StrobeTypeID].addStrobe(strobe);
			}
		}

		// notifies plot types with visible plots that they are
		// progressing to the next plot age.
		public void completeCurrentAge() {
			// Only plot types are notified; strobe types have no completion step.
			for (int i = 0; i < m_numberOfPlotTypes; i++) {
				PlotTypeModel t = m_plotTypes[i];
				if (t != null) {
					t.completeCurrentAge();
				}
			}
		}

		// age all plot and strobe types in this sector
		public void age()
		{

			// age plot types
			for (int i = 0; i < m_numberOfPlotTypes; i++) {
				PlotTypeModel t = m_plotTypes[i];
				if (t != null) {
					t.age();
				}
			}

			// age strobe types

			StrobeTypeModel t2;
			for (int i = 0; i < m_numberOfStrobeTypes; i++) {
				t2 = m_strobeTypes[i];
				if (t2 != null) {
					t2.age();
				}
			}
		}

		// add strobe type to a given type ID
		public void addStrobeType(StrobeTypeModel strobeType, int type) {
			// Only the upper bound is checked, so a negative type throws. The replaced type is
			// disposed only if it implements IDisposable, which the shown type classes do not.
			if (type < m_numberOfStrobeTypes) {
					if (m_strobeTypes[type] != null) {
						(m_strobeTypes[type] as IDisposable)?.Dispose();
					}
				m_strobeTypes[type] = strobeType;
			}
		}

		// add plot type to a given type ID
		public void addPlotType(PlotTypeModel plotType, int type) {
		if (type < m_numberOfPlotTypes) {
				if (m_plotTypes[type] != null) {
					(m_plotTypes[type] as IDisposable)?.Dispose();
				}
			m_plotTypes[type] = plotType;
			}
		}

		// retrieve a plot type from this sector
		public PlotTypeModel getPlotType( int typeID) {
			PlotTypeModel ret = null;

			// Returns null for type IDs past the end instead of throwing.
			if (typeID < m_numberOfPlotTypes) {
				ret = m_plotTypes[typeID];
			}

			return ret;
		}

		// retrieve a strobe type from this sector
		public StrobeTypeModel getStrobeType(int typeID) {
			StrobeTypeModel ret = null;

			if (typeID < m_numberOfStrobeTypes) {
				ret = m_strobeTypes[typeID];
			}

			return ret;
		}

		// data accessor methods
		public int SectorID {
			get {
				return m_sectorID ;
			}
		}
		public int NumberOfAges {
			get {
				return m_numberOfAges;
			}
		}
		public int NumberOfPlotTypes {
			get {
				return m_numberOfPlotTypes;
			}
		}
		public int NumberOfStrobeTypes {
			get {
				return m_numberOfStrobeTypes;
			}
		}
		#endregion
	}
}
