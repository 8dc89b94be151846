using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DarkQuestSilverlight;
using DarkQuestSilverlight.Controls;
using DarkQuestVITA;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DarkQuestVITA.Tests
{
    /// <summary>
    /// Runs the program as AppMain.Main does (Initialize, then CheckEvents/Update/Render frames,
    /// with the loader thread), one process-wide game, and touches its screen through the
    /// touch stand-in.
    /// </summary>
    public static class GameDriver
    {
        static bool booted, pastTitle;

        public static MainPage Page { get { return App.Singleton.MainPage; } }

        public static void Frame()
        {
            SystemEvents.CheckEvents();
            AppMain.Update();
            AppMain.Render();
            Thread.Sleep(16);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void RunUntil(Func<bool> done, float seconds = 20, string what = "condition")
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.Now > end) throw new TimeoutException("Timed out waiting for " + what);
                Frame();
            }
        }

        /// <summary>Starts the program once and waits for its title screen.</summary>
        public static void Boot()
        {
            if (booted) return;
            booted = true;
            AppMain.Initialize();
            RunUntil(() => AppMain.HasLoaded, 60, "loading");
            Frames(5);
        }

        /// <summary>Boots and touches the title screen, then waits for the main menu; once past the
        /// title, returns to the main menu from wherever the game is (ReturnToMainMenu).</summary>
        public static void ToMainMenu()
        {
            Boot();
            if (pastTitle)
            {
                ReturnToMainMenu();
                return;
            }
            if (AppData.State != AppState.MainMenu || Page.MainMenuControl.Visibility != Visibility.Visible)
            {
                Tap(480, 272);
                RunUntil(() => AppData.State == AppState.MainMenu && Page.MainMenuControl.DefaultButtonsPanel.Opacity >= 1, 30, "main menu");
            }
            pastTitle = true;
        }

        /// <summary>True when no fade, load or save is running and the screen takes touches.</summary>
        public static bool Settled
        {
            get
            {
                return PresentationData.State == PresentationStateId.None && Page.BlackScreen.Visibility == Visibility.Collapsed
                    && !StateSaveLoading.IsSaving && (AppData.State != AppState.Game || AppData.Session.State != InGameStateId.LoadCheckpoint);
            }
        }

        /// <summary>
        /// Brings the game to the main menu's default buttons from wherever the last test left it:
        /// a game or a cutscene (pause panel, quit to menu), the game-completed credits (their close
        /// button), the pause panel, the save slots or the delete confirmation, the credits slide.
        /// </summary>
        public static void ReturnToMainMenu()
        {
            if (!pastTitle)
            {
                ToMainMenu();
                return;
            }
            RunUntil(() => Settled && (Page.pauseGrid.Visibility == Visibility.Collapsed || Page.Animator.LerpValue >= 1), 30, "the screen to settle");
            var menu = Page.MainMenuControl;
            if (AppData.State == AppState.Cutscene && AppData.Cutscene == CutsceneId.GameCompleted)
            {
                TapElement("ExitWindowsDemo");
                RunUntil(() => AppData.State == AppState.MainMenu && Settled, 30, "the menu after the credits");
            }
            else if (AppData.State == AppState.Game || AppData.State == AppState.Cutscene)
            {
                if (Page.pauseGrid.Visibility == Visibility.Collapsed) TapElement("MainMenuButton");
                RunUntil(() => Page.Animator.LerpValue >= 1, 10, "the pause panel");
                TapElement("quitToMenuButton");
                RunUntil(() => AppData.State == AppState.MainMenu && Settled, 30, "quit to menu");
            }
            else if (Page.pauseGrid.Visibility == Visibility.Visible)
                TapElement("resumeGameButton");
            RunUntil(() => Page.pauseGrid.Visibility == Visibility.Collapsed, 10, "the pause panel to close");
            if (menu.MenuState == MainMenuStatusId.ConfirmDeleteSave) TapElement("NoDeleteSaveButton");
            if (menu.MenuState == MainMenuStatusId.ContinueStartNewGame)
            {
                RunUntil(() => menu.GridContinueSlotsScreen.Opacity >= 1, 10, "the save slots");
                TapElement("goBackFromSaveSlots");
            }
            if (menu.CreditsPanel.Visibility == Visibility.Visible)
            {
                TapElement("CloseOptionsbutton");
                RunUntil(() => menu.CreditsPanel.Visibility == Visibility.Collapsed, 10, "the credits to close");
            }
            RunUntil(() => menu.MenuState == MainMenuStatusId.DefaultButtons && menu.DefaultButtonsPanel.Opacity >= 1, 10, "the main menu buttons");
        }

        /// <summary>The save file of slot 1-3 and its companions, under /Documents.</summary>
        public static string SlotFile(int slot, string suffix = "")
        {
            return "/Documents/checkpoint" + slot + ".bin" + suffix;
        }

        /// <summary>Deletes a slot's files and refreshes the slots, as the menu does on entry.</summary>
        public static void ClearSlot(int slot)
        {
            foreach (var suffix in new[] { "", "_state", "_village", "_state_static" })
                File.Delete(SlotFile(slot, suffix));
            Page.MainMenuControl.UpdateSlotMenu();
        }

        /// <summary>From the main menu: Play, the save slots screen.</summary>
        public static void OpenSaveSlots()
        {
            TapElement("PlayDemoText");
            RunUntil(() => Page.MainMenuControl.GridContinueSlotsScreen.Opacity >= 1, 10, "the save slots");
        }

        /// <summary>From the main menu: Play, then the slot (its Continue, or a new game when it is empty).</summary>
        public static void OpenSlot(int slot)
        {
            OpenSaveSlots();
            TapElement("ContinueGameText" + (slot - 1));
        }

        /// <summary>Empties a slot, writes its checkpoint and "_village" save as the game writes them, and
        /// refreshes the slots.</summary>
        public static void WriteSave(int slot, CheckpointData save)
        {
            ClearSlot(slot);
            save.SaveFileName = "checkpoint" + slot + ".bin";
            save.SaveToDisk();
            save.SaveToDiskAfterVillage();
            Page.MainMenuControl.UpdateSlotMenu();
        }

        /// <summary>Writes the dungeon's state save for the slot as the autosave does, then from the menu
        /// continues the slot and waits for the dungeon.</summary>
        public static void SaveStateAndContinue(int slot)
        {
            StateSaveLoading.Save(AppData.Session.Map, "checkpoint" + slot + ".bin_state");
            RunUntil(() => !StateSaveLoading.IsSaving, 10, "the state save");
            ReturnToMainMenu();
            OpenSlot(slot);
            WaitForGame();
        }

        /// <summary>Empties a slot, then by touches: Play, the slot, the hero intro, accept; waits for the dungeon.</summary>
        public static void StartNewGame(int slot)
        {
            ReturnToMainMenu();
            ClearSlot(slot);
            OpenSlot(slot);
            RunUntil(() => AppData.State == AppState.Cutscene && AppData.Cutscene == CutsceneId.HeroIntro && Settled, 20, "the hero intro");
            TapElement("HeroIntroAccepText");
            WaitForGame();
        }

        /// <summary>Waits until a loaded dungeon is on screen and takes touches.</summary>
        public static void WaitForGame()
        {
            RunUntil(() => AppData.State == AppState.Game && Settled && AppData.Session.State != InGameStateId.FadingIn, 60, "the dungeon");
        }

        /// <summary>A finger down at (x, y) in screen pixels for a frame, lifted, then gone.</summary>
        public static void Tap(float x, float y)
        {
            var down = new TouchData { X = x / AppMain.BackBufferWidth - 0.5f, Y = y / AppMain.BackBufferHeight - 0.5f, Status = TouchStatus.Down };
            var up = down;
            up.Status = TouchStatus.Up;
            Touch.Queue(down);
            Frame();
            Touch.Queue(up);
            Frame();
            Frame();
        }

        static void Touching(float x, float y, TouchStatus status)
        {
            Touch.Queue(new TouchData { X = x / AppMain.BackBufferWidth - 0.5f, Y = y / AppMain.BackBufferHeight - 0.5f, Status = status });
            Frame();
        }

        /// <summary>
        /// The screen point at the middle of map cell (x, y): the inverse of how MapControl turns a
        /// touch into MouseGridPosition (touch pixels times ScaleFactorReverse, less MapScrolling, over
        /// GridWidth times the layer container's Scale).
        /// </summary>
        public static Vector2 CellOnScreen(int x, int y)
        {
            var map = Page.GameControl.MapControl;
            float cell = AppConstants.GridWidth * map.LayerContainer.Scale;
            return new Vector2(((x + 0.5f) * cell + map.MapScrolling.X) * Application.Current.ScaleFactor,
                               ((y + 0.5f) * cell + map.MapScrolling.Y) * Application.Current.ScaleFactor);
        }

        /// <summary>
        /// Touches map cell (x, y) as a user would: it must land on the map (not on an interface
        /// element) and read back as that cell. Given holdUntil, the finger stays down until it holds.
        /// </summary>
        public static void TapCell(int x, int y, Func<bool> holdUntil = null)
        {
            var p = CellOnScreen(x, y);
            // A cell near the edges or off screen is first dragged toward the middle of the screen.
            for (int i = 0; i < 4 && !(p.X > 60 && p.X < 900 && p.Y > 70 && p.Y < 400); i++)
            {
                Drag(480, 272, Math.Max(20, Math.Min(940, 960 - p.X)), Math.Max(20, Math.Min(524, 544 - p.Y)));
                p = CellOnScreen(x, y);
            }
            Assert.True(p.X > 0 && p.X < AppMain.BackBufferWidth && p.Y > 0 && p.Y < AppMain.BackBufferHeight, "cell " + x + "," + y + " is off screen");
            Touching(p.X, p.Y, TouchStatus.Down);
            Assert.Equal(new GridCell(x, y), Page.GameControl.MapControl.MouseGridPosition);
            DateTime end = DateTime.Now.AddSeconds(5);
            while (holdUntil != null && !holdUntil())
            {
                if (DateTime.Now > end) throw new TimeoutException("Timed out holding cell " + x + "," + y);
                Touching(p.X, p.Y, TouchStatus.Down);
            }
            Touching(p.X, p.Y, TouchStatus.Up);
            Frame();
        }

        /// <summary>A finger put down at one point, moved to another over some frames, then lifted.</summary>
        public static void Drag(float x1, float y1, float x2, float y2, int steps = 8)
        {
            for (int i = 0; i <= steps; i++)
                Touching(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps, TouchStatus.Down);
            Touching(x2, y2, TouchStatus.Up);
            Frame();
        }

        /// <summary>Waits until the dungeon is idle: no game state running, nothing fading or saving.</summary>
        public static void WaitIdle(float seconds = 30)
        {
            RunUntil(() => AppData.Session.State == InGameStateId.None && Settled, seconds, "the dungeon to be idle (state " + AppData.Session.State + ")");
        }

        public static T Find<T>(string name) where T : class
        {
            var element = Page.FindName(name) as T;
            Assert.True(element != null, name + " not found");
            return element;
        }

        /// <summary>Taps the middle of an element as laid out on screen.</summary>
        public static void TapOn(UIElement element)
        {
            var c = element.ScreenCoordinates;
            Assert.True(c.Width > 0 && c.Height > 0, "the element has no size on screen");
            Tap(c.X + c.Width / 2, c.Y + c.Height / 2);
        }

        /// <summary>Taps the middle of the named element as laid out on screen.</summary>
        public static void TapElement(string name)
        {
            TapOn(Find<UIElement>(name));
        }
    }
}
