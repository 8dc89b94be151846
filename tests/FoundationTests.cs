/*
 * Boots the game through GameDriver and checks the layers the jobs rest on. The first group covers
 * UI markup loading, whether each control's named elements are built, and lookups in the template
 * data. The second group covers rules: path finding on maps built from text rows, GridCell value
 * semantics, the seeded CustomRandom, a script's Random function, and the function manager's
 * updater list and dice routing. The static helpers Area and Path build a map through the game's
 * own loader and call its A* search for the path test. Each test that touches AppData or the page
 * calls Boot or StartNewGame first, so that shared static state exists before it is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DarkQuestSilverlight;
using DarkQuestSilverlight.Controls;
using Xunit;

namespace DarkQuestVITA.Tests
{
    /// <summary>The UI layer, the views and the data the jobs rest on, in the running program.</summary>
    public class ViewAndDataTests
    {
        [Fact]
        public void MessageBoxLoadsThroughTheLoaderWithItsMarkupValues()
        {
            GameDriver.Boot();
            var box = new MessageBox();
            // LoadComponent fills the box from the XAML resource, and FindName then reaches its
            // elements by their markup names.
            Application.LoadComponent(box, new Uri("/DarkQuestSilverlight;component/MessageBox.xaml", UriKind.Relative));
            var panel = (StackPanel)box.FindName("MenuPanel");
            var yes = (TextBlock)box.FindName("Button1");
            Assert.Equal(HorizontalAlignment.Center, panel.HorizontalAlignment);
            Assert.Equal(VerticalAlignment.Center, panel.VerticalAlignment);
            Assert.Equal("Yes", yes.Text);
            Assert.Equal(36, yes.FontSize);
            Assert.Equal(10, yes.Margin.Top);
            // Checking the parent shows that Button1 sits directly inside ButtonsPanel, not merely
            // somewhere in the box's tree.
            Assert.Same(box.FindName("ButtonsPanel"), yes.Parent);
        }

        [Fact]
        public void EveryElementTheControlsBindIsBuilt()
        {
            GameDriver.Boot();
            var page = GameDriver.Page;
            var controls = new object[] { page, page.GameControl, page.GameControl.MapControl, page.MainMenuControl, page.CutsceneControl, new MessageBox() };
            foreach (var control in controls)
            {
                // Only internal fields declared on the control's own type count, which is the
                // shape of the fields generated for named XAML elements; any UIElement field still
                // null after construction is reported.
                var missing = control.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .Where(f => typeof(UIElement).IsAssignableFrom(f.FieldType) && f.IsAssembly && f.GetValue(control) == null)
                    .Select(f => f.Name).ToList();
                // The failure message lists the missing field names, so it points straight at the
                // unbuilt element.
                Assert.True(missing.Count == 0, control.GetType().Name + " lacks " + string.Join(", ", missing));
            }
            // MainPage holds its four pages.
            var pages = ((Grid)page.FindName("MasterGrid")).Children;
            // Sequence equality compares order, so the four pages must also appear in this order.
            Assert.Equal(new[] { typeof(GameControl), typeof(EditorControl), typeof(CutsceneControl), typeof(MainMenu) }, pages.Select(p => p.GetType()));
        }

        [Fact]
        public void TemplatesSetFieldsBuildPowersAndListShopsAndUnknownIdsGiveNull()
        {
            GameDriver.Boot();
            var templates = AppData.Templates;
            var hero = new MapObject();
            // FindTemplate picks a template by kind and id, and SetTemplateValuesOnObject copies
            // its values onto an object that already exists.
            templates.SetTemplateValuesOnObject(hero, templates.FindTemplate("MapObject", "Barbarian"));
            Assert.Equal("HeroesA", hero.Team);
            Assert.Equal(CharacterTypeId.Hero, hero.CharacterType);
            Assert.Equal(8, hero.Life);

            var power = templates.CreateGameObject("spellElixirLife");
            Assert.Equal("spellElixirLife", power.Id);
            Assert.NotNull(power.GetComponent<SpecialPowerComponent>());
            Assert.True(templates.IsTemplateIdOfType("spellElixirLife", "SpecialPowerComponent"));

            var blacksmith = templates.FindTemplate("Group", "BlacksmithEquipmentList");
            // Items is a comma-separated id list; Trim allows spaces after the commas, and every
            // listed id must create an object.
            foreach (var id in blacksmith.GetValue("Items").Split(','))
                Assert.NotNull(templates.CreateGameObject(id.Trim()));

            // Each of the three lookups answers an unknown id with null or false rather than an
            // exception.
            Assert.Null(templates.FindTemplate("MapObject", "NoSuchThing"));
            Assert.Null(templates.CreateGameObject("NoSuchThing"));
            Assert.False(templates.IsTemplateIdOfType("NoSuchThing", "SpecialPowerComponent"));
        }
    }

    /// <summary>Rules the jobs rest on: path finding, cells, the seeded random, the function driver.</summary>
    public class GameRuleTests
    {
        /// <summary>A map built by the game's own map loader from rows: '#' wall, '.' floor, ' ' void.</summary>
        static MapArea Area(params string[] rows)
        {
            // Each non-space character becomes one MapObject at "x,y", with x as the column and y
            // as the row. For example, row 1 "#..#..#" puts a DungeonFloor at 1,1. Spaces emit
            // nothing, so no tile exists there.
            var xml = new StringBuilder("<Map Name=\"Test\"><Area Id=\"A\">");
            for (int y = 0; y < rows.Length; y++)
                for (int x = 0; x < rows[y].Length; x++)
                    if (rows[y][x] != ' ')
                        xml.AppendFormat("<MapObject Id=\"{0}\" Position=\"{1},{2}\"/>", rows[y][x] == '#' ? "DungeonWall" : "DungeonFloor", x, y);
            xml.Append("</Area></Map>");
            var data = AppHelpers.LoadXmlDataFromFileContents(new MemoryStream(Encoding.UTF8.GetBytes(xml.ToString())));
            // The XML holds one area, so Areas[0] is the whole map.
            return AppSupportFunctions.CreateMap(data).Areas[0];
        }

        static List<PathFinderNode> Path(MapArea area, GridCell from, GridCell to, out FunctionResultId result)
        {
            List<PathFinderNode> path;
            // The target goes before the start in this call's argument list; the checks below show
            // the returned list runs from the start to the target.
            result = AppSupportFunctions.FindAStarPathBetweenTiles(area, new MapObject(), to, from, false, 50, false, out path);
            return path;
        }

        [Fact]
        public void PathsGoAroundWallsTheShortestWayAndNeverIntoAClosedRoom()
        {
            GameDriver.Boot();
            // Column 3 walls off rows 1–2 into two rooms joined through row 3, and the gap at 3,4
            // leads down to 3,5. The floors at 1,5 and 5,5 are enclosed by walls on all four
            // sides.
            var area = Area(
                "#######",
                "#..#..#",
                "#..#..#",
                "#.....#",
                "###.###",
                "#.#.#.#",
                "#######");
            FunctionResultId result;
            var path = Path(area, new GridCell(1, 1), new GridCell(5, 1), out result);
            Assert.Equal(FunctionResultId.Succesfull, result);
            // Going from 1,1 down to 1,3 takes 2 steps, across to 5,3 takes 4, and up to 5,1 takes
            // 2. That is 8 steps, or 9 nodes counting both ends.
            Assert.Equal(9, path.Count);
            Assert.Equal(new GridCell(1, 1), new GridCell(path[0].X, path[0].Y));
            Assert.Equal(new GridCell(5, 1), new GridCell(path.Last().X, path.Last().Y));
            Assert.DoesNotContain(path, n => n.X == 3 && n.Y < 3);
            // Each step changes the Manhattan distance by exactly one, so no step is diagonal and
            // no step skips a cell.
            for (int i = 1; i < path.Count; i++)
                Assert.Equal(1, Math.Abs(path[i].X - path[i - 1].X) + Math.Abs(path[i].Y - path[i - 1].Y));

            // From 1,1: down 2, right 2 and down 1 is 5 steps, so 6 nodes.
            Assert.Equal(6, Path(area, new GridCell(1, 1), new GridCell(3, 4), out result).Count);
            // The cell 5,5 has walls at 5,4, 4,5, 6,5 and 5,6, so there is no path and the result
            // says so.
            Assert.Null(Path(area, new GridCell(1, 1), new GridCell(5, 5), out result));
            Assert.Equal(FunctionResultId.PathBetweenPointsIsNotWalkable, result);
        }

        [Fact]
        public void GridCellsParseBothFormsAndActAsValueKeys()
        {
            // Parsing accepts a space after the comma and negative values, while ToString writes
            // the form without a space.
            Assert.Equal(new GridCell(3, 4), new GridCell("3, 4"));
            Assert.Equal(new GridCell(-2, 11), new GridCell("-2,11"));
            Assert.Equal("3,4", new GridCell(3, 4).ToString());
            // A parsed cell finds the key built from numbers, so equality and hashing follow the
            // coordinates; 2,1 is a different key from 1,2.
            var cells = new Dictionary<GridCell, string> { { new GridCell(1, 2), "a" } };
            Assert.Equal("a", cells[new GridCell("1,2")]);
            Assert.False(cells.ContainsKey(new GridCell(2, 1)));
            Assert.True(new GridCell(1, 2) + new GridCell(1, 1) == new GridCell(2, 3));
        }

        [Fact]
        public void TheSameSeedGivesTheSameNumbersWithinBounds()
        {
            // a and b share a seed, while c's seed differs by one.
            var a = new CustomRandom(1234);
            var b = new CustomRandom(1234);
            var c = new CustomRandom(1235);
            bool differs = false;
            var seen = new HashSet<int>();
            for (int i = 0; i < 1000; i++)
            {
                // The upper bound is exclusive: Next(-3, 4) stays within -3..3, and all seven of
                // those values turn up in 1000 draws.
                int x = a.Next(-3, 4);
                Assert.Equal(x, b.Next(-3, 4));
                Assert.InRange(x, -3, 3);
                seen.Add(x);
                differs |= x != c.Next(-3, 4);
            }
            Assert.Equal(7, seen.Count);
            Assert.True(differs);
            // With equal bounds, Next returns that bound.
            Assert.Equal(5, a.Next(5, 5));
        }

        [Fact]
        public void AScriptsRandomGivesEveryValueFromMinToMax()
        {
            GameDriver.StartNewGame(3);
            var hero = AppData.Session.HeroRefs[0];
            var script = new ScriptComponent();
            // On OnTrigger the script calls GainGold for the Activator, with an amount taken from
            // a nested Random between min 1 and max 2.
            script.Scripts = AppHelpers.LoadXmlDataFromFileContents(new MemoryStream(Encoding.UTF8.GetBytes(
                "<ScriptRef><Event Id=\"OnTrigger\"><Function Id=\"GainGold\"><Variable Id=\"character\" Value=\"Activator\" />" +
                "<Variable Id=\"amount\"><Function Id=\"Random\"><Variable Id=\"min\" Value=\"1\" /><Variable Id=\"max\" Value=\"2\" /></Function></Variable>" +
                "</Function></Event></ScriptRef>")));
            // The script gets the hero and its area through ClearValues before any event is
            // raised.
            script.ClearValues(hero, hero.MapAreaRef);
            var gains = new HashSet<int>();
            for (int i = 0; i < 40; i++)
            {
                int gold = AppData.Session.PartyGold;
                script.RaiseEvent(AdvancedScriptEventId.OnTrigger);
                // The gain is measured as a difference, so the gold the party already has does not
                // matter.
                gains.Add(AppData.Session.PartyGold - gold);
            }
            // Both 1 and 2 occur, so the script's max is inclusive, unlike CustomRandom.Next's
            // upper bound.
            Assert.Equal(new[] { 1, 2 }, gains.OrderBy(g => g));
        }

        /// <summary>
        /// Removes itself from the update list from inside its own Update, which tests removal
        /// during the manager's update pass.
        /// </summary>
        class SelfRemovingUpdater : IComponentUpdate
        {
            public int Runs;
            public void Update(float elapsed, float elapsedStart)
            {
                Runs++;
                AppFunctionsManager.RemoveComponentUpdate(this);
            }
        }

        [Fact]
        public void TheFunctionDriverRunsUpdatersAndRoutesTheDiceToTheGame()
        {
            GameDriver.StartNewGame(3);
            var first = new SelfRemovingUpdater();
            var second = new SelfRemovingUpdater();
            AppFunctionsManager.AddComponentUpdate(first);
            AppFunctionsManager.AddComponentUpdate(second);
            // Each updater runs once over three frames. A removal that failed would give 3 runs,
            // and a removal that skipped the other updater would give 0.
            GameDriver.Frames(3);
            Assert.Equal(1, first.Runs);
            Assert.Equal(1, second.Runs);

            // A jump's dice: 2 leaves the hero where it is, 0 lands it on the target cell.
            var hero = AppData.Session.HeroRefs[0];
            var start = hero.Position;
            // The roller's hero, roll kind and target cell are set before DiceRoll, which acts on
            // them.
            AppData.DiceRoller.Hero = hero;
            AppData.DiceRoller.RollId = DiceRollId.Jumb;
            AppData.DiceRoller.PointOfInterest = start + new GridCell(1, 0);
            AppFunctionsManager.DiceRoll(2);
            Assert.Equal(start, hero.Position);
            AppFunctionsManager.DiceRoll(0);
            Assert.Equal(start + new GridCell(1, 0), hero.Position);
        }
    }
}
