/*
 * Runs the per-frame refresh of the in-game HUD. It fades panels in and out depending on the
 * session state, slides the cutscene bars and overlay screens, advances the shared animators, and
 * writes score, gold, turn and lucky-star values into their controls. Smaller updaters cycle the
 * dice-roll caption and fill the belt skill buttons from the hero's items. The two helper classes
 * supply a ping-pong scale pulse and an accelerating number tween. Each animator's Update must run
 * before its LerpValue or Scale is read, and several fields here carry fade progress from one
 * frame to the next.
 */
using CyroRix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DarkQuestSilverlight.Controls
{

	public partial class GameControl : UserControl, IUpdateVisuals
	{
		/// <summary>
		/// Static brushes shared by every instance; the turn counter's colour is chosen from among
		/// them at the end of UpdateInterfaceBar.
		/// </summary>
		public static SolidColorBrush PurpleBrush = new SolidColorBrush( Color.FromArgb( 255, 128, 0, 255 ) );
		public static SolidColorBrush RedBrush = new SolidColorBrush( Color.FromArgb( 255, 255, 0, 0 ) );
		public static SolidColorBrush YellowBrush = new SolidColorBrush( Color.FromArgb( 255, 255, 255, 0 ) );
		public static SolidColorBrush WhiteBrush = new SolidColorBrush( Color.FromArgb( 255, 255, 255, 255 ) );
		public static SolidColorBrush OrangeBrush = new SolidColorBrush( Color.FromArgb( 255, 255, 188, 0 ) );
		public static SolidColorBrush GrayBrush = new SolidColorBrush( Color.FromArgb( 255, 128, 128, 128 ) );
		public static SolidColorBrush GreenBrush = new SolidColorBrush( Color.FromArgb( 255, 0, 255, 0 ) );

		/// <summary>
		/// Opacity changes are rate times timeElapsed, so a rate of 4.0 completes a full 0-to-1
		/// fade in a quarter of the elapsed-time unit. For example, a timeElapsed of 0.016 moves
		/// opacity by 0.064 per call, and each fade is clamped to the 0..1 range.
		/// </summary>
		void UpdateInterfaceBar( float timeElapsed, float timeElapsedStart )
		{
			// IsCutscene is true in the Dialogue, TimeIsUp and FinalBossDefeated states. It later
			// drives the cutscene bars, the dark overlay, the chat icon, the bottom panel and the
			// turn-counter text.
			bool IsCutscene = false;
			if( AppData.Session.State == InGameStateId.Dialogue || AppData.Session.State == InGameStateId.TimeIsUp )
				IsCutscene = true;
			if( AppData.Session.State == InGameStateId.FinalBossDefeated )
				IsCutscene = true;


			// The IAP screen's visibility read here is the value left from the previous call,
			// because it is only reassigned further down from IAPAnimator.
			if( AppData.Session.State == InGameStateId.VictoryScreen || AppData.Session.State == InGameStateId.DeathGameOver || AppData.Session.State == InGameStateId.TimeIsUp || AppData.Session.State == InGameStateId.BeginDeathGameOver || UnlockCharacterIAPScreen.Visibility == Visibility.Visible )
			{
				TopLeftInterfaceInfoGrid.Opacity -= timeElapsed * 4.0f;
				if( TopLeftInterfaceInfoGrid.Opacity <= 0 )
					TopLeftInterfaceInfoGrid.Opacity = 0;
			}
			else
			{
				TopLeftInterfaceInfoGrid.Opacity += timeElapsed * 4.0f;
				if( TopLeftInterfaceInfoGrid.Opacity >= 1 )
					TopLeftInterfaceInfoGrid.Opacity = 1;
			}

			if( AppData.Session.SessionModeId == GameSessionModeId.Multiplayer && !IsCutscene )
			{
				ChatIcon.Visibility = Visibility.Visible;
			}
			else
			{
				ChatIcon.Visibility = Visibility.Collapsed;
			}

			// The quest border fades in at 2 per unit while QuestTimerVisible accumulates. Once
			// QuestTimerVisible reaches 5, the flag drops, and the border fades out over 0.5 and
			// is collapsed. QuestTimerVisible is not reset here.
			if( IsQuestingVisible )
			{
				QuestTimerVisible += timeElapsed;
				App.Singleton.MainPage.GameControl.QuestBorder.Opacity += timeElapsed * 2; ;
				if( App.Singleton.MainPage.GameControl.QuestBorder.Opacity >= 1.0f )
				{
					App.Singleton.MainPage.GameControl.QuestBorder.Opacity = 1;
				}

				if( QuestTimerVisible >= 5.0f )
					IsQuestingVisible = false;
			}
			else
			{
				App.Singleton.MainPage.GameControl.QuestBorder.Opacity -= timeElapsed * 2; ;
				if( App.Singleton.MainPage.GameControl.QuestBorder.Opacity <= 0 )
				{
					App.Singleton.MainPage.GameControl.QuestBorder.Opacity = 0;
					App.Singleton.MainPage.GameControl.QuestBorder.Visibility = Visibility.Collapsed;
				}

			}

			// This runs after the fade above, so in these states the border is collapsed at once,
			// whatever its opacity.
			if( AppData.Session.State == InGameStateId.Dialogue || AppData.Session.State == InGameStateId.TimeIsUp || AppData.Session.State == InGameStateId.VictoryScreen || AppData.Session.State == InGameStateId.DeathGameOver || AppData.Session.State == InGameStateId.BeginDeathGameOver )
			{
				App.Singleton.MainPage.GameControl.QuestBorder.Visibility = Visibility.Collapsed;
			}

			float VideoInitial = 0;

			VideoInitial = DarkQuestVITA.AppMain.BackBufferHeight;

			UpdatePositionOfEncylcopediaItems();

			// These animators are advanced before their LerpValue is read below, so the slide and
			// backdrop values use this frame's progress.
			StarRewardScaleAnimator.Update( timeElapsed, timeElapsedStart );
			EncyclopediaAnimator.Update( timeElapsed, timeElapsedStart );
			IAPAnimator.Update( timeElapsed, timeElapsedStart );
			CharacterSelectAnimator.Update( timeElapsed, timeElapsedStart );

			( CharacterSelectScreen.Background as SolidColorBrush ).Color.A = (byte)( CharacterSelectAnimator.LerpValue * 128 );
			// The panel drops in from above: its top margin is -Height*(1-lerp). With a Height of
			// 400 and a lerp of 0.25, the margin is -300, and at a lerp of 1 it is 0. The backdrop
			// alpha rises to at most 128 alongside it.
			CharacterSelectInner.Margin = new Thickness( 0, -CharacterSelectInner.Height * ( 1.0f - CharacterSelectAnimator.LerpValue ), 0, 0 );

			if( CharacterSelectAnimator.LerpValue <= 0 )
			{
				CharacterSelectScreen.Visibility = Visibility.Collapsed;
			}
			else
			{
				CharacterSelectScreen.Visibility = Visibility.Visible;
			}

			( ( EncyclopediaGrid.Parent as Grid ).Background as SolidColorBrush ).Color.A = (byte)( EncyclopediaAnimator.LerpValue * 128 );
			// The same slide, but horizontal: the panel comes in from the left by its own width as
			// the encyclopedia lerp goes from 0 to 1.
			EncyclopediaGrid.Margin = new Thickness( -EncyclopediaGrid.Width * ( 1.0f - EncyclopediaAnimator.LerpValue ), 0, 0, 0 );

			if( EncyclopediaAnimator.LerpValue <= 0 )
			{
				( EncyclopediaGrid.Parent as Grid ).Visibility = Visibility.Collapsed;
			}
			else
			{
				( EncyclopediaGrid.Parent as Grid ).Visibility = Visibility.Visible;
			}

			// StarScaleAnimator is only updated further down, so the icon takes the scale from the
			// previous call.
			if( IsEncyclopediaAnimating && (AppData.Session.State != InGameStateId.Dialogue && AppData.Session.State != InGameStateId.TimeIsUp) )
			{
				OpenEncyclopediaIcon.Scale = StarScaleAnimator.Scale;
			}

			// The IAP panel's top margin moves from -851 at lerp 0 to -411 (-851+440) at lerp 1.
			UnlockIAPScreenInside.Margin = new Thickness( 0, AppHelpers.Lerp( -851, -851 + 440, IAPAnimator.LerpValue ), 0, 0 );
			if( IAPAnimator.LerpValue <= 0 )
			{
				UnlockCharacterIAPScreen.Visibility = Visibility.Collapsed;
			}
			else
			{
				UnlockCharacterIAPScreen.Visibility = Visibility.Visible;
			}

			float Top;
			float Bottom;
			if( IsCutscene )
			{
				//cutscene
				cutsceneBorder1.Visibility = Visibility.Visible;
				cutsceneBorder2.Visibility = Visibility.Visible;

				// The bars slide at 370 per unit toward a margin of 0, so the trip from -50 takes
				// about 0.135 units. When leaving a cutscene they slide back to -50 and are
				// collapsed only once they get there.
				Top = (float)cutsceneBorder1.Margin.Top + timeElapsed * 370.0f;
				if( Top >= 0 )
				{
					Top = 0;
				}
				cutsceneBorder1.Margin = new Thickness( cutsceneBorder1.Margin.Left, Top, cutsceneBorder1.Margin.Right, cutsceneBorder1.Margin.Bottom );

				Bottom = (float)cutsceneBorder2.Margin.Bottom + timeElapsed * 370.0f;
				if( Bottom >= 0 )
				{
					Bottom = 0;
				}
				cutsceneBorder2.Margin = new Thickness( cutsceneBorder2.Margin.Left, cutsceneBorder2.Margin.Top, cutsceneBorder2.Margin.Right, Bottom );

				TapToContinueText.Visibility = Visibility.Visible;
				// The caption pulses between 20% and full opacity as ActiveUnitAlphaAnimation runs
				// between 0 and 1.
				TapToContinueText.Opacity = AppHelpers.Lerp( 0.2f, 1.0f, ActiveUnitAlphaAnimation );
			}
			else
			{
				TapToContinueText.Visibility = Visibility.Collapsed;
				XboxContinue.Visibility = Visibility.Collapsed;
				XboxContinue.Opacity -= timeElapsed * 2.0f;
				if( XboxContinue.Opacity <= 0 )
					XboxContinue.Opacity = 0;

				Top = (float)cutsceneBorder1.Margin.Top - timeElapsed * 370.0f;
				if( Top <= -50 )
				{
					Top = -50;
					cutsceneBorder1.Visibility = Visibility.Collapsed;
				}
				cutsceneBorder1.Margin = new Thickness( cutsceneBorder1.Margin.Left, Top, cutsceneBorder1.Margin.Right, cutsceneBorder1.Margin.Bottom );

				Bottom = (float)cutsceneBorder2.Margin.Bottom - timeElapsed * 370.0f;
				if( Bottom <= -50 )
				{
					Bottom = -50;
					cutsceneBorder2.Visibility = Visibility.Collapsed;
				}
				cutsceneBorder2.Margin = new Thickness( cutsceneBorder2.Margin.Left, cutsceneBorder2.Margin.Top, cutsceneBorder2.Margin.Right, Bottom );

			}

			// While the crystal ball scene shows, the main HUD canvas, the star grids and the
			// score texts are hidden; otherwise they are forced visible on every call.
			if( CrystalBallScene.Visibility == Visibility.Visible )
			{

				NewInterfaceCanvas.Visibility = Visibility.Collapsed;
				StarRewardGrid1.Visibility = Visibility.Collapsed;
				StarRewardGrid2.Visibility = Visibility.Collapsed;
				StarRewardGrid3.Visibility = Visibility.Collapsed;


				ScoreTextHeader.Visibility = Visibility.Collapsed;
				HighscoreText.Visibility = Visibility.Collapsed;
				TotalHighscoreTextHeader.Visibility = Visibility.Collapsed;
				TotalhighscoreText.Visibility = Visibility.Collapsed;
			}
			else
			{

				NewInterfaceCanvas.Visibility = Visibility.Visible;
				StarRewardGrid1.Visibility = Visibility.Visible;
				StarRewardGrid2.Visibility = Visibility.Visible;
				StarRewardGrid3.Visibility = Visibility.Visible;


				ScoreTextHeader.Visibility = Visibility.Visible;
				HighscoreText.Visibility = Visibility.Visible;
				TotalHighscoreTextHeader.Visibility = Visibility.Visible;
				TotalhighscoreText.Visibility = Visibility.Visible;
			}

			// Each grid shows its second child and pulses once enough lucky stars are found. With
			// LuckyStarsFound = 2, grids 1 and 2 show it and grid 3 hides it.
			if( AppData.Session.LuckyStarsFound >= 1 )
			{
				StarRewardGrid1.Children[ 1 ].Visibility = Visibility.Visible;
				StarRewardGrid1.Scale = StarRewardScaleAnimator.Scale;
			}
			else
				StarRewardGrid1.Children[ 1 ].Visibility = Visibility.Collapsed;

			if( AppData.Session.LuckyStarsFound >= 2 )
			{
				StarRewardGrid2.Children[ 1 ].Visibility = Visibility.Visible;
				StarRewardGrid2.Scale = StarRewardScaleAnimator.Scale;
			}
			else
				StarRewardGrid2.Children[ 1 ].Visibility = Visibility.Collapsed;

			if( AppData.Session.LuckyStarsFound >= 3 )
			{
				StarRewardGrid3.Children[ 1 ].Visibility = Visibility.Visible;
				StarRewardGrid3.Scale = StarRewardScaleAnimator.Scale;
			}
			else
				StarRewardGrid3.Children[ 1 ].Visibility = Visibility.Collapsed;

			// The bottom panel fades out whenever any overlay, pause, cutscene, enemy turn or end
			// screen is up. The encyclopedia test reads the parent visibility set earlier in this
			// call.
			if( IsCutscene || UnlockCharacterIAPScreen.Visibility == Visibility.Visible || EncyclopediaGrid.Parent.Visibility == Visibility.Visible || EnemyTurnBorder.Visibility == Visibility.Visible || App.Singleton.MainPage.pauseGrid.Visibility == Visibility.Visible || AppData.Session.State == InGameStateId.VictoryScreen || AppData.Session.State == InGameStateId.DeathGameOver || AppData.Session.State == InGameStateId.BeginDeathGameOver )
			{
				BottomInterfacePanel.Opacity -= timeElapsed * 4.0f;
				if( BottomInterfacePanel.Opacity <= 0 )
					BottomInterfacePanel.Opacity = 0;
			}
			else
			{
				BottomInterfacePanel.Opacity += timeElapsed * 4.0f;
				if( BottomInterfacePanel.Opacity >= 1 )
					BottomInterfacePanel.Opacity = 1;
			}

			// IsCoverBorderActive is set either by the enemy-turn border or by a cutscene, and it
			// decides whether the portrait fades in.
			bool IsCoverBorderActive = false;

			if( EnemyTurnBorder.Visibility == Visibility.Visible )
			{
				IsCoverBorderActive = true;

				alphaEdgeMonstersTurn.Opacity += timeElapsed * 4.0f;
				if( alphaEdgeMonstersTurn.Opacity >= 1 )
					alphaEdgeMonstersTurn.Opacity = 1;

				// MonsterTurnAlphaAnimation bounces between 0.40 and 0.60, reversing its speed
				// sign at each bound. It only advances while the enemy-turn border is visible.
				MonsterTurnAlphaAnimation += MonsterTurnAlphaAnimationSpeed * timeElapsed;
				if( MonsterTurnAlphaAnimation >= 0.60f )
				{
					MonsterTurnAlphaAnimation = 0.60f;
					MonsterTurnAlphaAnimationSpeed = -1.0f;
				}
				if( MonsterTurnAlphaAnimation <= 0.40f )
				{
					MonsterTurnAlphaAnimation = 0.40f;
					MonsterTurnAlphaAnimationSpeed = 1.0f;
				}
			}
			else
			{
				alphaEdgeMonstersTurn.Opacity -= timeElapsed * 2.0f;
				if( alphaEdgeMonstersTurn.Opacity <= 0 )
					alphaEdgeMonstersTurn.Opacity = 0;
			}


			HighscoreText.Text = AppData.Session.Score.ToString();
			// The total shown is the stored TotalScore plus the current session Score, so it
			// includes points not yet added to TotalScore.
			TotalhighscoreText.Text = ( AppData.Session.TotalScore + AppData.Session.Score ).ToString();

			//Dark overlay.
			if( IsCutscene )
			{
				IsCoverBorderActive = true;

				alphaDialogueScreen.Visibility = Visibility.Visible;
				alphaDialogueScreen.Opacity += timeElapsed * 4.0f;
				if( alphaDialogueScreen.Opacity >= 1 )
				{
					alphaDialogueScreen.Opacity = 1;
				}


			}
			else
			{
				alphaDialogueScreen.Opacity -= timeElapsed * 2.0f;
				if( alphaDialogueScreen.Opacity <= 0 )
				{
					alphaDialogueScreen.Opacity = 0;
					alphaDialogueScreen.Visibility = Visibility.Collapsed;
				}
			}

			if( IsCoverBorderActive )
			{
				AzkallorPortait.Visibility = Visibility.Visible;
				AzkallorPortait.Opacity += timeElapsed * 4.0f;
				// The portrait tops out at 75% opacity, not at full opacity.
				if( AzkallorPortait.Opacity >= 0.75f )
				{
					AzkallorPortait.Opacity = 0.75f;
				}
			}
			else
			{
				AzkallorPortait.Opacity -= timeElapsed * 4.0f;
				if( AzkallorPortait.Opacity <= 0 )
				{
					AzkallorPortait.Opacity = 0;
					AzkallorPortait.Visibility = Visibility.Collapsed;
				}
			}


			// The counter tweens toward PartyGold, and the text shows the tweened value truncated
			// to an int, so gold changes appear as a quick count up or down.
			GoldCounter.NumberNext = AppData.Session.PartyGold;
			GoldCounter.Update( timeElapsed, timeElapsedStart );
			gameGoldText.Text = ( (int)GoldCounter.Number ).ToString();

			AnimatorLoop.Update( timeElapsed, timeElapsedStart );
			StarScaleAnimator.Update( timeElapsed, timeElapsedStart );

			Star1Full.Scale = StarScaleAnimator.Scale;
			Star2Full.Scale = StarScaleAnimator.Scale;
			Star3Full.Scale = StarScaleAnimator.Scale;

			// The text is refreshed only for sessions with a turn limit, outside cutscenes and
			// enemy turns, so during those it keeps its last value.
			int TurnsLeft = AppData.Session.MaxTurns - AppData.Session.Turn;
			if( AppData.Session.MaxTurns != 0 && !IsCutscene && EnemyTurnBorder.Visibility == Visibility.Collapsed )
			{
				GameHourglassTimeText.Text = ( TurnsLeft ).ToString();
			}

			Animator.Update( timeElapsed, timeElapsedStart );
			VictoryDefeatAnimator.Update( timeElapsed, timeElapsedStart );
			VictoryDefeatMovementAnimator.Update( timeElapsed, timeElapsedStart );

			// Pause overrides the cutscene handling above, so the bars are hidden even
			// mid-cutscene.
			if( App.Singleton.MainPage.pauseGrid.Visibility == Visibility.Visible )
			{
				cutsceneBorder1.Visibility = Visibility.Collapsed;
				cutsceneBorder2.Visibility = Visibility.Collapsed;
			}

			// With 15 or fewer turns left the counter is red, with 16 to 40 it is yellow, and
			// above 40 it is white.
			if( TurnsLeft <= 15 )
			{
				GameHourglassTimeText.Foreground = RedBrush;
			}
			else if( TurnsLeft <= 40 )
			{
				GameHourglassTimeText.Foreground = YellowBrush;
			}
			else
			{
				GameHourglassTimeText.Foreground = WhiteBrush;
			}
		}


		/// <summary>
		/// While a roll is in progress, the caption advances whenever timeElapsedStart is more than
		/// 0.5 past the last change, wrapping to the start. With three texts, index 2 steps to 3,
		/// which wraps to 0.
		/// </summary>
		private void UpdateDiceRoller( float timeElapsed, float timeElapsedStart )
		{
			if( AppData.DiceRoller.IsRolling )
			{
				DiceRollerBackdrop.Visibility = Visibility.Visible;

				if( timeElapsedStart - LastDiceRollTextUpdate > 0.50f )
				{
					LastDiceRollTextUpdate = timeElapsedStart;
					DiceRollStringIndex++;

					if( !( DiceRollStringIndex < DiceRollTexts.Length ) )
						DiceRollStringIndex = 0;
					DiceRollerText.Text = DiceRollTexts[ DiceRollStringIndex ];
				}
			}
			else
			{
				DiceRollerBackdrop.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// In multiplayer the buttons show the local player's hero, chosen by player index, instead
		/// of the hero whose turn it is.
		/// </summary>
		private void UpdateSkillButtons( float timeElapsed, float timeElapsedStart )
		{
			MapObject HeroRef = AppData.Session.HeroTurnRef;
			if( AppData.Session.SessionModeId == GameSessionModeId.Multiplayer )
			{
				HeroRef = AppData.Session.HeroRefs[ (int)AppData.NetworkScript.MyPlayer.PlayerIndex ];
			}

			// The loop stops one short of the child count, so the panel's last child is never
			// treated as a skill button. Button i shows the belt item with index i.
			for( int i = 0 ; i < BeltIconsPanel.Children.Count - 1 ; i++ )
			{
				Border SkillButton = BeltIconsPanel.Children[ i ] as Border;
				SkillButton.Visibility = Visibility.Visible;

				if( HeroRef == null )
				{
					SkillButton.Visibility = Visibility.Collapsed;
				}
				else
				{
					SkillButton.Visibility = Visibility.Visible;
					ItemHolder Item = AppSupportFunctions.FindItem( HeroRef.Items, EquipedSlot.Belt, i );
					if( Item != null )
					{
						SpecialPowerComponent SkillComponent = Item.Object.GetComponent<SpecialPowerComponent>();
						String ImageText = Item.Object.Image;

						// The Tag stores the slot, the index and the holder so that a click
						// handler can find the item again.
						SkillButton.Tag = new object[] { Item.Slot, Item.Index, Item };
						if( ImageText != null )
						{
							SkillButton.Visibility = Visibility.Visible;
							// The grayed image is used only when charges are used up and a grayed
							// image exists; otherwise the normal image is loaded.
							if( SkillComponent.Charges <= 0 && Item.Object.ImageGrayed != null )
							{
								PresentatorHelpers.LoadImage( (ImageBrush)SkillButton.Background, Item.Object.ImageGrayed );
							}
							else
							{
								PresentatorHelpers.LoadImage( (ImageBrush)SkillButton.Background, ImageText );
							}
						}
						else
						{
							SkillButton.Visibility = Visibility.Collapsed;
						}

						SkillButton.Child.Visibility = Visibility.Visible;
						TextBlock Text = ( (Border)SkillButton.Child ).Child as TextBlock;
						Text.Text = Item.Stack.ToString();
					}
					else
					{
						SkillButton.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		/// <summary>
		/// A zero value returns "0" with no minimum suffix. For Attack or Defense, a positive
		/// minimum is appended: an Attack of 5 with a MinimumAttack of 2 gives "5 +2". Other
		/// attributes return just the number.
		/// </summary>
		private String GetAttributeText( AttributeId id, MapObject hero )
		{
			int Value = AppSupportFunctions.GetAttributeValueFromMapObject( id, hero );

			if( Value == 0 )
				return "0";
			else
			{
				String s = Value.ToString();

				int MinVal;

				switch( id )
				{
					case AttributeId.Attack:
						MinVal = AppSupportFunctions.GetAttributeValueFromMapObject( AttributeId.MinimumAttack, hero );
						if( MinVal > 0 )
						{
							s += " +" + MinVal.ToString();
						}
						break;
					case AttributeId.Defense:
						MinVal = AppSupportFunctions.GetAttributeValueFromMapObject( AttributeId.MinimumDefense, hero );
						if( MinVal > 0 )
						{
							s += " +" + MinVal.ToString();
						}
						break;
				}

				return s;
			}
		}

		private void UpdateShop( float timeElapsed, float timeElapsedStart )
		{
		}

		private void FindwalkableTilesForCharacter( MapObject character )
		{
			WalkableTilesForCharacter.Clear();
		}

	}


	/// <summary>
	/// Pulses Scale back and forth between MinScale and MaxScale at Speed per unit of timeElapsed,
	/// starting from 1.0. With the defaults, one sweep from 0.95 to 1.05 takes about 0.167 units.
	/// </summary>
	public class ScaleAnimator
	{
		/// <summary>
		/// A MaxLoopTimes of 0 means the pulse never stops; otherwise Update freezes once
		/// LoopCounter reaches it, and each reversal counts as one loop.
		/// </summary>
		public int MaxLoopTimes = 0;
		public int LoopCounter = 0;

		public float Scale = 1.0f;
		public bool IsScalingUp = true;
		public float MinScale = 0.95f;
		public float MaxScale = 1.05f;
		public float Speed = 0.6f;

		public ScaleAnimator()
		{

		}

		public ScaleAnimator( int looptimes )
		{
			// LoopCounter starts equal to the limit, so an animator built this way stays frozen
			// until Reset sets the counter back to 0.
			LoopCounter = MaxLoopTimes = looptimes;
		}


		public void Reset()
		{
			LoopCounter = 0;
		}

		public void Update( float timeElapsed, float timeElapsedStart )
		{
			if( MaxLoopTimes != 0 && LoopCounter >= MaxLoopTimes )
				return;

			if( IsScalingUp )
			{
				Scale += timeElapsed * Speed;
				if( Scale >= MaxScale )
				{
					Scale = MaxScale;
					IsScalingUp = false;
					LoopCounter++;
				}
			}
			else
			{
				Scale -= timeElapsed * Speed;
				if( Scale <= MinScale )
				{
					Scale = MinScale;
					IsScalingUp = true;
					LoopCounter++;
				}
			}
		}
	}


	/// <summary>
	/// Moves Number toward NumberNext with a step that grows by 7 times elapsedTime on each call.
	/// The step itself is not scaled by time: with elapsedTime 0.016, the steps are 1.112, 1.224,
	/// and so on. On reaching the target, Number snaps to it and Speed resets to 1.
	/// </summary>
	public class NumberCounter
	{
		public int NumberNext = 0;
		public float Number = 0;
		/// <summary>
		/// Speed is only reset on arrival, so if the target changes mid-tween, the new move starts
		/// at the speed already built up.
		/// </summary>
		float Speed = 1.0f;
		public void Update( float elapsedTime, float elapsedTimeStart )
		{
			if( Number < NumberNext )
			{
				Speed += 7.0f * elapsedTime;
				Number += Speed;
				if( Number >= NumberNext )
				{
					Number = NumberNext;
					Speed = 1;
				}
			}
			else
				if( Number > NumberNext )
				{
					Speed += 7.0f * elapsedTime;
					Number -= Speed;
					if( Number <= NumberNext )
					{
						Number = NumberNext;
						Speed = 1.0f;
					}
				}
		}
	}

	public class HighlightObjectData
	{
		public MapObject MapObject;
		public System.Windows.Controls.Color Color;
		public bool ShowName;
	}
}
