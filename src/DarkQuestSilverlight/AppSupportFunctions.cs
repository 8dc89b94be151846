/*
 * Game-rule helpers for a turn-based dungeon game on a grid. They all work on the shared
 * AppData.Session state and on each area's tile grid (MapArea.Tiles). That grid holds one object
 * list per cell, indexed as y * Width + x relative to the area origin. CreateMap and
 * CreateGameObjectFromXml build areas and that grid from XML, and every later query (TilesAt, path
 * and sight tests, the A* search) needs it filled first. During play,
 * DetermineInteractionTypeWithTile picks what acting on a cell means and PerformActionOnTile
 * carries it out. Attacks go through LaunchAttackOnTile, the dice helpers and ReceiveDamage, while
 * CharacterHasMadeHisMove and AdvanceTurn pass control between heroes, the monster queue and the
 * next turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DarkQuestSilverlight.Controls;

namespace DarkQuestSilverlight
{
	/// <summary>
	/// Stateless apart from the static scratch fields below and the global AppData state it reads
	/// and writes, so every member is static.
	/// </summary>
	public static class AppSupportFunctions
	{
		/// <summary>
		/// Orthogonal neighbour offsets in the order up, left, right, down, shared by TraverseFind
		/// and TraverseVisibilityLoop; the arrays are only read, never resized.
		/// </summary>
		private static GridCell[] staticTraverseFindCells = new GridCell[] { new GridCell(0, -1), new GridCell(-1, 0), new GridCell(1, 0), new GridCell(0, 1) };
		/// <summary>
		/// Diagonal neighbour offsets, used only by TraverseVisibilityLoop to reveal corner cells
		/// without flooding through them.
		/// </summary>
		private static GridCell[] staticDiagonalCells = new GridCell[] { new GridCell(-1, -1), new GridCell(-1, 1), new GridCell(1, -1), new GridCell(1, 1) };

		/// <summary>
		/// Counts TraverseFind calls; AlterPosition resets it to 0 just before
		/// ScriptComponent.DetectTraps runs.
		/// </summary>
		public static int traverseFindCounter = 0;
		/// <summary>
		/// Scratch list reused by KillCharacter to collect items first and remove them afterwards,
		/// so the forward loop over Items is never shortened while it runs; it is cleared at each
		/// use.
		/// </summary>
		private static List<ItemHolder> HelperRemoveItemsInventory = new List<ItemHolder>();
		private static List<MapObject> TempChangeCharacterList = new List<MapObject>();

		/// <summary>
		/// Sums one AppHelpers.Percent(300, wanted) term per level from 1 to level - 1, with wanted
		/// starting at 100 and growing by 50 each step; level 3 adds Percent(300, 100) and then
		/// Percent(300, 150), and level 1 or lower returns 0.
		/// </summary>
		public static int CalculateExperienceForLevel(int level)
		{
			int experience = 0;
			int wanted = 100;
			for (int i = 1; i < level; i++)
			{
				experience += AppHelpers.Percent(300, wanted);
				wanted += 50;
			}
			return experience;
		}

		/// <summary>
		/// Compares every cell of the first object's footprint with every cell of the second's and
		/// returns true on the first pair AreCellsWithinMaxRange accepts; a 2x2 object against a
		/// 1x1 object tests up to 4 pairs, so multi-cell units count as in range if any of their
		/// cells is.
		/// </summary>
		public static bool AreMapObjectsWithinDistance(MapObject mapObject1, MapObject mapObject2, int distance, bool allowDiagonals)
		{
			for (int i = 0; i < mapObject1.Size.X; i++)
			{
				for (int j = 0; j < mapObject1.Size.Y; j++)
				{
					for (int k = 0; k < mapObject2.Size.X; k++)
					{
						for (int h = 0; h < mapObject2.Size.Y; h++)
						{
							if (AreCellsWithinMaxRange(mapObject1.Position + new GridCell(i, j), mapObject2.Position + new GridCell(k, h), distance, allowDiagonals))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A hero can act only while it is inside the dungeon, alive and visible, and has both an
		/// action and a move left; running out of either one stops all actions.
		/// </summary>
		public static bool IsAbleToPerformAnyActionAtAll(MapObject hero)
		{
			if (hero.IsExitedDungeon)
				return false;
			if (hero.IsDead)
				return false;
			if (hero.IsHidden)
				return false;
			if (hero.ActionsRemaining <= 0)
				return false;
			if (hero.MovesRemaining <= 0)
				return false;

			return true;
		}

		/// <summary>
		/// Points the attack sprite from the attacker toward the defender by comparing the two
		/// footprints as boxes. Horizontally, a defender wholly to the left flips the sprite and
		/// gives dirx -1, one wholly to the right gives dirx 1, and an overlap gives 0. Vertically,
		/// above gives -90 degrees, below 90, and overlap 0.
		/// </summary>
		public static void CalculateWeaponOrientation(MapObject attacker, MapObject defender)
		{
			int dirx = 0;
			int diry = 0;

			if (defender.Position.X + defender.Size.X - 1 < attacker.Position.X)
			{
				attacker.PrimaryWeaponAttackPresentator.FlipX = true;
				dirx = -1;
			}
			else if (defender.Position.X > attacker.Position.X + attacker.Size.X - 1)
			{
				// dirx starts at 0, so this makes it 1.
				dirx++;
				attacker.PrimaryWeaponAttackPresentator.FlipX = false;
			}
			else
			{
				attacker.PrimaryWeaponAttackPresentator.FlipX = false;
			}

			if (defender.Position.Y + defender.Size.Y - 1 < attacker.Position.Y)
			{
				attacker.PrimaryWeaponAttackPresentator.RotationAngle = -90;
				diry = -1;
				// For a diagonal target the flip is cleared so the sprite is turned only by the
				// rotation angle.
				if (dirx != 0)
					attacker.PrimaryWeaponAttackPresentator.FlipX = false;
			}
			else if (defender.Position.Y > attacker.Position.Y + attacker.Size.Y - 1)
			{
				attacker.PrimaryWeaponAttackPresentator.RotationAngle = 90;
				diry = 1;	
				if (dirx != 0)
					attacker.PrimaryWeaponAttackPresentator.FlipX = false;
			}
			else
			{
				attacker.PrimaryWeaponAttackPresentator.RotationAngle = 0;
			}

			MapobjectPresentator target = defender.Presentator;
			// w and h are twice the footprint size in pixels, so w / 2 below is one footprint
			// width: a 1x1 attacker hitting to the left gets X = weapon X - GridWidth.
			float w = (float)attacker.Size.X * AppConstants.GridWidth * 2;
			float h = (float)attacker.Size.Y * AppConstants.GridHeight * 2;

			attacker.PrimaryWeaponAttackPresentator.X = attacker.PrimaryWeaponPresentator.X + ((float)dirx * (w / 2));
			attacker.PrimaryWeaponAttackPresentator.Y = attacker.PrimaryWeaponPresentator.Y + ((float)diry * (h / 2));
			attacker.PrimaryWeaponAttackPresentator.RenderingHasChanged = true;
		}

		/// <summary>
		/// Only the four listed ids build a hero; any other id returns null, which callers such as
		/// ChangeCharacterForPlayerDynamically then use as the new hero.
		/// </summary>
		public static MapObject CreateMultiplayerCharacter(string id)
		{
			MapObject hero = null;
			if (id == "Barbarian")
			{
				hero = CreateHeroCharacter("Barbarian");
			}
			else if (id == "Wizard")
			{
				hero = CreateHeroCharacter("Wizard");
			}
			else if (id == "DwarfHero")
			{
				hero = CreateHeroCharacter("DwarfHero");
			}
			else if (id == "RangerSheila")
			{
				hero = CreateHeroCharacter("RangerSheila");
			}
			return hero;
		}

		/// <summary>
		/// Recursive flood fill from startPoint over orthogonal neighbours, adding every object of
		/// the given type to objectList. tileTested marks visited indices and must be at least
		/// map.Tiles.Length long and cleared by the caller. The recursion depth can reach the
		/// number of reachable tiles.
		/// </summary>
		public static void FindObjectTypesInRoom(MapArea map, MapObjectType type, GridCell startPoint, List<MapObject> objectList, bool[] tileTested)
		{
			GridCell[] offsets = new GridCell[4];
			offsets[0] = new GridCell(0, -1);
			offsets[1] = new GridCell(-1, 0);
			offsets[2] = new GridCell(1, 0);
			offsets[3] = new GridCell(0, 1);

			int tileIndex = AppHelpers.GetSingleMapRelativeIndex(startPoint, map);

			// A start point outside the area ends this branch of the fill without marking
			// anything.
			if (tileIndex < 0 || tileIndex >= map.Tiles.Length)
				return;

			// Marked before the neighbours are visited so the recursive calls never come back to
			// this tile.
			tileTested[tileIndex] = true;
			var tile = map.Tiles[tileIndex];
			// The start tile's objects are collected even if it holds a blocker; blockers only
			// stop the fill from entering a tile.
			for (int i = 0; i < tile.Count; i++)
			{
				if (tile[i].Type == type)
				{
					objectList.Add(tile[i]);
				}
			}

			for (int i = 0; i < offsets.Length; i++)
			{
				var tileTestIndex = AppHelpers.GetSingleMapRelativeIndex(startPoint + offsets[i], map);
				if (tileTestIndex < 0)
					continue;
				if (tileTestIndex >= map.Tiles.Length)
					continue;
				if (tileTested[tileTestIndex])
					continue;
				var tileTestPos = map.Tiles[tileTestIndex];
				bool isBlocker = false;
				// A neighbour blocks the fill only when one of its objects has both the raw
				// IsPathBlocker and IsSightBlocker flags set. These are the properties themselves,
				// not the IsPathBlocker and IsSightBlocker helpers, so the hidden and open-door
				// checks those helpers make do not apply here.
				for (int ix = 0; ix < tileTestPos.Count; ix++)
				{
					if (tileTestPos[ix].IsPathBlocker == false)
					{

					}
					else if (tileTestPos[ix].IsSightBlocker == false)
					{

					}
					else
					{
						isBlocker = true;
					}
				}
				if (!isBlocker)
				{
					// Recursion passes the same list and flag array, so results and visited marks
					// accumulate across the whole fill.
					FindObjectTypesInRoom(map, type, startPoint + offsets[i], objectList, tileTested);
				}
			}
		}

		/// <summary>
		/// Recursive search from tile over orthogonal neighbours, limited to a square window around
		/// searchStartPoint. It collects objects of objectTypeLooking on cells visible from the
		/// start point. cellsTested is a shared visited list checked with List.Contains, so each
		/// cell is handled once but each lookup scans the whole list.
		/// </summary>
		public static void TraverseFind(MapArea map, GridCell searchStartPoint, int searchDistance, GridCell tile, List<GridCell> cellsTested, List<MapObject> mapObjectsFound, MapObjectType objectTypeLooking, bool lineOfSightCheck)
		{
			traverseFindCounter++;
			for (int i = 0; i < staticTraverseFindCells.Length; i++)
			{
				GridCell cellPosition = new GridCell(tile.X + staticTraverseFindCells[i].X, tile.Y + staticTraverseFindCells[i].Y);
				if (cellsTested.Contains(cellPosition))
				{
					continue;
				}

				// The cell is recorded before the range test so cells outside the window are not
				// tested again from another direction.
				cellsTested.Add(cellPosition);

				// Square (Chebyshev) window: with searchDistance 2 and start (5,5), cell (7,3) is
				// inside and (8,5) is outside.
				if (Math.Abs(searchStartPoint.X - cellPosition.X) > searchDistance || Math.Abs(searchStartPoint.Y - cellPosition.Y) > searchDistance)
					continue;

				bool blocked = false;
				List<MapObject> mapObjectsAtTile = TilesAt(cellPosition, map);

				// TilesAt returns null for cells outside the area, which are skipped without
				// recursion.
				if (mapObjectsAtTile == null)
					continue;

				// Cells without line of sight are not searched but blocked stays false, so the
				// search still spreads through them.
				if (HasLineofSight(searchStartPoint, cellPosition, map) == true)
				{
					for (int o = 0; o < mapObjectsAtTile.Count; o++)
					{
						// Objects listed before the blocker on the same tile may already have been
						// added when the loop stops.
						if (IsPathBlocker(mapObjectsAtTile[o]) && IsSightBlocker(mapObjectsAtTile[o]))
						{
							blocked = true;
							break;
						}
						if (mapObjectsAtTile[o].Type == objectTypeLooking)
						{
							mapObjectsFound.Add(mapObjectsAtTile[o]);
						}
					}
				}
				if (blocked == false)
				{
					TraverseFind(map, searchStartPoint, searchDistance, tile + staticTraverseFindCells[i], cellsTested, mapObjectsFound, objectTypeLooking, lineOfSightCheck);
				}
			}
		}


		/// <summary>
		/// Flood fill that marks tiles visible, discovered and tested, starting from the neighbours
		/// of tile, which is in area-relative coordinates. A tile holding an object with both raw
		/// blocker flags is still marked but not expanded, so the faces of blocking tiles are
		/// revealed while the fill stops there. visibilityTested must be cleared by the caller
		/// before each pass.
		/// </summary>
		public static void TraverseVisibilityLoop(MapArea map, GridCell tile, bool[] visibleOrNotFlag, bool[] discoveredOrNotFlag, bool[] visibilityTested)
		{
			int tileCount = 4;
			for (int i = 0; i < tileCount; i++)
			{
				// Index is (y + dy) * Width + (x + dx); with Width 10, tile (3,2) and offset
				// (0,-1) it is 1 * 10 + 3 = 13.
				int tileIndex = (tile.Y + staticTraverseFindCells[i].Y) * map.Width + (staticTraverseFindCells[i].X + tile.X);

				if (tileIndex < 0 || tileIndex >= map.Tiles.Length)
					continue;

				if (visibilityTested[tileIndex])
					continue;

				bool blocked = false;

				List<MapObject> tileObjectsList = map.Tiles[tileIndex];

				for (int j = 0; j < tileObjectsList.Count; j++)
				{
					if (tileObjectsList[j].IsPathBlocker && tileObjectsList[j].IsSightBlocker)
					{
						blocked = true;
						break;
					}
					// Non-trigger monsters seen by the fill are woken, which IsAbleToMove requires
					// before a monster can move; the loop stops at the first blocker, so monsters
					// listed after it on that tile are not woken.
					if (tileObjectsList[j].Type == MapObjectType.Character && tileObjectsList[j].CharacterType == CharacterTypeId.Monster && !tileObjectsList[j].IsTrigger)
					{
						tileObjectsList[j].IsMonsterAwake = true;
					}
				}

				// OnExplored is raised only the first time a tile becomes discovered; each script
				// first gets ClearValues with the object and its area, the pattern used before
				// every RaiseEvent call in this file.
				if (discoveredOrNotFlag[tileIndex] == false)
				{
					for (int j = 0; j < tileObjectsList.Count; j++)
					{
						var script = tileObjectsList[j].GetComponent<ScriptComponent>();
						if (script != null)
						{
							if (tileObjectsList[j] != null)
							{
								script.ClearValues(tileObjectsList[j], tileObjectsList[j].MapAreaRef);
								script.RaiseEvent(AdvancedScriptEventId.OnExplored);
							}
						}
					}					
				}
				// Set for blocked tiles too, so a blocking tile becomes discovered and visible
				// even though the fill does not pass through it.
				discoveredOrNotFlag[tileIndex] = true;
				visibleOrNotFlag[tileIndex] = true;
				visibilityTested[tileIndex] = true;

				if (blocked == false)
				{
					TraverseVisibilityLoop(map, tile + staticTraverseFindCells[i], visibleOrNotFlag, discoveredOrNotFlag, visibilityTested);
				}
			}

			// Reveals the four diagonal neighbours of each visited tile without recursion, events
			// or waking monsters, so a cell touching the fill only at a corner is still shown;
			// visibilityTested is left unset so the fill can still process it later.
			for (int i = 0; i < staticDiagonalCells.Length; i++)
			{
				int tileIndex = (tile.Y + staticDiagonalCells[i].Y) * map.Width + (staticDiagonalCells[i].X + tile.X);

				if (tileIndex < 0 || tileIndex >= map.Tiles.Length)
					continue;

				if (visibilityTested[tileIndex])
					continue;

				discoveredOrNotFlag[tileIndex] = true;
				visibleOrNotFlag[tileIndex] = true;
			}
		}

		/// <summary>
		/// Starts a new turn: resets party and retaliation state, advances Turn and checks the time
		/// limit. If there is still time, it refreshes every active character, expires spells,
		/// picks the acting hero and leader, may trigger an intervention, gives time warnings and
		/// saves a checkpoint on even turns. Once time is up, only the TimeIsUp dialogue is set up.
		/// </summary>
		public static void AdvanceTurn()
		{
			AppData.Session.Data.PartyMovesMadeThisTurn = 1;
			AppData.Session.Turn++;
			AppData.Session.Data.IsRetaliationAttack = false;

			bool forceInGameState = false;

			// The quest panel opens on turn 1 and at half of MaxTurns, truncated: with MaxTurns 25
			// that is turn 12.
			if (AppData.Session.Turn == 1 || AppData.Session.Turn == (int)(AppData.Session.MaxTurns / 2))
			{
				App.Singleton.MainPage.GameControl.ShowHideQuest(true);
			}

			// A MaxTurns of 0 or less means no time limit, so neither TimeIsUp nor the warnings
			// below can be reached through this check.
			if (AppData.Session.MaxTurns > 0)
			{
                int timeLeft = AppData.Session.MaxTurns - AppData.Session.Turn;
				if (timeLeft <= 0)
				{
					AppData.Session.State = InGameStateId.TimeIsUp;
                    forceInGameState = true;
                    // Dialogue state is reset so the three speeches are played from the first
                    // entry.
                    AppData.Session.Data.SpeechStarted = false;
                    AppData.Session.Data.DialogueSpeechIndex = 0;
                    AppData.Session.Data.DialogueSpeeches.Clear();
                    AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData() { Text = "Your time is up..." });
                    AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData() { Text = "You have exhausted my patience with your amateur skills.." });
                    AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData() { Text = "It is now time for you now to DIE!.." });
				}
			}

			if (!forceInGameState)
			{
				for (int i = 0; i < AppData.Session.Map.Areas.Count; i++)
				{
					var area = AppData.Session.Map.Areas[i];
					for (int j = 0; j < area.MapObjects.Count; j++)
					{
						var mapObject = area.MapObjects[j];
						// Only visible, living characters still in the dungeon get their moves and
						// actions refreshed; the rest keep their old counters.
						if (mapObject.Type != MapObjectType.Character)
							continue;
						if (mapObject.IsHidden)
							continue;
						if (mapObject.IsDead)
							continue;
						if (mapObject.IsExitedDungeon)
							continue;
						// Moves are refilled from the Movement attribute, which includes temporary
						// effects and equipped item bonuses.
						mapObject.MovesRemaining = GetAttributeValueFromMapObject(AttributeId.Movement, mapObject);

						if (mapObject.Type == MapObjectType.Character)
						{
							// Every refreshed character gets exactly one action per turn, and the
							// per-turn flags for items, blinding, retaliation and charm are
							// cleared.
							mapObject.ActionsRemaining = 1;
							mapObject.ItemsUsedThisTurn = 0;
							mapObject.IsBlindedThisTurn = false;
							mapObject.RetaliationBlade = false;
							mapObject.IsCharmedThisTurn = false;
						}
					}

					// max collects the largest Duration among a spell's scripts and subscripts;
					// the spell is removed once TurnCreated + max <= Turn, so a spell created on
					// turn 4 whose longest Duration is 3 goes on turn 7. A spell with no Duration
					// value keeps max at 0 and is never removed here.
					List<Spell> spells = AppData.Session.Map.Spells;
					List<Spell> spellsToRemove = new List<Spell>();
					for (int i1 = 0; i1 < spells.Count; i1++)
					{
						Spell spell = spells[i1];
						int max = 0;
						for (int h = 0; h < spell.PerEventScripts.Length; h++)
						{
							if (spell.PerEventScripts[h] == null)
								continue;
							SearchAndDisableSpellScripts(spell, spell.PerEventScripts[h], spell.TurnCreated, ref max);
						}
						if (max > 0 && spell.TurnCreated + max <= AppData.Session.Turn)
							spellsToRemove.Add(spell);
					}

					// Removal is done in a second pass because removing from spells while indexing
					// it would skip entries; each spell's references are cleared before
					// AppData.SpellPool.Free so the instance comes back out of the pool without
					// old targets or scripts.
					for (int i1 = 0; i1 < spellsToRemove.Count; i1++)
					{
						spellsToRemove[i1].Caster = null;
						spellsToRemove[i1].Items.Clear();
						spellsToRemove[i1].MapObjectsAffected.Clear();
						spellsToRemove[i1].MapRef = null;
						for (int h = 0; h < spellsToRemove[i1].PerEventScripts.Length; h++)
							spellsToRemove[i1].PerEventScripts[h] = null;
						spellsToRemove[i1].Subscribers.Clear();
						spellsToRemove[i1].Targets.Clear();
						spells.Remove(spellsToRemove[i1]);
						AppData.SpellPool.Free(spellsToRemove[i1]);
					}
				}

				// The active object is reset to the turn hero before the leader and turn checks
				// below, which may replace both.
				AppData.Session.Data.ActiveMapObject = AppData.Session.HeroTurnRef;

				// An intervention needs turn 12 or later, more than 2 turns since the last one, a
				// roll of Random.Next(0, 9) equal to 0, and fewer than 6 interventions so far.
				// ActivateTeleporter also sets LastTurnIntervened, which pushes the next possible
				// intervention back.
				if (AppData.Session.Turn >= 12 && (AppData.Session.Turn - AppData.Session.Azkallor.LastTurnIntervened) > 2 && AppData.Session.Random.Next(0, 9) == 0 && AppData.Session.Azkallor.TimesIntervened < 6)
				{
					AppData.Session.Azkallor.LastTurnIntervened = AppData.Session.Turn;
					ScriptComponent.SummonSphereOfJudgement(null);

					AppData.Session.Azkallor.TimesIntervened++;
				}

				// select a active hero
				bool searchForNewLeader = false;
				// A new leader is searched for when the current one is missing, dead or has left
				// the dungeon.
				if (AppData.Session.LeaderHeroRef != null && (AppData.Session.LeaderHeroRef.IsDead || AppData.Session.LeaderHeroRef.IsExitedDungeon))
					searchForNewLeader = true;
				if (AppData.Session.LeaderHeroRef == null)
					searchForNewLeader = true;
				if (searchForNewLeader)
					SearchForNewLeader();

				// In multiplayer always, or when the turn hero is dead or no longer the active
				// object, the turn goes to the first hero in HeroRefs who is alive and inside;
				// with none left, both references end up null.
				if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer || (AppData.Session.HeroTurnRef != null && AppData.Session.HeroTurnRef.IsDead) || AppData.Session.HeroTurnRef != AppData.Session.Data.ActiveMapObject)
				{
					AppData.Session.Data.ActiveMapObject = null;
					AppData.Session.HeroTurnRef = null;
					for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
					{
						if (AppData.Session.HeroRefs[i].IsDead == false && AppData.Session.HeroRefs[i].IsExitedDungeon == false)
						{
							AppData.Session.Data.ActiveMapObject = AppData.Session.HeroRefs[i];
							AppData.Session.HeroTurnRef = AppData.Session.HeroRefs[i];
							break;
						}
					}
				}

				if (AppData.Session.LeaderHeroRef != null)
				{
					// Each warning fires only on the exact turn where 40 or 15 turns remain.
					if ((AppData.Session.MaxTurns - AppData.Session.Turn) == 40)
					{
						ScriptComponent.CharacterTalk(AppData.Session.LeaderHeroRef, "Our time is running out, we need get moving!");
					}
					else if ((AppData.Session.MaxTurns - AppData.Session.Turn) == 15)
					{
						ScriptComponent.CharacterTalk(AppData.Session.LeaderHeroRef, "Time is almost up, we must hurry!");
					}
				}

				// Checkpoints are written only on even turns and only while no other in-game state
				// is active; the map state goes to SaveFileName + "_state", the file ReturnVillage
				// deletes.
				if (AppData.Checkpoint != null  && AppData.Session.State == InGameStateId.None && AppHelpers.IsOdd(AppData.Session.Turn) == false)
				{
					StateSaveLoading.Save(AppData.Session.Map, AppData.Checkpoint.SaveFileName + "_state");
					AppData.Checkpoint.SaveLiveDataToVariables();
					AppData.Checkpoint.SaveToDisk();

				}
			}
		}

		public static void PromoteToLeader(MapObject mapObject)
		{
			AppData.Session.LeaderHeroRef = mapObject;
		}

		/// <summary>
		/// Picks the first living hero still inside the dungeon in the fixed order Barbarian,
		/// DwarfHero, Wizard and makes it leader, turn hero and active object. Heroes with other
		/// ids are never chosen. If none qualifies, the leader stays null and the turn and active
		/// references are left as they were.
		/// </summary>
		public static void SearchForNewLeader()
		{
			AppData.Session.LeaderHeroRef = null;

			// Outer loop is the priority order, inner loop the hero list, so priority wins over
			// list position.
			string[] assignOrder = new string[]{ "Barbarian", "DwarfHero", "Wizard"};
			for (int j = 0; j < assignOrder.Length; j++)
			{
				for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
				{
					if (AppData.Session.HeroRefs[i].Id != assignOrder[j])
						continue;

					if (AppData.Session.HeroRefs[i].IsDead == false && AppData.Session.HeroRefs[i].IsExitedDungeon == false)
					{
						AppData.Session.LeaderHeroRef = AppData.Session.HeroRefs[i];
						AppData.Session.HeroTurnRef = AppData.Session.LeaderHeroRef;
						AppData.Session.Data.ActiveMapObject = AppData.Session.LeaderHeroRef;
						break;
					}
				}
				if (AppData.Session.LeaderHeroRef != null)
				{
					break;
				}
			}

			// center him on the map
			if (AppData.Session.LeaderHeroRef != null)
			{
				// The camera is centred only when a leader was found.
				App.Singleton.MainPage.GameControl.MapControl.CenterToObject(AppData.Session.LeaderHeroRef, CenterAnimationId.Default);
			}
		}

		/// <summary>
		/// Lets the current defender strike back after an attack when it has RetaliationBlade and
		/// stands orthogonally next to the attacker; Defenders must hold at least one entry. The
		/// flag is set before LaunchAttackOnTile, which then overwrites Attacker and Defenders with
		/// the roles swapped.
		/// </summary>
		public static void AttemptRetaliationAttack()
		{
			if (AppData.Session.Data.Defenders[0].RetaliationBlade && IsInAttackDistance(AppData.Session.Data.Defenders[0], AppData.Session.Data.Attacker))
			{
				MapObject tempAttacker = AppData.Session.Data.Attacker;
				AppData.Session.Data.IsRetaliationAttack = true;
				LaunchAttackOnTile(AppData.Session.Data.Defenders[0], tempAttacker);
			}
		}

		/// <summary>
		/// Starts the intervention sequence: fades to black, plays the three sounds and enters the
		/// fade-in state. It records at most one hero (none when hero is null) and the id, and
		/// clears the dialogue so the sequence starts from an empty speech list.
		/// </summary>
		public static void BeginAzkallorIntervention(MapObject hero, AzkallorInterventionId id)
		{
			App.Singleton.MainPage.TurntoBlack(5.0f);
			AppAudio.PlaySfx(SoundId.AzkallorIntervention);
			AppAudio.PlaySfx(SoundId.AzkallorInterventionAmbient);
			AppAudio.PlaySfx(SoundId.AzkallorInterventionSpecial);

			AppData.Session.State = InGameStateId.AzkallorInterventionFadeIn;
			AppData.Session.Azkallor.InterventionHeroes.Clear();
			if (hero != null)
				AppData.Session.Azkallor.InterventionHeroes.Add(hero);
			AppData.Session.Azkallor.InterventionId = id;

			AppData.Session.Data.DialogueSpeeches.Clear();
			AppData.Session.Data.DialogueSpeechIndex = 0;
			AppData.Session.Data.SpeechStarted = false;
		}

		/// <summary>
		/// Walks a script array and its Subscripts recursively. It raises maxSpellDuration to the
		/// largest Duration found. For restriction scripts whose Duration has run out, it
		/// decrements the matching counter on each target recorded in spell.MapObjectsAffected for
		/// that script. Restrictions are counters, so overlapping effects stack and IsAbleToMove
		/// and similar checks test for &gt; 0.
		/// </summary>
		private static void SearchAndDisableSpellScripts(Spell spell, AdvancedScript[] scripts, int turnCreated, ref int maxSpellDuration)
		{
			for (int i = 0; i < scripts.Length; i++)
			{
				string durationString = scripts[i].GetValue("Duration");

				if (durationString != null)
				{
					// int.Parse throws when a Duration value is not a plain integer.
					int duration = int.Parse(durationString);
					maxSpellDuration = Math.Max(duration, maxSpellDuration);
					// Expired when TurnCreated + duration <= Turn: a 2-turn effect cast on turn 5
					// expires on turn 7.
					if (turnCreated + duration <= AppData.Session.Turn)
					{
						List<MapObject> targets;
						switch (scripts[i].Id)
						{
							case AdvancedScriptId.TargetSelfRestriction:

								targets = null;
								if (spell.MapObjectsAffected.TryGetValue(scripts[i], out targets))
								{
									// Enum.Parse is case-insensitive here and throws when the
									// SelfRestrictionId value is missing or unknown; the same
									// holds for OthersRestrictionsId below.
									SelfRestrictionId selfRestrictionId = (SelfRestrictionId)Enum.Parse(typeof(SelfRestrictionId), scripts[i].GetValue("SelfRestrictionId"), true);
									for (int j = 0; j < targets.Count; j++)
									{
										targets[j].SelfRestrictions[(int)selfRestrictionId]--;

									}
								}
								break;
							case AdvancedScriptId.TargetOthersRestriction:

								targets = null;
								if (spell.MapObjectsAffected.TryGetValue(scripts[i], out targets))
								{
									OthersRestrictionsId othersRestrictionsId = (OthersRestrictionsId)Enum.Parse(typeof(OthersRestrictionsId), scripts[i].GetValue("OthersRestrictionsId"), true);
									for (int j = 0; j < targets.Count; j++)
									{
										targets[j].OthersRestrictions[(int)othersRestrictionsId]--;
									}
								}
								break;
						}
					}
				}
				if (scripts[i].Subscripts != null)
					SearchAndDisableSpellScripts(spell, scripts[i].Subscripts, turnCreated, ref maxSpellDuration);
			}

		}


		/// <summary>
		/// Always switches to the GameEvent state; only the Azkalor / AzkallorEnterDungeon pair
		/// also plays a speech, so other ids just change the state.
		/// </summary>
		public static void StartGameEvent(GameEventId id, SubGameEventId subEventId)
		{
			AppData.Session.State = InGameStateId.GameEvent;

			switch (id)
			{
				case GameEventId.Azkalor:

					switch (subEventId)
					{
						case SubGameEventId.AzkallorEnterDungeon:

							AppData.Session.Azkallor.Speech("These dungeons will become your final resting place, Hahahah");
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Returns false when no hero is recorded for the intervention; otherwise finds the index
		/// in HeroRefs of the first intervention hero and compares it with playerIndex. If that
		/// hero is not in HeroRefs the index stays 0, so player 0 matches.
		/// </summary>
		public static bool IsMultiplayerHeroSummonedForSkullofFate(int playerIndex)
		{
			if (AppData.Session.Azkallor.InterventionHeroes.Count == 0)
			{
				return false;
			}
			else
			{
				byte selectedHeroPlayer = 0;
				for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
				{
					if (AppData.Session.Azkallor.InterventionHeroes[0] == AppData.Session.HeroRefs[i])
					{
						selectedHeroPlayer = (byte)i;
						break;
					}
				}

				if (selectedHeroPlayer != playerIndex)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns false only when the turn hero is found in HeroRefs at an index other than
		/// playerIndex; a null or unlisted turn hero gives true for every player.
		/// </summary>
		public static bool IsMultiplayerHeroTurnForPlayerIndex(int playerIndex)
		{
			for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
			{
				if (AppData.Session.HeroTurnRef == AppData.Session.HeroRefs[i])
				{
					if (playerIndex != i)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true for every id.
		/// </summary>
		public static bool IsHeroPurchased(string heroId)
		{
			bool raw = true;
			return raw;
		}

		/// <summary>
		/// Returns false when mapObject is the current turn hero and true for any other object.
		/// </summary>
		public static bool IsMultiplayerHeroTurn(MapObject mapObject)
		{
			if (mapObject == AppData.Session.HeroTurnRef)
			{
				return false;
			}

			return true;
		}

		public static void CharacterHasMadeHisMove(MapObject hero)
		{
			CharacterHasMadeHisMove(hero, 1, false);
		}

		/// <summary>
		/// Runs after a hero's action: does nothing unless the game is in the None state and the
		/// hero has no actions left. It clears any pending spell, offers a backtrack when the hero
		/// ended on another hero's tile, then hands the turn to another hero, starts the companions
		/// phase, or builds the monster queue. With no monsters to act, it ends the round.
		/// </summary>
		public static void CharacterHasMadeHisMove(MapObject hero, int actionPointsCost, bool ignoreBacktrack)
		{
			if (AppData.Session.State != InGameStateId.None)
				return;
			if (hero.ActionsRemaining > 0)
				return;

			AppData.Session.Data.SpellTargets = null;
			AppData.Session.Data.SpellToCast = null;
			AppData.Session.Data.SpellHolderToCast = null;

			if (ignoreBacktrack == false)
			{
				bool sharedWithOtherHero = false;

				// this is to give the player an option, to go backwards in their path, if another hero is standing on that spot
				List<MapObject> tileObjects = TilesAt(hero.Position, hero.MapAreaRef);
				// Dead and exited heroes on the tile are ignored; only a living hero other than
				// this one counts as sharing it.
				if (tileObjects != null)
				{
					for (int i = 0; i < tileObjects.Count; i++)
					{
						if (tileObjects[i].IsDead == true)
							continue;
						if (tileObjects[i].IsExitedDungeon)
							continue;
						if (tileObjects[i].Type == MapObjectType.Character && tileObjects[i].CharacterType == CharacterTypeId.Hero && tileObjects[i] != hero)
						{
							sharedWithOtherHero = true;
							break;
						}
					}
				}

				if (sharedWithOtherHero)
				{
					List<GridCell> backtrackPath = new List<GridCell>();
					int backTrackStartPos = -1;
					if (AppData.Session.Data.LastPathHeroMoved != null)
					{
						for (int i = 0; i < AppData.Session.Data.LastPathHeroMoved.Count; i++)
						{
							// Scans LastPathHeroMoved from its end for the hero's cell;
							// backTrackStartPos is the index just before that match. For path
							// [A,B,C] with the hero on C, i = 0 gives 3 - 2 - 0 = 1 (B). A hero on
							// the first cell gives -1, the same as not found, so no backtrack is
							// offered.
							GridCell cell = AppData.Session.Data.LastPathHeroMoved[AppData.Session.Data.LastPathHeroMoved.Count - 1 - i];

							if (cell == hero.Position)
							{
								backTrackStartPos = (AppData.Session.Data.LastPathHeroMoved.Count - 2 - i);
								break;
							}
						}
					}

					if (backTrackStartPos != -1)
					{
						// Walks back toward the path start; cells still holding another living
						// hero are added and the walk goes on, and the first cell without one is
						// added and ends it. For path A,B,C with the hero on C and B occupied,
						// backtrackPath becomes [B, A]. If every earlier cell is occupied, the
						// path ends at index 0 and is still used.
						for (int i = backTrackStartPos; i >= 0; i--)
						{
							GridCell cell = AppData.Session.Data.LastPathHeroMoved[i];
							bool isSocial = true;
							List<MapObject> otherObjectsAtTile = TilesAt(cell, hero.MapAreaRef);
							if (otherObjectsAtTile != null)
							{
								for (int j = 0; j < otherObjectsAtTile.Count; j++)
								{
									if (otherObjectsAtTile[j].IsDead || otherObjectsAtTile[j].IsExitedDungeon)
									{
									}
									else if (otherObjectsAtTile[j].Type == MapObjectType.Character && otherObjectsAtTile[j].CharacterType == CharacterTypeId.Hero && otherObjectsAtTile[j] != hero)
									{
										backtrackPath.Add(cell);
										isSocial = false;
										break;
									}
								}
							}

							if (isSocial)
							{
								backtrackPath.Add(cell);
								break;
							}
						}

						if (backtrackPath.Count > 0)
						{
							// The backtrack path becomes the active movement path from waypoint 0,
							// and the method returns before any turn handover happens.
							AppData.Session.State = InGameStateId.MoveHeroBacktrackBegin;
							AppData.Session.Data.ActiveMapObjectMovementPath = backtrackPath;
							AppData.Session.Data.MovementWaypointIndex = 0;
							AppData.Session.Data.ActiveMapObject = hero;
							return;
						}
					}
				}
			}
			// Set when no hero can continue, which starts the monster phase below.
			bool heroMovebasedisabled = false;
			// switch to next hero unit
			bool allExited = true;
			// When every hero has left the dungeon the block below is skipped,
			// heroMovebasedisabled stays false, and nothing else changes here.
			for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
			{
				if (AppData.Session.HeroRefs[i].IsExitedDungeon == false)
				{
					allExited = false; break;
				}
			}

			if (allExited == false)
			{
				bool forceToLeader = false;
				bool foundNext = false;
				for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
				{
					// Multiplayer hands the turn to the first hero in HeroRefs order who still has
					// an action and can move.
					if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
					{
						if (AppData.Session.HeroRefs[i].ActionsRemaining > 0 && AppData.Session.HeroRefs[i].IsDead == false && AppData.Session.HeroRefs[i].IsExitedDungeon == false && IsAbleToMove(AppData.Session.HeroRefs[i]))
						{
							AppData.Session.State = InGameStateId.ChangeCharacterTurn;
							AppData.Session.Data.NextCharacterTurn = AppData.Session.HeroRefs[i];
							foundNext = true;
							break;
						}
					}
					else
					{
						// With autofollow off or no heroes selected, finding any hero who can
						// still act leaves the state unchanged, so the player keeps choosing.
						if (AppData.Settings.IsEnabled(GameSettingsOptionId.AutofollowEnabled) == false || AppData.Session.Data.SelectedHeroes.Count == 0)
						{
							if (AppData.Session.HeroRefs[i].ActionsRemaining > 0 && AppData.Session.HeroRefs[i].IsDead == false && AppData.Session.HeroRefs[i].IsExitedDungeon == false && IsAbleToMove(AppData.Session.HeroRefs[i]))
							{
								foundNext = true;
								break;
							}
						}
						else
						{
							// With autofollow on, companions other than the leader who are not
							// blocking and can still act set forceToLeader.
							if (AppData.Session.HeroRefs[i].IsBlockingAttacksThisTurn)
								continue;
							if (AppData.Session.HeroRefs[i] == AppData.Session.LeaderHeroRef)
								continue;
							if (AppData.Session.HeroRefs[i].ActionsRemaining > 0 && AppData.Session.HeroRefs[i].IsDead == false && AppData.Session.HeroRefs[i].IsExitedDungeon == false && IsAbleToMove(AppData.Session.HeroRefs[i]))
							{
								forceToLeader = true;
								break;
							}
						}
					}
				}

				if (foundNext == true)
				{

				}
				else if (forceToLeader == true && AppData.Session.LeaderHeroRef.ActionsRemaining <= 0)
				{
					AppData.Session.State = InGameStateId.BeginCompanions;
				}
				else
				{
					heroMovebasedisabled = true;
				}
			}

			if (heroMovebasedisabled)
			{
				// Areas are gathered from heroes who are not dead, each area once, and only
				// monsters in those areas join the queue.
				List<MapArea> areaList = new List<MapArea>();
				for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
				{
					if (AppData.Session.HeroRefs[i].IsDead)
						continue;
					if (AppData.Session.HeroRefs[i].MapAreaRef == null)
						continue;
					// add found map areas
					if (!areaList.Contains(AppData.Session.HeroRefs[i].MapAreaRef))
						areaList.Add(AppData.Session.HeroRefs[i].MapAreaRef);
				}

				for (int j = 0; j < areaList.Count; j++)
				{
					var map = areaList[j];
					for (int i = 0; i < map.MapObjects.Count; i++)
					{
						var mapObject = map.MapObjects[i];
						if (mapObject.Type == MapObjectType.Character && mapObject.CharacterType == CharacterTypeId.Monster)
						{
							if (IsAbleToMove(mapObject) && mapObject.MovesRemaining > 0 && mapObject.IsDead == false && mapObject.IsHidden == false)
							{
								if (mapObject.IsBlindedThisTurn)
									continue;

								// AppData.MonstersAIQueue is global; it is rebuilt below into the
								// final acting order.
								AppData.MonstersAIQueue.Add(mapObject);
							}
						}
					}
				}

				// Repeatedly moves the monster with the smallest Manhattan distance to any
				// attackable hero into priorityQue. This stops when the queue is empty, no hero
				// can be attacked, or 14 are chosen; with 20 eligible monsters only the 14 closest
				// act and the rest are dropped by the Clear.
				if (AppData.MonstersAIQueue.Count > 0)
				{
					AppData.Session.State = InGameStateId.BeginMinions;
					List<MapObject> priorityQue = new List<MapObject>(14);
					while (AppData.MonstersAIQueue.Count > 0)
					{
						int currentDistance = int.MaxValue;
						MapObject closestMonster = null;

						for (int i = 0; i < AppData.MonstersAIQueue.Count; i++)
						{
							for (int j = 0; j < AppData.Session.HeroRefs.Count; j++)
							{
								if (CanTargetBeAttacked(AppData.Session.HeroRefs[j]) == false)
									continue;

								int distance = Math.Abs(AppData.MonstersAIQueue[i].Position.X - AppData.Session.HeroRefs[j].Position.X);
								distance += Math.Abs(AppData.MonstersAIQueue[i].Position.Y - AppData.Session.HeroRefs[j].Position.Y);
								// Strict less-than keeps the earlier queue entry on ties.
								if (distance < currentDistance)
								{
									closestMonster = AppData.MonstersAIQueue[i];
									currentDistance = distance;
								}
							}
								
						}

						if (closestMonster != null)
						{
							AppData.MonstersAIQueue.Remove(closestMonster);
							priorityQue.Add(closestMonster);
						}
						else
						{
							break;
						}

						if (priorityQue.Count >= 14)
						{
							break;
						}
					}

					AppData.MonstersAIQueue.Clear();
					// randomize order again
					while (priorityQue.Count > 0)
					{
						int next = AppData.Session.Random.Next(0, priorityQue.Count);
						AppData.MonstersAIQueue.Add(priorityQue[next]);
						priorityQue.RemoveAt(next);
					}
				}
				else
				{
					// No monster can act, so the round ends and a new turn starts.
					AppData.Session.Data.ActiveMapObject = null;
					AppData.Session.State = InGameStateId.RotateHourglassAndBeginNewTurn;
				}
			}
		}

        /// <summary>
        /// Among enemies AppHelpers.FindAllTeamEnemiesInRange returns, picks the one on an explored
        /// tile and attackable with the smallest Manhattan distance between top-left positions;
        /// ties keep the first found, and null is returned when none qualifies.
        /// </summary>
        public static MapObject HeroFindNearestMonsterToAttack(MapObject hero)
		{
			int currentDistance = int.MaxValue;
			List<MapObject> mapObjects = AppHelpers.FindAllTeamEnemiesInRange(hero.MapAreaRef, hero.Team, hero);
			MapObject nearest = null;
			for (int i = 0; i < mapObjects.Count; i++)
			{
				if (IsTileExplored(mapObjects[i].MapAreaRef, mapObjects[i].Position) == false)
					continue;
				if (CanTargetBeAttacked(mapObjects[i]) == false)
					continue;
				int distance = Math.Abs(mapObjects[i].Position.X - hero.Position.X);
				distance += Math.Abs(mapObjects[i].Position.Y - hero.Position.Y);
				if (distance < currentDistance)
				{
					currentDistance = distance;
					nearest = mapObjects[i];
				}
			}
			return nearest;
		}

		/// <summary>
		/// Returns the first attackable enemy of unit standing on cell, or null when the cell is
		/// outside the area or holds none.
		/// </summary>
		public static MapObject FindEnemyInTile(MapObject unit, GridCell cell)
		{
			var tileObjects = TilesAt(cell, unit.MapAreaRef);
			if (tileObjects != null)
			{
				for (int h = 0; h < tileObjects.Count; h++)
				{
					if (CanTargetBeAttacked(tileObjects[h]) == false)
						continue;

					if (AreEnemies(unit, tileObjects[h]))
					{
						return tileObjects[h];
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Builds candidate attack cells: the four orthogonal neighbours of each living, visible
		/// target still inside, kept only if IsTilePathBlocked allows them, each paired with its
		/// target. Charmed monsters take their own team's friends as targets. Both output lists are
		/// appended to, not cleared, and stay index-aligned.
		/// </summary>
		public static void FindBestSpotToAttackAHero(MapObject monsterAttacker, List<GridCell> sortedLocationsToTryToMoveTo, List<MapObject> heroToAttackAtCell)
		{
			List<MapObject> mapObjects = null;
			if (monsterAttacker.IsCharmedThisTurn)
				mapObjects = AppHelpers.FindAllTeamFriendsInRange(monsterAttacker.MapAreaRef, monsterAttacker.Team, monsterAttacker);
			else
				mapObjects = AppHelpers.FindAllTeamEnemiesInRange(monsterAttacker.MapAreaRef, monsterAttacker.Team, monsterAttacker);
			List<GridCell> undesortedLocations = new List<GridCell>();
			List<MapObject> undesortedHero = new List<MapObject>();
			for (int i = 0; i < mapObjects.Count; i++)
			{
				if (mapObjects[i].IsDead || mapObjects[i].IsExitedDungeon || mapObjects[i].IsHidden)
					continue;
				if (IsTilePathBlocked(monsterAttacker.MapAreaRef, mapObjects[i].Position + new GridCell(-1, 0)) == false)
				{
					undesortedLocations.Add(mapObjects[i].Position + new GridCell(-1, 0));
					undesortedHero.Add(mapObjects[i]);

				}
				if (IsTilePathBlocked(monsterAttacker.MapAreaRef, mapObjects[i].Position + new GridCell(1, 0)) == false)
				{
					undesortedLocations.Add(mapObjects[i].Position + new GridCell(1, 0));
					undesortedHero.Add(mapObjects[i]);

				}
				if (IsTilePathBlocked(monsterAttacker.MapAreaRef, mapObjects[i].Position + new GridCell(0, 1)) == false)
				{
					undesortedLocations.Add(mapObjects[i].Position + new GridCell(0, 1));
					undesortedHero.Add(mapObjects[i]);

				}
				if (IsTilePathBlocked(monsterAttacker.MapAreaRef, mapObjects[i].Position + new GridCell(0, -1)) == false)
				{
					undesortedLocations.Add(mapObjects[i].Position + new GridCell(0, -1));
					undesortedHero.Add(mapObjects[i]);

				}
			}

			// Selection sort by GridCell.Distance from the attacker: each pass moves the nearest
			// remaining cell and its target to the outputs, so outputs run nearest first; a cell
			// next to two targets appears twice.
			while (undesortedLocations.Count > 0)
			{
				float lastDistance = float.MaxValue;
				GridCell target = new GridCell(0, 0);
				MapObject targetHero = null;
				int targetIndex = 0;
				for (int i = 0; i < undesortedLocations.Count; i++)
				{
					float distanceToSource = GridCell.Distance(undesortedLocations[i], monsterAttacker.Position);
					if (distanceToSource < lastDistance)
					{
						target = undesortedLocations[i];
						lastDistance = distanceToSource;
						targetHero = undesortedHero[i];
						targetIndex = i;
					}
				}
				undesortedLocations.RemoveAt(targetIndex);
				undesortedHero.RemoveAt(targetIndex);
				sortedLocationsToTryToMoveTo.Add(target);
				heroToAttackAtCell.Add(targetHero);
			}
		}

		/// <summary>
		/// Like HeroFindNearestMonsterToAttack but measures from every cell of the monster's
		/// footprint to the target's top-left cell. A 2x2 monster at (0,0) and a hero at (3,1):
		/// cell (1,0) gives 3 and cell (1,1) gives 2, so the distance is 2. Charmed monsters search
		/// their own team's friends.
		/// </summary>
		public static MapObject MonsterFindNearestHeroToAttack(MapObject monster)
		{
			int currentDistance = int.MaxValue;
			List<MapObject> mapObjects = null;
			if (monster.IsCharmedThisTurn)
				mapObjects = AppHelpers.FindAllTeamFriendsInRange(monster.MapAreaRef, monster.Team, monster);
			else
				mapObjects = AppHelpers.FindAllTeamEnemiesInRange(monster.MapAreaRef, monster.Team, monster);
			MapObject nearest = null;
			for (int h = 0; h < mapObjects.Count; h++)
			{
				if (mapObjects[h] == monster)
					continue;
				if (CanTargetBeAttacked(mapObjects[h]) == false)
					continue;
				if (IsTileExplored(mapObjects[h].MapAreaRef, mapObjects[h].Position) == false)
					continue;

				for (int i = 0; i < monster.Size.Y; i++)
				{
					for (int j = 0; j < monster.Size.X; j++)
					{
						int distance = Math.Abs(mapObjects[h].Position.X - (monster.Position.X + j));
						distance += Math.Abs(mapObjects[h].Position.Y - (monster.Position.Y + i));


						if (distance < currentDistance)
						{
							currentDistance = distance;
							nearest = mapObjects[h];
						}
					}
				}
			}
			return nearest;
		}

		/// <summary>
		/// True only when the cells are at least minRange and at most maxRange apart under the two
		/// rules below.
		/// </summary>
		public static bool AreCellsinRange(GridCell cell1, GridCell cell2, int minRange, int maxRange, bool allowDiagonals)
		{
			if (AreCellsWithinMinRange(cell1, cell2, minRange, allowDiagonals) == false)
				return false;
			if (AreCellsWithinMaxRange(cell1, cell2, maxRange, allowDiagonals) == false)
				return false;
			return true;
		}

		/// <summary>
		/// On a shared column or row the gap along the other axis must be at least distance;
		/// off-line, both gaps must be, and diagonals must be allowed. With distance 2, (0,0)-(0,1)
		/// fails and (0,0)-(2,3) passes only with diagonals. Identical cells pass only when
		/// distance &lt;= 0.
		/// </summary>
		public static bool AreCellsWithinMinRange(GridCell cell1, GridCell cell2, int distance, bool allowDiagonals)
		{
			int fromX = Math.Abs(cell1.X - cell2.X);
			int fromY = Math.Abs(cell1.Y - cell2.Y);

			if (cell1.X == cell2.X)
			{
				if (fromY < distance)
					return false;
			}
			else if (cell1.Y == cell2.Y)
			{
				if (fromX < distance)
					return false;
			}
			else
			{
				if (fromX < distance || fromY < distance)
				{
					return false;
				}

				if (allowDiagonals == false)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Square window of the given size; without diagonals the cells must also share a row or
		/// column. With distance 3, (0,0)-(2,2) passes only with diagonals and (0,0)-(0,3) passes
		/// either way.
		/// </summary>
		public static bool AreCellsWithinMaxRange(GridCell cell1, GridCell cell2, int distance, bool allowDiagonals)
		{
			if (allowDiagonals)
			{
				if (Math.Abs(cell1.X - cell2.X) <= distance && Math.Abs(cell1.Y - cell2.Y) <= distance)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				if (Math.Abs(cell1.X - cell2.X) <= distance && Math.Abs(cell1.Y - cell2.Y) <= distance && (cell1.X == cell2.X || cell1.Y == cell2.Y))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Bresenham-style walk from start to end in area-relative cells. Every cell stepped onto
		/// is tested, including end but not start. A cell with no objects blocks sight, as does any
		/// object IsSightBlocker accepts. Tile indices are not range-checked, so both cells must
		/// lie inside the area.
		/// </summary>
		public static bool HasLineofSight(GridCell start, GridCell end, MapArea map)
		{
			if (start == end)
				return true;
			GridCell tmp = AppHelpers.GetRelativePosition(start, map);
			GridCell other = AppHelpers.GetRelativePosition(end, map);

			// For steep lines the axes are swapped so the loop always steps one cell along the
			// longer axis.
			bool steep = Math.Abs(other.Y - tmp.Y) > Math.Abs(other.X - tmp.X);
			if (steep)
			{
				var t = new GridCell(tmp.X, tmp.Y);
				tmp = new GridCell(t.Y, t.X);

				t = other;
				other = new GridCell(t.Y, t.X);
			}

			int deltax = Math.Abs(other.X - tmp.X);
			int deltay = Math.Abs(other.Y - tmp.Y);
			// error grows by deltay each step; when 2 * error > deltax, y steps and error drops by
			// deltax. From (0,0) to (4,2): (1,0), then error 4 > 4? no, 8 > 4 so (2,1) with error
			// 0, then (3,1), then (4,2).
			int error = 0;
			int deltaerr = deltay;
			int ystep = 0;
			int xstep = 0;
			int y = tmp.Y, x = tmp.X;

			if (tmp.Y < other.Y)
			{
				ystep = 1;
			}
			else
			{
				ystep = -1;
			}
			if (tmp.X < other.X)
			{
				xstep = 1;
			}
			else
			{
				xstep = -1;
			}

			int tileIndex = 0;
			int savedY = 0, savedX = 0;
			while (x != other.X)
			{
				x = x + xstep;
				error = error + deltaerr;

				if ((2 * error) > deltax)
				{
					y = y + ystep;
					error = error - deltax;
				}

				if (steep)
				{
					// Swaps back so the index uses real x and y for steep lines.
					savedX = y;
					savedY = x; // invert them here
				}
				else
				{
					savedX = x;
					savedY = y;
				}

				tileIndex = savedY * map.Width + savedX;

				List<MapObject> tileObjects = map.Tiles[tileIndex];

				// A cell with no objects at all counts as outside the dungeon and blocks sight.
				if (tileObjects.Count == 0)
					return false;

				for (int h = 0; h < tileObjects.Count; h++)
				{
					if (IsSightBlocker(tileObjects[h]))
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// False when the attacker has no action left; otherwise true if CanAttack accepts any
		/// object on cell. The cell index is not range-checked.
		/// </summary>
		public static bool IsCellAttackable(MapObject attacker, GridCell cell)
		{
			if (attacker.ActionsRemaining <= 0)
				return false;

			List<MapObject> tile = attacker.MapAreaRef.Tiles[AppHelpers.GetSingleMapRelativeIndex(cell, attacker.MapAreaRef)];
			for (int i = 0; i < tile.Count; i++)
			{
				if (CanAttack(attacker, tile[i])) return true;
			}
			return false;
		}

		/// <summary>
		/// Orthogonal adjacency of the two top-left positions only; footprint sizes are not
		/// considered.
		/// </summary>
		public static bool IsInAttackDistance(MapObject attacker, MapObject defender)
		{
			if (attacker.Position + new GridCell(1, 0) == defender.Position) return true;
			if (attacker.Position + new GridCell(0, 1) == defender.Position) return true;
			if (attacker.Position + new GridCell(-1, 0) == defender.Position) return true;
			if (attacker.Position + new GridCell(0, -1) == defender.Position) return true;
			return false;
		}

		/// <summary>
		/// Only visible, living characters still inside the dungeon can be targeted.
		/// </summary>
		public static bool CanTargetBeAttacked(MapObject target)
		{
			if (target.IsHidden)
				return false;
			if (target.Type != MapObjectType.Character)
				return false;
			if (target.IsDead)
				return false;
			if (target.IsExitedDungeon)
				return false;
			return true;
		}


		/// <summary>
		/// Only a trap that is visible and not disarmed counts; a null tile list (outside the area)
		/// gives false.
		/// </summary>
		public static bool TileHasVisibleUndisarmedTrap(GridCell cell, MapArea mapArea)
		{
			var mapObjects = TilesAt(cell, mapArea);

			if (mapObjects != null)
			{

				for (int j = 0; j < mapObjects.Count; j++)
				{
					if (mapObjects[j].Type == MapObjectType.Trap && mapObjects[j].IsHidden == false && mapObjects[j].IsDisarmed == false)
					{
						return true;
					}
				}
			}

			return false;
		}


		public static bool TileHasMapobjectType(MapObjectType type, GridCell cell, MapArea mapArea)
		{
			var mapObjects = TilesAt(cell, mapArea);

			if (mapObjects != null)
			{

				for (int j = 0; j < mapObjects.Count; j++)
				{
					if (mapObjects[j].Type == type)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// True when the cell holds a living character of a team that checker's team lists as an
		/// enemy.
		/// </summary>
		public static bool TileHasEnemyUnity(MapObject checker, GridCell cell)
		{
			var mapObjects = TilesAt(cell, checker.MapAreaRef);

			if (mapObjects != null)
			{

				for (int j = 0; j < mapObjects.Count; j++)
				{
					if (mapObjects[j].Type == MapObjectType.Character && AreEnemies(checker, mapObjects[j]) && mapObjects[j].IsDead == false)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Cheap reject first: the defender must lie inside a square of Movement + AttackMaxRange
		/// around the attacker. Then A* searches run from candidate cells back to the attacker.
		/// capToTravelUnitMoves is false, so beyond that first check a path is limited only by the
		/// 250-expansion search limit, not by MovesRemaining.
		/// </summary>
		public static bool CanCreatureAttackInNextMove(MapObject attacker, MapObject defender)
		{
			if (AreCellsWithinMaxRange(attacker.Position, defender.Position, attacker.Movement + attacker.AttackMaxRange, true) == false)
				return false;

			
			List<GridCell> undesortedLocations = new List<GridCell>();


			// Candidate cells are the defender's free orthogonal neighbours, sorted nearest first
			// below, followed by the defender's own cell.
			if (IsTilePathBlocked(defender.MapAreaRef, defender.Position + new GridCell(-1, 0)) == false)
				undesortedLocations.Add(defender.Position + new GridCell(-1, 0));
			if (IsTilePathBlocked(defender.MapAreaRef, defender.Position + new GridCell(1, 0)) == false)
				undesortedLocations.Add(defender.Position + new GridCell(1, 0));
			if (IsTilePathBlocked(defender.MapAreaRef, defender.Position + new GridCell(0, 1)) == false)
				undesortedLocations.Add(defender.Position + new GridCell(0, 1));
			if (IsTilePathBlocked(defender.MapAreaRef, defender.Position + new GridCell(0, -1)) == false)
				undesortedLocations.Add(defender.Position + new GridCell(0, -1));

			List<GridCell> sortedLocations = new List<GridCell>();
			while (undesortedLocations.Count > 0)
			{
				float lastDistance = float.MaxValue;
				GridCell target = new GridCell(0, 0);
				for (int i = 0; i < undesortedLocations.Count; i++)
				{
					float distanceToSource = GridCell.Distance(undesortedLocations[i], attacker.Position);
					if (distanceToSource < lastDistance)
					{
						target = undesortedLocations[i];
						lastDistance = distanceToSource;
					}
				}
				undesortedLocations.Remove(target);
				sortedLocations.Add(target);
			}
			sortedLocations.Add(defender.Position);

			bool foundSightPath = false;

			List<PathFinderNode> pathNodes = null;
			for (int i = 0; i < sortedLocations.Count; i++)
			{
				// The search starts at the candidate and ends at the attacker, so the returned
				// list begins with the attacker's cell.
				var result = FindAStarPathBetweenTiles(attacker.MapAreaRef, attacker, sortedLocations[i], attacker.Position, false, attacker.MovesRemaining, false, out pathNodes, false);
				if (result == FunctionResultId.Succesfull)
				{
					return true;
				}
			}

			// find path on the inverse point
			if (!foundSightPath)
			{
				// Retries from the defender's cell while ignoring characters and breakable
				// treasure. pathNodes[1] is then the first cell the attacker would step into, and
				// it must not be blocked except by the attacker's own team.
				var result = FindAStarPathBetweenTiles(attacker.MapAreaRef, attacker, defender.Position, attacker.Position, false, attacker.MovesRemaining, true, out pathNodes, false);

				GridCell nextToHero = new GridCell(0, 0);
				if (result == FunctionResultId.Succesfull)
					nextToHero= new GridCell(attacker.MapAreaRef.X + pathNodes[1].X, attacker.MapAreaRef.Y + pathNodes[1].Y);

				if (result == FunctionResultId.Succesfull && IsTilePathBlocked(attacker.MapAreaRef, nextToHero, false, true, attacker) == false)
				{
					return true;
				}
			}

			// find path to big monsters or hero


			if (!foundSightPath)
			{
				// For multi-cell objects on the defender's cell, tries a path to each cell of
				// their footprint.
				var mapObjects = TilesAt(defender.Position, attacker.MapAreaRef);
				if (mapObjects != null)
				{
					for (int j = 0; j < mapObjects.Count; j++)
					{
						if (mapObjects[j].Size.X > 1 || mapObjects[j].Size.Y > 1)
						{
							for (int k = 0; k < mapObjects[j].Size.Y; k++)
							{
								for (int h = 0; h < mapObjects[j].Size.X; h++)
								{
									var result = FindAStarPathBetweenTiles(attacker.MapAreaRef, attacker, mapObjects[j].Position + new GridCell(h, k), attacker.Position, false, attacker.MovesRemaining, false, out pathNodes, false);
									if (result == FunctionResultId.Succesfull)
									{
										return true;
									}
								}

								if (foundSightPath)
								{
									break;
								}
							}
						}
						if (foundSightPath)
						{
							break;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Overload for callers that do not need to know whether range or sight failed.
		/// </summary>
		public static bool CanAttack(MapObject attacker, MapObject defender)
		{
			bool a = false;
			bool b = false;
			return CanAttack(attacker, defender, ref b, ref a);
		}

		/// <summary>
		/// Requires an attackable target and an attacker able to attack. Normally the two must be
		/// enemies; when either is charmed this turn, members of the same team may also attack each
		/// other.
		/// </summary>
		public static bool IsTargetAttackable(MapObject attacker, MapObject defender)
		{
			if (CanTargetBeAttacked(defender) == false)
				return false;

			if (IsAbleToAttack(attacker) == false)
				return false;

			if ((attacker.IsCharmedThisTurn || defender.IsCharmedThisTurn) && AreFriends(attacker, defender))
			{
			}
			else if (AreEnemies(attacker, defender) == false)
				return false;
			return true;
		}

		/// <summary>
		/// Ranged attackers may reach diagonally within AttackMaxRange; others need a straight line
		/// in a row or column.
		/// </summary>
		public static bool IsInAttacRange(MapObject attacker, MapObject defender)
		{
			var special = false;
			if (attacker.AttackType == AttackType.Ranged)
				special = true;

			if (AreMapObjectsWithinDistance(attacker, defender, attacker.AttackMaxRange, special) == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Both flags start true and at most one is set false, by the first check that fails; a
		/// failure in IsTargetAttackable leaves both true. Range uses the full footprints, but
		/// sight is traced only between top-left positions.
		/// </summary>
		public static bool CanAttack(MapObject attacker, MapObject defender, ref bool hasSight, ref bool hasRange)
		{
			hasRange = true;
			hasSight = true;

			if (IsTargetAttackable(attacker, defender) == false)
				return false;

			var special = false;
			if (attacker.AttackType == AttackType.Ranged)
				special = true;

			if (AreMapObjectsWithinDistance(attacker, defender, attacker.AttackMaxRange, special) == false)
			{
				hasRange = false;
				return false;
			}

			if (HasLineofSight(attacker.Position, defender.Position, attacker.MapAreaRef) == false)
			{
				hasSight = false;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Stop or Immobilized counters above 0 prevent movement, and monsters must also have been
		/// woken by TraverseVisibilityLoop.
		/// </summary>
		public static bool IsAbleToMove(MapObject unit)
		{
			if (unit.IsDead)
				return false;
			if (unit.SelfRestrictions[(int)SelfRestrictionId.Stop] > 0)
				return false;
			if (unit.SelfRestrictions[(int)SelfRestrictionId.Immobilized] > 0)
				return false;
			if (unit.IsMonsterAwake == false && unit.CharacterType == CharacterTypeId.Monster)
				return false;
			return true;
		}

		/// <summary>
		/// Stop or Disarmed counters above 0 prevent attacking.
		/// </summary>
		public static bool IsAbleToAttack(MapObject unit)
		{
			if (unit.IsDead)
				return false;
			if (unit.SelfRestrictions[(int)SelfRestrictionId.Stop] > 0)
				return false;
			if (unit.SelfRestrictions[(int)SelfRestrictionId.Disarmed] > 0)
				return false;
			return true;
		}

		/// <summary>
		/// Stop or Silenced counters above 0 prevent casting.
		/// </summary>
		public static bool IsAbleToCastSpells(MapObject unit)
		{
			if (unit.IsDead)
				return false;
			if (unit.SelfRestrictions[(int)SelfRestrictionId.Stop] > 0)
				return false;
			if (unit.SelfRestrictions[(int)SelfRestrictionId.Silenced] > 0)
				return false;
			return true;
		}

		/// <summary>
		/// Base value from the object's own stat (ids without a branch, such as MinimumAttack,
		/// start at 0). Every temporary effect for that id is added, and so is the attribute of
		/// each item in the Equipment, Determination or Willpower slot. Belt items add nothing.
		/// Movement 5 with a +2 effect and +1 boots gives 8.
		/// </summary>
		public static int GetAttributeValueFromMapObject(AttributeId id, MapObject mapObject)
		{
			int result = 0;
			if (id == AttributeId.Defense)
				result = mapObject.Defense;
			else if (id == AttributeId.Life)
				result = mapObject.Life;
			else if (id == AttributeId.Mind)
				result = mapObject.Mind;
			else if (id == AttributeId.Movement)
				result = mapObject.Movement;
			else if (id == AttributeId.SaveVsTraps)
				result = mapObject.SaveVsMagic;
			else if (id == AttributeId.SaveVsDeath)
				result = mapObject.SaveVsDeath;
			else if (id == AttributeId.Attack)
				result = mapObject.Attack;

			for (int i = 0; i < mapObject.TemporaryStatEffects.Count; i++)
			{
				if (mapObject.TemporaryStatEffects[i].AttributeId == id)
				{
					result += mapObject.TemporaryStatEffects[i].Amount;
				}
			}

			for (int i = 0; i < mapObject.Items.Count; i++)
			{
				if (mapObject.Items[i].Slot == EquipedSlot.Equipment || mapObject.Items[i].Slot == EquipedSlot.Determination || mapObject.Items[i].Slot == EquipedSlot.Willpower)
				{

				}
				else
					continue;
				ItemComponent component = mapObject.Items[i].Object.GetComponent<ItemComponent>();
				if (component == null)
					continue;
				// ItemComponent.Attributes is indexed by the attribute id, so it must have an
				// entry for every id asked for.
				result += component.Attributes[(int)id].Value;
			}

			return result;
		}


		/// <summary>
		/// Only visible, not-yet-disarmed traps can be disarmed.
		/// </summary>
		public static bool IsTrapAndCanBeDisarmed(MapObject mapObject)
		{
			if (mapObject.Type != MapObjectType.Trap)
				return false;

			if (mapObject.IsHidden)
				return false;

			if (mapObject.IsDisarmed)
				return false;
			return true;
		}

		/// <summary>
		/// Finds team1 in Session.Teams and returns true only if its Enemies list names team2,
		/// which must also be a listed team. The check runs one way only: team1 naming team2 does
		/// not make team2 hostile to team1. Unknown names give false.
		/// </summary>
		public static bool AreEnemies(string team1, string team2)
		{
			Team[] teams = AppData.Session.Teams;
			for (int i = 0; i < teams.Length; i++)
			{
				Team findTeam1 = teams[i];

				if (team1 == findTeam1.Name)
				{
					for (int j = 0; j < teams.Length; j++)
					{
						Team findTeam2 = teams[j];

						if (team2 == findTeam2.Name)
						{
							for (int h = 0; h < findTeam1.Enemies.Length; h++)
							{
								if (findTeam1.Enemies[h] == findTeam2.Name)
								{
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Equal names are friends even if not listed in Teams; otherwise team1's Allies list must
		/// name team2.
		/// </summary>
		public static bool AreFriends(string team1, string team2)
		{
			Team[] teams = AppData.Session.Teams;
			if (team1 == team2)
				return true;
			for (int i = 0; i < teams.Length; i++)
			{
				Team findTeam1 = teams[i];

				if (team1 == findTeam1.Name)
				{
					for (int j = 0; j < teams.Length; j++)
					{
						Team findTeam2 = teams[j];

						if (team2 == findTeam2.Name)
						{
							for (int h = 0; h < findTeam1.Allies.Length; h++)
							{
								if (findTeam1.Allies[h] == findTeam2.Name)
								{
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the string overload, so the relationship comes from team1's Enemies list.
		/// </summary>
		public static bool AreEnemies(MapObject unitA, MapObject unitB)
		{
			return AreEnemies(unitA.Team, unitB.Team);
		}

		/// <summary>
		/// An empty tile is jumpable; a tile with objects is jumpable only if one of them has the
		/// id "Deephole".
		/// </summary>
		public static bool IsTileJumbable(MapArea map, int x, int y)
		{
			List<MapObject> mapObjects = AppHelpers.FindMapbojectsOnTile(map, x, y);

			if (mapObjects.Count == 0)
				return true;

			for (int i = 0; i < mapObjects.Count; i++)
			{
				if (mapObjects[i].Id == "Deephole")
					return true;
			}

			return false;
		}

		/// <summary>
		/// Compares team names only; unlike the string overload it ignores Allies lists.
		/// </summary>
		public static bool AreFriends(MapObject unitA, MapObject unitB)
		{
			if (unitA.Team == unitB.Team)
				return true;
			return false;
		}

		/// <summary>
		/// Applies incoming skulls to the defender and returns the final damage, which can be
		/// negative. Magical damage is fully resisted by a successful magic defence or a block
		/// charge. Lethal damage equals the defender's current Health. Shields are subtracted after
		/// the clamp at 0, so 3 skulls against 1 shield deal 2, against 3 show Miss!, and against 4
		/// show Blocked! and return -1.
		/// </summary>
		public static int ReceiveDamage(MapObject attacker, MapObject defender, int skulls, DamageType damageType, bool allowDefenceRoll)
		{
			int totalDamage = skulls;
			int defence = 0;

			GameSession session = defender.MapAreaRef.MapRef.GameRef;

			bool resistedMagic = false;

			if (allowDefenceRoll)
			{
				defence = RollDefenceShields(defender, damageType);
			}

			if (damageType == DamageType.Magical && (defence > 0 || defender.BlockMagicCharges > 0))
			{
				// A block charge is used up whenever one is available, even when the defence roll
				// alone would already have resisted.
				resistedMagic = true;
				totalDamage = 0;
				if (defender.BlockMagicCharges > 0)
					defender.BlockMagicCharges--;
			}
			switch (damageType)
			{
				case DamageType.Lethal:
					// just take damage
					totalDamage = defender.Health;
					break;
			}

			if (totalDamage < 0)
				totalDamage = 0;


			if (allowDefenceRoll)
			{
				totalDamage -= defence;
			}

			if (resistedMagic)
			{
				defender.MagicResistCheatTimer = 0;
				App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(String.Format("Resist!"), defender.Position);
				AppAudio.PlaySfx(SoundId.MagicResisted);
			}
			else if (totalDamage == 0)
			{
				App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(String.Format("Miss!"), attacker.Position);
			}
			else if (totalDamage <= 0)
			{
				App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(String.Format("Blocked!"), defender.Position);
			}
			else
			{
				// Health is clamped at 0; at that point a dice roll sized by the SaveVsDeath
				// attribute decides between Cheat Death (the defender survives at 0 Health) and
				// KillCharacter.
				defender.Health -= totalDamage;

				if (defender.Health <= 0)
				{
					defender.Health = 0;

					int cheatDeath = defender.MapAreaRef.MapRef.GameRef.RollDice(GetAttributeValueFromMapObject(AttributeId.SaveVsDeath, defender), 1, 16);

					if (cheatDeath > 0)
					{
						defender.DeathCheatTimer = 0;
						App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(String.Format("Cheat Death!"), defender.Position);
						AppAudio.PlaySfx(SoundId.CheatDeath);
					}
					else
					{						
						KillCharacter(defender, attacker);
					}
				}
				else
				{
					if (defender.CharacterType == CharacterTypeId.Monster)
						AppAudio.PlaySfx(SoundId.MonsterHurt);
					else if (defender.HurtSound != null)
						AppAudio.PlaySfx(defender.HurtSound);
				}
			}

			return totalDamage;
		}

		/// <summary>
		/// Hides the character's weapon and shield sprites, adds 80 to the score for monsters,
		/// moves the sprite in draw order, marks the character dead and plays its death sound. Each
		/// "gargoyeEyesPower" item becomes a pickup on the death cell and is removed from the
		/// inventory. Finally OnDeath is raised with the killer as activator and the death cell as
		/// target.
		/// </summary>
		public static void KillCharacter(MapObject character, MapObject killer)
		{
			if (character.PrimaryShieldPresentator != null)
				character.PrimaryShieldPresentator.Visible = false;
			if (character.PrimaryWeaponAttackPresentator != null)
				character.PrimaryWeaponAttackPresentator.Visible = false;
			if (character.PrimaryWeaponPresentator != null)
				character.PrimaryWeaponPresentator.Visible = false;

			if (character.CharacterType == CharacterTypeId.Monster)
			{
				AppData.Session.Score += 80;
			}

			if (AppData.Checkpoint != null)
				AppData.Checkpoint.TutorialHasUsedAttack = true;
			App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation.SetDrawOrderAs(character.Presentator, true);
			character.IsDead = true;
			AppAudio.PlaySfx(character.DeathSound);

			HelperRemoveItemsInventory.Clear();
			for (int i = 0; i < character.Items.Count; i++)
			{
				if (character.Items[i].Object.Id == "gargoyeEyesPower")
				{
					HelperRemoveItemsInventory.Add(character.Items[i]);
					MapObject defaultObject = CreateMapObjectFromTemplate("gargoyleEyesPickup", character.MapAreaRef, character.Position);
					App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(defaultObject);

				}
			}

			// Second pass removes the collected items after the scan of Items has finished.
			for (int i = 0; i < HelperRemoveItemsInventory.Count; i++)
			{
				character.Items.Remove(HelperRemoveItemsInventory[i]);
			}

			var death = character.GetComponent<ScriptComponent>();
			if (death != null)
			{
				death.ClearValues(killer, character.MapAreaRef);
				death.TargetLocations.Add(character.Position);
				death.RaiseEvent(AdvancedScriptEventId.OnDeath);
			}
		}

		/// <summary>
		/// Builds an object from templateId, whose Id value names the base template. The base
		/// template's values are applied first and the named template's values override them. A
		/// missing templateId makes xml null and GetValue throws. Health starts at the base Life
		/// without item bonuses. The object is added to the area and only to the tile list of its
		/// top-left cell; with a null map it is returned unregistered.
		/// </summary>
		public static MapObject CreateMapObjectFromTemplate(string templateId, MapArea map, GridCell position)
		{
			XmlData xml = AppData.Templates.FindTemplate("MapObject", templateId);
			XmlData actualXml = AppData.Templates.FindTemplate("MapObject", xml.GetValue("Id"));

			MapObject resultObject = new MapObject();
			resultObject.XmlData = actualXml;
			AppData.Templates.SetTemplateValuesOnObject(resultObject, actualXml);
			AppData.Templates.SetTemplateValuesOnObject(resultObject, xml);

			resultObject.MapAreaRef = map;

			resultObject.Position = position;

			resultObject.SetVisualPositionFromGridPosition();

			// In the editor, objects on the same layer in the loop's cells are destroyed first so
			// the new object replaces them.
			if (AppData.State == AppState.Editor)
			{
				for (int i = 0; i < resultObject.Size.X; i++)
				{
					for (int j = 0; j < resultObject.Size.Y; j++)
					{
						List<MapObject> mapObjects = AppHelpers.FindMapbojectsOnTile(map, position.X + j, position.Y + i);
						for (int h = 0; h < mapObjects.Count; h++)
						{
							if (mapObjects[h].Layer == resultObject.Layer)
							{
								AppFunctionsManager.DestroyMapObject(mapObjects[h], (float?)null);
							}
						}
					}
				}
			}

			resultObject.Health = resultObject.Life;
			if (map != null)
			{
				map.MapObjects.Add(resultObject);
				map.Tiles[AppHelpers.GetSingleMapRelativeIndex(resultObject)].Add(resultObject);
			}

			return resultObject;
		}

		/// <summary>
		/// Slots run from 0 to 5 per slot type; returns the lowest index no item in that slot type
		/// uses, or false with index -1 when all six are taken.
		/// </summary>
		public static bool FindEmptySlot(EquipedSlot slotType, bool isConsumable, MapObject character, out int index)
		{
			int totalSlots = 6;
			int offset = 0;

			for (int j = offset; j < totalSlots; j++)
			{
				bool foundSlot = false;
				for (int i = 0; i < character.Items.Count; i++)
				{
					if (character.Items[i].Slot == slotType && character.Items[i].Index == j)
					{
						foundSlot = true;
						break;
					}
				}

				if (!foundSlot)
				{
					index = j;
					return true;
				}
			}
			index = -1;
			return false;
		}

		public static bool HasItemAtSlot(List<ItemHolder> itemList, EquipedSlot slot, int index)
		{
			for (int i = 0; i < itemList.Count; i++)
			{
				if (itemList[i].Slot == slot)
				{
					if (itemList[i].Index == index)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Searches every area for the object; when found, removes it from every cell of its
		/// footprint, from its area's list and from the quad-tree renderer, and nulls MapAreaRef.
		/// The caller must pass the Map that holds the object.
		/// </summary>
		public static void DestroyMapObject(MapObject mapObject, Map map)
		{
			for (int i = 0; i < map.Areas.Count; i++)
			{
				var area = map.Areas[i];
				for (int j = 0; j < area.MapObjects.Count; j++)
				{
					if (area.MapObjects[j] == mapObject)
					{
						if (mapObject.MapAreaRef.Tiles != null)
						{
							for (int y = 0; y < mapObject.Size.Y; y++)
							{
								for (int x = 0; x < mapObject.Size.X; x++)
								{
									List<MapObject> mapObjects = TilesAt(mapObject.Position + new GridCell(x, y), mapObject.MapAreaRef);
									mapObjects.Remove(mapObject);
								}
							}
						}

						mapObject.MapAreaRef.MapObjects.Remove(mapObject);
						mapObject.MapAreaRef = null;
						App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation.Remove(mapObject.Presentator);
					}
				}
			}
		}

		/// <summary>
		/// Swaps a player's hero for a new one built from the given id, or, with none given, the
		/// next in the cycle Barbarian, Wizard, DwarfHero, RangerSheila, back to Barbarian. The new
		/// hero takes the old one's area, position, team, turn and active status and its HeroRefs
		/// and network slots. The leader is reset to HeroRefs[0]. An id CreateMultiplayerCharacter
		/// does not know gives null and the next line throws.
		/// </summary>
		public static void ChangeCharacterForPlayerDynamically(byte playerIndexWhoSendThis, string ovverideCharacterId)
		{
			MapObject hero = AppData.Session.HeroRefs[playerIndexWhoSendThis];

			if (ovverideCharacterId != null)
			{
				hero = CreateMultiplayerCharacter(ovverideCharacterId);
			}
			else
			{

				if (hero.Id == "Barbarian")
				{
					hero = CreateMultiplayerCharacter("Wizard");
				}
				else if (hero.Id == "Wizard")
				{
					hero = CreateMultiplayerCharacter("DwarfHero"); ;
				}
				else if (hero.Id == "DwarfHero")
				{
					hero = CreateMultiplayerCharacter("RangerSheila");
				}
				else
				{
					hero = CreateMultiplayerCharacter("Barbarian");
				}
			}

			// Area, position and team are copied from the old hero before DestroyMapObject runs,
			// because that call nulls the old hero's MapAreaRef.
			AppData.Session.HeroRefs[playerIndexWhoSendThis].MapAreaRef.MapObjects.Add(hero);
			hero.Position = AppData.Session.HeroRefs[playerIndexWhoSendThis].Position;
			hero.LastPosition = AppData.Session.HeroRefs[playerIndexWhoSendThis].Position;
			hero.Team = AppData.Session.HeroRefs[playerIndexWhoSendThis].Team;
			hero.MapAreaRef = AppData.Session.HeroRefs[playerIndexWhoSendThis].MapAreaRef;
			hero.PostionChangedOnce = false;
			hero.SetVisualPositionFromGridPosition();

			if (AppData.Session.HeroRefs[playerIndexWhoSendThis] == AppData.Session.HeroTurnRef ||
				AppData.Session.HeroRefs[playerIndexWhoSendThis] == AppData.Session.Data.ActiveMapObject)
			{
				AppData.Session.HeroTurnRef = hero;
				AppData.Session.Data.ActiveMapObject = hero;
			}

			DestroyMapObject(AppData.Session.HeroRefs[playerIndexWhoSendThis], AppData.Session.HeroRefs[playerIndexWhoSendThis].MapAreaRef.MapRef);
			AppData.Session.HeroRefs[playerIndexWhoSendThis] = hero;
			App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(hero);
			AppData.Session.LeaderHeroRef = AppData.Session.HeroRefs[0];
			AppData.NetworkScript.Players[playerIndexWhoSendThis].MapObject = hero;
		}

		/// <summary>
		/// Removes every object whose Name matches from its footprint cells and its area's list and
		/// nulls its MapAreaRef; unlike the object overload it does not touch the quad-tree
		/// renderer.
		/// </summary>
		public static void DestroyMapObject(string name, Map map)
		{
			for (int i = 0; i < map.Areas.Count; i++)
			{
				MapArea mapArea = map.Areas[i];
				for (int j = 0; j < mapArea.MapObjects.Count; j++)
				{
					if (mapArea.MapObjects[j].Name == name)
					{
						MapObject mapObject = mapArea.MapObjects[j];
						if (mapObject.MapAreaRef.Tiles != null)
						{
							for (int y = 0; y < mapObject.Size.Y; y++)
							{
								for (int x = 0; x < mapObject.Size.X; x++)
								{
									List<MapObject> mapObjects = TilesAt(mapObject.Position + new GridCell(x, y), mapObject.MapAreaRef);
									mapObjects.Remove(mapObject);
								}
							}
						}

						mapObject.MapAreaRef.MapObjects.Remove(mapObject);
						mapObject.MapAreaRef = null;
					}
				}
			}
		}

        /// <summary>
        /// Gives a character the power or item with template id. If a Belt holder with the same id
        /// and a SpecialPowerComponent exists, its stack grows by one up to 9; a stack of 8 becomes
        /// 9 and a stack of 9 returns null. Otherwise item templates take the first free Equipment
        /// slot and others the first free Belt slot. If no slot is free, the character says so and
        /// null is returned.
        /// </summary>
        public static ItemHolder CreateHolderPower(string id, MapObject character)
        {
            GameObject o = AppData.Templates.CreateGameObject(id);
            var resultPower = o.GetComponent<SpecialPowerComponent>();

            for (int i = 0; i < character.Items.Count; i++)
            {
				if (character.Items[i].Object.Id != id)
				{
					continue;
				}
                SpecialPowerComponent foundPower = character.Items[i].Object.GetComponent<SpecialPowerComponent>();

                if (foundPower == null)
                    continue;

				if (character.Items[i].Object.Id == id)
				{
					if (character.Items[i].Slot == EquipedSlot.Belt)
					{
						if (character.Items[i].Stack >= 9)
							return null;

						character.Items[i].Stack++;
						return character.Items[i];
					}
				}
            }

            bool isItem = AppData.Templates.IsTemplateIdOfType(id, "ItemComponent");
            int slot = 0;
            if (isItem)
            {
				if (FindEmptySlot(EquipedSlot.Equipment, resultPower.IsFreeAction, character, out slot))
				{
					ItemHolder holder = new ItemHolder(o, EquipedSlot.Equipment, slot);
					character.Items.Add(holder);
					return holder;
				}
				else
				{
					ScriptComponent.CharacterTalk(character, "I can't carry any more powers or items!");
				}
			}
			else
			{
				if (FindEmptySlot(EquipedSlot.Belt, resultPower.IsFreeAction, character, out slot))
				{
					ItemHolder holder = new ItemHolder(o, EquipedSlot.Belt, slot);
					var script = holder.Object.GetComponent<ScriptComponent>();
					// Belt holders with a script are added to the character's Subscribers, which
					// AlterPosition raises OnMove on after every move.
					if (script != null)
						character.Subscribers.Add(script);
					character.Items.Add(holder);
					return holder;
				}
				else
				{
					ScriptComponent.CharacterTalk(character, "I can't carry any more powers or items!");
				}
			}

            if (o != null && o.Image != null)
            {
                PresentatorHelpers.LoadTexture(o.Image);
            }

            return null;
        }

		/// <summary>
		/// Builds a bare pickup on the Special layer and registers it in the area's list and on its
		/// top-left cell; mapArea must be non-null and the position inside it.
		/// </summary>
		public static MapObject CreatePickup(MapArea mapArea, GridCell position, string icon)
		{
			MapObject defaultCharacter = new MapObject();
			defaultCharacter.Image = icon;
			defaultCharacter.Type = MapObjectType.Pickup;
			defaultCharacter.Layer = MapLayerId.Special;
			defaultCharacter.MapAreaRef = mapArea;
			defaultCharacter.Position = position;
			defaultCharacter.SetVisualPositionFromGridPosition();
			defaultCharacter.MapAreaRef.MapObjects.Add(defaultCharacter);
			defaultCharacter.MapAreaRef.Tiles[AppHelpers.GetSingleMapRelativeIndex(defaultCharacter)].Add(defaultCharacter);
			return defaultCharacter;
		}

		/// <summary>
		/// A cell is void when its area-relative index falls outside the tile array.
		/// </summary>
		public static bool IsTileVoid(MapArea mapArea, GridCell cell)
		{
			var test = AppHelpers.GetSingleMapRelativeIndex(cell, mapArea);
			if (test < 0 || test >= mapArea.Tiles.Length)
				return true;
			return false;
		}

		/// <summary>
		/// The cell index is not range-checked; a null tile list counts as a friendly presence, and
		/// otherwise any character on the same team counts.
		/// </summary>
		public static bool IsFriendlyCharacterOnTile(MapArea mapArea, GridCell cell, MapObject mapObject)
		{
			var cellIndex = AppHelpers.GetSingleMapRelativeIndex(cell, mapArea);

			var standingObjects = mapArea.Tiles[cellIndex];
			if (standingObjects == null)
				return true;

			for (int i = 0; i < standingObjects.Count; i++)
			{
				if (standingObjects[i].Type == MapObjectType.Character && AreFriends(standingObjects[i], mapObject))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Cells outside the area count as explored, so only in-area cells can hide targets.
		/// </summary>
		public static bool IsTileExplored(MapArea mapArea, GridCell cell)
		{
			var cellIndex = AppHelpers.GetSingleMapRelativeIndex(cell, mapArea);
			if (cellIndex < 0)
				return true;
			if (cellIndex >= mapArea.Tiles.Length)
				return true;
			var structures = mapArea.TilesDiscovered[cellIndex];
			return structures;
		}

		/// <summary>
		/// Shorthand that counts every object, including characters.
		/// </summary>
		public static bool IsTilePathBlocked(MapArea mapArea, GridCell cell)
		{
			return IsTilePathBlocked(mapArea, cell, false, false, null);
		}

		public static bool IsTilePathBlocked(MapArea mapArea, GridCell cell, bool ignoreDynamics)
		{
			return IsTilePathBlocked(mapArea, cell, ignoreDynamics, false, null);
		}

		/// <remarks>
		/// WARNING : THIS IS LIKELY IGNORE THE LAYERS, BECARE FULL OF THIS FUNCTION WHEN USING IT
		/// </remarks>
		public static bool IsTilePathBlocked(MapArea mapArea, GridCell cell, bool ignoreDynamics, bool ignoreFriendlyUnits, MapObject friendlyHero)
		{
			// Cells outside the area, or with a null or empty object list, count as blocked. With
			// ignoreDynamics every character is passable, and with ignoreFriendlyUnits plus a
			// non-null friendlyHero only characters on that hero's team are. Any other object is
			// judged by IsPathBlocker.
			int index = AppHelpers.GetSingleMapRelativeIndex(cell, mapArea);
            if (index < 0)
			    return true;
            if (index >= mapArea.Tiles.Length)
			    return true;
			List<MapObject> mapObjects = mapArea.Tiles[index];
			if (mapObjects == null)
				return true;
			if (mapObjects.Count == 0)
				return true;
			for (int i = 0; i < mapObjects.Count; i++)
			{
				if (ignoreDynamics && mapObjects[i].Type == MapObjectType.Character)
				{

				}
				else if (ignoreFriendlyUnits && friendlyHero != null && (mapObjects[i].Type == MapObjectType.Character && AreFriends(friendlyHero, mapObjects[i])))
				{
				}
				else if (IsPathBlocker(mapObjects[i]))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Every cell of unit's footprint placed at cell must hold objects and no blocker other
		/// than unit itself; indices are not range-checked, so the footprint must stay inside the
		/// area.
		/// </summary>
		public static bool IsTilePathBlockedForUnit(MapArea mapArea, GridCell cell, MapObject unit)
		{
			for (int i = 0; i < unit.Size.Y; i++)
			{
				for (int j = 0; j < unit.Size.X; j++)
				{

					int index = AppHelpers.GetSingleMapRelativeIndex(cell + new GridCell(j, i), mapArea);
					List<MapObject> mapObjects = mapArea.Tiles[index];
					if (mapObjects == null)
						return true;
					if (mapObjects.Count == 0)
						return true;
					for (int h = 0; h < mapObjects.Count; h++)
					{
						if (mapObjects[h] == unit)
						{

						}
						else if (IsPathBlocker(mapObjects[h]))
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// True when any object on the cell is a FallingFloor; the index is not range-checked.
		/// </summary>
		public static bool IsTileGap(MapArea map, GridCell cell)
		{
			int index = AppHelpers.GetSingleMapRelativeIndex(cell, map);

			List<MapObject> mapObjects = map.Tiles[index];
			for (int i = 0; i < mapObjects.Count; i++)
			{
				if (mapObjects[i].Type == MapObjectType.FallingFloor)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Walkable needs a floor or trap on the cell and no closed door or wall; a cell outside
		/// the area is not walkable.
		/// </summary>
		public static bool HasWalkableFloor(GridCell position, MapArea map)
		{
			bool walkable = false;
			bool floorBlocker = false;

			List<MapObject> mapObjects = TilesAt(position, map);

			if (mapObjects != null)
			{
				for (int i = 0; i < mapObjects.Count; i++)
				{
					MapObject mapObject = mapObjects[i];

					if (mapObject.Type == MapObjectType.Floor || mapObject.Type == MapObjectType.Trap)
					{
						walkable = true;
					}
					if (mapObject.Type == MapObjectType.Door && mapObject.IsOpen == false)
					{
						floorBlocker = true;
					}
					if (mapObject.Type == MapObjectType.Wall)
					{
						floorBlocker = true;
					}
				}
			}

			if (walkable && !floorBlocker)
				return true;
			return false;
		}

		/// <summary>
		/// Only closed doors and walls count, whatever else is on the cell.
		/// </summary>
		public static bool IsTileWallOrClosedDoorBlocker(GridCell position, MapArea map)
		{
			List<MapObject> mapObjects = TilesAt(position, map);

			if (mapObjects != null)
			{
				for (int i = 0; i < mapObjects.Count; i++)
				{
					MapObject mapObject = mapObjects[i];

					if (mapObject.Type == MapObjectType.Door && mapObject.IsOpen == false)
					{
						return true;
					}
					if (mapObject.Type == MapObjectType.Wall)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Hidden objects, open doors, broken treasure and dead characters never block; anything
		/// else blocks only if its IsPathBlocker flag is set.
		/// </summary>
		public static bool IsPathBlocker(MapObject mapObject)
		{
			if (mapObject.IsHidden)
				return false;
			if (mapObject.Type == MapObjectType.Door && mapObject.IsOpen)
				return false;
			if (mapObject.TrapType == TrapTypeId.FallingRocks && mapObject.IsHidden)
				return false;
			if (mapObject.Type == MapObjectType.BreakableTreasure && mapObject.IsBroken)
				return false;
			if (mapObject.Type == MapObjectType.Character && mapObject.IsDead)
				return false;
			if (mapObject.IsPathBlocker == false)
				return false;

			return true;
		}

		/// <summary>
		/// Returns the live object list of the cell, or null outside the area; callers that add to
		/// or remove from it change the grid itself.
		/// </summary>
		public static List<MapObject> TilesAt(GridCell position, MapArea map)
		{
			int index = AppHelpers.GetSingleMapRelativeIndex(position, map);
            if (index < 0)
                return null;
            if (index >= map.Tiles.Length)
                return null;
            return map.Tiles[index];
		}

		/// <summary>
		/// Hidden objects and open doors never block sight; anything else follows its
		/// IsSightBlocker flag.
		/// </summary>
		public static bool IsSightBlocker(MapObject mapObject)
		{
			if (mapObject.IsHidden)
				return false;
			if (mapObject.Type == MapObjectType.Door && mapObject.IsOpen)
				return false;
			if (mapObject.IsSightBlocker == false)
				return false;
			return true;
		}


		/// <summary>
		/// Resolves a skill target from the script parameters. LastAttacker and Self come straight
		/// from the parameters. Enemy and Friendly return the first matching character of the
		/// activator's area standing on PointofInterest0. Trap returns the first trap in the area
		/// that is not disarmed, wherever it is. Every other id, including MultipleNeighborEnemies,
		/// returns null.
		/// </summary>
		public static MapObject ResolveTargetFromSkill(TargetId id, AdvancedScriptParams targets, int targetGroup)
		{
			if (id == TargetId.LastAttacker)
			{
				return targets.LastAttacker;
			}
			else if (id == TargetId.Self)
			{
				return targets.Activator;
			}
			else if (id == TargetId.Enemy)
			{
				for (int i = 0; i < targets.MapArea.MapObjects.Count; i++)
				{
					MapObject mapObject = targets.MapArea.MapObjects[i];
					if (mapObject.Type != MapObjectType.Character)
						continue;
					if (!AreEnemies(mapObject, targets.Activator))
						continue;
					if (targets.PointofInterest0 == mapObject.Position)
					{
						return mapObject;
					}
				}
			}
			else if (id == TargetId.MultipleNeighborEnemies)
			{

			}
			else if (id == TargetId.Friendly)
			{
				for (int i = 0; i < targets.MapArea.MapObjects.Count; i++)
				{
					MapObject mapObject = targets.MapArea.MapObjects[i];
					if (mapObject.Type != MapObjectType.Character)
						continue;
					if (!AreFriends(mapObject, targets.Activator))
						continue;
					if (mapObject.Position != targets.PointofInterest0)
						continue;
					return mapObject;
				}
			}
			else if (id == TargetId.Trap)
			{
				for (int i = 0; i < targets.MapArea.MapObjects.Count; i++)
				{
					MapObject mapObject = targets.MapArea.MapObjects[i];
					if (mapObject.Type != MapObjectType.Trap)
						continue;
					if (mapObject.IsDisarmed)
						continue;
					return mapObject;
				}
			}
			return null;
		}

		/// <summary>
		/// Takes exactly one movement point per call.
		/// </summary>
		public static void ReduceMovementPoint(IMovesRemaining unit, MapObject mover)
		{
			unit.MovesRemainingProperty -= 1;
		}

		public static bool AlterPosition(MapObject unit, GridCell position)
		{
			return AlterPosition(unit, position, null);
		}

		/// <summary>
		/// returns false if can't trigger current priority event, true  if on successful. Not an exactly clear function, but it works.
		/// </summary>
		/// <param name="unit"></param>
		/// <param name="position"></param>
		/// <param name="newMap"></param>
		/// <returns></returns>
		public static bool AlterPosition(MapObject unit, GridCell position, MapArea newMap)
		{

			// Moves unit to position, optionally into newMap, updating every tile list of its old
			// and new footprint. Every scripted object on the new cells gets OnTileEnter, the unit
			// included. Traps of teams hostile to the unit are revealed and fired, which makes the
			// method return false. Subscribers then get OnMove, the blocking stance is dropped,
			// and trap detection runs for units that can detect traps.
			bool result = true;

			if (unit.MapAreaRef != null)
			{
				for (int i = 0; i < unit.Size.Y; i++)
				{
					for (int j = 0; j < unit.Size.X; j++)
					{
						List<MapObject> mapObjects = TilesAt(unit.Position + new GridCell(j, i), unit.MapAreaRef);
						// Tile lists are emptied with the old MapAreaRef, before the area may
						// change below.
						mapObjects.Remove(unit);
					}
				}
			}

			if (newMap != null)
			{
				if (unit.MapAreaRef != null)
					unit.MapAreaRef.MapObjects.Remove(unit);
				unit.MapAreaRef = newMap;
			}

			// Compares with the previous LastPosition, not the current Position: after moving A to
			// B, a move back to A does not set the flag.
			if (unit.LastPosition != position)
				unit.PostionChangedOnce = true;

			unit.LastPosition = unit.Position;
			unit.Position = position;

			if (newMap != null)
			{
				unit.MapAreaRef.MapObjects.Add(unit);
			}

			for (int i = 0; i < unit.Size.Y; i++)
			{
				for (int j = 0; j < unit.Size.X; j++)
				{
					var standingObjects = TilesAt(unit.Position + new GridCell(j, i), unit.MapAreaRef);
					// The unit joins the tile list before any script runs, so handlers see it
					// standing there.
					standingObjects.Add(unit);


					for (int h = 0; h < standingObjects.Count; h++)
					{
						var standingScript = standingObjects[h].GetComponent<ScriptComponent>();
						if (standingScript != null)
						{
							standingScript.ClearValues(unit, unit.MapAreaRef);
							standingScript.TargetLocations.Add(unit.Position);
							standingScript.RaiseEvent(AdvancedScriptEventId.OnTileEnter);
						}
					}

					for (int h = 0; h < standingObjects.Count; h++)
					{
						if (standingObjects[h].IsTrigger)
							continue;
						// Triggers are skipped, and only undisarmed traps whose team AreEnemies
						// marks as hostile to the unit fire.
						if (standingObjects[h].Type == MapObjectType.Trap && !standingObjects[h].IsDisarmed && AreEnemies(standingObjects[h], unit))
						{
							standingObjects[h].IsHidden = false;
							result = false;
							var standingScript = standingObjects[h].GetComponent<ScriptComponent>();
							if (standingScript != null)
							{
								standingScript.ClearValues(unit, standingObjects[h].MapAreaRef);
								standingScript.TargetLocations.Add(standingObjects[h].Position);
								standingScript.RaiseEvent(AdvancedScriptEventId.OnTrigger);
							}
						}
					}
				}
			}


			for (int j = 0; j < unit.Subscribers.Count; j++)
			{
				var script = unit.Subscribers[j];
				if (script != null)
				{
					script.ClearValues(unit, unit.MapAreaRef);
					script.TargetLocations.Add(unit.Position);

					script.RaiseEvent(AdvancedScriptEventId.OnMove);
				}
			}

			unit.IsBlockingAttacksThisTurn = false;
			if (unit.PrimaryShieldPresentator != null)
				unit.PrimaryShieldPresentator.Visible = false;

			if (unit.CanDetectTraps)
			{
				traverseFindCounter = 0;

				ScriptComponent.DetectTraps(unit);
			}

			return result;
		}

		/// <summary>
		/// Fires hostile traps under an object without moving it; unlike AlterPosition it returns
		/// true when at least one trap fired.
		/// </summary>
		public static bool TriggerTrapsOnMapObjectPosition(MapObject mapObject)
		{
			bool result = false;

			for (int i = 0; i < mapObject.Size.Y; i++)
			{
				for (int j = 0; j < mapObject.Size.X; j++)
				{
					var standingObjects = TilesAt(mapObject.Position + new GridCell(j, i), mapObject.MapAreaRef);
				
					for (int h = 0; h < standingObjects.Count; h++)
					{
						if (standingObjects[h].IsTrigger)
							continue;
						if (standingObjects[h].Type == MapObjectType.Trap && !standingObjects[h].IsDisarmed && AreEnemies(standingObjects[h], mapObject))
						{
							standingObjects[h].IsHidden = false;
							result = true;
							var standingScript = standingObjects[h].GetComponent<ScriptComponent>();
							if (standingScript != null)
							{
								standingScript.ClearValues(mapObject, standingObjects[h].MapAreaRef);
								standingScript.TargetLocations.Add(standingObjects[h].Position);
								standingScript.RaiseEvent(AdvancedScriptEventId.OnTrigger);
							}
						}
					}
				}
			}


			return result;
		}

		/// <summary>
		/// Passes ignoreFriendlyUnits as true, so a unit's own team never blocks paths found
		/// through this overload.
		/// </summary>
		public static FunctionResultId FindAStarPathBetweenTiles(MapArea mapArea, MapObject travellingUnit, GridCell start, GridCell end, bool allowDiagonals, int maxMovements, bool ignoreDynamicObjects, out List<PathFinderNode> finalPath, bool capToTravelUnitMoves = false)
		{
			return FindAStarPathBetweenTiles(mapArea, travellingUnit, start, end, allowDiagonals, maxMovements, ignoreDynamicObjects, true, out finalPath, capToTravelUnitMoves, false);
		}

		public static FunctionResultId FindAStarPathBetweenTiles(MapArea mapArea, MapObject travellingUnit, GridCell start, GridCell end, bool allowDiagonals, int maxMovements, bool ignoreDynamicObjects, bool ignoreFriendlyUnits, out List<PathFinderNode> finalPath, bool capToTravelUnitMoves = false)
		{
			return FindAStarPathBetweenTiles(mapArea, travellingUnit, start, end, allowDiagonals, maxMovements, ignoreDynamicObjects, ignoreFriendlyUnits, out finalPath, capToTravelUnitMoves, false);
		}

		public static FunctionResultId FindAStarPathBetweenTiles(MapArea mapArea, MapObject travellingUnit, GridCell start, GridCell end, bool allowDiagonals, int maxMovements, bool ignoreDynamicObjects, bool ignoreFriendlyUnits, out List<PathFinderNode> finalPath, bool capToTravelUnitMoves, bool ignoreAllCollisionsExceptWalls)
		{
			// A* over the area grid. Only start is clamped into the area; end must already lie
			// inside. The blocking and trap arrays, the open queue, the grid and the result list
			// are per-area buffers reused by every call, so finalPath is overwritten by the next
			// search on the same area and must be copied before searching again.
			finalPath = null;

			if (start.X < mapArea.X)
				start.X = mapArea.X;
			if (start.Y < mapArea.Y)
				start.Y = mapArea.Y;

			if (!(start.X < mapArea.X + mapArea.Width))
				start.X = mapArea.X + mapArea.Width - 1;
			if (!(start.Y < mapArea.Y + mapArea.Height))
				start.Y = mapArea.Y + mapArea.Height - 1;

            start = AppHelpers.GetRelativePosition(start, mapArea);
            end = AppHelpers.GetRelativePosition(end, mapArea);

			int startInt = start.Y * mapArea.Width + start.X;
			int targetInt = end.Y * mapArea.Width + end.X;

			bool[] posStructures = mapArea.tilePathIsBlocked;
			bool[] posTraps = mapArea.tilePathIsTraped;

            // Reused buffers are cleared so flags from the previous search cannot leak into this
            // one.
            Array.Clear(posStructures, 0, posStructures.Length);
            Array.Clear(posTraps, 0, posTraps.Length);

			for (int i = 0; i < mapArea.Tiles.Length; i++)
			{
				// Cells with no objects are outside the dungeon and always blocked.
				if (mapArea.Tiles[i].Count == 0)
				{
					posStructures[i] = true;
				}
			}

			for (int i = 0; i < mapArea.MapObjects.Count; i++)
			{
				var mapObject = mapArea.MapObjects[i];
				if (mapObject == travellingUnit)
					continue;
				for (int j = 0; j < mapObject.Size.Y; j++)
				{
					for (int h = 0; h < mapObject.Size.X; h++)
					{
						// With ignoreAllCollisionsExceptWalls only walls go on to the checks
						// below, where they count like any other blocker.
						if (ignoreAllCollisionsExceptWalls && mapObject.Type != MapObjectType.Wall)
							continue;

						if (ignoreDynamicObjects && (mapObject.Type == MapObjectType.Character || mapObject.Type == MapObjectType.BreakableTreasure))
						{

						}
						else if (ignoreFriendlyUnits && mapObject.Type == MapObjectType.Character && AreFriends(travellingUnit, mapObject))
						{

						}
						else if (IsPathBlocker(mapObject))
						{
							// Every cell of a blocking object's footprint is marked.
							posStructures[AppHelpers.GetSingleMapRelativeIndex(mapObject.Position + new GridCell(h, j), mapArea)] = true;
						}
						else if (mapObject.Type == MapObjectType.Wall)
						{
						}
						else if (mapObject.Type == MapObjectType.Trap && mapObject.IsDisarmed == false && mapObject.IsHidden == false)
						{
							// Visible, undisarmed traps are recorded separately, because they stop
							// heroes but not monsters.
							posTraps[AppHelpers.GetSingleMapRelativeIndex(mapObject.Position + new GridCell(h, j), mapArea)] = true;
						}
					}
				}
			}

			PriorityQueueB<int> priorTiles = mapArea.staticPathPriorityQue;
			List<PathFinderNode> pathNodes = mapArea.staticPathClosedList;
			priorTiles.Clear();
			pathNodes.Clear();

			bool found = false;
			int limitSearch = 0;
			int horizontal = 0;

			// reduceGridSize is 0, so every heuristic below gives h1 = 0 and the search ranks
			// nodes by path cost G alone, like Dijkstra's algorithm.
			HeuristicFormula f = HeuristicFormula.Manhattan;

			bool allowDiag = allowDiagonals;
			int reduceGridSize = 0;
			bool punishChangeDirection = false;
			bool reopenClosedNodes = true;
			bool tieBreaker = false;
			bool heavyDiagonals = true;

			// Checked before each expansion: when 251 nodes have been expanded without reaching
			// the target, the search returns PathfinderSearchLimitReached.
			int searchLimit = 250;

			PathFinderNodeFast[] calcGrid = mapArea.CalcGrid;
			Array.Clear(mapArea.CalcGrid, 0, mapArea.CalcGrid.Length);

			// Open is 3 and closed is 4; a grid cleared with Array.Clear has status 0, which marks
			// an untouched node.
			byte pathStatusOpen = 1;
			byte pathStatusClosed = 2;
			pathStatusOpen += 2;
			pathStatusClosed += 2;

			int h1 = 0;
			int tempg = 0;
			int location = 0;
			int nCount = 0;
			ushort calcX = 0;
			ushort calcY = 0;
			ushort calcX2 = 0;
			ushort calcY2 = 0;
			ushort newX = 0;
			ushort newY = 0;
			ushort gridX = (ushort)mapArea.Width;
			ushort gridY = (ushort)mapArea.Height;

			// Columns are dx, dy; only the first four (orthogonal) rows are used when diagonals
			// are off.
			sbyte[,] direct =
			{
				//top, left, bottom, right, topright, boottomright, bottomleft, topleft
				{ 0, -1 }, { +1, 0 }, { 0, +1 }, { -1, 0 }, { +1, -1 }, { +1, +1 }, { -1, +1 }, { -1, -1 }
			};

			// The start node is its own parent, which is how the path rebuild below knows where to
			// stop.
			calcGrid[startInt].G = 0;
			calcGrid[startInt].F = reduceGridSize;
			calcGrid[startInt].PX = (ushort)start.X;
			calcGrid[startInt].PY = (ushort)start.Y;
			calcGrid[startInt].Status = pathStatusOpen;

			List<PathFinderNode> backTrackBuffer = mapArea.TempList;
			backTrackBuffer.Clear();
			priorTiles.Push(startInt);

			while (priorTiles.Count > 0 && found == false)
			{
				nCount = priorTiles.Pop();

				// A cell can be pushed more than once; entries popped after it was closed are
				// skipped.
				if (calcGrid[nCount].Status == pathStatusClosed)
					continue;

				// Decodes the flat index: with Width 10, index 23 is x 3, y 2.
				calcX = (ushort)(nCount % gridX);
				calcY = (ushort)(nCount / gridX);

				// When capping is on, each pop rebuilds the chain of parents from end and fails
				// once it holds more than maxMovements + 1 nodes, the extra node being the start;
				// maxMovements 3 allows at most 4 nodes.
				if (capToTravelUnitMoves)
				{
					backTrackBuffer.Clear();
					calcX2 = (ushort)end.X;
					calcY2 = (ushort)end.Y;

					var t = calcGrid[end.Y * gridX + end.X];

					PathFinderNode pathNode = new PathFinderNode();
					pathNode.F = t.F;
					pathNode.G = t.G;
					pathNode.H = 0;
					pathNode.PX = t.PX;
					pathNode.PY = t.PY;
					pathNode.X = end.X;
					pathNode.Y = end.Y;

					while (pathNode.X != pathNode.PX || pathNode.Y != pathNode.PY)
					{
						backTrackBuffer.Add(pathNode);
						calcX2 = (ushort)pathNode.PX;
						calcY2 = (ushort)pathNode.PY;

						t = calcGrid[calcY2 * gridX + calcX2];

						pathNode = new PathFinderNode();
						pathNode.F = t.F;
						pathNode.G = t.G;
						pathNode.H = 0;
						pathNode.PX = t.PX;
						pathNode.PY = t.PY;
						pathNode.X = calcX2;
						pathNode.Y = calcY2;
					}

					// add start node
					backTrackBuffer.Add(pathNode);

					if (backTrackBuffer.Count > (maxMovements + 1))
					{
						finalPath = null;
						return FunctionResultId.PathBetweenPointsIsNotWalkable;
					}
				}

				// The target counts as reached when it is popped, not when it is first pushed.
				if (nCount == targetInt)
				{
					calcGrid[nCount].Status = pathStatusClosed;
					found = true;
					break;
				}

				if (limitSearch > searchLimit)
				{
					finalPath = null;
					return FunctionResultId.PathfinderSearchLimitReached;
				}

				if (punishChangeDirection)
					horizontal = calcX - calcGrid[nCount].PX;
				for (int i = 0; i < (allowDiag ? 8 : 4); i++)
				{
					// Coordinates are ushort, so stepping left from x 0 wraps to 65535 and the >=
					// gridX test below rejects it.
					newX = (ushort)(calcX + direct[i, 0]);
					newY = (ushort)(calcY + direct[i, 1]);
					location = (newY * gridX) + newX;

					if (newX >= gridX)
						continue;
					if (newY >= gridY)
						continue;

					if (calcGrid[location].Status == pathStatusClosed && !reopenClosedNodes)
						continue;
					// The start and target cells skip the blocking test, so a search may end on an
					// occupied cell such as an enemy's.
					if (startInt == location || targetInt == location)
					{

					}
					else
					{
						bool isBlocked = false;
						// The traveller's whole footprint placed at the new cell must be clear;
						// cells past the end of the array are ignored.
						for (int j = 0; j < travellingUnit.Size.Y; j++)
						{
							for (int h = 0; h < travellingUnit.Size.X; h++)
							{
								int x = newX + h;
								int y = newY + j;

								int pos = y * gridX + x;

								if (pos < 0 || pos >= posStructures.Length)
									continue;
								if (posStructures[pos])
								{
									isBlocked = true;
									break;
								}
								else if (travellingUnit.CharacterType != CharacterTypeId.Monster && posTraps[pos])
								{
									isBlocked = true;
									break;
								}

							}
						}
						if (isBlocked)
							continue;
					}
					// Diagonal steps cost 2 and orthogonal steps 1.
					if (heavyDiagonals && i > 3)
						tempg = calcGrid[nCount].G + 2;
					else
						tempg = calcGrid[nCount].G + 1;

					if (punishChangeDirection)
					{
						if (newX - calcX != 0)
						{
							if (horizontal == 0)
								tempg += Math.Abs(newX - end.X) + Math.Abs(newY - end.Y);
						}
						if (newY - calcY != 0)
						{
							if (horizontal != 0)
								tempg += Math.Abs(newX - end.X) + Math.Abs(newY - end.Y);
						}
					}


					// Continue unless the cell is untouched or the new cost is lower; since
					// reopenClosedNodes is true, closed cells are reopened when a cheaper route
					// appears.
					if (!(calcGrid[location].Status != pathStatusOpen && calcGrid[location].Status != pathStatusClosed || calcGrid[location].G > tempg))
						continue;

					calcGrid[location].PX = calcX;
					calcGrid[location].PY = calcY;
					calcGrid[location].G = tempg;

					switch (f)
					{
						case HeuristicFormula.Manhattan:
							{
								h1 = reduceGridSize * (Math.Abs(newX - end.X) + Math.Abs(newY - end.Y));
								break;
							}


						case HeuristicFormula.MaxDXDY:
							{
								h1 = reduceGridSize * (Math.Max(Math.Abs(newX - end.X), Math.Abs(newY - end.Y)));
								break;
							}


						case HeuristicFormula.DiagonalShortCut:
							{
								int h_diagonal = Math.Min(Math.Abs(newX - end.X), Math.Abs(newY - end.Y));
								int h_straight = (Math.Abs(newX - end.X) + Math.Abs(newY - end.Y));
								h1 = reduceGridSize * 2 * h_diagonal + reduceGridSize * (h_straight - 2 * h_diagonal);
								break;
							}

						case HeuristicFormula.Euclidean:
							{
								h1 = (int)(reduceGridSize * Math.Sqrt(Math.Pow((newX - end.X), 2) + Math.Pow((newY - end.Y), 2)));
								break;
							}


						case HeuristicFormula.EuclideanNoSQR:
							{
								h1 = (int)(reduceGridSize * (Math.Pow((newX - end.X), 2) + Math.Pow((newY - end.Y), 2)));
								break;
							}


						case HeuristicFormula.Custom1:
							{
								GridCell dxy = new GridCell(Math.Abs(end.X - newX), Math.Abs(end.Y - newY));
								int Orthogonal = Math.Abs(dxy.X - dxy.Y);
								int Diagonal = Math.Abs((dxy.X + dxy.Y - Orthogonal) / 2);
								h1 = reduceGridSize * (Diagonal + Orthogonal + dxy.X + dxy.Y);
								break;
							}
					}

					if (tieBreaker)
					{
						int dx1 = calcX - end.X;
						int dy1 = calcY - end.Y;
						int dx2 = start.X - end.X;
						int dy2 = start.Y - end.Y;
						int cross = Math.Abs(dx1 * dy2 - dx2 * dy1);
						h1 = (int)(h1 + cross * 0.001);
					}

					calcGrid[location].F = tempg + h1;
					// The older queue entry for a reopened cell stays in the queue and is skipped
					// when popped.
					priorTiles.Push(location);
					calcGrid[location].Status = pathStatusOpen;
				}

				limitSearch++;

				calcGrid[nCount].Status = pathStatusClosed;
			}

			// Rebuilds the path through parent links from end back to start: finalPath[0] is end
			// and the last node is start, in area-relative coordinates that callers offset by the
			// area's X and Y. CastSpell passes the target as start and the caster as end, so
			// path[0] is the caster and path[1] is the first step.
			if (found)
			{
				pathNodes.Clear();
				calcX2 = (ushort)end.X;
				calcY2 = (ushort)end.Y;

				var t = calcGrid[end.Y * gridX + end.X];

				PathFinderNode pathNode = new PathFinderNode();
				pathNode.F = t.F;
				pathNode.G = t.G;
				pathNode.H = 0;
				pathNode.PX = t.PX;
				pathNode.PY = t.PY;
				pathNode.X = end.X;
				pathNode.Y = end.Y;

				while (pathNode.X != pathNode.PX || pathNode.Y != pathNode.PY)
				{
					pathNodes.Add(pathNode);
					calcX2 = (ushort)pathNode.PX;
					calcY2 = (ushort)pathNode.PY;

					t = calcGrid[calcY2 * gridX + calcX2];

					pathNode = new PathFinderNode();
					pathNode.F = t.F;
					pathNode.G = t.G;
					pathNode.H = 0;
					pathNode.PX = t.PX;
					pathNode.PY = t.PY;
					pathNode.X = calcX2;
					pathNode.Y = calcY2;
				}

				// add start node
				pathNodes.Add(pathNode);

				finalPath = pathNodes;
				return FunctionResultId.Succesfull;
			}
			else
				return FunctionResultId.PathBetweenPointsIsNotWalkable;
		}

		/// <summary>
		/// Action type = PickUp, attack, doors
		/// </summary>
		/// <param name="unit"></param>
		public static void ReduceActionPoint(MapObject unit)
		{
			// Takes one action; at 0 or below, moves are zeroed so the unit cannot keep walking,
			// otherwise moves are refilled to the full Movement attribute.
			unit.ActionsRemaining--;

			if (unit.ActionsRemaining <= 0)
			{
				unit.MovesRemaining = 0; // prevents the unit from going further away with no action point left
			}
			else
			{
				unit.MovesRemaining = GetAttributeValueFromMapObject(AttributeId.Movement, unit);
			}
		}

		/// <summary>
		/// Casts a skill from holder at positions, or with null positions casts without any checks.
		/// When range or sight fails, the spell is refused unless moving is allowed. With several
		/// positions, nothing happens. With one position and moving allowed, the caster is sent
		/// along a path toward it and the spell is stored as pending. Only an actual cast returns
		/// true.
		/// </summary>
		public static bool CastSpell(MapObject character, GridCell[] positions, SpecialPowerComponent skill, ItemHolder holder, bool allowMoveToSpellTarget)
		{
			bool inSight = true;
			bool inRange = true;
			if (positions != null && CanSpellBeCasted(positions, character, skill, ref inRange, ref inSight) == false)
			{
				if (allowMoveToSpellTarget == false && !inRange)
				{
					ScriptComponent.CharacterTalk(character, "The target is out of range!");
					return false;
				}
				else if (allowMoveToSpellTarget == false && !inSight)
				{
					ScriptComponent.CharacterTalk(character, "I need to be able to see the target, before i can use that!");
					return false;
				}
				else if (positions.Length > 1)
				{

				}
				else if (positions[0] != character.Position && allowMoveToSpellTarget)
				{
					List<PathFinderNode> path;
					// The first search respects characters and breakable treasure; if it fails, a
					// second one ignores them.
					var result = FindAStarPathBetweenTiles(character.MapAreaRef, character, positions[0], character.Position, false, character.MovesRemaining, false, out path, false);
					GridCell lookTowards = new GridCell(0, 0);


					if (result != FunctionResultId.Succesfull)
					{
						result = FindAStarPathBetweenTiles(character.MapAreaRef, character, positions[0], character.Position, false, character.MovesRemaining, true, out path, false);
					}

					if (result == FunctionResultId.Succesfull)
					{
						lookTowards = new GridCell(character.MapAreaRef.X + path[1].X, character.MapAreaRef.Y + path[1].Y);

						// Waypoints run from the first step up to the target cell, converted back
						// to map coordinates.
						List<GridCell> movementPath = new List<GridCell>(path.Count);
						for (int i = 1; i < path.Count; i++)
						{
							movementPath.Add(new GridCell(path[i].X + character.MapAreaRef.X, path[i].Y + character.MapAreaRef.Y));
						}
						// LastPathHeroMoved starts with the caster's cell followed by the
						// waypoints, the layout CharacterHasMadeHisMove reads when looking for a
						// backtrack.
						AppData.Session.Data.LastPathHeroMoved.Clear();
						AppData.Session.Data.LastPathHeroMoved.Add(new GridCell(character.MapAreaRef.X + path[0].X, character.MapAreaRef.Y + path[0].Y));
						AppData.Session.Data.LastPathHeroMoved.AddRange(movementPath);

						if (character.CharacterType == CharacterTypeId.Hero)
							AppData.Session.State = InGameStateId.MoveHero;
						else
							AppData.Session.State = InGameStateId.MoveMonster;

						AppData.Session.Data.ActiveMapObjectMovementPath = movementPath;
						AppData.Session.Data.MovementWaypointIndex = 0;
						AppData.Session.Data.SpellHolderToCast = holder;
						AppData.Session.Data.SpellToCast = skill;
						AppData.Session.Data.SpellTargets = positions;
					}
				}
				return false;

			}
			else
			{
				ScriptComponent.CharacterTalk(character, skill.Owner.DisplayName + "!");
				AppData.Session.Data.SpellToCast = null;
				AppData.Session.Data.SpellHolderToCast = null;
				AppData.Session.Data.SpellTargets = null;

				// The holder's script receives every target cell before Casted is raised.
				var script = holder.Object.GetComponent<ScriptComponent>();
				if (script != null)
				{
					script.ClearValues(character, character.MapAreaRef);
					if (positions != null)
						script.TargetLocations.AddRange(positions);
					script.RaiseEvent(AdvancedScriptEventId.Casted);
				}
				if (holder != null)
				{
					// Each cast uses one charge from the stack and removes the holder when none
					// remain.
					holder.Stack--;
					if (holder.Stack <= 0)
					{
						character.Items.Remove(holder);
					}
				}

				AppData.Session.Score += 100;
				character.UseTemporaryAttribute(AttributeId.Mind, TemporaryStatEffectUsageId.OnSpellCast);

				AppData.Session.Data.SpellHolderToCast = holder;

				if (holder.Object.Id == "spellElixirLife")
					if (AppData.Checkpoint != null)
						AppData.Checkpoint.TutorialHasUsedElixir = true;
				if (holder.Object.Id == "spellDisarmTrap")
					if (AppData.Checkpoint != null)
						AppData.Checkpoint.TutorialHasDisarmedTrap = true;
				if (holder.Object.Id == "spellDetectTraps")
					if (AppData.Checkpoint != null)
						AppData.Checkpoint.TutorialHasDetectedTraps = true;
				if (holder.Object.Id == "spellFirebolt")
					if (AppData.Checkpoint != null)
						AppData.Checkpoint.TutorialHasCastedFirebolt = true;
				return true;
			}
		}

		/// <summary>
		/// A block charge resists without rolling; otherwise a magical defence roll decides. Either
		/// way, a resist resets MagicResistCheatTimer and shows Resist!.
		/// </summary>
		public static bool AttemptResistMagicSpell(MapObject character)
		{
			bool hasResisted = false;

			if (character.BlockMagicCharges > 0)
			{
				character.BlockMagicCharges--;
				hasResisted = true;
			}
			else if (RollDefenceShields(character, DamageType.Magical) > 0)
			{
				hasResisted = true;
			}

			if (hasResisted)
			{
				character.MagicResistCheatTimer = 0.0f;
				App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(String.Format("Resist!"), character.Position);
			}

			return hasResisted;
		}

		/// <summary>
		/// Every position must be within the skill's min and max range, and within sight when the
		/// skill requires it; the flags report any failure, and null positions always pass.
		/// </summary>
		public static bool CanSpellBeCasted(GridCell[] positions, MapObject hero, SpecialPowerComponent skill, ref bool isInRange, ref bool hasLineofSight)
		{
			hasLineofSight = true;
			isInRange = true;
			if (positions != null)
			{
				for (int i = 0; i < positions.Length; i++)
				{
					if (skill.LineofSight)
					{
						if (!HasLineofSight(hero.Position, positions[i], hero.MapAreaRef))
						{
							hasLineofSight = false;
						}
					}

					if (!AreCellsinRange(positions[i], hero.Position, skill.MinRange, skill.MaxRange, skill.CanTargetDiagonally))
					{
						isInRange = false;
					}
				}
			}

			if (hasLineofSight && isInRange)
				return true;

			return false;
		}

		public static TileInteractionId DetermineInteractionTypeWithTile(MapObject hero, GridCell location, ref MapObject tile)
		{
			bool inSight = false;
			bool inRange = false;

			return DetermineInteractionTypeWithTile(hero, location, ref tile, ref inSight, ref inRange);
		}

		/// <summary>
		/// Chooses what acting on location means for hero. A pending spell of the active hero
		/// overrides everything and is judged on the stored SpellTargets. Otherwise the first match
		/// wins in this order: change character, attack, pickup, activate pickup, search, door,
		/// chest, teleporter, treasure, trigger, item trigger, stairs, village stairs, positional
		/// interact, falling floor. a means within one cell orthogonally and b within one cell
		/// including diagonals: a door at (3,3) opens from a hero at (2,2), but a searchable object
		/// there cannot be searched.
		/// </summary>
		public static TileInteractionId DetermineInteractionTypeWithTile(MapObject hero, GridCell location, ref MapObject tile, ref bool inSight, ref bool inRange)
		{
			List<MapObject> mapObjects = AppHelpers.FindMapbojectsOnTile(hero.MapAreaRef, location.X, location.Y);

			if (AppData.Session.Data.ActiveMapObject == hero && AppData.Session.Data.SpellToCast != null)
			{
				if (CanSpellBeCasted(AppData.Session.Data.SpellTargets, hero, AppData.Session.Data.SpellToCast, ref inRange, ref inSight))
				{
					return TileInteractionId.CastSpell;
				}
				else
				{
					return TileInteractionId.None;
				}
			}
			else
			{

				bool a, b;
				if (AppData.Session.SessionModeId != GameSessionModeId.Multiplayer)
				{
					for (int i = 0; i < mapObjects.Count; i++)
					{
						a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);
						b = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, true);
						if (mapObjects[i].Type == MapObjectType.Character)
						{
							if (AppData.Session.Ruleset.AutoselectNextCharacter == false)
							{
								// Switching needs manual selection (AutoselectNextCharacter off)
								// and another living, present hero of the same team belonging to
								// this player; distance does not matter.
								if (hero != mapObjects[i] && AreFriends(mapObjects[i], hero) && AppData.Session.IsMyHero(mapObjects[i]) && !mapObjects[i].IsDead && !mapObjects[i].IsExitedDungeon)
								{
									tile = mapObjects[i];
									return TileInteractionId.ChangeCharacter;
								}
							}
						}
					}
				}
				for (int i = 0; i < mapObjects.Count; i++)
				{
					if (mapObjects[i].IsDead || mapObjects[i].IsHidden)
						continue;

					a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);
					b = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, true);
					if (mapObjects[i].Type == MapObjectType.Character)
					{
						if (AreEnemies(hero, mapObjects[i]))
						{
							// CanAttack fills inSight and inRange, which reach the caller through
							// the ref parameters.
							if (CanAttack(hero, mapObjects[i], ref inSight, ref inRange))
							{
								tile = mapObjects[i];
								return TileInteractionId.Attack;
							}
						}
					}
				}

				for (int i = 0; i < mapObjects.Count; i++)
				{
					a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);
					b = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, true);
					if (mapObjects[i].Type == MapObjectType.Pickup && !mapObjects[i].IsHidden && b)
					{
						tile = mapObjects[i];
						return TileInteractionId.Pickup;
					}
				}

				for (int i = 0; i < mapObjects.Count; i++)
				{
					a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);
					b = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, true);
					if (mapObjects[i].Type == MapObjectType.ActivatePickup && !mapObjects[i].IsHidden && b)
					{
						tile = mapObjects[i];
						return TileInteractionId.ActivatePickup;
					}
				}

				for (int i = 0; i < mapObjects.Count; i++)
				{
					a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);
					b = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, true);
					if (mapObjects[i].Type == MapObjectType.Searchable && !mapObjects[i].HasSearched && a == true && !mapObjects[i].IsHidden)
					{
						tile = mapObjects[i];
						return TileInteractionId.Search;
					}
				}

				for (int i = 0; i < mapObjects.Count; i++)
				{
					a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);
					b = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, true);
					if (mapObjects[i].Type == MapObjectType.Door && !mapObjects[i].IsOpen && b)
					{
						tile = mapObjects[i];
						return TileInteractionId.OpenDoor;
					}
				}

				for (int i = 0; i < mapObjects.Count; i++)
				{
					a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);
					b = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, true);
					if (mapObjects[i].Type == MapObjectType.Chest && b)
					{
						tile = mapObjects[i];
						return TileInteractionId.OpenChest;
					}
				}

				for (int i = 0; i < mapObjects.Count; i++)
				{
					a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);
					b = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, true);
					if ((mapObjects[i].Type == MapObjectType.Teleporter && !mapObjects[i].IsHidden && b) || (mapObjects[i].Type == MapObjectType.ChangeArea && !mapObjects[i].IsHidden && b))
					{
						tile = mapObjects[i];
						return TileInteractionId.ActivateTeleporter;
					}
				}

				for (int i = 0; i < mapObjects.Count; i++)
				{
					a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);
					b = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, true);
					if (mapObjects[i].Type == MapObjectType.BreakableTreasure && !mapObjects[i].IsBroken && b)
					{
						tile = mapObjects[i];
						return TileInteractionId.BreakTreasure;
					}
				}

				for (int i = 0; i < mapObjects.Count; i++)
				{
					a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);
					b = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, true);
					if (b && mapObjects[i].Type == MapObjectType.Trigger && mapObjects[i].HasTriggered == false)
					{
						tile = mapObjects[i];
						return TileInteractionId.Interact;
					}
				}

				for (int i = 0; i < mapObjects.Count; i++)
				{
					a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);
					b = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, true);
					if (b && mapObjects[i].Type == MapObjectType.ItemTrigger && mapObjects[i].HasTriggered == false)
					{
						tile = mapObjects[i];
						return TileInteractionId.InteractWithInventory;
					}
				}

				for (int i = 0; i < mapObjects.Count; i++)
				{
					a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);

					if (a == false)
						continue;

					if (mapObjects[i].Type == MapObjectType.Stairs)
					{
						tile = mapObjects[i];
						return TileInteractionId.EnterStairs;
					}
				}

				for (int i = 0; i < mapObjects.Count; i++)
				{
					a = AppSupportFunctions.AreMapObjectsWithinDistance(mapObjects[i], hero, 1, false);

					if (a == false)
						continue;

					if (mapObjects[i].Type == MapObjectType.StairsVillage)
					{
						tile = mapObjects[i];
						return TileInteractionId.ReturnVillage;
					}
				}

				for (int i = 0; i < mapObjects.Count; i++)
				{
					// Uses the turn hero's position, not hero's, so HeroTurnRef must be non-null
					// when this loop is reached.
					if (mapObjects[i].IsInteract == true && mapObjects[i].InteractFrom == AppData.Session.HeroTurnRef.Position)
					{
						tile = mapObjects[i];
						return TileInteractionId.Interact;
					}
				}

				// Falling floors are offered at any distance.
				for (int i = 0; i < mapObjects.Count; i++)
				{
					if (mapObjects[i].Type == MapObjectType.FallingFloor)
					{
						tile = mapObjects[i];
						return TileInteractionId.Jumb;
					}
				}

				return TileInteractionId.None;
			}
		}


		/// <summary>
		/// Rolls with the Attack attribute, AttackPower and 5, then adds MinimumAttack, which has
		/// no base stat and comes only from temporary effects and items. Temporary attack effects
		/// used per attribute use are then consumed.
		/// </summary>
		public static int RollAttackDice(MapObject attacker)
		{
			GameSession session = attacker.MapAreaRef.MapRef.GameRef;
			int atk = GetAttributeValueFromMapObject(AttributeId.Attack, attacker);

			int result = session.RollDice(atk, attacker.AttackPower, 5);
			result += GetAttributeValueFromMapObject(AttributeId.MinimumAttack, attacker);

			attacker.UseTemporaryAttribute(AttributeId.Attack, TemporaryStatEffectUsageId.OnAttributeUsage);
			return result;
		}

		/// <summary>
		/// Physical defence rolls with the Defense attribute and DefensePower plus MinimumDefense.
		/// Magical defence is a yes/no roll on Mind that yields 1 or 0. Any other damage type gives
		/// 0. The matching temporary effects are consumed either way.
		/// </summary>
		public static int RollDefenceShields(MapObject defender, DamageType damageType)
		{
			GameSession session = defender.MapAreaRef.MapRef.GameRef;
			int defence = 0;
			switch (damageType)
			{
				case DamageType.Physical:
					defence = defender.MapAreaRef.MapRef.GameRef.RollDice(GetAttributeValueFromMapObject(AttributeId.Defense, defender), defender.DefensePower, 5);
					defence += GetAttributeValueFromMapObject(AttributeId.MinimumDefense, defender);
					defender.UseTemporaryAttribute(AttributeId.Defense, TemporaryStatEffectUsageId.OnAttributeUsage);
					break;
				case DamageType.Magical:
					if (session.RollBooleanDice(GetAttributeValueFromMapObject(AttributeId.Mind, defender), 10))
						defence = 1;
					defender.UseTemporaryAttribute(AttributeId.Mind, TemporaryStatEffectUsageId.OnAttributeUsage);
					break;
			}

			return defence;


		}

		/// <summary>
		/// Applies skulls minus shields that were already rolled, with no further defence roll.
		/// </summary>
		public static void ProccessAttackResults(MapObject attacker, MapObject defender, int attackerSkulls, int defenderShields)
		{
			GameSession session = attacker.MapAreaRef.MapRef.GameRef;

			ReceiveDamage(attacker, defender, attackerSkulls - defenderShields, attacker.DamageTypeFinal, false);
			if (defender.DeathCheatTimer > 0)
				App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(String.Format("{0}!", (attackerSkulls - defenderShields)), defender.Position);
		}

		/// <summary>
		/// Rolls attack dice, multiplies them by attackMultiplier and lets ReceiveDamage roll
		/// defence; the number is shown only when damage got through.
		/// </summary>
		public static void AttackCharacter(MapObject attacker, MapObject defender, int attackMultiplier, int defenseMultiplier)
		{
			GameSession session = attacker.MapAreaRef.MapRef.GameRef;

			int attackSkulls = RollAttackDice(attacker);

			attackSkulls *= attackMultiplier;

			int damageTaken = ReceiveDamage(attacker, defender, attackSkulls, attacker.DamageTypeFinal, true);
			if (damageTaken > 0)
				App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(String.Format("{0}!", (damageTaken)), defender.Position);
		}

		/// <summary>
		/// Moves activator to the teleporter named by LinkToObject, which is searched for across
		/// the whole map; nothing happens if it is not found. It also resets the intervention
		/// timer, recomputes hero visibility and centres the camera on the activator, in
		/// multiplayer only for the local player's own hero.
		/// </summary>
		public static void ActivateTeleporter(MapObject activator, MapObject teleporter)
		{
			MapObject otherTeleporter = AppHelpers.FindGlobalMapObjectWithName(teleporter.MapAreaRef.MapRef, teleporter.LinkToObject);

			if (otherTeleporter != null)
			{
				AppData.Session.Azkallor.LastTurnIntervened = AppData.Session.Turn;

				GridCell posOffsetValue = new GridCell(0, 0);

				// When the destination links onward too, it is revealed and its RenderAngle picks
				// the exit side: 0 or 360 gives (0,1), 90 gives (-1,0), 180 gives (0,-1), 270
				// gives (1,0), with Math.Abs making -90 act like 90. Otherwise the offset stays
				// (0,0) and the unit lands on the teleporter itself.
				if (otherTeleporter.LinkToObject != null && otherTeleporter.LinkToObject != String.Empty)
				{
					otherTeleporter.IsHidden = false;
					if (Math.Abs(otherTeleporter.RenderAngle) == 0)
						posOffsetValue = new GridCell(0, 1);
					else if (Math.Abs(otherTeleporter.RenderAngle) == 90)
						posOffsetValue = new GridCell(-1, 0); ;
					if (Math.Abs(otherTeleporter.RenderAngle) == 180)
						posOffsetValue = new GridCell(0, -1);
					if (Math.Abs(otherTeleporter.RenderAngle) == 270)
						posOffsetValue = new GridCell(1, 0);
					if (Math.Abs(otherTeleporter.RenderAngle) == 360)
						posOffsetValue = new GridCell(0, 1);
				}

				// A blocked exit is replaced by the first free cell in the 3x3 square around it,
				// scanned row by row from the top left; if all are blocked the blocked exit is
				// still used.
				if (IsTilePathBlocked(otherTeleporter.MapAreaRef, otherTeleporter.Position + posOffsetValue))
				{
					bool found = false;
					for (int j = -1; j <= 1; j++)
					{
						for (int i = -1; i <= 1; i++)
						{
							if (IsTilePathBlocked(otherTeleporter.MapAreaRef, otherTeleporter.Position + posOffsetValue + new GridCell(i, j)) == false)
							{
								found = true;
								posOffsetValue += new GridCell(i, j);
								break;
							}
						}
						if (found)
						{
							break;
						}
					}
				}
				AlterPosition(activator, otherTeleporter.Position + posOffsetValue, otherTeleporter.MapAreaRef);
				activator.SetVisualPositionFromGridPosition();


				AppFunctionsManager.ComputeHeroVisibility(activator.MapAreaRef);


				bool shouldCenterCamera = true;
				if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
				{
					if (activator != AppData.Session.HeroRefs[AppData.NetworkScript.MyPlayer.PlayerIndex])
					{
						shouldCenterCamera = false;
					}
				}

				if (shouldCenterCamera)
				{
					App.Singleton.MainPage.GameControl.MapControl.CenterToObject(activator, CenterAnimationId.Fast);
					App.Singleton.MainPage.GameControl.MapControl.MouseGridPosition = activator.Position;
				}
			}
		}

		/// <summary>
		/// Records the attack in session data as a default attack with no extra skulls. Melee
		/// attacks go straight to the BattleAttack state; others play a sound and fire one
		/// projectile, an arrow or a bolt for magical damage, and enter the Projectiles state.
		/// </summary>
		public static void LaunchAttackOnTile(MapObject attacker, MapObject defender)
		{
			AppData.Session.Data.Attacker = attacker;
			AppData.Session.Data.AttackDamageType = attacker.DamageType;
			AppData.Session.Data.IsDefaultAttack = true;
			AppData.Session.Data.Defenders.Clear();
			AppData.Session.Data.Defenders.Add(defender);
			AppData.Session.Data.AttackSkullsExtra = 0;

			if (attacker.AttackType == AttackType.Melee)
			{
				AppData.Session.State = InGameStateId.BattleAttack;
			}
			else
			{
				if (attacker.CharacterType == CharacterTypeId.Monster)
					AppAudio.PlaySfx(SoundId.MonsterAttack);
				else
					AppAudio.PlaySfx(attacker.AttackSound);
				AppData.Session.State = InGameStateId.Projectiles;
				AppData.Session.Data.Projectiles.Clear();

				string image = "../Content/Icons/arrowNormal.png";

				if (attacker.DamageType == DamageType.Magical)
				{
					image = "../Content/Effects/spellBolt.png";
				}

				LaunchProjectile(attacker.Position, defender.Position, attacker, defender, attacker.MapAreaRef, 0, image);
			}
		}

		/// <remarks>
		/// Warning maxBounces - is not very well tested, project can go into infinite loop
		/// </remarks>
		public static Projectile LaunchProjectile(GridCell startPosition, GridCell endPosition, MapObject attacker, MapObject defender, MapArea mapArea, int maxBounces, string image)
		{
			// Flight time is the straight-line cell distance divided by 8: from (0,0) to (3,4) the
			// distance is 5, so TimeLength is 0.625.
			Projectile projectile = new Projectile();
			projectile.StartPosition = startPosition;
			projectile.EndPosition = endPosition;

			projectile.TimeLength = Vector2.Distance(new Vector2(startPosition.X, startPosition.Y), new Vector2(endPosition.X, endPosition.Y)) / 8f;
			projectile.MapAreaRef = mapArea;
			projectile.Target = defender;
			projectile.MaxBounces = maxBounces;
			projectile.TimeCreated = AppFunctionsManager.Time;
			projectile.Creator = attacker;
			projectile.Image = image;

			AppData.Session.Data.Projectiles.Add(projectile);
			App.Singleton.MainPage.GameControl.MapControl.CreateProjectile(projectile);
			return projectile;
		}

		/// <summary>
		/// Carries out an interaction DetermineInteractionTypeWithTile chose. Most cases raise the
		/// tile's OnTrigger script with hero as activator, then add score, sounds and tutorial
		/// flags. EnterStairs is not handled here and throws, so callers must deal with stairs
		/// before calling.
		/// </summary>
		public static void PerformActionOnTile(MapObject hero, GridCell location, MapObject tile, TileInteractionId interactId)
		{
			bool hasItem;
			ScriptComponent script;
			switch (interactId)
			{
				case TileInteractionId.ActivateTeleporter:
					if (AppData.Checkpoint != null)
						AppData.Checkpoint.TutorialHasUsedSecretPassage = true;
					ActivateTeleporter(hero, tile);
					break;

				case TileInteractionId.InteractWithInventory:

					// The tile's DropId names the item the hero must carry; one unit of it is used
					// up on success.
					hasItem = false;
					for (int i = 0; i < hero.Items.Count; i++)
					{
						if (hero.Items[i].Object.Id == tile.DropId)
						{
							hasItem = true;
							break;
						}
					}

					if (hasItem)
					{
						tile.HasTriggered = true;
						script = tile.GetComponent<ScriptComponent>();
						if (script != null)
						{
							script.ClearValues(hero, tile.MapAreaRef);
							script.TargetLocations.Add(tile.Position);
							script.RaiseEvent(AdvancedScriptEventId.OnTrigger);
						}
						AppAudio.PlaySfx(SoundId.StoneTrigger);
						ScriptComponent.CharacterTalk(hero, "That fit perfectly!");
						for (int i = 0; i < hero.Items.Count; i++)
						{
							if (hero.Items[i].Object.Id == tile.DropId)
							{
								hero.Items[i].Stack--;
								if (hero.Items[i].Stack <= 0)
								{
									// Removing inside the loop is followed at once by break, so
									// the shifted indices are never read.
									hero.Items.Remove(hero.Items[i]);
								}
								break;
							}
						}
					}
					else
					{
						ScriptComponent.CharacterTalk(hero, "I don't have the required items");
					}

					break;

				case TileInteractionId.Interact:
					tile.HasTriggered = true;
					script = tile.GetComponent<ScriptComponent>();
					if (script != null)
					{
						script.ClearValues(hero, tile.MapAreaRef);
						script.TargetLocations.Add(tile.Position);
						script.RaiseEvent(AdvancedScriptEventId.OnTrigger);
					}

					AppAudio.PlaySfx(SoundId.StoneTrigger);
					if (AppData.Checkpoint != null)
						AppData.Checkpoint.TutorialHasUsedTrigger = true;
					break;

				case TileInteractionId.Search:
					AppData.Session.Score += 50;
					script = tile.GetComponent<ScriptComponent>();
					if (script != null)
					{
						AppAudio.PlaySfx(SoundId.Search);
						script.ClearValues(hero, tile.MapAreaRef);
						script.TargetLocations.Add(tile.Position);
						script.RaiseEvent(AdvancedScriptEventId.OnTrigger);
					}

					if (AppData.Checkpoint != null)
						AppData.Checkpoint.TutorialHasSearch = true;


					break;

				case TileInteractionId.ChangeCharacter:
					break;

				case TileInteractionId.Attack:
					LaunchAttackOnTile(hero, tile);
					break;

				case TileInteractionId.BreakTreasure:
					script = tile.GetComponent<ScriptComponent>();
					if (script != null)
					{
						script.ClearValues(hero, tile.MapAreaRef);
						script.TargetLocations.Add(tile.Position);
						script.RaiseEvent(AdvancedScriptEventId.OnTrigger);
					}

					if (AppData.Checkpoint != null)
						AppData.Checkpoint.TutorialHasBreakedTreasure = true;

					// The drop spawns on the treasure's own cell and gets its script component
					// before it is shown.
					if (tile.DropId != null)
					{
						MapObject defaultObject = CreateMapObjectFromTemplate(tile.DropId, hero.MapAreaRef, tile.Position);
						CreateScriptRefComponent(defaultObject, defaultObject.MapAreaRef.MapRef);
						App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(defaultObject);
					}

					// Read after OnTrigger, so the bonus depends on the script having set
					// IsBroken.
					if (tile.IsBroken)
					{
						AppData.Session.Score += 25;
					}
					break;

				case TileInteractionId.EnterStairs:
					throw new Exception("must be dealt before");

				case TileInteractionId.InteractWithNpc:

					hero.InteractableObject = tile;
					hero.InteractInteractOptions.Clear();
					hero.InteractItems.Clear();
					break;

				case TileInteractionId.None:
					break;

				// Needs a non-null Checkpoint. Village data is loaded and the progress meter
				// decreased before both saves. Deleting the "_state" file written by AdvanceTurn
				// makes the next load start the level from the beginning.
				case TileInteractionId.ReturnVillage:
					AppData.Checkpoint.LoadFromDiskAfterVillage();
					AppData.Checkpoint.IsInVillage = true;
					AppData.Checkpoint.ProgressMeter--;
					AppData.Checkpoint.SaveToDisk();
					AppData.Checkpoint.SaveToDiskAfterVillage();

					CheckpointData.DeleteFile(AppData.Checkpoint.SaveFileName + "_state"); // forces to start from the beginning

					App.Singleton.MainPage.TurntoBlack(4.0f);
					PresentationData.State = PresentationStateId.FadeoutLoadGame;
					break;

				case TileInteractionId.OpenChest:
					// An open chest gives nothing more.
					if (tile.IsOpen)
						break;

					if (AppData.Checkpoint != null)
						AppData.Checkpoint.TutorialHasOpenedChest = true;

					AppData.Session.Score += 150;

					AppAudio.PlaySfx(SoundId.ChestOpen);
					script = tile.GetComponent<ScriptComponent>();
					if (script != null)
					{
						script.ClearValues(hero, tile.MapAreaRef);
						script.TargetLocations.Add(tile.Position);
						script.RaiseEvent(AdvancedScriptEventId.OnTrigger);
					}


					if (tile.DropId != null)
					{
						GridCell result = tile.Position;
						// The drop goes to a random free visible cell up to three rings out; with
						// none found, no drop is created.
						if (FindEmptyTileAroundPosition(tile.Position, tile.MapAreaRef, ref result))
						{
							MapObject defaultObject = CreateMapObjectFromTemplate(tile.DropId, hero.MapAreaRef, result);
							CreateScriptRefComponent(defaultObject, defaultObject.MapAreaRef.MapRef);
							App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(defaultObject);
						}
					}
					break;

				case TileInteractionId.OpenDoor:
					script = tile.GetComponent<ScriptComponent>();
					if (script != null)
					{
						script.ClearValues(hero, tile.MapAreaRef);
						script.TargetLocations.Add(tile.Position);
						script.RaiseEvent(AdvancedScriptEventId.OnTrigger);
					}
					if (AppData.Checkpoint != null)
						AppData.Checkpoint.TutorialHasUsedOpenDoor = true;

					// The score is read after OnTrigger, so it is added only if the door's script
					// opened it.
					if (tile.IsOpen)
					{
						AppData.Session.Score += 15;
					}
					break;

				// Sets up a roll with a value from Random.Next(1, 11) and a fresh script from the
				// JumbTileNew template, which the Roll state works with.
				case TileInteractionId.Jumb:
					AppData.Session.Data.Rollers.Clear();
					AppData.Session.Data.RollNumbers.Clear();
					AppData.Session.State = InGameStateId.Roll;
					AppData.Session.Data.Rollers.Add(hero);
					AppData.Session.Data.RollNumbers.Add(AppData.Session.Random.Next(1, 11));
					AppData.Session.Data.Script = new ScriptComponent();
					AppData.Session.Data.Script.Scripts = AppData.Templates.FindTemplate("ScriptRef", "JumbTileNew");
					AppData.Session.Data.Script.ClearValues(hero, hero.MapAreaRef);
					AppData.Session.Data.Script.TargetLocations.Add(tile.Position);
					break;

				case TileInteractionId.Pickup:
					bool availablePickup = false;

					// A LearnHero list limits the pickup to those hero ids; without a list any
					// hero may take it.
					if (tile.LearnHero != null)
					{
						for (int i = 0; i < tile.LearnHero.Length; i++)
						{
							if (tile.LearnHero[i] == hero.Id)
							{
								availablePickup = true;
								break;
							}
						}
					}
					else
					{
						availablePickup = true;
					}

					if (availablePickup)
					{
						tile.IsHidden = true;
						script = tile.GetComponent<ScriptComponent>();
						if (script != null)
						{
							script.ClearValues(hero, tile.MapAreaRef);
							script.TargetLocations.Add(tile.Position);
							script.RaiseEvent(AdvancedScriptEventId.OnTrigger);
						}


						if (tile.DropId != null)
						{
							if (tile.Id == "ShortSwordPickup")
								if (AppData.Checkpoint != null)
									AppData.Checkpoint.TutorialHasDiscoveredWeapon = true;
							bool isItem = AppData.Templates.IsTemplateIdOfType(tile.DropId, "ItemComponent");
							// If the item cannot be stored (stack full or no slot), the pickup is
							// shown again and stays on the map.
							if (CreateHolderPower(tile.DropId, hero) == null)
							{
								tile.IsHidden = false;
							}
							else
							{
								AppAudio.PlaySfx(SoundId.PickupItem);
							}
						}

						// Gold and the 30-point bonus apply only while the pickup stays hidden: 10
						// gold adds 30 + 30 = 60 score and 10 to PartyGold.
						if (tile.Gold != 0 && tile.IsHidden == true)
						{
							AppData.Session.Score += tile.Gold * 3;
							AppAudio.PlaySfx(SoundId.PickupGold);
							AppData.Session.PartyGold += tile.Gold;
							App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect("+" + tile.Gold.ToString() + " gold pieces", hero.Position);
						}

						if (tile.IsHidden == true)
						{
							AppData.Session.Score += 30;
						}
						// A script may have killed the hero; a dead leader is then replaced.
						if (hero.IsDead && AppData.Session.LeaderHeroRef == hero)
						{
							SearchForNewLeader();
						}
					}
					else
					{
						int sel = AppData.Session.Random.Next(0, 2);
						if (sel == 0)
							ScriptComponent.CharacterTalk(hero, "I can't use that.");
						else if (sel == 1)
							ScriptComponent.CharacterTalk(hero, "I don't know how to use this.");
					}
					break;

				// Unlike the other cases, the script gets the hero's area and cell instead of the
				// tile's.
				case TileInteractionId.ActivatePickup:
					tile.IsHidden = true;
					script = tile.GetComponent<ScriptComponent>();
					if (script != null)
					{
						script.ClearValues(hero, hero.MapAreaRef);
						script.TargetLocations.Add(hero.Position);
						script.RaiseEvent(AdvancedScriptEventId.OnTrigger);
					}
					AppData.Session.Score += 100;
					break;
			}
		}

		/// <summary>
		/// Builds a random 64x64 area. Wall, floor, start and door tiles become template objects,
		/// with their templates' script refs as CreateGameObjectFromXml gives them. Monster tiles
		/// are skipped.
		/// </summary>
		public static void CreateMapFromAlgorithmInterconnectedRooms(Map map)
		{
			MapArea area = new MapArea();
			map.Areas.Add(area);

			RandomDungeonGeneratorInterconnectedRooms generator = new RandomDungeonGeneratorInterconnectedRooms(64, 64);
			generator.BuildRandomDungeon();

			// Monster tiles enter the shared case block but reach the final else, whose break
			// leaves the switch before any object is made.
			for (int i = 0; i < generator.SingleTiles.Count; i++)
			{
				switch (generator.SingleTiles[i].Id)
				{
					case RandomTileId.Wall:
					case RandomTileId.Floor:
					case RandomTileId.Door:
					case RandomTileId.Monster:
					case RandomTileId.StartLocation:
					case RandomTileId.StairsExit:
						{
							string id = null;
							if (generator.SingleTiles[i].Id == RandomTileId.Wall)
								id = "DungeonWall";
							else if (generator.SingleTiles[i].Id == RandomTileId.Floor)
								id = "DungeonFloor";
							else if (generator.SingleTiles[i].Id == RandomTileId.StartLocation)
								id = "StartLocation";
							else if (generator.SingleTiles[i].Id == RandomTileId.Door)
								id = "Door";
							else if (generator.SingleTiles[i].Id == RandomTileId.StairsExit)
								id = "DungeonStairs";
							else
								break;

							MapObject mapObject = new MapObject();
							XmlData xmlData = AppData.Templates.FindTemplate("MapObject", id);
							AppData.Templates.SetTemplateValuesOnObject(mapObject, xmlData);
							mapObject.Position = new GridCell(generator.SingleTiles[i].X, generator.SingleTiles[i].Y);
							mapObject.SetVisualPositionFromGridPosition();
							area.MapObjects.Add(mapObject);
							mapObject.MapAreaRef = area;

							// The object goes into Tiles only if the area already has its grid;
							// CreateMap fills the grid from MapObjects for every area afterwards.
							if (area.Tiles != null)
							{
								var test = area.Tiles[AppHelpers.GetSingleMapRelativeIndex(mapObject)];
								test.Add(mapObject);
							}

							AdvancedScriptParams targets = AdvancedScriptParams.Zero;
							targets.MapArea = area;
							targets.Activator = mapObject;
							targets.PointofInterest0 = mapObject.Position;
							ScriptComponent script = CreateScriptRefComponent(mapObject, map);
							if (script != null)
							{
								script.ClearValues(targets.Activator, targets.MapArea);
								script.RaiseEvent(AdvancedScriptEventId.OnCreate);
							}
						}
						break;

				}

			}

		}

		/// <summary>
		/// Marks the hero as gone and hidden and adds 500 score. When every hero is dead or gone,
		/// the game ends with the victory screen and the map's OnEnd event. Otherwise a new leader
		/// is chosen and the turn moves on if the current hero has no action left. With three
		/// heroes, one dead and one already out, the third leaving ends the game.
		/// </summary>
		public static void HeroEnterStairs(MapObject hero, MapObject tile)
		{
			AppAudio.PlaySfx(SoundId.LevelComplete);
			hero.IsExitedDungeon = true;
			hero.IsHidden = true;

			int allUnitsExited = 0;
			AppData.Session.Score += 500;
			for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
			{
				if (AppData.Session.HeroRefs[i].IsDead || AppData.Session.HeroRefs[i].IsExitedDungeon)
				{
					allUnitsExited++;
				}
			}

			if (allUnitsExited == AppData.Session.HeroRefs.Count)
			{
				AppData.Session.Data.ActiveMapObject = null;
				AppData.Session.HeroTurnRef = null;
				AppData.Session.State = InGameStateId.VictoryScreen;
				AppData.Session.Map.Script.RaiseEvent(AdvancedScriptEventId.OnEnd);
				AppData.Session.Data.GameEnded = true;
			}
			else
			{
				SearchForNewLeader();

				if (AppData.Session.HeroTurnRef != null && AppData.Session.HeroTurnRef.ActionsRemaining <= 0)
				{
					CharacterHasMadeHisMove(AppData.Session.HeroTurnRef);
				}
			}
		}

		/// <summary>
		/// Builds a hero from its template with full moves and health, one skill point and one
		/// action, then adds its racial abilities and skills as holders. Health is read before
		/// those holders exist, so their bonuses are not part of the starting Health.
		/// </summary>
		public static MapObject CreateHeroCharacter(string characterId)
		{
			XmlData xmlData = AppData.Templates.FindTemplate("MapObject", characterId);

			MapObject resultObject = new MapObject();
			resultObject.XmlData = xmlData;
			AppData.Templates.SetTemplateValuesOnObject(resultObject, xmlData);
			resultObject.SetVisualPositionFromGridPosition();
			resultObject.MovesRemaining = GetAttributeValueFromMapObject(AttributeId.Movement, resultObject);
			resultObject.Health = GetAttributeValueFromMapObject(AttributeId.Life, resultObject);
			resultObject.SkillPoints = 1;
			resultObject.ActionsRemaining = 1;
			resultObject.SetVisualPositionFromGridPosition();

			if (resultObject.RacialAbilities != null)
				for (int i = 0; i < resultObject.RacialAbilities.Length; i++)
				{
					ItemHolder healingPotion = CreateHolderPower(resultObject.RacialAbilities[i], resultObject);
				}

			if (resultObject.SkillIds != null)
				for (int i = 0; i < resultObject.SkillIds.Length; i++)
				{
					ItemHolder healingPotion = CreateHolderPower(resultObject.SkillIds[i], resultObject);
				}

			PresentatorHelpers.LoadTexturesForMapobject(resultObject);
			return resultObject;
		}

		/// <summary>
		/// Returns the stack of the first holder with that id, or 0 when the hero has none.
		/// </summary>
		public static int GetChargesForItemOnHero(string id, MapObject hero)
		{
			for (int i = 0; i < hero.Items.Count; i++)
			{
				if (hero.Items[i].Object.Id == id)
				{
					return hero.Items[i].Stack;
				}
			}

			return 0;
		}

		/// <summary>
		/// Builds a Map from XML. ScriptRef nodes anywhere in the tree are collected, and top-level
		/// Event nodes become the map script. Contents come from the XML or from the random
		/// generator, depending on MapGenerationAlgorithm. Each area then gets bounds, buffers and
		/// a tile grid built from its objects, and condition checks are linked to their conditions
		/// by name.
		/// </summary>
		public static Map CreateMap(XmlData xmlMap)
		{
			Map map = new Map();

			List<XmlData> events = new List<XmlData>();

			List<XmlData> scriptRefs = new List<XmlData>();
			AppHelpers.FindAllXmlTypes("ScriptRef", xmlMap, scriptRefs);
			map.ScriptRefs.AddRange(scriptRefs);

			for (int i = 0; i < xmlMap.Children.Count; i++)
			{
				if (xmlMap.Children[i].Type == "Event")
				{
					events.Add(xmlMap.Children[i]);
				}
			}

			XmlData mapXmlEvents = new XmlData();
			mapXmlEvents.Children.AddRange(events);
			map.Script.Scripts = mapXmlEvents;

			AppData.Templates.SetTemplateValuesOnObject(map, xmlMap);

			if (map.MapGenerationAlgorithm == MapGenerationAlgorithmId.Manual)
			{
				CreateGameObjectFromXml(xmlMap, map, null, null, 0);
			}
			else
			{
				CreateMapFromAlgorithmInterconnectedRooms(map);
			}

			map.GameRef = AppData.Session;

			for (int j = 0; j < map.Areas.Count; j++)
			{
				// Bounds start at the extreme int values and are narrowed by each object, so every
				// area needs at least one object for them to make sense.
				int width = int.MinValue;
				int height = int.MinValue;
				int posx = int.MaxValue;
				int posy = int.MaxValue;

				var area = map.Areas[j];
				area.MapRef = map;

				for (int i = 0; i < area.MapObjects.Count; i++)
				{
					MapObject mapObject = area.MapObjects[i];
					if (mapObject.Position.X + mapObject.Size.X > width)
						width = mapObject.Position.X + mapObject.Size.X;
					if (mapObject.Position.Y + mapObject.Size.Y > height)
						height = mapObject.Position.Y + mapObject.Size.Y;
					if (mapObject.Position.X < posx)
						posx = mapObject.Position.X;
					if (mapObject.Position.Y < posy)
						posy = mapObject.Position.Y;
				}

				// Origin is the smallest position and size runs to the largest Position + Size:
				// objects from x 5 to x 14, each 1 wide, give X 5 and Width 15 - 5 = 10.
				area.Width = width - posx;
				area.Height = height - posy;
				area.X = posx;
				area.Y = posy;
				area.tilePathIsBlocked = new bool[area.Width * area.Height];
				area.tilePathIsTraped = new bool[area.Width * area.Height];
				area.TilesDiscovered = new bool[area.Width * area.Height];
				area.TilesWithObjects = new bool[area.Width * area.Height];
				area.TilesVisible = new bool[area.Width * area.Height];
				area.Tiles = new List<MapObject>[area.Width * area.Height];
				area.staticPathClosedList = new List<PathFinderNode>(250);
				// The pathfinder works in ushort coordinates, so an area's width and height must
				// fit in a ushort.
				area.CalcGrid = new PathFinderNodeFast[(ushort)area.Width * (ushort)area.Height];
				// The open queue orders cell indices by their CalcGrid entries, so it must share
				// this area's grid.
				area.staticPathPriorityQue = new PriorityQueueB<int>(new ComparePFNodeMatrix(area.CalcGrid), 15000);

				for (int i = 0; i < area.Tiles.Length; i++)
					area.Tiles[i] = new List<MapObject>();

				for (int i = 0; i < area.MapObjects.Count; i++)
				{
					var tempObj = area.MapObjects[i];
					GridCell relativePos = AppHelpers.GetRelativePosition(area.MapObjects[i]);

					for (int y = 0; y < tempObj.Size.Y; y++)
					{
						for (int x = 0; x < tempObj.Size.X; x++)
						{
							// Every cell of an object's footprint gets the object, and its
							// TilesWithObjects flag is set.
							area.Tiles[(relativePos.Y + y) * area.Width + relativePos.X + x].Add(area.MapObjects[i]);
							area.TilesWithObjects[(relativePos.Y + y) * area.Width + relativePos.X + x] = true;
						}
					}

					if (tempObj.Tileset != null)
					{
						// The tile number is inserted before the path's last four characters:
						// "walls.png" with TileIndex (2,0) loads "walls31.png".
						string suffix = (1 + tempObj.TileIndex.X).ToString() + (1 + tempObj.TileIndex.Y);
						string newPath = tempObj.Tileset.Insert(tempObj.Tileset.Length - 4, suffix);
						PresentatorHelpers.LoadTexture(newPath);
					}
					else
					{
						PresentatorHelpers.LoadTexturesForMapobject(tempObj);
					}

				}
			}

			// Checks without condition names are skipped, and a name with no matching condition
			// leaves a null entry in ConditionRefs.
			for (int i = 0; i < map.Checks.Count; i++)
			{
				if (map.Checks[i].ConditionNames == null)
					continue;

				map.Checks[i].ConditionRefs = new Condition[map.Checks[i].ConditionNames.Length];
				for (int r = 0; r < map.Checks[i].ConditionNames.Length; r++)
				{
					for (int h = 0; h < map.Conditions.Count; h++)
					{
						if (map.Conditions[h].Name == map.Checks[i].ConditionNames[r])
						{
							if (map.Conditions[h].Watchers == null)
								map.Conditions[h].Watchers = new List<ConditionCheck>();
							// Links run both ways: the condition lists the check as a watcher and
							// the check holds the condition.
							map.Conditions[h].Watchers.Add(map.Checks[i]);
							map.Checks[i].ConditionRefs[r] = map.Conditions[h];
							break;
						}
					}
				}
			}

			return map;
		}

		public static void CreateGameObjectFromXml(XmlData data, Map map, MapArea activeArea, MapRegion regionContainer, int angle)
		{
			CreateGameObjectFromXml(data, map, activeArea, regionContainer, angle, null);
		}

		/// <summary>
		/// Adds one ScriptComponent holding the children of every ScriptRef the object names. Refs
		/// defined in the map are looked up first and global templates second, and names found in
		/// neither are skipped. Objects without ScriptRefs get no component and null is returned.
		/// </summary>
		public static ScriptComponent CreateScriptRefComponent(MapObject mapObject, Map map)
		{
			ScriptComponent result = null;

			if (mapObject.ScriptRefs != null && mapObject.ScriptRefs.Length > 0)
			{
				result = mapObject.AddComponent<ScriptComponent>();
				result.Scripts = new XmlData();

				for (int i = 0; i < mapObject.ScriptRefs.Length; i++)
				{
					XmlData scriptRef = null;
					for (int j = 0; j < map.ScriptRefs.Count; j++)
					{
						if (map.ScriptRefs[j].GetValue("Id") == mapObject.ScriptRefs[i])
						{
							scriptRef = map.ScriptRefs[j];
							break;
						}
					}

					if (scriptRef == null)
					{
						scriptRef = AppData.Templates.FindTemplate("ScriptRef", mapObject.ScriptRefs[i]);
					}

					if (scriptRef != null)
					{
						result.Scripts.Children.AddRange(scriptRef.Children);
					}
				}
			}

			return result;

		}

		/// <summary>
		/// Recursive builder that dispatches on the XML node type. Counters, conditions, checks and
		/// quests go into the map's lists, and regions into the current area. An Area node becomes
		/// the current area for its children, and unknown nodes just pass their children on. A
		/// MapObject node needs a current area, so it must sit inside an Area node. MapRegion
		/// children are not visited.
		/// </summary>
		public static void CreateGameObjectFromXml(XmlData data, Map map, MapArea activeArea, MapRegion regionContainer, int angle, GridCell? ovveridePosition)
		{

			if (data.Type == "Counter")
			{
				ScriptCounter scriptCounter = new ScriptCounter();
				AppData.Templates.SetTemplateValuesOnObject(scriptCounter, data);


				scriptCounter.Script = new ScriptComponent();

				if (data.Children.Count > 0)
					scriptCounter.Script.Scripts = data.Children[0];

				map.Counters.Add(scriptCounter);
			}
			else if (data.Type == "MapObject")
			{
				MapObject mapObject = new MapObject();
				mapObject.XmlData = data;

				XmlData xmlData = AppData.Templates.FindTemplate("MapObject", data.GetValue("Id"));
				// An unknown template id skips the object silently.
				if (xmlData == null)
				{
					return;
				}

				// Template values first, then the XML node's own values, so instance data
				// overrides the template.
				AppData.Templates.SetTemplateValuesOnObject(mapObject, xmlData);
				AppData.Templates.SetTemplateValuesOnObject(mapObject, data);

				ScriptComponent script = CreateScriptRefComponent(mapObject, map);

				if (mapObject.RacialAbilities != null)
					for (int i = 0; i < mapObject.RacialAbilities.Length; i++)
					{
						ItemHolder holder = CreateHolderPower(mapObject.RacialAbilities[i], mapObject);
						ScriptComponent subscriber = holder.Object.GetComponent<ScriptComponent>();
					}

				if (mapObject.SkillIds != null)
					for (int i = 0; i < mapObject.SkillIds.Length; i++)
					{
						ItemHolder holder = CreateHolderPower(mapObject.SkillIds[i], mapObject);
						ScriptComponent subscriber = holder.Object.GetComponent<ScriptComponent>();
					}

				for (int i = 0; i < data.Children.Count; i++)
				{
					if (data.Children[i].Type == "ScriptDynamicVariable")
					{
						if (mapObject.DynamicVariables == null)
							mapObject.DynamicVariables = new List<ScriptDynamicVariable>();
						for (int j = 0; j < data.Children[i].NameValues.Count; j++)
						{
							mapObject.DynamicVariables.Add(new ScriptDynamicVariable()
							{
								Name = data.Children[i].NameValues[j].Name,
								Value = data.Children[i].NameValues[j].Value
							});
						}
					}
				}

				// With no override position, the stored position is rotated once per 90 degrees of
				// angle, rounding up (100 gives two turns), and then offset by the region's
				// position. regionContainer must be non-null whenever angle is not 0.
				if (ovveridePosition.HasValue)
				{
					mapObject.Position = ovveridePosition.Value;
				}
				else
				{
					if (angle != 0)
					{
						for (int i = 0; i < angle; i += 90)
						{
							mapObject.Position = AppHelpers.RotateCell(mapObject.Position.X, mapObject.Position.Y, 0, 0, regionContainer.Size.X, regionContainer.Size.Y);
						}
					}
					if (regionContainer != null)
					{
						mapObject.Position.X += regionContainer.Position.X;
						mapObject.Position.Y += regionContainer.Position.Y;
					}
				}
				mapObject.SetVisualPositionFromGridPosition();
				activeArea.MapObjects.Add(mapObject);
				mapObject.MapAreaRef = activeArea;

				if (activeArea.Tiles != null)
				{
					for (int i = 0; i < mapObject.Size.Y; i++)
					{
						for (int j = 0; j < mapObject.Size.X; j++)
						{
							List<MapObject> standingObjects = activeArea.Tiles[AppHelpers.GetSingleMapRelativeIndex(mapObject.Position + new GridCell(j, i), activeArea)];
							standingObjects.Add(mapObject);
						}
					}
				}

				// OnCreate runs only after the object is placed and registered.
				if (script != null)
				{
					script.ClearValues(mapObject, activeArea);
					script.RaiseEvent(AdvancedScriptEventId.OnCreate);
				}
			}
			else if (data.Type == "MapRegion")
			{
				MapRegion region = new MapRegion();
				AppData.Templates.SetTemplateValuesOnObject(region, data);

				activeArea.Regions.Add(region);
			}
			else if (data.Type == "Area")
			{
				MapArea area = new MapArea();
				AppData.Templates.SetTemplateValuesOnObject(area, data);

				map.Areas.Add(area);
				activeArea = area;
				for (int i = 0; i < data.Children.Count; i++)
				{
					CreateGameObjectFromXml(data.Children[i], map, activeArea, regionContainer, angle);
				}
			}
			else if (data.Type == "Condition")
			{
				Condition c = new Condition();
				AppData.Templates.SetTemplateValuesOnObject(c, data);

				map.Conditions.Add(c);
			}
			else if (data.Type == "ConditionCheck")
			{
				ConditionCheck c = new ConditionCheck();
				AppData.Templates.SetTemplateValuesOnObject(c, data);
				map.Checks.Add(c);
				if (data.Children.Count > 0)
					c.Scripts = AppData.Templates.CreateNestedScriptFromTemplate(data);
			}
			else if (data.Type == "Quest")
			{
				Quest c = new Quest();
				AppData.Templates.SetTemplateValuesOnObject(c, data);
				map.Quests.Add(c);
			}
			else
			{
				for (int i = 0; i < data.Children.Count; i++)
				{
					CreateGameObjectFromXml(data.Children[i], map, activeArea, regionContainer, angle);
				}
			}
		}

		/// <summary>
		/// Every listed alignment must hold for caster and target; a null list accepts anyone.
		/// </summary>
		private static bool IsMapObjectValidAlignment(MapObject caster, MapObject target, TargetAlignmentId[] alignment)
		{
			if (alignment != null)
			{
				for (int i = 0; i < alignment.Length; i++)
				{
					if (alignment[i] == TargetAlignmentId.Enemies && !AppSupportFunctions.AreEnemies(caster, target))
						return false;
					if (alignment[i] == TargetAlignmentId.Allies && !AppSupportFunctions.AreFriends(caster, target))
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Scans visible objects in tile order and, for each, the target groups in array order; the
		/// first match is returned. Alignment is checked only for the Corpse and Character groups,
		/// and targetGroup must be non-null.
		/// </summary>
		public static bool GetValidTargetFromTile(MapObject caster, GridCell position, MapArea mapArea, TargetAlignmentId[] alignment, TargetGroupId[] targetGroup, out MapObject bestMatch)
		{
			bestMatch = null;

			var objects = AppSupportFunctions.TilesAt(position, mapArea);

			if (objects == null)
				return false;

			for (int i = 0; i < objects.Count; i++)
			{
				if (objects[i].IsHidden)
					continue;
				for (int j = 0; j < targetGroup.Length; j++)
				{
					if (targetGroup[j] == TargetGroupId.Self && objects[i] == caster)
					{
						bestMatch = objects[i];
						return true;
					}
					if (targetGroup[j] == TargetGroupId.Corpse && objects[i].Type == MapObjectType.Character && objects[i].IsDead == true && IsMapObjectValidAlignment(caster, objects[i], alignment))
					{
						bestMatch = objects[i];
						return true;
					}
					if (targetGroup[j] == TargetGroupId.Character && objects[i].Type == MapObjectType.Character && objects[i].IsDead == false && IsMapObjectValidAlignment(caster, objects[i], alignment))
					{
						bestMatch = objects[i];
						return true;
					}
					if (targetGroup[j] == TargetGroupId.Door && objects[i].Type == MapObjectType.Door)
					{
						bestMatch = objects[i];
						return true;
					}
					if (targetGroup[j] == TargetGroupId.EmptyFloor && objects[i].Type == MapObjectType.Floor)
					{
						bestMatch = objects[i];
						return true;
					}
					if (targetGroup[j] == TargetGroupId.Trap && objects[i].Type == MapObjectType.Trap && objects[i].IsHidden == false && objects[i].IsDisarmed == false)
					{
						bestMatch = objects[i];
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Recursive search around cell that shuffles its 3x3 neighbourhood and shares
		/// searchedTiles across the whole recursion, so no index is examined twice; maxDepth is
		/// passed down unchanged.
		/// </summary>
		public static bool FindNearestEmptyPickupTile(GridCell cell, MapArea map, ref GridCell newCell, int maxDepth, List<int> searchedTiles)
		{
			if (searchedTiles == null)
				searchedTiles = new List<int>();

			List<GridCell> offsetList = new List<GridCell>();

			offsetList.Add(new GridCell(-1, -1) + cell);
			offsetList.Add(new GridCell(0, -1) + cell);
			offsetList.Add(new GridCell(1, -1) + cell);
			offsetList.Add(new GridCell(-1, 0) + cell);
			offsetList.Add(new GridCell(0, 0) + cell);
			offsetList.Add(new GridCell(1, 0) + cell);
			offsetList.Add(new GridCell(-1, 1) + cell);
			offsetList.Add(new GridCell(0, 1) + cell);
			offsetList.Add(new GridCell(1, 1) + cell);

			List<GridCell> randomList = new List<GridCell>(offsetList.Count);

			// The list was built with capacity 9, so this draws all nine offsets once each in
			// random order.
			for (int i = 0; i < randomList.Capacity; i++)
			{
				int r = AppData.Session.Random.Next(0, offsetList.Count);

				randomList.Add(offsetList[r]);
				offsetList.RemoveAt(r);
			}

			for (int i = 0; i < randomList.Count; i++)
			{
				int index = AppHelpers.GetSingleMapRelativeIndex(randomList[i], map);
				if (searchedTiles.Contains(index))
				{
					continue;
				}
				searchedTiles.Add(index);

				var mapObjects = AppSupportFunctions.TilesAt(cell, map);
				if (mapObjects == null)
					continue;

				bool foundFreeSlot = false;
				bool foundBlocker = false;
				bool foundFloor = false;
				for (int h = 0; h < mapObjects.Count; h++)
				{
					if (mapObjects[h].Type == MapObjectType.Pickup)
					{
						foundFreeSlot = true;
					}
					if (mapObjects[h].Type == MapObjectType.Floor)
					{
						foundFloor = true;
					}
					if (IsPathBlocker(mapObjects[h]))
					{
						foundBlocker = true;
					}
				}

				if ((!foundBlocker && !foundFreeSlot) && foundFloor)
				{
					newCell = cell;
					return true;
				}
				if (!foundBlocker)
				{
					// depth search
					if (AppSupportFunctions.FindNearestEmptyPickupTile(randomList[i], map, ref newCell, maxDepth, searchedTiles))
					{
						return true;
					}
				}
			}

			return false;
		}


		/// <summary>
		/// Looks at squares of radius 1, 2 and 3 around cell, inner cells included, and picks a
		/// random acceptable cell from the first radius that has any. A cell qualifies if it is
		/// visible, has a visible floor, and has no visible pickup, path blocker or undisarmed
		/// trap; hidden objects are ignored.
		/// </summary>
		public static bool FindEmptyTileAroundPosition(GridCell cell, MapArea map, ref GridCell result)
		{
			GridCell full = cell;
			List<GridCell> validPositions = new List<GridCell>();
			for (int distance = 1; distance <= 3; distance++)
			{
				validPositions.Clear();
				for (int i = -distance; i <= distance; i++)
				{
					for (int j = -distance; j <= distance; j++)
					{
						int index = AppHelpers.GetSingleMapRelativeIndex(new GridCell(j, i) + cell, map); ;
                        if (index < 0 || index >= map.TilesVisible.Length)
                            continue;
						if (!map.TilesVisible[index])
								continue;

						var mapObjects = AppSupportFunctions.TilesAt(new GridCell(j, i) + cell, map);
						if (mapObjects == null)
							continue;

						bool foundFreeSlot = false;
						bool foundBlocker = false;
						bool foundFloor = false;
						for (int h = 0; h < mapObjects.Count; h++)
						{
							if (mapObjects[h].IsHidden)
								continue;

							if (mapObjects[h].Type == MapObjectType.Pickup || mapObjects[h].Type == MapObjectType.ActivatePickup)
							{
								foundFreeSlot = true;
							}
							if (mapObjects[h].Type == MapObjectType.Floor)
							{
								foundFloor = true;
							}
							if (IsPathBlocker(mapObjects[h]) || (mapObjects[h].Type == MapObjectType.Trap && mapObjects[h].IsDisarmed == false))
							{
								foundBlocker = true;
							}
						}

						if ((!foundBlocker && !foundFreeSlot) && foundFloor)
						{
							validPositions.Add(new GridCell(j, i) + cell);
						}
					}
				}

				if (validPositions.Count > 0)
				{
					result = validPositions[AppData.Session.Random.Next(0, validPositions.Count)];
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// While the enemy-turn banner is visible, its progress grows by 2.55 per unit of
		/// elapsedTime. Opacity falls as progress rises and the left margin moves from 0 toward
		/// 500. At 1 the banner is hidden and a new turn begins.
		/// </summary>
		public static void AnimateOutMonstersTurn(float elapsedTime)
		{
			if (App.Singleton.MainPage.GameControl.EnemyTurnBorder.Visibility == Visibility.Visible)
			{
				App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp += elapsedTime * 2.55f;
				if (App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp >= 1.0f)
				{
					App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp = 1.0f;

					AppData.Session.Data.ActiveMapObject = null;
					AppData.Session.State = InGameStateId.RotateHourglassAndBeginNewTurn;
					App.Singleton.MainPage.GameControl.EnemyTurnBorder.Visibility = Visibility.Collapsed;
					App.Singleton.MainPage.GameControl.EnemyTurnBackground.Visibility = Visibility.Collapsed;
				}

				App.Singleton.MainPage.GameControl.EnemyTurnBorder.Opacity = 1.0f - App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp;

				App.Singleton.MainPage.GameControl.EnemyTurnBorder.Margin = new System.Windows.Controls.Thickness(AppHelpers.Lerp(0, 500, App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp), App.Singleton.MainPage.GameControl.EnemyTurnBorder.Margin.Top, 0, 0);
			}
		}

		/// <summary>
		/// After a dialogue closes, the victory screen is shown if the game ended. Otherwise the
		/// turn is handed on when the party or the turn hero has no moves left, and the camera
		/// returns to the turn hero unless the monster phase has begun. HeroTurnRef must be
		/// non-null here.
		/// </summary>
		public static void FindOutWhosPlayingNextAfterDialogue()
		{
			AppData.Session.Data.DialogueIsApproved = false;

			if (AppData.Session.Data.GameEnded)
			{
				AppData.Session.State = InGameStateId.VictoryScreen;
			}
			else
			{
				if (AppData.Session.Data.PartyMovesMadeThisTurn <= 0 || AppData.Session.HeroTurnRef.MovesRemaining <= 0)
				{
					CharacterHasMadeHisMove(AppData.Session.HeroTurnRef);
				}

				if (AppData.Session.State != InGameStateId.BeginMinions)
					App.Singleton.MainPage.GameControl.MapControl.CenterToObject(AppData.Session.HeroTurnRef, CenterAnimationId.Default);
			}
		}

		/// <summary>
		/// Returns the first holder in that slot type and index, or null.
		/// </summary>
		public static ItemHolder FindItem(List<ItemHolder> items, EquipedSlot slot, int index)
		{
			ItemHolder resultHolder = null;

			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].Slot == slot && items[i].Index == index)
				{
					resultHolder = items[i];
					break;
				}
			}

			return resultHolder;
		}

		/// <summary>
		/// Fills item with a random durability and slot. It then picks attributesTogether distinct
		/// attributes from the first nine ids, each getting an additive value from Random.Next(1,
		/// attributeLevel). level is the last value drawn and sets gold and name: two attributes
		/// with a last value of 3 give 100 + 100 * 3 * 2 = 700 gold and "Droped Item +3".
		/// attributesTogether must not exceed 9.
		/// </summary>
		public static ItemComponent GenerateRandomItem(ItemComponent item, int attributesTogether, int attributeLevel)
		{
			CustomRandom r = AppData.Session.Random;
			item.Durability = r.Next(20, 50);
			item.Slot = (ItemSlot)r.Next(1, 10);
			item.Name = item.Slot.ToString();
			item.Id = "GenerateRandomItem";

			string[] superiority = new string[] { "Basic", "Superior", "Exhaulted", "Blessed", "Knight", "Elder", "Ancient" };
			string[] classification = new string[] { "Aprentice", "Hero", "Chambion", "Stars", "Sun", "Ages", "Heirophant" };

			string[] helmet = new string[] { "Helmet", "Bone Helm", "Spiked Horn" };
			string[] amulet = new string[] { "Amulet", "Medalion" };
			string[] body = new string[] { "Chainmail", "Bone Armor", "Plate Armor", "Breastplate" };
			string[] legs = new string[] { "Leggings" };
			string[] boots = new string[] { "Shoes", "Leather Boots", "Heavy Boots" };
			string[] ring = new string[] { "Ring" };
			string[] weapon = new string[] { "Bastard Sword", "Morning Star", "Mace", "Flail", "Small Axe", "Shield", "Buckler", "Blade", "Katana" };
			string[] weapon2Hands = new string[] { "Spear", "Halberd", "Staff" };

			List<AttributeId> filtedList = new List<AttributeId>();
			for (int i = 0; i < 9; i++)
			{
				filtedList.Add((AttributeId)i);
			}

			int level = 0;
			for (int i = 0; i < attributesTogether; i++)
			{
				int randomAttrib = AppData.Session.Random.Next(0, filtedList.Count);
				AttributeId selectedAttribute = filtedList[randomAttrib];
				filtedList.RemoveAt(randomAttrib);

				item.Attributes[(int)selectedAttribute].Id = ValueModifierId.Additive;
				item.Attributes[(int)selectedAttribute].Value = AppData.Session.Random.Next(1, attributeLevel);
				level = item.Attributes[(int)selectedAttribute].Value;
			}

			item.Gold = 100 + 100 * level * attributesTogether;
			item.Name = "Droped Item +" + level;
			return item;
		}

		/// <summary>
		/// Does nothing in the editor; activator must be non-null because its area is read.
		/// </summary>
		public static void RaiseEvent(AdvancedScriptEventId eventId, GameObject scriptOwner, MapObject activator)
		{
			if (AppData.State == AppState.Editor)
				return;

			var script = scriptOwner.GetComponent<ScriptComponent>();
			if (script != null)
			{
				script.RaiseEvent(eventId);
				script.ClearValues(activator, activator.MapAreaRef);
			}
		}

		/// <summary>
		/// Compares each script's EventId value with the enum name and returns the first match, or
		/// null.
		/// </summary>
		public static AdvancedScript FindScriptWithEventId(AdvancedScript[] scripts, AdvancedScriptEventId eventId)
		{
			string eventIdStr = eventId.ToString();
			for (int i = 0; i < scripts.Length; i++)
			{
				if (scripts[i].GetValue("EventId") == eventIdStr)
				{
					return scripts[i];
				}
			}

			return null;
		}
	}
}
