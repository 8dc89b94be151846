/// <summary>
/// Byte-backed result codes 0 to 9 with Count at 10; FunctionResultId reuses these names and values
/// and adds more after them.
/// </summary>
public enum NetFunctionResultId : byte
{
    Unknown = 0,
    Succesfull = 1,
    AccountDoesNotExist = 2,
    AccountSuspended = 3,
    AlreadyExists = 4,
    SavingNotRequired = 5,
    SectorsAlreadyCreated = 6,
    Exception = 7,
    AlreadyLoggedIn = 8,
    InventoryIsFull = 9,
    Count = 10,
}
