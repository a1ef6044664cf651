using System;
using System.Collections.Generic;

namespace AssetStreaming
{
	/// <summary>
	/// Pool of reusable objects, so that each physics step does not allocate.
	/// </summary>
	public class ObjectPool<T> where T : class
	{
		private readonly Stack<T> items = new Stack<T>();

		private readonly Func<T> create;

		public ObjectPool() : this(Activator.CreateInstance<T>)
		{
		}

		public ObjectPool(Func<T> create)
		{
			this.create = create;
		}

		public T Rent()
		{
			lock (this.items)
			{
				if (this.items.Count > 0)
				{
					return this.items.Pop();
				}
			}
			return this.create();
		}

		public void Return(T item)
		{
			if (item == null)
			{
				return;
			}
			lock (this.items)
			{
				this.items.Push(item);
			}
		}
	}
}
