using System;
using System.Runtime.InteropServices;
namespace SolviZa
{
	/// <summary>
	/// Base for collections of models that tell subscribers about adds, removes, updates and
	/// destruction; subclasses own the storage and must call the notify methods themselves.
	/// </summary>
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
				// Subscription changes lock on this instance, so concurrent add and remove calls
				// cannot lose a handler; raising does not take the lock.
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

		protected void raise_ProcessAddModelEvent(object value0, AddModelEvent value1)
		{
			// The handler list is copied to a local before the null check, so a listener removed
			// on another thread between the check and the call cannot cause a null invocation.
			AddModelEventHandler event0 = addModelHandlers;
			if (!ReferenceEquals(event0, null))
				event0(value0, value1);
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

		protected void raise_ProcessRemoveModelEvent(object value0, RemoveModelEvent value1)
		{
			RemoveModelEventHandler event0 = removeModelHandlers;
			if (!ReferenceEquals(event0, null))
				event0(value0, value1);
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

		protected void raise_ProcessUpdateModelManagerEvent(object value0, UpdateModelManagerEvent value1)
		{
			UpdateModelManagerEventHandler event0 = updateModelManagerHandlers;
			if (!ReferenceEquals(event0, null))
				event0(value0, value1);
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

		protected void raise_ProcessDestroyModelManagerEvent(object value0, DestroyModelManagerEvent value1)
		{
			DestroyModelManagerHandler event0 = destroyModelManagerHandlers;
			if (!ReferenceEquals(event0, null))
				event0(value0, value1);
		}

		public abstract void clear();
		/// <summary>
		/// The listener argument is not stored or used; only the four delegates are subscribed, and
		/// a null delegate leaves that event unchanged.
		/// </summary>
		public void addModelManagerListener(IModelManagerListener listener, AddModelEventHandler addEvent,
		                               RemoveModelEventHandler removeEvent, UpdateModelManagerEventHandler updateEvent,
		                               DestroyModelManagerHandler
		                               destructionEvent)
		{
			ProcessAddModelEvent += addEvent;
			ProcessRemoveModelEvent += removeEvent;
			ProcessUpdateModelManagerEvent += updateEvent;
			ProcessDestroyModelManagerEvent += destructionEvent;
		}

		/// <summary>
		/// Removal matches by delegate equality, so callers must pass delegates equal to the ones
		/// they added, or nothing is unsubscribed.
		/// </summary>
		public void removeModelManagerListener(IModelManagerListener listener, AddModelEventHandler addEvent,
		                                  RemoveModelEventHandler
		                                  removeEvent, UpdateModelManagerEventHandler updateEvent,
		                                  DestroyModelManagerHandler
		                                  destructionEvent)
		{
			ProcessAddModelEvent -= addEvent;
			ProcessRemoveModelEvent -= removeEvent;
			ProcessUpdateModelManagerEvent -= updateEvent;
			ProcessDestroyModelManagerEvent -= destructionEvent;
		}

		/// <summary>
		/// Handlers run synchronously on the caller's thread, and an exception from one stops the
		/// ones after it and reaches the caller.
		/// </summary>
		public void notifyAdd(Model modelObject)
		{
			AddModelEventHandler event0;
			AddModelEvent e = new AddModelEvent(modelObject);
			event0 = this.addModelHandlers;
			if (!ReferenceEquals(event0, null))
				event0(this, e);
		}

		public void
		notifyRemove(Model modelObject)
		{
			RemoveModelEventHandler event0;
			RemoveModelEvent e = new RemoveModelEvent(modelObject);
			event0 = this.removeModelHandlers;
			if (!ReferenceEquals(event0, null))
				event0(this, e);
		}

		/// <summary>
		/// Carries no detail about what changed; listeners must query the manager again.
		/// </summary>
		public void
		notifyUpdate()
		{
			UpdateModelManagerEventHandler event0;
			UpdateModelManagerEvent e = new UpdateModelManagerEvent();
			event0 = this.updateModelManagerHandlers;
			if (!ReferenceEquals(event0, null))
				event0(this, e);
		}

		public void
		notifyDestruction()
		{
			DestroyModelManagerHandler event0;
			DestroyModelManagerEvent e = new DestroyModelManagerEvent();
			event0 = this.destroyModelManagerHandlers;
			if (!ReferenceEquals(event0, null))
				event0(this, e);
		}

		public abstract int NumberOfObjects
		{
			get;
		}

		/// <summary>
		/// Marshalled as a one-byte boolean for native callers; overrides keep the same attribute.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public abstract bool isEmpty();
	}
}
