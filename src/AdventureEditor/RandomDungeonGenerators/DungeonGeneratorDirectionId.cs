/*
 * Names four directions for the dungeon generator, with Unknown as zero.
 */
namespace AdventureEditor.RandomDungeonGenerators
{
    public enum DungeonGeneratorDirectionId : int
    {
        Unknown = 0,
        Top = 1,
        Right = 2,
        Left = 3,
        Bottom = 4,
    }
}
