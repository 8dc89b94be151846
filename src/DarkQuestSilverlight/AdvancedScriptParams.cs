/*
 * Bundles the context passed to an advanced script run into one value type: acting object, target,
 * last attacker, up to three grid points, map area, skill level, spell, region, angle and
 * selection index. The Create overloads fill common combinations and leave every other field at
 * its default, null or zero.
 */
using System;

namespace DarkQuestSilverlight
{
	public struct AdvancedScriptParams
	{
		/// <summary>
		/// Never assigned, so it always holds the default value, with every reference null and
		/// every number zero.
		/// </summary>
		public static AdvancedScriptParams Zero;
		public MapObject Activator;
		public MapObject LastAttacker;
		public MapObject Target;
		public GridCell PointofInterest0;
		public GridCell PointofInterest1;
		public GridCell PointofInterest2;
		public MapArea MapArea;
		public int SkillLevel;
		public Spell Spell;
		public MapRegion Region;
		public int Angle;
		public int SelectionIndex;

		public static AdvancedScriptParams Create(MapArea mapArea, MapObject activator, MapObject target)
		{
			// Being a struct, the result is copied on return and on assignment, so changing a copy
			// leaves the caller's value unchanged.
			return new AdvancedScriptParams()
			{
				Activator = activator,
				Target = target,
				MapArea = mapArea
			};
		}

		public static AdvancedScriptParams Create(MapArea mapArea, MapObject activator, GridCell poi)
		{
			return new AdvancedScriptParams()
			{
				Activator = activator,
				PointofInterest0 = poi,
				MapArea = mapArea
			};
		}

		public static AdvancedScriptParams Create(MapArea mapArea, MapObject activator, MapObject target, GridCell poi)
		{
			return new AdvancedScriptParams()
			{
				Activator = activator,
				Target = target,
				PointofInterest0 = poi,
				MapArea = mapArea
			};
		}

		public static AdvancedScriptParams Create(MapArea mapArea, MapObject activator, MapObject target, MapObject lastAttacker)
		{
			return new AdvancedScriptParams()
			{
				Activator = activator,
				Target = target,
				LastAttacker = lastAttacker,
				MapArea = mapArea
			};
		}
	}
}
