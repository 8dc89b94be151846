/*
 * Drives the tutorial's on-screen hints each frame as part of GameControl. UpdateTutorial hides
 * both pointer arrows, advances a shared bobbing offset, and then picks at most one interface
 * element and at most one map object to point at. The candidates are checked in a fixed order, and
 * later checks override earlier ones: the disarm-trap lesson for the dwarf hero, the low-health
 * elixir lesson for the barbarian, the hourglass prompt, the scroll lesson after a door is opened,
 * and a fallback after repeated wrong-hero attempts. Progress flags on AppData.Checkpoint decide
 * which lessons are still pending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Input;
using DarkQuestVITA;
using DarkQuestSilverlight;

namespace DarkQuestSilverlight.Controls
{
    public partial class GameControl : UserControl, IUpdateVisuals
    {
        private void UpdateTutorial(float timeElapsed, float timeElapsedStart)
        {
            // Both arrows are hidden at the start of every frame and are shown again only when a
            // target is found below, so any early return leaves them hidden.
            ArrowHelper.Visibility = Visibility.Collapsed;
            MapControl.ArrowHelper1.Visibility = Visibility.Collapsed;


            // Ping-pongs the offset between -5 and 5 at 40 units per unit of timeElapsed. For
            // example, at 4.8 and rising with timeElapsed 0.02 it reaches 5.6, is clamped to 5,
            // and the speed flips to -40.
            AnimationArrowY += AnimationArrowSpeed * timeElapsed;
            if (AnimationArrowY >= 5)
            {
                AnimationArrowY = 5;
                AnimationArrowSpeed = -40;
            }
            else if (AnimationArrowY <= -5)
            {
                AnimationArrowY = -5;
                AnimationArrowSpeed = 40;
            }

            // No hints are placed during dialogue or once time is up, although the bob offset
            // above still advances.
            if (AppData.Session.State == InGameStateId.Dialogue ||
                AppData.Session.State == InGameStateId.TimeIsUp)
            {
                return;
            }

            // Checkpoint holds every tutorial progress flag read below, so without it no target
            // can be chosen.
            if (AppData.Checkpoint == null)
                return;

            // ih and fe are the belt item and interface element to point at, and looptopHeroToPlay
            // is the map object to point at. The map object starts from FindBestTutorialMapObject
            // and may be replaced below.
            ItemHolder ih = null;
            FrameworkElement fe = null;
            MapObject looptopHeroToPlay = FindBestTutorialMapObject();

            // Find the Dwarf hero
            if (AppData.Session.HeroTurnRef != null &&
                AppData.Session.State == InGameStateId.None)
            {
                MapObject Hero = null;
                for (int j = 0; j < AppData.Session.HeroRefs.Count; j++)
                {
                    if (AppData.Session.HeroRefs[j].Id == "DwarfHero")
                    {
                        Hero = AppData.Session.HeroRefs[j];
                        break;
                    }
                }

                // The disarm-trap lesson runs only when no map target has been found yet, the trap
                // lesson is unfinished, and a hero with Id DwarfHero is present and carries
                // spellDisarmTrap.
                if (looptopHeroToPlay == null &&
                    !AppData.Checkpoint.TutorialHasDisarmedTrap &&
                    Hero != null)
                {
                    bool hasSpell = false;
                    for(int h = 0 ; h < Hero.Items.Count ; h++)
                    {
                        if (Hero.Items[h].Object.Id == "spellDisarmTrap")
                        {
                            hasSpell = true;
                            break;
                        }
                    }

                    if (hasSpell)
                    {
                        // Scans a 20 by 20 window of offsets from -10 to 9 around the active
                        // hero's cell. It skips unexplored cells and looks for a trap that is
                        // neither disarmed nor hidden.
                        for (int y = -10; y < 10; y++)
                        {
                            for (int x = -10; x < 10; x++)
                            {
                                var cell = new GridCell(x, y) + AppData.Session.HeroTurnRef.Position;
                                if (!AppSupportFunctions.IsTileExplored(AppData.Session.HeroTurnRef.MapAreaRef, cell))
                                    continue;

                                var list = AppSupportFunctions.TilesAt(cell, AppData.Session.HeroTurnRef.MapAreaRef);
                                if (list != null)
                                {
                                    for (int i = 0; i < list.Count; i++)
                                    {
                                        if (list[i].Type == MapObjectType.Trap && !list[i].IsDisarmed && !list[i].IsHidden)
                                        {
                                            // There are three outcomes. A dwarf with no moves or
                                            // no actions left gets no hint. If another hero has
                                            // the turn, the arrow points at the dwarf. On the
                                            // dwarf's own turn, it points at the spell's belt
                                            // icon, or at the trap itself once a spell target is
                                            // being chosen.
                                            if (Hero.MovesRemaining <= 0 || Hero.ActionsRemaining <= 0)
                                            {
                                            }
                                            else if (AppData.Session.HeroTurnRef != Hero)
                                            {
                                                looptopHeroToPlay = Hero;
                                            }
                                            else
                                            {
                                                if (!IsSelectingSpellTarget)
                                                {
                                                    // The last belt child is never searched. A slot with
                                                    // no background is empty, and a tagged slot stores
                                                    // an object array whose ListDeployment.ItemHolder
                                                    // entry is its ItemHolder.
                                                    for (int j = 0; j < BeltIconsPanel.Children.Count - 1; j++)
                                                    {
                                                        if (((Border)BeltIconsPanel.Children[j]).Background == null)
                                                        {
                                                        }
                                                        else if (((Border)BeltIconsPanel.Children[j]).Tag != null)
                                                        {
                                                            if (((ItemHolder)((object[])((Border)BeltIconsPanel.Children[j]).Tag)[(int)ListDeployment.ItemHolder]).Object.Id == "spellDisarmTrap")
                                                            {
                                                                ItemHolder ihCorrect = ((object[])((Border)BeltIconsPanel.Children[j]).Tag)[(int)ListDeployment.ItemHolder] as ItemHolder;

                                                                fe = BeltIconsPanel.Children[j] as Border;
                                                                ih = ihCorrect;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    looptopHeroToPlay = list[i];
                                                }
                                            }

                                            // This leaves only the current cell's tile list; the
                                            // outer loops keep scanning, so a trap in a later cell
                                            // can replace the chosen target.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                }

                // Elixir lesson: when it is the Barbarian's turn, its health is 4 or less, and it
                // has moves left, the arrow goes to the belt slot holding spellElixirLife.
                if (looptopHeroToPlay == null &&
                    !AppData.Checkpoint.TutorialHasUsedElixir
                    && AppData.Session.HeroTurnRef.Id == "Barbarian" 
                    && AppData.Session.HeroTurnRef.Health <= 4
                    && AppData.Session.HeroTurnRef.MovesRemaining > 0)
                {

                    for (int j = 0; j < BeltIconsPanel.Children.Count - 1; j++)
                    {
                        if (((Border)BeltIconsPanel.Children[j]).Background == null)
                        {
                        }
                        else if (((Border)BeltIconsPanel.Children[j]).Tag != null)
                        {
                            // ih follows every tagged slot, but fe is set only on the elixir
                            // match, and only fe decides below whether the interface arrow is
                            // shown.
                            ItemHolder ihCorrect = ((object[])((Border)BeltIconsPanel.Children[j]).Tag)[(int)ListDeployment.ItemHolder] as ItemHolder;

                            ih = ihCorrect;

                            if (ihCorrect.Object.Id == "spellElixirLife")
                            {
                                fe = BeltIconsPanel.Children[j] as Border;
                                ih = ihCorrect;
                                break;
                            }
                        }
                    }
                }

                // The hourglass prompt outranks both lessons above and clears any map target.
                if (HasTriggerredClickHourglass && !AppData.Checkpoint.TutorialHasClickedHourglass)
                {
                    ih = null;
                    fe = stoneHourglass;
                    looptopHeroToPlay = null;
                }
            }

            // While the scroll lesson is pending, every target chosen so far is dropped, and the
            // scroll animation at the end of the method takes over ArrowHelper.
            if(AppData.Checkpoint.TutorialHasUsedOpenDoor && !AppData.Checkpoint.TutorialScrolled)
            {
                ih = null;
                fe = null;
                looptopHeroToPlay = null;
            }

            // Get fe position

            float SFactor = 1.0f;
            // Element screen coordinates are multiplied by this factor before being used as
            // ArrowHelper margins.
            SFactor = Application.Current.ScaleFactorReverse;

            // An element that reports zero width is skipped. Only the selection arrow child is
            // shown; the scroll and tutorial-box children stay collapsed.
            if (fe != null &&
                fe.ScreenCoordinates.Width != 0)
            {
                ArrowHelper.Visibility = Visibility.Visible;

                float offsetY = 0;

                (ArrowHelper.Children[(int)TutorialElements.ArrowTileSelection] as FrameworkElement).Visibility = Visibility.Visible;
                (ArrowHelper.Children[(int)TutorialElements.ScrollTutorialContainer] as FrameworkElement).Visibility = Visibility.Collapsed;
                (ArrowHelper.Children[(int)TutorialElements.TutorialBoxContainer] as FrameworkElement).Visibility = Visibility.Collapsed;
                (ArrowHelper.Children[(int)TutorialElements.ArrowScroll] as Grid).Visibility = Visibility.Collapsed;

                offsetY = AnimationArrowY;

                float xOffset = ArrowHelper.ScreenCoordinates.Width * SFactor * (0.35f + 0.1f);

                // Worked example with SFactor 1: an arrow 60 wide gives an xOffset of 60 × 0.45 =
                // 27. A target at X 100 with Height 40 then gives a left margin of 100 + 20 - 27 =
                // 93. The top margin is the target's Y minus the arrow's height, plus the bob
                // offset.
                ArrowHelper.Margin = new Thickness(
                    (fe.ScreenCoordinates.X + fe.ScreenCoordinates.Height / 2) * SFactor - xOffset,
                    (fe.ScreenCoordinates.Y - ArrowHelper.ScreenCoordinates.Height) * SFactor + offsetY,
                    0,
                    0);
            }

            // Outside multiplayer, after three or more attempts to act with the wrong hero, the
            // map arrow moves to the first hero in HeroRefs that can act. This overrides every
            // earlier choice, including the hourglass and scroll cases.
            if (AppData.Session.SessionModeId != GameSessionModeId.Multiplayer &&
                AppData.Session.WrongHeroTryToActCounter >= 3)
            {
                for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
                {
                    if (AppSupportFunctions.IsAbleToPerformAnyActionAtAll(AppData.Session.HeroRefs[i]))
                    {
                        looptopHeroToPlay = AppData.Session.HeroRefs[i];
                        break;
                    }
                }
            }


            // Get looptopHeroToPlay position
            if (looptopHeroToPlay != null)
            {
                MapControl.ArrowHelper1.Visibility = Visibility.Visible;

                MapControl.ArrowHelper1.Left = looptopHeroToPlay.VisualPosition.X;
                // The arrow is raised by one grid height above the object's visual position and
                // shifted by the same bob offset as ArrowHelper, so both arrows move in step.
                MapControl.ArrowHelper1.Top = looptopHeroToPlay.VisualPosition.Y - AppConstants.GridHeight + AnimationArrowY;
            }

            if(AppData.Checkpoint.TutorialHasUsedOpenDoor && !AppData.Checkpoint.TutorialScrolled)
            {
                // The sweep factor climbs from 0 at 0.8 per unit of timeElapsed, so a sweep takes
                // 1.25 units. Reaching 1 starts a 0.6 cooldown, during which the factor does not
                // grow, so the arrow holds near the end point.
                if(LerpFactorCooldownForScrollingTutorial > 0)
                {
                    LerpFactorCooldownForScrollingTutorial -= timeElapsed;
                    if(LerpFactorCooldownForScrollingTutorial <= 0)
                    {
                        LerpFactorCooldownForScrollingTutorial = 0;

                        // When the cooldown expires, the factor resets only if a sweep has
                        // finished, so the next sweep starts again from origin.
                        if(LerpFactorForScrollingTutorial >= 1)
                        {
                            LerpFactorForScrollingTutorial = 0;
                        }
                    }
                }

                if(LerpFactorCooldownForScrollingTutorial == 0)
                {
                    LerpFactorForScrollingTutorial += timeElapsed * 0.8f;

                    if(LerpFactorForScrollingTutorial >= 1)
                    {
                        LerpFactorCooldownForScrollingTutorial = 0.6f;
                    }
                }

                (ArrowHelper.Children[(int)TutorialElements.ArrowTileSelection] as FrameworkElement).Visibility = Visibility.Collapsed;
                (ArrowHelper.Children[(int)TutorialElements.ArrowScroll] as Grid).Visibility = Visibility.Visible;

                // origin and end both start at the screen centre in scaled units. origin then
                // moves 50 right and down, and end moves 100 left and up. For example, a 960 by
                // 544 back buffer at scale 1 gives centre 480,272, origin 530,322 and end 380,172,
                // and a factor of 0.5 puts the arrow at 455,247.
                Vector2 origin = new Vector2(AppMain.BackBufferWidth * 0.5f * Application.Current.ScaleFactorReverse,
                    AppMain.BackBufferHeight * 0.5f * Application.Current.ScaleFactorReverse);

                Vector2 end = new Vector2(AppMain.BackBufferWidth * 0.5f * Application.Current.ScaleFactorReverse,
                    AppMain.BackBufferHeight * 0.5f * Application.Current.ScaleFactorReverse);

                origin.X += 50;
                end.X -= 100;
                origin.Y += 50;
                end.Y -= 100;

                // The arrow is turned by 180 for the scroll gesture while the scroll lesson is
                // pending.
                ArrowHelper.RotationAngle = 180;
                ArrowHelper.Visibility = Visibility.Visible;

                ArrowHelper.Margin = new Thickness(
                    AppHelpers.Lerp(origin.X, end.X, LerpFactorForScrollingTutorial),
                    AppHelpers.Lerp(origin.Y, end.Y, LerpFactorForScrollingTutorial),
                    0,
                    0);
            }
            else
            {
                // Every other frame resets the rotation to 0, so the arrow over belt icons and the
                // hourglass is drawn unrotated.
                ArrowHelper.RotationAngle = 0;
            }
        }
    }
}
