/// <summary>
/// Values are implicit, so inserting an item shifts every later value, including Count.
/// </summary>
public enum GameItemId : int
{
    None = 0,
    Pickaxe,
    Axe,
    
    //Used to light up dark areas
    Torch,

    Block,

    Count
}
