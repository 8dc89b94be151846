using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DarkQuestSilverlight;
using DarkQuestSilverlight.Controls;
using Xunit;

namespace DarkQuestVITA.Tests
{
    /// <summary>Victory, defeat and the game-completed credits; the village.</summary>
    public class VictoryVillageTests
    {
        static MainPage Page { get { return GameDriver.Page; } }
        static GameControl Game { get { return Page.GameControl; } }
        static CutsceneControl Village { get { return Page.CutsceneControl; } }

        /// <summary>Writes slot 3 as the game saves it (checkpoint and "_village") and continues it from the menu.</summary>
        static void ContinueSlot3(string adventure, bool inVillage, int gold, int health, params string[] heroes)
        {
            GameDriver.ReturnToMainMenu();
            var save = new CheckpointData { AdventureId = adventure, MapAreaId = "", IsInVillage = inVillage, Gold = gold };
            foreach (var id in heroes) save.Heroes.Add(new CheckpointHeroData { Id = id, Health = health });
            GameDriver.WriteSave(3, save);
            GameDriver.OpenSlot(3);
            // A village save opens the village cutscene, while any other save opens the dungeon.
            if (inVillage) WaitForVillage();
            else GameDriver.WaitForGame();
        }

        static void WaitForVillage()
        {
            GameDriver.RunUntil(() => AppData.State == AppState.Cutscene && AppData.Cutscene == CutsceneId.Village && GameDriver.Settled, 20, "the village");
        }

        /// <summary>Waits for the victory or defeat panel to finish sliding in, buttons shown (the
        /// first frame in the state resets the animators left at their end by an earlier result).</summary>
        static void WaitForResultButtons(InGameStateId state)
        {
            GameDriver.RunUntil(() => AppData.Session.State == state, 20, state.ToString());
            // This frame resets animators left at their end by an earlier result. Without it, the
            // wait below could pass at once on a stale LerpValue of 1.
            GameDriver.Frame();
            GameDriver.RunUntil(() => Game.VictoryDefeatAnimator.LerpValue >= 1, 20, "the buttons");
            // One more frame after the panel reaches its end, so the buttons are shown before they
            // are tapped.
            GameDriver.Frame();
        }

        /// <summary>Adventure2's only hero, at its start (2,3), touches the stairs at (6,3).</summary>
        static void WinAdventure2()
        {
            ContinueSlot3("Adventure2.xml", false, 0, 8, "Barbarian");
            GameDriver.TapCell(6, 3);
            WaitForResultButtons(InGameStateId.VictoryScreen);
        }

        /// <summary>
        /// From a loaded dungeon: the state save (as the autosave writes it) with the hero on a free
        /// floor cell beside the stairs, continued from the slot; then the hero touches the stairs.
        /// </summary>
        static void WinBesideTheStairs(int slot)
        {
            var hero = AppData.Session.HeroRefs[0];
            // These are the four orthogonal neighbours of a cell.
            var sides = new[] { new GridCell(-1, 0), new GridCell(1, 0), new GridCell(0, -1), new GridCell(0, 1) };
            // The first stairs neighbour that has floor and no path blocker is chosen. First
            // throws if no stairs in the hero's area has such a neighbour.
            var spot = hero.MapAreaRef.MapObjects.Where(o => o.Type == MapObjectType.Stairs)
                .SelectMany(o => sides.Select(d => new { Stairs = o.Position, Beside = new GridCell(o.Position.X + d.X, o.Position.Y + d.Y) }))
                .First(p =>
                {
                    var tiles = AppSupportFunctions.TilesAt(p.Beside, hero.MapAreaRef);
                    return tiles.Any(t => t.Type == MapObjectType.Floor) && !tiles.Any(t => t.IsPathBlocker);
                });
            // The hero is moved before saving, so the state file holds the spot beside the stairs.
            AppSupportFunctions.AlterPosition(hero, spot.Beside);
            GameDriver.SaveStateAndContinue(slot);
            GameDriver.TapCell(spot.Stairs.X, spot.Stairs.Y);
            WaitForResultButtons(InGameStateId.VictoryScreen);
        }

