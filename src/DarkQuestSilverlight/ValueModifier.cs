/*
 * Small value types for game numbers. ValueModifier holds one integer tagged as additive or
 * percentage, DoubleValueModifier holds two integers sharing one tag, and DoubleValue holds a
 * plain pair. ValueModifier's ToString writes the same text form its string constructor reads.
 */
namespace DarkQuestSilverlight
{
	public struct ValueModifier
	{
		public int Value;
		public ValueModifierId Id;

		public ValueModifier(int value, ValueModifierId id)
		{
			this.Value = value;
			this.Id = id;
		}

		/// <summary>
		/// A trailing '%' marks a percentage: "15%" gives 15 Percentage and "-3" gives -3 Additive.
		/// int.Parse throws on other non-numeric text, and an empty string fails at the
		/// last-character lookup.
		/// </summary>
		public ValueModifier(string value)
		{
			if (value[value.Length - 1] == '%')
			{
				this.Value = int.Parse(value.Remove(value.Length-1));
				this.Id = ValueModifierId.Percentage;
			}
			else
			{
				this.Value = int.Parse(value);
				this.Id = ValueModifierId.Additive;
			}
		}

		public ValueModifier(int value)
		{
			this.Value = value;
			this.Id = ValueModifierId.Additive;
		}

		public override string ToString()
		{
			if (this.Id == ValueModifierId.Percentage)
				return this.Value + "%";
			else
				return this.Value.ToString();
		}
	}

	public struct DoubleValueModifier
	{
		public int ValueA;
		public int ValueB;
		public ValueModifierId Modifier;

		public DoubleValueModifier(int valueA, int valueB, ValueModifierId id)
		{
			this.ValueA = valueA;
			this.ValueB = valueB;
			this.Modifier = id;
		}

		public DoubleValueModifier(int valueA, int valueB)
		{
			this.ValueA = valueA;
			this.ValueB = valueB;
			this.Modifier = ValueModifierId.Additive;
		}

		public override string ToString()
		{
			// Percentage puts "%" after both values, for example "10%, 20%".
			if (this.Modifier == ValueModifierId.Percentage)
				return this.ValueA + "%, " + this.ValueB + "%";
			else
				return this.ValueA + ", " + this.ValueB;
		}
	}

	public struct DoubleValue
	{
		public int ValueA;
		public int ValueB;

		public DoubleValue(int valueA, int valueB)
		{
			this.ValueA = valueA;
			this.ValueB = valueB;
		}

		public override string ToString()
		{
			return this.ValueA + ", " + this.ValueB;
		}
	}
}
