/*
 * Party rules: experience and gold progression, shared movement, and auto-selecting the next
 * character, which is off by default.
 */
namespace DarkQuestSilverlight
{
	public class GameRuleset
	{
		public PartyExperienceAdvacementId ExperienceRuleset;
		public PartyGoldAdvacementId GoldRuleset;
		public bool SharedPartyMovement;
		public bool AutoselectNextCharacter = false;
	}
}
