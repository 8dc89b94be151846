// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core): the vector structs the game uses.
namespace Sce.PlayStation.Core
{
    public struct Vector2
    {
        public static readonly Vector2 Zero = new Vector2(0f, 0f);
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct Vector4
    {
        public static readonly Vector4 One = new Vector4(1f, 1f, 1f, 1f);
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }
}
