/*
 * Wraps one TCP socket and is used by both the server and the client. A background thread copies
 * each received chunk into a fresh array and queues the read callback through
 * NetworkManager.AddJob, so callbacks run on the main thread. The server-side constructor also
 * attaches a Player.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class ClientConnection
{
    public Player player;
    public EndPoint endPoint;

    private Socket socket;

    public ClientConnection(Socket socket, Server server, Player player) : this(socket, server.ReadTCPMessage)
    {
        this.player = player;
    }

    public ClientConnection(Socket socket, Action<byte[], int, EndPoint> read)
    {
        this.socket = socket;
        endPoint = socket.RemoteEndPoint;

        new Thread(() =>
        {
            try
            {
                Byte[] buffer = new Byte[1024];
                int length;
                // Receive returns 0 when the peer closes, which ends the loop. Closing the socket
                // locally makes Receive throw, and the catch logs that.
                while ((length = socket.Receive(buffer)) > 0)
                {
                    Byte[] data = new Byte[length];
                    Array.Copy(buffer, data, length);
                    NetworkManager.AddJob(() => read(data, data.Length, endPoint));
                }
            }
            catch (Exception e) { Debug.Log("[Connection closed] " + e.Message); }
        }) { IsBackground = true }.Start();
    }

    public void TCPSend(Byte[] data)
    {
        socket.Send(data);
    }

    public void Disconnect()
    {
        socket.Close();
    }
}
