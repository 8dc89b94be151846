/*
 * A mutable value-type pair of integer X and Y coordinates.
 */
namespace DarkQuestSilverlight
{
	public struct PointInt
	{
		public int X;
		public int Y;

		public PointInt(int x, int y)
		{
			this.X = x;
			this.Y = y;
		}
	}

}
