using System.Windows;
using System.Windows.Controls;
using DarkQuestSilverlight;
using Xunit;

namespace DarkQuestVITA.Tests
{
    public class StartTests
    {
        [Fact]
        public void TouchOnTitleScreenLeadsToMainMenu()
        {
            GameDriver.ToMainMenu();
            var menu = GameDriver.Page.MainMenuControl;
            Assert.Equal(AppState.MainMenu, AppData.State);
            Assert.Equal(Visibility.Visible, menu.DefaultButtonsPanel.Visibility);
            var play = GameDriver.Find<UIElement>("PlayDemoText").ScreenCoordinates;
            // The play text must be laid out (nonzero width) and lie inside the 960 by 544 area.
            Assert.True(play.Width > 0 && play.X >= 0 && play.X + play.Width <= 960 && play.Y + play.Height <= 544);
        }
    }
}
