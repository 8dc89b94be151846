using System;
using System.Globalization;

namespace DarkQuestSilverlight
{
	/// <summary>
	/// The game's own float 2D vector (positions, offsets, scrolling). Its text form is "x,y",
	/// read with the invariant culture.
	/// </summary>
	public struct Vector2
	{
		public float X;
		public float Y;

		public static readonly Vector2 Zero = new Vector2(0f, 0f);

		public Vector2(float x, float y)
		{
			this.X = x;
			this.Y = y;
		}

		public Vector2(string value)
		{
			string[] parts = value.Split(',');
			this.X = float.Parse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
			this.Y = float.Parse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public static float Distance(Vector2 a, Vector2 b)
		{
			float dx = a.X - b.X;
			float dy = a.Y - b.Y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		public static float Dot(Vector2 a, Vector2 b)
		{
			return a.X * b.X + a.Y * b.Y;
		}

		public static Vector2 operator *(Vector2 a, float factor)
		{
			return new Vector2(a.X * factor, a.Y * factor);
		}

		public static bool operator ==(Vector2 a, Vector2 b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Vector2 a, Vector2 b)
		{
			return a.X != b.X || a.Y != b.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is Vector2 && this == (Vector2)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ (Y.GetHashCode() * 397);
		}
	}
}
