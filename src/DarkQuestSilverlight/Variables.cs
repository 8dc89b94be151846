/*
 * A scratch record of generic object, string, number, grid cell and flag slots, which AppData
 * keeps in a pool; NextVariables can link records into a chain.
 */
namespace DarkQuestSilverlight
{
	public class Variables
	{
		// data that is being re-recycled
		public object ObjectSlot1;
		public object ObjectSlot2;
		public object ObjectSlot3;
		public object ObjectSlot4;
		public string StringSlot1;
		public string StringSlot2;
		public string StringSlot3;
		public int Int1;
		public int Int2;
		public int Int3;
		public float TimeSnapshot;
		public float TimeSnapshotLifespan;
		public byte Byte1;
		public byte Byte2;
		public byte Byte3;
		public byte Byte4;
		public GridCell GridCellSlot1;
		public GridCell GridCellSlot2;
		public GridCell GridCellSlot3;
		public GridCell GridCellSlot4;
		public bool Bool1;
		public bool Bool2;
		public Variables NextVariables;
		public GameSessionModeId SessionId;

		/// <summary>
		/// Always allocates a new instance rather than reusing a pooled one.
		/// </summary>
		public static Variables Create()
		{
			return new Variables();
		}

		public static void Recycle(Variables variables)
		{
		}
	}
}
