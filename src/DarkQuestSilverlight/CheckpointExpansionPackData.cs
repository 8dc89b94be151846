/*
 * Takes a checkpoint snapshot of the party's heroes and their items, plus fixed-size arrays of
 * int, bool and string variables, and writes it to or reads it back from a binary file.
 * SaveLiveDataToVariables copies the current session into these fields and SaveToDisk serializes
 * them. LoadFromDisk refills Heroes and the arrays from the same layout, so the write and read
 * sequences must stay in step field by field. The typed Get and Put methods index the arrays by
 * casting enum ids, and the static helpers only test for a file or remove it by name.
 */
using System;
using System.IO;
namespace DarkQuestSilverlight
{
  public class CheckpointExpansionPackItemData
  {
    public string Id;
    public int Count;
    public EquipedSlot Slot;
    public int SlotIndex;
  }

  /// <summary>
  /// Per-hero record; SaveLiveDataToVariables fills only Id, Health and Items, and only these are
  /// written or read by the stream methods.
  /// </summary>
  public class CheckpointExpansionPackHeroData
  {
    public string Id;
    public int Health;
    public int Level;
    public int Experience;
    public System.Collections.Generic.List<CheckpointExpansionPackItemData> Items = new System.Collections.Generic.List<CheckpointExpansionPackItemData>();
  }

  public class CheckpointExpansionPackData
  {
    public readonly int FileVersion = 1;
    /// <summary>
    /// Array sizes fix how many ids each enum may have: an id that casts to an int at or beyond
    /// Length throws IndexOutOfRangeException in the Get and Put methods.
    /// </summary>
    public int[] IntVariables = new int[4];
    public bool[] BoolVariables = new bool[2];
    public string[] StringVariables = new string[1];
    public string SaveFileName;

    public System.Collections.Generic.List<CheckpointExpansionPackHeroData> Heroes = new System.Collections.Generic.List<CheckpointExpansionPackHeroData>();

    public int GetInt(CheckpointExpansionPackDataIntId id)
    {
      return IntVariables[(int)id];
    }
    public bool GetBool(CheckpointExpansionPackDataBoolId id)
    {
      bool r = BoolVariables[(int)id];
      return r;
    }
    public string GetString(CheckpointExpansionPackDataStringId id)
    {
      return StringVariables[(int)id];
    }

    public void PutInt(CheckpointExpansionPackDataIntId id, int value)
    {
      IntVariables[(int)id] = value;
    }
    public void PutBool(CheckpointExpansionPackDataBoolId id, bool value)
    {
      BoolVariables[(int)id] = value;
    }
    public void PutString(CheckpointExpansionPackDataStringId id, string value)
    {
      StringVariables[(int)id] = value;
    }

    /// <summary>
    /// Leaves the StringVariables entries null, unlike the parameterless constructor; SaveToDisk
    /// writes null and empty alike, as a false flag.
    /// </summary>
    public CheckpointExpansionPackData(string saveFileName)
    {
      SaveFileName = saveFileName;
    }

    /// <summary>
    /// Sets every string slot to empty but leaves SaveFileName null, so SaveFileName must be set
    /// before the parameterless SaveToDisk or LoadFromDisk is used.
    /// </summary>
    public CheckpointExpansionPackData()
    {
      for (int i = 0; i < StringVariables.Length; i++)
        StringVariables[i] = string.Empty;
    }

    public static void DeleteFile(string filename)
    {
      if (System.IO.File.Exists(filename))
      {
        System.IO.File.Delete(filename);
      }
    }

    public static bool FileExistsOnDisk(string filename)
    {
      return System.IO.File.Exists(filename);
    }

    /// <summary>
    /// FileMode.Create makes a new file or truncates an existing one, so a shorter snapshot leaves
    /// no old bytes behind.
    /// </summary>
    public void SaveToDisk()
    {
      using (System.IO.FileStream fs = new System.IO.FileStream(SaveFileName, FileMode.Create))
      {
        SaveToDisk(fs);
      }
    }

