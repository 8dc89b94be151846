/// <summary>
/// Byte-backed block shape kinds; Count is 10, one past the last real shape.
/// </summary>
public enum BlockGeometryId : byte
{
    None = 0,
    Grass = 1,
    Cube = 2,
    WaterSurface = 3,
    WaterCube = 4,
    WaterFall = 5,
    TriangledShapedCube = 6,
    TriangleShapedCubeHalf = 7,
    TriangleShapedCubeFromHalfToZero = 8,
    HalfBottomFullTop = 9,
    Count = 10,
}
