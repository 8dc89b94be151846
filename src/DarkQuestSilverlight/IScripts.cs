/*
 * Exposes an array of AdvancedScript objects through a property that is also named IScripts.
 */
namespace DarkQuestSilverlight
{
    public interface IScripts
    {
        AdvancedScript[] IScripts { get; }
    }
}
