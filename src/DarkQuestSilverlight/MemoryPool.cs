using System.Collections.Generic;

namespace DarkQuestSilverlight
{
	/// <summary>
	/// Keeps freed objects so they can be reused instead of allocated again. The capacity is the
	/// starting size of the store; it grows past it when needed.
	/// </summary>
	public class MemoryPool<T>
	{
		private Stack<T> freeItems;

		public MemoryPool(int capacity)
		{
			freeItems = new Stack<T>(capacity);
		}

		/// <summary>
		/// Returns an object to the pool.
		/// </summary>
		public void Free(T item)
		{
			freeItems.Push(item);
		}
	}
}
