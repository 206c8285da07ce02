/*
 * Base for observable models: listeners subscribe delegates to an update event and a destroy
 * event, and notifyUpdate and notifyDestroy invoke them with this model as the sender. Disposing
 * through either the disposing path or the finalizing path ends in cleanUp, which raises the
 * destroy event so listeners can detach.
 */
using System;
using System.Runtime.InteropServices;
namespace SolviZa
{
	public abstract class Model : IDisposable
	{
		public delegate void UpdateModelEventHandler(object sender, UpdateModelEvent fe);
		public delegate void DestroyModelEventHandler(object sender, DestroyModelEvent fe);
		private UpdateModelEventHandler updateModelHandlers;
		private DestroyModelEventHandler destroyModelHandlers;

		public event UpdateModelEventHandler ProcessUpdateModelEvent
		{
			add
			{
				// Changes to the subscriber list are serialized on the model instance; raising the
				// event does not take the lock.
				lock (this)
				{
					updateModelHandlers = (UpdateModelEventHandler)System.Delegate.Combine(updateModelHandlers, value);
				}
				GC.KeepAlive(this);
			}
			remove
			{
				lock (this)
				{
					updateModelHandlers = (UpdateModelEventHandler)System.Delegate.Remove(updateModelHandlers, value);
				}
				GC.KeepAlive(this);
			}
		}

		protected void raise_ProcessUpdateModelEvent(object sender, UpdateModelEvent e)
		{
			// The delegate is read once into a local so that a concurrent unsubscribe cannot null
			// it between the check and the call.
			UpdateModelEventHandler handlers = updateModelHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(sender, e);
		}

		public event DestroyModelEventHandler ProcessDestroyModelEvent
		{
			add
			{
				lock (this)
				{
					destroyModelHandlers = (DestroyModelEventHandler)System.Delegate.Combine(destroyModelHandlers, value);
				}
				GC.KeepAlive(this);
			}
			remove
			{
				lock (this)
				{
					destroyModelHandlers = (DestroyModelEventHandler)System.Delegate.Remove(destroyModelHandlers, value);
				}
				GC.KeepAlive(this);
			}
		}

		protected void raise_ProcessDestroyModelEvent(object sender, DestroyModelEvent e)
		{
			DestroyModelEventHandler handlers = destroyModelHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(sender, e);
		}

		private void destroy()
		{
			cleanUp();
		}

		private void finalizeModel()
		{
			cleanUp();
		}

		public virtual void addModelListener(IModelListener listener, UpdateModelEventHandler updateEvent,
		                                DestroyModelEventHandler destructionEvent)
		{
			// Destroy is subscribed before update; removing them later needs delegates equal to
			// these, meaning the same method on the same target.
			ProcessDestroyModelEvent += destructionEvent;
			ProcessUpdateModelEvent += updateEvent;
		}

		public virtual void removeModelListener(IModelListener listener, UpdateModelEventHandler updateEvent,
		                                   DestroyModelEventHandler destructionEvent)
		{
			ProcessDestroyModelEvent -= destructionEvent;
			ProcessUpdateModelEvent -= updateEvent;
		}

		/// <summary>
		/// Each call builds a fresh UpdateModelEvent and delivers it synchronously to every current
		/// subscriber.
		/// </summary>
		public void notifyUpdate()
		{
			UpdateModelEventHandler handlers;
			UpdateModelEvent e = new UpdateModelEvent();
			handlers = this.updateModelHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(this, e);
		}

		public void notifyDestroy()
		{
			DestroyModelEventHandler handlers;
			DestroyModelEvent e = new DestroyModelEvent();
			handlers = this.destroyModelHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(this, e);
		}

		/// <summary>
		/// Raises the destroy event exactly as notifyDestroy does; handlers that are still
		/// subscribed are not removed here.
		/// </summary>
		protected virtual void cleanUp()
		{
			DestroyModelEventHandler handlers;
			DestroyModelEvent e = new DestroyModelEvent();
			handlers = this.destroyModelHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(this, e);
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
				destroy();
			else
				finalizeModel();
		}

		public void Dispose()
		{
			Dispose(true);
			// Tells the runtime not to finalize this object, because the explicit cleanup has
			// already raised the destroy event.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
