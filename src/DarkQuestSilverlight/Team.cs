/*
 * A team's name and index, plus its enemy and ally entries as string arrays.
 */
namespace DarkQuestSilverlight
{
	public class Team
	{
		public string Name;
		public int TeamIndex;
		public string[] Enemies;
		public string[] Allies;
	}
}
