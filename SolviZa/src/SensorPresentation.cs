/*
 * Draws a sensor as a circle whose radius is the sensor's range, a white centre marker and a red
 * radar sweep marker, all kept in step with a SensorModel it listens to. initialize builds and
 * adds the three primitives and copies the range and position; the constructor then subscribes,
 * and cleanUp unsubscribes. Each update refreshes the radius and position, but moves the sweep
 * marker only when the sensor's current sector has changed. The public properties forward colour,
 * symbol, size, fill and visibility settings straight to the circle or the sweep marker.
 */
using System;
using System.Linq;

namespace SolviZa {
	// Radar, Sensor, Surveillance volume representation
	public class SensorPresentation: GeoPresentation, IModelListener
	{
		#region Attributes
		// Current sector of the sensor
		protected int m_currentSector;

		protected WorldCircle m_sensorCircle;
		protected WorldMarker m_radarSweepMarker;
		protected WorldMarker m_sensorCenter;
        #endregion

        #region Operations
        // data members

        // m_sensor model that we are observing
        private SensorModel m_pSensorModel;


		// constructors
		public SensorPresentation(SensorModel sensorModel) {
			// Starts at 0 to match a new SensorModel's first sector, so no sweep move happens
			// until the sensor leaves sector 0.
			m_currentSector = 0;
			m_pSensorModel = sensorModel;
		try {
			initialize();
		    if (m_pSensorModel != null) {
				m_pSensorModel.addModelListener(this, onUpdate, onDestruction);
			}
		} catch (Exception ) {
		    Dispose(true);
		    throw;
		}
	}

	public virtual void  onUpdate(System.Object subject, UpdateModelEvent e) {
		SensorModel m = m_pSensorModel;
		if (m!= null) {
			m_sensorCircle.Radius = m.Range;
			Position = m.Position;

			// initialize never places the sweep marker, so it is first placed on the first update
			// whose sector index differs from the stored one.
			if (m_currentSector != m_pSensorModel.CurrentSectorID) {
				updateRadarSweepMarkerAzimuth();
				m_currentSector = m_pSensorModel.CurrentSectorID;
			}
		}
		GC.KeepAlive(this);
	}

	/// <summary>
	/// Does nothing; the model reference and the subscription are released only in cleanUp.
	/// </summary>
	public virtual void  onDestruction(System.Object subject , DestroyModelEvent e) {
		return;
	}

	// methods
	public Symbol RadarSweepMarkerSymbol {
		// Each accessor below forwards to one primitive and ends with GC.KeepAlive(this), keeping
		// this presentation reachable until the forwarded call has returned.
		set {
			m_radarSweepMarker.MarkerSymbol = value;
			GC.KeepAlive(this);
		}
		get {
			Symbol t = m_radarSweepMarker.MarkerSymbol;
			GC.KeepAlive(this);
			return t;
		}
	}
	public uint RadarSweepMarkerSymbolSize {
		set {
			m_radarSweepMarker.SymbolSize = value;
			GC.KeepAlive(this);
		}
		get {
			uint t = m_radarSweepMarker.SymbolSize;
			GC.KeepAlive(this);
			return t;
		}
	}
	public Color RadarSweepMarkerColor {
		set {
			m_radarSweepMarker.PrimitiveColor = value;
			GC.KeepAlive(this);
		}
		get {
			Color t = m_radarSweepMarker.PrimitiveColor;
			GC.KeepAlive(this);
			return t;
		}
	}
	public Color SensorOutlineColor {
		set {
			m_sensorCircle.PrimitiveColor = value;
			GC.KeepAlive(this);
		}
		get {
			Color t = m_sensorCircle.PrimitiveColor;
			GC.KeepAlive(this);
			return t;
		}
	}
	public Color SensorFillColor {
		get {
			Color t = m_sensorCircle.FillColor;
			GC.KeepAlive(this);
			return t;
		}
		set {
			m_sensorCircle.FillColor = value;
			GC.KeepAlive(this);
		}
	}
	public virtual FillStyle SensorFillStyle {
		get {
			FillStyle t = m_sensorCircle.Fill;
			GC.KeepAlive(this);
			return t;
		}
		set {
			m_sensorCircle.Fill = value;
			GC.KeepAlive(this);
		}
	}
	public virtual System.Boolean RadarSweepVisibility {
		set {
			m_radarSweepMarker.Visibility = value;
			GC.KeepAlive(this);
		}
		get {
			System.Boolean t = m_radarSweepMarker.Visibility;
			GC.KeepAlive(this);
			return t;
		}
	}
	public virtual System.Boolean SensorVisualizationVisibility {
		set {
			m_sensorCircle.Visibility = value;
			GC.KeepAlive(this);
		}
		get {
			System.Boolean t = m_sensorCircle.Visibility;
			GC.KeepAlive(this);
			return t;
		}
	}


	//
	// Protected methods
	//
	// compute polar coordinates from the current azimuth and range, then use them to
	// Set the radar sweep marker position.
	public virtual void  updateRadarSweepMarkerAzimuth() {
		SensorModel m = m_pSensorModel;

		if (m!= null)
		{
      GeoPoint p = m.Position;
			// The azimuth is the sector index times 360 divided by the sector count, so with 8
			// sectors, sector 3 puts the marker at 135 degrees, at the sensor's full range.
			PolarPoint point = new PolarPoint(m_pSensorModel.CurrentAzimuth, m_pSensorModel.Range);

			m_radarSweepMarker.Point = point;
		}
		GC.KeepAlive(this);
	}

	// Accessor Methods
	//
	// return the model
	public SensorModel Model { get { return m_pSensorModel; } }


	protected virtual void  initialize() {
    m_sensorCircle = new WorldCircle();
		m_radarSweepMarker = new WorldMarker();

		m_sensorCenter = new WorldMarker();
		m_sensorCenter.SymbolSize = (uint) 8;
		m_sensorCenter.PrimitiveColor = new Color((byte) 255, (byte) 255, (byte) 255);
		add(m_sensorCenter);

		m_radarSweepMarker.SymbolSize = (uint) 8;
		m_radarSweepMarker.PrimitiveColor = new Color((byte) 255, (byte) 0, (byte) 0);
		add(m_radarSweepMarker);

		SensorModel sm = m_pSensorModel;
		if (sm != null) {
			m_sensorCircle.Radius = sm.Range;
		}
		add(m_sensorCircle);

		SensorModel sm2 = m_pSensorModel;
		if (sm2 != null) {
			// The position is copied here; later sensor moves are followed by onUpdate.
			Position = sm2.Position;
		}
		GC.KeepAlive(this);
		}

		protected override void cleanUp() {
			if (m_pSensorModel != null) {
				// Unsubscribing before base cleanup means the model stops notifying this
				// presentation once it is cleaned up.
				m_pSensorModel.removeModelListener(this, onUpdate, onDestruction);
			}

			base.cleanUp();
}
#endregion
}
}
