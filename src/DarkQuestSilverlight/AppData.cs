/*
 * Holds process-wide game state as static fields: app state, active session, selected adventure
 * and its XML, checkpoint data, dice roller, settings, purchases, the network script, and shared
 * object pools. InGameState enumerates the states of play. Static initializers run once, on first
 * use of AppData. From then on the pools, DiceRoller, GameSettings and NetworkScript exist, while
 * Session, Checkpoint and AdventureXml stay null until assigned.
 */
#region Using Statements

using System.Collections.Generic;

using Sce.PlayStation.HighLevel.UI;
using Sce.PlayStation.Core;
#endregion

namespace DarkQuestSilverlight
{
	public enum InGameState
	{
		General,
		Movement,
		Attack,
		Spell,
		SpellAtRange,
		Drop,
		UsePotion,
		InteractOptions,
		DisarmTrap,
		OpenChest,
		Heal,
		ShowMap,
		PickItems,
		PressSpace,
		SearchAreaOrTalk,
		SpellEventCast,
		MouseCursorConfirmation
	}

	public static class AppData
	{
		public static TemplateMonster Templates;
		public static AppState State = AppState.None;
		public static List<MapObject> MonstersAIQueue = new List<MapObject>();
		public static bool IsViewingMap = false;
		public static HardwareSettings SettingsId = HardwareSettings.PC;
		public static MemoryPool<int> IntPool = new MemoryPool<int>(100);
		public static MemoryPool<Spell> SpellPool = new MemoryPool<Spell>(200);
		public static MemoryPool<Variables> VariablesPool = new MemoryPool<Variables>(1000);
		public static MemoryPool<List<Treasure>> TreasureListPool = new MemoryPool<List<Treasure>>(1000);
		public static GameSession Session;
		public static CutsceneId Cutscene;
		public static string SelectedAdventureToPlay;
        public static XmlData AdventureXml;
        public static CheckpointData Checkpoint;
        public static CheckpointExpansionPackData CheckpointExpansionPack;
		public static DiceRoller DiceRoller = new DiceRoller();
		/// <summary>
		/// The GameSettings constructor fills in the default flags; loading saved flags is a
		/// separate call.
		/// </summary>
		public static GameSettings Settings = new GameSettings();
		public static string CheckpointNewSave;
		public static List<IAPProducts> PurchasedIAPs = new List<IAPProducts>();
		/// <summary>
		/// Defaults to the custom-server implementation; assign another NetworkScript here to
		/// switch.
		/// </summary>
		public static NetworkScript NetworkScript = new NetworkScriptCustomServer();
	}
}
