/*
 * Runs the game's main menu: every clickable element is wired to the single OnMainMenuButtonClick
 * handler, which mostly just sets MenuState, stores which adventure file to play, or starts a fade
 * by setting PresentationData.State. The per-frame UpdateVisuals then acts on MenuState: it
 * cross-fades the four main panels, steps the online connect, login and matchmaking sequence, and
 * slides the credits panel according to Animator. UpdateSlotMenu reads the three checkpoint files
 * and shows each save slot as empty or filled with a progress bar. The click handler later reads
 * that slot visibility back to decide whether to continue, start fresh or allow deletion.
 * DealwithHighlights, called from UpdateVisuals, recomputes hover and touch highlights every
 * frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using CyroRix;
using Sce.PlayStation.HighLevel.UI;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;

namespace DarkQuestSilverlight.Controls
{
	public partial class MainMenu : UserControl,IUpdateVisuals
	{
		/// <summary>
		/// Read by the switch in UpdateVisuals every frame. Click handlers usually only set it and
		/// leave the panel fades and network steps to the frame loop. ConnectionAccepted and
		/// LoginAccepted are advanced to the next state by UpdateVisuals itself, so their one-shot
		/// work runs on a single frame.
		/// </summary>
		public MainMenuStatusId MenuState;
		private string SelectedMultiplayerMapId;
		private int ScrollingIndexForMultiplayerMaps = 0;
		private int SelectedPlayerCount = 1;
		private int SelectedCharacterId = 0;
		private string SelectedStartNewSlotFilepath;
		/// <summary>
		/// Set when a delete icon is clicked on a filled slot and consumed by the
		/// YesDeleteTextButton branch. It stays null when the clicked slot shows as empty, and in
		/// that case the confirm screen is never entered.
		/// </summary>
		private string DeleteSaveFilePath;

		private Color HighlightColor=Color.FromArgb(255,255,128,0);
		private Color DefaultTextColor = Color.FromArgb(255,255,255,255);
		private Color DefaultGameBackgroundColor = Color.FromArgb(255, 0, 0, 0);
		/// <summary>
		/// Extra distance the credits panel holder is pushed left beyond its own width when closed.
		/// LoadSettings lowers it from 110 to 70 on Xbox.
		/// </summary>
		private float extraCreditsLeftMargin=110.0f;
		/// <summary>
		/// Pulse value that bounces between 0 and 1 in UpdateVisuals and becomes the alpha of the
		/// social buttons' highlight color.
		/// </summary>
		private float ActiveUnitAlphaAnimation = 0.0f;
		/// <summary>
		/// Starts at 0, so on the first frame the value stays at 0, hits the lower bound and the
		/// speed is set to +2.5. Sweeping 0→1 at 2.5 per unit of timeElapsed takes 0.4.
		/// </summary>
		private float ActiveUnitAlphaAnimationSpeed = 0.0f;
		private float HighlightButtonXboxAlpha = 0.0f;


		/// <summary>
		/// Drives the credits slide-in. PlayToMax opens it and PlayToMin closes it, and
		/// UpdateVisuals reads LerpValue after calling Update each frame.
		/// </summary>
		public CyroRix.SmoothSinusAnimatorMinusToPlus Animator = new CyroRix.SmoothSinusAnimatorMinusToPlus(180.0f);


		public MainMenu()
		{
			// Required to initialize variables
			InitializeComponent();

			bool SaveLoading = StateSaveLoading.IsSaving;

			//Mouse stuff

			PresentatorFunctions.RegisterForMouseClick(DemoPanel, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(DemoCreditsExitText, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(goBackFromSaveSlots, OnMainMenuButtonClick);

			PresentatorFunctions.RegisterForMouseClick(CreditsButtonText, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(facebookButton, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(twitterButton, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(syriVioLogo, OnMainMenuButtonClick);

			PresentatorFunctions.RegisterForMouseClick(PlayDemoText, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(LaunchEditorText, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(DemoEditor, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(ContinueGameText0, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(ContinueGameText1, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(ContinueGameText2, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(DeleteSaveSlot1, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(DeleteSaveSlot2, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(DeleteSaveSlot3, OnMainMenuButtonClick);

			PresentatorFunctions.RegisterForMouseClick(CloseOptionsbutton, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(SoundFxOnButtonText, OnMainMenuButtonClick);
			PresentatorFunctions.RegisterForMouseClick(MusicButtonText, OnMainMenuButtonClick);

			PresentatorFunctions.RegisterForMouseClick(ConnectionMessageButton, OnMainMenuButtonClick);

			// Hooks every child of each panel rather than naming them one by one. Adding a child
			// to one of these panels in the layout is enough to send its clicks to
			// OnMainMenuButtonClick.
			for (int i = 0;i < OptionsMenuPanel.Children.Count;i++)
			{
				OptionsMenuPanel.Children[i].MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
				OptionsMenuPanel.Children[i].MouseEnter += new MouseEventHandler(MainMenu_MouseEnter);

			}

			for (int i = 0;i < MainMenuPanel.Children.Count;i++)
			{
				MainMenuPanel.Children[i].MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
				MainMenuPanel.Children[i].MouseEnter += new MouseEventHandler(MainMenu_MouseEnter);

			}
			for (int i = 0;i < CampgainMenu.Children.Count;i++)
			{
				CampgainMenu.Children[i].MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
				CampgainMenu.Children[i].MouseEnter += new MouseEventHandler(MainMenu_MouseEnter);

			}

			for (int i = 0;i < ContinueCampgainPanel.Children.Count;i++)
			{
				ContinueCampgainPanel.Children[i].MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
				ContinueCampgainPanel.Children[i].MouseEnter += new MouseEventHandler(MainMenu_MouseEnter);

			}

			for (int i = 0;i < CreditsMenuPanel.Children.Count;i++)
			{
				CreditsMenuPanel.Children[i].MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
				CreditsMenuPanel.Children[i].MouseEnter += new MouseEventHandler(MainMenu_MouseEnter);

			}

			for (int i = 0; i < OnlineMenuPanel.Children.Count; i++)
			{
				OnlineMenuPanel.Children[i].MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
				OnlineMenuPanel.Children[i].MouseEnter += new MouseEventHandler(MainMenu_MouseEnter);

			}

			PlayCampaignMultiplayerCancel.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			InviteFriendsButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			PlaySoloButtonText.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			// The exit button's container starts collapsed. The exit branch in the click handler
			// also requires that container to be fully opaque.
			exitGameButton.Parent.Visibility = System.Windows.Visibility.Collapsed;
			exitGameButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			optionsButtonText.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			leaderboardsButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			ContinueGameText.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			goBackFromSelectMapType.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			PlayMatchmakerButtonText.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			YesDeleteTextButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			NoDeleteSaveButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			UnlockFullGameButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			PlayMultiplayer.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);

			playIntroductionText.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			playCampaignText.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			playTombTreasuresButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			playDeepDungeonsText.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			playPrisonersOfWarText.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			playBarbarianArena.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			playNoEscapeText.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			playChaosFortressButton.MouseLeftButtonUp += new MouseButtonEventHandler(OnMainMenuButtonClick);
			// Hides the save-slot grid, the online status overlay and the multiplayer options
			// before any state is processed.
			GridContinueSlotsScreen.Visibility = System.Windows.Visibility.Collapsed;
			OnlineConnectionStatusScreen.Visibility=System.Windows.Visibility.Collapsed;
			PlayCampaignMultiplayerOptions.Visibility = System.Windows.Visibility.Collapsed;

			UnlockFullGameButton.Parent.Visibility = System.Windows.Visibility.Collapsed;
			DemoEditor.Visibility = System.Windows.Visibility.Collapsed;

			// Clicks on the containers of the two login text boxes go to the application's
			// text-input handler instead of the menu handler.
			textboxEmailLogin.Parent.MouseLeftButtonUp += new MouseButtonEventHandler(App.Current.AcquiteTextBoxInputClick);
			textboxPasswordLogin.Parent.MouseLeftButtonUp += new MouseButtonEventHandler(App.Current.AcquiteTextBoxInputClick);

			// Runs after all handlers are attached and before the opacity setup below. Only the
			// Xbox case changes anything.
			LoadSettings(AppData.SettingsId);


			//Visibility
			GridContinueSlotsScreen.Opacity = 0.0f;
			GridContinueSlotsScreen.Visibility = System.Windows.Visibility.Collapsed;
			PlayCampaignMultiplayerOptions.Opacity=0.0f;
			PlayCampaignMultiplayerOptions.Visibility = System.Windows.Visibility.Collapsed;
			SelectMapTypePanel.Opacity = 0.0f;
			SelectMapTypePanel.Visibility = System.Windows.Visibility.Collapsed;
			DefaultButtonsPanel.Visibility = System.Windows.Visibility.Visible;
			DefaultButtonsPanel.Opacity = 0.0f;

		}
		/// <summary>
		/// Applies per-platform layout tweaks. IPad, IPhone and PC leave the layout as it is, and
		/// any other value matches no case and also changes nothing. Xbox shifts the credits list
		/// and its header 20 units right, hides the options close button and reduces the credits
		/// panel's extra left offset.
		/// </summary>
		public void LoadSettings(HardwareSettings settings)
		{


			switch (settings)
			{
				case HardwareSettings.IPad:


					break;
				case HardwareSettings.IPhone:

					break;

				case HardwareSettings.PC:


					break;
				case HardwareSettings.Xbox:

					CreditsStackPanel.Margin = new Thickness(CreditsStackPanel.Margin.Left+20.0f, CreditsStackPanel.Margin.Top, CreditsStackPanel.Margin.Right, CreditsStackPanel.Margin.Bottom);
					creditsHeaderText.Margin = new Thickness(creditsHeaderText.Margin.Left+20.0f, creditsHeaderText.Margin.Top, creditsHeaderText.Margin.Right, creditsHeaderText.Margin.Bottom);
				    CloseOptionsbutton.Visibility=System.Windows.Visibility.Collapsed;
					extraCreditsLeftMargin=70.0f;
					break;



			}
		}
		private void MainMenu_MouseEnter(object sender, MouseEventArgs e)
		{
			
		}
        #region IAppClickEvents
        public void OnLeftButtonDown(MouseButtonEventArgs e)
        {

        }
        public void OnLeftButtonUp(MouseButtonEventArgs e)
        {

        }
        public void OnDoubleLeftButtonUp(MouseButtonEventArgs e)
        {

        }
        public void OnRightButtonDown(MouseButtonEventArgs e)
        {

        }
        public void OnRightButtonUp(MouseButtonEventArgs e)
        {

        }
        public void OnMouseMove(MouseButtonEventArgs e)
        {

        }
        #endregion




		#region Save Slots
		/// <summary>
		/// Returns a bare file name, e.g. index 2 gives "checkpoint2.bin". Slot indices run 1–3
		/// while the UI rows are numbered 0–2, so ContinueStart0 maps to index 1. Companion files
		/// are named by appending a suffix to this name, e.g. "checkpoint2.bin_state".
		/// </summary>
		private string GetSaveFilePathForIndex(int index)
		{

			string filename = "checkpoint"+index.ToString()+".bin";

			return filename;
		}
		/// <summary>
		/// Rebuilds the three save-slot rows. A slot counts as filled only if its file exists and
		/// LoadFromDisk returns true, so a present but unreadable file shows as empty. Each filled
		/// slot is loaded again to read ProgressMeter for its bar.
		/// </summary>
		public void UpdateSlotMenu()
		{

			// Progress bar width is 190 × ProgressMeter / 16; for example ProgressMeter 8 gives
			// 0.5 and a 95-unit bar, and 16 gives the full 190.
			float divByVal=16.0f;
			bool slot0Found = false;
			bool slot1Found=false;
			bool slot2Found=false;
			CheckpointData tempsav;
			if (CheckpointData.FileExistsOnDisk(GetSaveFilePathForIndex(1)))
			{

				 tempsav= new CheckpointData();
				tempsav.SaveFileName = GetSaveFilePathForIndex(1);
				if (tempsav.LoadFromDisk()) slot0Found = true;

			}
			if (CheckpointData.FileExistsOnDisk(GetSaveFilePathForIndex(2)))
			{

				tempsav= new CheckpointData();
				tempsav.SaveFileName = GetSaveFilePathForIndex(2);
				if (tempsav.LoadFromDisk()) slot1Found = true;
			}
			if (CheckpointData.FileExistsOnDisk(GetSaveFilePathForIndex(3)))
			{

				tempsav= new CheckpointData();
				tempsav.SaveFileName = GetSaveFilePathForIndex(3);
				if (tempsav.LoadFromDisk()) slot2Found = true;
			}

			float actval;

			// In each row, Children[1] is shown for an empty slot and Children[2] for a filled
			// one. The click handler tests Children[2].Visibility as its record of whether the
			// slot holds a save, so this method must run before those clicks are meaningful.
			if (slot0Found)
			{

				ContinueStart0.Children[1].Visibility = Visibility.Collapsed;
				ContinueStart0.Children[2].Visibility = Visibility.Visible;
				tempsav = new CheckpointData();
				tempsav.SaveFileName = GetSaveFilePathForIndex(1);
				tempsav.LoadFromDisk();
				actval = ((float)tempsav.ProgressMeter / divByVal);

				((Image)ProgressBarSlot1).Width = 190.0f * actval;
			}
			else
			{
				ContinueStart0.Children[1].Visibility = Visibility.Visible;
				ContinueStart0.Children[2].Visibility = Visibility.Collapsed;
			}


			if (slot1Found)
			{

				ContinueStart1.Children[1].Visibility = Visibility.Collapsed;
				ContinueStart1.Children[2].Visibility = Visibility.Visible;
				tempsav = new CheckpointData();
				tempsav.SaveFileName = GetSaveFilePathForIndex(2);
				tempsav.LoadFromDisk();
				actval = ((float)tempsav.ProgressMeter / divByVal);

				((Image)ProgressBarSlot2).Width = 190.0f * actval;
			}
			else
			{
				ContinueStart1.Children[1].Visibility = Visibility.Visible;
				ContinueStart1.Children[2].Visibility = Visibility.Collapsed;
			}

			if (slot2Found)
			{

				ContinueStart2.Children[1].Visibility = Visibility.Collapsed;
				ContinueStart2.Children[2].Visibility = Visibility.Visible;
				tempsav = new CheckpointData();
				tempsav.SaveFileName = GetSaveFilePathForIndex(3);
				tempsav.LoadFromDisk();
				actval = ((float)tempsav.ProgressMeter / divByVal);

				((Image)ProgressBarSlot3).Width = 190.0f * actval;
			}
			else
			{
				ContinueStart2.Children[1].Visibility = Visibility.Visible;
				ContinueStart2.Children[2].Visibility = Visibility.Collapsed;
			}
		}
		#endregion

		/// <summary>
		/// Single entry point for every menu click. The if/else chain compares sender against each
		/// control, and at most one branch runs per click. Many branches require the control's
		/// parent to be at exactly full opacity, so a panel that is still cross-fading ignores
		/// clicks.
		/// </summary>
		public void OnMainMenuButtonClick(object sender, MouseButtonEventArgs e)
		{

			// Ignores all clicks while the page's black screen is visible at any opacity above
			// zero, which blocks input during the fades that TurntoBlack begins.
			if (App.Singleton.MainPage.BlackScreen.Opacity > 0 && App.Singleton.MainPage.BlackScreen.Visibility == System.Windows.Visibility.Visible)
			{
				return;
			}
			// A leaderboards click does nothing either way: it returns here when its parent is
			// fully opaque, and otherwise no later branch matches it.
			if (sender == leaderboardsButton && ((leaderboardsButton.Parent.Opacity >= 1.0f)))
			{
				return;
			}
			// Options clicks are forwarded to the main page's handler as if its MainMenuButton had
			// been pressed.
			if ((sender == optionsButtonText && (optionsButtonText.Parent.Opacity == 1.0f)))
			{

				App.Singleton.MainPage.OnButtonClick(App.Singleton.MainPage.MainMenuButton, null);


			}
			else if (sender == CloseOptionsbutton)
			{
				// Closes the panel driven by Animator, the same animator the credits button
				// toggles.
				Animator.PlayToMin();
				AppAudio.PlaySfx(SoundId.InterfaceClick);
			}
			else if (((sender == UnlockFullGameButton) && (UnlockFullGameButton.Parent.Opacity == 1.0f)))
			{
				PresentatorHelpers.BuyNow();
			}
			else if ((sender == goBackFromSaveSlots && (goBackFromSaveSlots.Parent.Opacity == 1.0f)))
			{

				App.Singleton.MainPage.MainMenuControl.MenuState = MainMenuStatusId.DefaultButtons;
				AppAudio.PlaySfx(SoundId.InterfaceClick);
			}
			else if (sender == ConnectionMessageButton)
			{

				// UpdateVisuals does the disconnect and fades the status overlay out in the frames
				// that follow.
				MenuState = MainMenuStatusId.DisconnectAndCloseNetwork;
			}
			else if ((sender == playCampaignText))
			{


				// Campaign and Deep Dungeons lead to the save-slot screen. The chosen adventure
				// file is stored in AppData for whichever load path the slot click starts.
				AppAudio.PlaySfx(SoundId.InterfaceClick);

				MenuState = MainMenuStatusId.ContinueStartNewGame;
				AppData.SelectedAdventureToPlay = "DemoAdventure.xml";

			}
			else if ((sender == playDeepDungeonsText))
			{


				AppAudio.PlaySfx(SoundId.InterfaceClick);

				MenuState = MainMenuStatusId.ContinueStartNewGame;
				AppData.SelectedAdventureToPlay = "DeepDungeonsAdventure.xml";

			}

			else if ((sender == playChaosFortressButton))
			{

				// Chaos Fortress, Barbarian Arena and Tomb Treasures lead to the multiplayer-mode
				// panel. The adventure file is recorded now and used once Solo or Matchmaker is
				// chosen.
				MenuState = MainMenuStatusId.SelectMultiplayerMode;
				AppData.SelectedAdventureToPlay = "ChaosFortressAdventure.xml";
			}
			else if ((sender == playBarbarianArena))
			{

				MenuState = MainMenuStatusId.SelectMultiplayerMode;
				AppData.SelectedAdventureToPlay = "BarbarianArenaAdventure.xml";
			}
			else if ((sender == playTombTreasuresButton))
			{

				AppAudio.PlaySfx(SoundId.InterfaceClick);

				MenuState = MainMenuStatusId.SelectMultiplayerMode;
				AppData.SelectedAdventureToPlay = "TombTreasuresAdventure.xml";
			}
			else if ((sender == goBackFromSelectMapType))
			{

				AppAudio.PlaySfx(SoundId.InterfaceClick);

				MenuState = MainMenuStatusId.DefaultButtons;
			}
			else if ((sender == PlaySoloButtonText))
			{
				// Solo play clears any checkpoint so the load starts from the selected adventure
				// XML. The load itself is run by the presentation state once the fade to black
				// proceeds.
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				AppData.Checkpoint = null;
				App.Singleton.MainPage.TurntoBlack(4.0f);
				PresentationData.State = PresentationStateId.FadeoutLoadXmlGame;


			}

			else if ((sender == InviteFriendsButton))
			{

				AppAudio.PlaySfx(SoundId.InterfaceClick);
			}
			else if ((sender == PlayMatchmakerButtonText || sender == PlayMultiplayer))
			{

				//Character choose
				App.Singleton.MainPage.GameControl.OnButtonClick(App.Singleton.MainPage.GameControl.MultiplayerHeroPanel.Children[0], null);
				AppData.Checkpoint = null;

				AppAudio.PlaySfx(SoundId.InterfaceClick);
				ConnectionMessageButton.Text="Cancel";
				ConnectionMessageStatus.Text = "Connecting to server, please wait...";
				AppData.NetworkScript.Connect();
				MenuState = MainMenuStatusId.ConnectingToServer;
				OnlineConnectionStatusScreen.Visibility = System.Windows.Visibility.Visible;


			}
			else if ((sender == PlayCampaignMultiplayerCancel))
			{
				// Cancel drops the network connection and returns to the map-type panel.
				AppData.NetworkScript.Disconnect();
				App.Singleton.MainPage.MainMenuControl.MenuState = MainMenuStatusId.SelectMapType;
				AppAudio.PlaySfx(SoundId.InterfaceClick);


			}

			else if ((sender == DeleteSaveSlot1 || sender == DeleteSaveSlot2||sender==DeleteSaveSlot3))
			{

				// Reset first so a delete click on an empty slot leaves the path null and the
				// confirm screen is not shown. A path is chosen only for the clicked slot whose
				// filled content is visible.
				DeleteSaveFilePath = null;
				if (sender == DeleteSaveSlot1 && ContinueStart0.Children[2].Visibility == Visibility.Visible) DeleteSaveFilePath = GetSaveFilePathForIndex(1);
				else if (sender == DeleteSaveSlot2 && ContinueStart1.Children[2].Visibility == Visibility.Visible) DeleteSaveFilePath = GetSaveFilePathForIndex(2);
				else if (sender == DeleteSaveSlot3 && ContinueStart2.Children[2].Visibility == Visibility.Visible) DeleteSaveFilePath = GetSaveFilePathForIndex(3);



				if (DeleteSaveFilePath != null)
				{
					MenuState = MainMenuStatusId.ConfirmDeleteSave;
					AppAudio.PlaySfx(SoundId.InterfaceClick);
				}

			}
			else if ((sender == YesDeleteTextButton))
			{


				// Removes the save and its _state and _village companions. UpdateSlotMenu runs
				// before switching back so the rows show the slot as empty when they reappear.
				CheckpointData.DeleteFile(DeleteSaveFilePath);
				CheckpointData.DeleteFile(DeleteSaveFilePath + "_state");
				CheckpointData.DeleteFile(DeleteSaveFilePath + "_village");
				UpdateSlotMenu();
				AppAudio.PlaySfx(SoundId.InterfaceClick);
				MenuState = MainMenuStatusId.ContinueStartNewGame;

			}
			else if ((sender == NoDeleteSaveButton))
			{

				AppAudio.PlaySfx(SoundId.InterfaceClick);
				MenuState = MainMenuStatusId.ContinueStartNewGame;
			}

			else if ((sender == ContinueGameText0 || sender == ContinueGameText1 || sender == ContinueGameText2))
			{
				// Defaults to slot index 1 and row ContinueStart0, then remaps for the other two
				// rows.
				System.Windows.Controls.Grid ProgressP = ContinueStart0;
				string fileName = GetSaveFilePathForIndex(1);
				if (sender == ContinueGameText1)
				{

					fileName = GetSaveFilePathForIndex(2);
					ProgressP = ContinueStart1;
				}
				else if (sender == ContinueGameText2)
				{
					fileName = GetSaveFilePathForIndex(3);
					ProgressP = ContinueStart2;
				}

				// A filled row loads that checkpoint file. An empty row deletes the main file and
				// all three companions before starting a new game under that name, because a row
				// also shows as empty when its file exists but fails to load.
				if (ProgressP.Children[2].Visibility == Visibility.Visible)
				{
					AppData.Checkpoint = new CheckpointData();
					AppData.Checkpoint.SaveFileName = fileName;
					App.Singleton.MainPage.TurntoBlack(4.0f);
					PresentationData.State = PresentationStateId.LoadGameFromMenu;
				}
				else
				{
					CheckpointData.DeleteFile(fileName);
					CheckpointData.DeleteFile(fileName + "_state");
					CheckpointData.DeleteFile(fileName + "_village");
					CheckpointData.DeleteFile(fileName + "_state_static");
					AppData.Checkpoint = null;
					AppData.CheckpointNewSave = fileName;
					App.Singleton.MainPage.TurntoBlack(4.0f);
					PresentationData.State = PresentationStateId.FadeoutLoadIntro;

				}
				AppAudio.PlaySfx(SoundId.InterfaceClick);
			}
			else if ((sender == CreditsButtonText) && (CreditsButtonText.Parent.Opacity == 1.0f))
			{

				// Toggles the credits panel: it opens if the animator is not heading toward its
				// maximum, otherwise it closes.
				if (!Animator.IsTowardsMax)
				{
					Animator.PlayToMax();
				}
				else
				{
					Animator.PlayToMin();
				}

				AppAudio.PlaySfx(SoundId.InterfaceClick);
			}
			//demo
			else if (((sender == PlayDemoText) && (PlayDemoText.Parent.Opacity == 1.0f)))
			{

				//Character choose
				App.Singleton.MainPage.GameControl.OnButtonClick(App.Singleton.MainPage.GameControl.MultiplayerHeroPanel.Children[0], null);

				App.Singleton.MainPage.MainMenuControl.MenuState = MainMenuStatusId.ContinueStartNewGame;
				AppAudio.PlaySfx(SoundId.InterfaceClick);


			}
			else if ((sender == DemoCreditsExitText))
			{

				// The branches from here to BackToCampgainMenu swap visibility between pairs of
				// panels directly, with no fade and no state change.
				DemoPanel.Visibility = System.Windows.Visibility.Visible;
				DemoCreditsPAnel.Visibility = System.Windows.Visibility.Collapsed;
			}

			else if ((sender == CampaignText))
			{
				MainMenuPanel.Visibility = System.Windows.Visibility.Collapsed;
				CampgainMenu.Visibility = System.Windows.Visibility.Visible;
			}
			else if ((sender == FullscreenModeOptions))
			{
				// Fullscreen and editor clicks are swallowed with no action.
				return;
			}
			else if ((sender == BackFromOptions))
			{
				DemoPanel.Visibility = System.Windows.Visibility.Visible;
				OptionsMenuPanel.Visibility = System.Windows.Visibility.Collapsed;
			}
			else if ((sender == ContinueCampgain))
			{
				CampgainMenu.Visibility = System.Windows.Visibility.Collapsed;
				ContinueCampgainPanel.Visibility = System.Windows.Visibility.Visible;
			}
			else if ((sender == GameSaveName0 || GameSaveName1 == sender || GameSaveName2 == sender || GameSaveName3 == sender))
			{
				CampgainMenu.Visibility = System.Windows.Visibility.Collapsed;
				ContinueCampgainPanel.Visibility = System.Windows.Visibility.Visible;
			}
			else if ((sender == LaunchEditorText||sender==DemoEditor))
			{
				return;
			}
			else if ((sender == StartNewCampgain))
			{
				AppFunctionsManager.LoadCutscene(CutsceneId.MissionBriefing);

			}
			else if ((sender == ExitApp || sender == DemoExitText || sender == exitGameButton) && (exitGameButton.Parent.Opacity == 1.0f))
			{
				App.Singleton.MainPage.TurntoBlack(2.0f);
				PresentationData.State = PresentationStateId.FadeOutExit;
				
				AppAudio.PlaySfx(SoundId.InterfaceClick);


			}
			else if ((sender == BackFromCampgainMenu))
			{

				MainMenuPanel.Visibility = System.Windows.Visibility.Visible;
				CampgainMenu.Visibility = System.Windows.Visibility.Collapsed;
			}
			else if ((sender == CreditsText_Copy))
			{
				CreditsMenuPanel.Visibility = System.Windows.Visibility.Visible;
				DemoPanel.Visibility = System.Windows.Visibility.Collapsed;
			}
			else if ((sender == BackFromCreditsTextButton))
			{
				CreditsMenuPanel.Visibility = System.Windows.Visibility.Collapsed;
				DemoPanel.Visibility = System.Windows.Visibility.Visible;
			}

			else if ((sender == BackToCampgainMenu))
			{
				CampgainMenu.Visibility = System.Windows.Visibility.Visible;
				ContinueCampgainPanel.Visibility = System.Windows.Visibility.Collapsed;
			}
			else if ((sender == facebookButton))
			{


				// Opens the page in the system browser through the platform shell. The visit is
				// then recorded in settings and saved at once, so DealwithHighlights stops
				// highlighting this button from the next frame.
				var browserAction = Sce.PlayStation.Core.Environment.Shell.Action.BrowserAction("http://www.facebook.com/examplestudio/");
				Sce.PlayStation.Core.Environment.Shell.Execute(ref browserAction);
				AppData.Settings.Enable(GameSettingsOptionId.VisitedFacebook);
				AppData.Settings.SaveToDisk();
				AppAudio.PlaySfx(SoundId.InterfaceClick);

			}
			else if ((sender == twitterButton))
			{

				var browserAction = Sce.PlayStation.Core.Environment.Shell.Action.BrowserAction("https://twitter.com/examplestudio");
				Sce.PlayStation.Core.Environment.Shell.Execute(ref browserAction);
				AppData.Settings.Enable(GameSettingsOptionId.VisitedTwitter);
				AppData.Settings.SaveToDisk();
				AppAudio.PlaySfx(SoundId.InterfaceClick);

			}
			else if ((sender == syriVioLogo))
			{

				var browserAction = Sce.PlayStation.Core.Environment.Shell.Action.BrowserAction("http://www.studio.example/");
				Sce.PlayStation.Core.Environment.Shell.Execute(ref browserAction);
				AppData.Settings.Enable(GameSettingsOptionId.VisitedSyrivio);
				AppData.Settings.SaveToDisk();
				AppAudio.PlaySfx(SoundId.InterfaceClick);
			}
						
		}

		public void OnAppKeyDown(UnityEngine.KeyCode key)
		{
		}
		/// <summary>
		/// F10 forces a reconnect by disconnecting and then connecting again.
		/// </summary>
		public void OnAppKeyUp(UnityEngine.KeyCode key)
		{
			if (key == UnityEngine.KeyCode.F10)
			{
				AppData.NetworkScript.Disconnect();
				AppData.NetworkScript.Connect();
			}
		}		
		



		/// <summary>
		/// Called every frame with the elapsed time. Speeds below are per unit of timeElapsed. The
		/// order matters: the pulse and Animator are updated before highlights and the credits
		/// panel read them, and the state switch runs before the overlay fade-in at the end.
		/// </summary>
		public void UpdateVisuals(float timeElapsed,float timeElapsedStart)
		{

			// Re-collapsed every frame, so the unlock button's container stays hidden whatever
			// else sets it.
			UnlockFullGameButton.Parent.Visibility = System.Windows.Visibility.Collapsed;
			float lerpval;

			// Ping-pong between 0 and 1. Overshoot is clamped to the bound and the direction is
			// flipped.
			ActiveUnitAlphaAnimation += ActiveUnitAlphaAnimationSpeed * timeElapsed;
			if (ActiveUnitAlphaAnimation >= 1.0f)
			{

				ActiveUnitAlphaAnimation = 1.0f;
				ActiveUnitAlphaAnimationSpeed = -2.5f;
			}
			else if (ActiveUnitAlphaAnimation <= 0.0f)
			{
				ActiveUnitAlphaAnimation = 0.0f;
				ActiveUnitAlphaAnimationSpeed = 2.5f;
			}
			// Highlight color alpha follows the pulse, e.g. 0.5 gives (byte)127.5 = 127. The other
			// two social buttons copy the same color.
			twitterButton.HighlightedColor = Color.FromArgb((byte)(ActiveUnitAlphaAnimation * 255), 255, 128, 0);
			facebookButton.HighlightedColor = twitterButton.HighlightedColor;
			
			syriVioLogo.HighlightedColor = twitterButton.HighlightedColor;





			// Centers the background horizontally in the scaled width. For example, a scaled width
			// of 1000 and an image 800 wide put its left edge at 100.
			Canvas.SetLeft(BackgroundCG, (this.ActualWidth*Application.Current.ScaleFactorReverse - BackgroundCG.Width) / 2.0f);
			Canvas.SetTop(BackgroundCG, 0.0f);
			Animator.Update(timeElapsed,timeElapsedStart);
			DealwithHighlights();

			// The credits backdrop alpha is LerpValue × 128. The holder's left margin is −(Width ×
			// (1 − LerpValue)) − extra: at LerpValue 1 it sits at −extra, and at 0 it is pushed a
			// full width further left.
			lerpval=Animator.LerpValue*128.0f;
			( ((SolidColorBrush)( CreditsPanel.Background)).Color.A)=lerpval;
			CreditsPanelHolder.Margin = new Thickness(-(CreditsPanelHolder.Width * (1.0f - Animator.LerpValue)) - extraCreditsLeftMargin, 0,0,0);
			
			// The panel is collapsed only when the alpha is exactly zero, so it stays hit-testable
			// while any part of the animation remains.
			if (lerpval == 0) CreditsPanel.Visibility = Visibility.Collapsed;
			else CreditsPanel.Visibility = Visibility.Visible;


			switch (MenuState)
			{
				// Each panel state uses the same cross-fade. The other panels fade out at 4 per
				// unit, and only when the two gating panels reach 0 does the target panel become
				// visible and fade in. Until then it stays collapsed. Here the default buttons
				// fade in at 2, so from full opacity elsewhere the swap takes 0.25 out plus 0.5
				// in.
				case MainMenuStatusId.DefaultButtons:
					
					GridContinueSlotsScreen.Opacity -=timeElapsed*4.0f;
					PlayCampaignMultiplayerOptions.Opacity -= timeElapsed * 4.0f;
					SelectMapTypePanel.Opacity -= timeElapsed * 4.0f;
					if (GridContinueSlotsScreen.Opacity <=0.0f && PlayCampaignMultiplayerOptions.Opacity <= 0.0f)
					{
                        GridContinueSlotsScreen.Opacity = 0.0f;
						GridContinueSlotsScreen.Visibility = System.Windows.Visibility.Collapsed;
															
						PlayCampaignMultiplayerOptions.Opacity = 0.0f;

						PlayCampaignMultiplayerOptions.Visibility = System.Windows.Visibility.Collapsed;
						SelectMapTypePanel.Opacity = 0.0f;
						SelectMapTypePanel.Visibility = System.Windows.Visibility.Collapsed;


						DefaultButtonsPanel.Visibility = System.Windows.Visibility.Visible;
						DefaultButtonsPanel.Opacity += timeElapsed * 2.0f;
						if (DefaultButtonsPanel.Opacity >=1.0f) DefaultButtonsPanel.Opacity=1.0f;
						
					}
					else
					{
						DefaultButtonsPanel.Visibility = System.Windows.Visibility.Collapsed;
					}
					break;
				// Swaps the slot rows and back button for the confirm screen without touching
				// panel opacities, so the slot grid stays as it was faded in.
				case MainMenuStatusId.ConfirmDeleteSave:
					ContinueStart0.Visibility=Visibility.Collapsed;
					ContinueStart1.Visibility = Visibility.Collapsed;
					ContinueStart2.Visibility = Visibility.Collapsed;
					DeleteConfirmScreen.Visibility = Visibility.Visible;
					goBackFromSaveSlots.Parent.Visibility = Visibility.Collapsed;
					break;
				// Restores the rows and back button hidden by ConfirmDeleteSave, then cross-fades
				// to the slot grid at 4 per unit.
				case MainMenuStatusId.ContinueStartNewGame:
					goBackFromSaveSlots.Parent.Visibility = Visibility.Visible;
					ContinueStart0.Visibility = Visibility.Visible;
					ContinueStart1.Visibility = Visibility.Visible;
					ContinueStart2.Visibility = Visibility.Visible;
					DeleteConfirmScreen.Visibility = Visibility.Collapsed;

					DefaultButtonsPanel.Opacity-=timeElapsed*4.0f;
					PlayCampaignMultiplayerOptions.Opacity-=timeElapsed*4.0f;
					SelectMapTypePanel.Opacity-=timeElapsed*4.0f;
					if (DefaultButtonsPanel.Opacity <=0.0f && PlayCampaignMultiplayerOptions.Opacity <=0.0f)
					{
						DefaultButtonsPanel.Opacity = 0.0f;
						DefaultButtonsPanel.Visibility = System.Windows.Visibility.Collapsed;
						
						PlayCampaignMultiplayerOptions.Opacity = 0.0f;
						PlayCampaignMultiplayerOptions.Visibility = System.Windows.Visibility.Collapsed;
						SelectMapTypePanel.Opacity=0.0f;
						SelectMapTypePanel.Visibility=Visibility.Collapsed;

						GridContinueSlotsScreen.Visibility = System.Windows.Visibility.Visible;
						GridContinueSlotsScreen.Opacity += timeElapsed * 4.0f;
						if (GridContinueSlotsScreen.Opacity >=1.0f) GridContinueSlotsScreen.Opacity=1.0f;
					}
					else
					{
						GridContinueSlotsScreen.Visibility = System.Windows.Visibility.Collapsed;
					}


					break;
				// The gate checks only the default and slot panels, not the map-type panel, before
				// the multiplayer options fade in.
				case MainMenuStatusId.SelectMultiplayerMode:
					DefaultButtonsPanel.Opacity-=timeElapsed*4.0f;
					GridContinueSlotsScreen.Opacity-=timeElapsed*4.0f;
					SelectMapTypePanel.Opacity-=timeElapsed*4.0f;
					if (DefaultButtonsPanel.Opacity <=0.0f && GridContinueSlotsScreen.Opacity <= 0.0f)
					{
						DefaultButtonsPanel.Opacity = 0.0f;
						DefaultButtonsPanel.Visibility = System.Windows.Visibility.Collapsed;
						GridContinueSlotsScreen.Opacity = 0.0f;
						GridContinueSlotsScreen.Visibility = System.Windows.Visibility.Collapsed;
						SelectMapTypePanel.Opacity=0.0f;
						SelectMapTypePanel.Visibility=Visibility.Collapsed;

						PlayCampaignMultiplayerOptions.Visibility = System.Windows.Visibility.Visible;
						PlayCampaignMultiplayerOptions.Opacity+=timeElapsed*4.0f;
						if (PlayCampaignMultiplayerOptions.Opacity >=1.0f) PlayCampaignMultiplayerOptions.Opacity=1.0f;
					}
					else
					{
						PlayCampaignMultiplayerOptions.Visibility = System.Windows.Visibility.Collapsed;
				}

					break;
				case MainMenuStatusId.SelectMapType:
					DefaultButtonsPanel.Opacity-=timeElapsed*4.0f;
					GridContinueSlotsScreen.Opacity-=timeElapsed*4.0f;
					PlayCampaignMultiplayerOptions.Opacity-=timeElapsed*4.0f;
					if (DefaultButtonsPanel.Opacity <=0.0f && GridContinueSlotsScreen.Opacity <= 0.0f)
					{
						DefaultButtonsPanel.Opacity = 0.0f;
						DefaultButtonsPanel.Visibility = System.Windows.Visibility.Collapsed;
						GridContinueSlotsScreen.Opacity = 0.0f;
						GridContinueSlotsScreen.Visibility = System.Windows.Visibility.Collapsed;
						PlayCampaignMultiplayerOptions.Opacity = 0.0f;
						PlayCampaignMultiplayerOptions.Visibility = System.Windows.Visibility.Collapsed;

						SelectMapTypePanel.Visibility = System.Windows.Visibility.Visible;
						SelectMapTypePanel.Opacity += timeElapsed * 4.0f;
						if (SelectMapTypePanel.Opacity >=1.0f) SelectMapTypePanel.Opacity=1.0f;
					}
					else
					{
						SelectMapTypePanel.Visibility = System.Windows.Visibility.Collapsed;
					}

					break;

				// The failure states only change the message. They stay in place until the status
				// button sets DisconnectAndCloseNetwork.
				case MainMenuStatusId.ConnectionFailed:

					ConnectionMessageStatus.Text = "Failed to connect to server";

					break;

				// Sends a LoginDetails packet carrying one string, then moves to LogingInToServer
				// so the packet goes out once rather than on every frame.
				case MainMenuStatusId.ConnectionAccepted:

					ConnectionMessageStatus.Text = "Connection accepted";
					AppData.NetworkScript.Writer.Begin(PacketId.LoginDetails);
					AppData.NetworkScript.Writer.Write("GuestAccount");
					AppData.NetworkScript.Writer.End();
					AppData.NetworkScript.Send();
					MenuState = MainMenuStatusId.LogingInToServer;
					break;

				case MainMenuStatusId.LogingInToServer:
					

					break;

				// Requests matchmaking once and moves on, so FindGame is not repeated each frame.
				case MainMenuStatusId.LoginAccepted:

					ConnectionMessageStatus.Text = "Looking for players...";
					AppData.NetworkScript.FindGame(false);
					MenuState = MainMenuStatusId.LookingForGame;
					break;

				case MainMenuStatusId.LoginFailed:

					ConnectionMessageStatus.Text = "Failed to login to server, please check your login details and try again...";
					
					break;

				case MainMenuStatusId.ConnectingToServer:
					
					break;

				// Polls the connection every frame while searching. On loss it changes the texts
				// but keeps the state, so the user leaves through the status button.
				case MainMenuStatusId.LookingForGame:

						   if (!AppData.NetworkScript.IsConnected())
							{
								ConnectionMessageStatus.Text = "Connection Lost";
								ConnectionMessageButton.Text = "OK";
							}

					break;

				// Disconnect is called on every frame spent in this state. The overlay fades at 8
				// per unit here, but the fade-in below adds 3 while it is still visible, so the
				// net rate is 5 until it collapses.
				case MainMenuStatusId.DisconnectAndCloseNetwork:
					AppData.NetworkScript.Disconnect();
					OnlineConnectionStatusScreen.Opacity -= timeElapsed * 8.0f;
					if (OnlineConnectionStatusScreen.Opacity <= 0.0f)
					{

						OnlineConnectionStatusScreen.Opacity = 0.0f;
					   OnlineConnectionStatusScreen.Visibility = System.Windows.Visibility.Collapsed;
					}

					break;

				default:
					break;
			}



			// Fades in whichever state made the overlay visible, up to full opacity.
			if (OnlineConnectionStatusScreen.Visibility == System.Windows.Visibility.Visible)
			{
				OnlineConnectionStatusScreen.Opacity += timeElapsed * 3.0f;
				if (OnlineConnectionStatusScreen.Opacity >= 1.0f) OnlineConnectionStatusScreen.Opacity = 1.0f;
			}

			
			
			// Re-collapsed at the end of every frame, after any change the switch made.
			leaderboardsButton.Parent.Visibility = System.Windows.Visibility.Collapsed;
			
		}
		/// <summary>
		/// Scales an element to 108% while the pointer or touch is over it and the element is fully
		/// opaque at that point, and resets to 100% otherwise. Both tests must pass.
		/// </summary>
		public static void CheckForMouseOverOrTouchScaleEffect(UIElement element)
		{
			if (Application.IsTouchedAt(element.ScreenCoordinates) && Application.IsMouseInsideAndFullyOpaque(element, element.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
			{
				element.Scale = 1.08f;
			}
			else
			{
				element.Scale = 1.0f;
			}
		}
		/// <summary>
		/// Same test, but the hit test uses one element while another is scaled, e.g. a container
		/// scaled based on its child's area.
		/// </summary>
		public static void CheckForMouseOverOrTouchScaleEffect(UIElement elementToScale,UIElement elementToCheck)
		{
			if (Application.IsTouchedAt(elementToCheck.ScreenCoordinates) && Application.IsMouseInsideAndFullyOpaque(elementToCheck, elementToCheck.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
			{
				elementToScale.Scale = 1.08f;
			}
			else
			{
				elementToScale.Scale = 1.0f;
			}
		}
		/// <summary>
		/// Swaps the text brush between the two given brushes using the same combined touch and
		/// opacity hit test on a separate collision element.
		/// </summary>
		public static void CheckForMouseOverOrTouchTextColorChange(UIElement collisionElement,TextBlock element, SolidColorBrush normalColor,SolidColorBrush highlightColor)
		{
			if (Application.IsTouchedAt(collisionElement.ScreenCoordinates) && Application.IsMouseInsideAndFullyOpaque(collisionElement, collisionElement.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
			{
				element.Foreground = highlightColor;
			}
			else
			{
				element.Foreground = normalColor;
			}
		}
		/// <summary>
		/// Turns highlighting on and sets the color only while hovered. When not hovered it only
		/// clears IsHighlighted, so the last color set remains on the element.
		/// </summary>
		public static void CheckForMouseOverOrTouch(UIElement element,Color highlightColor)
		{
			if (Application.IsTouchedAt(element.ScreenCoordinates) && Application.IsMouseInsideAndFullyOpaque(element, element.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
			{
				element.IsHighlighted = true;
				element.HighlightedColor = highlightColor;
				
			}
			else
			{
				element.IsHighlighted = false;
				
			}

		}
		/// <summary>
		/// Recomputes all highlight flags once per frame from UpdateVisuals.
		/// </summary>
		private void DealwithHighlights()
		{
			CheckForMouseOverOrTouchScaleEffect(CloseOptionsbutton.Parent);

			// The social buttons stay highlighted until their visit flag is saved in settings.
			// Combined with the pulsing HighlightedColor, they blink until clicked once.
			if(AppData.Settings.IsEnabled(GameSettingsOptionId.VisitedSyrivio)) syriVioLogo.IsHighlighted=false;
			else syriVioLogo.IsHighlighted=true;
			if(AppData.Settings.IsEnabled(GameSettingsOptionId.VisitedFacebook)) facebookButton.IsHighlighted=false;
			else facebookButton.IsHighlighted=true;
			if(AppData.Settings.IsEnabled(GameSettingsOptionId.VisitedTwitter)) twitterButton.IsHighlighted=false;
			else twitterButton.IsHighlighted=true;

			CheckForMouseOverOrTouch(ConnectionMessageButton, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(PlayMultiplayer, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(PlayDemoText, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(optionsButtonText, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(CreditsButtonText, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(exitGameButton, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(leaderboardsButton, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(goBackFromSelectMapType, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(PlayCampaignMultiplayerCancel, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(UnlockFullGameButton, Color.FromArgb(255, 255, 128, 0));
			

			CheckForMouseOverOrTouch(PlaySoloButtonText, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(PlayMatchmakerButtonText, Color.FromArgb(255, 255, 128, 0));

			CheckForMouseOverOrTouch(playIntroductionText, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(playCampaignText, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(playTombTreasuresButton, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(playDeepDungeonsText, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(playPrisonersOfWarText, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(playBarbarianArena, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(playChaosFortressButton, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(playNoEscapeText, Color.FromArgb(255, 255, 128, 0));

			CheckForMouseOverOrTouch(YesDeleteTextButton, Color.FromArgb(255, 255, 128, 0));
			CheckForMouseOverOrTouch(NoDeleteSaveButton, Color.FromArgb(255, 255, 128, 0));

			


			// The multiplayer button's container is collapsed every frame here.
			PlayMultiplayer.Parent.Visibility = System.Windows.Visibility.Collapsed;
			
			// Each slot row's delete icon takes priority over its continue text. The text is
			// cleared first and is tested only in the else branch, so it is never highlighted
			// while the delete icon is hovered. Its color is also only set in that branch.
			ContinueGameText0.IsHighlighted = false;
			if (Application.IsTouchedAt(DeleteSaveSlot1.ScreenCoordinates) && Application.IsMouseInsideAndFullyOpaque(DeleteSaveSlot1, DeleteSaveSlot1.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
				DeleteSaveSlot1.IsHighlighted = true;
			else
			{ DeleteSaveSlot1.IsHighlighted = false;



			if (Application.IsTouchedAt(ContinueGameText0.ScreenCoordinates) && Application.IsMouseInsideAndFullyOpaque(ContinueGameText0, ContinueGameText0.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
				ContinueGameText0.IsHighlighted = true;
			ContinueGameText0.HighlightedColor=Color.FromArgb(255, 255, 128, 0);
			}
			DeleteSaveSlot1.HighlightedColor=Color.FromArgb(255, 255, 128, 0);

			ContinueGameText1.IsHighlighted = false;
			if (Application.IsTouchedAt(DeleteSaveSlot2.ScreenCoordinates) && Application.IsMouseInsideAndFullyOpaque(DeleteSaveSlot2, DeleteSaveSlot2.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
				DeleteSaveSlot2.IsHighlighted = true;
			else
			{ DeleteSaveSlot2.IsHighlighted = false;
			if (Application.IsTouchedAt(ContinueGameText1.ScreenCoordinates) && Application.IsMouseInsideAndFullyOpaque(ContinueGameText1, ContinueGameText1.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
				ContinueGameText1.IsHighlighted = true;
			ContinueGameText1.HighlightedColor=Color.FromArgb(255, 255, 128, 0);
			}
			DeleteSaveSlot2.HighlightedColor=Color.FromArgb(255, 255, 128, 0);

			ContinueGameText2.IsHighlighted = false;
			if (Application.IsTouchedAt(DeleteSaveSlot3.ScreenCoordinates) && Application.IsMouseInsideAndFullyOpaque(DeleteSaveSlot3, DeleteSaveSlot3.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
				DeleteSaveSlot3.IsHighlighted = true;
			else
			{ DeleteSaveSlot3.IsHighlighted = false;
			if (Application.IsTouchedAt(ContinueGameText2.ScreenCoordinates) && Application.IsMouseInsideAndFullyOpaque(ContinueGameText2, ContinueGameText2.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
				ContinueGameText2.IsHighlighted = true;
			ContinueGameText2.HighlightedColor=Color.FromArgb(255, 255, 128, 0);

			}
			DeleteSaveSlot3.HighlightedColor=Color.FromArgb(255, 255, 128, 0);

			// The back button hit test uses IsMouseInside, which has no full-opacity check, unlike
			// the other buttons here.
			if (Application.IsTouchedAt(goBackFromSaveSlots.ScreenCoordinates) && Application.IsMouseInside(goBackFromSaveSlots.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
				goBackFromSaveSlots.IsHighlighted = true;
			else goBackFromSaveSlots.IsHighlighted = false;
			goBackFromSaveSlots.HighlightedColor=Color.FromArgb(255, 255, 128, 0);
		}

	}
}
