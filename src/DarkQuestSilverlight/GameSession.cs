/*
 * Holds the state of one running game: random generators, turn limits, gold and score totals, the
 * map, the party's hero list, teams and session mode. It also offers dice helpers built on Random.
 * AliveHeroesCount and IsMyHero work from HeroRefs, so the party must be listed there before they
 * are called.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Audio;


namespace DarkQuestSilverlight
{
	public class GameSession
	{
		public CustomRandom Random;
		public CustomRandom LevelGeneratorRandom;
		/// <summary>
		/// Static, so this counter is shared by every GameSession in the process rather than reset
		/// for each session.
		/// </summary>
		public static uint UniqueMultiplayerUidCounter = 1;
		public int Turn;
		public bool AllowChangeCharacter;
		public int MaxTurns;
		public GameRuleset Ruleset = new GameRuleset();
		public int PartyGold;
		public int ProgressMeter;
		public int Score;
		public int LuckyStarsFound;
		public int TotalScore;
		public Map Map;
		public Dictionary<int, Treasure> TreasureTable = new Dictionary<int, Treasure>();
		public AzkallorWizard Azkallor = new AzkallorWizard();
		public int WrongHeroTryToActCounter = 0;
		public XmlData XmlHeader;
		public bool IsReplayingGame;
		public bool IsPlayingCutscene;
		public List<MapObject> HeroRefs = new List<MapObject>();
		public InGameStateId State = InGameStateId.PlayersPlaying;
		public GameSessionModeId SessionModeId;
		public GameSessionData Data = new GameSessionData();
		public MapObject HeroTurnRef;
		public MapObject LeaderHeroRef;
		public Team[] Teams;
		
		public string AdventurePlaying;

		public int Roll()
		{
			return this.Random.Next(1, 101);
		}

		/// <summary>
		/// Counts the entries of HeroRefs whose IsDead is false; an empty list gives 0.
		/// </summary>
		public int AliveHeroesCount()
		{
			int result = 0;
			for (int a = 0; a < this.HeroRefs.Count; a++)
			{
				if (this.HeroRefs[a].IsDead == false)
					result++;
			}
			return result;
		}

		/// <summary>
		/// Compares the given object with == against each entry, so only an object actually held in
		/// HeroRefs matches.
		/// </summary>
		public bool IsMyHero(MapObject mapObject)
		{
			for (int a = 0; a < this.HeroRefs.Count; a++)
			{
				if (mapObject == this.HeroRefs[a])
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Counts how many of diceCount rolls of a sides-sided die land at or below winSides.
		/// Example: 3 dice, winSides 2 and sides 6 with rolls 1, 5 and 2 give 2. A diceCount of 0
		/// or less gives 0.
		/// </summary>
		public int RollDice(int diceCount, int winSides, int sides)
		{
			int count = 0;
			for (int a = 0; a < diceCount; a++)
			{
				int roll = this.Random.Next(1, sides + 1);
				if (roll <= winSides)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Makes one roll with the same bounds as RollDice and returns true when the roll is at
		/// most winingSides.
		/// </summary>
		public bool RollBooleanDice(int winingSides, int sides)
		{
			int roll = this.Random.Next(1, sides + 1);
			if (roll <= winingSides)
				return true;

			return false;
		}
	}
}
