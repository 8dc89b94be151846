/*
 * Provides the shared tile store, random helpers and grid queries that random dungeon generators
 * build on. SetTilesAt records each placed object twice: once in SingleTiles, and once in
 * TilesPerCell under every cell its width and height cover. Every Has and Is predicate reads only
 * TilesPerCell, so a placement is visible to them as soon as it is made. ClearTilesAt undoes
 * placements over a rectangle by dropping anchored objects from SingleTiles and emptying the
 * covered cell lists. BuildRandomDungeon resets the counter used to name objects, and the small
 * data classes carry settings, room and area geometry, and connection points.
 */
using System;
using System.Collections.Generic;
using DarkQuestSilverlight;

/// <summary>
/// Plain parameter holder, declared outside the namespace and read by generators through the
/// Settings field; every field has a default, so a new instance is usable without setup.
/// </summary>
public class RandomGeneratorSettings
{
    public bool HasFinalBigBoss = false;
    public bool HasExitRoom = false;
    public float StuckDoorsToFloorTilesRatioPer100Floors = 1.0f;
    public int ExitsPerRoomCorridorMin = 1;
    public int ExitsPerRoomCorridorMax = 1;
    public int MinRoomSize = 1;
    public int MaxroomSize = 4;
    public int MinAttachedRoomSize = 1;
    public int MaxAttachedRoomSize = 5;
    public int AttachedRoomRatio = 60;
    public int TrapsRatio = 7;
    public int DungeonLength = 18;
}

namespace AdventureEditor.RandomDungeonGenerators
{
    /// <summary>
    /// Pairs a map object type with the script references attached to it; the list starts empty
    /// rather than null.
    /// </summary>
    public class RandomDungeonTileMapObjectData
    {
        public MapObjectType Type;
        public List<string> ScriptRefs = new List<string>();
    }
    /// <summary>
    /// AdjacentTiles has four slots, and each slot is null until it is assigned.
    /// </summary>
    public class RandomDungeonLinkedTileData
    {
        public List<RandomDungeonTileMapObjectData> MapObjects = new List<RandomDungeonTileMapObjectData>();
        public RandomDungeonLinkedTileData[] AdjacentTiles = new RandomDungeonLinkedTileData[4];
    }
    /// <summary>
    /// Room rectangle with its point of entry; the constructor sets geometry only, so PointofEntry
    /// keeps its enum default until assigned.
    /// </summary>
    public class RandomDungeonRoomData
    {
        public DungeonGeneratorDirectionId PointofEntry;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public RandomDungeonRoomData(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
    public class RandomDungeonTileObject
    {
        public DungeonGeneratorDirectionId RoomDirection;
        public RandomFamilyTileId Id;
        public RandomSpecificTileId SpecificId;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public List<string> ScriptRefs;
        public List<XmlNameValuePair> DynamicVariables;
        public RandomDungeonLinkedRoomConnectionPoint ConnectionPoint;
        public string Name;
        public string LinkToObject;

        /// <summary>
        /// Only the family id and anchor cell are set here; Width and Height stay 0 and the lists
        /// stay null. SetTilesAt fills in the footprint, direction, specific id, connection point
        /// and name.
        /// </summary>
        public RandomDungeonTileObject(RandomFamilyTileId id, int x, int y)
        {
            Id = id;
            X = x;
            Y = y;
        }
    }
    public class RandomDungeonAreaBoundingBox
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public RandomDungeonAreaTypeId TypeId;
        public int DungeonDepth;
        public bool IsAttachedRoom;
    }
    /// <summary>
    /// Describes a connection point's own rectangle and facing. The NextEnclosedSpace fields hold a
    /// second rectangle alongside it.
    /// </summary>
    public class RandomDungeonLinkedRoomConnectionPoint
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public DungeonGeneratorDirectionId Direction;
        public RandomDungeonAreaTypeId AreaId;
        public int DungeonDepth;
        public bool LeadsToAttachedRoom;
        public int NextEnclosedSpaceX;
        public int NextEnclosedSpaceY;
        public int NextEnclosedSpaceWidth;
        public int NextEnclosedSpaceHeight;

    }
    /// <summary>
    /// Concrete generators work through the protected helpers below, and every query they make goes
    /// through TilesPerCell.
    /// </summary>
    public abstract class RandomDungeonGeneratorBase 
    {
        /// <summary>
        /// One randomizer is shared by IsRandomChance and RandomRange, so the sequence of calls
        /// decides the layout for a given seed.
        /// </summary>
        protected CustomRandom Randomizer;
        public int Width;
        public int Height;
        public RandomGeneratorSettings Settings;

