using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DarkQuestSilverlight;
using DarkQuestSilverlight.Controls;
using Xunit;

namespace DarkQuestVITA.Tests
{
    /// <summary>
    /// Playing the first dungeon (DemoDungeon1) by touches on its map and interface. The start room
    /// holds two training dummies (DummyNear at 2,1 and DummyFar at 5,1), the altar of fate (4,1),
    /// a prisoner (5,5), a wall at 2,4 and 3,4 and the teleporter (1,1) to the south rooms; the
    /// Skeleton waits behind the door at 6,3.
    /// </summary>
    public class DungeonTests
    {
        static MainPage Page { get { return GameDriver.Page; } }
        static GameSession Session { get { return AppData.Session; } }
        static MapObject Hero { get { return Session.HeroRefs[0]; } }

        static MapObject Named(string name)
        {
            return AppHelpers.FindGlobalMapObjectWithName(Session.Map, name);
        }

        static CheckpointHeroData HeroSave(string id, int health, params string[] beltPowers)
        {
            var hero = new CheckpointHeroData { Id = id, Health = health };
            for (int i = 0; i < beltPowers.Length; i++)
                hero.Items.Add(new CheckpointItemData { Id = beltPowers[i], Count = 1, Slot = EquipedSlot.Belt, SlotIndex = i });
            return hero;
        }

        /// <summary>Writes a dungeon save of the first adventure with these heroes and continues it from its slot.</summary>
        static void ContinueWith(int slot, params CheckpointHeroData[] heroes)
        {
            GameDriver.ReturnToMainMenu();
            var save = new CheckpointData { AdventureId = "DemoAdventure.xml", MapAreaId = "" };
            save.Heroes.AddRange(heroes);
            GameDriver.WriteSave(slot, save);
            GameDriver.OpenSlot(slot);
            GameDriver.WaitForGame();
            GameDriver.WaitIdle();
        }

        static void NewGame(int seed)
        {
            GameDriver.StartNewGame(1);
            GameDriver.WaitIdle();
            Session.Random = new CustomRandom(seed);
        }

        static void TapAndWait(int x, int y)
        {
            GameDriver.TapCell(x, y);
            GameDriver.WaitIdle();
        }

        [Fact]
        public void PathPreviewThenConfirmWalksAroundTheWallThenSwitchHeroAndPan()
        {
            ContinueWith(2, HeroSave("Barbarian", 8), HeroSave("RangerSheila", 6));
            var ranger = Session.HeroRefs[1];
            Assert.Equal(new GridCell(2, 2), Hero.Position);
            Assert.Equal(new GridCell(2, 3), ranger.Position);
            var game = Page.GameControl;
            var dots = new System.Collections.Generic.List<GridCell>();
            AppData.Settings.Enable(GameSettingsOptionId.ShowPathBeforeMoving);
            try
            {
                // The first touch draws the path; a touch on another cell draws that one instead.
                GameDriver.TapCell(1, 5);
                Assert.Equal(new GridCell(1, 5), game.DotPathEndPoint);
                GameDriver.TapCell(2, 5);
                dots = QuadTreePresentationList.MovementOverlayLayerDots.Select(d => new GridCell((int)(d.X / AppConstants.GridWidth), (int)(d.Y / AppConstants.GridHeight))).ToList();
                Assert.Equal(new GridCell(2, 5), game.DotPathEndPoint);
                Assert.Equal(new GridCell(2, 5), dots.Last());
                Assert.Equal(new GridCell(2, 2), Hero.Position);
                Assert.Equal(InGameStateId.None, Session.State);

                // The second touch on the same cell walks the drawn path: around the wall at 2,4 and
                // 3,4 by the west column (5 steps), never through it (3 steps).
                TapAndWait(2, 5);
            }
            finally
            {
                AppData.Settings.ToggleSetting(GameSettingsOptionId.ShowPathBeforeMoving);
            }
            var walked = Session.Data.LastPathHeroMoved;
            Assert.Equal(new GridCell(2, 5), Hero.Position);
            Assert.Equal(dots, walked.Skip(1));
            Assert.Equal(6, walked.Count);
            Assert.DoesNotContain(new GridCell(2, 4), walked);
            Assert.DoesNotContain(new GridCell(3, 4), walked);
            for (int i = 1; i < walked.Count; i++)
                Assert.Equal(1, Math.Abs(walked[i].X - walked[i - 1].X) + Math.Abs(walked[i].Y - walked[i - 1].Y));

            // The Barbarian has acted; a touch on the Ranger gives her the turn.
            Assert.Equal(0, Hero.ActionsRemaining);
            GameDriver.TapCell(2, 3);
            Assert.Same(ranger, Session.HeroTurnRef);
            Assert.Same(ranger, Session.LeaderHeroRef);

            // A drag pans the map by the finger's way (in layout units) and does nothing else.
            var before = game.MapControl.MapScrolling;
            GameDriver.Drag(500, 250, 400, 200);
            GameDriver.Frames(10);
            float unit = Application.Current.ScaleFactorReverse;
            Assert.InRange(before.X - game.MapControl.MapScrolling.X, 80 * unit, 100 * unit);
            Assert.InRange(before.Y - game.MapControl.MapScrolling.Y, 40 * unit, 50 * unit);
            Assert.Equal(new GridCell(2, 3), ranger.Position);
            Assert.Equal(1, ranger.ActionsRemaining);
        }

