/*
 * Base for collections of models that broadcast four kinds of change: a model added, a model
 * removed, the manager updated and the manager destroyed. Each kind has its own delegate type, a
 * private delegate field and an event whose add and remove accessors lock on the manager.
 * Listeners register or drop all four handlers in one call, and the public notify methods build
 * the matching event object and invoke the current handlers synchronously. Subclasses supply
 * storage through clear, NumberOfObjects and isEmpty, and call notifyAdd and notifyRemove as
 * models come and go.
 */
using System;
using System.Runtime.InteropServices;
namespace SolviZa
{
	public abstract class ModelManager
	{
		public delegate void AddModelEventHandler(object sender, AddModelEvent fe);
		public delegate void RemoveModelEventHandler(object sender, RemoveModelEvent fe);
		public delegate void DestroyModelManagerHandler(object sender, DestroyModelManagerEvent fe);
		public delegate void UpdateModelManagerEventHandler(object sender, UpdateModelManagerEvent fe);
		private AddModelEventHandler addModelHandlers;
		private RemoveModelEventHandler removeModelHandlers;
		private UpdateModelManagerEventHandler updateModelManagerHandlers;
		private DestroyModelManagerHandler destroyModelManagerHandlers;

		public event AddModelEventHandler ProcessAddModelEvent
		{
			add
			{
				// Locking on the instance keeps concurrent subscribe and unsubscribe calls from
				// losing each other's delegate.
				lock (this)
				{
					addModelHandlers = (AddModelEventHandler)System.Delegate.Combine(addModelHandlers, value);
				}
				GC.KeepAlive(this);
			}
			remove
			{
				lock (this)
				{
					addModelHandlers = (AddModelEventHandler)System.Delegate.Remove(addModelHandlers, value);
				}
				GC.KeepAlive(this);
			}
		}

		protected void raise_ProcessAddModelEvent(object sender, AddModelEvent e)
		{
			// Copying the field first means handlers see the subscriber list as it stood when the
			// raise began.
			AddModelEventHandler handlers = addModelHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(sender, e);
		}

		public event RemoveModelEventHandler ProcessRemoveModelEvent
		{
			add
			{
				lock (this)
				{
					removeModelHandlers = (RemoveModelEventHandler)System.Delegate.Combine(removeModelHandlers, value);
				}
				GC.KeepAlive(this);
			}
			remove
			{
				lock (this)
				{
					removeModelHandlers = (RemoveModelEventHandler)System.Delegate.Remove(removeModelHandlers, value);
				}
				GC.KeepAlive(this);
			}
		}

		protected void raise_ProcessRemoveModelEvent(object sender, RemoveModelEvent e)
		{
			RemoveModelEventHandler handlers = removeModelHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(sender, e);
		}

		public event UpdateModelManagerEventHandler ProcessUpdateModelManagerEvent
		{
			add
			{
				lock (this)
				{
					updateModelManagerHandlers = (UpdateModelManagerEventHandler)System.Delegate.Combine(updateModelManagerHandlers, value);
				}
				GC.KeepAlive(this);
			}
			remove
			{
				lock (this)
				{
					updateModelManagerHandlers = (UpdateModelManagerEventHandler)System.Delegate.Remove(updateModelManagerHandlers, value);
				}
				GC.KeepAlive(this);
			}
		}

		protected void raise_ProcessUpdateModelManagerEvent(object sender, UpdateModelManagerEvent e)
		{
			UpdateModelManagerEventHandler handlers = updateModelManagerHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(sender, e);
		}

		public event DestroyModelManagerHandler ProcessDestroyModelManagerEvent
		{
			add
			{
				lock (this)
				{
					destroyModelManagerHandlers = (DestroyModelManagerHandler)System.Delegate.Combine(destroyModelManagerHandlers, value);
				}
				GC.KeepAlive(this);
			}
			remove
			{
				lock (this)
				{
					destroyModelManagerHandlers = (DestroyModelManagerHandler)System.Delegate.Remove(destroyModelManagerHandlers, value);
				}
				GC.KeepAlive(this);
			}
		}

		protected void raise_ProcessDestroyModelManagerEvent(object sender, DestroyModelManagerEvent e)
		{
			DestroyModelManagerHandler handlers = destroyModelManagerHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(sender, e);
		}

		/// <summary>
		/// Each implementation decides whether removal notifications are sent while the collection
		/// is emptied.
		/// </summary>
		public abstract void clear();
		public void addModelManagerListener(IModelManagerListener listener, AddModelEventHandler addEvent,
		                               RemoveModelEventHandler removeEvent, UpdateModelManagerEventHandler updateEvent,
		                               DestroyModelManagerHandler
		                               destructionEvent)
		{
			// All four events get a handler; a null argument leaves that event's list as it was,
			// since Delegate.Combine ignores a null.
			ProcessAddModelEvent += addEvent;
			ProcessRemoveModelEvent += removeEvent;
			ProcessUpdateModelManagerEvent += updateEvent;
			ProcessDestroyModelManagerEvent += destructionEvent;
		}

		public void removeModelManagerListener(IModelManagerListener listener, AddModelEventHandler addEvent,
		                                  RemoveModelEventHandler
		                                  removeEvent, UpdateModelManagerEventHandler updateEvent,
		                                  DestroyModelManagerHandler
		                                  destructionEvent)
		{
			// Handlers are matched by delegate equality, so callers must pass delegates for the
			// same methods and targets they added.
			ProcessAddModelEvent -= addEvent;
			ProcessRemoveModelEvent -= removeEvent;
			ProcessUpdateModelManagerEvent -= updateEvent;
			ProcessDestroyModelManagerEvent -= destructionEvent;
		}

		/// <summary>
		/// The added model travels inside the AddModelEvent; with no subscribers the event object
		/// is built and dropped.
		/// </summary>
		public void notifyAdd(Model modelObject)
		{
			AddModelEventHandler handlers;
			AddModelEvent e = new AddModelEvent(modelObject);
			handlers = this.addModelHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(this, e);
		}

		public void
		notifyRemove(Model modelObject)
		{
			RemoveModelEventHandler handlers;
			// Same pattern as notifyAdd, carrying the removed model in a RemoveModelEvent.
			RemoveModelEvent e = new RemoveModelEvent(modelObject);
			handlers = this.removeModelHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(this, e);
		}

		public void
		notifyUpdate()
		{
			UpdateModelManagerEventHandler handlers;
			// Reports a change to the manager as a whole; the event carries no model.
			UpdateModelManagerEvent e = new UpdateModelManagerEvent();
			handlers = this.updateModelManagerHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(this, e);
		}

		public void
		notifyDestruction()
		{
			DestroyModelManagerHandler handlers;
			// Only raises the event; it neither clears the collection nor removes subscribers.
			DestroyModelManagerEvent e = new DestroyModelManagerEvent();
			handlers = this.destroyModelManagerHandlers;
			if (!ReferenceEquals(handlers, null))
				handlers(this, e);
		}

		/// <summary>
		/// Count of models currently held, as reported by the subclass.
		/// </summary>
		public abstract int NumberOfObjects
		{
			get;
		}

		/// <summary>
		/// The bool return is marshalled as a single byte for unmanaged callers.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool isEmpty();
	}
}
