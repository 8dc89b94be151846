/*
 * State of one play session kept between frames: the current attack and its dice, the active mover
 * and its path, animations, dialogue, projectiles, spell casting and the heroes moving this turn.
 * The lists and the TextTyper are created with the object; every other reference starts null.
 * HeroMovementData carries the same waypoint, path and animation fields per hero. SpeechTextData
 * pairs a speaker name with a line, MapRegion marks an area by position, size and angle, and
 * Projectile holds a bolt's path, timing and bounce counts.
 */
#region Using Statements

using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using System.IO;
using Sce.PlayStation.HighLevel.UI;
using Sce.PlayStation.Core.Environment;

#endregion

namespace DarkQuestSilverlight
{
	public class GameSessionData
	{
		public bool BossDefeated;

		public ScriptComponent Script;
		public AttributeTestId AttributeTest;
		public MapObject Attacker;
		public bool IsRetaliationAttack;
		public DamageType AttackDamageType;
		public InGameStateId StateOnAdvanceTurn;
		public bool IsDefaultAttack;
		public int AttackSkulls;
		public int AttackSkullsExtra;


		public float HourglassRotation;
		public MapObject ActiveMapObject;
		public bool GameEnded;
		public string NextMap;
		public string NextArea;
		public string NextAdventure;
		public bool ManualOverrideAllowStepToTrap;
		public MapObject NextCharacterTurn;
		public int MovementWaypointIndex;
		/// <summary>
		/// Starts empty rather than null, so callers can clear and refill it without a null check.
		/// </summary>
		public List<GridCell> ActiveMapObjectMovementPath = new List<GridCell>();
		public List<Projectile> Projectiles = new List<Projectile>();
		public bool IsHeroAIControlled;
		public float TimeMovementOccured;
		public float OpacityAnimation;
		public float OpacityAnimationSpeed;
		public int OpacityAnimationRounds;
		public MapObject OpacityAnimationMapObject;
		public int DialogueSpeechIndex;
		public bool IsWaitingUserInputForNextDialogue;
		public bool SpeechStarted;
		public MapObject LastSpeaker;
		public GridCell MovementAnimationEndPoint;
		public GridCell MovementAnimationStartPoint;
		public float MovementAnimationBlend;
		public bool MovementAnimationIsEndAction;
		public bool SkipDialogue;
		public GridCell SwapPosition;
		public SpecialPowerComponent SpellToCast;
		public ItemHolder SpellHolderToCast;
		public GridCell[] SpellTargets;
		public bool DialogueIsApproved;
		public MapObject HeroToBeAttackedByMonster;
		/// <summary>
		/// Each session owns one TextTyper created with it; its Start overloads reset it for new
		/// text.
		/// </summary>
		public TextTyper TextTyper = new TextTyper();
		public int RollPickupNumber;
		public MapObject RollPickupObject;
		public MapObject RollPickupCharacter;
		public List<SpeechTextData> DialogueSpeeches = new List<SpeechTextData>();
		// the heroes that rolled the dice against the monster.
		public List<MapObject> Rollers = new List<MapObject>();
		public List<int> RollNumbers = new List<int>();
		// the heroes that defend against the monster dice.
		public List<MapObject> Defenders = new List<MapObject>();
		public List<int> DefenseShields = new List<int>();
		public List<GridCell> LastPathHeroMoved = new List<GridCell>();
		public int PartyMovesMadeThisTurn;
		public List<MapObject> SelectedHeroes = new List<MapObject>();
		public List<HeroMovementData> HeroesMovingThisTurn = new List<HeroMovementData>();

	}

	public class HeroMovementData
	{
		public MapObject Hero;
		public int WaypointIndex;
		/// <summary>
		/// Each instance gets its own empty path list, so heroes never share one.
		/// </summary>
		public List<GridCell> Path = new List<GridCell>();
		public GridCell MovementAnimationEndPoint;
		public GridCell MovementAnimationStartPoint;
		public float MovementAnimationBlend;
		public bool MovementAnimationIsEndAction;
	}

	public class SpeechTextData
	{
		public string MapObjectName;
		public string Text;
	}

	public class MapRegion
	{
		public GridCell Position;
		public GridCell Size;
		public string Name;
		public bool HasBeenGeneratedBefore;
		public int Angle;
	}

	/// <summary>
	/// A projectile that is fired from the source character and targets a character or a set of locations
	/// </summary>
	public class Projectile
	{
		/// <summary>
		/// Default image for every projectile unless a caller replaces it.
		/// </summary>
		public string Image = "../Content/Effects/spellBolt.png";
		public MapobjectPresentator Presentator;
		public GridCell StartPosition;
		public Vector2 VisualPosition;
		public GridCell EndPosition;
		public float TimeCreated;
		public float TimeLength;
		public MapArea MapAreaRef;
		public MapObject Creator;
		public MapObject Target;
		public bool AllowDiagonalBounce;
		public int MaxBounces;
		public int Bounces;
		/// <summary>
		/// Unlike the other lists here, not created in the declaration, so it is null until
		/// assigned.
		/// </summary>
		public List<MapObject> BouncedTargets;
	}
}
