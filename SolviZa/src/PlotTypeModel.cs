namespace SolviZa {
	// Spec Section 6.4 Plot Modeling

	// plot types distinguish between sources of plots.
	public class PlotTypeModel
	{
		#region Attributes
		// data members
		private PlotAgeModel[] m_ages;

		private int m_currentAge;
		private int m_numberOfAges;

		#endregion

		#region Operations

		// constructors
		public PlotTypeModel(int numberOfAges) {
			m_currentAge = 0;
			m_numberOfAges = numberOfAges;
			// Starts at the last slot so that the first call to age() wraps the current slot to 0.
			m_currentAge = m_numberOfAges - 1;  // will become age 0, in age function
			m_ages = new PlotAgeModel[numberOfAges];
		}

		public void addPlot(GeoPlotModel plot) {
			PlotAgeModel p = m_ages[m_currentAge];
			if (p != null) {
				p.addPlot(plot);
			}
		}

		public void age() {
			for (int i = 0; i < m_numberOfAges; i++) {
				PlotAgeModel p = m_ages[(m_currentAge + i) % m_numberOfAges];
				if (0 < m_numberOfAges && p != null) {
					// Adding numberOfAges keeps the operand positive, since i is at most n-1.
					// Example with 3 ages and current slot 2: slot 2 gets age 1, slot 0 gets age
					// 0, and slot 1 gets age 2.
					p.Age = (1 - i + m_numberOfAges) % m_numberOfAges;
					// This modulus is necessary due to MSVC's behavior with respect to negative operands.
				}
			}


			// SensorModel clamps the age count to at least 1, so this divisor is nonzero for trees
			// it builds.
			m_currentAge = (m_currentAge + 1) % m_numberOfAges;
		}

		// refreshes the PlotAgeModels that are currently displayed
		public void completeCurrentAge() {
			PlotAgeModel p = m_ages[m_currentAge];
			if (p != null) {
				p.completeCurrentAge();
			}
		}

		public int NumberOfAges {
			get {
				return m_numberOfAges;
			}
		}

		public int  CurrentAge {
			get {
				return m_currentAge;
			}
		}

		// data member accessor methods
		public PlotAgeModel getPlotAge(int age) {
			// The age is an offset back from the current slot and must be 0 or more; the modulus wraps
			// it.
			return m_ages[((m_currentAge - age) % m_numberOfAges + m_numberOfAges) % m_numberOfAges];
		}

		public void  addPlotAge(PlotAgeModel plotAge, int age) {
			// The replaced age model is disposed, so callers must not keep using it.
			if (m_ages[age] != null) {
				m_ages[age].Dispose();
			}
	    	m_ages[age] = plotAge;
		}

		#endregion
	}
}