    /// <summary>
    /// Any failure, such as a missing file or a stream that ends early, yields false; by then
    /// Heroes may be cleared or partly refilled and some variables already overwritten.
    /// </summary>
    public bool LoadFromDisk()
    {
      {
        try
        {
          using (System.IO.FileStream fs = new System.IO.FileStream(SaveFileName, FileMode.Open))
          {
            LoadFromDisk(fs);
          }
          return true;
        }
        catch (Exception)
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Call before SaveToDisk so the snapshot matches the session; Heroes is rebuilt from scratch,
    /// so heroes no longer in the session drop out of the checkpoint.
    /// </summary>
    public void SaveLiveDataToVariables()
    {
      IntVariables[(int)CheckpointExpansionPackDataIntId.ChallengesCompleted] = AppData.Session.Azkallor.TimesIntervened;
      IntVariables[(int)CheckpointExpansionPackDataIntId.LuckyStarsFound] = AppData.Session.LuckyStarsFound;
      IntVariables[(int)CheckpointExpansionPackDataIntId.Score] = AppData.Session.Score;
      IntVariables[(int)CheckpointExpansionPackDataIntId.PartyGold] = AppData.Session.PartyGold;

      // heroes
      Heroes.Clear();
      for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
      {
        CheckpointExpansionPackHeroData newHero = new CheckpointExpansionPackHeroData();
        newHero.Id = AppData.Session.HeroRefs[i].Id;
        newHero.Health = AppData.Session.HeroRefs[i].Health;

        for (int j = 0; j < AppData.Session.HeroRefs[i].Items.Count; j++)
        {
          ItemHolder h = AppData.Session.HeroRefs[i].Items[j];
          CheckpointExpansionPackItemData newItem = new CheckpointExpansionPackItemData();
          newItem.Count = h.Stack;
          newItem.Id = h.Object.Id;
          newItem.Slot = (EquipedSlot)h.Slot;
          newItem.SlotIndex = h.Index;
          newHero.Items.Add(newItem);
        }

        Heroes.Add(newHero);
      }
    }

    /// <summary>
    /// Layout: version, hero count, then per hero its Id, Health and item count, followed by each
    /// item's Id, Slot as an int, SlotIndex and Count; then each variable array as its length and
    /// its values. Disposing the BinaryWriter also closes the given stream.
    /// </summary>
    public void SaveToDisk(System.IO.Stream stream)
    {
      using (BinaryWriter writer = new BinaryWriter(stream))
      {
        writer.Write(FileVersion);

        // hero data
        writer.Write(Heroes.Count);
        for (int i = 0; i < Heroes.Count; i++)
        {
          // BinaryWriter writes a string with a length prefix and throws on null, so every hero
          // and item Id must be set.
          writer.Write(Heroes[i].Id);
          writer.Write(Heroes[i].Health);

          writer.Write(Heroes[i].Items.Count);
          for (int j = 0; j < Heroes[i].Items.Count; j++)
          {
            writer.Write(Heroes[i].Items[j].Id);
            writer.Write((int)Heroes[i].Items[j].Slot);
            writer.Write(Heroes[i].Items[j].SlotIndex);
            writer.Write(Heroes[i].Items[j].Count);
          }
        }


        // variables
        writer.Write(IntVariables.Length);
        for (int i = 0; i < IntVariables.Length; i++)
          writer.Write(IntVariables[i]);

        writer.Write(BoolVariables.Length);
        for (int i = 0; i < BoolVariables.Length; i++)
          writer.Write(BoolVariables[i]);

        writer.Write(StringVariables.Length);
        for (int i = 0; i < StringVariables.Length; i++)
        {
          // A presence flag comes before each string, so null and empty slots are stored as the
          // flag alone.
          if (StringVariables[i] == null || StringVariables[i] == string.Empty)
          {
            writer.Write(false);
          }
          else
          {
            writer.Write(true);
            writer.Write(StringVariables[i]);
          }
        }
      }
    }

    public void LoadFromDisk(System.IO.Stream stream)
    {
      Heroes.Clear();
      using (BinaryReader reader = new BinaryReader(stream))
      {
        int version = reader.ReadInt32();
        int numheroes = reader.ReadInt32();
        for (int i = 0; i < numheroes;i++)
        {
          CheckpointExpansionPackHeroData newHero = new CheckpointExpansionPackHeroData();
          newHero.Id = reader.ReadString();
          newHero.Health = reader.ReadInt32();

          int numitems = reader.ReadInt32();
          for (int j = 0; j < numitems; j++)
          {
            CheckpointExpansionPackItemData newItem = new CheckpointExpansionPackItemData();
            newItem.Id = reader.ReadString();
            newItem.Slot = (EquipedSlot)reader.ReadInt32();
            newItem.SlotIndex = reader.ReadInt32();
            newItem.Count = reader.ReadInt32();
            newHero.Items.Add(newItem);
          }

          Heroes.Add(newHero);
        }

        // Counts come from the file: a count above the array length throws
        // IndexOutOfRangeException, and a smaller one leaves the remaining entries as they were.
        int ntemp = reader.ReadInt32();
        for (int i = 0; i < ntemp; i++)
        {
          IntVariables[i] = reader.ReadInt32();
        }

        ntemp = reader.ReadInt32();
        for (int i = 0; i < ntemp; i++)
        {
          BoolVariables[i] = reader.ReadBoolean();
        }

        ntemp = reader.ReadInt32();
        for (int i = 0; i < ntemp; i++)
        {
          // With the flag false the slot is not assigned and keeps its current value, which is
          // empty after the parameterless constructor and null after the other one.
          bool isnotempty = reader.ReadBoolean();
          if (isnotempty)
            StringVariables[i] = reader.ReadString();
        }
      }
    }

  }
}
