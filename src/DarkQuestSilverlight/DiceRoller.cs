/*
 * Records who is rolling dice, which roll it is, and the selected index and grid cell.
 */
namespace DarkQuestSilverlight
{
	public class DiceRoller
	{
		public MapObject Hero; // roller
		public bool IsRolling;
		public int SelectedIndex;
		public DiceRollId RollId;
		public GridCell PointOfInterest;
	}
}
