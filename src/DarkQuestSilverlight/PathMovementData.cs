/*
 * Tracks a unit moving along a list of grid cells and the index of its current point.
 */
using System.Collections.Generic;


namespace DarkQuestSilverlight
{
	public class PathMovementData
	{
		public MapObject Unit;

		public List<GridCell> Path;
		public int CurrentPoint;
	}
}
