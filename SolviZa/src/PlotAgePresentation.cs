/*
 * Draws one age slot of plots for one plot type as a single GeoMarker whose points and colour
 * follow a PlotAgeModel. Each model update copies the model's age through the Age setter, which
 * picks a colour from the supplied list, and then replaces the marker's points. The static blend
 * helpers build that colour list, with index 0 holding the youngest colour. The marker must exist
 * before Age is set, so initialize runs before the presentation subscribes to the model.
 */
using System;
using System.Collections.Generic;




namespace SolviZa {
	// Spec Section 6.5 Presenting Plots



	// A note about plot presentation.  Models always allocate at least one
	// age and one plot type.  Automatically.  Regardless if data is going to
	// be presented or not.

	public class PlotAgePresentation : BasicPresentation, IModelListener {
// Underlying implementation choice details:

// The base presentation of each age of plots
// gets redrawn on every model update.


	#region Attributes
		// data members
		protected GeoMarker _point;
		private PlotAgeModel _plotAgeModel;

		private int _age;
		private int _typeID;
		private int _sensorID;
		private int _symbolSize;
		private List<Color> _ageColors;
    #endregion

    #region Operations
    // constructors
    public PlotAgePresentation(PlotAgeModel plotAgeModel, int typeID, int age, int sensorID, List<Color> ageColors) {
		_plotAgeModel = plotAgeModel;
		_age = age;
		_typeID = typeID;
		_sensorID = sensorID;
		// Default size in pixels-or-units of the marker; initialize copies it to the marker.
		_symbolSize = 20;
		_ageColors = ageColors;
		try {
			initialize();
		    if (_plotAgeModel != null) {
				_plotAgeModel.addModelListener(this, onUpdate, onDestruction);
		    }
		} catch (Exception ) {
		    // If setup or subscription throws, the partly built presentation is disposed before
		    // the exception propagates.
		    Dispose(true);
		    throw;
		}
	}


		// data member accessor methods
		public int Age {
			get {
				return _age;
			}
			set {

				PlotAgeModel m= _plotAgeModel;
				// Values outside 0 to NumberOfAges-1 are ignored, as is any value while no model
				// is attached, and the age stays unchanged.
				if (m!= null && value >= 0 && value < m.NumberOfAges) {
					_age = value;

					// Colours are indexed by age minus one, with age 0 wrapping to the last entry:
					// with 4 ages, age 1 uses index 0, age 3 uses index 2 and age 0 uses index 3.
					int a = _age - 1;
					if (a == -1) {
						a = _plotAgeModel.NumberOfAges - 1;
					}

					// The colour is left as it was when the list is missing or too short for the
					// index.
					if (_ageColors != null && _ageColors.Count > a && _ageColors[a] != null) {
						_point.PrimitiveColor = _ageColors[a];
					}
				}
				GC.KeepAlive(this);
			}
		}
		public int TypeID {
			set {
				_typeID = value;
			}
			get {
				return _typeID;
			}
		}
		public int SensorID { get { return _sensorID; } }
		public int SymbolSize {
			get {
				return _symbolSize;
			}
			set {
				_point.SymbolSize = (uint)value;
				_symbolSize = value;
			}
		}
		public Symbol PlotSymbol {
			set {
				_point.MarkerSymbol = value;
				GC.KeepAlive(this);
			}
			get {
				Symbol t = _point.MarkerSymbol;
				GC.KeepAlive(this);
				return t;
			}
		}
		public PlotAgeModel Model {
			get {
				return _plotAgeModel;
			}
			set {
				if (_plotAgeModel != null) {
					_plotAgeModel.removeModelListener(this, onUpdate, onDestruction);
				}
				_plotAgeModel = value;
				if (value != null) {
					_plotAgeModel.addModelListener(this, onUpdate, onDestruction);
				}
			}
		}

		/// <summary>
		/// Steps each channel linearly from youngest at age 0 to oldest at age numAges-1, dividing
		/// before multiplying: with red going from 255 to 0 over 4 ages, the step is 255/3 = 85, so
		/// age 2 gives 255 - 170 = 85. A single age yields the youngest colour for age 0.
		/// </summary>
		public static Color calculateBlendedColor(Color youngest, Color oldest, int age, int numAges) {
			// calculate blended color

			int youngR, youngG, youngB, oldR, oldG, oldB, blendedR, blendedG, blendedB;
			youngR = youngest.Red;
			youngG = youngest.Green;
			youngB = youngest.Blue;

			oldR = oldest.Red;
			oldG = oldest.Green;
			oldB = oldest.Blue;

			if (numAges != 1) {
			blendedR = youngR - (youngR - oldR)/(numAges - 1) * age ;
			blendedG = youngG - (youngG - oldG)/(numAges - 1) * age ;
			blendedB = youngB - (youngB - oldB)/(numAges - 1) * age ;
			} else {
			blendedR = youngR - (youngR - oldR) * age ;
			blendedG = youngG - (youngG - oldG) * age ;
			blendedB = youngB - (youngB - oldB) * age ;

			}

			return new Color((byte)blendedR, (byte)blendedG, (byte)blendedB);
		}

		public static void calculateBlendedColorVector(Color youngest, Color oldest, int numAges, List<Color> ageColors) {
			ageColors.Clear();
			for (int i = 0; i < numAges; i++) {
				Color blendedColor = calculateBlendedColor(youngest, oldest, i, numAges);
				ageColors.Add(blendedColor);
			}
		}

		public virtual void  onUpdate(System.Object @object, UpdateModelEvent e) {
			PlotAgeModel m= _plotAgeModel;
			// Events from any other sender, and any event after the model has been released, are
			// ignored.
			if (m!= null && @object == m) {
				int age = m.Age;
				if (_age != age) {
					Age = age;
				}

				_point.setPoints(_plotAgeModel.getModelPoints());

				if (_age == 1) {
						// we are the youngest age of plot, so
						// bring this plot presentation to front
						// so it appears above older age plots.
						Parent.bringToFront(this);
				}
			}
		}

		public virtual void  onDestruction(System.Object @object, DestroyModelEvent e) {
			if (_plotAgeModel != null) {
				_plotAgeModel.removeModelListener(this, onUpdate, onDestruction);
			}
			// Clearing the reference turns later updates into no-ops and keeps cleanUp from
			// removing the listener a second time.
			_plotAgeModel = null;
		}

		//
		// protected methods
		//


		protected virtual void  initialize() {
			_point = new GeoMarker();
			_point.MarkerSymbol = new BasicSymbol();
			Age = _age;
			_point.SymbolSize = (uint)_symbolSize;

			Pickability = true;

			add(_point);
		}

		protected override void cleanUp() {
			if (_plotAgeModel != null) {
				_plotAgeModel.removeModelListener(this, onUpdate, onDestruction);
			}

			base.cleanUp();
		}
	#endregion
  }
}
