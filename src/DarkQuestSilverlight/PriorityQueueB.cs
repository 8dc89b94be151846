using System.Collections.Generic;

namespace DarkQuestSilverlight
{
	/// <summary>
	/// A binary min-heap: Pop returns the item the comparer ranks lowest (for the A* open list, the
	/// lowest F). Push returns the index the item settled at; Update(i) re-sorts the item at that
	/// index after its key changed.
	/// </summary>
	public class PriorityQueueB<T> : IPriorityQueue<T>
	{
		protected List<T> InnerList;
		protected IComparer<T> mComparer;

		public PriorityQueueB(IComparer<T> comparer, int capacity)
		{
			mComparer = comparer;
			InnerList = new List<T>(capacity);
		}

		public int Count
		{
			get { return InnerList.Count; }
		}

		public void Clear()
		{
			InnerList.Clear();
		}

		public int Push(T item)
		{
			InnerList.Add(item);
			return SiftUp(InnerList.Count - 1);
		}

		public T Pop()
		{
			T result = InnerList[0];
			int last = InnerList.Count - 1;
			InnerList[0] = InnerList[last];
			InnerList.RemoveAt(last);
			if (InnerList.Count > 0)
				SiftDown(0);
			return result;
		}

		public T Peek()
		{
			if (InnerList.Count > 0)
				return InnerList[0];
			return default(T);
		}

		public void Update(int i)
		{
			SiftDown(SiftUp(i));
		}

		private void Swap(int i, int j)
		{
			T h = InnerList[i];
			InnerList[i] = InnerList[j];
			InnerList[j] = h;
		}

		private int SiftUp(int i)
		{
			while (i > 0)
			{
				int parent = (i - 1) / 2;
				if (mComparer.Compare(InnerList[i], InnerList[parent]) >= 0)
					break;
				Swap(i, parent);
				i = parent;
			}
			return i;
		}

		private int SiftDown(int i)
		{
			int count = InnerList.Count;
			while (true)
			{
				int left = 2 * i + 1;
				int right = left + 1;
				int smallest = i;
				if (left < count && mComparer.Compare(InnerList[left], InnerList[smallest]) < 0)
					smallest = left;
				if (right < count && mComparer.Compare(InnerList[right], InnerList[smallest]) < 0)
					smallest = right;
				if (smallest == i)
					return i;
				Swap(i, smallest);
				i = smallest;
			}
		}
	}
}
