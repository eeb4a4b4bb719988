/*
 * Starts either a Server or a Client through static methods and keeps them in static properties.
 * Every frame it runs the jobs that socket threads queued. When "Level 1" loads, it spawns an
 * avatar for each known player and then starts UDP listening on whichever side is active.
 * CloseConnections shuts both down and clears them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;

// This player's server or client; runs the network jobs on the main thread
public class NetworkManager : MonoBehaviour
{
    static NetworkManager Instance;
    static ConcurrentQueue<Action> jobs = new ConcurrentQueue<Action>();

    public static Server Server { get; private set; }
    public static Client Client { get; private set; }
    public static bool IsServer => Server != null;
    public static IPAddress MyIP { get; private set; }
    public static int MyID { get; set; }

    public NetworkPlayerController avatarPrefab;

    void Awake()
    {
        // A second copy destroys itself, so the statics and the sceneLoaded subscription stay with
        // the first instance.
        if (Instance) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void Start()
    {
        // MyIP stays null until this coroutine's callback fires, and Client's constructor compares
        // the server address against it.
        StartCoroutine(Lobby.IEGetPublicIP((ctx) => { MyIP = ctx; }));
    }

    void Update()
    {
        while (jobs.TryDequeue(out Action job)) job();
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Any other scene leaves the avatars and UDP sockets untouched.
        if (scene.name != "Level 1") return;

        // The server takes each client connection's player, and the client takes its own Players
        // map. With neither side started, the result is null and nothing is spawned.
        IEnumerable<Player> players = IsServer ? Server.Clients.Values.Select(c => c.player) : Client?.Players.Values;
        if (players == null) return;

        foreach (Player player in players)
        {
            NetworkPlayerController avatar = Instantiate(avatarPrefab);
            avatar.gameObject.name = "Avatar " + player.name;
            player.SetNetworkPlayer(avatar);
        }

        // Listening begins only after every avatar has been created and assigned.
        if (IsServer) Server.StartUDPListenThread();
        else Client.StartUDPListenThread();
    }

    public static void AddJob(Action job) => jobs.Enqueue(job);

    /// <summary>
    /// First throws InvalidOperationException when the host has no IPv4 address.
    /// </summary>
    public static IPAddress GetLANIP() => Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(ip => ip.AddressFamily == AddressFamily.InterNetwork);

    public static bool CompareIP(IPEndPoint a, IPEndPoint b) => a.Address.Equals(b.Address) && a.Port == b.Port;

    public static void StartServer(int port)
    {
        MyID = 100;
        Server = new Server(port, Instance);
    }

    public static void StartClient(Connection connection) => Client = new Client(connection);

    public static void CloseConnections()
    {
        Server?.Close();
        Client?.Close();
        Server = null;
        Client = null;
    }

    public static void SendUDPMessage(byte[] data)
    {
        // The server drops the first four bytes (one Int32) before calling SendUDPAll, while a
        // client sends the array unchanged.
        if (IsServer) Server.SendUDPAll(data.Skip(4).ToArray());
        else if (Client != null) Client.UDPSend(data);
    }
}
