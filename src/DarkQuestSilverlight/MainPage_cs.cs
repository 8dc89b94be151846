namespace DarkQuestSilverlight
{
    public partial class MainPage
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Grid MasterGrid;
        internal DarkQuestSilverlight.Controls.GameControl GameControl;
        internal DarkQuestSilverlight.Controls.EditorControl EditorControl;
        internal DarkQuestSilverlight.Controls.CutsceneControl CutsceneControl;
        internal DarkQuestSilverlight.Controls.MainMenu MainMenuControl;
        internal System.Windows.Controls.Grid wizardPauseGrid;
        internal System.Windows.Controls.Border MainMenuButton;
        internal System.Windows.Controls.Grid pauseGrid;
        internal System.Windows.Controls.Grid pauseGameBorder;
        internal System.Windows.Controls.Border soundOnButton;
        internal System.Windows.Controls.Border musicOnButton;
        internal System.Windows.Controls.Border lastCheckpointButton;
        internal System.Windows.Controls.Border quitToMenuButton;
        internal System.Windows.Controls.Border openEncyclopediaFromOptionsButton;
        internal System.Windows.Controls.Border resumeGameButton;
        internal System.Windows.Controls.Grid lettersPauseGameBorder;
        internal System.Windows.Controls.TextBlock menuOptionSound;
        internal System.Windows.Controls.TextBlock menuOptionMusic;
        internal System.Windows.Controls.TextBlock menuOptionCamera;
        internal System.Windows.Controls.TextBlock menuOptionConfirmMoves;
        internal System.Windows.Controls.TextBlock menuOptionShowPathRadius;
        internal System.Windows.Controls.TextBlock menuOptionGameRules;
        internal System.Windows.Controls.TextBlock menuOptionRestart;
        internal System.Windows.Controls.TextBlock buyFullVersionOptionMenu;
        internal System.Windows.Controls.TextBlock menuOptionQuit;
        internal System.Windows.Controls.TextBlock menuOptionContinue;
        internal System.Windows.Controls.Grid BlackScreen;
        internal System.Windows.Controls.Grid ScreenWipeEffect;
        internal System.Windows.Controls.Grid LoadingScreen;
        internal System.Windows.Controls.Image BackgroundCGLoading;
        internal System.Windows.Controls.TextBlock LoadingText;
        internal System.Windows.Controls.Grid Tooltip;
        internal System.Windows.Controls.Grid TooltipBackgroundGrid;
        internal System.Windows.Controls.StackPanel CharacterTooltipInfo;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy;
        internal System.Windows.Controls.StackPanel GeneralTooltipInfo;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy1;
        internal System.Windows.Controls.Grid XboxGoBack;
        internal System.Windows.Controls.TextBlock TapToContinueText_Copy;

        private bool _contentLoaded;

        /// <summary>
        /// Loads the XAML layout once and binds each named element to its field, as GameControl does.
        /// FindName searches this control first, then its children depth-first, so a name repeated in
        /// a nested control resolves to the first one in tree order.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/DarkQuestSilverlight;component/MainPage.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.MasterGrid = ((System.Windows.Controls.Grid)(this.FindName("MasterGrid")));
            this.GameControl = ((DarkQuestSilverlight.Controls.GameControl)(this.FindName("GameControl")));
            this.EditorControl = ((DarkQuestSilverlight.Controls.EditorControl)(this.FindName("EditorControl")));
            this.CutsceneControl = ((DarkQuestSilverlight.Controls.CutsceneControl)(this.FindName("CutsceneControl")));
            this.MainMenuControl = ((DarkQuestSilverlight.Controls.MainMenu)(this.FindName("MainMenuControl")));
            this.wizardPauseGrid = ((System.Windows.Controls.Grid)(this.FindName("wizardPauseGrid")));
            this.MainMenuButton = ((System.Windows.Controls.Border)(this.FindName("MainMenuButton")));
            this.pauseGrid = ((System.Windows.Controls.Grid)(this.FindName("pauseGrid")));
            this.pauseGameBorder = ((System.Windows.Controls.Grid)(this.FindName("pauseGameBorder")));
            this.soundOnButton = ((System.Windows.Controls.Border)(this.FindName("soundOnButton")));
            this.musicOnButton = ((System.Windows.Controls.Border)(this.FindName("musicOnButton")));
            this.lastCheckpointButton = ((System.Windows.Controls.Border)(this.FindName("lastCheckpointButton")));
            this.quitToMenuButton = ((System.Windows.Controls.Border)(this.FindName("quitToMenuButton")));
            this.openEncyclopediaFromOptionsButton = ((System.Windows.Controls.Border)(this.FindName("openEncyclopediaFromOptionsButton")));
            this.resumeGameButton = ((System.Windows.Controls.Border)(this.FindName("resumeGameButton")));
            this.lettersPauseGameBorder = ((System.Windows.Controls.Grid)(this.FindName("lettersPauseGameBorder")));
            this.menuOptionSound = ((System.Windows.Controls.TextBlock)(this.FindName("menuOptionSound")));
            this.menuOptionMusic = ((System.Windows.Controls.TextBlock)(this.FindName("menuOptionMusic")));
            this.menuOptionCamera = ((System.Windows.Controls.TextBlock)(this.FindName("menuOptionCamera")));
            this.menuOptionConfirmMoves = ((System.Windows.Controls.TextBlock)(this.FindName("menuOptionConfirmMoves")));
            this.menuOptionShowPathRadius = ((System.Windows.Controls.TextBlock)(this.FindName("menuOptionShowPathRadius")));
            this.menuOptionGameRules = ((System.Windows.Controls.TextBlock)(this.FindName("menuOptionGameRules")));
            this.menuOptionRestart = ((System.Windows.Controls.TextBlock)(this.FindName("menuOptionRestart")));
            this.buyFullVersionOptionMenu = ((System.Windows.Controls.TextBlock)(this.FindName("buyFullVersionOptionMenu")));
            this.menuOptionQuit = ((System.Windows.Controls.TextBlock)(this.FindName("menuOptionQuit")));
            this.menuOptionContinue = ((System.Windows.Controls.TextBlock)(this.FindName("menuOptionContinue")));
            this.BlackScreen = ((System.Windows.Controls.Grid)(this.FindName("BlackScreen")));
            this.ScreenWipeEffect = ((System.Windows.Controls.Grid)(this.FindName("ScreenWipeEffect")));
            this.LoadingScreen = ((System.Windows.Controls.Grid)(this.FindName("LoadingScreen")));
            this.BackgroundCGLoading = ((System.Windows.Controls.Image)(this.FindName("BackgroundCGLoading")));
            this.LoadingText = ((System.Windows.Controls.TextBlock)(this.FindName("LoadingText")));
            this.Tooltip = ((System.Windows.Controls.Grid)(this.FindName("Tooltip")));
            this.TooltipBackgroundGrid = ((System.Windows.Controls.Grid)(this.FindName("TooltipBackgroundGrid")));
            this.CharacterTooltipInfo = ((System.Windows.Controls.StackPanel)(this.FindName("CharacterTooltipInfo")));
            this.EncyGeneralItem1_Copy = ((System.Windows.Controls.Grid)(this.FindName("EncyGeneralItem1_Copy")));
            this.GeneralTooltipInfo = ((System.Windows.Controls.StackPanel)(this.FindName("GeneralTooltipInfo")));
            this.EncyGeneralItem1_Copy1 = ((System.Windows.Controls.Grid)(this.FindName("EncyGeneralItem1_Copy1")));
            this.XboxGoBack = ((System.Windows.Controls.Grid)(this.FindName("XboxGoBack")));
            this.TapToContinueText_Copy = ((System.Windows.Controls.TextBlock)(this.FindName("TapToContinueText_Copy")));
        }
    }
}
