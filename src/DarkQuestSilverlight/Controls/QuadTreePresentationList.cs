/*
 * Keeps a quadtree of grid cells whose nodes hold map sprite presentators in per-layer lists, and
 * refreshes those presentators every frame. Build splits the area into quadrants until a node is
 * at most 8 by 8 cells. Add places a tagged object's presentator, together with its weapon,
 * shield, spell-icon and health-bar attachments, in the first child that fully contains the
 * object, or else keeps it at the node it was called on; characters and untagged presentators
 * always stay at that node. Cull marks the nodes whose cell rectangle overlaps the screen, and
 * Update, which relies on that flag from the same frame, walks only those nodes to position
 * sprites, pick textures and set culled and visible flags. Remove and SetDrawOrderAs must find the
 * node with the same layer rules that Add used.
 */
using DarkQuestVITA;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DarkQuestSilverlight.Controls
{
    public class QuadTreePresentationList
    {
        /// <summary>
        /// Each node has its own full set of lists, indexed by casting a MapLayerId to int, and
        /// they hold only the presentators that Add stored at this node, not those of its
        /// descendants.
        /// </summary>
        public List<MapobjectPresentator>[] DrawLayers;
        /// <summary>
        /// X, Y, Width and Height are in grid cells, not pixels; Build sets them, and the four
        /// children of a node tile its rectangle exactly, including the odd cell of an odd size.
        /// </summary>
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public float AdjustedX;
        public float AdjustedY;
        public float AdjustedWidth;
        public float AdjustedHeight;
        /// <summary>
        /// Null for a leaf. Otherwise holds exactly four children: index 0 keeps this node's
        /// origin, 1 is shifted by half the height, 2 by half the width and 3 by both.
        /// </summary>
        public QuadTreePresentationList[] Children;
        /// <summary>
        /// Set by the parent while it builds its children; it stays null on the root.
        /// </summary>
        public QuadTreePresentationList Parent;

        /// <summary>
        /// Recursively fills the subtree for a rectangle of cells. Every node, branch or leaf, gets
        /// its own empty layer lists, so Add can store objects at any depth. Splitting continues
        /// until both sides are 8 or less, so for example a 20 by 4 area becomes 10 by 2 nodes and
        /// then 5 by 1 leaves.
        /// </summary>
        public void Build(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;

            // One list per layer id, because layer ids are cast straight to indexes here. The
            // Weapons list also holds attack sprites, and Effects holds spell icons and untagged
            // presentators.
            DrawLayers = new List<MapobjectPresentator>[(int)MapLayerId.Count];
            for (int i = 0; i < DrawLayers.Length; i++)
                DrawLayers[i] = new List<MapobjectPresentator>(100);
            
            // A leaf takes no children; anything Add sends here stays in this node's lists.
            if (width <= 8 && height <= 8)
            {
            }
            else
            {
                // Children must get their Parent link before Build recurses into them, so the link
                // already exists while the deeper levels are created.
                Children = new QuadTreePresentationList[4];
                for (int i = 0; i < Children.Length; i++)
                {
                    Children[i] = new QuadTreePresentationList();
                    Children[i].Parent = this;
                }
                // Each remainder is 1 for an odd size and 0 for an even one, and it goes to the
                // children on the far side. For a 9 by 5 node at (X, Y) the children are (X, Y, 4,
                // 2), (X, Y+2, 4, 3), (X+4, Y, 5, 2) and (X+4, Y+2, 5, 3), which add up to 9 by 5
                // again.
                int remainderWidth = width - ((width / 2) + (width / 2));
                int remainderHeight = height - ((height / 2) + (height / 2));
                Children[0].Build(X, Y, width / 2, height / 2);
                Children[1].Build(X, Y + (height / 2), width / 2, (height / 2) + remainderHeight);
                Children[2].Build(X + (width / 2), Y, (width / 2) + remainderWidth, (height / 2));
                Children[3].Build(X + (width / 2), Y + (height / 2), (width / 2) + remainderWidth, (height / 2) + remainderHeight);
            }
        }
        
        /// <summary>
        /// Written by Cull and read by Update. Cull does not descend into a hidden node, so that
        /// node's children keep an older value, but Update never reaches them because it returns at
        /// the hidden parent.
        /// </summary>
        public bool IsVisibleThisFrame;
        private static int VisibleTrees;
        private static int CulledTrees;
        public static List<MapobjectPresentator> MovementOverlayLayerDots = new List<MapobjectPresentator>();
        public static List<MapobjectPresentator> MovementOverlayLayer = new List<MapobjectPresentator>();
        public static List<MapobjectPresentator> SpellOverlayLayer = new List<MapobjectPresentator>();
        public static object[] DrawLayerAtlas = new object[20];

        /// <summary>
        /// Converts the node's cell rectangle to screen pixels, using the scroll offset and the
        /// application scale factor, and hides the node only when both of its edges lie beyond the
        /// same screen edge. For example, with a 64-pixel grid, scale 1 and scrollX of -1000, a
        /// node at X 8 with Width 4 gives left -488 and right -168, so it is hidden. The right and
        /// bottom edges are taken one cell past X+Width and Y+Height.
        /// </summary>
        public void Cull(float scrollX, float scrollY, float screenWidth, float screenHeight)
        {
            {
                float left = (scrollX + X * AppConstants.GridWidth) * Application.Current.ScaleFactor;
                float top = (scrollY + Y * AppConstants.GridHeight) * Application.Current.ScaleFactor;
                float right = (scrollX + (X + 1 + Width) * AppConstants.GridWidth) * Application.Current.ScaleFactor;
                float bottom = (scrollY + (Y + 1 + Height) * AppConstants.GridHeight) * Application.Current.ScaleFactor;
                
                IsVisibleThisFrame = true;
                if (left < 0 && right < 0)
                    IsVisibleThisFrame = false;
                else if (left > screenWidth && right > screenWidth)
                    IsVisibleThisFrame = false;
                else if (top < 0 && bottom < 0)
                    IsVisibleThisFrame = false;
                else if (top > screenHeight && bottom > screenHeight)
                    IsVisibleThisFrame = false;
            }
            
            // Only visible branches recurse, so whole off-screen subtrees are skipped with a
            // single rectangle test.
            if (Children != null && IsVisibleThisFrame)
            {
                for (int i = 0; i < Children.Length; i++)
                {
                    Children[i].Cull(scrollX, scrollY, screenWidth, screenHeight);
                }
            }
        }

        /// <summary>
        /// Each brush has a matching Color field below with the same ARGB values. Update uses only
        /// the Color fields: the Injured variants paint the empty health pips and the plain
        /// variants the filled ones.
        /// </summary>
        public static System.Windows.Controls.SolidColorBrush RedColorBrush = new System.Windows.Controls.SolidColorBrush(System.Windows.Controls.Color.FromArgb(255, 225, 20, 20));
        public static System.Windows.Controls.SolidColorBrush RedInjuredColorBrush = new System.Windows.Controls.SolidColorBrush(System.Windows.Controls.Color.FromArgb(255, 80, 20, 20));
        public static System.Windows.Controls.SolidColorBrush GreenColorBrush = new System.Windows.Controls.SolidColorBrush(System.Windows.Controls.Color.FromArgb(255, 20, 225, 20));
        public static System.Windows.Controls.SolidColorBrush GreenInjuredColorBrush = new System.Windows.Controls.SolidColorBrush(System.Windows.Controls.Color.FromArgb(255, 20, 80, 20));
        public static System.Windows.Controls.SolidColorBrush GrayInjuredColorBrush = new System.Windows.Controls.SolidColorBrush(System.Windows.Controls.Color.FromArgb(255, 96, 96, 96));
        public static System.Windows.Controls.SolidColorBrush GrayColorBrush = new System.Windows.Controls.SolidColorBrush(System.Windows.Controls.Color.FromArgb(255, 164, 164, 164));
        public static System.Windows.Controls.Color RedColorOnly = System.Windows.Controls.Color.FromArgb(255, 225, 20, 20);
        public static System.Windows.Controls.Color RedInjuredColorOnly = System.Windows.Controls.Color.FromArgb(255, 80, 20, 20);
        public static System.Windows.Controls.Color GreenColorOnly = System.Windows.Controls.Color.FromArgb(255, 20, 225, 20);
        public static System.Windows.Controls.Color GreenInjuredColorOnly = System.Windows.Controls.Color.FromArgb(255, 20, 80, 20);
        public static System.Windows.Controls.Color GrayInjuredColorOnly = System.Windows.Controls.Color.FromArgb(255, 96, 96, 96);
        public static System.Windows.Controls.Color GrayColorOnly = System.Windows.Controls.Color.FromArgb(255, 164, 164, 164);
        /// <summary>
        /// Used instead of green for the health bar of the local player's own hero in a multiplayer
        /// session.
        /// </summary>
        public static System.Windows.Controls.Color SkyBlueMultiplayerColorOnly = System.Windows.Controls.Color.FromArgb(255, 30, 144, 255);
        public static System.Windows.Controls.Color SkyBlueInjuredMultiplayerColorOnly = System.Windows.Controls.Color.FromArgb(255, 15, 72, 127);

        /// <summary>
        /// Refreshes every tagged presentator held by this node, and then by its children, provided
        /// Cull marked the node visible this frame. For each object it places the sprite and its
        /// attachments, sets their Culled flags, rebuilds the health bar and status icons, manages
        /// the unit interface canvas, picks the texture and sets visibility and opacity.
        /// elapsedTime counts down the per-object animation timers and drives the dialogue fade-in;
        /// elapsedTimeStart is only passed on to the children.
        /// </summary>
        public void Update(float elapsedTime, float elapsedTimeStart)
        {
            if (!IsVisibleThisFrame)
                return;

            // Scrolling is read from the map control once per call and multiplied by the scale
            // factor, so IsInsideScreen receives the offset in the same pixel space as the back
            // buffer sizes.
            Vector2 parentScrolling = App.Singleton.MainPage.GameControl.MapControl.MapScrolling;
            float reverseScaleFactor = Application.Current.ScaleFactorReverse;
            float scaleFactor = Application.Current.ScaleFactor;
            float screenWidth = AppMain.BackBufferWidth;
            float screenHeight = AppMain.BackBufferHeight;
            float scrollX = parentScrolling.X * scaleFactor;
            float scrollY = parentScrolling.Y * scaleFactor;

            for (int i = 0; i < DrawLayers.Length; i++)
            {
                for (int j = 0; j < DrawLayers[i].Count; j++)
                {
                    MapobjectPresentator presentator = DrawLayers[i][j];
                    // Untagged entries, such as effects, are not positioned here. Attachments are
                    // positioned through the entry of the object that owns them, further down in
                    // this loop.
                    MapObject mapObject = presentator.Tag as MapObject;
                    if (mapObject == null)
                        continue;

                    // Works out the sprite's top-left corner in unscaled pixels: the hot cell and
                    // the draw offset move it up and left, and PixelOffset is scaled so that a
                    // value of 72 moves it one full cell. For example, with a 64-pixel grid, hot
                    // index (1,1), zero draw offset, VisualPosition.X 320 and PixelOffset.X 36, x
                    // = 320 - 64 + 36 * 64/72 = 288.
                    float renderX = mapObject.RenderHotIndex.X * AppConstants.GridWidth;
                    float renderY = mapObject.RenderHotIndex.Y * AppConstants.GridHeight;
                    renderX += mapObject.Size.X * AppConstants.GridWidth * mapObject.DrawOffset.X;
                    renderY += mapObject.Size.Y * AppConstants.GridHeight * mapObject.DrawOffset.Y;
                    float x = mapObject.VisualPosition.X - renderX +
                        (mapObject.PixelOffset.X * (AppConstants.GridWidth / 72f));
                    float y = mapObject.VisualPosition.Y - renderY +
                        (mapObject.PixelOffset.Y * (AppConstants.GridHeight / 72f));
                    presentator.X = x;
                    presentator.Y = y;
                    presentator.RotationAngle = mapObject.RenderAngle;
                    presentator.RotationCenterX = mapObject.RenderCenter.X;
                    presentator.RotationCenterY = mapObject.RenderCenter.Y;
                    // The final draw coordinates are recalculated only when the presentator
                    // reports a change, so setting X, Y and the rotation values above is expected
                    // to raise RenderingHasChanged.
                    if (presentator.RenderingHasChanged)
                        presentator.CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);

                    // When the sprite is off screen, its attachments are culled together with it.
                    // Their Visible flags are left unchanged, so they reappear as they were once
                    // the owner comes back on screen.
                    if (!presentator.IsInsideScreen(screenWidth, screenHeight, scrollX, scrollY))
                    {
                        presentator.Culled = true;
                        if (mapObject.PrimaryWeaponPresentator != null)
                        {
                            mapObject.PrimaryWeaponPresentator.Culled = true;
                        }
                        if (mapObject.PrimaryShieldPresentator != null)
                        {
                            mapObject.PrimaryShieldPresentator.Culled = true;
                        }
                        if (mapObject.PrimaryWeaponAttackPresentator != null)
                        {
                            mapObject.PrimaryWeaponAttackPresentator.Culled = true;
                        }
                        if (mapObject.SpellIconPresentators != null)
                        {
                            for (int k = 0; k < mapObject.SpellIconPresentators.Length; k++)
                                mapObject.SpellIconPresentators[k].Culled = true;
                        }
                        if (mapObject.HealthBarPresentators != null)
                        {
                            for (int k = 0; k < mapObject.HealthBarPresentators.Length; k++)
                                mapObject.HealthBarPresentators[k].Culled = true;
                        }
                    }
                    else
                    {
                        presentator.Culled = false;
                        if (mapObject.PrimaryWeaponPresentator != null)
                        {
                            mapObject.PrimaryWeaponPresentator.Culled = false;
                            // The weapon box is placed half the object's size up and to the left
                            // of the sprite. For a 1 by 1 object on a 64-pixel grid, w is 128 and
                            // the weapon starts 32 pixels left of the sprite.
                            float w = mapObject.Size.X * AppConstants.GridWidth * 2;
                            float h = mapObject.Size.Y * AppConstants.GridHeight * 2;
                            mapObject.PrimaryWeaponPresentator.X = presentator.X - (w / 4);
                            mapObject.PrimaryWeaponPresentator.Y = presentator.Y - (h / 4);
                            if (mapObject.PrimaryWeaponPresentator.RenderingHasChanged)
                                mapObject.PrimaryWeaponPresentator.CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
                        }
                        if (mapObject.PrimaryShieldPresentator != null)
                        {
                            mapObject.PrimaryShieldPresentator.Culled = false;
                            // The shield is offset by half the object's size in both directions,
                            // and both offsets use the grid width.
                            mapObject.PrimaryShieldPresentator.X = presentator.X -
                                ((mapObject.Size.X * AppConstants.GridWidth) / 2);
                            mapObject.PrimaryShieldPresentator.Y = presentator.Y -
                                ((mapObject.Size.Y * AppConstants.GridWidth) / 2);
                            if (mapObject.PrimaryShieldPresentator.RenderingHasChanged)
                                mapObject.PrimaryShieldPresentator.CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
                        }
                        if (mapObject.PrimaryWeaponAttackPresentator != null)
                        {
                            mapObject.PrimaryWeaponAttackPresentator.Culled = false;
                            if (mapObject.PrimaryWeaponAttackPresentator.RenderingHasChanged)
                                mapObject.PrimaryWeaponAttackPresentator.CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
                        }
                        if (mapObject.SpellIconPresentators != null)
                        {
                            for (int k = 0; k < mapObject.SpellIconPresentators.Length; k++)
                            {
                                // This reads the Visible flags left by the previous frame, because
                                // the icons' visibility is recomputed only further down in this
                                // loop. Visible icons sit 0.21 of a cell apart from left to right,
                                // 0.27 of a cell above the object's bottom edge.
                                if (!(mapObject.SpellIconPresentators[k].Visible))
                                    continue;

                                mapObject.SpellIconPresentators[k].Culled = false;
                                mapObject.SpellIconPresentators[k].X = presentator.X +
                                    (AppConstants.GridWidth * 0.21f * k);
                                mapObject.SpellIconPresentators[k].Y = presentator.Y + (AppConstants.GridHeight * mapObject.Size.Y) -
                                    (AppConstants.GridHeight * 0.27f);
                                if (mapObject.SpellIconPresentators[k].RenderingHasChanged)
                                    mapObject.SpellIconPresentators[k].CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
                            }
                        }
                        if (mapObject.HealthBarPresentators != null)
                        {
                            for (int k = 0; k < mapObject.HealthBarPresentators.Length; k++)
                            {
                                // As with the spell icons, the bars' Visible flags come from the
                                // previous frame; their positions and colours are set below.
                                if (!(mapObject.HealthBarPresentators[k].Visible))
                                    continue;

                                mapObject.HealthBarPresentators[k].Culled = false;
                            }
                        }
                    }

                    // Everything after this point, including the texture choice, is skipped for
                    // culled objects and for objects on the None layer, so they keep their state
                    // from the last frame in which they were processed.
                    if (mapObject.Presentator.Culled == true ||
                        mapObject.Layer == MapLayerId.None)
                        continue;

                    // Slot 0 of the array is the bar's frame and slots 1 to life are the pips, so
                    // the array needs at least life+1 entries. The whole bar is hidden first and
                    // shown again only when the object is alive, not hidden, still in the dungeon
                    // and on a visible tile.
                    if (mapObject.HealthBarPresentators != null)
                    {
                        for (int k = 0; k < mapObject.HealthBarPresentators.Length; k++)
                            mapObject.HealthBarPresentators[k].Visible = false;
                        
                        int singleMapRelativeIndex = AppHelpers.GetSingleMapRelativeIndex(mapObject);
                        if (mapObject.IsDead ||
                            mapObject.IsHidden ||
                            mapObject.IsExitedDungeon ||
                            !mapObject.MapAreaRef.TilesVisible[singleMapRelativeIndex])
                        {
                        }
                        else
                        {
                            // life is the larger of current health and the Life attribute. With
                            // Health 2 and Life 3, life is 3, the frame is (3*10+2) times the
                            // interface scale wide, and it is centred over the sprite, 5 scaled
                            // units above it.
                            int life = Math.Max(mapObject.Health, AppSupportFunctions.GetAttributeValueFromMapObject(
                                AttributeId.Life, mapObject));
                            mapObject.HealthBarPresentators[0].Width =
                                ((life * 10) + 2) * AppConstants.InterfaceScaleFactor;

                            mapObject.HealthBarPresentators[0].Visible = true;
                            mapObject.HealthBarPresentators[0].X = presentator.X + ((presentator.Width -
                                    mapObject.HealthBarPresentators[0].Width) / 2);
                            mapObject.HealthBarPresentators[0].Y =
                                presentator.Y - (5 * AppConstants.InterfaceScaleFactor);
                            if (mapObject.HealthBarPresentators[0].RenderingHasChanged)
                                mapObject.HealthBarPresentators[0].CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);

                            // The first loop places all life pips 10 scaled units apart, starting
                            // 2 unscaled pixels inside the frame, and gives them the injured
                            // colour. The second loop then repaints the first Health pips in the
                            // full colour. In the example above this gives two full pips and one
                            // dark one. In both loops the colour priority is: blinded gray, the
                            // local multiplayer hero sky blue, heroes and charmed objects green,
                            // everything else red.
                            for (int k = 0; k < life; k++)
                            {
                                mapObject.HealthBarPresentators[k + 1].Visible = true;
                                mapObject.HealthBarPresentators[k + 1].X = 2 +
                                    mapObject.HealthBarPresentators[0].X + (k * 10 * AppConstants.InterfaceScaleFactor);
                                mapObject.HealthBarPresentators[k + 1].Y = mapObject.HealthBarPresentators[0].Y + (2 * AppConstants.InterfaceScaleFactor);

                                if (mapObject.IsBlindedThisTurn)
                                    mapObject.HealthBarPresentators[k + 1].Color = GrayInjuredColorOnly;
                                else if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer &&
                                    mapObject == AppData.Session.HeroRefs[(int)AppData.NetworkScript.MyPlayer.PlayerIndex])
                                {
                                    mapObject.HealthBarPresentators[k + 1].Color = SkyBlueInjuredMultiplayerColorOnly;
                                }
                                else if (mapObject.CharacterType == CharacterTypeId.Hero ||
                                    mapObject.IsCharmedThisTurn)
                                    mapObject.HealthBarPresentators[k + 1].Color = GreenInjuredColorOnly;
                                else
                                    mapObject.HealthBarPresentators[k + 1].Color = RedInjuredColorOnly;
                                if (mapObject.HealthBarPresentators[k + 1].RenderingHasChanged)
                                    mapObject.HealthBarPresentators[k + 1].CalculateFinalDrawCoordinates(scaleFactor, screenWidth, screenHeight);
                            }
                            for (int k = 0; k < mapObject.Health; k++)
                            {
                                if (mapObject.IsBlindedThisTurn)
                                    mapObject.HealthBarPresentators[k + 1].Color = GrayColorOnly;
                                else if (AppData.Session.SessionModeId == GameSessionModeId.Multiplayer &&
                                    mapObject == AppData.Session.HeroRefs[(int)AppData.NetworkScript.MyPlayer.PlayerIndex])
                                {
                                    mapObject.HealthBarPresentators[k + 1].Color = SkyBlueMultiplayerColorOnly;
                                }
                                else if (mapObject.CharacterType == CharacterTypeId.Hero ||
                                    mapObject.IsCharmedThisTurn)
                                    mapObject.HealthBarPresentators[k + 1].Color = GreenColorOnly;
                                else
                                    mapObject.HealthBarPresentators[k + 1].Color = RedColorOnly;
                            }
                        }
                    }

                    // Icons are filled in a fixed order until the array runs out: one per action
                    // beyond the first, one per block-magic charge, then blinded, charmed,
                    // power-up, remaining movement pool and retaliation blade. For example, with 3
                    // actions remaining, 1 charge, blindness and a 3-slot array, the object shows
                    // two action icons and one charge icon, and the blind icon is dropped.
                    if (mapObject.SpellIconPresentators != null)
                    {
                        for (int k = 0; k < mapObject.SpellIconPresentators.Length; k++)
                            mapObject.SpellIconPresentators[k].Visible = false;

                        if (mapObject.IsDead ||
                            mapObject.IsHidden ||
                            mapObject.IsExitedDungeon)
                        {
                        }
                        else
                        {
                            int index = 0;
                            if (mapObject.ActionsRemaining > 1)
                            {
                                for (int k = 0; k < mapObject.ActionsRemaining - 1; k++)
                                {
                                    if (index >= mapObject.SpellIconPresentators.Length)
                                        break;

                                    // The texture is looked up again every frame for every visible
                                    // icon.
                                    mapObject.SpellIconPresentators[index].TextureRef =
                                        PresentatorHelpers.LoadTexture(
                                        "../Content/Icons/heroism potio.png");
                                    mapObject.SpellIconPresentators[index].Visible = true;
                                    index++;
                                }
                            }
                            if (mapObject.BlockMagicCharges > 0)
                            {
                                for (int k = 0; k < mapObject.BlockMagicCharges; k++)
                                {
                                    if (index >= mapObject.SpellIconPresentators.Length)
                                        break;

                                    mapObject.SpellIconPresentators[index].TextureRef =
                                        PresentatorHelpers.LoadTexture(
                                        "../Content/Icons/PotionInvulnerable.png");
                                    mapObject.SpellIconPresentators[index].Visible = true;
                                    index++;
                                }
                            }
                            if (mapObject.IsBlindedThisTurn)
                            {
                                if (index < mapObject.SpellIconPresentators.Length)
                                {
                                    mapObject.SpellIconPresentators[index].TextureRef =
                                        PresentatorHelpers.LoadTexture(
                                        "../Content/Icons/blind.png");
                                    mapObject.SpellIconPresentators[index].Visible = true;
                                    index++;
                                }
                            }
                            if (mapObject.IsCharmedThisTurn)
                            {
                                if (index < mapObject.SpellIconPresentators.Length)
                                {
                                    mapObject.SpellIconPresentators[index].TextureRef =
                                        PresentatorHelpers.LoadTexture(
                                        "../Content/Icons/charm.png");
                                    mapObject.SpellIconPresentators[index].Visible = true;
                                    index++;
                                }
                            }
                            if (mapObject.IsPowerUp)
                            {
                                if (index < mapObject.SpellIconPresentators.Length)
                                {
                                    mapObject.SpellIconPresentators[index].TextureRef =
                                        PresentatorHelpers.LoadTexture(
                                        "../Content/Icons/Azkallors Gratitude.png");
                                    mapObject.SpellIconPresentators[index].Visible = true;
                                    index++;
                                }
                            }
                            if (mapObject.MovementPoolRemaining > 0)
                            {
                                if (index < mapObject.SpellIconPresentators.Length)
                                {
                                    mapObject.SpellIconPresentators[index].TextureRef =
                                        PresentatorHelpers.LoadTexture(
                                        "../Content/Icons/leatherBootsImg.png");
                                    mapObject.SpellIconPresentators[index].Visible = true;
                                    index++;
                                }
                            }
                            if (mapObject.RetaliationBlade)
                            {
                                if (index < mapObject.SpellIconPresentators.Length)
                                {
                                    mapObject.SpellIconPresentators[index].TextureRef =
                                        PresentatorHelpers.LoadTexture(
                                        "../Content/Icons/shortSwordImgSquare.png");
                                    mapObject.SpellIconPresentators[index].Visible = true;
                                    index++;
                                }
                            }
                        }
                    }
                    // Unit interfaces come from a fixed set of canvases. An object reuses the
                    // canvas registered for it in the active pool, or else claims the first
                    // collapsed canvas and registers it. When none is collapsed, the object simply
                    // gets no interface this frame and tries again in the next one.
                    if (App.Singleton.MainPage.GameControl.MapControl.ShouldUnitInterfaceBeVisible(mapObject))
                    {
                        Canvas unitInterface = null;
                        App.Singleton.MainPage.GameControl.MapControl.UnitInterfaceActivePool.TryGetValue(
                            mapObject, out unitInterface);
                        if (unitInterface == null)
                        {
                            for (int k = 0; k < App.Singleton.MainPage.GameControl.MapControl.UnitInterfaces.Children.Count; k++)
                            {
                                if (App.Singleton.MainPage.GameControl.MapControl.UnitInterfaces.Children[k].Visibility == Visibility.Collapsed)
                                {
                                    unitInterface = App.Singleton.MainPage.GameControl.MapControl.UnitInterfaces.Children[k] as Canvas;
                                    break;
                                }
                            }
                            if (unitInterface != null)
                            {
                                unitInterface.Tag = mapObject;
                                App.Singleton.MainPage.GameControl.MapControl.UnitInterfaceActivePool.Add(mapObject, unitInterface);
                                unitInterface.Visibility = Visibility.Visible;
                                Canvas.SetLeft(unitInterface, 0);
                                Canvas.SetTop(unitInterface, 0);
                            }
                        }
                        if (unitInterface != null)
                        {
                            // The canvas is centred horizontally over the object, with its bottom
                            // edge on the object's VisualPosition.Y, which is the object's top.
                            float interfaceX = mapObject.VisualPosition.X + (mapObject.Size.X * AppConstants.GridWidth / 2);
                            float interfaceY = mapObject.VisualPosition.Y;
                            Canvas.SetLeft(unitInterface, interfaceX - (unitInterface.Width / 2));
                            Canvas.SetTop(unitInterface, interfaceY - unitInterface.Height);

                            // The code expects the canvas children in this order: a Border with a
                            // TextBlock, a second Border with a TextBlock, then any element. The
                            // image is always collapsed here.
                            Border health1 = unitInterface.Children[0] as Border;
                            Border nameTag2 = unitInterface.Children[1] as Border;
                            UIElement image3 = unitInterface.Children[2];

                            nameTag2.Visibility = Visibility.Collapsed;
                            image3.Visibility = Visibility.Collapsed;
                            // In multiplayer every hero's tag is filled in, but it stays visible
                            // only above the local player's own hero. ActualWidth and ActualHeight
                            // are multiplied by the reverse scale factor to bring them into the
                            // canvas's unscaled units before centring.
                            if (mapObject.CharacterType == CharacterTypeId.Hero &&
                                AppData.Session.SessionModeId == GameSessionModeId.Multiplayer)
                            {
                                (nameTag2.Child as TextBlock).Text = "Me";
                                nameTag2.Visibility = Visibility.Visible;
                                if (mapObject != AppData.NetworkScript.MyPlayer.MapObject)
                                    nameTag2.Visibility = Visibility.Collapsed;
                                Canvas.SetLeft(nameTag2, ((unitInterface.Width - nameTag2.ActualWidth * reverseScaleFactor) / 2));
                                Canvas.SetTop(nameTag2, unitInterface.Height - nameTag2.ActualHeight * reverseScaleFactor - 6.0f);
                                (nameTag2.Background as SolidColorBrush).Color.A = 128.0f;
                            }

                            // Dialogue hides the name tag and fades health1 in from 0 at 4 units
                            // per second, so it is fully opaque after 0.25 seconds; for example,
                            // at 0.05 seconds per frame this takes 5 frames. Without dialogue the
                            // border is collapsed, and the next line of dialogue fades in from
                            // zero again.
                            if (mapObject.DialogueText != null)
                            {
                                nameTag2.Visibility = Visibility.Collapsed;
                                if (health1.Visibility == Visibility.Collapsed)
                                {
                                    health1.Opacity = 0;
                                    health1.Visibility = Visibility.Visible;
                                }
                                health1.Opacity += elapsedTime * 4;
                                if (health1.Opacity >= 1.0f)
                                    health1.Opacity = 1.0f;
                                (health1.Child as TextBlock).Text = "\"" + mapObject.DialogueText + "\"";
                                Canvas.SetLeft(health1, ((unitInterface.Width - health1.ActualWidth * reverseScaleFactor) / 2));
                                Canvas.SetTop(health1, unitInterface.Height - health1.ActualHeight * reverseScaleFactor - 6.0f);
                            }
                            else
                            {
                                health1.Visibility = Visibility.Collapsed;
                            }
                        }
                    }

                    // Texture priority: dead, hurt, attacking, broken, used, open, happy,
                    // surprised, unhappy, disabled, triggered, then the normal image. Only the
                    // first matching branch runs, and a timer is decreased only when its own
                    // branch is chosen, so a lower-priority timer stays paused while a
                    // higher-priority image is shown.
                    if (AppData.Session != null && mapObject.IsDead)
                    {
                        presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageDead);
                    }
                    else if (AppData.Session != null && mapObject.ImageHurt != null &&
                        mapObject.HurtTimer > 0.0f)
                    {
                        presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageHurt);
                        mapObject.HurtTimer -= elapsedTime;
                    }
                    else if (AppData.Session != null && mapObject.ImageAttacking != null &&
                        ((((AppData.Session.State == InGameStateId.BattleAttack ||
                        AppData.Session.State == InGameStateId.Projectiles) &&
                        AppData.Session.Data.Attacker == mapObject)) ||
                        mapObject.AttackingTimer > 0.0f))
                    {
                        presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageAttacking);
                        mapObject.AttackingTimer -= elapsedTime;
                    }
                    else if (mapObject.IsBroken && mapObject.ImageBroken != null)
                    {
                        presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageBroken);
                    }
                    else if (mapObject.IsUsed && mapObject.ImageUsed != null)
                    {
                        presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageUsed);
                    }
                    else if (mapObject.IsOpen && mapObject.ImageOpen != null)
                    {
                        presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageOpen);
                    }
                    else if (mapObject.HappyTimer > 0.0f && mapObject.ImageHappy != null)
                    {
                        presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageHappy);
                        mapObject.HappyTimer -= elapsedTime;
                    }
                    else if (mapObject.SuprisedTimer > 0.0f && mapObject.ImageSuprised != null)
                    {
                        presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageSuprised);
                        mapObject.SuprisedTimer -= elapsedTime;
                    }
                    else if (mapObject.UnhappyTimer > 0.0f && mapObject.ImageUnhappy != null)
                    {
                        presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageUnhappy);
                        mapObject.UnhappyTimer -= elapsedTime;
                    }
                    else if (mapObject.ImageDisabled != null && (mapObject.MovesRemaining <= 0 ||
                        mapObject.IsExitedDungeon ||
                        (mapObject.CharacterType == CharacterTypeId.Hero &&
                        AppData.Session.SessionModeId == GameSessionModeId.Multiplayer &&
                        mapObject != AppData.Session.HeroTurnRef)))
                    {
                        presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageDisabled);
                    }
                    else if (mapObject.HasTriggered && mapObject.ImageTriggered != null)
                    {
                        presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.ImageTriggered);
                    }
                    else
                    {
                        if (mapObject.AtlasImage != null)
                        {
                            presentator.TextureRef = PresentatorHelpers.LoadTexture(mapObject.AtlasImage);
                            // AtlasWidth and AtlasHeight count tiles across the atlas, so after
                            // simplifying, the UV rectangle is TileIndex / count up to (TileIndex
                            // + 1) / count. For example, with 8 columns and TileIndex.X 3, U runs
                            // from 0.375 to 0.5.
                            float width = ((Texture2D)presentator.TextureRef).Width;
                            float height = ((Texture2D)presentator.TextureRef).Height;
                            presentator.TexCoordX = (mapObject.TileIndex.X * (width / mapObject.AtlasWidth)) / width;
                            presentator.TexCoordY = (mapObject.TileIndex.Y * (height / mapObject.AtlasHeight)) / height;
                            presentator.TexCoordZ = presentator.TexCoordX + (width / mapObject.AtlasWidth) / width;
                            presentator.TexCoordW = presentator.TexCoordY + (height / mapObject.AtlasHeight) / height;
                            presentator.IsAtlas = true;
                        }
                        else
                        {
                            string image = mapObject.Image;
                            if (mapObject.Tileset != null)
                            {
                                image = mapObject.Tileset;
                                // The one-based column and row are written as digits just before
                                // the last four characters of the tileset name. For example,
                                // "wall.png" with TileIndex (0,2) becomes "wall13.png".
                                string extra = (1 + mapObject.TileIndex.X) + "" + (1 + mapObject.TileIndex.Y);
                                image = image.Insert(image.Length - 4, extra);
                            }
                            presentator.TextureRef = PresentatorHelpers.LoadTexture(image);
                        }
                    }

                    // The overlay shows while the timer is below 1 and counts up by elapsed time,
                    // so a timer reset to 0 keeps it visible for one second. Every object uses the
                    // same overlay presentator, so when several timers run together the object
                    // processed last decides where it appears.
                    if (mapObject.DeathCheatTimer < 1)
                    {
                        App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.Visible = true;
                        App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.X = presentator.X;
                        App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.Y = presentator.Y;
                        App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.Width = presentator.Width;
                        App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.Height = presentator.Height;
                        App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.RenderingHasChanged = true;
                        App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.CalculateFinalDrawCoordinates(
                            scaleFactor, screenWidth, screenHeight);
                        App.Singleton.MainPage.GameControl.MapControl.DeathCheatPresentator.Scale =
                            App.Singleton.MainPage.GameControl.StarScaleAnimator.Scale - 0.2f;
                        mapObject.DeathCheatTimer += elapsedTime;
                    }
                    // Works the same way as the death overlay, with its own timer and its own
                    // shared presentator; its scale also follows the star animator, minus 0.2.
                    if (mapObject.MagicResistCheatTimer < 1)
                    {
                        App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.Visible = true;
                        App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.X = presentator.X;
                        App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.Y = presentator.Y;
                        App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.Width = presentator.Width;
                        App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.Height = presentator.Height;
                        App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.RenderingHasChanged = true;
                        App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.CalculateFinalDrawCoordinates(
                            scaleFactor, screenWidth, screenHeight);
                        App.Singleton.MainPage.GameControl.MapControl.MagicResistPresentator.Scale =
                            App.Singleton.MainPage.GameControl.StarScaleAnimator.Scale - 0.2f;
                        mapObject.MagicResistCheatTimer += elapsedTime;
                    }

                    // Hidden objects stay visible in the editor, so that they can still be
                    // selected and placed.
                    if (mapObject.IsHidden && AppData.State != AppState.Editor)
                    {
                        presentator.Visible = false;
                    }
                    else
                    {
                        presentator.Visible = true;
                    }

                    // The object counts as discovered when any cell it covers is discovered, and
                    // the index of each covered cell is computed from its Position plus the offset
                    // within its size. The loop checks every cell even after a match, and it runs
                    // only when the area has discovery data at all.
                    if (mapObject.MapAreaRef.TilesDiscovered != null)
                    {
                        bool isOneTileVisible = false;
                        for (int k = 0; k < mapObject.Size.Y; k++)
                        {
                            for (int l = 0; l < mapObject.Size.X; l++)
                            {
                                int actualIndex = AppHelpers.GetSingleMapRelativeIndex(
                                    mapObject.Position + new DarkQuestSilverlight.GridCell(l, k),
                                    mapObject.MapAreaRef);
                                if (mapObject.MapAreaRef.TilesDiscovered[actualIndex])
                                {
                                    isOneTileVisible = true;
                                }
                            }
                        }
                        if (!isOneTileVisible)
                        {
                            presentator.Visible = false;
                        }
                    }

                    // Opacity is set only during gameplay and only for visible sprites, so editor
                    // sprites and hidden ones keep their last opacity. Disarmed objects are drawn
                    // at 0.4, otherwise an active opacity animation wins, otherwise 1.
                    if (AppData.State == AppState.Game)
                    {
                        if (presentator.Visible)
                        {
                            if (mapObject.IsDisarmed)
                            {
                                presentator.Opacity = 0.4f;
                            }
                            else if (mapObject.OpacityAnimation.HasValue)
                            {
                                presentator.Opacity = mapObject.OpacityAnimation.Value;
                            }
                            else
                            {
                                presentator.Opacity = 1.0f;
                            }
                        }
                    }

                    if (mapObject.PrimaryWeaponPresentator != null)
                    {
                        // The presence of the weapon presentator is taken to mean that the attack
                        // and shield presentators exist as well.
                        if (!presentator.Visible || mapObject.IsDead)
                        {
                            mapObject.PrimaryWeaponPresentator.Visible = false;
                            mapObject.PrimaryWeaponAttackPresentator.Visible = false;
                            mapObject.PrimaryShieldPresentator.Visible = false;
                        }
                        else
                        {
                            // During the BattleAttack, BattleResult and BattleShowHurt states the
                            // weapon, attack and shield visibility is left unchanged. Outside
                            // those states only the weapon is shown, and blocking swaps it for the
                            // shield in any state.
                            if (AppData.Session.State == InGameStateId.BattleAttack ||
                                AppData.Session.State == InGameStateId.BattleResult ||
                                AppData.Session.State == InGameStateId.BattleShowHurt)
                            {
                            }
                            else
                            {
                                mapObject.PrimaryWeaponPresentator.Visible = true;
                                mapObject.PrimaryWeaponAttackPresentator.Visible = false;
                                mapObject.PrimaryShieldPresentator.Visible = false;
                            }

                            if (mapObject.IsBlockingAttacksThisTurn && mapObject.PrimaryShieldPresentator != null)
                            {
                                mapObject.PrimaryShieldPresentator.Visible = true;
                                mapObject.PrimaryWeaponPresentator.Visible = false;
                            }
                        }
                    }
                }
            }

            // Children are updated after this node's own lists, each one still checking its own
            // culling flag first.
            if (Children != null)
            {
                for (int i = 0; i < Children.Length; i++)
                {
                    Children[i].Update(elapsedTime, elapsedTimeStart);
                }
            }
        }

        /// <summary>
        /// Removes the presentator and its attachments from the node that holds them. A branch node
        /// removes what it holds itself; it does not track which child has the rest, so it asks
        /// all four children. The layer rules must stay the same as in Add, or the lookup misses.
        /// </summary>
        public void Remove(MapobjectPresentator presentator)
        {
            MapObject mapObject = presentator.Tag as MapObject;
            if (mapObject == null)
            {
                // Untagged presentators are removed only from the Effects list of the node this is
                // called on; the call does not recurse.
                DrawLayers[(int)MapLayerId.Effects].Remove(presentator);
            }
            else if (Children == null || mapObject.Type == MapObjectType.Character || Array.IndexOf(DrawLayers, presentator.DrawLayerRef) >= 0)
            {
                if (mapObject.Layer == MapLayerId.Floor && mapObject.AtlasImage != null)
                    DrawLayers[(int)MapLayerId.FloorAtlas].Remove(presentator);
                else 
                    DrawLayers[(int)mapObject.Layer].Remove(presentator);
                // The weapon and attack presentators are removed only when a shield presentator
                // exists, which matches the rule Add uses when inserting them.
                if (mapObject.PrimaryShieldPresentator != null)
                {
                    DrawLayers[(int)MapLayerId.Shields].Remove(mapObject.PrimaryShieldPresentator);
                    DrawLayers[(int)MapLayerId.Weapons].Remove(mapObject.PrimaryWeaponPresentator);
                    DrawLayers[(int)MapLayerId.Weapons].Remove(mapObject.PrimaryWeaponAttackPresentator);
                }

                if (mapObject.SpellIconPresentators != null)
                {
                    for (int i = 0; i < mapObject.SpellIconPresentators.Length; i++)
                    {
                        DrawLayers[(int)MapLayerId.Effects].Remove(mapObject.SpellIconPresentators[i]);
                    }
                }

                if (mapObject.HealthBarPresentators != null)
                {
                    for (int i = 0; i < mapObject.HealthBarPresentators.Length; i++)
                    {
                        DrawLayers[(int)MapLayerId.Healthbars].Remove(mapObject.HealthBarPresentators[i]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < Children.Length; i++)
                {
                    Children[i].Remove(presentator);
                }
            }
        }

        /// <summary>
        /// Moves the presentator to the front of its layer list (when true) or the back (when
        /// false), along with its attachments. Items earlier in a list are drawn first, so they end
        /// up underneath. The node is found as in Remove, except that a branch asks only its
        /// children; only characters, which the root holds, are reordered.
        /// </summary>
        public void SetDrawOrderAs(MapobjectPresentator presentator, bool firstTrueOrLastFalse)
        {
            MapObject mapObject = presentator.Tag as MapObject;
            // Untagged presentators are always moved to the front of this node's Effects list,
            // whichever way the flag is set.
            if (mapObject == null)
            {
                DrawLayers[(int)MapLayerId.Effects].Remove(presentator);
                DrawLayers[(int)MapLayerId.Effects].Insert(0, presentator);
            }
            else if (Children == null || mapObject.Type == MapObjectType.Character)
            {
                if (mapObject.Layer == MapLayerId.Floor && mapObject.AtlasImage != null)
                {
                    DrawLayers[(int)MapLayerId.FloorAtlas].Remove(presentator);
                    if (firstTrueOrLastFalse)
                        DrawLayers[(int)MapLayerId.FloorAtlas].Insert(0, presentator);
                    else
                        DrawLayers[(int)MapLayerId.FloorAtlas].Add(presentator);
                }
                else
                {
                    DrawLayers[(int)mapObject.Layer].Remove(presentator);
                    if (firstTrueOrLastFalse)
                        DrawLayers[(int)mapObject.Layer].Insert(0, presentator);
                    else
                        DrawLayers[(int)mapObject.Layer].Add(presentator);
                }
                if (mapObject.PrimaryShieldPresentator != null)
                {
                    DrawLayers[(int)MapLayerId.Shields].Remove(mapObject.PrimaryShieldPresentator);
                    DrawLayers[(int)MapLayerId.Weapons].Remove(mapObject.PrimaryWeaponPresentator);
                    DrawLayers[(int)MapLayerId.Weapons].Remove(mapObject.PrimaryWeaponAttackPresentator);
                    // Inserting at index 0 one after another reverses the order: the attack
                    // presentator ends up ahead of the weapon. Appending keeps the weapon ahead of
                    // the attack.
                    if (firstTrueOrLastFalse)
                    {
                        DrawLayers[(int)MapLayerId.Shields].Insert(0,
                            mapObject.PrimaryShieldPresentator);
                        DrawLayers[(int)MapLayerId.Weapons].Insert(0,
                            mapObject.PrimaryWeaponPresentator);
                        DrawLayers[(int)MapLayerId.Weapons].Insert(0,
                            mapObject.PrimaryWeaponAttackPresentator);
                    }
                    else
                    {
                        DrawLayers[(int)MapLayerId.Shields].Add(mapObject.PrimaryShieldPresentator);
                        DrawLayers[(int)MapLayerId.Weapons].Add(mapObject.PrimaryWeaponPresentator);
                        DrawLayers[(int)MapLayerId.Weapons].Add(mapObject.PrimaryWeaponAttackPresentator);
                    }
                }

                if (mapObject.SpellIconPresentators != null)
                {
                    for (int i = 0; i < mapObject.SpellIconPresentators.Length; i++)
                    {
                        DrawLayers[(int)MapLayerId.Effects].Remove(mapObject.SpellIconPresentators[i]);
                        // Moving to the front also reverses the icons, so icons a, b, c become c,
                        // b, a at the head of the list; moving to the back keeps them in their
                        // array order.
                        if (firstTrueOrLastFalse)
                        {
                            DrawLayers[(int)MapLayerId.Effects].Insert(0,
                                mapObject.SpellIconPresentators[i]);
                        }
                        else
                        {
                            DrawLayers[(int)MapLayerId.Effects].Add(mapObject.SpellIconPresentators[i]);
                        }
                    }
                }

                if (mapObject.HealthBarPresentators != null)
                {
                    for (int i = 0; i < mapObject.HealthBarPresentators.Length; i++)
                    {
                        DrawLayers[(int)MapLayerId.Healthbars].Remove(mapObject.HealthBarPresentators[i]);
                        if (firstTrueOrLastFalse)
                        {
                            DrawLayers[(int)MapLayerId.Healthbars].Insert(0,
                                mapObject.HealthBarPresentators[i]);
                        }
                        else
                        {
                            DrawLayers[(int)MapLayerId.Healthbars].Add(mapObject.HealthBarPresentators[i]);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < Children.Length; i++)
                {
                    Children[i].SetDrawOrderAs(presentator, firstTrueOrLastFalse);
                }
            }
        }

        /// <summary>
        /// Adds the presentator at the deepest node that fully contains the object's cells and
        /// stores the chosen list in DrawLayerRef. Remove and SetDrawOrderAs use that reference and
        /// the same layer rules to find it again.
        /// </summary>
        public void Add(MapobjectPresentator presentator)
        {
            bool firstChild = false;
            MapObject mapObject = presentator.Tag as MapObject;
            if (mapObject == null)
            {
                DrawLayers[(int)MapLayerId.Effects].Add(presentator);
                presentator.DrawLayerRef = DrawLayers[(int)MapLayerId.Effects];
            }
            else
            {
                if (Children == null || mapObject.Type == MapObjectType.Character)
                {
                    firstChild = true;
                }
                else
                {
                    // A positive RenderSize overrides Size in either axis. The containment test
                    // includes the far edges, so in a 16 by 16 node a 1 by 1 object at (7,0) fits
                    // child 0, but a 2 by 1 object at (7,3) crosses the middle and stays at the
                    // parent.
                    float w = mapObject.Size.X;
                    float h = mapObject.Size.Y;
                    if (mapObject.RenderSize.X > 0)
                        w = mapObject.RenderSize.X;
                    if (mapObject.RenderSize.Y > 0)
                        h = mapObject.RenderSize.Y;
                    float tempX = mapObject.Position.X;
                    float tempY = mapObject.Position.Y;
                    float tempW = mapObject.Position.X + w;
                    float tempH = mapObject.Position.Y + h;

                    bool added = false;
                    // Children are tried in index order and the first one that fits wins, so there
                    // is no double insertion.
                    for (int i = 0; i < Children.Length; i++)
                    {
                        if (tempX >= Children[i].X &&
                            tempY >= Children[i].Y &&
                            tempW <= Children[i].X + Children[i].Width &&
                            tempH <= Children[i].Y + Children[i].Height)
                        {
                            added = true;
                            Children[i].Add(presentator);
                            break;
                        }
                    }
                    if (!added)
                    {
                        firstChild = true;
                    }
                }
                if (firstChild)
                {
                    // A floor object with an atlas image goes to the FloorAtlas list instead of
                    // Floor, and Remove and SetDrawOrderAs repeat this same test.
                    if (mapObject.Layer == MapLayerId.Floor && mapObject.AtlasImage != null)
                        presentator.DrawLayerRef = DrawLayers[(int)MapLayerId.FloorAtlas];
                    else
                        presentator.DrawLayerRef = DrawLayers[(int)mapObject.Layer];
                    presentator.DrawLayerRef.Add(presentator);

                    // The attachments are stored in the owner's node, in the Shields, Weapons,
                    // Effects and Healthbars lists, so they are culled and updated together with
                    // their owner.
                    if (mapObject.PrimaryShieldPresentator != null)
                    {
                        DrawLayers[(int)MapLayerId.Shields].Add(mapObject.PrimaryShieldPresentator);
                        DrawLayers[(int)MapLayerId.Weapons].Add(mapObject.PrimaryWeaponPresentator);
                        DrawLayers[(int)MapLayerId.Weapons].Add(mapObject.PrimaryWeaponAttackPresentator);

                        mapObject.PrimaryShieldPresentator.DrawLayerRef = DrawLayers[(int)MapLayerId.Shields];
                        mapObject.PrimaryWeaponPresentator.DrawLayerRef = DrawLayers[(int)MapLayerId.Weapons];
                        mapObject.PrimaryWeaponAttackPresentator.DrawLayerRef = DrawLayers[(int)MapLayerId.Weapons];
                    }
                    if (mapObject.SpellIconPresentators != null)
                    {
                        for (int i = 0; i < mapObject.SpellIconPresentators.Length; i++)
                        {
                            DrawLayers[(int)MapLayerId.Effects].Add(mapObject.SpellIconPresentators[i]);
                            mapObject.SpellIconPresentators[i].DrawLayerRef = DrawLayers[(int)MapLayerId.Effects];
                        }
                    }

                    if (mapObject.HealthBarPresentators != null)
                    {
                        for (int i = 0; i < mapObject.HealthBarPresentators.Length; i++)
                        {
                            DrawLayers[(int)MapLayerId.Healthbars].Add(mapObject.HealthBarPresentators[i]);
                            mapObject.HealthBarPresentators[i].DrawLayerRef = DrawLayers[(int)MapLayerId.Effects];
                        }
                    }
                }
            }
        }
    }
}
