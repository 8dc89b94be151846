/*
 * A struct that holds a byte array reference; copying the struct shares the same array.
 */
using System.Net.Sockets;

namespace DarkQuestSilverlight
{
    public struct PacketData
    {
        public byte[] Bytes;
    }
}