        [Fact]
        public void MeleeAndRangedAttacksRollDiceAndDamageFollowsUntilDeath()
        {
            ContinueWith(2, HeroSave("Barbarian", 8), HeroSave("RangerSheila", 6));
            Session.Random = new CustomRandom(7);
            var barbarian = Hero;
            var ranger = Session.HeroRefs[1];
            var near = Named("DummyNear");
            var far = Named("DummyFar");

            // Each turn the Barbarian strikes the dummy beside him and the Ranger shoots the one three
            // cells away. Whatever the dice: the wounds are the skulls beyond the shields, and a dummy
            // at no health is dead.
            for (int turn = 0; turn < 8 && !(near.IsDead && far.IsDead); turn++)
            {
                foreach (var shot in new[] { Tuple.Create(barbarian, near, 2, 2), Tuple.Create(ranger, far, 2, 3) })
                {
                    MapObject attacker = shot.Item1, target = shot.Item2;
                    if (target.IsDead) continue;
                    if (Session.HeroTurnRef != attacker) GameDriver.TapCell(shot.Item3, shot.Item4);
                    Assert.Same(attacker, Session.HeroTurnRef);
                    int health = target.Health;
                    TapAndWait(target.Position.X, target.Position.Y);
                    Assert.Same(attacker, Session.Data.Attacker);
                    int skulls = Session.Data.AttackSkulls, shields = skulls > 0 ? Session.Data.DefenseShields[0] : 0;
                    Assert.InRange(skulls, 0, attacker.Attack);
                    Assert.InRange(shields, 0, target.Defense);
                    Assert.Equal(Math.Max(0, health - Math.Max(0, skulls - shields)), target.Health);
                    Assert.Equal(target.Health == 0, target.IsDead);
                }
                if (Session.HeroRefs.Any(h => h.ActionsRemaining > 0))
                {
                    GameDriver.TapElement("stoneHourglass");
                    GameDriver.WaitIdle();
                }
            }
            Assert.True(near.IsDead && far.IsDead);
            Assert.Equal(AttackType.Ranged, ranger.AttackType);
        }

        [Fact]
        public void BesideTheArrivalASearchAChestAndADoorGiveAnItemAndGoldOnce()
        {
            NewGame(3);
            // The teleporter beside the start sends the hero to the south rooms, one step out of its twin.
            TapAndWait(1, 1);
            Assert.Equal(new GridCell(2, 8), Hero.Position);
            var area = Hero.MapAreaRef;

            // Searching the shelf drops a sword on the one free cell beside it; picking it up puts it
            // among the equipment, not on the belt.
            TapAndWait(2, 7);
            var sword = area.MapObjects.Single(o => o.Id == "ShortSwordPickup");
            Assert.Equal(new GridCell(1, 7), sword.Position);
            TapAndWait(1, 7);
            Assert.True(sword.IsHidden);
            Assert.Contains(Hero.Items, i => i.Object.Id == "ShortSword" && i.Slot == EquipedSlot.Equipment);

            // The chest spills its gold beside it, once.
            TapAndWait(2, 9);
            var gold = area.MapObjects.Single(o => o.Type == MapObjectType.Pickup && o.Gold > 0);
            TapAndWait(gold.Position.X, gold.Position.Y);
            Assert.Equal(gold.Gold, Session.PartyGold);
            TapAndWait(2, 9);
            Assert.Single(area.MapObjects, o => o.Type == MapObjectType.Pickup && o.Gold > 0);

            // A searched shelf has nothing more to search.
            MapObject tile = null;
            Assert.NotEqual(TileInteractionId.Search, AppSupportFunctions.DetermineInteractionTypeWithTile(Hero, new GridCell(2, 7), ref tile));

            // The door opens and no longer blocks the way east. All of this was done from where the
            // hero stands, so his turn is still his.
            Assert.True(AppSupportFunctions.IsTilePathBlocked(area, new GridCell(3, 8)));
            TapAndWait(3, 8);
            Assert.True(area.MapObjects.Single(o => o.Type == MapObjectType.Door && o.Position == new GridCell(3, 8)).IsOpen);
            Assert.False(AppSupportFunctions.IsTilePathBlocked(area, new GridCell(3, 8)));
            Assert.Equal(1, Hero.ActionsRemaining);
            Assert.Equal(new GridCell(2, 8), Hero.Position);
        }

