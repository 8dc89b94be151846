/*
 * Value-type pairing of a spell multiplier id with an integer amount, set by the constructor.
 */
namespace DarkQuestSilverlight
{
	public struct SpellMultiplier
	{
		public SpellMultiplierId Id;
		public int Value;

		public SpellMultiplier(SpellMultiplierId id, int value)
		{
			Id = id;
			Value = value;
		}
	}
}
