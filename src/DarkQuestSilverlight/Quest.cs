/*
 * A quest entry with an id, description, counter, and a step count that defaults to 1.
 */
namespace DarkQuestSilverlight
{
	public class Quest
	{
		public string Id;
		public string Description;
		public int Counter;
		public int Steps = 1;
	}
}
