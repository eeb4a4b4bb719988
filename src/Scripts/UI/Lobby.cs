/*
 * Runs the lobby screen. It lists rooms fetched from a web database, publishes a room before the
 * local server starts, and deletes the listing when the host leaves or the game starts. All
 * requests run as coroutines on the single Instance and report back through callbacks. Records
 * come back separated by "<|>", with fields separated by "<:>".
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;

public class Lobby : MonoBehaviour
{
    private const string GET_URL = "http://lobby.example/GetLobbyEntries.php";
    private const string SET_URL = "http://lobby.example/SetLobbyEntries.php";

    static Lobby Instance;

    public InputField input_roomName;

    [Space]
    public Transform lobbyContent;
    public LobbyEntry lobbyEntryPrefab;
    public InputField input_playerName;
    [Space]
    public LobbyRoom lobbyRoom;

    /// <summary>
    /// Static access to the room panel for other classes; it needs Instance, which Awake sets.
    /// </summary>
    public static LobbyRoom LobbyRoom => Instance.lobbyRoom;

    #region Unity Build-In
    void Awake()
    {
        if (!Instance) Instance = this;
        else Destroy(gameObject);
    }

    void OnEnable()
    {
        RefreshLobbyList();
    }
    #endregion

    #region Lobby UI functions
    public void CreateRoom()
    {
        // Empty names are refused; the server starts and the panel opens only after IESend reports
        // success.
        if (input_roomName.text.Length < 1) return;

        var port = Server.PORT;

        StartCoroutine(IECreateRoom(input_roomName.text, port, () =>
        {
            NetworkManager.StartServer(port);
            lobbyRoom.Enter(input_roomName.text);
        }));
    }

    public static void DeleteRoom()
    {
        Instance.StartCoroutine(IEDeleteRoom(true));
    }
    #endregion

    #region Refresh
    public static void RefreshLobbyList()
    {
        Debug.Log("Refresh lobby");

        foreach (Transform child in Instance.lobbyContent)
        {
            Destroy(child.gameObject);
        }
        Instance.StartCoroutine(Instance.LoadLobbyEntries());
    }

    IEnumerator LoadLobbyEntries()
    {
        var result = "";
        // When the request fails or returns "0", the callback never runs, result stays empty and
        // no entries are built.
        yield return StartCoroutine(GetDatabaseData("lobbyname, ip, lan, port", "HorrorLobby", (ctx) => { result = ctx; }));

        var entries = new List<string>(result.Split(new string[] { "<|>" }, StringSplitOptions.RemoveEmptyEntries));
        for (int i = 0; i < entries.Count; i++)
        {
            // Fields are taken in order as room name, ip, lan address and port, matching the
            // selection string above.
            var split = entries[i].Split(new string[] { "<:>" }, StringSplitOptions.RemoveEmptyEntries);

            LobbyEntry entry = Instantiate(lobbyEntryPrefab, lobbyContent);
            entry.Init(split[0], new Connection(IPAddress.Parse(split[1]), IPAddress.Parse(split[2]), int.Parse(split[3])));
            // Yields a frame after each entry, which spreads a long list over several frames.
            yield return null;
        }
    }
    #endregion

    #region Networking

    IEnumerator GetDatabaseData(string selection, string table, Action<string> action)
    {
        var formData = new List<IMultipartFormSection>();
        formData.Add(new MultipartFormDataSection("sel", selection));
        formData.Add(new MultipartFormDataSection("table", table));

        UnityWebRequest uwr = UnityWebRequest.Post(GET_URL, formData);

        yield return uwr.SendWebRequest();

        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.Log(uwr.error);
        }
        else
        {
            // A body of "0" means no results, and the callback is skipped.
            if (uwr.downloadHandler.text == "0")
            {
                Debug.Log("[ERROR] 0 results.");
                yield break;
            }

            action(uwr.downloadHandler.text);
        }
    }

    public static IEnumerator IEGetPublicIP(Action<IPAddress> ipRef)
    {
        UnityWebRequest myExtIPWWW = UnityWebRequest.Get("http://checkip.dyndns.org");
        yield return myExtIPWWW.SendWebRequest();

        string ip = myExtIPWWW.downloadHandler.text;
        // Keeps the text after the first colon and before the next '<'; the callback runs only
        // when that parses, so callers keep their fallback address.
        ip = ip.Substring(ip.IndexOf(":") + 1);
        ip = ip.Split('<')[0];

        if (IPAddress.TryParse(ip.Trim(), out var parsed)) ipRef(parsed);
    }

    public static IEnumerator IEDeleteRoom(bool refreshList)
    {
        Debug.Log("Start delete");

        bool gotSent = false;
        // The LAN address stays in use if the public address lookup fails.
        IPAddress myIp = NetworkManager.GetLANIP();

        yield return Instance.StartCoroutine(IEGetPublicIP((ctx) => { myIp = ctx; }));

        // The listing to delete is identified by address and port only, with no room name.
        var entry = new Dictionary<string, object> { { "ip", myIp }, { "port", Server.PORT } };

        yield return Instance.StartCoroutine(IESend(entry, (ctx) => { gotSent = ctx; }));

        Debug.Log(gotSent ? "[Deleted Lobby]" : "[Delete lobby failed]");

        if (refreshList) RefreshLobbyList();
    }

    public static IEnumerator IESend(Dictionary<string, object> entry, Action<bool> gotSent)
    {
        var formData = new List<IMultipartFormSection>();
        // Every value is sent as its string form, e.g. the port as digits and an IPAddress as its
        // text form.
        foreach (var field in entry) formData.Add(new MultipartFormDataSection(field.Key, $"{field.Value}"));
        UnityWebRequest uwr = UnityWebRequest.Post(SET_URL, formData);
        yield return uwr.SendWebRequest();
        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.Log(uwr.error);
            Debug.Log("Returned NOTHING!");
            gotSent(false);
        }
        else
        {
            // Only a body of exactly "1" counts as success.
            if (uwr.downloadHandler.text == "1")
            {
                gotSent(true);
                yield break;
            }

            gotSent(false);
        }
    }

    public static IEnumerator IECreateRoom(string roomName, int port, Action onDone)
    {
        bool gotSent = false;
        IPAddress myIp = NetworkManager.GetLANIP();

        yield return Instance.StartCoroutine(IEGetPublicIP((ctx) => { myIp = ctx; }));

        // Publishes both the public and the LAN address, which LoadLobbyEntries later reads into a
        // Connection.
        var entry = new Dictionary<string, object> { { "lobbyname", roomName }, { "ip", myIp }, { "lan", NetworkManager.GetLANIP() }, { "port", port } };

        Debug.Log(string.Join(", ", entry));

        yield return Instance.StartCoroutine(IESend(entry, (ctx) => { gotSent = ctx; }));

        Debug.Log(gotSent ? "[Published Lobby]" : "[Lobby publish failed]");

        if (gotSent) onDone();
    }
    #endregion

    public static string GetPlayerName()
    {
        // Falls back to a fixed default name when the field is empty.
        if (!String.IsNullOrEmpty(Instance.input_playerName.text)) return Instance.input_playerName.text;

        return "Peter";
    }
    public void QuitGame()
    {
        Application.Quit();
    }
}
