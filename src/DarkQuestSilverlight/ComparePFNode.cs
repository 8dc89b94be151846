/*
 * Orders path-finder nodes by ascending F. ComparePFNode compares nodes directly, and
 * ComparePFNodeMatrix compares two ints used as indexes into a PathFinderNodeFast array, reading
 * the F value at each index.
 */
using System.Collections.Generic;

namespace DarkQuestSilverlight
{
	public class ComparePFNode : IComparer<PathFinderNode>
	{
		public int Compare(PathFinderNode x, PathFinderNode y)
		{
			if (x.F > y.F)
				return 1;
			else
				if (x.F < y.F)
					return -1;
				else
					return 0;
		}
	}

	class ComparePFNodeMatrix : IComparer<int>
	{
		private PathFinderNodeFast[] mMatrix;
		public ComparePFNodeMatrix(PathFinderNodeFast[] matrix)
		{
			this.mMatrix = matrix;
		}

		public int Compare(int a, int b)
		{
			if (mMatrix[a].F > mMatrix[b].F)
				return 1;
			else
				if (mMatrix[a].F < mMatrix[b].F)
					return -1;
				else
					return 0;
		}
	}
}
