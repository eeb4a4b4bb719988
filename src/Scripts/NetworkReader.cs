/*
 * Reads values in sequence from a received byte array, with position advancing by each value's
 * size. A string is an Int32 byte count followed by that many UTF-8 bytes. DequeueReadBuffer
 * returns the slice between its last call and the current position.
 */
using System;
using System.Text;
using UnityEngine;

public class NetworkReader
{
    private byte[] data;
    private int length;
    private int position;
    private int dequeued;

    public int Length => length - position;

    public NetworkReader(byte[] data, int length)
    {
        this.data = data;
        this.length = length;
    }

    /// <summary>
    /// (position += 4) - 4 advances first and yields the old offset. At position 8 this reads bytes
    /// 8 to 11 and leaves position at 12.
    /// </summary>
    public int ReadInt32() => BitConverter.ToInt32(data, (position += 4) - 4);
    public float ReadSingle() => BitConverter.ToSingle(data, (position += 4) - 4);
    /// <summary>
    /// C# evaluates arguments left to right, so the floats are read as x, y, then z.
    /// </summary>
    public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());

    public string ReadString()
    {
        int byteLength = ReadInt32();
        return Encoding.UTF8.GetString(data, (position += byteLength) - byteLength, byteLength);
    }

    // The bytes read since the last call
    public byte[] DequeueReadBuffer()
    {
        byte[] bytes = new byte[position - dequeued];
        Array.Copy(data, dequeued, bytes, 0, bytes.Length);
        dequeued = position;
        return bytes;
    }

    public void ReadDatagram_Movement(NetworkPlayerController player) => player.Move(ReadVector3(), ReadVector3());
}
