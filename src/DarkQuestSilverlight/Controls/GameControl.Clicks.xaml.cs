/*
 * Handles player input for the in-game screen and returns its interface to a starting state. A
 * left-button release on the map can swap the player's character, pick a hero to control, advance
 * dialogue, collect spell targets or act on a tile. Button clicks are routed by comparing the
 * sender with named controls. CreateDotPath draws the previewed movement route as dot overlays.
 * The click handlers share targeting state: UsePowerFromElement sets IsSelectingSpellTarget and
 * SpellLookingForTarget, the mouse-up handler fills TargetGroupSelections until MaxTargets is
 * reached and then casts, and CancelActionButton or Reset end targeting. In multiplayer each local
 * action is mirrored by a packet written with Writer.Begin, Write and End, then Send.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace DarkQuestSilverlight.Controls
{
    public partial class GameControl : UserControl, IUpdateVisuals
    {
        /// <summary>
        /// Rebuilds the movement preview by reusing overlay objects from
        /// MapControl.MovementDotOverlays, where overlay i stands for path step i, so the path
        /// cannot be longer than that array. A null path draws one green X at the endpoint using
        /// slot 0. Otherwise each node gets a dot: green while its index is within MovesRemaining
        /// plus MovementPoolRemaining, red beyond that, and an X instead of a dot on the endpoint.
        /// For example, with 2 moves and 1 pool point, steps 0 to 2 are green and step 3 onward
        /// red.
        /// </summary>
        public void CreateDotPath(List<GridCell> pathNode, MapObject mapObject, GridCell endpoint)
        {
            // Clears the layer first so dots from the previous preview are not drawn alongside the
            // new ones.
            QuadTreePresentationList.MovementOverlayLayerDots.Clear();

            // Keeps the traveller and both ends of the previewed route in fields shared with the
            // rest of the control.
            DotPathTraveller = mapObject;
            DotPathStartPoint = mapObject.Position;
            DotPathEndPoint = endpoint;

            // The scale and back buffer size are read once and passed to
            // CalculateFinalDrawCoordinates for every overlay, so each dot's screen position is
            // computed as it is placed.
            float viewportScaleFactor = Application.Current.ScaleFactor;
            float screenWidth = DarkQuestVITA.AppMain.BackBufferWidth;
            float screenHeight = DarkQuestVITA.AppMain.BackBufferHeight;

            // A null path draws only a marker on the clicked cell, with no route to it.
            if (pathNode == null)
            {
                MapControl.MovementDotOverlays[0].TextureRef = MapControl.MovementDotOverlayGreenXTexture;
                MapControl.MovementDotOverlays[0].TexCoordX = 0;
                MapControl.MovementDotOverlays[0].TexCoordY = 0;
                MapControl.MovementDotOverlays[0].TexCoordZ = 1;
                MapControl.MovementDotOverlays[0].TexCoordW = 1;
                MapControl.MovementDotOverlays[0].Visible = true;
                MapControl.MovementDotOverlays[0].Opacity = 0.40f;
                // Converts grid cells to map pixels. Cell (3,5) lands at X = 3 * GridWidth and Y =
                // 5 * GridHeight.
                MapControl.MovementDotOverlays[0].X = endpoint.X * AppConstants.GridWidth;
                MapControl.MovementDotOverlays[0].Y = endpoint.Y * AppConstants.GridHeight;
                MapControl.MovementDotOverlays[0].RenderingHasChanged = true;
                MapControl.MovementDotOverlays[0].CalculateFinalDrawCoordinates(viewportScaleFactor, screenWidth, screenHeight);
                QuadTreePresentationList.MovementOverlayLayerDots.Add(MapControl.MovementDotOverlays[0]);
            }
            else
            {
                for (int i = 0; i < pathNode.Count; i++)
                {
                    var node = pathNode[i];

                    bool lastDot = false;
                    // Only the node equal to the endpoint gets an X texture. Every other node gets
                    // a dot.
                    if (node == endpoint) lastDot = true;

                    // Step i is reachable when i is less than the combined budget of remaining
                    // moves and movement pool. With a budget of 4, steps 0 to 3 pass.
                    if (i < AppData.Session.HeroTurnRef.MovesRemaining + AppData.Session.HeroTurnRef.MovementPoolRemaining)
                    {
                        MapControl.MovementDotOverlays[i].TextureRef = MapControl.MovementDotOverlayGreenDotTexture;
                        if (lastDot) MapControl.MovementDotOverlays[i].TextureRef = MapControl.MovementDotOverlayGreenXTexture;
                    }
                    else
                    {
                        MapControl.MovementDotOverlays[i].TextureRef = MapControl.MovementDotOverlayRedDotTexture;
                        if (lastDot) MapControl.MovementDotOverlays[i].TextureRef = MapControl.MovementDotOverlayRedXTexture;
                    }

                    // Uses the whole texture, with coordinates from 0 to 1 on both axes.
                    MapControl.MovementDotOverlays[i].TexCoordX = 0;
                    MapControl.MovementDotOverlays[i].TexCoordY = 0;
                    MapControl.MovementDotOverlays[i].TexCoordZ = 1;
                    MapControl.MovementDotOverlays[i].TexCoordW = 1;
                    MapControl.MovementDotOverlays[i].Visible = true;
                    MapControl.MovementDotOverlays[i].Opacity = 0.40f;
                    MapControl.MovementDotOverlays[i].X = node.X * AppConstants.GridWidth;
                    MapControl.MovementDotOverlays[i].Y = node.Y * AppConstants.GridHeight;
                    MapControl.MovementDotOverlays[i].RenderingHasChanged = true;
                    MapControl.MovementDotOverlays[i].CalculateFinalDrawCoordinates(viewportScaleFactor, screenWidth, screenHeight);
                    QuadTreePresentationList.MovementOverlayLayerDots.Add(MapControl.MovementDotOverlays[i]);
                }
            }
        }

        /// <summary>
        /// Turns a left-button release on the map into at most one action. The checks run in this
        /// order: drag release, pause screen, tooltip, character swap, multiplayer turn check, then
        /// dialogue, hero selection, spell targeting or a tile action. An earlier step that handles
        /// the click returns, or its else-if chain skips the later ones.
        /// </summary>
        public void LayoutRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clears the held-button flag on every release, even if the release ends a drag.
            MapControl.IsLeftButtonDown = false;

            // Movement while the button was down means this release ends a drag, not a click. The
            // flag is reset so that the next press starts fresh.
            if (MapControl.HasMouseMovedWhileLeftButtonDown)
            {
                MapControl.HasMouseMovedWhileLeftButtonDown = false;
                return;
            }

            MapControl.HasMouseMovedWhileLeftButtonDown = false;

            // An open pause screen or tooltip swallows map clicks.
            if (App.Singleton.MainPage.pauseGrid.Visibility == Visibility.Visible)
            {
                return;
            }

            if (App.Singleton.MainPage.Tooltip.Visibility == Visibility.Visible) return;

            //Swapping Character Selection
            if (AppData.Session.AllowChangeCharacter && AppData.NetworkScript.MyPlayer.MapObject != null && !AppData.NetworkScript.MyPlayer.MapObject.PostionChangedOnce)
            {
                // A swap is considered only when the session allows it and the player's hero has
                // not yet changed position. The index defaults to 0 and only counts once
                // selectedHero is true.
                byte characterSwapIndex = 0;
                bool selectedHero = false;

                // In singleplayer, the click must land on the player's own hero. Its index in
                // HeroRefs becomes the swap index. Clicks on other heroes do not swap.
                if (AppData.Session.SessionModeId == GameSessionModeId.Singleplayer)
                {
                    for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
                    {
                        if (AppData.Session.HeroRefs[i] != AppData.NetworkScript.MyPlayer.MapObject)
                            continue;

                        if (MapControl.MouseGridPosition == AppData.NetworkScript.MyPlayer.MapObject.Position)
                        {
                            selectedHero = true;
                            characterSwapIndex = (byte)i;
                            break;
                        }
                    }
                }
                else if(AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
                {
                    // In multiplayer, the clicked hero must sit at the HeroRefs index equal to the
                    // local PlayerIndex, so players can only reselect their own slot.
                    for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
                    {
                        if (MapControl.MouseGridPosition == AppData.Session.HeroRefs[i].Position)
                        {
                            if(i == AppData.NetworkScript.MyPlayer.PlayerIndex)
                            {
                                characterSwapIndex = AppData.NetworkScript.MyPlayer.PlayerIndex;
                                selectedHero = true;
                                break;
                            }
                        }
                    }
                }

                if (selectedHero)
                {
                    // The swap runs locally first. In multiplayer it is then announced with a
                    // ChangeCharacter packet carrying just the one index byte.
                    AppSupportFunctions.ChangeCharacterForPlayerDynamically(characterSwapIndex, null);

                    if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
                    {
                        // After the swap, the purchase panel is shown for an unpurchased hero and
                        // hidden for an owned one.
                        if (!AppSupportFunctions.IsHeroPurchased(AppData.NetworkScript.MyPlayer.MapObject.Id))
                        {
                            ShowIAP();
                        }
                        else
                        {
                            HideIAP();
                        }

                        AppData.NetworkScript.Writer.Begin(PacketId.ChangeCharacter);
                        AppData.NetworkScript.Writer.Write(characterSwapIndex);
                        AppData.NetworkScript.Writer.End();
                        AppData.NetworkScript.Send();
                    }

                    // A swap consumes the click, so the same release does not also act on the
                    // tile.
                    return;
                }
            }

            //Not my turn
            if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
            {
                // In multiplayer, clicks outside the local player's turn do nothing, including
                // advancing dialogue.
                if (AppSupportFunctions.IsMultiplayerHeroTurnForPlayerIndex(AppData.NetworkScript.MyPlayer.PlayerIndex) == false)
                {
                    return;
                }
            }

            // The leader can be null in singleplayer before a hero is picked. The hero-selection
            // branch below handles that case before any code uses leader.
            MapObject leader = AppData.Session.HeroTurnRef;

            //Interacting with the environment (conversations/fights/selecting a hero to control)
            if (AppData.Session.State == InGameStateId.Dialogue)
            {
                // While dialogue is open, any map click advances it instead of acting on the map.
                AppFunctionsManager.ContinueDialogue();
            }
            else if ((AppData.Session.HeroTurnRef == null && AppData.Session.SessionModeId == GameSessionModeId.Singleplayer) || 
                     (AppData.Session.Data.SelectedHeroes.Count > 0 && AppData.Session.Data.ActiveMapObject != null && MapControl.MouseGridPosition == AppData.Session.Data.ActiveMapObject.Position))
            {
                List<MapObject> mapObjects;

                // Runs when no hero holds the turn in singleplayer, or when the active object is
                // clicked while heroes are selected. The tiles are looked up in the map area of
                // HeroRefs[0], so at least one hero must exist. The first hero found on the cell
                // becomes leader, turn holder and active object, and the selection is cleared. If
                // no hero is there, nothing changes.
                mapObjects = AppSupportFunctions.TilesAt(MapControl.MouseGridPosition, AppData.Session.HeroRefs[0].MapAreaRef);

                for (int i = 0; i < mapObjects.Count; i++)
                {
                    if (mapObjects[i].CharacterType == CharacterTypeId.Hero)
                    {
                        AppData.Session.LeaderHeroRef = mapObjects[i];
                        AppData.Session.HeroTurnRef = mapObjects[i];
                        AppData.Session.Data.ActiveMapObject = mapObjects[i];
                        AppData.Session.Data.SelectedHeroes.Clear();
                        break;
                    }
                }
            }
            else if(AppData.State == AppState.Game && AppData.Session.State == InGameStateId.None)
            {
                // Targeting mode, entered from UsePowerFromElement, takes priority over the normal
                // tile action.
                if(IsSelectingSpellTarget)
                {
                    var sc = SpellLookingForTarget.Object.GetComponent<SpecialPowerComponent>();

                    GridCell cell = MapControl.MouseGridPosition;

                    // Only AcquireTarget spells collect targets here. Other cast methods ignore
                    // the click while targeting.
                    if (sc.Cast == SpellCastMethod.AcquireTarget)
                    {
                        var spellUsing = SpellLookingForTarget.Object.GetComponent<SpecialPowerComponent>();

                        MapObject target;
                        // GetValidTargetFromTile checks the clicked cell against the spell's
                        // alignment and allowed target kinds, and yields the map object that will
                        // be hit.
                        if (AppSupportFunctions.GetValidTargetFromTile(leader, cell, leader.MapAreaRef, spellUsing.Alignment, spellUsing.Targets, out target))
                        {
                            AppAudio.PlaySfx(SoundId.InterfaceClick);

                            // A pick is rejected as a duplicate if either its cell or its target
                            // object was already chosen, so one target cannot be counted twice
                            // from different cells.
                            if (TargetGroupSelections.Contains(cell) || TargetMapObjectSelections.Contains(target))
                            {
                                ScriptComponent.CharacterTalk(leader, "This target has already been selected.");
                            }
                            else
                            {
                                TargetGroupSelections.Add(MapControl.MouseGridPosition);
                                TargetMapObjectSelections.Add(target);

                                // The spell fires once the pick count reaches MaxTargets. With
                                // MaxTargets 3, the first pick prompts for a second target, the
                                // second prompts for a third, and the third casts.
                                if (TargetGroupSelections.Count >= sc.MaxTargets)
                                {
                                    if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
                                    {
                                        // The item's position in leader.Items identifies the spell
                                        // on the wire, sent as a byte. If the item is not found,
                                        // index 0 is sent.
                                        byte index = 0;
                                        for (int i = 0; i < leader.Items.Count; i++)
                                        {
                                            if (leader.Items[i] == SpellLookingForTarget)
                                            {
                                                index = (byte)i;
                                                break;
                                            }
                                        }
                                        
                                        // CastSpell packet layout: player index, hero network uid,
                                        // item index, target count byte, one X and Y pair per
                                        // target, then the current turn.
                                        AppData.NetworkScript.Writer.Begin(PacketId.CastSpell);
                                        AppData.NetworkScript.Writer.Write(AppData.NetworkScript.MyPlayer.PlayerIndex);
                                        AppData.NetworkScript.Writer.Write(leader.UniqueNetworkUid);
                                        AppData.NetworkScript.Writer.Write(index);
                                        AppData.NetworkScript.Writer.Write((byte)TargetGroupSelections.Count);

                                        for (int i = 0; i < TargetGroupSelections.Count; i++)
                                        {
                                            AppData.NetworkScript.Writer.Write(TargetGroupSelections[i].X);
                                            AppData.NetworkScript.Writer.Write(TargetGroupSelections[i].Y);
                                        }

                                        AppData.NetworkScript.Writer.Write(AppData.Session.Turn);
                                        AppData.NetworkScript.Writer.End();
                                        AppData.NetworkScript.Send();
                                    }

                                    // The local cast uses the same picked cells that were sent,
                                    // copied into an array.
                                    AppFunctionsManager.CastSpell(leader, sc, SpellLookingForTarget, TargetGroupSelections.ToArray());

                                    // Leaves targeting mode and hides the cancel button. The pick
                                    // lists are cleared when targeting next starts in
                                    // UsePowerFromElement.
                                    IsSelectingSpellTarget = false;
                                    SpellLookingForTarget = null;
                                    CancelActionButton.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    // The prompt names the next ordinal for one to three existing
                                    // picks. For any other count the word stays empty.
                                    string targetCount = "";
                                    if (TargetGroupSelections.Count == 1) targetCount = "second";
                                    else if (TargetGroupSelections.Count == 2) targetCount = "third";
                                    else if (TargetGroupSelections.Count == 3) targetCount = "fourth";
                                    ScriptComponent.CharacterTalk(leader, "Select " + targetCount + " target!");
                                }
                            }
                        }
                        else
                        {
                            ScriptComponent.CharacterTalk(leader, "This target is not valid!");
                        }
                    }     
                }
                else
                {
                    // Unpurchased heroes cannot act. Their tile clicks open the purchase panel
                    // instead.
                    if (AppSupportFunctions.IsHeroPurchased(leader.Id))
                    {
                        // The tile action runs locally before the OnPlayerIssuedCommand packet is
                        // sent. That packet carries the player index, clicked X and Y, the hero's
                        // network uid and the turn.
                        AppFunctionsManager.PerformActionOnTile(leader, MapControl.MouseGridPosition, 0);

                        if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
                        {
                            AppData.NetworkScript.Writer.Begin(PacketId.OnPlayerIssuedCommand);
                            AppData.NetworkScript.Writer.Write(AppData.NetworkScript.MyPlayer.PlayerIndex);
                            AppData.NetworkScript.Writer.Write(MapControl.MouseGridPosition.X);
                            AppData.NetworkScript.Writer.Write(MapControl.MouseGridPosition.Y);
                            AppData.NetworkScript.Writer.Write(leader.UniqueNetworkUid);
                            AppData.NetworkScript.Writer.Write(AppData.Session.Turn);
                            AppData.NetworkScript.Writer.End();
                            AppData.NetworkScript.Send();
                        }
                    }
                    else
                    {
                        ShowIAP();
                    }
                }
            }
            
        }

        /// <summary>
        /// Opens the purchase panel with its cancel, restore and unlock buttons, hides the
        /// processing text and animates the panel to its open end.
        /// </summary>
        public void ShowIAP()
        {
            ProccessingIAPText.Visibility = Visibility.Collapsed;
            CancelIAPButton.Visibility = Visibility.Visible;
            RestoreIAPButton.Visibility = Visibility.Visible;
            UnlockIAPButton.Visibility = Visibility.Visible;
            IAPAnimator.PlayToMax();
        }

        /// <summary>
        /// Replaces the three purchase buttons with the processing text without animating, so the
        /// panel stays where it is.
        /// </summary>
        public void ShowIAPProccesing()
        {
            ProccessingIAPText.Visibility = Visibility.Visible;
            CancelIAPButton.Visibility = Visibility.Collapsed;
            RestoreIAPButton.Visibility = Visibility.Collapsed;
            UnlockIAPButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only animates the panel closed. Button visibility is left as ShowIAP or
        /// ShowIAPProccesing set it.
        /// </summary>
        public void HideIAP()
        {
            IAPAnimator.PlayToMin();
        }

        /// <summary>
        /// Handles a click on a power icon for the hero whose turn it is. It works only in the None
        /// state with a leader; otherwise a leader gets a "Not right now!" text effect. A hero
        /// without actions says one of three refusals, and a power with no charges is refused.
        /// Targeted powers enter targeting mode for the mouse-up handler to finish. Instant powers
        /// send a CastSpell packet in multiplayer and cast at once with no targets.
        /// </summary>
        public void UsePowerFromElement(ItemHolder itemHolder, UIElement iconClicked)
        {
            MapObject leader = AppData.Session.HeroTurnRef;
            var itemComponent = itemHolder.Object.GetComponent<ItemComponent>();
            var powerComponent = itemHolder.Object.GetComponent<SpecialPowerComponent>();

            if (AppData.Session.State == InGameStateId.None && leader != null)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);

                if(leader.ActionsRemaining <= 0)
                {
                    // Random.Next(0, 3) returns 0, 1 or 2, so each of the three refusal lines can
                    // be picked.
                    int rand = AppHelpers.Random.Next(0, 3);
                    if(rand == 0) ScriptComponent.CharacterTalk(leader, "I am done for this turn!");
                    else if(rand == 1) ScriptComponent.CharacterTalk(leader, "I can do only 1 action per turn!");
                    else if(rand == 2) ScriptComponent.CharacterTalk(leader, "I used my action for this turn!");
                    return;
                }
                else if(powerComponent != null && powerComponent.Charges <= 0)
                {
                    ScriptComponent.CharacterTalk(leader, "I already used this power once!");
                    return;
                }

                // If the power is missing or IsAbleToCastSpells fails, the click plays its sound
                // and nothing else happens.
                if (powerComponent != null && AppSupportFunctions.IsAbleToCastSpells(leader) && leader.ActionsRemaining > 0)
                {
                    if (powerComponent.Cast == SpellCastMethod.AcquireTarget)
                    {
                        // Starting a new targeting session discards picks left over from an
                        // earlier one.
                        IsSelectingSpellTarget = true;
                        SpellLookingForTarget = itemHolder;
                        TargetGroupSelections.Clear();
                        TargetMapObjectSelections.Clear();

                        CancelActionButton.Visibility = Visibility.Visible;
                        // Places the cancel button beside the clicked icon, which must be a
                        // Border. Its left margin is the icon's left minus 13 times the interface
                        // scale, and its bottom margin is -20 times that scale. At scale 2, an
                        // icon at 100 gives 74 and -40.
                        CancelActionButton.Margin = new Thickness(((Border)iconClicked).Margin.Left - 13 * AppConstants.InterfaceScaleFactor,0,0,-20 * AppConstants.InterfaceScaleFactor);
                        ScriptComponent.CharacterTalk(leader, "Select a target!");
                    }
                    else if (powerComponent.Cast == SpellCastMethod.Instant)
                    {
                        //Item Network Update
                        if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
                        {
                            // Finds the item's slot the same way as the targeted cast, defaulting
                            // to 0 when it is absent.
                            byte index = 0;
                            for (int i = 0; i < leader.Items.Count; i++)
                            {
                                if (leader.Items[i] == itemHolder)
                                {
                                    index = (byte)i;
                                    break;
                                }
                            }
                            AppData.NetworkScript.Writer.Begin(PacketId.CastSpell);
                            AppData.NetworkScript.Writer.Write(AppData.NetworkScript.MyPlayer.PlayerIndex);
                            AppData.NetworkScript.Writer.Write(leader.UniqueNetworkUid);
                            AppData.NetworkScript.Writer.Write(index);
                            // Instant casts use the targeted packet layout with a target count of
                            // zero and no coordinate pairs before the turn.
                            AppData.NetworkScript.Writer.Write((byte)0);
                            AppData.NetworkScript.Writer.Write(AppData.Session.Turn);
                            AppData.NetworkScript.Writer.End();
                            AppData.NetworkScript.Send();
                        }

                        AppFunctionsManager.CastSpell(leader, powerComponent, itemHolder, null);
                    }
                }
            }
            else if (leader != null)
            {
                MapControl.PlayNewTextEffect("Not right now!", leader.Position);
            }
        }

        /// <summary>
        /// Sets the quest flag and restarts its timer. Showing makes the border visible at zero
        /// opacity. Hiding changes only the flag and the timer, not the border's visibility here.
        /// </summary>
        public void ShowHideQuest(bool show)
        {
            IsQuestingVisible = show;
            QuestTimerVisible = 0;
            if (show)
            {
                App.Singleton.MainPage.GameControl.QuestBorder.Opacity = 0;
                App.Singleton.MainPage.GameControl.QuestBorder.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shared click handler for the in-game buttons, dispatched by comparing sender with each
        /// named control. Several separate if chains are checked in turn, but a sender matches at
        /// most one control, so one branch runs. All clicks are ignored while the black screen is
        /// visible with any opacity.
        /// </summary>
        public void OnButtonClick(object sender, RoutedEventArgs e)
        {
            if(App.Singleton.MainPage.BlackScreen.Opacity > 0 && App.Singleton.MainPage.BlackScreen.Visibility == Visibility.Visible) return;

            MapObject leader = null;
            if (AppData.Session != null) leader = AppData.Session.HeroTurnRef;

            if (sender == stoneHourglass)
            {
                // The hourglass ends the turn only in the None state. In multiplayer, the turn
                // must also belong to the local player and the hero must be purchased. Then the
                // turn ends locally and a PlayerEndTurn packet sends the player index, hero uid
                // and turn.
                if (AppData.Session.State == InGameStateId.None)
                {
                    if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
                    {
                        if (AppSupportFunctions.IsMultiplayerHeroTurnForPlayerIndex(AppData.NetworkScript.MyPlayer.PlayerIndex) && AppSupportFunctions.IsHeroPurchased(AppData.Session.HeroTurnRef.Id))
                        {
                            AppFunctionsManager.EndofTurn(0f);

                            AppData.NetworkScript.Writer.Begin(PacketId.PlayerEndTurn);
                            AppData.NetworkScript.Writer.Write(AppData.NetworkScript.MyPlayer.PlayerIndex);
                            AppData.NetworkScript.Writer.Write(AppData.Session.HeroTurnRef.UniqueNetworkUid);
                            AppData.NetworkScript.Writer.Write(AppData.Session.Turn);
                            AppData.NetworkScript.Writer.End();
                            AppData.NetworkScript.Send();
                        }
                    }
                    else
                    {
                        AppFunctionsManager.EndofTurn(0f);
                    }

                    // The tutorial hourglass flag is set on any hourglass click in the None state,
                    // even when the multiplayer checks block ending the turn.
                    if (AppData.Checkpoint != null) AppData.Checkpoint.TutorialHasClickedHourglass = true;
                }
            }
            
            if(sender == QuitToMenuButtonFromMultiplayer)
            {
                App.Singleton.MainPage.TurntoBlack(4);
                PresentationData.State = PresentationStateId.FadeoutLoadMenu;
            }

            if (sender == UnlockIAPButton)
            {

            }
            else if (sender == CancelIAPButton)
            {
                // Cancel only closes the purchase panel.
                HideIAP();
            }
            else if (sender == RestoreIAPButton)
            {
               
            }
            else if (sender == ConnectionMessageButton)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
                PresentationData.State = PresentationStateId.FadeoutLoadMenu;
                App.Singleton.MainPage.TurntoBlack(4);
            }
            else if(sender == ChatIcon)
            {
                // Opens the chat box empty and requests text input for it.
                MultiplayerSpeechText.Text = "";
                MultiplayerSpeechBorder.Visibility = Visibility.Visible;
                Application.Current.AcquiteTextBoxInputClick(MultiplayerSpeechBorder, null);
            }
            else if (sender == SelectHeroButton)
            {
                // Sends the index of the first highlighted hero in the panel. If none is
                // highlighted, no packet goes out.
                for (int i = 0; i < MultiplayerHeroPanel.Children.Count; i++)
                {
                    if (MultiplayerHeroPanel.Children[i].IsHighlighted)
                    {
                        AppData.NetworkScript.Writer.Begin(PacketId.SelectHero);
                        AppData.NetworkScript.Writer.Write(AppData.NetworkScript.MyPlayer.PlayerIndex);
                        AppData.NetworkScript.Writer.Write((byte)i);
                        AppData.NetworkScript.Writer.End();
                        AppData.NetworkScript.Send();
                        break;
                    }
                }
            }
            else if (sender == OpenEncyclopediaIcon)
            {
                IsEncyclopediaAnimating = false;

                // Scroll height is a base of 60 plus each visible entry's height plus 10. Two
                // visible entries of 100 and 50 give 60 + 110 + 60 = 230 before capping.
                MaxScrollHeight = 60f;
                for (int i = 0; i < StackedEncylcopediaCanvas.Children.Count; i++)
                {
                    if (StackedEncylcopediaCanvas.Children[i].Visibility == Visibility.Collapsed) continue;
                    MaxScrollHeight += ((FrameworkElement)StackedEncylcopediaCanvas.Children[i]).ActualHeight + 10f;
                }
                CapEncyclopediaScrollHeight();

                EncyclopediaAnimator.PlayToMax();
            }

            if (sender == CloseEncyclopediaButton)
            {
                IsEncyclopediaScrolling = false;
                EncyclopediaAnimator.PlayToMin();
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
            }

            if (sender == CancelActionButton)
            {
                // Leaves targeting mode and discards the picks without casting.
                IsSelectingSpellTarget = false;
                SpellLookingForTarget = null;
                TargetGroupSelections.Clear();
                TargetMapObjectSelections.Clear();
                CancelActionButton.Visibility = Visibility.Collapsed;
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);
            }

            if (sender == QuitToMenuButton)
            {
                PresentationData.State = PresentationStateId.FadeoutLoadMenu;
                App.Singleton.MainPage.TurntoBlack(4);
                AppAudio.PlaySfx(SoundId.InterfaceClick);

                // Leaving to the menu deletes the checkpoint's "_state" file.
                if (AppData.Checkpoint != null) CheckpointData.DeleteFile(AppData.Checkpoint.SaveFileName + "_state");
            }
            else if(sender == PlayAgainButton || sender == ReplayLevelButton)
            {
                // In multiplayer, Replay returns to the menu instead of reloading the level.
                if(AppData.Session.SessionModeId == GameSessionModeId.Multiplayer && sender == ReplayLevelButton)
                {
                    App.Singleton.MainPage.TurntoBlack(4);
                    PresentationData.State = PresentationStateId.FadeoutLoadMenu;
                    return;
                }

                AppAudio.PlaySfx(SoundId.InterfaceClick);
                App.Singleton.MainPage.TurntoBlack(4);

                if (AppData.Checkpoint != null)
                {
                    CheckpointData.DeleteFile(AppData.Checkpoint.SaveFileName + "_state");
                }

                // Replay reloads the same level. Play again continues with the after-village load.
                if(sender == ReplayLevelButton)
                {
                    PresentationData.State = PresentationStateId.FadeOutLoadGameReplay;
                }
                else
                {
                    PresentationData.State = PresentationStateId.FadeoutLoadGameFromAfterVillage;
                }
            }

            if (sender == TravelVillageTextButton)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClick);

                // The next adventure name comes from the current adventure XML. Multiplayer
                // ignores it and returns to the menu. In singleplayer, a missing name means the
                // game is finished and the completion cutscene plays.
                var nextAdventure = AppData.AdventureXml.GetValue("NextAdventure");

                if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
                {
                    App.Singleton.MainPage.TurntoBlack(4);
                    PresentationData.State = PresentationStateId.FadeoutLoadMenu;
                }
                else
                {
                    if (nextAdventure != null)
                    {
                        // The next adventure's file supplies its turn limit and hero list.
                        var xmlCheck = AppHelpers.LoadXmlFromPackagedContents("Content/Adventures/" + nextAdventure + ".xml");

                        if (AppData.Checkpoint != null)
                        {
                            // Moves the checkpoint to the next adventure: progress goes up by one,
                            // the map area is cleared, the turn resets, and the adventure score is
                            // added to the total before being zeroed. int.Parse throws if MaxTurns
                            // is not an integer string.
                            AppData.Checkpoint.ProgressMeter++;
                            AppData.Checkpoint.AdventureId = nextAdventure + ".xml";
                            AppData.Checkpoint.MapAreaId = string.Empty;
                            AppData.Session.Turn = 0;
                            AppData.Session.TotalScore += AppData.Session.Score;
                            AppData.Session.Score = 0;
                            AppData.Session.MaxTurns = int.Parse(xmlCheck.GetValue("MaxTurns"));
                            AppData.Session.LuckyStarsFound = 0;
                            AppData.Session.Azkallor.TimesIntervened = 0;

                            CheckpointData.DeleteFile(AppData.Checkpoint.SaveFileName + "_state");

                            //If new adventure features new heroes needed:
                            var characterNode = xmlCheck.GetFirstChildType("Characters");
                            string heroes = characterNode.GetValue("Ids");
                            // Hero ids may be separated by commas, spaces or both. "A, B" splits
                            // into "A" and "B".
                            string[] heroSplit = heroes.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                            List<MapObject> heroListUpdated = new List<MapObject>();
                            // Every current hero is restored to full Life, unhidden and revived,
                            // but only heroes listed in the next adventure are kept. With heroes
                            // A, B, C and ids "A,C", the new list is A and C. Listed heroes not
                            // already in HeroRefs are not added here.
                            for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
                            {
                                var hero = AppData.Session.HeroRefs[i];

                                hero.Health = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, hero);
                                hero.IsHidden = false;
                                hero.IsDead = false;

                                for (int x = 0; x < heroSplit.Length; x++)
                                {
                                    if (hero.Id == heroSplit[x])
                                    {
                                        heroListUpdated.Add(hero);
                                        break;
                                    }
                                }
                            }
                            AppData.Session.HeroRefs = heroListUpdated;

                            AppData.Checkpoint.IsInVillage = true;

                            // VisitVillage is read from the adventure just finished. Only the
                            // exact string "false" skips the village and loads the game directly.
                            // Any other value plays the village cutscene.
                            if (AppData.AdventureXml.GetValue("VisitVillage") == "false")
                            {
                                AppData.Checkpoint.IsInVillage = false;
                                App.Singleton.MainPage.TurntoBlack(4);
                                PresentationData.State = PresentationStateId.FadeoutLoadGame;
                            }
                            else
                            {
                                AppFunctionsManager.LoadCutscene(CutsceneId.Village);
                            }

                            // The saves run after the next screen is requested, so they store the
                            // progress, score and hero changes made above.
                            AppData.Checkpoint.SaveLiveDataToVariables(); //save before map load!
                            AppData.Checkpoint.SaveToDisk();

                            AppData.Checkpoint.SaveToDiskAfterVillage();
                        }
                        else
                        {
                            // Without a checkpoint, the next adventure is loaded straight from its
                            // XML file.
                            AppData.SelectedAdventureToPlay = nextAdventure + ".xml";

                            App.Singleton.MainPage.TurntoBlack(4);
                            PresentationData.State = PresentationStateId.FadeoutLoadXmlGame;
                        }
                    }
                    else
                    {
                        AppFunctionsManager.LoadCutscene(CutsceneId.GameCompleted);
                    }

                }
            }

            // A click on a hero panel entry highlights only that entry and fills the seven stat
            // bars from MultiplayerHeroDefs at the same index. Each bar is first set to gray, then
            // its first N cells turn green, where N is the matching stat. Attack 3 on a five-cell
            // bar gives three green and two gray. A stat must not exceed its bar's cell count.
            bool isHeroPanelButton = false;
            for (int i = 0; i < MultiplayerHeroPanel.Children.Count; i++)
            {
                if (MultiplayerHeroPanel.Children[i] == sender)
                {
                    isHeroPanelButton = true;
                    break;
                }
            }

            if (isHeroPanelButton)
            {
                for (int i = 0; i < MultiplayerHeroPanel.Children.Count; i++)
                {
                    MultiplayerHeroPanel.Children[i].IsHighlighted = false;
                    // Highlights are drawn in opaque green: alpha 255, red 0, green 255, blue 0.
                    MultiplayerHeroPanel.Children[i].HighlightedColor = Color.FromArgb(255, 0, 255, 0);
                    if (MultiplayerHeroPanel.Children[i] == sender)
                    {
                        MultiplayerHeroPanel.Children[i].IsHighlighted = true;

                        for (int x = 0; x < AttackPanel.Children.Count; x++) ((Border)AttackPanel.Children[x]).Background = GrayBrush;
                        for (int x = 0; x < MultiplayerHeroDefs[i].Attack; x++) ((Border)AttackPanel.Children[x]).Background =GreenBrush;

                        for (int x = 0; x < AccurancyPanel.Children.Count; x++) ((Border)AccurancyPanel.Children[x]).Background =GrayBrush;
                        for (int x = 0; x < MultiplayerHeroDefs[i].AttackPower; x++) ((Border)AccurancyPanel.Children[x]).Background =GreenBrush;

                        for (int x = 0; x < HealthPanel.Children.Count; x++) ((Border)HealthPanel.Children[x]).Background =GrayBrush;
                        for (int x = 0; x < MultiplayerHeroDefs[i].Life; x++) ((Border)HealthPanel.Children[x]).Background =GreenBrush;

                        for (int x = 0; x < MagicResistPanel.Children.Count; x++) ((Border)MagicResistPanel.Children[x]).Background =GrayBrush;
                        for (int x = 0; x < MultiplayerHeroDefs[i].Mind; x++) ((Border)MagicResistPanel.Children[x]).Background =GreenBrush;

                        for (int x = 0; x < MovementPanel.Children.Count; x++) ((Border)MovementPanel.Children[x]).Background =GrayBrush;
                        for (int x = 0; x < MultiplayerHeroDefs[i].Movement; x++) ((Border)MovementPanel.Children[x]).Background =GreenBrush;

                        for (int x = 0; x < DefencePanel.Children.Count; x++) ((Border)DefencePanel.Children[x]).Background =GrayBrush;
                        for (int x = 0; x < MultiplayerHeroDefs[i].Defense; x++) ((Border)DefencePanel.Children[x]).Background = GreenBrush;

                        for (int x = 0; x < ToDefendPanel.Children.Count; x++) ((Border)ToDefendPanel.Children[x]).Background = GrayBrush;
                        for (int x = 0; x < MultiplayerHeroDefs[i].DefensePower; x++) ((Border)ToDefendPanel.Children[x]).Background = GreenBrush;
                    }
                }
            }

            if (sender == CloseHowToPlayTextButton)
            {
                HowToPlayGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void ToggleActiveInterface(GameInterfaceId id)
        {
            switch (id)
            {
                case GameInterfaceId.None:
                    break;
            }
        }

        private void ReturnToVillage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Leaves map viewing by clearing the shared flag.
            AppData.IsViewingMap = false;
        }

        private void SetupPartyReadyText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Confirming the party hands off to leaving the tavern and starting the adventure.
            AppFunctionsManager.LeaveTavernAndStartAdventure();
        }

        private void CloseShopButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing the shop ends the current turn holder's interaction.
            AppFunctionsManager.StopInteracting(AppData.Session.HeroTurnRef);
        }

        /// <summary>
        /// Returns the control to its starting look: hides overlays and panels, clears targeting,
        /// quest and tutorial flags, and resets encyclopedia scrolling. Each animator's LerpValue
        /// is set to the end it then plays toward, so it starts there. AnimatorLoop rests at its
        /// maximum and the others at their minimum.
        /// </summary>
        public void Reset()
        {
            AlreadySelectedText.Visibility = Visibility.Collapsed;
            MultiplayerSpeechPanel.Visibility = Visibility.Collapsed;
            XboxContinue.Opacity = 0;
            XboxContinue.Visibility = Visibility.Collapsed;
            WhiteGloveHelper.Visibility = Visibility.Collapsed;
            MapControl.GridHighlight.Visibility = Visibility.Collapsed;
            MultiplayerSpeechBorder.Visibility = Visibility.Collapsed;
            IsQuestingVisible = false;
            QuestBorder.Visibility = Visibility.Collapsed;
            HasTriggerredClickHourglass = false;
            IsSelectingSpellTarget = false;
            LastTurnDetected = 0;
            CancelActionButton.Visibility = Visibility.Collapsed;
            EnemyTurnBorder.Visibility = Visibility.Collapsed;
            EnemyTurnBackground.Visibility = Visibility.Collapsed;
            HowToPlayGrid.Visibility = Visibility.Collapsed;
            LastMapObjectCheckForWalking = null;
            VictoryScreen.Visibility = Visibility.Collapsed;
            LerpFactorCooldownForScrollingTutorial = 0;
            // Scroll value and last height both restart at 30 before the height is capped.
            EncyclopediaScrollValue = 30f;
            LastScrollValueHeight = 30f;
            IsEncyclopediaScrolling = false;
            CapEncyclopediaScrollHeight();
            EncyclopediaArrow.Visibility = Visibility.Collapsed;
            LerpFactorForScrollingTutorial = 0;

            ShowHideQuest(false);

            IAPAnimator.LerpValue = 0;
            IAPAnimator.PlayToMin();
            AnimatorLoop.LerpValue = 1;
            AnimatorLoop.PlayToMax();
            CharacterSelectAnimator.LerpValue = 0;
            CharacterSelectAnimator.PlayToMin();
            EncyclopediaAnimator.LerpValue = 0;
            EncyclopediaAnimator.PlayToMin();
            CapEncyclopediaScrollHeight();
        }

        private void EditorButton_Click(object sender, MouseButtonEventArgs e)
        {
            // Opening the editor is delegated to the functions manager.
            AppFunctionsManager.LoadEditor();
        }

        private void DiceRollerBackdrop_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the dice backdrop rolls using the current DiceRollStringIndex.
            AppFunctionsManager.DiceRoll(DiceRollStringIndex);
        }

    }
}