        /// <summary>Adventure2 with a hero of 1 health, who walks onto the hidden trap at (2,5).</summary>
        static void DieInAdventure2()
        {
            ContinueSlot3("Adventure2.xml", false, 0, 1, "Barbarian");
            AppData.Session.Random = new CustomRandom(1); // the trap's die rolls a wound
            GameDriver.TapCell(2, 5);
            WaitForResultButtons(InGameStateId.DeathGameOver);
            Assert.True(AppData.Session.HeroRefs[0].IsDead);
            Assert.Equal(Visibility.Visible, Game.DefeatImage.Visibility);
            Assert.Equal(Visibility.Visible, Game.ReplayLevelButton.Parent.Visibility);
            Assert.Equal(Visibility.Visible, Game.QuitToMenuButton.Parent.Visibility);
            Assert.Equal(Visibility.Collapsed, Game.TravelVillageTextButton.Parent.Visibility);
        }

        static CheckpointData SavedSlot(int slot)
        {
            // This uses the same "checkpoint" + slot + ".bin" naming the game uses for a slot's
            // checkpoint.
            var save = new CheckpointData { SaveFileName = "checkpoint" + slot + ".bin" };
            Assert.True(save.LoadFromDisk());
            return save;
        }

        [Fact]
        public void TheLastHeroOnTheStairsWinsAndContinueGoesToTheVillageBeforeTheNextAdventure()
        {
            GameDriver.StartNewGame(1);
            WinBesideTheStairs(1);
            Assert.True(AppData.Session.HeroRefs[0].IsExitedDungeon);
            Assert.Equal(Visibility.Visible, Game.VictoryImage.Visibility);
            Assert.Equal(Visibility.Visible, Game.PlayAgainButton.Parent.Visibility);
            Assert.Equal(Visibility.Collapsed, Game.ReplayLevelButton.Parent.Visibility);

            GameDriver.TapElement("TravelVillageTextButton");
            WaitForVillage();
            Assert.Equal(Visibility.Visible, Village.VillageScreen.Visibility);
            var save = SavedSlot(1);
            Assert.Equal("Adventure2.xml", save.AdventureId);
            Assert.True(save.IsInVillage);
            // Travelling to the village drops the dungeon's state save. The checkpoint now names
            // the next adventure.
            Assert.False(File.Exists(GameDriver.SlotFile(1, "_state")));
        }

        [Fact]
        public void ContinueAfterTheLastAdventurePlaysTheCreditsWhoseCloseButtonLeadsToTheMenu()
        {
            // The last adventure of the chain that starts with DemoAdventure.
            string adventure = "DemoAdventure", next;
            // Follow each adventure's NextAdventure until one has none. That last adventure is the
            // one whose victory leads to the credits.
            while ((next = AppHelpers.LoadXmlFromPackagedContents("Content/Adventures/" + adventure + ".xml").GetValue("NextAdventure")) != null)
                adventure = next;
            ContinueSlot3(adventure + ".xml", false, 0, 8, "Barbarian");
            WinBesideTheStairs(3);
            GameDriver.TapElement("TravelVillageTextButton");
            GameDriver.RunUntil(() => AppData.State == AppState.Cutscene && AppData.Cutscene == CutsceneId.GameCompleted && GameDriver.Settled, 20, "the credits");
            Assert.Equal(Visibility.Visible, Village.DemoFinishedScreen.Visibility);
            // The credits scroll by and fade; the close button stays on screen.
            GameDriver.RunUntil(() => Village.ThankyouPlaying.Visibility == Visibility.Visible, 60, "the end of the credits");
            GameDriver.TapElement("ExitWindowsDemo");
            GameDriver.RunUntil(() => AppData.State == AppState.MainMenu && GameDriver.Settled, 20, "the main menu");
        }

        [Fact]
        public void PlayAgainRestartsTheAdventureFromItsStart()
        {
            WinAdventure2();
            GameDriver.TapElement("PlayAgainButton");
            GameDriver.WaitForGame();
            var hero = AppData.Session.HeroRefs[0];
            Assert.Equal("Dungeon2", AppData.Session.Map.Id);
            Assert.Equal(new GridCell(2, 3), hero.Position);
            Assert.False(hero.IsExitedDungeon || hero.IsHidden);
            Assert.Equal(InGameStateId.None, AppData.Session.State);
        }

