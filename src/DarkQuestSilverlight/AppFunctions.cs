/*
 * Handles game actions and drives the in-game state machine of a turn-based dungeon game. Most
 * public methods share one handler signature: they take an input Variables bag and a result code,
 * read their arguments from numbered slots, and act on the global AppData session, usually by
 * changing AppData.Session.State or calling AppSupportFunctions. UpdateGameState takes the frame's
 * elapsed time and a running total; it detects state changes through LastState and
 * LastTimeStateChanged, then runs one case of a large switch that waits, animates or decides, and
 * sets the next state. LoadXmlGame, ReturnLastCheckpoint and LoadGame's non-village path set
 * LoadCheckpoint, and that case builds the map and heroes once the black screen is fully opaque.
 * ComputeHeroVisibility uses static scratch arrays that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using DarkQuestSilverlight.Controls;

namespace DarkQuestSilverlight
{
    //--------------------------------------------------
    // Original custom app functions
    //--------------------------------------------------
    
    public class AppFunctions
    {
        /// <summary>
        /// Scratch buffer for ComputeHeroVisibility with one entry per tile of the area being
        /// processed. It holds the hero whose sight line first discovered that tile during the
        /// current call. It is static, so all instances share it; it is reallocated together with
        /// the two bool arrays whenever the area's tile count differs, and cleared at the start of
        /// every call.
        /// </summary>
        private static MapObject[] computeVisExploredBy;
        /// <summary>
        /// Per-tile flag for one ComputeHeroVisibility call, set for tiles that were undiscovered
        /// before the call and were reached by a sight line. Only these tiles wake monsters and
        /// raise OnExplored at the end of the call.
        /// </summary>
        private static bool[] computeVisNewTilesVisible;
        /// <summary>
        /// Per-tile sight blocker map for the current ComputeHeroVisibility call. It is true where
        /// a sight-blocking object covers the tile or the tile has no objects at all. A sight line
        /// marks the first true tile it reaches and stops there.
        /// </summary>
        private static bool[] computeVisTileSightStatus;
        /// <summary>
        /// Running total time (the elapsedTimeStart argument) at which UpdateGameState last saw
        /// AppData.Session.State change. Timed cases subtract it from the current total to measure
        /// how long the session has been in the current state.
        /// </summary>
        private float LastTimeStateChanged;
        /// <summary>
        /// State seen on the previous UpdateGameState pass. A difference from the current state
        /// marks the first pass in a state. Some cases overwrite it on purpose so that the next
        /// pass treats the state as newly entered.
        /// </summary>
        private InGameStateId LastState;
        /// <summary>
        /// Accumulator used only by the FinalBossDefeated case. It is reset when the state is
        /// entered, then counts elapsed seconds and triggers one monster kill every 0.35 seconds.
        /// </summary>
        private float StateTimerHelper;

        /// <summary>
        /// Starts a multiplayer-style session. It builds a fresh GameSession, seeds its random
        /// generators, creates one hero per connected player up to three, loads the team templates
        /// and binds each network player to the hero at the same index. The state becomes
        /// LoadCheckpoint, so UpdateGameState builds the map from SelectedAdventureToPlay.
        /// AppData.Checkpoint is not touched here, so if one is set, its adventure and area take
        /// priority there.
        /// </summary>
        public void LoadXmlGame( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            // The out parameters must be assigned before the method can return. The handlers here
            // start with this null/Unknown pair, and only some overwrite it with a real result.
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            AppData.Session = new GameSession();
            // The session mode comes from the caller's Variables. It decides below how the random
            // generators are seeded, and UpdateGameState later branches on it for pausing, camera,
            // buttons and network messages.
            AppData.Session.SessionModeId = variablesInput.SessionId;
            AppData.SelectedAdventureToPlay = "DefaultMultiplayerAdventure.xml";
            AppData.Session.AllowChangeCharacter = true;
            if(AppData.Session.SessionModeId == GameSessionModeId.Singleplayer)
            {
                // Masking Ticks with 0x7FFFFFFF keeps the low 31 bits, so the cast to int is never
                // negative; for example, ticks ending in 0x80000005 give 5. Both generators are
                // seeded from the clock, read once for each.
                AppData.Session.Random = new CustomRandom( ( int )( DateTime.Now.Ticks & 0x7FFFFFFF ) );
                AppData.Session.LevelGeneratorRandom = new CustomRandom( ( int )( DateTime.Now.Ticks & 0x7FFFFFFF ) );
            }
            else
            {
                // In multiplayer the seeds come from values held by the network script instead of
                // the clock: one for the session generator and one for the level generator.
                AppData.Session.Random = new CustomRandom(AppData.NetworkScript.RandomGeneratorId);
                AppData.Session.LevelGeneratorRandom = new CustomRandom(AppData.NetworkScript.LevelGeneratorId);
            }

            // Static counter on GameSession. Creating a new session above does not reset it, so it
            // is set back to 1 here before the multiplayer heroes are created.
            GameSession.UniqueMultiplayerUidCounter = 1;

            // The number of heroes follows the player count: one player gets only Barbarian, two
            // add Wizard, and three or more add DwarfHero, so there are never more than three
            // heroes. This order is the hero index used for player binding at the end of the
            // method.
            AppData.Session.HeroRefs.Add( AppSupportFunctions.CreateMultiplayerCharacter( "Barbarian" ) );            
            if( AppData.NetworkScript.Players.Count >= 2 )
            {
                AppData.Session.HeroRefs.Add( AppSupportFunctions.CreateMultiplayerCharacter( "Wizard" ) );
            }
            if( AppData.NetworkScript.Players.Count >= 3 )
            {
                AppData.Session.HeroRefs.Add( AppSupportFunctions.CreateMultiplayerCharacter( "DwarfHero" ) );
            }

            // The app state switches to Game, which is the only app state in which UpdateGameState
            // processes the session.
            AppData.State = AppState.Game;

            // The LoadCheckpoint case does nothing until the black screen's opacity reaches 1, so
            // the map is actually built on a later pass.
            AppData.Session.State = InGameStateId.LoadCheckpoint;

            //load music
            AppAudio.PlayMusicTrack( AmbientMusicId.RandomDungeonAmbient );

            //create teams groups as reputation struct
            List<XmlData> teamSets = AppData.Templates.FindAllTypes( "Team" );
            // One Team is created per template of type Team and filled from that template's
            // values. The array length equals the number of templates found, so zero templates
            // give an empty array.
            AppData.Session.Teams = new Team[ teamSets.Count ];
            for( int i = 0; i < teamSets.Count; ++i )
            {
                AppData.Session.Teams[ i ] = new Team();
                AppData.Templates.SetTemplateValuesOnObject( AppData.Session.Teams[ i ], teamSets[ i ] );
            }
            
            // Binds each network player to the hero at the same index: player 0 to Barbarian, 1 to
            // Wizard, 2 to DwarfHero. The loop runs over heroes, so players beyond the third get
            // no MapObject here.
            for( int i = 0; i < AppData.Session.HeroRefs.Count; ++ i )            
                AppData.NetworkScript.Players[i].MapObject = AppData.Session.HeroRefs[i];
        }

        /// <summary>
        /// Starts a new session from the expansion-pack checkpoint data. It recreates every stored
        /// hero alive, visible and at full Life, rebuilds each hero's items from the stored ids,
        /// slot indices, counts and slots, copies party gold and level score, and then sends the
        /// player to the village cutscene instead of a map.
        /// </summary>
        public void LoadExpansionPackGame( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            AppData.Session = new GameSession();
            for( int i = 0; i < AppData.CheckpointExpansionPack.Heroes.Count; ++i )
            {
                MapObject desc = AppSupportFunctions.CreateHeroCharacter( AppData.CheckpointExpansionPack.Heroes[i].Id );
                AppData.Session.HeroRefs.Add( desc );
                // Stored death and hidden states are not used here. Heroes always return alive,
                // visible and with health equal to their computed Life attribute.
                desc.IsDead = false;
                desc.IsHidden = false;
                desc.Health = AppSupportFunctions.GetAttributeValueFromMapObject( AttributeId.Life, desc );
                // Items are cleared before the stored ones are recreated. The hero then ends up
                // with exactly the stored set, not that set on top of whatever CreateHeroCharacter
                // gave it.
                desc.Items.Clear();
                for( int j = 0; j < AppData.CheckpointExpansionPack.Heroes[i].Items.Count; ++j )
                {
                    // The holder created for the hero is not added to desc.Items by this code.
                    // Only its index, stack count and equipped slot are set after creation.
                    ItemHolder tempItem = AppSupportFunctions.CreateHolderPower( AppData.CheckpointExpansionPack.Heroes[i].Items[j].Id, desc );
                    tempItem.Index = AppData.CheckpointExpansionPack.Heroes[i].Items[j].SlotIndex;
                    tempItem.Stack = AppData.CheckpointExpansionPack.Heroes[i].Items[j].Count;
                    tempItem.Slot = AppData.CheckpointExpansionPack.Heroes[i].Items[j].Slot;
                }
            }
            // Gold and score are read as integer entries keyed by
            // CheckpointExpansionPackDataIntId.
            AppData.Session.PartyGold = AppData.CheckpointExpansionPack.GetInt( CheckpointExpansionPackDataIntId.Gold );
            AppData.Session.TotalScore = AppData.CheckpointExpansionPack.GetInt( CheckpointExpansionPackDataIntId.LevelScore );

            //redirect to village
            AppData.State = AppState.Cutscene;
            // The cutscene id is cleared to None and the app put in the Cutscene state before the
            // village cutscene is requested through AppFunctionsManager.
            AppData.Cutscene = CutsceneId.None;
            
            AppFunctionsManager.LoadCutscene( CutsceneId.Village );
        }

        /// <summary>
        /// Starts a singleplayer session from AppData.Checkpoint, and first creates and saves a
        /// demo checkpoint when none exists. A checkpoint in the village rebuilds the stored
        /// heroes, gold and score and opens the village cutscene. Otherwise the state becomes
        /// LoadCheckpoint, so UpdateGameState builds the map. In both cases team templates are
        /// loaded, and the Barbarian, if present, becomes leader.
        /// </summary>
        public void LoadGame( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            
            AppData.Session = new GameSession();
            // Both generators are seeded from the clock with the sign bit masked off, as in
            // LoadXmlGame's singleplayer branch; this method never uses network seeds.
            AppData.Session.Random = new CustomRandom( (int)(DateTime.Now.Ticks & 0x7FFFFFFF) );
            AppData.Session.LevelGeneratorRandom = new CustomRandom( (int)(DateTime.Now.Ticks & 0x7FFFFFFF) );
            
            bool createCheckpoint = true;
            if( AppData.Checkpoint != null )
            {
                //don't overwrite the checkpoint, since this is part of an adventure
                createCheckpoint = false;
            }
            else
            {
                // A fresh checkpoint targets DemoAdventure.xml with an empty map area id, which
                // the LoadCheckpoint case later resolves to the map's first area. Its save file
                // name is taken from AppData.CheckpointNewSave.
                AppData.Checkpoint = new CheckpointData();
                AppData.Checkpoint.SaveFileName = AppData.CheckpointNewSave;
                AppData.Checkpoint.AdventureId = "DemoAdventure.xml";
                XmlData adventureXml = AppHelpers.LoadXmlFromPackagedContents( "Content/Adventures/" + AppData.Checkpoint.AdventureId );
                
                // The starting party of a new checkpoint is a single Barbarian, created holding
                // spellElixirLife.
                MapObject descwiz = AppSupportFunctions.CreateHeroCharacter( "Barbarian" );
                ItemHolder power = AppSupportFunctions.CreateHolderPower( "spellElixirLife", descwiz );

                AppData.Session.HeroRefs.Add( descwiz );
                
                AppData.Checkpoint.MapAreaId = string.Empty;
                AppData.AdventureXml = adventureXml;
                AppData.Checkpoint.Turn = 0;
                // MaxTurns is copied from the brand-new session, so it is GameSession's initial
                // value. The adventure's own MaxTurns value is applied later by LoadCheckpoint
                // from the XML.
                AppData.Checkpoint.MaxTurns = AppData.Session.MaxTurns;

                // The live session data is pushed into the checkpoint's variables first. The
                // checkpoint is then written through both SaveToDisk and SaveToDiskAfterVillage.
                AppData.Checkpoint.SaveLiveDataToVariables();
                AppData.Checkpoint.SaveToDisk();
                AppData.Checkpoint.SaveToDiskAfterVillage();
            }
            
            // IsInVillage decides the route. When true, the party is rebuilt here from the
            // checkpoint and the village cutscene plays. When false, the party is left to
            // LoadCheckpoint, which recreates the heroes from the same checkpoint data.
            if( AppData.Checkpoint.IsInVillage )
            {
                //restore checkpoint recruits
                for( int i = 0; i < AppData.Checkpoint.Heroes.Count; ++i )
                {
                    // Unlike LoadExpansionPackGame, death, hidden state and health are restored
                    // exactly as stored, so a hero that was dead stays dead in the village.
                    MapObject desc = AppSupportFunctions.CreateHeroCharacter( AppData.Checkpoint.Heroes[i].Id );
                    AppData.Session.HeroRefs.Add( desc );
                    desc.IsDead = AppData.Checkpoint.Heroes[i].IsDead;
                    desc.IsHidden = AppData.Checkpoint.Heroes[i].IsHidden;
                    desc.Health = AppData.Checkpoint.Heroes[i].Health;
                    desc.Items.Clear();
                    for( int j = 0; j < AppData.Checkpoint.Heroes[i].Items.Count; ++j )
                    {
                        ItemHolder tempItem = AppSupportFunctions.CreateHolderPower( AppData.Checkpoint.Heroes[i].Items[j].Id, desc );
                        tempItem.Index = AppData.Checkpoint.Heroes[i].Items[j].SlotIndex;
                        tempItem.Stack = AppData.Checkpoint.Heroes[i].Items[j].Count;
                        tempItem.Slot = AppData.Checkpoint.Heroes[i].Items[j].Slot;
                    }
                }
                AppData.Session.PartyGold = AppData.Checkpoint.Gold;
                AppData.Session.TotalScore = AppData.Checkpoint.Score;

                //redirect to village
                AppData.State = AppState.Cutscene;
                AppData.Cutscene = CutsceneId.None;

                // The village cutscene is requested after the app state is set to Cutscene and the
                // cutscene id cleared, the same order LoadExpansionPackGame uses.
                AppFunctionsManager.LoadCutscene( CutsceneId.Village );
            }
            else
            {
                // Outside the village, only the states and music are set now; the LoadCheckpoint
                // case builds the map on a later pass, once the black screen is fully opaque.
                AppData.State = AppState.Game;

                AppData.Session.State = InGameStateId.LoadCheckpoint;

                //load music
                AppAudio.PlayMusicTrack( AmbientMusicId.RandomDungeonAmbient );
            }
            
            // Bool2 marks a replay. LoadCheckpoint reads IsReplayingGame and gives each hero it
            // rebuilds from checkpoint data one extra health point.
            AppData.Session.IsReplayingGame = variablesInput.Bool2;

            //create teams groups as reputation struct
            List<XmlData> teamSets = AppData.Templates.FindAllTypes( "Team" );
            AppData.Session.Teams = new Team[ teamSets.Count ];
            for( int i = 0; i < teamSets.Count; ++i )
            {
                AppData.Session.Teams[ i ] = new Team();
                AppData.Templates.SetTemplateValuesOnObject( AppData.Session.Teams[ i ], teamSets[ i ] );
            }
            
            // The first hero with id Barbarian becomes leader. If HeroRefs holds no Barbarian,
            // LeaderHeroRef keeps the new session's value. LoadCheckpoint reassigns the leader
            // anyway when it runs.
            for( int i = 0; i < AppData.Session.HeroRefs.Count; ++ i )
            {
                if( AppData.Session.HeroRefs[i].Id == "Barbarian" )
                {
                    AppData.Session.LeaderHeroRef = AppData.Session.HeroRefs[i ];
                    break;
                }
            }
        }

        /// <summary>
        /// Restores the hero passed in ObjectSlot1 to full health, which is the value of its Life
        /// attribute. Items, gold and all other state stay as they are.
        /// </summary>
        public void TavernRest( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            
            MapObject character = ( MapObject )variablesInput.ObjectSlot1;

            character.Health = AppSupportFunctions.GetAttributeValueFromMapObject( AttributeId.Life, character );
        }

        public void LeaveTavernAndStartAdventure( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
        }

        /// <summary>
        /// Shows the cutscene whose id arrives in Byte1. It ends any running conversation and the
        /// night/day effect, calls TurntoWhite, starts the text or music of the chosen scene, and
        /// switches the app to the Cutscene state with the loading screen hidden. Ids not listed
        /// below get only the common setup.
        /// </summary>
        public void LoadCutscene( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            App.Singleton.MainPage.CutsceneControl.EndConversation();
            App.Singleton.MainPage.CutsceneControl.IsPlayingNightDayEffect = false;

            AppData.Cutscene = ( CutsceneId )variablesInput.Byte1;

            // TurntoWhite is called with 1.0 for every cutscene. The village, FreeVersionCompleted
            // and GameCompleted branches call it a second time with 0.6 or 0.2.
            App.Singleton.MainPage.TurntoWhite( 1.0f );
            if( AppData.Cutscene == CutsceneId.Village )
            {
                App.Singleton.MainPage.TurntoWhite( 0.6f );
                App.Singleton.MainPage.CutsceneControl.EndConversation();
                App.Singleton.MainPage.CutsceneControl.VillageNPCTalk( DarkQuestSilverlight.Controls.VillageNpcConversationId.Oldman, "Welcome to our humble village my friends!" );
                AppAudio.PlayMusicTrack( AmbientMusicId.Town );
            }
            else if( AppData.Cutscene == CutsceneId.AfterLongDayInDungeons )
            {
                App.Singleton.MainPage.CutsceneControl.TextTyper.Start( "After a long day in the dungeons, you return to the village to rest...");
            }
            else if( AppData.Cutscene == CutsceneId.FreeVersionCompleted )
            {
                AppAudio.PlayMusicTrack( AmbientMusicId.Theme );
                App.Singleton.MainPage.TurntoWhite( 0.2f );
                App.Singleton.MainPage.CutsceneControl.TextTyper.Start( "In the full version of the game, continue your epic journey into the depths of the dungeons where you will face monstrous enemies and evil creatures on your ultimate quest to save the village of darkwood from the minions of the evil sorcerer!", 0.06f );
            }
            else if( AppData.Cutscene == CutsceneId.GameCompleted )
            {
                App.Singleton.MainPage.TurntoWhite( 0.2f );
                AppAudio.PlayMusicTrack( AmbientMusicId.Theme );

                // GameCompleted resets the end-of-game scroll: it is placed at (0, 150) on its
                // canvas, made fully opaque with zero acceleration, and the thank-you element is
                // hidden. This leaves the scroll ready for the cutscene control to animate.
                Canvas.SetLeft( App.Singleton.MainPage.CutsceneControl.ScrollFinishedGame, 0.0f );
                Canvas.SetTop( App.Singleton.MainPage.CutsceneControl.ScrollFinishedGame, 150.0f );
                App.Singleton.MainPage.CutsceneControl.GameComplatedAcceleration = 0.0f;
                App.Singleton.MainPage.CutsceneControl.ThankyouPlaying.Opacity = 0.0f;
                App.Singleton.MainPage.CutsceneControl.ScrollFinishedGame.Opacity = 1.0f;
            }

            AppData.State = AppState.Cutscene;
            App.Singleton.MainPage.LoadingScreenIsVisible = false;

            // A forced garbage collection after the scene switch; LoadMainMenu and the
            // LoadCheckpoint case do the same after their own switches.
            GC.Collect();
        }

        public void LoadEditor( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            AppData.State = AppState.Editor;
        }

        /// <summary>
        /// Returns to the main menu. It refreshes the save slot menu, plays the theme music, hides
        /// the online connection status screen and calls Disconnect on the network script
        /// unconditionally.
        /// </summary>
        public void LoadMainMenu( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            
            AppData.State = AppState.MainMenu;

            App.Singleton.MainPage.MainMenuControl.UpdateSlotMenu();

            AppAudio.PlayMusicTrack( AmbientMusicId.Theme );

            App.Singleton.MainPage.MainMenuControl.OnlineConnectionStatusScreen.Visibility = Visibility.Collapsed;

            AppData.NetworkScript.Disconnect();

            GC.Collect();
        }

        /// <summary>
        /// Restarts the current map from the checkpoint by switching to LoadCheckpoint with the
        /// black screen visible at full opacity. The LoadCheckpoint case only proceeds once that
        /// opacity is at least 1, so setting it directly lets the rebuild start on the next update.
        /// </summary>
        public void ReturnLastCheckpoint( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            
            AppData.State = AppState.Game;
            AppData.Session.State = InGameStateId.LoadCheckpoint;

            //fade in message
            App.Singleton.MainPage.BlackScreen.Visibility = Visibility.Visible;
            App.Singleton.MainPage.BlackScreen.Opacity = 1.0f;
         }

        public void LoadSplash( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            AppData.State = AppState.Splash;
        }
        
        public void LoadMatchmaker( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
        }

        /// <summary>
        /// Creates a map object from the template id in StringSlot1, in the area from ObjectSlot2,
        /// at GridCellSlot1. The object is returned in ObjectSlot1 of a new Variables with the
        /// result Succesfull.
        /// </summary>
        public void CreateMapObjectFromTemplate( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject desc = AppSupportFunctions.CreateMapObjectFromTemplate( variablesInput.StringSlot1, ( MapArea )variablesInput.ObjectSlot2, variablesInput.GridCellSlot1 );
            variablesOutput = Variables.Create();
            variablesOutput.ObjectSlot1 = desc;
            resultOutput = FunctionResultId.Succesfull;
        }

        public void DialogActivated( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject sender = ( MapObject )variablesInput.ObjectSlot1;
            MapObject activator = ( MapObject )variablesInput.ObjectSlot2;
        }

        /// <summary>
        /// Shows the fixed line "Stay awhile and listen!" as floating text at the sender's
        /// position.
        /// </summary>
        public void InteractWithNpc( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject sender = ( MapObject )variablesInput.ObjectSlot1;
            MapObject activator = ( MapObject )variablesInput.ObjectSlot2;
            NpcInteractionId action = ( NpcInteractionId )variablesInput.Byte1;

            App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect( string.Format( "Stay awhile and listen!" ), sender.Position );
        }

        public void PrepareToPlay( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
        }
        #region Game Behaviors

        /// <summary>
        /// Forces the current hero's turn to end by zeroing its actions and moves and handing it to
        /// CharacterHasMadeHisMove. A null or non-MapObject slot, or any character other than
        /// AppData.Session.HeroTurnRef, is ignored.
        /// </summary>
        public void CompleteCharacterTurn( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject character = variablesInput.ObjectSlot1 as MapObject;
            if( character == null )
                return;

            //only allow the current unit turn to have its turn forced completed for safety against hacking
            if( character != AppData.Session.HeroTurnRef )
                return;
            // Both counters are zeroed before the call, so CharacterHasMadeHisMove sees a hero
            // with nothing left to do.
            character.ActionsRemaining = 0;
            character.MovesRemaining = 0;

            AppSupportFunctions.CharacterHasMadeHisMove( character );
        }

        /// <summary>
        /// Removes every map object whose Position equals the given cell from the area's MapObjects
        /// list and clears its MapAreaRef.
        /// </summary>
        public void ClearTile( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            GridCell position = variablesInput.GridCellSlot1;
            MapArea area = ( MapArea )variablesInput.ObjectSlot1;
            // Matches are collected first and removed in a second pass. Removing from
            // area.MapObjects inside the index loop would skip the element that follows each
            // removal.
            List<MapObject> list = new List<MapObject>();

            for( int i = 0; i < area.MapObjects.Count; ++i )
            {
                // Only Position is compared, so an object covering several cells is matched only
                // through its Position cell, not through the other cells its Size covers. Unlike
                // DestroyMapObject, this method does not touch area.Tiles.
                if( area.MapObjects[ i ].Position == position )
                {
                    list.Add( area.MapObjects[ i ] );
                }
            }

            for( int i = 0; i < list.Count; ++i )
            {
                area.MapObjects.Remove( list[i] );
                list[ i ].MapAreaRef = null;
            }
        }

        /// <summary>
        /// Moves a hero object to another map area. It is removed from its current area's
        /// MapObjects, its MapAreaRef is repointed, and it is appended to the destination. If the
        /// destination has stairs linking to its own id, the hero is placed on them. Hero
        /// visibility is then recomputed for the destination.
        /// </summary>
        public void TransferHeroFromMapToAnother( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject hero = ( MapObject )variablesInput.ObjectSlot1;
            MapArea forceAreaDestination = ( MapArea )variablesInput.ObjectSlot2;
            // When ObjectSlot2 is null, the destination is read from the chained Variables in
            // NextVariables instead.
            if( forceAreaDestination == null )
            {
                forceAreaDestination = ( MapArea )variablesInput.NextVariables.ObjectSlot1;
            }

            // remove from current map
            hero.MapAreaRef.MapObjects.Remove( hero );

            //add to destination location
            hero.MapAreaRef = forceAreaDestination;

            //add to the new map
            forceAreaDestination.MapObjects.Add( hero );

            //lets assume teleporting into a teleport destination
            for( int i = 0; i < forceAreaDestination.MapObjects.Count; ++i )
            {
                // Only stairs whose MapLink equals the destination's own Id qualify, and the first
                // one found wins. If there are none, the hero keeps the Position it had in the old
                // area.
                if( forceAreaDestination.MapObjects[ i ].Type == MapObjectType.Stairs
                 && forceAreaDestination.MapObjects[ i ].MapLink == forceAreaDestination.Id )
                {
                    hero.Position = forceAreaDestination.MapObjects[ i ].Position;
                    hero.SetVisualPositionFromGridPosition();
                    break;
                }
            }

            // Visibility is recomputed for the destination, so newly seen tiles there are revealed
            // and sleeping monsters in them can wake.
            AppFunctionsManager.ComputeHeroVisibility( forceAreaDestination );
        }

        /// <summary>
        /// Resolves a skull roll. With a Custom intervention, the pending script receives
        /// SkullRollCompleted and is dropped. Otherwise a random entry of the intervention table
        /// becomes the intervention, or None when the table is empty. A gold amount is rolled in
        /// every case, and the state moves to the results state that UpdateGameState handles.
        /// </summary>
        public void RollSkull( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            if( AppData.Session.Azkallor.InterventionId == AzkallorInterventionId.Custom )
            {
                if( AppData.Session.Data.Script != null )
                {
                    AppData.Session.Data.Script.RaiseEvent( AdvancedScriptEventId.SkullRollCompleted );
                    // The script is cleared after raising, so the event is delivered only once; a
                    // later RollSkull in Custom mode finds it null and raises nothing.
                    AppData.Session.Data.Script = null;
                }
            }
            else if( AppData.Session.Azkallor.IntervetionTable.Count > 0 )
            {
                // IntervetionTable is indexed with a session draw of Next(0, Count), so the choice
                // advances the same random sequence as other game rolls.
                AppData.Session.Azkallor.InterventionId = AppData.Session.Azkallor.IntervetionTable[ AppData.Session.Random.Next( 0, AppData.Session.Azkallor.IntervetionTable.Count ) ];
            }
            else
            {
                AppData.Session.Azkallor.InterventionId = AzkallorInterventionId.None;
            }

            // Worked example: a draw of 2 gives 2 * 10 + 10 = 30 gold. The LoseGold intervention
            // uses this amount when the results are processed.
            AppData.Session.Azkallor.GoldChange = AppData.Session.Random.Next( 1, 4 ) * 10 + 10;

            // A roll made in RollSkullEvent resolves through RollSkullEventCompleted, which runs
            // the pickup script 0.25 s later. Any other state goes to
            // AzkallorInterventionRollSkullProccessingResults, whose case applies the intervention
            // after 2 seconds.
            if( AppData.Session.State == InGameStateId.RollSkullEvent )
                AppData.Session.State = InGameStateId.RollSkullEventCompleted;
            else
                AppData.Session.State = InGameStateId.AzkallorInterventionRollSkullProccessingResults;
            AppAudio.PlaySfx( SoundId.SkullClick );
        }

        public void DeactivateSkill( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
        }

        /// <summary>
        /// Melts down every item the character holds in the Blacksmith slot and forges one new
        /// random item. The positive attribute values of the melted items form a bonus pool that
        /// caps the new item's bonuses. The new item goes to the first free inventory index from 0
        /// to 5.
        /// </summary>
        public void CraftItem( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject character = ( MapObject )variablesInput.ObjectSlot1;

            //search for the blacksmith held items
            List<ItemHolder> itemsInBlacksmith = new List<ItemHolder>();
            // Blacksmith items are collected first and removed in a second loop, so the
            // character's list is never changed while it is being indexed.
            for( int i = 0; i < character.Items.Count; ++i )
            {
                if( character.Items[i].Slot == EquipedSlot.Blacksmith )
                {
                    itemsInBlacksmith.Add( character.Items[ i ] );
                }
            }

            //remove these items and add up the total gold cost
            int bonusAdditive = 0;
            for( int i = 0; i < itemsInBlacksmith.Count; ++i ) 
            {
                character.Items.Remove( itemsInBlacksmith[ i ] );
                ItemComponent itemComp = itemsInBlacksmith[ i ].Object.GetComponent<ItemComponent>();

                for( int j = 0; j < itemComp.Attributes.Length; ++j )
                {
                    ValueModifier mod = itemComp.Attributes[ j ];
                    // Only positive modifiers feed the pool; negative ones neither add nor
                    // subtract. Example: melting items with +3, -1 and +4 gives a pool of 7.
                    if( mod.Value > 0 )
                    {
                        bonusAdditive += mod.Value;
                    }
                }
            }
            
            // Durability, slot, attribute count and bonuses are all drawn from the session
            // generator, so crafting advances the same random sequence as the other game rolls.
            CustomRandom rnd = AppData.Session.Random;
            GameObject newItem = new GameObject();
            ItemComponent newItemComp = newItem.AddComponent<ItemComponent>();

            //generate item stats
            newItemComp.Durability = rnd.Next( 20, 50 );
            // The slot is a random integer from Next(1, 10) cast to ItemSlot. The first name, the
            // slot's enum name, is replaced by the "Crafted Item +N" name below.
            newItemComp.Slot = ( ItemSlot )rnd.Next( 1, 10 );
            newItem.Image = "../Content/Icons/gold.png";
            newItemComp.Name = newItemComp.Slot.ToString();
            newItemComp.Id = "CraftedItem";

            // At most the drawn number of attributes is created, and the loop stops as soon as the
            // pool reaches zero. Each bonus is a Next(1, 6) draw capped by what is left in the
            // pool.
            int attributes = rnd.Next( 1, 9 );
            int totalBonus = 0;
            int totalPenalty = 0;
            for( int i = 0; i < attributes; ++i )
            {
                int bonus = rnd.Next( 1, 6 );
                // Worked example with a pool of 7: draws of 3 and then 5 give bonuses 3 and 4
                // (capped), the pool reaches 0 and the loop breaks. totalBonus is 7, and
                // totalPenalty, which counts the attributes created, is 2. With an empty pool, the
                // first bonus is capped to 0 and the loop stops after one attribute.
                if( bonus > bonusAdditive ) bonus = bonusAdditive;
                bonusAdditive -= bonus;
                totalBonus += bonus;
                totalPenalty++;
                newItemComp.Attributes[ i ] = new ValueModifier( bonus, ValueModifierId.Additive );                

                if( bonusAdditive <= 0 )
                    break;
            }

            newItemComp.Name = "Crafted Item +" + totalBonus.ToString();
            // The price grows with both the total bonus and the attribute count. The example above
            // gives 100 + 100 * 7 * 2 = 1500 gold, and a zero bonus gives 100.
            newItemComp.Gold = 100 + 100 * totalBonus * totalPenalty;

            // Inventory indices 0 to 5 are tried in order; the item is added at the first free one
            // and the method returns. When all six are taken, no item is added.
            for( int index = 0; index < 6; index++ )
            {
                if( AppSupportFunctions.FindItem( character.Items, EquipedSlot.Inventory, index ) == null )
                {
                    ItemHolder newInventoryItem = new ItemHolder( newItem, EquipedSlot.Inventory, index );
                    character.Items.Add( newInventoryItem );
                    return;
                }
            }
        }

        /// <summary>
        /// Finds the lowest equipment index from 0 to 4 that none of the character's Equipment-slot
        /// items uses. It returns true with that index in slotIndex. It returns false, leaving
        /// slotIndex at 0, when all five are used or when the item's type is not Equipment.
        /// </summary>
        public bool FindEmptySlotForEquipableItem( MapObject character, ItemComponent item, out int slotIndex )
        {
            slotIndex = 0;
            if( item.Type == ItemType.Equipment )
            {
                for( int i = 0; i < 5; ++i )
                {
                    bool found = false;
                    
                    // The inner loop does not stop at the first match; found only needs to become
                    // true once for the index to count as used.
                    for( int j = 0; j < character.Items.Count; ++j )
                    {
                        if( character.Items[ j ].Slot == EquipedSlot.Equipment && character.Items[ j ].Index == i )
                        {
                            found = true;
                        }
                    }

                    if( !found )
                    {
                        slotIndex = i;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves a held item into a free equipment index found by FindEmptySlotForEquipableItem,
        /// setting its slot and index directly without swapping any other item. A null holder, or
        /// no free index, leaves everything unchanged.
        /// </summary>
        public void UseBeltItem( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject character = ( MapObject )variablesInput.ObjectSlot1;
            ItemHolder holder = ( ItemHolder )variablesInput.ObjectSlot2;

            //equip item automatically anywhere, it will not work with any other swapping behavior
            if( holder != null )
            {
                ItemComponent itemComp = holder.Object.GetComponent<ItemComponent>();
                int emptySlot = 0;
                if( FindEmptySlotForEquipableItem( character, itemComp, out emptySlot ) )
                {
                    if( itemComp.Type == ItemType.Equipment )
                        holder.Slot = EquipedSlot.Equipment;
                    else if( itemComp.Type == ItemType.Determination )
                        holder.Slot = EquipedSlot.Determination;
                    else if( itemComp.Type == ItemType.Willpower )
                        holder.Slot = EquipedSlot.Willpower;
                    
                    holder.Index = emptySlot;
                }
            }
        }

        /// <summary>
        /// Discards an item. An item in the Equipment slot is simply removed from the character. A
        /// Belt item is dropped onto a free tile around the character as a PowerDrop map object
        /// that carries the item's id and look. Items in other slots, and a null holder, are
        /// ignored.
        /// </summary>
        public void DiscardEquipment( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject character = ( MapObject )variablesInput.ObjectSlot1;
            ItemHolder holder = ( ItemHolder )variablesInput.ObjectSlot2;

            //if it is an equipment, just discard
            if( holder != null && holder.Slot == EquipedSlot.Equipment )
            {
                character.Items.Remove( holder );
            }
            //else if it is a belt item, put back on the map
            else if( holder != null && holder.Slot == EquipedSlot.Belt )
            {
                //select a spot to drop is
                GridCell dropPosition = character.Position;
                // dropPosition starts at the character's cell and is overwritten through ref when
                // a free tile is found. The item is removed from the character only on success;
                // with no space it stays held and a floating message is shown.
                if( AppSupportFunctions.FindEmptyTileAroundPosition( character.Position, character.MapAreaRef, ref dropPosition ) )
                {
                    character.Items.Remove( holder );
                    MapObject droppedItem = AppSupportFunctions.CreateMapObjectFromTemplate( "PowerDrop", character.MapAreaRef, dropPosition );
                    // DropId keeps the item's template id, so the pickup on the ground refers back
                    // to the same item type.
                    droppedItem.DropId = holder.Object.Id;

                    // Image, display name, size, draw offset and render angle are copied from the
                    // item's GameObject template, so the drop looks like the item. If no template
                    // is found, the PowerDrop keeps the look its own template gave it.
                    XmlData xdata = AppData.Templates.FindTemplate( "GameObject", holder.Object.Id );
                    if( xdata != null )
                    {
                        droppedItem.Image = xdata.GetValue( "Image" );
                        droppedItem.DisplayName = xdata.GetValue( "DisplayName" );
                        for( int i = 0; i < xdata.Children.Count; ++i )
                        {
                            if( xdata.Children[ i ].Type == "VisualComponent" )
                            {
                                droppedItem.Size = new GridCell( xdata.Children[ i ].GetValue( "Size" ) );
                                droppedItem.DrawOffset = new Vector2( xdata.Children[ i ].GetValue( "DrawOffset" ) );
                                // RenderAngle is optional in the template. A missing value leaves
                                // the drop's angle as created; a present one must parse as an int.
                                string angle = xdata.Children[i].GetValue( "RenderAngle" );
                                if( angle != null )
                                    droppedItem.RenderAngle = int.Parse( angle );
                            }
                        }
                    }
                }
                else
                {
                    App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect( string.Format( "There is no space to drop this!" ), character.Position );
                }
            }
        }

        /// <summary>
        /// Casts a special power for a character on the given target cells. It does nothing while a
        /// save is in progress. It refuses with a floating message when the character cannot cast
        /// or has no actions left. After a successful cast it spends an action, unless the power is
        /// a free action, and lets CharacterHasMadeHisMove decide who plays next.
        /// </summary>
        public void CastSpell( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            // Ignored while StateSaveLoading is saving, as in EndofTurn and PerformActionOnTile,
            // so no spell changes the session while it is being written.
            if( StateSaveLoading.IsSaving )
                return;

            MapObject character = ( MapObject )variablesInput.ObjectSlot1;
            SpecialPowerComponent specialComp = ( SpecialPowerComponent )variablesInput.ObjectSlot2;
            GridCell[] cells = ( GridCell[] )variablesInput.ObjectSlot3;
            ItemHolder holder = ( ItemHolder )variablesInput.ObjectSlot4;

            if( AppSupportFunctions.IsAbleToCastSpells( character ) && character.ActionsRemaining > 0 )
            {
                // The last argument is the inverse of MustBeInRange: a power that must be in range
                // is cast with that flag false, and one that need not be is cast with it true. A
                // failed cast spends nothing and does not end the move.
                if( AppSupportFunctions.CastSpell( character, cells, specialComp, holder, !specialComp.MustBeInRange ) )
                {
                    //sub a point if this is a hero
                    if( !specialComp.IsFreeAction )
                        AppSupportFunctions.ReduceActionPoint( character );
                    // Called for free actions as well, so the turn logic is re-evaluated after
                    // every successful cast.
                    AppSupportFunctions.CharacterHasMadeHisMove( character );
                }

            }
            else
            {
                App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect( string.Format( "Not right now!" ), character.Position );
            }
        }

        public void UseItem( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
        }

        public void ActivateSkill( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject character = ( MapObject )variablesInput.ObjectSlot1;
            SpecialPowerComponent specialComp = ( SpecialPowerComponent )variablesInput.ObjectSlot2;
            GridCell[] cells = ( GridCell[] )variablesInput.ObjectSlot3;            
        }

        /// <summary>
        /// Moves the item at (Slot1, index1) to (Slot2, index2) and swaps it with any item already
        /// there. The target slot must fit the moving item: Head, Feet, either Finger, either Hand,
        /// Legs, Neck and Torso each require the matching ItemSlot. On a mismatch the result is
        /// YouCantEquipInThisSlot and nothing moves. Any other target slot, such as the inventory,
        /// accepts every item.
        /// </summary>
        public void ManipulateInventoryItem( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject character = ( MapObject )variablesInput.ObjectSlot1;
            int index1 = variablesInput.Int1;
            int index2 = variablesInput.Int2;
            EquipedSlot Slot1 = ( EquipedSlot )variablesInput.Byte1;
            EquipedSlot Slot2 = ( EquipedSlot )variablesInput.Byte2;
            

            // FindItem looks holders up by slot and index. holder2 is null when the target
            // position is empty, and then the item simply moves there.
            ItemHolder holder1 = AppSupportFunctions.FindItem( character.Items, Slot1, index1 );
            ItemHolder holder2 = AppSupportFunctions.FindItem( character.Items, Slot2, index2 );
            ItemComponent item1 = holder1.Object.GetComponent<ItemComponent>();
            ItemComponent item2 = holder2 != null ? holder2.Object.GetComponent<ItemComponent>() : null;
            
            //move the items to their new slots
            if( Slot2 == EquipedSlot.Head
             && item1.Slot != ItemSlot.Head )
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
            }
            else if( Slot2 == EquipedSlot.Feet
             && item1.Slot != ItemSlot.Feet )
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
            }
            else if( ( Slot2 == EquipedSlot.LeftFinger || Slot2 == EquipedSlot.RightFinger )
             && item1.Slot != ItemSlot.Finger )
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
            }
            else if( ( Slot2 == EquipedSlot.LeftHand || Slot2 == EquipedSlot.RightHand )
             && item1.Slot != ItemSlot.OneHand )
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
            }
            else if( Slot2 == EquipedSlot.Legs
             && item1.Slot != ItemSlot.Legs )
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
            }
            else if( Slot2 == EquipedSlot.Neck
             && item1.Slot != ItemSlot.Neck )
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
            }
            else if( Slot2 == EquipedSlot.Torso
             && item1.Slot != ItemSlot.Torso )
            {
                resultOutput = FunctionResultId.YouCantEquipInThisSlot;
            }
            else
            {                
                // Only item1 is checked against its target; holder2 moves to Slot1 and index1
                // without a check. On success resultOutput stays Unknown.
                holder1.Slot = Slot2;
                holder1.Index = index2;
                if( holder2 != null )
                {
                    holder2.Index = index1;
                    holder2.Slot = Slot1;
                }
            }
        }

        public void ChangeMap( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
        }

        public void CreateRandomMap( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            resultOutput = FunctionResultId.Succesfull;
            variablesOutput = null;
        }

        public void BeginCharacterMovement( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            PathMovementData pathData = new PathMovementData();
            pathData.Unit = ( MapObject )variablesInput.ObjectSlot1;
            pathData.Path = ( List<GridCell> )variablesInput.ObjectSlot2;
        }

        public void ComputeMonsterAI( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
        }

        /// <summary>
        /// Handles the End Turn command, but only while the session is idle in state None.
        /// Multiplayer ends the current hero's turn. Singleplayer without autofollow, or with no
        /// selected heroes, ends every hero's turn. With autofollow, only the leader's turn ends.
        /// </summary>
        public void EndofTurn( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            if( StateSaveLoading.IsSaving )
                return;

            if( AppData.Session.State == InGameStateId.None )
            {
                if( AppData.Session.SessionModeId == GameSessionModeId.Multiplayer )
                {
                    if( AppData.Session.HeroTurnRef != null )
                    {
                        AppData.Session.HeroTurnRef.ActionsRemaining = 0;
                        AppData.Session.HeroTurnRef.MovesRemaining = 0;
                        AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.HeroTurnRef, 2, false );
                    }
                }
                //not autofollow
                else if( !AppData.Settings.IsEnabled( GameSettingsOptionId.AutofollowEnabled ) || AppData.Session.Data.SelectedHeroes.Count == 0 )
                {
                    // Every hero in HeroRefs, dead or exited ones included, is zeroed and passed
                    // to CharacterHasMadeHisMove.
                    for( int i = 0; i < AppData.Session.HeroRefs.Count; ++i )
                    {
                        AppData.Session.HeroRefs[ i ].ActionsRemaining = 0;
                        AppData.Session.HeroRefs[ i ].MovesRemaining = 0;
                        AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.HeroRefs[ i ], 1, false );
                    }
                }
                //autofollow
                else
                {
                    //End Turn should basically force the leader to cede his turn to computer controlled companions
                    if( AppData.Session.LeaderHeroRef != null )
                    {
                        AppData.Session.LeaderHeroRef.ActionsRemaining = 0;
                        AppData.Session.LeaderHeroRef.MovesRemaining = 0;
                        AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.LeaderHeroRef, 2, false );
                    }
                }
            }
        }

        /// <summary>
        /// Advances the dialogue by one speech. It clears the bubble of the speech that just
        /// finished, moves the index on, and then either ends the dialogue or starts typing the
        /// next speech. When the next speech's named speaker is missing or dead, that speech is
        /// skipped by calling this method again, so several such speeches in a row are all skipped.
        /// </summary>
        public void ContinueDialogue( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            bool isAzkallor = false;
            AppAudio.PlaySfx( SoundId.Tick );
            string objectName = AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].MapObjectName;
            // A null, empty or "Azkallor" speaker name means the speech is shown through
            // AppData.Session.Azkallor.Speech instead of on a map object. The Dialogue case of
            // UpdateGameState uses the same test.
            if( objectName == null || objectName == string.Empty || objectName == "Azkallor" )
            {
                isAzkallor = true;
                AppData.Session.Azkallor.Speech( null );
            }
            else
            {
                AppData.Session.Data.LastSpeaker = AppHelpers.FindGlobalMapObjectWithName( AppData.Session.Map, objectName );
                if( AppData.Session.Data.LastSpeaker != null )
                {
                    AppData.Session.Data.LastSpeaker.DialogueText = null;
                }
            }
            AppData.Session.Data.DialogueSpeechIndex++;
            // After the last speech the dialogue ends: the state returns to None, and
            // FindOutWhosPlayingNextAfterDialogue runs before any end-of-dialogue script.
            if( AppData.Session.Data.DialogueSpeechIndex >= AppData.Session.Data.DialogueSpeeches.Count )
            {
                AppData.Session.State = InGameStateId.None;
                AppSupportFunctions.FindOutWhosPlayingNextAfterDialogue();

                //test to see if the dialog ended with a script attached on it that can raise events
                if( AppData.Session.Data.Script != null )
                {
                    // The script is copied and cleared before OnEndDialogue is raised, so a
                    // handler that starts another dialogue with a new script keeps it; this method
                    // clears nothing after the event.
                    ScriptComponent object1 = AppData.Session.Data.Script;
                    AppData.Session.Data.Script = null;
                    object1.RaiseEvent( AdvancedScriptEventId.OnEndDialogue );
                }                
            }
            else
            {
                objectName = AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].MapObjectName;
                MapObject mapObject = AppHelpers.FindGlobalMapObjectWithName( AppData.Session.Map, AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].MapObjectName );
                if( objectName == null || objectName == string.Empty || objectName == "Azkallor" )
                {
                    AppData.Session.Data.TextTyper.Start( AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].Text );
                }
                else
                {
                    // A named speaker must exist and be alive to speak. Its DialogueCompleted flag
                    // is reset, the camera centres on it and typing starts.
                    if( mapObject != null && !mapObject.IsDead )
                    {
                        mapObject.DialogueCompleted = false;
                        App.Singleton.MainPage.GameControl.MapControl.CenterToObject( mapObject.Position, DarkQuestSilverlight.Controls.CenterAnimationId.Default );
                        AppData.Session.Data.TextTyper.Start( AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].Text );
                    }
                    else
                    {
                        // The recursive call advances past this speech. Each call increments the
                        // index, so the recursion is never deeper than the number of speeches
                        // left.
                        ContinueDialogue( variablesInput, resultInput, out variablesOutput, out resultOutput );
                    }
                }
            }
        }

        /// <summary>
        /// Removes a departed player's hero from play; Byte1 is the player's index into HeroRefs.
        /// The call is ignored when there is no session, the index is out of range, or the hero is
        /// already dead, exited or hidden. Otherwise the hero is killed, and if it held the turn,
        /// its turn is ended.
        /// </summary>
        public void PlayerLeftGame( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            byte hostIndex = variablesInput.Byte1;
            if( AppData.Session == null )
                return;
            if( hostIndex >= AppData.Session.HeroRefs.Count )
                return;
            if( AppData.Session.HeroRefs[ hostIndex ].IsDead ||
                AppData.Session.HeroRefs[ hostIndex ].IsExitedDungeon ||
                AppData.Session.HeroRefs[ hostIndex ].IsHidden )
            {
                return;
            }
            AppSupportFunctions.KillCharacter( AppData.Session.HeroRefs[ hostIndex ], null );

            // KillCharacter runs first. If the hero held the turn, zeroing its actions and moves
            // and calling CharacterHasMadeHisMove passes the turn on, so the game does not stay on
            // a hero nobody controls.
            if( AppData.Session.HeroTurnRef == AppData.Session.HeroRefs[ hostIndex ] )
            {
                AppData.Session.HeroTurnRef.ActionsRemaining = 0;
                AppData.Session.HeroTurnRef.MovesRemaining = 0;
                AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.HeroTurnRef, 1, false );
            }
        }

        public void PlayerTurnCompleted( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject character = ( MapObject )variablesInput.ObjectSlot1;

            AppSupportFunctions.CharacterHasMadeHisMove( character );
        }

        public void MoveCharacterInMap( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

        }

        /// <summary>
        /// Queues a monster walk. It stores the monster, its path and the starting waypoint in the
        /// shared session data and sets MoveMonster, so UpdateGameState steps the monster along the
        /// path on later passes.
        /// </summary>
        public void MoveMonsterInMap( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            AppData.Session.Data.ActiveMapObject = ( MapObject )variablesInput.ObjectSlot1;
            AppData.Session.Data.ActiveMapObjectMovementPath = ( List<GridCell> )variablesInput.ObjectSlot2;
            AppData.Session.Data.MovementWaypointIndex = variablesInput.Int1;
            AppData.Session.State = InGameStateId.MoveMonster;
        }

        public void GainPartyExperience( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            int expValue = variablesInput.Int1;
        }

        /// <summary>
        /// Applies the outcome of the dice roll held in AppData.DiceRoller. The roll stops and its
        /// hero spends an action point whatever the outcome. For the Jumb roll, Int1 0 moves the
        /// hero to the point of interest, 1 calls ReceiveDamage with Lethal damage, and 2 does
        /// nothing more.
        /// </summary>
        public void DiceRoll( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            AppData.DiceRoller.IsRolling = false;

            AppSupportFunctions.ReduceActionPoint( AppData.DiceRoller.Hero );

            DiceRollId Roll = AppData.DiceRoller.RollId;
            if( Roll == DiceRollId.Jumb )
            {
                if( variablesInput.Int1 == 0 )
                {
                    AppData.DiceRoller.Hero.Position = AppData.DiceRoller.PointOfInterest;
                    AppData.DiceRoller.Hero.SetVisualPositionFromGridPosition();
                }
                else if( variablesInput.Int1 == 1 )
                {
                    AppSupportFunctions.ReceiveDamage( null, AppData.DiceRoller.Hero, 0, DamageType.Lethal, false );
                }
                else if( variablesInput.Int1 == 2 )
                {
                }
            }
        }

        public void ConnectOnline( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
        }

        #region User Input

        public void ChangeCharacter( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject character = ( MapObject )variablesInput.ObjectSlot1;
        }

        public void StopInteracting( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject character = ( MapObject )variablesInput.ObjectSlot1;
            character.InteractableObject = null;
        }

        /// <summary>
        /// Handles a tap on a grid cell by the controlled character.
        /// DetermineInteractionTypeWithTile decides what the tap means: switch hero, use an object,
        /// attack, disarm, enter stairs or walk. A walk is planned with A* paths and either shown
        /// first as a dot path, when ShowPathBeforeMoving is on, or handed to the MoveHero state.
        /// Ignored while a save is in progress.
        /// </summary>
        public void PerformActionOnTile( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            if( StateSaveLoading.IsSaving )
                return;

            GridCell position = variablesInput.GridCellSlot1;
            MapObject character = ( MapObject )variablesInput.ObjectSlot1;
            byte actionint = variablesInput.Byte1;
            // A tap from the player always clears the AI-controlled flag; BeginCompanions sets it
            // again when the game moves a companion.
            AppData.Session.Data.IsHeroAIControlled = false;
            MapObject newControllable = null;
            // newControllable is filled through ref. For ChangeCharacter it is the hero to switch
            // to, and it is also passed on to PerformActionOnTile and HeroEnterStairs.
            TileInteractionId action = AppSupportFunctions.DetermineInteractionTypeWithTile( character, position, ref newControllable );

            //find disarm traps
            ItemHolder powerDisarm = null;
            // The first held item with id spellDisarmTrap, if any. It decides below whether a
            // DisarmTrap tap casts the power or only produces a refusal line.
            for( int i = 0; i < character.Items.Count; ++i )
            {
                if( character.Items[ i ].Object.Id == "spellDisarmTrap" )
                {
                    powerDisarm = character.Items[ i ];
                    break;
                }
            }

            //perform the action defined
            if( AppSupportFunctions.TileHasVisibleUndisarmedTrap( position, character.MapAreaRef ) )
            {
                // Tapping a tile with a visible trap that is not yet disarmed sets
                // ManualOverrideAllowStepToTrap. BeginCompanions resets it to false.
                AppData.Session.Data.ManualOverrideAllowStepToTrap = true;
            }

            //case for missing attack for gimmicks
            if( character.Attack == 0 && AppSupportFunctions.TileHasEnemyUnity( character, position ) )
            {
                // A character with an attack value of 0 refuses any tap on a tile holding an
                // enemy, before any other action is considered.
                App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect( "I can't attack", character.Position );
                return;
            }

            // Switching hero makes the tapped hero the turn holder, the active object and the
            // leader at once. It also clears the multi-selection and resets the wrong-hero
            // counter.
            if( action == TileInteractionId.ChangeCharacter )
            {
                App.Singleton.MainPage.GameControl.MapControl.CreateScaleSignalOnTiles( position, character );

                AppData.Session.Data.SelectedHeroes.Clear();
                AppData.Session.WrongHeroTryToActCounter = 0;
                AppData.Session.HeroTurnRef = newControllable;
                AppData.Session.Data.ActiveMapObject = newControllable;
                AppData.Session.LeaderHeroRef = newControllable;

                // Selecting Wizard or DwarfHero records tutorial progress in the checkpoint when
                // one exists.
                if( newControllable.Id == "Wizard" )
                {
                    if( AppData.Checkpoint != null  )
                        AppData.Checkpoint.TutorialHasSelectedWizard = true;
                }
                if( newControllable.Id == "DwarfHero" )
                {
                    if( AppData.Checkpoint != null )
                        AppData.Checkpoint.TutorialHasSelectedThief = true;
                }
            }
            else if( action == TileInteractionId.ActivateTeleporter )
            {
                // A teleporter costs an action and ends the move like other actions. Visibility is
                // recomputed for the character's area after PerformActionOnTile has run.
                App.Singleton.MainPage.GameControl.ResetLastMapObjectCheckedForWalking();
                App.Singleton.MainPage.GameControl.ClearDotPath();
                App.Singleton.MainPage.GameControl.MapControl.CreateScaleSignalOnTiles( position, character );
                AppSupportFunctions.PerformActionOnTile( character, position, newControllable, action );
                AppFunctionsManager.ComputeHeroVisibility( character.MapAreaRef );
                AppSupportFunctions.ReduceActionPoint( character );
                AppSupportFunctions.CharacterHasMadeHisMove( character );
            }
            else if( action == TileInteractionId.DoNothing )
            {
            }
            else if( action == TileInteractionId.ReturnVillage
                  || action == TileInteractionId.Pickup
                  || action == TileInteractionId.OpenDoor
                  || action == TileInteractionId.Search
                  || action == TileInteractionId.OpenChest
                  || action == TileInteractionId.ActivatePickup
                  || action == TileInteractionId.BreakTreasure
                  || action == TileInteractionId.InteractWithInventory
                  || action == TileInteractionId.Interact
                  )
            {
                // These interactions run at once without spending an action or ending the turn
                // here; visibility is refreshed for the character's area afterwards.
                App.Singleton.MainPage.GameControl.ResetLastMapObjectCheckedForWalking();
                App.Singleton.MainPage.GameControl.ClearDotPath();
                App.Singleton.MainPage.GameControl.MapControl.CreateScaleSignalOnTiles( position, character );
                AppSupportFunctions.PerformActionOnTile( character, position, newControllable, action );
                AppFunctionsManager.ComputeHeroVisibility( character.MapAreaRef );
            }
            else if( action == TileInteractionId.Attack )
            {
                // With no action left, the attack is refused with one of four lines chosen by the
                // session generator, and WrongHeroTryToActCounter is raised.
                if( character.ActionsRemaining <= 0 )
                {
                    AppData.Session.WrongHeroTryToActCounter ++;

                    int rndTalk = AppData.Session.Random.Next( 0, 4 );
                    if( rndTalk == 0 ) ScriptComponent.CharacterTalk( character, "I am done for this turn!" );
                    else if( rndTalk == 1 ) ScriptComponent.CharacterTalk( character, "I can do only 1 action per turn!" );
                    else if( rndTalk == 2 ) ScriptComponent.CharacterTalk( character, "I used my action for this turn!" );
                    else if( rndTalk == 3 ) ScriptComponent.CharacterTalk( character, "Choose another character to play!" );
                }
                else
                {
                    App.Singleton.MainPage.GameControl.ClearDotPath();
                    App.Singleton.MainPage.GameControl.MapControl.CreateScaleSignalOnTiles( position, character );
                    AppSupportFunctions.PerformActionOnTile( character, position, newControllable, action );
                }
            }
            else
            {
                // A tap on the character's own tile with no interaction is ignored.
                if( character.Position == position && action == TileInteractionId.None )
                {
                    return;
                }
                else if( action == TileInteractionId.DisarmTrap && powerDisarm == null )
                {
                    App.Singleton.MainPage.GameControl.MapControl.CreateScaleSignalOnTiles( position, character );

                    //talk about not being able to disarm tarps
                    int rndTalk = AppData.Session.Random.Next( 0, 3 );
                    if( rndTalk == 0 ) ScriptComponent.CharacterTalk( character, "I can't disarm traps!" );
                    else if( rndTalk == 1 ) ScriptComponent.CharacterTalk( character, "I don't have the skills for that!" );
                    else if( rndTalk == 2 ) ScriptComponent.CharacterTalk( character, "I don't know anything about disarming traps!" );
                }
                else if( action == TileInteractionId.DisarmTrap )
                {
                    // With the disarm power, the trap cell is the only target and the last
                    // CastSpell argument is true. This method spends no action point for it.
                    App.Singleton.MainPage.GameControl.MapControl.CreateScaleSignalOnTiles( position, character );

                    //automatically activate the power since it is a default action
                    AppSupportFunctions.CastSpell( character, new GridCell[] { position }, powerDisarm.Object.GetComponent<SpecialPowerComponent>(), powerDisarm, true );
                }
                else if( action == TileInteractionId.EnterStairs )
                {
                    // Entering stairs zeroes the character's actions and its Movement value before
                    // HeroEnterStairs handles the transfer.
                    character.ActionsRemaining = 0;
                    character.Movement = 0;
                    AppSupportFunctions.HeroEnterStairs( character, newControllable );
                }
                else if( AppSupportFunctions.IsAbleToMove( character ) )
                {
                    // IsAbleToMove gates the remaining case, plain walking. A hero with neither
                    // actions nor moves cannot walk: when heroes are selected, its move is simply
                    // closed out so the turn can pass on.
                    if( character.Position == position )
                    {
                        // do nothing probably autoconsuming move
                    }
                    else if( character.ActionsRemaining <= 0 && character.MovesRemaining <= 0 )
                    {
                        //automatically end turn and move to next hero if he has no more options to act
                        if( AppData.Session.Data.SelectedHeroes.Count > 0 )                        
                            AppSupportFunctions.CharacterHasMadeHisMove( character );
                        else
                        {
                            // With no selected heroes, the tap counts as a wrong-hero attempt and
                            // one of four refusal lines is picked with AppHelpers.Random, not the
                            // session generator used for the attack refusal.
                            AppData.Session.WrongHeroTryToActCounter ++;

                            int rndTalk = AppHelpers.Random.Next( 0, 4 );
                            if( rndTalk == 0 ) ScriptComponent.CharacterTalk( character, "I am done for this turn!" );
                            else if( rndTalk == 1 ) ScriptComponent.CharacterTalk( character, "I can do only 1 action per turn!" );
                            else if( rndTalk == 2 ) ScriptComponent.CharacterTalk( character, "I used my action for this turn!" );
                            else if( rndTalk == 3 ) ScriptComponent.CharacterTalk( character, "Choose another character to play!" );
                        }
                    }
                    else
                    {
                        //list of objects we click
                        List<MapObject> objectsOnTileClicked = AppSupportFunctions.TilesAt( position, character.MapAreaRef );
                        // pathBlocked is set only for a blocked tile directly above, below, left
                        // or right of the character.
                        bool pathBlocked = false;
                        if( AppSupportFunctions.IsTilePathBlocked( character.MapAreaRef, position ) 
                            && ( position == character.Position + new GridCell(0, 1 )
                            || position == character.Position + new GridCell(0, -1 )
                            || position == character.Position + new GridCell( -1, 0 )
                            || position == character.Position + new GridCell( 1, 0 ) ) )
                        {
                            pathBlocked = true;
                        }

                        // Since && binds tighter than ||, the walk is refused when the adjacent
                        // tile is blocked, when TilesAt returns null, or when the tapped tile
                        // holds no objects and lies within one cell of the character.
                        // ComputeHeroVisibility likewise treats a tile with no objects as blocking
                        // sight.
                        if( pathBlocked || objectsOnTileClicked == null || objectsOnTileClicked.Count == 0 && AppSupportFunctions.AreCellsWithinMaxRange( position, character.Position, 1, false ) )
                        {
                            ScriptComponent.CharacterTalk( character, "Can't move there, my path is blocked!" );
                        }
                        else
                        {
                            // For an enemy tile, the goals are the orthogonal neighbours of the
                            // enemy's cell that are not blocked and show no visible undisarmed
                            // trap. For any other tile, the tapped cell itself is the only goal.
                            MapObject enemyInTile = AppSupportFunctions.FindEnemyInTile( character, position );
                            List<GridCell> destinations = new List<GridCell>();
                            if( enemyInTile != null )
                            {
                                //find places to position
                                if( !AppSupportFunctions.IsTilePathBlocked( character.MapAreaRef, position + new GridCell( -1, 0 ) ) && !AppSupportFunctions.TileHasVisibleUndisarmedTrap( position + new GridCell( -1, 0 ), character.MapAreaRef ) ) destinations.Add( position + new GridCell( -1, 0 ) );
                                if( !AppSupportFunctions.IsTilePathBlocked( character.MapAreaRef, position + new GridCell( 1, 0 ) ) && !AppSupportFunctions.TileHasVisibleUndisarmedTrap( position + new GridCell( 1, 0 ), character.MapAreaRef ) ) destinations.Add( position + new GridCell( 1, 0 ) );
                                if( !AppSupportFunctions.IsTilePathBlocked( character.MapAreaRef, position + new GridCell( 0, 1 ) ) && !AppSupportFunctions.TileHasVisibleUndisarmedTrap( position + new GridCell( 0, 1 ), character.MapAreaRef ) ) destinations.Add( position + new GridCell( 0, 1 ) );
                                if( !AppSupportFunctions.IsTilePathBlocked( character.MapAreaRef, position + new GridCell( 0, -1 ) ) && !AppSupportFunctions.TileHasVisibleUndisarmedTrap( position + new GridCell( 0, -1 ), character.MapAreaRef ) ) destinations.Add( position + new GridCell( 0, -1 ) );
                            }
                            else
                            {
                                destinations.Add( position );
                            }

                            //find closest path
                            bool foundPath = false;
                            List<PathFinderNode> closestPathToDest = null;
                            float closestPath = float.MaxValue;
                            GridCell cellToAttack = new GridCell( 0, 0 );
                            // Each goal is tried with the character's remaining moves as the
                            // range, and the one whose path has the fewest nodes wins. Example:
                            // goal paths of 4 and 3 nodes select the goal with 3.
                            for( int i = 0; i < destinations.Count; ++i )
                            {
                                FunctionResultId foundPathId = AppSupportFunctions.FindAStarPathBetweenTiles( character.MapAreaRef, character, destinations[ i ], character.Position, false, character.MovesRemaining, false, true, out closestPathToDest );
                                if( foundPathId == FunctionResultId.Succesfull )
                                {
                                    foundPath = true;
                                    if( closestPathToDest.Count < closestPath )
                                    {
                                        cellToAttack = destinations[ i ];
                                        closestPath = closestPathToDest.Count;
                                    }
                                }
                            }

                            destinations.Remove( cellToAttack );
                            // After the loop, closestPathToDest holds the last goal's result, not
                            // the winner's, so the winner's path is computed again into it.
                            if( closestPath != float.MaxValue )
                            {
                                FunctionResultId foundPathId = AppSupportFunctions.FindAStarPathBetweenTiles( character.MapAreaRef, character, cellToAttack, character.Position, false, character.MovesRemaining, false, true, out closestPathToDest );
                                if( foundPathId == FunctionResultId.Succesfull )
                                {
                                    foundPath = true;
                                }
                            }

                            //if path not found, allow a closest path
                            if( !foundPath )
                            {
                                // Fallback when no goal is reachable: a call with true in the flag
                                // after the move count asks for a path toward the tapped cell. The
                                // path is accepted only if its second node, converted to map
                                // coordinates, is not blocked for the character.
                                FunctionResultId foundPathId = AppSupportFunctions.FindAStarPathBetweenTiles( character.MapAreaRef, character, position, character.Position, false, character.MovesRemaining, true, out closestPathToDest );
                                GridCell dontassumeitworks = new GridCell( 0, 0 );
                                if( foundPathId == FunctionResultId.Succesfull )
                                    dontassumeitworks = new GridCell( character.MapAreaRef.X + closestPathToDest[ 1 ].X, character.MapAreaRef.Y + closestPathToDest[ 1 ].Y );
                                if( foundPathId == FunctionResultId.Succesfull && !AppSupportFunctions.IsTilePathBlocked( character.MapAreaRef, dontassumeitworks, false, true, character ) )
                                {
                                    foundPath = true;
                                }
                            }

                            //try path to a teammate if the test fails
                            if( !foundPath )
                            {
                                // Last resort for objects covering several cells on the tapped
                                // tile: each covered cell is tried as a goal, row by row, and the
                                // first reachable one replaces position as the target.
                                List<MapObject> objectsAtTile = AppSupportFunctions.TilesAt( position, character.MapAreaRef );
                                if( objectsAtTile != null )
                                {
                                    for( int i = 0; i < objectsAtTile.Count; ++i )
                                    {
                                        if( objectsAtTile[ i ].Size.X > 1 || objectsAtTile[i].Size.Y > 1 )
                                        {
                                            for( int y = 0; y < objectsAtTile[i].Size.Y; ++y )
                                            {
                                                for( int x = 0; x < objectsAtTile[i].Size.X; ++ x )
                                                {
                                                    FunctionResultId foundPathId = AppSupportFunctions.FindAStarPathBetweenTiles( character.MapAreaRef, character, objectsAtTile[i].Position + new GridCell(x, y), character.Position, false, character.MovesRemaining, false, true, out closestPathToDest );
                                                    if( foundPathId == FunctionResultId.Succesfull )
                                                    {
                                                        position = objectsAtTile[i].Position + new GridCell( x, y );
                                                        foundPath = true;
                                                        break;
                                                    }
                                                }
                                                if( foundPath )
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        if( foundPath )
                                        {
                                            break;
                                        }
                                    }
                                }
                            }

                            //finally move if a path exists
                            if( foundPath )
                            {
                                // The walk path skips node 0, the character's own cell, and
                                // converts the rest to map coordinates. pathDestination is the
                                // last node, also in map coordinates.
                                List<GridCell> pathToGo = new List<GridCell>( closestPathToDest.Count );
                                for( int i = 1; i < closestPathToDest.Count; i++ ) pathToGo.Add( new GridCell( closestPathToDest[ i ].X + character.MapAreaRef.X, closestPathToDest[ i ].Y + character.MapAreaRef.Y ) );
                                GridCell pathDestination = new GridCell( closestPathToDest[ closestPathToDest.Count - 1 ].X + character.MapAreaRef.X, closestPathToDest[ closestPathToDest.Count - 1 ].Y + character.MapAreaRef.Y );
                                // The node count minus one is the number of steps. When it exceeds
                                // the remaining moves, an alternative path from the nine-argument
                                // call with both flags true replaces the walk if it has fewer
                                // nodes than the remaining moves or ends closer to the tapped
                                // cell. Example: 5 moves and a 7-node path (6 steps) trigger this
                                // check.
                                if( closestPathToDest.Count - 1 > character.MovesRemaining ) //allow movement of players via railroaded alternative route
                                {
                                    List<PathFinderNode> alternativePath = null;
                                    FunctionResultId foundPathId = AppSupportFunctions.FindAStarPathBetweenTiles( character.MapAreaRef, character, position, character.Position, false, character.MovesRemaining, true, true, out alternativePath );
                                    if( foundPathId == FunctionResultId.Succesfull )
                                    {
                                        GridCell sophisticatedAltPathDestination = new GridCell( alternativePath[ alternativePath.Count - 1 ].X + character.MapAreaRef.X, alternativePath[ alternativePath.Count - 1 ].Y + character.MapAreaRef.Y );
                                        float path1 = GridCell.Distance( pathDestination, position );
                                        float path2 = GridCell.Distance( sophisticatedAltPathDestination, position );
                                        if( ( alternativePath.Count < character.MovesRemaining ) || path2 < path1 )
                                        {
                                            closestPathToDest = alternativePath;
                                            pathToGo.Clear();
                                            for( int i = 1; i < closestPathToDest.Count; i++ ) pathToGo.Add( new GridCell( closestPathToDest[ i ].X + character.MapAreaRef.X, closestPathToDest[ i ].Y + character.MapAreaRef.Y ) );
                                        }
                                    }
                                }
                                // The tapped cell is appended when the path does not already end
                                // there, so the walk's last waypoint is always the tapped cell
                                // that MoveHero inspects for an action.
                                if( pathToGo[ pathToGo.Count - 1 ] != position )
                                {
                                    pathToGo.Add( position );
                                }

                                // With path preview on, the first tap, or a tap whose cell differs
                                // from the current dot path's end, only draws the dot path. A
                                // second tap on the same end point while dots are showing falls
                                // through to the actual move.
                                if( AppData.Settings.IsEnabled( GameSettingsOptionId.ShowPathBeforeMoving )
                                    && ( QuadTreePresentationList.MovementOverlayLayerDots.Count == 0
                                    || position != App.Singleton.MainPage.GameControl.DotPathEndPoint ) )
                                {
                                    App.Singleton.MainPage.GameControl.CreateDotPath( pathToGo, character, position );
                                }
                                else
                                {
                                    App.Singleton.MainPage.GameControl.MapControl.CreateScaleSignalOnTiles( position, character );

                                    //move the character on his dot path
                                    AppData.Session.Data.LastPathHeroMoved.Clear();
                                    // LastPathHeroMoved records the start cell followed by the
                                    // whole walk, in map coordinates.
                                    AppData.Session.Data.LastPathHeroMoved.Add( new GridCell( character.MapAreaRef.X + closestPathToDest[ 0 ].X, character.MapAreaRef.Y + closestPathToDest[ 0 ].Y ) );
                                    AppData.Session.Data.LastPathHeroMoved.AddRange( pathToGo );

                                    // Hands the walk to UpdateGameState: MoveHero walks
                                    // ActiveMapObjectMovementPath from waypoint 0 and moves
                                    // AppData.Session.Data.ActiveMapObject, which this method does
                                    // not set.
                                    AppData.Session.State = InGameStateId.MoveHero;
                                    AppData.Session.Data.ActiveMapObjectMovementPath = pathToGo;
                                    AppData.Session.Data.MovementWaypointIndex = 0;
                                    if( AppData.Checkpoint != null )
                                        AppData.Checkpoint.TutorialHasUsedMoveFirsTime = true;
                                    AppData.Session.Data.HeroesMovingThisTurn.Clear();
                                }
                            }
                            else
                            {
                                ScriptComponent.CharacterTalk( character, "Can't move there, my path is blocked!" );
                            }
                        }
                    }
                }
            }
        }

        public void LoadTemplates( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            //load xml templates
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            
            Stream engineStream = null;
            Stream monsterStream = null;

            TemplateMonster templates = new TemplateMonster();

            if( engineStream != null )
            {
                templates.Load( engineStream );
                engineStream.Close();
            }
            if( monsterStream != null )
            {
                templates.Load( monsterStream );
                monsterStream.Close();
            }
            // The new TemplateMonster replaces AppData.Templates. The loaders in this class query
            // it with FindAllTypes, FindTemplate and SetTemplateValuesOnObject.
            AppData.Templates = templates;
        }
        #endregion
        #endregion
        #region Map Behaviors

        /// <summary>
        /// Reveals the tiles of one area for every hero standing in it. Sight blockers are first
        /// gathered into a per-tile map. From each hero a Bresenham line is then traced to every
        /// cell within 8 tiles, marking cells visible and discovered until a blocker is reached.
        /// Tiles discovered for the first time in this call wake sleeping monsters on them and
        /// raise OnExplored on their scripts with the discovering hero.
        /// </summary>
        public void ComputeHeroVisibility( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;
            
            MapArea area = ( MapArea )variablesInput.ObjectSlot1;
            // With fog of war disabled on the map, nothing is computed or revealed.
            if( area.MapRef.FogofWarDisabled )
                return;

            // Heroes are gathered from the four hero teams HeroesA to HeroesD, taking characters
            // only.
            List<MapObject> heroesA = AppHelpers.FindMapbojectInTeamAndType( area, "HeroesA", MapObjectType.Character );
            List<MapObject> heroesB = AppHelpers.FindMapbojectInTeamAndType( area, "HeroesB", MapObjectType.Character );
            List<MapObject> heroesC = AppHelpers.FindMapbojectInTeamAndType( area, "HeroesC", MapObjectType.Character );
            List<MapObject> heroesD = AppHelpers.FindMapbojectInTeamAndType( area, "HeroesD", MapObjectType.Character );
            List<MapObject> heroes = new List<MapObject>();
            
            heroes.AddRange( heroesA );
            heroes.AddRange( heroesB );
            heroes.AddRange( heroesC );
            heroes.AddRange( heroesD );

            // The scratch arrays are reused between calls and only reallocated when the tile count
            // changes. They are cleared on every call, so nothing from an earlier area or call
            // carries over.
            if( computeVisExploredBy == null || computeVisExploredBy.Length != area.Tiles.Length )
            {
                computeVisExploredBy = new MapObject[ area.Tiles.Length ];
                computeVisNewTilesVisible = new bool[ area.Tiles.Length ];
                computeVisTileSightStatus = new bool[ area.Tiles.Length ];
            }
            Array.Clear( computeVisExploredBy, 0, computeVisExploredBy.Length );
            Array.Clear( computeVisNewTilesVisible, 0, computeVisNewTilesVisible.Length );
            Array.Clear( computeVisTileSightStatus, 0, computeVisTileSightStatus.Length );

            for( int i = 0; i < area.MapObjects.Count; ++i )
            {
                MapObject mapObject = area.MapObjects[ i ];
                // Every cell covered by the object's Size is marked, with Position as the corner
                // with the lowest X and Y. The blocker test does not depend on the cell, so a
                // non-blocker skips all its cells.
                for( int j = 0; j < mapObject.Size.Y; ++j )
                {
                    for( int k = 0; k < mapObject.Size.X; ++k )
                    {
                        if( !AppSupportFunctions.IsSightBlocker( mapObject ) )
                        {
                            continue;
                        }
                        computeVisTileSightStatus[ AppHelpers.GetSingleMapRelativeIndex( mapObject.Position + new GridCell( k, j ), area )] = true;
                    }
                }
            }

            // Tiles with no objects at all stop sight lines as well: a ray reaching one marks it
            // and stops.
            for( int i = 0; i < area.Tiles.Length; ++i )
            {
                if( area.Tiles[ i ].Count == 0 )
                {
                    computeVisTileSightStatus[ i ] = true;//blocker by default
                }
            }


            for( int i = 0; i < heroes.Count; ++i )
            {
                // The hero's own cell, in area-relative coordinates, is always made visible and
                // discovered, but it is never counted as newly discovered.
                GridCell heroPosition = AppHelpers.GetRelativePosition( heroes[ i ] );
                area.TilesDiscovered[ heroPosition.Y * area.Width + heroPosition.X ] = true;
                area.TilesVisible[ heroPosition.Y * area.Width + heroPosition.X ] = true;
                // Every cell of the area is tested, and cells more than 8.0 tiles away in
                // straight-line distance are skipped. Example: a target 6 across and 6 down is
                // about 8.49 away and skipped; one 5 across and 6 down is about 7.81 away and
                // traced.
                for( int y = 0; y < area.Height; ++y )
                {
                    for( int x = 0; x < area.Width; ++x )
                    {
                        GridCell pointA = heroPosition;
                        GridCell pointB = new GridCell( x, y );

                        if( Vector2.Distance( new Vector2( pointA.X, pointA.Y ), new Vector2( pointB.X, pointB.Y ) ) > 8.0f )
                        {
                            continue;
                        }

                        //switch x and y for the for loop
                        bool IsSteep = Math.Abs( pointB.Y - pointA.Y ) > Math.Abs( pointB.X - pointA.X );
                        // For steep lines, X and Y are swapped so the loop always advances one
                        // cell along the longer axis. The indices are swapped back before the tile
                        // arrays are used.
                        if( IsSteep )
                        {
                            GridCell temp = new GridCell( pointA.X, pointA.Y );
                            pointA = new GridCell( temp.Y, temp.X );

                            temp = pointB;
                            pointB = new GridCell( temp.Y, temp.X );
                        }

                        // Integer Bresenham: error grows by the short-axis delta on each step, and
                        // the short axis moves once 2 * error exceeds the long-axis delta. From
                        // (0,0) to (4,1), error goes 1, 2, then 3 (short axis steps, error becomes
                        // -1), then 0, visiting (1,0), (2,0), (3,1), (4,1).
                        int deltaX = Math.Abs( pointB.X - pointA.X );
                        int deltaY = Math.Abs( pointB.Y - pointA.Y );
                        int error = 0;
                        int deltaErr = deltaY;
                        int incrementY = 0;
                        int incrementX = 0;
                        int tempY = pointA.Y;
                        int tempX = pointA.X;
                        if( pointA.Y < pointB.Y )
                        {
                            incrementY = 1;
                        }
                        else
                        {
                            incrementY = -1;
                        }
                        if( pointA.X < pointB.X )
                        {
                            incrementX = 1;
                        }
                        else
                        {
                            incrementX = -1;
                        }
                        int tempPointIndexX = 0;
                        int tempPointIndexY = 0;
                        // The start cell is not visited again. When hero and target are the same
                        // cell, the loop does not run.
                        while( tempX != pointB.X )
                        {
                            tempX += incrementX;
                            error += deltaErr;
                            if( 2 * error > deltaX )
                            {
                                tempY += incrementY;
                                error -= deltaX;
                            }
                            if( IsSteep )
                            {
                                tempPointIndexX = tempY;
                                tempPointIndexY = tempX;
                            }
                            else
                            {
                                tempPointIndexX = tempX;
                                tempPointIndexY = tempY;
                            }

                            int sumPart = tempPointIndexY * area.Width + tempPointIndexX;
                            // A cell is flagged as new only if it was undiscovered before the ray
                            // reached it. Discovery is set right after, so the first hero in list
                            // order to reach a cell is the one recorded as its explorer.
                            if( !area.TilesDiscovered[ sumPart ])
                            {
                                computeVisNewTilesVisible[ sumPart ] = true;
                                computeVisExploredBy[ sumPart ] = heroes[ i ];
                            }
                            
                            area.TilesVisible[ sumPart ] = true;
                            area.TilesDiscovered[ sumPart ] = true;
                            // The blocker cell itself is marked visible and discovered before the
                            // ray stops, so walls are seen but nothing behind them along this
                            // line.
                            if( computeVisTileSightStatus[ sumPart ] )
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // characters that entered newly visible area may be watching you and alert, if that character was asleep
            for( int i = 0; i < computeVisNewTilesVisible.Length; ++ i )
            {
                // Only tiles newly discovered in this call are processed. Indices into area.Tiles
                // match the scratch arrays, because both are sized from area.Tiles.Length.
                if( computeVisNewTilesVisible[ i ] )
                {
                    List<MapObject> objects = area.Tiles[ i ];
                    for( int j = 0; j < objects.Count; ++j )
                    {
                        GridCell ridx = AppHelpers.GetRelativePosition( objects[ j ] );

                        //monsters wake up
                        if( objects[ j ].Type == MapObjectType.Character && objects[ j ].CharacterType == CharacterTypeId.Monster && !objects[ j ].IsTrigger && !objects[ j ].IsHidden )
                        {
                            // A monster character wakes when its tile is newly seen, unless it is
                            // a trigger or hidden. Monsters already awake are not affected.
                            objects[ j ].IsMonsterAwake = true;
                        }

                        ScriptComponent script = objects[ j ].GetComponent<ScriptComponent>();
                        // Scripts receive the explorer hero and the object's area through
                        // ClearValues before OnExplored is raised. Explorer and new flag are
                        // always set together, so every newly visible tile has an explorer.
                        if( script != null && computeVisExploredBy[ i ] != null )
                        {
                            script.ClearValues( computeVisExploredBy[ i ], objects[ j ].MapAreaRef );
                            script.RaiseEvent( AdvancedScriptEventId.OnExplored );
                        }
                    }
                }
            }

            App.Singleton.MainPage.GameControl.ResetLastMapObjectCheckedForWalking();
        }

        /// <summary>
        /// Removes an object from its area: from the per-tile bucket at its position index when the
        /// area has a tile index, and from MapObjects. Its MapAreaRef is then cleared. Only the
        /// bucket at the object's own position index is touched.
        /// </summary>
        public void DestroyMapObject( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject target = ( MapObject )variablesInput.ObjectSlot1;
            if( target.MapAreaRef.Tiles != null )
            {
                target.MapAreaRef.Tiles[ AppHelpers.GetSingleMapRelativeIndex( target ) ].Remove( target );
            }
            target.MapAreaRef.MapObjects.Remove( target );
            target.MapAreaRef = null;
        }

        /// <summary>
        /// When a teleporter fires, the object it links to through LinkToObject, searched by name
        /// across the whole map, is unhidden. Every hero character standing on the teleporter's
        /// tile is moved to it, possibly into another area, and visibility is recomputed for that
        /// area.
        /// </summary>
        public void TeleporterActivated( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject teleporter = ( MapObject )variablesInput.ObjectSlot1;

            MapObject destinationTeleporter = AppHelpers.FindGlobalMapObjectWithName( teleporter.MapAreaRef.MapRef, teleporter.LinkToObject );
            if( destinationTeleporter != null )
            {
                destinationTeleporter.IsHidden = false;
                //find on the teleporter all heroes, whichever of the hero teams they are in
                List<MapObject> characters = AppHelpers.FindMapbojectsOnTile( teleporter.MapAreaRef, teleporter.Position.X, teleporter.Position.Y );
                for( int i = 0; i < characters.Count; ++i )
                {
                    // Only heroes that are Character objects are moved; monsters and other objects
                    // on the pad stay where they are.
                    if( characters[ i ].CharacterType != CharacterTypeId.Hero )
                    {
                        continue;
                    }

                    if( characters[ i ].Type == MapObjectType.Character )
                    {
                        AppSupportFunctions.AlterPosition( characters[ i ], destinationTeleporter.Position, destinationTeleporter.MapAreaRef );
                        characters[ i ].SetVisualPositionFromGridPosition();

                        AppFunctionsManager.ComputeHeroVisibility( characters[ i ].MapAreaRef );
                    }
                }
            }
        }

        /// <summary>
        /// Repairs the item at index Int1 of the character's Items list to full durability for 2
        /// gold per missing point, paid from the hero's or the party's gold. Without enough gold
        /// the result is NotEnoughGold and nothing changes. Example: Durability 40 with 25
        /// remaining costs (40 - 25) * 2 = 30 gold.
        /// </summary>
        public void RepairItem( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject character = ( MapObject )variablesInput.ObjectSlot1;
            ItemComponent itemComp = character.Items[variablesInput.Int1].Object.GetComponent<ItemComponent>();
            
            int gold = AppHelpers.GetGoldFromHeroOrPary( character );
            int itemDamage = itemComp.Durability - itemComp.DurabilityRemaining;
            int goldCost = itemDamage * 2;
            if( goldCost > gold )
            {
                resultOutput = FunctionResultId.NotEnoughGold;
            }
            else
            {
                gold -= goldCost;
                AppHelpers.SetGoldFromHeroOrPary( character, gold );
                itemComp.DurabilityRemaining = itemComp.Durability;
            }
        }

        /// <summary>
        /// Sells a held item into party gold. A bulk item sells its whole stack at one ninth of the
        /// listed price per unit. A single item sells at the full price and loses one from its
        /// stack. The holder is removed once its stack is zero or below.
        /// </summary>
        public void SellItem( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject character = ( MapObject )variablesInput.ObjectSlot1;
            ItemHolder holder = ( ItemHolder )variablesInput.ObjectSlot2;

            int priceGold = holder.Object.GetComponent<SpecialPowerComponent>().Gold;

            if( holder.Object.GetComponent<SpecialPowerComponent>().IsBulk )
            {
                // The division truncates before the multiplication. Example: listed Gold 45 and a
                // stack of 4 give (45 / 9) * 4 = 20; listed Gold 40 gives 4 * 4 = 16. PurchaseItem
                // gives bulk items a stack of 9, so a full stack sells back for at most its price.
                priceGold = ( holder.Object.GetComponent<SpecialPowerComponent>().Gold / 9 ) * holder.Stack;
                holder.Stack = 0;
                AppData.Session.PartyGold += priceGold;
            }
            else
            {
                AppData.Session.PartyGold += holder.Object.GetComponent<SpecialPowerComponent>().Gold;
                holder.Stack --;
            }

            if( holder.Stack <= 0 )
            {
                character.Items.Remove( holder );
            }
        }

        /// <summary>
        /// Buys an item for the character with party gold, at the price held in its
        /// SpecialPowerComponent's Gold. With too little gold the result is NotEnoughGold and
        /// nothing is bought. Otherwise the gold is deducted, a holder is created, bulk items get a
        /// stack of 9, and buying either trap power sets a village tutorial flag.
        /// </summary>
        public void PurchaseItem( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            GameObject item = ( GameObject )variablesInput.ObjectSlot2; //get id from item
            MapObject character = ( MapObject )variablesInput.ObjectSlot1;

            //check if has enough gold
            int price = 0;
            price = item.GetComponent<SpecialPowerComponent>().Gold;
            // The price is compared with party gold, so having exactly the price is enough.
            if( price > AppData.Session.PartyGold )
            {
                resultOutput = FunctionResultId.NotEnoughGold;
            }
            else
            {
                AppData.Session.PartyGold -= price;
                ItemHolder holderAdded = AppSupportFunctions.CreateHolderPower( item.Id, character );
                if( holderAdded != null && item.GetComponent<SpecialPowerComponent>().IsBulk )
                {
                    holderAdded.Stack = 9;
                }

                if( item.Id == "spellDetectTraps" )
                {
                    if( AppData.Checkpoint != null )
                        AppData.Checkpoint.TutorialVillageBuyDetectTraps = true;
                }
                else if( item.Id == "spellDisarmTrap" )
                {
                    if( AppData.Checkpoint != null )
                        AppData.Checkpoint.TutorialVillageBuyDisarmTraps = true;
                }
            }
        }

        /// <summary>
        /// Passes the attacker, the defender, the damage from Int1 and the shields from Int2 on to
        /// AppSupportFunctions.AttackCharacter.
        /// </summary>
        public void AttackCharacter( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject attacker = ( MapObject )variablesInput.ObjectSlot1;
            MapObject defender = ( MapObject )variablesInput.ObjectSlot2;
            int damage = variablesInput.Int1;
            int shields = variablesInput.Int2;

            AppSupportFunctions.AttackCharacter( attacker, defender, damage, shields );
        }

        /// <summary>
        /// Requests a skip only while a dialogue is running. The Dialogue case of UpdateGameState
        /// reads the flag on its next pass, ends the dialogue and clears the speech bubbles.
        /// </summary>
        public void SkipDialogue( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            if( AppData.Session.State == InGameStateId.Dialogue ) 
            {
                AppData.Session.Data.SkipDialogue = true;
            }
        }
        #endregion

        /// <summary>
        /// Turns an A* result into a monster walk. On success the path arrives in
        /// NextVariables.ObjectSlot1. On failure the state returns to BeginMonstersTurn, so the
        /// next monster in the queue takes its turn.
        /// </summary>
        public void CreateMonsterMovementFromAStarResult( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            MapObject character = ( MapObject )variablesInput.ObjectSlot1;
            if( resultInput == FunctionResultId.Succesfull )
            {
                List<PathFinderNode> closestPathToDest = ( List<PathFinderNode> )variablesInput.NextVariables.ObjectSlot1;

                //remove the first and last path, these positions are the same for hero and monster
                List<GridCell> pathToGo = new List<GridCell>( closestPathToDest.Count );
                // Example: a 5-node path gives 3 walking steps. The nodes are area-relative and
                // get the area's X and Y added.
                for( int i = 1; i < closestPathToDest.Count - 1; i++ ) pathToGo.Add( new GridCell( closestPathToDest[ i ].X + character.MapAreaRef.X, closestPathToDest[ i ].Y + character.MapAreaRef.Y ) );

                AppFunctionsManager.MoveMonsterInMap( character, pathToGo, 0, 0.0f );
            }
            else
            {
                AppData.Session.State = InGameStateId.BeginMonstersTurn;
            }
        }

        /// <summary>
        /// Runs AppSupportFunctions.FindAStarPathBetweenTiles toward GridCellSlot1 from
        /// GridCellSlot2, within the mover's remaining moves, passing Bool1 through. On success the
        /// node list is returned in ObjectSlot1 of a new Variables; otherwise the output Variables
        /// stays null and the result code holds the outcome.
        /// </summary>
        public void FindAStarPathBetweenTiles( Variables variablesInput, FunctionResultId resultInput, out Variables variablesOutput, out FunctionResultId resultOutput )
        {
            variablesOutput = null;
            resultOutput = FunctionResultId.Unknown;

            List<PathFinderNode> closestPathToTarget = null;
            MapArea mapObject = ( MapArea )variablesInput.ObjectSlot1;
            MapObject moveable = ( MapObject )variablesInput.ObjectSlot2;
            GridCell targetPosition = variablesInput.GridCellSlot1;
            GridCell testcase = variablesInput.GridCellSlot2;
            resultOutput = AppSupportFunctions.FindAStarPathBetweenTiles( mapObject, moveable, targetPosition, testcase, variablesInput.Bool1, moveable.MovesRemaining, false, out closestPathToTarget );
            if( resultOutput == FunctionResultId.Succesfull )
            {
                variablesOutput = Variables.Create();
                variablesOutput.ObjectSlot1 = closestPathToTarget;
                // path found
            }
            else
            {

            }
        }

        /// <summary>
        /// Per-frame driver of the in-game state machine: elapsedTime is the frame's duration and
        /// elapsedTimeStart a running total used for timed states. It runs only in the Game app
        /// state and, in singleplayer, not while the pause or encyclopedia grid is visible. It
        /// checks for defeat and boss victory, records state changes, runs the current state's
        /// case, and advances the hourglass animation.
        /// </summary>
        public void UpdateGameState( float elapsedTime, float elapsedTimeStart )
        {
            if( AppData.Session == null )
                return;
            if( AppData.State != AppState.Game )
                return;
            if( AppData.Session.SessionModeId == GameSessionModeId.Singleplayer )
            {
                // Only singleplayer pauses; in multiplayer the state machine keeps running behind
                // these overlays.
                if( App.Singleton.MainPage.pauseGrid.IsVisible() )
                    return;
                if( App.Singleton.MainPage.GameControl.EncyclopediaGrid.IsVisible() )
                    return;
            }

            // A hero counts as still in play when it is neither dead nor exited from the dungeon.
            bool heroIsAlive = false; //end game over defeat condition
            for( int j = 0; j < AppData.Session.HeroRefs.Count; ++ j )
            {
                if( !AppData.Session.HeroRefs[ j ].IsDead && !AppData.Session.HeroRefs[ j ].IsExitedDungeon )
                {
                    heroIsAlive = true;
                    break;
                }
            }
            // Defeat begins when the party is not empty and no hero is in play, unless the session
            // is already in a death state, loading a checkpoint, on the victory screen or in a
            // dialogue. Exited heroes count as out of play, so this also applies when every hero
            // has left the dungeon outside those states.
            if( AppData.Session.HeroRefs.Count > 0 && AppData.Session.State != InGameStateId.DeathGameOver && !heroIsAlive && AppData.Session.State != InGameStateId.BeginDeathGameOver && AppData.Session.State != InGameStateId.LoadCheckpoint && AppData.Session.State != InGameStateId.VictoryScreen && AppData.Session.State != InGameStateId.Dialogue )
            {
                //has to create the delay for the defeat animation
                AppData.Session.State = InGameStateId.BeginDeathGameOver;
            }

            // Once the boss is beaten, the state is forced to FinalBossDefeated on every pass
            // until GameEnded is set. The enemy-turn border lerp is reset when the state differs
            // from the last recorded one.
            if( AppData.Session.Data.BossDefeated && !AppData.Session.Data.GameEnded )
            {
                if( AppData.Session.State != LastState )
                {
                    App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp = 0.0f;
                }
                AppData.Session.State = InGameStateId.FinalBossDefeated;
            }
            
            // lastState keeps the previous pass's state for the entry checks inside the switch,
            // while the fields are updated here on each change. Example: entering Roll at total
            // time 10.0 sets LastTimeStateChanged to 10.0, and the Roll case proceeds once the
            // total reaches 11.5.
            InGameStateId lastState = LastState;
            if( LastState != AppData.Session.State )
            {
                LastTimeStateChanged = elapsedTimeStart;
                LastState = AppData.Session.State;
            }
            
            switch( AppData.Session.State )
            {
                case InGameStateId.None:
                    break;
                case InGameStateId.FadingIn:
                    // The game starts once the black screen has been collapsed. The map script's
                    // OnStart runs with the state at None and may put the session into another
                    // state.
                    if( App.Singleton.MainPage.BlackScreen.Visibility == Visibility.Collapsed )
                    {
                        //start game
                        AppData.Session.State = InGameStateId.None;
                        AppData.Session.Map.Script.RaiseEvent( AdvancedScriptEventId.OnStart );
                        // If OnStart left the state at None and no hero has both an action and a
                        // move left, the turn is passed on starting from the first hero.
                        if( AppData.Session.State == InGameStateId.None )
                        {
                            bool active = false;
                            for( int i = 0; i < AppData.Session.HeroRefs.Count; ++i )
                            {
                                if( AppData.Session.HeroRefs[ i ].ActionsRemaining > 0 && AppData.Session.HeroRefs[ i ].MovesRemainingProperty > 0 )
                                {
                                    active = true;
                                    break;
                                }
                            }
                            if( !active )
                            {
                                AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.HeroRefs[ 0 ] );
                            }
                        }
                    }
                    break;
                case InGameStateId.RollSkullEvent:
                    break;
                case InGameStateId.RollSkullEventCompleted:
                    // Resolves a pickup roll after a 0.25 s pause. The rolled object is hidden,
                    // its roller becomes the only roller with its number, and the object's script
                    // is given the roller and its position before OnRollCompleted is raised. The
                    // roller then spends an action and its move is closed out.
                    if( elapsedTimeStart - LastTimeStateChanged >= 0.25f )
                    {
                        AppData.Session.Data.RollPickupObject.IsHidden = true;
                        AppData.Session.Data.RollNumbers.Clear();
                        AppData.Session.Data.Rollers.Clear();

                        AppData.Session.Data.Rollers.Add( AppData.Session.Data.RollPickupCharacter );
                        AppData.Session.Data.RollNumbers.Add( AppData.Session.Data.RollPickupNumber );

                        ScriptComponent script = AppData.Session.Data.RollPickupObject.GetComponent<ScriptComponent>();
                        if( script != null )
                        {
                            script.ClearValues( AppData.Session.Data.RollPickupCharacter, AppData.Session.Data.RollPickupCharacter.MapAreaRef );
                            script.TargetLocations.Add( AppData.Session.Data.RollPickupCharacter.Position );
                            script.RaiseEvent( AdvancedScriptEventId.OnRollCompleted );
                        }

                        // The state is reset to None before the turn calls, the same order the
                        // other cases use when they hand over through CharacterHasMadeHisMove.
                        AppData.Session.State = InGameStateId.None;
                        AppSupportFunctions.ReduceActionPoint( AppData.Session.Data.RollPickupCharacter );
                        AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.Data.RollPickupCharacter );
                    }
                    break;
                case InGameStateId.AzkallorInterventionRollSkullProccessingResults:
                    // Applies the rolled intervention two seconds after the skull roll resolved.
                    // AppData.Session.Data.Rollers holds the heroes it affects.
                    if( elapsedTimeStart - LastTimeStateChanged >= 2.0f )
                    {
                        AppData.Session.Azkallor.Speech( null );
                        AppData.Session.State = InGameStateId.None;

                        if( AppData.Session.Azkallor.InterventionId != AzkallorInterventionId.None )
                        {
                            switch( AppData.Session.Azkallor.InterventionId )
                            {
                                case AzkallorInterventionId.None:
                                    break;
                                case AzkallorInterventionId.NothingHappens:
                                    break;
                                case AzkallorInterventionId.RiseDead:
                                    // RiseDead revives each roller, visible, with 2 health and no
                                    // actions or moves left, closes out its move and moves the
                                    // camera to it quickly.
                                    for( int i = 0; i < AppData.Session.Data.Rollers.Count; ++i )
                                    {
                                        AppData.Session.Data.Rollers[ i ].HappyTimer = 1.2f;
                                        AppData.Session.Data.Rollers[ i ].ActionsRemaining = 0;
                                        AppData.Session.Data.Rollers[ i ].MovesRemaining = 0;
                                        AppData.Session.Data.Rollers[ i ].IsDead = false;
                                        AppData.Session.Data.Rollers[ i ].IsHidden = false;
                                        AppData.Session.Data.Rollers[ i ].Health = 2;
                                        AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.Data.Rollers[ i ] );
                                        App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation.SetDrawOrderAs( AppData.Session.Data.Rollers[ i ].Presentator, false );
                                        App.Singleton.MainPage.GameControl.MapControl.CenterToObject( AppData.Session.Data.Rollers[ i ], DarkQuestSilverlight.Controls.CenterAnimationId.Fast );
                                    }
                                    break;
                                case AzkallorInterventionId.LoseTurnActions:
                                    for( int i = 0; i < AppData.Session.Data.Rollers.Count; ++i )
                                    {
                                        AppData.Session.Data.Rollers[ i ].UnhappyTimer = 1.2f;
                                        AppData.Session.Data.Rollers[ i ].ActionsRemaining = 0;
                                        AppData.Session.Data.Rollers[ i ].MovesRemaining = 0;
                                        AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.Data.Rollers[ i ] );
                                    }
                                    break;
                                case AzkallorInterventionId.LoseTurn:
                                    // LoseTurn zeroes the actions and moves of every hero, not
                                    // only of the rollers, and then hands the turn on from the
                                    // current hero.
                                    for( int i = 0; i < AppData.Session.HeroRefs.Count; ++ i )
                                    {
                                        AppData.Session.HeroRefs[ i ].ActionsRemaining = 0;
                                        AppData.Session.HeroRefs[ i ].MovesRemaining = 0;
                                    }
                                    AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.HeroTurnRef, 2, false );
                                    for( int i = 0; i < AppData.Session.Data.Rollers.Count; ++i )
                                    {
                                        AppData.Session.Data.Rollers[ i ].UnhappyTimer = 1.2f;
                                    }
                                    break;
                                case AzkallorInterventionId.LoseGold:
                                    // Party gold is clamped at zero. Example: 25 gold and a 30
                                    // gold loss leave 0, while the text at the first roller still
                                    // shows -30 gold.
                                    AppData.Session.PartyGold -= AppData.Session.Azkallor.GoldChange;
                                    if( AppData.Session.PartyGold <= 0 )
                                        AppData.Session.PartyGold = 0;
                                    App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(string.Format( "-{0} gold", AppData.Session.Azkallor.GoldChange ), AppData.Session.Data.Rollers[ 0 ].Position );
                                    for( int i = 0; i < AppData.Session.Data.Rollers.Count; ++i )
                                    {
                                        AppData.Session.Data.Rollers[ i ].UnhappyTimer = 1.2f;                                        
                                    }
                                    break;
                                case AzkallorInterventionId.GainExtraAction:
                                    for( int i = 0; i < AppData.Session.Data.Rollers.Count; ++i )
                                    {
                                        AppData.Session.Data.Rollers[ i ].HappyTimer = 1.2f;
                                        AppData.Session.Data.Rollers[ i ].ActionsRemaining ++;
                                    }
                                    break;
                                case AzkallorInterventionId.Lose1Health:
                                case AzkallorInterventionId.Lose2Health:
                                    // Lose1Health and Lose2Health share this case with damage 1 or
                                    // 2, dealt as Chaotic damage. A roller who dies while leading
                                    // makes the game search for a new leader.
                                    int damage = 1;
                                    if( AppData.Session.Azkallor.InterventionId == AzkallorInterventionId.Lose2Health )
                                        damage = 2;
                                    for( int i = 0; i < AppData.Session.Data.Rollers.Count; ++i )
                                    {
                                        AppSupportFunctions.ReceiveDamage( null, AppData.Session.Data.Rollers[ i ], damage, DamageType.Chaotic, false );
                                        App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect("-" + damage.ToString() + " Health", AppData.Session.Data.Rollers[ i ].Position );
                                        AppData.Session.Data.Rollers[ i ].HurtTimer = 1.2f;
                                        if( AppData.Session.Data.Rollers[ i ].IsDead && AppData.Session.Data.Rollers[ i ] == AppData.Session.LeaderHeroRef )
                                        {
                                            AppSupportFunctions.SearchForNewLeader();
                                        }
                                    }
                                    break;
                                case AzkallorInterventionId.Gain1HealthPoint:
                                    for( int i = 0; i < AppData.Session.Data.Rollers.Count; ++i )
                                    {
                                        // Health rises by one but is capped at the roller's Life
                                        // attribute; a roller at full health stays there while the
                                        // "+1 Health!" text still shows.
                                        AppData.Session.Data.Rollers[ i ].Health ++;
                                        if( AppData.Session.Data.Rollers[ i ].Health > AppSupportFunctions.GetAttributeValueFromMapObject( AttributeId.Life, AppData.Session.Data.Rollers[ i ] ) )
                                            AppData.Session.Data.Rollers[ i ].Health = AppSupportFunctions.GetAttributeValueFromMapObject( AttributeId.Life, AppData.Session.Data.Rollers[ i ] );
                                        App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect( "+1 Health!", AppData.Session.Data.Rollers[ i ].Position );
                                        AppData.Session.Data.Rollers[ i ].HappyTimer = 1.2f;
                                    }
                                    break;
                                case AzkallorInterventionId.Custom:
                                    break;
                            }                            
                        }                        

                        // The intervention and its hero list are reset for the next one. If the
                        // current hero has no moves left, or the ruleset autoselects and that hero
                        // is dead, its move is closed out.
                        AppData.Session.Azkallor.InterventionId = AzkallorInterventionId.None;
                        AppData.Session.Azkallor.InterventionHeroes.Clear();
                        if( AppData.Session.HeroTurnRef != null )
                        {
                            if( AppData.Session.HeroTurnRef.MovesRemaining <= 0 || ( AppData.Session.Ruleset.AutoselectNextCharacter && AppData.Session.HeroTurnRef.IsDead ) )
                            {
                                AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.HeroTurnRef );
                            }
                        }
                    }
                    break;
                case InGameStateId.AzkallorInterventionRollSkull:
                    break;
                case InGameStateId.AzkallorInterventionFadeIn:
                    // Waits for the black screen to become fully opaque, then calls
                    // TurntoWhite(2.0) and starts the intervention speeches.
                    if( App.Singleton.MainPage.BlackScreen.Opacity >= 1.0f )
                    {
                        App.Singleton.MainPage.TurntoWhite( 2.0f );
                        AppData.Session.State = InGameStateId.AzkallorIntervention;
                    }
                    break;
                case InGameStateId.AzkallorIntervention:
                    // The first pass starts typing the current speech. Later passes advance the
                    // typer, mirror the typed text in Azkallor's bubble and, when a speech
                    // completes, start the next one. After the last speech the intervention heroes
                    // become the rollers and the session waits in AzkallorInterventionRollSkull,
                    // which this switch does not advance.
                    if( !AppData.Session.Data.SpeechStarted )
                    {
                        AppData.Session.Data.SpeechStarted = true;
                        AppData.Session.Data.TextTyper.Start( AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].Text, true );
                    }
                    else
                    {
                        AppData.Session.Data.TextTyper.Update( elapsedTime, elapsedTimeStart );
                        string objectName = AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].MapObjectName;
                        if( AppData.Session.Data.TextTyper.IsCompleted )
                        {
                            AppData.Session.Data.DialogueSpeechIndex++;
                            if( AppData.Session.Data.DialogueSpeechIndex >= AppData.Session.Data.DialogueSpeeches.Count )
                            {
                                AppData.Session.Data.Rollers.Clear();
                                AppData.Session.Data.Rollers.AddRange( AppData.Session.Azkallor.InterventionHeroes );
                                AppData.Session.State = InGameStateId.AzkallorInterventionRollSkull;
                            }
                            else
                            {
                                AppData.Session.Data.TextTyper.Start( AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].Text, false );
                            }
                        }
                        else
                        {
                            AppData.Session.Azkallor.Speech( AppData.Session.Data.TextTyper.TextTyped );
                        }
                    }
                    break;
                case InGameStateId.Dialogue:
                    // DialogueIsApproved is set on every pass while the dialogue runs.
                    AppData.Session.Data.DialogueIsApproved = true;
                    // A skip clears the flag, ends the dialogue, clears both kinds of speech
                    // bubble and finds out who plays next. No OnEndDialogue script is raised on
                    // this path, unlike in ContinueDialogue.
                    if( AppData.Session.Data.SkipDialogue )
                    {
                        AppData.Session.Data.SkipDialogue = false;
                        AppData.Session.State = InGameStateId.None;

                        AppData.Session.Azkallor.Speech( null );
                        if( AppData.Session.Data.LastSpeaker != null )
                        {
                            AppData.Session.Data.LastSpeaker.DialogueText = null;
                        }
                        AppSupportFunctions.FindOutWhosPlayingNextAfterDialogue();
                    }
                    else
                    {
                        // A speech's first pass starts typing and centres the camera on a living
                        // named speaker. A missing or dead speaker makes the dialogue move
                        // straight on through ContinueDialogue.
                        if( !AppData.Session.Data.SpeechStarted )
                        {
                            AppData.Session.Data.SpeechStarted = true;
                            AppData.Session.Data.TextTyper.Start( AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].Text );
                            string objectName = AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].MapObjectName;
                            if( objectName == null || objectName == string.Empty || objectName == "Azkallor" )
                            {
                            }
                            else
                            {
                                
                                MapObject mapObject = AppHelpers.FindGlobalMapObjectWithName( AppData.Session.Map, AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].MapObjectName );
                                if( mapObject != null )
                                    mapObject.DialogueCompleted = false;
                                if( mapObject != null && !mapObject.IsDead )
                                {
                                    App.Singleton.MainPage.GameControl.MapControl.CenterToObject( mapObject.Position, DarkQuestSilverlight.Controls.CenterAnimationId.Default );
                                }
                                else
                                {
                                    AppFunctionsManager.ContinueDialogue();
                                }
                            }
                        }
                        else
                        {
                            // Later passes advance the typer and copy the typed text into
                            // Azkallor's bubble or the speaker's DialogueText; the speaker's
                            // DialogueCompleted turns true once the full text is typed. When
                            // typing completes, IsWaitingUserInputForNextDialogue is set, and
                            // ContinueDialogue moves to the next speech.
                            AppData.Session.Data.TextTyper.Update( elapsedTime, elapsedTimeStart );
                            string objectName = AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].MapObjectName;
                            if( objectName == null || objectName == string.Empty || objectName == "Azkallor" )
                            {
                                AppData.Session.Azkallor.Speech( AppData.Session.Data.TextTyper.TextTyped );
                            }
                            else
                            {
                                AppData.Session.Data.LastSpeaker = AppHelpers.FindGlobalMapObjectWithName( AppData.Session.Map, objectName );
                                if( AppData.Session.Data.LastSpeaker != null )
                                {
                                    AppData.Session.Data.LastSpeaker.DialogueText = AppData.Session.Data.TextTyper.TextTyped;
                                    if( AppData.Session.Data.TextTyper.TextTyped == AppData.Session.Data.TextTyper.TextToType )
                                    {
                                        AppData.Session.Data.LastSpeaker.DialogueCompleted = true;
                                    }
                                }
                            }
                            if( AppData.Session.Data.TextTyper.IsCompleted )
                            {
                                AppData.Session.Data.IsWaitingUserInputForNextDialogue = true;                                
                            }
                        }
                    }
                    break;
                case InGameStateId.TimeIsUp:
                    // Time-up speeches are typed in Azkallor's bubble with the camera on the
                    // leader. After the last one every hero is killed and the defeat sequence
                    // starts.
                    if( !AppData.Session.Data.SpeechStarted )
                    {
                        if( AppData.Session.LeaderHeroRef != null )
                            App.Singleton.MainPage.GameControl.MapControl.CenterToObject( AppData.Session.LeaderHeroRef, DarkQuestSilverlight.Controls.CenterAnimationId.Default );
                        AppData.Session.Data.SpeechStarted = true;
                        AppData.Session.Data.TextTyper.Start( AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].Text );
                    }
                    else
                    {
                        AppData.Session.Data.TextTyper.Update( elapsedTime, elapsedTimeStart );
                        AppData.Session.Azkallor.Speech( AppData.Session.Data.TextTyper.TextTyped );
                        if( AppData.Session.Data.TextTyper.IsCompleted )
                        {
                            AppData.Session.Data.DialogueSpeechIndex++;
                            if( AppData.Session.Data.DialogueSpeechIndex >= AppData.Session.Data.DialogueSpeeches.Count )
                            {
                                for( int i = 0; i < AppData.Session.HeroRefs.Count; ++ i )
                                {
                                    MapObject heroToKill = AppData.Session.HeroRefs[ i ];
                                    AppSupportFunctions.KillCharacter( heroToKill, null );
                                    // IsDead and Health are set after KillCharacter, so every hero
                                    // ends dead with zero health before BeginDeathGameOver.
                                    heroToKill.IsDead = true;
                                    heroToKill.Health = 0;
                                }

                                AppData.Session.Azkallor.Speech( null );
                                AppData.Session.State = InGameStateId.BeginDeathGameOver;
                            }
                            else
                            {
                                AppData.Session.Data.TextTyper.Start( AppData.Session.Data.DialogueSpeeches[ AppData.Session.Data.DialogueSpeechIndex ].Text );
                            }
                        }
                    }
                    break;
                case InGameStateId.DeathGameOver:
                    
                    // The defeat screen fades in at 1.25 opacity per second, so it is opaque after
                    // 0.8 s. The canvas then slides from a top margin of 720 to 0 with the
                    // movement animator, after which the button rows appear and their top margins
                    // grow toward 312 and 577.
                    App.Singleton.MainPage.GameControl.VictoryScreen.Opacity += elapsedTime * 1.25f;
                    
                    if( App.Singleton.MainPage.GameControl.VictoryScreen.Opacity >= 1.0f )
                    {
                        App.Singleton.MainPage.GameControl.VictoryScreen.Opacity = 1.0f;
                        
                        App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.PlayToMax();
                        float compTop1 = AppHelpers.Lerp( 720, 0, App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.LerpValue );                        
                        App.Singleton.MainPage.GameControl.VictoryCanvas.Margin = new Thickness( 0, compTop1, 0, 0 );
                        if( App.Singleton.MainPage.GameControl.VictoryCanvas.Margin.Top == 0 )
                        {
                            App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent.Visibility = Visibility.Visible;
                            // The second button row is shown only in singleplayer.
                            if( AppData.Session.SessionModeId == GameSessionModeId.Singleplayer )
                            {
                                App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Parent.Visibility = Visibility.Visible;
                            }

                            App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.PlayToMax();
                            float padding1 = AppHelpers.Lerp( 0, 312, App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.LerpValue );
                            float padding2 = AppHelpers.Lerp( 0, 577, App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.LerpValue );
                            Thickness margin = ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent ).Margin;
                            ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent ).Margin = new Thickness( margin.Left, padding1, margin.Right, 0 );

                            Thickness margin2 = ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Parent ).Margin;
                            ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Parent ).Margin = new Thickness( margin2.Left, padding2, margin2.Right, 0 );
                        }
                    }
                    break;
                case InGameStateId.BeginDeathGameOver:
                    
                    // After a one-second wait comes a one-time setup: the defeat image shows, the
                    // victory image hides, and only the quit and replay buttons are visible. The
                    // screen is made transparent, with the canvas pushed down by 720 and both
                    // button rows hidden at top margin 0. Both animators are at their minimum and
                    // all stars are hidden.
                    if( elapsedTimeStart - LastTimeStateChanged >= 1.0f )
                    {
                        App.Singleton.MainPage.GameControl.DefeatImage.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.VictoryImage.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.TravelVillageTextButton.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.PlayAgainButton.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.QuitToMenuButtonFromMultiplayer.Parent.Visibility = Visibility.Collapsed;

                        // QuitToMenuButton and ReplayLevelButton are collapsed and then made
                        // visible again, so they end up visible.
                        App.Singleton.MainPage.GameControl.QuitToMenuButton.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.ReplayLevelButton.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.QuitToMenuButton.Parent.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.ReplayLevelButton.Parent.Visibility = Visibility.Visible;

                        // In multiplayer the replay button reads End Game instead of Replay.
                        if( AppData.Session.SessionModeId == GameSessionModeId.Multiplayer )
                        {
                            App.Singleton.MainPage.GameControl.ReplayLevelButton.Text = "End Game";
                        }
                        else
                        {
                            App.Singleton.MainPage.GameControl.ReplayLevelButton.Text = "Replay";
                        }
                        
                        AppData.Session.State = InGameStateId.DeathGameOver;
                        AppAudio.PlaySfx( SoundId.Defeat );
                        App.Singleton.MainPage.GameControl.VictoryScreen.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.VictoryScreen.Opacity = 0.0f;
                        App.Singleton.MainPage.GameControl.VictoryCanvas.Margin = new Thickness( 0, 720, 0, 0 );
                        Thickness margin = ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent ).Margin;
                        ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent ).Margin = new Thickness( margin.Left, 0, margin.Right, margin.Bottom );
                        Thickness margin2 = ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Parent ).Margin;
                        ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Parent ).Margin = new Thickness( margin2.Left, 0, margin2.Right, margin2.Bottom );
                        App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Parent.Visibility = Visibility.Collapsed;
                        
                        App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.PlayToMin();
                        App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.LerpValue = 0.0f;
                        App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.PlayToMin();
                        App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.LerpValue = 0.0f;

                        
                        App.Singleton.MainPage.GameControl.Star1Full.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.Star2Full.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.Star3Full.Visibility = Visibility.Collapsed;
                    }
                    break;
                                    
                case InGameStateId.LoadCheckpoint:
                    // The map is built only once BlackScreen.Opacity reaches 1. The loaders set
                    // the state and wait for this; ReturnLastCheckpoint sets the opacity to 1
                    // itself.
                    if( App.Singleton.MainPage.BlackScreen.Opacity >= 1.0f )
                    {
                        App.Singleton.MainPage.LoadingScreenIsVisible = false;
                        
                        //get data
                        string adventureName = AppData.SelectedAdventureToPlay;
                        // Without a checkpoint, the adventure in SelectedAdventureToPlay is loaded
                        // at its first area. A checkpoint overrides both the adventure and the
                        // area.
                        string mapAreaName = string.Empty;
                        if( AppData.Checkpoint != null )
                        {
                            adventureName = AppData.Checkpoint.AdventureId;
                            mapAreaName = AppData.Checkpoint.MapAreaId;
                        }
                        XmlData adventureXml = AppHelpers.LoadXmlFromPackagedContents( "Content/Adventures/" + adventureName );
                        
                        //load caching data, rebase hero refs
                        bool allocateScriptingEngineData = false;
                        // A saved runtime state, in files named after the save with _state and
                        // _state_static, is loaded when present. HeroRefs is then rebuilt from
                        // every HeroesA hero character found in any area. Without such a file, the
                        // adventure XML is executed to build the map.
                        if( AppData.Checkpoint != null && CheckpointData.FileExistsOnDisk( AppData.Checkpoint.SaveFileName + "_state" ) )
                        {
                            AppData.Session.HeroRefs.Clear();
                            
                            allocateScriptingEngineData = true;
                            StateSaveLoading.Load( AppData.Checkpoint.SaveFileName + "_state", AppData.Checkpoint.SaveFileName + "_state_static" );
                            for( int i = 0; i < AppData.Session.Map.Areas.Count; ++ i )
                            {
                                for( int j = 0; j < AppData.Session.Map.Areas[ i ].MapObjects.Count; ++ j )
                                {
                                    if( AppData.Session.Map.Areas[ i ].MapObjects[ j ].Type == MapObjectType.Character 
                                     && AppData.Session.Map.Areas[ i ].MapObjects[ j ].CharacterType == CharacterTypeId.Hero
                                     && AppData.Session.Map.Areas[ i ].MapObjects[ j ].Team == "HeroesA")
                                    {
                                        //this hero will be rebased with this reference
                                        AppData.Session.HeroRefs.Add( AppData.Session.Map.Areas[ i ].MapObjects[ j ] );
                                    }
                                }
                            }
                        }
                        else if( adventureXml != null )
                        {
                            XmlScriptingLanguage sl = new XmlScriptingLanguage();
                            sl.Execute( adventureXml );
                        }
                        AppData.AdventureXml = adventureXml;
                        
                        //restore the checkpoint
                        App.Singleton.MainPage.GameControl.MapControl.ClearMapObjects();
                        // The quest text comes from the adventure's Objective value.
                        App.Singleton.MainPage.GameControl.QuestSpeech.Text = adventureXml.GetValue( "Objective" );
                        
                        //recreate them from the checkpoint data
                        List<MapObject> buildHeroesFromCheckpoint = new List<MapObject>();

                        List<MapObject> buildHeroesSorted = new List<MapObject>();
                        // Heroes are recreated from checkpoint data only when no saved state was
                        // loaded; otherwise the heroes found in the loaded state are reused. In a
                        // replay each recreated hero gets one extra health point.
                        if( AppData.Checkpoint != null && !allocateScriptingEngineData )
                        {
                            for( int i = 0; i < AppData.Checkpoint.Heroes.Count; ++i )
                            {
                                MapObject desc = AppSupportFunctions.CreateHeroCharacter( AppData.Checkpoint.Heroes[ i ].Id );
                                buildHeroesFromCheckpoint.Add( desc );
                                desc.IsDead = AppData.Checkpoint.Heroes[ i ].IsDead;
                                desc.IsHidden = AppData.Checkpoint.Heroes[ i ].IsHidden;
                                desc.Health = AppData.Checkpoint.Heroes[ i ].Health;
                                desc.Items.Clear();

                                if( AppData.Session.IsReplayingGame )
                                    desc.Health ++;

                                for( int j = 0; j < AppData.Checkpoint.Heroes[ i ].Items.Count; ++j )
                                {
                                    ItemHolder tempItem = AppSupportFunctions.CreateHolderPower( AppData.Checkpoint.Heroes[ i ].Items[ j ].Id, desc );
                                    tempItem.Index = AppData.Checkpoint.Heroes[ i ].Items[ j ].SlotIndex;
                                    tempItem.Stack = AppData.Checkpoint.Heroes[ i ].Items[ j ].Count;
                                    tempItem.Slot = AppData.Checkpoint.Heroes[ i ].Items[ j ].Slot;
                                }
                            }
                        }
                        else
                        {
                            buildHeroesFromCheckpoint.AddRange( AppData.Session.HeroRefs.ToArray() );
                        }

                        // Heroes are reordered as Barbarian, Wizard, DwarfHero, RangerSheila, and
                        // any other id is left out of the sorted list. This order decides which
                        // StartLocation each hero takes and which hero is index 0.
                        for( int i = 0; i < buildHeroesFromCheckpoint.Count; ++ i )
                        {
                            if( buildHeroesFromCheckpoint[ i ].Id == "Barbarian" )
                            {
                                buildHeroesSorted.Add( buildHeroesFromCheckpoint[ i ] );
                            }
                        }

                        for( int i = 0; i < buildHeroesFromCheckpoint.Count; ++i )
                        {
                            if( buildHeroesFromCheckpoint[ i ].Id == "Wizard" )
                            {
                                buildHeroesSorted.Add( buildHeroesFromCheckpoint[ i ] );
                            }
                        }

                        for( int i = 0; i < buildHeroesFromCheckpoint.Count; ++i )
                        {
                            if( buildHeroesFromCheckpoint[ i ].Id == "DwarfHero" )
                            {
                                buildHeroesSorted.Add( buildHeroesFromCheckpoint[ i ] );
                            }
                        }

                        for( int i = 0; i < buildHeroesFromCheckpoint.Count; ++i )
                        {
                            if( buildHeroesFromCheckpoint[ i ].Id == "RangerSheila" )
                            {
                                buildHeroesSorted.Add( buildHeroesFromCheckpoint[ i ] );
                            }
                        }

                        // Turn, spell and monster AI queue references from the previous run are
                        // cleared before the sorted heroes replace HeroRefs.
                        AppData.Session.HeroTurnRef = null;
                        AppData.Session.Data.ActiveMapObject = null;
                        AppData.Session.Data.SpellHolderToCast = null;
                        AppData.Session.Data.SpellTargets = null;
                        AppData.Session.Data.SpellToCast = null;
                        AppData.MonstersAIQueue.Clear();
                        AppData.Session.HeroRefs.Clear();
                        AppData.Session.HeroRefs.AddRange( buildHeroesSorted );
                        
                        // The start area is the one whose Id matches the checkpoint's area id. An
                        // empty id selects the first area, and an id with no match also leaves the
                        // first area.
                        MapArea sourceMap = AppData.Session.Map.Areas[ 0 ];
                        if( mapAreaName == string.Empty )
                            mapAreaName = AppData.Session.Map.Areas[ 0 ].Id;
                        
                        int count = 0;
                        for( int i = 0; i < AppData.Session.Map.Areas.Count; ++ i )
                        {
                            MapArea area = AppData.Session.Map.Areas[ i ];
                            if( mapAreaName != null && AppData.Session.Map.Areas[ i ].Id == mapAreaName )
                            {
                                sourceMap = area;
                                break;
                            }
                        }

                        // Fresh-start setup, skipped when a saved state was loaded. Every object
                        // in the start area gets its full movement, characters get one action,
                        // objects that are not heroes get full Life, monsters are put to sleep,
                        // and gold pickups get a random amount drawn with Next(20, 41).
                        if( !allocateScriptingEngineData )
                        {
                            //finish setting up the map
                            for( int i = 0; i < sourceMap.MapObjects.Count; ++ i )
                            {
                                sourceMap.MapObjects[ i ].MovesRemaining = sourceMap.MapObjects[ i ].Movement;
                                if( sourceMap.MapObjects[ i ].Type == MapObjectType.Character )
                                {
                                    sourceMap.MapObjects[ i ].ActionsRemaining = 1;
                                }
                                // Heroes keep the health set above, so stored health and the
                                // replay bonus survive.
                                if( !AppData.Session.HeroRefs.Contains( sourceMap.MapObjects[ i ] ) )
                                {
                                    sourceMap.MapObjects[ i ].Health = AppSupportFunctions.GetAttributeValueFromMapObject( AttributeId.Life, sourceMap.MapObjects[ i ] );
                                }
                                sourceMap.MapObjects[ i ].IsMonsterAwake = false;
                                if( sourceMap.MapObjects[ i ].Type == MapObjectType.Pickup
                                 && sourceMap.MapObjects[ i ].Gold > 0 )
                                {
                                    sourceMap.MapObjects[ i ].Gold = AppData.Session.Random.Next( 20, 41 );
                                }
                                
                                // StartLocation markers are filled with heroes in HeroRefs order;
                                // extra markers stay empty and extra heroes are not placed. Heroes
                                // appended to MapObjects during this loop are visited later in the
                                // same loop, so they also get their full moves, one action and
                                // IsMonsterAwake false.
                                if( sourceMap.MapObjects[ i ].Id == "StartLocation" )
                                {
                                    if( count < AppData.Session.HeroRefs.Count )
                                    {
                                        sourceMap.MapObjects.Add( AppData.Session.HeroRefs[ count ] );
                                        AppData.Session.HeroRefs[ count ].Position = sourceMap.MapObjects[ i ].Position;
                                        AppData.Session.HeroRefs[ count ].LastPosition = AppData.Session.HeroRefs[ count ].Position;
                                        AppData.Session.HeroRefs[ count ].PostionChangedOnce = false;
                                        AppData.Session.HeroRefs[ count ].Team = "HeroesA";
                                        AppData.Session.HeroRefs[ count ].MapAreaRef = sourceMap;
                                        AppData.Session.HeroRefs[ count ].SetVisualPositionFromGridPosition();
                                        AppSupportFunctions.AlterPosition( AppData.Session.HeroRefs[ count ], sourceMap.MapObjects[ i ].Position );
                                        ++count;
                                    }                                    
                                }
                            }
                        }

                        // Every gold pickup is labelled with its amount, for example "32 gold".
                        // This also runs after a saved state was loaded.
                        for( int i = 0; i < sourceMap.MapObjects.Count; ++ i )
                        {
                            if( sourceMap.MapObjects[ i ].Type == MapObjectType.Pickup
                             && sourceMap.MapObjects[ i ].Gold > 0 )
                            {
                                sourceMap.MapObjects[ i ].DisplayName = sourceMap.MapObjects[ i ].Gold.ToString() + " gold";
                            }
                        }

                        AppData.Session.Azkallor.Speech( null );

                        if( AppData.Checkpoint != null )
                        {
                            AppData.Session.TotalScore = AppData.Checkpoint.Score;
                            AppData.Session.PartyGold = AppData.Checkpoint.Gold;
                            // Checkpoint integer variables are read by position: 0 is lucky stars
                            // found, 1 is Azkallor's intervention count and 2 is the score.
                            AppData.Session.Azkallor.TimesIntervened = AppData.Checkpoint.IntVariables[ 1 ];
                            AppData.Session.LuckyStarsFound = AppData.Checkpoint.IntVariables[ 0 ];
                            AppData.Session.Score = AppData.Checkpoint.IntVariables[ 2 ];
                        }
                        else
                        {
                            AppData.Session.Score = 0;
                            AppData.Session.TotalScore = 0;
                            AppData.Session.PartyGold = 0;
                        }

                        if( AppData.Checkpoint != null )
                            AppData.Session.Turn = AppData.Checkpoint.Turn;

                        // A MaxTurns value in the adventure XML overrides the session's; when it
                        // is absent, the session keeps its current value.
                        string maxTurns = adventureXml.GetValue( "MaxTurns" );
                        if( maxTurns != null )
                        {
                            AppData.Session.MaxTurns = int.Parse( maxTurns );
                        }
                        App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated = sourceMap;

                        // start turn populations
                        AppData.Session.Data.PartyMovesMadeThisTurn = 1;
                        
                        // The turn goes to the first hero that is not exited, dead or hidden; if
                        // there is none, it stays with HeroRefs[0]. That hero also becomes leader
                        // and active object.
                        AppData.Session.HeroTurnRef = AppData.Session.HeroRefs[ 0 ];
                        for( int i = 0; i < AppData.Session.HeroRefs.Count; ++ i )
                        {
                            if( AppData.Session.HeroRefs[ i ].IsExitedDungeon )
                                continue;
                            if( AppData.Session.HeroRefs[ i ].IsDead )
                                continue;
                            if( AppData.Session.HeroRefs[ i ].IsHidden )
                                continue;
                            AppData.Session.HeroTurnRef = AppData.Session.HeroRefs[ i ];
                            break;
                        }
                        AppData.Session.LeaderHeroRef = AppData.Session.HeroTurnRef;
                        AppData.Session.Data.ActiveMapObject = AppData.Session.HeroTurnRef;
                        AppData.Session.Data.SelectedHeroes.Clear();

                        App.Singleton.MainPage.GameControl.Reset();

                        // The fade-in, at whose end OnStart is raised, is played only when starting
                        // in the first area; loading into a later area skips the start script.
                        if( sourceMap == AppData.Session.Map.Areas[ 0 ] )
                        {
                            AppData.Session.Map.Script.MapAreaRef = sourceMap;

                            AppData.Session.State = InGameStateId.FadingIn;
                        }
                        else
                        {
                            App.Singleton.MainPage.TurntoWhite( 1.6f );
                            AppData.Session.State = InGameStateId.None;
                        }

                        App.Singleton.MainPage.GameControl.MapControl.OnMapAreaActivated( sourceMap );
                        //if it is a fresh save, then new static objects have been activated throught raised events and have to be saved on disk as a new save
                        if( AppData.Checkpoint != null ) StateSaveLoading.SaveStaticObjects( AppData.Session.Map, AppData.Checkpoint.SaveFileName + "_state_static" );
                        
                        App.Singleton.MainPage.GameControl.MapControl.MouseGridPosition = AppData.Session.HeroTurnRef.Position;
                        // Visibility is computed for the first hero's area. The camera centres on
                        // the first hero in singleplayer, or on the local player's hero in
                        // multiplayer, where a hint about changing characters is also shown.
                        AppFunctionsManager.ComputeHeroVisibility( AppData.Session.HeroRefs[ 0 ].MapAreaRef );
                        if( AppData.Session.SessionModeId == GameSessionModeId.Singleplayer )
                            App.Singleton.MainPage.GameControl.MapControl.CenterToObject( AppData.Session.HeroRefs[ 0 ], DarkQuestSilverlight.Controls.CenterAnimationId.None );
                        else
                        {
                            App.Singleton.MainPage.GameControl.MapControl.CenterToObject( AppData.Session.HeroRefs[ AppData.NetworkScript.MyPlayer.PlayerIndex ], DarkQuestSilverlight.Controls.CenterAnimationId.None );
                            ScriptComponent.CharacterTalkLongSpeech( AppData.Session.HeroRefs[ AppData.NetworkScript.MyPlayer.PlayerIndex ], "You can change your character by tapping on him." );
                        }

                        // In multiplayer, the other side is sent an alive beep and then a
                        // LoadGameCompleted packet.
                        if( AppData.Session.SessionModeId == GameSessionModeId.Multiplayer )
                        {
                            AppData.NetworkScript.ExchangeAliveBeep();
                            AppData.NetworkScript.Writer.Begin( PacketId.LoadGameCompleted );
                            AppData.NetworkScript.Writer.End();
                            AppData.NetworkScript.Send();
                        }

                        GC.Collect();
                    }
                    break;
                case InGameStateId.BeginMinions:
                    // On entry the enemy-turn border is made visible but transparent and pushed
                    // left by its width. Each pass then raises the lerp by 2.55 per second, about
                    // 0.39 s in total, moving the margin from -500 to 0 and the opacity with it,
                    // and switches to BeginMonstersTurn at 1.
                    if( lastState != InGameStateId.BeginMinions )
                    {
                        App.Singleton.MainPage.GameControl.EnemyTurnBackground.Opacity = 0.0f;
                        App.Singleton.MainPage.GameControl.EnemyTurnBorder.Opacity = 0.0f;
                        App.Singleton.MainPage.GameControl.EnemyTurnBorder.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.EnemyTurnBorder.Margin = new Thickness( -App.Singleton.MainPage.GameControl.EnemyTurnBorder.Width, App.Singleton.MainPage.GameControl.EnemyTurnBorder.Margin.Top, 0.0f, 0.0f );
                        App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp = 0.0f;
                    }
                    App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp += elapsedTime * 2.55f;
                    if( App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp >= 1.0f )
                    {
                        App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp = 1.0f;
                        AppData.Session.State = InGameStateId.BeginMonstersTurn;
                    }
                    App.Singleton.MainPage.GameControl.EnemyTurnBorder.Opacity = App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp;
                    App.Singleton.MainPage.GameControl.EnemyTurnBorder.Margin = new Thickness( AppHelpers.Lerp( -500, 0, App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp ), App.Singleton.MainPage.GameControl.EnemyTurnBorder.Margin.Top, 0.0f, 0.0f );
                    break;
                case InGameStateId.EndMinions:
                    // The border lerp is reset when EndMinions is entered. AnimateOutMonstersTurn
                    // runs on every pass, and this case sets no next state itself.
                    if( lastState != InGameStateId.EndMinions )
                    {
                        App.Singleton.MainPage.GameControl.EnemyTurnBorderLerp = 0.0f;
                    }
                    AppSupportFunctions.AnimateOutMonstersTurn( elapsedTime );
                    break;
                case InGameStateId.Projectiles:
                    // A projectile has expired once its creation time plus its duration has
                    // passed. Expired ones are destroyed on the map each pass, while the list is
                    // kept until all of them have expired.
                    int totalExpiredProjectiles = 0;
                    for( int i = 0; i < AppData.Session.Data.Projectiles.Count; ++i )
                    {
                        Projectile projectile = AppData.Session.Data.Projectiles[ i ];
                        if( elapsedTimeStart >= projectile.TimeLength + projectile.TimeCreated )
                        {
                            totalExpiredProjectiles ++;
                            App.Singleton.MainPage.GameControl.MapControl.DestroyProjectile( projectile );
                        }
                    }
                    // When every projectile has expired, a default attack turns into BattleAttack;
                    // otherwise the pending script receives OnImpact.
                    if( totalExpiredProjectiles == AppData.Session.Data.Projectiles.Count )
                    {
                        AppData.Session.State = InGameStateId.None;
                        //the projectile impacted, if this WAS a default attack. It should become a battle attack instead of this script/spell callback thing
                        if( AppData.Session.Data.IsDefaultAttack )
                        {
                            AppData.Session.State = InGameStateId.BattleAttack;
                        }
                        else
                        {
                            AppData.Session.Data.Script.RaiseEvent( AdvancedScriptEventId.OnImpact );
                        }

                        // A snapshot is taken and the list cleared, so the list is empty before
                        // any bounce projectile is launched.
                        Projectile[] bounces = AppData.Session.Data.Projectiles.ToArray();
                        AppData.Session.Data.Projectiles.Clear();
                        for( int i = 0; i < bounces.Length; ++i )
                        {
                            if( bounces[ i ].Bounces < bounces[ i ].MaxBounces )
                            {
                                //find all units nearby
                                List<MapObject> targets = new List<MapObject>();
                                // Bounce candidates are enemies of the creator in the cells
                                // bordering the target's footprint: left and right of each row,
                                // then above and below each column, excluding anything already
                                // hit. Diagonal corners are not searched. Example: a 1x1 target at
                                // (5,5) checks (4,5), (6,5), (5,4) and (5,6).
                                for( int j = 0; j < bounces[ i ].Target.Size.Y; ++j )
                                {
                                    MapObject t = AppSupportFunctions.FindEnemyInTile( bounces[ i ].Creator, bounces[ i ].Target.Position + new GridCell( -1, j ) );
                                    if( t != null && !bounces[ i ].BouncedTargets.Contains( t ) )
                                    {
                                        targets.Add( t );
                                    }
                                    MapObject t2 = AppSupportFunctions.FindEnemyInTile( bounces[ i ].Creator, bounces[ i ].Target.Position + new GridCell( bounces[ i ].Target.Size.X, j ) );
                                    if( t2 != null && !bounces[ i ].BouncedTargets.Contains( t2 ) )
                                    {
                                        targets.Add( t2 );
                                    }
                                }
                                for( int j = 0; j < bounces[ i ].Target.Size.X; ++j )
                                {
                                    MapObject t = AppSupportFunctions.FindEnemyInTile( bounces[ i ].Creator, bounces[ i ].Target.Position + new GridCell( j, -1 ) );
                                    if( t != null && !bounces[ i ].BouncedTargets.Contains( t ) )
                                    {
                                        targets.Add( t );
                                    }
                                    MapObject t2 = AppSupportFunctions.FindEnemyInTile( bounces[ i ].Creator, bounces[ i ].Target.Position + new GridCell( j, bounces[ i ].Target.Size.Y ) );
                                    if( t2 != null && !bounces[ i ].BouncedTargets.Contains( t2 ) )
                                    {
                                        targets.Add( t2 );
                                    }
                                }

                                //bounces
                                if( targets.Count > 0 )
                                {
                                    // One candidate is chosen at random. The new projectile starts
                                    // from the last target hit, its target becomes the only
                                    // defender, and it takes over the bounce count plus one, the
                                    // maximum and the bounced list.
                                    MapObject newTarget = targets[ AppData.Session.Random.Next( 0, targets.Count ) ];
                                    Projectile proj = AppSupportFunctions.LaunchProjectile( bounces[ i ].BouncedTargets[ bounces[ i ].BouncedTargets.Count - 1 ].Position, newTarget.Position, bounces[ i ].Creator, newTarget, bounces[ i ].MapAreaRef, 0, bounces[ i ].Image );
                                    AppData.Session.Data.Defenders.Clear();
                                    AppData.Session.Data.Defenders.Add( newTarget );
                                    bounces[ i ].BouncedTargets.Add( newTarget );
                                    proj.Bounces = bounces[ i ].Bounces + 1;
                                    proj.MaxBounces = bounces[ i ].MaxBounces;
                                    proj.AllowDiagonalBounce = bounces[ i ].AllowDiagonalBounce;
                                    proj.BouncedTargets = bounces[ i ].BouncedTargets;
                                    AppData.Session.State = InGameStateId.Projectiles;
                                }
                            }
                        }

                        // If no bounce was launched and the state is still None, the turn moves
                        // on: the first projectile's creator decides, a hero's move being closed
                        // out and a monster handing over to the next monster.
                        if( AppData.Session.State == InGameStateId.None )
                        {
                            if( bounces[ 0 ].Creator.CharacterType == CharacterTypeId.Hero )
                                AppSupportFunctions.CharacterHasMadeHisMove( bounces[ 0 ].Creator );
                            else
                                AppData.Session.State = InGameStateId.BeginMonstersTurn;
                        }
                    }
                    break;
                case InGameStateId.EndSpellSession:
                    AppData.Session.State = InGameStateId.None;
                    // Ends a spell: a hero's move is closed out, a monster returns to the monster
                    // queue, and the spell fields are cleared in both cases.
                    if( AppData.Session.Data.ActiveMapObject.CharacterType == CharacterTypeId.Hero )
                    {
                        SpecialPowerComponent special = AppData.Session.Data.SpellHolderToCast.Object.GetComponent<SpecialPowerComponent>();
                        AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.Data.ActiveMapObject, 1, false );
                    }
                    else if( AppData.Session.Data.ActiveMapObject.CharacterType == CharacterTypeId.Monster )
                    {
                        AppData.Session.State = InGameStateId.BeginMonstersTurn;
                    }

                    AppData.Session.Data.SpellToCast = null;
                    AppData.Session.Data.SpellHolderToCast = null;
                    AppData.Session.Data.SpellTargets = null;

                    break;
                case InGameStateId.Roll:
                    // After 1.5 s the pending roll script receives OnRollCompleted. Each hero
                    // roller then spends an action and its move is closed out; monster rollers are
                    // left as they are.
                    if( elapsedTimeStart - LastTimeStateChanged >= 1.5f )
                    {
                        AppData.Session.State = InGameStateId.None;

                        if( AppData.Session.Data.Script != null )
                        {
                            AppData.Session.Data.Script.RaiseEvent( AdvancedScriptEventId.OnRollCompleted );
                        }

                        for( int i = 0; i < AppData.Session.Data.Rollers.Count; ++ i )
                        {
                            //end turn
                            if( AppData.Session.Data.Rollers[ i ].CharacterType == CharacterTypeId.Hero )
                            {
                                AppSupportFunctions.ReduceActionPoint( AppData.Session.Data.Rollers[i] );
                                AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.Data.Rollers[ i ] );
                            }
                        }
                    }
                    break;
                case InGameStateId.BattleAttack:
                    // BattleAttack runs its setup on the first pass in the state and its timing on
                    // later passes.
                    if( AppData.Session.State != lastState )
                    {
                        // Melee: the attack sound plays, the attack weapon sprite replaces the
                        // normal one, the weapon turns to the first defender and the defenders'
                        // weapons are hidden.
                        if( AppData.Session.Data.Attacker.AttackType == AttackType.Melee )
                        {
                            AppAudio.PlaySfx( AppData.Session.Data.Attacker.AttackSound );
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.Visible = true;
                            AppData.Session.Data.Attacker.PrimaryWeaponPresentator.Visible = false;
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RenderingHasChanged = true;

                            AppSupportFunctions.CalculateWeaponOrientation( AppData.Session.Data.Attacker, AppData.Session.Data.Defenders[ 0 ] );

                            for( int i = 0; i < AppData.Session.Data.Defenders.Count; ++i )
                            {
                                AppData.Session.Data.Defenders[ i ].PrimaryWeaponPresentator.Visible = false;
                            }
                        }
                        else if( AppData.Session.Data.Attacker.AttackType == AttackType.Ranged
                              && AppData.Session.Data.Attacker.DamageType == DamageType.Physical )
                        {
                            //bow thingie
                        }

                        // Magical ranged attacks skip the dice. Each defender takes the attack
                        // value plus extra skulls directly. A powered-up attacker deals Chaotic
                        // damage equal to the defender's health, at least 1. Defenders who lost
                        // health flash hurt.
                        if( AppData.Session.Data.Attacker.AttackType == AttackType.Ranged 
                            && AppData.Session.Data.Attacker.DamageType == DamageType.Magical )
                        {
                            for( int i = 0; i < AppData.Session.Data.Defenders.Count; ++ i )
                            {
                                int health = AppData.Session.Data.Defenders[ i ].Health;
                                if( AppData.Session.Data.Attacker.IsPowerUp )
                                {
                                    ScriptComponent.CharacterTalk( AppData.Session.Data.Attacker, "Slaughter!" );
                                    ScriptComponent.Damage( Math.Max( 1, AppData.Session.Data.Defenders[ i ].Health ), DamageType.Chaotic, AppData.Session.Data.Attacker, AppData.Session.Data.Defenders[ i ], true );
                                }
                                else
                                {
                                    ScriptComponent.Damage( AppData.Session.Data.Attacker.Attack + AppData.Session.Data.AttackSkullsExtra, AppData.Session.Data.Attacker.DamageType, AppData.Session.Data.Attacker, AppData.Session.Data.Defenders[ i ], true );
                                }
                                if( health > AppData.Session.Data.Defenders[ i ].Health )
                                {
                                    AppData.Session.Data.Defenders[ i ].HurtTimer = 0.75f;
                                }
                            }
                            //sub a point if this is a hero
                            AppData.Session.Data.Attacker.IsPowerUp = false;
                            // One action is spent. If the state is still BattleAttack, the turn
                            // moves on by attacker type, as in BattleResult, and then a
                            // retaliation may be attempted.
                            AppSupportFunctions.ReduceActionPoint( AppData.Session.Data.Attacker );

                            if( AppData.Session.State == InGameStateId.BattleAttack )
                            {
                                AppData.Session.State = InGameStateId.None;
                                if( AppData.Session.Data.Attacker.CharacterType == CharacterTypeId.Hero )
                                    AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.Data.Attacker );
                                else if( AppData.Session.Data.Attacker.CharacterType == CharacterTypeId.Monster )
                                    AppData.Session.State = InGameStateId.BeginMonstersTurn;
                            }

                            AppSupportFunctions.AttemptRetaliationAttack();
                            // LastState is put back to the state before the attack, so the next
                            // pass sees a change even if the state is BattleAttack again, and the
                            // setup for that attack runs anew.
                            LastState = lastState;
                        }
                        else
                        {
                            // Dice attacks roll skulls and add the extra skulls; a powered-up
                            // attacker gets 100. Each defender then rolls shields against the
                            // attack's damage type, or gets 0 when the attacker is powered up.
                            AppData.Session.Data.AttackSkulls = AppSupportFunctions.RollAttackDice( AppData.Session.Data.Attacker ) + AppData.Session.Data.AttackSkullsExtra;
                            if( AppData.Session.Data.Attacker.IsPowerUp )
                            {
                                AppData.Session.Data.AttackSkulls = 100;
                                ScriptComponent.CharacterTalk( AppData.Session.Data.Attacker, "Slaughter!" );
                            }
                            if( AppData.Session.Data.AttackSkulls > 0 )
                            {
                                //box for the defender to dodge this attack if so chosen
                                AppData.Session.Data.DefenseShields.Clear();
                                for( int i = 0; i < AppData.Session.Data.Defenders.Count; ++i )
                                {
                                    if( AppData.Session.Data.Attacker.IsPowerUp )
                                    {
                                        AppData.Session.Data.DefenseShields.Add( 0 );
                                    }
                                    else
                                    {
                                        // A defender blocking this turn gets shields equal to the
                                        // skulls. That always blocks, because damage needs more
                                        // skulls than shields.
                                        AppData.Session.Data.DefenseShields.Add( AppSupportFunctions.RollDefenceShields( AppData.Session.Data.Defenders[ i ], AppData.Session.Data.AttackDamageType ) );
                                        //blocking check
                                        if( AppData.Session.Data.Defenders[ i ].IsBlockingAttacksThisTurn )
                                            AppData.Session.Data.DefenseShields[ i ] = AppData.Session.Data.AttackSkulls;

                                        //show the shield
                                        if( AppData.Session.Data.DefenseShields[ i ] >= AppData.Session.Data.AttackSkulls )
                                        {
                                            // The shield sprite is shown for a block, offset left
                                            // and up by half the defender's footprint in pixels.
                                            // For a 2x1 defender, if GridWidth were 64, it would
                                            // shift 64 left and 32 up.
                                            MapobjectPresentator visiblePresenter = AppData.Session.Data.Defenders[ i ].Presentator;
                                            AppData.Session.Data.Defenders[ i ].PrimaryShieldPresentator.X = visiblePresenter.X - ( AppData.Session.Data.Defenders[ i ].Size.X * AppConstants.GridWidth ) / 2;
                                            AppData.Session.Data.Defenders[ i ].PrimaryShieldPresentator.Y = visiblePresenter.Y - ( AppData.Session.Data.Defenders[ i ].Size.Y * AppConstants.GridWidth ) / 2;

                                            AppData.Session.Data.Defenders[ i ].PrimaryShieldPresentator.Visible = true;
                                            AppData.Session.Data.Defenders[ i ].PrimaryWeaponPresentator.Visible = false;

                                            if( AppData.Session.Data.Attacker.AttackType == AttackType.Ranged
                                             && AppData.Session.Data.Attacker.DamageType == DamageType.Physical )
                                            {
                                                // Blocked physical ranged attacks show the
                                                // shield-with-arrow texture; all other blocks show
                                                // the normal shield.
                                                AppData.Session.Data.Defenders[ i ].PrimaryShieldPresentator.TextureRef = App.Singleton.MainPage.GameControl.MapControl.ShieldWithArrowTexture;
                                            }
                                            else
                                            {
                                                AppData.Session.Data.Defenders[ i ].PrimaryShieldPresentator.TextureRef = App.Singleton.MainPage.GameControl.MapControl.ShieldNormalTexture;
                                            }
                                        }
                                        else
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // On later passes the dice phase lasts 1.1 s, split evenly among the
                        // defenders, and during each slice the attacker's weapon turns toward that
                        // defender. Example: with two defenders, the first 0.55 s face defender 0
                        // and the rest defender 1.
                        float time2Dice = 1.1f;
                        float time2DiceSingle = time2Dice / AppData.Session.Data.Defenders.Count;

                        //check if blocked by arrow
                        float timeCheck = elapsedTimeStart - LastTimeStateChanged;
                        // Physical ranged attacks wait 1.0 s if some shield is showing and go to
                        // the result at once otherwise; the per-defender slices still use 1.1 s.
                        if( AppData.Session.Data.Attacker.AttackType == AttackType.Ranged
                         && AppData.Session.Data.Attacker.DamageType == DamageType.Physical )
                        {
                            //find biggest time2Dice from shields showing
                            time2Dice = 0.0f;
                            for( int i = 0; i < AppData.Session.Data.Defenders.Count; ++i )
                            {
                                if( AppData.Session.Data.Defenders[ i ].PrimaryShieldPresentator.Visible )
                                {
                                    time2Dice = 1.0f;
                                }
                            }
                        }
                        else
                        {
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.Visible = true;
                            AppData.Session.Data.Attacker.PrimaryWeaponPresentator.Visible = false;
                            AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.RenderingHasChanged = true;
                        }

                        for( int i = 0; i < AppData.Session.Data.Defenders.Count; ++i )
                        {
                            if( ( timeCheck >= i * time2DiceSingle
                               && timeCheck < ( i + 1 ) * time2DiceSingle ) )
                            {
                                AppSupportFunctions.CalculateWeaponOrientation( AppData.Session.Data.Attacker, AppData.Session.Data.Defenders[ i ] );
                            }
                        }

                        // When the dice time has passed, BattleResult applies the outcome.
                        if( elapsedTimeStart - LastTimeStateChanged >= time2Dice )
                        {
                            AppData.Session.State = InGameStateId.BattleResult;
                        }
                    }
                    break;
                case InGameStateId.BattleDefend:
                    // BattleDefend waits 0.9 s before BattleResult.
                    if( elapsedTimeStart - LastTimeStateChanged >= 0.9f )
                    {
                        AppData.Session.State = InGameStateId.BattleResult;
                    }
                    break;
                case InGameStateId.BattleResult:
                    // Zero skulls is a miss. Otherwise each defender with fewer shields than
                    // skulls goes through ProccessAttackResults, where a powered-up attacker deals
                    // the defender's health, at least 1; the others show Blocked!. The power-up is
                    // used up in either case.
                    AppData.Session.Data.Attacker.PrimaryWeaponAttackPresentator.Visible = false;
                    AppData.Session.Data.Attacker.PrimaryWeaponPresentator.Visible = true;
                    int defendingNotBlocking = 0;
                    if( AppData.Session.Data.AttackSkulls == 0 )
                    {
                        AppAudio.PlaySfx( SoundId.Miss );
                        App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect( string.Format( "Miss!" ), AppData.Session.Data.Attacker.Position );
                    }
                    else
                    {
                        bool appliedDmg = false;
                        bool appliedBlock = false;
                        for( int i = 0; i < AppData.Session.Data.Defenders.Count; ++i )
                        {
                            if( AppData.Session.Data.AttackSkulls > AppData.Session.Data.DefenseShields[ i ] )
                            {
                                int attackValue = AppData.Session.Data.AttackSkulls;
                                if( AppData.Session.Data.Attacker.IsPowerUp )
                                    attackValue = Math.Max( 1, AppData.Session.Data.Defenders[ i ].Health );
                                AppSupportFunctions.ProccessAttackResults( AppData.Session.Data.Attacker, AppData.Session.Data.Defenders[ i ], attackValue, AppData.Session.Data.DefenseShields[ i ] );
                                // Surviving defenders that took damage flash hurt for 0.75 s.
                                if( !AppData.Session.Data.Defenders[ i ].IsDead )
                                {
                                    defendingNotBlocking++;
                                    appliedDmg = true;
                                    AppData.Session.Data.Defenders[ i ].HurtTimer = 0.75f;
                                }
                            }
                            else //from shield, sound shield, clash
                            {
                                App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect( string.Format( "Blocked!" ), AppData.Session.Data.Defenders[ i ].Position );
                                appliedBlock = true;
                            }
                        }

                        AppData.Session.Data.Attacker.IsPowerUp = false;

                        if( appliedBlock )
                            AppAudio.PlaySfx( SoundId.HitShield );
                    }

                    // Shields are hidden; living defenders get their weapons back, and dead ones
                    // stay without.
                    for( int i = 0; i < AppData.Session.Data.Defenders.Count; ++ i )
                    {
                        if( AppData.Session.Data.Defenders[ i ].IsDead )
                        {
                            AppData.Session.Data.Defenders[ i ].PrimaryShieldPresentator.Visible = false;
                            AppData.Session.Data.Defenders[ i ].PrimaryWeaponPresentator.Visible = false;
                        }
                        else
                        {
                            AppData.Session.Data.Defenders[ i ].PrimaryShieldPresentator.Visible = false;
                            AppData.Session.Data.Defenders[ i ].PrimaryWeaponPresentator.Visible = true;
                        }
                    }

                    // A retaliation returns control to the monster queue. A normal attack spends
                    // the action, hands the turn on by attacker type and then tries for a
                    // retaliation.
                    if( AppData.Session.Data.IsRetaliationAttack )
                    {
                        AppData.Session.Data.IsRetaliationAttack = false;
                        AppData.Session.State = InGameStateId.BeginMonstersTurn;
                    }
                    else
                    {
                        AppSupportFunctions.ReduceActionPoint( AppData.Session.Data.Attacker );

                        //stop battling
                        AppData.Session.State = InGameStateId.None;

                        if( AppData.Session.Data.Attacker.CharacterType == CharacterTypeId.Hero )
                            AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.Data.Attacker );
                        else if( AppData.Session.Data.Attacker.CharacterType == CharacterTypeId.Monster )
                            AppData.Session.State = InGameStateId.BeginMonstersTurn;

                        AppSupportFunctions.AttemptRetaliationAttack();
                    }
                    break;
                case InGameStateId.BattleShowHurt:
                    // After 0.75 s the turn moves on by attacker type, as in BattleResult.
                    if( elapsedTimeStart - LastTimeStateChanged >= 0.75f )
                    {
                        //stop battling
                        AppData.Session.State = InGameStateId.None;

                        if( AppData.Session.Data.Attacker.CharacterType == CharacterTypeId.Hero )
                            AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.Data.Attacker );
                        else if( AppData.Session.Data.Attacker.CharacterType == CharacterTypeId.Monster )
                            AppData.Session.State = InGameStateId.BeginMonstersTurn;
                    }
                    break;
                case InGameStateId.ChangeCharacterTurn:
                    // After 0.25 s the queued next character becomes the active object and the
                    // turn holder.
                    if( elapsedTimeStart - LastTimeStateChanged >= 0.25f )
                    {
                        //stop moving
                        AppData.Session.State = InGameStateId.None;
                        AppData.Session.Data.ActiveMapObject = AppData.Session.Data.NextCharacterTurn;

                        //set up new char turn
                        AppData.Session.HeroTurnRef = AppData.Session.Data.NextCharacterTurn;
                    }
                    break;
                case InGameStateId.RotateHourglassAndBeginNewTurn:
                    // On entry the end-of-turn sound plays and HourglassRotation restarts at 0.
                    // The code after the switch brings it to 180 in 180 / 720 = 0.25 s, the same
                    // length as the wait before AdvanceTurn.
                    if( lastState != InGameStateId.RotateHourglassAndBeginNewTurn )
                    {
                        AppAudio.PlaySfx( SoundId.EndofTurn );
                        //ROTATE
                        AppData.Session.Data.HourglassRotation = 0.0f;
                    }
                    if( elapsedTimeStart - LastTimeStateChanged >= 0.25f )
                    {
                        AppData.Session.State = InGameStateId.None;

                        AppSupportFunctions.AdvanceTurn();
                    }
                    break;
                case InGameStateId.GameEvent:
                    break;
                //this are animations with a end, and InGameStateId.None is used for setting the next step
                case InGameStateId.MoveObjectAnimation:
                    // The blend grows by 10.5 per second and is clamped to 1 for drawing, so the
                    // object reaches its end cell after about 0.095 s. The step completes at a
                    // blend of 1.8, about 0.171 s, leaving a short hold on the new cell.
                    float timeForSingleStep = 10.5f;

                    AppData.Session.Data.MovementAnimationBlend += elapsedTime * timeForSingleStep;
                    
                    float blendLocal = AppData.Session.Data.MovementAnimationBlend;
                    if( blendLocal >= 1.0f )
                        blendLocal = 1.0f;

                    float px = AppHelpers.Lerp( AppData.Session.Data.MovementAnimationStartPoint.X, AppData.Session.Data.MovementAnimationEndPoint.X, blendLocal );
                    float py = AppHelpers.Lerp( AppData.Session.Data.MovementAnimationStartPoint.Y, AppData.Session.Data.MovementAnimationEndPoint.Y, blendLocal );

                    AppData.Session.Data.ActiveMapObject.SetVisualPositionFromGridPosition( px, py );

                    if( AppData.Session.Data.MovementAnimationBlend >= 1.80f )
                    {
                        // Heroes refresh visibility after each step. If a trap triggers, this case
                        // sets no new state; otherwise the walk ends through
                        // CharacterHasMadeHisMove or continues in MoveHero.
                        if( AppData.Session.Data.ActiveMapObject.CharacterType == CharacterTypeId.Hero )
                        {
                            AppFunctionsManager.ComputeHeroVisibility( AppData.Session.Data.ActiveMapObject.MapAreaRef );
                            if( AppSupportFunctions.TriggerTrapsOnMapObjectPosition( AppData.Session.Data.ActiveMapObject ) )
                            {
                            }
                            else
                            {
                                if( AppData.Session.Data.MovementAnimationIsEndAction )
                                {
                                    MapObject movedCharacter = AppData.Session.Data.ActiveMapObject;
                                    AppData.Session.State = InGameStateId.None;

                                    //a kind of safety check
                                    AppSupportFunctions.CharacterHasMadeHisMove( movedCharacter );
                                }
                                else
                                {
                                    AppData.Session.State = InGameStateId.MoveHero;
                                }
                            }
                        }
                        else if( AppData.Session.Data.ActiveMapObject.CharacterType == CharacterTypeId.Monster )
                        {
                            // A monster on its last step returns to the queue and attacks the
                            // chosen hero if it is now in reach; otherwise MoveMonster takes the
                            // next step.
                            if( AppData.Session.Data.MovementAnimationIsEndAction )
                            {
                                MapObject movedMonster = AppData.Session.Data.ActiveMapObject;
                                AppData.Session.State = InGameStateId.BeginMonstersTurn;
                                if( AppData.Session.Data.HeroToBeAttackedByMonster != null && AppSupportFunctions.CanAttack( movedMonster, AppData.Session.Data.HeroToBeAttackedByMonster ) )
                                {
                                    AppSupportFunctions.LaunchAttackOnTile( movedMonster, AppData.Session.Data.HeroToBeAttackedByMonster );
                                }
                            }
                            else
                            {
                                AppData.Session.State = InGameStateId.MoveMonster;
                            }
                        }
                    }
                    break;
                case InGameStateId.MoveObjectAnimationBacktrack:
                        // Same timing as MoveObjectAnimation, used for a hero stepping back along
                        // a path, without the visibility update or a monster branch.
                        timeForSingleStep = 10.5f;

                        AppData.Session.Data.MovementAnimationBlend += elapsedTime * timeForSingleStep;
                        
                        blendLocal = AppData.Session.Data.MovementAnimationBlend;
                        if( blendLocal >= 1.0f )
                            blendLocal = 1.0f;

                        px = AppHelpers.Lerp( AppData.Session.Data.MovementAnimationStartPoint.X, AppData.Session.Data.MovementAnimationEndPoint.X, blendLocal );
                        py = AppHelpers.Lerp( AppData.Session.Data.MovementAnimationStartPoint.Y, AppData.Session.Data.MovementAnimationEndPoint.Y, blendLocal );

                        AppData.Session.Data.ActiveMapObject.SetVisualPositionFromGridPosition( px, py );

                        if( AppData.Session.Data.MovementAnimationBlend >= 1.80f )
                        {
                            if( AppData.Session.Data.ActiveMapObject.CharacterType == CharacterTypeId.Hero )
                            {
                                if( AppSupportFunctions.TriggerTrapsOnMapObjectPosition( AppData.Session.Data.ActiveMapObject ) )
                                {
                                }
                                else
                                {
                                    AppData.Session.State = InGameStateId.MoveHeroBacktrack;
                                }
                            }
                        }
                        break;
                case InGameStateId.MoveHeroBacktrackBegin:
                    // A 0.1 s pause before the backtrack walk starts.
                    if( elapsedTimeStart - LastTimeStateChanged >= 0.1f )
                        AppData.Session.State = InGameStateId.MoveHeroBacktrack;
                    break;
                case InGameStateId.MoveHeroBacktrack:
                    MapObject characterback = AppData.Session.Data.ActiveMapObject;
                    List<GridCell> movementPaths = AppData.Session.Data.ActiveMapObjectMovementPath;
                    // Each pass takes one waypoint: the animation is set up as an end action, the
                    // state switches to the backtrack animation, and then the hero's grid position
                    // moves. When the waypoints run out, the move is closed out with 0 and true.
                    if( AppData.Session.Data.MovementWaypointIndex < movementPaths.Count )
                    {
                        AppData.Session.Data.MovementAnimationStartPoint = characterback.Position;
                        AppData.Session.Data.MovementAnimationEndPoint = movementPaths[ AppData.Session.Data.MovementWaypointIndex ];
                        AppData.Session.Data.MovementAnimationIsEndAction = true;
                        AppData.Session.Data.MovementAnimationBlend = 0.0f;
                        AppData.Session.State = InGameStateId.MoveObjectAnimationBacktrack;

                        //do the alter position after setting this up
                        AppSupportFunctions.AlterPosition( characterback, movementPaths[ AppData.Session.Data.MovementWaypointIndex++ ] );

                        AppAudio.PlaySfx( SoundId.CharacterMovement );
                    }
                    else
                    {
                        AppData.Session.State = InGameStateId.None;
                        AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.Data.ActiveMapObject, 0, true );
                    }
                    break;

                case InGameStateId.MoveHeroAsGroupAnimation:
                    timeForSingleStep = 10.5f;

                    bool doneALl = false;
                    // Group walk animation: each moving hero's blend advances and its sprite is
                    // drawn between its start and end cells. As soon as any one hero's blend
                    // reaches 1.8, the group takes its next step.
                    for( int i = 0; i < AppData.Session.Data.HeroesMovingThisTurn.Count; ++ i )
                    {
                        MapObject hero = AppData.Session.Data.HeroesMovingThisTurn[ i ].Hero;
                        List<GridCell> heroPath = AppData.Session.Data.HeroesMovingThisTurn[ i ].Path;
                        int heroWaypointIndex = AppData.Session.Data.HeroesMovingThisTurn[ i ].WaypointIndex;

                        AppData.Session.Data.HeroesMovingThisTurn[ i ].MovementAnimationBlend += elapsedTime * timeForSingleStep;

                        blendLocal = AppData.Session.Data.HeroesMovingThisTurn[ i ].MovementAnimationBlend;
                        if( blendLocal >= 1.0f )
                            blendLocal = 1.0f;

                        px = AppHelpers.Lerp( AppData.Session.Data.HeroesMovingThisTurn[ i ].MovementAnimationStartPoint.X, AppData.Session.Data.HeroesMovingThisTurn[ i ].MovementAnimationEndPoint.X, blendLocal );
                        py = AppHelpers.Lerp( AppData.Session.Data.HeroesMovingThisTurn[ i ].MovementAnimationStartPoint.Y, AppData.Session.Data.HeroesMovingThisTurn[ i ].MovementAnimationEndPoint.Y, blendLocal );

                        hero.SetVisualPositionFromGridPosition( px, py );

                        if( AppData.Session.Data.HeroesMovingThisTurn[ i ].MovementAnimationBlend >= 1.80f )
                        {
                            doneALl = true;
                        }
                    }

                    if( doneALl )
                        AppData.Session.State = InGameStateId.MoveHeroAsGroup;
                    break;
                case InGameStateId.MoveHeroAsGroup:
                    bool activeTurnLeft = false;
                    // Group step: each hero with both moves and actions left takes one waypoint
                    // and spends a move point. The step becomes that hero's last when
                    // AlterPosition fails, moves run out or the path ends, and then an action is
                    // spent. When nobody can move any more, every group hero's move is closed out
                    // with 100 and true.
                    for( int i = 0; i < AppData.Session.Data.HeroesMovingThisTurn.Count; ++ i )
                    {
                        MapObject hero = AppData.Session.Data.HeroesMovingThisTurn[ i ].Hero;
                        List<GridCell> heroPath = AppData.Session.Data.HeroesMovingThisTurn[ i ].Path;
                        int heroWaypointIndex = AppData.Session.Data.HeroesMovingThisTurn[ i ].WaypointIndex;

                        if( hero.MovesRemaining <= 0 || hero.ActionsRemaining <= 0 )
                            continue;

                        activeTurnLeft = true;

                        AppData.Session.Data.HeroesMovingThisTurn[ i ].MovementAnimationStartPoint = hero.Position;
                        AppData.Session.Data.HeroesMovingThisTurn[ i ].MovementAnimationEndPoint = heroPath[ heroWaypointIndex ];
                        AppData.Session.Data.HeroesMovingThisTurn[ i ].MovementAnimationBlend = 0.0f;
                        heroWaypointIndex ++;

                        AppSupportFunctions.ReduceMovementPoint( hero, hero );
                        if( !AppSupportFunctions.AlterPosition( hero, heroPath[ heroWaypointIndex - 1 ] ) || hero.MovesRemaining <= 0 || heroWaypointIndex >= heroPath.Count )
                        {
                            AppSupportFunctions.ReduceActionPoint( hero );
                            AppData.Session.Data.HeroesMovingThisTurn[ i ].MovementAnimationIsEndAction = true;
                        }
                        else
                        {
                            AppData.Session.Data.HeroesMovingThisTurn[ i ].MovementAnimationIsEndAction = false;
                        }
                        AppData.Session.Data.HeroesMovingThisTurn[ i ].WaypointIndex = heroWaypointIndex;
                        AppData.Session.Data.TimeMovementOccured = elapsedTimeStart;
                    }

                    if( activeTurnLeft )
                    {
                        AppData.Session.State = InGameStateId.MoveHeroAsGroupAnimation;
                        AppAudio.PlaySfx( SoundId.CharacterMovement );
                    }
                    else
                    {
                        AppData.Session.State = InGameStateId.None;
                        for( int i = 0; i < AppData.Session.Data.HeroesMovingThisTurn.Count; ++ i )
                        {
                            AppSupportFunctions.CharacterHasMadeHisMove( AppData.Session.Data.HeroesMovingThisTurn[ i ].Hero, 100, true );
                        }
                    }
                    break;
                case InGameStateId.MoveHero:
                    MapObject character = AppData.Session.Data.ActiveMapObject;
                    List<GridCell> movementPath2 = AppData.Session.Data.ActiveMapObjectMovementPath;
                    int moveIndex2 = AppData.Session.Data.MovementWaypointIndex;
                    // A hero with neither moves nor movement pool does not step. If the path's
                    // final cell offers an interaction, the action phase below still runs;
                    // otherwise, for a queued spell or a ranged target, the hero says why it
                    // cannot act.
                    bool somethingToDoAtDest = true;
                    //if no movement and no movement pool, effectively forbid the enter of the tile and yield the track to an end action.
                    if( character.MovesRemaining + character.MovementPoolRemaining <= 0 )
                    {
                        somethingToDoAtDest = false; // disable entering targets first
                        if( moveIndex2 < movementPath2.Count )
                        {
                            MapObject newControllable2 = null;
                            bool closeEnoughFlag = false;
                            bool canSeeTarget = false;
                            TileInteractionId action2 = AppSupportFunctions.DetermineInteractionTypeWithTile( character, movementPath2[ movementPath2.Count - 1 ], ref newControllable2, ref canSeeTarget, ref closeEnoughFlag );
                                    
                            if( action2 != TileInteractionId.None )
                            {
                                somethingToDoAtDest = true;
                            }
                            else
                            {
                                // Since && binds tighter, the lines are spoken when a spell is
                                // queued, or when the final tile holds an enemy and the hero
                                // attacks at range.
                                if( AppData.Session.Data.SpellToCast != null || AppSupportFunctions.TileHasEnemyUnity( character, movementPath2[ movementPath2.Count - 1 ] ) && character.AttackType == AttackType.Ranged )
                                {
                                    if( !canSeeTarget ) ScriptComponent.CharacterTalk( character, "I can't see from here!" );
                                    else if( !closeEnoughFlag ) ScriptComponent.CharacterTalk( character, "The taget is too far away!" );
                                }
                            }
                        }
                    }

                    // The action is decided from the path's final cell on every step, not only on
                    // the last one.
                    if( somethingToDoAtDest )
                    {
                        //search stuff
                        ItemHolder powerDisarm = null;
                        for( int i = 0; i < character.Items.Count; ++i )
                        {
                            if( character.Items[ i ].Object.Id == "spellDisarmTrap" )
                            {
                                powerDisarm = character.Items[ i ];
                                break;
                            }
                        }
                        
                        MapObject newControllable = null;
                        TileInteractionId action = AppSupportFunctions.DetermineInteractionTypeWithTile( character, movementPath2[ movementPath2.Count - 1 ], ref newControllable );

                        //if the final destination is an enemy
                        if( action == TileInteractionId.Attack
                         && character.AttackType == AttackType.Ranged )
                        {
                            // A ranged attacker attacks as soon as the final cell holds an enemy,
                            // without walking any further.
                            AppSupportFunctions.PerformActionOnTile( character, movementPath2[ moveIndex2++ ], newControllable, action );
                        }
                        else if( action == TileInteractionId.CastSpell )
                        {
                            // A queued spell is cast from where the hero stands. A successful cast
                            // spends an action and closes out the move; a failed one leaves the
                            // state at None.
                            AppData.Session.State = InGameStateId.None;
                            //cast power
                            bool havePerformedSpell = AppSupportFunctions.CastSpell( character, AppData.Session.Data.SpellTargets, AppData.Session.Data.SpellToCast, AppData.Session.Data.SpellHolderToCast, false );
                            if( havePerformedSpell )
                            {
                                AppSupportFunctions.ReduceActionPoint( character );
                                AppSupportFunctions.CharacterHasMadeHisMove( character );
                            }
                        }
                        //if the final destination is not a enemy and no disarm trap power
                        else if( action == TileInteractionId.DisarmTrap && powerDisarm == null )
                        {
                            // Without the disarm power the hero refuses with one of three lines,
                            // spends the action and ends the move.
                            int rndTalk = AppData.Session.Random.Next( 0, 3 );
                            if( rndTalk == 0 ) ScriptComponent.CharacterTalk( character, "I can't disarm traps!" );
                            else if( rndTalk == 1 ) ScriptComponent.CharacterTalk( character, "I don't have the skills for that!" );
                            else if( rndTalk == 2 ) ScriptComponent.CharacterTalk( character, "I don't know anything about disarming traps!." );

                            AppData.Session.State = InGameStateId.None;
                            AppSupportFunctions.ReduceActionPoint( character );
                            AppSupportFunctions.CharacterHasMadeHisMove( character );
                        }
                        //if the final destination is not a enemy and a disarm trap power
                        else if( !( moveIndex2 < movementPath2.Count - 1 ) )
                        {
                            // Reached once moveIndex2 is at the last waypoint: on a 3-cell path,
                            // waypoints 0 and 1 are walked, and at index 2 the action at the final
                            // cell runs.
                            if( action == TileInteractionId.CastSpell )
                            {
                                AppData.Session.State = InGameStateId.None;
                                
                                //cast power
                                bool havePerformedSpell = AppSupportFunctions.CastSpell( character, AppData.Session.Data.SpellTargets, AppData.Session.Data.SpellToCast, AppData.Session.Data.SpellHolderToCast, false );
                                if( havePerformedSpell )
                                {
                                    AppSupportFunctions.ReduceActionPoint( character );
                                    AppSupportFunctions.CharacterHasMadeHisMove( character );
                                }
                                else
                                {
                                    //stop it
                                    AppSupportFunctions.ReduceMovementPoint( character, character );
                                }
                            }
                            else if( action == TileInteractionId.DisarmTrap )
                            {
                                // Casts the first spellDisarmTrap item at the final cell with
                                // false as the last CastSpell argument; the state is not changed
                                // here.
                                for( int i = 0; i < character.Items.Count; ++i )
                                {
                                    if( character.Items[ i ].Object.Id == "spellDisarmTrap" )
                                    {
                                        AppSupportFunctions.CastSpell( character, new GridCell[] { movementPath2[ movementPath2.Count - 1 ] }, character.Items[ i ].Object.GetComponent<SpecialPowerComponent>(), character.Items[ i ], false );
                                        break;
                                    }
                                }
                            }
                            else if( action == TileInteractionId.Attack )
                            {
                                // Melee attack at the final cell through PerformActionOnTile.
                                AppSupportFunctions.PerformActionOnTile( character, movementPath2[ moveIndex2++ ], newControllable, action );
                            }
                            else if( action == TileInteractionId.EnterStairs )
                            {
                                AppData.Session.State = InGameStateId.None;

                                // Entering stairs zeroes the actions, calls ReduceActionPoint
                                // anyway and then transfers the hero through HeroEnterStairs.
                                character.ActionsRemaining = 0;
                                AppSupportFunctions.ReduceActionPoint( character );
                                AppSupportFunctions.HeroEnterStairs( character, newControllable );
                            }
                            else
                            {
                                AppData.Session.State = InGameStateId.None;
                                //finish animating this
                                if( action != TileInteractionId.None && action != TileInteractionId.EnterStairs )
                                {
                                    // Any other interaction spends an action, runs at the final
                                    // cell, refreshes visibility and ends the move.
                                    AppSupportFunctions.ReduceActionPoint( character );
                                    AppSupportFunctions.PerformActionOnTile( character, movementPath2[ moveIndex2++ ], newControllable, action );
                                    AppFunctionsManager.ComputeHeroVisibility( AppData.Session.Data.ActiveMapObject.MapAreaRef );
                                    AppSupportFunctions.CharacterHasMadeHisMove( character );
                                }
                                else
                                {
                                    // With no interaction, the final cell is walked into unless
                                    // something other than a friendly character blocks it, in
                                    // which case the move ends. Walking in spends a move and an
                                    // action and is animated as an end action.
                                    bool friendlyInTile = AppSupportFunctions.IsFriendlyCharacterOnTile( character.MapAreaRef, movementPath2[ movementPath2.Count - 1 ], character );
                                    if( AppSupportFunctions.IsTilePathBlocked( character.MapAreaRef, movementPath2[ movementPath2.Count - 1 ] ) && !friendlyInTile )
                                    {
                                        AppSupportFunctions.ReduceActionPoint( character );
                                        AppSupportFunctions.CharacterHasMadeHisMove( character );
                                    }
                                    else
                                    {
                                        AppData.Session.Data.MovementAnimationStartPoint = character.Position;
                                        AppData.Session.Data.MovementAnimationEndPoint = movementPath2[ moveIndex2 ];
                                        AppData.Session.Data.MovementAnimationIsEndAction = true;
                                        AppData.Session.Data.MovementAnimationBlend = 0.0f;
                                        AppData.Session.State = InGameStateId.MoveObjectAnimation;
                                        
                                        AppSupportFunctions.ReduceMovementPoint( character, character );

                                        AppSupportFunctions.ReduceActionPoint( character );
                                        AppSupportFunctions.AlterPosition( character, movementPath2[ moveIndex2++ ] );

                                        AppAudio.PlaySfx( SoundId.CharacterMovement );
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Intermediate step: a cell blocked by anything other than a friendly
                            // character stops the walk with a spoken line; friendly characters can
                            // be walked through.
                            bool friendlyInTile = AppSupportFunctions.IsFriendlyCharacterOnTile( character.MapAreaRef, movementPath2[ moveIndex2 ], character );
                            if( AppSupportFunctions.IsTilePathBlocked( character.MapAreaRef, movementPath2[ moveIndex2 ] ) && !friendlyInTile )
                            {
                                AppData.Session.State = InGameStateId.None;
                                AppSupportFunctions.ReduceActionPoint( character );
                                AppSupportFunctions.CharacterHasMadeHisMove( character );
                                ScriptComponent.CharacterTalk( character, "My path is blocked, i can't walk any further!" );
                            }
                            else
                            {
                                AppData.Session.Data.MovementAnimationStartPoint = character.Position;
                                AppData.Session.Data.MovementAnimationEndPoint = movementPath2[ moveIndex2 ];
                                // The movement pool is used only when the normal moves are spent;
                                // otherwise a normal move point is used.
                                if( character.MovesRemaining <= 0 && character.MovementPoolRemaining > 0 )
                                {
                                    character.MovementPoolRemaining --;
                                }
                                else
                                    AppSupportFunctions.ReduceMovementPoint( character, character );

                                // When AlterPosition fails, this step becomes the last one and the
                                // action is spent; the animation still plays.
                                if( !AppSupportFunctions.AlterPosition( character, movementPath2[ moveIndex2++ ] ) )
                                {
                                    AppSupportFunctions.ReduceActionPoint( character );
                                    AppData.Session.Data.MovementAnimationIsEndAction = true;
                                }
                                else
                                {
                                    AppData.Session.Data.MovementAnimationIsEndAction = false;
                                }
                                AppData.Session.Data.MovementAnimationBlend = 0.0f;
                                AppData.Session.State = InGameStateId.MoveObjectAnimation;
                                AppData.Session.Data.MovementWaypointIndex = moveIndex2;
                                AppData.Session.Data.TimeMovementOccured = elapsedTimeStart;
                                AppAudio.PlaySfx( SoundId.CharacterMovement );
                            }
                        }
                    }
                    else
                    {
                        // With nothing to do at the destination and no moves left, the hero spends
                        // an action and the move ends.
                        bool allowRolling = false;

                        if( !allowRolling )
                        {
                            AppData.Session.State = InGameStateId.None;
                            AppSupportFunctions.ReduceActionPoint( character );
                            AppSupportFunctions.CharacterHasMadeHisMove( character );
                        }
                    }
                    break;
                case InGameStateId.ScrollToPointofIntrest:
                    break;
                case InGameStateId.MoveMonster:
                    // MoveMonster takes one step per pass. A dead monster, a blocked next cell, a
                    // failed move or no moves left all return to BeginMonstersTurn. A reachable
                    // target hero is attacked before any step is taken.
                    MapObject monster = AppData.Session.Data.ActiveMapObject;

                    bool stopAi = false;
                    List<GridCell> movementPath = AppData.Session.Data.ActiveMapObjectMovementPath;
                    int moveIndex = AppData.Session.Data.MovementWaypointIndex;

                    if( monster.IsDead )
                    {
                        AppData.Session.State = InGameStateId.BeginMonstersTurn;
                    }
                    else if( monster.MovesRemaining >= 0 )
                    {
                        // The attack check runs before walking, so a monster already in reach with
                        // an action left attacks instead of stepping.
                        if( AppData.Session.Data.HeroToBeAttackedByMonster != null && monster.Attack > 0 && AppSupportFunctions.CanAttack( monster, AppData.Session.Data.HeroToBeAttackedByMonster ) && monster.ActionsRemaining > 0 )
                        {
                            AppSupportFunctions.LaunchAttackOnTile( monster, AppData.Session.Data.HeroToBeAttackedByMonster );
                        }
                        else if( AppSupportFunctions.IsTilePathBlockedForUnit( monster.MapAreaRef, movementPath[ moveIndex ], monster ) )
                        {
                            AppData.Session.State = InGameStateId.BeginMonstersTurn;
                            stopAi = true;
                        }
                        else if( monster.MovesRemaining > 0 )
                        {
                            AppSupportFunctions.ReduceMovementPoint( monster, monster );

                            AppData.Session.Data.MovementAnimationStartPoint = monster.Position;
                            AppData.Session.Data.MovementAnimationEndPoint = movementPath[ moveIndex ];
                            if( !AppSupportFunctions.AlterPosition( monster, movementPath[ moveIndex++ ] ) )
                            {
                                AppData.Session.State = InGameStateId.BeginMonstersTurn;
                                stopAi = true;
                                //though attack can be before this check
                            }
                            else
                            {
                                //if this is the last path to walk, also add the end action flag
                                if( moveIndex >= movementPath.Count )
                                {
                                    // On the last waypoint the step is animated as an end action,
                                    // so MoveObjectAnimation returns to the queue afterwards and
                                    // may launch the attack.
                                    AppData.Session.Data.MovementAnimationIsEndAction = true;
                                    AppData.Session.Data.MovementAnimationBlend = 0.0f;
                                    AppData.Session.State = InGameStateId.MoveObjectAnimation;
                                    AppAudio.PlaySfx( SoundId.CharacterMovement );
                                    App.Singleton.MainPage.GameControl.MapControl.CenterToObject( monster, DarkQuestSilverlight.Controls.CenterAnimationId.Slow );
                                }
                                else
                                {
                                    // The state is checked again because AlterPosition ran in
                                    // between; an intermediate step is only animated if the
                                    // session is still in MoveMonster.
                                    if( AppData.Session.State == InGameStateId.MoveMonster )
                                    {
                                        App.Singleton.MainPage.GameControl.MapControl.CenterToObject( monster, DarkQuestSilverlight.Controls.CenterAnimationId.Slow );
                                        AppAudio.PlaySfx( SoundId.CharacterMovement );
                                        AppData.Session.Data.MovementAnimationIsEndAction = false;
                                        AppData.Session.Data.MovementAnimationBlend = 0.0f;
                                        AppData.Session.State = InGameStateId.MoveObjectAnimation;
                                        AppData.Session.Data.MovementWaypointIndex = moveIndex;
                                        AppData.Session.Data.TimeMovementOccured = elapsedTimeStart;
                                    }
                                }
                            }
                        }
                        else
                        {
                            stopAi = true;
                            AppData.Session.State = InGameStateId.BeginMonstersTurn;
                        }
                    }
                    else
                    {
                        stopAi = true;
                        AppData.Session.State = InGameStateId.BeginMonstersTurn;
                    }

                    // When the AI stops, the pending spell fields are cleared so they do not carry
                    // over to the next monster.
                    if( stopAi )
                    {
                        AppData.Session.Data.SpellToCast = null;
                        AppData.Session.Data.SpellHolderToCast = null;
                        AppData.Session.Data.SpellTargets = null;
                    }
                    break;
                case InGameStateId.BeginMonstersTurn:
                    // Entry pass: monsters are taken from the end of MonstersAIQueue. A dead one
                    // sets LastState to None, so the next pass re-enters and takes another. A live
                    // one becomes active and the camera moves to it. An empty queue ends the
                    // monsters' turn with EndMinions. After 0.8 s in the state, the AI runs for
                    // the active monster.
                    if( lastState != AppData.Session.State )
                    {
                        if( AppData.MonstersAIQueue.Count > 0 )
                        {
                            MapObject monsterObj = AppData.MonstersAIQueue[ AppData.MonstersAIQueue.Count - 1 ];
                            AppData.MonstersAIQueue.RemoveAt( AppData.MonstersAIQueue.Count - 1 );
                            if( monsterObj.IsDead )
                            {
                                LastState = InGameStateId.None;
                            }
                            else
                            {
                                AppData.Session.Data.ActiveMapObject = monsterObj;

                                //init the camera scroll for the first monster
                                CenterAnimationId whereToMove = DarkQuestSilverlight.Controls.CenterAnimationId.DefaultSlower;
                                // Camera speed: DefaultSlower when the monster is already on
                                // screen. Otherwise it is MediumFast when a second IsOnScreen
                                // check, given half the map control's width and height as its last
                                // two arguments, passes, and Fast when it does not.
                                if( !PresentatorHelpers.IsOnScreen( monsterObj.Position, App.Singleton.MainPage.GameControl.MapControl.MapScrolling, App.Singleton.MainPage.GameControl.MapControl.ActualWidth, App.Singleton.MainPage.GameControl.MapControl.ActualHeight, Application.Current.ScaleFactor, 0, 0 ) )
                                {
                                    if( PresentatorHelpers.IsOnScreen( monsterObj.Position, App.Singleton.MainPage.GameControl.MapControl.MapScrolling, App.Singleton.MainPage.GameControl.MapControl.ActualWidth, App.Singleton.MainPage.GameControl.MapControl.ActualHeight, Application.Current.ScaleFactor, App.Singleton.MainPage.GameControl.MapControl.ActualWidth / 2.0f, App.Singleton.MainPage.GameControl.MapControl.ActualHeight / 2.0f ) )
                                        whereToMove = DarkQuestSilverlight.Controls.CenterAnimationId.MediumFast;
                                    else
                                        whereToMove = DarkQuestSilverlight.Controls.CenterAnimationId.Fast;
                                }

                                App.Singleton.MainPage.GameControl.MapControl.CenterToObject( monsterObj, whereToMove );
                                App.Singleton.MainPage.GameControl.MapControl.SignalAlpha( monsterObj );
                            }
                        }
                        else
                        {
                            AppData.Session.State = InGameStateId.EndMinions;
                        }
                    }
                    else
                    {
                        if( elapsedTimeStart - LastTimeStateChanged >= 0.8f )
                        {
                            //start monster ai
                            AppData.Session.State = InGameStateId.CalculateNextMonsterAI;
                        }
                    }
                    break;
                case InGameStateId.BeginCompanions:
                    // Companion AI acts for the first hero, other than the leader, that is not
                    // blocking, has an action, has not exited and is alive. The state must only be
                    // entered when such a hero and a leader exist.
                    AppData.Session.Data.ManualOverrideAllowStepToTrap = false;
                    MapObject leader = AppData.Session.LeaderHeroRef;
                    MapObject npcCharacter = null;
                    for( int i = 0; i < AppData.Session.HeroRefs.Count; ++ i )
                    {
                        if( AppData.Session.HeroRefs[ i ].IsBlockingAttacksThisTurn )
                            continue;
                        if( AppData.Session.HeroRefs[ i ] == AppData.Session.LeaderHeroRef )
                            continue;
                        if( AppData.Session.HeroRefs[ i ].ActionsRemaining > 0 && !AppData.Session.HeroRefs[ i ].IsExitedDungeon && !AppData.Session.HeroRefs[ i ].IsDead )
                        {
                            npcCharacter = AppData.Session.HeroRefs[ i ];
                            break;
                        }
                    }

                    //sanity check
                    if( npcCharacter == null || leader == null )
                    {
                        throw new Exception( "must never come here, check at charactermadehismove if we are allowed to come to this state" );
                    }

                    AppData.Session.Data.ActiveMapObject = npcCharacter;

                    // The entry pass does nothing; from the next pass on, once 0.1 s have passed,
                    // the companion acts.
                    if( lastState != AppData.Session.State )
                    {
                       
                    }
                    else
                    {
                        if( elapsedTimeStart - LastTimeStateChanged >= 0.1f )
                        {
                            MapObject enemyToAttack = AppSupportFunctions.HeroFindNearestMonsterToAttack( npcCharacter );
                            // Priority order: attack the nearest monster if possible; end the move
                            // if already next to or on the leader's cell; otherwise walk toward
                            // the leader, trying an exact path first and a closest-approach path
                            // second.
                            if( enemyToAttack != null && AppSupportFunctions.CanAttack( npcCharacter, enemyToAttack ) )
                            {
                                AppSupportFunctions.LaunchAttackOnTile( npcCharacter, enemyToAttack );
                            }
                            else if( npcCharacter.Position + new GridCell( 1, 0 ) == leader.Position ||
                                npcCharacter.Position + new GridCell( -1, 0 ) == leader.Position ||
                                npcCharacter.Position + new GridCell( 0, 1 ) == leader.Position ||
                                npcCharacter.Position + new GridCell( 0, -1 ) == leader.Position ||
                                npcCharacter.Position == leader.Position
                                )
                            {
                                AppData.Session.State = InGameStateId.None;
                                AppSupportFunctions.ReduceActionPoint( npcCharacter );
                                AppSupportFunctions.CharacterHasMadeHisMove( npcCharacter );
                            }
                            else
                            {
                                List<PathFinderNode> closestPathToTarget = null;
                                FunctionResultId resultOutput = AppSupportFunctions.FindAStarPathBetweenTiles( npcCharacter.MapAreaRef, npcCharacter, leader.Position, npcCharacter.Position, false, npcCharacter.MovesRemaining, false, out closestPathToTarget );
                                bool breakPath = false;
                                if( resultOutput == FunctionResultId.Succesfull )
                                {
                                    breakPath = true;
                                }
                                else
                                {
                                    resultOutput = AppSupportFunctions.FindAStarPathBetweenTiles( npcCharacter.MapAreaRef, npcCharacter, leader.Position, npcCharacter.Position, false, npcCharacter.MovesRemaining, true, out closestPathToTarget );
                                    if( resultOutput == FunctionResultId.Succesfull )
                                    {
                                        breakPath = true;
                                    }
                                }

                                if( breakPath )
                                {
                                    List<GridCell> pathToGo = new List<GridCell>( closestPathToTarget.Count );
                                    // The path drops both the companion's own cell and the
                                    // leader's cell, so the companion stops beside the leader.
                                    for( int i = 1; i < closestPathToTarget.Count - 1; i++ ) pathToGo.Add( new GridCell( closestPathToTarget[ i ].X + npcCharacter.MapAreaRef.X, closestPathToTarget[ i ].Y + npcCharacter.MapAreaRef.Y ) );

                                    //move the character on his dot path
                                    AppData.Session.Data.LastPathHeroMoved.Clear();
                                    AppData.Session.Data.LastPathHeroMoved.Add( new GridCell( npcCharacter.MapAreaRef.X + closestPathToTarget[ 0 ].X, npcCharacter.MapAreaRef.Y + closestPathToTarget[ 0 ].Y ) );
                                    AppData.Session.Data.LastPathHeroMoved.AddRange( pathToGo );

                                    AppData.Session.Data.ActiveMapObject = npcCharacter;
                                    AppData.Session.Data.ActiveMapObjectMovementPath = pathToGo;
                                    AppData.Session.Data.MovementWaypointIndex = 0;
                                    // Marks this MoveHero as AI-driven; PerformActionOnTile clears
                                    // the flag on the player's next tap.
                                    AppData.Session.Data.IsHeroAIControlled = true;
                                    AppData.Session.State = InGameStateId.MoveHero;
                                }
                                else
                                {
                                    AppData.Session.State = InGameStateId.None;
                                    AppSupportFunctions.ReduceActionPoint( npcCharacter );
                                    AppSupportFunctions.CharacterHasMadeHisMove( npcCharacter );
                                }
                            }
                        }
                    }
                    break;
                case InGameStateId.CalculateNextMonsterAI:
                    //find path to the nearest closest hero
                    if( AppData.Session.Data.ActiveMapObject != null )
                    {
                        // Monster AI: pick the nearest hero; attack it if possible; otherwise path
                        // to the best attack spot, or else approach the hero's cell. No target
                        // returns to the queue, and a null active object ends the round with
                        // RotateHourglassAndBeginNewTurn.
                        monster = AppData.Session.Data.ActiveMapObject;
                        
                        AppData.Session.Data.HeroToBeAttackedByMonster = AppSupportFunctions.MonsterFindNearestHeroToAttack( monster );
                        if( AppData.Session.Data.HeroToBeAttackedByMonster == null )
                        {
                            AppData.Session.State = InGameStateId.BeginMonstersTurn;
                        }
                        else
                        {
                            if( AppSupportFunctions.CanAttack( monster, AppData.Session.Data.HeroToBeAttackedByMonster ) && monster.ActionsRemaining > 0 )
                            {
                                AppSupportFunctions.LaunchAttackOnTile( monster, AppData.Session.Data.HeroToBeAttackedByMonster );
                            }
                            else
                            {
                                //better than trying to path all the time
                                List<GridCell> entryPointsWithPriority = new List<GridCell>();
                                List<MapObject> heroesInReach = new List<MapObject>();
                                // FindBestSpotToAttackAHero fills two parallel lists, entry cells
                                // in priority order and the hero each one reaches, so index i of
                                // both lists belongs together.
                                AppSupportFunctions.FindBestSpotToAttackAHero( monster, entryPointsWithPriority, heroesInReach );

                                //enumerate over those with priority for a path solving
                                List<GridCell> pathToGo = null;
                                bool pathfindSucessful = false;
                                for( int i = 0; i < entryPointsWithPriority.Count; ++i )
                                {
                                    List<PathFinderNode> closestPathToTarget = null;
                                    FunctionResultId resultOutput = AppSupportFunctions.FindAStarPathBetweenTiles( monster.MapAreaRef, monster, entryPointsWithPriority[ i ], monster.Position, false, monster.MovesRemaining, false, false, out closestPathToTarget );
                                    if( resultOutput == FunctionResultId.Succesfull )
                                    {
                                        pathToGo = new List<GridCell>( closestPathToTarget.Count );
                                        // Paths to entry cells keep their last node, the cell the
                                        // monster must stand on; only the monster's own start node
                                        // is dropped.
                                        for( int j = 1; j < closestPathToTarget.Count; j++ ) pathToGo.Add( new GridCell( closestPathToTarget[ j ].X + monster.MapAreaRef.X, closestPathToTarget[ j ].Y + monster.MapAreaRef.Y ) );

                                        AppData.Session.Data.HeroToBeAttackedByMonster = heroesInReach[ i ];
                                        pathfindSucessful = true;
                                        break;
                                    }
                                }
                                    
                                if( !pathfindSucessful )
                                {
                                    List<PathFinderNode> closestPathToTarget = null;
                                    // Fallback toward the hero's own cell with the
                                    // closest-approach flag; here the last node, the hero's cell,
                                    // is dropped as well.
                                    FunctionResultId resultOutput = AppSupportFunctions.FindAStarPathBetweenTiles( monster.MapAreaRef, monster, AppData.Session.Data.HeroToBeAttackedByMonster.Position, monster.Position, false, monster.MovesRemaining, true, out closestPathToTarget );
                                    if( resultOutput == FunctionResultId.Succesfull )
                                    {
                                        pathToGo = new List<GridCell>( closestPathToTarget.Count );
                                        for( int i = 1; i < closestPathToTarget.Count - 1; i++ ) pathToGo.Add( new GridCell( closestPathToTarget[ i ].X + monster.MapAreaRef.X, closestPathToTarget[ i ].Y + monster.MapAreaRef.Y ) );
                                        pathfindSucessful = true;
                                    }
                                }

                                if( pathfindSucessful )
                                {
                                    AppData.Session.Data.ActiveMapObject = monster;
                                    AppData.Session.Data.ActiveMapObjectMovementPath = pathToGo;
                                    AppData.Session.Data.MovementWaypointIndex = 0;
                                    AppData.Session.State = InGameStateId.MoveMonster;
                                }
                                else
                                {
                                    AppData.Session.State = InGameStateId.BeginMonstersTurn;
                                }
                            }
                        }
                    }
                    else
                    {
                        AppData.Session.State = InGameStateId.RotateHourglassAndBeginNewTurn;
                    }
                    break;
                case InGameStateId.PlayersPlaying:
                    break;
                case InGameStateId.FinalBossDefeated:
                    // Final boss sequence: every 0.35 s one awake, living monster in the first
                    // hero's area is killed. When a pass finds none, the closing Azkallor dialogue
                    // is queued and GameEnded stops the forcing into this state.
                    if( lastState != InGameStateId.FinalBossDefeated )
                    {
                        StateTimerHelper = 0;
                    }
                    else
                    {
                        AppSupportFunctions.AnimateOutMonstersTurn( elapsedTime );

                        StateTimerHelper += elapsedTime;
                        
                        if( StateTimerHelper >= 0.35f )
                        {
                            StateTimerHelper = 0;
                            // stillHasMonsters stays true only when the loop finds no living awake
                            // monster to kill.
                            bool stillHasMonsters = true;
                            for( int i = 0; i < AppData.Session.HeroRefs[ 0 ].MapAreaRef.MapObjects.Count; ++ i )
                            {
                                MapObject object2 = AppData.Session.HeroRefs[ 0 ].MapAreaRef.MapObjects[ i ];
                                if( object2.CharacterType == CharacterTypeId.Monster && object2.Type == MapObjectType.Character && object2.IsMonsterAwake )
                                {
                                    if( !object2.IsDead )
                                    {
                                        stillHasMonsters = false;
                                        AppSupportFunctions.KillCharacter( object2, null );
                                        break;
                                    }
                                }
                            }

                            if( stillHasMonsters )
                            {
                                AppData.Session.State = InGameStateId.Dialogue;
                                AppData.Session.Data.DialogueSpeeches.Clear();
                                AppData.Session.Data.DialogueSpeechIndex = 0;
                                AppData.Session.Data.SpeechStarted = false;
                                AppData.Session.Data.Script = null;

                                AppData.Session.Data.DialogueSpeeches.Add( new SpeechTextData() { MapObjectName = "Azkallor", Text = "Pathetic fools..." } );
                                AppData.Session.Data.DialogueSpeeches.Add( new SpeechTextData() { MapObjectName = "Azkallor", Text = "You fell victim to your own success..." } );
                                AppData.Session.Data.DialogueSpeeches.Add( new SpeechTextData() { MapObjectName = "Azkallor", Text = "While you were so eagerly trying to seal this dungeon" } );
                                AppData.Session.Data.DialogueSpeeches.Add( new SpeechTextData() { MapObjectName = "Azkallor", Text = "my minions from the north have launched an attack on your castle" } );
                                AppData.Session.Data.DialogueSpeeches.Add( new SpeechTextData() { MapObjectName = "Azkallor", Text = "and butchered everyone." } );
                                AppData.Session.Data.DialogueSpeeches.Add( new SpeechTextData() { MapObjectName = "Azkallor", Text = "Your king is dead." } );
                                AppData.Session.Data.DialogueSpeeches.Add( new SpeechTextData() { MapObjectName = "Azkallor", Text = "Enjoy your moment of victory..." } );
                                AppData.Session.Data.GameEnded = true;
                            }
                        }                
                    }
                    break;
                case InGameStateId.VictoryScreen:
                    // Victory entry pass: plays the victory sound and sets up the screen like the
                    // defeat screen, but with the continue and play-again buttons. In multiplayer
                    // the continue button reads End Game. One star lights per lucky star found, up
                    // to three.
                    if( lastState != InGameStateId.VictoryScreen )
                    {
                        AppAudio.PlaySfx( SoundId.Victory );
                        
                        App.Singleton.MainPage.GameControl.VictoryScreen.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.VictoryScreen.Opacity = 0.0f;
                        App.Singleton.MainPage.GameControl.VictoryCanvas.Margin = new Thickness( 0, 720, 0, 0 );
                        App.Singleton.MainPage.GameControl.VictoryImage.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.DefeatImage.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.QuitToMenuButton.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.ReplayLevelButton.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.QuitToMenuButtonFromMultiplayer.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.TravelVillageTextButton.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.PlayAgainButton.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.TravelVillageTextButton.Parent.Visibility = Visibility.Visible;
                        App.Singleton.MainPage.GameControl.PlayAgainButton.Parent.Visibility = Visibility.Visible;
                        if( AppData.Session.SessionModeId == GameSessionModeId.Multiplayer )
                        {
                            App.Singleton.MainPage.GameControl.TravelVillageTextButton.Text = "End Game";
                        }
                        else
                        {
                            App.Singleton.MainPage.GameControl.TravelVillageTextButton.Text = "Continue";
                        }
                        Thickness margin = ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent ).Margin;
                        ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent ).Margin = new Thickness( margin.Left, 0, margin.Right, margin.Bottom );
                        Thickness margin2 = ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Parent ).Margin;
                        ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Parent ).Margin = new Thickness( margin2.Left, 0, margin2.Right, margin2.Bottom );
                        App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Parent.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.PlayToMin();
                        App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.LerpValue = 0.0f;
                        App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.PlayToMin();
                        App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.LerpValue = 0.0f;

                        
                        App.Singleton.MainPage.GameControl.Star1Full.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.Star2Full.Visibility = Visibility.Collapsed;
                        App.Singleton.MainPage.GameControl.Star3Full.Visibility = Visibility.Collapsed;
                        // Example: two lucky stars found light Star1Full and Star2Full.
                        if( AppData.Session.LuckyStarsFound > 0 )
                            App.Singleton.MainPage.GameControl.Star1Full.Visibility = Visibility.Visible;
                        if( AppData.Session.LuckyStarsFound > 1 )
                            App.Singleton.MainPage.GameControl.Star2Full.Visibility = Visibility.Visible;
                        if( AppData.Session.LuckyStarsFound > 2 )
                            App.Singleton.MainPage.GameControl.Star3Full.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Later passes fade and slide the screen in as the defeat screen does;
                        // here the second button row is shown in every mode except multiplayer.
                        App.Singleton.MainPage.GameControl.VictoryScreen.Opacity += elapsedTime * 1.25f;
                        if( App.Singleton.MainPage.GameControl.VictoryScreen.Opacity >= 1.0f )
                        {
                            App.Singleton.MainPage.GameControl.VictoryScreen.Opacity = 1.0f;
                            App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.PlayToMax();
                            float compTop1 = AppHelpers.Lerp( 720, 0, App.Singleton.MainPage.GameControl.VictoryDefeatMovementAnimator.LerpValue );
                            App.Singleton.MainPage.GameControl.VictoryCanvas.Margin = new Thickness( 0, compTop1, 0, 0 );
                            if( App.Singleton.MainPage.GameControl.VictoryCanvas.Margin.Top == 0 )
                            {
                                if( AppData.Session.SessionModeId != GameSessionModeId.Multiplayer )
                                {
                                    App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Parent.Visibility = Visibility.Visible;
                                }
                                App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent.Visibility = Visibility.Visible;

                                App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.PlayToMax();
                                float padding1 = AppHelpers.Lerp( 0, 312, App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.LerpValue );
                                float padding2 =AppHelpers.Lerp( 0, 577, App.Singleton.MainPage.GameControl.VictoryDefeatAnimator.LerpValue );
                                Thickness margin = ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent ).Margin;
                                ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground1.Parent ).Margin = new Thickness( margin.Left, padding1, margin.Right, 0 );
                                Thickness margin2 = ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Parent ).Margin;
                                ( ( Grid )App.Singleton.MainPage.GameControl.VictoryDefeatButtonBackground2.Parent.Parent ).Margin = new Thickness( margin2.Left, padding2, margin2.Right, 0 );
                            }                        
                        }                   
                    }
                    break;
            }

            // hourglass animation to finish at the start of the turn
            if( AppData.Session.Data.HourglassRotation < 180 )
            {
                // The rotation advances at 720 degrees per second and is clamped at 180. It
                // restarts at 0 whenever RotateHourglassAndBeginNewTurn is entered.
                AppData.Session.Data.HourglassRotation += elapsedTime * ( 180 * 4.0f );
                if( AppData.Session.Data.HourglassRotation >= 180 )
                    AppData.Session.Data.HourglassRotation = 180;
            }
        }
    }
}
