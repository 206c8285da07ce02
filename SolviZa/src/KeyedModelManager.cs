using System;
using System.Collections;
using System.Runtime.InteropServices;
namespace SolviZa
{
	public class KeyedModelManager : ModelManager
	{
		protected Hashtable objects = new Hashtable();

		public void add(object key, Model modelObject)
		{
			// Hashtable.Add throws on a null or duplicate key, and in that case no add
			// notification is sent.
			objects.Add(key, modelObject);
			notifyAdd(modelObject);
		}

		public Model remove(object key)
		{
			Model result;
			result = (Model)(objects[key]);
			// An unknown key returns null without any remove notification.
			if (ReferenceEquals(result, null))
			{
				GC.KeepAlive(this);
				return (Model)null;
			}

			objects.Remove(key);
			notifyRemove(result);
			return result;
		}

		public object find(object key)
		{
			object result;
			result = objects[key];
			GC.KeepAlive(this);
			return result;
		}

		public override void clear()
		{
			if (objects.Count > 0)
			{
				Model model;
				IEnumerator models;
				models = objects.Values.GetEnumerator();
				while (models.MoveNext())
				{
					// Exceptions from any remove handler are swallowed so that every model is
					// still announced before the table is emptied.
					try
					{
						model = (Model)(models.Current);
						notifyRemove(model);
					}
					catch (Exception)
					{
					}
				}

				objects.Clear();
			}

			GC.KeepAlive(this);
		}

		public override int NumberOfObjects
		{
			get
			{
				int result;
				result = objects.Count;
				GC.KeepAlive(this);
				return result;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public override bool isEmpty()
		{
			bool result;
			result = (objects.Count == 0);
			GC.KeepAlive(this);
			return result;
		}
	}
}
