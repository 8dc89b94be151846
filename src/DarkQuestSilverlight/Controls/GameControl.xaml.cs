#define XBOX360

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Security.Cryptography;
using System.Xml.Serialization;

#if SILVERLIGHT
using ai.pathfinder.demo.combat.graph;
#else
using Sce.PlayStation.Core.Graphics;
#endif

#if SILVERLIGHT
using ai.pathfinder.silverlight;
#else
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.HighLevel.UI;
#endif

using DarkQuestSilverlight;
#if !SILVERLIGHT
using System.Drawing;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;

#endif

namespace DarkQuestSilverlight.Controls
{
    public partial class GameControl : UserControl, IUpdateVisuals
    {
        #region interface elements
        internal System.Windows.Controls.Grid LayoutRoot;
        internal MapControl MapControl;
        internal System.Windows.Controls.Grid FadeinoutScreen;
        internal System.Windows.Controls.Grid CrystalBallScene;
        internal System.Windows.Controls.Image crystalWizardCGPhoto;
        internal System.Windows.Controls.Grid SkullRollGrid;
        internal System.Windows.Controls.Grid CrystalBallFadeEffectGrid;
        internal System.Windows.Controls.Image sphereBarbarian;
        internal System.Windows.Controls.Image sphereWizard;
        internal System.Windows.Controls.Image sphereRanger;
        internal System.Windows.Controls.Image sphereDwarf;
        internal System.Windows.Controls.Image SkullRollClosed;
        internal System.Windows.Controls.Image SkullRollOpen;
        internal System.Windows.Controls.Image SkullRollHighlight2;
        internal System.Windows.Controls.TextBlock SkullRollNumber;
        internal System.Windows.Controls.Border AzkalorSpeechBorderSummon;
        internal System.Windows.Controls.TextBlock AzkalorSpeechTextSummon;
        internal System.Windows.Controls.Grid NewInterfaceCanvas;
        internal System.Windows.Controls.Canvas MapInterfaceCanvas;
        internal System.Windows.Controls.Grid SkullTooltip;
        internal System.Windows.Controls.TextBlock SkullTooltipHeader;
        internal System.Windows.Controls.TextBlock SkullTooltipText;
        internal System.Windows.Controls.Image CancelTooltipButton;
        internal System.Windows.Controls.Grid GameInterfaceScreen;
        internal System.Windows.Controls.Border cutsceneBorder1;
        internal System.Windows.Controls.Border cutsceneBorder2;
        internal System.Windows.Controls.TextBlock TapToContinueText;
        internal System.Windows.Controls.Grid BottomInterfacePanel;
        internal System.Windows.Controls.Grid BottomGraphicsDefault;
        internal System.Windows.Controls.Image stoneHourglassBG;
        internal System.Windows.Controls.Image mainMenuInterfaceBigBar;
        internal System.Windows.Controls.Image mainMenuInterfaceBigBar_Copy;
        internal System.Windows.Controls.Image mainMenuInterfaceSkeleton;
        internal System.Windows.Controls.Image stoneHourglassTablet;
        internal System.Windows.Controls.Image stoneHourglass;
        internal System.Windows.Controls.Grid BeltIconsPanel;
        internal System.Windows.Controls.Border CancelActionButton;
        internal System.Windows.Controls.TextBlock GameHourglassTimeText;
        internal System.Windows.Controls.TextBlock gameGoldText;
        internal System.Windows.Controls.Border WhiteGloveHelper;
        internal System.Windows.Controls.Border DiceRollerBackdrop;
        internal System.Windows.Controls.TextBlock DiceRollerText;
        internal System.Windows.Controls.Border TutorialBox;
        internal System.Windows.Controls.TextBlock TutorialTitle;
        internal System.Windows.Controls.TextBlock TutorialHelpText;
        internal System.Windows.Controls.Grid ArrowHelper;
        internal System.Windows.Controls.Border OnlinePanel;
        internal System.Windows.Controls.StackPanel OnlinePanelInnerPanel;
        internal System.Windows.Controls.Border TooltipBackdrop_Copy;
        internal System.Windows.Controls.TextBlock TooltipHeader1;
        internal System.Windows.Controls.TextBlock TooltipHeader1_Copy;
        internal System.Windows.Controls.Border InventoryIcon42_Copy;
        internal System.Windows.Controls.Border TooltipBackdrop_Copy1;
        internal System.Windows.Controls.TextBlock TooltipHeader1_Copy1;
        internal System.Windows.Controls.Border EnemyTurnBackground;
        internal System.Windows.Controls.Image EnemyTurnBorder;
        internal System.Windows.Controls.Grid HowToPlayGrid;
        internal System.Windows.Controls.TextBlock HowToPlayTitle;
        internal System.Windows.Controls.TextBlock HowToPlayText;
        internal System.Windows.Controls.TextBlock CloseHowToPlayTextButton;
        internal System.Windows.Controls.Border alphaEdgeMonstersTurn;
        internal System.Windows.Controls.Border alphaDialogueScreen;
        internal System.Windows.Controls.Image AzkallorPortait;
        internal System.Windows.Controls.Grid TopLeftInterfaceInfoGrid;
        internal System.Windows.Controls.TextBlock ScoreTextHeader;
        internal System.Windows.Controls.TextBlock HighscoreText;
        internal System.Windows.Controls.TextBlock TotalHighscoreTextHeader;
        internal System.Windows.Controls.TextBlock TotalhighscoreText;
        internal System.Windows.Controls.Grid StarRewardGrid1;
        internal System.Windows.Controls.Grid StarRewardGrid2;
        internal System.Windows.Controls.Grid StarRewardGrid3;
        internal System.Windows.Controls.Image OpenEncyclopediaIcon;
        internal System.Windows.Controls.Image EncyclopediaArrow;
        internal System.Windows.Controls.TextBlock NewEntryEncyText;
        internal System.Windows.Controls.Grid ChatIcon;
        internal System.Windows.Controls.Border AzkalorSpeechBorder;
        internal System.Windows.Controls.TextBlock AzkalorSpeechText;
        internal System.Windows.Controls.Border QuestBorder;
        internal System.Windows.Controls.TextBlock QuestSpeech;
        internal System.Windows.Controls.Grid EncyclopediaGrid;
        internal System.Windows.Controls.Canvas StackedEncylcopediaCanvas;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy1;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy2;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy1;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy3;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy2;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy4;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy3;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy5;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy4;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy6;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy5;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy7;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy6;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy8;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy7;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy9;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy8;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy10;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy9;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy11;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy10;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy12;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy11;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy13;
        internal System.Windows.Controls.StackPanel StackedEncyGeneralInfo_Copy12;
        internal System.Windows.Controls.Grid EncyGeneralItem1_Copy14;
        internal System.Windows.Controls.Image CloseEncyclopediaButton;
        internal System.Windows.Controls.Border MultiplayerSpeechBorder;
        internal System.Windows.Controls.TextBlock MultiplayerSpeechText;
        internal System.Windows.Controls.Grid XboxContinue;
        internal System.Windows.Controls.TextBlock TapToContinueText_Copy;
        internal System.Windows.Controls.Grid UnlockCharacterIAPScreen;
        internal System.Windows.Controls.Grid UnlockIAPScreenInside;
        internal System.Windows.Controls.TextBlock UnlockIAPButton;
        internal System.Windows.Controls.TextBlock RestoreIAPButton;
        internal System.Windows.Controls.TextBlock CancelIAPButton;
        internal System.Windows.Controls.Border IAPCharacterVisual;
        internal System.Windows.Controls.TextBlock ProccessingIAPText;
        internal System.Windows.Controls.Grid MultiplayerTalkScreen;
        internal System.Windows.Controls.Canvas HeroTalkOutsideScreen;
        internal System.Windows.Controls.StackPanel MultiplayerSpeechPanel;
        internal System.Windows.Controls.TextBlock ChatEnterRightMessage;
        internal System.Windows.Controls.TextBlock ChatMessageUnderscore;
        internal System.Windows.Controls.Grid MapCanvas;
        internal System.Windows.Controls.Grid AdventureMoreInfo;
        internal System.Windows.Controls.Border NPCInteractBackdrop3;
        internal System.Windows.Controls.TextBlock ShopTitle3;
        internal System.Windows.Controls.TextBlock ShopDescription2;
        internal System.Windows.Controls.TextBlock ShopTitle1_Copy1;
        internal System.Windows.Controls.StackPanel MapAdventureOptions1;
        internal System.Windows.Controls.TextBlock ShopOption10;
        internal System.Windows.Controls.TextBlock ShopOption11;
        internal System.Windows.Controls.TextBlock ShopOption13;
        internal System.Windows.Controls.Grid PathToAdventure0;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy1;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy2;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy3;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy4;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy5;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy6;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy7;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy8;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy9;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy10;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy11;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy12;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy13;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy14;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy15;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy16;
        internal System.Windows.Controls.Grid PathToAdventure1;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy17;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy18;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy19;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy20;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy21;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy22;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy23;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy24;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy25;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy26;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy27;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy28;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy29;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy30;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy31;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy32;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy33;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy34;
        internal System.Windows.Controls.Grid PathToAdventure1_Copy;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy37;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy38;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy39;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy40;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy41;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy42;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy43;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy44;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy45;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy46;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy47;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy48;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy49;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy50;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy51;
        internal System.Windows.Controls.Grid PathToAdventure1_Copy1;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy35;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy36;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy52;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy53;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy54;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy55;
        internal System.Windows.Controls.Grid PathToAdventure1_Copy2;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy56;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy57;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy58;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy59;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy60;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy61;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy62;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy63;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy64;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy65;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy66;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy67;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2_Copy68;
        internal System.Windows.Controls.Grid MapPointsGrid;
        internal System.Windows.Controls.StackPanel MapVillagePanel;
        internal System.Windows.Shapes.Rectangle ReturnToVillage;
        internal System.Windows.Controls.StackPanel MapAdventure0;
        internal System.Windows.Shapes.Rectangle ReturnToVillage2;
        internal System.Windows.Controls.StackPanel MapAdventure1;
        internal System.Windows.Shapes.Rectangle ReturnToVillage1;
        internal System.Windows.Controls.StackPanel MapAdventure2;
        internal System.Windows.Shapes.Rectangle ReturnToVillage3;
        internal System.Windows.Controls.StackPanel MapAdventure3;
        internal System.Windows.Shapes.Rectangle ReturnToVillage4;
        internal System.Windows.Controls.StackPanel MapAdventure4;
        internal System.Windows.Shapes.Rectangle ReturnToVillage5;
        internal System.Windows.Controls.Grid VictoryScreen;
        internal System.Windows.Controls.Canvas VictoryCanvas;
        internal System.Windows.Controls.Grid VictoryScreenContents;
        internal System.Windows.Controls.Image VictoryDefeatButtonBackground2;
        internal System.Windows.Controls.TextBlock PlayAgainButton;
        internal System.Windows.Controls.TextBlock QuitToMenuButton;
        internal System.Windows.Controls.Image VictoryDefeatButtonBackground1;
        internal System.Windows.Controls.TextBlock TravelVillageTextButton;
        internal System.Windows.Controls.TextBlock ReplayLevelButton;
        internal System.Windows.Controls.TextBlock QuitToMenuButtonFromMultiplayer;
        internal System.Windows.Controls.Border Star3Full;
        internal System.Windows.Controls.Border Star1Full;
        internal System.Windows.Controls.Border Star2Full;
        internal System.Windows.Controls.Image VictoryImage;
        internal System.Windows.Controls.Image DefeatImage;
        internal System.Windows.Controls.Grid CharacterSelectScreen;
        internal System.Windows.Controls.Grid CharacterSelectInner;
        internal System.Windows.Controls.TextBlock SelectHeroButton;
        internal System.Windows.Controls.TextBlock ChooseYourHeroText;
        internal System.Windows.Controls.StackPanel MultiplayerHeroPanel;
        internal System.Windows.Controls.StackPanel AttackPanel;
        internal System.Windows.Controls.StackPanel AccurancyPanel;
        internal System.Windows.Controls.StackPanel HealthPanel;
        internal System.Windows.Controls.StackPanel MagicResistPanel;
        internal System.Windows.Controls.StackPanel MovementPanel;
        internal System.Windows.Controls.StackPanel DefencePanel;
        internal System.Windows.Controls.StackPanel ToDefendPanel;
        internal System.Windows.Controls.TextBlock AlreadySelectedText;
        internal System.Windows.Controls.Grid OnlineConnectionStatusScreen;
        internal System.Windows.Controls.TextBlock ConnectionMessageButton;
        internal System.Windows.Controls.TextBlock ConnectionMessageStatus;
        #endregion

