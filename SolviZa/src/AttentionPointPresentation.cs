/*
 * Keeps a presentation's position either at a fixed geographic point or in step with a
 * PositionedModel. It subscribes to the model's update and destroy events and passes every new
 * position to the overridable onAttentionPointUpdate hook. Switching to a fixed point, a destroy
 * event or cleanup each unsubscribe and drop the model.
 */
using System;
namespace SolviZa
{
	public class AttentionPointPresentation : GeoPresentation, IModelListener
	{
		private PositionedModel _model;

		public AttentionPointPresentation(GeoPoint geoPosition)
		{
			_model = null;
			bool constructed;
			constructed = false;
			// If setPosition throws, the half-built object is disposed in finally before the
			// exception propagates.
			try
			{
				setPosition(geoPosition);
				constructed = true;
			}
			finally
			{
				if (!constructed)
					Dispose(true);
			}
		}

		public AttentionPointPresentation(PositionedModel model)
		{
			_model = model;
			bool constructed;
			constructed = false;
			try
			{
				setPosition(model);
				constructed = true;
			}
			finally
			{
				if (!constructed)
					Dispose(true);
			}
		}

		public AttentionPointPresentation()
		{
			_model = null;
		}

		public void setPosition(GeoPoint geoPosition)
		{
			if (_model != null)
			{
				// Delegate removal matches by method and target, so the fresh onUpdate and
				// onDestruction delegates remove the ones added earlier.
				_model.removeModelListener(this, onUpdate, onDestruction);
				_model = null;
			}

			base.Position = geoPosition;
			onAttentionPointUpdate(geoPosition);
		}

		public void setPosition(PositionedModel model)
		{
			if (_model != null)
			{
				_model.removeModelListener(this, onUpdate, onDestruction);
				_model = null;
			}

			_model = model;
			_model.addModelListener(this, onUpdate, onDestruction);
			// Fires an update to every listener of the model, so onUpdate copies the model's
			// current position at once.
			_model.notifyUpdate();
			GC.KeepAlive(this);
		}

		public virtual void onUpdate(object subject, UpdateModelEvent e)
		{
			PositionedModel geoModel;
			geoModel = _model;
			if (subject == geoModel)
			{
				base.Position = geoModel.Position;
				onAttentionPointUpdate(_model.Position);
			}

			GC.KeepAlive(this);
		}

		public virtual void onDestruction(object subject, DestroyModelEvent e)
		{
			if (_model != null)
			{
				_model.removeModelListener(this, onUpdate, onDestruction);
				_model = null;
			}
		}

		public PositionedModel Model
		{
			get
			{
				return _model;
			}
		}

		protected virtual void onAttentionPointUpdate(GeoPoint geoPosition)
		{
		}

		protected override void cleanUp()
		{
			if (_model != null)
			{
				_model.removeModelListener(this, onUpdate, onDestruction);
				_model = null;
			}

			base.cleanUp();
		}
	}
}
