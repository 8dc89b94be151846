namespace UnityEngine
{
    /// <summary>
    /// The keys the code names. All values stay below 256, as MainPage indexes a bool[256] with
    /// them, and Alpha0..Alpha9 are contiguous and ascending, as Application and GameControl expect.
    /// </summary>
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