        public bool IsSelectingSpellTarget = false;
        public ItemHolder SpellLookingForTarget = null;
        bool IsDragingAndDroping = false;
        int LastTurnDetected = 1;

        System.Windows.Controls.Point MousePosition;

        string SelectedAdventure   =   "";
        Border DragAndDropPickupBorder = null;

#if SILVERLIGHT
        public void UpdateVisuals()
        {
            
        }
#endif

        string InterfaceInteractGroup = "None", InterfaceInteractGroupPrevious = "None";


        MapArea LastArea;
        public GridCell LastPathStart;
        public GridCell LastPathEnd;



        public bool IsEncyclopediaAnimating = false;
        public float EnemyTurnBorderLerp = 0;
        #region Encyclopedia
        bool IsEncyclopediaScrolling = false; 
        float LastScrollValueHeight = 0;
        float MaxScrollHeight = 0;

        bool IsEncylcopediaButtonDown = false;
        bool HasScrolledSinceButtonWentDown = false;
        #endregion

        #region dot path
        GridCell DotPathStartPoint = new GridCell();
        public GridCell DotPathEndPoint = new GridCell();
        MapObject DotPathTraveller = null;
        #endregion

        #region tooltip
        UIElement SelectedTooltipElement;
        ItemHolder SelectedTooltipItem = null;
        #endregion

