/*
 * Acts as the root page: it shows one of four page controls according to AppData.State and owns
 * the shared overlays, which are the pause/options menu, the black fade screen, the loading screen
 * and the hover tooltip. Each frame UpdateVisuals first picks the visible page, then updates every
 * visible MasterGrid child that implements IUpdateVisuals, then advances Animator and the overlay
 * fades, and finally lays out the tooltip. Mouse and key input reaches the visible children the
 * same way, while raw key state is kept in KeysPressed. Every menu button shares OnButtonClick,
 * which toggles and saves settings through AppData.Settings and then refreshes every label with
 * UpdateSoundMusicOnOff. Tooltips need two steps: a PopulateTooltipFrom call fills the text and
 * hotspot and sets IsTooltipVisible, and the next UpdateTooltip pass sizes and places the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

using CyroRix;
using DarkQuestSilverlight.Controls;

namespace DarkQuestSilverlight
{
    public partial class MainPage : UserControl, IUpdateVisuals
    {
        /// <summary>
        /// Indexed by the integer value of the key enum: set true in MainPage_KeyDown and false in
        /// MainPage_KeyUp, so an entry stays true for as long as the key is held.
        /// </summary>
        public bool[] KeysPressed = new bool[256];

        /// <summary>
        /// UpdatePrimaryScreen compares each entry with the control chosen for the current state
        /// and collapses every entry that doesn't match, so a page left out of this array is never
        /// hidden by the state switch.
        /// </summary>
        public UserControl[] Pages = new UserControl[4];//0: GameControl, 1: EditorControl, 2: CutsceneControl, 3: MainMenu
        /// <summary>
        /// Starts as None, so the first frame spent in Game also counts as a fresh entry and
        /// triggers GameControl.Reset.
        /// </summary>
        private AppState LastStateUpdated = AppState.None;

        /// <summary>
        /// Opens and closes the pause menu: PlayToMax opens it and PlayToMin closes it, and
        /// UpdateVisuals reads LerpValue to set the backdrop alpha and the panel's slide.
        /// </summary>
        public SmoothSinusAnimatorMinusToPlus Animator = new SmoothSinusAnimatorMinusToPlus(180);


        /// <summary>
        /// Hooks up the keyboard handlers, fills Pages with the four page controls, sends every
        /// menu button to the shared click handler, hides the Xbox back hint and then applies the
        /// hardware-specific scaling.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            KeyDown += MainPage_KeyDown;
            KeyUp += MainPage_KeyUp;

            // Pages
            this.Pages[0] = this.GameControl;
            this.Pages[1] = this.EditorControl;
            this.Pages[2] = this.CutsceneControl;
            this.Pages[3] = this.MainMenuControl;

            // OnButtonClick tells these buttons apart only by comparing sender with each field, so
            // a new button needs both a subscription here and a matching branch there.
            this.MainMenuButton.MouseLeftButtonUp += this.OnButtonClick;
            this.musicOnButton.MouseLeftButtonUp += this.OnButtonClick;
            this.soundOnButton.MouseLeftButtonUp += this.OnButtonClick;
            this.lastCheckpointButton.MouseLeftButtonUp += this.OnButtonClick;
            this.quitToMenuButton.MouseLeftButtonUp += this.OnButtonClick;
            this.resumeGameButton.MouseLeftButtonUp += this.OnButtonClick;
            this.openEncyclopediaFromOptionsButton.MouseLeftButtonUp += this.OnButtonClick;
            this.buyFullVersionOptionMenu.MouseLeftButtonUp += this.OnButtonClick;
            this.menuOptionSound.MouseLeftButtonUp += this.OnButtonClick;
            this.menuOptionMusic.MouseLeftButtonUp += this.OnButtonClick;
            this.menuOptionCamera.MouseLeftButtonUp += this.OnButtonClick;
            this.menuOptionConfirmMoves.MouseLeftButtonUp += this.OnButtonClick;
            this.menuOptionShowPathRadius.MouseLeftButtonUp += this.OnButtonClick;
            this.menuOptionGameRules.MouseLeftButtonUp += this.OnButtonClick;
            this.menuOptionRestart.MouseLeftButtonUp += this.OnButtonClick;
            this.menuOptionQuit.MouseLeftButtonUp += this.OnButtonClick;
            this.menuOptionContinue.MouseLeftButtonUp += this.OnButtonClick;

            // The hint starts both collapsed and fully transparent, so it stays invisible even if
            // only its Visibility is switched later.
            this.XboxGoBack.Visibility = System.Windows.Visibility.Collapsed;
            this.XboxGoBack.Opacity = 0;

            // LoadSettings multiplies the current sizes, so it must run only once; a second call
            // would compound the scale, for example 1.25 × 1.25 = 1.5625 times the XAML font size.
            LoadSettings(AppData.SettingsId);
        }

        /// <summary>
        /// IPad and PC keep the sizes from the XAML, while IPhone and Xbox enlarge the tooltip
        /// text. The casts assume a fixed layout: GeneralTooltipInfo holds a title Grid then a
        /// TextBlock, and CharacterTooltipInfo holds a title Grid, a stats Canvas and a TextBlock.
        /// </summary>
        public void LoadSettings(HardwareSettings settings)
        {
            switch (settings)
            {
                case HardwareSettings.IPad:
                    break;
                case HardwareSettings.IPhone:
                    {
                        float interfaceScale = AppConstants.InterfaceScaleFactor;
                        // Text grows more than the button does. For example, with a factor of 2
                        // the fonts become 2.5 times larger, the menu button 2.1 times and its
                        // margin 2.2 times.
                        float textScale = interfaceScale * 1.25f;

                        this.MainMenuButton.Width *= interfaceScale * 1.05f;
                        this.MainMenuButton.Height *= interfaceScale * 1.05f;
                        this.MainMenuButton.Margin *= interfaceScale * 1.1f;

                        // Tooltip info
                        ((this.GeneralTooltipInfo.Children[0] as Grid).Children[0] as TextBlock).FontSize *= textScale;
                        (this.GeneralTooltipInfo.Children[1] as TextBlock).FontSize *= textScale;

                        ((this.CharacterTooltipInfo.Children[0] as Grid).Children[0] as TextBlock).FontSize *= textScale;
                        Canvas statsTooltip = this.CharacterTooltipInfo.Children[1] as Canvas;
                        // Each TextBlock gets its font and its Left/Top scaled by the same factor,
                        // so the stat rows keep their proportions. Children that aren't TextBlocks
                        // stay untouched.
                        for (int t = 0; t < statsTooltip.Children.Count; ++t)
                        {
                            TextBlock tb = statsTooltip.Children[t] as TextBlock;
                            if (tb != null)
                            {
                                tb.FontSize *= textScale;
                                tb.Left *= textScale;
                                tb.Top *= textScale;
                            }
                        }
                        // The canvas height is scaled to match, so the enlarged rows still fit
                        // inside it.
                        statsTooltip.Height *= textScale;
                        (this.CharacterTooltipInfo.Children[2] as TextBlock).FontSize *= textScale;
                    }
                    break;
                case HardwareSettings.PC:
                    break;
                case HardwareSettings.Xbox:

                    // On Xbox the loading text is drawn highlighted in opaque black.
                    this.LoadingText.IsHighlighted = true;
                    this.LoadingText.HighlightedColor = Color.FromArgb(255, 0, 0, 0);

                    // Xbox uses one factor, 1.2 times the interface scale, for fonts and positions
                    // alike, and unlike IPhone it leaves the main menu button at its XAML size.
                    float xboxScale = AppConstants.InterfaceScaleFactor * 1.2f;

                    // Tooltip info
                    ((this.GeneralTooltipInfo.Children[0] as Grid).Children[0] as TextBlock).FontSize *= xboxScale;
                    (this.GeneralTooltipInfo.Children[1] as TextBlock).FontSize *= xboxScale;

                    ((this.CharacterTooltipInfo.Children[0] as Grid).Children[0] as TextBlock).FontSize *= xboxScale;
                    Canvas statsTooltip1 = this.CharacterTooltipInfo.Children[1] as Canvas;
                    for (int t = 0; t < statsTooltip1.Children.Count; ++t)
                    {
                        TextBlock tb = statsTooltip1.Children[t] as TextBlock;
                        if (tb != null)
                        {
                            tb.FontSize *= xboxScale;
                            tb.Left *= xboxScale;
                            tb.Top *= xboxScale;
                        }
                    }
                    statsTooltip1.Height *= xboxScale;
                    (this.CharacterTooltipInfo.Children[2] as TextBlock).FontSize *= xboxScale;
                    break;
            }
        }

        /// <summary>
        /// Each branch is a separate test against sender. Internal calls pass null event arguments,
        /// which is how the encyclopedia branches reuse the MainMenuButton branch.
        /// </summary>
        public void OnButtonClick(object sender, System.Windows.Controls.RoutedEventArgs e)
        {
            // Clicks are dropped while the black screen is shown at any opacity, so no option can
            // fire during a fade or while the screen stays black after one.
            if (App.Singleton.MainPage.BlackScreen.Opacity > 0 && App.Singleton.MainPage.BlackScreen.Visibility == Visibility.Visible)
                return;

            // Just in case they come from the main menu...
            if (sender == musicOnButton || sender == menuOptionMusic)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);

                // Each toggle follows the same order: flip the setting, refresh every label and
                // icon from the new values, then write the settings to disk.
                AppData.Settings.ToggleSetting(GameSettingsOptionId.MusicEnabled);
                this.UpdateSoundMusicOnOff();
                AppData.Settings.SaveToDisk();

                // Turning music off stops the current track at once. Turning it back on starts
                // nothing here.
                if (!AppData.Settings.IsEnabled(GameSettingsOptionId.MusicEnabled))
                {
                    AppAudio.StopMusic();
                }
            }
            if (sender == this.buyFullVersionOptionMenu)
            {
            }
            // The Confirm Moves option is stored as the ShowPathBeforeMoving setting.
            if (sender == this.menuOptionConfirmMoves)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);

                AppData.Settings.ToggleSetting(GameSettingsOptionId.ShowPathBeforeMoving);
                this.UpdateSoundMusicOnOff();
                AppData.Settings.SaveToDisk();
            }
            if (sender == this.menuOptionShowPathRadius)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);

                AppData.Settings.ToggleSetting(GameSettingsOptionId.ShowPathRadius);
                this.UpdateSoundMusicOnOff();
                AppData.Settings.SaveToDisk();
            }
            if (sender == this.menuOptionCamera)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);

                AppData.Settings.ToggleSetting(GameSettingsOptionId.AutoCamera);
                this.UpdateSoundMusicOnOff();
                AppData.Settings.SaveToDisk();
            }
            if (sender == soundOnButton || sender == menuOptionSound)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);

                AppData.Settings.ToggleSetting(GameSettingsOptionId.SoundFxEnabled);
                this.UpdateSoundMusicOnOff();
                AppData.Settings.SaveToDisk();
            }

            // Restart is ignored while a save is in progress. Otherwise it starts the fade to
            // black, sets the presentation state, deletes the state file named after the
            // checkpoint with "_state" appended, and closes the pause menu.
            if (sender == lastCheckpointButton || sender == menuOptionRestart)
            {
                if (StateSaveLoading.IsSaving)
                {
                    return;
                }
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);

                // With speed 4 the fade adds elapsed × 4 to the opacity each frame, so it reaches
                // full black once the elapsed time adds up to 0.25.
                App.Singleton.MainPage.TurntoBlack(4f);
                PresentationData.State = PresentationStateId.FadeoutLoadGameFromAfterVillage;

                CheckpointData.DeleteFile(AppData.Checkpoint.SaveFileName + "_state");

                this.Animator.PlayToMin();
            }
            // Quit is also refused while saving. It sets the menu-load presentation state, fades
            // to black and closes the pause menu.
            if (sender == quitToMenuButton || sender == menuOptionQuit)
            {
                if (StateSaveLoading.IsSaving)
                {
                    return;
                }
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);

                PresentationData.State = PresentationStateId.FadeoutLoadMenu;
                App.Singleton.MainPage.TurntoBlack(4f);

                this.Animator.PlayToMin();
            }
            // Game rules first simulates a MainMenuButton click, which toggles the pause menu and
            // plays the click sound, and then passes GameControl a click on its encyclopedia icon.
            if (sender == menuOptionGameRules)
            {
                this.OnButtonClick(this.MainMenuButton, null);
                App.Singleton.MainPage.GameControl.OnButtonClick(App.Singleton.MainPage.GameControl.OpenEncyclopediaIcon, null);
            }

            // Because of the else, MainMenuButton is checked only when the sender is not a resume
            // button.
            if (sender == resumeGameButton || sender == menuOptionContinue)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);

                this.Animator.PlayToMin();
            }
            else if (sender == MainMenuButton)
            {
                AppAudio.PlaySfx(SoundId.InterfaceClickNormal);

                // Opening makes the grid visible with a clear backdrop and animates toward full.
                // Closing only animates down; UpdateVisuals collapses the grid once LerpValue
                // reaches 0.
                if (this.pauseGrid.Visibility == Visibility.Collapsed)
                {
                    this.pauseGrid.Visibility = Visibility.Visible;

                    ((SolidColorBrush)this.pauseGrid.Background).Color.A = 0;
                    this.Animator.PlayToMax();
                }
                else
                {
                    this.Animator.PlayToMin();
                }
            }

            // Does the same as the game rules option: toggle the pause menu, then open the
            // encyclopedia through GameControl.
            if (sender == this.openEncyclopediaFromOptionsButton)
            {
                this.OnButtonClick(this.MainMenuButton, null);
                App.Singleton.MainPage.GameControl.OnButtonClick(App.Singleton.MainPage.GameControl.OpenEncyclopediaIcon, null);
            }
        }

        /// <summary>
        /// Rebuilds every option display from the current settings. Icon buttons swap the image on
        /// their parent Border's ImageBrush, one image for enabled and another for disabled, and
        /// the text options get an On or Off label. The casts assume each icon's parent is a Border
        /// with an ImageBrush background.
        /// </summary>
        public void UpdateSoundMusicOnOff()
        {
            if (AppData.Settings.IsEnabled(GameSettingsOptionId.MusicEnabled))
                PresentatorHelpers.LoadImage((ImageBrush)(this.musicOnButton.Parent as Border).Background, "..\\Content\\Images\\Interface\\button 1.png");
            else
                PresentatorHelpers.LoadImage((ImageBrush)(this.musicOnButton.Parent as Border).Background, "..\\Content\\Images\\Interface\\button 2.png");

            if (AppData.Settings.IsEnabled(GameSettingsOptionId.SoundFxEnabled))
                PresentatorHelpers.LoadImage((ImageBrush)(this.soundOnButton.Parent as Border).Background, "..\\Content\\Images\\Interface\\button 1.png");
            else
                PresentatorHelpers.LoadImage((ImageBrush)(this.soundOnButton.Parent as Border).Background, "..\\Content\\Images\\Interface\\button 2.png");

            // Each test is negated, so the Off label goes with a disabled setting and the On label
            // is the else branch.
            if (!AppData.Settings.IsEnabled(GameSettingsOptionId.ShowPathBeforeMoving))
            {
                this.menuOptionConfirmMoves.Text = "Confirm Moves: Off";
            }
            else
            {
                this.menuOptionConfirmMoves.Text = "Confirm Moves: On";
            }

            if (!AppData.Settings.IsEnabled(GameSettingsOptionId.ShowPathRadius))
            {
                this.menuOptionShowPathRadius.Text = "Path Radius: Off";
            }
            else
            {
                this.menuOptionShowPathRadius.Text = "Path Radius: On";
            }

            if (!AppData.Settings.IsEnabled(GameSettingsOptionId.SoundFxEnabled))
            {
                this.menuOptionSound.Text = "Sound: Off";
            }
            else
            {
                this.menuOptionSound.Text = "Sound: On";
            }

            if (!AppData.Settings.IsEnabled(GameSettingsOptionId.MusicEnabled))
            {
                this.menuOptionMusic.Text = "Music: Off";
            }
            else
            {
                this.menuOptionMusic.Text = "Music: On";
            }

            if (!AppData.Settings.IsEnabled(GameSettingsOptionId.AutoCamera))
            {
                this.menuOptionCamera.Text = "Auto Camera: Off";
            }
            else
            {
                this.menuOptionCamera.Text = "Auto Camera: On";
            }
        }

        /// <summary>
        /// Direction of the fade: +1 fades toward black and -1 fades toward clear. UpdateVisuals
        /// multiplies it by mSpeed and the elapsed time.
        /// </summary>
        float BlackScreenAnimationValue = 0.0f;
        /// <summary>
        /// True from a TurntoBlack or TurntoWhite call until UpdateVisuals reaches the end opacity.
        /// </summary>
        public bool IsBlackScreenAnimating = false;
        float mSpeed;
        /// <summary>
        /// Doesn't clear IsBlackScreenAnimating, so a fade still running keeps changing the opacity
        /// on the next frames.
        /// </summary>
        public void InstantBlack()
        {
            this.BlackScreen.Visibility = System.Windows.Visibility.Visible;
            this.BlackScreen.Opacity = 1.0f;
        }
        public void InstantWhite()
        {
            this.BlackScreen.Visibility = System.Windows.Visibility.Collapsed;
            this.BlackScreen.Opacity = 0.0f;
        }
        /// <summary>
        /// The fade always starts from fully clear, whatever the opacity was before.
        /// </summary>
        public void TurntoBlack(float speed)
        {
            IsBlackScreenAnimating = true;
            BlackScreenAnimationValue = 1.0f;

            this.BlackScreen.Visibility = System.Windows.Visibility.Visible;
            this.BlackScreen.Opacity = 0.0f;
            mSpeed = speed;
        }
        /// <summary>
        /// The fade starts from fully black and ends collapsed, which lets clicks through
        /// OnButtonClick again.
        /// </summary>
        public void TurntoWhite(float speed)
        {
            IsBlackScreenAnimating = true;
            BlackScreenAnimationValue = -1.0f;

            this.BlackScreen.Visibility = System.Windows.Visibility.Visible;
            this.BlackScreen.Opacity = 1.0f;
            mSpeed = speed;
        }

        private void MainPage_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        #region Events to all children...
        /// <summary>
        /// Each forwarding method walks MasterGrid's children in order, skips collapsed ones and
        /// passes the event to those implementing IUpdateVisuals, so hidden pages get no input.
        /// </summary>
        public void OnLeftButtonDown(MouseButtonEventArgs e)
        {
            for (int t = 0; t < this.MasterGrid.Children.Count; ++t)
            {
                if (this.MasterGrid.Children[t].Visibility == Visibility.Collapsed)
                    continue;

                IUpdateVisuals uv = this.MasterGrid.Children[t] as IUpdateVisuals;
                if (uv != null)
                    uv.OnLeftButtonDown(e);
            }
        }

        public void OnMouseMove(MouseButtonEventArgs e)
        {
            for (int t = 0; t < this.MasterGrid.Children.Count; ++t)
            {
                if (this.MasterGrid.Children[t].Visibility == Visibility.Collapsed)
                    continue;

                IUpdateVisuals uv = this.MasterGrid.Children[t] as IUpdateVisuals;
                if (uv != null)
                    uv.OnMouseMove(e);
            }
        }

        public void OnLeftButtonUp(MouseButtonEventArgs e)
        {
            for (int t = 0; t < this.MasterGrid.Children.Count; ++t)
            {
                if (this.MasterGrid.Children[t].Visibility == Visibility.Collapsed)
                    continue;

                IUpdateVisuals uv = this.MasterGrid.Children[t] as IUpdateVisuals;
                if (uv != null)
                    uv.OnLeftButtonUp(e);
            }
        }

        public void OnDoubleLeftButtonUp(MouseButtonEventArgs e)
        {
            for (int t = 0; t < this.MasterGrid.Children.Count; ++t)
            {
                if (this.MasterGrid.Children[t].Visibility == Visibility.Collapsed)
                    continue;

                IUpdateVisuals uv = this.MasterGrid.Children[t] as IUpdateVisuals;
                if (uv != null)
                    uv.OnDoubleLeftButtonUp(e);
            }
        }

        public void OnRightButtonDown(MouseButtonEventArgs e)
        {
            for (int t = 0; t < this.MasterGrid.Children.Count; ++t)
            {
                if (this.MasterGrid.Children[t].Visibility == Visibility.Collapsed)
                    continue;

                IUpdateVisuals uv = this.MasterGrid.Children[t] as IUpdateVisuals;
                if (uv != null)
                    uv.OnRightButtonDown(e);
            }
        }

        public void OnRightButtonUp(MouseButtonEventArgs e)
        {
            for (int t = 0; t < this.MasterGrid.Children.Count; ++t)
            {
                if (this.MasterGrid.Children[t].Visibility == Visibility.Collapsed)
                    continue;

                IUpdateVisuals uv = this.MasterGrid.Children[t] as IUpdateVisuals;
                if (uv != null)
                    uv.OnRightButtonUp(e);
            }
        }

        /// <summary>
        /// Keys are forwarded the same way as mouse events, visible children only and in child
        /// order. This path is separate from the KeysPressed table.
        /// </summary>
        public void OnAppKeyDown(UnityEngine.KeyCode key)
        {
            for (int t = 0; t < this.MasterGrid.Children.Count; ++t)
            {
                if (this.MasterGrid.Children[t].Visibility == Visibility.Collapsed)
                    continue;

                IUpdateVisuals uv = this.MasterGrid.Children[t] as IUpdateVisuals;
                if (uv != null)
                    uv.OnAppKeyDown(key);
            }
        }

        public void OnAppKeyUp(UnityEngine.KeyCode key)
        {
            for (int t = 0; t < this.MasterGrid.Children.Count; ++t)
            {
                if (this.MasterGrid.Children[t].Visibility == Visibility.Collapsed)
                    continue;

                IUpdateVisuals uv = this.MasterGrid.Children[t] as IUpdateVisuals;
                if (uv != null)
                    uv.OnAppKeyUp(key);
            }
        }
        #endregion

        /// <summary>
        /// The key enum value, cast to int, indexes KeysPressed. The entry is cleared here and set
        /// in MainPage_KeyDown.
        /// </summary>
        void MainPage_KeyUp(object sender, KeyEventArgs e)
        {
            // Store the status for the key
            KeysPressed[(int)e.Key] = false;
        }

        void MainPage_KeyDown(object sender, KeyEventArgs e)
        {
            // Store the status for the key
            KeysPressed[(int)e.Key] = true;
        }

        /// <summary>
        /// Set from outside this class. UpdateVisuals fades the loading screen in or out at 5 per
        /// unit of elapsed time, so a full fade takes 0.2.
        /// </summary>
        public bool LoadingScreenIsVisible;

        /// <summary>
        /// The primary screen runs first so Pages visibility is settled before UpdateChildren skips
        /// collapsed children; a page shown this frame is therefore updated this same frame.
        /// </summary>
        public void UpdateVisuals(float timeElapsed, float timeElapsedStart)
        {
            // Update the main display according to the state is in.
            this.UpdatePrimaryScreen(timeElapsed, timeElapsedStart);

            this.UpdateChildren(timeElapsed, timeElapsedStart);

            this.Animator.Update(timeElapsed, timeElapsedStart);
            // The menu button is hidden on the main menu and during the game-completed cutscene,
            // and shown in every other case.
            if (AppData.State == AppState.MainMenu || (AppData.State == AppState.Cutscene && AppData.Cutscene == CutsceneId.GameCompleted))
                this.MainMenuButton.Visibility = System.Windows.Visibility.Collapsed;
            else
                this.MainMenuButton.Visibility = System.Windows.Visibility.Visible;

            // Hovering raises the opacity by 2 per unit of elapsed time up to 1, and leaving
            // lowers it to a floor of 0.6. Going from 0.6 to 1 takes 0.2.
            if (Application.IsMouseInside(this.MainMenuButton.ScreenCoordinates, Application.Current.MousePosition.X, Application.Current.MousePosition.Y))
            {
                this.MainMenuButton.Opacity += timeElapsed * 2;
                if (this.MainMenuButton.Opacity >= 1.0f)
                {
                    this.MainMenuButton.Opacity = 1.0f;
                }
            }
            else
            {
                this.MainMenuButton.Opacity -= timeElapsed * 2.0f;
                if (this.MainMenuButton.Opacity <= 0.6f)
                {
                    this.MainMenuButton.Opacity = 0.6f;
                }
            }

            MainMenu.CheckForMouseOverOrTouchScaleEffect(this.soundOnButton.Parent, this.soundOnButton);
            MainMenu.CheckForMouseOverOrTouchScaleEffect(this.musicOnButton.Parent, this.musicOnButton);
            // Buttons whose parent was dimmed to 0.5 in UpdatePrimaryScreen get no hover effect
            // and their scale resets to 1. The exact comparison works because that method assigns
            // only 1.0 or 0.5.
            if(this.lastCheckpointButton.Parent.Opacity == 1)
                MainMenu.CheckForMouseOverOrTouchScaleEffect(this.lastCheckpointButton.Parent, this.lastCheckpointButton);
            else
                this.lastCheckpointButton.Scale = 1.0f;
            if (this.openEncyclopediaFromOptionsButton.Parent.Opacity == 1)
                MainMenu.CheckForMouseOverOrTouchScaleEffect(this.openEncyclopediaFromOptionsButton.Parent, this.openEncyclopediaFromOptionsButton);
            else
                this.openEncyclopediaFromOptionsButton.Scale = 1.0f;
            if (this.quitToMenuButton.Parent.Opacity == 1)
                MainMenu.CheckForMouseOverOrTouchScaleEffect(this.quitToMenuButton.Parent, this.quitToMenuButton);
            else
                this.quitToMenuButton.Scale = 1.0f;
            MainMenu.CheckForMouseOverOrTouchScaleEffect(this.resumeGameButton.Parent, this.resumeGameButton);
            if (IsBlackScreenAnimating)
            {
                // For example, with speed 4 and elapsed 0.1 the opacity moves 0.4 per frame, so
                // three frames take it past 1, where it is clamped. A fade toward clear ends
                // collapsed, while a fade to black stays visible at full opacity.
                BlackScreen.Opacity += (timeElapsed * this.BlackScreenAnimationValue * this.mSpeed);
                if (this.BlackScreenAnimationValue < 0 && BlackScreen.Opacity <= 0.0f)
                {
                    IsBlackScreenAnimating = false;
                    this.BlackScreen.Visibility = System.Windows.Visibility.Collapsed;
                    this.BlackScreen.Opacity = 0.0f;
                }
                else if (this.BlackScreenAnimationValue > 0 && BlackScreen.Opacity >= 1.0f)
                {
                    IsBlackScreenAnimating = false;
                    this.BlackScreen.Opacity = 1.0f;
                }
            }

            if (LoadingScreenIsVisible)
            {
                this.LoadingScreen.Visibility = System.Windows.Visibility.Visible;

                this.LoadingScreen.Opacity += timeElapsed * 5;
                if (this.LoadingScreen.Opacity >= 1.0f)
                    this.LoadingScreen.Opacity = 1.0f;

                // Centers the background horizontally in layout units. For example, a width of
                // 1280 and an image 1024 wide give a left of 128.
                Canvas.SetLeft(this.BackgroundCGLoading, (this.ActualWidth * Application.Current.ScaleFactorReverse - this.BackgroundCGLoading.Width) / 2);
                Canvas.SetTop(this.BackgroundCGLoading, 0);
            }
            else
            {
                // Fades out at the same rate and collapses only once the opacity reaches 0, so the
                // fade stays visible until it ends.
                this.LoadingScreen.Opacity -= timeElapsed * 5;
                if (LoadingScreen.Opacity <= 0)
                {
                    LoadingScreen.Opacity = 0;
                    if (LoadingScreen.Visibility != Visibility.Collapsed)
                        LoadingScreen.Visibility = Visibility.Collapsed;
                }
            }

            // The backdrop alpha is LerpValue × 128, so at most about half of 255. The panel
            // slides in from the right through a negative right margin; LerpValue 0.5 with a width
            // of 400 gives −200. The grid collapses at 0, which completes a close started by
            // PlayToMin.
            if (this.pauseGrid.Visibility == Visibility.Visible)
            {
                ((SolidColorBrush)this.pauseGrid.Background).Color.A = this.Animator.LerpValue * 128;

                this.pauseGameBorder.Margin = new Thickness(0, 0, -this.pauseGameBorder.Width * (1.0f - this.Animator.LerpValue), 0);

                if (Animator.LerpValue <= 0)
                {
                    this.pauseGrid.Visibility = Visibility.Collapsed;
                }
            }

            // Update tooltips
            UpdateTooltip(timeElapsed, timeElapsedStart);
        }

        /// <summary>
        /// Picks the page for the current state and enables or dims the pause-menu options for it.
        /// Editor leaves those options as the previous state set them, and a state with no case
        /// leaves the control null, so every page collapses.
        /// </summary>
        private void UpdatePrimaryScreen(float timeElapsed, float timeElapsedStart)
        {
            UserControl state = null;

            // Determine the subscreen we need...
            switch (AppData.State)
            {
                case AppState.Game:
                    {
                        state = this.GameControl;
                        this.lastCheckpointButton.Parent.Opacity = 1.0f;
                        this.lastCheckpointButton.IsHitTestVisible = true;
                        this.quitToMenuButton.Parent.Opacity = 1.0f;
                        this.quitToMenuButton.IsHitTestVisible = true;
                        this.openEncyclopediaFromOptionsButton.Parent.Opacity = 1.0f;
                        this.openEncyclopediaFromOptionsButton.IsHitTestVisible = true;

                        this.menuOptionQuit.Visibility = Visibility.Visible;
                        this.menuOptionRestart.Visibility = Visibility.Visible;
                        this.menuOptionGameRules.Visibility = Visibility.Visible;
                        this.menuOptionGameRules.IsHitTestVisible = true;

                        // Multiplayer games dim the checkpoint button and hide Restart.
                        if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
                        {
                            this.lastCheckpointButton.IsHitTestVisible = false;
                            this.lastCheckpointButton.Parent.Opacity = 0.5f;
                            this.menuOptionRestart.Visibility = Visibility.Collapsed;
                        }

                        // Reset runs once each time Game is entered from another state, not on
                        // every frame.
                        if (this.LastStateUpdated != AppState.Game)
                        {
                            this.GameControl.Reset();
                        }
                        break;
                    }
                case AppState.Editor:
                    {
                        state = this.EditorControl;
                        break;
                    }
                case AppState.MainMenu:
                    {
                        this.lastCheckpointButton.Parent.Opacity = 0.5f;
                        this.lastCheckpointButton.IsHitTestVisible = false;
                        this.quitToMenuButton.Parent.Opacity = 0.5f;
                        this.quitToMenuButton.IsHitTestVisible = false;
                        this.openEncyclopediaFromOptionsButton.Parent.Opacity = 0.5f;
                        this.openEncyclopediaFromOptionsButton.IsHitTestVisible = false;

                        this.menuOptionGameRules.Visibility = Visibility.Collapsed;
                        this.menuOptionGameRules.IsHitTestVisible = false;
                        this.menuOptionRestart.Visibility = Visibility.Collapsed;
                        this.menuOptionQuit.Visibility = Visibility.Collapsed;

                        state = this.MainMenuControl;
                        break;
                    }
                case AppState.Cutscene:
                    {
                        this.lastCheckpointButton.Parent.Opacity = 0.5f;
                        this.lastCheckpointButton.IsHitTestVisible = false;
                        this.quitToMenuButton.Parent.Opacity = 1;
                        this.quitToMenuButton.IsHitTestVisible = true;
                        this.openEncyclopediaFromOptionsButton.Parent.Opacity = 0.5f;
                        this.openEncyclopediaFromOptionsButton.IsHitTestVisible = false;

                        this.menuOptionQuit.Visibility = Visibility.Visible;
                        this.menuOptionRestart.Visibility = Visibility.Collapsed;
                        this.menuOptionGameRules.Visibility = Visibility.Collapsed;
                        this.menuOptionGameRules.IsHitTestVisible = false;
                        state = this.CutsceneControl;
                        break;
                    }
            }

            // Change the screen visibility
            for (int t = 0; t < this.Pages.Length; ++t)
            {
                // Compares references, so only the chosen control is shown.
                if (this.Pages[t] == state)
                {
                    this.Pages[t].Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    this.Pages[t].Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            this.LastStateUpdated = AppData.State;
        }
        /// <summary>
        /// Per-frame updates reach only visible children implementing IUpdateVisuals, in MasterGrid
        /// order.
        /// </summary>
        private void UpdateChildren(float timeElapsed, float timeElapsedStart)
        {
            for (int t = 0; t < this.MasterGrid.Children.Count; ++t)
            {
                if (this.MasterGrid.Children[t].Visibility == System.Windows.Visibility.Collapsed)
                    continue;

                IUpdateVisuals uv = this.MasterGrid.Children[t] as IUpdateVisuals;
                if (uv != null)
                    uv.UpdateVisuals(timeElapsed, timeElapsedStart);
            }
        }

        public bool TooltipVisibilityLastFrame = false;
        public bool IsTooltipVisible = false;
        /// <summary>
        /// Stored in scaled screen pixels; UpdateTooltip multiplies by ScaleFactorReverse to get
        /// canvas coordinates.
        /// </summary>
        Vector2 TooltilPositionHotspot = new Vector2();
        /// <summary>
        /// Builds the tooltip background from image pieces: child 0 is the header, children 1 to
        /// Count−2 are body strips repeated to the content height, and the last child is the
        /// footer.
        /// </summary>
        private void UpdateTooltip(float elapsedTime, float elapsedTimeStart)
        {
            // Opacity
            if (IsTooltipVisible)
            {
                this.Tooltip.Visibility = System.Windows.Visibility.Visible;

                this.Tooltip.Opacity += elapsedTime * 5.0f;
                if (this.Tooltip.Opacity >= 1.0f) this.Tooltip.Opacity = 1.0f;
            }
            else
            {
                this.Tooltip.Opacity -= elapsedTime * 5.0f;
                this.Tooltip.Opacity = 0;
                this.Tooltip.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Grid details] + Body
            if (this.Tooltip.Visibility == System.Windows.Visibility.Collapsed)
                return;

            // Hide all of the children...
            for (int t = 0; t < this.TooltipBackgroundGrid.Children.Count; ++t)
                this.TooltipBackgroundGrid.Children[t].Visibility = Visibility.Collapsed;

            this.TooltipBackgroundGrid.Children[0].Visibility = System.Windows.Visibility.Visible;

            StackPanel sp = this.CharacterTooltipInfo;
            if (this.CharacterTooltipInfo.Visibility == Visibility.Collapsed)
                sp = this.GeneralTooltipInfo;

            // The strip count is the content height in layout units divided by one strip's height,
            // truncated. For example, 250 / 60 gives 4, and with 6 children the cap of Count−2
            // also allows 4.
            float headerHeight = ((Image)this.TooltipBackgroundGrid.Children[0]).Height;
            float bodyHeight = ((Image)this.TooltipBackgroundGrid.Children[1]).Height;
            int bodyImageCount = (int)(sp.ScreenCoordinates.Height * Application.Current.ScaleFactorReverse / bodyHeight);

            // We start with one because the first one is the background header!
            if (bodyImageCount > this.TooltipBackgroundGrid.Children.Count - 2)
                bodyImageCount = this.TooltipBackgroundGrid.Children.Count - 2;

            // Strips stack directly under the header at headerHeight + bodyHeight × t.
            for (int t = 0; t < bodyImageCount; ++t)
            {
                ((Image)this.TooltipBackgroundGrid.Children[t + 1]).Margin = new Thickness(0, headerHeight + bodyHeight * t, 0, 0);
                this.TooltipBackgroundGrid.Children[t + 1].Visibility = Visibility.Visible;
            }

            // The footer sits after the last strip; with no strips it sits right under the header.
            this.TooltipBackgroundGrid.Children[this.TooltipBackgroundGrid.Children.Count - 1].Visibility = System.Windows.Visibility.Visible;
            ((Image)this.TooltipBackgroundGrid.Children[this.TooltipBackgroundGrid.Children.Count - 1]).Margin = new Thickness(0, headerHeight + bodyHeight * bodyImageCount, 0, 0);

            // Positions
            Canvas.SetLeft(this.Tooltip, TooltilPositionHotspot.X * Application.Current.ScaleFactorReverse -
                this.Tooltip.Width / 2);
            // Together with SetLeft above, this centers the tooltip horizontally on the hotspot
            // and puts its bottom edge at the hotspot's Y.
            Canvas.SetTop(this.Tooltip, TooltilPositionHotspot.Y * Application.Current.ScaleFactorReverse - this.Tooltip.ActualHeight * Application.Current.ScaleFactorReverse);
        }

        /// <summary>
        /// Shows a tooltip for the first object in the cell that has a presentator, isn't hidden,
        /// dead, broken, searched or open, and is a character, pickup, activate pickup or trap.
        /// Earlier list entries win, and nothing happens when no object matches.
        /// </summary>
        public void ShowTooltipFromGridPosition(GridCell gridCell, MapArea mapAreaRef, bool navigateToArea)
        {
            List<MapObject> list = AppSupportFunctions.TilesAt(gridCell, mapAreaRef);
            if (list == null)
                return;

            MapObject mui = null;
            for (int t = 0; t < list.Count; ++t)
            {
                if (list[t].Presentator == null)
                    continue;

                if (list[t].IsHidden ||
                    list[t].IsDead ||
                    list[t].IsBroken ||
                    list[t].HasSearched ||
                    list[t].IsOpen)
                    continue;

                if (list[t].Type == MapObjectType.Character ||
                    list[t].Type == MapObjectType.Pickup ||
                    list[t].Type == MapObjectType.ActivatePickup ||
                    list[t].Type == MapObjectType.Trap)
                {
                    mui = list[t];
                    break;
                }
            }

            if (mui != null)
            {
                // Screen position is the map scroll plus the cell times the grid size, all times
                // ScaleFactor, with X moved half a cell to the center. For example, scroll −100,
                // cell 3, grid width 64 and scale 1 give 124.
                float mapScrollX = App.Singleton.MainPage.GameControl.MapControl.MapScrolling.X * Application.Current.ScaleFactor;
                float mapScrollY = App.Singleton.MainPage.GameControl.MapControl.MapScrolling.Y * Application.Current.ScaleFactor;

                mapScrollX += gridCell.X * AppConstants.GridWidth * Application.Current.ScaleFactor;
                mapScrollY += gridCell.Y * AppConstants.GridHeight * Application.Current.ScaleFactor;

                App.Singleton.MainPage.PopulateTooltipFrom(mui, AppConstants.GridWidth * Application.Current.ScaleFactor / 2f + mapScrollX, mapScrollY);

                // The camera is centered on the cell two rows above the object, and only when that
                // cell isn't already the camera target, so a fast pan already running isn't
                // restarted.
                if (navigateToArea)
                {
                    if (this.GameControl.MapControl.CameraEndCell != mui.Position + new GridCell(0, -2))
                        App.Singleton.MainPage.GameControl.MapControl.CenterToObject(mui.Position + new GridCell(0, -2), CenterAnimationId.Fast);
                }
            }
        }
        /// <summary>
        /// Always uses the general panel. The image is loaded only when one is given, so otherwise
        /// the previous image stays, and the description is wrapped in quotes.
        /// </summary>
        public void PopulateTooltipFrom(GameObject gameObject, float x, float y)
        {
            this.IsTooltipVisible = true;
            this.CharacterTooltipInfo.Visibility = Visibility.Collapsed;
            this.GeneralTooltipInfo.Visibility = Visibility.Visible;

            this.TooltilPositionHotspot = new Vector2(x, y);

            #region Special Power Components
            SpecialPowerComponent spc = gameObject.GetComponent<SpecialPowerComponent>();
            if (spc != null)
            {
            }
            #endregion

            Grid grid = this.GeneralTooltipInfo.Children[0] as Grid;
            TextBlock tr = this.GeneralTooltipInfo.Children[1] as TextBlock;

            TextBlock name = grid.Children[0] as TextBlock;
            Border border = grid.Children[1] as Border;

            name.Text = gameObject.DisplayName;
            if (gameObject.Image != null)
                PresentatorHelpers.LoadImage((ImageBrush)border.Background, gameObject.Image);
            tr.Text = "\"" + gameObject.Description + "\"";
        }
        /// <summary>
        /// Both panels are hidden first, then exactly one is shown according to whether the object
        /// is a character.
        /// </summary>
        public void PopulateTooltipFrom(MapObject mapObject, float x, float y)
        {
            this.IsTooltipVisible = true;
            this.CharacterTooltipInfo.Visibility = Visibility.Collapsed;
            this.GeneralTooltipInfo.Visibility = Visibility.Collapsed;

            this.TooltilPositionHotspot = new Vector2(x, y);

            string image = mapObject.Image;
            if (mapObject.Type == MapObjectType.Character)
            {
                this.CharacterTooltipInfo.Visibility = Visibility.Visible;
                Grid grid = this.CharacterTooltipInfo.Children[0] as Grid;
                Canvas stats = this.CharacterTooltipInfo.Children[1] as Canvas;
                TextBlock tr = this.CharacterTooltipInfo.Children[2] as TextBlock;

                TextBlock name = grid.Children[0] as TextBlock;
                Border border = grid.Children[1] as Border;

                name.Text = mapObject.DisplayName;
                if (image != null)
                    PresentatorHelpers.LoadImage((ImageBrush)border.Background, image);
                tr.Text = "\"" + mapObject.Description + "\"";

                // The description line is collapsed when it is null or empty, so an empty pair of
                // quotes is never shown.
                if (mapObject.Description == null || mapObject.Description.Length == 0)
                    tr.Visibility = Visibility.Collapsed;
                else
                    tr.Visibility = Visibility.Visible;

#region Stats
                // The value TextBlocks are children 7 to 13 of the stats canvas, so changing the
                // canvas layout means changing these indices too.
                DamageType damageType = mapObject.DamageType;
                int attack = mapObject.Attack;
                int defense = mapObject.Defense;
                int life = mapObject.Life;
                int movement = mapObject.Movement;
                int mind = mapObject.Mind;

                int powerAttack = mapObject.AttackPower;
                int powerDefense = mapObject.DefensePower;

                ((TextBlock)stats.Children[7]).Text = attack.ToString() + " (" + damageType.ToString() + ")";
                // Attack shows the number with the damage type's enum name, such as "3 (Magical)".
                // Magical damage shows N/A for attack power; otherwise the power is shown out of
                // 5.
                if (damageType == DamageType.Magical)
                {
                    ((TextBlock)stats.Children[8]).Text = "N/A";
                }
                else
                {
                    ((TextBlock)stats.Children[8]).Text = powerAttack.ToString() + "/" + 5.ToString();
                }
                // A mind of 0 shows None; otherwise the mind is shown out of 10.
                if (mind == 0)
                    ((TextBlock)stats.Children[9]).Text = "None";
                else
                    ((TextBlock)stats.Children[9]).Text = mind.ToString() + "/" + 10.ToString();

                ((TextBlock)stats.Children[10]).Text = defense.ToString();
                // A defense of 0 shows None for defense power even though the defense value itself
                // is still written; otherwise the power is shown out of 5.
                if (defense == 0)
                    ((TextBlock)stats.Children[11]).Text = "None";
                else
                {
                    ((TextBlock)stats.Children[11]).Text = powerDefense.ToString() + "/" + 5.ToString();
                }

                ((TextBlock)stats.Children[12]).Text = movement.ToString() + " squares";
                ((TextBlock)stats.Children[13]).Text = life.ToString() + " points";
#endregion
            }
            else
            {
                // Non-character objects reuse the general panel exactly as the GameObject overload
                // does, including collapsing an empty description.
                this.GeneralTooltipInfo.Visibility = Visibility.Visible;

                Grid grid = this.GeneralTooltipInfo.Children[0] as Grid;

                TextBlock tr = this.GeneralTooltipInfo.Children[1] as TextBlock;

                TextBlock name = grid.Children[0] as TextBlock;
                Border border = grid.Children[1] as Border;

                name.Text = mapObject.DisplayName;
                if (image != null)
                    PresentatorHelpers.LoadImage((ImageBrush)border.Background, image);
                tr.Text = "\"" + mapObject.Description + "\"";

                if (mapObject.Description == null || mapObject.Description.Length == 0)
                    tr.Visibility = Visibility.Collapsed;
                else
                    tr.Visibility = Visibility.Visible;
            }
        }
    }
}
