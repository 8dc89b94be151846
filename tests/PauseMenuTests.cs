using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DarkQuestSilverlight;
using Sce.PlayStation.Core.Audio;
using Xunit;

namespace DarkQuestVITA.Tests
{
    public class PauseMenuTests
    {
        static MainPage Page { get { return GameDriver.Page; } }

        static bool MusicPlaying()
        {
            // This reads the private static field "songPlayer" by name, so renaming that field
            // breaks this helper. No player counts as not playing.
            var player = (BgmPlayer)typeof(AppAudio).GetField("songPlayer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return player != null && player.Status == BgmStatus.Play;
        }

        static GameSettings SavedSettings()
        {
            // This is a fresh object read from disk, so the asserts check what was written, not
            // the in-memory AppData.Settings.
            var read = new GameSettings();
            read.LoadFromDisk();
            return read;
        }

        [Fact]
        public void OptionsOpenThePausePanelWhoseTogglesAreSavedAndReadBack()
        {
            GameDriver.ToMainMenu();
            // Any settings file read back later was written during this test.
            File.Delete("/settings.bin");
            // The starting values are taken as found, so the test holds whichever way earlier
            // tests left them.
            bool sound = AppData.Settings.IsEnabled(GameSettingsOptionId.SoundFxEnabled);
            bool music = AppData.Settings.IsEnabled(GameSettingsOptionId.MusicEnabled);

            GameDriver.TapElement("optionsButtonText");
            GameDriver.RunUntil(() => Page.Animator.LerpValue >= 1, 5, "pause panel");
            GameDriver.TapElement("soundOnButton");
            GameDriver.TapElement("musicOnButton");
            Assert.Equal(!sound, SavedSettings().IsEnabled(GameSettingsOptionId.SoundFxEnabled));
            Assert.Equal(!music, SavedSettings().IsEnabled(GameSettingsOptionId.MusicEnabled));
            // The player's status is read only after a frame has run since the toggle.
            GameDriver.Frame();
            Assert.Equal(!music, MusicPlaying());

            // Back as they were; the game's own steps are dimmed in the menu and do nothing.
            GameDriver.TapElement("soundOnButton");
            GameDriver.TapElement("musicOnButton");
            GameDriver.Frame();
            Assert.Equal(music, MusicPlaying());
            Assert.Equal(sound, SavedSettings().IsEnabled(GameSettingsOptionId.SoundFxEnabled));
            GameDriver.TapElement("quitToMenuButton");
            GameDriver.TapElement("lastCheckpointButton");
            // The collapsed black screen shows that neither button started a fade from the menu.
            Assert.Equal(Visibility.Collapsed, Page.BlackScreen.Visibility);

            GameDriver.TapElement("resumeGameButton");
            GameDriver.RunUntil(() => Page.pauseGrid.Visibility == Visibility.Collapsed, 5, "pause panel closed");
        }

        [Fact]
        public void CreditsSlideInAndOutAndTheLinksGoToTheSystem()
        {
            GameDriver.ToMainMenu();
            File.Delete("/settings.bin");
            var menu = Page.MainMenuControl;
            GameDriver.TapElement("CreditsButtonText");
            GameDriver.RunUntil(() => menu.Animator.LerpValue >= 1, 5, "credits in");

            var output = new StringWriter();
            var console = Console.Out;
            // The links are written to the console. Output is captured here and restored in
            // finally, so a failing tap cannot leave it redirected.
            Console.SetOut(output);
            try
            {
                GameDriver.TapOn(menu.facebookButton);
                GameDriver.TapOn(menu.twitterButton);
                GameDriver.TapOn(menu.syriVioLogo);
            }
            finally { Console.SetOut(console); }
            // Splitting on both characters with RemoveEmptyEntries turns "\r\n" into one break,
            // leaving one entry per link.
            var addresses = output.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(3, addresses.Length);
            Assert.All(addresses, a => Assert.StartsWith("http", a));
            // Touching the logo is recorded in the saved settings.
            Assert.True(SavedSettings().IsEnabled(GameSettingsOptionId.VisitedSyrivio));

            GameDriver.TapOn(menu.CloseOptionsbutton);
            GameDriver.RunUntil(() => menu.CreditsPanel.Visibility == Visibility.Collapsed, 5, "credits out");
        }

        [Fact]
        public void ExitEndsTheProgram()
        {
            GameDriver.ToMainMenu();
            try
            {
                GameDriver.TapElement("DemoExitText");
                GameDriver.RunUntil(() => AppMain.Quit, 5, "quit");
            }
            finally
            {
                // The other tests go on in this process: the program is kept from ending.
                AppMain.Quit = false;
                // Settled needs PresentationStateId.None. Without this reset, later tests would
                // wait on the exit's presentation state until they time out.
                PresentationData.State = PresentationStateId.None;
                Page.InstantWhite();
            }
        }

        static void OpenPausePanel()
        {
            GameDriver.TapElement("MainMenuButton");
            GameDriver.RunUntil(() => Page.Animator.LerpValue >= 1, 5, "the pause panel");
        }

        [Fact]
        public void InADungeonTheMenuButtonPausesResumesOpensTheEncyclopediaAndQuits()
        {
            GameDriver.StartNewGame(1);
            OpenPausePanel();
            GameDriver.TapElement("resumeGameButton");
            GameDriver.RunUntil(() => Page.pauseGrid.Visibility == Visibility.Collapsed, 5, "the pause panel to close");

            OpenPausePanel();
            GameDriver.TapElement("openEncyclopediaFromOptionsButton");
            // Opening the encyclopedia also closes the pause panel.
            GameDriver.RunUntil(() => Page.GameControl.EncyclopediaAnimator.LerpValue >= 1 && Page.pauseGrid.Visibility == Visibility.Collapsed, 5, "the encyclopedia");

            OpenPausePanel();
            GameDriver.TapElement("quitToMenuButton");
            GameDriver.RunUntil(() => AppData.State == AppState.MainMenu && GameDriver.Settled, 20, "the main menu");
            Assert.Equal(Visibility.Visible, Page.MainMenuControl.Visibility);
            Assert.Equal(Visibility.Collapsed, Page.pauseGrid.Visibility);
        }

        [Fact]
        public void TheTextMenuTurnsConfirmMovesOnSoATouchOnlyDrawsThePath()
        {
            GameDriver.StartNewGame(1);
            GameDriver.WaitIdle();
            // This is a precondition. The finally block restores it, and the asserts after it
            // check that.
            Assert.False(AppData.Settings.IsEnabled(GameSettingsOptionId.ShowPathBeforeMoving));
            OpenPausePanel();
            var line = GameDriver.Find<TextBlock>("menuOptionConfirmMoves");
            try
            {
                GameDriver.TapOn(line);
                Assert.Equal("Confirm Moves: On", line.Text);
                Assert.True(SavedSettings().IsEnabled(GameSettingsOptionId.ShowPathBeforeMoving));
                GameDriver.TapElement("menuOptionContinue");
                GameDriver.RunUntil(() => Page.pauseGrid.Visibility == Visibility.Collapsed, 5, "the pause panel to close");

                var hero = AppData.Session.HeroRefs[0];
                var start = hero.Position;
                GameDriver.TapCell(1, 5);
                GameDriver.Frames(30);
                // With confirm moves on, the touch only ends the dotted path on the cell. The 30
                // frames give a move time to start, and the hero's unchanged position shows none
                // did.
                Assert.Equal(new GridCell(1, 5), Page.GameControl.DotPathEndPoint);
                Assert.Equal(start, hero.Position);
            }
            finally
            {
                // This turns the option back off only if it is on, so a failure does not leave it
                // saved on for the tests that follow.
                if (AppData.Settings.IsEnabled(GameSettingsOptionId.ShowPathBeforeMoving))
                {
                    OpenPausePanel();
                    GameDriver.TapOn(line);
                }
            }
            Assert.Equal("Confirm Moves: Off", line.Text);
            Assert.False(SavedSettings().IsEnabled(GameSettingsOptionId.ShowPathBeforeMoving));
        }

        [Fact]
        public void LastCheckpointRestartsTheDungeonFromItsCheckpoint()
        {
            GameDriver.StartNewGame(2);
            // The hero is moved off his start, and an empty state file is written. The restart
            // must come from the checkpoint, not from that file, and must delete it.
            AppSupportFunctions.AlterPosition(AppData.Session.HeroRefs[0], new GridCell(4, 4));
            File.WriteAllText(GameDriver.SlotFile(2, "_state"), "");
            var session = AppData.Session;

            OpenPausePanel();
            GameDriver.TapElement("lastCheckpointButton");
            // A new Session object marks the restart; this is a reference comparison.
            GameDriver.RunUntil(() => AppData.Session != session, 20, "the restart");
            GameDriver.WaitForGame();
            Assert.Equal(new GridCell(2, 2), AppData.Session.HeroRefs[0].Position);
            Assert.False(File.Exists(GameDriver.SlotFile(2, "_state")));
            Assert.Equal(Visibility.Collapsed, Page.pauseGrid.Visibility);
        }

        [Fact]
        public void InTheVillageThePanelOpensWithoutTheCheckpointAndQuitsToTheMenu()
        {
            GameDriver.ReturnToMainMenu();
            // A village save has no map area. From the village, the checkpoint button must start
            // no fade.
            var save = new CheckpointData { AdventureId = "DemoAdventure.xml", MapAreaId = "", IsInVillage = true };
            save.Heroes.Add(new CheckpointHeroData { Id = "Barbarian", Health = 8 });
            GameDriver.WriteSave(3, save);
            GameDriver.OpenSlot(3);
            GameDriver.RunUntil(() => AppData.Cutscene == CutsceneId.Village && GameDriver.Settled, 20, "the village");

            OpenPausePanel();
            GameDriver.TapElement("lastCheckpointButton");
            Assert.Equal(Visibility.Collapsed, Page.BlackScreen.Visibility);
            GameDriver.TapElement("quitToMenuButton");
            GameDriver.RunUntil(() => AppData.State == AppState.MainMenu && GameDriver.Settled, 20, "the main menu");
        }
    }
}
