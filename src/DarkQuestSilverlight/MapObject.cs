/*
 * Holds every field for a character or other object on the map, on top of the GameObject base:
 * stats, images, sounds, interaction data, inventory, timers and presentators. The grid Position
 * is kept apart from the pixel VisualPosition. The two SetVisualPositionFromGridPosition methods
 * derive pixels from whole or fractional cells and flag every attached presentator to redraw.
 * UseTemporaryAttribute counts down per-use stat effects and removes spent ones. Each instance
 * also takes a network id from a static counter on GameSession when built.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Audio;

namespace DarkQuestSilverlight
{
	/// <summary>
	/// Every monster, npc, hero,... extends this class.
	/// All information about the character is saved in this class.
	/// </summary>
	public class MapObject : GameObject, IMovesRemaining
	{
		/// <summary>
		/// Lets code that works through IMovesRemaining read and write the MovesRemaining field
		/// directly.
		/// </summary>
		public int MovesRemainingProperty
		{
			get
			{
				return MovesRemaining;
			}

			set
			{
				MovesRemaining = value;
			}
		}

		/// <summary>
		/// Each construction takes the current GameSession.UniqueMultiplayerUidCounter and
		/// increments it, separately from the InstanceId set by GameObject.
		/// </summary>
		public uint UniqueNetworkUid = GameSession.UniqueMultiplayerUidCounter++;
		public XmlData XmlData;
		public MapobjectPresentator Presentator;
		public List<ScriptDynamicVariable> DynamicVariables;
		public bool Initialized;
		public List<ScriptComponent> Subscribers = new List<ScriptComponent>();
		public string[] WatchList;
		public string[] InteractObjectsId;
		public int ItemsUsedThisTurn;
		public bool HasSearched;
		public MapObjectType Type;
		/// <summary>
		/// Consumed by UseTemporaryAttribute, which decrements entries and removes the spent ones.
		/// </summary>
		public List<TemporaryStatEffectData> TemporaryStatEffects = new List<TemporaryStatEffectData>();
		public string Information;
		public bool EditorOnly;
		public string Text;
		public bool IsTrigger;
		public string ScriptId;
		public bool HasTriggered;
		public bool IsExitedDungeon;
		public DamageType DamageType;
		public Vector2 RenderSize;
		public int RenderAngle;
		public string LinkToObject;
		public MapLayerId Layer;
		public bool IsSightBlocker;
		public bool IsPathBlocker;
		public MultiTreasure TreasureId;
		public string Team;
		public CharacterTypeId CharacterType;
		public int DeathPenaltyCounter;
		public TrapTypeId TrapType;
		public int AttackPower;
		public int DefensePower;
		public string DropId;
		public string[] SellList;
		public string[] SellListB;
		public string[] SellListC;
		/// <summary>
		/// Defaults to one cell by one, built fresh for each instance by the initializer.
		/// </summary>
		public GridCell Size = new GridCell(1, 1);
		public string[] RacialAbilities;
		public string MapLink;

		public string DialogueText;
		public bool DialogueCompleted;
		public bool IsNameBarVisible;
		public bool IsInteract;
		public GridCell InteractFrom;
		public string InteractInfo;
		public string PrimaryPowerId;
		public string SecondaryPowerId;
		public ScriptComponent PrimaryPower;
		public ScriptComponent SecondaryPower;

		public string ImageTalk1;
		public string ImageTalk2;
		public bool SwapImageTalk;
		public MapobjectPresentator PrimaryWeaponPresentator;
		public MapobjectPresentator PrimaryWeaponAttackPresentator;
		public MapobjectPresentator PrimaryShieldPresentator;
		/// <summary>
		/// RenderCenter defaults to (0.5, 0.5), while the offsets and RenderHotIndex start at zero.
		/// </summary>
		public Vector2 DrawOffset = new Vector2(0.0f, 0.0f);
		public Vector2 PixelOffset = new Vector2(0.0f, 0.0f);
		public Vector2 RenderHotIndex = new Vector2(0.0f, 0.0f);
		public Vector2 RenderCenter = new Vector2(0.5f, 0.5f);
		public MapobjectPresentator[] SpellIconPresentators;
		public MapobjectPresentator[] HealthBarPresentators; 
		/// <summary>
		/// Its Character is left null here and must be set before Update runs, since Update writes
		/// to it.
		/// </summary>
		public CharacterParallelTalkUpdater TalkUpdater = new CharacterParallelTalkUpdater();
		public bool IsHealthBarVisible = true;
		public string PrimaryWeapon = "../Content/Images/weaponBarbarianDefault.png";
		public string PrimaryWeaponAttack = "../Content/Images/weaponBarbarianAttackDefault.png";
		public string PrimaryShield = "../Content/Images/weaponMonsterShield.png";
		public DefaultWeaponDirection PrimaryWeaponDirection = DefaultWeaponDirection.Right;
		public string InteractId;
		public int Charges;
		public List<string> InteractInteractOptions = new List<string>();
		public List<string> InteractItems = new List<string>();
		public string Tileset;
		public GridCell TileIndex;
		public string AtlasImage;
		public int AtlasWidth;
		public int AtlasHeight;
		public string Race;
		public string Class;
		/// <summary>
		/// Fear, Balance, Luck and Level start at 1; the other integer stats start at 0.
		/// </summary>
		public int Fear = 1;
		public int Balance = 1;
		public int Luck = 1;
		public string AttackSound;
		public string[] ImageVariations;
		public string ImageBroken;
		public string ImageOpen;
		public string ImageHurt;
		public string ImageSuprised;
		public string ImageAttacking;
		public string ImageCastSpell;
		public string ImageDead;
		public string ImageUsed;
		public string ImageHappy;
		public string ImageUnhappy;
		public string ImageTriggered;
		public string ImageDisabled;
		public string DeathSound = "ORC-DEATH2";
		public string HurtSound = "";
		public AttackType AttackType;
		public int AttackMinRange;
		public int AttackMaxRange;
		public int Attack;
		public int AttackMin;
		public int AttackMax;
		public int Defense;
		public int Level = 1;
		public int Life;
		public int Movement;
		public int SaveVsDeath;
		public int Regeneration;
		public int Dodge;
		public int CriticalStrike;
		public int ToHit;
		public int SaveVsMagic;
		public int SaveVsTraps;
		public int Mind;
		public string InnateAbilityId;
		public string[] SkillIds;
		public int ExperienceReward;
		/// <summary>
		/// Starts empty; each entry pairs an item with its slot, index and stack size.
		/// </summary>
		public List<ItemHolder> Items = new List<ItemHolder>();
		public float DeathCheatTimer = float.MaxValue;
		public float MagicResistCheatTimer = float.MaxValue;
		public bool IsRollEvent;
		public bool IsHidden;
		public bool IsOpen;
		public bool IsBroken;
		public bool IsUsed;

		public int Experience;
		public int LevelRange;
		public string[] LearnHero;
		public string Tip;
		public GridCell Position;
		public GridCell LastPosition;
		public bool PostionChangedOnce;

		public MapArea MapAreaRef;
		public int SkillPoints;
		public int MovesRemaining;
		public bool CanDetectTraps;
		public bool IsBlockingAttacksThisTurn;
		public int BlockMagicCharges;
		public bool IsCharmedThisTurn;
		public int ExtraAttackDamage;
		public bool IsBlindedThisTurn;
		public bool IsPowerUp;

		public float UnhappyTimer;
		public float HappyTimer;
		public float SuprisedTimer;
		public float HurtTimer;
		public float TalkTimer;
		public float AttackingTimer;
		public int ActionsRemaining;
		public bool IsMonsterAwake;
		public int MovementPoolRemaining;
		public bool RetaliationBlade;
		public int Gold;
		public bool IsDead;
		public bool IsDisarmed;
		public int Health;
		public string DataTable;
		public MapObject InteractableObject;
		public ItemComponent[] QuickItemRefs;
		public MapObject LastAttacker;
		public MapObject LastCastedSpellOnMe;
		public NpcInteractionId NpcInteractionMode;
		public string[] ScriptRefs;

		/// <summary>
		/// The position of the character rendered, in pixels ( not always the positon we have end up at )
		/// </summary>
		public Vector2 VisualPosition;
		public float? OpacityAnimation = null;

		/// <summary>
		/// Fixed-size arrays allocated per object; indexing past their lengths of 2, 6 and 2
		/// throws.
		/// </summary>
		public int[] GeneralModifiers = new int[2];
		public int[] SelfRestrictions = new int[6];
		public int[] OthersRestrictions = new int[2];
		public List<Spell> SpellsWithEvents = new List<Spell>();

		public MapObject()
		{
		}

		/// <summary>
		/// Sets the visual position from grid position.
		/// </summary>
		public void SetVisualPositionFromGridPosition()
		{
			// With 70-pixel cells, Position (3,2) gives VisualPosition (210,140); the presentators
			// are flagged so the next render picks up the new spot.
			VisualPosition = new Vector2(Position.X * AppConstants.GridWidth, Position.Y * AppConstants.GridHeight);
			if (Presentator != null)
				Presentator.RenderingHasChanged = true;
			if (PrimaryWeaponPresentator != null)
				PrimaryWeaponPresentator.RenderingHasChanged = true;
			if (PrimaryShieldPresentator != null)
				PrimaryShieldPresentator.RenderingHasChanged = true;
			if (PrimaryWeaponAttackPresentator != null)
				PrimaryWeaponAttackPresentator.RenderingHasChanged = true;
			// Each element of these arrays is dereferenced without a check, so none may be null.
			if (SpellIconPresentators != null)
			{
				for (int a = 0; a < SpellIconPresentators.Length; a++)
					SpellIconPresentators[a].RenderingHasChanged = true;
			}

			if (HealthBarPresentators != null)
			{
				for (int a = 0; a < HealthBarPresentators.Length; a++)
					HealthBarPresentators[a].RenderingHasChanged = true;
			}
		}

		/// <summary>
		/// Used to move the character with smooth movements in incremental amount of positions
		/// </summary>
		public void SetVisualPositionFromGridPosition(float x, float y)
		{
			// Fractional cells give in-between pixels; for example, x = 2.5 yields 175, so a move
			// can be drawn partway between two cells.
			VisualPosition = new Vector2(x * AppConstants.GridWidth, y * AppConstants.GridHeight);
			if (Presentator != null)
				Presentator.RenderingHasChanged = true;
			if (PrimaryWeaponPresentator != null)
				PrimaryWeaponPresentator.RenderingHasChanged = true;
			if (PrimaryShieldPresentator != null)
				PrimaryShieldPresentator.RenderingHasChanged = true;
			if (PrimaryWeaponAttackPresentator != null)
				PrimaryWeaponAttackPresentator.RenderingHasChanged = true;
			if (SpellIconPresentators != null)
			{
				for (int a = 0; a < SpellIconPresentators.Length; a++)
					SpellIconPresentators[a].RenderingHasChanged = true;
			}

			if (HealthBarPresentators != null)
			{
				for (int a = 0; a < HealthBarPresentators.Length; a++)
					HealthBarPresentators[a].RenderingHasChanged = true;
			}
		}

		/// <summary>
		/// Touches only effects with the given AttributeId and usage OnAttributeUsage. Each loses
		/// one use, and any left at zero or below is dropped. For example, one use left goes to 0
		/// and is removed, while three goes to two and stays.
		/// </summary>
		public void UseTemporaryAttribute(AttributeId id, TemporaryStatEffectUsageId usageType)
		{
			// Spent effects are collected first and removed after the loop, because removing by
			// index inside it would shift later entries and skip one.
			var toBeRemoved = new List<TemporaryStatEffectData>();
			for (int i=0; i<TemporaryStatEffects.Count; i++)
			{
				if (TemporaryStatEffects[i].AttributeId == id && TemporaryStatEffects[i].UsageId == TemporaryStatEffectUsageId.OnAttributeUsage)
				{
					TemporaryStatEffects[i].UsesRemaining--;
					if (TemporaryStatEffects[i].UsesRemaining <= 0)
					{
						toBeRemoved.Add(TemporaryStatEffects[i]);
                    }
				}
			}

			for (int i=0; i<toBeRemoved.Count; i++)
			{
				// Removal matches by reference, so it takes out that exact effect object even if
				// another entry holds equal values.
				TemporaryStatEffects.Remove(toBeRemoved[i]);
			}
		}

		/// <summary>
		/// Returns DamageType as stored, with no adjustment.
		/// </summary>
		public DamageType DamageTypeFinal
		{
			get
			{
				return DamageType;
			}
		}
	}
}
