/// <summary>
/// Byte-backed block materials 0 to 21, with None at zero and Count at 22, one past the last
/// material, Lava.
/// </summary>
public enum BlockMaterialId : byte
{
    None = 0,
    Stone = 1,
    Dirt = 2,
    Sand = 3,
    Sandstone = 4,
    Gravel = 5,
    Clay = 6,
    Obsidian = 7,
    Snow = 8,
    Cobblestone = 9,
    MossStone = 10,
    Ice = 11,
    Bedrock = 12,
    Wood = 13,
    Leaves = 14,
    Grass = 15,
    Cactus = 16,
    Pumpkin = 17,
    TreeLeafs = 18,
    TreeTrunk = 19,
    Water = 20, 
    Lava = 21,
    Count = 22,
}
