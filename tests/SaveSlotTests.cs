/*
 * Checks save slots from start to end through GameDriver. A new game writes its slot and loads the
 * first dungeon, and Continue restores the hero's saved position. A state save keeps each area's
 * walls in place, and a failed write leaves the last save intact. A village save opens the
 * village, and deleting a slot asks first. WriteSave builds checkpoint data for a slot, while
 * TwoAreas and SaveState build and write a two-area map through StateSaveLoading. The state test
 * puts the session's map back at its end.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using DarkQuestSilverlight;
using Xunit;

namespace DarkQuestVITA.Tests
{
    public class SaveSlotTests
    {
        static MainPage Page { get { return GameDriver.Page; } }

        /// <summary>Writes a slot's save of the first adventure with the Barbarian, as the game writes it.</summary>
        static void WriteSave(int slot, bool inVillage, int gold)
        {
            // The checkpoint names the demo adventure, an empty area id, the village flag, the
            // gold and one Barbarian hero with 8 health.
            var save = new CheckpointData { AdventureId = "DemoAdventure.xml", MapAreaId = "", IsInVillage = inVillage, Gold = gold };
            save.Heroes.Add(new CheckpointHeroData { Id = "Barbarian", Health = 8 });
            GameDriver.WriteSave(slot, save);
        }

        [Fact]
        public void NewGameInAnEmptySlotLoadsTheFirstDungeonAndWritesTheSlot()
        {
            GameDriver.StartNewGame(1);
            var hero = AppData.Session.HeroRefs[0];
            Assert.Equal("Barbarian", hero.Id);
            Assert.Equal("DemoDungeon1", AppData.Session.Map.Id);
            Assert.Equal(new GridCell(2, 2), hero.Position);
            Assert.Contains(hero, AppData.Session.Map.Areas[0].MapObjects);
            Assert.Equal(Visibility.Visible, Page.GameControl.Visibility);
            // Starting a game also writes the slot's "_village" file.
            Assert.True(File.Exists(GameDriver.SlotFile(1, "_village")));
            // LoadFromDisk reads the file named by SaveFileName; slot 1's checkpoint is
            // checkpoint1.bin.
            var save = new CheckpointData { SaveFileName = "checkpoint1.bin" };
            Assert.True(save.LoadFromDisk());
            Assert.Equal("DemoAdventure.xml", save.AdventureId);
            Assert.Equal("Barbarian", save.Heroes[0].Id);
        }

        [Fact]
        public void ContinueLoadsTheDungeonFromItsStateSave()
        {
            GameDriver.StartNewGame(2);
            // The autosave's state file, written with the hero moved on from the start location.
            AppSupportFunctions.AlterPosition(AppData.Session.HeroRefs[0], new GridCell(4, 4));
            GameDriver.SaveStateAndContinue(2);
            Assert.Equal("Barbarian", AppData.Session.HeroRefs[0].Id);
            Assert.Equal(new GridCell(4, 4), AppData.Session.HeroRefs[0].Position);
            Assert.Equal("checkpoint2.bin", AppData.Checkpoint.SaveFileName);
        }

        /// <summary>A map of two areas, each with a wall, as the game's map loader builds it.</summary>
        static Map TwoAreas(string farFloor)
        {
            // Area A has a wall at 0,0 and a floor at 1,0; area B has a wall at 5,5 and a floor at
            // farFloor.
            var xml = "<Map Name=\"Test\"><Area Id=\"A\"><MapObject Id=\"DungeonWall\" Position=\"0,0\" /><MapObject Id=\"DungeonFloor\" Position=\"1,0\" /></Area>" +
                "<Area Id=\"B\"><MapObject Id=\"DungeonWall\" Position=\"5,5\" /><MapObject Id=\"DungeonFloor\" Position=\"" + farFloor + "\" /></Area></Map>";
            var data = AppHelpers.LoadXmlDataFromFileContents(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            var map = AppSupportFunctions.CreateMap(data);
            map.XmlHeader = data;
            return map;
        }

        static void SaveState(Map map)
        {
            StateSaveLoading.Save(map, "twoAreas_state");
            // Save returns before writing ends, so IsSaving is polled for up to 10000 ms; on
            // timeout SpinUntil returns false and the test fails.
            Assert.True(SpinWait.SpinUntil(() => !StateSaveLoading.IsSaving, 10000), "the state save ends");
        }

        [Fact]
        public void AStateSaveKeepsEachAreasWallsInThatAreaAndAFailedWriteKeepsTheLastSave()
        {
            GameDriver.StartNewGame(3);
            var game = AppData.Session.Map;
            // Static objects go to a separate file, and Load takes both file names.
            StateSaveLoading.SaveStaticObjects(TwoAreas("6,6"), "twoAreas_state_static");
            SaveState(TwoAreas("6,6"));
            StateSaveLoading.Load("twoAreas_state", "twoAreas_state_static");
            var areas = AppData.Session.Map.Areas;
            // Single also requires exactly one wall in each area.
            Assert.Equal(new GridCell(0, 0), areas[0].MapObjects.Single(o => o.Type == MapObjectType.Wall).Position);
            Assert.Equal(new GridCell(5, 5), areas[1].MapObjects.Single(o => o.Type == MapObjectType.Wall).Position);

            // An area larger than the save's visibility buffer fails the write: the last save stays whole.
            SaveState(TwoAreas("400,300"));
            StateSaveLoading.Load("twoAreas_state", "twoAreas_state_static");
            // The floor is still at 6,6 from the first save, not at 400,300.
            Assert.Equal(new GridCell(6, 6), AppData.Session.Map.Areas[1].MapObjects.Single(o => o.Type == MapObjectType.Floor).Position);
            // The game's own map is put back so later code sees the session as StartNewGame left
            // it.
            AppData.Session.Map = game;
        }

        [Fact]
        public void ContinueASaveMadeInTheVillageOpensTheVillage()
        {
            GameDriver.ReturnToMainMenu();
            WriteSave(3, true, 150);
            GameDriver.OpenSlot(3);
            GameDriver.RunUntil(() => AppData.State == AppState.Cutscene && AppData.Cutscene == CutsceneId.Village && GameDriver.Settled, 20, "the village");
            Assert.Equal(Visibility.Visible, Page.CutsceneControl.VillageScreen.Visibility);
            Assert.Equal("Barbarian", AppData.Session.HeroRefs[0].Id);
            Assert.Equal(150, AppData.Session.PartyGold);
        }

        [Fact]
        public void DeleteAsksFirstThenNoKeepsTheSaveAndYesEmptiesTheSlot()
        {
            GameDriver.ReturnToMainMenu();
            WriteSave(3, false, 0);
            // An empty state file stands in for the slot's state, so the test can check that Yes
            // removes it as well.
            File.WriteAllText(GameDriver.SlotFile(3, "_state"), "");
            GameDriver.OpenSaveSlots();
            var menu = Page.MainMenuControl;

            GameDriver.TapElement("DeleteSaveSlot3");
            GameDriver.RunUntil(() => menu.DeleteConfirmScreen.Visibility == Visibility.Visible, 5, "the confirmation");
            GameDriver.TapElement("NoDeleteSaveButton");
            GameDriver.RunUntil(() => menu.ContinueStart2.Visibility == Visibility.Visible, 5, "the slots");
            // After No, the checkpoint and its state file both remain.
            Assert.True(File.Exists(GameDriver.SlotFile(3)) && File.Exists(GameDriver.SlotFile(3, "_state")));
            Assert.Equal(Visibility.Visible, menu.ContinueStart2.Children[2].Visibility);

            GameDriver.TapElement("DeleteSaveSlot3");
            GameDriver.RunUntil(() => menu.DeleteConfirmScreen.Visibility == Visibility.Visible, 5, "the confirmation");
            GameDriver.TapElement("YesDeleteTextButton");
            // The files are checked right after the Yes tap, before any more frames run, so the
            // deletion happens within the tap itself.
            Assert.False(File.Exists(GameDriver.SlotFile(3)) || File.Exists(GameDriver.SlotFile(3, "_state")) || File.Exists(GameDriver.SlotFile(3, "_village")));
            GameDriver.RunUntil(() => menu.ContinueStart2.Visibility == Visibility.Visible, 5, "the slots");
            Assert.Equal(Visibility.Visible, menu.ContinueStart2.Children[1].Visibility);
            // After the deletion the slot row shows its second child instead of its third.
            Assert.Equal(Visibility.Collapsed, menu.ContinueStart2.Children[2].Visibility);
        }
    }
}
