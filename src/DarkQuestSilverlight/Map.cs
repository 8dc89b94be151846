/*
 * Holds one map: its id and name, its areas, spells, conditions, checks, quests, script
 * references, counters and script component. GameRef links back to the owning GameSession.
 */
using System.Collections.Generic;


namespace DarkQuestSilverlight
{
	public class Map
	{
		public string Id;
		public string Name;
		public bool FogofWarDisabled;
		public GameSession GameRef;
		public MapGenerationAlgorithmId MapGenerationAlgorithm;
		public List<Spell> Spells = new List<Spell>();
		public List<Condition> Conditions = new List<Condition>();
		public List<ConditionCheck> Checks = new List<ConditionCheck>();
		public List<Quest> Quests = new List<Quest>();
		public List<XmlData> ScriptRefs = new List<XmlData>();

		public List<MapArea> Areas = new List<MapArea>();
		public XmlData XmlHeader;
		public ScriptComponent Script = new ScriptComponent();
		public List<ScriptCounter> Counters = new List<ScriptCounter>();
	}
}
