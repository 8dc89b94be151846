/*
 * Global tuning numbers: grid cell size in pixels, inventory, belt, equipment and skill limits,
 * dice side counts, and resolution and scale switches. The const members are copied into callers
 * at compile time, so changing one needs the callers rebuilt; the static fields can change at run
 * time.
 */
#region Using Statements
using Sce.PlayStation.Core;
#endregion

namespace DarkQuestSilverlight
{
	public static class AppConstants
	{
		/// <summary>
		/// MapObject multiplies grid coordinates by these to get pixels, so cell (3,2) maps to
		/// (210,140).
		/// </summary>
		public static int GridWidth = 70;
		public static int GridHeight = 70;
		public const int MaxInventoryItems = 6;
		public const int MaxSkillsPerHero = 5;
		public static bool UseLowResResources = false;
		public static bool UseVeryLowResResources = false;
		public static float InterfaceScaleFactor;
		public static float InverseInterfaceScaleFactor;
		public const int AttackDiceSides = 5;
		public const int DefenceDiceSides = 5;
		public const int MagicResistanceDiceSides = 10;
		public const int CriticalStrikeDiceSides = 10;
		public const int SaveVsDeathDiceSides = 16;
		public const int SaveVsTrapDiceSides = 7;
		public const int MaxBeltItems = 6;
		public static float MovementUpdateFrequency = 0.33f; // how quick into the number of seconds the characters move to their next destination.
		public const int MaxEquipedItems = 5;
		public const bool TouchScreenSettingsEnabled = true;
		public const int MaxStackPerPower = 9;
		public const bool IsExpansionPack = false;
		public const bool IsFreeVersion = false;
	}
}
