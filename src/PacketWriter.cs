/*
 * Builds a packet in ByteBuffer: Begin clears it and records the id, the Write overloads append
 * values in the layout PacketReader reads, and End adds an 8-byte header in front. Strings are
 * written as a 4-byte byte count followed by their UTF-8 bytes, so the count is in bytes, not
 * characters.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class PacketWriter
{
    public List<byte> ByteBuffer = new List<byte>(100000);

    PacketId mPacketId;

    /// <summary>
    ///Must be called once per writing cycle
    /// </summary>
    public void Begin(PacketId id)
    {
        ByteBuffer.Clear();
        mPacketId = id;
    }

    public void Compress()
    {
    }

    /// <summary>
    /// Must be called after Begin()
    /// </summary>
    public void End()
    {
        // The length counts the whole packet including the header, so a 10-byte payload gets 18
        // here. The id is inserted after the length, at offset 4, so the header reads length then
        // id; calling End a second time would add a second header.
        ByteBuffer.InsertRange(0, BitConverter.GetBytes(ByteBuffer.Count + 8));
        ByteBuffer.InsertRange(4, BitConverter.GetBytes((int)mPacketId));
    }

    public void Write(int value)
    {
        ByteBuffer.AddRange(BitConverter.GetBytes(value));
    }
    public void Write(bool value)
    {
        ByteBuffer.Add(value ? (byte)1 : (byte)0);
    }
	public void Write(NetFunctionResultId value)
	{
		ByteBuffer.Add((byte)value);
	}
	public void Write(ChatMessageId value)
	{
		ByteBuffer.Add((byte)value);
	}
	
    public void Write(float value)
    {
        ByteBuffer.AddRange(BitConverter.GetBytes(value));
    }
    public void Write(uint value)
    {
        ByteBuffer.AddRange(BitConverter.GetBytes(value));
    }
    public void Write(ChatMessageId id, string message)
    {
        // The id is a single byte, followed by the length-prefixed string.
        ByteBuffer.Add((byte)id);
        Write(message);
    }
    public void Write(byte b)
    {
        ByteBuffer.Add(b);
    }
    public void Write(string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value);

        ByteBuffer.AddRange(System.BitConverter.GetBytes((int)bytes.Length));
        ByteBuffer.AddRange(bytes);
    }
}
