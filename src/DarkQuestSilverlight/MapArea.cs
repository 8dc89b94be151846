/*
 * Holds one area of a map: a list of map objects for each tile and per-tile bool arrays for
 * discovered, visible, occupied, blocked and trapped tiles. It also keeps its regions, its
 * position, path-finding scratch structures and a back link to its Map.
 */
using System.Collections.Generic;


namespace DarkQuestSilverlight
{
	public class MapArea
	{
		public string Id;
		public List<MapObject>[] Tiles;
		public int Width ;
		public int Height;

		public List<MapObject> MapObjects = new List<MapObject>();
		public bool[] TilesDiscovered;
		public bool[] TilesVisible;
		public bool[] TilesWithObjects;
		public List<MapRegion> Regions = new List<MapRegion>();

		public bool[] tilePathIsBlocked;
		public bool[] tilePathIsTraped;
		public List<PathFinderNode> TempList = new List<PathFinderNode>();
		public int X;
		public int Y;
		public PriorityQueueB<int> staticPathPriorityQue;
		public List<PathFinderNode> staticPathClosedList;
		public PathFinderNodeFast[] CalcGrid;
		public Map MapRef;
	}
}
