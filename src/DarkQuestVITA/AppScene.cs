/*
 * Runs the application. Main initializes graphics, the renderer and a UI busy indicator, then
 * loops over system events, Update and Render until Quit is set. Until the game has loaded, Render
 * draws a splash quad under the busy indicator, and on the second frame it starts a background
 * thread that constructs and loads the game and then sets HasLoaded. Textures that thread requests
 * before HasLoaded are created on the main thread: LoadAsyncTexture posts the path under
 * LockObject and blocks on resetEvent, while Update creates the texture, stores it in
 * AsyncLoadedTextures and signals back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.UI;

namespace DarkQuestVITA
{
    /// <summary>
    /// Holds only the busy indicator shown during loading; AppMain hides it once the game starts
    /// updating.
    /// </summary>
    public class MainScene : Scene
    {
        public BusyIndicator BusyIndicator_1;
        public MainScene()
        {
            BusyIndicator_1 = new Sce.PlayStation.HighLevel.UI.BusyIndicator(true);
            this.RootWidget.AddChildLast(BusyIndicator_1);
        }
    }

    public class AppMain
    {
        private static DateTime mLastFPSCheck = DateTime.Now;
        public static float mTotalSecondsElapsed = 0;
        public static float mDeltaTime = 0;
        public static BatchedRenderer Renderer;
        public static bool Quit = false;
        static int DrawCounter = 0;
        public static MainScene IndicatorScene;
        public static bool HasLoaded = false;

        public static void Main(string[] args)
        {
            Initialize();

            while (!Quit)
            {
				// Events are pumped before each frame's Update and Render.
				SystemEvents.CheckEvents();

				Update();
                
                Render();
            }
        }

        public static void Initialize()
        {
            // Must run first: the back-buffer size read here positions the indicator and sizes the
            // splash quad, and both the renderer and UISystem draw through this context.
            graphics = new GraphicsContext();
            BackBufferWidth = graphics.GetViewport().Width;
            BackBufferHeight = graphics.GetViewport().Height;

            Renderer = new BatchedRenderer();
            XNAClient.Game1.LoadSplashAndShaders();

            Sce.PlayStation.HighLevel.UI.UISystem.Initialize(graphics);
            IndicatorScene = new MainScene();
            Sce.PlayStation.HighLevel.UI.UISystem.SetScene(IndicatorScene);
            // Centred horizontally and placed 79% of the way down, e.g. a 960-pixel-wide buffer
            // and a 48-pixel indicator give X = 456.
            IndicatorScene.BusyIndicator_1.X = (BackBufferWidth - IndicatorScene.BusyIndicator_1.Width) / 2f;
            IndicatorScene.BusyIndicator_1.Y = BackBufferHeight*0.79f;
        }

        public static void Update()
        {
            mDeltaTime = (DateTime.Now - mLastFPSCheck).Milliseconds;
            // mDeltaTime stays in milliseconds, and callers divide by 1000 to pass seconds.
            mTotalSecondsElapsed += mDeltaTime / 1000f;

            mLastFPSCheck = DateTime.Now;

            // The game updates only after the loader thread sets HasLoaded; until then only the UI
            // busy indicator advances.
            if (HasLoaded && XNAClient.Game1.Singleton != null)
            {
                XNAClient.Game1.Singleton.Update(mDeltaTime / 1000f, mTotalSecondsElapsed);
                IndicatorScene.Visible = false;
            }

            // The UI is fed a single default TouchData rather than real touch input.
            Sce.PlayStation.HighLevel.UI.UISystem.Update(HelperTouchData);

            Texture2D tex;
            // One pending request at a time: the loader thread stays blocked until this block
            // creates the texture on the main thread, stores it under its path and sets
            // resetEvent.
            lock (LockObject)
            {
                if (AsyncTextureToload != null)
                {
                    tex = new Texture2D(AsyncTextureToload, false, AsyncFormatToLoad);
                    AsyncLoadedTextures.Add(AsyncTextureToload, tex);
                    AsyncTextureToload = null;
                    resetEvent.Set();
                }
            }
        }
        static Thread LoadThread;
        public static void Render()
        {
            // The whole frame holds LockObject, so the loader thread cannot post a request or read
            // AsyncLoadedTextures mid-frame.
            lock (LockObject)
            {
                DrawCounter++;
                graphics.SetClearColor(0f, 0f, 0f, 1f);
                graphics.Clear();

                try
                {
                    graphics.Disable(EnableMode.Blend);
                    graphics.Enable(EnableMode.DepthTest);
                    graphics.Disable(EnableMode.CullFace);
                    graphics.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.OneMinusSrcAlpha);

                    Renderer.BeginDraw();
                    if (XNAClient.Game1.Singleton != null && HasLoaded)
                    {
                        XNAClient.Game1.Singleton.Draw(mDeltaTime / 1000f, mTotalSecondsElapsed);
                    }
                    else
                    {
                        // Splash fallback: passes the back-buffer size as uniform 0, appends one
                        // quad at the renderer's current vertex count with UVs covering the whole
                        // texture, and submits it as a 4-vertex batch.
                        XNAClient.Game1.quadRenderEffect.SetUniformValue(0, new float[] { BackBufferWidth, BackBufferHeight, 0f, 0f });
                        Vector3[] pos = Renderer.batchedPositions;
                        Vector2[] uvs = Renderer.batchedUVs;
                        Vector4[] cols = Renderer.batchedColors;
                        int Count = Renderer.batchedVertexCount;

                        pos[Count + 0] = new Vector3(0,BackBufferWidth,0f);
                        pos[Count + 1] = new Vector3(0, 0, 0f);
                        pos[Count + 2] = new Vector3(BackBufferWidth, 0, 0f);
                        pos[Count + 3] = new Vector3(BackBufferWidth, BackBufferWidth, 0f);

                        Vector4 source = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);
                        uvs[Count + 0] = new Vector2(source.X, source.W);
                        uvs[Count + 1] = new Vector2(source.X, source.Y);
                        uvs[Count + 2] = new Vector2(source.Z, source.Y);
                        uvs[Count + 3] = new Vector2(source.Z, source.W);

                        Vector4 color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
                        for (int t = 0; t < 4; t++)
                        {
                            int i = Count + t;
                            cols[i] = color;
                        }
                        Renderer.SubmitBatch(4, XNAClient.Game1.SplashGame, XNAClient.Game1.quadRenderEffect, color);
                    }
                    Renderer.EndDraw();

                    Sce.PlayStation.HighLevel.UI.UISystem.Render();

                }
                catch (System.Exception ex) { }
                // Drawing exceptions are swallowed above, so the buffers are still swapped every
                // frame.
                graphics.SwapBuffers();

                // DrawCounter equals 2 only once, so the loader thread starts exactly once, after
                // two splash frames have been presented.
                if (XNAClient.Game1.Singleton == null && DrawCounter == 2)
                {
                    LoadThread = new Thread(AsyncLoading);
                    LoadThread.IsBackground = true;
                    LoadThread.Start();
                }
            }
        }

        /// <summary>
        /// Runs on the background thread. HasLoaded is set only after LoadEverything returns, which
        /// switches Update and Render to the game and makes LoadAsyncTexture create textures
        /// directly.
        /// </summary>
        public static void AsyncLoading()
        {
            new XNAClient.Game1();
            XNAClient.Game1.Singleton.Initialize();
            XNAClient.Game1.Singleton.LoadContent();
            XNAClient.Game1.Singleton.LoadEverything();
            HasLoaded = true;
            LoadThread.Join();
        }

        public static object LockObject = new object();
        /// <summary>
        /// Written only by Update on the main thread and read by the loader through
        /// GetAsyncTexture, both under LockObject.
        /// </summary>
        public static Dictionary<string, Texture2D> AsyncLoadedTextures = new Dictionary<string, Texture2D>();
        static string AsyncTextureToload = null;
        static PixelFormat AsyncFormatToLoad;
        /// <summary>
        /// Defaults to the 16-bit Rgba4444 pixel format.
        /// </summary>
        public static Texture2D LoadAsyncTexture(string path)
        {
            return LoadAsyncTexture(path, PixelFormat.Rgba4444);
        }

        /// <summary>
        /// Before HasLoaded, a texture already stored for the path is returned. Otherwise the
        /// request is posted and the caller blocks until Update creates it, so calling this from
        /// the main thread before loading finishes would wait forever.
        /// </summary>
        public static Texture2D LoadAsyncTexture(string path, PixelFormat format)
        {
            if (!HasLoaded)
            {
                Texture2D result = GetAsyncTexture(path);
                if (result == null)
                {
                    lock (LockObject)
                    {
                        AsyncTextureToload = path;
                        AsyncFormatToLoad = format;
                    }

                    resetEvent.WaitOne();
                    result = GetAsyncTexture(path);
                }
                return result;
            }
            else
            {
                return new Texture2D(path, false, format);
            }
        }
        private static Texture2D GetAsyncTexture(string texturePath)
        {
            lock (LockObject)
            {
                Texture2D result;
                if (AsyncLoadedTextures.TryGetValue(texturePath, out result))
                    return result;
                return null;
            }
        }

        public static GraphicsContext graphics;

        public static int BackBufferWidth;

        public static int BackBufferHeight;

        /// <summary>
        /// Auto-reset: each Set releases one WaitOne and the event returns to unsignalled.
        /// </summary>
        public static AutoResetEvent resetEvent = new AutoResetEvent(false);

        static List<TouchData> HelperTouchData = new List<TouchData>(new TouchData[] { new TouchData() });
    }
}
