// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.HighLevel.GameEngine2D and .Base).
// The game uses nothing from them; InputTextTyper.cs names both in `using` lines, and a namespace
// only exists in an assembly if it holds a type, so each gets one empty type.
namespace Sce.PlayStation.HighLevel.GameEngine2D
{
    public static class Director { }
}

namespace Sce.PlayStation.HighLevel.GameEngine2D.Base
{
    public static class Common { }
}