        #region subtitles screen
        /// <summary>
        /// Simple reference for when the subitle screen animation has ended
        /// </summary>
        bool IsQuestingVisible = false;

        /// <summary>
        /// How long have we been on the quesitng screen for?
        /// </summary>
        float QuestTimerVisible = 0;
        #endregion
        #region tooltip show duration counter
        float TooltipDelayShowCounter = 0;
        #endregion

        #region tutorial messages
        bool ElixirTooltipShown = false, EquipmentTooltipShown = false, CharacterSheetTooltipShown = false,
            DisarmTrapShown = false;

        bool DetectTrapsShown = false;

        #endregion

        #region OnlinePlayerActiveUnitVisibility
        bool HasTriggerredClickHourglass = false;

        bool IsSignalingActive = false;
        MapObject LastSignaledActiveObject = null;

        //visibility fade alpha renderings
        float ActiveUnitAlphaAnimation = 0, ActiveUnitAlphaAnimationSpeed = 1;
        float SkullAlphaAnimation = 0, SkullAlphaAnimationSpeed = 1;
        float MonsterTurnAlphaAnimation = 0, MonsterTurnAlphaAnimationSpeed = 1;
        float HourglassAlphaAnimation = 0, HourglassAlphaAnimationSpeed = 1;
        #endregion

        #region Scrolling Tutorial Arrow
        float LerpFactorForScrollingTutorial = 0, LerpFactorCooldownForScrollingTutorial = 0;
        #endregion

        #region Misc
        float LastDiceRollTextUpdate = 0;
        #endregion



#region movement along paths

        /// <summary>
        /// For eliminating the amount of consectuive time code is checked to see if the current top object is walking when
        /// it's not really at all and therefore wasting time even though the game is very fast anyway.. This helps minimize that
        /// </summary>
        MapObject LastMapObjectCheckForWalking = null;

        /// <summary>
        /// The last grid cell checked for walking movement as if the grid cell is the same then there's
        /// no point in even checking for walking at all. Past 60 FPS this can get pretty spammy
        /// </summary>
        GridCell LastGridCellCheckedForWalking = new GridCell();

        /// <summary>
        /// How many times has the last count of movementtiles been equal to zero.. 
        /// this is used a salvation to check if a walk process has ended
        /// </summary>
        int LastMovementPathCountForWalking = 0;
#endregion

    }
}
