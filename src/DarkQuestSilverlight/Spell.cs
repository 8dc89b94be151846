/*
 * Holds one spell instance: its level and the turn it was created, its caster and map, the
 * targeted cell and target objects, items and cast method. It also keeps subscribers, per-event
 * script arrays and, for each script, the map objects that script affected.
 */
using System.Collections.Generic;

namespace DarkQuestSilverlight
{
	public class Spell : GameObject
	{
		public int Level;
		public int TurnCreated;
		public MapObject Caster;
		public Map MapRef;
		public GridCell TargetedLocation;
		public List<MapObject> Targets = new List<MapObject>();
		public List<ItemComponent> Items = new List<ItemComponent>();
		public SpellCastMethod CastMethod;

		public List<MapObject> Subscribers = new List<MapObject>();
		public AdvancedScript[][] PerEventScripts = new AdvancedScript[34][];
		public Dictionary<AdvancedScript, List<MapObject>> MapObjectsAffected = new Dictionary<AdvancedScript, List<MapObject>>();
	}
}
