namespace SolviZa {
	// Spec Section 6.4 Plot Modeling


	// strobe types distinguish between sources of plots.
	public class StrobeTypeModel {
		#region Attributes
		// data members
		private StrobeAgeModel[] m_ages;

		private int m_currentAge;
		private int m_numberOfAges;
		#endregion

		#region Operations

		// constructors
		public StrobeTypeModel(int numberOfAges) {
			m_numberOfAges = numberOfAges;
			// Same scheme as PlotTypeModel: the first call to age() moves the current slot to 0.
			m_currentAge = m_numberOfAges-1;  // will become age 0 after age function is called
			m_ages = new StrobeAgeModel[numberOfAges];
		}

		public void addStrobe(StrobeModel strobe) {
			StrobeAgeModel p = m_ages[m_currentAge];
			if (p != null) {
				p.addStrobe(strobe);
			}
		}

		public void age() {


			// The twisted procesion of 'ages'
			for (int i = 0; i < m_numberOfAges; i++) {
				StrobeAgeModel p = m_ages[(m_currentAge  + i) % m_numberOfAges];
				if (0 < m_numberOfAges  && p != null) {
					// Same labelling as PlotTypeModel.age(). Example with 3 ages and current slot
					// 2: slot 2 gets 1, slot 0 gets 0, slot 1 gets 2.
					p.Age = (1 - i + m_numberOfAges) % m_numberOfAges;
					// This modulus is necessary due to MSVC's behavior with respect to negative operands.
				}
			}


			m_currentAge = (++m_currentAge % m_numberOfAges);
		}

		// data member accessor methods
		public StrobeAgeModel getStrobeAge(int age) {
			// The age is an offset from the current slot, not an array index.
			int i = (m_currentAge - age + m_numberOfAges) % m_numberOfAges;
			return m_ages[i];
		}

		public void  addStrobeAge(StrobeAgeModel strobeAge, int age) {
	    // Unlike PlotTypeModel.addPlotAge, the replaced age model is not disposed.
	    m_ages[age] = strobeAge;
		}
		#endregion
	}
}
