/*
 * Builds and drives the in-game interface. The constructor fills the multiplayer hero definitions
 * and the encyclopedia entries from templates, attaches mouse and text handlers, then calls Reset
 * and LoadSettings to apply per-platform sizing. Encyclopedia dragging uses three mouse handlers
 * that share the button-down flag and the last pointer Y, and CapEncyclopediaScrollHeight clamps
 * the resulting offset. Belt slots record the hero's item on press for the tooltip and use it on
 * release. Chat text and skull rolls are applied locally and, in multiplayer, also written into a
 * packet and sent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using CyroRix;

namespace DarkQuestSilverlight.Controls
{
	public partial class GameControl : UserControl, IUpdateVisuals
	{
		private Border[] InventoryIcons = new Border[25];
		private Button[] SkillIncreaseButtons = new Button[9];
		private Border[] QuickItemButtons = new Border[3];
		/// <summary>
		/// Filled in the constructor by looking up SkillDescription0 through SkillDescription8 by
		/// name; a name not found in the markup leaves that entry null.
		/// </summary>
		private TextBlock[] SkillDescriptionText = new TextBlock[9];
		private TextBlock[] ShopOptions = new TextBlock[4];
		private List<GridCell> TargetGroupSelections = new List<GridCell>();
		private List<MapObject> TargetMapObjectSelections = new List<MapObject>();
		private TextBlock[] QuestTexts = new TextBlock[8];
		private Border[] BlacksmithCraftSlots = new Border[14];
		private TextBlock[] ShopGoodsItems = new TextBlock[14];
		private Border[] StorageIcons = new Border[21];
		private NumberCounter GoldCounter = new NumberCounter();
		private NumberCounter TotalScoreCounter = new NumberCounter();
		private NumberCounter ScoreCounter = new NumberCounter();
		public List<PathFinderNode> Pathfinding = new List<PathFinderNode>();
		public DropShadowEffect HighlightEffect = new DropShadowEffect();
		public List<HighlightObjectData> LastHighlightedMapObjects = new List<HighlightObjectData>();
		public List<HighlightObjectData> NewHighlightedMapObjects = new List<HighlightObjectData>();
		/// <summary>
		/// The capacity of 100 sets the pool size, because the constructor adds objects until Count
		/// reaches Capacity.
		/// </summary>
		public List<HighlightObjectData> HighlightObjectPool = new List<HighlightObjectData>(100);
		public List<GridCell> WalkableTilesForCharacter = new List<GridCell>();
		public List<GridCell> SpellRangeTilesForCharacter = new List<GridCell>();
		public ScaleAnimator StarScaleAnimator = new ScaleAnimator();
		public ScaleAnimator StarRewardScaleAnimator = new ScaleAnimator(8);
		public SmoothSinusAnimatorMinusToPlus AnimatorLoop = new SmoothSinusAnimatorMinusToPlus(33f, true, 0);
		public SmoothSinusAnimatorMinusToPlus Animator = new SmoothSinusAnimatorMinusToPlus(180f);
		public SmoothSinusAnimatorMinusToPlus VictoryDefeatAnimator = new SmoothSinusAnimatorMinusToPlus(180f);
		public SmoothSinusAnimatorMinusToPlus VictoryDefeatMovementAnimator = new SmoothSinusAnimatorMinusToPlus(180f);
		public SmoothSinusAnimatorMinusToPlus EncyclopediaAnimator = new SmoothSinusAnimatorMinusToPlus(180f);
		public SmoothSinusAnimatorMinusToPlus IAPAnimator = new SmoothSinusAnimatorMinusToPlus(180f);
		public SmoothSinusAnimatorMinusToPlus CharacterSelectAnimator = new SmoothSinusAnimatorMinusToPlus(180f);
		/// <summary>
		/// Indexed by the numeric value of TutorialEncyclopediaId. The constructor fills only
		/// indices 2 to 7, 9 and 10, so slots 0, 1 and 8 stay null and produce no encyclopedia
		/// entry.
		/// </summary>
		public XmlData[] DescriptionPerEncylopediaItem = new XmlData[11];
		public MapObject[] MultiplayerHeroDefs = new MapObject[4];
		/// <summary>
		/// Starts at 30, which is also the upper limit in CapEncyclopediaScrollHeight, so the list
		/// opens at its topmost position.
		/// </summary>
		public float EncyclopediaScrollValue = 30f;
		private float MapTooltilShowDelayCounter = 0f;
		private float AnimationArrowY = -5f;
		private float AnimationArrowSpeed = 40f;
		private List<GridCell> ListOfCellsToTestForWalkablePath = new List<GridCell>();
		private int SignalOscilations = 0;
		private string[] DiceRollTexts = { "Disarm", "Skull", "Nothing" };
		private int DiceRollStringIndex = 0;

		public GameControl()
		{
			InitializeComponent();
			// Opaque amber glow: alpha 255, red 255, green 192, blue 0.
			HighlightEffect.Color = Color.FromArgb(255, 255, 192, 0);
			HighlightEffect.ShadowDepth = 1d;
			HighlightEffect.BlurRadius = 10d;
			// Pre-creates one HighlightObjectData per unit of capacity, giving 100 reusable
			// objects.
			for (int i = 0; i < HighlightObjectPool.Capacity; i++)
				HighlightObjectPool.Add(new HighlightObjectData());
			// Every encyclopedia child starts collapsed. Only the children filled below are made
			// visible, so extra children stay hidden.
			for (int i = 0; i < StackedEncylcopediaCanvas.Children.Count; i++)
				StackedEncylcopediaCanvas.Children[i].Visibility = Visibility.Collapsed;
			for (int i = 0; i < MultiplayerHeroPanel.Children.Count; i++)
				MultiplayerHeroPanel.Children[i].MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);

			// templates of the heroes that can be picked in multiplayer
			XmlData[] heroTemplates = new XmlData[4];
			// The order of these lookups sets the index of each hero in MultiplayerHeroDefs, from
			// 0 to 3.
			heroTemplates[0] = AppData.Templates.FindTemplate("MapObject", "Barbarian");
			heroTemplates[1] = AppData.Templates.FindTemplate("MapObject", "DwarfHero");
			heroTemplates[2] = AppData.Templates.FindTemplate("MapObject", "Wizard");
			heroTemplates[3] = AppData.Templates.FindTemplate("MapObject", "RangerSheila");
			for (int i = 0; i < heroTemplates.Length; i++)
			{
				// Each definition is a new MapObject that takes its values from the matching
				// template.
				MultiplayerHeroDefs[i] = new MapObject();
				AppData.Templates.SetTemplateValuesOnObject(MultiplayerHeroDefs[i], heroTemplates[i]);
			}

			// The array index, not the order of these statements, decides where each advice entry
			// appears in the list.
			DescriptionPerEncylopediaItem[2] = AppData.Templates.FindTemplate("Advice", "Attack");
			DescriptionPerEncylopediaItem[3] = AppData.Templates.FindTemplate("Advice", "Defending");
			DescriptionPerEncylopediaItem[6] = AppData.Templates.FindTemplate("Advice", "EndofTurn");
			DescriptionPerEncylopediaItem[5] = AppData.Templates.FindTemplate("Advice", "Health");
			DescriptionPerEncylopediaItem[4] = AppData.Templates.FindTemplate("Advice", "ResistingMagic");
			DescriptionPerEncylopediaItem[7] = AppData.Templates.FindTemplate("Advice", "SkullofFate");
			DescriptionPerEncylopediaItem[10] = AppData.Templates.FindTemplate("Advice", "SkipTurn");
			DescriptionPerEncylopediaItem[9] = AppData.Templates.FindTemplate("Advice", "Strategy");

			// fill the encyclopedia entries in order, skipping empty slots
			int entryIndex = 0;
			// Non-null slots are packed into consecutive canvas children while keeping their
			// original id in Tag. For example, slots 2 to 7 go to children 0 to 5, slot 9 to child
			// 6 and slot 10 to child 7. This needs at least eight children.
			for (int i = 0; i < DescriptionPerEncylopediaItem.Length; i++)
			{
				if (DescriptionPerEncylopediaItem[i] == null)
					continue;
				// Each child must be a StackPanel whose first child is a Grid holding the title
				// TextBlock and a Border with an ImageBrush background, and whose second child is
				// the description TextBlock. With any other layout, one of these 'as' casts yields
				// null and a later line throws.
				StackPanel entry = StackedEncylcopediaCanvas.Children[entryIndex++] as StackPanel;
				entry.Visibility = Visibility.Visible;
				entry.Tag = (TutorialEncyclopediaId)i;
				Grid header = entry.Children[0] as Grid;
				TextBlock title = header.Children[0] as TextBlock;
				Border picture = header.Children[1] as Border;
				TextBlock description = entry.Children[1] as TextBlock;
				title.Text = DescriptionPerEncylopediaItem[i].GetValue("DisplayName");
				PresentatorHelpers.LoadImage((ImageBrush)picture.Background, DescriptionPerEncylopediaItem[i].GetValue("Image"));
				description.Text = DescriptionPerEncylopediaItem[i].GetValue("Description");
			}

			// One handler receives the end of text input from both the speech box and the chat
			// box; it tells them apart by sender.
			Application.Current.InputTextTyper.EndTextEvent += new OnEndTextInput(InputTextTyper_EndTextEvent);
			MultiplayerSpeechBorder.MouseLeftButtonUp += new MouseButtonEventHandler(Application.Current.AcquiteTextBoxInputClick);
			this.MapControl.LayoutRoot.MouseDoubleLeftButtonUp += new MouseButtonEventHandler(LayoutRoot_MouseDoubleLeftButtonUp);
			ChatIcon.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			// The encyclopedia grid uses the drag-scroll handlers below: press records Y, move
			// scrolls, release ends the drag.
			EncyclopediaGrid.MouseLeftButtonDown += new MouseButtonEventHandler(CreditsStackPanel_MouseLeftButtonDown);
			EncyclopediaGrid.MouseLeftButtonUp += new MouseButtonEventHandler(CreditsStackPanel_MouseLeftButtonUp);
			EncyclopediaGrid.MouseMove += new MouseEventHandler(CreditsStackPanel_MouseMove);
			this.MapControl.LayoutRoot.MouseLeftButtonDown += new MouseButtonEventHandler(MapControl_MouseLeftButtonDown);
			this.MapControl.LayoutRoot.MouseLeftButtonUp += new MouseButtonEventHandler(LayoutRoot_MouseLeftButtonUp);
			QuitToMenuButtonFromMultiplayer.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			DiceRollerBackdrop.MouseLeftButtonUp += new MouseButtonEventHandler(DiceRollerBackdrop_MouseLeftButtonUp);
			UnlockIAPButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			CancelIAPButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			RestoreIAPButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			SelectHeroButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			PresentatorFunctions.RegisterForMouseClick(CloseHowToPlayTextButton, new MouseButtonEventHandler(OnButtonClick));
			// Wires every child of the belt panel except the last one. The child index is the slot
			// number that the belt handlers compare with each item's Index.
			for (int i = 0; i < BeltIconsPanel.Children.Count - 1; i++)
			{
				Border beltSlot = (Border)BeltIconsPanel.Children[i];
				beltSlot.MouseLeftButtonDown += new MouseButtonEventHandler(border_MouseLeftButtonDown);
				beltSlot.MouseLeftButtonUp += new MouseButtonEventHandler(border_MouseLeftButtonUp);
			}
			stoneHourglass.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			ConnectionMessageButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			CancelActionButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			CancelTooltipButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			OpenEncyclopediaIcon.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			CloseEncyclopediaButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			for (int i = 0; i < SkillDescriptionText.Length; i++)
				SkillDescriptionText[i] = (TextBlock)FindName("SkillDescription" + i.ToString());
			SkullRollHighlight2.MouseLeftButtonUp += new MouseButtonEventHandler(SkullRollClosed_MouseLeftButtonUp);
			TravelVillageTextButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			PlayAgainButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			ReplayLevelButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			QuitToMenuButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnButtonClick);
			// The cancel-tooltip button and the crystal ball scene start hidden.
			CancelTooltipButton.Visibility = Visibility.Collapsed;
			CrystalBallScene.Visibility = Visibility.Collapsed;
			// Reset runs before LoadSettings. LoadSettings multiplies the sizes that are already
			// set, so calling it again would scale them a second time.
			Reset();
			LoadSettings(AppData.SettingsId);
		}

		private void InputTextTyper_EndTextEvent(object sender)
		{
			// A sender other than the two text boxes leaves the message empty, so nothing is
			// spoken or sent.
			string message = string.Empty;
			if (sender == MultiplayerSpeechText)
			{
				MultiplayerSpeechBorder.Visibility = Visibility.Collapsed;
				message = MultiplayerSpeechText.Text;
			}
			else if (sender == ChatEnterRightMessage)
			{
				message = ChatEnterRightMessage.Text;
			}
			// Only multiplayer sessions with non-empty text go further. The speech is shown on the
			// hero at this player's own index.
			if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer && message.Length > 0 && message != string.Empty)
			{
				ScriptComponent.CharacterTalkLongSpeech(AppData.Session.HeroRefs[(int)AppData.NetworkScript.MyPlayer.PlayerIndex], message);
				// The chat packet holds this player's index followed by the text, written between
				// Begin and End and then sent.
				AppData.NetworkScript.Writer.Begin(PacketId.Chat);
				AppData.NetworkScript.Writer.Write(AppData.NetworkScript.MyPlayer.PlayerIndex);
				AppData.NetworkScript.Writer.Write(message);
				AppData.NetworkScript.Writer.End();
				AppData.NetworkScript.Send();
			}
		}

		public void OnFinishedLoading()
		{
			// The restricted height is written to ActualHeight, Height and RestrictedHeight. Each
			// entry's size and position are then recalculated at scale 1 against its parent.
			float restrictedHeight = App.Singleton.MainPage.RestrictedHeight;
			StackedEncylcopediaCanvas.ActualHeight = restrictedHeight;
			StackedEncylcopediaCanvas.Height = restrictedHeight;
			StackedEncylcopediaCanvas.RestrictedHeight = restrictedHeight;
			for (int i = 0; i < StackedEncylcopediaCanvas.Children.Count; i++)
			{
				FrameworkElement entry = (FrameworkElement)StackedEncylcopediaCanvas.Children[i];
				Application.Current.CalculateAllSizes(entry, 1f);
				Application.Current.CalculatePosition(entry, (FrameworkElement)entry.Parent, 1f);
			}
		}

		public void CapEncyclopediaScrollHeight()
		{
			// Clamps the scroll offset to the range from -(MaxScrollHeight - 80% of the back
			// buffer height) up to 30. For example, MaxScrollHeight 1000 with a buffer height of
			// 544 gives a visible height of 435.2 and a lower bound of -564.8. If MaxScrollHeight
			// is smaller than the visible height, the lower bound is checked last and wins:
			// MaxScrollHeight 300 gives a bound of 135.2, and the value ends at 135.2.
			if (EncyclopediaScrollValue > 30f)
				EncyclopediaScrollValue = 30f;
			float visibleHeight = DarkQuestVITA.AppMain.BackBufferHeight * 0.8f;
			if (EncyclopediaScrollValue < -(MaxScrollHeight - visibleHeight))
				EncyclopediaScrollValue = -(MaxScrollHeight - visibleHeight);
		}

		private void CreditsStackPanel_MouseMove(object sender, MouseEventArgs e)
		{
			// A move counts as scrolling only while the button is down and the pointer is more
			// than 1 unit from the last recorded Y. Smaller moves leave LastScrollValueHeight
			// unchanged, so they add up. For example, a press at 100 followed by moves to 100.6
			// and then 101.5 scrolls by 1.5 on the second move.
			if (IsEncylcopediaButtonDown && Math.Abs(e.Y - LastScrollValueHeight) > 1f)
			{
				IsEncyclopediaScrolling = true;
				HasScrolledSinceButtonWentDown = true;
			}
			else
			{
				IsEncyclopediaScrolling = false;
			}
			if (IsEncyclopediaScrolling)
			{
				// The offset follows the pointer by the vertical distance moved, and the new Y
				// becomes the reference for the next move.
				EncyclopediaScrollValue += e.Y - LastScrollValueHeight;
				LastScrollValueHeight = e.Y;
				CapEncyclopediaScrollHeight();
			}
		}

		private void CreditsStackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Ends the drag and records the release position as the last Y.
			IsEncyclopediaScrolling = false;
			LastScrollValueHeight = e.Y;
			IsEncylcopediaButtonDown = false;
			if (HasScrolledSinceButtonWentDown)
				HasScrolledSinceButtonWentDown = false;
		}

		private void CreditsStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Clears the scrolled flag so that it only records scrolling done during this press.
			HasScrolledSinceButtonWentDown = false;
			IsEncylcopediaButtonDown = true;
			LastScrollValueHeight = e.Y;
		}

		public void LoadSettings(HardwareSettings settings)
		{
			// IPad and PC keep the markup sizes. IPhone multiplies the existing sizes, margins and
			// fonts by InterfaceScaleFactor. Xbox moves some panels and hides the touch-only
			// encyclopedia buttons.
			switch (settings)
			{
				case HardwareSettings.IPad:
					break;
				case HardwareSettings.IPhone:
					float scale = AppConstants.InterfaceScaleFactor;
					GameHourglassTimeText.FontSize *= scale;
					GameHourglassTimeText.Margin *= scale;
					gameGoldText.FontSize *= scale;
					gameGoldText.Margin *= scale;
					ArrowHelper.Width *= scale;
					ArrowHelper.Height *= scale;
					NewEntryEncyText.FontSize *= scale;
					CancelActionButton.Width *= scale;
					CancelActionButton.Height *= scale;
					CancelActionButton.Margin *= scale;
					ChatIcon.Width *= scale;
					ChatIcon.Height *= scale;
					ChatIcon.Margin *= scale;
					EncyGeneralItem1_Copy1.Height *= scale;
					for (int i = 0; i < StackedEncylcopediaCanvas.Children.Count; i++)
					{
						StackPanel entry = (StackPanel)StackedEncylcopediaCanvas.Children[i];
						TextBlock description = entry.Children[1] as TextBlock;
						Grid header = entry.Children[0] as Grid;
						TextBlock title = header.Children[0] as TextBlock;
						// Encyclopedia text grows by a fixed 1.3 rather than the interface factor,
						// and each entry is placed at Left 0.
						description.FontSize *= 1.3f;
						title.FontSize *= 1.3f;
						StackedEncylcopediaCanvas.Children[i].Left = 0f;
					}
					for (int i = 0; i < HeroTalkOutsideScreen.Children.Count; i++)
					{
						Grid talkGrid = (Grid)((Border)HeroTalkOutsideScreen.Children[i]).Child;
						((TextBlock)talkGrid.Children[0]).FontSize *= 1.3f;
					}
					OpenEncyclopediaIcon.Width *= scale;
					OpenEncyclopediaIcon.Height *= scale;
					// Adds 10 to the left margin without scaling it. Adds 30 to the top margin
					// first, and then the sum is scaled.
					OpenEncyclopediaIcon.Margin = new Thickness(OpenEncyclopediaIcon.Margin.Left + 10f, (OpenEncyclopediaIcon.Margin.Top + 30f) * AppConstants.InterfaceScaleFactor, OpenEncyclopediaIcon.Margin.Right, OpenEncyclopediaIcon.Margin.Bottom);
					NewEntryEncyText.Margin = new Thickness(NewEntryEncyText.Margin.Left + 10f, (NewEntryEncyText.Margin.Top + 30f) * AppConstants.InterfaceScaleFactor, NewEntryEncyText.Margin.Right, NewEntryEncyText.Margin.Bottom);
					// shift the star rewards by the distance the first one moved when scaled
					float starOffsetLeft = StarRewardGrid1.Margin.Left;
					float starOffsetTop = StarRewardGrid1.Margin.Top;
					StarRewardGrid1.Margin *= AppConstants.InterfaceScaleFactor;
					starOffsetLeft -= StarRewardGrid1.Margin.Left;
					starOffsetTop -= StarRewardGrid1.Margin.Top;
					StarRewardGrid1.Margin = new Thickness(StarRewardGrid1.Margin.Left + starOffsetLeft * 2f, StarRewardGrid1.Margin.Top + starOffsetTop * 2f, 0f, 0f);
					StarRewardGrid2.Margin = new Thickness(StarRewardGrid2.Margin.Left + starOffsetLeft, StarRewardGrid2.Margin.Top + starOffsetTop, 0f, 0f);
					StarRewardGrid3.Margin = new Thickness(StarRewardGrid3.Margin.Left + starOffsetLeft, StarRewardGrid3.Margin.Top + starOffsetTop, 0f, 0f);
					mainMenuInterfaceSkeleton.Margin *= scale;
					mainMenuInterfaceBigBar.Width *= scale;
					mainMenuInterfaceBigBar.Height *= scale;
					mainMenuInterfaceBigBar_Copy.Width *= scale;
					mainMenuInterfaceBigBar_Copy.Height *= scale;
					mainMenuInterfaceSkeleton.Width *= scale;
					mainMenuInterfaceSkeleton.Height *= scale;
					TapToContinueText.FontSize *= scale;
					stoneHourglass.Margin *= scale;
					stoneHourglass.Width *= scale;
					stoneHourglass.Height *= scale;
					stoneHourglassBG.Margin *= scale;
					stoneHourglassBG.Width *= scale;
					stoneHourglassBG.Height *= scale;
					stoneHourglassTablet.Margin *= scale;
					stoneHourglassTablet.Width *= scale;
					stoneHourglassTablet.Height *= scale;
					AzkalorSpeechText.FontSize *= scale;
					AzkalorSpeechTextSummon.FontSize *= scale;
					SkullRollNumber.FontSize *= scale;
					AzkalorSpeechBorder.Margin *= scale;
					AzkalorSpeechBorderSummon.Margin *= scale;
					AzkallorPortait.Margin *= scale;
					AzkallorPortait.Width *= scale;
					AzkallorPortait.Height *= scale;
					EnemyTurnBorder.Margin *= scale;
					EnemyTurnBorder.Width *= scale;
					EnemyTurnBorder.Height *= scale;
					BeltIconsPanel.Margin *= scale;
					// Sizes the same belt slots as the constructor wires, which excludes the last
					// child. Each slot, its inner border and its text are scaled.
					for (int i = 0; i < BeltIconsPanel.Children.Count - 1; i++)
					{
						Border beltSlot = BeltIconsPanel.Children[i] as Border;
						Border beltInner = beltSlot.Child as Border;
						TextBlock beltText = beltInner.Child as TextBlock;
						beltSlot.Margin *= scale;
						beltInner.Margin *= scale;
						beltSlot.Width *= scale;
						beltSlot.Height *= scale;
						beltInner.Height *= scale;
						beltInner.Width *= scale;
						beltText.FontSize *= scale;
						beltText.Margin *= scale;
					}
					CancelActionButton.Margin *= scale;
					StarRewardGrid1.Width *= scale;
					StarRewardGrid1.Height *= scale;
					StarRewardGrid2.Width *= scale;
					StarRewardGrid2.Height *= scale;
					StarRewardGrid3.Width *= scale;
					StarRewardGrid3.Height *= scale;
					StarRewardGrid1.Margin *= scale;
					StarRewardGrid2.Margin *= scale;
					StarRewardGrid3.Margin *= scale;
					TotalHighscoreTextHeader.Margin *= scale;
					TotalhighscoreText.Margin *= scale;
					ScoreTextHeader.Margin *= scale;
					HighscoreText.Margin *= scale;
					TotalHighscoreTextHeader.FontSize *= scale;
					TotalhighscoreText.FontSize *= scale;
					ScoreTextHeader.FontSize *= scale;
					HighscoreText.FontSize *= scale;
					QuestSpeech.FontSize *= scale;
					QuestBorder.Width *= scale;
					QuestBorder.Height *= scale;
					break;
				case HardwareSettings.PC:
					break;
				case HardwareSettings.Xbox:
					// Xbox uses fixed margins, centers the bottom graphics and empties the tap
					// prompt. It hides both encyclopedia buttons and enlarges encyclopedia text by
					// 1.2 with entries at Left 20.
					TopLeftInterfaceInfoGrid.Margin = new Thickness(50f, 30f, 0f, 0f);
					BottomGraphicsDefault.Margin = new Thickness(BottomGraphicsDefault.Margin.Left, BottomGraphicsDefault.Margin.Top, BottomGraphicsDefault.Margin.Right, 15f);
					mainMenuInterfaceBigBar_Copy.Margin = new Thickness(0f, 0f, 30f, 0f);
					BottomGraphicsDefault.HorizontalAlignment = HorizontalAlignment.Center;
					OpenEncyclopediaIcon.Visibility = Visibility.Collapsed;
					CloseEncyclopediaButton.Visibility = Visibility.Collapsed;
					TapToContinueText.Text = "";
					for (int i = 0; i < StackedEncylcopediaCanvas.Children.Count; i++)
					{
						StackPanel entry = (StackPanel)StackedEncylcopediaCanvas.Children[i];
						TextBlock description = entry.Children[1] as TextBlock;
						Grid header = entry.Children[0] as Grid;
						TextBlock title = header.Children[0] as TextBlock;
						description.FontSize *= 1.2f;
						title.FontSize *= 1.2f;
						StackedEncylcopediaCanvas.Children[i].Left = 20f;
					}
					break;
			}
		}

		private void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// In multiplayer, belt items can only be used on this player's own hero turn.
			if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
			{
				if (!AppSupportFunctions.IsMultiplayerHeroTurnForPlayerIndex(AppData.NetworkScript.MyPlayer.PlayerIndex))
					return;
			}
			// A release is ignored while the tooltip is shown or due to be shown, so a press that
			// opens the tooltip does not also use the item.
			if (App.Singleton.MainPage.Tooltip.Visibility == Visibility.Visible || ShouldTooltipBeVisible())
				return;
			MapObject hero = AppData.Session.HeroTurnRef;
			// Finds the slot whose element was clicked. Every belt item of the current hero with
			// that slot's Index is used; an empty slot does nothing.
			for (int slot = 0; slot < BeltIconsPanel.Children.Count - 1; slot++)
			{
				if (sender == BeltIconsPanel.Children[slot])
				{
					for (int item = 0; item < hero.Items.Count; item++)
					{
						if (hero.Items[item].Slot == EquipedSlot.Belt && hero.Items[item].Index == slot)
							UsePowerFromElement(hero.Items[item], BeltIconsPanel.Children[slot]);
					}
				}
			}
		}

		private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Has no multiplayer check. It records the belt item and element under the pointer as
			// the tooltip subject and restarts the tooltip delay count. If the slot is empty, the
			// earlier selection remains.
			MapObject hero = AppData.Session.HeroTurnRef;
			for (int slot = 0; slot < BeltIconsPanel.Children.Count - 1; slot++)
			{
				if (sender == BeltIconsPanel.Children[slot])
				{
					for (int item = 0; item < hero.Items.Count; item++)
					{
						if (hero.Items[item].Slot == EquipedSlot.Belt && hero.Items[item].Index == slot)
						{
							SelectedTooltipItem = hero.Items[item];
							SelectedTooltipElement = BeltIconsPanel.Children[slot];
							TooltipDelayShowCounter = 0f;
						}
					}
				}
			}
		}

		private void SkullRollClosed_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// In multiplayer, the roll happens only if this player is summoned for the Skull of
			// Fate and the current hero is purchased.
			if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
			{
				if (AppSupportFunctions.IsMultiplayerHeroSummonedForSkullofFate(AppData.NetworkScript.MyPlayer.PlayerIndex) && AppSupportFunctions.IsHeroPurchased(AppData.Session.HeroTurnRef.Id))
				{
					// The skull is rolled locally first. The packet then carries the player index,
					// the hero's network id and the current turn, in that order. Single-player
					// sessions only roll locally.
					AppFunctionsManager.RollSkull();
					AppData.NetworkScript.Writer.Begin(PacketId.RollSkull);
					AppData.NetworkScript.Writer.Write(AppData.NetworkScript.MyPlayer.PlayerIndex);
					AppData.NetworkScript.Writer.Write(AppData.Session.HeroTurnRef.UniqueNetworkUid);
					AppData.NetworkScript.Writer.Write(AppData.Session.Turn);
					AppData.NetworkScript.Writer.End();
					AppData.NetworkScript.Send();
				}
			}
			else
			{
				AppFunctionsManager.RollSkull();
			}
		}

		private void LayoutRoot_MouseDoubleLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Clears the map control's drag state, so the double click is not also treated as a
			// drag.
			this.MapControl.HasMouseMovedWhileLeftButtonDown = false;
			this.MapControl.IsLeftButtonDown = false;
			// Looks up the objects in the clicked cell within the first hero's map area; a null
			// result selects nothing. The whole HeroRefs list is appended to SelectedHeroes once
			// for each hero-type object found.
			List<MapObject> tiles = AppSupportFunctions.TilesAt(this.MapControl.MouseGridPosition, AppData.Session.HeroRefs[0].MapAreaRef);
			if (tiles != null)
			{
				for (int i = 0; i < tiles.Count; i++)
				{
					if (tiles[i].CharacterType == CharacterTypeId.Hero)
						AppData.Session.Data.SelectedHeroes.AddRange(AppData.Session.HeroRefs);
				}
			}
		}

		public void ClearDotPath()
		{
			// Removes every dot from the movement overlay layer, which clears the drawn path.
			QuadTreePresentationList.MovementOverlayLayerDots.Clear();
		}
	}
}
