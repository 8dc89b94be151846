using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using XmlData = DarkQuestSilverlight.XmlData;
using DarkQuestSilverlight;
using Xunit;

namespace DarkQuestVITA.Tests
{
    public class RandomDungeonTests
    {
        static RandomGeneratorSettings Settings()
        {
            return new RandomGeneratorSettings { AttachedRoomRatio = 0, DungeonLength = 6, MinRoomSize = 2, MaxroomSize = 5 };
        }

        /// <summary>The generated pieces, one "attribute=value ..." line per MapObject.</summary>
        static List<string> Pieces(XmlData map)
        {
            return AppData.Templates.FindAllTypes(map, "MapObject")
                .Select(o => string.Join(" ", o.NameValues.Select(p => p.Name + "=" + p.Value))).ToList();
        }

        static List<string> InterconnectedRooms(int seed)
        {
            AppHelpers.Random = new Random(seed);
            Map map = AppSupportFunctions.CreateMap(AppHelpers.LoadMapFromPackagedContents("RandomDungeon2"));
            return map.Areas.Single().MapObjects.Select(o => o.Id + "@" + o.Position).ToList();
        }

        [Theory]
        [InlineData("RandomAdventure1.xml")]
        [InlineData("RandomAdventure2.xml")]
        public void ContinuingASaveInARandomAdventurePlaysAGeneratedLevel(string adventure)
        {
            GameDriver.ReturnToMainMenu();
            GameDriver.ClearSlot(3);
            var save = new CheckpointData { SaveFileName = "checkpoint3.bin", AdventureId = adventure, MapAreaId = "" };
            save.Heroes.Add(new CheckpointHeroData { Id = "Barbarian", Health = 8 });
            save.SaveToDisk();
            save.SaveToDiskAfterVillage();
            GameDriver.Page.MainMenuControl.UpdateSlotMenu();
            GameDriver.OpenSaveSlots();
            GameDriver.TapElement("ContinueGameText2");
            GameDriver.WaitForGame();

            var hero = AppData.Session.HeroRefs[0];
            var area = hero.MapAreaRef;
            Assert.Contains(area.MapObjects, o => o.Id == "StartLocation" && o.Position == hero.Position);
            Assert.True(area.MapObjects.Count > 100, "a generated level");

            // A free floor cell beside the hero, tapped (and tapped again to confirm the path).
            var target = new[] { new GridCell(1, 0), new GridCell(-1, 0), new GridCell(0, 1), new GridCell(0, -1) }
                .Select(d => hero.Position + d)
                .First(c => !AppSupportFunctions.IsTilePathBlocked(area, c) && AppSupportFunctions.TilesAt(c, area).Any(o => o.Type == MapObjectType.Floor));
            GameDriver.TapCell(target.X, target.Y);
            GameDriver.Frames(5);
            if (hero.Position != target) GameDriver.TapCell(target.X, target.Y);
            GameDriver.RunUntil(() => hero.Position == target && AppData.Session.State == InGameStateId.None, 10, "the hero to move");

            // Its state save brings back the same level, not a new one.
            var level = area.MapObjects.Select(o => o.Id + "@" + o.Position).OrderBy(o => o).ToList();
            StateSaveLoading.Save(AppData.Session.Map, "checkpoint3.bin_state");
            GameDriver.RunUntil(() => !StateSaveLoading.IsSaving, 10, "the state save");
            GameDriver.ReturnToMainMenu();
            GameDriver.OpenSaveSlots();
            GameDriver.TapElement("ContinueGameText2");
            GameDriver.WaitForGame();
            Assert.Equal(target, AppData.Session.HeroRefs[0].Position);
            Assert.Equal(level, AppData.Session.HeroRefs[0].MapAreaRef.MapObjects.Select(o => o.Id + "@" + o.Position).OrderBy(o => o).ToList());
        }

        [Fact]
        public void TheSameSeedBuildsTheSameLevelAndEveryPieceHasATemplate()
        {
            GameDriver.Boot();
            var first = Pieces(AppHelpers.CreateXmlMapFromRandomGenerator(new CustomRandom(7), Settings()));
            Assert.Equal(first, Pieces(AppHelpers.CreateXmlMapFromRandomGenerator(new CustomRandom(7), Settings())));
            Assert.NotEqual(first, Pieces(AppHelpers.CreateXmlMapFromRandomGenerator(new CustomRandom(8), Settings())));

            Assert.Equal(InterconnectedRooms(7), InterconnectedRooms(7));
            Assert.NotEqual(InterconnectedRooms(7), InterconnectedRooms(8));
            // Its exit stairs lie away from where the heroes start.
            var pieces = InterconnectedRooms(9);
            var startCells = pieces.Where(p => p.StartsWith("StartLocation@")).Select(p => p.Split('@')[1]).ToList();
            Assert.Contains(pieces, p => p.StartsWith("DungeonStairs@"));
            Assert.DoesNotContain(pieces, p => p.StartsWith("DungeonStairs@") && startCells.Contains(p.Split('@')[1]));

            // Over a few seeds every piece the generator names is a shipped template, so none is
            // dropped when the map is built; the heroes' three start locations and the stairs are there.
            for (int seed = 1; seed <= 5; seed++)
            {
                XmlData xml = AppHelpers.CreateXmlMapFromRandomGenerator(new CustomRandom(seed), Settings());
                var entries = AppData.Templates.FindAllTypes(xml, "MapObject");
                Assert.All(entries, e => Assert.True(AppData.Templates.FindTemplate("MapObject", e.GetValue("Id")) != null, e.GetValue("Id") + " has no template"));
                MapArea area = AppSupportFunctions.CreateMap(xml).Areas.Single();
                Assert.Equal(entries.Count, area.MapObjects.Count);
                var starts = area.MapObjects.Where(o => o.Id == "StartLocation").ToList();
                Assert.Equal(3, starts.Count);
                Assert.All(starts, s => Assert.False(AppSupportFunctions.IsTilePathBlocked(area, s.Position)));
                Assert.Contains(area.MapObjects, o => o.Type == MapObjectType.Stairs);
            }
        }
    }
}
