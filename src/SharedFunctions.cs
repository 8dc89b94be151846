/// <summary>
/// SectorIndex3D flattens a position as ((z*16)+x)*128+y, so y varies fastest. Reaching level L
/// takes 14*L*(L-1) experience, so level 2 needs 28 and level 3 needs 84. GainExperience adds
/// xpgain and raises level until the next threshold is not met, then returns the levels gained;
/// from level 1 with 0 experience, a gain of 90 returns 2. Experience is cumulative and is never
/// reduced.
/// </summary>
public static class SharedFunctions
{
    public static int SectorIndex3D(int x, int y, int z)
    {
        return ((z * SharedAppConstants.ServerSectorSizeX) + x) * SharedAppConstants.ServerSectorSizeY + y;
    }

    public static int GainExperience(ref int level, ref float experience, int xpgain)
    {
        experience += xpgain;

        int levelsGained = 0;

        while (experience >= SharedFunctions.CalculateNextLevelExperience(level + 1))
        {
            levelsGained += 1;
            level += 1;
        }

        return levelsGained;
    }
    public static int CalculateNextLevelExperience(int level)
    {
        return ((((level - 1) + (level - 1))) * (7 * level));
    }
}
