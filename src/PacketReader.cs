/*
 * Reads values back from a byte array in the layout PacketWriter produces, moving BufferIndex past
 * each one. Int, uint, float and packet id take 4 bytes each, and byte, bool and function result
 * id take 1 byte. A string is a 4-byte length followed by that many UTF-8 bytes. Values must be
 * read in the order they were written, and reading past the end of Data throws.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class PacketReader
{
    public byte[] Data;
    public int BufferIndex;

    public int ReadInt()
    {
        int value = BitConverter.ToInt32(Data, BufferIndex);
        BufferIndex += 4;

        return value;
    }

    public uint ReadUInt()
    {
        uint value = BitConverter.ToUInt32(Data, BufferIndex);
        BufferIndex += 4;

        return value;
    }

    public List<byte> NextBuffer = new List<byte>(1000);

    public void UnZip()
    {
    }

    public byte ReadByte()
    {
        return Data[BufferIndex++];
    }

    public PacketId ReadPacketId()
    {
        int value = BitConverter.ToInt32(Data, BufferIndex);
        BufferIndex += 4;

        return (PacketId)(value);
    }

	public NetFunctionResultId ReadFunctionResultId()
	{
        return (NetFunctionResultId)Data[BufferIndex++];
	}
	
    public float ReadFloat()
    {
        float value = BitConverter.ToSingle(Data, BufferIndex);
        BufferIndex += 4;

        return value;
    }
    public bool ReadBool()
    {
        // Any nonzero byte reads as true.
        return Convert.ToBoolean(ReadByte());
    }
    public string ReadString()
    {
        int length = ReadInt();
        string result = Encoding.UTF8.GetString(Data, BufferIndex, length);
        BufferIndex += length;

        return result;
    }
}
