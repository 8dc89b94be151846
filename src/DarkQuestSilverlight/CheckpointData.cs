/*
 * Saves and restores a snapshot of an adventure as a binary file under "/Documents/": adventure
 * and area ids, turn counters, gold, score, the heroes with their items, tutorial flags and three
 * small arrays of script variables. SaveLiveDataToVariables copies live values from
 * AppData.Session into the object. SaveToDisk(Stream) writes every field in a fixed order, and
 * LoadFromDisk(Stream) reads them back in that same order, so the two must change together. The
 * path-based wrappers add the "/Documents/" prefix, and the "AfterVillage" pair uses the same
 * format in a second file whose name ends in "_village". The load wrappers turn any exception into
 * a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Audio;
using System.Collections;

namespace DarkQuestSilverlight
{
	/// <summary>
	/// One saved inventory entry, copied from an ItemHolder: item id, stack size, the equipped slot
	/// and the index within that slot.
	/// </summary>
	public class CheckpointItemData
	{
		public string Id;
		public int Count;
		public EquipedSlot Slot;
		public int SlotIndex;
	}

	/// <summary>
	/// One saved hero: id, health, dead and hidden flags, and the hero's items in list order.
	/// </summary>
	public class CheckpointHeroData
	{
		public string Id;
		public int Health;
		public bool IsDead;
		public bool IsHidden;
		public List<CheckpointItemData> Items = new List<CheckpointItemData>();
	}

	public class CheckpointData
	{
		public string AdventureId;
		public string MapAreaId;
		public List<CheckpointHeroData> Heroes = new List<CheckpointHeroData>();
		public int Turn;
		public int Gold;
		public int MaxTurns;
		public bool IsInVillage;
		public string SaveFileName;
		public int Score;
		public int ProgressMeter;

		public bool TutorialHasSelectedWizard;
		public bool TutorialHasSelectedThief;
		public bool TutorialHasUsedTrigger;
		public bool TutorialHasUsedMoveFirsTime;
		public bool TutorialHasUsedOpenDoor;
		public bool TutorialHasUsedAttack;
		public bool TutorialHasSearch;
		public bool TutorialHasDiscoveredWeapon;
		public bool TutorialHasBreakedTreasure;
		public bool TutorialHasUsedElixir;
		public bool TutorialHasDisarmedTrap;
		public bool TutorialHasDetectedTraps;
		public bool TutorialHasCastedFirebolt;
		public bool TutorialHasOpenedChest;
		public bool TutorialHasUsedSecretPassage;
		public bool TutorialVillageBuyDetectTraps;
		public bool TutorialVillageBuyDisarmTraps;
		public bool TutorialVillageAcceptedMission;
		public bool TutorialVillageAcceptedAdvice;
		public bool TutorialScrolled;
		public bool TutorialHasClickedHourglass;

		/// <summary>
		/// Script variables, saved and loaded only in format version 3. SaveLiveDataToVariables
		/// puts lucky stars found in IntVariables[0], Azkallor's intervention count in [1] and the
		/// session score in [2].
		/// </summary>
		public int[] IntVariables = new int[3];
		public bool[] BoolVariables = new bool[2];
		public string[] StringVariables = new string[1];

		/// <summary>
		/// Every string variable starts as empty because BinaryWriter.Write(string) throws on null,
		/// so a checkpoint whose strings were never set still writes.
		/// </summary>
		public CheckpointData()
		{
			for (int a = 0; a < StringVariables.Length; a++)
				StringVariables[a] = string.Empty;
		}
		
		public static Stream CreateFile(string filename)
		{
			return null;
		}

		public static void DeleteFile(string filename)
		{
			// FileExistsOnDisk adds the "/Documents/" prefix itself, so it gets the raw name and
			// the prefix is added here only afterwards; adding it first would double it.
			if (FileExistsOnDisk(filename))
			{
				filename = "/Documents/" + filename;
				File.Delete(filename);
			}
		}

		public static bool FileExistsOnDisk(string filename)
		{
			filename = "/Documents/" + filename;
			return File.Exists(filename);
		}

		public void SaveToDisk()
		{
			string filename = SaveFileName;
			filename = "/Documents/" + filename;
			// FileMode.Create replaces any existing file of that name.
			using (FileStream stream = new FileStream(filename, FileMode.Create))
			{
				SaveToDisk(stream);
			}
		}
		
		public void SaveToDiskAfterVillage()
		{
			string filename = SaveFileName;
			filename = "/Documents/" + filename;
			// Same format as SaveToDisk, but the "_village" suffix keeps this checkpoint in a
			// separate file so it does not replace the main save.
			using (FileStream stream = new FileStream(filename + "_village", FileMode.Create))
			{
				SaveToDisk(stream);
			}
		}
		
		public bool LoadFromDisk()
		{
			string filename = SaveFileName;
			filename = "/Documents/" + filename;
			// A missing file, a truncated file or any read error all end in false. LoadFromDisk
			// clears Heroes before reading, so a failed load can leave this object partly
			// overwritten.
			try
			{
				using (FileStream stream = new FileStream(filename, FileMode.Open))
				{
					LoadFromDisk(stream);
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool LoadFromDiskAfterVillage()
		{
			string filename = SaveFileName;
			filename = "/Documents/" + filename;
			try
			{
				// Opens the file written by SaveToDiskAfterVillage; failures give false as in
				// LoadFromDisk.
				using (FileStream stream = new FileStream(filename + "_village", FileMode.Open))
				{
					LoadFromDisk(stream);
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Takes some stuff from Session and inserts them into this checkpoint.
		/// Call this when for example creating new checkpoint point files during
		/// the duration of a adventure when you want the start there.
		/// </summary>
		public void SaveLiveDataToVariables()
		{
			this.MaxTurns = AppData.Session.MaxTurns;
			this.Turn = AppData.Session.Turn;
			this.Gold = AppData.Session.PartyGold;
			this.Score = AppData.Session.TotalScore;
			// Only turn limits, gold, score, the integer variables and the heroes are refreshed;
			// AdventureId, MapAreaId, IsInVillage and ProgressMeter keep whatever was set earlier.
			this.IntVariables[1] = AppData.Session.Azkallor.TimesIntervened;
			this.IntVariables[0] = AppData.Session.LuckyStarsFound;
			this.IntVariables[2] = AppData.Session.Score;

			// Cleared first so repeated calls replace the hero list instead of appending to it;
			// heroes are copied in HeroRefs order, dead ones included.
			this.Heroes.Clear();
			for (int a=0;a<AppData.Session.HeroRefs.Count;a++)
			{
				CheckpointHeroData tempHero = new CheckpointHeroData();
				tempHero.Id = AppData.Session.HeroRefs[a].Id;
				tempHero.Health = AppData.Session.HeroRefs[a].Health;
				tempHero.IsDead = AppData.Session.HeroRefs[a].IsDead;
				tempHero.IsHidden = AppData.Session.HeroRefs[a].IsHidden;

				for (int b = 0; b < AppData.Session.HeroRefs[a].Items.Count; b++)
				{
					ItemHolder itemRef = AppData.Session.HeroRefs[a].Items[b];

					CheckpointItemData itemData = new CheckpointItemData();
					itemData.Count = itemRef.Stack;
					itemData.Id = itemRef.Object.Id;
					itemData.Slot = itemRef.Slot;
					itemData.SlotIndex = itemRef.Index;

					tempHero.Items.Add(itemData);
				}

				this.Heroes.Add(tempHero);
			}
		}

		/// <summary>
		/// Writes format version 3. BinaryWriter length-prefixes strings, and each list or array is
		/// preceded by its count so the reader knows how many entries follow. Because Write(string)
		/// throws on null, AdventureId, MapAreaId, every hero and item id and every string variable
		/// must be set. Disposing the writer also closes the stream.
		/// </summary>
		public void SaveToDisk(Stream stream)
		{
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				//version
				writer.Write(3);
				
				writer.Write(this.AdventureId);

				// A fixed marker string that LoadFromDisk reads and discards; removing it would
				// shift every later field for the reader.
				writer.Write("MapId");

				writer.Write(this.MapAreaId);
				writer.Write(this.Turn);
				writer.Write(this.MaxTurns);
				writer.Write(this.IsInVillage);
				writer.Write(this.Gold);
				writer.Write(this.Score);
				writer.Write(this.ProgressMeter);

				writer.Write(this.Heroes.Count);
				for (int a = 0; a < this.Heroes.Count; a++)
				{
					writer.Write(this.Heroes[a].Id);
					writer.Write(this.Heroes[a].Health);
					writer.Write(this.Heroes[a].IsDead);
					writer.Write(this.Heroes[a].IsHidden);

					writer.Write(this.Heroes[a].Items.Count);
					for (int b = 0; b < this.Heroes[a].Items.Count; b++)
					{
						writer.Write(this.Heroes[a].Items[b].Id);
						// The slot enum is stored as its int value and cast back on load.
						writer.Write((int)this.Heroes[a].Items[b].Slot);
						writer.Write(this.Heroes[a].Items[b].SlotIndex);
						writer.Write(this.Heroes[a].Items[b].Count);
					}
				}
				
				// The tutorial flags go out in this order, not the declaration order; LoadFromDisk
				// reads them in exactly this sequence.
				writer.Write(this.TutorialScrolled);
				writer.Write(this.TutorialHasBreakedTreasure);
				writer.Write(this.TutorialHasCastedFirebolt);
				writer.Write(this.TutorialHasDetectedTraps);
				writer.Write(this.TutorialHasDisarmedTrap);
				writer.Write(this.TutorialHasDiscoveredWeapon);
				writer.Write(this.TutorialHasSearch);
				writer.Write(this.TutorialHasSelectedThief);
				writer.Write(this.TutorialHasSelectedWizard);
				writer.Write(this.TutorialHasUsedAttack);
				writer.Write(this.TutorialHasUsedElixir);
				writer.Write(this.TutorialHasUsedMoveFirsTime);
				writer.Write(this.TutorialHasUsedOpenDoor);
				writer.Write(this.TutorialHasUsedTrigger);
				writer.Write(this.TutorialHasUsedSecretPassage);
				writer.Write(this.TutorialHasOpenedChest);
				writer.Write(this.TutorialVillageBuyDetectTraps);
				writer.Write(this.TutorialVillageBuyDisarmTraps);
				writer.Write(this.TutorialVillageAcceptedMission);
				writer.Write(this.TutorialVillageAcceptedAdvice);
				writer.Write(this.TutorialHasClickedHourglass);

				writer.Write(this.IntVariables.Length);
				for (int a = 0; a < this.IntVariables.Length; a++)
					writer.Write(this.IntVariables[a]);

				writer.Write(this.BoolVariables.Length);
				for (int a = 0; a < this.BoolVariables.Length; a++)
					writer.Write(this.BoolVariables[a]);

				writer.Write(this.StringVariables.Length);
				for (int a = 0; a < this.StringVariables.Length; a++)
					writer.Write(this.StringVariables[a]);
			}
		}

		/// <summary>
		/// Reads the layout written by SaveToDisk. Heroes is cleared and rebuilt from the stream,
		/// and the other fields are overwritten as they are read. What follows the tutorial flags
		/// depends on the version: 1 skips two count-prefixed byte blocks, 3 fills the variable
		/// arrays, and any other version stops there, leaving the variable arrays unchanged.
		/// Disposing the reader closes the stream.
		/// </summary>
		public void LoadFromDisk(Stream stream)
		{
			this.Heroes.Clear();

			using (BinaryReader reader = new BinaryReader(stream))
			{
				int version = reader.ReadInt32();

				this.AdventureId = reader.ReadString();

				// Skips the marker string written as "MapId".
				reader.ReadString();

				this.MapAreaId = reader.ReadString();
				this.Turn = reader.ReadInt32();
				this.MaxTurns = reader.ReadInt32();
				this.IsInVillage = reader.ReadBoolean();
				this.Gold = reader.ReadInt32();
				this.Score = reader.ReadInt32();
				this.ProgressMeter = reader.ReadInt32();

				int herosCount = reader.ReadInt32();
				for (int a = 0; a < herosCount; a++)
				{
					CheckpointHeroData hero = new CheckpointHeroData();
					hero.Id = reader.ReadString();
					hero.Health = reader.ReadInt32();
					hero.IsDead = reader.ReadBoolean();
					hero.IsHidden = reader.ReadBoolean();

					int itemCount = reader.ReadInt32();
					for (int b = 0; b < itemCount; b++)
					{
						CheckpointItemData itemData = new CheckpointItemData();
						itemData.Id = reader.ReadString();
						itemData.Slot = (EquipedSlot)reader.ReadInt32();
						itemData.SlotIndex = reader.ReadInt32();
						itemData.Count = reader.ReadInt32();

						hero.Items.Add(itemData);
					}

					this.Heroes.Add(hero);
				}


				this.TutorialScrolled = reader.ReadBoolean();
				this.TutorialHasBreakedTreasure = reader.ReadBoolean();
				this.TutorialHasCastedFirebolt = reader.ReadBoolean();
				this.TutorialHasDetectedTraps = reader.ReadBoolean();
				this.TutorialHasDisarmedTrap = reader.ReadBoolean();
				this.TutorialHasDiscoveredWeapon = reader.ReadBoolean();
				this.TutorialHasSearch = reader.ReadBoolean();
				this.TutorialHasSelectedThief = reader.ReadBoolean();
				this.TutorialHasSelectedWizard = reader.ReadBoolean();
				this.TutorialHasUsedAttack = reader.ReadBoolean();
				this.TutorialHasUsedElixir = reader.ReadBoolean();
				this.TutorialHasUsedMoveFirsTime = reader.ReadBoolean();
				this.TutorialHasUsedOpenDoor = reader.ReadBoolean();
				this.TutorialHasUsedTrigger = reader.ReadBoolean();
				this.TutorialHasUsedSecretPassage = reader.ReadBoolean();
				this.TutorialHasOpenedChest = reader.ReadBoolean();
				this.TutorialVillageBuyDetectTraps = reader.ReadBoolean();
				this.TutorialVillageBuyDisarmTraps = reader.ReadBoolean();
				this.TutorialVillageAcceptedMission = reader.ReadBoolean();
				this.TutorialVillageAcceptedAdvice = reader.ReadBoolean();
				this.TutorialHasClickedHourglass = reader.ReadBoolean();

				// Version 1 files hold two blocks, each an int count followed by that many bytes.
				// They are read only to move past them, and their contents are dropped.
				if (version == 1)
				{
					//read counters
					int counterCount = reader.ReadInt32();
					for (int a = 0; a < counterCount; a++)
					{
						reader.ReadByte();
					}

					counterCount = reader.ReadInt32();
					for (int a = 0; a < counterCount; a++)
					{
						reader.ReadByte();
					}
				}
				// Each count read here was written by SaveToDisk as the array length (3, 2 and 1).
				// It is used to index the fixed-size arrays created by the field initialisers.
				if (version == 3)
				{
					int counter = reader.ReadInt32();
					for (int a = 0; a < counter; a++)
					{
						this.IntVariables[a] = reader.ReadInt32();
					}

					counter = reader.ReadInt32();
					for (int a = 0; a < counter; a++)
					{
						this.BoolVariables[a] = reader.ReadBoolean();
					}

					counter = reader.ReadInt32();
					for (int a = 0; a < counter; a++)
					{
						this.StringVariables[a] = reader.ReadString();
					}
				}
			}
		}
	}

}
