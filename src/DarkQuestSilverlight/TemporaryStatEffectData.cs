namespace DarkQuestSilverlight
{
	public enum TemporaryStatEffectUsageId
	{
		Standard,
		OnAttributeUsage,
		None,
		OnSpellCast
	}
	public class TemporaryStatEffectData
	{
		public int Amount;
		public AttributeId AttributeId;
		/// <summary>
		/// Zero or less means the effect is removed; OnAttributeUsage effects count down on each
		/// use.
		/// </summary>
		public int UsesRemaining;  // if equal to zero, then remove it, if higher then decrease it when the appropriate state is called
		public GameObject ScriptOwner;
		public TemporaryStatEffectUsageId UsageId;
	}
}
