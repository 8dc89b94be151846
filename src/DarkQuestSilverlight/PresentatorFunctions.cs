/*
 * Drives UI presentation for the game: static helpers wire mouse events on panel children for
 * color highlighting, underlining and clicks, and UpdatePresentationState runs a state machine
 * over PresentationData.State. Color highlighting keeps two brushes per Border, one in Background
 * and one in Tag, and each mouse enter or leave swaps them. The state machine moves through fades
 * by checking BlackScreen.Opacity on each call and advancing only when it reaches 1 or 0. It must
 * therefore be called repeatedly for any transition to finish.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO.Compression;
using DarkQuestSilverlight.Controls;

namespace DarkQuestSilverlight
{
    public static class PresentatorFunctions
    {
        /// <summary>
        /// Paints each direct child: the one that is reference-equal to selectedObject gets
        /// highlightColor, and every other child gets defaultColor. Only Border backgrounds and
        /// TextBlock foregrounds are changed; other child types are skipped. A null selectedObject
        /// leaves every child in the default color.
        /// </summary>
        public static void HighlightFromPanel(Panel childrenOwner, Color defaultColor, Color highlightColor, UIElement selectedObject)
        {
            for (int i = 0; i < childrenOwner.Children.Count; i++)
            {
                Brush brush = null;

                if (selectedObject == childrenOwner.Children[i])
                {
                    brush = new SolidColorBrush(highlightColor);
                }
                else
                {
                    brush = new SolidColorBrush(defaultColor);
                }

                if (childrenOwner.Children[i] as Border != null) ((Border)childrenOwner.Children[i]).Background = brush;

                if (childrenOwner.Children[i] as TextBlock != null) ((TextBlock)childrenOwner.Children[i]).Foreground = brush;
            }
        }

        /// <summary>
        /// Detaches the swap handler attached by RegisterForColorHighlight; removal matches the
        /// same static method, so it works with a fresh delegate instance. Tag and Background are
        /// left as they are, so calling this while the pointer is over the element leaves the
        /// highlight brush in place.
        /// </summary>
        public static void UnregisterForColorHighlight(UIElement element)
        {
            element.MouseEnter -= new MouseEventHandler(RegisterForColorHighlightSwap);
            element.MouseLeave -= new MouseEventHandler(RegisterForColorHighlightSwap);
        }
        /// <summary>
        /// Attaches the swap handler without setting Tag, so the element must be a Border whose Tag
        /// already holds a SolidColorBrush; otherwise the first enter sets Background to null.
        /// Calling this twice attaches the handler twice, and the two swaps per event then cancel
        /// out.
        /// </summary>
        public static void RegisterForColorHighlight(UIElement element)
        {
            element.MouseEnter += new MouseEventHandler(RegisterForColorHighlightSwap);
            element.MouseLeave += new MouseEventHandler(RegisterForColorHighlightSwap);
        }
        /// <summary>
        /// Sets up hover highlighting for each Border child whose Background is a SolidColorBrush,
        /// storing a new brush of color in Tag as the value to swap in. Children of other types,
        /// and Borders with no background or a non-solid one, are skipped and get no handler.
        /// </summary>
        public static void RegisterForColorHighlight(Panel childrenOwner, Color color)
        {
            for (int i = 0; i < childrenOwner.Children.Count; i++)
            {
                if (childrenOwner.Children[i] as Border == null)
                {
                    continue;
                }
                if ((childrenOwner.Children[i] as Border).Background as SolidColorBrush == null)
                {
                    // Not a colored highlight background.
                    continue;
                }
                childrenOwner.Children[i].MouseEnter += new MouseEventHandler(RegisterForColorHighlightSwap);
                childrenOwner.Children[i].MouseLeave += new MouseEventHandler(RegisterForColorHighlightSwap);
                (childrenOwner.Children[i] as Border).Tag = new SolidColorBrush(color);
            }
        }

        /// <summary>
        /// Exchanges Background and Tag: on enter the highlight in Tag becomes the background and
        /// the normal brush moves into Tag, and the leave event swaps them back. This relies on
        /// enter and leave strictly alternating. The sender must be a Border, otherwise border is
        /// null and the first access throws.
        /// </summary>
        static void RegisterForColorHighlightSwap(object sender, MouseEventArgs e)
        {
            Border border = sender as Border;

            SolidColorBrush brush = border.Background as SolidColorBrush;

            SolidColorBrush old = brush;

            border.Background = border.Tag as SolidColorBrush;

            border.Tag = old;
        }

        /// <summary>
        /// Attaches handler to MouseLeftButtonUp of every child regardless of type; each repeated
        /// call attaches it again, so it then runs once per call.
        /// </summary>
        public static void RegisterForMouseClick(Panel childrenOwner, MouseButtonEventHandler handler)
        {
            for (int i = 0; i < childrenOwner.Children.Count; i++)
            {
                childrenOwner.Children[i].MouseLeftButtonUp += handler;
            }
        }
        public static void RegisterForMouseClick(UIElement element, MouseButtonEventHandler handler)
        {
            element.MouseLeftButtonUp += handler;
        }

        /// <summary>
        /// Only TextBlock children are registered; other children are skipped.
        /// </summary>
        public static void RegisterForUnderlineMouse(Panel childrenOwner)
        {
            for (int i = 0; i < childrenOwner.Children.Count; i++)
            {
                if (childrenOwner.Children[i] as TextBlock == null) continue;
                RegisterForUnderlineMouse((TextBlock)childrenOwner.Children[i]);
            }
        }

        public static void UpdatePresentatorPosition(MapObject mapObject)
        {
			float tilePositionX = mapObject.RenderHotIndex.X * AppConstants.GridWidth;
			float tilePositionY = mapObject.RenderHotIndex.Y * AppConstants.GridHeight;
			
			tilePositionX += (mapObject.Size.X * AppConstants.GridWidth) * mapObject.DrawOffset.X;
            tilePositionY += (mapObject.Size.Y * AppConstants.GridHeight) * mapObject.DrawOffset.Y;
			
			float x = (mapObject.VisualPosition.X - tilePositionX) + mapObject.PixelOffset.X;
			float y = (mapObject.VisualPosition.Y - tilePositionY) + mapObject.PixelOffset.Y;
        }
        /// <summary>
        /// The underline appears on mouse enter and is removed on leave by the two handlers below.
        /// </summary>
        public static void RegisterForUnderlineMouse(TextBlock textBlock)
        {
            textBlock.MouseEnter += new MouseEventHandler(NoUnderlineMouseEnterTextblock);
            textBlock.MouseLeave += new MouseEventHandler(UnderlineMouseLeaveTextblock);
        }
        /// <summary>
        /// Setting TextDecorations to null clears every decoration, including an underline set
        /// elsewhere.
        /// </summary>
        public static void UnderlineMouseLeaveTextblock(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).TextDecorations = null;
        }
        public static void NoUnderlineMouseEnterTextblock(object sender, MouseEventArgs e)
        {
            ((TextBlock)sender).TextDecorations = TextDecorations.Underline;
        }

        /// <summary>
        /// Advances the presentation state once per call. Fade-out states wait until
        /// BlackScreen.Opacity reaches 1 before loading content. They then request a fade back and
        /// move to FadeoutBlack, which returns to None once opacity reaches 0.
        /// </summary>
        public static void UpdatePresentationState(float elapsedTime, float elapsedTimeStart)
        {
            switch (PresentationData.State)
            {
                case PresentationStateId.None:
                    break;

                case PresentationStateId.BeginFadeToLoadMissionBrief:

                    // TurntoBlack is called once and the state moves on immediately, so later
                    // calls only poll the opacity instead of restarting the fade.
                    App.Singleton.MainPage.TurntoBlack(4);

                    PresentationData.State = PresentationStateId.LoadMissionBrief;

                    break;

                case PresentationStateId.LoadMissionBrief:

                    // Nothing happens until the screen is fully black, so the briefing loads while
                    // hidden.
                    if (App.Singleton.MainPage.BlackScreen.Opacity >= 1)
                    {
                        AppFunctionsManager.LoadCutscene(CutsceneId.MissionBriefing);

                        App.Singleton.MainPage.TurntoWhite(4);

                        PresentationData.State = PresentationStateId.FadeoutBlack;
                    }

                    break;

                case PresentationStateId.FadeoutBlack:

                    if (App.Singleton.MainPage.BlackScreen.Opacity <= 0)
                    {
                        PresentationData.State = PresentationStateId.None;
                    }
                    break;

                case PresentationStateId.FadeAndCenter:

                    if (App.Singleton.MainPage.BlackScreen.Opacity >= 1)
                    {
                        // The state is reset before the other steps so this branch runs only once.
                        // The saved map center is then restored, and the layer container is placed
                        // at the new MapScrolling while the screen is still black.
                        PresentationData.State = PresentationStateId.None;

                        App.Singleton.MainPage.TurntoWhite(5);

                        App.Singleton.MainPage.GameControl.MapControl.MapScrolling = App.Singleton.MainPage.GameControl.MapControl.SavedMapCenter;

                        Canvas.SetLeft(App.Singleton.MainPage.GameControl.MapControl.LayerContainer, App.Singleton.MainPage.GameControl.MapControl.MapScrolling.X);
                        Canvas.SetTop(App.Singleton.MainPage.GameControl.MapControl.LayerContainer, App.Singleton.MainPage.GameControl.MapControl.MapScrolling.Y);
                    }
                    break;

                case PresentationStateId.FadeoutLoadIntro:

                    // Loads the hero intro and returns to None; this branch makes no TurntoWhite
                    // call.
                    if (App.Singleton.MainPage.BlackScreen.Opacity >= 1)
                    {
                        AppFunctionsManager.LoadCutscene(CutsceneId.HeroIntro);

                        PresentationData.State = PresentationStateId.None;
                    }
                    break;

                // These states share one sequence once the screen is black. LoadGameFromMenu and
                // FadeoutLoadGameFromAfterVillage only read the checkpoint, switch to
                // FadeoutLoadGame and stop, so the map is built on a later call.
                // FadeOutLoadGameReplay reads the checkpoint and continues in the same call, while
                // the remaining states first wait on the loading screen.
                case PresentationStateId.FadeoutLoadExpansionPackVillage:
                case PresentationStateId.FadeoutLoadGameFromAfterVillage:
                case PresentationStateId.FadeoutLoadGame:
                case PresentationStateId.FadeoutLoadXmlGame:
                case PresentationStateId.FadeoutLoadXmlGameMultiplayer:
                case PresentationStateId.FadeOutLoadGameReplay:
                case PresentationStateId.LoadGameFromMenu:

                    if (App.Singleton.MainPage.BlackScreen.Opacity >= 1)
                    {
                        if (PresentationData.State == PresentationStateId.LoadGameFromMenu)
                        {
                            bool success = false;

                            PresentationData.State = PresentationStateId.FadeoutLoadGame;

                            // Chooses the reader: if the _state file exists, or the _village file
                            // does not, LoadFromDisk is used. Only a _village file without a
                            // _state file uses LoadFromDiskAfterVillage. For example, with both
                            // files present LoadFromDisk is picked.
                            if (CheckpointData.FileExistsOnDisk(AppData.Checkpoint.SaveFileName + "_state") || !CheckpointData.FileExistsOnDisk(AppData.Checkpoint.SaveFileName + "_village"))
                                success = AppData.Checkpoint.LoadFromDisk();
                            else
                                if (CheckpointData.FileExistsOnDisk(AppData.Checkpoint.SaveFileName + "_village"))
                                    success = AppData.Checkpoint.LoadFromDiskAfterVillage();

                            // A failed read clears AppData.Checkpoint before the next call loads
                            // the game.
                            if (!success)
                            {
                                AppData.Checkpoint = null;
                            }

                            break;
                        }
                        else
                            if (PresentationData.State == PresentationStateId.FadeoutLoadGameFromAfterVillage)
                            {
                                PresentationData.State = PresentationStateId.FadeoutLoadGame;

                                AppData.Checkpoint.LoadFromDiskAfterVillage();

                                break;
                            }
                            else
                                if (PresentationData.State == PresentationStateId.FadeOutLoadGameReplay)
                                {
                                    if (AppData.Checkpoint != null) AppData.Checkpoint.LoadFromDiskAfterVillage();
                                }
                                else
                                {
                                    // This is a two-step wait. The first call sets LoadingScreen
                                    // opacity to 0, marks it visible and returns. Later calls
                                    // return until its opacity reaches 1, which this method only
                                    // waits for and never raises.
                                    if (!App.Singleton.MainPage.LoadingScreenIsVisible)
                                    {
                                        App.Singleton.MainPage.LoadingScreen.Opacity = 0;

                                        App.Singleton.MainPage.LoadingScreenIsVisible = true;

                                        break;
                                    }
                                    else
                                        if (App.Singleton.MainPage.LoadingScreen.Opacity < 1)
                                        {
                                            break;
                                        }
                                }
						
						// Before the new game is built, the encyclopedia, pause grid and main
						// animator are closed and all map objects are cleared.
						App.Singleton.MainPage.GameControl.EncyclopediaAnimator.PlayToMin();
						App.Singleton.MainPage.GameControl.EncyclopediaGrid.Parent.Visibility = Visibility.Collapsed;
						
						App.Singleton.MainPage.pauseGrid.Visibility = Visibility.Collapsed;
						
						App.Singleton.MainPage.Animator.PlayToMin();
						
						App.Singleton.MainPage.GameControl.MapControl.ClearMapObjects();

						// Read before loading starts; it is true only for the replay state, which
						// takes the LoadGame path.
						bool replay = (PresentationData.State == PresentationStateId.FadeOutLoadGameReplay);
						
						// Picks the loader: the expansion village uses LoadExpansionPackGame, and
						// FadeoutLoadGame and the replay use LoadGame. FadeoutLoadXmlGame and
						// FadeoutLoadXmlGameMultiplayer use LoadXmlGame, with Multiplayer mode
						// only for the latter.
						if (PresentationData.State == PresentationStateId.FadeoutLoadExpansionPackVillage)
						{
							AppFunctionsManager.LoadExpansionPackGame();
						}
						else
						if(PresentationData.State == PresentationStateId.LoadGameFromMenu || 
							PresentationData.State == PresentationStateId.FadeoutLoadGame ||
							PresentationData.State == PresentationStateId.FadeOutLoadGameReplay)
							AppFunctionsManager.LoadGame(null, null, null, false, replay);
						else
						{
							GameSessionModeId mode = GameSessionModeId.Singleplayer;
							
							if (PresentationData.State == PresentationStateId.FadeoutLoadXmlGameMultiplayer)
								mode = GameSessionModeId.Multiplayer;
							
							AppFunctionsManager.LoadXmlGame(mode);
						}
						
						// After loading, the fade back is requested, and FadeoutBlack waits for
						// opacity 0 before returning to None.
						App.Singleton.MainPage.TurntoWhite(0.6f);
						
						PresentationData.State = PresentationStateId.FadeoutBlack;
					}
					break;

				case PresentationStateId.FadeoutLoadMenu:

					if (App.Singleton.MainPage.BlackScreen.Opacity >= 1)
					{
						// Reset any special menu mode
						App.Singleton.MainPage.MainMenuControl.MenuState = MainMenuStatusId.DefaultButtons;
						
						// Runs only after the menu mode reset above, then fades back the same way
						// the game loads do.
						AppFunctionsManager.LoadMainMenu();
						
						App.Singleton.MainPage.TurntoWhite(0.6f);
						
						PresentationData.State = PresentationStateId.FadeoutBlack;
					}
					break;

                case PresentationStateId.FadeOutExit:

                    if (App.Singleton.MainPage.BlackScreen.Opacity >= 1)
                    {
                        // Sets the quit flag only once the screen is fully black. The state stays
                        // FadeOutExit, so later calls set the flag again.
                        DarkQuestVITA.AppMain.Quit = true;
                    }
                    break;
            }

        }
    }
}