        [Fact]
        public void DefeatReplayReloadsTheAdventureWithABonusHealthPoint()
        {
            DieInAdventure2();
            GameDriver.TapElement("ReplayLevelButton");
            GameDriver.WaitForGame();
            var hero = AppData.Session.HeroRefs[0];
            Assert.Equal("Dungeon2", AppData.Session.Map.Id);
            Assert.Equal(new GridCell(2, 3), hero.Position);
            Assert.False(hero.IsDead);
            // The saved health of 1 plus the bonus point gives 2.
            Assert.Equal(2, hero.Health);
        }

        [Fact]
        public void DefeatQuitReturnsToTheMenuAndDropsTheStateSave()
        {
            DieInAdventure2();
            // The empty state file gives the quit something to delete. The checkpoint itself must
            // survive.
            File.WriteAllText(GameDriver.SlotFile(3, "_state"), "");
            GameDriver.TapElement("QuitToMenuButton");
            GameDriver.RunUntil(() => AppData.State == AppState.MainMenu && GameDriver.Settled, 20, "the main menu");
            Assert.False(File.Exists(GameDriver.SlotFile(3, "_state")));
            Assert.True(File.Exists(GameDriver.SlotFile(3)));
        }

        [Fact]
        public void TheOldManSendsThePartyOnTheNextMission()
        {
            ContinueSlot3("Adventure2.xml", true, 0, 8, "Barbarian");
            // The old man takes two accepts: the first moves Oldman to OldmanNextMission, and the
            // second starts the dungeon.
            GameDriver.TapElement("VillageSelectStoryNPCCanvas");
            Assert.Equal(VillageNpcConversationId.Oldman, Village.ConversationId);
            GameDriver.TapOn(Village.acceptMissionButton);
            Assert.Equal(VillageNpcConversationId.OldmanNextMission, Village.ConversationId);
            GameDriver.TapOn(Village.acceptMissionButton);
            GameDriver.WaitForGame();
            Assert.Equal("Dungeon2", AppData.Session.Map.Id);
            Assert.Equal(new GridCell(2, 3), AppData.Session.HeroRefs[0].Position);
            // Starting the mission rewrites the slot as out of the village.
            Assert.False(SavedSlot(3).IsInVillage);
        }

        [Fact]
        public void TheTavernRestsThePartyFor140GoldAndRefusesWithoutIt()
        {
            // The party has 150 gold, enough for one rest of 140 but not two, and both heroes are
            // at 3 health.
            ContinueSlot3("Adventure2.xml", true, 150, 3, "Barbarian", "Wizard");
            GameDriver.TapElement("VillageSelectTavernNPCCanvas");
            // The offer is typed with its one line break, as written.
            var typer = Village.TextTyper;
            GameDriver.RunUntil(() => typer.CharacterIndex >= typer.TextToType.Length, 20, "the offer");
            Assert.Contains("\nWhat do you say?", typer.TextToType);
            Assert.Equal(typer.TextToType, typer.TextTyped);
            GameDriver.TapOn(Village.acceptMissionButton);
            // 150 - 140 = 10 gold left. The rest lifts the heroes from 3 to 9 and 5.
            Assert.Equal(10, AppData.Session.PartyGold);
            Assert.Equal(new[] { 9, 5 }, AppData.Session.HeroRefs.Select(h => h.Health));
            // The second tavern tap waits for the night-to-day effect, so it is not taken while
            // that effect is still playing.
            GameDriver.RunUntil(() => GameDriver.Settled && !Village.IsPlayingNightDayEffect, 20, "the night to pass");

            GameDriver.TapElement("VillageSelectTavernNPCCanvas");
            GameDriver.TapOn(Village.acceptMissionButton);
            // With only 10 gold the second rest is refused and the gold is unchanged.
            Assert.Equal("\"You don't have enough gold!\"", Village.TextTyper.TextToType);
            Assert.Equal(10, AppData.Session.PartyGold);
        }

