/*
 * Builds dungeon rooms as 3×3 tile layouts, with tiles named by strings. GenerateDungeonQuestRoom
 * writes into caller-supplied base and special arrays. It picks one of eight random layouts, makes
 * the map's central rooms open floor, and walls off any side that faces the map border.
 * GenerateDungeonQuestMap walks a 15-by-10 room grid and creates a GridCell at each room's origin,
 * three cells per room.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using DarkQuestSilverlight.Controls;

namespace DarkQuestSilverlight
{
	public static class EditorFunctions
	{
		/// <summary>
		/// Both arrays are read as a 3x3 room in row order (0-2 top, 3-5 middle, 6-8 bottom), so
		/// indexes 1, 3, 5 and 7 are the top, left, right and bottom openings and 4 is the centre;
		/// each array must hold at least nine entries or the writes throw.
		/// </summary>
		public static void GenerateDungeonQuestRoom(int roomX, int roomY, int totalRoomsX, int totalRoomsY, string[] baseTiles, string[] specialTiles)
		{
			// Clearing the whole array first means no door from its earlier contents survives;
			// below, only indexes 5 and 7 are ever written again.
			for (int index = 0; index < specialTiles.Length; index++)
				specialTiles[index] = null;

			// The upper bound is exclusive, giving 0 to 7, one value per layout below; it is drawn
			// even for central rooms, which ignore it.
			int roomType = AppHelpers.Random.Next(0, 8);

			// Central rooms are in the middle column, in the middle row or the row above it; for a
			// 15x10 grid that is roomX 7 with roomY 5 or 4. They get all floor and no doors, and
			// skip the border walls below.
			if (roomX == (totalRoomsX / 2) && (roomY == (totalRoomsY / 2) || roomY == (totalRoomsY / 2) -1))
			{
				baseTiles[0] = "DungeonFloor";
				baseTiles[1] = "DungeonFloor";
				baseTiles[2] = "DungeonFloor";
				baseTiles[3] = "DungeonFloor";
				baseTiles[4] = "DungeonFloor";
				baseTiles[5] = "DungeonFloor";
				baseTiles[6] = "DungeonFloor";
				baseTiles[7] = "DungeonFloor";
				baseTiles[8] = "DungeonFloor";
			}
			else
			{
				#region RoomLayouts
				// Every layout keeps the four corners as wall and the centre as floor, differing
				// only in which side openings are floor; doors go only on the right (DoorVertical
				// at 5) and bottom (Door at 7), never on top or left.
				if (roomType == 0)
				{
					baseTiles[0] = "DungeonWall";
					baseTiles[1] = "DungeonFloor";
					baseTiles[2] = "DungeonWall";
					baseTiles[3] = "DungeonFloor";
					baseTiles[4] = "DungeonFloor";
					baseTiles[5] = "DungeonFloor";
					baseTiles[6] = "DungeonWall";
					baseTiles[7] = "DungeonFloor";
					baseTiles[8] = "DungeonWall";
					specialTiles[5] = "DoorVertical";
					specialTiles[7] = "Door";
				}
				else if (roomType == 1)
				{
					baseTiles[0] = "DungeonWall";
					baseTiles[1] = "DungeonWall";
					baseTiles[2] = "DungeonWall";
					baseTiles[3] = "DungeonFloor";
					baseTiles[4] = "DungeonFloor";
					baseTiles[5] = "DungeonFloor";
					baseTiles[6] = "DungeonWall";
					baseTiles[7] = "DungeonFloor";
					baseTiles[8] = "DungeonWall";
					specialTiles[5] = "DoorVertical";
					specialTiles[7] = "Door";
				}
				else if (roomType == 2)
				{
					baseTiles[0] = "DungeonWall";
					baseTiles[1] = "DungeonFloor";
					baseTiles[2] = "DungeonWall";
					baseTiles[3] = "DungeonFloor";
					baseTiles[4] = "DungeonFloor";
					baseTiles[5] = "DungeonFloor";
					baseTiles[6] = "DungeonWall";
					baseTiles[7] = "DungeonWall";
					baseTiles[8] = "DungeonWall";
					specialTiles[5] = "DoorVertical";
				}
				else if (roomType == 3)
				{
					baseTiles[0] = "DungeonWall";
					baseTiles[1] = "DungeonFloor";
					baseTiles[2] = "DungeonWall";
					baseTiles[3] = "DungeonFloor";
					baseTiles[4] = "DungeonFloor";
					baseTiles[5] = "DungeonWall";
					baseTiles[6] = "DungeonWall";
					baseTiles[7] = "DungeonFloor";
					baseTiles[8] = "DungeonWall";
					specialTiles[7] = "Door";
				}
				else if (roomType == 4)
				{
					baseTiles[0] = "DungeonWall";
					baseTiles[1] = "DungeonFloor";
					baseTiles[2] = "DungeonWall";
					baseTiles[3] = "DungeonWall";
					baseTiles[4] = "DungeonFloor";
					baseTiles[5] = "DungeonFloor";
					baseTiles[6] = "DungeonWall";
					baseTiles[7] = "DungeonFloor";
					baseTiles[8] = "DungeonWall";
					specialTiles[5] = "DoorVertical";
					specialTiles[7] = "Door";
				}
				else if (roomType == 5)
				{
					baseTiles[0] = "DungeonWall";
					baseTiles[1] = "DungeonWall";
					baseTiles[2] = "DungeonWall";
					baseTiles[3] = "DungeonFloor";
					baseTiles[4] = "DungeonFloor";
					baseTiles[5] = "DungeonFloor";
					baseTiles[6] = "DungeonWall";
					baseTiles[7] = "DungeonWall";
					baseTiles[8] = "DungeonWall";
					specialTiles[5] = "DoorVertical";
				}
				else if (roomType == 6)
				{
					baseTiles[0] = "DungeonWall";
					baseTiles[1] = "DungeonFloor";
					baseTiles[2] = "DungeonWall";
					baseTiles[3] = "DungeonWall";
					baseTiles[4] = "DungeonFloor";
					baseTiles[5] = "DungeonWall";
					baseTiles[6] = "DungeonWall";
					baseTiles[7] = "DungeonFloor";
					baseTiles[8] = "DungeonWall";
					specialTiles[7] = "Door";
				}
				else if (roomType == 7)
				{
					baseTiles[0] = "DungeonWall";
					baseTiles[1] = "DungeonFloor";
					baseTiles[2] = "DungeonWall";
					baseTiles[3] = "DungeonFloor";
					baseTiles[4] = "DungeonFloor";
					baseTiles[5] = "DungeonWall";
					baseTiles[6] = "DungeonWall";
					baseTiles[7] = "DungeonWall";
					baseTiles[8] = "DungeonWall";
				}
				#endregion


				// Border walls run after the layout and override it, so an edge room always closes
				// the side facing outward; roomX 0, for example, walls index 3, the left opening.
				if (roomX == 0)
				{
					baseTiles[3] = "DungeonWall";
				}

				if (roomY == 0)
				{
					baseTiles[1] = "DungeonWall";
				}

				// On the right and bottom edges the door on that side is removed too, since only
				// those sides can hold one.
				if (roomX == totalRoomsX - 1)
				{
					baseTiles[5] =  "DungeonWall";
					specialTiles[5] = null;
				}

				if (roomY == totalRoomsY - 1)
				{
					baseTiles[7] = "DungeonWall";
					specialTiles[7] = null;
				}
			}
		}

		public static void GenerateDungeonQuestMap()
		{
			// A four-way layout: corners are wall and all four openings are floor.
			string[] baseTiles = new string[9];

			baseTiles[0] = "DungeonWall";
			baseTiles[1] = "DungeonFloor";
			baseTiles[2] = "DungeonWall";
			baseTiles[3] = "DungeonFloor";
			baseTiles[4] = "DungeonFloor";
			baseTiles[5] = "DungeonFloor";
			baseTiles[6] = "DungeonWall";
			baseTiles[7] = "DungeonFloor";
			baseTiles[8] = "DungeonWall";


			// The map measures 15 by 10 rooms, which is 45 by 30 cells at three cells per room.
			int mapSizeX = 15;
			int mapSizeY = 10;

			for (int baseRoomY = 0; baseRoomY < mapSizeY; baseRoomY++)
			{
				for (int baseRoomX = 0; baseRoomX < mapSizeX; baseRoomX++)
				{
					// Each room's origin cell is its room index times three, so room (2, 1) starts
					// at cell (6, 3).
					GridCell gridCell = new GridCell(
						baseRoomX * 3,
						baseRoomY * 3);
				}
			}
		}
	}
}
