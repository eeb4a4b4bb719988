/*
 * Hosts a game. A listener thread accepts TCP clients, reads each client's first packet as its
 * name, and hands registration to NetworkManager.AddJob; a UDP thread queues received datagrams
 * the same way. Clients maps each remote endpoint to its ClientConnection. Movement datagrams are
 * applied to the sender's controller and relayed to everyone. StartGame notifies clients, removes
 * the lobby listing and loads the level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

public class Server
{
    public static int PORT { get; private set; } = 50100;
    public bool isConnected;
    /// <summary>
    /// ReadUDPMessage indexes this with the UDP sender endpoint, so a datagram resolves only when
    /// its source address and port equal the client's TCP endpoint.
    /// </summary>
    public Dictionary<EndPoint, ClientConnection> Clients { get; private set; } = new Dictionary<EndPoint, ClientConnection>();

    private Thread tcpThread;
    private Thread udpThread;
    private Socket tcpSocket;
    private UdpClient udpSocket;

    private NetworkManager networkManager;

    public Server(int serverPort, NetworkManager networkManager)
    {
        StartTCPListenThread();
        this.networkManager = networkManager;
    }

    public void StartGame()
    {
        Debug.Log("Start game!");
        networkManager.StartCoroutine(IEStartGame());
    }

    IEnumerator IEStartGame()
    {
        NetworkWriter writer = new NetworkWriter();
        // Clients are told to start first, then the listing is deleted without refreshing the
        // list, and only then does the level load.
        writer.Write((int)NetworkProtocol.Datagrams.TCP.ServerStartGame);
        SendTCPAll(writer.AsArray());
        yield return networkManager.StartCoroutine(Lobby.IEDeleteRoom(false));
        yield return LoadingScreen.IELoadScene("Level 1");
    }

    void StartTCPListenThread()
    {
        tcpThread = new Thread(() =>
        {
            IPAddress myIP = NetworkManager.GetLANIP();
            IPEndPoint myLocalEndPoint = new IPEndPoint(myIP, PORT);
            Debug.Log("My (server) IP: " + myLocalEndPoint);

            try
            {
                tcpSocket = new Socket(myIP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                tcpSocket.Bind(myLocalEndPoint);
                tcpSocket.Listen(10);
                // Set only after Bind and Listen succeed; both receive loops run while it is true,
                // so a UDP thread started before this point exits at once.
                isConnected = true;

                while (isConnected)
                {
                    Debug.Log("[Server] Waiting for a new connection...");
                    // Accept blocks until a client connects; the first Receive reads up to 1024
                    // bytes, which are parsed later as the player's name.
                    Socket handler = tcpSocket.Accept();

                    Byte[] headerBytes = new Byte[1024];
                    int headerByteLength;
                    try { headerByteLength = handler.Receive(headerBytes); }
                    catch (SocketException e) { Debug.Log(e.Message); handler.Close(); continue; }

                    Debug.Log("Length " + headerByteLength + ", " + headerBytes.Length);
                    // Registration is deferred through AddJob instead of running on the listener
                    // thread; the lambda captures this iteration's socket, buffer and length.
                    NetworkManager.AddJob(() =>
                    {
                        HandleClientConnection(handler, headerBytes, headerByteLength);
                    });

                    Debug.Log("[Server] Made a connection with: " + handler.RemoteEndPoint);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString());
            }
        });

        tcpThread.Start();
    }

    public void StartUDPListenThread()
    {
        udpSocket = new UdpClient(PORT);
        Debug.Log("[Server Starting UDP] \nUDP socket: " + udpSocket + "\nMyIP: " + NetworkManager.MyIP);

        udpThread = new Thread(() =>
        {
            // Background threads do not keep the process alive while blocked in Receive.
            Thread.CurrentThread.IsBackground = true;
            while (isConnected)
            {
                IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, 0);
                Byte[] receivedBytes = udpSocket.Receive(ref ipEndPoint);
                Debug.Log("OJOJOJ GOT FROM " + ipEndPoint);
                NetworkManager.AddJob(() =>
                {
                    ReadUDPMessage(receivedBytes, ipEndPoint);
                });
            }
        });
        udpThread.Start();
    }

    void SendTCPAll(Byte[] data)
    {
        foreach (var client in Clients.Values)
        {
            client.TCPSend(data);
        }
    }

    /// <summary>
    /// Skips the client whose player id equals exceptionID, so a newcomer is not told about itself.
    /// </summary>
    void SendTCPAll(Byte[] data, int exceptionID)
    {
        if (data.Length < 0) return;

        foreach (var client in Clients.Keys)
        {
            if (Clients[client].player.id != exceptionID)
            {
                Clients[client].TCPSend(data);
            }
        }
    }

    public void SendUDPAll(Byte[] data)
    {
        if (data.Length < 0) return;

        // Each key is cast to IPEndPoint and gets the same bytes, including the client the data
        // came from.
        foreach (IPEndPoint client in Clients.Keys)
        {
            udpSocket.Send(data, data.Length, client);
        }
    }

    public void ReadTCPMessage(byte[] data, int dataLength, EndPoint sender)
    {
        NetworkReader reader = new NetworkReader(data, dataLength);

        Debug.Log("[MESSAGE] Lenght: " + data.Length);

        while (reader.Length > 0)
        {
            var header = reader.ReadInt32();
            switch (header)
            {
                //Client disconnect:
                case (int)NetworkProtocol.Datagrams.TCP.ClientDisconnect:
                    Debug.Log("[Client Disconnected]");
                    HandleClientDisconnection((IPEndPoint)sender);
                    break;
                case (int)NetworkProtocol.Datagrams.TCP.Undefined:
                    Debug.Log("[Undefined message]");
                    break;
            }
        }
    }

    public void ReadUDPMessage(byte[] data, EndPoint sender)
    {
        Debug.Log("[UDP MESSAGE] Lenght: " + data.Length);

        NetworkReader reader = new NetworkReader(data, data.Length);
        while (reader.Length > 0)
        {
            var header = reader.ReadInt32();
            switch (header)
            {
                //Undefined:
                case (int)NetworkProtocol.Datagrams.UDP.Undefined:
                    Debug.Log("[Undefined message]");
                    break;

                //Movement:
                case (int)NetworkProtocol.Datagrams.UDP.PlayerMovement:
                    Debug.Log("[MSG] Movement Datagram");

                    //Decode
                    reader.DequeueReadBuffer();
                    reader.ReadInt32();
                    // Applies the movement to the sender's own NetworkPlayerController; the bytes
                    // returned by the second DequeueReadBuffer are then relayed.
                    reader.ReadDatagram_Movement
                        (Clients[sender].player.networkPlayerController);

                    //Send
                    var encoded = reader.DequeueReadBuffer();
                    SendUDPAll(encoded);
                    break;
            }
        }
    }

    /// <summary>
    /// Ignores an endpoint already registered. Otherwise it builds the Player from the header's
    /// name and the next free id and replies with a confirmation, the host entry and every other
    /// player. It then announces the newcomer to the others and adds the newcomer to the lobby
    /// panel.
    /// </summary>
    void HandleClientConnection(Socket handler, Byte[] headerBytes, int headerLen)
    {
        if (Clients.ContainsKey(handler.RemoteEndPoint))
        {
            return;
        }

        NetworkWriter writer = new NetworkWriter();

        NetworkReader headerReader = new NetworkReader(headerBytes, headerLen);
        Player player = new Player(headerReader.ReadString(), GetFreeID());

        ClientConnection connectionToClient = new ClientConnection(handler, this, player);
        Clients.Add(handler.RemoteEndPoint, connectionToClient);

        // The host is always listed as id 100 under the local lobby name; GetFreeID starts at 101
        // so clients never share that id.
        writer.WriteDatagram_ServerConnectionConfirmation(player.id, ((IPEndPoint)connectionToClient.endPoint).Port);
        writer.WriteDatagram_ServerConnection(100, Lobby.GetPlayerName());

        //Give new connection all other player IDs
        foreach (IPEndPoint c in Clients.Keys)
        {
            if (!NetworkManager.CompareIP(c, (IPEndPoint)handler.RemoteEndPoint))
            {
                writer.WriteDatagram_ServerConnection(Clients[c].player.id, Clients[c].player.name);
            }
        }
        connectionToClient.TCPSend(writer.AsArray());
        Debug.Log("Done all clients");

        //Broadcast this player to all other players
        writer.Clear();
        writer.WriteDatagram_ServerConnection(player.id, player.name);
        SendTCPAll(writer.AsArray(), player.id);
        Lobby.LobbyRoom.AddPlayer(player);

        Debug.Log("Sent connection confirmation");
    }

    /// <summary>
    /// The id is read before the entry is removed; the leaver is removed first, so only the
    /// remaining clients get the disconnection notice.
    /// </summary>
    void HandleClientDisconnection(IPEndPoint sender)
    {
        int senderId = Clients[sender].player.id;

        Clients[sender].Disconnect();

        //Removes from lobby and clients
        Lobby.LobbyRoom.RemovePlayer(senderId);
        Clients.Remove(sender);

        NetworkWriter writer = new NetworkWriter();
        writer.WriteDatagram_ServerDisconnection(senderId);
        SendTCPAll(writer.AsArray());
    }

    /// <summary>
    /// Counts up from 101 until no client holds the id, e.g. with 101 and 103 taken it checks 101,
    /// then returns 102.
    /// </summary>
    private int GetFreeID()
    {
        int nextPlayerID = 101;
        bool takenID = false;
        while (true)
        {
            takenID = false;
            foreach (var client in Clients.Keys)
            {
                if (Clients.ContainsKey(client) && Clients[client].player.id == nextPlayerID)
                {
                    takenID = true;
                    break;
                }
            }

            if (!takenID)
            {
                return nextPlayerID;
            }
            else
            {
                nextPlayerID += 1;
            }
        }
    }

    public void Close()
    {
        // Clearing the flag lets both loops stop; the threads are then aborted and the sockets
        // closed, and the UDP fields are null-checked because StartUDPListenThread may never have
        // run.
        isConnected = false;
        foreach (var c in Clients.Values)
        {
            c.Disconnect();
        }
        tcpThread.Abort();
        tcpSocket.Close();
        if (udpThread != null) udpThread.Abort();
        if (udpSocket != null) udpSocket.Close();
    }
}
