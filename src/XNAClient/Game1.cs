/*
 * Drives the client's whole frame for a touch-screen build: a splash-screen state machine,
 * per-frame input and UI updates, and drawing of a retained UI tree whose map layers are drawn as
 * batched textured quads plus a fog-of-war mesh. Game1 holds one instance in Singleton;
 * LoadSplashAndShaders, Initialize and LoadEverything load shaders, textures, fonts and game data,
 * and Update and Draw then run each frame. Update turns raw touch data into mouse-style events for
 * System.Windows.Application and advances game logic, but only in the states where the UI exists.
 * Draw walks the UI tree recursively, and every quad ends up in AppMain.Renderer's shared batch
 * arrays through DrawUserPrimitive, DrawUserPrimitivePrecalculated or the atlas Begin/End pair.
 * Fog state persists in static arrays that are rebuilt whenever the map object changes.
 */
namespace XNAClient
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using Sce.PlayStation.Core;
	using Sce.PlayStation.Core.Environment;
	using Sce.PlayStation.Core.Graphics;
	using Sce.PlayStation.Core.Input;

	using CyroRix;

	using DarkQuestSilverlight;
	using DarkQuestSilverlight.Controls;
	using static DarkQuestSilverlight.PresentatorHelpers;

	using DarkQuestVITA;

	using System.Windows;
	using System.Windows.Controls;

	using Vector2 = Sce.PlayStation.Core.Vector2;
	using Vector3 = Sce.PlayStation.Core.Vector3;
	using Vector4 = Sce.PlayStation.Core.Vector4;


	public class Game1
	{
		/// <summary>
		/// Set by the constructor, so it refers to the most recently constructed Game1.
		/// </summary>
		static public Game1 Singleton;
		
		public int ZoomLevel = 1;
		/// <summary>
		/// Splash and transition phases. Draw moves between them, and Update only runs UI logic in
		/// Loading, FirstUpdateAfterLoading, FadingOut, FadingInMenu and Game.
		/// </summary>
		private enum SplashStateId
		{
			DrawOnce,
			Loading,
			FadeOutLoadingEnterPressStart,
			WaitPressStartGamepad,
			Game,
			FirstUpdateAfterLoading,
			FadingOut,
			FadingInMenu,
		}

		/// <summary>
		/// Starts on the title image waiting for a touch; the company splash and menu loading
		/// follow from Draw's transitions.
		/// </summary>
		private SplashStateId SplashState = SplashStateId.WaitPressStartGamepad;

		public bool HasLoaded;
		/// <summary>
		/// One-texel-style fill texture used for solid rectangles, for backgrounds with no image,
		/// and as the fallback when a quad's texture is null.
		/// </summary>
		public static Texture2D WhiteTexture;
		
		public static CustomFont FontNoShadow;
		public static CustomFont FontNoShadowItalic;
		
		public static CustomFont Font;
		public static CustomFont FontUnderline;
		public static CustomFont FontItalic;
		public static CustomFont TextEffect;
		public static CustomFont FontOrange;

		public Texture2D SplashCompany;
		public static Texture2D SplashGame;
		/// <summary>
		/// Opacity handed to DrawBlackScreenWithAlpha; Draw ramps it toward 1 in the fade-out
		/// states and toward 0 in the fade-in states.
		/// </summary>
		private float FadeAlpha;

		public static ShaderProgram quadRenderEffect;
		public static ShaderProgram quadRenderEffectHighlight;
		const double TimerDelay = 170.0f;

		double LastTimeMouseLeftUp;

		/// <summary>
		/// Touch sample from the last frame that had one; comparing its Status with the current one
		/// detects the frame a press begins.
		/// </summary>
		TouchData lastTouchData = new TouchData();
		
		/// <summary>
		/// -10000 is an off-screen position reported while nothing touches the screen, so no
		/// control underneath reacts to it.
		/// </summary>
		float lastMousePointX = -10000;
		float lastMousePointY = -10000;
		bool hadTouchLastFrame = false;
		float newMousePointX = -10000;
		float newMousePointY = -10000;

		/// <summary>
		/// Map scroll offset multiplied by ScaleFactor, refreshed in the Game state of Draw and
		/// added to every precalculated map quad and fog vertex.
		/// </summary>
		public float RenderMapScrollingTransformedX;
		public float RenderMapScrollingTransformedY;

		/// <summary>
		/// Fog mesh data shared by CreateFogOfWarVertices and DrawFogofWar: base positions, a
		/// per-frame copy that gets the scroll offset, per-vertex colors with alpha carried in Z,
		/// and the alphas that fade as tiles are discovered.
		/// </summary>
		private static Vector3[] FogVertices;
		private static Vector2[] FogTextureCoordinates;
		private static Vector3[] FogVerticesRenderCopy;
		private static Vector4[] FogVertexColors;
		private static float[] FogAlphas;
		private static short[] FogIndices;
		private static int FogRenderIndexCount;
		/// <summary>
		/// Map object the fog mesh was last built for; a different reference makes DrawFogofWar
		/// rebuild it.
		/// </summary>
		private static MapArea lastMapAreaVerticesCreated;
		private VertexBuffer FogVertexBuffer;
		
		/// <summary>
		/// Registers this instance as Singleton and picks the hardware settings profile before
		/// anything is loaded.
		/// </summary>
		public Game1()
		{
			Singleton = this;

			AppData.SettingsId = HardwareSettings.IPhone; 
		}


		/// <summary>
		/// Static, so it can run before any Game1 exists. Binding slot 0 of both shaders receives
		/// the back-buffer size in every Draw call, and SplashGame and WhiteTexture must be loaded
		/// before the first DrawSplashGame.
		/// </summary>
		static public void LoadSplashAndShaders()
		{
			quadRenderEffect = new ShaderProgram("/Application/shaders/Simple.cgx");
			quadRenderEffectHighlight = new ShaderProgram("/Application/shaders/Highlight.cgx");
			quadRenderEffect.SetUniformBinding(0, "BackBufferSize");
			quadRenderEffectHighlight.SetUniformBinding(0, "BackBufferSize");
			quadRenderEffectHighlight.SetUniformBinding(1, "HighColor");

			
			SplashGame = new Texture2D(@"\Application\Content\Images\Interface\cg.png", false, PixelFormat.Rgba4444);
			WhiteTexture = new Texture2D(@"\Application\Resources\white.png", false, PixelFormat.Rgba4444);
		}

		
		/// <summary>
		/// Starts loading the logo that DrawSplashCompany stretches across the screen.
		/// </summary>
		public void Initialize()
		{
			SplashCompany = AppMain.LoadAsyncTexture("\\Application\\Resources\\companyLogo.png", PixelFormat.Rgba);
		}

		/// <summary>
		/// Loads everything the menu and game need: font textures, template data, the UI object
		/// tree and the fog texture. The order matters: SetScreenDimensions reads
		/// App.Singleton.MainPage and Application.Current, so both must exist before it runs.
		/// </summary>
		public void LoadEverything()
		{
			Texture2D RenderMyriadProBold30TextureRef = AppMain.LoadAsyncTexture("\\Application\\Resources\\RenderMyriadProBold30Texture.png");
			Texture2D RenderMyriadProBold30ItalicNoShadow = AppMain.LoadAsyncTexture("\\Application\\Resources\\RenderMyriadProBold30ItalicNoShadow.png");
			Texture2D RenderMyriadProBold30NoShadow = AppMain.LoadAsyncTexture("\\Application\\Resources\\RenderMyriadProBold30NoShadow.png");
			Texture2D RenderMyriadProBold30Italic = AppMain.LoadAsyncTexture("\\Application\\Resources\\RenderMyriadProBold30Italic.png");
			Texture2D RenderMyriadProBold30Underline = AppMain.LoadAsyncTexture("\\Application\\Resources\\RenderMyriadProBold30Underline.png");
			Texture2D TextEffectFontRender = AppMain.LoadAsyncTexture("\\Application\\Resources\\TextEffectFonRender.png");
			Texture2D OrangeFontRender = AppMain.LoadAsyncTexture("\\Application\\Resources\\OrangeFontRender.png");
		
			// Each font pairs a glyph-layout image path with the render texture loaded
			// asynchronously just above it.
			Font = new CustomFont("\\Application\\Resources\\MyriadProBold30Texture.png", RenderMyriadProBold30TextureRef);
			FontNoShadowItalic = new CustomFont("\\Application\\Resources\\MyriadProBold30ItalicNoShadow.png", RenderMyriadProBold30ItalicNoShadow);
			FontNoShadow = new CustomFont("\\Application\\Resources\\MyriadProBold30NoShadow.png", RenderMyriadProBold30NoShadow);
			FontItalic = new CustomFont("\\Application\\Resources\\MyriadProBold30Italic.png", RenderMyriadProBold30Italic);
			FontUnderline = new CustomFont("\\Application\\Resources\\MyriadProBold30Underline.png", RenderMyriadProBold30Underline);
			TextEffect = new CustomFont("\\Application\\Resources\\TextEffectFont.png", TextEffectFontRender);
			FontOrange = new CustomFont("\\Application\\Resources\\OrangeFont.png", OrangeFontRender);
			// Per-glyph width corrections for the orange font only, applied on the left or right
			// side of the listed characters.
			FontOrange.FixSizeLeft('c', 5);
			FontOrange.FixSizeLeft('e', 3);
			FontOrange.FixSizeRight('r', 2);
			FontOrange.FixSizeLeft('u', 2);


			// Flat per-character spacing adjustments; the negative values pull letters closer
			// together, and each font uses its own amount.
			FontNoShadowItalic.CharacterWidthFlatSpaceFactor = -1;
			FontUnderline.CharacterWidthFlatSpaceFactor = -7;
			Font.CharacterWidthFlatSpaceFactor = -7;
			FontItalic.CharacterWidthFlatSpaceFactor = -7.1f;
			TextEffect.CharacterWidthFlatSpaceFactor = -12.5f;
			FontOrange.CharacterWidthFlatSpaceFactor = -22.5f;

			FontItalic.LineHeightFactor = 0.8f;

			{
				// All listed XML files are merged into one TemplateMonster in array order, and the
				// result is then published through AppData.Templates.
				TemplateMonster tempMonsters = new TemplateMonster();
				string[] testFiles = {"Data.Xml", "DataPowers.Xml", "DataItems.Xml", "DataScripts.Xml", "DataPowersExpansion.Xml" };
				string rootPath = @"E:\SVN\DungeonsofAzkallor\DarkQuestSilverlight\Content\";
				rootPath = @"\Application\Content\";
				for (int i = 0; i < testFiles.Length; i++)
				{
					// Each stream is opened read-only and closed right after its Load, so only one
					// data file is open at a time.
					Stream myStream = File.Open(rootPath + testFiles[i], FileMode.Open, FileAccess.Read);
					tempMonsters.Load(myStream);
					myStream.Close();
				}
				
				AppData.Templates = tempMonsters;
			}
			int backBufferWidth = AppMain.BackBufferWidth;
			int backBufferHeight = AppMain.BackBufferHeight;
			// A fresh Application and App are created here, and MainPage becomes the root visual
			// that Update and Draw traverse every frame.
			System.Windows.Application.Current = new System.Windows.Application();
			App.Singleton = new App();
			UserControl RootVisual = App.Singleton.MainPage;
			System.Windows.Application.Current.RootVisual = App.Singleton.MainPage;
			// Sizes the new root to the back buffer. The root's size differs on this first call,
			// so this call also runs Transform and GameControl.OnFinishedLoading.
			SetScreenDimensions();


			Texture2D wallTexture = null;

			wallTexture = AppMain.LoadAsyncTexture("/Application/Content/Images/Tilesets/blueDungeon/wall_tile5.png");

		
			// Registered under a relative key; DrawFogofWar looks the fog texture up under this
			// same string.
			TextureCache.Add("../Content/Images/Tilesets/blueDungeon/wall_tile5.png", wallTexture);
		}

		/// <summary>
		/// Keeps the root UI element and the Application screen metrics equal to the back buffer.
		/// Update calls it every frame, but the costly layout pass only runs when the size changed.
		/// </summary>
		private void SetScreenDimensions()
		{

			int backBufferWidth = AppMain.BackBufferWidth;
			int backBufferHeight = AppMain.BackBufferHeight;

			UserControl RootVisual = App.Singleton.MainPage;
			bool hadAdjustment = false;
			// Compared before overwriting, so a change in back-buffer size is noticed exactly
			// once.
			if (RootVisual.Width != backBufferWidth ||
				RootVisual.Height != backBufferHeight)
			{
				hadAdjustment = true;
			}
			// The root sizing is fixed: auto-sizing is turned off and width, height and the
			// restricted limits all copy the screen rectangle.
			RootVisual.ScreenCoordinates = new ScreenCoordinates(0, 0, backBufferWidth, backBufferHeight);
			RootVisual.AutoHeight = false;
			RootVisual.AutoWidth = false;
			RootVisual.Width = RootVisual.ScreenCoordinates.Width;
			RootVisual.Height = RootVisual.ScreenCoordinates.Height;
			RootVisual.RestrictedWidth = RootVisual.ScreenCoordinates.Width;
			RootVisual.RestrictedHeight = RootVisual.ScreenCoordinates.Height;
			System.Windows.Application.Current.ScreenWidth = RootVisual.ScreenCoordinates.Width;
			System.Windows.Application.Current.ScreenHeight = RootVisual.ScreenCoordinates.Height;

			System.Windows.Application.Current.ScaleFactor = 1.0f;
			// UI scale is the back-buffer height relative to a 720-pixel reference. At 544 pixels
			// high, ScaleFactor = 544/720 ≈ 0.756 and ScaleFactorReverse = 720/544 ≈ 1.324.
			System.Windows.Application.Current.ScaleFactor = System.Windows.Application.Current.ScreenHeight / 720.0f;
			System.Windows.Application.Current.ScaleFactorReverse = 720.0f / System.Windows.Application.Current.ScreenHeight;
			// Only after a size change: the tree is re-laid out for the new dimensions and the
			// game control is told loading finished.
			if (hadAdjustment)
			{
				System.Windows.Application.Current.Transform(backBufferWidth, backBufferHeight);
				App.Singleton.MainPage.GameControl.OnFinishedLoading();
			}

		}

		public void LoadContent()
		{
		}

		/// <summary>
		/// Per-frame logic. The blink timer and audio always advance, while touch handling and
		/// UI/game updates only run once the UI tree exists and is shown, which is the state list
		/// below.
		/// </summary>
		public void Update(float elapsedTime, float elapsedTimeSTart)
		{
			// Flips BlinkTrueFalse every 0.8 seconds of elapsedTime; this drives the blinking
			// start prompt in DrawSplashGame.
			ShowPressStartCountdown -= elapsedTime;
			if (ShowPressStartCountdown <= 0.0f)
			{
				BlinkTrueFalse = !BlinkTrueFalse;
				ShowPressStartCountdown = 0.8f;
			}

			// These are the states in which LoadEverything's UI is in use. The title screen and
			// DrawOnce only need audio.
			if (SplashState == SplashStateId.Game||
				SplashState == SplashStateId.Loading||
				SplashState == SplashStateId.FirstUpdateAfterLoading||
				SplashState == SplashStateId.FadingInMenu||
				SplashState == SplashStateId.FadingOut)
			{
				// Despite the field name, this stores the frame's elapsed time, not a running
				// total.
				App.Singleton.mTotalSecondsElapsed = elapsedTime;
				SetScreenDimensions();
				// Remembers last frame's tooltip visibility and clears it; the input and update
				// calls below set it again if a tooltip is still wanted.
				App.Singleton.MainPage.TooltipVisibilityLastFrame = App.Singleton.MainPage.IsTooltipVisible;
				App.Singleton.MainPage.IsTooltipVisible = false;
				var touches = Touch.GetData(0);
				bool hadStartTouch = false;
				bool hadEndTouch = false;
				bool hadStartRightTouch = false;
				bool hadEndRightTouch = false;


				// Only the first touch point is used, so multi-touch acts as a single pointer.
				if (touches.Count > 0)
				{
					lastMousePointX = newMousePointX;
					lastMousePointY = newMousePointY;
					// The raw coordinate is shifted by +0.5 into 0..1 and then scaled to pixels.
					// For example, X = 0.25 on a 960-wide buffer gives (0.75) × 960 = 720.
					newMousePointX = (float)((touches[0].X + 0.5f) * AppMain.BackBufferWidth);
					newMousePointY = (float)((touches[0].Y + 0.5f) * AppMain.BackBufferHeight);
					// A press starts only on a Down sample after an Up one, so holding a finger
					// down produces one start event, not one per frame.
					if (touches[0].Status == TouchStatus.Down && lastTouchData.Status == TouchStatus.Up)
					{
						hadStartTouch = true;
					}
	
					hadTouchLastFrame = true;
					lastTouchData = touches[0];
				}
				else
				{
					// The first empty frame after a touch reports the release at the last known
					// position; the pointer is not moved off screen until the following empty
					// frame.
					if (hadTouchLastFrame)
					{
						hadEndTouch = true;
						hadTouchLastFrame = false;

					}
					else
					{
						// Previous and current positions move to the off-screen value, so hover
						// state is dropped one frame after the release.
						lastMousePointX = newMousePointX;
						lastMousePointY = newMousePointY;
						newMousePointX = -10000;
						newMousePointY = -10000;
						
					}
				}

				// Right-button events are never produced from touch, and the pair of current and
				// previous positions lets the UI compute drag deltas.
				System.Windows.Application.Current.ProccessMouseInput(newMousePointX,
																	newMousePointY,
																	lastMousePointX,
																	lastMousePointY,
																	hadStartTouch,
																	hadEndTouch,
																	hadStartRightTouch,
																	hadEndRightTouch,
																	false);
				System.Windows.Application.Current.InputTextTyper.Update();

				// Game logic runs after input, then visuals and presentators update, and the final
				// Transform lays out the tree with this frame's changes before Draw uses it.
				AppFunctionsManager.Update(elapsedTime, elapsedTimeSTart);
				
				((MainPage)(System.Windows.Application.Current.RootVisual)).UpdateVisuals(elapsedTime, elapsedTimeSTart);
				PresentatorFunctions.UpdatePresentationState(elapsedTime, elapsedTimeSTart);
				System.Windows.Application.Current.Transform(AppMain.BackBufferWidth, AppMain.BackBufferHeight);

			}
			// Runs in every state, so music and sounds keep playing during the splash screens.
			AppAudio.Update(elapsedTime, elapsedTimeSTart);		
		}

		
		float CameraShakeSpeed = 0;
		DarkQuestSilverlight.Vector2 CameraShakeDirection;
		float CameraShakeDistance = 0;
		DarkQuestSilverlight.Vector2 CameraShakePosition;

		float ShowPressStartCountdown;
		public bool BlinkTrueFalse = false;

		/// <summary>
		/// Draws a black full-screen quad, then the company logo as a square 95% of the screen
		/// height, centered.
		/// </summary>
		void DrawSplashCompany()
		{
			
			float MasterScale = 0.95f; 

			float storeMasterScale = MasterScale;

			// On a 960×544 buffer: side = 544 × 0.95 = 516.8, x = (960 − 516.8)/2 = 221.6, y =
			// (544 − 516.8)/2 = 13.6.
			float width = AppMain.BackBufferHeight * storeMasterScale;
			float x = (AppMain.BackBufferWidth - width) / 2;
			float y = (AppMain.BackBufferHeight - width) / 2;
			
			// WhiteTexture tinted black acts as a solid clear to black behind the logo.
			DrawUserPrimitive(0, 0, (float)(AppMain.BackBufferWidth), (float)(AppMain.BackBufferHeight), WhiteTexture, Color.Black, 0, Vector2.Zero, new Vector4(0, 0, 1, 1), quadRenderEffect);
					

			DrawUserPrimitive(x, y, (float)(width), (float)(width), SplashCompany, Color.White, 0, Vector2.Zero, new Vector4(0, 0, 1, 1), quadRenderEffect);
		}

		/// <summary>
		/// Draws the title image and, while waiting for a touch, the blinking start prompt.
		/// </summary>
		void DrawSplashGame()
		{
			
			float MasterScale = AppMain.BackBufferHeight / 720.0f; 
			float MasterScaleReverse = 720.0f / AppMain.BackBufferHeight; 
			float width = AppMain.BackBufferWidth;
			// Height equals the screen width, so the image is drawn as a square spanning the full
			// width from x = 0. On a wide screen it extends past the bottom edge.
			float height = AppMain.BackBufferWidth;
			float x = (AppMain.BackBufferWidth - width) / 2f;
			var yTop = (int)(70 * MasterScale);

			DrawUserPrimitive(x, 0, (float)(width), (float)(height), SplashGame, Color.White, 0, Vector2.Zero, new Vector4(0, 0, 1, 1), quadRenderEffect);

			// The prompt is drawn only on frames where BlinkTrueFalse is true, which makes it
			// blink with Update's 0.8-second timer.
			if (SplashState == SplashStateId.WaitPressStartGamepad)
			{
				if (BlinkTrueFalse)
				{
					MasterScale *= 0.9f;
				
					CustomFont Font = FontOrange;

					var v = Font.MeasureString(pressStartContinueString);
					v *= MasterScale;
					// The measured width is scaled by the same factor used to draw, which centers
					// the text horizontally. It is placed at 75% of the screen height; at 544
					// pixels high the scale is 544/720 × 0.9 ≈ 0.68.
					Font.DrawString(pressStartContinueString, (AppMain.BackBufferWidth - v.X) / 2, AppMain.BackBufferHeight * 0.75f, Color.White, MasterScale, 0, 0, quadRenderEffect);
				}
			}
		}


		/// <summary>
		/// Kept as a StringBuilder because MeasureString and DrawString take that type.
		/// </summary>
		StringBuilder pressStartContinueString = new StringBuilder("Touch screen to start");
		

		/// <summary>
		/// Draws one frame and advances the splash state machine. The path from the initial state
		/// is WaitPressStartGamepad → (touch) DrawOnce → FirstUpdateAfterLoading → FadingOut (1.4
		/// s) → FadingInMenu (2 s) → Game. Separately, Loading → FadeOutLoadingEnterPressStart →
		/// WaitPressStartGamepad.
		/// </summary>
		public void	Draw(float elapsedTime, float elapsedTimeStart)
		{
			// The shaders read the back-buffer size from slot 0 to map pixel positions, so it is
			// refreshed every frame in case the buffer size changed.
			quadRenderEffect.SetUniformValue(0, new float[]{AppMain.BackBufferWidth,AppMain.BackBufferHeight,0,0});
			quadRenderEffectHighlight.SetUniformValue(0, new float[]{AppMain.BackBufferWidth,AppMain.BackBufferHeight,0,0});
			switch (SplashState)
			{
				// Shows the company splash for one frame before the menu loads in the next state,
				// so the load's stall happens behind a visible image.
				case SplashStateId.DrawOnce:
					
					DrawSplashCompany();
					SplashState = SplashStateId.FirstUpdateAfterLoading;
					break;
				// Draws the company splash once and moves straight on to fading toward the title
				// screen.
				case SplashStateId.Loading:
					DrawSplashCompany();
					SplashState = SplashStateId.FadeOutLoadingEnterPressStart;
					break;
				case SplashStateId.FadeOutLoadingEnterPressStart:
					DrawSplashCompany();

					// Reaches full black after 1.4 seconds of elapsed time, then switches to the
					// title screen.
					FadeAlpha += elapsedTime / 1.4f;
					if (FadeAlpha >= 1.0f)
					{
						FadeAlpha = 1.0f;
						SplashState = SplashStateId.WaitPressStartGamepad;
					}
					DrawBlackScreenWithAlpha(FadeAlpha);
					break;
				// Fades the black overlay out at 1 unit per second, clamped at 0, so the title
				// fades in over one second after a fade-out.
				case SplashStateId.WaitPressStartGamepad:
					FadeAlpha -= elapsedTime / (1/1.0f);
					if (FadeAlpha <= 0.0f)
					{
						FadeAlpha = 0.0f;
					}
					DrawSplashGame();

					DrawBlackScreenWithAlpha(FadeAlpha);

					// Any touch count greater than zero starts the game flow; Update is not yet
					// processing input in this state, so the touch reaches no UI control.
					var touches = Touch.GetData(0);
					if (touches.Count > 0)
					{
						SplashState = SplashStateId.DrawOnce;
					}
					break;
				// Builds the main menu and draws the tree once. It then loads saved settings,
				// applies the sound and music switches, starts the theme and moves on, with the
				// company splash drawn on top of that frame.
				case SplashStateId.FirstUpdateAfterLoading:


					AppFunctionsManager.LoadMainMenu();

					DrawElement(elapsedTime, System.Windows.Application.Current.RootVisual, 1);

					AppData.Settings.LoadFromDisk();
					App.Singleton.MainPage.UpdateSoundMusicOnOff();
					AppAudio.PlayMusicTrack(AmbientMusicId.Theme);
					SplashState = SplashStateId.FadingOut;
					DrawSplashCompany();

					break;
				// Fades to black over the company splash for 1.4 seconds. At full black the menu
				// is put into its default buttons state, hidden behind the overlay.
				case SplashStateId.FadingOut:
					DrawSplashCompany();

					FadeAlpha += elapsedTime / 1.4f;
					if (FadeAlpha >= 1.0f)
					{
						FadeAlpha = 1.0f;
						SplashState = SplashStateId.FadingInMenu;
						App.Singleton.MainPage.MainMenuControl.MenuState = MainMenuStatusId.DefaultButtons;
					}
					DrawBlackScreenWithAlpha(FadeAlpha);
					break;
				// The menu is drawn under an overlay that fades out over 2 seconds; at 0 the
				// normal Game state begins.
				case SplashStateId.FadingInMenu:
					DrawElement(elapsedTime, System.Windows.Application.Current.RootVisual, 1);
					FadeAlpha -= elapsedTime / 2.0f;
					if (FadeAlpha <= 0.0f)
					{
						FadeAlpha = 0.0f;
						SplashState = SplashStateId.Game;
					}
					DrawBlackScreenWithAlpha(FadeAlpha);
					break;

				// The scroll offset is computed before any drawing, because DrawLayer and
				// DrawFogofWar both add it to vertex positions.
				case SplashStateId.Game:

					RenderMapScrollingTransformedX = App.Singleton.MainPage.GameControl.MapControl.MapScrolling.X * System.Windows.Application.Current.ScaleFactor;
					RenderMapScrollingTransformedY = App.Singleton.MainPage.GameControl.MapControl.MapScrolling.Y * System.Windows.Application.Current.ScaleFactor;

					DrawElement(elapsedTime, System.Windows.Application.Current.RootVisual, 1);
			
					break;
			}

		}

		void DrawBlackScreenWithAlpha(float alpha)
		{
		}
		
		/// <summary>
		/// Combines a UI color with an opacity multiplier: alpha = opacity × A, truncated to a
		/// byte. For example, A = 255 with opacity 0.5 gives 127 (127.5 truncated).
		/// </summary>
		public Color BuildColor(System.Windows.Controls.Color color, float opacity)
		{
			var newOne = System.Windows.Controls.Color.ToXnaColor(color);
			return new Color(newOne.R, newOne.G, newOne.B, (byte)(opacity * ((float)color.A / 255.0f) * 255.0f));
		}
	
		/// <summary>
		/// Same alpha rule for a color that is already in Sce form.
		/// </summary>
		public Color BuildColor(Color color, float opacity)
		{
			return new Color(color.R, color.G, color.B, (byte)(opacity * ((float)color.A / 255.0f) * 255.0f));
		}

			
		/// <summary>
		/// Draws one map layer for a quad-tree node and then recurses into its children. When
		/// presentators is given, that list is drawn instead of the node's list for the layer, and
		/// presentationList may then be null. Atlas layers collect all their quads into one batch
		/// and submit it at the end.
		/// </summary>
		public void DrawLayer(MapLayerId layerId, QuadTreePresentationList presentationList, List<MapobjectPresentator> presentators)
		{
			// Nodes not visible this frame are skipped together with their whole subtree, because
			// the recursion below is never reached.
			if (presentationList != null &&
				presentationList.IsVisibleThisFrame == false) return;

			float screenWidth = AppMain.BackBufferWidth;
			float screenHeight = AppMain.BackBufferHeight;

			// This is where a null node with a null list would fail, so callers pass at least one
			// of the two.
			if (presentators == null) presentators = presentationList.DrawLayers[(int)layerId];
			bool isAtlasRendering = false;
			bool isAtlasLayer = false;
			// Only these layers batch into a shared atlas texture; every other layer submits one
			// draw per quad.
			switch (layerId)
			{
				case MapLayerId.Wall:
				case MapLayerId.FloorAtlas:
				case MapLayerId.MovementOverlayCanvas:
				case MapLayerId.SpellOverlayCanvas:
				case MapLayerId.GroundDebris:
				case MapLayerId.Healthbars:
					isAtlasLayer = true;
				break;
			}
			// Empty lists never begin a batch, so EndAtlasRendering is only reached when something
			// could have been queued.
			if (isAtlasLayer && presentators.Count > 0)
			{
				BeginAtlasRendering();
				isAtlasRendering = true;
			}
			MapobjectPresentator PresentatorRef=null;
			for (int i = 0; i < presentators.Count; i++)
			{

				PresentatorRef = (MapobjectPresentator)(presentators[i]);
				if (!PresentatorRef.Visible) continue;

				Vector4 texCoords = new Vector4(PresentatorRef.TexCoordX, PresentatorRef.TexCoordY, PresentatorRef.TexCoordZ, PresentatorRef.TexCoordW);


				// Flipping replaces the stored sub-rectangle with the full 0..1 range reversed, so
				// a flipped presentator always samples the whole texture. FlipX gives U from 1 to
				// 0.
				if (PresentatorRef.FlipX == true)
				{
					texCoords.X = 1;
					texCoords.Z = 0;
				}
				if (PresentatorRef.FlipY == true)
				{
					texCoords.Y = 1;
					texCoords.W = 0;

				}

				// Culled or fully transparent presentators neither draw nor add vertices to an
				// atlas batch.
				if (false == PresentatorRef.Culled &&
					PresentatorRef.Opacity > 0.0f)
				{
					// Highlight outlines are only drawn when fully opaque and when the layer is
					// not batching into the atlas. The outline is a copy of the quad grown by 3 ×
					// ScaleFactor on each side, drawn with the highlight shader underneath the
					// normal quad.
					if (PresentatorRef.IsHighlighted && PresentatorRef.Opacity >= 1.0f)
					{
						if (isAtlasRendering == false)
						{
							float drawWidth = 3 * System.Windows.Application.Current.ScaleFactor;
							float drawHeight = 3 * System.Windows.Application.Current.ScaleFactor;


							float opacity = PresentatorRef.Opacity * ((float)PresentatorRef.HighlightedColor.A);
							Color newColor = new Color((byte)PresentatorRef.HighlightedColor.R, (byte)PresentatorRef.HighlightedColor.G, (byte)PresentatorRef.HighlightedColor.B, (byte)opacity);

							DrawUserPrimitive(PresentatorRef.X * System.Windows.Application.Current.ScaleFactor - drawWidth + RenderMapScrollingTransformedX,
							PresentatorRef.Y * System.Windows.Application.Current.ScaleFactor - drawHeight + RenderMapScrollingTransformedY,
							PresentatorRef.Width * System.Windows.Application.Current.ScaleFactor + (drawWidth * 2), PresentatorRef.Height * System.Windows.Application.Current.ScaleFactor + (drawHeight * 2), (Texture2D)PresentatorRef.TextureRef,
							newColor,
							PresentatorRef.RotationAngle,
							new Vector2(PresentatorRef.RotationCenterX, PresentatorRef.RotationCenterY),
							new Vector4(0, 0, 1, 1),
							quadRenderEffectHighlight);
						}
					}
					
					// Uses the presentator's precomputed corner positions; in atlas mode this only
					// appends vertices, and nothing is drawn until EndAtlasRendering.
					DrawUserPrimitivePrecalculated(PresentatorRef,
						(Texture2D)PresentatorRef.TextureRef,
						BuildColor((System.Windows.Controls.Color)PresentatorRef.Color, PresentatorRef.Opacity),
						texCoords,
						quadRenderEffect,
						AppMain.BackBufferWidth,
						AppMain.BackBufferHeight,
						isAtlasRendering);
				}
			}
			
			// Overlay and debris layers keep blending on; for the other atlas layers (walls, floor
			// atlas, health bars) blending is switched off while the batch is submitted.
			if (isAtlasRendering)
			{
				bool useAlphaMaterial = false;
				switch(layerId)
				{					
					case MapLayerId.MovementOverlayCanvas:
					case MapLayerId.SpellOverlayCanvas:
					case MapLayerId.GroundDebris:
					case MapLayerId.LootGold:
						useAlphaMaterial = true;
					break;
				}
				EndAtlasRendering((Texture2D)QuadTreePresentationList.DrawLayerAtlas[(int)layerId], useAlphaMaterial, quadRenderEffect);
				
			}
			// Children are drawn after this node's own list, so within one layer a child's objects
			// appear on top of its parent's.
			if (presentationList != null &&
				presentationList.Children != null)
			{
				for (int i = 0; i < presentationList.Children.Length; i++)
				{
					DrawLayer(layerId, presentationList.Children[i], null);
				}
			}
		}
		
		/// <summary>
		/// Recursive draw of the UI tree, multiplying opacity down the hierarchy through
		/// parentAlpha. Map layer controls trigger their map drawing by reference identity. The
		/// type checks below are independent, so an element that matches more than one type gets
		/// each matching branch.
		/// </summary>
		public void DrawElement(float timeElapsed, UIElement element, float parentAlpha)
		{
			// Collapsed or culled elements hide their whole subtree, because the recursion happens
			// inside this call.
			if (element.Visibility == System.Windows.Visibility.Collapsed) return;
			if (element.Culled == true) return;
			
			// Each map layer control is matched by reference, and the layer is drawn from the root
			// of the map's quad tree, which DrawLayer then walks.
			if (element == App.Singleton.MainPage.GameControl.MapControl.EditLayer)			DrawLayer(MapLayerId.Edit, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			if (element == App.Singleton.MainPage.GameControl.MapControl.EffectsLayer)			DrawLayer(MapLayerId.Effects, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			if (element == App.Singleton.MainPage.GameControl.MapControl.FloorAtlasLayer)		DrawLayer(MapLayerId.FloorAtlas, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			if (element == App.Singleton.MainPage.GameControl.MapControl.FloorLayer)			DrawLayer(MapLayerId.Floor, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			if (element == App.Singleton.MainPage.GameControl.MapControl.WallLayer)				DrawLayer(MapLayerId.Wall, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			// The movement canvas draws three static lists without a quad tree: dots, then the
			// movement overlay, then the spell overlay, so later lists appear on top.
			if(element == App.Singleton.MainPage.GameControl.MapControl.MovementOverlayCanvas)		{ DrawLayer(MapLayerId.MovementOverlayDots, null, QuadTreePresentationList.MovementOverlayLayerDots); DrawLayer(MapLayerId.MovementOverlayCanvas, null, QuadTreePresentationList.MovementOverlayLayer); DrawLayer(MapLayerId.SpellOverlayCanvas, null, QuadTreePresentationList.SpellOverlayLayer);}
			if (element == App.Singleton.MainPage.GameControl.MapControl.HealthbarLayer)		DrawLayer(MapLayerId.Healthbars, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			
			if (element == App.Singleton.MainPage.GameControl.MapControl.FogLayer)				DrawLayer(MapLayerId.Fog, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			
			if (element == App.Singleton.MainPage.GameControl.MapControl.GroundDebrisLayer)		DrawLayer(MapLayerId.GroundDebris, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			if (element == App.Singleton.MainPage.GameControl.MapControl.SpecialLayer)			DrawLayer(MapLayerId.Special, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			if (element == App.Singleton.MainPage.GameControl.MapControl.LootLayer)				DrawLayer(MapLayerId.Loot, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			if (element == App.Singleton.MainPage.GameControl.MapControl.LootGoldLayer)			DrawLayer(MapLayerId.LootGold, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			if (element == App.Singleton.MainPage.GameControl.MapControl.SpecialAfterUnits)		DrawLayer(MapLayerId.SpecialAfterUnits, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			if (element == App.Singleton.MainPage.GameControl.MapControl.SpecialBeforeUnits)	DrawLayer(MapLayerId.SpecialBeforeUnits, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			if (element == App.Singleton.MainPage.GameControl.MapControl.UnitsLayer)			DrawLayer(MapLayerId.Units, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			if (element == App.Singleton.MainPage.GameControl.MapControl.WeaponsLayer)			DrawLayer(MapLayerId.Weapons, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			if (element == App.Singleton.MainPage.GameControl.MapControl.ShieldsLayer)			DrawLayer(MapLayerId.Shields, App.Singleton.MainPage.GameControl.MapControl.QuadTreePresentation, null);
			
			// The fog layer draws its fog-of-war mesh instead of any UI visuals, so none of the
			// type branches below runs for it.
			if (element == App.Singleton.MainPage.GameControl.MapControl.FogLayer)
			{
				DrawFogofWar(timeElapsed, AppMain.BackBufferWidth, AppMain.BackBufferHeight);
			}
			else
			{
				{
					// Images are drawn from the texture cached under their source URI string.
					System.Windows.Controls.Image elementImage = element as System.Windows.Controls.Image;
					if (elementImage != null)
					{
						Texture2D texture=WhiteTexture;
						TextureCache.TryGetValue(elementImage.Source.UriSource.OriginalString, out texture);
						Vector4 texCoords = new Vector4(0, 0, 1, 1);
						if (elementImage.FlipX == true)
						{
							texCoords.X = 1;
							texCoords.Z = 0;
						}

						if (elementImage.FlipY == true)
						{
							texCoords.Y = 1;
							texCoords.W = 0;
						}
						// Highlight applies only when the effective opacity is at least 1; the
						// outline quad grows 3 × ScaleFactor on each side and its alpha is that
						// opacity times the highlight color's alpha.
						if (elementImage.IsHighlighted && (elementImage.Opacity * parentAlpha ) >= 1.0f)
						{
							float drawWidth = 3 * System.Windows.Application.Current.ScaleFactor;
							float drawHeight = 3 * System.Windows.Application.Current.ScaleFactor;


							float opacity = elementImage.Opacity * parentAlpha * (((float)elementImage.HighlightedColor.A / 255.0f));
							Color newColor = new Color(elementImage.HighlightedColor.R, elementImage.HighlightedColor.G, elementImage.HighlightedColor.B, opacity * 255);

							DrawUserPrimitive(elementImage.ScreenCoordinates.X - drawWidth,
												elementImage.ScreenCoordinates.Y - drawHeight,
												elementImage.ScreenCoordinates.Width + (drawWidth * 2),
												elementImage.ScreenCoordinates.Height + (drawHeight * 2),
												(Texture2D)texture,
												newColor,
												elementImage.RotationAngle,
												new Vector2(elementImage.RotationCenterX, elementImage.RotationCenterY),
												texCoords,
												quadRenderEffectHighlight);
	
						}
						// The image itself is drawn after the outline, tinted white with the
						// combined opacity.
						DrawUserPrimitive(elementImage.ScreenCoordinates.X, elementImage.ScreenCoordinates.Y, elementImage.ScreenCoordinates.Width, elementImage.ScreenCoordinates.Height, (Texture2D)texture, BuildColor(Color.White, elementImage.Opacity * parentAlpha), elementImage.RotationAngle, new Vector2(elementImage.RotationCenterX, elementImage.RotationCenterY), texCoords, quadRenderEffect);
					
					}
					
					// Rectangles are drawn as a filled background from their Fill brush.
					System.Windows.Shapes.Rectangle elementRectangle = element as System.Windows.Shapes.Rectangle;
					if (elementRectangle != null)
					{
						DrawBackground(elementRectangle.ScreenCoordinates, elementRectangle.Fill, elementRectangle.Opacity * parentAlpha, 0, Vector2.Zero, quadRenderEffect);
					}
					
					// Panels draw their background first and then their children in collection
					// order, so later children draw on top. The panel's opacity passes down
					// through parentAlpha.
					System.Windows.Controls.Panel elementPanel = element as System.Windows.Controls.Panel;
					if (elementPanel != null)
					{
						
						if (elementPanel != null && elementPanel.Background != null)
						{
							float opacity = elementPanel.Opacity * parentAlpha * (((float)elementPanel.HighlightedColor.A / 255.0f));
							Color newColor = new Color((float)elementPanel.HighlightedColor.R / 255.0f, (float)elementPanel.HighlightedColor.G / 255.0f, (float)elementPanel.HighlightedColor.B / 255.0f, opacity);
							DrawBackground(elementPanel.ScreenCoordinates, elementPanel.Background, elementPanel.Opacity * parentAlpha, 0, Vector2.Zero, quadRenderEffect, AppMain.BackBufferWidth, AppMain.BackBufferHeight,
								elementPanel.IsHighlighted,
								newColor);
							
						}
						// Collapsed children are skipped here before the call; DrawElement checks
						// this again itself.
						for (int i = 0; i < elementPanel.Children.Count; i++)
						{
							if (elementPanel.Children[i].Visibility == System.Windows.Visibility.Collapsed)
							{
							}
							else DrawElement(timeElapsed, elementPanel.Children[i], elementPanel.Opacity * parentAlpha);

						}
					}
					
					// Borders draw solid-color edges, then their background, then their single
					// child.
					System.Windows.Controls.Border elementBorder = element as System.Windows.Controls.Border;
					if ((element as System.Windows.Controls.Border) != null)
					{

						if (elementBorder != null && elementBorder.BorderBrush != null)
						{
							System.Windows.Controls.SolidColorBrush elementBorderBrush = elementBorder.BorderBrush as System.Windows.Controls.SolidColorBrush;
							if (elementBorderBrush != null)
							{
								// Edges are four strips along the inside of the bounds: top and
								// bottom span the full width, left and right the full height, each
								// as thick as its BorderThickness side. Non-solid border brushes
								// draw no edges.
								DrawRectangle(elementBorder.ScreenCoordinates.X, elementBorder.ScreenCoordinates.Y, elementBorder.ScreenCoordinates.Width, elementBorder.BorderThickness.Top, elementBorderBrush.Color, elementBorder.Opacity);
								DrawRectangle(elementBorder.ScreenCoordinates.X, elementBorder.ScreenCoordinates.Y, elementBorder.BorderThickness.Left, elementBorder.ScreenCoordinates.Height, elementBorderBrush.Color, elementBorder.Opacity);
								DrawRectangle(elementBorder.ScreenCoordinates.X + elementBorder.ScreenCoordinates.Width - elementBorder.BorderThickness.Right, elementBorder.ScreenCoordinates.Y, elementBorder.BorderThickness.Right, elementBorder.ScreenCoordinates.Height, elementBorderBrush.Color, elementBorder.Opacity);
								DrawRectangle(elementBorder.ScreenCoordinates.X, elementBorder.ScreenCoordinates.Y + elementBorder.ScreenCoordinates.Height - elementBorder.BorderThickness.Bottom, elementBorder.ScreenCoordinates.Width, elementBorder.BorderThickness.Bottom, elementBorderBrush.Color, elementBorder.Opacity);
	
							}
						}
						// A highlight color is applied only when the border is fully opaque;
						// otherwise white is passed, and IsHighlighted still decides in
						// DrawBackground whether an outline is drawn.
						if (elementBorder.Background != null)
						{
							Color highlightColorXna = Color.White;
							if (elementBorder.IsHighlighted && elementBorder.Opacity >= 1.0f)
							{
									highlightColorXna.R = (byte)elementBorder.HighlightedColor.R;
									highlightColorXna.G = (byte)elementBorder.HighlightedColor.G;
									highlightColorXna.B = (byte)elementBorder.HighlightedColor.B;
									highlightColorXna.A = (byte)elementBorder.HighlightedColor.A;
								
							}
							DrawBackground(elementBorder.ScreenCoordinates, elementBorder.Background, elementBorder.Opacity * parentAlpha, elementBorder.RotationAngle, new Sce.PlayStation.Core.Vector2(elementBorder.RotationCenterX,elementBorder.RotationCenterY), quadRenderEffect, AppMain.BackBufferWidth, AppMain.BackBufferHeight, 
								elementBorder.IsHighlighted,
								highlightColorXna);
						}
						// The child inherits the border's opacity multiplied into parentAlpha.
						if (elementBorder.Child != null) DrawElement(timeElapsed, elementBorder.Child, elementBorder.Opacity * parentAlpha);
					}

					
					// Text is drawn at the block's top-left corner using the formatted scale and
					// font flags that are already computed.
					System.Windows.Controls.TextBlock elementTextBlock = element as System.Windows.Controls.TextBlock;
					if (elementTextBlock != null)
					{
						DrawText(elementTextBlock.ScreenCoordinates.X, elementTextBlock.ScreenCoordinates.Y, elementTextBlock.StringBuilder, elementTextBlock.Foreground, elementTextBlock.FormatedScale, elementTextBlock.Opacity * parentAlpha, elementTextBlock.FontType, elementTextBlock.IsShadow, elementTextBlock.IsItalic, elementTextBlock.IsUnderline, elementTextBlock.IsHighlighted, elementTextBlock.HighlightedColor);
					}
					
					// User controls have no visuals of their own here; only their Content is
					// drawn, with the control's opacity passed down.
					System.Windows.Controls.UserControl elementUserControl = element as System.Windows.Controls.UserControl;
					if (elementUserControl != null)
					{
						DrawElement(timeElapsed, elementUserControl.Content, elementUserControl.Opacity * parentAlpha);
					}
				}
			}
		}
		
		/// <summary>
		/// Convenience overload that never highlights and uses the current back-buffer size.
		/// </summary>
		void DrawBackground(System.Windows.ScreenCoordinates coordinates, System.Windows.Controls.Brush brush, float alpha, float rotation, Vector2 rotationCenter, ShaderProgram technique)
		{
			DrawBackground(coordinates, brush, alpha, rotation, rotationCenter, technique, AppMain.BackBufferWidth, AppMain.BackBufferHeight,false,Color.White);
		}
		
		/// <summary>
		/// Fills a screen rectangle from a brush. A solid-color brush tints WhiteTexture; an image
		/// brush uses a cached texture, either tiled at its native pixel size or stretched. An
		/// image brush with no source draws nothing at all.
		/// </summary>
		void DrawBackground(System.Windows.ScreenCoordinates coordinates, System.Windows.Controls.Brush brush, float alpha, float rotation, Vector2 rotationCenter, ShaderProgram technique, int backBufferWidth, int backBufferHeight, bool isHighlight, Color highlightColor)
		{
			Texture2D texture = WhiteTexture;

			// Opaque white stays the tint when the brush is not a solid color, for example an
			// image brush, so the texture shows unmodified.
			System.Windows.Controls.Color color = System.Windows.Controls.Color.FromArgb(255, 255, 255, 255);
			System.Windows.Controls.SolidColorBrush elementBrushSolidColorBrush = brush as System.Windows.Controls.SolidColorBrush;
			if (elementBrushSolidColorBrush != null)
			
					color = elementBrushSolidColorBrush.Color;
			
			
			System.Windows.Controls.ImageBrush elementImageBrush = brush as System.Windows.Controls.ImageBrush;
			float texCoordX = 0;
			float texCoordY = 0;
			float texCoordW = 1;
			float texCoordZ = 1;
			// The early return keeps an image brush that has not resolved a source from drawing a
			// plain white box.
			if (elementImageBrush != null)
			{
				if (elementImageBrush.ImageSource == null)
				{
					return;
				}
				TextureCache.TryGetValue(elementImageBrush.ImageSource.UriSource.OriginalString, out texture);
				// Texture coordinates scale the rectangle by the texture's pixel size, so the
				// image repeats at native size, shifted by whole tiles. For example, a
				// 200-pixel-wide area over a 64-pixel texture with offset 0 gives U from 0 to
				// 3.125.
				texCoordX = elementImageBrush.TileOffsetX * ((float)coordinates.Width / texture.Width);
				texCoordY = elementImageBrush.TileOffsetY * ((float)coordinates.Height / texture.Height);
				texCoordW = (elementImageBrush.TileOffsetX + 1) * ((float)coordinates.Width /texture.Width);
				texCoordZ = (elementImageBrush.TileOffsetY + 1) * ((float)coordinates.Height / texture.Height);
				// Fill ignores tiling and maps the texture exactly once over the rectangle.
				if (elementImageBrush.Stretch == System.Windows.Controls.Stretch.Fill)
				{
					texCoordX = 0;
					texCoordY = 0;
					texCoordW = 1;
					texCoordZ = 1;
				}
			}

			Color newColor = BuildColor(color, alpha);
			// An outline is drawn only when the final alpha is fully opaque (255). Its alpha is
			// that value scaled by the highlight color's own alpha, and it is drawn with the
			// highlight shader before the fill.
			if (isHighlight && newColor.A >= 255)
			{
				float drawWidth = 3 * System.Windows.Application.Current.ScaleFactor;
				float drawHeight = 3 * System.Windows.Application.Current.ScaleFactor;
				Color reallyNewColor = new Color(highlightColor.R, highlightColor.G, highlightColor.B, (byte)(newColor.A * (float)(highlightColor.A / 255.0f)));

				DrawUserPrimitive(coordinates.X - drawWidth,
										coordinates.Y - drawHeight,
										coordinates.Width + (drawWidth * 2),
										coordinates.Height + (drawHeight * 2),
										(Texture2D)texture, reallyNewColor, rotation, rotationCenter, new Vector4(texCoordX, texCoordY, texCoordW, texCoordZ), quadRenderEffectHighlight, backBufferWidth, backBufferHeight);

			}
			
			// The fill uses the caller's shader, while the outline above always uses the highlight
			// shader.
			DrawUserPrimitive(coordinates.X, coordinates.Y, coordinates.Width, coordinates.Height, (Texture2D)texture, BuildColor(color, alpha), rotation, rotationCenter, new Vector4(texCoordX, texCoordY, texCoordW, texCoordZ), technique, backBufferWidth, backBufferHeight);
		}
		
		/// <summary>
		/// Solid rectangle from WhiteTexture; alpha is the color's alpha times the given
		/// multiplier, and no rotation is applied.
		/// </summary>
		void DrawRectangle(float x, float y, float width, float height, System.Windows.Controls.Color color, float alpha)
		{

			DrawUserPrimitive(x, y, width, height, WhiteTexture, BuildColor(color, alpha), 0, Vector2.Zero, new Vector4(0, 0, 1, 1), quadRenderEffect, AppMain.BackBufferWidth, AppMain.BackBufferHeight);
		}

		/// <summary>
		/// Draws a string with the font chosen by type and style flags. Only solid-color brushes
		/// are supported, and any other brush returns without drawing.
		/// </summary>
		void DrawText(float x, float y, StringBuilder text, System.Windows.Controls.Brush brush, float scale, float alpha, System.Windows.Controls.EngineFontType fontType, bool isShadow, bool isItalic, bool isUnderline, bool isHighlighted, System.Windows.Controls.Color highlightColor)
		{
			System.Windows.Controls.SolidColorBrush elementBrushSolidColorBrush = brush as System.Windows.Controls.SolidColorBrush;
			if (elementBrushSolidColorBrush == null) return;

			
			Color color = System.Windows.Controls.Color.ToXnaColor(elementBrushSolidColorBrush.Color);
			
			// Final alpha = alpha × the brush color's alpha. For example, a brush alpha of 255 at
			// alpha 0.5 gives 127.
			color = new Color(color.R, color.G, color.B, (byte)(alpha * ((float)color.A / 255.0f) * 255.0f));


			CustomFont font = System.Windows.Application.GetFont(fontType, isShadow, isItalic, isUnderline);

			// The highlight pass draws the text again, shifted up and left by 3 × ScaleFactor,
			// with the 6 × ScaleFactor extra parameters and the highlight shader, before the
			// normal pass. It runs only for fully opaque text.
			if(isHighlighted && alpha >= 1)
			{
				font.DrawString(text, x - 3 * System.Windows.Application.Current.ScaleFactor, y - 3 * System.Windows.Application.Current.ScaleFactor, new Color((byte)highlightColor.R, (byte)highlightColor.G, (byte)highlightColor.B, (byte)((highlightColor.A / 255.0f) * color.A)), scale, 6 * System.Windows.Application.Current.ScaleFactor, 6 * System.Windows.Application.Current.ScaleFactor, quadRenderEffectHighlight);

			}
			font.DrawString(text, x, y, color, scale, 0, 0, quadRenderEffect);
		}

		/// <summary>
		/// Convenience overload that uses the current back-buffer size.
		/// </summary>
		void DrawUserPrimitive(float x, float y, float width, float height, Texture2D texture, Color color, float rotation, Vector2 rotationCenter, Vector4 texCoords, ShaderProgram technique)
		{
			
			DrawUserPrimitive(x, y, width, height, texture, color, rotation, rotationCenter, texCoords, technique, AppMain.BackBufferWidth, AppMain.BackBufferHeight);

		}
		/// <summary>
		/// Writes one quad's four vertices into the renderer's shared batch arrays at the current
		/// batchedVertexCount, rotates them, and submits them as a four-vertex batch. The cursor
		/// itself is not advanced here.
		/// </summary>
		public void DrawUserPrimitive(float x, float y, float width, float height, Texture2D texture, Color color, float rotation, Vector2 rotationCenter, Vector4 texCoords, ShaderProgram technique, int backBufferWidth, int backBufferHeight)
		{
			// The color is converted to 0..1 floats, stored on every vertex and also handed to
			// SubmitBatch.
			var colorf = new Vector4((float)color.R / 255.0f, (float)color.G / 255.0f, (float)color.B / 255.0f, (float)color.A / 255.0f);
		
			{
				if (technique == null) technique = quadRenderEffect;
				// The ref locals write straight into the renderer arrays; nothing is copied into a
				// temporary quad.
				ref var texCoordTopLeft = ref AppMain.Renderer.batchedUVs[AppMain.Renderer.batchedVertexCount];
				{
					texCoordTopLeft = new Vector2(texCoords.X, texCoords.W);
				ref var texCoordBottomLeft = ref AppMain.Renderer.batchedUVs[AppMain.Renderer.batchedVertexCount + 1];
				texCoordBottomLeft = new Vector2(texCoords.X, texCoords.Y);
				ref var texCoordTopRight = ref AppMain.Renderer.batchedUVs[AppMain.Renderer.batchedVertexCount + 3];
				texCoordTopRight = new Vector2(texCoords.Z, texCoords.W);
				ref var texCoordBottomRight = ref AppMain.Renderer.batchedUVs[AppMain.Renderer.batchedVertexCount + 2];
				texCoordBottomRight = new Vector2(texCoords.Z, texCoords.Y);

				// Vertex order is (x, y+h), (x, y), (x+w, y), (x+w, y+h). The UVs above pair
				// vertex 0 with (X, W) and vertex 2 with (Z, Y), so texCoords.Y and W are the V
				// values at the top and bottom edges.
				ref var point1 = ref AppMain.Renderer.batchedPositions[AppMain.Renderer.batchedVertexCount];
				point1 = new Vector3(x, y + height, 0);
				ref var point2 = ref AppMain.Renderer.batchedPositions[AppMain.Renderer.batchedVertexCount + 1];
				point2 = new Vector3(x, y, 0);
				ref var point3 = ref AppMain.Renderer.batchedPositions[AppMain.Renderer.batchedVertexCount + 2];
				point3 = new Vector3(x + width, y, 0);
				ref var point4 = ref AppMain.Renderer.batchedPositions[AppMain.Renderer.batchedVertexCount + 3];
				point4 = new Vector3(x + width, y + height, 0);
				
				// Each corner is rotated about the pivot (x + w·cx, y + h·cy), where
				// rotationCenter is a fraction of the size. For example, a 10×10 quad at the
				// origin, centered pivot, rotated 90°: corner (0,10) becomes offset (−5,5),
				// rotates to (−5,−5), and ends at (0,0).
				float radians = Helper.ToRadians(rotation);
				for (int i = 0; i < 4; i++)
				{
					ref var color1 = ref AppMain.Renderer.batchedColors[AppMain.Renderer.batchedVertexCount + i];
					color1 = colorf;
					float newX = AppMain.Renderer.batchedPositions[AppMain.Renderer.batchedVertexCount + i].X - x - width * rotationCenter.X;
					float newY = AppMain.Renderer.batchedPositions[AppMain.Renderer.batchedVertexCount + i].Y - y - height * rotationCenter.Y;
					float x2 = newX * (float)Math.Cos(radians) - newY * (float)Math.Sin(radians);
					float y2 = newX * (float)Math.Sin(radians) + newY * (float)Math.Cos(radians);
					AppMain.Renderer.batchedPositions[AppMain.Renderer.batchedVertexCount + i].X = x2 + x + width * rotationCenter.X;
					AppMain.Renderer.batchedPositions[AppMain.Renderer.batchedVertexCount + i].Y = y2 + y + height * rotationCenter.Y;
				}
				}

			}
			// Submits exactly the four vertices just written.
			AppMain.Renderer.SubmitBatch(4, texture, technique, colorf);
			
		}

		/// <summary>
		/// Number of vertices queued since BeginAtlasRendering; DrawUserPrimitivePrecalculated adds
		/// 4 per quad in atlas mode.
		/// </summary>
		private int batchedAtlasVertices = 0;
		public void BeginAtlasRendering()
		{
			batchedAtlasVertices = 0;
		}
		/// <summary>
		/// Submits all quads queued since BeginAtlasRendering in one draw with the layer's atlas
		/// texture. When the batch is empty it returns before touching blend state.
		/// </summary>
		public void EndAtlasRendering(Texture2D texture, bool useAlphaMaterial, ShaderProgram technique)
		{
			if (batchedAtlasVertices <= 0) return;
			if(texture==null)texture = WhiteTexture;
			// The disable and enable calls are symmetric, so blending is left on afterwards
			// whichever path runs.
			if (useAlphaMaterial == false)
			{
				AppMain.graphics.Disable(EnableMode.Blend);
			}
			AppMain.Renderer.SubmitBatch(batchedAtlasVertices, texture, technique);
			// Rewinds the renderer's cursor by the queued amount, back to where it stood when the
			// atlas batch began.
			AppMain.Renderer.batchedVertexCount -= batchedAtlasVertices;
			if (useAlphaMaterial == false)
			{
				AppMain.graphics.Enable(EnableMode.Blend);
			}
		}

					
		/// <summary>
		/// Draws a map object from its four precomputed corner positions plus the scroll offset. In
		/// atlas mode it only appends the vertices and advances the cursor, leaving submission to
		/// EndAtlasRendering.
		/// </summary>
		public void DrawUserPrimitivePrecalculated(MapobjectPresentator presentator, Texture2D texture, Color color, Vector4 texCoords, ShaderProgram technique, int backBufferWidth, int backBufferHeight, bool isAtlasRendering)
		{
			// In atlas mode a null texture is allowed, because the layer's atlas texture is
			// supplied later at submission.
			if (!isAtlasRendering)
			{
				if (texture == null) texture = WhiteTexture;
			}
			var points = AppMain.Renderer.batchedPositions;
			var texCoordXnas = AppMain.Renderer.batchedUVs;
			var colorsr = AppMain.Renderer.batchedColors;
			// Start of this quad inside the batch arrays; in atlas mode it moves forward by 4 per
			// quad.
			int hj = AppMain.Renderer.batchedVertexCount;
			ref var texCoordTopLeft = ref texCoordXnas[hj];
			texCoordTopLeft = new Vector2(texCoords.X, texCoords.W);
			ref var texCoordBottomLeft = ref texCoordXnas[hj + 1];
			texCoordBottomLeft = new Vector2(texCoords.X, texCoords.Y);
			ref var texCoordBottomRight = ref texCoordXnas[hj + 2];
			texCoordBottomRight = new Vector2(texCoords.Z, texCoords.Y);
			ref var texCoordTopRight = ref texCoordXnas[hj + 3];
			texCoordTopRight = new Vector2(texCoords.Z, texCoords.W);
			
			
			var colorf = new Vector4((float)color.R / 255.0f, (float)color.G / 255.0f, (float)color.B / 255.0f, (float)color.A / 255.0f);

			// Positions come from DrawVertexPositions without any rotation here, shifted by the
			// current scroll offset.
			for (int i = 0; i < 4;i++)
			{
				int destIndex = hj + i;
				ref var color1 = ref colorsr[destIndex];
				color1 = colorf;
				ref var point1 = ref points[destIndex];
				point1 = presentator.DrawVertexPositions[i];
				point1.X += RenderMapScrollingTransformedX;
				point1.Y += RenderMapScrollingTransformedY;
			}
					
			// A non-atlas quad is drawn right away, and the cursor stays put so the next quad
			// overwrites the same slots.
			if (!isAtlasRendering)AppMain.Renderer.SubmitBatch(4, texture, technique);
			else
			{
				batchedAtlasVertices += 4;
				AppMain.Renderer.batchedVertexCount += 4;
			}
		}
		
	
		/// <summary>
		/// Builds the fog mesh for the current map with 5 padding tiles on every side. Each tile
		/// has a 3×3 grid of vertices at half-tile spacing, and neighbouring tiles share their edge
		/// vertices. All fog alphas start at 1 and every tile starts Covered.
		/// </summary>
		void CreateFogOfWarVertices()
		{
			float GridWidth = AppConstants.GridWidth;
			float GridHeight = AppConstants.GridHeight;
			float DrawScale = App.Singleton.MainPage.GameControl.MapControl.LayerContainer.Scale;
			GridWidth *= DrawScale;
			GridHeight *= DrawScale;
			GridWidth *= System.Windows.Application.Current.ScaleFactor;
			GridHeight *= System.Windows.Application.Current.ScaleFactor;

			Sce.PlayStation.Core.Vector4 texCoords = new Vector4(0, 0, 1, 1);
			// Ten extra tiles per axis give the 5-tile border, matching the −5 offset applied to
			// positions below.
			int mapWidth = App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Width + 10;
			int mapHeight = App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Height + 10;
			FogTileState = new FogTileStateId[mapWidth * mapHeight];
			int actualMapWidth = App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Width;
			int fogVertexIndexer = 0;
			// A 20×10 map becomes 30×20 padded tiles with (2·20+1) × (2·30+1) = 41 × 61 = 2501
			// vertices. The ushort indices used later limit the mesh to 65535 vertices.
			FogVertices = new Sce.PlayStation.Core.Vector3[(mapHeight * 2 + 1) * (mapWidth * 2 + 1)];
			FogVerticesRenderCopy = new Sce.PlayStation.Core.Vector3[FogVertices.Length];
            
			FogAlphas = new float[FogVertices.Length];
			List<short> indicesHolderTemp = new List<short>();
			int mapWidthVertices = mapWidth * 2 + 1;
			FogTextureCoordinates = new Vector2[FogVertices.Length];
            FogVertexColors = new Vector4[FogVertices.Length];
			
			// Its index capacity equals FogRenderIndices' fixed length; the streams are position
			// (Float3), texture coordinate (Float2) and color (Float4).
			FogVertexBuffer = new Sce.PlayStation.Core.Graphics.VertexBuffer((int)(FogVertices.Length), FogRenderIndices.Length,
                Sce.PlayStation.Core.Graphics.VertexFormat.Float3,     // Vertex position layout format
                Sce.PlayStation.Core.Graphics.VertexFormat.Float2,		
				Sce.PlayStation.Core.Graphics.VertexFormat.Float4  // Vertex color layout format
			);
			for(int NodeY=0; NodeY < mapHeight*2+1;NodeY++)
			{
				for (int NodeX = 0; NodeX < mapWidth * 2 + 1; NodeX++)
				{
					// A vertex grid node sits at half-tile steps from the padded origin, (map X −
					// 5) tiles to the left, and is then scaled by the layer scale and the UI
					// ScaleFactor.
					float xf = NodeX * AppConstants.GridWidth/2;
					float yf = NodeY * AppConstants.GridHeight/2;
					xf += (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.X-5) * AppConstants.GridWidth;
					yf += (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Y-5) * AppConstants.GridHeight;
					xf *= DrawScale;
					yf *= DrawScale;
					xf *= System.Windows.Application.Current.ScaleFactor;
					yf *= System.Windows.Application.Current.ScaleFactor;
					FogVertexColors[fogVertexIndexer] = Vector4.One;
					FogAlphas[fogVertexIndexer] = 1.0f;
					FogVertices[fogVertexIndexer] = new Sce.PlayStation.Core.Vector3(xf,yf,0);
					// UVs advance 0.25 per half-tile node, so one texture repeat spans four
					// half-tile steps, which is two tiles.
					FogTextureCoordinates[fogVertexIndexer] = new Vector2((float)NodeX*0.25f, (float)NodeY*0.25f);
					fogVertexIndexer++;
                }
			}
			for (int NodeY = 0; NodeY < mapHeight; NodeY++)
			{
				for (int NodeX = 0; NodeX < mapWidth; NodeX++)
				{
					// Row pitch is two vertex rows per tile, so baseVertex is the tile's top-left
					// vertex. The 24 indices form eight triangles fanned around its centre vertex,
					// baseVertex + width + 1.
					int baseVertex = (NodeY) * mapWidthVertices*2 + (NodeX)*2;
					indicesHolderTemp.Add((short)(baseVertex));
					indicesHolderTemp.Add((short)(baseVertex + 1));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + 1));
					indicesHolderTemp.Add((short)(baseVertex + 1));
					indicesHolderTemp.Add((short)(baseVertex + 2));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + 1));
					indicesHolderTemp.Add((short)(baseVertex + 2));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + 2));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + 1));

					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + 2));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + mapWidthVertices + 2));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + 1));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + mapWidthVertices + 2));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + mapWidthVertices + 1));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + 1));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + 1));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + mapWidthVertices + 1));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + mapWidthVertices));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + 1));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + mapWidthVertices));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices + 1));
					indicesHolderTemp.Add((short)(baseVertex + mapWidthVertices));
					indicesHolderTemp.Add((short)(baseVertex));
				}
			}
			FogIndices = indicesHolderTemp.ToArray();
		}
		
        /// <summary>
        /// Per-frame index list rebuilt by DrawFogofWar. It holds up to 20000 indices, 24 per
        /// fading tile and 6 per covered tile, so 833 fading tiles fill it.
        /// </summary>
        private static ushort[] FogRenderIndices = new ushort[20000];
        /// <summary>
        /// Covered tiles draw as one solid quad, BlendingOut tiles draw as an eight-triangle fan
        /// with per-vertex alpha, and Clear tiles draw nothing.
        /// </summary>
        private enum FogTileStateId
        {
            Covered,
			BlendingOut,
            Clear
        }
		static bool[] optTileIsFullyVisible;
		/// <summary>
		/// One entry per padded tile, indexed y × (map width + 10) + x.
		/// </summary>
		static FogTileStateId[] FogTileState;

        /// <summary>
        /// Fades out fog over newly discovered tiles and draws the visible part of the mesh. It
        /// rebuilds the mesh when the map object changes, updates vertex alphas for discovered
        /// tiles, offsets only the on-screen vertices by the scroll, and submits the triangles of
        /// the non-Clear tiles.
        /// </summary>
        void DrawFogofWar(float elapsedTime, int backBufferWidth, int backBufferHeight)
        {
            // The check is by reference, so loading a new map object rebuilds everything even when
            // the size is unchanged.
            if (!object.ReferenceEquals(lastMapAreaVerticesCreated, App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated))
            {
                CreateFogOfWarVertices();
                lastMapAreaVerticesCreated = App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated;
                optTileIsFullyVisible = new bool[App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.TilesDiscovered.Length];
            }
            int mapWidth = App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Width;
			var tilesDiscovered = App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.TilesDiscovered;

			int useMapWidth = (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Width + 10);
			int useMapHeight = (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Height + 10);
			int useMapWidthVertices = useMapWidth*2+1;

			float lastCellHeight = (useMapHeight*AppConstants.GridHeight * System.Windows.Application.Current.ScaleFactor);
			float lastCellWidth = (useMapWidth*AppConstants.GridWidth * System.Windows.Application.Current.ScaleFactor);
            // Only real map tiles are visited, padded indices 5 up to size − 5; the padding stays
            // Covered permanently.
            for (int y = (int)5; y < useMapHeight-5; y++)
            {
                for (int x = (int)5; x < useMapWidth-5; x++)
                {
					// Tile (7,6) in padded space on a 20×30-padded grid: mapIndex = 1 × 20 + 2 =
					// 22 into TilesDiscovered, and bonusFogTileIndex = 6 × 30 + 7 = 187 into
					// FogTileState.
					int mapIndex = (y - 5) * mapWidth + (x - 5);
					int bonusFogTileIndex = (y) * useMapWidth + x;
					// A discovered tile is marked Clear first; each fading step below reverts it
					// to BlendingOut while any of its vertices is still above 0, so it keeps being
					// revisited every frame.
					if (tilesDiscovered[mapIndex] == true && (FogTileState[bonusFogTileIndex] != FogTileStateId.Clear))
					{
						FogTileState[bonusFogTileIndex] = FogTileStateId.Clear;



						int adjacentRightIndex = (y - 5) * mapWidth + (x - 5) + 1;
						int adjacentTopIndex = ((y - 5) + 1) * mapWidth + (x - 5);
						int adjacentTopRightIndex = ((y - 5) + 1) * mapWidth + (x - 5) + 1;

						// The tile's centre vertex is at vertex row 2y+1, column 2x+1. For the
						// tile above this is 13 × 61 + 15 = 808. Its alpha drops by elapsedTime
						// per frame, reaching 0 after one second in total.
						int fogRemainingTopLeft2 = ((y * 2) + 1) * useMapWidthVertices + x * 2 + 1;
						FogAlphas[fogRemainingTopLeft2] -= elapsedTime;
						
						if (FogAlphas[fogRemainingTopLeft2] <= 0)
						{ 
							FogAlphas[fogRemainingTopLeft2] = 0; 
						}
						// The shader receives the fade value through the color's Z component.
						FogVertexColors[fogRemainingTopLeft2].Z = FogAlphas[fogRemainingTopLeft2];
						if(FogAlphas[fogRemainingTopLeft2] > 0) FogTileState[bonusFogTileIndex] = FogTileStateId.BlendingOut;

						// The right edge midpoint (row 2y+1, column 2x+2) is shared with the right
						// neighbour and only fades when that neighbour is discovered too.
						if (adjacentRightIndex < tilesDiscovered.Length && tilesDiscovered[adjacentRightIndex] == true)
						{

							int fogRemainingTopRight2 = ((y * 2) + 1) * useMapWidthVertices + x * 2 + 2;
							FogAlphas[fogRemainingTopRight2] -= elapsedTime;
						if (FogAlphas[fogRemainingTopRight2] <= 0) { FogAlphas[fogRemainingTopRight2] = 0; }
						FogVertexColors[fogRemainingTopRight2].Z = FogAlphas[fogRemainingTopRight2];
						if (FogAlphas[fogRemainingTopRight2] > 0) FogTileState[bonusFogTileIndex] = FogTileStateId.BlendingOut;
						
						}
						// The next row of TilesDiscovered corresponds to vertex row 2y+2, so this
						// fades the shared midpoint between this tile and that row's tile.
						if (adjacentTopIndex < tilesDiscovered.Length && tilesDiscovered[adjacentTopIndex] == true)
						{

							int fogRemainingBottomLeft2 = ((y * 2) + 2) * useMapWidthVertices + x * 2 + 1;
							FogAlphas[fogRemainingBottomLeft2] -= elapsedTime;
							if (FogAlphas[fogRemainingBottomLeft2] <= 0) { FogAlphas[fogRemainingBottomLeft2] = 0;  }
							FogVertexColors[fogRemainingBottomLeft2].Z = FogAlphas[fogRemainingBottomLeft2];
						if (FogAlphas[fogRemainingBottomLeft2] > 0) FogTileState[bonusFogTileIndex] = FogTileStateId.BlendingOut;
						
						}
						// The shared corner vertex (2y+2, 2x+2) fades only when all three
						// neighbours touching it are discovered.
						if (adjacentRightIndex < tilesDiscovered.Length && adjacentTopIndex < tilesDiscovered.Length && adjacentTopRightIndex<tilesDiscovered.Length &&
							tilesDiscovered[adjacentTopRightIndex] == true
							&&
							tilesDiscovered[adjacentTopIndex] == true	
							&&
							tilesDiscovered[adjacentRightIndex] == true)
						{

							int fogRemainingBottomRight2 = ((y * 2) + 2) * useMapWidthVertices + x * 2 + 2;
							FogAlphas[fogRemainingBottomRight2] -= elapsedTime;
							if (FogAlphas[fogRemainingBottomRight2] <= 0) { FogAlphas[fogRemainingBottomRight2] = 0; }
							FogVertexColors[fogRemainingBottomRight2].Z = FogAlphas[fogRemainingBottomRight2];
							if (FogAlphas[fogRemainingBottomRight2] > 0) FogTileState[bonusFogTileIndex] = FogTileStateId.BlendingOut;
						}
						{
							// A tile whose vertices are all at 0 still stays BlendingOut when any
							// of its 8 neighbours, or the tile itself, is undiscovered or out of
							// range. This keeps the soft edge drawn next to unknown ground.
							if (FogTileState[bonusFogTileIndex] == FogTileStateId.Clear)
							{


								for (int i = -1; i <= 1; i++)
								{

									for (int j = -1; j <= 1; j++)
									{
										int adjacentClearIndex = ((y - 5) + i) * mapWidth + (x - 5) + j;
										if (adjacentClearIndex < 0 || adjacentClearIndex >= tilesDiscovered.Length ||
											tilesDiscovered[adjacentClearIndex] == false)
										{
											FogTileState[bonusFogTileIndex] = FogTileStateId.BlendingOut;
											break;
										}
									
									}
					
								}
							}
						}
					}
					
				}
            }
			// Base positions stay unscrolled; the copy receives the scroll offset for this frame
			// only.
			FogVertices.CopyTo(FogVerticesRenderCopy,0);		
			int drawIndicesCount = 0;

			float UseRenderMapScrollingTransformedX = RenderMapScrollingTransformedX;
			float UseRenderMapScrollingTransformedY = RenderMapScrollingTransformedY;
						
			// Converts the scroll into the padded tile index at the screen's left and top edges.
			// With map X = 0 and no scroll, −5·GridWidth / −GridWidth = 5, the first real tile.
			float startViewX = (AppConstants.GridWidth * (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.X - 5));
			float startViewY = (AppConstants.GridHeight * (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Y - 5));
			startViewX += UseRenderMapScrollingTransformedX * System.Windows.Application.Current.ScaleFactorReverse;
			startViewY += UseRenderMapScrollingTransformedY * System.Windows.Application.Current.ScaleFactorReverse;

			startViewX /= -AppConstants.GridWidth;
			startViewY /= -AppConstants.GridHeight;

			float endViewX = (AppConstants.GridWidth * (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Width + 5));
			float endViewY = (AppConstants.GridHeight * (App.Singleton.MainPage.GameControl.MapControl.LastMapUpdated.Width + 5));
			// Tiles needed to cover the screen at the UI scale, plus one for partial tiles; EndX
			// adds one more and is clamped to the padded grid.
			int tilesOnScreenX = (int)(backBufferWidth / (AppConstants.GridWidth * System.Windows.Application.Current.ScaleFactor))+1;
			int tilesOnScreenY = (int)(backBufferHeight / (AppConstants.GridHeight * System.Windows.Application.Current.ScaleFactor))+1;
			int StartX = (int)startViewX;
			int StartY = (int)startViewY;
			if (StartX < 0) StartX = 0;
			if (StartY < 0) StartY = 0;
			int EndX = StartX + tilesOnScreenX+1;
			int EndY = StartY + tilesOnScreenY+1;
			if (EndY > useMapHeight) EndY = useMapHeight;
			if (EndX > useMapWidth) EndX = useMapWidth;


			FogRenderIndexCount = 0;
			for (int y = StartY; y < EndY; y++)
			{
				for (int x = StartX; x < EndX; x++)
				{
					int bonusFogTileIndex = (y) * useMapWidth + x;
					// fogTopLeft is the tile's vertex (row 2y, column 2x). Despite the names,
					// fogBottomLeft and fogBottomRight are the middle-row vertices (2y+1, 2x) and
					// (2y+1, 2x+1).
					int fogTopLeft = y * useMapWidthVertices*2 + x*2;
					int fogTopRight = fogTopLeft + 1;
					int fogBottomLeft = fogTopLeft + useMapWidthVertices;
					int fogBottomRight = fogTopLeft + useMapWidthVertices+1;
				
				
				
					// Each visible tile offsets its own top-left 2×2 vertices. The last column and
					// row add the shared right and bottom vertices, so every vertex in the visible
					// block is offset exactly once.
					FogVerticesRenderCopy[fogTopLeft].X += UseRenderMapScrollingTransformedX;
					FogVerticesRenderCopy[fogTopLeft].Y += UseRenderMapScrollingTransformedY;
					FogVerticesRenderCopy[fogTopRight].X += UseRenderMapScrollingTransformedX;
					FogVerticesRenderCopy[fogTopRight].Y += UseRenderMapScrollingTransformedY;
					FogVerticesRenderCopy[fogBottomLeft].X += UseRenderMapScrollingTransformedX;
					FogVerticesRenderCopy[fogBottomLeft].Y += UseRenderMapScrollingTransformedY;
					FogVerticesRenderCopy[fogBottomRight].X  += UseRenderMapScrollingTransformedX;
					FogVerticesRenderCopy[fogBottomRight].Y  += UseRenderMapScrollingTransformedY;
					
					// The rightmost column also owns the tile's right-edge vertices, which no tile
					// further right would offset.
					if (x == EndX-1)
					{
						int fogTopFarRight = fogTopLeft + 2;
						FogVerticesRenderCopy[fogTopFarRight].X += UseRenderMapScrollingTransformedX;
						FogVerticesRenderCopy[fogTopFarRight].Y += UseRenderMapScrollingTransformedY;
						int fogBottomFarRight = fogTopLeft + useMapWidthVertices  + 2;
						FogVerticesRenderCopy[fogBottomFarRight].X += UseRenderMapScrollingTransformedX;
						FogVerticesRenderCopy[fogBottomFarRight].Y += UseRenderMapScrollingTransformedY;
					}
					if (y == EndY-1)
					{
						int fogBottomTopLeft = fogTopLeft + useMapWidthVertices + useMapWidthVertices ;
						FogVerticesRenderCopy[fogBottomTopLeft].X += UseRenderMapScrollingTransformedX;
						FogVerticesRenderCopy[fogBottomTopLeft].Y += UseRenderMapScrollingTransformedY;
						int fogBottomBottomLeft = fogTopLeft + useMapWidthVertices + useMapWidthVertices +1;
						FogVerticesRenderCopy[fogBottomBottomLeft].X += UseRenderMapScrollingTransformedX;
						FogVerticesRenderCopy[fogBottomBottomLeft].Y += UseRenderMapScrollingTransformedY;
					}

					if (y == EndY - 1 && x == EndX - 1)
					{
						int fogBottomFarRightBottomFarRight = fogTopLeft + useMapWidthVertices + useMapWidthVertices+2;
						FogVerticesRenderCopy[fogBottomFarRightBottomFarRight].X += UseRenderMapScrollingTransformedX;
						FogVerticesRenderCopy[fogBottomFarRightBottomFarRight].Y += UseRenderMapScrollingTransformedY;
					}

					// Clear tiles add no indices, so fully revealed ground shows no fog at all.
					if (FogTileState[y * useMapWidth + x] == FogTileStateId.Clear)
					{
					}
					else if (FogTileState[y * useMapWidth + x] == FogTileStateId.Covered)
					{
						// A covered tile is one quad over its outer corners (2y,2x), (2y,2x+2),
						// (2y+2,2x+2), (2y+2,2x), with all of them at alpha 1.
						FogRenderIndices[FogRenderIndexCount++] = (ushort)fogTopLeft;
						FogRenderIndices[FogRenderIndexCount++] =(ushort)(fogTopRight + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomRight + useMapWidthVertices + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogTopLeft);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomRight + useMapWidthVertices + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + useMapWidthVertices);
					}
					else
					{
						// A fading tile is eight triangles around its centre vertex (2y+1, 2x+1),
						// so the different vertex alphas blend smoothly across the tile.
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogTopLeft);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogTopLeft + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogTopLeft + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogTopRight + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogTopRight + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomRight + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomRight + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomRight + useMapWidthVertices + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomRight + useMapWidthVertices + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + useMapWidthVertices + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + useMapWidthVertices + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + useMapWidthVertices);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + useMapWidthVertices);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft + 1);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogBottomLeft);
						FogRenderIndices[FogRenderIndexCount++] = (ushort)(fogTopLeft);
					}

				}
				
			}

			// Nothing is uploaded or drawn when every visible tile is Clear.
			if (FogRenderIndexCount > 0)
			{
			Texture2D wallTexture = null;

			// The fog uses the texture registered under this key by LoadEverything.
			TextureCache.TryGetValue("../Content/Images/Tilesets/blueDungeon/wall_tile5.png", out wallTexture);

                FogVertexBuffer.SetVertices(0, FogVerticesRenderCopy);
                FogVertexBuffer.SetVertices(1, FogTextureCoordinates);
                FogVertexBuffer.SetVertices(2, FogVertexColors);
                FogVertexBuffer.SetIndices(FogRenderIndices);
                AppMain.Renderer.SubmitFogDraw(FogRenderIndexCount, wallTexture, quadRenderEffect, FogVertexBuffer);
			}
		}

	}
}
