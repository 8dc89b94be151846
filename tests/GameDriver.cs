using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DarkQuestSilverlight;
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
        static bool booted;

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

        /// <summary>Boots and touches the title screen, then waits for the main menu.</summary>
        public static void ToMainMenu()
        {
            Boot();
            if (AppData.State != AppState.MainMenu || Page.MainMenuControl.Visibility != Visibility.Visible)
            {
                Tap(480, 272);
                RunUntil(() => AppData.State == AppState.MainMenu && Page.MainMenuControl.DefaultButtonsPanel.Opacity >= 1, 30, "main menu");
            }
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

        public static T Find<T>(string name) where T : class
        {
            var element = Page.FindName(name) as T;
            Assert.True(element != null, name + " not found");
            return element;
        }

        /// <summary>Taps the middle of the named element as laid out on screen.</summary>
        public static void TapElement(string name)
        {
            var c = Find<UIElement>(name).ScreenCoordinates;
            Assert.True(c.Width > 0 && c.Height > 0, name + " has no size on screen");
            Tap(c.X + c.Width / 2, c.Y + c.Height / 2);
        }
    }
}
