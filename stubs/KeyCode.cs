// Stand-in for Unity's UnityEngine.KeyCode (not part of the PSM SDK), holding the keys the code
// names. The values are this stand-in's own: all below 256, as MainPage indexes a bool[256] with
// them, and Alpha0..Alpha9 contiguous and ascending, as Application and GameControl expect.
namespace UnityEngine
{
    public enum KeyCode
    {
        Backspace,
        Return,
        Escape,
        Space,
        Alpha0,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        Alpha8,
        Alpha9,
        E,
        F10
    }
}