        [Fact]
        public void TrapJumpTeleporterAndStairsLeadOutOfTheSouthRooms()
        {
            NewGame(5);
            TapAndWait(1, 1);
            Assert.Equal(new GridCell(2, 8), Hero.Position);
            TapAndWait(3, 8);

            // Walking east springs the hidden trap at 5,8: the hero stops on it, it shows, it rolls a die
            // (1-4 hurts, 5-6 is dodged) and is spent, so the corridor stays open.
            var trap = Hero.MapAreaRef.MapObjects.Single(o => o.Type == MapObjectType.Trap);
            Assert.True(trap.IsHidden);
            TapAndWait(6, 8);
            Assert.Equal(new GridCell(5, 8), Hero.Position);
            Assert.False(trap.IsHidden);
            Assert.True(trap.IsDisarmed);
            int roll = Session.Data.RollNumbers.Single();
            Assert.Equal(roll <= 4 ? 7 : 8, Hero.Health);

            // Touching the chasm from two cells away walks to its edge and jumps: a roll of 1-10, and 4
            // or more lands on the floor beyond it. The session's dice are seeded so that it is an 8.
            int health = Hero.Health;
            Session.Random = new CustomRandom(12345);
            TapAndWait(7, 8);
            Assert.Equal(8, Session.Data.RollNumbers.Single());
            Assert.Equal(new GridCell(8, 8), Hero.Position);
            Assert.Equal(health, Hero.Health);

            // The stairs lead out: with every hero gone, the dungeon is won.
            GameDriver.TapCell(13, 8);
            GameDriver.RunUntil(() => Session.State == InGameStateId.VictoryScreen, 20, "the victory screen");
            Assert.True(Hero.IsExitedDungeon);
        }

        [Fact]
        public void PowersFromTheBeltInstantTargetedAndCancelled()
        {
            ContinueWith(3, HeroSave("Barbarian", 5, "spellElixirLife", "spellFirebolt"));
            var game = Page.GameControl;
            var belt = game.BeltIconsPanel.Children;
            var far = Named("DummyFar");

            // A targeted power waits for a target; Cancel drops it and the hero keeps his action.
            GameDriver.TapOn(belt[1]);
            Assert.True(game.IsSelectingSpellTarget);
            Assert.Equal(Visibility.Visible, game.CancelActionButton.Visibility);
            GameDriver.TapOn(game.CancelActionButton);
            Assert.False(game.IsSelectingSpellTarget);
            Assert.Equal(Visibility.Collapsed, game.CancelActionButton.Visibility);
            Assert.Equal(1, Hero.ActionsRemaining);

            // Chosen again, it refuses a cell with no enemy and keeps waiting, then burns the far
            // dummy (2 magical damage, no mind to resist) and is used up.
            GameDriver.TapOn(belt[1]);
            GameDriver.TapCell(3, 2);
            Assert.True(game.IsSelectingSpellTarget);
            Assert.Equal(new GridCell(2, 2), Hero.Position);
            TapAndWait(5, 1);
            Assert.True(far.IsDead);
            Assert.DoesNotContain(Hero.Items, i => i.Object.Id == "spellFirebolt");
            Assert.Equal(1, Session.Turn);

            // The Elixir of Life acts at once: 4 health, but no more than the hero's life of 8.
            GameDriver.TapOn(belt[0]);
            GameDriver.WaitIdle();
            Assert.Equal(8, Hero.Health);
            Assert.DoesNotContain(Hero.Items, i => i.Object.Id == "spellElixirLife");
            Assert.Equal(2, Session.Turn);
        }

