namespace DarkQuestSilverlight
{
	/// <summary>
	/// A xorshift32 generator: the same seed gives the same sequence on every machine, so every
	/// client rolls the same dice and builds the same levels.
	/// </summary>
	public class CustomRandom
	{
		private uint state;

		public CustomRandom(int seed)
		{
			// Xorshift never leaves a zero state, so a zero seed is moved off it.
			state = (uint)seed;
			if (state == 0)
				state = 0x9E3779B9;
		}

		private uint NextUInt()
		{
			state ^= state << 13;
			state ^= state >> 17;
			state ^= state << 5;
			return state;
		}

		/// <summary>
		/// A number from minValue up to, but not including, maxValue; minValue when the range is
		/// empty.
		/// </summary>
		public int Next(int minValue, int maxValue)
		{
			if (maxValue <= minValue)
				return minValue;
			ulong range = (ulong)((long)maxValue - minValue);
			return (int)(minValue + (long)((NextUInt() * range) >> 32));
		}
	}
}
