/*
 * Builds outgoing network messages in one growing byte list. Each WriteDatagram method writes its
 * message code as an int and then its fields in a fixed order, and AsArray copies out the bytes to
 * send. Clear must run between messages, or the next one is appended after the last.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TCP = NetworkProtocol.Datagrams.TCP;

public class NetworkWriter
{
    private List<byte> buffer = new List<byte>();

    public void Clear() => buffer.Clear();
    public byte[] AsArray() => buffer.ToArray();
    /// <summary>
    /// BitConverter gives four bytes in the machine's byte order, so a reader must use the same
    /// order.
    /// </summary>
    public void Write(int value) => buffer.AddRange(BitConverter.GetBytes(value));
    public void Write(float value) => buffer.AddRange(BitConverter.GetBytes(value));

    /// <summary>
    /// A string goes out as its UTF-8 byte count followed by the bytes, so "Bob" is a 4-byte length
    /// of 3 and then three bytes; the count is in bytes, not characters.
    /// </summary>
    public void Write(string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value);
        Write(bytes.Length);
        buffer.AddRange(bytes);
    }

    public void Write(Vector3 value)
    {
        Write(value.x);
        Write(value.y);
        Write(value.z);
    }

    public void WriteDatagram_ServerConnectionConfirmation(int id, int port)
    {
        Write((int)TCP.ServerConnectionConfirmation);
        Write(id);
        Write(port);
    }

    public void WriteDatagram_ServerConnection(int id, string name)
    {
        Write((int)TCP.ServerConnection);
        Write(id);
        Write(name);
    }

    public void WriteDatagram_ServerDisconnection(int id)
    {
        Write((int)TCP.ServerDisconnection);
        Write(id);
    }

    public void WriteUDPDatagram_Movement(Vector3 position, Vector3 forward)
    {
        Write((int)NetworkProtocol.Datagrams.UDP.PlayerMovement);
        // The sender's own id travels in every movement message, taken from NetworkManager.MyID at
        // the moment of writing.
        Write(NetworkManager.MyID);
        Write(position);
        Write(forward);
    }
}
