/*
 * Builds a random dungeon on a grid of tile ids by chaining rooms. A start room is centred in the
 * grid, and each next room attaches to a random wall of the previous one, sharing that wall line,
 * with a door cut where they meet. AddRoom refuses rooms that leave the bounds or cover any Floor
 * tile, so overlapping interiors are rejected while shared walls are allowed. After the third
 * failed placement the build either ends with exit stairs or restarts from an empty grid.
 * SingleTiles ends up holding the start positions and doors, then one entry per tile.
 */
using System;
using System.Collections.Generic;

namespace DarkQuestSilverlight
{
	/// <summary>
	/// A room rectangle given by its top-left corner and size in tiles, walls included.
	/// </summary>
	public class RandomDungeonRoomData
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public RandomDungeonRoomData(int x, int y, int width, int height)
		{
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;
		}
	}

	/// <summary>
	/// A tile id at a grid position; used for start locations, doors and the final listing of every
	/// tile.
	/// </summary>
	public class RandomDungeonTileObject
	{
		public RandomTileId Id;
		public int X;
		public int Y;

		public RandomDungeonTileObject(RandomTileId id, int x, int y)
		{
			this.Id = id;
			this.X = x;
			this.Y = y;
		}
	}

	public class RandomDungeonGeneratorInterconnectedRooms
	{
		public List<RandomDungeonRoomData> Rooms = new List<RandomDungeonRoomData>();
		public List<RandomDungeonTileObject> SingleTiles = new List<RandomDungeonTileObject>();
		public RandomTileId[,] Tiles;

		public RandomDungeonGeneratorInterconnectedRooms(int width, int height)
		{
			this.Tiles = new RandomTileId[width, height];
		}

		/// <summary>
		/// Returns null without touching the grid when the rectangle starts at a negative
		/// coordinate, reaches GetUpperBound, or covers any Floor tile. Example: with 40 columns
		/// the upper bound is 39, so x 30 with width 9 is refused (39 &gt;= 39), while width 8 fits
		/// and covers columns 30 to 37. Otherwise it draws a Wall border around a Floor interior,
		/// or fills the whole rectangle with ovverideTile when one is given, and records the room.
		/// </summary>
		private RandomDungeonRoomData AddRoom(int x, int y, int width, int height, RandomTileId? ovverideTile)
		{
			if (x < 0)
				return null;
			if (y < 0)
				return null;
			if (x + width >= this.Tiles.GetUpperBound(0))
				return null;
			if (y + height >= this.Tiles.GetUpperBound(1))
				return null;

			for (int zb = 0; zb < height; zb++)
			{
				for (int za = 0; za < width; za++)
				{
					if (this.Tiles[za + x, zb + y] == RandomTileId.Floor)
						return null;
				}
			}

			RandomDungeonRoomData result = new RandomDungeonRoomData(x, y, width, height);

			for (int zb = 0; zb < height; zb++)
			{
				for (int za = 0; za < width; za++)
				{
					RandomTileId tile = RandomTileId.Floor;
					if (zb == 0 || za == 0 || zb == height - 1 || za == width - 1)
						tile = RandomTileId.Wall;
					if(ovverideTile.HasValue)
						tile = ovverideTile.Value;

					this.Tiles[za + x, zb + y] = tile;
				}
			}

			this.Rooms.Add(result);

			return result;
		}

		/// <summary>
		/// Picks a side and a door position relative to the room, then shifts it to grid
		/// coordinates. Top and Left give a point on the room's own wall. Right and Bottom give
		/// room.Width or room.Height, one past the last wall column or row, and the caller
		/// subtracts 1 for those sides.
		/// </summary>
		private void PickRandomWallInRoom(RandomDungeonRoomData room, ref int x, ref int y, ref RoomSideId side)
		{
			side = (RoomSideId)AppHelpers.Random.Next(0, 4);

			if (side == RoomSideId.Top)
			{
				x = AppHelpers.Random.Next(1, room.Width - 1);
				y = 0;
			}
			else
				if (side == RoomSideId.Right)
				{
					x = room.Width;
					y = AppHelpers.Random.Next(1, room.Height - 1);
				}
				else
					if (side == RoomSideId.Bottom)
					{
						x = AppHelpers.Random.Next(1, room.Width - 1);
						y = room.Height;
					}
					else
						if (side == RoomSideId.Left)
						{
							x = 0;
							y = AppHelpers.Random.Next(1, room.Height - 1);
						}

			x += room.X;
			y += room.Y;
		}

		/// <summary>
		/// Overwrites a rectangle with one id, with no bounds or Floor checks.
		/// </summary>
		private void SetTilesAt(int x, int y, int width, int height, RandomTileId id)
		{
			for (int zb = 0; zb < height; zb++)
			{
				for (int za = 0; za < width; za++)
					this.Tiles[za + x, zb + y] = id;
			}
		}

		public void BuildRandomDungeon()
		{
			int width = this.Tiles.GetUpperBound(0);
			int height = this.Tiles.GetUpperBound(1);

			bool createIt = true;
			
			while (createIt)
			{
				for (int zb = 0; zb < height; zb++)
				{
					for (int za = 0; za < width; za++)
					{
						this.Tiles[za, zb] = RandomTileId.Void;
					}
				}

				this.Rooms.Clear();
				this.SingleTiles.Clear();

				int startRoomWidth = AppHelpers.Random.Next(5, 8);
				int startRoomHeight = AppHelpers.Random.Next(5, 8);
				RandomDungeonRoomData builtRoom;
				builtRoom = this.AddRoom((width - startRoomWidth) / 2, (height - startRoomHeight) / 2, startRoomWidth, startRoomHeight, null);
				// Places the 2-by-2 entrance stairs inside the start room. The start positions that
				// follow cover the same four tiles.
				this.SetTilesAt(builtRoom.X + 1, builtRoom.Y + 1, 2, 2, RandomTileId.StairsEntrance);
				this.SingleTiles.Add(new RandomDungeonTileObject(RandomTileId.StartLocation, builtRoom.X+2, builtRoom.Y+1));
				this.SingleTiles.Add(new RandomDungeonTileObject(RandomTileId.StartLocation, builtRoom.X + 2, builtRoom.Y + 2));
				this.SingleTiles.Add(new RandomDungeonTileObject(RandomTileId.StartLocation, builtRoom.X + 1, builtRoom.Y + 2));
				this.SingleTiles.Add(new RandomDungeonTileObject(RandomTileId.StartLocation, builtRoom.X + 1, builtRoom.Y + 1));

				RandomDungeonRoomData drawRoom = builtRoom;
				// Not reset after a success, so it counts every failed placement in this attempt,
				// not only consecutive ones.
				int similarFailsCount = 0;

				while (true)
				{
					int x = 0;
					int y = 0;
					RoomSideId pickedSide = RoomSideId.Top;
					// Each new room attaches to drawRoom, the last room built, so the rooms form a
					// single chain leading away from the start room.
					this.PickRandomWallInRoom(drawRoom, ref x, ref y, ref pickedSide);
					int wallTakenX = x;
					int wallTakenY = y;

					startRoomWidth = AppHelpers.Random.Next(3, 8);
					startRoomHeight = AppHelpers.Random.Next(3, 8);
					int tempOffset;
					// Example for Top: with the old room at Y 10 and a new height of 5, y becomes
					// 10 - 5 + 1 = 6, so the new room covers rows 6 to 10 and its bottom wall lies
					// on the old top wall. tempOffset is at least 1 and slides the room along the
					// wall so the door is not on its corner.
					if (pickedSide == RoomSideId.Top)
					{
						y -= startRoomHeight;
						tempOffset = AppHelpers.Random.Next(1, startRoomWidth - 1);
						x -= tempOffset;
						y += 1;
					}
					else
						if (pickedSide == RoomSideId.Bottom)
						{
							// For Bottom and Right, the new room starts one row or column back so
							// that its first wall lies on the old room's last wall. The door
							// position moves the same step back onto that wall.
							tempOffset = AppHelpers.Random.Next(1, startRoomWidth - 1);
							x -= tempOffset;
							y -= 1;
							wallTakenY -= 1;
						}
						else
							if (pickedSide == RoomSideId.Left)
							{
								x -= startRoomWidth;
								tempOffset = AppHelpers.Random.Next(1, startRoomHeight - 1);
								y -= tempOffset;
								x += 1;
							}
							else
								if (pickedSide == RoomSideId.Right)
								{
									tempOffset = AppHelpers.Random.Next(1, startRoomHeight - 1);
									y -= tempOffset;
									x -= 1;
									wallTakenX -= 1;
								}

					RandomDungeonRoomData tempRoom = this.AddRoom(x, y, startRoomWidth, startRoomHeight, null);

					if (tempRoom == null)
					{
						// On the third failure, exit stairs go inside the last room if more than
						// five rooms exist and that room is at least 5 by 5, and the outer loop
						// stops. Otherwise break returns to the outer loop, which clears the grid
						// and rebuilds everything.
						if (similarFailsCount == 2)
						{
							//make stairs exit in the end
							if (this.Rooms.Count > 5 && this.Rooms[this.Rooms.Count - 1].Width >= 5 && this.Rooms[this.Rooms.Count - 1].Height >= 5)
							{
								this.SetTilesAt(this.Rooms[this.Rooms.Count - 1].X + 1, this.Rooms[this.Rooms.Count - 1].Y + 1, 2, 2, RandomTileId.StairsExit);
								createIt = false;
							}
							break;
						}
						similarFailsCount++;
					}
					else
					{
						// The door is cut only after AddRoom succeeds; a Floor tile there
						// beforehand would make AddRoom refuse the new room.
						this.Tiles[wallTakenX, wallTakenY] = RandomTileId.Floor;
						this.SingleTiles.Add(new RandomDungeonTileObject(RandomTileId.Door, wallTakenX, wallTakenY));
						drawRoom = tempRoom;
					}
				}

			}
			// Runs once, after a successful build, adding every tile of the cleared range after
			// the start locations and doors.
			for (int zb = 0; zb < height; zb++)
			{
				for (int za = 0; za < width; za++)
				{
					this.SingleTiles.Add(new RandomDungeonTileObject(this.Tiles[za, zb], za, zb));
				}
			}
		}

	}
}