        /// <summary>
        /// Order matters here: GetBoundingBoxForLocation returns the first box that contains a
        /// point, so earlier boxes win where boxes overlap.
        /// </summary>
        protected List<RandomDungeonAreaBoundingBox> AreaBoundingBoxes = new List<RandomDungeonAreaBoundingBox>();
        /// <summary>
        /// Holds one entry per placed object, keyed only by its anchor X and Y.
        /// </summary>
        public List<RandomDungeonTileObject> SingleTiles = new List<RandomDungeonTileObject>();
        /// <summary>
        /// Maps each covered cell to the objects overlapping it, so a multi-cell object appears in
        /// several lists. After ClearTilesAt a key can remain with an empty list, and the
        /// predicates below treat that case differently from a missing key.
        /// </summary>
        public Dictionary<GridCell, List<RandomDungeonTileObject>> TilesPerCell = new Dictionary<GridCell, List<RandomDungeonTileObject>>();

        /// <summary>
        /// Numbers objects so that each one placed in a build gets a distinct Name. It is 0 until
        /// BuildRandomDungeon sets it to 1.
        /// </summary>
        uint MapMapobjectCounter;

        public RandomDungeonGeneratorBase(CustomRandom randomizer, RandomGeneratorSettings settings)
        {
            Randomizer = randomizer;
            Settings = settings;
        }
        public virtual bool BuildRandomDungeon()
        {
            // Restarts naming at Mapobject_1 for each build.
            MapMapobjectCounter = 1;
            return true;
        }
        protected bool IsRandomChance(int chance)
        {
            // Draws from Next(1, 101), which RandomRange's +1 shows to have an exclusive upper
            // bound, so the roll is 1 to 100. A chance of 7 is true for 7 of those values, 0 never
            // passes and 100 always passes.
            if (Randomizer.Next(1, 101) <= chance)
                return true;
            return false;
        }
        public int RandomRange(int min, int max)
        {
            // Adds 1 so that max is inclusive: RandomRange(1, 4) can return 1, 2, 3 or 4.
            return Randomizer.Next(min, max + 1);
        }
        /// <summary>
        /// Bounds are half-open. A box with X = 2 and Width = 3 covers x values 2, 3 and 4, and x =
        /// 5 falls outside it. Returns null when no box contains the point.
        /// </summary>
        protected RandomDungeonAreaBoundingBox GetBoundingBoxForLocation(int x, int y)
        {
            for (int i = 0; i < AreaBoundingBoxes.Count; i++)
            {
                if (x < AreaBoundingBoxes[i].X) continue;
                if (y < AreaBoundingBoxes[i].Y) continue;
                if (x >= (AreaBoundingBoxes[i].X + AreaBoundingBoxes[i].Width)) continue;
                if (y >= (AreaBoundingBoxes[i].Y + AreaBoundingBoxes[i].Height)) continue;

                return AreaBoundingBoxes[i];
            }
            return null;
        }
        /// <summary>
        /// A negative width or height walks left or up from x,y. For example, width -3 at x = 10
        /// covers x = 10, 9 and 8. Only objects anchored inside the rectangle leave SingleTiles,
        /// and only the cell lists inside it are emptied.
        /// </summary>
        protected void ClearTilesAt(int x, int y, int width, int height)
        {
            int modYheight = 1;
            if (height < 0)
                modYheight = -1;

            int modWidth = 1;
            if (width < 0)
                modWidth = -1;

            // Matches are collected first and removed after the scan, because removing from
            // SingleTiles while indexing it by a would shift entries and skip some.
            List<RandomDungeonTileObject> removeObjects = new List<RandomDungeonTileObject>();

            for (int j = 0; j < Math.Abs(height); j++)
            {
                for (int i = 0; i < Math.Abs(width); i++)
                {
                    for (int a = 0; a < SingleTiles.Count; a++)
                    {
                        if (SingleTiles[a].X == (modWidth * i + x) && SingleTiles[a].Y == (modYheight * j + y))
                        {
                            removeObjects.Add(SingleTiles[a]);
                        }
                    }
                    GridCell gc = new GridCell((modWidth * i + x), (modYheight * j + y));
                    List<RandomDungeonTileObject> values = null;
                    if (TilesPerCell.TryGetValue(gc, out values))
                    {
                        // The list is cleared and its key kept. HasWallOrVoidAt therefore reports
                        // such a cell as not wall or void, while HasTileTypeAt with Void still
                        // counts it as void.
                        values.Clear();
                    }
                }
            }
            for (int i = 0; i < removeObjects.Count; i++)
            {
                SingleTiles.Remove(removeObjects[i]);
            }
        }
        /// <summary>
        /// Returns true only if the cell holds at least one DungeonFloor floor and nothing else
        /// except Debris. DungeonFloor plus Debris gives true, DungeonFloor plus a Door gives
        /// false, Debris alone gives false, and an unmapped cell gives false.
        /// </summary>
        protected bool HasEmptyFloorAt(int x, int y)
        {
            int noneFloorCount = 0;
            int floorCount = 0;
            List<RandomDungeonTileObject> values = null;
            if (TilesPerCell.TryGetValue(new GridCell(x, y), out values))
            {
                for (int j = 0; j < values.Count; j++)
                {
                    if(values[j].Id == RandomFamilyTileId.Floor && values[j].SpecificId == RandomSpecificTileId.DungeonFloor)
                    {
                        floorCount++;
                    }
                    else if(values[j].Id == RandomFamilyTileId.Debris)
                    {
                        continue;
                    }
                    else
                    {
                        noneFloorCount++;
                    }
                }
            }
            if (floorCount > 0 && noneFloorCount == 0)
                return true;
            return false;
        }
        /// <summary>
        /// Needs both the family and the specific id to match on one object; an unmapped cell gives
        /// false.
        /// </summary>
        protected bool HasTileTypeAt(int x, int y, RandomFamilyTileId id, RandomSpecificTileId specificId)
        {
            List<RandomDungeonTileObject> values;
            if (TilesPerCell.TryGetValue(new GridCell(x, y), out values))
            {
                for (int j = 0; j < values.Count; j++)
                {
                    if(values[j].Id == id && values[j].SpecificId == specificId)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A cell with no key counts as wall or void, so positions outside everything placed read
        /// as blocked. A key with an empty list gives false.
        /// </summary>
        protected bool HasWallOrVoidAt(int x, int y)
        {
            List<RandomDungeonTileObject> values;
            if (TilesPerCell.TryGetValue(new GridCell(x, y), out values))
            {
                for (int j = 0; j < values.Count; j++)
                {
                    if (values[j].Id == RandomFamilyTileId.Wall || values[j].Id == RandomFamilyTileId.Void)
                        return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }
 
        /// <summary>
        /// Void also matches a cell with no key or with an empty list. This makes unmapped and
        /// cleared cells count as void for every caller that asks for Void.
        /// </summary>
        protected bool HasTileTypeAt(int x, int y, RandomFamilyTileId id)
        {
            List<RandomDungeonTileObject> values;
            if (TilesPerCell.TryGetValue(new GridCell(x, y), out values))
            {
                for (int j = 0; j < values.Count; j++)
                {
                    if (values[j].Id == id)
                        return true;
                }
            }
            // When the key is missing, TryGetValue leaves values null, which this test relies on.
            if(id == RandomFamilyTileId.Void && (values == null || values.Count == 0))
                return true;

            return false;
        }
        /// <summary>
        /// Scans the rectangle from x,y rightward and downward and stops at the first match. A zero
        /// or negative width or height scans nothing and gives false.
        /// </summary>
        protected bool HasObjectInArea(int x, int y, int width, int height, RandomFamilyTileId id)
        {
            for(int j =0; j< height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    if (HasTileTypeAt(x + i, y + j, id))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Scans the same rectangle, width by height from x,y, for a tile of family id and returns
        /// at the first hit.
        /// </summary>
        protected bool HasObjectInAreaWithWidthAndHeight(int x, int y, int width, int height, int objectWidth, int objectHeight, RandomFamilyTileId id)
        {
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    if (HasTileTypeAt(x + i, y + j, id))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Checks the full 3x3 block including the centre. Because Void covers unmapped cells, a
        /// cell at the edge of the placed area can pass.
        /// </summary>
        protected bool IsSuroundedByWallOrVoid(int x, int y)
        {
            for (int j = -1; j <= 1; j++)
            {
                for (int i = -1; i <= 1; i++)
                {
                    if (!HasTileTypeAt(x + i, y + j, RandomFamilyTileId.Wall) && !HasTileTypeAt(x + i, y + j, RandomFamilyTileId.Void))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// A door spot must be a wall cell with no door in the surrounding 3x3. The wall must
        /// continue on both sides along one axis, with no floor or door two cells further along
        /// that axis. At least one orthogonal neighbour must be empty floor. For example, a wall at
        /// (5,3) with walls at (4,3) and (6,3), neither floor nor door at (3,3) or (7,3), and
        /// DungeonFloor at (5,4) passes.
        /// </summary>
        protected bool IsValidPositionForDoor(int x, int y)
        {
            if (!HasTileTypeAt(x, y, RandomFamilyTileId.Wall))
                return false;
            if (HasObjectInArea(x - 1, y - 1, 3, 3, RandomFamilyTileId.Door))
                return false;
            // don't put a door in the wall if there is a floor or door two tiles away along the wall
            if (HasTileTypeAt(x + 1, y, RandomFamilyTileId.Wall) && HasTileTypeAt(x - 1, y, RandomFamilyTileId.Wall))
            {
                if (HasTileTypeAt(x + 2, y, RandomFamilyTileId.Floor))
                    return false;
                if (HasTileTypeAt(x - 2, y, RandomFamilyTileId.Floor))
                    return false;
                if (HasTileTypeAt(x + 2, y, RandomFamilyTileId.Door))
                    return false;
                if (HasTileTypeAt(x - 2, y, RandomFamilyTileId.Door))
                    return false;
            }
            else if (HasTileTypeAt(x, y + 1, RandomFamilyTileId.Wall) && HasTileTypeAt(x, y - 1, RandomFamilyTileId.Wall))
            {
                if (HasTileTypeAt(x, y + 2, RandomFamilyTileId.Floor))
                    return false;
                if (HasTileTypeAt(x, y - 2, RandomFamilyTileId.Floor))
                    return false;
                if (HasTileTypeAt(x, y + 2, RandomFamilyTileId.Door))
                    return false;
                if (HasTileTypeAt(x, y - 2, RandomFamilyTileId.Door))
                    return false;
            }
            else
            {
                // A wall end or corner has no straight run through it and is rejected.
                return false;
            }
            if (HasEmptyFloorAt(x + 1, y) ||
                HasEmptyFloorAt(x - 1, y) ||
                HasEmptyFloorAt(x, y + 1) ||
                HasEmptyFloorAt(x, y - 1))
            {
                return true;
            }
            return false;
        }
        protected bool IsInCorner(int x, int y)
        {
            // The cell must itself be floor, and the three cells of one quadrant must all be wall.
            // For top-left these are left, up-left and up, where up means y - 1.
            if (HasTileTypeAt(x, y, RandomFamilyTileId.Floor))
            {
                //GetTopLeftCell
                if (HasTileTypeAt(x - 1, y, RandomFamilyTileId.Wall) && HasTileTypeAt(x - 1, y - 1, RandomFamilyTileId.Wall) && HasTileTypeAt(x, y - 1, RandomFamilyTileId.Wall))
                    return true;
                //GetTopRightCell
                if (HasTileTypeAt(x + 1, y, RandomFamilyTileId.Wall) && HasTileTypeAt(x + 1, y - 1, RandomFamilyTileId.Wall) && HasTileTypeAt(x, y - 1, RandomFamilyTileId.Wall))
                    return true;
                //GetBottomRightCell
                if (HasTileTypeAt(x + 1, y, RandomFamilyTileId.Wall) && HasTileTypeAt(x + 1, y + 1, RandomFamilyTileId.Wall) && HasTileTypeAt(x, y + 1, RandomFamilyTileId.Wall))
                    return true;
                //GetBottomLeftCell
                if (HasTileTypeAt(x - 1, y, RandomFamilyTileId.Wall) && HasTileTypeAt(x - 1, y + 1, RandomFamilyTileId.Wall) && HasTileTypeAt(x, y + 1, RandomFamilyTileId.Wall))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// The cell itself is not checked. Each case needs walls in one quadrant and empty floor in
        /// the three opposite cells, for example walls at left, up-left and up with empty floor at
        /// down, down-right and right.
        /// </summary>
        protected bool IsInCornerAndSurroundedByEmptyFloors(int x, int y)
        {
            //GetTopLeftCell and cell is surrounded by floor
            if (HasTileTypeAt(x - 1, y, RandomFamilyTileId.Wall) && HasTileTypeAt(x - 1, y - 1, RandomFamilyTileId.Wall) && HasTileTypeAt(x, y - 1, RandomFamilyTileId.Wall) &&
                HasEmptyFloorAt(x, y + 1) && HasEmptyFloorAt(x + 1, y + 1) && HasEmptyFloorAt(x + 1, y))
                return true;

            //GetTopRightCell and cell is surrounded by floor
            else if (HasTileTypeAt(x + 1, y, RandomFamilyTileId.Wall) && HasTileTypeAt(x + 1, y - 1, RandomFamilyTileId.Wall) && HasTileTypeAt(x, y - 1, RandomFamilyTileId.Wall) &&
                HasEmptyFloorAt(x - 1, y) && HasEmptyFloorAt(x - 1, y + 1) && HasEmptyFloorAt(x, y + 1))
                return true;

            //GetBottomRightCell and cell is surrounded by floor
            else if (HasTileTypeAt(x + 1, y, RandomFamilyTileId.Wall) && HasTileTypeAt(x + 1, y + 1, RandomFamilyTileId.Wall) && HasTileTypeAt(x, y + 1, RandomFamilyTileId.Wall) &&
                HasEmptyFloorAt(x - 1, y) && HasEmptyFloorAt(x - 1, y - 1) && HasEmptyFloorAt(x, y - 1))
                return true;

            //GetBottomLeftCell and cell is surrounded by floor
            else if (HasTileTypeAt(x - 1, y, RandomFamilyTileId.Wall) && HasTileTypeAt(x - 1, y + 1, RandomFamilyTileId.Wall) && HasTileTypeAt(x, y + 1, RandomFamilyTileId.Wall) &&
                HasEmptyFloorAt(x + 1, y) && HasEmptyFloorAt(x + 1, y - 1) && HasEmptyFloorAt(x, y - 1))
                return true;
   
            return false;
        }
        /// <summary>
        /// Looks for a narrow opening anywhere in the rectangle. It matches a floor cell with walls
        /// on both sides along x or along y, or two adjacent floors with walls just past both ends.
        /// For example, walls at (3,y) and (6,y) with floor at (4,y) and (5,y) match when the scan
        /// reaches x = 4.
        /// </summary>
        protected bool HasCorridorEntryExitInArea(int x, int y, int width, int height)
        {
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    if (HasTileTypeAt(x + i, y + j, RandomFamilyTileId.Floor) &&
                        ((HasTileTypeAt(x + i + 1, y + j, RandomFamilyTileId.Wall) && HasTileTypeAt(x + i - 1, y + j, RandomFamilyTileId.Wall)) ||
                        (HasTileTypeAt(x + i, y + j + 1, RandomFamilyTileId.Wall) && HasTileTypeAt(x + i, y + j - 1, RandomFamilyTileId.Wall))))
                    {
                        return true;
                    }
                    else if (HasTileTypeAt(x + i, y + j, RandomFamilyTileId.Floor) &&
                        HasTileTypeAt(x + i + 1, y + j, RandomFamilyTileId.Floor) &&
                        (HasTileTypeAt(x + i + 2, y + j, RandomFamilyTileId.Wall) && HasTileTypeAt(x + i - 1, y + j, RandomFamilyTileId.Wall)))
                    {
                        return true;
                    }
                    else if (HasTileTypeAt(x + i, y + j, RandomFamilyTileId.Floor) &&
                        HasTileTypeAt(x + i, y + j + 1, RandomFamilyTileId.Floor) &&
                        (HasTileTypeAt(x + i, y + j + 2, RandomFamilyTileId.Wall) && HasTileTypeAt(x + i, y + j - 1, RandomFamilyTileId.Wall)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Matches either family. Unlike the single-id overload, an unmapped cell gives false here
        /// even for Void.
        /// </summary>
        protected bool HasTileTypeAt(int x, int y, RandomFamilyTileId id, RandomFamilyTileId id2)
        {
            List<RandomDungeonTileObject> values;
            if (TilesPerCell.TryGetValue(new GridCell(x, y), out values))
            {
                for (int j = 0; j < values.Count; j++)
                {
                    if (values[j].Id == id || values[j].Id == id2)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Matches any of the three families, and an unmapped cell gives false.
        /// </summary>
        protected bool HasTileTypeAt(int x, int y, RandomFamilyTileId id, RandomFamilyTileId id2, RandomFamilyTileId id3)
        {
            List<RandomDungeonTileObject> values;
            if (TilesPerCell.TryGetValue(new GridCell(x, y), out values))
            {
                for (int j = 0; j < values.Count; j++)
                {
                    if (values[j].Id == id || values[j].Id == id2|| values[j].Id == id3)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Forwards with specific id None, direction Unknown and no connection point.
        /// </summary>
        protected void SetTilesAt(int x, int y, int repeatWidth, int repeatHeight, int objectWidth, int objectHeight, RandomFamilyTileId id, bool outLineOnly = false)
        {
            SetTilesAt(x, y, repeatWidth, repeatHeight, objectWidth, objectHeight, id, RandomSpecificTileId.None, DungeonGeneratorDirectionId.Unknown, outLineOnly, null);
        }
        protected void SetTilesAt(int x, int y, int repeatWidth, int repeatHeight, int objectWidth, int objectHeight, RandomFamilyTileId id, RandomSpecificTileId specificTileId, DungeonGeneratorDirectionId roomDirection = DungeonGeneratorDirectionId.Unknown, bool outLineOnly = false)
        {
            SetTilesAt(x, y, repeatWidth, repeatHeight, objectWidth, objectHeight, id, specificTileId, roomDirection, outLineOnly, null);
        }
        /// <summary>
        /// Places a repeatWidth by repeatHeight grid of objects one cell apart from x,y, each with
        /// an objectWidth by objectHeight footprint. A negative repeat count walks left or up, but
        /// each footprint always extends toward +x and +y from its anchor. With objectWidth above 1
        /// the footprints of neighbouring objects overlap.
        /// </summary>
        protected void SetTilesAt(int x, int y, int repeatWidth, int repeatHeight, int objectWidth, int objectHeight, RandomFamilyTileId id, RandomSpecificTileId specificTileId, DungeonGeneratorDirectionId roomDirection, bool outLineOnly, RandomDungeonLinkedRoomConnectionPoint connectionPoint)
        {
            int modYheight = 1;
            if (repeatHeight < 0)
                modYheight = -1;

            int modWidth = 1;
            if (repeatWidth < 0)
                modWidth = -1;

            for (int j = 0; j < Math.Abs(repeatHeight); j++)
            {
                for(int i =0; i < Math.Abs(repeatWidth); i++)
                {
                    if(outLineOnly)
                    {
                        // The empty block keeps border cells, and the else branch skips interior
                        // cells. A 4 by 3 outline places 10 objects, and with a repeat count of 1
                        // or 2 on either axis every cell is on the border.
                        if (i == 0 || j == 0 || i == (Math.Abs(repeatWidth) - 1) || j == (Math.Abs(repeatHeight) - 1))
                        { }
                        else
                        {
                            continue;
                        }
                    }
                    RandomDungeonTileObject tile = new RandomDungeonTileObject(id, (modWidth * i) + x, (modYheight * j) + y);
                    tile.Width = objectWidth;
                    tile.Height = objectHeight;
                    tile.RoomDirection = roomDirection;
                    tile.SpecificId = specificTileId;
                    tile.ConnectionPoint = connectionPoint;
                    // The name is taken before the counter advances, so names run Mapobject_1,
                    // Mapobject_2 and so on within a build.
                    tile.Name = "Mapobject_" + MapMapobjectCounter.ToString();
                    MapMapobjectCounter++;

                    SingleTiles.Add(tile);
                    for (int m = 0; m < objectHeight; m++)
                    {
                        for (int k = 0; k < objectWidth; k++)
                        {
                            List<RandomDungeonTileObject> tileObjects = null;
                            // A cell's list is created the first time any footprint covers it, so
                            // keys exist only for cells touched by a placement.
                            if (!TilesPerCell.TryGetValue(new GridCell(tile.X + k, tile.Y + m), out tileObjects))
                            {
                                tileObjects = new List<RandomDungeonTileObject>();
                                TilesPerCell.Add(new GridCell(tile.X + k, tile.Y + m), tileObjects);
                            }
                            tileObjects.Add(tile);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Places single-cell objects with a room direction and no specific id.
        /// </summary>
        protected void SetTilesAt(int x, int y, int repeatWidth, int repeatHeight, RandomFamilyTileId id, DungeonGeneratorDirectionId roomDirection, bool outLineOnly)
        {
            SetTilesAt(x, y, repeatWidth, repeatHeight, 1, 1, id, RandomSpecificTileId.None, roomDirection, outLineOnly, null);
        }
        /// <summary>
        /// Places single-cell objects with no specific id or direction.
        /// </summary>
        protected void SetTilesAt(int x, int y, int repeatWidth, int repeatHeight, RandomFamilyTileId id, bool outLineOnly = false)
        {
            SetTilesAt(x, y, repeatWidth, repeatHeight, 1, 1, id, RandomSpecificTileId.None, DungeonGeneratorDirectionId.Unknown, outLineOnly, null);
        }
        /// <summary>
        /// Places single-cell objects with a specific id.
        /// </summary>
        protected void SetTilesAt(int x, int y, int repeatWidth, int repeatHeight, RandomFamilyTileId id, RandomSpecificTileId specificId, bool outLineOnly = false)
        {
            SetTilesAt(x, y, repeatWidth, repeatHeight, 1, 1, id, specificId, DungeonGeneratorDirectionId.Unknown, outLineOnly, null);
        }
    }
    /// <summary>
    /// Holds a candidate room size. The two-argument constructor leaves Chance at 0.
    /// </summary>
    public class RandomDungeonRoomDimensions
    {
        public int Width;
        public int Height;
        public int Chance;

        public RandomDungeonRoomDimensions(int width, int height)
        {
            Width = width;
            Height = height;
        }
        public RandomDungeonRoomDimensions(int width, int height, int chance)
        {
            Width = width;
            Height = height;
            Chance = chance;
        }
    }
}
