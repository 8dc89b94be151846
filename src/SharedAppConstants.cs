/// <summary>
/// Holds sizes and limits used across the code: server sectors are 16 x 128 x 16, client sectors
/// are 16 x 16 x 16, and heights are capped at 128 with sea level at 32. The slot counts and player
/// size fields are static rather than const, so they can be changed at run time.
/// </summary>
public static class SharedAppConstants
{
    public const int ServerSectorSizeX = 16;
    public const int ServerSectorSizeY = 128;
    public const int ServerSectorSizeZ = 16;

    public const int ClientSectorSizeX = 16;
    public const int ClientSectorSizeY = 16;
    public const int ClientSectorSizeZ = 16;

    public const int SeaLevel = 32;
    public const int MaxHeight = 128;
    public const float AliveBeepIntervals = 5;

    public static int BeltSlots = 9;
    public static int InventorySlots = 36;
	public static int CraftSlots = 9;
    public static int MaxStack = 64;

    public static float PlayerHeight = 2;
    public static float PlayerRadius = 0.4f;
}
