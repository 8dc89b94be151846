/*
 * Maps sound-effect and music ids to audio file base names, loads those files once from the
 * application's Audio content folder, and plays them. AppAudioShared fills fixed-size tables
 * indexed by SoundId and AmbientMusicId, plus a string-keyed table, in its static constructor.
 * AppAudio's static constructor reads those tables to build Bgm and Sound objects. PlayMusicTrack
 * only records the wanted track; Update creates the player, so Update must run regularly to start,
 * loop or reshuffle music and to dispose finished effect players. PlaySfx creates a player on each
 * call and adds it to that cleanup list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using System.IO;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// Names are base names without folder or extension; AppAudio adds the Audio folder prefix and
    /// the .mp3 or .wav suffix.
    /// </summary>
    public static class AppAudioShared
    {
        /// <summary>
        /// Indexed by the integer value of a SoundId, and slots the constructor never assigns stay
        /// null. AppAudio's loader reads one entry for each slot of its own 32-slot Sounds array,
        /// so this table must be at least that long.
        /// </summary>
        private static string[] soundTableNames = new string[32];
        /// <summary>
        /// Indexed by AmbientMusicId value. The constructor assigns five names, and AppAudio skips
        /// slots left null when it creates Bgm objects.
        /// </summary>
        public static string[] musicTableNames = new string[7];
        /// <summary>
        /// Keys are stored lowercased while values keep their file-name casing. AppAudio loads one
        /// Sound per entry, and PlaySfx(string) finds them by lowercased name.
        /// </summary>
        public static Dictionary<string,string> soundTableDynamicNames = new Dictionary<string,string>();
        public static int DynamicCount
        {
            get
            {
                return soundTableDynamicNames.Count;
            }
        }
        static AppAudioShared()
        {
            musicTableNames[(int)AmbientMusicId.DungeonAmbient3] = "dungeonV0.1";
            musicTableNames[(int)AmbientMusicId.Theme] = "TownV0.1";
            musicTableNames[(int)AmbientMusicId.Title] = "hell";
            musicTableNames[(int)AmbientMusicId.DungeonAmbient1] = "hqV0.6";
            musicTableNames[(int)AmbientMusicId.DungeonAmbient2] = "Darktown";

            soundTableNames[(int)SoundId.Select] = "Click";
            soundTableNames[(int)SoundId.SelectBack] = "button2";
            soundTableNames[(int)SoundId.Move] = "tile move 1";
            soundTableNames[(int)SoundId.Info] = "communicationDing";
            soundTableNames[(int)SoundId.DoorJammed] = "doorjammed2";
            soundTableNames[(int)SoundId.StairsTransition] = "dooropen9";
            soundTableNames[(int)SoundId.Lightning] = "Thunder-Strike";
            soundTableNames[(int)SoundId.LightningSlow] = "Thunder-rumble2";
            soundTableNames[(int)SoundId.LightningFast] = "Thunder-strike2";


            // Several ids share one file (fanfare for Chest, Secret and LevelUp), but AppAudio
            // still loads a separate Sound for each id.
            soundTableNames[(int)SoundId.Chest] = "fanfare";
            soundTableNames[(int)SoundId.Gold] = "Gold2";
            soundTableNames[(int)SoundId.Trap] = "pit-back";
            soundTableNames[(int)SoundId.Smell] = "stench1";
            soundTableNames[(int)SoundId.Secret] = "fanfare";

            soundTableNames[(int)SoundId.ItemGet] = "powerup1";
            soundTableNames[(int)SoundId.Death] = "ORC-DEATH2";

            soundTableNames[(int)SoundId.Unlock] = "barrel1";
            soundTableNames[(int)SoundId.Attack] = "ATTACK";
            soundTableNames[(int)SoundId.ItemBreak] = "barrel1";
            soundTableNames[(int)SoundId.AbilityPointGain] = "powerup1";
            soundTableNames[(int)SoundId.ItemRecharged] = "Search";
            soundTableNames[(int)SoundId.LevelUp] = "fanfare";
            soundTableNames[(int)SoundId.PowerConsumption] = "skull";
            soundTableNames[(int)SoundId.ItemConsumption] = "drink";
            soundTableNames[(int)SoundId.Treasure] = "tick";

            Dictionary<string,string> names = new Dictionary<string,string>();
            names.Add("trapdamage1", "trapdamage1");
            names.Add("Trapsuccess", "Trapsuccess");
            names.Add("trapfail1", "trapfail1");
            names.Add("gold2", "Gold2");
            names.Add("LightningBoltSpell", "LightningBoltSpell");
            names.Add("barrel1", "barrel1");
            names.Add("dooropen9", "dooropen9");
            names.Add("drink", "DRINK");
            names.Add("doorjammed2", "DoorJammed2");
            names.Add("teleport", "teleport");
            names.Add("ATTACK", "ATTACK");
            names.Add("Monster-Attack2", "Monster-Attack2");
            names.Add("triggerActivated", "triggerActivated");
            names.Add("charm1", "charm1");
            names.Add("blindness1", "blindness1");
            names.Add("gotstar1", "gotstar1");
            names.Add("barbariandeath", "barbariandeath");
            names.Add("dwarfdie", "dwarfdie");
            names.Add("dwarfhurt", "dwarfhurt");
            names.Add("wizardattack", "wizardattack");
            names.Add("wizardhurt", "wizardhurt");
            names.Add("wizardie", "wizardie");
            names.Add("dwarfattack", "dwarfattack");
            names.Add("barbarian-hurt3", "barbarian-hurt3");
            names.Add("powerup1", "powerup1");
            names.Add("3stars1", "3stars1");
            names.Add("ORC-DEATH2", "orc-death2");
	   	   names.Add("Archer-Attack1","Archer-Attack1");
            names.Add("Archer-Death1","Archer-Death1");
            names.Add("Archer-Hit1","Archer-Hit1"); 

			// Three distinct keys point at the same fanfare file, so each key loads its own Sound
			// from that file.
			names.Add("levelup1","fanfare");
			names.Add("levelup2","fanfare");
			names.Add("levelup3","fanfare");

            // Keys are copied lowercased, so two keys that differ only in case would make the
            // second Add throw and fail the whole type initializer.
            foreach(KeyValuePair<string,string> entry in names)
            {
                soundTableDynamicNames.Add(entry.Key.ToLower(),entry.Value);
            }

            soundTableNames[(int)SoundId.ManaHeal] = "backpack2";
            soundTableNames[(int)SoundId.DungeonAmbient1] = "ghouldungeon1";
            soundTableNames[(int)SoundId.DungeonAmbient2] = "orcdungeon1";

            soundTableNames[(int)SoundId.VictoryFanfare] = "victoryV0.1";
            soundTableNames[(int)SoundId.FailFanfare] = "failV0.1";
			
			soundTableNames[(int)SoundId.HpHeal] = "communicationDing";
			soundTableNames[(int)SoundId.MpHeal] = "communicationDing";
			
			// This levelup1 is a file base name, not the dynamic key of the same spelling that
			// maps to fanfare, so XpPoint loads levelup1.wav.
			soundTableNames[(int)SoundId.XpPoint] = "levelup1";
			
			soundTableNames[(int)SoundId.NoSelect] = "evillaugh";
        }

        /// <summary>
        /// Returns null for an id whose slot was never assigned, and an id outside 0..31 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string GetNameForId(SoundId id)
        {
            return soundTableNames[(int)id];
        }

        /// <summary>
        /// The key is not lowercased here, so callers must pass the lowercased form. An unknown key
        /// yields null because TryGetValue resets the out value.
        /// </summary>
        public static string GetNameForId(string id)
        {
            string result = null;
            soundTableDynamicNames.TryGetValue(id, out result);
            return result;
        }
    }

    public static class AppAudio
    {
        /// <summary>
        /// Reading AppAudioShared runs its static constructor first, so the tables are filled
        /// before anything here loads. If a file is missing or its Sound constructor throws, the
        /// slot stays null or the key stays absent, and playback later skips it silently.
        /// </summary>
        static AppAudio()
        {
            songs = new Bgm[AppAudioShared.musicTableNames.Length];
            for (int t = 0; t < songs.Length; t++)
            {
                if (AppAudioShared.musicTableNames[t] == null)
                    continue;
                songs[t] = new Bgm("/Application/Content/Audio/" + AppAudioShared.musicTableNames[t] + ".mp3");
            }
            for (int t = 0; t < Sounds.Length; t++)
            {
                string pathHelper = "/Application/Content/Audio/" + AppAudioShared.GetNameForId((SoundId)t) + ".wav";
                if (System.IO.File.Exists(pathHelper))
                {
                    try
                    {
                        Sounds[t] = new Sound("/Application/Content/Audio/" + AppAudioShared.GetNameForId((SoundId)t) + ".wav");
                    }
                    catch (Exception ex) { continue; }
                }
            }
            foreach (KeyValuePair<string, string> entry in AppAudioShared.soundTableDynamicNames)
            {
                string pathHelper = "/Application/Content/Audio/" + entry.Value + ".wav";
                if (System.IO.File.Exists(pathHelper))
                {
                    try
                    {
                        Sound s = new Sound(pathHelper);
                        DynamicSounds.Add(entry.Key.ToLower(), s);
                    }
                    catch (Exception ex) { continue; }
                }
            }
        }
        /// <summary>
        /// Until PlayMusicTrack is called, this holds the enum's default value, and Update acts on
        /// whichever member that is.
        /// </summary>
        private static AmbientMusicId MusicTrackPlayId;
        private static BgmPlayer songPlayer;
        private static Bgm[] songs;

        /// <summary>
        /// Counts dungeon-shuffle picks for the whole session and is never reset, so only the first
        /// shuffle pick is forced to DungeonAmbient1.
        /// </summary>
        private static int MusicTimesPlayerd = 0;
        /// <summary>
        /// The new player is created on the next Update, not here. Asking for the track that is
        /// already playing returns early, so that track does not restart from the beginning.
        /// </summary>
        public static void PlayMusicTrack(AmbientMusicId trackId)
        {
            if (MusicTrackPlayId == trackId && songPlayer != null && songPlayer.Status != BgmStatus.Stop)
                return;
            StopMusic();
            MusicTrackPlayId = trackId;
        }

        /// <summary>
        /// MusicTrackPlayId is kept, so the next Update with music enabled starts the same track
        /// again.
        /// </summary>
        public static void StopMusic()
        {
            if (songPlayer != null)
            {
                songPlayer.Stop();
                songPlayer.Dispose();
                songPlayer = null;
            }
        }

        /// <summary>
        /// Music starts only when there is no player or the last one reached Stop, so a single
        /// track loops by being recreated each time it ends. With the music setting off, no new
        /// player is created.
        /// </summary>
        public static void Update(float elapsedTime, float elapsedTimeStart)
        {
            if (AppData.Settings.IsEnabled(GameSettingsOptionId.MusicEnabled))
            {
                if (songPlayer == null || songPlayer.Status == BgmStatus.Stop)
                {
                    switch (MusicTrackPlayId)
                    {
                        // Theme and Town use the fixed songs slots 1 and 2 rather than their enum
                        // value as the index.
                        case AmbientMusicId.Theme:
                            if (songPlayer != null) songPlayer.Dispose();
                            songPlayer = songs[1].CreatePlayer();
                            songPlayer.Play();
                            break;
                        case AmbientMusicId.Town:
                            if (songPlayer != null) songPlayer.Dispose();
                            songPlayer = songs[2].CreatePlayer();
                            songPlayer.Play();
                            break;
                        // MusicTrackPlayId stays RandomDungeonAmbient, so a new track is drawn
                        // each time the current one ends.
                        case AmbientMusicId.RandomDungeonAmbient:
                            // Listing the first two tracks twice weights the draw. With
                            // DungeonAmbient3 added, the pool holds five entries, so tracks 1 and
                            // 2 each have a 2 in 5 chance and track 3 has 1 in 5.
                            List<AmbientMusicId> DungeonTracks = new List<AmbientMusicId>() { AmbientMusicId.DungeonAmbient1, AmbientMusicId.DungeonAmbient1, AmbientMusicId.DungeonAmbient2, AmbientMusicId.DungeonAmbient2 };
                            if (MusicTrackPlayId != AmbientMusicId.DungeonAmbient3)
                                DungeonTracks.Add(AmbientMusicId.DungeonAmbient3);
                            // Next excludes its upper bound, so the index runs from 0 to Count-1.
                            AmbientMusicId TrackToPlay = DungeonTracks[AppHelpers.Random.Next(0, DungeonTracks.Count)];
                            if (MusicTimesPlayerd == 0)
                                TrackToPlay = AmbientMusicId.DungeonAmbient1;
                            MusicTimesPlayerd++;
                            if (songPlayer != null) songPlayer.Dispose();
                            songPlayer = songs[(int)TrackToPlay].CreatePlayer();
                            songPlayer.Play();
                            break;
                        case AmbientMusicId.DungeonAmbient1:
                        case AmbientMusicId.DungeonAmbient2:
                        case AmbientMusicId.DungeonAmbient3:
                            if (songPlayer != null) songPlayer.Dispose();
                            songPlayer = songs[(int)MusicTrackPlayId].CreatePlayer();
                            songPlayer.Play();
                            break;
                    }
                }
            }
            // Finished effect players are disposed in one pass and removed in a second, so the
            // list is never changed while it is being indexed, whether or not music is enabled.
            for (int t = 0; t < UsedPlayers.Count; t++)
            {
                if (UsedPlayers[t].Status == SoundStatus.Stop)
                {
                    UsedPlayers[t].Dispose();
                    RemovalHelpers.Add(UsedPlayers[t]);
                }
            }
            for (int t = 0; t < RemovalHelpers.Count; t++)
            {
                UsedPlayers.Remove(RemovalHelpers[t]);
            }
            RemovalHelpers.Clear();
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so these arrays exist
        /// when the constructor fills them even though they are declared below it.
        /// </summary>
        private static Sound[] Sounds = new Sound[32];
        private static Dictionary<string, Sound> DynamicSounds = new Dictionary<string, Sound>();

        /// <summary>
        /// Each effect player stays in UsedPlayers until Update sees it stopped and disposes it.
        /// RemovalHelpers is scratch space for that pass and is empty between Updates.
        /// </summary>
        private static List<SoundPlayer> UsedPlayers = new List<SoundPlayer>();
        private static List<SoundPlayer> RemovalHelpers = new List<SoundPlayer>();

        /// <summary>
        /// A fresh player is created per call, so the same effect can overlap itself. The try also
        /// covers the array index, so an out-of-range id or a failed player plays nothing and
        /// raises no error.
        /// </summary>
        public static void PlaySfx(SoundId id)
        {
            try
            {
                if (Sounds[(int)id] != null)
                {
                    SoundPlayer newSoundPlayer = Sounds[(int)id].CreatePlayer();
                    newSoundPlayer.Play();
                    UsedPlayers.Add(newSoundPlayer);
                }
            }
            catch (Exception e)
            {
            }
        }


        public static void PlaySfx(string name)
        {
            // A null name throws here, before the try, so the exception reaches the caller.
            // Lowercasing matches the keys stored by the constructor.
            name = name.ToLower();
            Sound s = null;
            try
            {
                if (DynamicSounds.TryGetValue(name, out s))
                {
                    SoundPlayer newSoundPlayer = s.CreatePlayer();
                    newSoundPlayer.Play();
                    UsedPlayers.Add(newSoundPlayer);
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
