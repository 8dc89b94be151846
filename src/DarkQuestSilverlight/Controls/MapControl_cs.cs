namespace DarkQuestSilverlight.Controls
{
    public partial class MapControl
    {
        /// <summary>
        /// Every element field below is null until InitializeComponent runs, and stays null if the
        /// layout has no element of that name.
        /// </summary>
        internal System.Windows.Controls.Canvas LayoutRoot;
        internal System.Windows.Controls.Canvas LayerContainer;
        /// <summary>
        /// Each field's type must match its XAML element, or the cast in InitializeComponent throws
        /// InvalidCastException.
        /// </summary>
        internal System.Windows.Controls.Canvas FloorLayer;
        internal System.Windows.Controls.Canvas FloorAtlasLayer;
        internal System.Windows.Controls.Canvas GroundDebrisLayer;
        internal System.Windows.Controls.Canvas MovementOverlayCanvas;
        internal System.Windows.Controls.Canvas WallLayer;
        internal System.Windows.Controls.Canvas SpecialBeforeUnits;
        internal System.Windows.Controls.Canvas SpecialLayer;
        internal System.Windows.Controls.Canvas LootGoldLayer;
        internal System.Windows.Controls.Canvas LootLayer;
        /// <summary>
        /// An Image among the layer canvases, so its lookup casts to Image rather than Canvas.
        /// </summary>
        internal System.Windows.Controls.Image UnitTurnGlowImage;
        internal System.Windows.Controls.Canvas UnitsLayer;
        internal System.Windows.Controls.Canvas ShieldsLayer;
        internal System.Windows.Controls.Canvas WeaponsLayer;
        internal System.Windows.Controls.Canvas SpecialAfterUnits;
        internal System.Windows.Controls.Canvas EffectsLayer;
        internal System.Windows.Controls.Canvas FogLayer;
        internal System.Windows.Controls.Canvas InterfacesLayer;
        internal System.Windows.Controls.Canvas UnitInterfaces;
        /// <summary>
        /// textBlock15 comes before textBlock1 here and in InitializeComponent; binding goes by
        /// name, so this order has no effect.
        /// </summary>
        internal System.Windows.Controls.TextBlock textBlock15;
        internal System.Windows.Controls.TextBlock textBlock1;
        internal System.Windows.Controls.TextBlock textBlock2;
        internal System.Windows.Controls.TextBlock textBlock3;
        internal System.Windows.Controls.TextBlock textBlock4;
        internal System.Windows.Controls.TextBlock textBlock5;
        internal System.Windows.Controls.TextBlock textBlock6;
        internal System.Windows.Controls.TextBlock textBlock7;
        internal System.Windows.Controls.TextBlock textBlock8;
        internal System.Windows.Controls.TextBlock textBlock9;
        internal System.Windows.Controls.TextBlock textBlock10;
        internal System.Windows.Controls.TextBlock textBlock11;
        internal System.Windows.Controls.TextBlock textBlock12;
        internal System.Windows.Controls.TextBlock textBlock13;
        internal System.Windows.Controls.TextBlock textBlock14;
        internal System.Windows.Controls.TextBlock textBlock16;
        internal System.Windows.Controls.TextBlock textBlock17;
        internal System.Windows.Controls.TextBlock textBlock18;
        internal System.Windows.Controls.TextBlock textBlock19;
        internal System.Windows.Controls.TextBlock textBlock20;
        internal System.Windows.Controls.TextBlock textBlock21;
        internal System.Windows.Controls.TextBlock textBlock22;
        internal System.Windows.Controls.TextBlock textBlock23;
        internal System.Windows.Controls.TextBlock textBlock24;
        internal System.Windows.Controls.TextBlock textBlock25;
        internal System.Windows.Controls.TextBlock textBlock26;
        internal System.Windows.Controls.TextBlock textBlock27;
        internal System.Windows.Controls.TextBlock textBlock28;
        internal System.Windows.Controls.TextBlock textBlock29;
        internal System.Windows.Controls.TextBlock textBlock30;
        internal System.Windows.Controls.TextBlock textBlock31;
        internal System.Windows.Controls.TextBlock textBlock32;
        internal System.Windows.Controls.TextBlock textBlock33;
        internal System.Windows.Controls.TextBlock textBlock34;
        internal System.Windows.Controls.Canvas TextEffectsInterface;
        internal System.Windows.Controls.Image ArrowHelper1;
        internal System.Windows.Controls.Canvas HealthbarLayer;
        internal System.Windows.Controls.Canvas EditLayer;
        internal System.Windows.Controls.Border SelectionHighlight;
        internal System.Windows.Controls.Border GridHighlight;
        /// <summary>
        /// Sixteen numbered borders, 0 through 15, each bound by its own name; adding one needs
        /// both a field and a lookup.
        /// </summary>
        internal System.Windows.Controls.Border PathEngineVisual0;
        internal System.Windows.Controls.Border PathEngineVisual1;
        internal System.Windows.Controls.Border PathEngineVisual2;
        internal System.Windows.Controls.Border PathEngineVisual3;
        internal System.Windows.Controls.Border PathEngineVisual4;
        internal System.Windows.Controls.Border PathEngineVisual5;
        internal System.Windows.Controls.Border PathEngineVisual6;
        internal System.Windows.Controls.Border PathEngineVisual7;
        internal System.Windows.Controls.Border PathEngineVisual8;
        internal System.Windows.Controls.Border PathEngineVisual9;
        internal System.Windows.Controls.Border PathEngineVisual10;
        internal System.Windows.Controls.Border PathEngineVisual11;
        internal System.Windows.Controls.Border PathEngineVisual12;
        internal System.Windows.Controls.Border PathEngineVisual13;
        internal System.Windows.Controls.Border PathEngineVisual14;
        internal System.Windows.Controls.Border PathEngineVisual15;
        /// <summary>
        /// FindName matches this exact spelling, so the XAML name must read GridhightTextBorder as
        /// well.
        /// </summary>
        internal System.Windows.Controls.Border GridhightTextBorder;
        internal System.Windows.Controls.TextBlock GridHighlightText;
        internal System.Windows.Controls.TextBlock DebugText;

        /// <summary>
        /// Set before LoadComponent runs, so any later InitializeComponent call returns early, even
        /// after a load that threw.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Loads the XAML layout once and binds each named element to its field, as GameControl does.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/DarkQuestSilverlight;component/Controls/MapControl.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Canvas)(this.FindName("LayoutRoot")));
            this.LayerContainer = ((System.Windows.Controls.Canvas)(this.FindName("LayerContainer")));
            this.FloorLayer = ((System.Windows.Controls.Canvas)(this.FindName("FloorLayer")));
            this.FloorAtlasLayer = ((System.Windows.Controls.Canvas)(this.FindName("FloorAtlasLayer")));
            this.GroundDebrisLayer = ((System.Windows.Controls.Canvas)(this.FindName("GroundDebrisLayer")));
            this.MovementOverlayCanvas = ((System.Windows.Controls.Canvas)(this.FindName("MovementOverlayCanvas")));
            this.WallLayer = ((System.Windows.Controls.Canvas)(this.FindName("WallLayer")));
            this.SpecialBeforeUnits = ((System.Windows.Controls.Canvas)(this.FindName("SpecialBeforeUnits")));
            this.SpecialLayer = ((System.Windows.Controls.Canvas)(this.FindName("SpecialLayer")));
            this.LootGoldLayer = ((System.Windows.Controls.Canvas)(this.FindName("LootGoldLayer")));
            this.LootLayer = ((System.Windows.Controls.Canvas)(this.FindName("LootLayer")));
            this.UnitTurnGlowImage = ((System.Windows.Controls.Image)(this.FindName("UnitTurnGlowImage")));
            this.UnitsLayer = ((System.Windows.Controls.Canvas)(this.FindName("UnitsLayer")));
            this.ShieldsLayer = ((System.Windows.Controls.Canvas)(this.FindName("ShieldsLayer")));
            this.WeaponsLayer = ((System.Windows.Controls.Canvas)(this.FindName("WeaponsLayer")));
            this.SpecialAfterUnits = ((System.Windows.Controls.Canvas)(this.FindName("SpecialAfterUnits")));
            this.EffectsLayer = ((System.Windows.Controls.Canvas)(this.FindName("EffectsLayer")));
            this.FogLayer = ((System.Windows.Controls.Canvas)(this.FindName("FogLayer")));
            this.InterfacesLayer = ((System.Windows.Controls.Canvas)(this.FindName("InterfacesLayer")));
            this.UnitInterfaces = ((System.Windows.Controls.Canvas)(this.FindName("UnitInterfaces")));
            this.textBlock15 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock15")));
            this.textBlock1 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock1")));
            this.textBlock2 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock2")));
            this.textBlock3 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock3")));
            this.textBlock4 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock4")));
            this.textBlock5 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock5")));
            this.textBlock6 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock6")));
            this.textBlock7 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock7")));
            this.textBlock8 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock8")));
            this.textBlock9 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock9")));
            this.textBlock10 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock10")));
            this.textBlock11 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock11")));
            this.textBlock12 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock12")));
            this.textBlock13 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock13")));
            this.textBlock14 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock14")));
            this.textBlock16 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock16")));
            this.textBlock17 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock17")));
            this.textBlock18 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock18")));
            this.textBlock19 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock19")));
            this.textBlock20 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock20")));
            this.textBlock21 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock21")));
            this.textBlock22 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock22")));
            this.textBlock23 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock23")));
            this.textBlock24 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock24")));
            this.textBlock25 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock25")));
            this.textBlock26 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock26")));
            this.textBlock27 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock27")));
            this.textBlock28 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock28")));
            this.textBlock29 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock29")));
            this.textBlock30 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock30")));
            this.textBlock31 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock31")));
            this.textBlock32 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock32")));
            this.textBlock33 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock33")));
            this.textBlock34 = ((System.Windows.Controls.TextBlock)(this.FindName("textBlock34")));
            this.TextEffectsInterface = ((System.Windows.Controls.Canvas)(this.FindName("TextEffectsInterface")));
            this.ArrowHelper1 = ((System.Windows.Controls.Image)(this.FindName("ArrowHelper1")));
            this.HealthbarLayer = ((System.Windows.Controls.Canvas)(this.FindName("HealthbarLayer")));
            this.EditLayer = ((System.Windows.Controls.Canvas)(this.FindName("EditLayer")));
            this.SelectionHighlight = ((System.Windows.Controls.Border)(this.FindName("SelectionHighlight")));
            this.GridHighlight = ((System.Windows.Controls.Border)(this.FindName("GridHighlight")));
            this.PathEngineVisual0 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual0")));
            this.PathEngineVisual1 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual1")));
            this.PathEngineVisual2 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual2")));
            this.PathEngineVisual3 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual3")));
            this.PathEngineVisual4 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual4")));
            this.PathEngineVisual5 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual5")));
            this.PathEngineVisual6 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual6")));
            this.PathEngineVisual7 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual7")));
            this.PathEngineVisual8 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual8")));
            this.PathEngineVisual9 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual9")));
            this.PathEngineVisual10 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual10")));
            this.PathEngineVisual11 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual11")));
            this.PathEngineVisual12 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual12")));
            this.PathEngineVisual13 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual13")));
            this.PathEngineVisual14 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual14")));
            this.PathEngineVisual15 = ((System.Windows.Controls.Border)(this.FindName("PathEngineVisual15")));
            this.GridhightTextBorder = ((System.Windows.Controls.Border)(this.FindName("GridhightTextBorder")));
            this.GridHighlightText = ((System.Windows.Controls.TextBlock)(this.FindName("GridHighlightText")));
            this.DebugText = ((System.Windows.Controls.TextBlock)(this.FindName("DebugText")));
        }
    }
}
