/*
 * Plain record of an adventure's id, story, town map and dungeon maps.
 */
namespace DarkQuestSilverlight
{
	public class Adventure
	{
		public string Id;
		public string Story;
		public string TownMap;
		public string DungeonMaps;
	}
}
