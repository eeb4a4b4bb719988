/*
 * Joins a game server as a client over TCP and, once a level loads, over UDP. The constructor
 * connects, sends the player's name, and passes incoming TCP bytes to ReadTCPMessage, which runs
 * as a job on NetworkManager's queue. The server's confirmation supplies MyID and udpPort, which
 * StartUDPListenThread needs before it binds its socket. Players, keyed by ID, is filled by TCP
 * messages and read by ReadUDPMessage to find the controller that each datagram moves.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using TCP = NetworkProtocol.Datagrams.TCP;

public class Client
{
    public Dictionary<int, Player> Players = new Dictionary<int, Player>();

    private UdpClient udpSocket;
    private ClientConnection connectionToServer;
    private IPEndPoint serverEndPoint;
    private int udpPort;

    public Client(Connection connection)
    {
        // When the server's ip equals MyIP, its lan address is used instead, so a server sharing
        // this machine's address is reached on the local network.
        IPAddress ip = connection.ip.Equals(NetworkManager.MyIP) ? connection.lan : connection.ip;
        // UDP goes to the fixed Server.PORT, while TCP uses connection.port.
        serverEndPoint = new IPEndPoint(ip, Server.PORT);

        Socket tcpSocket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        // Connect blocks, and a failed connection throws out of the constructor.
        tcpSocket.Connect(ip, connection.port);
        connectionToServer = new ClientConnection(tcpSocket, ReadTCPMessage);

        NetworkWriter writer = new NetworkWriter();
        // This first message is the name alone, with no header int in front, unlike the message
        // Close sends.
        writer.Write(Lobby.GetPlayerName());
        connectionToServer.TCPSend(writer.AsArray());
    }

    public void StartUDPListenThread()
    {
        // udpPort stays 0 until ServerConnectionConfirmation arrives, and a UdpClient given port 0
        // binds any free port.
        udpSocket = new UdpClient(udpPort);

        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    IPEndPoint ipEndPoint = null;
                    Byte[] receivedBytes = udpSocket.Receive(ref ipEndPoint);
                    // Each loop pass declares a new receivedBytes, so every queued job keeps its
                    // own datagram and reads it later on the main thread.
                    NetworkManager.AddJob(() => ReadUDPMessage(receivedBytes));
                }
            }
            catch (Exception e) { Debug.Log("[Connection closed] " + e.Message); }
        }) { IsBackground = true }.Start();
    }

    public void UDPSend(Byte[] data)
    {
        // Does nothing until StartUDPListenThread has created the socket.
        udpSocket?.Send(data, data.Length, serverEndPoint);
    }

    void ReadTCPMessage(byte[] data, int dataLength, EndPoint sender)
    {
        NetworkReader reader = new NetworkReader(data, dataLength);

        // One TCP receive can hold several messages back to back, so headers are read until no
        // bytes are left.
        while (reader.Length > 0)
        {
            var header = reader.ReadInt32();
            switch (header)
            {
                case (int)TCP.ServerConnectionConfirmation:
                    NetworkManager.MyID = reader.ReadInt32();
                    udpPort = reader.ReadInt32();
                    break;
                case (int)TCP.ServerConnection:
                    int id = reader.ReadInt32();
                    // The indexer replaces any player already stored under the same id.
                    Players[id] = new Player(reader.ReadString(), id);
                    Lobby.LobbyRoom.AddPlayer(Players[id]);
                    break;
                case (int)TCP.ServerDisconnection:
                    id = reader.ReadInt32();
                    Players.Remove(id);
                    Lobby.LobbyRoom.RemovePlayer(id);
                    break;
                case (int)TCP.ServerStartGame:
                    LoadingScreen.LoadScene("Level 1");
                    break;
                case (int)TCP.Undefined:
                    Debug.Log("[Undefined message]");
                    break;
            }
        }
    }

    void ReadUDPMessage(byte[] data)
    {
        NetworkReader reader = new NetworkReader(data, data.Length);
        int id = reader.ReadInt32();
        // Datagrams carrying this player's own ID are skipped. The rest hold two Vector3s,
        // position then forward, for that player's controller. An ID that is not in Players throws
        // KeyNotFoundException.
        if (id != NetworkManager.MyID) reader.ReadDatagram_Movement(Players[id].networkPlayerController);
    }

    public void Close()
    {
        NetworkWriter writer = new NetworkWriter();
        writer.Write((int)TCP.ClientDisconnect);
        // The disconnect message is sent before the socket is closed, because it could not be sent
        // afterwards.
        connectionToServer.TCPSend(writer.AsArray());
        connectionToServer.Disconnect();
        udpSocket?.Close();
    }
}
