/*
 * Keeps the enabled gameplay options as a list of flags and saves them to a small binary file. The
 * constructor and SetDefaultSettings fill a fixed default set; Enable, ToggleSetting and IsEnabled
 * change or test membership. The file holds an Int32 version of 3, a count byte and one byte per
 * flag. Loading clears the list first and falls back to defaults on any other version.
 */
#region Using Statements

using System;
using System.IO;
using System.Collections.Generic;

#endregion

namespace DarkQuestSilverlight
{
	/// <summary>
	/// Settings profile for the Dark Quest gameplay options. Flags that dictate the difficulty
	/// are among the main data stored here
	/// </summary>
	public class GameSettings
	{
		#region Variables
		
		/// <summary>
		/// A flag is on exactly when it appears in this list; Enable never adds a second copy.
		/// </summary>
		List<GameSettingsOptionId> Flags = new List<GameSettingsOptionId>();

		#endregion

		public GameSettings()
		{
			// setup default values
			SetDefaultSettings();
		}

		public void SetDefaultSettings()
		{
			Flags.Clear();
			Flags.Add(GameSettingsOptionId.ShowWelcomeSplash);
			Flags.Add(GameSettingsOptionId.ReignOfChaos);
			Flags.Add(GameSettingsOptionId.ShowEnemyStatus);
            Flags.Add(GameSettingsOptionId.PlayConfirmationSpeech);
		}

		public void Enable(GameSettingsOptionId id)
		{
			if (!Flags.Contains(id))
			{
				Flags.Add(id);
			}
		}

		public bool IsEnabled(GameSettingsOptionId id)
		{
			if (Flags.Contains(id))
				return true;
			return false;
		}

		public void ToggleSetting(GameSettingsOptionId id)
		{
			if (Flags.Contains(id))
			{
				Flags.Remove(id);
			}
			else
			{
				Flags.Add(id);
			}
		}
		
		public string GetSaveFilePath()
		{
			string path = "/settings.bin";
			return path;
		}

		/// <summary>
		/// Saves the settings to the file system
		/// </summary>
		public void SaveToDisk()
		{
			// Any failure opening or writing the file is swallowed, so callers get no error.
			try
			{
				using (var stream = new FileStream(GetSaveFilePath(), FileMode.Create))
				{
					SaveToDisk(stream);
				}
			}
			catch (Exception)
			{
			}
		}

		public void LoadFromDisk()
		{
			try
			{
				if (File.Exists(GetSaveFilePath()))
				{
					using (var stream = new FileStream(GetSaveFilePath(), FileMode.Open))
					{
						LoadFromDisk(stream);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The BinaryWriter closes the given stream when disposed, so the stream can't be used
		/// afterwards. The count and each flag id are written as single bytes, which limits the
		/// format to 255 flags with ids up to 255.
		/// </summary>
		public void SaveToDisk(Stream stream)
		{
			using (var writer = new BinaryWriter(stream))
			{
				writer.Write(3); // version
				writer.Write((byte)Flags.Count);
				for (int a=0; a<Flags.Count; a++)
				{
					writer.Write((byte)Flags[a]);
				}
			}
		}

		public void LoadFromDisk(Stream stream)
		{
			Flags.Clear();
			try
			{
				using (var reader = new BinaryReader(stream))
				{
					var version = reader.ReadInt32();
					if (version == 3)
					{
						var count = reader.ReadByte();
						for (int a=0; a<count; a++)
						{
							Flags.Add((GameSettingsOptionId)reader.ReadByte());
						}
					}
					else
					{
						SetDefaultSettings();
					}
				}
			}
			catch (Exception)
			{
				// When reading fails partway, the flags read so far stay in the list and are
				// written back to the settings file.
				SaveToDisk();
			}
		}
	}
}
