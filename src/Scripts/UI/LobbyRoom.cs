/*
 * The room panel shows one row per player; remote rows are keyed by id and the local row is
 * untracked. Enter rebuilds the rows and enables Start only for the host. Exit deletes the listing
 * when hosting, closes connections and refreshes the lobby.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class LobbyRoom : MonoBehaviour
{
    public LobbyPlayer lobbyPlayerPrefab;

    [Space]
    public Transform scrollContent;
    public TextMeshProUGUI lobbyRoomName;
    [Space]
    public Button startButton;

    Dictionary<int,LobbyPlayer> lobbyPlayers;

    void Awake()
    {
        lobbyPlayers = new Dictionary<int, LobbyPlayer>();
    }

    public void AddPlayer(Player player)
    {
        LobbyPlayer lobbyPlayer = Instantiate(lobbyPlayerPrefab, scrollContent).GetComponent<LobbyPlayer>();
        lobbyPlayer.Init(player.name);
        // Dictionary.Add throws on a repeated id, so each player id must be added only once.
        lobbyPlayers.Add(player.id, lobbyPlayer);
    }
    public void AddLocalPlayer(string myName)
    {
        LobbyPlayer localLobbyPlayer = Instantiate(lobbyPlayerPrefab, scrollContent).GetComponent<LobbyPlayer>();
        // Not stored in lobbyPlayers, so RemovePlayer never removes the local row.
        localLobbyPlayer.Init(myName);
    }

    public void Enter(string lobbyRoomName)
    {
        gameObject.SetActive(true);

        foreach (Transform c in scrollContent) Destroy(c.transform.gameObject);
        this.lobbyRoomName.text = lobbyRoomName;
        AddLocalPlayer(Lobby.GetPlayerName());
        startButton.interactable = NetworkManager.IsServer;
    }

    public void Exit()
    {
        gameObject.SetActive(false);

        if (NetworkManager.IsServer) Lobby.DeleteRoom();

        NetworkManager.CloseConnections();

        lobbyPlayers.Clear();

        Lobby.RefreshLobbyList();
    }

    public void StartGame()
    {
        NetworkManager.Server.StartGame();
    }

    public void RemovePlayer(int id)
    {
        // Unknown ids are logged and ignored.
        if (!lobbyPlayers.ContainsKey(id))
        {
            Debug.Log("Tried remove player that doesn't exist: " + id);
            return;
        }

        LobbyPlayer lobbyP = lobbyPlayers[id];
        lobbyPlayers.Remove(id);
        Destroy(lobbyP.gameObject);
    }
}
