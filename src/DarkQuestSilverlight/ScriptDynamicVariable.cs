/*
 * A name and value pair, both stored as strings.
 */
namespace DarkQuestSilverlight
{
    public struct ScriptDynamicVariable
    {
        public string Name;
        public string Value;
    }
}
