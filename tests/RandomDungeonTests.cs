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
            return new RandomGeneratorSettings { DungeonLength = 6, MinRoomSize = 2, MaxroomSize = 5 };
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

        static readonly GridCell[] Sides = { new GridCell(1, 0), new GridCell(-1, 0), new GridCell(0, 1), new GridCell(0, -1) };

        /// <summary>Writes slot 3 at a generated adventure with these heroes and continues it from the menu.</summary>
        static MapObject Continue(string adventure, params string[] heroes)
        {
            GameDriver.ReturnToMainMenu();
            var save = new CheckpointData { AdventureId = adventure, MapAreaId = "" };
            foreach (var id in heroes) save.Heroes.Add(new CheckpointHeroData { Id = id, Health = 7 });
            GameDriver.WriteSave(3, save);
            GameDriver.OpenSlot(3);
            GameDriver.WaitForGame();
            GameDriver.WaitIdle();
            var hero = AppData.Session.HeroRefs[0];
            Assert.Contains(hero.MapAreaRef.MapObjects, o => o.Id == "StartLocation" && o.Position == hero.Position);
            return hero;
        }

        static IEnumerable<GridCell> FreeFloorBeside(MapObject target)
        {
            var area = target.MapAreaRef;
            return Sides.Select(d => target.Position + d).Where(c => !AppSupportFunctions.IsTilePathBlocked(area, c) && AppSupportFunctions.TilesAt(c, area).Any(o => o.Type == MapObjectType.Floor));
        }

        /// <summary>Puts the hero on a free floor cell beside the object (the camera on him), gives him the turn and touches the object.</summary>
        static void TouchFromBeside(MapObject hero, MapObject target)
        {
            var area = hero.MapAreaRef;
            var cell = FreeFloorBeside(target).First();
            AppSupportFunctions.AlterPosition(hero, cell);
            AppFunctionsManager.ComputeHeroVisibility(area);
            GameDriver.Page.GameControl.MapControl.CenterToObject(cell, DarkQuestSilverlight.Controls.CenterAnimationId.None);
            GameDriver.WaitIdle();
            if (AppData.Session.HeroTurnRef != hero) GameDriver.TapCell(cell.X, cell.Y);
            Assert.Same(hero, AppData.Session.HeroTurnRef);
            GameDriver.TapCell(target.Position.X, target.Position.Y);
            GameDriver.WaitIdle();
        }

        /// <summary>Whether stairs can be walked to from the cell, through doors opened and barrels broken on the way.</summary>
        static bool StairsReachable(MapArea area, GridCell from)
        {
            var seen = new HashSet<GridCell> { from };
            var todo = new Queue<GridCell>(seen);
            while (todo.Count > 0)
            {
                var cell = todo.Dequeue();
                foreach (var next in Sides.Select(d => cell + d).Where(c => !seen.Contains(c)))
                {
                    var tiles = AppSupportFunctions.TilesAt(next, area);
                    if (tiles == null || tiles.Count == 0) continue;
                    if (tiles.Any(o => o.Type == MapObjectType.Stairs)) return true;
                    if (tiles.Any(o => AppSupportFunctions.IsPathBlocker(o) && o.Type != MapObjectType.Door && o.Type != MapObjectType.BreakableTreasure && o.Type != MapObjectType.Character)) continue;
                    seen.Add(next);
                    todo.Enqueue(next);
                }
            }
            return false;
        }

        /// <summary>Writes the level's state save as the autosave does and continues it from the menu: the
        /// same level comes back, not a new one, the hero where he was. Returns its objects.</summary>
        static List<MapObject> SaveAndContinue()
        {
            var hero = AppData.Session.HeroRefs[0];
            var at = hero.Position;
            var level = hero.MapAreaRef.MapObjects.Select(o => o.Id + "@" + o.Position).OrderBy(o => o).ToList();
            GameDriver.SaveStateAndContinue(3);
            hero = AppData.Session.HeroRefs[0];
            Assert.Equal(at, hero.Position);
            Assert.Equal(level, hero.MapAreaRef.MapObjects.Select(o => o.Id + "@" + o.Position).OrderBy(o => o).ToList());
            return hero.MapAreaRef.MapObjects;
        }

        [Fact]
        public void InAnInterconnectedRoomsLevelADoorOpensByTouchAndTheStateSaveKeepsIt()
        {
            var hero = Continue("RandomAdventure2.xml", "Barbarian");
            var area = hero.MapAreaRef;
            Assert.Equal("RandomDungeon2", AppData.Session.Map.Id); // its file holds no objects: the generator's are there
            Assert.True(StairsReachable(area, hero.Position), "the stairs can be reached");

            var door = area.MapObjects.First(o => o.Type == MapObjectType.Door && FreeFloorBeside(o).Any());
            Assert.False(door.IsOpen);
            TouchFromBeside(hero, door);
            Assert.True(door.IsOpen);
            Assert.False(AppSupportFunctions.IsTilePathBlocked(area, door.Position));

            // Its state save brings back the same level, not a new one, with the door open.
            Assert.True(SaveAndContinue().Single(o => o.Type == MapObjectType.Door && o.Position == door.Position).IsOpen);
        }

        [Fact]
        public void InALinkedRoomsLevelTheBarrelHidesTheSecretPassageToTheStairs()
        {
            var hero = Continue("RandomAdventure1.xml", "Barbarian");
            var area = hero.MapAreaRef;
            var passage = AppHelpers.FindGlobalMapObjectWithName(AppData.Session.Map, "bigBossMultiplayerDoor");
            var exit = AppHelpers.FindGlobalMapObjectWithName(AppData.Session.Map, "bigBossRoomExitDoor");
            var barrel = AppSupportFunctions.TilesAt(passage.Position, area).Single(o => o.Type == MapObjectType.BreakableTreasure);
            Assert.True(passage.IsHidden);
            Assert.False(StairsReachable(area, hero.Position));

            TouchFromBeside(hero, barrel);
            Assert.True(barrel.IsBroken);
            Assert.False(passage.IsHidden);

            GameDriver.TapCell(passage.Position.X, passage.Position.Y);
            GameDriver.WaitIdle();
            Assert.True(Math.Abs(hero.Position.X - exit.Position.X) <= 2 && Math.Abs(hero.Position.Y - exit.Position.Y) <= 2, "the hero is in the boss complex");
            Assert.True(StairsReachable(area, hero.Position), "the stairs can be reached");
            Assert.True(SaveAndContinue().Single(o => o.Type == MapObjectType.BreakableTreasure && o.Position == barrel.Position).IsBroken);
        }

        [Fact]
        public void AJammedDoorOpensOnlyOnAGoodRollOfItsDie()
        {
            // Not every generated level has a jammed door with room beside it.
            MapObject hero = null, door = null;
            for (int level = 0; door == null && level < 5; level++)
            {
                hero = Continue("RandomAdventure1.xml", "Barbarian", "DwarfHero");
                door = hero.MapAreaRef.MapObjects.FirstOrDefault(o => o.ScriptRefs != null && o.ScriptRefs.Contains("DoorJammed") && FreeFloorBeside(o).Any());
            }
            Assert.NotNull(door);
            var other = AppData.Session.HeroRefs[1];
            // Session dice whose next five rolls are all low, or all high, so that a draw made on the
            // way to the door's roll does not change which side it falls on.
            var seeds = Enumerable.Range(1, 1000).Select(s => s << 20).ToList();
            Func<Func<int, bool>, int> seedRolling = wanted => seeds.First(s => { var dice = new CustomRandom(s); return Enumerable.Range(0, 5).All(i => wanted(dice.Next(1, 7))); });

            var start = hero.Position;
            AppData.Session.Random = new CustomRandom(seedRolling(roll => roll <= 3));
            TouchFromBeside(hero, door);
            Assert.InRange(AppData.Session.Data.RollNumbers.Single(), 1, 3);
            Assert.False(door.IsOpen);

            // The roll took the hero's action; the other hero steps in and tries.
            AppSupportFunctions.AlterPosition(hero, start);

            AppData.Session.Random = new CustomRandom(seedRolling(roll => roll >= 4));
            TouchFromBeside(other, door);
            Assert.InRange(AppData.Session.Data.RollNumbers.Single(), 4, 6);
            Assert.True(door.IsOpen);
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
