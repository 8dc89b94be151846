/*
 * Rebuilds the map overlays around the unit whose turn it is, once per call, and lays out the
 * entries of a stacked canvas with culling. UpdateCursor first undoes the previous call's
 * highlights, then draws a spell-range outline, a turn glow and an outline of the cells a hero can
 * walk to, and marks enemies, interactables and dead heroes. Highlights use pooled entries:
 * AddHighlightObject moves an entry from HighlightObjectPool to NewHighlightedMapObjects, and the
 * next call returns it to the pool after clearing its effect through LastHighlightedMapObjects.
 * The walkable area is cached by unit, position and move budget, and is filled by at most five A*
 * searches per call, so it can take several calls to finish.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DarkQuestVITA;

namespace DarkQuestSilverlight.Controls
{
    public partial class GameControl : UserControl, IUpdateVisuals
    {
        #region update
		/// <summary>
		/// Runs once per update, with ordered steps. It advances the pulse, undoes the last
		/// highlights, clears shared lists, then stops early if no unit holds the turn. Otherwise
		/// it rebuilds the spell outline, glow, path dots, walkable outline and highlights. The
		/// reset must run before any AddHighlightObject call, because the pooled entries are the
		/// same objects still listed in LastHighlightedMapObjects. Reusing one first would
		/// overwrite the MapObject whose effect still has to be cleared.
		/// </summary>
		void UpdateCursor(float timeElapsed, float timeElapsedStart)
		{
			// Ping-pongs the pulse value between 0 and 1 at 2 units per unit of timeElapsed. For
			// example, at 0.9 with speed 2 and an elapsed 0.1 it reaches 1.1, is clamped to 1 and
			// turns downward. A full up-and-down cycle takes 1.0 time units.
			ActiveUnitAlphaAnimation += ActiveUnitAlphaAnimationSpeed * timeElapsed;
			if (ActiveUnitAlphaAnimation >= 1.0f)
			{
				// Clamping before flipping the sign keeps the value inside 0..1, which later code
				// relies on when it scales it to an opacity or a byte alpha.
				ActiveUnitAlphaAnimation = 1.0f;
				ActiveUnitAlphaAnimationSpeed = -2.0f;
			}
			else if (ActiveUnitAlphaAnimation <= 0.0f)
			{
				ActiveUnitAlphaAnimation = 0.0f;
				ActiveUnitAlphaAnimationSpeed = 2.0f;
			}

			    float scaleReverse = Application.Current.ScaleFactorReverse * (1.0f - MapControl.LayerContainer.Scale + 1.0f);
			    // Passed with the back buffer size to CalculateFinalDrawCoordinates for every
			    // overlay presenter below.
			    float scale = Application.Current.ScaleFactor;

			float w = AppMain.BackBufferWidth;
			float h = AppMain.BackBufferHeight;

			if (NewHighlightedMapObjects.Count > 0)
			{
				// Returns the entries handed out on the previous call to the pool, so
				// AddHighlightObject can reuse them on this call.
				HighlightObjectPool.AddRange(NewHighlightedMapObjects);
				NewHighlightedMapObjects.Clear();
			}
			// Removes the glow effect, highlight flag and name bar from every object highlighted
			// last call. Objects that should stay highlighted are added again further down.
			for (int i = 0; i < LastHighlightedMapObjects.Count; i++)
			{
				LastHighlightedMapObjects[i].MapObject.IsNameBarVisible = false;
            MapobjectPresentator instance = LastHighlightedMapObjects[i].MapObject.Presentator;
				instance.Effect = null;
				instance.IsHighlighted = false;
			}
			LastHighlightedMapObjects.Clear();

			Pathfinding.Clear();

			// Hidden by default on every call and shown again only when the active object passes
			// the check below, so the glow never lingers on a unit that is dead or out of view.
			MapControl.UnitTurnGlowImage.Visibility = Visibility.Collapsed;

			MapObject active = AppData.Session.HeroTurnRef;
			// Returning here, after the resets above, leaves no highlight or glow on screen while
			// no hero holds the turn.
			if (active == null) return;

			byte tileColor = 255;
			if (AppData.Session.State == InGameStateId.None)
			{
			}
			else
			{
				tileColor = 64;
			}

            string buildString = string.Empty;

            #region spel selection
            // Both the tile list and the overlay layer are rebuilt from scratch on each call, so
            // the outline disappears on the first call after spell targeting ends.
            SpellRangeTilesForCharacter.Clear();
            QuadTreePresentationList.SpellOverlayLayer.Clear();
            if (IsSelectingSpellTarget)
            {
                // Scans a square of side 2 * MaxRange + 1 centred on the hero. A MaxRange of 2
                // tests 25 cells, and a MaxRange of 0 tests only the hero's own cell.
                SpecialPowerComponent spComponent = SpellLookingForTarget.Object.GetComponent<SpecialPowerComponent>();
                int rangeMin = -spComponent.MaxRange;
                int rangeMax = spComponent.MaxRange;
                for (int y = rangeMin; y <= rangeMax; y++)
                {
                    for (int x = rangeMin; x <= rangeMax; x++)
                    {
                        GridCell current = new GridCell(AppData.Session.HeroTurnRef.Position.X + x, AppData.Session.HeroTurnRef.Position.Y + y);

                        // Only explored cells with a walkable floor count as in range. Unexplored
                        // or floorless cells inside the square leave gaps that the outline below
                        // draws around.
                        if (AppSupportFunctions.HasWalkableFloor(current, active.MapAreaRef) == false)
                        {
                            continue;
                        }
                        if (AppSupportFunctions.IsTileExplored(active.MapAreaRef, current) == false) continue;

                        SpellRangeTilesForCharacter.Add(current);
                    }
                }
                // Draws an outline rather than a filled area. Each in-range cell gets one edge
                // piece for every side whose neighbour is out of range or is a wall or closed
                // door. Cells with all four neighbours in range are skipped.
                int countOverlays = 0;
                for (int c = 0; c < SpellRangeTilesForCharacter.Count; c++)
                {
                    GridCell cell = SpellRangeTilesForCharacter[c];

                    GridCell walkLeft = new GridCell(cell.X - 1, cell.Y);
                    GridCell walkRight = new GridCell(cell.X + 1, cell.Y);
                    GridCell walkUp = new GridCell(cell.X, cell.Y - 1);
                    GridCell walkDown = new GridCell(cell.X, cell.Y + 1);

                    // Contains on a list compares GridCell values, so the test depends on GridCell
                    // equality and on the list holding each cell once. The scan above adds each
                    // cell exactly once.
                    bool hasLeftWalkableSpace = SpellRangeTilesForCharacter.Contains(walkLeft);
                    bool hasRightWalkableSpace = SpellRangeTilesForCharacter.Contains(walkRight);
                    bool hasUpWalkableSpace = SpellRangeTilesForCharacter.Contains(walkUp);
                    bool hasDownWalkableSpace = SpellRangeTilesForCharacter.Contains(walkDown);

                    if (hasLeftWalkableSpace && hasRightWalkableSpace && hasUpWalkableSpace && hasDownWalkableSpace)
                    {
                        continue;
                    }

                    // Texture coordinate slots 0 to 3 give the left, right, up and down edge
                    // pieces. The piece is placed at the cell's pixel origin, cell index times
                    // grid size.
                    if (hasLeftWalkableSpace == false || AppSupportFunctions.IsTileWallOrClosedDoorBlocker(walkLeft, active.MapAreaRef) == true)
                    {
                        MapControl.SpellOverlays[countOverlays].TextureRef= MapControl.SpellOverlayTextures;
                        MapControl.SpellOverlays[countOverlays].TexCoordX = MapControl.MovementOverlayTextureCoordinates[0].X;
                        MapControl.SpellOverlays[countOverlays].TexCoordY = MapControl.MovementOverlayTextureCoordinates[0].Y;
                        MapControl.SpellOverlays[countOverlays].TexCoordZ = MapControl.MovementOverlayTextureCoordinates[0].EndX;
                        MapControl.SpellOverlays[countOverlays].TexCoordW = MapControl.MovementOverlayTextureCoordinates[0].EndY;
                        MapControl.SpellOverlays[countOverlays].Visible = true;
                        MapControl.SpellOverlays[countOverlays].Opacity = 0.5f;
                        MapControl.SpellOverlays[countOverlays].X = cell.X * AppConstants.GridWidth;
                        MapControl.SpellOverlays[countOverlays].Y = cell.Y * AppConstants.GridHeight;
                        QuadTreePresentationList.SpellOverlayLayer.Add(MapControl.SpellOverlays[countOverlays]);
                        countOverlays++;
                        // SpellOverlays is a fixed pool of presenters. When every one is used, the
                        // loop stops and the remaining edges are not drawn for this call.
                        if (countOverlays >= MapControl.SpellOverlays.Length) break;
                    }
                    if (hasRightWalkableSpace == false || AppSupportFunctions.IsTileWallOrClosedDoorBlocker(walkRight, active.MapAreaRef) == true)
                    {
                        MapControl.SpellOverlays[countOverlays].TextureRef = MapControl.SpellOverlayTextures;
                        MapControl.SpellOverlays[countOverlays].TexCoordX = MapControl.MovementOverlayTextureCoordinates[1].X;
                        MapControl.SpellOverlays[countOverlays].TexCoordY = MapControl.MovementOverlayTextureCoordinates[1].Y;
                        MapControl.SpellOverlays[countOverlays].TexCoordZ = MapControl.MovementOverlayTextureCoordinates[1].EndX;
                        MapControl.SpellOverlays[countOverlays].TexCoordW = MapControl.MovementOverlayTextureCoordinates[1].EndY;
                        MapControl.SpellOverlays[countOverlays].Visible = true;
                        MapControl.SpellOverlays[countOverlays].Opacity = 0.5f;
                        MapControl.SpellOverlays[countOverlays].X = cell.X * AppConstants.GridWidth;
                        MapControl.SpellOverlays[countOverlays].Y = cell.Y * AppConstants.GridHeight;
                        QuadTreePresentationList.SpellOverlayLayer.Add(MapControl.SpellOverlays[countOverlays]);
                        countOverlays++;
                        if (countOverlays >= MapControl.SpellOverlays.Length) break;
                    }
                    if (hasUpWalkableSpace == false || AppSupportFunctions.IsTileWallOrClosedDoorBlocker(walkUp, active.MapAreaRef) == true)
                    {
                        MapControl.SpellOverlays[countOverlays].TextureRef = MapControl.SpellOverlayTextures;
                        MapControl.SpellOverlays[countOverlays].TexCoordX = MapControl.MovementOverlayTextureCoordinates[2].X;
                        MapControl.SpellOverlays[countOverlays].TexCoordY = MapControl.MovementOverlayTextureCoordinates[2].Y;
                        MapControl.SpellOverlays[countOverlays].TexCoordZ = MapControl.MovementOverlayTextureCoordinates[2].EndX;
                        MapControl.SpellOverlays[countOverlays].TexCoordW = MapControl.MovementOverlayTextureCoordinates[2].EndY;
                        MapControl.SpellOverlays[countOverlays].Visible = true;
                        MapControl.SpellOverlays[countOverlays].Opacity = 0.5f;
                        MapControl.SpellOverlays[countOverlays].X = cell.X * AppConstants.GridWidth;
                        MapControl.SpellOverlays[countOverlays].Y = cell.Y * AppConstants.GridHeight;
                        QuadTreePresentationList.SpellOverlayLayer.Add(MapControl.SpellOverlays[countOverlays]);
                        countOverlays++;
                        if (countOverlays >= MapControl.SpellOverlays.Length) break;
                    }
                    if (hasDownWalkableSpace == false || AppSupportFunctions.IsTileWallOrClosedDoorBlocker(walkDown, active.MapAreaRef) == true)
                    {
                        MapControl.SpellOverlays[countOverlays].TextureRef = MapControl.SpellOverlayTextures;
                        MapControl.SpellOverlays[countOverlays].TexCoordX = MapControl.MovementOverlayTextureCoordinates[3].X;
                        MapControl.SpellOverlays[countOverlays].TexCoordY = MapControl.MovementOverlayTextureCoordinates[3].Y;
                        MapControl.SpellOverlays[countOverlays].TexCoordZ = MapControl.MovementOverlayTextureCoordinates[3].EndX;
                        MapControl.SpellOverlays[countOverlays].TexCoordW = MapControl.MovementOverlayTextureCoordinates[3].EndY;
                        MapControl.SpellOverlays[countOverlays].Visible = true;
                        MapControl.SpellOverlays[countOverlays].Opacity = 0.5f;
                        MapControl.SpellOverlays[countOverlays].X = cell.X * AppConstants.GridWidth;
                        MapControl.SpellOverlays[countOverlays].Y = cell.Y * AppConstants.GridHeight;
                        QuadTreePresentationList.SpellOverlayLayer.Add(MapControl.SpellOverlays[countOverlays]);
                        countOverlays++;
                        if (countOverlays >= MapControl.SpellOverlays.Length) break;
                    }

                }
                // The pulse overrides the 0.5 opacity set above and maps 0..1 to 0.2..1.0. At a
                // pulse of 0.5 the outline is drawn at 0.6.
                for (int c = 0; c < QuadTreePresentationList.SpellOverlayLayer.Count; c++)
                {
                    MapobjectPresentator presenter = QuadTreePresentationList.SpellOverlayLayer[c];
                    presenter.CalculateFinalDrawCoordinates(scale, w, h);
                    presenter.Opacity = ((float)this.ActiveUnitAlphaAnimation * 0.8f) + 0.2f;
                }
            }
            #endregion

            // The glow follows ActiveMapObject, which may differ from HeroTurnRef, and is shown
            // only for a living object on an explored tile.
            if (AppData.Session.Data.ActiveMapObject != null && AppData.Session.Data.ActiveMapObject.MapAreaRef != null &&
				AppData.Session.Data.ActiveMapObject.IsDead == false &&
				AppSupportFunctions.IsTileExplored(AppData.Session.Data.ActiveMapObject.MapAreaRef, AppData.Session.Data.ActiveMapObject.Position))
            {            
				bool showGlow = false;
				if (!showGlow)
				{
					MapControl.UnitTurnGlowImage.Opacity = 0.9f;
					// The glow covers the object's whole footprint. A 2 by 2 object gets a glow
					// two grid cells wide and two high, placed at its visual position rather than
					// its grid cell.
					MapControl.UnitTurnGlowImage.Width = AppData.Session.Data.ActiveMapObject.Size.X * AppConstants.GridWidth;
					MapControl.UnitTurnGlowImage.Height = AppData.Session.Data.ActiveMapObject.Size.Y * AppConstants.GridHeight;
                    MapControl.UnitTurnGlowImage.Visibility = Visibility.Visible;
                    Canvas.SetLeft(MapControl.UnitTurnGlowImage, AppData.Session.Data.ActiveMapObject.VisualPosition.X);
                    Canvas.SetTop(MapControl.UnitTurnGlowImage, AppData.Session.Data.ActiveMapObject.VisualPosition.Y);
				}

			}

			#region movement path dot
            // Path dots stay valid only while the same object stands where the dotted path
            // started. A different active object, no active object or any move from the start
            // point hides and discards them.
            if (QuadTreePresentationList.MovementOverlayLayerDots.Count > 0)
            {
                if (AppData.Session.Data.ActiveMapObject == null
                  || DotPathTraveller != AppData.Session.Data.ActiveMapObject
                  || DotPathStartPoint != AppData.Session.Data.ActiveMapObject.Position)
                {
                    for (int c = 0; c < QuadTreePresentationList.MovementOverlayLayerDots.Count; c++) QuadTreePresentationList.MovementOverlayLayerDots[c].Visible = false;
                    QuadTreePresentationList.MovementOverlayLayerDots.Clear();
                }
            }
			#endregion

			int pathIndex = 0;

			#region walking overlay2
			{
				MapObject mapObject = AppData.Session.Data.ActiveMapObject;
				// The walkable outline is built only for a hero with actions left, in the default
				// game state, while no spell target is being chosen. In every other case the else
				// branch clears it and drops the cache.
				if (
						!IsSelectingSpellTarget &&
						mapObject != null &&
						mapObject.ActionsRemaining > 0 &&
						mapObject.CharacterType == CharacterTypeId.Hero &&
					(AppData.Session.State == InGameStateId.None)
					)
				{
					// The move budget is both the scan radius and the path length limit. With 3
					// moves and 2 pooled points it is 5, so an 11 by 11 square of 121 cells is
					// scanned.
					int movementPath = mapObject.MovesRemaining + mapObject.MovementPoolRemaining;

					MapArea currentMap = mapObject.MapAreaRef;
					// The cached walkable set stays valid while the same object stands on the same
					// cell with the same budget. Any change discards the layer, the pending queue
					// and the found tiles. A disabled ShowPathRadius setting also discards them on
					// every call.
					if (LastMapObjectCheckForWalking != mapObject
						|| LastMovementPathCountForWalking != movementPath
						|| LastGridCellCheckedForWalking != mapObject.Position
						|| !AppData.Settings.IsEnabled(GameSettingsOptionId.ShowPathRadius)
						)
					{
						QuadTreePresentationList.MovementOverlayLayer.Clear();
						ListOfCellsToTestForWalkablePath.Clear();

						WalkableTilesForCharacter.Clear();
					}
					int countOfWalkableTiles = 0;

					// This scan serves two purposes. On every call it highlights interesting
					// objects within the move radius, and on a cache miss it queues candidate
					// cells for path testing.
					for (int y = -movementPath; y <= movementPath; y++)
					{
						for (int x = -movementPath; x <= movementPath; x++)
						{
							GridCell current = mapObject.Position + new GridCell(x, y);

							if (AppSupportFunctions.IsTileExplored(currentMap, current) == false)	continue;

							int relMapIndex = AppHelpers.GetSingleMapRelativeIndex(current, currentMap);
							if (AppHelpers.IsMapIndexWithinBounds(relMapIndex, currentMap))
							{
								// Tiles holds one list of objects per cell, indexed by the
								// map-relative index checked just above. Hidden objects are
								// ignored for highlighting.
								List<MapObject> objsOnTile = currentMap.Tiles[relMapIndex];
								for (int cOn = 0; cOn < objsOnTile.Count; cOn++)
								{
									if (objsOnTile[cOn].IsHidden) continue;

									if (objsOnTile[cOn].Type == MapObjectType.Character &&
											objsOnTile[cOn].IsDead == false &&
											AppSupportFunctions.AreEnemies(objsOnTile[cOn], mapObject))
									{
									    // Enemies are marked red with their name shown. Charmed
									    // enemies are marked green instead, and blinded ones grey.
									    System.Windows.Controls.Color color = System.Windows.Controls.Color.FromArgb(225, 255, 0, 0);
										if (objsOnTile[cOn].IsCharmedThisTurn) color = System.Windows.Controls.Color.FromArgb(225, 0, 255, 0);
										else if (objsOnTile[cOn].IsBlindedThisTurn) color = System.Windows.Controls.Color.FromArgb(225, 128, 128, 128);

										if (HighlightObjectPool.Count > 0)
										{
											HighlightObjectPool[HighlightObjectPool.Count - 1].MapObject = objsOnTile[cOn];
											HighlightObjectPool[HighlightObjectPool.Count - 1].Color = color;
											HighlightObjectPool[HighlightObjectPool.Count - 1].ShowName = true;
										}

										AddHighlightObject(objsOnTile[cOn], color, true);
									}

									// Interactables are marked orange. Only activatable pickups
									// show their name. Doors, chests, searchables, breakables,
									// triggers and traps are marked only until they are opened,
									// searched, broken, triggered or disarmed.
									if (objsOnTile[cOn].Type == MapObjectType.ActivatePickup)
									{
										AddHighlightObject(objsOnTile[cOn], System.Windows.Controls.Color.FromArgb(225, 255, 128, 0), true);
									}

									if (objsOnTile[cOn].Type == MapObjectType.Pickup) AddHighlightObject(objsOnTile[cOn], System.Windows.Controls.Color.FromArgb(225, 255, 128, 0), false);
									if (objsOnTile[cOn].Type == MapObjectType.Stairs || 
										objsOnTile[cOn].Type == MapObjectType.StairsVillage) AddHighlightObject(objsOnTile[cOn], System.Windows.Controls.Color.FromArgb(225, 255, 128, 0), false);
									if (objsOnTile[cOn].Type == MapObjectType.Teleporter) AddHighlightObject(objsOnTile[cOn], System.Windows.Controls.Color.FromArgb(225, 255, 128, 0), false);
									if ((objsOnTile[cOn].Type == MapObjectType.Door ||
										objsOnTile[cOn].Type == MapObjectType.Chest)
										&& !objsOnTile[cOn].IsOpen) AddHighlightObject(objsOnTile[cOn], System.Windows.Controls.Color.FromArgb(225, 255, 128, 0), false);
									if (objsOnTile[cOn].Type == MapObjectType.Searchable && !objsOnTile[cOn].HasSearched) AddHighlightObject(objsOnTile[cOn], System.Windows.Controls.Color.FromArgb(225, 255, 128, 0), false);
									// Interactable objects are marked only when the active unit
									// stands on the cell they must be used from, which is not
									// necessarily a cell inside the scan.
									if (objsOnTile[cOn].IsInteract && objsOnTile[cOn].InteractFrom == active.Position)
									{
                                        AddHighlightObject(objsOnTile[cOn], System.Windows.Controls.Color.FromArgb(225, 255, 128, 0), false);     
									}
									if (objsOnTile[cOn].Type == MapObjectType.BreakableTreasure && !objsOnTile[cOn].IsBroken) AddHighlightObject(objsOnTile[cOn], System.Windows.Controls.Color.FromArgb(200, 255, 128, 0), false);
									if (objsOnTile[cOn].Type == MapObjectType.Trigger && !objsOnTile[cOn].HasTriggered) AddHighlightObject(objsOnTile[cOn], System.Windows.Controls.Color.FromArgb(200, 255, 128, 0), false);
									if (objsOnTile[cOn].Type == MapObjectType.ItemTrigger && !objsOnTile[cOn].HasTriggered) AddHighlightObject(objsOnTile[cOn], System.Windows.Controls.Color.FromArgb(200, 255, 128, 0), false);
									if (objsOnTile[cOn].Type == MapObjectType.Trap && !objsOnTile[cOn].IsDisarmed) AddHighlightObject(objsOnTile[cOn], System.Windows.Controls.Color.FromArgb(200, 255, 0, 0), false);
								}
							}

							// Uses the same cache test as above, without the setting check. Once
							// the Last fields are updated below, later calls with an unchanged
							// unit, cell and budget queue nothing new.
							if ((LastMapObjectCheckForWalking != mapObject ||
								LastMovementPathCountForWalking != movementPath ||
								LastGridCellCheckedForWalking != mapObject.Position)
								&& !WalkableTilesForCharacter.Contains(current))
							{
								// Cells blocked for pathing are never queued, so they can only
								// join the walkable set as intermediate steps of another cell's
								// path.
								if (!AppSupportFunctions.IsTilePathBlocked(AppData.Session.Data.ActiveMapObject.MapAreaRef, current, true))
								{
									ListOfCellsToTestForWalkablePath.Add(current);
								}
							}
						}
					}

					// Runs at most five A* searches per call, taking cells from the end of the
					// queue. This spreads a large radius over several calls. A 121-cell queue
					// needs about 25 calls to drain.
					for (pathIndex = 0; pathIndex < 5; pathIndex++)
					{
						if (ListOfCellsToTestForWalkablePath.Count == 0)
						{
							break;
						}
						GridCell current = ListOfCellsToTestForWalkablePath[ListOfCellsToTestForWalkablePath.Count - 1];
						ListOfCellsToTestForWalkablePath.RemoveAt(ListOfCellsToTestForWalkablePath.Count - 1);

						List<PathFinderNode> paths;
						if (AppSupportFunctions.FindAStarPathBetweenTiles(AppData.Session.Data.ActiveMapObject.MapAreaRef, 
                                AppData.Session.Data.ActiveMapObject, AppData.Session.Data.ActiveMapObject.Position, current, false, 
							AppData.Session.Data.ActiveMapObject.MovesRemaining + AppData.Session.Data.ActiveMapObject.MovementPoolRemaining, false, out paths, true) == FunctionResultId.Succesfull)
						{
							// Counts successful searches only. The path must still fit the budget
							// below before its cells are added.
							++countOfWalkableTiles;

                            // Treats the node count minus one as the number of steps. With a
                            // budget of 4, a 6-node path is 5 steps and is rejected even though
                            // the search succeeded.
                            if (paths.Count - 1 <= AppData.Session.Data.ActiveMapObject.MovesRemaining + AppData.Session.Data.ActiveMapObject.MovementPoolRemaining)
                            {
                                for (int i = 0; i < paths.Count; i++)
                                {
                                    // Path nodes are relative to the map, so the map origin is
                                    // added. A node at (3, 5) on a map at (100, 40) becomes cell
                                    // (103, 45).
                                    GridCell gridCell = new GridCell(currentMap.X + paths[i].X, currentMap.Y + paths[i].Y);
                                    if (!WalkableTilesForCharacter.Contains(gridCell)) WalkableTilesForCharacter.Add(gridCell);
                                }
                            }
						}
					}

					// These three fields form the cache key checked above. Storing them after
					// queueing makes the next call with the same unit, cell and budget keep
					// draining the queue instead of rebuilding it.
					LastMapObjectCheckForWalking = mapObject;
					LastGridCellCheckedForWalking = mapObject.Position;
					LastMovementPathCountForWalking = movementPath;

					// The outline is drawn only after the queue is empty, so it appears all at
					// once rather than growing over several calls.
					if (ListOfCellsToTestForWalkablePath.Count == 0 && AppData.Settings.IsEnabled(GameSettingsOptionId.ShowPathRadius))
					{
						// Adds the unit's own cell so the outline closes around it, but only when
						// some walkable cell was found. A unit that cannot move gets no outline.
						if (!WalkableTilesForCharacter.Contains(mapObject.Position) && WalkableTilesForCharacter.Count > 0) WalkableTilesForCharacter.Add(mapObject.Position);

						int countOfWalkableOverlays = 0;
						for (int c = 0; c < WalkableTilesForCharacter.Count; c++)
						{
							GridCell cell = WalkableTilesForCharacter[c];

							GridCell walkLeft = new GridCell(cell.X - 1, cell.Y);
							GridCell walkRight = new GridCell(cell.X + 1, cell.Y);
							GridCell walkUp = new GridCell(cell.X, cell.Y - 1);
							GridCell walkDown = new GridCell(cell.X, cell.Y + 1);

							bool hasLeftWalkableSpace = WalkableTilesForCharacter.Contains(walkLeft);
							bool hasRightWalkableSpace = WalkableTilesForCharacter.Contains(walkRight);
							bool hasUpWalkableSpace = WalkableTilesForCharacter.Contains(walkUp);
							bool hasDownWalkableSpace = WalkableTilesForCharacter.Contains(walkDown);

							if (hasLeftWalkableSpace && hasRightWalkableSpace && hasUpWalkableSpace && hasDownWalkableSpace)
							{
								continue;
							}

							// Unlike the spell outline, only neighbours outside the set produce
							// edges. Walls are excluded earlier, because path-blocked cells never
							// enter the set as targets.
							if (hasLeftWalkableSpace == false)
							{
								MapControl.MovementOverlays[countOfWalkableOverlays].TextureRef= MapControl.MovementOverlayTextures;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordX = MapControl.MovementOverlayTextureCoordinates[0].X;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordY = MapControl.MovementOverlayTextureCoordinates[0].Y;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordZ = MapControl.MovementOverlayTextureCoordinates[0].EndX;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordW = MapControl.MovementOverlayTextureCoordinates[0].EndY;
                                MapControl.MovementOverlays[countOfWalkableOverlays].Visible = true;
								MapControl.MovementOverlays[countOfWalkableOverlays].Opacity = 0.5f;
								MapControl.MovementOverlays[countOfWalkableOverlays].X = cell.X * AppConstants.GridWidth;
								MapControl.MovementOverlays[countOfWalkableOverlays].Y = cell.Y * AppConstants.GridHeight;
                                QuadTreePresentationList.MovementOverlayLayer.Add(MapControl.MovementOverlays[countOfWalkableOverlays]);
                                countOfWalkableOverlays++;
								// MovementOverlays is a fixed pool. When it runs out, outlining
								// stops for the rest of the set.
								if (countOfWalkableOverlays >= MapControl.MovementOverlays.Length) break;
							}
							if (hasRightWalkableSpace == false)
							{
								MapControl.MovementOverlays[countOfWalkableOverlays].TextureRef = MapControl.MovementOverlayTextures;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordX = MapControl.MovementOverlayTextureCoordinates[1].X;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordY = MapControl.MovementOverlayTextureCoordinates[1].Y;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordZ = MapControl.MovementOverlayTextureCoordinates[1].EndX;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordW = MapControl.MovementOverlayTextureCoordinates[1].EndY;
								MapControl.MovementOverlays[countOfWalkableOverlays].Visible = true;
								MapControl.MovementOverlays[countOfWalkableOverlays].Opacity = 0.5f;
								MapControl.MovementOverlays[countOfWalkableOverlays].X = cell.X * AppConstants.GridWidth;
								MapControl.MovementOverlays[countOfWalkableOverlays].Y = cell.Y * AppConstants.GridHeight;
                                QuadTreePresentationList.MovementOverlayLayer.Add(MapControl.MovementOverlays[countOfWalkableOverlays]);
                                countOfWalkableOverlays++;
								if (countOfWalkableOverlays >= MapControl.MovementOverlays.Length) break;
							}
							if (hasUpWalkableSpace == false)
							{
								MapControl.MovementOverlays[countOfWalkableOverlays].TextureRef = MapControl.MovementOverlayTextures;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordX = MapControl.MovementOverlayTextureCoordinates[2].X;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordY = MapControl.MovementOverlayTextureCoordinates[2].Y;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordZ = MapControl.MovementOverlayTextureCoordinates[2].EndX;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordW = MapControl.MovementOverlayTextureCoordinates[2].EndY;
								MapControl.MovementOverlays[countOfWalkableOverlays].Visible = true;
								MapControl.MovementOverlays[countOfWalkableOverlays].Opacity = 0.5f;
								MapControl.MovementOverlays[countOfWalkableOverlays].X = cell.X * AppConstants.GridWidth;
								MapControl.MovementOverlays[countOfWalkableOverlays].Y = cell.Y * AppConstants.GridHeight;
                                QuadTreePresentationList.MovementOverlayLayer.Add(MapControl.MovementOverlays[countOfWalkableOverlays]);
                                countOfWalkableOverlays++;
								if (countOfWalkableOverlays >= MapControl.MovementOverlays.Length) break;
							}
							if (hasDownWalkableSpace == false)
							{
								MapControl.MovementOverlays[countOfWalkableOverlays].TextureRef = MapControl.MovementOverlayTextures;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordX = MapControl.MovementOverlayTextureCoordinates[3].X;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordY = MapControl.MovementOverlayTextureCoordinates[3].Y;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordZ = MapControl.MovementOverlayTextureCoordinates[3].EndX;
								MapControl.MovementOverlays[countOfWalkableOverlays].TexCoordW = MapControl.MovementOverlayTextureCoordinates[3].EndY;
								MapControl.MovementOverlays[countOfWalkableOverlays].Visible = true;
								MapControl.MovementOverlays[countOfWalkableOverlays].Opacity = 0.5f;
								MapControl.MovementOverlays[countOfWalkableOverlays].X = cell.X * AppConstants.GridWidth;
								MapControl.MovementOverlays[countOfWalkableOverlays].Y = cell.Y * AppConstants.GridHeight;
                                QuadTreePresentationList.MovementOverlayLayer.Add(MapControl.MovementOverlays[countOfWalkableOverlays]);
                                countOfWalkableOverlays++;
								if (countOfWalkableOverlays >= MapControl.MovementOverlays.Length) break;
							}

						}
						// The found tiles are cleared once drawn. The presenters stay in
						// MovementOverlayLayer until a cache miss clears that layer, so the
						// outline persists while the unit waits.
						WalkableTilesForCharacter.Clear();
					}
				}
				else
				{
					QuadTreePresentationList.MovementOverlayLayer.Clear();					
					// A null last object fails the cache test on the next qualifying call, which
					// forces a full rebuild.
					LastMapObjectCheckForWalking = null;
				}
			}
			#endregion

			// Dead heroes are always marked green without a name bar, whatever the other overlays
			// show.
			for (int c = 0; c < AppData.Session.HeroRefs.Count; c++)
			{
                if (AppData.Session.HeroRefs[c].IsDead)
                {
                    AddHighlightObject(AppData.Session.HeroRefs[c], System.Windows.Controls.Color.FromArgb(200, 0, 255, 0), false);
                }
			}
            Vector2 scroll = System.Windows.App.Singleton.MainPage.GameControl.MapControl.MapScrolling;

            // Draw coordinates of movement overlays are recomputed on every call, including ones
            // kept from an earlier call, so they follow the current scale and back buffer size.
            for (int c = 0; c < QuadTreePresentationList.MovementOverlayLayer.Count; c++)
            {
                MapobjectPresentator presenter = QuadTreePresentationList.MovementOverlayLayer[c];
                presenter.CalculateFinalDrawCoordinates(scale, w, h);
            }

            // The active unit is pulsed only when it is not among the selected heroes. The alpha
            // follows the pulse, so a pulse of 0.5 gives byte 127. Monsters are red, and in
            // multiplayer the local player's own hero uses the sky blue colour.
            if (AppData.Session.Data.ActiveMapObject != null && !AppData.Session.Data.SelectedHeroes.Contains(AppData.Session.Data.ActiveMapObject))
            {
                System.Windows.Controls.Color color = System.Windows.Controls.Color.FromArgb((byte)(this.ActiveUnitAlphaAnimation * 255.0f), 0, 255, 0);
                if (AppData.Session.Data.ActiveMapObject.CharacterType == CharacterTypeId.Monster) color = System.Windows.Controls.Color.FromArgb((byte)(this.ActiveUnitAlphaAnimation * 255.0f), 255, 0, 0);
                if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer && AppData.Session.Data.ActiveMapObject == AppData.Session.HeroRefs[(int)AppData.NetworkScript.MyPlayer.PlayerIndex])
                {
                    color = System.Windows.Controls.Color.FromArgb((byte)(this.ActiveUnitAlphaAnimation * 255.0f), 
                        (byte)QuadTreePresentationList.SkyBlueMultiplayerColorOnly.R,
                        (byte)QuadTreePresentationList.SkyBlueMultiplayerColorOnly.G, 
                        (byte)QuadTreePresentationList.SkyBlueMultiplayerColorOnly.B);
                }
                AddHighlightObject(AppData.Session.Data.ActiveMapObject, color, true);
            }

            // All highlighted presenters share the one HighlightEffect instance. Each object's own
            // colour is also stored in HighlightedColor.
            for (int c = 0; c < NewHighlightedMapObjects.Count; c++)
			{
                MapobjectPresentator presenter = NewHighlightedMapObjects[c].MapObject.Presentator;
                HighlightEffect.Color = NewHighlightedMapObjects[c].Color;
                presenter.Effect = HighlightEffect;
                presenter.IsHighlighted = true;
                presenter.HighlightedColor = NewHighlightedMapObjects[c].Color;
                NewHighlightedMapObjects[c].MapObject.IsNameBarVisible = NewHighlightedMapObjects[c].ShowName;
			}
			if (NewHighlightedMapObjects.Count > 0)
			{
				// Records this call's entries so the next call can clear their effects. They also
				// return to the pool at the start of that call.
				LastHighlightedMapObjects.AddRange(NewHighlightedMapObjects);
			}
		}
        /// <summary>
        /// Takes the last entry from the pool, fills it and moves it to the new-highlight list.
        /// When the pool is empty the request is dropped silently, so the pool size caps how many
        /// objects can be highlighted per call.
        /// </summary>
        private void AddHighlightObject(MapObject mapObject, System.Windows.Controls.Color color, bool showName)
        {
            if (HighlightObjectPool.Count > 0)
            {
                HighlightObjectPool[HighlightObjectPool.Count - 1].MapObject = mapObject;
                HighlightObjectPool[HighlightObjectPool.Count - 1].Color = color;
                HighlightObjectPool[HighlightObjectPool.Count - 1].ShowName = showName;

                NewHighlightedMapObjects.Add(HighlightObjectPool[HighlightObjectPool.Count - 1]);
                HighlightObjectPool.RemoveAt(HighlightObjectPool.Count - 1);
            }
        }
		/// <summary>
		/// Forces the next qualifying UpdateCursor call to rebuild the walkable area, because a
		/// null last object never matches the active one. The cached cell is left as it was.
		/// </summary>
		public void ResetLastMapObjectCheckedForWalking()
		{
			LastMapObjectCheckForWalking = null;
			LastMovementPathCountForWalking = 0;
		}
		public void ShowTip(string tipMessage)
		{
		}

        #endregion

        #region spell list
		/// <summary>
		/// Stacks the visible children of the encyclopedia canvas from top to bottom with 20 units
		/// between them. Each child is marked culled when it lies entirely off screen.
		/// </summary>
		private void UpdatePositionOfEncylcopediaItems()
		{
			float h = 0.0f;

			    h = AppMain.BackBufferHeight;

			int isNotCulledCount = 0;
			int isCulledCount = 0;
			// Layout starts 10 units down, moved by the scroll value. A scroll of -50 places the
			// first child at -40.
			float deltaY = 10.0f + EncyclopediaScrollValue;

			for (int c = 0; c < this.StackedEncylcopediaCanvas.Children.Count; c++)
			{
				// Collapsed children get no position and take up no space in the stack.
				if (this.StackedEncylcopediaCanvas.Children[c].Visibility == Visibility.Collapsed) continue;

				// Positions are kept in unscaled units and converted with ScaleFactorReverse when
				// stored. They are scaled back with ScaleFactor below before being compared with
				// the screen height.
				Canvas.SetTop(StackedEncylcopediaCanvas.Children[c], deltaY * App.Current.ScaleFactorReverse);

				float actualCenter = StackedEncylcopediaCanvas.Children[c].Top * App.Current.ScaleFactor;
				float s = (float)((FrameworkElement)StackedEncylcopediaCanvas.Children[c]).ActualHeight;
				// A child is culled when its top is at or below the back buffer height, or when
				// its bottom is above zero. For example, a 30-unit child at -40 ends at -10 and is
				// culled, and the next child then starts at -40 + 30 + 20 = 10.
				if ((actualCenter >= (h)) || (actualCenter + s < 0))
				{
					StackedEncylcopediaCanvas.Children[c].Culled = true;
					isCulledCount++;
				}
				else
				{
					StackedEncylcopediaCanvas.Children[c].Culled = false;
					isNotCulledCount++;
				}

				// The offset advances even for culled children, so scrolling keeps every child in
				// the same place in the stack.
				deltaY += (float)((FrameworkElement)StackedEncylcopediaCanvas.Children[c]).ActualHeight + 20.0f;
			}
		}
		#endregion
    }
}
