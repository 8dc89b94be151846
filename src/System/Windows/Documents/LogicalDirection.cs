namespace System.Windows.Documents
{
	public enum LogicalDirection
	{
		Backward,
		Forward
	}
}