        [Fact]
        public void EndOfTurnLetsTheMonstersMoveAndAttackAndEveryOtherTurnSaves()
        {
            NewGame(11);
            var skeleton = Named("Skeleton");
            string state = GameDriver.SlotFile(1, "_state");

            // Opening the door wakes the Skeleton, which comes as far as its 4 moves take it.
            TapAndWait(6, 3);
            Assert.Equal(new GridCell(5, 3), Hero.Position);
            Assert.True(skeleton.IsMonsterAwake);
            Assert.Equal(new GridCell(7, 3), skeleton.Position);
            Assert.Equal(1, Session.Turn);
            Assert.False(System.IO.File.Exists(state));

            // The hourglass ends the turn: the Skeleton steps into the doorway and attacks, then turn 2
            // begins and is saved.
            GameDriver.TapElement("stoneHourglass");
            GameDriver.WaitIdle();
            Assert.Equal(new GridCell(6, 3), skeleton.Position);
            Assert.Same(skeleton, Session.Data.Attacker);
            Assert.Same(Hero, Session.Data.Defenders[0]);
            Assert.Equal(2, Session.Turn);
            Assert.True(System.IO.File.Exists(state));
            var save = new CheckpointData { SaveFileName = "checkpoint1.bin" };
            Assert.True(save.LoadFromDisk());
            Assert.Equal(2, save.Turn);

            // Turn 3 is not saved, turn 4 is.
            GameDriver.TapElement("stoneHourglass");
            GameDriver.WaitIdle();
            Assert.Equal(3, Session.Turn);
            Assert.True(save.LoadFromDisk());
            Assert.Equal(2, save.Turn);
            GameDriver.TapElement("stoneHourglass");
            GameDriver.WaitIdle();
            Assert.True(save.LoadFromDisk());
            Assert.Equal(4, save.Turn);
        }

        [Fact]
        public void TooltipEncyclopediaDialogueAndTheSkullOfFate()
        {
            NewGame(13);
            var game = Page.GameControl;

            // Holding a finger on the dummy shows its tooltip, and lifting it does not attack.
            GameDriver.TapCell(2, 1, () => Page.Tooltip.Visibility == Visibility.Visible);
            Assert.Equal("Training dummy", ((TextBlock)((Grid)Page.CharacterTooltipInfo.Children[0]).Children[0]).Text);
            GameDriver.WaitIdle();
            Assert.Equal(2, Named("DummyNear").Health);
            Assert.Equal(1, Hero.ActionsRemaining);

            // The encyclopedia lists the advice entries.
            GameDriver.TapElement("OpenEncyclopediaIcon");
            GameDriver.RunUntil(() => game.EncyclopediaAnimator.LerpValue >= 1, 10, "the encyclopedia");
            var entries = game.StackedEncylcopediaCanvas.Children.Where(c => c.Visibility == Visibility.Visible).ToList();
            Assert.Equal(8, entries.Count);
            Assert.Equal("Attack", ((TextBlock)((Grid)((StackPanel)entries[0]).Children[0]).Children[0]).Text);
            GameDriver.TapElement("CloseEncyclopediaButton");
            GameDriver.RunUntil(() => game.EncyclopediaGrid.Parent.Visibility == Visibility.Collapsed, 10, "the encyclopedia to close");

            // Touching the prisoner walks to him and starts his dialogue; each touch moves it on.
            var prisoner = Named("Prisoner");
            GameDriver.TapCell(5, 5);
            GameDriver.RunUntil(() => Session.State == InGameStateId.Dialogue && prisoner.DialogueText != null && prisoner.DialogueText.StartsWith("At last"), 10, "the dialogue");
            GameDriver.TapCell(Hero.Position.X, Hero.Position.Y);
            GameDriver.RunUntil(() => prisoner.DialogueText != null && prisoner.DialogueText.StartsWith("Beware"), 10, "the second line");
            GameDriver.TapCell(Hero.Position.X, Hero.Position.Y);
            GameDriver.WaitIdle();
            Assert.Null(prisoner.DialogueText);

            // The altar calls the skull of fate: touched, it picks one fate of the table and that fate
            // befalls the hero.
            GameDriver.TapCell(4, 1);
            GameDriver.RunUntil(() => Session.State == InGameStateId.AzkallorInterventionRollSkull, 30, "the skull");
            var table = Session.Azkallor.IntervetionTable.ToList();
            int health = Hero.Health, gold = Session.PartyGold;
            GameDriver.TapElement("SkullRollHighlight2");
            var fate = Session.Azkallor.InterventionId;
            Assert.Contains(fate, table);
            Assert.Equal(InGameStateId.AzkallorInterventionRollSkullProccessingResults, Session.State);
            GameDriver.WaitIdle();
            Assert.Equal(fate == AzkallorInterventionId.Lose1Health ? health - 1 : health, Hero.Health);
            Assert.Equal(fate == AzkallorInterventionId.LoseGold ? Math.Max(0, gold - Session.Azkallor.GoldChange) : gold, Session.PartyGold);
        }
    }
}
