/*
 * Generates a random dungeon of linked rooms on a tile grid and turns it into map-object XML data.
 * BuildRandomDungeon clears the shared SingleTiles, TilesPerCell and AreaBoundingBoxes collections
 * and lays a fixed starting area. It then chains walled spaces: GenerateNextEnclosedSpace sizes
 * and places the next space and stores its floor rectangle in the NextEnclosedSpace fields, and
 * BuildEnclosedSpace draws that space, opens its entry and chooses the exit toward the one after.
 * Once the chain reaches depth zero, a fixed run of passes adds a secret door, attached side
 * rooms, wall cleanup, openings, jammed doors, furniture, treasure, monsters, a hand-built boss
 * complex, traps, scripts, torches and debris, each one testing cells that earlier passes filled.
 * ConvertToXmlDungeon then maps every tile object to an art id, rotation, position and script
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using DarkQuestSilverlight;

namespace AdventureEditor.RandomDungeonGenerators
{
    /// <summary>
    /// The tile lists, area boxes, Settings, Randomizer and the cell query helpers used below are
    /// not declared in this class; the constructor hands the randomizer and settings to the base
    /// class, and this class adds only the chain layout state.
    /// </summary>
    public class DungeonGeneratorLinkedRooms : RandomDungeonGeneratorBase
    {

        /// <summary>
        /// The four NextEnclosedSpace fields are the output of GenerateNextEnclosedSpace: the floor
        /// rectangle of the next space, without its one-cell wall ring. BuildEnclosedSpace reads
        /// them right after a successful call, and every later call overwrites them, failed ones
        /// included. They therefore stay valid only until the next GenerateNextEnclosedSpace call.
        /// </summary>
        int NextEnclosedSpaceX;
        int NextEnclosedSpaceY;
        int NextEnclosedSpaceWidth;
        int NextEnclosedSpaceHeight;

        /// <summary>
        /// Exit directions in the order they were taken, newest last. CalculateRandomDirection
        /// lowers the weight of any direction that matches one of the last three entries, which
        /// keeps the chain from running straight for long. BuildRandomDungeon clears it at the
        /// start of each build.
        /// </summary>
        List<DungeonGeneratorDirectionId> OrderOfExitDirections = new List<DungeonGeneratorDirectionId>();

        public DungeonGeneratorLinkedRooms(DarkQuestSilverlight.CustomRandom randomizer, RandomGeneratorSettings settings)
            : base(randomizer, settings)
        {

        }

        /// <summary>
        /// Removes every Floor object that shares a cell with a Wall object, so that such a cell
        /// exports only its wall. Both scans run over the whole SingleTiles list, so the work grows
        /// with the square of the tile count.
        /// </summary>
        void ClearFloorsUnderWalls()
        {

            // Matches are collected first and removed afterwards, because removing items inside
            // the nested loops would shift the indexes that both loops are walking.
            List<RandomDungeonTileObject> removeTiles = new List<RandomDungeonTileObject>();

            for (int i = 0; i < SingleTiles.Count; i++)
            {
                if (SingleTiles[i].Id == RandomFamilyTileId.Wall)
                {
                    for (int j = 0; j < SingleTiles.Count; j++)
                    {
                        if (SingleTiles[j].Id == RandomFamilyTileId.Floor)
                        {
                            if (SingleTiles[j].X == SingleTiles[i].X && SingleTiles[j].Y == SingleTiles[i].Y)
                            {
                                // If two walls share a cell, the same floor is added twice; the
                                // second Remove call then finds nothing and changes nothing.
                                removeTiles.Add(SingleTiles[j]);
                            }
                        }
                    }
                }
            }

            // Only SingleTiles is edited here; the walls themselves stay in place.
            for (int i = 0; i < removeTiles.Count; i++)
            {
                SingleTiles.Remove(removeTiles[i]);
            }
        }

        /// <summary>
        /// Chooses the exported art id for one tile object from its family, its specific id, its
        /// RoomDirection or the tile families next to it. As a side effect it may append
        /// RenderAngle or PixelOffset pairs to the given list, and for jammed doors it replaces the
        /// tile's ScriptRefs. A null result means the tile has no map object, and
        /// ConvertToXmlDungeon skips it.
        /// </summary>
        string GetXmlIdFromMapObject(RandomDungeonTileObject tile, List<XmlNameValuePair> pairs)
        {
            // Cases that depend on neighbours call HasTileTypeAt against the current tile set, so
            // the result depends on every pass that ran before export.
            switch (tile.Id)
            {
                case RandomFamilyTileId.SmallTable:
                    return "DungeonTable4Tile";

                case RandomFamilyTileId.WoodenChair:
                    return "WoodenChair";

                case RandomFamilyTileId.Bookshelf:
                    return "Bookshelf";

                case RandomFamilyTileId.SpearTrap:
                    return "Spear";

                case RandomFamilyTileId.BigTable:
                    return "Roundtable";

                // The chair's angle comes from RoomDirection: Left 0, Top 90, Right 180, Bottom
                // 270. This order differs from the one used for doors further down. A chair with
                // none of these four directions gets no RenderAngle pair.
                case RandomFamilyTileId.Chair:
                    {
                        if (tile.RoomDirection == DungeonGeneratorDirectionId.Top)
                        {
                            pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "90" });
                        }
                        else if (tile.RoomDirection == DungeonGeneratorDirectionId.Right)
                        {
                            pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "180" });
                        }
                        else if (tile.RoomDirection == DungeonGeneratorDirectionId.Bottom)
                        {
                            pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "270" });
                        }
                        else if (tile.RoomDirection == DungeonGeneratorDirectionId.Left)
                        {
                            pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "0" });
                        }
                        return "WoodenChair";
                    }

                case RandomFamilyTileId.SkeletonCorpse:
                    return "Skeleton4tile";

                case RandomFamilyTileId.LuckyStar:
                    return "StarReward";

                // The art id is the enum name of the specific id, so an OrcWarlord monster exports
                // as "OrcWarlord".
                case RandomFamilyTileId.Monster:

                    return tile.SpecificId.ToString();

                case RandomFamilyTileId.Barrel:
                    return "Barrel";

                // The chest turns by the first wall it finds, tested in the order Y + 1, X + 1, X
                // - 1, Y - 1. A chest with walls at both Y + 1 and X + 1 therefore gets angle 0.
                // With no neighbouring wall it exports with no angle.
                case RandomFamilyTileId.Chest:
                    {
                        if (HasTileTypeAt(tile.X, tile.Y + 1, RandomFamilyTileId.Wall))
                        {
                            pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "0" });
                        }
                        else if (HasTileTypeAt(tile.X + 1, tile.Y, RandomFamilyTileId.Wall))
                        {
                            pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "270" });
                        }
                        else if (HasTileTypeAt(tile.X - 1, tile.Y, RandomFamilyTileId.Wall))
                        {
                            pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "90" });
                        }
                        else if (HasTileTypeAt(tile.X, tile.Y - 1, RandomFamilyTileId.Wall))
                        {
                            pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "180" });
                        }
                        return "Chest2Tiles";
                    }
                // Every export draws a fresh rotation between 1 and 360 and a pixel offset between
                // -20 and 20 on each axis. Two exports of the same dungeon therefore place debris
                // differently, and these draws also advance the randomizer for everything after
                // them.
                case RandomFamilyTileId.Debris:
                    pairs.Add(new XmlNameValuePair("RenderAngle", RandomRange(1, 360).ToString()));

                    // The offset is written through GridCell's own ToString, so its text format is
                    // whatever that type produces.
                    pairs.Add(new XmlNameValuePair("PixelOffset", new GridCell(RandomRange(-20, 20), RandomRange(-20, 20)).ToString()));

                    return tile.SpecificId.ToString();

                case RandomFamilyTileId.TortureChamber:
                    return "TortureChamber";

                // The torch variant follows the first neighbouring Floor found, in the order X -
                // 1, Y - 1, X + 1, Y + 1, giving "Torch", "Torch90", "Torch180" and "Torch270".
                // With no floor beside it, the plain "Torch" is used.
                case RandomFamilyTileId.Torch:
                    {
                        if (HasTileTypeAt(tile.X - 1, tile.Y, RandomFamilyTileId.Floor))
                        {
                            return "Torch";
                        }
                        else if (HasTileTypeAt(tile.X, tile.Y - 1, RandomFamilyTileId.Floor))
                        {
                            return "Torch90";
                        }
                        else if (HasTileTypeAt(tile.X + 1, tile.Y, RandomFamilyTileId.Floor))
                        {
                            return "Torch180";
                        }
                        else if (HasTileTypeAt(tile.X, tile.Y + 1, RandomFamilyTileId.Floor))
                        {
                            return "Torch270";
                        }
                        else
                        {
                            return "Torch";
                        }
                    }

                // Door objects split by size: a 1 by 1 door always exports as "DoorNew3x2" with an
                // angle pair. A wider or taller one picks a double-door art id by direction alone
                // and gets no angle pair.
                case RandomFamilyTileId.Door:
                    {
                        if (tile.Width == 1 && tile.Height == 1)
                        {

                            // Jammed doors take their angle from the first neighbouring Floor
                            // rather than from RoomDirection, tested in the order Y + 1, X + 1, X
                            // - 1, Y - 1. Their script list is replaced with only "DoorJammed"
                            // during export, so any refs set earlier are dropped.
                            if (tile.SpecificId == RandomSpecificTileId.DoorJammed)
                            {

                                // This write changes the tile object itself, so
                                // ConvertToXmlDungeon's later check of ScriptRefs on the same tile
                                // already sees "DoorJammed".
                                tile.ScriptRefs = new List<string>();
                                tile.ScriptRefs.Add("DoorJammed");

                                if (HasTileTypeAt(tile.X, tile.Y + 1, RandomFamilyTileId.Floor))
                                {
                                    pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "0" });
                                }
                                else if (HasTileTypeAt(tile.X + 1, tile.Y, RandomFamilyTileId.Floor))
                                {
                                    pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "270" });
                                }
                                else if (HasTileTypeAt(tile.X - 1, tile.Y, RandomFamilyTileId.Floor))
                                {
                                    pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "90" });
                                }
                                else if (HasTileTypeAt(tile.X, tile.Y - 1, RandomFamilyTileId.Floor))
                                {
                                    pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "180" });
                                }
                            }
                            else
                            {
                                // Ordinary single doors map RoomDirection to angles as Top 0,
                                // Right 90, Bottom 180, Left 270. DoorFloor tiles use the same
                                // mapping, so a door and the floor under it line up.
                                if (tile.RoomDirection == DungeonGeneratorDirectionId.Top)
                                {
                                    pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "0" });
                                }
                                else if (tile.RoomDirection == DungeonGeneratorDirectionId.Right)
                                {
                                    pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "90" });
                                }
                                else if (tile.RoomDirection == DungeonGeneratorDirectionId.Bottom)
                                {
                                    pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "180" });
                                }
                                else if (tile.RoomDirection == DungeonGeneratorDirectionId.Left)
                                {
                                    pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "270" });
                                }
                            }

                            return "DoorNew3x2";
                        }
                        else
                        {
                            // Two-cell doors come from chain exits where CalculatedRandomDoorSize
                            // returned 2, and from the boss complex. Each direction has its own
                            // art id here.
                            if (tile.RoomDirection == DungeonGeneratorDirectionId.Top)
                            {
                                return "DoubleDoorWoodenV270";
                            }
                            else if (tile.RoomDirection == DungeonGeneratorDirectionId.Right)
                            {
                                return "DoubleDoorWooden";
                            }
                            else if (tile.RoomDirection == DungeonGeneratorDirectionId.Bottom)
                            {
                                return "DoubleDoorWoodenV90";
                            }
                            else if (tile.RoomDirection == DungeonGeneratorDirectionId.Left)
                            {
                                return "DoubleDoorWoodenH180";
                            }
                        }
                    }

                    // Reached only by a multi-cell door whose RoomDirection is none of the four
                    // directions; it falls through to the null result and is not exported.
                    break;

                case RandomFamilyTileId.StairsEntrance:

                    return "DungeonStairsEntranceNoVillage";

                case RandomFamilyTileId.StairsExit:

                    return "DungeonStairs";

                // Floors under doors carry the door's direction so the door-frame art can turn.
                // FloorPush1 marks the pressure plates from GenerateDoorTriggers. Every other
                // floor specific id exports as plain "DungeonFloor".
                case RandomFamilyTileId.Floor:

                    // ConvertToXmlDungeon adds a random TileIndex to every floor, including these
                    // special ones.
                    if (tile.SpecificId == RandomSpecificTileId.DoorFloor)
                    {
                        if (tile.RoomDirection == DungeonGeneratorDirectionId.Top)
                        {
                            pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "0" });
                        }
                        else if (tile.RoomDirection == DungeonGeneratorDirectionId.Right)
                        {
                            pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "90" });
                        }
                        else if (tile.RoomDirection == DungeonGeneratorDirectionId.Bottom)
                        {
                            pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "180" });
                        }
                        else if (tile.RoomDirection == DungeonGeneratorDirectionId.Left)
                        {
                            pairs.Add(new XmlNameValuePair { Name = "RenderAngle", Value = "270" });
                        }

                        return "DoorFloor";
                    }
                    else if (tile.SpecificId == RandomSpecificTileId.FloorPush1)
                    {
                        return "FloorPush1";
                    }
                    else
                    {
                        return "DungeonFloor";
                    }

                // Secret doors export as teleporters. The pair from
                // GenerateSecretDoorToBigBossRoom and BuildBigBossRoom name each other through
                // Name and LinkToObject.
                case RandomFamilyTileId.SecretDoor:
                    return "Teleporter";

                // The wall piece is chosen from its four neighbours plus one diagonal, where
                // "open" means Floor, StairsEntrance or StairsExit. The first match wins, so the
                // two-side tests must stay ahead of the one-side tests below them. Example: a wall
                // at (10,10) with open cells at (11,10), (10,9) and (11,9) gets
                // "DungeonWallNewSquares5".
                case RandomFamilyTileId.Wall:

                    // Pieces 5 to 8 need two open orthogonal sides and the open diagonal between
                    // them, tested in the order X+1/Y-1, X+1/Y+1, X-1/Y+1, X-1/Y-1.
                    if (HasTileTypeAt(tile.X + 1, tile.Y, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit) && HasTileTypeAt(tile.X, tile.Y - 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit) && HasTileTypeAt(tile.X + 1, tile.Y - 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit))
                    {
                        return "DungeonWallNewSquares5";
                    }

                    if (HasTileTypeAt(tile.X + 1, tile.Y, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit) && HasTileTypeAt(tile.X, tile.Y + 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit) && HasTileTypeAt(tile.X + 1, tile.Y + 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit))
                    {
                        return "DungeonWallNewSquares6";
                    }

                    if (HasTileTypeAt(tile.X - 1, tile.Y, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit) && HasTileTypeAt(tile.X, tile.Y + 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit) && HasTileTypeAt(tile.X - 1, tile.Y + 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit))
                    {
                        return "DungeonWallNewSquares7";
                    }

                    if (HasTileTypeAt(tile.X - 1, tile.Y, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit) && HasTileTypeAt(tile.X, tile.Y - 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit) && HasTileTypeAt(tile.X - 1, tile.Y - 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit))
                    {
                        return "DungeonWallNewSquares8";
                    }

                    // Pieces 9 to 12 need walls on two orthogonal sides and an open diagonal
                    // between them. This covers a wall cell whose only open neighbour is diagonal,
                    // which the single-side tests below would miss.
                    if (HasTileTypeAt(tile.X + 1, tile.Y, RandomFamilyTileId.Wall) && HasTileTypeAt(tile.X, tile.Y + 1, RandomFamilyTileId.Wall) && HasTileTypeAt(tile.X + 1, tile.Y + 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit))
                    {
                        return "DungeonWallNewSquares9";
                    }

                    if (HasTileTypeAt(tile.X - 1, tile.Y, RandomFamilyTileId.Wall) && HasTileTypeAt(tile.X, tile.Y + 1, RandomFamilyTileId.Wall) && HasTileTypeAt(tile.X - 1, tile.Y + 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit))
                    {
                        return "DungeonWallNewSquares10";
                    }

                    if (HasTileTypeAt(tile.X - 1, tile.Y, RandomFamilyTileId.Wall) && HasTileTypeAt(tile.X, tile.Y - 1, RandomFamilyTileId.Wall) && HasTileTypeAt(tile.X - 1, tile.Y - 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit))
                    {
                        return "DungeonWallNewSquares11";
                    }

                    if (HasTileTypeAt(tile.X + 1, tile.Y, RandomFamilyTileId.Wall) && HasTileTypeAt(tile.X, tile.Y - 1, RandomFamilyTileId.Wall) && HasTileTypeAt(tile.X + 1, tile.Y - 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit))
                    {
                        return "DungeonWallNewSquares12";
                    }

                    // Pieces 1 to 4 cover one open side, tested in the order X + 1, Y + 1, X - 1,
                    // Y - 1, so a wall open on both X + 1 and Y + 1 without an open diagonal gets
                    // piece 1.
                    if (HasTileTypeAt(tile.X + 1, tile.Y, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit))
                    {
                        return "DungeonWallNewSquares1";
                    }
                    else if (HasTileTypeAt(tile.X, tile.Y + 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit))
                    {
                        return "DungeonWallNewSquares2";
                    }
                    else if (HasTileTypeAt(tile.X - 1, tile.Y, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit))
                    {
                        return "DungeonWallNewSquares3";
                    }
                    else if (HasTileTypeAt(tile.X, tile.Y - 1, RandomFamilyTileId.Floor, RandomFamilyTileId.StairsEntrance, RandomFamilyTileId.StairsExit))
                    {
                        return "DungeonWallNewSquares4";
                    }

                    // A wall with no open neighbour at all, orthogonal or diagonal as tested
                    // above, gets no art and is left out of the export.
                    break;

                case RandomFamilyTileId.StartLocation:

                    return "StartLocation";
            }

            // Families with no case here, and the fall-through cases above, produce no map object.
            return null;
        }

        /// <summary>
        /// Builds one root XmlData whose Children hold one "MapObject" node per exportable tile, in
        /// SingleTiles order. Its pairs come in this order: pairs from GetXmlIdFromMapObject, then
        /// Name, Id, Position, an optional LinkToObject, a TileIndex for floors, and joined
        /// ScriptRefs. Dynamic variables go into a child node. Random TileIndex and debris draws
        /// make each call's output differ.
        /// </summary>
        public XmlData ConvertToXmlDungeon ()
        {
            XmlData data = new XmlData();

            for (int i = 0; i < SingleTiles.Count; i++)
            {
                XmlData mapObject = new XmlData();
                mapObject.Type = "MapObject";

                // The mapper writes straight into this node's NameValues, so rotation pairs come
                // before Name. Jammed doors also get their ScriptRefs set here, before the script
                // check further down reads them.
                string xmlId = GetXmlIdFromMapObject(SingleTiles[i], mapObject.NameValues);

                // No mapper case adds a pair and then returns null, so a skipped tile leaves no
                // stray pairs behind; the unused node is simply dropped.
                if (xmlId == null)
                {
                    continue;
                }

                mapObject.NameValues.Add(new XmlNameValuePair { Name = "Name", Value = SingleTiles[i].Name });

                mapObject.NameValues.Add(new XmlNameValuePair { Name = "Id", Value = xmlId });

                // Position is the tile's grid cell as "X,Y"; a tile at (63,59) writes "63,59".
                mapObject.NameValues.Add(new XmlNameValuePair { Name = "Position", Value = SingleTiles[i].X.ToString() + "," + SingleTiles[i].Y.ToString() });

                // Only the two secret doors of the boss link get LinkToObject in this code:
                // "bigBossMultiplayerDoor" and "bigBossRoomExitDoor" point at each other.
                if (SingleTiles[i].LinkToObject != null)
                {
                    mapObject.NameValues.Add(new XmlNameValuePair { Name = "LinkToObject", Value = SingleTiles[i].LinkToObject });
                }

                // The node is added before the remaining pairs are appended; it is the same
                // object, so those later pairs still end up in the output.
                data.Children.Add(mapObject);

                switch (SingleTiles[i].Id)
                {
                    case RandomFamilyTileId.Floor:

                        // Each floor gets a random texture cell drawn from two RandomRange(0, 3)
                        // calls, such as "2,0".
                        mapObject.NameValues.Add(new XmlNameValuePair { Name = "TileIndex", Value = RandomRange(0, 3) + "," + RandomRange(0, 3) });

                        break;
                }

                if (SingleTiles[i].ScriptRefs != null && SingleTiles[i].ScriptRefs.Count > 0)
                {
                    // Refs are joined with ", "; a chest with three refs writes
                    // "OpenChestManualDrops, DropMultiplayerChest, DropMultiplayerChest".
                    string combinedNames = SingleTiles[i].ScriptRefs[0];

                    for (int j = 1; j < SingleTiles[i].ScriptRefs.Count; j++)
                    {
                        combinedNames += ", " + SingleTiles[i].ScriptRefs[j];
                    }

                    mapObject.NameValues.Add(new XmlNameValuePair { Name = "ScriptRefs", Value = combinedNames });
                }

                // Only the pressure plates from GenerateDoorTriggers get dynamic variables in this
                // code, one "triggerDoorName" pair each.
                if (SingleTiles[i].DynamicVariables != null && SingleTiles[i].DynamicVariables.Count > 0)
                {
                    // All variables of one tile go into a single "ScriptDynamicVariable" child
                    // node, one name/value pair per variable.
                    XmlData scritDynamicVariables = new XmlData();
                    scritDynamicVariables.Type = "ScriptDynamicVariable";

                    for (int j = 0; j < SingleTiles[i].DynamicVariables.Count; j++)
                    {
                        scritDynamicVariables.NameValues.Add(new XmlNameValuePair(SingleTiles[i].DynamicVariables[j].Name, SingleTiles[i].DynamicVariables[j].Value));
                    }

                    mapObject.Children.Add(scritDynamicVariables);
                }

            }

            return data;

        }

        /// <summary>
        /// Returns false when the chain stalls before depth 0, and true after every pass has run.
        /// DungeonLength sets the chain length: with 3 the loop builds spaces at depths 3, 2, 1 and
        /// 0, four in all. Each GenerateNextEnclosedSpace call inside BuildEnclosedSpace uses the
        /// depth of the space being built, so the space built at depth k is sized by the rules for
        /// depth k + 1. With both flags set, the boss-sized space is built at depth 1 and the exit
        /// room at depth 0.
        /// </summary>
        public override bool BuildRandomDungeon()
        {
            base.BuildRandomDungeon();

            // All shared collections are emptied so that a second run on the same instance starts
            // from a blank grid and a blank direction history.
            OrderOfExitDirections.Clear();

            AreaBoundingBoxes.Clear();
            SingleTiles.Clear();
            TilesPerCell.Clear();

            int dungeonLength = Settings.DungeonLength;

            // The starting room's Right-facing exit is the entry of the first chain space.
            RandomDungeonLinkedRoomConnectionPoint nextConnectionPoint = BuildStartingRoom();

            nextConnectionPoint.DungeonDepth = 0;

            // Fills the NextEnclosedSpace fields for the first chain space, using the full
            // DungeonLength as its depth; the loop's first BuildEnclosedSpace reads them.
            GenerateNextEnclosedSpace(nextConnectionPoint, dungeonLength, true, false);

            while (dungeonLength >= 0)
            {
                // Each call consumes the fields filled by the previous successful
                // GenerateNextEnclosedSpace call and returns the exit that the following space
                // will enter through.
                nextConnectionPoint = BuildEnclosedSpace(nextConnectionPoint, NextEnclosedSpaceX, NextEnclosedSpaceY, NextEnclosedSpaceWidth, NextEnclosedSpaceHeight, dungeonLength, true, false);

                dungeonLength--;

                // A null result is expected only from the depth-0 space, when dungeonLength has
                // just become -1. Any earlier null means every allowed exit direction overlapped
                // existing areas, and the build gives up with a partly drawn grid.
                if (nextConnectionPoint == null && dungeonLength >= 0)
                {
                    return false;
                }
            }

            // These passes must run in this order. Attached rooms must exist before
            // GenerateDoorTriggers looks for doors flagged LeadsToAttachedRoom. Chests, barrels
            // and monsters, including the boss complex's, must be placed before GenerateScripts
            // gives them refs. Torches and debris come last so they land on what the earlier
            // passes left as floor.
            GenerateSecretDoorToBigBossRoom();
            GenerateAttachedRooms();
            ClearFloorsUnderWalls();
            RemoveUnncesaryWalls();
            GenerateDoorTriggers();
            GenerateLinkesBetweenAdjacentRooms();
            GenerateStuckDoors();
            GenerateFurniture();
            GenerateTreasures();
            GenerateMonsters();
            BuildBigBossRoom();
            GenerateTraps();
            GenerateScripts();
            GenerateDebris();

            return true;
        }

        /// <summary>
        /// Turns a Wall cell into a single Floor when neither horizontal neighbour is wall or void,
        /// or neither vertical neighbour is, that is, when the wall is open on two opposite sides.
        /// </summary>
        void RemoveInvalidObjects()
        {
            List<RandomDungeonTileObject> invalidObjects = new List<RandomDungeonTileObject>();

            for (int i = 0; i < SingleTiles.Count; i++)
            {
                // Every wall is tested against the grid as it stands before any change, because
                // conversions only happen in the second loop.
                if (SingleTiles[i].Id == RandomFamilyTileId.Wall)
                {
                    if (!HasWallOrVoidAt(SingleTiles[i].X - 1, SingleTiles[i].Y) && !HasWallOrVoidAt(SingleTiles[i].X + 1, SingleTiles[i].Y))
                    {
                        invalidObjects.Add(SingleTiles[i]);
                    }
                    else if (!HasWallOrVoidAt(SingleTiles[i].X, SingleTiles[i].Y - 1) && !HasWallOrVoidAt(SingleTiles[i].X, SingleTiles[i].Y + 1))
                    {
                        invalidObjects.Add(SingleTiles[i]);
                    }
                }
            }

            for (int i = 0; i < invalidObjects.Count; i++)
            {
                // The cell is cleared first so the new floor is the only object there.
                ClearTilesAt(invalidObjects[i].X, invalidObjects[i].Y, 1, 1);
                SetTilesAt(invalidObjects[i].X, invalidObjects[i].Y, 1, 1, RandomFamilyTileId.Floor);
            }
        }

        /// <summary>
        /// For each door, tested on all four sides, a single wall cell with empty floor just beyond
        /// it is turned into floor, and the door's specific id is reset to None. Example: a door at
        /// (10,5) with a wall at (11,5) and empty floor at (12,5) turns (11,5) into floor.
        /// </summary>
        void GenerateLinkesBetweenStuckDoorAnd1TileAwayRooms()
        {
            for (int i = 0; i < SingleTiles.Count; i++)
            {
                // A tile is skipped only when both hold: it is not a Door and its specific id is
                // not DoorJammed. Any tile with DoorJammed is therefore processed even if its
                // family differs.
                if (SingleTiles[i].Id != RandomFamilyTileId.Door && SingleTiles[i].SpecificId != RandomSpecificTileId.DoorJammed)
                {
                    continue;
                }

                if (HasTileTypeAt(SingleTiles[i].X + 1, SingleTiles[i].Y, RandomFamilyTileId.Wall) && HasEmptyFloorAt(SingleTiles[i].X + 2, SingleTiles[i].Y))
                {
                    // The four sides are independent checks, so one door can open up to four
                    // walls; resetting the id does not change the checks that follow.
                    SingleTiles[i].SpecificId = RandomSpecificTileId.None;

                    ClearTilesAt(SingleTiles[i].X + 1, SingleTiles[i].Y, 1, 1);
                    SetTilesAt(SingleTiles[i].X + 1, SingleTiles[i].Y, 1, 1, RandomFamilyTileId.Floor);
                }

                if (HasTileTypeAt(SingleTiles[i].X - 1, SingleTiles[i].Y, RandomFamilyTileId.Wall) && HasEmptyFloorAt(SingleTiles[i].X - 2, SingleTiles[i].Y))
                {
                    SingleTiles[i].SpecificId = RandomSpecificTileId.None;

                    ClearTilesAt(SingleTiles[i].X - 1, SingleTiles[i].Y, 1, 1);
                    SetTilesAt(SingleTiles[i].X - 1, SingleTiles[i].Y, 1, 1, RandomFamilyTileId.Floor);
                }

                if (HasTileTypeAt(SingleTiles[i].X, SingleTiles[i].Y + 1, RandomFamilyTileId.Wall) && HasEmptyFloorAt(SingleTiles[i].X, SingleTiles[i].Y + 2))
                {
                    SingleTiles[i].SpecificId = RandomSpecificTileId.None;

                    ClearTilesAt(SingleTiles[i].X, SingleTiles[i].Y + 1, 1, 1);
                    SetTilesAt(SingleTiles[i].X, SingleTiles[i].Y + 1, 1, 1, RandomFamilyTileId.Floor);
                }

                if (HasTileTypeAt(SingleTiles[i].X, SingleTiles[i].Y - 1, RandomFamilyTileId.Wall) && HasEmptyFloorAt(SingleTiles[i].X, SingleTiles[i].Y - 2))
                {
                    SingleTiles[i].SpecificId = RandomSpecificTileId.None;

                    ClearTilesAt(SingleTiles[i].X, SingleTiles[i].Y - 1, 1, 1);
                    SetTilesAt(SingleTiles[i].X, SingleTiles[i].Y - 1, 1, 1, RandomFamilyTileId.Floor);
                }
            }
        }

        /// <summary>
        /// Adds at most one opening per ordinary area through a two-cell-thick wall that separates
        /// two empty floor cells, where no nearby opening already joins the same two sides. Start,
        /// exit and manual rooms are left alone.
        /// </summary>
        void GenerateLinkesBetweenAdjacentRooms()
        {
            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.ExitRoom ||
                    AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.StartRoom ||
                    AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.ManualRoom)
                {
                    continue;
                }

                // validHorizontalPositions holds cells with the wall to their right (X + 1 and X +
                // 2); validVerticalPositions holds cells with the wall below (Y + 1 and Y + 2).
                // Both store the floor cell on the near side.
                List<GridCell> validHorizontalPositions = new List<GridCell>();
                List<GridCell> validVerticalPositions = new List<GridCell>();

                // Every cell of the area box is tried, the wall ring included; ring cells fail the
                // empty-floor test, and the other tested cells may lie outside the box.
                for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                {
                    for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                    {
                        // isValidPositionHorizontalPath is the vertical case: the wall below the
                        // cell.
                        bool isValidPositionHorizontal = false;
                        bool isValidPositionHorizontalPath = false;

                        // Horizontal test: empty floor at X and X + 3, and walls on X + 1 and X +
                        // 2 across rows Y - 1, Y and Y + 1. Example: empty floor at (20,10) and
                        // (23,10) with walls at (21..22, 9..11) qualifies (20,10).
                        if (HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y) &&
                            HasEmptyFloorAt(AreaBoundingBoxes[i].X + x + 3, AreaBoundingBoxes[i].Y + y) &&
                            HasTileTypeAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(AreaBoundingBoxes[i].X + x + 2, AreaBoundingBoxes[i].Y + y, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y - 1, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(AreaBoundingBoxes[i].X + x + 2, AreaBoundingBoxes[i].Y + y - 1, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y + 1, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(AreaBoundingBoxes[i].X + x + 2, AreaBoundingBoxes[i].Y + y + 1, RandomFamilyTileId.Wall))
                        {
                            isValidPositionHorizontal = true;
                        }

                        // Vertical test: empty floor at Y and Y + 3, and walls on Y + 1 and Y + 2
                        // across columns X - 1, X and X + 1.
                        if (HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y) &&
                            HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y + 3) &&
                            HasTileTypeAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y + 1, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y + 2, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y + 1, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y + 2, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y + 1, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y + 2, RandomFamilyTileId.Wall))
                        {
                            isValidPositionHorizontalPath = true;
                        }

                        // A cell that passes both tests counts only as horizontal, because of the
                        // else-if.
                        if (isValidPositionHorizontal)
                        {
                            // The scan moves row by row away from the candidate, first toward Y -
                            // 1 and then toward Y + 1. It keeps going while both end columns X and
                            // X + 3 are still Floor, and stops with validPath set when a row is
                            // already open between them. validPath therefore means the sides are
                            // already joined, and the candidate is dropped.
                            bool validPath = false;

                            int depth = 1;

                            while (true)
                            {
                                // Four floors in a row means the wall ended and the two sides meet
                                // directly in that row.
                                if (HasTileTypeAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y - depth, RandomFamilyTileId.Floor) &&
                                    HasTileTypeAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y - depth, RandomFamilyTileId.Floor) &&
                                    HasTileTypeAt(AreaBoundingBoxes[i].X + x + 2, AreaBoundingBoxes[i].Y + y - depth, RandomFamilyTileId.Floor) &&
                                    HasTileTypeAt(AreaBoundingBoxes[i].X + x + 3, AreaBoundingBoxes[i].Y + y - depth, RandomFamilyTileId.Floor))
                                {
                                    validPath = true;
                                    break;
                                }

                                else if (HasTileTypeAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y - depth, RandomFamilyTileId.Floor) &&
                                    HasTileTypeAt(AreaBoundingBoxes[i].X + x + 3, AreaBoundingBoxes[i].Y + y - depth, RandomFamilyTileId.Floor))
                                {

                                    // Floor at both ends with a Door in one middle column means a
                                    // passage already crosses the wall there.
                                    if (HasTileTypeAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y - depth, RandomFamilyTileId.Door) ||
                                        HasTileTypeAt(AreaBoundingBoxes[i].X + x + 2, AreaBoundingBoxes[i].Y + y - depth, RandomFamilyTileId.Door))
                                    {
                                        validPath = true;
                                        break;
                                    }
                                }

                                else
                                {
                                    // Once either end column stops being Floor, the strip along
                                    // the wall has ended without finding a crossing.
                                    break;
                                }

                                // Example: with floors at X and X + 3 for rows Y - 1 and Y - 2 and
                                // a door at X + 1 on row Y - 2, the scan stops at depth 2 with
                                // validPath true.
                                depth++;
                            }

                            // The scan toward Y + 1 runs only if the scan toward Y - 1 found no
                            // crossing.
                            if (!validPath)
                            {
                                depth = 1;

                                while (true)
                                {
                                    if (HasTileTypeAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y + depth, RandomFamilyTileId.Floor) &&
                                        HasTileTypeAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y + depth, RandomFamilyTileId.Floor) &&
                                        HasTileTypeAt(AreaBoundingBoxes[i].X + x + 2, AreaBoundingBoxes[i].Y + y + depth, RandomFamilyTileId.Floor) &&
                                        HasTileTypeAt(AreaBoundingBoxes[i].X + x + 3, AreaBoundingBoxes[i].Y + y + depth, RandomFamilyTileId.Floor))
                                    {
                                        validPath = true;
                                        break;
                                    }

                                    else if (HasTileTypeAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y + depth, RandomFamilyTileId.Floor) &&
                                        HasTileTypeAt(AreaBoundingBoxes[i].X + x + 3, AreaBoundingBoxes[i].Y + y + depth, RandomFamilyTileId.Floor))
                                    {

                                        if (HasTileTypeAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y + depth, RandomFamilyTileId.Door) ||
                                            HasTileTypeAt(AreaBoundingBoxes[i].X + x + 2, AreaBoundingBoxes[i].Y + y + depth, RandomFamilyTileId.Door))
                                        {
                                            validPath = true;
                                            break;
                                        }
                                    }

                                    else
                                    {
                                        break;
                                    }

                                    depth++;
                                }
                            }

                            // Neither scan found a crossing, so this spot would join the two sides
                            // for the first time.
                            if (!validPath)
                            {
                                validHorizontalPositions.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                            }
                        }
                        else if (isValidPositionHorizontalPath)
                        {
                            // Same scan turned sideways: column by column, first toward X - 1 and
                            // then toward X + 1, testing rows Y to Y + 3.
                            bool validPath = false;

                            int depth = 1;

                            while (true)
                            {
                                // A column with Floor at all four rows means the sides already
                                // meet.
                                if (HasTileTypeAt(AreaBoundingBoxes[i].X + x - depth, AreaBoundingBoxes[i].Y + y, RandomFamilyTileId.Floor) &&
                                    HasTileTypeAt(AreaBoundingBoxes[i].X + x - depth, AreaBoundingBoxes[i].Y + y + 1, RandomFamilyTileId.Floor) &&
                                    HasTileTypeAt(AreaBoundingBoxes[i].X + x - depth, AreaBoundingBoxes[i].Y + y + 2, RandomFamilyTileId.Floor) &&
                                    HasTileTypeAt(AreaBoundingBoxes[i].X + x - depth, AreaBoundingBoxes[i].Y + y + 3, RandomFamilyTileId.Floor))
                                {
                                    validPath = true;
                                    break;
                                }

                                else if (HasTileTypeAt(AreaBoundingBoxes[i].X + x - depth, AreaBoundingBoxes[i].Y + y, RandomFamilyTileId.Floor) &&
                                    HasTileTypeAt(AreaBoundingBoxes[i].X + x - depth, AreaBoundingBoxes[i].Y + y + 3, RandomFamilyTileId.Floor))
                                {

                                    if (HasTileTypeAt(AreaBoundingBoxes[i].X + x - depth, AreaBoundingBoxes[i].Y + y + 1, RandomFamilyTileId.Door) ||
                                        HasTileTypeAt(AreaBoundingBoxes[i].X + x - depth, AreaBoundingBoxes[i].Y + y + 2, RandomFamilyTileId.Door))
                                    {
                                        validPath = true;
                                        break;
                                    }
                                }

                                else
                                {
                                    break;
                                }

                                depth++;
                            }

                            // The scan toward X + 1 runs only if the scan toward X - 1 found no
                            // crossing.
                            if (!validPath)
                            {
                                depth = 1;

                                while (true)
                                {
                                    if (HasTileTypeAt(AreaBoundingBoxes[i].X + x + depth, AreaBoundingBoxes[i].Y + y, RandomFamilyTileId.Floor) &&
                                        HasTileTypeAt(AreaBoundingBoxes[i].X + x + depth, AreaBoundingBoxes[i].Y + y + 1, RandomFamilyTileId.Floor) &&
                                        HasTileTypeAt(AreaBoundingBoxes[i].X + x + depth, AreaBoundingBoxes[i].Y + y + 2, RandomFamilyTileId.Floor) &&
                                        HasTileTypeAt(AreaBoundingBoxes[i].X + x + depth, AreaBoundingBoxes[i].Y + y + 3, RandomFamilyTileId.Floor))
                                    {
                                        validPath = true;
                                        break;
                                    }

                                    else if (HasTileTypeAt(AreaBoundingBoxes[i].X + x + depth, AreaBoundingBoxes[i].Y + y, RandomFamilyTileId.Floor) &&
                                        HasTileTypeAt(AreaBoundingBoxes[i].X + x + depth, AreaBoundingBoxes[i].Y + y + 3, RandomFamilyTileId.Floor))
                                    {

                                        if (HasTileTypeAt(AreaBoundingBoxes[i].X + x + depth, AreaBoundingBoxes[i].Y + y + 1, RandomFamilyTileId.Door) ||
                                            HasTileTypeAt(AreaBoundingBoxes[i].X + x + depth, AreaBoundingBoxes[i].Y + y + 2, RandomFamilyTileId.Door))
                                        {
                                            validPath = true;
                                            break;
                                        }
                                    }

                                    else
                                    {
                                        break;
                                    }

                                    depth++;
                                }
                            }

                            // A vertical candidate is kept only when neither sideways scan found
                            // an existing crossing.
                            if (!validPath)
                            {
                                validVerticalPositions.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                            }
                        }

                    }

                }

                // Horizontal candidates take precedence: vertical ones are used only when the area
                // has no horizontal candidate at all.
                if (validHorizontalPositions.Count > 0)
                {
                    // Randomizer.Next(0, Count) serves as the list index here, unlike the
                    // RandomRange(0, Count - 1) form used elsewhere.
                    int doorPositionIndex = Randomizer.Next(0, validHorizontalPositions.Count);

                    ClearTilesAt(validHorizontalPositions[doorPositionIndex].X + 1, validHorizontalPositions[doorPositionIndex].Y, 2, 1);
                    // Clears the two wall cells to the right of the chosen floor and lays two 1 by
                    // 1 floors there with direction Right.
                    SetTilesAt(validHorizontalPositions[doorPositionIndex].X + 1, validHorizontalPositions[doorPositionIndex].Y, 2, 1, 1, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.None, DungeonGeneratorDirectionId.Right, false);
                }

                else if (validVerticalPositions.Count > 0)
                {
                    int doorPositionIndex = Randomizer.Next(0, validVerticalPositions.Count);

                    ClearTilesAt(validVerticalPositions[doorPositionIndex].X, validVerticalPositions[doorPositionIndex].Y + 1, 1, 2);
                    // Clears the two wall cells below the chosen floor and lays two 1 by 1 floors
                    // there with direction Bottom.
                    SetTilesAt(validVerticalPositions[doorPositionIndex].X, validVerticalPositions[doorPositionIndex].Y + 1, 1, 2, 1, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.None, DungeonGeneratorDirectionId.Bottom, false);
                }
            }

        }

        void GenerateLinkedCorridorsFromStuckDoors()
        {

        }

        /// <summary>
        /// Walks the areas from the most recently added back to the first, so the chain's last
        /// space is tried first. At the first empty floor cell that touches a wall and has no Door
        /// in the 3 by 3 block around it, it places a scripted barrel and a secret door named
        /// "bigBossMultiplayerDoor" on the same cell, then stops. If no area has such a cell,
        /// nothing is placed.
        /// </summary>
        void GenerateSecretDoorToBigBossRoom()
        {
            // This runs before GenerateAttachedRooms and BuildBigBossRoom, so only the start area
            // and the chain spaces exist at this point.
            for (int i = AreaBoundingBoxes.Count - 1; i >= 0; i--)
            {
                for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                {
                    for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                    {
                        int xpos = AreaBoundingBoxes[i].X + x;
                        int ypos = AreaBoundingBoxes[i].Y + y;

                        // The Door check covers the 3 by 3 block centred on the cell, so the
                        // barrel never sits right beside a door.
                        if (HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y) &&
                            !HasObjectInAreaWithWidthAndHeight(xpos - 1, ypos - 1, 3, 3, 1, 1, RandomFamilyTileId.Door) &&
                            (
                            HasTileTypeAt(xpos + 1, ypos, RandomFamilyTileId.Wall) ||
                            HasTileTypeAt(xpos - 1, ypos, RandomFamilyTileId.Wall) ||
                            HasTileTypeAt(xpos, ypos + 1, RandomFamilyTileId.Wall) ||
                            HasTileTypeAt(xpos, ypos - 1, RandomFamilyTileId.Wall)))
                        {
                            // Reading the last entry of SingleTiles relies on SetTilesAt appending
                            // the object it creates; the barrel therefore gets its scripts before
                            // the secret door is appended.
                            SetTilesAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y, 1, 1, RandomFamilyTileId.Barrel);
                            SingleTiles[SingleTiles.Count - 1].ScriptRefs = new List<string>();
                            SingleTiles[SingleTiles.Count - 1].ScriptRefs.Add("BreakBarrelEmpty");
                            SingleTiles[SingleTiles.Count - 1].ScriptRefs.Add("RevealBigBossSecretRoomMultiplayer");

                            // The secret door shares the barrel's cell; both are exported, so the
                            // door sits under the breakable barrel.
                            SetTilesAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y, 1, 1, RandomFamilyTileId.SecretDoor);
                            SingleTiles[SingleTiles.Count - 1].Name = "bigBossMultiplayerDoor";

                            // This name must match the exit door that BuildBigBossRoom creates,
                            // and that door links back to "bigBossMultiplayerDoor".
                            SingleTiles[SingleTiles.Count - 1].LinkToObject = "bigBossRoomExitDoor";

                            return;
                        }
                    }

                }
            }
        }

        void GenerateCorridorsWithoutDoors()
        {

        }

        /// <summary>
        /// Places monsters per area from the empty floor cells gathered for that area. A
        /// BigBossRoom space gets one 2 by 2 OrcWarlord and then orcs at one per seven cells left.
        /// A corridor gets one monster with a 1-in-10 roll. An ordinary room gets a size-dependent
        /// count. Start, exit and manual areas, which include the boss complex's boxes if they
        /// exist, are skipped.
        /// </summary>
        void GenerateMonsters()
        {

            // The list is reused and cleared for each area, so picks in one area never affect
            // another.
            List<GridCell> monsterCandidatePositions = new List<GridCell>();

            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {

                if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.ExitRoom ||
                    AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.StartRoom ||
                    AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.ManualRoom)
                {
                    continue;
                }

                // Candidates are gathered before any monster is placed in this area, so later
                // picks avoid only the cells removed from this list, not monsters placed
                // meanwhile.
                monsterCandidatePositions.Clear();

                for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                {
                    for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                    {
                        if (HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y))
                        {
                            monsterCandidatePositions.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                        }
                    }
                }

                if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.BigBossRoom)
                {
                    RandomSpecificTileId[] others = null;

                    while (monsterCandidatePositions.Count > 0)
                    {
                        // Cells are drawn without putting them back. A cell whose right, lower and
                        // lower-right neighbours are not all empty floor is discarded, so the loop
                        // ends either with one warlord or with an empty list.
                        int index = RandomRange(0, monsterCandidatePositions.Count - 1);

                        GridCell position = monsterCandidatePositions[index];

                        monsterCandidatePositions.RemoveAt(index);

                        if (HasEmptyFloorAt(position.X + 1, position.Y) &&
                            HasEmptyFloorAt(position.X, position.Y + 1) &&
                            HasEmptyFloorAt(position.X + 1, position.Y + 1))
                        {

                            // The 1, 1, 2, 2 arguments lay a single object two cells wide and two
                            // tall.
                            SetTilesAt(position.X, position.Y, 1, 1, 2, 2, RandomFamilyTileId.Monster, RandomSpecificTileId.OrcWarlord);

                            // The warlord's other three cells are removed by value from the
                            // candidate list.
                            monsterCandidatePositions.Remove(new GridCell(position.X + 1, position.Y));
                            monsterCandidatePositions.Remove(new GridCell(position.X, position.Y + 1));
                            monsterCandidatePositions.Remove(new GridCell(position.X + 1, position.Y + 1));

                            break;
                        }
                    }

                    others = new RandomSpecificTileId[] {
                                            RandomSpecificTileId.Orc,
                                            RandomSpecificTileId.OrcElite,
                                            RandomSpecificTileId.OrcMage };

                    // Integer division: 35 remaining cells give 5 extra orcs, and fewer than 7
                    // give none.
                    int othersGenerate = monsterCandidatePositions.Count / 7;

                    for (int j = 0; j < othersGenerate; j++)
                    {
                        // This guard stops early if the draws empty the list before the count is
                        // reached.
                        if (monsterCandidatePositions.Count == 0)
                        {
                            break;
                        }

                        int index = RandomRange(0, monsterCandidatePositions.Count - 1);

                        GridCell position = monsterCandidatePositions[index];

                        monsterCandidatePositions.RemoveAt(index);

                        SetTilesAt(position.X, position.Y, 1, 1, 1, 1, RandomFamilyTileId.Monster, others[RandomRange(0, others.Length - 1)]);

                    }


                }


                else if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.Corridor)
                {
                    // The list is rebuilt for every area, so at most one monster is placed per
                    // corridor and nothing needs removing.
                    if (monsterCandidatePositions.Count > 0 && RandomRange(1, 10) == 1)
                    {
                        RandomSpecificTileId[] others = new RandomSpecificTileId[] {
                                            RandomSpecificTileId.Goblin,
                                            RandomSpecificTileId.GoblinElite, 
                                            RandomSpecificTileId.Orc,
                                            RandomSpecificTileId.OrcElite,
                                            RandomSpecificTileId.OrcMage};

                        int index = RandomRange(0, monsterCandidatePositions.Count - 1);
                        SetTilesAt(monsterCandidatePositions[index].X, monsterCandidatePositions[index].Y, 1, 1, 1, 1, RandomFamilyTileId.Monster, others[RandomRange(0, others.Length - 1)]);
                    }
                }

                else if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.Room)
                {
                    RandomSpecificTileId[] others = null;

                    others = new RandomSpecificTileId[] {
                                            RandomSpecificTileId.Goblin,
                                            RandomSpecificTileId.GoblinElite, 
                                            RandomSpecificTileId.Orc,
                                            RandomSpecificTileId.OrcElite,
                                            RandomSpecificTileId.OrcMage };

                    // possibleGenerate grows with free space: up to 5 cells offers 1 to 3, above 5
                    // adds 4 and 5, above 10 adds 6 to 8, above 15 adds another 8, above 20 adds
                    // 10. Example: 12 empty cells give the list 1 to 8.
                    int othersGenerate = 0;

                    List<int> possibleGenerate = new List<int>();

                    possibleGenerate.Add(1);
                    possibleGenerate.Add(2);
                    possibleGenerate.Add(3);

                    if (monsterCandidatePositions.Count > 5)
                    {
                        possibleGenerate.Add(4);
                        possibleGenerate.Add(5);
                    }
                    if (monsterCandidatePositions.Count > 10)
                    {
                        possibleGenerate.Add(6);
                        possibleGenerate.Add(7);
                        possibleGenerate.Add(8);
                    }

                    if (monsterCandidatePositions.Count > 15)
                    {
                        possibleGenerate.Add(8);
                    }

                    if (monsterCandidatePositions.Count > 20)
                    {
                        possibleGenerate.Add(10);
                    }

                    // The drawn value only picks a range in the switch below; the monsters placed
                    // are the ones counted into othersGenerate.
                    int whatToGenerate = possibleGenerate[RandomRange(1, possibleGenerate.Count - 1)];

                    // Example: value 6 gives RandomRange(2, 3) monsters; values 1 and 2 leave
                    // othersGenerate at 0, so the room stays empty.
                    switch (whatToGenerate)
                    {
                        case 1:
                        case 2: break;
                        case 3: othersGenerate = RandomRange(0, 1); break;
                        case 4:
                        case 5: othersGenerate = RandomRange(1, 2); break;
                        case 6: 
                        case 7: 
                        case 8: othersGenerate = RandomRange(2, 3); break;
                        case 9: othersGenerate = RandomRange(3, 6); break;
                        case 10: othersGenerate = RandomRange(5, 10); break;
                    }

                    // Each monster takes a distinct cell because each pick is removed from the
                    // list.
                    for (int j = 0; j < othersGenerate; j++)
                    {
                        if (monsterCandidatePositions.Count == 0)
                        {
                            break;
                        }

                        int index = RandomRange(0, monsterCandidatePositions.Count - 1);

                        GridCell position = monsterCandidatePositions[index];

                        monsterCandidatePositions.RemoveAt(index);

                        SetTilesAt(position.X, position.Y, 1, 1, 1, 1, RandomFamilyTileId.Monster, others[RandomRange(0, others.Length - 1)]);

                    }

                }

            }

        }

        /// <summary>
        /// BigBossRoom spaces get one 3 by 3 table centred in the area box. Ordinary rooms get, on
        /// a 1-in-2 roll, one small 2 by 2 table on a free spot away from doors and corridor
        /// openings. No other area type gets furniture here.
        /// </summary>
        void GenerateFurniture()
        {
            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.BigBossRoom)
                {
                    // Centring uses the box size, wall ring included: a box 10 wide and 9 tall
                    // puts the table at X + 3, Y + 3, because (10 - 3) / 2 and (9 - 3) / 2 both
                    // truncate to 3.
                    SetTilesAt(AreaBoundingBoxes[i].X + ((AreaBoundingBoxes[i].Width - 3) / 2), AreaBoundingBoxes[i].Y + ((AreaBoundingBoxes[i].Height - 3) / 2), 1, 1, 3, 3, RandomFamilyTileId.BigTable);
                }
                else if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.Room)
                {
                    List<GridCell> candidatePositions = new List<GridCell>();

                    int furnitureCount = 0;

                    // furnitureCount is at most 1, so at most one table is placed per room.
                    if (RandomRange(1, 2) == 1)
                    {
                        furnitureCount += 1;
                    }

                    if (furnitureCount > 0)
                    {
                        for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                        {
                            for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                            {
                                // The 4 by 4 window starting at (X - 1, Y - 1) covers the 2 by 2
                                // table plus a one-cell margin on every side.
                                if (HasObjectInArea(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y - 1, 4, 4, RandomFamilyTileId.Door))
                                {
                                    continue;
                                }

                                if (HasCorridorEntryExitInArea(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y - 1, 4, 4))
                                {
                                    continue;
                                }

                                // All four cells of the 2 by 2 footprint must be empty floor.
                                if (HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y) &&
                                    HasEmptyFloorAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y) &&
                                    HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + 1 + y) &&
                                    HasEmptyFloorAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y + 1))
                                {
                                    candidatePositions.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                                }
                            }
                        }

                        for (int j = 0; j < furnitureCount; j++)
                        {
                            if (candidatePositions.Count == 0)
                            {
                                break;
                            }

                            int index = RandomRange(0, candidatePositions.Count - 1);

                            SetTilesAt(candidatePositions[index].X, candidatePositions[index].Y, 1, 1, 2, 2, RandomFamilyTileId.SmallTable);

                            candidatePositions.RemoveAt(index);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs two independent passes. The first puts up to two chests in ordinary rooms, each on
        /// a floor cell with its back to a wall and free space in front. The second puts at most
        /// one 2 by 2 skeleton corpse in any area that is not an exit room or corridor, blocking
        /// rooms included, on a 1-in-4 roll.
        /// </summary>
        void GenerateTreasures()
        {

            List<GridCell> treasureCandidatePositions = new List<GridCell>();

            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                if (AreaBoundingBoxes[i].TypeId != RandomDungeonAreaTypeId.Room)
                {
                    continue;
                }

                treasureCandidatePositions.Clear();

                // Two separate rolls, 1 in 4 and 1 in 8, give 0, 1 or 2 chests; both succeed
                // together about once in 32 rooms.
                int treasureCount = 0;

                if (RandomRange(1, 4) == 1)
                {
                    treasureCount += 1;
                }

                if (RandomRange(1, 8) == 1)
                {
                    treasureCount += 1;
                }

                if (treasureCount > 0)
                {
                    for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                    {
                        for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                        {
                            if (!HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y))
                            {
                                continue;
                            }

                            // Doors and corridor openings anywhere in the 3 by 3 block around the
                            // cell rule it out, keeping passages clear.
                            if (HasObjectInArea(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y - 1, 3, 3, RandomFamilyTileId.Door))
                            {
                                continue;
                            }

                            if (HasCorridorEntryExitInArea(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y - 1, 3, 3))
                            {
                                continue;
                            }

                            // Corner cells that IsInCornerAndSurroundedByEmptyFloors accepts are
                            // skipped before the wall tests.
                            if (IsInCornerAndSurroundedByEmptyFloors(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y))
                            {
                                continue;
                            }

                            // Each test needs a wall on one side and the three cells on the
                            // opposite side empty, so the chest faces open floor. Example: a wall
                            // at (X + 1, Y) with empty floor at (X - 1, Y - 1), (X - 1, Y) and (X
                            // - 1, Y + 1) qualifies. The else-ifs keep a cell from being added
                            // twice.
                            if (
                                HasTileTypeAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y, RandomFamilyTileId.Wall) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y + 1) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y - 1))
                            {
                                treasureCandidatePositions.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                            }

                            else
                            if (
                                HasTileTypeAt(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y, RandomFamilyTileId.Wall) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y + 1) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y - 1))
                            {
                                treasureCandidatePositions.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                            }

                            else
                            if (
                                HasTileTypeAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y + 1, RandomFamilyTileId.Wall) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y - 1) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y - 1) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y - 1))
                            {
                                treasureCandidatePositions.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                            }

                            else
                            if (
                                HasTileTypeAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y - 1, RandomFamilyTileId.Wall) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y + 1) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y + 1) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y + 1))
                            {
                                treasureCandidatePositions.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                            }

                        }
                    }

                    // Each chest takes a different candidate, and placement stops early when the
                    // candidates run out.
                    for (int j = 0; j < treasureCount; j++)
                    {
                        if (treasureCandidatePositions.Count == 0)
                        {
                            break;
                        }

                        int index = RandomRange(0, treasureCandidatePositions.Count - 1);

                        SetTilesAt(treasureCandidatePositions[index].X, treasureCandidatePositions[index].Y, 1, 1, RandomFamilyTileId.Chest);

                        treasureCandidatePositions.RemoveAt(index);
                    }
                }
            }


            // The second pass excludes only exit rooms and corridors, so start, manual, blocking
            // and boss-sized areas can get a corpse.
            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.ExitRoom ||
                    AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.Corridor)
                {
                    continue;
                }

                treasureCandidatePositions.Clear();

                int treasureCount = 0;

                if (RandomRange(1, 4) == 1)
                {
                    treasureCount += 1;
                }

                if (treasureCount > 0)
                {
                    for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                    {
                        for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                        {


                            // The corpse needs its full 2 by 2 footprint to be empty floor.
                            if (HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y + 1) &&
                                HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y + 1))
                            {
                                treasureCandidatePositions.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                            }

                        }
                    }

                    for (int j = 0; j < treasureCount; j++)
                    {
                        if (treasureCandidatePositions.Count == 0)
                        {
                            break;
                        }

                        int index = RandomRange(0, treasureCandidatePositions.Count - 1);

                        SetTilesAt(treasureCandidatePositions[index].X, treasureCandidatePositions[index].Y, 1, 1, 2, 2, RandomFamilyTileId.SkeletonCorpse);

                        treasureCandidatePositions.RemoveAt(index);
                    }
                }
            }

        }

        /// <summary>
        /// Gives default script lists to tiles that have none yet. Chests, barrels, monsters and
        /// skeleton corpses each get their own refs. Tiles that already have refs, such as the
        /// secret-door barrel and the first-room chest, keep theirs. Up to three of the newly
        /// scripted chests and barrels then get "DropLuckyStar" added.
        /// </summary>
        void GenerateScripts()
        {
            List<RandomDungeonTileObject> goldenCandidates = new List<RandomDungeonTileObject>();

            for (int i = 0; i < SingleTiles.Count; i++)
            {
                // Skipping tiles that already have a list keeps hand-set script lists intact.
                if (SingleTiles[i].ScriptRefs != null)
                {
                    continue;
                }

                if (SingleTiles[i].Id == RandomFamilyTileId.Chest)
                {
                    // Each chest gets 3 or 4 "DropMultiplayerChest" refs after
                    // "OpenChestManualDrops", as drawn by RandomRange(3, 4).
                    int extraDrops = RandomRange(3, 4);

                    SingleTiles[i].ScriptRefs = new List<string>();
                    SingleTiles[i].ScriptRefs.Add("OpenChestManualDrops");

                    for (int j = 0; j < extraDrops; j++)
                    {
                        SingleTiles[i].ScriptRefs.Add("DropMultiplayerChest");
                    }

                    // Only chests and barrels scripted in this pass become candidates, so
                    // pre-scripted ones never get the lucky star.
                    goldenCandidates.Add(SingleTiles[i]);
                }

                if (SingleTiles[i].Id == RandomFamilyTileId.Barrel)
                {
                    goldenCandidates.Add(SingleTiles[i]);
                    SingleTiles[i].ScriptRefs = new List<string>();
                    SingleTiles[i].ScriptRefs.Add("BreakBarrelEmpty");
                    SingleTiles[i].ScriptRefs.Add("DropMultiplayerChest");
                }

                if (SingleTiles[i].Id == RandomFamilyTileId.Monster)
                {
                    SingleTiles[i].ScriptRefs = new List<string>();
                    SingleTiles[i].ScriptRefs.Add("MonsterDeathLootMultiplayer");
                }

                if (SingleTiles[i].Id == RandomFamilyTileId.SkeletonCorpse)
                {
                    SingleTiles[i].ScriptRefs = new List<string>();
                    SingleTiles[i].ScriptRefs.Add("DropMultiplayerSearch");
                }

            }

            // Each pick is removed from the list, so up to three distinct tiles get
            // "DropLuckyStar"; with fewer candidates, every one of them gets it.
            int goldenGenerateCount = 3;

            for (int i = 0; i < goldenGenerateCount; i++)
            {
                if (goldenCandidates.Count == 0)
                {
                    return;
                }

                RandomDungeonTileObject tile = goldenCandidates[RandomRange(0, goldenCandidates.Count - 1)];

                goldenCandidates.Remove(tile);

                tile.ScriptRefs.Add("DropLuckyStar");
            }


        }

        /// <summary>
        /// First places torches in each area on straight stretches of wall that face floor, away
        /// from doors. Then it scatters debris twice: about 32 percent of each area's plain floor
        /// cells, and then about 15 percent of all those cells pooled together. Blocking areas get
        /// neither torches nor debris.
        /// </summary>
        void GenerateDebris()
        {
            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                // A new list is created for each area, so the torch count is worked out per area.
                List<GridCell> torchCandidates = new List<GridCell>();

                for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                {
                    // The BlockingRoom check sits inside the row loop, so such an area contributes
                    // no torch candidates and the placement block below is skipped for it.
                    if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.BlockingRoom)
                    {
                        continue;
                    }

                    for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                    {
                        // No torch goes within the 3 by 3 block around a door.
                        if (HasObjectInArea(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y - 1, 3, 3, RandomFamilyTileId.Door))
                        {
                            continue;
                        }

                        if (HasTileTypeAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y, RandomFamilyTileId.Wall))
                        {
                            // A wall counts as part of a horizontal run when both X neighbours are
                            // wall or void, and then it needs floor above or below it. Otherwise
                            // it is tested as part of a vertical run, with floor to the left or
                            // right.
                            if (HasWallOrVoidAt(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y) && HasWallOrVoidAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y))
                            {
                                if (HasTileTypeAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y - 1, RandomFamilyTileId.Floor) || HasTileTypeAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y + 1, RandomFamilyTileId.Floor))
                                {
                                    torchCandidates.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                                }

                            }
                            else if (HasWallOrVoidAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y + 1) && HasWallOrVoidAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y - 1))
                            {
                                if (HasTileTypeAt(AreaBoundingBoxes[i].X + x - 1, AreaBoundingBoxes[i].Y + y, RandomFamilyTileId.Floor) || HasTileTypeAt(AreaBoundingBoxes[i].X + x + 1, AreaBoundingBoxes[i].Y + y, RandomFamilyTileId.Floor))
                                {
                                    torchCandidates.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                                }
                            }
                        }
                    }
                }

                if (torchCandidates.Count > 0)
                {
                    // One torch plus one per divisor's worth of candidates, the divisor drawn by
                    // Randomizer.Next(9, 11). Example: 25 candidates with divisor 10 give 1 + 2 =
                    // 3 torches, each on a different candidate.
                    int torchPerBlock = 1 + Math.Max(0, torchCandidates.Count / Randomizer.Next(9, 11));

                    for (int j = 0; j < torchPerBlock; j++)
                    {
                        // Randomizer.Next(0, Count) serves as the list index, and each used spot
                        // is removed.
                        int index = Randomizer.Next(0, torchCandidates.Count);

                        SetTilesAt(torchCandidates[index].X, torchCandidates[index].Y, 1, 1, 1, 1, RandomFamilyTileId.Torch);
                        torchCandidates.RemoveAt(index);
                    }
                }
            }

            // The global pool gathers plain floor cells from every non-blocking area for the
            // second scatter.
            List<GridCell> debrisCandidatesOnAllRoom = new List<GridCell>();

            RandomSpecificTileId[] debrisPossible = new RandomSpecificTileId[]{
                                                RandomSpecificTileId.Debris1,
                                                RandomSpecificTileId.Debris2,
                                                RandomSpecificTileId.Debris3,
                                                RandomSpecificTileId.Debris4,
                                                RandomSpecificTileId.Debris5,
                                                RandomSpecificTileId.Debris6,
                                                RandomSpecificTileId.Debris7,
                                                RandomSpecificTileId.Debris8,
                                                RandomSpecificTileId.Debris9,
                                                RandomSpecificTileId.Debris10 };

            // This list is refilled for each area; the global list above keeps growing across
            // areas.
            List<GridCell> debrisCandidatePositions = new List<GridCell>();


            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {

                if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.BlockingRoom)
                {
                    continue;
                }

                debrisCandidatePositions.Clear();

                for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                {
                    for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                    {

                        // Only Floor objects whose specific id is DungeonFloor count, so door
                        // floors and pressure plates never get debris.
                        if (HasTileTypeAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor))
                        {
                            debrisCandidatePositions.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                            debrisCandidatesOnAllRoom.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                        }
                    }
                }

                // AppHelpers.Percent gives about 32 percent of the area's cells; 50 cells give
                // about 16 pieces.
                int debrisCount = AppHelpers.Percent(debrisCandidatePositions.Count, 32);

                for (int j = 0; j < debrisCount; j++)
                {
                    if (debrisCandidatePositions.Count == 0)
                    {
                        break;
                    }

                    // The debris kind is drawn separately for each piece from the ten entries.
                    int pick = RandomRange(0, debrisPossible.Length - 1);

                    int index = RandomRange(0, debrisCandidatePositions.Count - 1);

                    SetTilesAt(debrisCandidatePositions[index].X, debrisCandidatePositions[index].Y, 1, 1, 1, 1, RandomFamilyTileId.Debris, debrisPossible[pick]);

                    debrisCandidatePositions.RemoveAt(index);
                }
            }

            // The global pool still holds cells that got debris in the per-area pass, so this
            // second scatter may stack a second piece on a cell.
            int moreDebris = AppHelpers.Percent(debrisCandidatesOnAllRoom.Count, 15);

            for (int i = 0; i < moreDebris; i++)
            {

                // Returning here ends the method, which is fine because this loop is its last
                // step.
                if (debrisCandidatesOnAllRoom.Count == 0)
                {
                    return;
                }

                int pick = RandomRange(0, debrisPossible.Length - 1);

                int index = RandomRange(0, debrisCandidatesOnAllRoom.Count - 1);

                SetTilesAt(debrisCandidatesOnAllRoom[index].X, debrisCandidatesOnAllRoom[index].Y, 1, 1, 1, 1, RandomFamilyTileId.Debris, debrisPossible[pick]);

                debrisCandidatesOnAllRoom.RemoveAt(index);


            }
        }

        /// <summary>
        /// Grows side rooms with no exit off randomly chosen ordinary areas. For each chosen area,
        /// it gathers wall cells that have floor on one side and no door nearby. It then tries
        /// these as entry points in random order until one fits, builds a space there and puts a
        /// one-cell door in the wall. Each area is tried once.
        /// </summary>
        void GenerateAttachedRooms()
        {
            // Cleared and refilled for each chosen area.
            List<RandomDungeonLinkedRoomConnectionPoint> connectionsForAttachedRooms = new List<RandomDungeonLinkedRoomConnectionPoint>();
            List<RandomDungeonAreaBoundingBox> blockedAreas = new List<RandomDungeonAreaBoundingBox>();
            // A copy, so removing picked or blocked areas never touches AreaBoundingBoxes. Rooms
            // built during this pass are not in the copy and cannot themselves get side rooms.
            List<RandomDungeonAreaBoundingBox> allowedAreas = new List<RandomDungeonAreaBoundingBox>(AreaBoundingBoxes);

            // Boss-sized spaces, exit, manual, start and blocking areas cannot take a side room.
            for (int i = 0; i < allowedAreas.Count; i++)
            {
                if (allowedAreas[i].TypeId == RandomDungeonAreaTypeId.BigBossRoom ||
                    allowedAreas[i].TypeId == RandomDungeonAreaTypeId.ExitRoom ||
                    allowedAreas[i].TypeId == RandomDungeonAreaTypeId.ManualRoom ||
                    allowedAreas[i].TypeId == RandomDungeonAreaTypeId.StartRoom ||
                    allowedAreas[i].TypeId == RandomDungeonAreaTypeId.BlockingRoom)
                {
                    blockedAreas.Add(allowedAreas[i]);
                }
            }

            for (int i = 0; i < blockedAreas.Count; i++)
            {
                allowedAreas.Remove(blockedAreas[i]);
            }

            int attachedRatio = Settings.AttachedRoomRatio;

            // The count is a percentage of every area box, blocked ones included: 20 boxes at an
            // AttachedRoomRatio of 25 give about 5 attempts. An area with no fitting entry uses up
            // an attempt and gets nothing.
            int numAttachedRoomsToBuild = AppHelpers.Percent(AreaBoundingBoxes.Count, attachedRatio);

            for (int i = 0; i < numAttachedRoomsToBuild; i++)
            {

                // Stops early when every eligible area has been tried.
                if (!(allowedAreas.Count > 0))
                {
                    return;
                }

                int index = RandomRange(0, allowedAreas.Count - 1);

                RandomDungeonAreaBoundingBox toBuildWallOn = allowedAreas[index];

                allowedAreas.RemoveAt(index);

                connectionsForAttachedRooms.Clear();

                for (int y = 0; y < toBuildWallOn.Height; y++)
                {
                    for (int x = 0; x < toBuildWallOn.Width; x++)
                    {
                        // No entry point within the 3 by 3 block around a door.
                        if (HasObjectInArea(toBuildWallOn.X + x - 1, toBuildWallOn.Y + y - 1, 3, 3, RandomFamilyTileId.Door))
                        {
                            continue;
                        }

                        // The direction points away from the floor next to the wall. A wall at
                        // (30,12) with floor at (31,12) gives Left, and GenerateNextEnclosedSpace
                        // then puts the new floor ending at X = 28, with its wall ring at X = 29.
                        if (HasTileTypeAt(toBuildWallOn.X + x, toBuildWallOn.Y + y, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(toBuildWallOn.X + x + 1, toBuildWallOn.Y + y, RandomFamilyTileId.Floor))
                        {
                            connectionsForAttachedRooms.Add(new RandomDungeonLinkedRoomConnectionPoint
                            {
                                X = toBuildWallOn.X + x,
                                Y = toBuildWallOn.Y + y,
                                Width = 1,
                                Height = 1,
                                Direction = DungeonGeneratorDirectionId.Left,
                                DungeonDepth = toBuildWallOn.DungeonDepth,
                            });
                        }
                        else if (HasTileTypeAt(toBuildWallOn.X + x, toBuildWallOn.Y + y, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(toBuildWallOn.X + x - 1, toBuildWallOn.Y + y, RandomFamilyTileId.Floor))
                        {
                            connectionsForAttachedRooms.Add(new RandomDungeonLinkedRoomConnectionPoint
                            {
                                X = toBuildWallOn.X + x,
                                Y = toBuildWallOn.Y + y,
                                Width = 1,
                                Height = 1,
                                Direction = DungeonGeneratorDirectionId.Right,
                                DungeonDepth = toBuildWallOn.DungeonDepth,
                            });
                        }
                        else if (HasTileTypeAt(toBuildWallOn.X + x, toBuildWallOn.Y + y, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(toBuildWallOn.X + x, toBuildWallOn.Y + y + 1, RandomFamilyTileId.Floor))
                        {
                            connectionsForAttachedRooms.Add(new RandomDungeonLinkedRoomConnectionPoint
                            {
                                X = toBuildWallOn.X + x,
                                Y = toBuildWallOn.Y + y,
                                Width = 1,
                                Height = 1,
                                Direction = DungeonGeneratorDirectionId.Top,
                                DungeonDepth = toBuildWallOn.DungeonDepth,
                            });
                        }
                        else if (HasTileTypeAt(toBuildWallOn.X + x, toBuildWallOn.Y + y, RandomFamilyTileId.Wall) &&
                            HasTileTypeAt(toBuildWallOn.X + x, toBuildWallOn.Y + y - 1, RandomFamilyTileId.Floor))
                        {
                            connectionsForAttachedRooms.Add(new RandomDungeonLinkedRoomConnectionPoint
                            {
                                X = toBuildWallOn.X + x,
                                Y = toBuildWallOn.Y + y,
                                Width = 1,
                                Height = 1,
                                Direction = DungeonGeneratorDirectionId.Bottom,
                                DungeonDepth = toBuildWallOn.DungeonDepth,
                            });
                        }
                    }
                }

                // Entry points are tried in random order without repeats, and the first placement
                // that does not overlap wins.
                while (connectionsForAttachedRooms.Count > 0)

                {
                    int connectionIndex = RandomRange(0, connectionsForAttachedRooms.Count - 1);

                    RandomDungeonLinkedRoomConnectionPoint connection = connectionsForAttachedRooms[connectionIndex];

                    connectionsForAttachedRooms.RemoveAt(connectionIndex);

                    // hasExit false rules out the boss-room branch, and isAttachedRoom true
                    // selects the attached-room size settings in the general branch.
                    if (GenerateNextEnclosedSpace(connection, connection.DungeonDepth, false, true))
                    {
                        // With hasExit false, BuildEnclosedSpace has no exit directions to try, so
                        // the returned value is not needed here.
                        BuildEnclosedSpace(connection, NextEnclosedSpaceX, NextEnclosedSpaceY, NextEnclosedSpaceWidth, NextEnclosedSpaceHeight, connection.DungeonDepth, false, true);

                        // Door tiles keep a reference to this connection, and GenerateDoorTriggers
                        // reads the flag through ConnectionPoint to find doors into side rooms.
                        connection.LeadsToAttachedRoom = true;

                        ClearTilesAt(connection.X, connection.Y, connection.Width, connection.Height);
                        // The wall cell becomes a DoorFloor facing the new room, with the
                        // connection attached.
                        SetTilesAt(connection.X, connection.Y, connection.Width, connection.Height, 1, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.DoorFloor, connection.Direction, false, connection);

                        // A single Door object is laid on top, sized by the connection, which is
                        // always 1 by 1 here.
                        SetTilesAt(connection.X, connection.Y, 1, 1, connection.Width, connection.Height, RandomFamilyTileId.Door, RandomSpecificTileId.None, connection.Direction, false, connection);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Places up to totalExtraRoomsToGenerate spear traps on distinct random empty floor cells
        /// of the given area. The area does not have to be in AreaBoundingBoxes.
        /// </summary>
        void GenerateTrapsInArea(RandomDungeonAreaBoundingBox area, int totalExtraRoomsToGenerate)
        {
            // Candidates are gathered before any trap is placed, so the same list serves every
            // pick.
            List<GridCell> trapCandidates = new List<GridCell>();

            for (int y = 0; y < area.Height; y++)
            {
                for (int x = 0; x < area.Width; x++)
                {
                    if (!HasEmptyFloorAt(area.X + x, area.Y + y))
                    {
                        continue;
                    }

                    trapCandidates.Add(new GridCell(area.X + x, area.Y + y));
                }
            }

            for (int i = 0; i < totalExtraRoomsToGenerate; i++)
            {
                // The while loop with its break does at most one placement per outer step; once
                // the list is empty, the remaining steps place nothing.
                while (trapCandidates.Count > 0)
                {
                    int index = RandomRange(0, trapCandidates.Count - 1);

                    GridCell position = trapCandidates[index];

                    trapCandidates.RemoveAt(index);

                    SetTilesAt(position.X, position.Y, 1, 1, 1, 1, RandomFamilyTileId.SpearTrap);
                    break;
                }
            }
        }

        /// <summary>
        /// Pools the empty floor cells of every area except start, manual, exit and blocking ones,
        /// then places Settings.TrapsRatio percent of that total as spear traps on distinct random
        /// cells. For example, 200 cells at a ratio of 5 give about 10 traps spread over the whole
        /// dungeon rather than per room.
        /// </summary>
        void GenerateTraps()
        {
            List<GridCell> trapCandidates = new List<GridCell>();

            // The boss complex's boxes are manual and exit types, so its traps come only from
            // GenerateTrapsInArea.
            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.StartRoom ||
                    AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.ManualRoom ||
                    AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.ExitRoom ||
                    AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.BlockingRoom)
                {
                    continue;
                }

                for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                {
                    for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                    {
                        if (!HasEmptyFloorAt(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y))
                        {
                            continue;
                        }

                        trapCandidates.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                    }
                }
            }

            // The count comes from the full pool, so large rooms tend to receive more traps than
            // small ones.
            int totalTrapsToGenerate = AppHelpers.Percent(trapCandidates.Count, Settings.TrapsRatio);

            for (int i = 0; i < totalTrapsToGenerate; i++)
            {
                while (trapCandidates.Count > 0)
                {
                    int index = RandomRange(0, trapCandidates.Count - 1);

                    GridCell position = trapCandidates[index];

                    trapCandidates.RemoveAt(index);

                    SetTilesAt(position.X, position.Y, 1, 1, 1, 1, RandomFamilyTileId.SpearTrap);
                    break;
                }
            }
        }

        /// <summary>
        /// Finds wall cells at a corner where two wall arms meet and empty floor sits diagonally
        /// inside the corner and two cells along the same diagonal. It clears that corner wall and
        /// moves a wall onto the diagonal floor cell, which cuts the corner. Only a random share of
        /// the candidates is prepared for change.
        /// </summary>
        void GenerateExtraWalls()
        {
            // Candidates are gathered from every area box before any wall moves.
            List<GridCell> extraWallCandidates = new List<GridCell>();

            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                {
                    for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                    {
                        int xpos = AreaBoundingBoxes[i].X + x;
                        int ypos = AreaBoundingBoxes[i].Y + y;

                        // Only cells that already hold a Wall can be corners.
                        if (!HasTileTypeAt(xpos, ypos, RandomFamilyTileId.Wall))
                        {
                            continue;
                        }

                        // Example for this first test: a wall at (10,10) with walls at (9,10) and
                        // (10,11), and empty floor at (9,11) and (8,12). The wall arms must not
                        // also hold a Door.
                        if (HasEmptyFloorAt(xpos - 1, ypos + 1) && HasTileTypeAt(xpos - 1, ypos, RandomFamilyTileId.Wall) &&
                            !HasTileTypeAt(xpos - 1, ypos, RandomFamilyTileId.Door) && HasTileTypeAt(xpos, ypos + 1, RandomFamilyTileId.Wall) &&
                            !HasTileTypeAt(xpos, ypos + 1, RandomFamilyTileId.Door) && HasEmptyFloorAt(xpos - 2, ypos + 2))
                        {
                            extraWallCandidates.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                        }

                        else if (HasEmptyFloorAt(xpos + 1, ypos + 1) && HasTileTypeAt(xpos + 1, ypos, RandomFamilyTileId.Wall) &&
                                 !HasTileTypeAt(xpos + 1, ypos, RandomFamilyTileId.Door) && HasTileTypeAt(xpos, ypos + 1, RandomFamilyTileId.Wall) &&
                                 !HasTileTypeAt(xpos, ypos + 1, RandomFamilyTileId.Door) && HasEmptyFloorAt(xpos + 2, ypos + 2))
                        {
                            extraWallCandidates.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                        }

                        else if (HasEmptyFloorAt(xpos + 1, ypos - 1) && HasTileTypeAt(xpos + 1, ypos, RandomFamilyTileId.Wall) &&
                            !HasTileTypeAt(xpos + 1, ypos, RandomFamilyTileId.Door) && HasTileTypeAt(xpos, ypos - 1, RandomFamilyTileId.Wall) &&
                            !HasTileTypeAt(xpos, ypos - 1, RandomFamilyTileId.Door) && HasEmptyFloorAt(xpos + 2, ypos - 2))
                        {
                            extraWallCandidates.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                        }

                        else if (HasEmptyFloorAt(xpos - 1, ypos - 1) && HasTileTypeAt(xpos - 1, ypos, RandomFamilyTileId.Wall) &&
                                 !HasTileTypeAt(xpos - 1, ypos, RandomFamilyTileId.Door) && HasTileTypeAt(xpos, ypos - 1, RandomFamilyTileId.Wall) &&
                                 !HasTileTypeAt(xpos, ypos - 1, RandomFamilyTileId.Door) && HasEmptyFloorAt(xpos - 2, ypos - 2))
                        {
                            extraWallCandidates.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                        }
                    }
                }
            }

            // The share is a random 15 to 40 percent of the candidates, taken through
            // AppHelpers.Percent.
            int percentageOfWallsToRemove = AppHelpers.Percent(extraWallCandidates.Count, RandomRange(15, 40));

            while (percentageOfWallsToRemove > 0 && extraWallCandidates.Count > 0)
            {
                int index = RandomRange(0, extraWallCandidates.Count - 1);

                GridCell pos = extraWallCandidates[index];

                extraWallCandidates.RemoveAt(index);

                // Each test is repeated against the current grid, because moving an earlier corner
                // can change the neighbours of this one.
                if (HasEmptyFloorAt(pos.X - 1, pos.Y + 1) && HasTileTypeAt(pos.X - 1, pos.Y, RandomFamilyTileId.Wall) &&
                    !HasTileTypeAt(pos.X - 1, pos.Y, RandomFamilyTileId.Door) && HasTileTypeAt(pos.X, pos.Y + 1, RandomFamilyTileId.Wall) &&
                    !HasTileTypeAt(pos.X, pos.Y + 1, RandomFamilyTileId.Door) && HasEmptyFloorAt(pos.X - 2, pos.Y + 2))
                {

                    // The corner cell and the diagonal cell are both cleared before the wall is
                    // laid on the diagonal cell, so that cell holds only the wall.
                    ClearTilesAt(pos.X, pos.Y, 1, 1);
                    ClearTilesAt(pos.X - 1, pos.Y + 1, 1, 1);

                    SetTilesAt(pos.X - 1, pos.Y + 1, 1, 1, 1, 1, RandomFamilyTileId.Wall, false);
                }


                // The four tests are separate ifs rather than else-ifs, so a single corner can be
                // reshaped along more than one diagonal.
                if (HasEmptyFloorAt(pos.X + 1, pos.Y + 1) && HasTileTypeAt(pos.X + 1, pos.Y, RandomFamilyTileId.Wall) &&
                    !HasTileTypeAt(pos.X + 1, pos.Y, RandomFamilyTileId.Door) && HasTileTypeAt(pos.X, pos.Y + 1, RandomFamilyTileId.Wall) &&
                    !HasTileTypeAt(pos.X, pos.Y + 1, RandomFamilyTileId.Door) && HasEmptyFloorAt(pos.X + 2, pos.Y + 2))
                {

                    ClearTilesAt(pos.X, pos.Y, 1, 1);
                    ClearTilesAt(pos.X + 1, pos.Y + 1, 1, 1);

                    SetTilesAt(pos.X + 1, pos.Y + 1, 1, 1, RandomFamilyTileId.Wall, false);
                }


                if (HasEmptyFloorAt(pos.X + 1, pos.Y - 1) && HasTileTypeAt(pos.X + 1, pos.Y, RandomFamilyTileId.Wall) &&
                    !HasTileTypeAt(pos.X + 1, pos.Y, RandomFamilyTileId.Door) && HasTileTypeAt(pos.X, pos.Y - 1, RandomFamilyTileId.Wall) &&
                    !HasTileTypeAt(pos.X, pos.Y - 1, RandomFamilyTileId.Door) && HasEmptyFloorAt(pos.X + 2, pos.Y - 2))
                {

                    ClearTilesAt(pos.X, pos.Y, 1, 1);
                    ClearTilesAt(pos.X + 1, pos.Y - 1, 1, 1);

                    SetTilesAt(pos.X + 1, pos.Y - 1, 1, 1, RandomFamilyTileId.Wall, false);
                }


                if (HasEmptyFloorAt(pos.X - 1, pos.Y - 1) && HasTileTypeAt(pos.X - 1, pos.Y, RandomFamilyTileId.Wall) &&
                    !HasTileTypeAt(pos.X - 1, pos.Y, RandomFamilyTileId.Door) && HasTileTypeAt(pos.X, pos.Y - 1, RandomFamilyTileId.Wall) &&
                    !HasTileTypeAt(pos.X, pos.Y - 1, RandomFamilyTileId.Door) && HasEmptyFloorAt(pos.X - 2, pos.Y - 2))
                {

                    ClearTilesAt(pos.X, pos.Y, 1, 1);
                    ClearTilesAt(pos.X - 1, pos.Y - 1, 1, 1);

                    SetTilesAt(pos.X - 1, pos.Y - 1, 1, 1, RandomFamilyTileId.Wall, false);
                }


            }
        }

        /// <summary>
        /// For each area that holds both a wide door and a single door into a side room, and on a
        /// roll above 60 out of 100, it turns a random empty floor cell of that side room into a
        /// FloorPush1 pressure plate. The plate is scripted with the name of one of the area's wide
        /// doors, and that door is given "DoorTrigger".
        /// </summary>
        void GenerateDoorTriggers()
        {
            // triggerCandidates are 1 by 1 doors whose connection leads to a side room;
            // doorCandidates are doors two cells wide or tall. Both are cleared for each area.
            List<RandomDungeonTileObject> triggerCandidates = new List<RandomDungeonTileObject>();

            List<RandomDungeonTileObject> doorCandidates = new List<RandomDungeonTileObject>();

            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                triggerCandidates.Clear();
                doorCandidates.Clear();

                for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                {
                    for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                    {
                        List<RandomDungeonTileObject> tiles = null;

                        // TilesPerCell maps a grid cell to the objects on it, which lets every
                        // object in the area box be checked cell by cell.
                        if (TilesPerCell.TryGetValue(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y), out tiles))
                        {
                            for (int j = 0; j < tiles.Count; j++)
                            {
                                if (tiles[j].Id == RandomFamilyTileId.Door && (tiles[j].Width == 2 || tiles[j].Height == 2))
                                {
                                    doorCandidates.Add(tiles[j]);
                                }

                                // Only doors carrying a connection with LeadsToAttachedRoom set,
                                // which GenerateAttachedRooms creates, can host a trigger.
                                if (tiles[j].Id == RandomFamilyTileId.Door && (tiles[j].Width == 1 && tiles[j].Height == 1))
                                {
                                    if (tiles[j].ConnectionPoint != null && tiles[j].ConnectionPoint.LeadsToAttachedRoom)
                                    {
                                        triggerCandidates.Add(tiles[j]);
                                    }
                                }
                            }
                        }
                    }

                }

                if (triggerCandidates.Count > 0 && doorCandidates.Count > 0)
                {
                    // A roll of 60 or less skips this area, so only rolls from 61 to 100 go on.
                    int chance = RandomRange(1, 100);

                    if (!(chance > 60))
                    {
                        continue;
                    }

                    // A random side-room door is picked from triggerCandidates despite the
                    // variable's name.
                    RandomDungeonTileObject doorCandidate = triggerCandidates[RandomRange(0, triggerCandidates.Count - 1)];

                    // Stepping one cell along the door's RoomDirection moves from the host's wall
                    // ring into the side room's box. A side-room door facing Left at (30,12) gives
                    // (29,12).
                    GridCell cell = new GridCell(doorCandidate.X, doorCandidate.Y);

                    if (doorCandidate.RoomDirection == DungeonGeneratorDirectionId.Top)
                    {
                        cell.Y -= 1;
                    }

                    if (doorCandidate.RoomDirection == DungeonGeneratorDirectionId.Bottom)
                    {
                        cell.Y += 1;
                    }

                    if (doorCandidate.RoomDirection == DungeonGeneratorDirectionId.Left)
                    {
                        cell.X -= 1;
                    }

                    if (doorCandidate.RoomDirection == DungeonGeneratorDirectionId.Right)
                    {
                        cell.X += 1;
                    }

                    // The first area in list order whose box contains that cell is taken as the
                    // side room.
                    RandomDungeonAreaBoundingBox areaToEncloseInTrigger = null;

                    for (int j = 0; j < AreaBoundingBoxes.Count; j++)
                    {
                        for (int y = 0; y < AreaBoundingBoxes[j].Height; y++)
                        {
                            for (int x = 0; x < AreaBoundingBoxes[j].Width; x++)
                            {
                                if (cell.X >= AreaBoundingBoxes[j].X && cell.X < (AreaBoundingBoxes[j].X + AreaBoundingBoxes[j].Width) && cell.Y >= AreaBoundingBoxes[j].Y && cell.Y < (AreaBoundingBoxes[j].Y + AreaBoundingBoxes[j].Height))
                                {
                                    areaToEncloseInTrigger = AreaBoundingBoxes[j];
                                    break;
                                }
                            }

                            if (areaToEncloseInTrigger != null)
                            {
                                break;
                            }
                        }

                        if (areaToEncloseInTrigger != null)
                        {
                            break;
                        }
                    }

                    // If no area contains the stepped cell, nothing is placed for this area.
                    if (areaToEncloseInTrigger != null)
                    {
                        List<GridCell> tilePositions = new List<GridCell>();

                        for (int y = 0; y < areaToEncloseInTrigger.Height; y++)
                        {
                            for (int x = 0; x < areaToEncloseInTrigger.Width; x++)
                            {
                                if (HasEmptyFloorAt(areaToEncloseInTrigger.X + x, areaToEncloseInTrigger.Y + y))
                                {
                                    tilePositions.Add(new GridCell(areaToEncloseInTrigger.X + x, areaToEncloseInTrigger.Y + y));
                                }
                            }
                        }

                        // A side room with no empty floor gets no plate, and its wide door is then
                        // left without "DoorTrigger".
                        if (tilePositions.Count > 0)
                        {
                            // The wide door is picked separately from the side-room door, and its
                            // script list is replaced outright.
                            RandomDungeonTileObject doorObject = doorCandidates[RandomRange(0, doorCandidates.Count - 1)];
                            doorObject.ScriptRefs = new List<string>();
                            doorObject.ScriptRefs.Add("DoorTrigger");

                            GridCell posForTrigger = tilePositions[RandomRange(0, tilePositions.Count - 1)];

                            // The cell is cleared so the plate is the only floor object there.
                            ClearTilesAt(posForTrigger.X, posForTrigger.Y, 1, 1);

                            SetTilesAt(posForTrigger.X, posForTrigger.Y, 1, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.FloorPush1);

                            List<RandomDungeonTileObject> tiles = null;

                            // The new plate is found again through TilesPerCell to attach its
                            // script and its "triggerDoorName" variable. That variable carries the
                            // wide door's Name, which ConvertToXmlDungeon also writes as that
                            // door's Name pair.
                            if (TilesPerCell.TryGetValue(new GridCell(posForTrigger.X, posForTrigger.Y), out tiles))
                            {
                                for (int j = 0; j < tiles.Count; j++)
                                {
                                    if (tiles[j].Id == RandomFamilyTileId.Floor && tiles[j].SpecificId == RandomSpecificTileId.FloorPush1)
                                    {
                                        tiles[j].ScriptRefs = new List<string>();
                                        tiles[j].ScriptRefs.Add("OpenDoorByTrigger");
                                        tiles[j].DynamicVariables = new List<XmlNameValuePair>();
                                        tiles[j].DynamicVariables.Add(new XmlNameValuePair { Name = "triggerDoorName", Value = doorObject.Name });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears every cell, in non-blocking area boxes, that IsSuroundedByWallOrVoid reports as
        /// enclosed. In practice this thins out walls that no open cell can see.
        /// </summary>
        void RemoveUnncesaryWalls()
        {
            // All cells are tested first and cleared afterwards, so clearing one wall cannot
            // change the result for its neighbours within this pass.
            List<GridCell> removeCandidates = new List<GridCell>();

            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                // Blocking boxes are skipped, so their cells are never cleared here.
                if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.BlockingRoom)
                {
                    continue;
                }

                for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                {
                    for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                    {
                        GridCell point = new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y);

                        if (IsSuroundedByWallOrVoid(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y))
                        {
                            removeCandidates.Add(point);
                        }
                    }
                }
            }

            for (int i = 0; i < removeCandidates.Count; i++)
            {
                ClearTilesAt(removeCandidates[i].X, removeCandidates[i].Y, 1, 1);
            }
        }

        /// <summary>
        /// Places up to two DoorJammed doors per area, except exit, manual and start areas, on
        /// cells that IsValidPositionForDoor accepts. Two rolls, 1 in 4 and 1 in 8, decide the
        /// count, and an area that gets 0 is skipped without scanning. At export,
        /// GetXmlIdFromMapObject turns these into rotated doors with only the "DoorJammed" script.
        /// </summary>
        void GenerateStuckDoors()
        {
            List<GridCell> doorCandidates = new List<GridCell>();

            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.ExitRoom)
                {
                    continue;
                }

                if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.ManualRoom || AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.StartRoom)
                {
                    continue;
                }

                doorCandidates.Clear();

                int doorCountForRoom = 0;

                if (RandomRange(1, 4) == 1)
                {
                    doorCountForRoom += 1;
                }

                if (RandomRange(1, 8) == 1)
                {
                    doorCountForRoom += 1;
                }

                if (doorCountForRoom == 0)
                {
                    continue;
                }

                for (int y = 0; y < AreaBoundingBoxes[i].Height; y++)
                {
                    for (int x = 0; x < AreaBoundingBoxes[i].Width; x++)
                    {
                        // Every cell of the area box, wall ring included, is offered to
                        // IsValidPositionForDoor.
                        if (!IsValidPositionForDoor(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y))
                        {
                            continue;
                        }

                        doorCandidates.Add(new GridCell(AreaBoundingBoxes[i].X + x, AreaBoundingBoxes[i].Y + y));
                    }
                }

                for (int j = 0; j < doorCountForRoom; j++)
                {
                    // Candidates are drawn at random without repeats; one with a Door object in
                    // the 3 by 3 block around it is discarded and the next one is drawn.
                    while (doorCandidates.Count > 0)
                    {
                        int index = RandomRange(0, doorCandidates.Count - 1);
                        GridCell cell = doorCandidates[index];
                        doorCandidates.RemoveAt(index);

                        if (HasObjectInArea(cell.X - 1, cell.Y - 1, 3, 3, RandomFamilyTileId.Door))
                        {
                            continue;
                        }

                        // Placed as a single 1 by 1 Door object with the DoorJammed specific id.
                        SetTilesAt(cell.X, cell.Y, 1, 1, 1, 1, RandomFamilyTileId.Door, RandomSpecificTileId.DoorJammed);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sizes and types the space that will be entered through nextConnectionPoint, and writes
        /// its floor rectangle into the NextEnclosedSpace fields. It returns true only if that
        /// rectangle plus its one-cell wall ring overlaps no existing area box.
        /// nextConnectionPoint.AreaId is set even when the result is false, and the fields are
        /// overwritten either way.
        /// </summary>
        bool GenerateNextEnclosedSpace(RandomDungeonLinkedRoomConnectionPoint nextConnectionPoint, int dungeonDepth, bool hasExit, bool isAttachedRoom)
        {

            // Branch order decides the type. At depth 2 with a final boss and an exit, the space
            // is 7 to 8 cells a side. At depth 1 with an exit room, it is an ExitRoom of 3 to 4.
            // At depth 1 otherwise, and not attached, it is an ordinary Room of 3 to 4. Every
            // other case sizes by the settings.
            if (dungeonDepth == 2 && Settings.HasFinalBigBoss && hasExit == true)
            {
                NextEnclosedSpaceWidth = RandomRange(7, 8);
                NextEnclosedSpaceHeight = RandomRange(7, 8);

                nextConnectionPoint.AreaId = RandomDungeonAreaTypeId.BigBossRoom;

            }
            else if (dungeonDepth == 1 && Settings.HasExitRoom)
            {
                NextEnclosedSpaceWidth = RandomRange(3, 4);
                NextEnclosedSpaceHeight = RandomRange(3, 4);

                nextConnectionPoint.AreaId = RandomDungeonAreaTypeId.ExitRoom;

            }
            else if (dungeonDepth == 1 && !isAttachedRoom)
            {
                NextEnclosedSpaceWidth = RandomRange(3, 4);
                NextEnclosedSpaceHeight = RandomRange(3, 4);

                nextConnectionPoint.AreaId = RandomDungeonAreaTypeId.Room;
            }
            else
            {

                // The general case uses MinRoomSize and MaxroomSize, or the attached-room pair
                // when isAttachedRoom is set.
                int minWidth = Settings.MinRoomSize;
                int minHeight = Settings.MinRoomSize;

                int maxWidth = Settings.MaxroomSize;
                int maxHeight = Settings.MaxroomSize;

                if (isAttachedRoom)
                {
                    minWidth = Settings.MinAttachedRoomSize;
                    minHeight = Settings.MinAttachedRoomSize;

                    maxWidth = Settings.MaxAttachedRoomSize;
                    maxHeight = Settings.MaxAttachedRoomSize;
                }

                // The minimum along the door's wall is raised to the door's size so the opening
                // fits. A Right door of height 2 with a minimum size of 1 gives a minHeight of 2.
                if ((nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Right || nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Left) && nextConnectionPoint.Height > minHeight)
                {
                    minHeight = nextConnectionPoint.Height;
                }
                else if ((nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Top || nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Bottom) && nextConnectionPoint.Width > minWidth)
                {
                    minWidth = nextConnectionPoint.Width;
                }

                NextEnclosedSpaceWidth = RandomRange(minWidth, maxWidth);
                NextEnclosedSpaceHeight = RandomRange(minHeight, maxHeight);

                nextConnectionPoint.AreaId = RandomDungeonAreaTypeId.Room;

            }

            // The fields are reset so that a direction outside the four tested leaves the
            // rectangle at 0,0.
            NextEnclosedSpaceX = 0;
            NextEnclosedSpaceY = 0;

            // Top and Left put the floor so that it ends two cells before the connection, since
            // the cell in between becomes the new wall ring. For a Top connection at Y = 20 and a
            // height of 4, the floor covers rows 15 to 18 and its ring sits on row 19.
            if (nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Top)
            {
                NextEnclosedSpaceX = nextConnectionPoint.X;
                NextEnclosedSpaceY = nextConnectionPoint.Y - 1 - NextEnclosedSpaceHeight;
            }
            else if (nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Left)
            {
                NextEnclosedSpaceX = nextConnectionPoint.X - 1 - NextEnclosedSpaceWidth;
                NextEnclosedSpaceY = nextConnectionPoint.Y;
            }
            else if (nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Right)
            {
                // Right and Bottom start the floor at two past the connection, leaving the cell in
                // between for the new ring. A Right door at X = 65 puts the floor at X = 67 and
                // the ring at X = 66.
                NextEnclosedSpaceX = nextConnectionPoint.X + 2;
                NextEnclosedSpaceY = nextConnectionPoint.Y;
            }
            else if (nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Bottom)
            {
                NextEnclosedSpaceX = nextConnectionPoint.X;
                NextEnclosedSpaceY = nextConnectionPoint.Y + 2;
            }

            if ((nextConnectionPoint.AreaId == RandomDungeonAreaTypeId.Room ||
                nextConnectionPoint.AreaId == RandomDungeonAreaTypeId.StartRoom ||
                nextConnectionPoint.AreaId == RandomDungeonAreaTypeId.ExitRoom ||
                nextConnectionPoint.AreaId == RandomDungeonAreaTypeId.BigBossRoom))
            {
                // The space slides sideways by a random amount that still keeps the whole door
                // along its edge. Example: a Right door at Y = 62 of height 2 and a space of
                // height 4 slides up by RandomRange(0, 2); a shift of 1 gives floor rows 61 to 64,
                // which cover door rows 62 and 63.
                if (nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Bottom || nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Top)
                    NextEnclosedSpaceX -= RandomRange(0, NextEnclosedSpaceWidth - nextConnectionPoint.Width);
                else
                    NextEnclosedSpaceY -= RandomRange(0, NextEnclosedSpaceHeight - nextConnectionPoint.Height);
            }

            // The box tested is exactly the box BuildEnclosedSpace will add, the floor grown by
            // one on every side.
            return !IsBoundingAreaCovered(NextEnclosedSpaceX - 1, NextEnclosedSpaceY - 1, NextEnclosedSpaceWidth + 2, NextEnclosedSpaceHeight + 2);
        }

        /// <summary>
        /// Rectangle overlap against every area box, blocking strips included. Edges count as
        /// exclusive, so boxes that only touch do not collide: a box at X = 10 with width 5 ends
        /// before X = 15 and does not hit an area that starts at X = 15.
        /// </summary>
        bool IsBoundingAreaCovered(int x, int y, int width, int height)
        {
            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                if (x < AreaBoundingBoxes[i].X + AreaBoundingBoxes[i].Width &&
                    x + width > AreaBoundingBoxes[i].X &&
                    y < AreaBoundingBoxes[i].Y + AreaBoundingBoxes[i].Height &&
                    y + height > AreaBoundingBoxes[i].Y)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lays a walled manual room, places a door on the given wall cell with a DoorFloor under
        /// it, opens the next cell past the door into plain floor, and adds a StartLocation at a
        /// fixed offset from the room's corner. Only the Bottom and Right directions open that next
        /// cell and add the start location.
        /// </summary>
        void BuildManualRoomWithStartingLocationAndDoor(int x, int y, int width, int height, int doorX, int doorY, int startLocationX, int startLocationY, DungeonGeneratorDirectionId direction)
        {
            // The wall rectangle is laid first; the floor is then laid on the rectangle one cell
            // in.
            SetTilesAt(x, y, width, height, RandomFamilyTileId.Wall, true);
            SetTilesAt(x + 1, y + 1, width - 2, height - 2, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);

            // The box is registered as ManualRoom, so most later passes leave it alone.
            AreaBoundingBoxes.Add(new RandomDungeonAreaBoundingBox
            {
                X = x,
                Y = y,
                Width = width,
                Height = height,
                TypeId = RandomDungeonAreaTypeId.ManualRoom,
                DungeonDepth = 0,
            });

            // The door's wall cell is cleared before the DoorFloor and the Door object are stacked
            // on it.
            ClearTilesAt(doorX, doorY, 1, 1);
            SetTilesAt(doorX, doorY, 1, 1, 1, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.DoorFloor, direction, false);
            SetTilesAt(doorX, doorY, 1, 1, 1, 1, RandomFamilyTileId.Door, RandomSpecificTileId.None, direction, false);

            // Example: the call with room (61,54) size 4 by 6 and door (63,59) facing Bottom opens
            // (63,60), which lies in the starting room's top wall, and puts the start location at
            // (63,57).
            if (direction == DungeonGeneratorDirectionId.Bottom)
            {
                ClearTilesAt(doorX, doorY + 1, 1, 1);
                SetTilesAt(doorX, doorY + 1, 1, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);

                SetTilesAt(x + 2, y + 3, 1, 1, RandomFamilyTileId.StartLocation);
            }
            else if (direction == DungeonGeneratorDirectionId.Right)
            {
                ClearTilesAt(doorX + 1, doorY, 1, 1);
                SetTilesAt(doorX + 1, doorY, 1, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);
                // For the Right rooms, the opened cell lies in the starting room's left wall at X
                // = 60, and the start location is placed at (x + 3, y + 2).
                SetTilesAt(x + 3, y + 2, 1, 1, RandomFamilyTileId.StartLocation);
            }
        }

        /// <summary>
        /// Builds a fixed boss complex to the right of every area built so far, at Y = 60. Its
        /// parts are two 6 by 6 chambers on top, a 12 by 20 hall below them, and a 6 by 6 exit room
        /// with the down stairs. It then adds doors, tables, chairs, barrels, monsters and three
        /// traps along the hall's middle strip. A secret door in the left chamber links back to the
        /// one placed by GenerateSecretDoorToBigBossRoom.
        /// </summary>
        void BuildBigBossRoom()
        {
            // Starting from int.MinValue means the first box always replaces the value;
            // BuildStartingRoom has already added boxes, so the list is never empty here.
            int bigBossX = int.MinValue;
            int bigBossY = 60;

            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                if ((AreaBoundingBoxes[i].X + AreaBoundingBoxes[i].Width) > bigBossX)
                {
                    bigBossX = (AreaBoundingBoxes[i].X + AreaBoundingBoxes[i].Width);
                }
            }

            // A four-cell gap beyond the right-most box edge: if that edge is at X = 130, the
            // complex starts at X = 134.
            bigBossX += 4;

            // The left top chamber spans X to X + 5 and rows Y to Y + 5, with a 4 by 4 floor
            // inside.
            SetTilesAt(bigBossX, bigBossY, 6, 6, RandomFamilyTileId.Wall, true);
            SetTilesAt(bigBossX + 1, bigBossY + 1, 4, 4, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);
            // One ManualRoom box of 12 by 28 covers both chambers and the hall, so the passes that
            // skip manual rooms leave the whole complex alone.
            AreaBoundingBoxes.Add(new RandomDungeonAreaBoundingBox
            {
                X = bigBossX,
                Y = bigBossY,
                Width = 12,
                Height = 28,
                TypeId = RandomDungeonAreaTypeId.ManualRoom,
                DungeonDepth = 0,
            });

            // The first floor cell of the left chamber gets the secret door that pairs with
            // "bigBossMultiplayerDoor".
            SetTilesAt(bigBossX + 1, bigBossY + 1, 1, 1, RandomFamilyTileId.SecretDoor);
            SingleTiles[SingleTiles.Count - 1].Name = "bigBossRoomExitDoor";
            SingleTiles[SingleTiles.Count - 1].LinkToObject = "bigBossMultiplayerDoor";
            // The hall's wall ring starts at row Y + 6, directly under the chambers' bottom walls
            // at row Y + 5, so the walls there are two cells thick.
            SetTilesAt(bigBossX, bigBossY + 6, 12, 20, RandomFamilyTileId.Wall, true);
            SetTilesAt(bigBossX + 1, bigBossY + 7, 10, 18, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);

            // The right top chamber spans X + 6 to X + 11 and shares no cells with the left one;
            // their walls meet at columns X + 5 and X + 6.
            SetTilesAt(bigBossX + 6, bigBossY, 6, 6, RandomFamilyTileId.Wall, true);
            SetTilesAt(bigBossX + 7, bigBossY + 1, 4, 4, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);

            // Two-cell openings in the left chamber's right wall (rows Y + 2 to Y + 3) and bottom
            // wall (columns X + 2 to X + 3) get DoorFloor and then a single two-cell Door each.
            ClearTilesAt(bigBossX + 5, bigBossY + 2, 1, 2);
            ClearTilesAt(bigBossX + 2, bigBossY + 5, 2, 1);

            SetTilesAt(bigBossX + 5, bigBossY + 2, 1, 2, 1, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.DoorFloor, DungeonGeneratorDirectionId.Right, false);
            SetTilesAt(bigBossX + 2, bigBossY + 5, 2, 1, 1, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.DoorFloor, DungeonGeneratorDirectionId.Bottom, false);

            SetTilesAt(bigBossX + 5, bigBossY + 2, 1, 1, 1, 2, RandomFamilyTileId.Door, RandomSpecificTileId.None, DungeonGeneratorDirectionId.Right, false);
            SetTilesAt(bigBossX + 2, bigBossY + 5, 1, 1, 2, 1, RandomFamilyTileId.Door, RandomSpecificTileId.None, DungeonGeneratorDirectionId.Bottom, false);


            // The neighbouring walls behind those doors, at column X + 6 and row Y + 6, are opened
            // to plain floor so each door leads through the double wall.
            ClearTilesAt(bigBossX + 6, bigBossY + 2, 1, 2);
            ClearTilesAt(bigBossX + 2, bigBossY + 6, 2, 1);

            SetTilesAt(bigBossX + 6, bigBossY + 2, 1, 2, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);
            SetTilesAt(bigBossX + 2, bigBossY + 6, 2, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);

            // Columns X + 7 to X + 10 on rows Y + 5 and Y + 6 become floor, an open gap with no
            // door from the right chamber into the hall.
            ClearTilesAt(bigBossX + 7, bigBossY + 5, 4, 2);
            SetTilesAt(bigBossX + 7, bigBossY + 5, 4, 2, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);

            // Two 3 by 2 wall blocks on rows Y + 9 and Y + 10 jut in from both hall sides,
            // narrowing the hall.
            ClearTilesAt(bigBossX + 0, bigBossY + 9, 3, 2);
            SetTilesAt(bigBossX + 0, bigBossY + 9, 3, 2, RandomFamilyTileId.Wall, true);

            ClearTilesAt(bigBossX + 9, bigBossY + 9, 3, 2);
            SetTilesAt(bigBossX + 9, bigBossY + 9, 3, 2, RandomFamilyTileId.Wall, true);

            // Four tables in a 2 by 2 grid at columns X + 2 and X + 7 and rows Y + 13 and Y + 19.
            // Example: i = 1, j = 1 gives a table at (X + 7, Y + 19).
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    // Each table takes a 3 by 3 footprint, and the second SetTilesAt call lays
                    // that full-size object.
                    int x = bigBossX + 2 + (i * 5);
                    int y = bigBossY + 13 + (j * 6);

                    SetTilesAt(x, y, 1, 1, RandomFamilyTileId.BigTable);
                    SetTilesAt(x, y, 1, 1, 3, 3, RandomFamilyTileId.BigTable);

                    if (i == 0)
                    {
                        // Left-column tables get a chair on their left facing Right, right-column
                        // tables one on their right facing Left, and every table a chair under its
                        // middle facing Top.
                        SetTilesAt(x - 1, y + 1, 1, 1, 1, 1, RandomFamilyTileId.Chair, RandomSpecificTileId.None, DungeonGeneratorDirectionId.Right, false);
                    }
                    else
                    {
                        SetTilesAt(x + 3, y + 1, 1, 1, 1, 1, RandomFamilyTileId.Chair, RandomSpecificTileId.None, DungeonGeneratorDirectionId.Left, false);
                    }

                    SetTilesAt(x + 1, y + 3, 1, 1, 1, 1, RandomFamilyTileId.Chair, RandomSpecificTileId.None, DungeonGeneratorDirectionId.Top, false);
                }
            }

            SetTilesAt(bigBossX + 1, bigBossY + 8, 1, 1, 1, 1, RandomFamilyTileId.Chair, RandomSpecificTileId.None, DungeonGeneratorDirectionId.Right, false);

            // A 3 by 4 torture object sits inside the right chamber at columns X + 8 to X + 10.
            SetTilesAt(bigBossX + 8, bigBossY + 3, 1, 1, 3, 4, RandomFamilyTileId.TortureChamber);

            SetTilesAt(bigBossX + 1, bigBossY + 24, 1, 1, 4, 1, RandomFamilyTileId.Bookshelf);
            SetTilesAt(bigBossX + 7, bigBossY + 24, 1, 1, 4, 1, RandomFamilyTileId.Bookshelf);

            // These barrels get their scripts later from GenerateScripts, because they are placed
            // with no script list.
            SetTilesAt(bigBossX + 3, bigBossY + 1, 1, 1, 1, 1, RandomFamilyTileId.Barrel);
            SetTilesAt(bigBossX + 4, bigBossY + 1, 1, 1, 1, 1, RandomFamilyTileId.Barrel);
            SetTilesAt(bigBossX + 4, bigBossY + 4, 1, 1, 1, 1, RandomFamilyTileId.Barrel);
            SetTilesAt(bigBossX + 10, bigBossY + 1, 1, 1, 1, 1, RandomFamilyTileId.Barrel);
            SetTilesAt(bigBossX + 10, bigBossY + 2, 1, 1, 1, 1, RandomFamilyTileId.Barrel);

            // A two-cell door at columns X + 5 to X + 6 in the hall's bottom wall leads to the
            // exit room.
            ClearTilesAt(bigBossX + 5, bigBossY + 25, 2, 1);
            SetTilesAt(bigBossX + 5, bigBossY + 25, 2, 1, 1, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.DoorFloor, DungeonGeneratorDirectionId.Bottom, false);
            SetTilesAt(bigBossX + 5, bigBossY + 25, 1, 1, 2, 1, RandomFamilyTileId.Door, RandomSpecificTileId.None, DungeonGeneratorDirectionId.Bottom, false);

            // The exit room's top wall is row Y + 26, directly under the hall's bottom wall at Y +
            // 25; the next step opens it to match the door.
            SetTilesAt(bigBossX + 3, bigBossY + 26, 6, 6, RandomFamilyTileId.Wall, true);
            SetTilesAt(bigBossX + 4, bigBossY + 27, 4, 4, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);

            ClearTilesAt(bigBossX + 5, bigBossY + 26, 2, 1);
            SetTilesAt(bigBossX + 5, bigBossY + 26, 2, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);

            // The 2 by 2 stairs go at (X + 4, Y + 29) inside the exit room's floor.
            ClearTilesAt(bigBossX + 4, bigBossY + 29, 2, 2);
            SetTilesAt(bigBossX + 4, bigBossY + 29, 1, 1, 2, 2, RandomFamilyTileId.StairsExit, false);


            // A separate ExitRoom box, so the passes that skip exit rooms also skip this one.
            AreaBoundingBoxes.Add(new RandomDungeonAreaBoundingBox
            {
                X = bigBossX + 3,
                Y = bigBossY + 26,
                Width = 6,
                Height = 6,
                TypeId = RandomDungeonAreaTypeId.ExitRoom,
                DungeonDepth = 0,
            });

            // Every monster here has a fixed place and kind; GenerateScripts later gives each one
            // its death-loot script.
            SetTilesAt(bigBossX + 5, bigBossY + 22, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.OrcMage);
            SetTilesAt(bigBossX + 6, bigBossY + 22, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.Orc);

            SetTilesAt(bigBossX + 5, bigBossY + 17, 1, 1, 2, 2, RandomFamilyTileId.Monster, RandomSpecificTileId.OrcWarlord);
            SetTilesAt(bigBossX + 4, bigBossY + 16, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.Orc);
            SetTilesAt(bigBossX + 7, bigBossY + 16, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.Orc);

            SetTilesAt(bigBossX + 6, bigBossY + 14, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.Goblin);

            SetTilesAt(bigBossX + 1, bigBossY + 13, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.OrcMage);
            SetTilesAt(bigBossX + 10, bigBossY + 13, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.OrcMage);

            SetTilesAt(bigBossX + 5, bigBossY + 9, 1, 1, 2, 2, RandomFamilyTileId.Monster, RandomSpecificTileId.SkeletonBoss);
            SetTilesAt(bigBossX + 4, bigBossY + 9, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.Skeleton);
            SetTilesAt(bigBossX + 3, bigBossY + 9, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.Skeleton);
            SetTilesAt(bigBossX + 7, bigBossY + 9, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.Skeleton);
            SetTilesAt(bigBossX + 8, bigBossY + 9, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.Skeleton);

            SetTilesAt(bigBossX + 7, bigBossY + 10, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.Licha);
            SetTilesAt(bigBossX + 6, bigBossY + 7, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.Mummy);
            SetTilesAt(bigBossX + 8, bigBossY + 1, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.Mummy);

            SetTilesAt(bigBossX + 7, bigBossY + 3, 1, 1, 1, 1, RandomFamilyTileId.Monster, RandomSpecificTileId.Warlock);

            // The hall's middle two-column strip from row Y + 7 to Y + 24. It is never added to
            // AreaBoundingBoxes and exists only to limit where the three traps can go.
            var bigBossBridgeArea = new RandomDungeonAreaBoundingBox
            {
                X = bigBossX + 5,
                Y = bigBossY + 7,
                Width = 2,
                Height = 18,
                TypeId = RandomDungeonAreaTypeId.ManualRoom,
                DungeonDepth = 0,
            };

            GenerateTrapsInArea(bigBossBridgeArea, 3);
        }

        /// <summary>
        /// Builds the fixed start area. It has a 6 by 10 walled room at (60,60) with a two-cell
        /// exit door on its right wall, three manual rooms with start locations that open into it,
        /// and thin BlockingRoom boxes that keep chain spaces and side rooms off the cells around
        /// them. It also places the first-room chest and returns the exit connection for the chain.
        /// </summary>
        RandomDungeonLinkedRoomConnectionPoint BuildStartingRoom()
        {
            RandomDungeonLinkedRoomConnectionPoint firstConnection = new RandomDungeonLinkedRoomConnectionPoint();

            // The room's walls cover columns 60 to 65 and rows 60 to 69, with the floor inside at
            // 61 to 64 by 61 to 68.
            SetTilesAt(60, 60, 6, 10, RandomFamilyTileId.Wall, true);
            SetTilesAt(61, 61, 4, 8, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);

            AreaBoundingBoxes.Add(new RandomDungeonAreaBoundingBox
            {
                X = 60,
                Y = 60,
                Width = 6,
                Height = 10,
                TypeId = RandomDungeonAreaTypeId.StartRoom,
                DungeonDepth = 0,
            });

            // The direction is fixed to Right, so only the Right branch below builds the
            // connection; the first chain space always grows toward larger X.
            DungeonGeneratorDirectionId direction = DungeonGeneratorDirectionId.Right;

            OrderOfExitDirections.Add(direction);

            // The opening is two cells, reduced to MaxroomSize when that setting is smaller.
            int connectionSize = 2;

            if (connectionSize > Settings.MaxroomSize)
            {
                connectionSize = Settings.MaxroomSize;
            }

            // With a size of 2, the offset comes from RandomRange(2, 6). An offset of 4 puts the
            // door on rows 64 to 65 of the wall at X = 65.
            int randomOffsetX = RandomRange(2, 8 - connectionSize);

            if (direction == DungeonGeneratorDirectionId.Top)
            {
                firstConnection = new RandomDungeonLinkedRoomConnectionPoint { X = 60 + randomOffsetX, Y = 60, Width = connectionSize, Height = 1, Direction = DungeonGeneratorDirectionId.Top };
            }
            else if (direction == DungeonGeneratorDirectionId.Right)
            {
                firstConnection = new RandomDungeonLinkedRoomConnectionPoint { X = 65, Y = 60 + randomOffsetX, Width = 1, Height = connectionSize, Direction = DungeonGeneratorDirectionId.Right };
            }
            else if (direction == DungeonGeneratorDirectionId.Left)
            {
                firstConnection = new RandomDungeonLinkedRoomConnectionPoint { X = 60, Y = 60 + randomOffsetX, Width = 1, Height = connectionSize, Direction = DungeonGeneratorDirectionId.Left };
            }
            else if (direction == DungeonGeneratorDirectionId.Bottom)
            {
                firstConnection = new RandomDungeonLinkedRoomConnectionPoint { X = 60 + randomOffsetX, Y = 65, Width = connectionSize, Height = 1, Direction = DungeonGeneratorDirectionId.Bottom };
            }

            // The wall cells of the opening are cleared, covered with DoorFloor, and then given
            // one Door object spanning the opening.
            ClearTilesAt(firstConnection.X, firstConnection.Y, firstConnection.Width, firstConnection.Height);
            SetTilesAt(firstConnection.X, firstConnection.Y, firstConnection.Width, firstConnection.Height, 1, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.DoorFloor, firstConnection.Direction, false);
            SetTilesAt(firstConnection.X, firstConnection.Y, 1, 1, firstConnection.Width, firstConnection.Height, RandomFamilyTileId.Door, RandomSpecificTileId.None, firstConnection.Direction, false);

            // The three manual rooms sit above the start room and on its left at two heights. Each
            // one's door opens a cell in the start room's wall.
            BuildManualRoomWithStartingLocationAndDoor(61, 54, 4, 6, 63, 59, 63, 54, DungeonGeneratorDirectionId.Bottom);
            BuildManualRoomWithStartingLocationAndDoor(54, 61, 6, 4, 59, 63, 54, 63, DungeonGeneratorDirectionId.Right);
            BuildManualRoomWithStartingLocationAndDoor(54, 66, 6, 4, 59, 68, 54, 68, DungeonGeneratorDirectionId.Right);

            // The seven BlockingRoom boxes, all at depth -1, form a thin fence on rows 53 and 70
            // and columns 53, 60 and 65 around the manual rooms. IsBoundingAreaCovered counts
            // them, so nothing is built there; most later passes skip them.
            AreaBoundingBoxes.Add(new RandomDungeonAreaBoundingBox
            {
                X = 60,
                Y = 53,
                Width = 6,
                Height = 1,
                TypeId = RandomDungeonAreaTypeId.BlockingRoom,
                DungeonDepth = -1,
            });

            AreaBoundingBoxes.Add(new RandomDungeonAreaBoundingBox
            {
                X = 60,
                Y = 53,
                Width = 1,
                Height = 6,
                TypeId = RandomDungeonAreaTypeId.BlockingRoom,
                DungeonDepth = -1,
            });

            AreaBoundingBoxes.Add(new RandomDungeonAreaBoundingBox
            {
                X = 65,
                Y = 53,
                Width = 1,
                Height = 6,
                TypeId = RandomDungeonAreaTypeId.BlockingRoom,
                DungeonDepth = -1,
            });

            AreaBoundingBoxes.Add(new RandomDungeonAreaBoundingBox
            {
                X = 53,
                Y = 60,
                Width = 1,
                Height = 6,
                TypeId = RandomDungeonAreaTypeId.BlockingRoom,
                DungeonDepth = -1,
            });

            AreaBoundingBoxes.Add(new RandomDungeonAreaBoundingBox
            {
                X = 53,
                Y = 60,
                Width = 6,
                Height = 1,
                TypeId = RandomDungeonAreaTypeId.BlockingRoom,
                DungeonDepth = -1,
            });

            AreaBoundingBoxes.Add(new RandomDungeonAreaBoundingBox
            {
                X = 53,
                Y = 65,
                Width = 1,
                Height = 6,
                TypeId = RandomDungeonAreaTypeId.BlockingRoom,
                DungeonDepth = -1,
            });

            AreaBoundingBoxes.Add(new RandomDungeonAreaBoundingBox
            {
                X = 53,
                Y = 70,
                Width = 12,
                Height = 1,
                TypeId = RandomDungeonAreaTypeId.BlockingRoom,
                DungeonDepth = -1,
            });

            // The start chest gets its own scripts here, which GenerateScripts then leaves in
            // place because the list is already set.
            SetTilesAt(61, 66, 1, 1, RandomFamilyTileId.Chest);
            SingleTiles[SingleTiles.Count - 1].ScriptRefs = new List<string>();
            SingleTiles[SingleTiles.Count - 1].ScriptRefs.Add("OpenChestManualDrops");
            SingleTiles[SingleTiles.Count - 1].ScriptRefs.Add("DropMultiplayerChestFirstRoom");

            return firstConnection;
        }

        /// <summary>
        /// Door width for a chain exit: always 2 at depth 2 when a final boss is set, which is the
        /// door toward the boss-sized space. Otherwise IsRandomChance(80) picks 1, and the rest of
        /// the time 2.
        /// </summary>
        int CalculatedRandomDoorSize(int dungeonDepth)
        {
            if (dungeonDepth == 2 && Settings.HasFinalBigBoss)
            {
                return 2;
            }
            else if (IsRandomChance(80))
                return 1;
            else
                return 2;
        }

        /// <summary>
        /// Picks Room or Corridor from the types of the most recent boxes. After a Room, a roll of
        /// 15 or less out of 100 gives another Room. After a run of corridors, a series of rolls
        /// with a rising threshold decides. In every other case, and when no roll succeeds, the
        /// result is Corridor.
        /// </summary>
        RandomDungeonAreaTypeId CalculateNextRoomType()
        {
            if (AreaBoundingBoxes.Count > 0 && AreaBoundingBoxes[AreaBoundingBoxes.Count - 1].TypeId == RandomDungeonAreaTypeId.Room)
            {
                if (!(RandomRange(1, 100) > 15))
                    return RandomDungeonAreaTypeId.Room;
            }
            else if (AreaBoundingBoxes.Count > 0 && AreaBoundingBoxes[AreaBoundingBoxes.Count - 1].TypeId == RandomDungeonAreaTypeId.Corridor)
            {
                // Counts the unbroken run of corridors at the end of the list.
                int count = 0;

                for (int i = AreaBoundingBoxes.Count - 1; i >= 0; i--)
                {
                    if (AreaBoundingBoxes[i].TypeId == RandomDungeonAreaTypeId.Corridor)
                        count += 1;
                    else
                        break;
                }

                // The threshold grows by i * 25 before each roll: with 3 corridors, the rolls are
                // tested against 10, 35 and 85, and the first success returns Room.
                int chance = 10;

                for (int i = 0; i < count; i++)
                {
                    chance += (i * 25);

                    if (RandomRange(1, 100) <= chance)
                    {
                        return RandomDungeonAreaTypeId.Room;
                    }
                }

            }

            return RandomDungeonAreaTypeId.Corridor;
        }

        /// <summary>
        /// Picks one of the allowed directions at weighted random. Each direction starts at 30
        /// entries in a pool, loses 10 for each of the last three exits that match it, and one
        /// entry is drawn. Example: a history ending Right, Top, Right with Bottom, Right and Top
        /// allowed gives weights 30, 10 and 20.
        /// </summary>
        DungeonGeneratorDirectionId CalculateRandomDirection(List<DungeonGeneratorDirectionId> allowedDirections)
        {
            // The capacity is only a size hint; the pool holds the sum of the weights.
            List<DungeonGeneratorDirectionId> possibleDirections = new List<DungeonGeneratorDirectionId>(allowedDirections.Count * 30);

            for (int i = 0; i < allowedDirections.Count; i++)
            {
                int chance = 30;

                // Each of the last three exits is compared separately, so a direction taken in all
                // three ends with weight 0 and cannot come out of the pool.
                if (OrderOfExitDirections.Count > 0)
                    if (OrderOfExitDirections[OrderOfExitDirections.Count - 1] == allowedDirections[i])
                        chance -= 10;

                if (OrderOfExitDirections.Count > 1)
                    if (OrderOfExitDirections[OrderOfExitDirections.Count - 2] == allowedDirections[i])
                        chance -= 10;

                if (OrderOfExitDirections.Count > 2)
                    if (OrderOfExitDirections[OrderOfExitDirections.Count - 3] == allowedDirections[i])
                        chance -= 10;

                for (int j = 0; j < chance; j++)
                {
                    possibleDirections.Add(allowedDirections[i]);
                }
            }

            // If every allowed direction has weight 0, the pick falls back to an unweighted choice
            // among them.
            if (possibleDirections.Count == 0)
            {
                return allowedDirections[RandomRange(0, allowedDirections.Count - 1)];
            }

            return possibleDirections[RandomRange(0, possibleDirections.Count - 1)];
        }


        /// <summary>
        /// Draws one space of the chain with its floor at the given rectangle, registers its box,
        /// opens the wall cell behind the entry door, and looks for an exit. It returns the exit
        /// connection, or null at depth 0, when hasExit is false, or when no allowed direction
        /// leads to a non-overlapping next space. A successful exit leaves the NextEnclosedSpace
        /// fields set for the next call.
        /// </summary>
        RandomDungeonLinkedRoomConnectionPoint BuildEnclosedSpace(RandomDungeonLinkedRoomConnectionPoint entryConnectionPoint, int floorX, int floorY, int floorWidth, int floorHeight, int dungeonDepth, bool hasExit, bool isAttachedRoom)
        {
            // One connection object is reused across the direction attempts, and each attempt
            // overwrites its fields.
            RandomDungeonLinkedRoomConnectionPoint nextConnectionPoint = new RandomDungeonLinkedRoomConnectionPoint();

            List<DungeonGeneratorDirectionId> allowedDirections = new List<DungeonGeneratorDirectionId>(3);

            // With hasExit false the direction list stays empty, so no exit is searched and the
            // method returns null.
            if (hasExit)
            {

                // A boss-sized space may exit only straight ahead, in the direction it was
                // entered.
                if (entryConnectionPoint.AreaId == RandomDungeonAreaTypeId.BigBossRoom)
                {
                    allowedDirections.Add(entryConnectionPoint.Direction);
                }
                else
                {
                    // Otherwise any direction except back toward the entry is allowed; entering
                    // with Right allows Bottom, Right and Top.
                    switch (entryConnectionPoint.Direction)
                    {
                        case DungeonGeneratorDirectionId.Top:
                            allowedDirections.Add(DungeonGeneratorDirectionId.Left);
                            allowedDirections.Add(DungeonGeneratorDirectionId.Right); allowedDirections.Add(DungeonGeneratorDirectionId.Top);
                            break;
                        case DungeonGeneratorDirectionId.Right:
                            allowedDirections.Add(DungeonGeneratorDirectionId.Bottom);
                            allowedDirections.Add(DungeonGeneratorDirectionId.Right);
                            allowedDirections.Add(DungeonGeneratorDirectionId.Top);
                            break;
                        case DungeonGeneratorDirectionId.Bottom:
                            allowedDirections.Add(DungeonGeneratorDirectionId.Left);
                            allowedDirections.Add(DungeonGeneratorDirectionId.Right);
                            allowedDirections.Add(DungeonGeneratorDirectionId.Bottom);
                            break;
                        case DungeonGeneratorDirectionId.Left:
                            allowedDirections.Add(DungeonGeneratorDirectionId.Bottom);
                            allowedDirections.Add(DungeonGeneratorDirectionId.Left);
                            allowedDirections.Add(DungeonGeneratorDirectionId.Top);
                            break;
                    }
                }
            }

            // The full rectangle grown by one is laid as wall first, and then the inner rectangle
            // as DungeonFloor, leaving a one-cell wall ring.
            SetTilesAt(floorX - 1, floorY - 1, floorWidth + 2, floorHeight + 2, RandomFamilyTileId.Wall, true);
            SetTilesAt(floorX, floorY, floorWidth, floorHeight, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);


            // The box includes the wall ring and takes its type from the AreaId that
            // GenerateNextEnclosedSpace set on the entry connection.
            RandomDungeonAreaBoundingBox boundingArea = new RandomDungeonAreaBoundingBox
            {
                X = floorX - 1,
                Y = floorY - 1,
                Width = floorWidth + 2,
                Height = floorHeight + 2,
                TypeId = entryConnectionPoint.AreaId,
                DungeonDepth = dungeonDepth,
            };

            boundingArea.IsAttachedRoom = isAttachedRoom;

            AreaBoundingBoxes.Add(boundingArea);

            // The new ring cells right behind the entry door become floor, so the door opens into
            // the space. A Right entry door at (65,62) of height 2 opens (66,62) and (66,63).
            if (entryConnectionPoint.Direction == DungeonGeneratorDirectionId.Top)
            {
                ClearTilesAt(entryConnectionPoint.X, entryConnectionPoint.Y - 1, entryConnectionPoint.Width, entryConnectionPoint.Height);
                SetTilesAt(entryConnectionPoint.X, entryConnectionPoint.Y - 1, entryConnectionPoint.Width, entryConnectionPoint.Height, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);
            }
            else if (entryConnectionPoint.Direction == DungeonGeneratorDirectionId.Right)
            {
                ClearTilesAt(entryConnectionPoint.X + 1, entryConnectionPoint.Y, entryConnectionPoint.Width, entryConnectionPoint.Height);
                SetTilesAt(entryConnectionPoint.X + 1, entryConnectionPoint.Y, entryConnectionPoint.Width, entryConnectionPoint.Height, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);
            }
            else if (entryConnectionPoint.Direction == DungeonGeneratorDirectionId.Left)
            {
                ClearTilesAt(entryConnectionPoint.X - 1, entryConnectionPoint.Y, entryConnectionPoint.Width, entryConnectionPoint.Height);
                SetTilesAt(entryConnectionPoint.X - 1, entryConnectionPoint.Y, entryConnectionPoint.Width, entryConnectionPoint.Height, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);
            }
            else if (entryConnectionPoint.Direction == DungeonGeneratorDirectionId.Bottom)
            {
                ClearTilesAt(entryConnectionPoint.X, entryConnectionPoint.Y + 1, entryConnectionPoint.Width, entryConnectionPoint.Height);
                SetTilesAt(entryConnectionPoint.X, entryConnectionPoint.Y + 1, entryConnectionPoint.Width, entryConnectionPoint.Height, RandomFamilyTileId.Floor, RandomSpecificTileId.DungeonFloor, false);
            }

            // Depth 0 is the last space of the chain, so no exit is made and the null result ends
            // BuildRandomDungeon's loop.
            if (dungeonDepth == 0)
            {
                return null;
            }

            while (allowedDirections.Count > 0)
            {
                // Each attempt draws from the directions still allowed, weighted by the recent
                // exit history.
                nextConnectionPoint.Direction = CalculateRandomDirection(allowedDirections);

                // The depth stored on the connection is that of the space being built;
                // BuildRandomDungeon passes the next, lower depth when it builds the space this
                // exit leads to.
                nextConnectionPoint.DungeonDepth = dungeonDepth;

                // The door normally needs two cells of room along the wall, fewer if MaxroomSize
                // is 1. For a wall side under two cells long it drops to 1.
                int doorSize = 2;

                if (doorSize > Settings.MaxroomSize)
                {
                    doorSize = Settings.MaxroomSize;
                }

                if (nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Bottom)
                {
                    if (floorWidth < 2)
                    {
                        doorSize = 1;
                    }

                    // Example for a Bottom exit: floorX 67 and width 5 give X = 67 plus
                    // RandomRange(0, 3), and Y is the bottom wall row, floorY + floorHeight.
                    nextConnectionPoint.X = floorX + RandomRange(0, floorWidth - doorSize);
                    nextConnectionPoint.Y = floorY + floorHeight;
                    // When the room allows two cells, the door's actual width comes from
                    // CalculatedRandomDoorSize, so it can still be 1.
                    nextConnectionPoint.Width = doorSize > 1 ? CalculatedRandomDoorSize(dungeonDepth) : 1;
                    nextConnectionPoint.Height = 1;
                }
                else if (nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Left)
                {
                    if (floorHeight < 2)
                    {
                        doorSize = 1;
                    }

                    // A Left exit sits on the left wall column, at floorX - 1.
                    nextConnectionPoint.X = floorX - 1;
                    nextConnectionPoint.Y = floorY + RandomRange(0, floorHeight - doorSize);
                    nextConnectionPoint.Width = 1;
                    nextConnectionPoint.Height = doorSize > 1 ? CalculatedRandomDoorSize(dungeonDepth) : 1;
                }
                else if (nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Right)
                {
                    if (floorHeight < 2)
                    {
                        doorSize = 1;
                    }

                    nextConnectionPoint.X = floorX + floorWidth;
                    nextConnectionPoint.Y = floorY + RandomRange(0, floorHeight - doorSize);
                    nextConnectionPoint.Width = 1;
                    nextConnectionPoint.Height = doorSize > 1 ? CalculatedRandomDoorSize(dungeonDepth) : 1;
                }
                else if (nextConnectionPoint.Direction == DungeonGeneratorDirectionId.Top)
                {
                    if (floorWidth < 2)
                    {
                        doorSize = 1;
                    }

                    nextConnectionPoint.X = floorX + RandomRange(0, floorWidth - doorSize);
                    nextConnectionPoint.Y = floorY - 1;
                    nextConnectionPoint.Width = doorSize > 1 ? CalculatedRandomDoorSize(dungeonDepth) : 1;
                    nextConnectionPoint.Height = 1;
                }

                // The trial overwrites the NextEnclosedSpace fields. On success the direction is
                // recorded and the door is laid; on failure this direction is dropped and another
                // one is tried.
                if (GenerateNextEnclosedSpace(nextConnectionPoint, dungeonDepth, true, isAttachedRoom))
                {
                    // Only exits actually taken enter the direction history that
                    // CalculateRandomDirection weighs.
                    OrderOfExitDirections.Add(nextConnectionPoint.Direction);

                    // The exit's wall cells are cleared, given DoorFloor cells facing the exit
                    // direction, and then one Door object spanning the opening.
                    ClearTilesAt(nextConnectionPoint.X, nextConnectionPoint.Y, nextConnectionPoint.Width, nextConnectionPoint.Height);
                    SetTilesAt(nextConnectionPoint.X, nextConnectionPoint.Y, nextConnectionPoint.Width, nextConnectionPoint.Height, 1, 1, RandomFamilyTileId.Floor, RandomSpecificTileId.DoorFloor, nextConnectionPoint.Direction, false);
                    SetTilesAt(nextConnectionPoint.X, nextConnectionPoint.Y, 1, 1, nextConnectionPoint.Width, nextConnectionPoint.Height, RandomFamilyTileId.Door, RandomSpecificTileId.None, nextConnectionPoint.Direction, false);

                    break;
                }

                // A failed direction is removed, so each direction is tried at most once.
                allowedDirections.Remove(nextConnectionPoint.Direction);
            }

            // The list is still non-empty only when the loop ended through the success break.
            if (allowedDirections.Count > 0)
                return nextConnectionPoint;

            // Every allowed direction overlapped existing boxes, so the chain cannot continue from
            // this space.
            return null;
        }
    }
}
