/*
 * Treasure holds one treasure's gold range and trap. MultiTreasure parses and rebuilds a drop list
 * written as id:chance% entries separated by semicolons; empty entries are skipped.
 */
using System;

namespace DarkQuestSilverlight
{
	public class Treasure
	{
		public int Id;
		public int MinGold;
		public int MaxGold;
		public TrapTypeId Trap;
	}
	public class MultiTreasure
	{
		public int[] TreasureId;
		public int[] DropChance;

		public MultiTreasure(string text)
		{
			var itemSplits = text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			TreasureId = new int[itemSplits.Length];
			DropChance = new int[itemSplits.Length];
			for (int itemIndex=0; itemIndex<itemSplits.Length; itemIndex++)
			{
				var idAndChance = itemSplits[itemIndex].Split(new char[]{':'}, StringSplitOptions.RemoveEmptyEntries);
				TreasureId[itemIndex] = int.Parse(idAndChance[0]);
				// The chance's last character, the percent sign, is cut off, so "12:50%;7:5%"
				// gives ids [12,7] and chances [50,5]. A malformed entry throws from the indexing
				// or from int.Parse.
				DropChance[itemIndex] = int.Parse(idAndChance[1].Substring(0, idAndChance[1].Length - 1));
			}
		}

		public override string ToString()
		{
			string text = "";
			for (int a=0; a<TreasureId.Length; a++)
			{
				text += TreasureId[a] + ":" + DropChance[a] + "%";
				if (a < TreasureId.Length - 1)
					text += ";";
			}
			return text;
		}
	}
}
