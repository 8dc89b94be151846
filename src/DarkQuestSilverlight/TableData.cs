/*
 * Pairs a table id with the ScriptComponent stored for it.
 */
namespace DarkQuestSilverlight
{
	public class TableData
	{
		public string Id;
		public ScriptComponent Script;
	}
}
