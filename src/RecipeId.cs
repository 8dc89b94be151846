/// <summary>
/// Recipe identifiers 1 to 4, with None at zero and Count at 5.
/// </summary>
public enum RecipeId : int
{
    None = 0,
    TriangledShapedCube = 1,
    TriangleShapedCubeHalf = 2,
    TriangleShapedCubeFromHalfToZero = 3,
    HalfBottomFullTop = 4,
    Count = 5,
}
