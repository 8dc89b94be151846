using System;

namespace DarkQuestSilverlight
{
	/// <summary>
	/// A map tile coordinate with value semantics (usable as a dictionary key). Its text form is
	/// "X,Y"; the text constructor also reads "X, Y".
	/// </summary>
	public struct GridCell : IEquatable<GridCell>
	{
		public int X;
		public int Y;

		public static readonly GridCell Zero = new GridCell(0, 0);

		public GridCell(int x, int y)
		{
			this.X = x;
			this.Y = y;
		}

		public GridCell(string value)
		{
			string[] parts = value.Split(',');
			this.X = int.Parse(parts[0].Trim());
			this.Y = int.Parse(parts[1].Trim());
		}

		public static float Distance(GridCell a, GridCell b)
		{
			float dx = a.X - b.X;
			float dy = a.Y - b.Y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		public static GridCell operator +(GridCell a, GridCell b)
		{
			return new GridCell(a.X + b.X, a.Y + b.Y);
		}

		public static GridCell operator -(GridCell a, GridCell b)
		{
			return new GridCell(a.X - b.X, a.Y - b.Y);
		}

		public static GridCell operator *(GridCell a, int factor)
		{
			return new GridCell(a.X * factor, a.Y * factor);
		}

		public static bool operator ==(GridCell a, GridCell b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(GridCell a, GridCell b)
		{
			return a.X != b.X || a.Y != b.Y;
		}

		public bool Equals(GridCell other)
		{
			return X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is GridCell && Equals((GridCell)obj);
		}

		public override int GetHashCode()
		{
			return (X * 397) ^ Y;
		}

		public override string ToString()
		{
			return X + "," + Y;
		}
	}
}
