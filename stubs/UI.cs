// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.HighLevel.UI): keeps the scene and
// widget values set on it and draws nothing.
using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace Sce.PlayStation.HighLevel.UI
{
    public static class UISystem
    {
        static GraphicsContext graphics;
        static Scene scene;

        public static void Initialize(GraphicsContext context) { graphics = context; }
        public static void SetScene(Scene newScene) { scene = newScene; }
        /// <summary>
        /// The touches reach no widget here, unlike the SDK's UI system, which passes them on to
        /// the scene's widgets.
        /// </summary>
        public static void Update(List<TouchData> touches) { }
        public static void Render() { }
    }

    public class Widget
    {
        readonly List<Widget> children = new List<Widget>();

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; protected set; }

        public void AddChildLast(Widget child)
        {
            children.Add(child);
        }
    }

    public class Scene
    {
        public Widget RootWidget { get; private set; }
        public bool Visible { get; set; }

        public Scene()
        {
            RootWidget = new Widget();
            Visible = true;
        }
    }

    public class BusyIndicator : Widget
    {
        /// <summary>The spinner is a 48-pixel square.</summary>
        public BusyIndicator(bool autoStart)
        {
            Width = 48f;
        }
    }
}
