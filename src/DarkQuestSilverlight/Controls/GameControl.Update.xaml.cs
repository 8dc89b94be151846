/*
 * Runs the game screen's per-frame presentation and its mouse and keyboard input, turning session,
 * network and tutorial state into visibility, layout, highlight and text changes on the screen's
 * controls. Mouse and key handlers only record state: the pressed position, a reset tooltip delay,
 * cleared selections or a toggled chat panel. UpdateVisuals reads that state on every frame.
 * UpdateVisuals takes the frame's elapsed time, positions fixed artwork, calls the per-area
 * updaters in a fixed order, then handles highlights, hero speech bubbles, the hourglass pulse,
 * tooltips, multiplayer hero selection and the connection overlay. Fields such as
 * HourglassAlphaAnimation, SkullAlphaAnimation and the two tooltip counters carry animation and
 * timing values from one frame to the next.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using KeyCode = UnityEngine.KeyCode;

namespace DarkQuestSilverlight.Controls
{
    public partial class GameControl : UserControl, IUpdateVisuals
    {
        /// <summary>
        /// Starts a press on the map: the map control takes focus and records the press point, and
        /// the map tooltip delay restarts at zero, so UpdateVisuals only shows a grid tooltip once
        /// the button has been held for 0.4 seconds.
        /// </summary>
        private void MapControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.MapControl.Focus();
            this.MapControl.IsLeftButtonDown = true;
            this.MapControl.LeftButtonDownPosition = e.GetPosition(this.MapControl);
            MapTooltilShowDelayCounter = 0;
        }
        public void OnLeftButtonDown(MouseButtonEventArgs e)
        {
        }
        public void OnDoubleLeftButtonUp(MouseButtonEventArgs e)
        {
           
        }
        public void OnLeftButtonUp(MouseButtonEventArgs e)
        {
            // Clearing both tooltip selections on release makes ShouldTooltipBeVisible return
            // false on the next frame, which hides the item tooltip.
            SelectedTooltipElement = null;
            SelectedTooltipItem = null;
        }
        public void OnMouseMove(MouseButtonEventArgs e)
        {
            
        }
        public void OnRightButtonDown(MouseButtonEventArgs e)
        {
            
        }
        public void OnRightButtonUp(MouseButtonEventArgs e)
        {
            
        }
        /// <summary>
        /// Keyboard shortcuts: number keys trigger belt icons, Space centres the view on the active
        /// hero, Escape cancels targeting or advances a dialogue, and E ends the turn.
        /// </summary>
        public void OnAppKeyDown(KeyCode key)
        {
            // Maps Alpha1, Alpha2 and so on to belt children 0, 1 and so on, covering children 0
            // through Count-2; pressing Alpha3 reaches child 2 only if the panel has at least four
            // children. The break stops after the first match.
            for (int i = 0; i < BeltIconsPanel.Children.Count - 1; i++)
            {
                if (key == (KeyCode)((int)KeyCode.Alpha1 + i))
                {
                    // Reuses the belt icon's click handler, passing the icon as sender and a null
                    // event argument, so a shortcut behaves like a click on that icon.
                    this.border_MouseLeftButtonUp(BeltIconsPanel.Children[i], null);
                    break;
                }
            }
            if(key == KeyCode.Space)
            {
                this.MapControl.CenterToObject(AppData.Session.HeroTurnRef, CenterAnimationId.Default);
            }
            if (key == KeyCode.Escape)
            {
                // Escape drops any pending spell target and both selection lists before it checks
                // for a dialogue, so targeting is cancelled even when no dialogue is open.
                this.IsSelectingSpellTarget = false;
                SpellLookingForTarget = null;
                TargetGroupSelections.Clear();
                TargetMapObjectSelections.Clear();
                if (AppData.Session.State == InGameStateId.Dialogue)
                {
                    AppFunctionsManager.ContinueDialogue();
                } 
            }
            else if (key == KeyCode.E)
            {
                // Ending the turn by key only happens in the None state, so pressing E during
                // dialogues, interventions or other states does nothing.
                if (AppData.Session.State == InGameStateId.None)
                {
                    AppFunctionsManager.EndofTurn(0);
                }
            }
        }
        public void OnAppKeyUp(KeyCode key)
        {
            // Return toggles the chat entry panel, but only in a multiplayer session; the null
            // check guards reading SessionModeId when no session exists.
            if(key == KeyCode.Return && AppData.Session != null && AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
            {
                if (MultiplayerSpeechPanel.Visibility == Visibility.Visible)
                {
                    MultiplayerSpeechPanel.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // When the panel opens, the previous message text is cleared, and the text box
                    // is then passed to AcquiteTextBoxInputClick so typing can start at once.
                    ChatEnterRightMessage.Text = string.Empty;
                    MultiplayerSpeechPanel.Visibility = System.Windows.Visibility.Visible;
                    global::System.Windows.Application.Current.AcquiteTextBoxInputClick(ChatEnterRightMessage, null);
                }
            }
        }
        /// <summary>
        /// Called once per frame. timeElapsed is the frame time and drives every fade and pulse
        /// below; timeElapsedStart is passed on to the child updaters unchanged.
        /// </summary>
        public void UpdateVisuals(float timeElapsed, float timeElapsedStart)
        {
            MapArea mapAreaRef = null;
            // Caches the application mouse position in the control's MousePosition property for
            // this frame.
            MousePosition = Application.Current.MousePosition;
            
            MainMenu.CheckForMouseOverOrTouchScaleEffect(CloseEncyclopediaButton.Parent);

            

            // Centres the photo horizontally: ActualWidth times ScaleFactorReverse turns the
            // screen width into layout units before the photo width is subtracted and the rest
            // halved.
            Canvas.SetLeft(this.crystalWizardCGPhoto, (ActualWidth * Application.Current.ScaleFactorReverse - this.crystalWizardCGPhoto.Width) / 2);
            Canvas.SetTop(this.crystalWizardCGPhoto, 0);

            // Widens or narrows the summon speech bubble's right margin by how far the screen's
            // aspect ratio is from 16:9. At 16:9, aspect is 1 and the margin is 455. At 4:3
            // (1.333), scaleFactor is about 0.444, aspect about 0.556 and the margin about 253. At
            // 2:1, aspect is about 1.222 and the margin about 556.
            float aspectRatio = 16.0f / 9.0f;
            float screenAspectRatio = ActualWidth / ActualHeight;

            float scaleFactor = aspectRatio - screenAspectRatio;

            float aspect = 1 - scaleFactor;
            this.AzkalorSpeechBorderSummon.Margin = new Thickness(0, this.AzkalorSpeechBorderSummon.Margin.Top, 455*aspect, 0);
            // Defaults to the first hero's map area and switches to the active hero's area when
            // one exists; the result sizes MapInterfaceCanvas further down, so HeroRefs must hold
            // at least one hero.
            mapAreaRef = AppData.Session.HeroRefs[0].MapAreaRef;
            if(AppData.Session.HeroTurnRef != null)
            {
                mapAreaRef = AppData.Session.HeroTurnRef.MapAreaRef;
            }
            // Calls the per-area updaters in a fixed order, then the map control's own update, and
            // all of them receive the same frame times.
            UpdateChildren(timeElapsed, timeElapsedStart);
            UpdateSkillButtons(timeElapsed, timeElapsedStart);
            UpdateInterfaceBar(timeElapsed, timeElapsedStart);
            UpdateMap(timeElapsed, timeElapsedStart);
            UpdateCursor(timeElapsed, timeElapsedStart);
            UpdateDiceRoller(timeElapsed, timeElapsedStart);
            UpdateShop(timeElapsed, timeElapsedStart);
            UpdateInput(timeElapsed, timeElapsedStart);
            UpdateAzkallor(timeElapsed, timeElapsedStart);
            UpdateTutorial(timeElapsed, timeElapsedStart);
            UpdateSkullRoll(timeElapsed, timeElapsedStart);
            this.MapControl.UpdateVisuals(timeElapsed, timeElapsedStart);
            // Hides the whole game interface while a cutscene plays and restores it on every other
            // frame.
            if(AppData.Session.IsPlayingCutscene == true)
            {
                this.GameInterfaceScreen.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.GameInterfaceScreen.Visibility = System.Windows.Visibility.Visible;
            }
            
            // The hourglass is highlighted only when the screen is touched at it and the mouse is
            // also inside its bounds; it shares the orange colour used for the other hover
            // effects.
            if (Application.IsTouchedAt(this.stoneHourglass.ScreenCoordinates) && Application.IsMouseInside(this.stoneHourglass.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
            {
                this.stoneHourglass.IsHighlighted = true;
                this.stoneHourglass.HighlightedColor = Color.FromArgb(255, 255, 128, 0);
            }
            else
            {
                this.stoneHourglass.IsHighlighted = false;
            }
            // Same hover rule for the belt icons, over the same index range as the number-key
            // shortcuts. Collapsed icons are skipped, so their highlight flag keeps its last
            // value.
            for (int i = 0; i < BeltIconsPanel.Children.Count - 1; i++)
            {
                if (BeltIconsPanel.Children[i].Visibility == System.Windows.Visibility.Collapsed)
                {
                    continue;
                }
                if (Application.IsTouchedAt(BeltIconsPanel.Children[i].ScreenCoordinates) && Application.IsMouseInside(BeltIconsPanel.Children[i].ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
                {
                    BeltIconsPanel.Children[i].IsHighlighted = true;
                    BeltIconsPanel.Children[i].HighlightedColor = Color.FromArgb(255, 255, 128, 0);
                }
                else
                {
                    BeltIconsPanel.Children[i].IsHighlighted = false;
                }
            }
            // Sizes the overlay canvas to the current map area in pixels and offsets it by the map
            // scroll so overlays line up with the tiles; an area 20 by 15 cells wide becomes 20
            // times GridWidth by 15 times GridHeight.
            MapInterfaceCanvas.Width = mapAreaRef.Width * AppConstants.GridWidth;
            MapInterfaceCanvas.Height = mapAreaRef.Height * AppConstants.GridHeight;
            MapInterfaceCanvas.Margin = new Thickness(this.MapControl.MapScrolling.X, this.MapControl.MapScrolling.Y, 0, 0);
            // The talk screen and hero speech bubbles are only used in multiplayer and are
            // collapsed in single-player sessions.
            if(AppData.Session.SessionModeId == GameSessionModeId.Singleplayer)
            {
                this.MultiplayerTalkScreen.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.MultiplayerTalkScreen.Visibility = Visibility.Visible;
                // During the four intervention states the chat panel sits lower, with a bottom
                // margin of 58 instead of 131.
                if(AppData.Session.State == InGameStateId.AzkallorIntervention || AppData.Session.State == InGameStateId.AzkallorInterventionFadeIn ||  AppData.Session.State == InGameStateId.AzkallorInterventionRollSkull ||  AppData.Session.State == InGameStateId.AzkallorInterventionRollSkullProccessingResults)
                {
                    this.MultiplayerSpeechPanel.Margin = new Thickness(0, 0, 0, 58);
                }
                else
                {
                    this.MultiplayerSpeechPanel.Margin = new Thickness(0, 0, 0, 131);
                }
                // Each child of HeroTalkOutsideScreen pairs with the hero at the same index in
                // HeroRefs. Every child is hidden first and reshown only when its hero has
                // dialogue to show, so children without a matching hero stay hidden.
                for (int i = 0; i < HeroTalkOutsideScreen.Children.Count; i++)
                {
                    HeroTalkOutsideScreen.Children[i].Visibility = Visibility.Collapsed;
                    float mapScale = 1.0f;
                    mapScale = this.MapControl.LayerContainer.Scale;

                    if (i >= AppData.Session.HeroRefs.Count)
                    {
                        continue;
                    }
                    if (AppData.Session.HeroRefs[i].DialogueText == null)
                    {
                        continue;
                    }
                     bool dialogueOutside = false;
                     bool ignoreDistance = false;
                    // A hero's bubble is drawn in the screen-edge panel either during any
                    // intervention state or when the hero is off screen at the current map scale;
                    // otherwise its bubble stays hidden here.
                    if (AppData.Session.State == InGameStateId.AzkallorIntervention || AppData.Session.State == InGameStateId.AzkallorInterventionFadeIn || AppData.Session.State == InGameStateId.AzkallorInterventionRollSkull || AppData.Session.State == InGameStateId.AzkallorInterventionRollSkullProccessingResults)
                    {
                        dialogueOutside = true;
                        ignoreDistance = true;
                    }
                    if (PresentatorHelpers.IsMapObjectOnScreen(AppData.Session.HeroRefs[i], MapControl.MapScrolling, ActualWidth, ActualHeight, mapScale) == false)
                    {
                        dialogueOutside = true;
                    }
                    if(dialogueOutside == true)
                    {
                        HeroTalkOutsideScreen.Children[i].Visibility = Visibility.Visible;
                       
                        // The casts expect each child to be a Border that wraps a Grid whose first
                        // child is the TextBlock and whose second child is a Border painted with
                        // an ImageBrush; a different layout throws at runtime.
                        Border grid = (Border)HeroTalkOutsideScreen.Children[i];
                        Grid targetStack =  (Grid)grid.Child;
                        TextBlock textBlock = (TextBlock)targetStack.Children[0];
                        Border picture = (Border)targetStack.Children[1];
                        textBlock.Text = "\"" +AppData.Session.HeroRefs[i].DialogueText + "\"";

                        PresentatorHelpers.LoadImage((ImageBrush)picture.Background, AppData.Session.HeroRefs[i].Image);
                        // Places the bubble at the hero's pixel position plus the map scroll,
                        // reached through the application singleton's game control.
                        float xValue = global::System.Windows.App.Singleton.MainPage.GameControl.MapControl.MapScrolling.X;
                        float yValue = global::System.Windows.App.Singleton.MainPage.GameControl.MapControl.MapScrolling.Y;
                        xValue += AppData.Session.HeroRefs[i].Position.X * AppConstants.GridWidth;
                        yValue += AppData.Session.HeroRefs[i].Position.Y * AppConstants.GridHeight;

                        
                        // Keeps the bubble at least 10 units from the left and top edges.
                        if(xValue <= 10.0f)
                        {
                            xValue = 10.0f;
                        }
                        if(yValue <= 10.0f)
                        {
                            yValue = 10.0f;
                        }

                        // The right and bottom checks scale the position to screen units before
                        // they compare it with ActualWidth or ActualHeight, and they convert back
                        // with ScaleFactorReverse. With ScaleFactor 1, a width of 800 and a bubble
                        // 200 wide, x = 650 gives 860, which is at least 800, so x becomes 590.
                        if ((xValue + targetStack.ActualWidth + 10.0f) * Application.Current.ScaleFactor >= ActualWidth)
                        {
                            xValue = (ActualWidth - targetStack.ActualWidth - 10.0f) * Application.Current.ScaleFactorReverse;
                        }
                        if((yValue + targetStack.ActualHeight + 10.0f) * Application.Current.ScaleFactor >= ActualHeight)
                        {
                            yValue = (ActualHeight - targetStack.ActualHeight - 10.0f) * Application.Current.ScaleFactorReverse;
                        }
                        Canvas.SetLeft(HeroTalkOutsideScreen.Children[i], xValue);
                        Canvas.SetTop(HeroTalkOutsideScreen.Children[i], yValue);
                    }
                }
            }
            // Both hourglass controls take the session's rotation angle and turn about their
            // centres, half their width and half their height.
            this.stoneHourglass.RotationAngle = AppData.Session.Data.HourglassRotation;
            this.stoneHourglass.RotationCenterX = 0.5f;
            this.stoneHourglass.RotationCenterY = 0.5f;

            this.stoneHourglassTablet.RotationAngle = AppData.Session.Data.HourglassRotation;
            this.stoneHourglassTablet.RotationCenterX = 0.5f;
            this.stoneHourglassTablet.RotationCenterY = 0.5f;
            float minOpacityHourglass = 1.0f;
            float maxOpacityHourglass = 1.0f;
            float timeMultiplyer = 1.0f;
            // How fast the hourglass text pulses depends on how many turns are left. With more
            // than 40 turns left, minimum and maximum are both 1, so opacity stays at 1. With 40
            // or fewer it swings between 0.5 and 1 at 1.5 times speed, and with 15 or fewer at 2
            // times speed.
            if(AppData.Session.MaxTurns - AppData.Session.Turn <= 15)
            {
                timeMultiplyer = 2.0f;
                minOpacityHourglass = 0.5f;
            }
            else
            {
                if(AppData.Session.MaxTurns - AppData.Session.Turn <= 40)
                {
                    timeMultiplyer = 1.5f;
                    minOpacityHourglass = 0.5f;
                }
            }
            // Moves the opacity by ±1 per second times the multiplier and reverses direction at
            // either bound. With 10 turns left, going from 1 down to 0.5 takes 0.25 seconds.
            HourglassAlphaAnimation += HourglassAlphaAnimationSpeed * timeElapsed * timeMultiplyer;
            if(HourglassAlphaAnimation >= maxOpacityHourglass)
            {
                HourglassAlphaAnimation = maxOpacityHourglass;
                HourglassAlphaAnimationSpeed = -1;
            }
            else
            {
                if(HourglassAlphaAnimation <= minOpacityHourglass)
                {
                    HourglassAlphaAnimation = minOpacityHourglass;
                    HourglassAlphaAnimationSpeed = 1;
                }
            }
            this.GameHourglassTimeText.Opacity = HourglassAlphaAnimation;
           
            // Applies hover scale and colour effects to the chat icon and the menu, purchase, hero
            // select and connection buttons on every frame.
            MainMenu.CheckForMouseOverOrTouchScaleEffect((UIElement)ChatIcon);
            MainMenu.CheckForMouseOverOrTouch(TravelVillageTextButton, Color.FromArgb(255, 255, 128, 0));
            MainMenu.CheckForMouseOverOrTouch(PlayAgainButton, Color.FromArgb(255, 255, 128, 0));
            MainMenu.CheckForMouseOverOrTouch(ReplayLevelButton, Color.FromArgb(255, 255, 128, 0));
            MainMenu.CheckForMouseOverOrTouch(QuitToMenuButton, Color.FromArgb(255, 255, 128, 0));
            MainMenu.CheckForMouseOverOrTouch(QuitToMenuButtonFromMultiplayer, Color.FromArgb(255, 255, 128, 0));
            MainMenu.CheckForMouseOverOrTouch(UnlockIAPButton, Color.FromArgb(255, 255, 128, 0));
            MainMenu.CheckForMouseOverOrTouch(CancelIAPButton, Color.FromArgb(255, 255, 128, 0));
            MainMenu.CheckForMouseOverOrTouch(RestoreIAPButton, Color.FromArgb(255, 255, 128, 0));
            MainMenu.CheckForMouseOverOrTouch(SelectHeroButton, Color.FromArgb(255, 255, 128, 0));


            MainMenu.CheckForMouseOverOrTouch(ConnectionMessageButton, Color.FromArgb(255, 255, 128, 0));

            // Both tooltip delays grow by the frame time. MapTooltilShowDelayCounter is reset when
            // the map is pressed, so it measures how long the button has been held.
            this.TooltipDelayShowCounter += timeElapsed;
            this.MapTooltilShowDelayCounter += timeElapsed;
            // The item tooltip takes priority and appears above the centre of the selected
            // element's top edge. PopulateTooltipFrom reads SelectedTooltipElement, so the element
            // must be set whenever the item is.
            if (ShouldTooltipBeVisible() == true)
            {
                global::System.Windows.App.Singleton.MainPage.PopulateTooltipFrom(SelectedTooltipItem.Object, SelectedTooltipElement.ScreenCoordinates.X + SelectedTooltipElement.ScreenCoordinates.Width / 2f, SelectedTooltipElement.ScreenCoordinates.Y);
            }
            else if (this.MapControl.IsLeftButtonDown == true && MapTooltilShowDelayCounter >= 0.4f && AppData.Session.HeroTurnRef != null)
            {
                // A grid tooltip is shown for the cell under the mouse once the button has been
                // held 0.4 seconds, but only if a tooltip was already visible last frame or the
                // mouse has not moved since the press, so dragging the map does not open one.
                if (global::System.Windows.App.Singleton.MainPage.TooltipVisibilityLastFrame == true || this.MapControl.HasMouseMovedWhileLeftButtonDown == false)
                {
                    global::System.Windows.App.Singleton.MainPage.ShowTooltipFromGridPosition(this.MapControl.MouseGridPosition, AppData.Session.HeroTurnRef.MapAreaRef, false);
                }
            }
            //update multiplayer character select interface
            if(AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
            {
                // Counts connected players and how many of them have picked a hero. Disconnected
                // players count toward neither total.
                int heroSelected = 0;
                int totalPlayersNotDisconnected = 0;

                for (int i = 0; i < AppData.NetworkScript.Players.Count; i++)
                {
                    if (AppData.NetworkScript.Players[i].HasDisconnected == true)
                    {
                        continue;
                    }
                    totalPlayersNotDisconnected += 1;
                    if (AppData.NetworkScript.Players[i].HasSelectedHero == true)
                    {
                        heroSelected += 1;
                    }
                }
                // When every connected player has picked a hero, the selection screen animates
                // away. If every player is disconnected, 0 ≥ 0 also closes it.
                if (heroSelected >= totalPlayersNotDisconnected)
                {
                    this.CharacterSelectAnimator.PlayToMin();
                }
                else
                {
                    TextBlock text = ChooseYourHeroText;
                    // With three connected players of whom one has chosen, the text reads "Choose
                    // your hero (1/3)".
                    text.Text = "Choose your hero (" + heroSelected + "/" + totalPlayersNotDisconnected + ")";
                    // The select button is dimmed to half opacity once the local player has
                    // chosen, and is left unchanged if no local player exists.
                    if(AppData.NetworkScript.MyPlayer != null)
                    {
                        if(AppData.NetworkScript.MyPlayer.HasSelectedHero == true)
                        {
                            SelectHeroButton.Parent.Opacity = 0.5f;
                        }
                        else
                        {
                            SelectHeroButton.Parent.Opacity = 1.0f;
                        }
                    }
                    this.AlreadySelectedText.Visibility = Visibility.Collapsed;
                    // A hero slot counts as taken if any player, disconnected ones included, has
                    // that index selected; taken slots show the disabled image.
                    for (int i = 0; i < this.MultiplayerHeroPanel.Children.Count; i++)
                    {
                        bool freeHero = true;
                        for (int j = 0; j < AppData.NetworkScript.Players.Count; j++)
                        {
                            if (AppData.NetworkScript.Players[j].SelectedHeroIndex == i)
                            {
                                freeHero = false;
                                break;
                            }
                        }
                        if(freeHero == true)
                        {
                            PresentatorHelpers.LoadImage((ImageBrush)((Border)this.MultiplayerHeroPanel.Children[i]).Background, this.MultiplayerHeroDefs[i].Image);
                        }
                        else
                        {
                            PresentatorHelpers.LoadImage((ImageBrush)((Border)this.MultiplayerHeroPanel.Children[i]).Background, this.MultiplayerHeroDefs[i].ImageDisabled);
                        }
                        // When a taken slot is highlighted, the notice tells the local player
                        // whether the slot is their own choice or another player's. The notice
                        // stays collapsed on frames where no taken slot is highlighted.
                        if(this.MultiplayerHeroPanel.Children[i].IsHighlighted == true)
                        {
                            if(freeHero == false)
                            {
                                this.AlreadySelectedText.Visibility = Visibility.Visible;
                                if (AppData.NetworkScript.MyPlayer.SelectedHeroIndex == i)
                                {
                                    this.AlreadySelectedText.Text = "You have selected this hero.";
                                }
                                else
                                {
                                    this.AlreadySelectedText.Text = "(!) This character has been selected by another player.";
                                }
                            }
                        }
                    }

                   

                    this.CharacterSelectAnimator.PlayToMax();
                }
            }

            

            //check for connected players
            if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer && AppData.NetworkScript.IsConnected() == false)
            {
                this.OnlineConnectionStatusScreen.Visibility = Visibility.Visible;
                this.OnlineConnectionStatusScreen.Opacity += timeElapsed * 4;
                if (this.OnlineConnectionStatusScreen.Opacity >= 1.0f)
                {
                    this.OnlineConnectionStatusScreen.Opacity = 1.0f;
                }
            }
            else
            {
                this.OnlineConnectionStatusScreen.Opacity -= timeElapsed * 4;
                if (this.OnlineConnectionStatusScreen.Opacity <= 0.0f)
                {
                    this.OnlineConnectionStatusScreen.Opacity = 0.0f;
                    this.OnlineConnectionStatusScreen.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// True only when a tooltip item is selected and the show delay has reached 0.27 seconds.
        /// </summary>
        private bool ShouldTooltipBeVisible()
        {
            if (SelectedTooltipItem != null && TooltipDelayShowCounter >= 0.27f)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Forwards the frame to every direct child of LayoutRoot that implements IUpdateVisuals;
        /// children that do not implement it are skipped.
        /// </summary>
        private void UpdateChildren(float timeElapsed, float timeElapsedStart)
        {
            for (int i = 0; i < LayoutRoot.Children.Count; i++)
            {
                IUpdateVisuals update = LayoutRoot.Children[i] as IUpdateVisuals;
                if (update != null)
                    update.UpdateVisuals(timeElapsed, timeElapsedStart);
            }
        }
        /// <summary>
        /// Drives the crystal ball's Skull of Fate presentation: which hero sphere shows, the
        /// closed or open skull, the pulsing highlight and the result text.
        /// </summary>
        private void UpdateSkullRoll(float timeElapsed, float timeElapsedStart)
        {
            if(AppData.Session != null)
            {
                if(AppData.Session.Azkallor.InterventionHeroes.Count > 0)
                {
                    // The first intervention hero's Id selects one of four spheres. That sphere
                    // fades in at 1 opacity unit per second and caps at 1, while the others are
                    // collapsed and reset to 0. Each switch of hero therefore starts a fresh fade.
                    if(AppData.Session.Azkallor.InterventionHeroes[0].Id == "Barbarian")
                    {
                        sphereDwarf.Visibility = Visibility.Collapsed;
                        sphereWizard.Visibility = Visibility.Collapsed;
                        sphereRanger.Visibility = System.Windows.Visibility.Collapsed;
                        sphereRanger.Opacity = 0;
                        sphereDwarf.Opacity = 0;
                        sphereWizard.Opacity = 0;
                        sphereBarbarian.Visibility = Visibility.Visible;
                        sphereBarbarian.Opacity += timeElapsed;
                        if(sphereBarbarian.Opacity >= 1.0f)
                        {
                            sphereBarbarian.Opacity = 1.0f;
                        }
                    }
                    else if (AppData.Session.Azkallor.InterventionHeroes[0].Id == "Wizard")
                    {
                        sphereBarbarian.Visibility = Visibility.Collapsed;
                        sphereDwarf.Visibility = Visibility.Collapsed;
                        sphereRanger.Visibility = System.Windows.Visibility.Collapsed;
                        sphereRanger.Opacity = 0;
                        sphereBarbarian.Opacity = 0;
                        sphereDwarf.Opacity = 0;
                        sphereWizard.Visibility = Visibility.Visible;
                        sphereWizard.Opacity += timeElapsed;
                        if (sphereWizard.Opacity >= 1.0f)
                        {
                            sphereWizard.Opacity = 1.0f;
                        }
                    }
                    else if (AppData.Session.Azkallor.InterventionHeroes[0].Id == "DwarfHero")
                    {
                        sphereBarbarian.Visibility = Visibility.Collapsed;
                        sphereWizard.Visibility = Visibility.Collapsed;
                        sphereWizard.Opacity = 0;
                        sphereBarbarian.Opacity = 0;
                        sphereRanger.Visibility = System.Windows.Visibility.Collapsed;
                        sphereRanger.Opacity = 0;
                        sphereWizard.Opacity = 0;
                        sphereDwarf.Visibility = Visibility.Visible;
                        sphereDwarf.Opacity += timeElapsed;
                        if (sphereDwarf.Opacity >= 1.0f)
                        {
                            sphereDwarf.Opacity = 1.0f;
                        }
                    }
                    else if (AppData.Session.Azkallor.InterventionHeroes[0].Id == "RangerSheila")
                    {
                        sphereBarbarian.Visibility = Visibility.Collapsed;
                        sphereWizard.Visibility = Visibility.Collapsed;
                        sphereDwarf.Visibility = System.Windows.Visibility.Collapsed;
                        sphereDwarf.Opacity = 0;
                        sphereBarbarian.Opacity = 0;
                        sphereWizard.Opacity = 0;
                        sphereRanger.Visibility = Visibility.Visible;
                        sphereRanger.Opacity += timeElapsed;
                        if (sphereRanger.Opacity >= 1.0f)
                        {
                            sphereRanger.Opacity = 1.0f;
                        }
                    }
                    else
                    {
                        // An Id outside the four known ones collapses all spheres and sets their
                        // opacity to -1, so a later fade-in starts one second further back.
                        sphereBarbarian.Visibility = Visibility.Collapsed;
                        sphereDwarf.Visibility = Visibility.Collapsed;
                        sphereWizard.Visibility = Visibility.Collapsed;
                        sphereRanger.Visibility = System.Windows.Visibility.Collapsed;
                        sphereRanger.Opacity = -1;
                        sphereBarbarian.Opacity = -1;
                        sphereDwarf.Opacity = -1;
                        sphereWizard.Opacity = -1;
                    }
                    // Every sphere bobs together: its top margin is 75 plus AppHelpers.Lerp
                    // between -11 and 2 at the shared loop animator's LerpValue, and its left
                    // margin is kept.
                    this.sphereBarbarian.Margin = new Thickness(sphereBarbarian.Margin.Left, 75 + AppHelpers.Lerp(-11, 2, this.AnimatorLoop.LerpValue), 0, 0);
                    this.sphereDwarf.Margin = new Thickness(sphereDwarf.Margin.Left, 75 + AppHelpers.Lerp(-11, 2, this.AnimatorLoop.LerpValue), 0, 0);
                    this.sphereWizard.Margin = new Thickness(sphereWizard.Margin.Left, 75 + AppHelpers.Lerp(-11, 2, this.AnimatorLoop.LerpValue), 0, 0);
                    this.sphereRanger.Margin = new Thickness(sphereRanger.Margin.Left, 75 + AppHelpers.Lerp(-11, 2, this.AnimatorLoop.LerpValue), 0, 0);
                }
                else
                {
                    // With no intervention heroes, the barbarian, dwarf and wizard spheres are
                    // collapsed and cleared; the ranger sphere keeps its state.
                    sphereBarbarian.Visibility = Visibility.Collapsed;
                    sphereDwarf.Visibility = Visibility.Collapsed;
                    sphereWizard.Visibility = Visibility.Collapsed;
                    sphereBarbarian.Opacity = 0;
                    sphereDwarf.Opacity = 0;
                    sphereWizard.Opacity = 0;
                }

                // The closed skull shows while the intervention is waiting or rolling. The open
                // skull and the result text show only while results are processed, so the two
                // never appear together.
                if(AppData.Session.State == InGameStateId.AzkallorIntervention || AppData.Session.State == InGameStateId.AzkallorInterventionRollSkull)
                {
                    this.SkullRollClosed.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.SkullRollClosed.Visibility = System.Windows.Visibility.Collapsed;
                }
                if(AppData.Session.State == InGameStateId.AzkallorInterventionRollSkullProccessingResults)
                {
                    this.SkullRollOpen.Visibility = System.Windows.Visibility.Visible;
                    this.SkullRollNumber.Parent.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.SkullRollNumber.Parent.Visibility = System.Windows.Visibility.Collapsed;
                    this.SkullRollOpen.Visibility = System.Windows.Visibility.Collapsed;
                }
                bool showhighlight = false;
                // In multiplayer, the skull pulses only for the player whose hero was summoned to
                // roll. In single-player, it pulses in every roll state.
                if(AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
                {
                    if(AppData.Session.State == InGameStateId.AzkallorInterventionRollSkull && AppSupportFunctions.IsMultiplayerHeroSummonedForSkullofFate(AppData.NetworkScript.MyPlayer.PlayerIndex) == true)
                    {
                        showhighlight = true;
                    }
                }
                else
                {
                    if (AppData.Session.State == InGameStateId.AzkallorInterventionRollSkull)
                        showhighlight = true;
                }
                // Opacity moves at 2 units per second and reverses at 0 and 1, giving one full
                // pulse per second; leaving the roll state resets it to 0 so the next pulse starts
                // dark.
                if (showhighlight)
                {
                    this.SkullRollHighlight2.Visibility = System.Windows.Visibility.Visible;
                    this.SkullAlphaAnimation += SkullAlphaAnimationSpeed * timeElapsed;
                    if(SkullAlphaAnimation >= 1.0f)
                    {
                        SkullAlphaAnimation = 1.0f;
                        SkullAlphaAnimationSpeed = -2;
                    }
                    if(SkullAlphaAnimation <= 0)
                    {
                        SkullAlphaAnimation = 0;
                        SkullAlphaAnimationSpeed = +2;
                    }
                    this.SkullRollHighlight2.Opacity = SkullAlphaAnimation;
                }
                else
                {
                    SkullAlphaAnimation = 0;
                    this.SkullRollHighlight2.Visibility = System.Windows.Visibility.Collapsed;
                }
                // Maps the intervention outcome to the result text. LoseGold inserts the session's
                // GoldChange, Custom uses the session's own text, and any other value shows the
                // enum name.
                switch(AppData.Session.Azkallor.InterventionId)
                {
                    case AzkallorInterventionId.Gain1HealthPoint:
                        SkullRollNumber.Text = "Gain 1 health point!";
                        break;
                    case AzkallorInterventionId.Lose1Health:
                        SkullRollNumber.Text = "Lose 1 health!";
                        break;
                    case AzkallorInterventionId.GainExtraAction:
                        SkullRollNumber.Text = "Gain an extra action!";
                        break;
                    case AzkallorInterventionId.NothingHappens:
                        SkullRollNumber.Text = "Nothing happens!";
                        break;
                    case AzkallorInterventionId.Lose2Health:
                        SkullRollNumber.Text = "Lose 2 health!";
                        break;
                    case AzkallorInterventionId.LoseGold:
                        SkullRollNumber.Text = string.Format("Lose {0} gold!", AppData.Session.Azkallor.GoldChange);
                        break;
                    case AzkallorInterventionId.RiseDead:
                        SkullRollNumber.Text = "Rise from the Dead!";
                        break;
                    case AzkallorInterventionId.LoseTurn:
                        SkullRollNumber.Text = "Lose your next turn!";
                        break;
                    case AzkallorInterventionId.LoseTurnActions:
                        SkullRollNumber.Text = "Lose your actions!";
                        break;
                    case AzkallorInterventionId.Custom:
                        SkullRollNumber.Text = AppData.Session.Azkallor.CustomSkullRollText;
                        break;
                    default:
                        SkullRollNumber.Text = AppData.Session.Azkallor.InterventionId.ToString();
                        break;
                }
                
            }
            
        }
        private void UpdateInput(float timeElapsed, float timeElapsedStart)
        {
         
        }
        /// <summary>
        /// Shows Azkallor's speech in quotes while the app is in the Game state and the text is
        /// non-empty, and switches between the crystal ball scene and the map layers.
        /// </summary>
        private void UpdateAzkallor(float timeElapsed, float timeElapsedStart)
        {
            if(AppData.State == AppState.Game)
            {
                if(AppData.Session.Azkallor.Text == null || AppData.Session.Azkallor.Text == string.Empty)
                {
                    AzkalorSpeechBorder.Visibility = Visibility.Collapsed;
                    AzkalorSpeechText.Text = "";
                    AzkalorSpeechTextSummon.Text = "";
                }
                else
                {
                    AzkalorSpeechBorder.Visibility = Visibility.Visible;
                    AzkalorSpeechText.Text = "\"" +AppData.Session.Azkallor.Text + "\"";
                    AzkalorSpeechTextSummon.Text = "\"" + AppData.Session.Azkallor.Text + "\"";
                }
            }
            else
            {
                AzkalorSpeechBorder.Visibility = Visibility.Collapsed;
            }
           

            // The crystal ball scene shows in three intervention states, which leave out FadeIn.
            // While it shows, the held-button flag is cleared on every frame, so the map tooltip
            // branch in UpdateVisuals cannot fire behind the scene.
            if(AppData.Session.State == InGameStateId.AzkallorIntervention || AppData.Session.State == InGameStateId.AzkallorInterventionRollSkull || AppData.Session.State == InGameStateId.AzkallorInterventionRollSkullProccessingResults)
            {
                this.CrystalBallScene.Visibility = System.Windows.Visibility.Visible;
                this.MapControl.IsLeftButtonDown = false;
            }
            else
            {
                this.CrystalBallScene.Visibility = System.Windows.Visibility.Collapsed;
            }
            // The map layers are hidden exactly when the crystal ball scene is visible, so one of
            // the two is shown at a time.
            if(this.CrystalBallScene.Visibility == System.Windows.Visibility.Collapsed)
            {
                this.MapControl.LayerContainer.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.MapControl.LayerContainer.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        private void UpdateMap(float timeElapsed, float timeElapsedStart)
        {
            // The overview map canvas follows AppData.IsViewingMap on every frame.
            if (AppData.IsViewingMap)
            {
                MapCanvas.Visibility = Visibility.Visible;
            }
            else
            {               
                MapCanvas.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Picks the map object the tutorial should point at next, or returns null when there is no
        /// active hero or nothing suitable is found.
        /// </summary>
        private MapObject FindBestTutorialMapObject()
        {
            if (AppData.Session.HeroTurnRef == null)
                return null;
            // Until the first move is done, the target is the first object on the cell offset (2,
            // 0) from the hero, as long as the hero has moves left. If that cell is empty, the
            // search falls through to the general scan below.
            if(AppData.Checkpoint.TutorialHasUsedMoveFirsTime == false)
            {
                if (AppData.Session.HeroTurnRef != null)
                {
                    if (AppData.Session.HeroTurnRef.MovesRemaining > 0)
                    {
                       List<MapObject> list = AppSupportFunctions.TilesAt(AppData.Session.HeroTurnRef.Position + new GridCell(2, 0), AppData.Session.HeroTurnRef.MapAreaRef);
                       if (list != null)
                       {
                        if (list.Count > 0)
                        {
                            return list[0];
                        }
                        }
                    }
                }
            }

            //look for any mapobject to use
            if (AppData.Checkpoint.TutorialHasUsedTrigger == false ||
                AppData.Checkpoint.TutorialHasBreakedTreasure == false ||
                AppData.Checkpoint.TutorialHasUsedOpenDoor == false ||
                AppData.Checkpoint.TutorialHasUsedAttack == false ||
                AppData.Checkpoint.TutorialHasSearch == false ||
                AppData.Checkpoint.TutorialHasOpenedChest == false ||
                AppData.Checkpoint.TutorialHasUsedSecretPassage == false)
            {
                // Scans offsets -10 through 9 on both axes, a 20 by 20 window, one row at a time
                // starting at (-10, -10), and skips unexplored cells. The first match in this scan
                // order wins, which need not be the nearest object: a chest at (-9, -9) is
                // returned before one next to the hero.
                for (int k = -10; k < 10; k++)
                {
                    for(int i = -10; i < 10; i++)
                    {
                        if(AppSupportFunctions.IsTileExplored(AppData.Session.HeroTurnRef.MapAreaRef, new GridCell(i, k) + AppData.Session.HeroTurnRef.Position) == false)
                        {
                            continue;
                        }
                        List<MapObject> list = AppSupportFunctions.TilesAt(new GridCell(i, k) + AppData.Session.HeroTurnRef.Position, AppData.Session.HeroTurnRef.MapAreaRef);
                        if(list != null)
                        {
                         
                        
                        // Within one cell, the checks run in this order: untriggered trigger,
                        // unbroken treasure, closed door, normal character, unsearched searchable,
                        // visible teleporter, unopened chest. Each applies only while its tutorial
                        // step is unfinished.
                        for(int j = 0; j < list.Count; j++)
                        {
                            if (list[j].Type == MapObjectType.Trigger &&
                                list[j].HasTriggered == false &&
                                AppData.Checkpoint.TutorialHasUsedTrigger == false)
                            {
                                return list[j];
                            }
                            if (list[j].Type == MapObjectType.BreakableTreasure &&
                                list[j].IsBroken == false &&
                                AppData.Checkpoint.TutorialHasBreakedTreasure == false)
                            {
                                return list[j];
                            }
                            if (list[j].Type == MapObjectType.Door &&
                                list[j].IsOpen == false &&
                                AppData.Checkpoint.TutorialHasUsedOpenDoor == false)
                            {
                                return list[j];
                            }
                            if (list[j].Type == MapObjectType.Character &&
                                list[j].CharacterType == CharacterTypeId.Normal &&
                                AppData.Checkpoint.TutorialHasUsedAttack == false)
                            {
                                return list[j];
                            }
                            if (list[j].Type == MapObjectType.Searchable &&
                                list[j].HasSearched == false &&
                                AppData.Checkpoint.TutorialHasSearch == false)
                            {
                                return list[j];
                            }
                            if (list[j].Type == MapObjectType.Teleporter &&
                                list[j].IsHidden == false &&
                                AppData.Checkpoint.TutorialHasUsedSecretPassage == false)
                            {
                                return list[j];
                            }
                            if (list[j].Type == MapObjectType.Chest &&
                                list[j].IsOpen == false &&
                                AppData.Checkpoint.TutorialHasOpenedChest == false)
                            {
                                return list[j];
                            }
                        }
                    }
                    }
                }
            }
            // Reached when every tutorial step is finished, or when no explored cell in the window
            // holds a matching object.
            return null;
        }

    }
}