        /// <summary>Waits for the shop's rows to fade in and returns the names shown.</summary>
        static string[] ShopRows(int count)
        {
            // Only the first count rows are waited on. Later rows in the list are not checked
            // here.
            var rows = Village.ShopPanelList.Children.Cast<Grid>().Take(count).ToArray();
            GameDriver.RunUntil(() => rows.All(r => r.Visibility == Visibility.Visible && r.Opacity >= 1), 10, "the shop rows");
            // Child 1 of each row is the goods' name.
            return rows.Select(r => ((TextBlock)r.Children[1]).Text).ToArray();
        }

        [Fact]
        public void ShopsListTheirGoodsSellToTheChosenHeroRefuseWithoutGoldAndBuyBack()
        {
            // The party has 160 gold, enough for Firebolt (160 - 10 = 150) but not for Disarm Trap
            // afterwards.
            ContinueSlot3("Adventure2.xml", true, 160, 8, "Barbarian", "Wizard");
            GameDriver.TapElement("VillageSelectBlacksmithNPCCanvas");
            GameDriver.TapOn(Village.acceptMissionButton);
            Assert.Equal(new[] { "Short sword" }, ShopRows(1));
            GameDriver.TapOn(Village.closeShopTextButton);
            GameDriver.TapElement("VillageSelectAlchemistNPCCanvas");
            GameDriver.TapOn(Village.acceptMissionButton);
            Assert.Equal(new[] { "Elixir of Life", "Potion of Heroism" }, ShopRows(2));
            GameDriver.TapOn(Village.closeShopTextButton);

            // The magician teaches the wizard, chosen at the top of the shop.
            GameDriver.TapElement("VillageSelectSpellsNPCCanvas");
            GameDriver.TapOn(Village.acceptMissionButton);
            // shopHero1 selects HeroRefs[1], the wizard, so the purchase goes to that hero and not
            // to the barbarian.
            GameDriver.TapElement("shopHero1");
            Assert.Equal(new[] { "Disarm Trap", "Firebolt" }, ShopRows(2));
            // Row 1 is Firebolt. Buying it takes the gold from 160 to 10.
            GameDriver.TapOn(Village.ShopPanelList.Children[1]);
            GameDriver.TapOn(Village.buySellItemButton);
            Assert.Equal(10, AppData.Session.PartyGold);
            Assert.Equal(new[] { "spellFirebolt" }, AppData.Session.HeroRefs[1].Items.Select(i => i.Object.Id));
            Assert.Empty(AppData.Session.HeroRefs[0].Items);

            // The rows are waited on again after the purchase, before row 0 (Disarm Trap) is
            // tapped.
            ShopRows(2);
            GameDriver.TapOn(Village.ShopPanelList.Children[0]);
            GameDriver.TapOn(Village.buySellItemButton);
            Assert.Equal("\"You don't have enough gold!\"", Village.TextTyper.TextToType);
            Assert.Equal(10, AppData.Session.PartyGold);
            Assert.Single(AppData.Session.HeroRefs[1].Items);

            // Sold back: the shop lists the wizard's own goods.
            GameDriver.TapOn(Village.closeShopTextButton);
            GameDriver.TapElement("VillageSelectSpellsNPCCanvas");
            // The advice button opens the shop on the hero's own goods for selling.
            GameDriver.TapOn(Village.adviceButton);
            Assert.Equal(new[] { "Firebolt" }, ShopRows(1));

            // The barbarian carries nothing, so no row is left with the wizard's goods.
            GameDriver.TapElement("shopHero0");
            // No row becomes visible for a hero carrying nothing, so fixed frames are run instead
            // of waiting for rows.
            GameDriver.Frames(5);
            Assert.Equal(Visibility.Collapsed, Village.ShopPanelList.Children[0].Visibility);
            GameDriver.TapElement("shopHero1");
            Assert.Equal(new[] { "Firebolt" }, ShopRows(1));
            GameDriver.TapOn(Village.ShopPanelList.Children[0]);
            GameDriver.TapOn(Village.buySellItemButton);
            // Selling Firebolt back restores the full 150, so the gold returns to 160.
            Assert.Equal(160, AppData.Session.PartyGold);
            Assert.Empty(AppData.Session.HeroRefs[1].Items);
        }
    }
}
