/*
 * Target hardware kinds 0 to 3, with PC as the zero default.
 */
namespace DarkQuestSilverlight
{
    public enum HardwareSettings : int
    {
        PC = 0,
        IPad = 1,
        IPhone = 2,
        Xbox = 3,
    }
}
