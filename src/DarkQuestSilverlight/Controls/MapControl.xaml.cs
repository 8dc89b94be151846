/*
 * Runs the map view: it holds layered canvases, pooled overlay presentators, and the scroll offset
 * that places the whole map on screen. The constructor maps named canvases into CanvasLayers and
 * preloads textures, then calls LoadSettings to size everything for the hardware.
 * OnMapAreaActivated rebuilds QuadTreePresentation and creates a presentator for each map object
 * through OnCreateMapObject. Mouse handlers update MouseGridPosition and drag MapScrolling;
 * CenterToObject and ScrollAmountdistance move it directly or start a camera blend, and
 * EnsureOutofBounds clamps it. UpdateVisuals runs each frame: it advances the camera blend and the
 * scale and alpha signals, then culls and updates presentators, unit interfaces, projectiles and
 * floating text. It dereferences LastMapUpdated, so that field must be set before the first frame.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Color = System.Windows.Controls.Color;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using DarkQuestSilverlight;
using XNAClient;
using CyroRix;

namespace DarkQuestSilverlight.Controls
{
	public partial class MapControl : UserControl
    {
        const int FogBorderRadius = 5;
        /// <summary>
        /// Replaced by a new instance on every OnMapAreaActivated, so presentators added to an
        /// earlier instance are no longer culled, updated or reordered through this field.
        /// </summary>
        public QuadTreePresentationList QuadTreePresentation = new QuadTreePresentationList();
        /// <summary>
        /// Indexed by casting a LayerAtlasId to int; only the thirteen slots assigned in the
        /// constructor hold a canvas, and the other entries of the 20 stay null.
        /// </summary>
        public Canvas[] CanvasLayers = new Canvas[20];
        /// <summary>
        /// Each entry pulses one map object's presentator scale; UpdateVisuals advances the entries
        /// and removes each one once its scale has returned to 1.0.
        /// </summary>
        public List<ScaleSignalData> ScaleSignalAnimators = new List<ScaleSignalData>();
        /// <summary>
        /// Each entry runs an opacity blink on one map object; UpdateVisuals advances it and
        /// removes it after its seventh leg, clearing the object's OpacityAnimation.
        /// </summary>
        public List<AlphaSignalData> AlphaSignalAnimators = new List<AlphaSignalData>();
        /// <summary>
        /// Text blocks move from AnimatedTextEffectsPool into this list in PlayNewTextEffect and
        /// move back in UpdateTextEffects once their opacity reaches zero.
        /// </summary>
        List<TextBlock> AnimatedTextEffectsPlaying = new List<TextBlock>();
        /// <summary>
        /// Filled with 20 text blocks in the constructor, so at most 20 text effects can play at
        /// once; further requests are dropped while the pool is empty.
        /// </summary>
        List<TextBlock> AnimatedTextEffectsPool = new List<TextBlock>();
        /// <summary>
        /// Keyed by map object; each value canvas carries the same map object in its Tag, which
        /// UpdateInterfaces reads to decide whether to keep the entry.
        /// </summary>
        public Dictionary<MapObject, Canvas> UnitInterfaceActivePool = new Dictionary<MapObject, Canvas>(1000);
        /// <summary>
        /// Holds the sixteen borders named PathEngineVisual0 to PathEngineVisual15, in index order,
        /// all collapsed at construction.
        /// </summary>
        public List<Border> PathEngineVisuals = new List<Border>();
        /// <summary>
        /// The three 150-slot arrays are fully populated in the constructor, each slot one grid
        /// cell in size, and LoadSettings resizes them when the grid size changes.
        /// </summary>
        public MapobjectPresentator[] MovementDotOverlays = new MapobjectPresentator[150];
        public MapobjectPresentator[] MovementOverlays = new MapobjectPresentator[150];
        public MapobjectPresentator[] SpellOverlays = new MapobjectPresentator[150];
        /// <summary>
        /// Four quadrants of the shared path-dot texture, each spanning half the width and half the
        /// height in 0..1 texture coordinates.
        /// </summary>
        public TextureCoordinate[] MovementOverlayTextureCoordinates = new TextureCoordinate[4];

        /// <summary>
        /// Toggled on by a right press and cleared by a right release; while set, mouse moves drag
        /// the map.
        /// </summary>
        private bool IsRightButtonDown = false;
        public bool IsLeftButtonDown = false;
        /// <summary>
        /// Pointer position at the left press; MapControl_MouseMove compares against it to detect a
        /// drag of more than 15 pixels on either axis.
        /// </summary>
        public Point LeftButtonDownPosition = new Point();

        /// <summary>
        /// Left and top offset applied to LayerContainer. Values are usually zero or negative:
        /// moving the view right or down over the map makes them more negative, and
        /// EnsureOutofBounds keeps them inside the map area plus a five-cell margin.
        /// </summary>
        public Vector2 MapScrolling = new Vector2(0, 0);
        /// <summary>
        /// Pointer position from the previous mouse move, already multiplied by ScaleFactorReverse;
        /// the difference to the current position is the drag delta added to MapScrolling.
        /// </summary>
        private Vector2 ScrollingMeasure = new Vector2(0, 0);

        public GridCell MouseGridPosition = new GridCell(0, 0);

        private int LastFogMapWidth;
        private int LastFogMapHeight;

        public bool IsShowingAllUnitInfo = false;

        /// <summary>
        /// Both vectors are refreshed from LastMapUpdated at each UpdateVisuals.
        /// </summary>
        private Vector2 MapLocation;
        private Vector2 MapDimensions;

        /// <summary>
        /// Its LerpValue, running from 0 to 1, interpolates MapScrolling between the blend start
        /// and end points during a camera blend.
        /// </summary>
        public CyroRix.SmoothSinusAnimator CameraSinusAnimator = new CyroRix.SmoothSinusAnimator();

        /// <summary>
        /// UpdateVisuals reads this without a null check, while EnsureOutofBounds skips clamping
        /// while it is null.
        /// </summary>
        public MapArea LastMapUpdated;

        public UIElement HighlightedElement;
        /// <summary>
        /// Becomes true once the pointer moves more than 15 pixels on either axis from
        /// LeftButtonDownPosition with the left button held; from then on, mouse moves scroll the
        /// map.
        /// </summary>
        public bool HasMouseMovedWhileLeftButtonDown = false;

        /// <summary>
        /// Both presentators are created once in the constructor, added to the Effects draw layer
        /// of every new quad tree, and hidden at the start of each frame's object update.
        /// </summary>
        public MapobjectPresentator DeathCheatPresentator;
        public MapobjectPresentator MagicResistPresentator;

        public object MovementOverlayTextures;
        public object SpellOverlayTextures;
        public object MovementDotOverlayGreenDotTexture;
        public object MovementDotOverlayGreenXTexture;
        public object MovementDotOverlayRedDotTexture;
        public object MovementDotOverlayRedXTexture;

        public object ShieldWithArrowTexture;
        public object ShieldNormalTexture;      

        public bool IsMultipleTouch = false;
        
        /// <summary>
        /// Scroll values at the start and end of a camera blend; UpdateVisuals interpolates between
        /// them.
        /// </summary>
        Vector2 CameraStartBlendPoint;
        Vector2 CameraStartEndPoint;
        public GridCell CameraEndCell;
        /// <summary>
        /// True while a blend from CenterToObject or ScrollAmountdistance is running; UpdateVisuals
        /// clears it when the animator's LerpValue reaches 1.
        /// </summary>
        public bool CameraIsBlending = false;
        /// <summary>
        /// Multiplies the animator's LerpValue each frame; the shown code only ever sets it to 1.0,
        /// which leaves the value unchanged.
        /// </summary>
        float CameraBlendSpeed = 0;
        float CameraBlendDistance = 0;
        float CameraDistanceTraveled = 0;

        /// <summary>
        /// Target scroll, truncated to whole pixels, kept when CenterToObject starts a fade instead
        /// of moving the view for a long jump.
        /// </summary>
        public Vector2 SavedMapCenter;


        public MapControl()
        {
            // Must run first, because every named element used below, such as FloorLayer,
            // UnitInterfaces and LayoutRoot, comes from the XAML.
            InitializeComponent();

            // Maps each named XAML canvas to its layer id, so code that works by layer index can
            // reach the matching canvas.
            CanvasLayers[(int)LayerAtlasId.Floors] = this.FloorLayer;
            CanvasLayers[(int)LayerAtlasId.Enviroment] = this.GroundDebrisLayer;
            CanvasLayers[(int)LayerAtlasId.Floors_Atlas] = this.FloorAtlasLayer;
            CanvasLayers[(int)LayerAtlasId.Special] = this.SpecialLayer;
            CanvasLayers[(int)LayerAtlasId.Units] = this.UnitsLayer;
            CanvasLayers[(int)LayerAtlasId.Loot] = this.LootLayer;
            CanvasLayers[(int)LayerAtlasId.LootGold] = this.LootGoldLayer;
            CanvasLayers[(int)LayerAtlasId.Edit] = this.EditLayer;
            CanvasLayers[(int)LayerAtlasId.Fog] = this.FogLayer;
            CanvasLayers[(int)LayerAtlasId.Effects] = this.EffectsLayer;
            CanvasLayers[(int)LayerAtlasId.Walls] = this.WallLayer;
            CanvasLayers[(int)LayerAtlasId.SpecialAfter] = this.SpecialAfterUnits;
            CanvasLayers[(int)LayerAtlasId.SpecialBehind] = this.SpecialBeforeUnits;

            // Preload presentators
            PresentatorHelpers.LoadTexture("../Content/Effects/spellBolt.png");
            // The returned references of these two loads are not kept, unlike the two shield
            // textures below, which are stored in fields.
            PresentatorHelpers.LoadTexture("../Content/Icons/arrowNormal.png");
            ShieldWithArrowTexture = PresentatorHelpers.LoadTexture("../Content/Images/Weapons/shield2(2).png");
            ShieldNormalTexture = PresentatorHelpers.LoadTexture("../Content/Images/weaponMonsterShield.png");

            MapObject mapObject;
            // Creates throwaway map objects from templates at cell (0,0) with a null second
            // argument so that their textures get loaded; each object is overwritten by the next
            // and is not kept.
            mapObject = AppSupportFunctions.CreateMapObjectFromTemplate("GoldCoins", null, new GridCell(0, 0));
            PresentatorHelpers.LoadTexturesForMapobject(mapObject);

            mapObject = AppSupportFunctions.CreateMapObjectFromTemplate("PotionLifeDeath", null, new GridCell(0, 0));
            PresentatorHelpers.LoadTexturesForMapobject(mapObject);

            mapObject = AppSupportFunctions.CreateMapObjectFromTemplate("FortuneTeller", null, new GridCell(0, 0));
            PresentatorHelpers.LoadTexturesForMapobject(mapObject);

            mapObject = AppSupportFunctions.CreateMapObjectFromTemplate("GolumnGold", null, new GridCell(0, 0));
            PresentatorHelpers.LoadTexturesForMapobject(mapObject);

            mapObject = AppSupportFunctions.CreateMapObjectFromTemplate("FoolGold", null, new GridCell(0, 0));
            PresentatorHelpers.LoadTexturesForMapobject(mapObject);

            mapObject = AppSupportFunctions.CreateMapObjectFromTemplate("AzkallorGratitudePickup", null, new GridCell(0, 0));
            PresentatorHelpers.LoadTexturesForMapobject(mapObject);

            mapObject = AppSupportFunctions.CreateMapObjectFromTemplate("ElixirOfLife", null, new GridCell(0, 0));
            PresentatorHelpers.LoadTexturesForMapobject(mapObject);

            mapObject = AppSupportFunctions.CreateMapObjectFromTemplate("Skeleton", null, new GridCell(0, 0));
            PresentatorHelpers.LoadTexturesForMapobject(mapObject);

            // Movement Overlay
            MovementOverlayTextures = PresentatorHelpers.LoadTexture("..\\Content\\Images\\pathDotsShared.png");
            SpellOverlayTextures = PresentatorHelpers.LoadTexture("..\\Content\\Images\\spellDotsShared.png");
            MovementDotOverlayGreenDotTexture = PresentatorHelpers.LoadTexture("..\\Content\\Images\\pathDotGreen.png");
            MovementDotOverlayGreenXTexture = PresentatorHelpers.LoadTexture("..\\Content\\Images\\pathGreenX.png");
            MovementDotOverlayRedDotTexture = PresentatorHelpers.LoadTexture("..\\Content\\Images\\pathDot.png");
            MovementDotOverlayRedXTexture = PresentatorHelpers.LoadTexture("..\\Content\\Images\\pathRedX.png");

            // Entries 0 to 3 select, in order, the quadrants at (left, bottom), (right, top),
            // (left, top) and (right, bottom) of a two-by-two texture split.
            this.MovementOverlayTextureCoordinates[0] = new TextureCoordinate(0.0f, 0.5f, 0.5f, 1.0f);
            this.MovementOverlayTextureCoordinates[1] = new TextureCoordinate(0.5f, 0.0f, 1.0f, 0.5f);
            this.MovementOverlayTextureCoordinates[2] = new TextureCoordinate(0.0f, 0.0f, 0.5f, 0.5f);
            this.MovementOverlayTextureCoordinates[3] = new TextureCoordinate(0.5f, 0.5f, 1.0f, 1.0f);

            // DrawLayerAtlas is reached through the type name, so these assignments are shared by
            // every QuadTreePresentationList, including the ones OnMapAreaActivated builds later.
            QuadTreePresentationList.DrawLayerAtlas[3] = this.MovementOverlayTextures;
            QuadTreePresentationList.DrawLayerAtlas[4] = this.SpellOverlayTextures;
            QuadTreePresentationList.DrawLayerAtlas[(int)LayerAtlasId.Floors_Atlas] = PresentatorHelpers.LoadTexture("..\\Content\\Images\\Tilesets\\blueGrayDungeonTilesetFloor.png");
            QuadTreePresentationList.DrawLayerAtlas[(int)LayerAtlasId.Enviroment] = PresentatorHelpers.LoadTexture("..\\Content\\Images\\Enviroment\\debrisShared.png");
            QuadTreePresentationList.DrawLayerAtlas[(int)LayerAtlasId.Walls] = PresentatorHelpers.LoadTexture("..\\Content\\Images\\Tilesets\\blueGrayDungeonTilesetWalls.png");
            QuadTreePresentationList.DrawLayerAtlas[(int)LayerAtlasId.LootGold] = PresentatorHelpers.LoadTexture("..\\Content\\Images\\goldCoins.png");
            QuadTreePresentationList.DrawLayerAtlas[18] = Game1.WhiteTexture;

            // Created once here; OnMapAreaActivated adds these same instances to each new quad
            // tree's Effects layer.
            DeathCheatPresentator = new MapobjectPresentator();
            DeathCheatPresentator.TextureRef = PresentatorHelpers.LoadTexture("..\\Content\\Images\\Special\\reaper head.png");

            MagicResistPresentator = new MapobjectPresentator();
            MagicResistPresentator.TextureRef = PresentatorHelpers.LoadTexture("..\\Content\\Images\\Special\\sheld.png");

            // Movement overlay
            for (int i = 0; i < MovementDotOverlays.Length; i++)
            {
                // Every overlay slot starts one cell wide and one cell high and visible; the grid
                // size used here is the one in AppConstants before LoadSettings runs, and
                // LoadSettings resizes the slots afterwards.
                MovementDotOverlays[i] = new MapobjectPresentator();
                MovementDotOverlays[i].Width = AppConstants.GridWidth;
                MovementDotOverlays[i].Height = AppConstants.GridHeight;
                MovementDotOverlays[i].Visible = true;
            }

            for (int i = 0; i < MovementOverlays.Length; i++)
            {
                MovementOverlays[i] = new MapobjectPresentator();
                MovementOverlays[i].Width = AppConstants.GridWidth;
                MovementOverlays[i].Height = AppConstants.GridHeight;
                MovementOverlays[i].Visible = true;
            }

            for (int i = 0; i < SpellOverlays.Length; i++)
            {
                SpellOverlays[i] = new MapobjectPresentator();
                SpellOverlays[i].Width = AppConstants.GridWidth;
                SpellOverlays[i].Height = AppConstants.GridHeight;
                SpellOverlays[i].Visible = true;
            }
            
            

            // All unit interface canvases start collapsed; entries in UnitInterfaceActivePool are
            // the only ones meant to be shown.
            for (int i = 0; i < this.UnitInterfaces.Children.Count; i++)
            {
                this.UnitInterfaces.Children[i].Visibility = Visibility.Collapsed;
            }

            // The handlers attach to LayoutRoot, so pointer positions are read relative to it in
            // MapControl_MouseMove.
            LayoutRoot.MouseMove += new MouseEventHandler(MapControl_MouseMove);

            LayoutRoot.MouseRightButtonDown += new MouseButtonEventHandler(FloorLayer_MouseRightButtonDown);
            LayoutRoot.MouseRightButtonUp += new MouseButtonEventHandler(FloorLayer_MouseRightButtonUp);


            for (int i = 0; i < 16; i++)
            {
                // Expects elements named PathEngineVisual0 to PathEngineVisual15 in the XAML; list
                // index i matches the number in the name.
                PathEngineVisuals.Add((Border)this.FindName("PathEngineVisual" + i.ToString()));
                PathEngineVisuals[i].Visibility = Visibility.Collapsed;
            }

            for (int i = 0; i < 20; i++)
            {
                // Each pooled text block gets a gold colour, bold weight, drop shadow and centred
                // alignment once here; PlayNewTextEffect overwrites only the text, position,
                // opacity and size.
                TextBlock txt = new TextBlock();
                txt.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 200, 10));
                txt.FontWeight = FontWeights.Bold;
                txt.Text = "Test";
                txt.Effect = new DropShadowEffect();
                txt.TextAlignment = TextAlignment.Center;
                Canvas.SetLeft(txt, (3 * AppConstants.GridWidth));
                Canvas.SetTop(txt, 3 * AppConstants.GridHeight);
                AnimatedTextEffectsPool.Add(txt);
                txt.FontType = EngineFontType.TextEffect;
            }

            // Runs last because it resizes the overlays created above and scales the fonts of the
            // UnitInterfaces children in place.
            this.LoadSettings(AppData.SettingsId);
        }

        /// <summary>
        /// Sets global grid size and interface scale in AppConstants, then resizes dependent
        /// elements. Font sizes and MaxWidth are multiplied in place, so each further call scales
        /// them again on top of the previous result; a settings value with no case leaves the
        /// AppConstants values as they were.
        /// </summary>
        public void LoadSettings(HardwareSettings settings)
        {
            switch (settings)
            {
                case HardwareSettings.IPad:
                    // Grid 72 gives InterfaceScaleFactor 72/72 = 1.0 and an inverse of 1.0.
                    AppConstants.GridWidth = 72;
                    AppConstants.GridHeight = 72;

                    AppConstants.InterfaceScaleFactor = ((float)AppConstants.GridWidth) / 72.0f;
                    AppConstants.InverseInterfaceScaleFactor = 72.0f / ((float)AppConstants.GridWidth);


                    break;
                case HardwareSettings.IPhone:
                    AppConstants.GridWidth = 96;
                    AppConstants.GridHeight = 96;

                    // The factor is set directly rather than derived from GridWidth, so it differs
                    // from 96/72 ≈ 1.333; only this case also enlarges ArrowHelper1.
                    AppConstants.InterfaceScaleFactor = 1.1944444f;
                    AppConstants.InverseInterfaceScaleFactor = 1.0f / 1.1944444f;

                    ArrowHelper1.Width *= AppConstants.InterfaceScaleFactor;
                    ArrowHelper1.Height *= AppConstants.InterfaceScaleFactor;
                    break;
                case HardwareSettings.PC:
                case HardwareSettings.Xbox:

                    // PC and Xbox share grid 70, giving InterfaceScaleFactor 70/72 ≈ 0.9722 and an
                    // inverse of 72/70 ≈ 1.0286.
                    AppConstants.GridWidth = 70;
                    AppConstants.GridHeight = 70;

                    AppConstants.InterfaceScaleFactor = ((float)AppConstants.GridWidth) / 72.0f;
                    AppConstants.InverseInterfaceScaleFactor = 72.0f / ((float)AppConstants.GridWidth);
                    break;
            }

            // Captured after the switch so it reflects the newly chosen hardware.
            float scaleFactor = AppConstants.InterfaceScaleFactor;

            for (int i = 0; i < MovementDotOverlays.Length; i++)
            {
                MovementDotOverlays[i].Width = AppConstants.GridWidth;
                MovementDotOverlays[i].Height = AppConstants.GridHeight;
            }

            for (int i = 0; i < MovementOverlays.Length; i++)
            {
                MovementOverlays[i].Width = AppConstants.GridWidth;
                MovementOverlays[i].Height = AppConstants.GridHeight;
            }

            for (int i = 0; i < SpellOverlays.Length; i++)
            {
                SpellOverlays[i].Width = AppConstants.GridWidth;
                SpellOverlays[i].Height = AppConstants.GridHeight;
            }

            float fontScale = scaleFactor;
            // Example: on Xbox fontScale is 0.9722 × 1.2 ≈ 1.167; on iPhone it is 1.1944 × 1.2 ≈
            // 1.433; on PC it stays 0.9722.
            if (settings == HardwareSettings.Xbox || settings == HardwareSettings.IPhone)
                fontScale *= 1.2f;
            

            for (int i = 0; i < this.UnitInterfaces.Children.Count; i++)
            {
                // Each child of UnitInterfaces must be a Canvas whose first three children are
                // Borders, and the first two must hold a TextBlock; any other layout makes these
                // casts throw.
                Canvas background = (Canvas)UnitInterfaces.Children[i];
                Border nameBorder = (Border)background.Children[0];
                Border healthBorderText = (Border)background.Children[1];
                Border healthBorder = (Border)background.Children[2];
                
                ((TextBlock)nameBorder.Child).FontSize *= fontScale;
                ((TextBlock)healthBorderText.Child).FontSize *= fontScale;

                nameBorder.MaxWidth *= fontScale;
                healthBorderText.MaxWidth *= fontScale;
            }

            // Grid Highlight
            this.GridHighlight.Width = AppConstants.GridWidth * 1.2f;
            // The highlight is 1.2 cells square, for example 84 by 84 pixels at grid 70;
            // UpdateVisuals places it offset by 0.3 of a cell.
            this.GridHighlight.Height = AppConstants.GridHeight * 1.2f;

        }

        /// <summary>
        /// Flags every presentator in every draw layer as changed so it is redrawn with the current
        /// resolution; each layer list is assumed non-null once DrawLayers exists.
        /// </summary>
        public void FixResolutionAdjustment()
        {
            float WindowRatio = Application.Current.ScaleFactor;
            float BackBufferWidth = DarkQuestVITA.AppMain.BackBufferWidth;
            float BackBufferHeight = DarkQuestVITA.AppMain.BackBufferHeight;

            if (QuadTreePresentation != null && QuadTreePresentation.DrawLayers != null)
            {
                for (int layerId = 0; layerId < QuadTreePresentation.DrawLayers.Length; layerId++)
                {
                    for (int v = 0; v < QuadTreePresentation.DrawLayers[layerId].Count; v++)
                    {
                        MapobjectPresentator instance = QuadTreePresentation.DrawLayers[layerId][v];
                        instance.RenderingHasChanged = true;
                    }
                }
            }

        }

        /// <summary>
        /// Takes the last pooled text block, which removes from the end of the list without
        /// shifting; when the pool is empty the request is dropped silently.
        /// </summary>
        private void PlayNewTextEffect(string text, GridCell cell, int size)
        {
            float scaleFactor = AppConstants.InterfaceScaleFactor;
            if (AnimatedTextEffectsPool.Count == 0)
                return;

            TextBlock newEffect = AnimatedTextEffectsPool[AnimatedTextEffectsPool.Count - 1];
            AnimatedTextEffectsPool.RemoveAt(AnimatedTextEffectsPool.Count - 1);

            newEffect.Text = text;
            // Horizontal jitter lies in [-70, 70) pixels and vertical in [0, 30). Example: cell
            // (4,2) at grid 70 with random values 0.75 and 0.5 gives left 280 + 35 = 315 and top
            // 140 + 15 = 155.
            float addingX = (float)(AppHelpers.Random.NextDouble() * 2 - 1) * 70.0f;
            float addingY = (float)(AppHelpers.Random.NextDouble()) * 30.0f;
            Canvas.SetLeft(newEffect, (float)cell.X * AppConstants.GridWidth + addingX);
            Canvas.SetTop(newEffect, (float)cell.Y * AppConstants.GridHeight + addingY);


            newEffect.Opacity = 1;
            // Example: size 22 at scale 0.9722 gives a font size of about 21.4.
            newEffect.FontSize = size * scaleFactor;
            newEffect.Parent = TextEffectsInterface;
            // The block is added both to the playing list, which UpdateTextEffects animates, and
            // to TextEffectsInterface, where it is drawn.
            AnimatedTextEffectsPlaying.Add(newEffect);
            TextEffectsInterface.Children.Add(newEffect);
        }

        public void PlayNewTextEffect(string text, GridCell cell)
        {
            // 22 is the size used by callers that pass no size.
            int size = 22; // Standard
            PlayNewTextEffect(text, cell, size);
        }

        public void OnMapAreaActivated(MapArea mapArea)
        {
            // A fresh quad tree spans the area's own X, Y, Width and Height, so presentators from
            // the previous area are not carried over.
            this.QuadTreePresentation = new QuadTreePresentationList();
            this.QuadTreePresentation.Build(mapArea.X, mapArea.Y, mapArea.Width, mapArea.Height);
            this.QuadTreePresentation.DrawLayers[(int)LayerAtlasId.Effects].Add(DeathCheatPresentator);
            this.QuadTreePresentation.DrawLayers[(int)LayerAtlasId.Effects].Add(MagicResistPresentator);
            // Creates presentators for all objects first, so every non-skipped object has a
            // Presentator before the dead-character pass below reorders them.
            for (int i = 0; i < mapArea.MapObjects.Count; i++)
            {
                OnCreateMapObject(mapArea.MapObjects[i]);
            }

            for (int i = 0; i < mapArea.MapObjects.Count; i++)
            {
                if (mapArea.MapObjects[i].Type == MapObjectType.Character && mapArea.MapObjects[i].IsDead)
                {
                    // Goes through the singleton path to the map control, so it reorders within
                    // that control's QuadTreePresentation; this matches the tree built above only
                    // when this control is the one held there.
                    App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation.SetDrawOrderAs(mapArea.MapObjects[i].Presentator, true);
                }
            }
        }

        /// <summary>
        /// Builds the presentator for one map object, sizes it in pixels, attaches extra
        /// presentators to characters, and adds the main one to the current quad tree;
        /// QuadTreePresentation must already exist for the current area.
        /// </summary>
        public void OnCreateMapObject(MapObject mapObject)
        {
            // Ignore creations of editor only map objects when not in editor state
            if (mapObject.EditorOnly && AppData.State != AppState.Editor)
                return;

            MapobjectPresentator newPresentator = new MapobjectPresentator();
            mapObject.Presentator = newPresentator;
            newPresentator.Tag = mapObject;
            // Size is the default footprint in cells, overridden per axis by RenderSize when that
            // axis is positive. Example: Size (1,1) and RenderSize (2,0) at grid 70 give 140 by 70
            // pixels.
            float mapObjectWidth = mapObject.Size.X;
            float mapObjectHeight = mapObject.Size.Y;

            if (mapObject.RenderSize.X > 0)
                mapObjectWidth = mapObject.RenderSize.X;

            if (mapObject.RenderSize.Y > 0)
                mapObjectHeight = mapObject.RenderSize.Y;

            newPresentator.Width = AppConstants.GridWidth * mapObjectWidth;
            newPresentator.Height = AppConstants.GridHeight * mapObjectHeight;
            // New presentators start fully transparent.
            newPresentator.Opacity = 0.0f;
            mapObject.Initialized = true;

            // Spell icons
            float WindowRatio = Application.Current.ScaleFactor;
            float BackBufferWidth = DarkQuestVITA.AppMain.BackBufferWidth;
            float BackBufferHeight = DarkQuestVITA.AppMain.BackBufferHeight;
            if (mapObject.Type == MapObjectType.Character)
            {
                // Each character gets four spell icon presentators, each 0.3 of a cell, for
                // example 21 by 21 pixels at grid 70, all using the same icon texture at creation.
                mapObject.SpellIconPresentators = new MapobjectPresentator[4];
                for (int p = 0; p < mapObject.SpellIconPresentators.Length; p++)
                {
                    mapObject.SpellIconPresentators[p] = new MapobjectPresentator();
                    mapObject.SpellIconPresentators[p].TextureRef = PresentatorHelpers.LoadTexture("../Content/Icons/PotionInvulnerable.png");
                    mapObject.SpellIconPresentators[p].Width = AppConstants.GridWidth * 0.3f;
                    mapObject.SpellIconPresentators[p].Height = AppConstants.GridHeight * 0.3f;
                    mapObject.SpellIconPresentators[p].Visible = true;
                    mapObject.SpellIconPresentators[p].CalculateFinalDrawCoordinates(WindowRatio, BackBufferWidth, BackBufferHeight);
                    mapObject.SpellIconPresentators[p].RenderingHasChanged = true;
                }
            }

            // Healthbars
            if (mapObject.Type == MapObjectType.Character)
            {
                // The bar count is the Life attribute plus three; for Life 5 that makes 8
                // presentators. Index 0 is then restyled as a 50 by 12 black backing and the rest
                // stay 8 by 8 white squares, all multiplied by InterfaceScaleFactor.
                int maxHealth = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, mapObject) + 3;

                mapObject.HealthBarPresentators = new MapobjectPresentator[maxHealth];
                for (int p = 0; p < mapObject.HealthBarPresentators.Length; p++)
                {
                    mapObject.HealthBarPresentators[p] = new MapobjectPresentator();
                    mapObject.HealthBarPresentators[p].TextureRef = Game1.WhiteTexture;
                    mapObject.HealthBarPresentators[p].Width = 8.0f * AppConstants.InterfaceScaleFactor;
                    mapObject.HealthBarPresentators[p].Height = 8.0f * AppConstants.InterfaceScaleFactor;
                    mapObject.HealthBarPresentators[p].Visible = true;
                    mapObject.HealthBarPresentators[p].CalculateFinalDrawCoordinates(WindowRatio, BackBufferWidth, BackBufferHeight);
                    mapObject.HealthBarPresentators[p].RenderingHasChanged = true;
                }

                mapObject.HealthBarPresentators[0].Width = 50.0f * AppConstants.InterfaceScaleFactor;
                mapObject.HealthBarPresentators[0].Height = 12.0f * AppConstants.InterfaceScaleFactor;
                mapObject.HealthBarPresentators[0].Color = Color.FromArgb(255, 0, 0, 0);
            }

            // Weapons
            if (mapObject.Type == MapObjectType.Character && mapObject.PrimaryWeaponPresentator == null)
            {
                mapObject.PrimaryWeaponPresentator = new MapobjectPresentator();
                mapObject.PrimaryWeaponPresentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.PrimaryWeapon);
                // Weapon sprites are two cells per unit of Size and rotate about their centre; for
                // Size (1,1) at grid 70 they are 140 by 140. Only the primary weapon starts
                // visible; the attack and shield sprites start hidden.
                mapObject.PrimaryWeaponPresentator.Width = AppConstants.GridWidth * 2 * mapObject.Size.X;
                mapObject.PrimaryWeaponPresentator.Height = AppConstants.GridHeight * 2 * mapObject.Size.Y;
                mapObject.PrimaryWeaponPresentator.Visible = true;
                mapObject.PrimaryWeaponPresentator.RotationCenterX = 0.5f;
                mapObject.PrimaryWeaponPresentator.RotationCenterY = 0.5f;
                mapObject.PrimaryWeaponPresentator.CalculateFinalDrawCoordinates(WindowRatio, BackBufferWidth, BackBufferHeight);
                mapObject.PrimaryWeaponPresentator.RenderingHasChanged = true;

                mapObject.PrimaryWeaponAttackPresentator = new MapobjectPresentator();
                mapObject.PrimaryWeaponAttackPresentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.PrimaryWeaponAttack);
                mapObject.PrimaryWeaponAttackPresentator.Width = AppConstants.GridWidth * 2 * mapObject.Size.X;
                mapObject.PrimaryWeaponAttackPresentator.Height = AppConstants.GridHeight * 2 * mapObject.Size.Y;
                mapObject.PrimaryWeaponAttackPresentator.Visible = false;
                mapObject.PrimaryWeaponAttackPresentator.RotationCenterX = 0.5f;
                mapObject.PrimaryWeaponAttackPresentator.RotationCenterY = 0.5f;
                mapObject.PrimaryWeaponAttackPresentator.CalculateFinalDrawCoordinates(WindowRatio, BackBufferWidth, BackBufferHeight);
                mapObject.PrimaryWeaponAttackPresentator.RenderingHasChanged = true;

                mapObject.PrimaryShieldPresentator = new MapobjectPresentator();
                mapObject.PrimaryShieldPresentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.PrimaryShield);
                mapObject.PrimaryShieldPresentator.Width = AppConstants.GridWidth * 2 * mapObject.Size.X;
                mapObject.PrimaryShieldPresentator.Height = AppConstants.GridHeight * 2 * mapObject.Size.Y;
                mapObject.PrimaryShieldPresentator.Visible = false;
                mapObject.PrimaryShieldPresentator.RotationCenterX = 0.5f;
                mapObject.PrimaryShieldPresentator.RotationCenterY = 0.5f;
                mapObject.PrimaryShieldPresentator.CalculateFinalDrawCoordinates(WindowRatio, BackBufferWidth, BackBufferHeight);
                mapObject.PrimaryShieldPresentator.RenderingHasChanged = true;
            }
            

            // Only the main presentator is added to the quad tree here; the spell icon, health bar
            // and weapon presentators are held on the map object instead.
            newPresentator.CalculateFinalDrawCoordinates(WindowRatio, BackBufferWidth, BackBufferHeight);
            newPresentator.RenderingHasChanged = true;
            QuadTreePresentation.Add(newPresentator);
        }

        void FloorLayer_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks the release as handled and always ends right-button dragging.
            e.Handled = true;
            IsRightButtonDown = false;
        }

        void FloorLayer_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While GameControl is visible, a right press only clears dragging and is left
            // unhandled, so right-drag scrolling never starts in that state.
            if (App.Singleton.MainPage.GameControl.Visibility == Visibility.Visible)
            {
                this.IsRightButtonDown = false;
                return;
            }
            e.Handled = true;
            // A press toggles the flag, so a second press without a release in between turns
            // dragging off again.
            if (IsRightButtonDown)
            {
                IsRightButtonDown = false;
            }
            else
            {
                IsRightButtonDown = true;
            }
        }

        /// <summary>
        /// Reports whether the hovered cell's screen position falls inside an edge margin of this
        /// control: within 0.1 of a cell from the left or top, half a cell from the right, or two
        /// cells from the bottom. At grid 70 those margins are 7, 7, 35 and 140 pixels.
        /// </summary>
        public bool IsMouseGridOutOfBounds()
        {
            float WindowRatio = Application.Current.ScaleFactorReverse;

            float viewScaleX = this.LayerContainer.Scale;
            float viewScaleY = this.LayerContainer.Scale;

            // Screen position in pixels
            Vector2 calculatedScreen = PresentatorHelpers.GetGridCellScreenCoordinates(this.MouseGridPosition);
            // Multiplies the cell's screen position by ScaleFactorReverse so it is in the same
            // units as ActualWidth and ActualHeight in the comparisons below.
            Vector2 calculatedScreenPixels = new Vector2(calculatedScreen.X, calculatedScreen.Y) * WindowRatio;

            if (calculatedScreenPixels.X <= AppConstants.GridWidth * 0.1f)
                return true;
            else if (calculatedScreenPixels.Y <= AppConstants.GridHeight * 0.1f)
                return true;
            else if (calculatedScreenPixels.X >= this.ActualWidth - AppConstants.GridWidth * 0.5f)
                return true;
            else if (calculatedScreenPixels.Y >= this.ActualHeight - AppConstants.GridHeight * 2)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Clamps MapScrolling so the view stays within the last updated map area plus a five-cell
        /// margin on every side, then reapplies it to LayerContainer; it does nothing in the
        /// editor, without a session, or before LastMapUpdated is set.
        /// </summary>
        public void EnsureOutofBounds()
        {
            if (AppData.State != AppState.Editor && AppData.Session != null && this.LastMapUpdated != null)
            {
                // Bounds are in scaled pixels. Example: X 0, Width 20, grid 70, scale 1 and a view
                // 800 wide give leftBound -350 and rightBound 25 × 70 - 800 = 950, so
                // MapScrolling.X must stay within [-950, 350].
                float leftBound = ((float)(this.LastMapUpdated.X - 5) * AppConstants.GridWidth) * this.LayerContainer.Scale;
                float topBound = ((float)(this.LastMapUpdated.Y - 5) * AppConstants.GridHeight) * this.LayerContainer.Scale;
                float rightBound = (this.LayerContainer.Scale * ((float)(this.LastMapUpdated.Width + this.LastMapUpdated.X + 5) * AppConstants.GridWidth)) - ((float)this.ActualWidth * ((float)Application.Current.ScaleFactorReverse));
                float bottomBound = (this.LayerContainer.Scale * ((float)(this.LastMapUpdated.Height + this.LastMapUpdated.Y + 5) * AppConstants.GridHeight)) - ((float)this.ActualHeight * ((float)Application.Current.ScaleFactorReverse));

                // Rounding to one decimal keeps tiny fractions from drag and blend steps out of
                // the stored offset.
                this.MapScrolling.X = (float)Math.Round(this.MapScrolling.X, 1);
                this.MapScrolling.Y = (float)Math.Round(this.MapScrolling.Y, 1);

                // The right and bottom checks run after the left and top ones, so when the area is
                // narrower than the view the right or bottom limit wins.
                if (this.MapScrolling.X > -leftBound)
                    this.MapScrolling.X = -leftBound;
                if (this.MapScrolling.Y > -topBound)
                    this.MapScrolling.Y = -topBound;
                if (this.MapScrolling.X < -rightBound)
                    this.MapScrolling.X = -rightBound;
                if (this.MapScrolling.Y < -bottomBound)
                    this.MapScrolling.Y = -bottomBound;

                Canvas.SetLeft(LayerContainer, this.MapScrolling.X);
                Canvas.SetTop(LayerContainer, this.MapScrolling.Y);
            }
        }

        /// <summary>
        /// Blocks scrolling while the pause grid or the enemy-turn banner is visible, or while the
        /// session is in the victory, game-over, time-up or any of the four Azkallor intervention
        /// states; with no session only the two visibility checks apply.
        /// </summary>
        public bool IsAllowedtoMapScroll()
        {
            if (App.Singleton.MainPage.pauseGrid.Visibility == Visibility.Visible)
                return false;
            if (App.Singleton.MainPage.GameControl.EnemyTurnBorder.Visibility == Visibility.Visible)
                return false;


            if (AppData.Session != null)
            {
                if (AppData.Session.State == InGameStateId.VictoryScreen)
                    return false;
                else if (AppData.Session.State == InGameStateId.DeathGameOver)
                    return false;
                else if (AppData.Session.State == InGameStateId.BeginDeathGameOver)
                    return false;
                else if (AppData.Session.State == InGameStateId.TimeIsUp)
                    return false;
                else if (
                    AppData.Session.State == InGameStateId.AzkallorIntervention ||
                    AppData.Session.State == InGameStateId.AzkallorInterventionFadeIn ||
                    AppData.Session.State == InGameStateId.AzkallorInterventionRollSkull ||
                    AppData.Session.State == InGameStateId.AzkallorInterventionRollSkullProccessingResults)
                {
                    return false;
                }
            }

            return true;
        }

        void MapControl_MouseMove(object sender, MouseEventArgs e)
        {
            // The drag threshold is 15 pixels per axis rather than a straight-line distance; a
            // move of 10 in X and 12 in Y does not count as a drag.
            Point mousePosiiton = e.GetPosition(this.LayoutRoot);
            float meassure = 15f;
            if (this.IsLeftButtonDown && 
                (Math.Abs(LeftButtonDownPosition.X - mousePosiiton.X) > meassure || 
                 Math.Abs(LeftButtonDownPosition.Y - mousePosiiton.Y) > meassure))
            {
                this.HasMouseMovedWhileLeftButtonDown = true;
            }

            float WindowRatio = Application.Current.ScaleFactorReverse;

            float viewScaleX = this.LayerContainer.Scale;
            float viewScaleY = this.LayerContainer.Scale;

            // The pointer is converted by ScaleFactorReverse before it is turned into a grid cell
            // and used as a drag position.
            Vector2 MousePosition = new Vector2((float)mousePosiiton.X, (float)mousePosiiton.Y) * WindowRatio;
            // The hovered cell is updated before the scroll permission check, so hover tracking
            // continues while scrolling is blocked.
            this.MouseGridPosition = AppHelpers.FindMapGridpointFromMouse(MousePosition, this.MapScrolling, new Vector2(viewScaleX, viewScaleY));

            bool isShowingDialogue = false;
            if (AppData.Session != null && AppData.Session.State == InGameStateId.Dialogue)
                isShowingDialogue = true;

            // This early return also skips the ScrollingMeasure update, so the first drag delta
            // after scrolling is allowed again is measured from the last position recorded while
            // it was allowed.
            if (!IsAllowedtoMapScroll())
                return; // Return if not allowed to scroll

            // Dragging scrolls the map with the right button toggled on or after a left-button
            // drag passed the threshold, but not during dialogue or a multiple-touch gesture.
            if ((IsRightButtonDown || HasMouseMovedWhileLeftButtonDown) && !isShowingDialogue)
            {
                if (!IsMultipleTouch)
                {
                    // The map follows the pointer: from (100,200) to (130,190) adds (30,-10) to
                    // MapScrolling, each delta rounded to two decimals.
                    this.MapScrolling.X += (float)Math.Round(MousePosition.X - this.ScrollingMeasure.X, 2);
                    this.MapScrolling.Y += (float)Math.Round(MousePosition.Y - this.ScrollingMeasure.Y, 2);

                    if (AppData.Checkpoint != null)
                        AppData.Checkpoint.TutorialScrolled = true;
                }
            }

            // Clamping runs on every allowed move even without a drag, and ScrollingMeasure is
            // refreshed so each delta covers one move event only.
            this.EnsureOutofBounds();
            this.ScrollingMeasure = MousePosition;
            DebugText.Text = MouseGridPosition.ToString();
        }

        public void OnAppKeyDown(UnityEngine.KeyCode key)
        {
        }

        public void OnAppKeyUp(UnityEngine.KeyCode key)
        {
        }

        /// <summary>
        /// Chooses one visible object on the clicked tile by a fixed priority and queues a scale
        /// pulse on it. The heroPerformedClick argument must be non-null because its MapAreaRef is
        /// read before any check. Each pass below runs only while nothing has been chosen, skips
        /// hidden objects, and takes the first match in list order; a tile holding a live hero and
        /// a pickup chooses the pickup, because pickups are checked before heroes.
        /// </summary>
        public void CreateScaleSignalOnTiles(GridCell tileLocation, MapObject heroPerformedClick)
        {
            MapObject topMostObject = null;

            List<MapObject> mapObjects = AppSupportFunctions.TilesAt(tileLocation, heroPerformedClick.MapAreaRef);
            if (mapObjects == null)
                return;

            // Step 1: check if enemy char is on tile, then return only that as top most object
            if (topMostObject == null)
            {
                // Only a Goblin character that is not dead qualifies in this first pass; dead
                // goblins fall through to later passes.
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;

                    if (mapObjects[j].Type == MapObjectType.Character)
                    {
                        if (mapObjects[j].CharacterType == CharacterTypeId.Goblin)
                        {
                            if (!mapObjects[j].IsDead)
                            {
                                topMostObject = mapObjects[j];
                                break;
                            }
                        }
                    }
                }
            }

            // Step 2: check for pickup
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;

                    if (mapObjects[j].Type == MapObjectType.Pickup)
                    {
                        topMostObject = mapObjects[j];
                        break;
                    }
                }
            }

            // Step 2.2: check for pickups that are activated with a button or toggler instead of walking ontop of them
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;

                    if (mapObjects[j].Type == MapObjectType.ActivatePickup)
                    {
                        topMostObject = mapObjects[j];
                        break;
                    }
                }
            }

            // Step 2.3: check for teleporter
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;

                    if (mapObjects[j].Type == MapObjectType.Teleporter)
                    {
                        topMostObject = mapObjects[j];
                        break;
                    }
                }
            }

            // Step 2.5: check for searchable
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;

                    if (mapObjects[j].Type == MapObjectType.Searchable)
                    {
                        if (!mapObjects[j].HasSearched)
                        {
                            topMostObject = mapObjects[j];
                            break;
                        }
                    }
                }
            }

            // Step 2.5: check for Door object
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;

                    // Doors and chests share this pass, and only ones not yet open qualify.
                    if (mapObjects[j].Type == MapObjectType.Door || mapObjects[j].Type == MapObjectType.Chest)
                    {
                        if (!mapObjects[j].IsOpen)
                        {
                            topMostObject = mapObjects[j];
                            break;
                        }
                    }
                }
            }

            // Step 3: check for breakable treasure
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;

                    if (mapObjects[j].Type == MapObjectType.BreakableTreasure)
                    {
                        if (!mapObjects[j].IsBroken)
                        {
                            topMostObject = mapObjects[j];
                            break;
                        }
                    }
                }
            }

            // Step 3.5: check for trigger object
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;

                    if (mapObjects[j].Type == MapObjectType.Trigger)
                    {
                        if (!mapObjects[j].HasTriggered)
                        {
                            topMostObject = mapObjects[j];
                            break;
                        }
                    }
                }
            }

            // Step 3: check for trap
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;

                    if (mapObjects[j].Type == MapObjectType.Trap)
                    {
                        // Only traps whose IsDisarmed flag is set qualify in this pass.
                        if (mapObjects[j].IsDisarmed)
                        {
                            topMostObject = mapObjects[j];
                            break;
                        }
                    }
                }
            }

            // Step 8: check for stair object
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;
                    if (mapObjects[j].Type == MapObjectType.Stairs)
                    {
                        topMostObject = mapObjects[j];
                        break;
                    }
                }
            }

            // Step 7: check for teammate stats
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;
                    if (mapObjects[j].Type == MapObjectType.Character)
                    {
                        // A hero qualifies only while alive and still inside the dungeon.
                        if (mapObjects[j].CharacterType == CharacterTypeId.Hero && !mapObjects[j].IsDead && !mapObjects[j].IsExitedDungeon)
                        {
                            topMostObject = mapObjects[j];
                            break;
                        }
                    }
                }
            }

            // Step 9: check for item trigger
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;
                    if (mapObjects[j].Type == MapObjectType.ItemTrigger)
                    {
                        topMostObject = mapObjects[j];
                        break;
                    }
                }
            }

            
            // Step 11: check for wall object
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;

                    if (mapObjects[j].Type == MapObjectType.Wall)
                    {
                        topMostObject = mapObjects[j];
                        break;
                    }
                }
            }

            // Step 12: check for environment object
            if (topMostObject == null)
            {
                for (int j = 0; j < mapObjects.Count; j++)
                {
                    if (mapObjects[j].IsHidden)
                        continue;

                    if (mapObjects[j].Type == MapObjectType.Enviroment)
                    {
                        // The environment object with Id DungeonStairsEntrance is never chosen;
                        // the pass moves on to the next object.
                        if (mapObjects[j].Id == "DungeonStairsEntrance")
                            continue;

                        topMostObject = mapObjects[j];
                        break;
                    }
                }
            }

            if (topMostObject == null)
                return;

            // Reorder the top most object to draw before anythign else
            topMostObject.Presentator.DrawLayerRef.Remove(topMostObject.Presentator);
            topMostObject.Presentator.DrawLayerRef.Add(topMostObject.Presentator);

            // The pulse is queued on the map control reached through the singleton path, whose
            // UpdateVisuals animates it.
            App.Singleton.MainPage.GameControl.MapControl.ScaleSignalAnimators.Add(new ScaleSignalData { MapObject = topMostObject });
        }

        public void UpdateVisuals(float timeElapsed, float timeElapsedStart)
        {
            // The highlight sits 0.3 of a cell right and down from the cell's corner. Example:
            // cell (2,3) at grid 70 gives left 140 + 21 = 161 and top 210 + 21 = 231.
            Canvas.SetLeft(this.GridHighlight, ((float)MouseGridPosition.X * AppConstants.GridWidth) + AppConstants.GridWidth * 0.3f);
            Canvas.SetTop(this.GridHighlight, ((float)(MouseGridPosition.Y) * AppConstants.GridHeight) + AppConstants.GridHeight * 0.3f);

            // Centres the label horizontally over the hovered cell and places it just above: with
            // a label 110 wide at grid 70 and cell X 2, left is 140 - (110 - 70) / 2 = 120, and
            // top is the cell's top minus the label's height.
            Canvas.SetLeft(this.GridhightTextBorder, ((float)MouseGridPosition.X * AppConstants.GridWidth) - (this.GridhightTextBorder.ActualWidth - AppConstants.GridWidth) / 2);
            Canvas.SetTop(this.GridhightTextBorder, ((float)(MouseGridPosition.Y) * AppConstants.GridHeight) - (this.GridhightTextBorder.ActualHeight));

            
            // The current scroll is applied every frame, before the blend below may overwrite it
            // for this frame.
            Canvas.SetLeft(this.LayerContainer, this.MapScrolling.X);
            Canvas.SetTop(this.LayerContainer, this.MapScrolling.Y);

            // Update position movement towards the camera center
            if (this.CameraIsBlending)
            {
                // Advances the blend and interpolates from the start to the end scroll; clamping
                // runs every blended frame, so a target beyond the map's margin stops at the edge,
                // and the blend ends once LerpValue reaches 1.
                this.CameraSinusAnimator.Update(timeElapsed, timeElapsedStart);
                this.CameraSinusAnimator.LerpValue = this.CameraSinusAnimator.LerpValue * CameraBlendSpeed;
                this.MapScrolling.X = CyroRix.Helper.Lerp(this.CameraStartBlendPoint.X, this.CameraStartEndPoint.X, this.CameraSinusAnimator.LerpValue);
                this.MapScrolling.Y = CyroRix.Helper.Lerp(this.CameraStartBlendPoint.Y, this.CameraStartEndPoint.Y, this.CameraSinusAnimator.LerpValue);
                Canvas.SetLeft(this.LayerContainer, this.MapScrolling.X);
                Canvas.SetTop(this.LayerContainer, this.MapScrolling.Y);
                if (this.CameraSinusAnimator.LerpValue >= 1.0f)
                {
                    CameraIsBlending = false;
                }

                this.EnsureOutofBounds();
            }

            // Update scale signals
            List<ScaleSignalData> destroyData = new List<ScaleSignalData>();
            // Each pulse grows by 2 per unit of elapsed time up to 1.13, then shrinks back to 1.0
            // and is retired. Starting from 1.0 at 60 frames per second, each direction takes
            // about four frames.
            for (int i = 0; i < ScaleSignalAnimators.Count; i++)
            {
                float maxScale = 1.13f;
                if (ScaleSignalAnimators[i].IsScalingUp)
                {
                    ScaleSignalAnimators[i].Scale += timeElapsed * 2.0f;
                    if (ScaleSignalAnimators[i].Scale >= maxScale)
                    {
                        ScaleSignalAnimators[i].Scale = maxScale;
                        ScaleSignalAnimators[i].IsScalingUp = false;
                    }
                }
                else
                {
                    ScaleSignalAnimators[i].Scale -= timeElapsed * 2.0f;
                    if (ScaleSignalAnimators[i].Scale <= 1.0f)
                    {
                        ScaleSignalAnimators[i].Scale = 1.0f;
                        // Finished entries are collected and removed after the loop, so the
                        // indices stay valid while iterating; the final scale of 1.0 is still
                        // written to the presentator this frame.
                        destroyData.Add(ScaleSignalAnimators[i]);
                    }
                }

                // Handle the visual
                ScaleSignalAnimators[i].MapObject.Presentator.Scale = ScaleSignalAnimators[i].Scale;
                ScaleSignalAnimators[i].MapObject.Presentator.RenderingHasChanged = true;
            }

            for (int i = 0; i < destroyData.Count; i++)
            {
                ScaleSignalAnimators.Remove(destroyData[i]);
            }

            // Update alpha signals
            List<AlphaSignalData> destroyAlpha = new List<AlphaSignalData>();
            for (int i = 0; i < AlphaSignalAnimators.Count; i++)
            {
                AlphaSignalAnimators[i].Animator.Update(timeElapsed, timeElapsedStart);

                float newOpacity = 1.0f;

                // Cycles 0, 2 and 4 fade from 1.0 to 0.7 and cycles 1, 3 and 5 return to 1.0;
                // cycle 6 matches neither branch, so its leg holds opacity 1.0. The result is
                // three dips followed by one leg at full opacity.
                if (AlphaSignalAnimators[i].Cycle == 0 || AlphaSignalAnimators[i].Cycle == 2 || AlphaSignalAnimators[i].Cycle == 4)
                    newOpacity = CyroRix.Helper.Lerp(1.0f, 0.7f, AlphaSignalAnimators[i].Animator.LerpValue);
                else if (AlphaSignalAnimators[i].Cycle == 1 || AlphaSignalAnimators[i].Cycle == 3 || AlphaSignalAnimators[i].Cycle == 5)
                    newOpacity = CyroRix.Helper.Lerp(0.7f, 1.0f, AlphaSignalAnimators[i].Animator.LerpValue);

                AlphaSignalAnimators[i].MapObject.OpacityAnimation = newOpacity;

                if (AlphaSignalAnimators[i].Animator.LerpValue >= 1.0f)
                {
                    // After cycle 6 finishes, Cycle becomes 7 and the entry is retired with
                    // OpacityAnimation reset to null; otherwise the next leg starts with the same
                    // Begin(0.13f, 1) call that SignalAlpha uses for the first leg.
                    AlphaSignalAnimators[i].Cycle++;
                    if (AlphaSignalAnimators[i].Cycle >= 7)
                    {
                        destroyAlpha.Add(AlphaSignalAnimators[i]);
                        AlphaSignalAnimators[i].MapObject.OpacityAnimation = null;
                    }
                    else
                    {
                        AlphaSignalAnimators[i].Animator.Begin(0.13f, 1);
                    }
                }
            }

            for (int i = 0; i < destroyAlpha.Count; i++)
            {
                AlphaSignalAnimators.Remove(destroyAlpha[i]);
            }

            // The debug text, which shows the hovered cell, is visible only in the editor.
            if (AppData.State == AppState.Editor)
                DebugText.Visibility = Visibility.Visible;
            else
                DebugText.Visibility = Visibility.Collapsed;

            // LastMapUpdated is dereferenced here without a check, so it must be set before the
            // first frame.
            MapLocation = new Vector2(LastMapUpdated.X, LastMapUpdated.Y);
            MapDimensions = new Vector2(LastMapUpdated.Width, LastMapUpdated.Height);

            // The layer container is sized to the area in pixels, for example 20 by 15 cells at
            // grid 70 gives 1400 by 1050.
            LayerContainer.Width = LastMapUpdated.Width * AppConstants.GridWidth;
            LayerContainer.Height = LastMapUpdated.Height * AppConstants.GridHeight;

            // Update all map objects
            UpdateNewAndExistingObjects(LastMapUpdated, timeElapsed, timeElapsedStart);
            // Unit interfaces are checked after culling and the presentator update, so the Culled
            // flag they read is current for this frame.
            UpdateInterfaces(LastMapUpdated, timeElapsed, timeElapsedStart);
            UpdateProjectiles(LastMapUpdated, timeElapsed, timeElapsedStart);
            UpdateMapRegions(LastMapUpdated, timeElapsed, timeElapsedStart);
            UpdateTextEffects(timeElapsed, timeElapsedStart);
        }

        /// <summary>
        /// Collapses every active unit interface and empties the pool; the canvases keep their Tag
        /// values, unlike the removal path in UpdateInterfaces, which nulls them.
        /// </summary>
        public void ClearMapObjects()
        {
            Canvas[] allUnitInterfaces = UnitInterfaceActivePool.Values.ToArray();
            for (int i = 0; i < allUnitInterfaces.Length; i++)
                allUnitInterfaces[i].Visibility = Visibility.Collapsed;

            UnitInterfaceActivePool.Clear();
        }

        public void UpdateDeadObjects(MapArea map, float timeElapsed, float timeElapsedStart)
        {
        }

        /// <summary>
        /// Uses only LayerContainer.Scale as the on-screen scale, whereas
        /// ShouldUnitInterfaceBeVisible also multiplies by Application.Current.ScaleFactor.
        /// </summary>
        public bool IsInsideViewableArea(MapObject mapObject)
        {
            float scale = 1f;

            scale = LayerContainer.Scale;

            return PresentatorHelpers.IsMapObjectOnScreen(mapObject, this.MapScrolling, this.ActualWidth, this.ActualHeight, scale);
        }

        public void SignalAlpha(MapObject mapObject)
        {
            // The first opacity leg starts at once; UpdateVisuals then runs seven legs in total
            // before removing the entry.
            AlphaSignalData data = new AlphaSignalData();
            data.MapObject = mapObject;
            data.Animator.Begin(0.13f, 1);
            AlphaSignalAnimators.Add(data);
        }
        
        public void CenterToObject(MapObject mapObject, CenterAnimationId animationType)
        {
            CenterToObject(mapObject.Position, animationType);
        }

        /// <summary>
        /// Puts the lower-right corner of the given cell at the centre of the view, either at once
        /// or through a timed blend, and records the cell in CameraEndCell.
        /// </summary>
        public void CenterToObject(GridCell cell, CenterAnimationId animationType)
        {
            CameraEndCell = cell;

            float WindowRatio = Application.Current.ScaleFactorReverse;
            // Before layout has given this control a size, the root visual's restricted size is
            // used instead.
            if (ActualWidth == 0 && ActualHeight == 0)
            {
                ActualWidth = Application.Current.RootVisual.RestrictedWidth;
                ActualHeight = Application.Current.RootVisual.RestrictedHeight;
            }

            float viewScaleX = 1.0f;
            float viewScaleY = 1.0f;

            viewScaleX = LayerContainer.Scale;
            viewScaleY = LayerContainer.Scale;

            // Calculate the MapScroll needed in order to place the gridcell in the middle of the screen
            float gotoX = -((float)(cell.X + 1) * AppConstants.GridWidth * viewScaleX -
                            (ActualWidth * WindowRatio) / 2.0f);

            float gotoY = -((float)(cell.Y + 1) * AppConstants.GridHeight * viewScaleY -
                            ((ActualHeight * WindowRatio) / 2.0f));

            CameraIsBlending = true;
            if (animationType == CenterAnimationId.None)
                CameraIsBlending = false;

            // A target at least 1000 pixels further right or down than the current view switches
            // to a fade: when no presentation is running, the view is turned to black, the target
            // is saved in SavedMapCenter, and the method returns without moving. If a presentation
            // is already running, it jumps instantly instead.
            if (this.MapScrolling.X - gotoX >= 1000 ||
                this.MapScrolling.Y - gotoY >= 1000)
            {
                CameraIsBlending = false;
                animationType = CenterAnimationId.None;
                if (PresentationData.State == PresentationStateId.None)
                {
                    PresentationData.State = PresentationStateId.FadeAndCenter;
                    App.Singleton.MainPage.TurntoBlack(5.0f);

                    SavedMapCenter = new Vector2((int)gotoX, (int)gotoY);


                    return;
                }
            }

            if (CameraIsBlending)
            {
                CameraStartBlendPoint = new Vector2(this.MapScrolling.X, this.MapScrolling.Y);
                CameraStartEndPoint = new Vector2(gotoX, gotoY);
                CameraBlendSpeed = 1.0f;
                CameraBlendDistance = Vector2.Distance(CameraStartBlendPoint, CameraStartEndPoint);
                CameraDistanceTraveled = 0.0f;

                // Blend time grows linearly with the distance to travel
                float cameraDistance = Vector2.Distance(CameraStartBlendPoint, CameraStartEndPoint);
                // Blend length is 0.8165408 times the distance over 285.78928, with the distance
                // raised to at least two cells. Example: 571.58 pixels gives ratio 2 and length
                // 1.633, which Slow raises to about 3.10; at grid 70 the minimum is 140 pixels,
                // giving about 0.40.
                if (cameraDistance <= AppConstants.GridWidth * 2)
                    cameraDistance = AppConstants.GridWidth * 2;

                float timeFactor = 0.8165408f;
                float referenceDistance = 285.78928f;
                float distanceRatio = cameraDistance / referenceDistance;
                float speedAdjusted = timeFactor * distanceRatio;
                // Default and any type not listed keep the unscaled length; smaller multipliers
                // make the camera arrive sooner.
                if(animationType == CenterAnimationId.Slow)
                    speedAdjusted *= 1.9f;
                else if(animationType == CenterAnimationId.DefaultSlower)
                    speedAdjusted *= 1.1f;
                else if (animationType == CenterAnimationId.MediumFast)
                    speedAdjusted *= 0.8f;
                else if (animationType == CenterAnimationId.Fast)
                    speedAdjusted *= 0.5f;
                else if (animationType == CenterAnimationId.UltraFast)
                    speedAdjusted *= 0.2f;
                else if (animationType == CenterAnimationId.VeryFast)
                    speedAdjusted *= 0.4f;

                CameraSinusAnimator.Begin(speedAdjusted, 1);

            }
            else
            {
                // The instant path truncates the target to whole pixels before applying it.
                this.MapScrolling.X = (int)gotoX;
                this.MapScrolling.Y = (int)gotoY;
                Canvas.SetLeft(LayerContainer, this.MapScrolling.X);
                Canvas.SetTop(LayerContainer, this.MapScrolling.Y);
            }

            // Runs in both paths; during a blend it clamps the unchanged start position, and
            // UpdateVisuals clamps each blended frame.
            this.EnsureOutofBounds();
        }

        /// <summary>
        /// Shifts the scroll by a whole number of cells relative to where it is now, either at once
        /// or through a blend. A positive distanceCell.X increases MapScrolling.X, moving the map
        /// content right on screen. The offset uses the unscaled grid size, whatever
        /// LayerContainer.Scale is.
        /// </summary>
        public void ScrollAmountdistance(GridCell distanceCell, CenterAnimationId animationType)
        {
            float WindowRatio = Application.Current.ScaleFactorReverse;
            if (ActualWidth == 0 && ActualHeight == 0)
            {
                ActualWidth = Application.Current.RootVisual.RestrictedWidth;
                ActualHeight = Application.Current.RootVisual.RestrictedHeight;
            }

            float viewScaleX = 1.0f;
            float viewScaleY = 1.0f;

            viewScaleX = LayerContainer.Scale;
            viewScaleY = LayerContainer.Scale;

            CameraIsBlending = true;
            if (animationType == CenterAnimationId.None)
                CameraIsBlending = false;

            if (CameraIsBlending)
            {
                CameraStartBlendPoint = new Vector2(this.MapScrolling.X, this.MapScrolling.Y);
                // Example: distanceCell (3,0) at grid 70 sets the end point 210 pixels to the
                // right of the start.
                CameraStartEndPoint = new Vector2(this.MapScrolling.X + distanceCell.X * AppConstants.GridWidth, this.MapScrolling.Y + distanceCell.Y * AppConstants.GridHeight);
                CameraBlendSpeed = 1.0f;
                CameraBlendDistance = Vector2.Distance(CameraStartBlendPoint, CameraStartEndPoint);
                CameraDistanceTraveled = 0.0f;

                // Blend time grows linearly with the distance to travel
                float cameraDistance = Vector2.Distance(CameraStartBlendPoint, CameraStartEndPoint);
                // The length formula matches CenterToObject. Example: 210 pixels gives 0.8165 ×
                // 0.7348 ≈ 0.60, and Fast here multiplies by 0.6, giving 0.36.
                if (cameraDistance <= AppConstants.GridWidth * 2)
                    cameraDistance = AppConstants.GridWidth * 2;

                float timeFactor = 0.8165408f;
                float referenceDistance = 285.78928f;
                float distanceRatio = cameraDistance / referenceDistance;
                float speedAdjusted = timeFactor * distanceRatio;

                // Only Slow, Fast and UltraFast change the length here, and Fast uses 0.6 rather
                // than the 0.5 in CenterToObject; every other type keeps the unscaled length.
                if (animationType == CenterAnimationId.Slow)
                    speedAdjusted *= 1.9f;
                else if (animationType == CenterAnimationId.Fast)
                    speedAdjusted *= 0.6f;
                else if (animationType == CenterAnimationId.UltraFast)
                    speedAdjusted *= 0.2f;

                CameraSinusAnimator.Begin(speedAdjusted, 1);

            }
            else
            {
                // Instant moves add the offset and truncate the sum to whole pixels.
                this.MapScrolling.X = (int)(this.MapScrolling.X + distanceCell.X * AppConstants.GridWidth);
                this.MapScrolling.Y = (int)(this.MapScrolling.Y + distanceCell.Y * AppConstants.GridHeight);
                Canvas.SetLeft(LayerContainer, this.MapScrolling.X);
                Canvas.SetTop(LayerContainer, this.MapScrolling.Y);
            }

            this.EnsureOutofBounds();
        }

        /// <summary>
        /// Runs rejection checks in order and returns true only when all pass: the object must not
        /// be culled or hidden, the app must not be in the editor, and spent objects such as broken
        /// treasure, open doors, searched containers, and dead or exited characters are excluded.
        /// </summary>
        public bool ShouldUnitInterfaceBeVisible(MapObject mapObject)
        {
            if (mapObject.Presentator.Culled)
                return false;

            if (mapObject.IsHidden)
                return false;

            if (AppData.State == AppState.Editor)
                return false;

            if (mapObject.Type == MapObjectType.BreakableTreasure && mapObject.IsBroken)
                return false;

            if (mapObject.Type == MapObjectType.Door && mapObject.IsOpen)
                return false;

            if (mapObject.Type == MapObjectType.Searchable && mapObject.HasSearched)
                return false;

            if (mapObject.Type == MapObjectType.Character && (mapObject.IsDead || mapObject.IsExitedDungeon))
                return false;

            // Objects of any type outside this list need InteractInfo or Information to get an
            // interface.
            if (mapObject.InteractInfo == null &&
                mapObject.Information == null &&
                mapObject.Type != MapObjectType.BreakableTreasure &&
                mapObject.Type != MapObjectType.Character &&
                mapObject.Type != MapObjectType.Trap &&
                mapObject.Type != MapObjectType.Pickup &&
                mapObject.Type != MapObjectType.Door &&
                mapObject.Type != MapObjectType.Searchable &&
                mapObject.Type != MapObjectType.Chest &&
                mapObject.Type != MapObjectType.Teleporter &&
                mapObject.Type != MapObjectType.Trigger &&
                mapObject.Type != MapObjectType.ActivatePickup)
            {
                return false;
            }

            if (mapObject.MapAreaRef == null)
                return false; // Not reachable

            // The tile under the object must be visible unless fog of war is disabled for the
            // whole map.
            int singlemapIndex = AppHelpers.GetSingleMapRelativeIndex(mapObject);
            if (!mapObject.MapAreaRef.TilesVisible[singlemapIndex] && !mapObject.MapAreaRef.MapRef.FogofWarDisabled)
            {
                return false; // Unit interface not visible
            }

            float scale = 1f;

            // The on-screen test multiplies LayerContainer.Scale by the application scale factor.
            scale = LayerContainer.Scale * Application.Current.ScaleFactor;

            if (!PresentatorHelpers.IsMapObjectOnScreen(mapObject, this.MapScrolling, this.ActualWidth, this.ActualHeight, scale))
                return false; // is off screen.

            return true;
        }

        /// <summary>
        /// Collapses and removes each active unit interface whose object no longer passes
        /// ShouldUnitInterfaceBeVisible; it never adds entries itself.
        /// </summary>
        private void UpdateInterfaces(MapArea map, float timeElapsed, float timeElapsedStart)
        {
            if (this.UnitInterfaceActivePool.Count > 0)
            {
                // Iterates over a copy of the values, so removing entries from the dictionary
                // inside the loop is allowed.
                Canvas[] allUnitInterfaces = UnitInterfaceActivePool.Values.ToArray();

                for (int i = 0; i < allUnitInterfaces.Length; i++)
                {
                    MapObject mapObject = (MapObject)allUnitInterfaces[i].Tag;

                    if (ShouldUnitInterfaceBeVisible(mapObject))
                        continue; // Good, leave it visible

                    // The Tag is cleared and the entry removed before the canvas is collapsed, so
                    // a collapsed canvas holds no map object.
                    allUnitInterfaces[i].Tag = null;
                    this.UnitInterfaceActivePool.Remove(mapObject);

                    allUnitInterfaces[i].Visibility = Visibility.Collapsed;
                }
            }
        }

        public void CreateProjectile(Projectile gameObject)
        {
            gameObject.Presentator = new MapobjectPresentator();
            MapobjectPresentator proj = gameObject.Presentator;
            proj.Tag = gameObject;
            // The angle runs from start to end in radians and is converted to degrees plus 90.
            // Example: start (2,2) and end (5,2) give 0, so the rotation is 90; end (2,5) gives 90
            // degrees, so the rotation is 180.
            float angle = (float)Math.Atan2(gameObject.EndPosition.Y - gameObject.StartPosition.Y, gameObject.EndPosition.X - gameObject.StartPosition.X);
            float d = Vector2.Dot(new Vector2((float)gameObject.StartPosition.X, (float)gameObject.StartPosition.Y), new Vector2((float)gameObject.EndPosition.X, (float)gameObject.EndPosition.Y));
            proj.TextureRef = PresentatorHelpers.LoadTexture(gameObject.Image);

            proj.Width = AppConstants.GridWidth;
            proj.Height = AppConstants.GridHeight;



            proj.RotationCenterX = 0.5f;
            proj.RotationCenterY = 0.5f;
            proj.RotationAngle = CyroRix.Helper.ToDegrees(angle) + 90;
            proj.Visible = true;
            
            // Added to the quad tree before its position is set; the first frame of
            // UpdateProjectiles recomputes the position from time anyway.
            this.QuadTreePresentation.Add(proj);

            // The start position is at the start cell's corner: cell (2,3) at grid 70 gives (140,
            // 210).
            proj.X = (float)gameObject.StartPosition.X * AppConstants.GridWidth;
            proj.Y = (float)gameObject.StartPosition.Y * AppConstants.GridHeight;
        }

        public void DestroyProjectile(Projectile projectile)
        {
            MapobjectPresentator proj = projectile.Presentator;
            // The presentator leaves the quad tree, but the projectile still holds its reference,
            // so UpdateProjectiles keeps moving it while the projectile remains in the session
            // list.
            this.QuadTreePresentation.Remove(projectile.Presentator);
        }

        private void UpdateProjectiles(MapArea map, float timeElapsed, float timeElapsedStart)
        {
            Vector2 MapScrolling = App.Singleton.MainPage.GameControl.MapControl.MapScrolling;
            float WindowRatio = Application.Current.ScaleFactor;
            float BackBufferWidth = DarkQuestVITA.AppMain.BackBufferWidth;
            float BackBufferHeight = DarkQuestVITA.AppMain.BackBufferHeight;

            if (AppData.Session != null)
            {
                for (int i = 0; i < AppData.Session.Data.Projectiles.Count; i++)
                {
                    Projectile proj = AppData.Session.Data.Projectiles[i];
                    // Projectiles without a presentator are skipped; one that has arrived is held
                    // at its end position rather than removed here.
                    MapobjectPresentator projPresentator = proj.Presentator;
                    if (projPresentator != null)
                    {
                        // Progress is the time since creation over the flight length, clamped to
                        // 0..1. Example: created at 10.0 with length 0.5 and now 10.2 gives 0.4;
                        // from cell X 2 to 7 at grid 70 that places X at 140 + 0.4 × 350 = 280.
                        double position = (timeElapsedStart - proj.TimeCreated) / proj.TimeLength;
                        AppHelpers.Clamp(ref position, 0, 1.0);

                        float startPosX = (float)proj.StartPosition.X * AppConstants.GridWidth;
                        float startPosY = (float)proj.StartPosition.Y * AppConstants.GridHeight;
                        float endPosX = (float)proj.EndPosition.X * AppConstants.GridWidth;
                        float endPosY = (float)proj.EndPosition.Y * AppConstants.GridHeight;

                        float posX = AppHelpers.Lerp(startPosX, endPosX, (float)position);
                        float posY = AppHelpers.Lerp(startPosY, endPosY, (float)position);

                        projPresentator.X = posX;
                        projPresentator.Y = posY;
                        projPresentator.CalculateFinalDrawCoordinates(WindowRatio, BackBufferWidth, BackBufferHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Each playing text block rises 20 pixels and loses 1.0 opacity per unit of elapsed time,
        /// so one that starts at opacity 1 disappears after one unit, about 20 pixels above where
        /// it started.
        /// </summary>
        private void UpdateTextEffects(float timeElapsed, float timeElapsedStart)
        {
            List<TextBlock> removeEffects = new List<TextBlock>();
            for (int i = 0; i < AnimatedTextEffectsPlaying.Count; i++)
            {
                float newTop = (float)Canvas.GetTop(AnimatedTextEffectsPlaying[i]);
                newTop -= timeElapsed * 20;
                Canvas.SetTop(AnimatedTextEffectsPlaying[i], newTop);
                AnimatedTextEffectsPlaying[i].Opacity -= timeElapsed;
                if (AnimatedTextEffectsPlaying[i].Opacity <= 0)
                {
                    removeEffects.Add(AnimatedTextEffectsPlaying[i]);
                }
            }

            // Finished blocks are returned to the pool and detached from TextEffectsInterface
            // after the loop, so the playing list is not changed while it is being iterated.
            for (int i = 0; i < removeEffects.Count; i++)
            {
                AnimatedTextEffectsPlaying.Remove(removeEffects[i]);
                AnimatedTextEffectsPool.Add(removeEffects[i]);
                TextEffectsInterface.Children.Remove(removeEffects[i]);
            }

            removeEffects.Clear();
        }

        private void UpdateMapRegions(MapArea map, float timeElapsed, float timeElapsedStart)
        {
        }

        #region Draw Map and Objects

        private void UpdateNewAndExistingObjects(MapArea map, float timeElapsed, float timeElapsedStart)
        {
            float BackBufferWidth = DarkQuestVITA.AppMain.BackBufferWidth;
            float BackBufferHeight = DarkQuestVITA.AppMain.BackBufferHeight;

            // Both special presentators are hidden at the start of every frame, so they stay
            // hidden unless something sets them visible again later.
            this.DeathCheatPresentator.Visible = false;
            this.MagicResistPresentator.Visible = false;

            // Culls against the current scroll and back-buffer size before the update, so
            // presentators off screen are already marked when they are updated.
            QuadTreePresentation.Cull(MapScrolling.X, MapScrolling.Y, BackBufferWidth, BackBufferHeight);

            // Update all presentators
            QuadTreePresentation.Update(timeElapsed, timeElapsedStart);

        }
        #endregion
    }
}
