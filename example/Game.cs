// Does Unity's part: builds the scenes, runs the frames and turns typed commands into UI events.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static UnityEngine.Object;

public static class Game
{
    /// <summary>
    /// The tests read these too. After a scene change the old scene's objects test false (a test
    /// checks this for lobby), which is why Command checks each target before use.
    /// </summary>
    public static Lobby lobby;
    public static LobbyRoom room;
    public static PlayerController player;
    public static PauseMenu pauseMenu;
    public static SettingsSlider settings;
    public static CustomToggle toggle;

    static void Main()
    {
        Load("Lobby");
        var input = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so a background thread reads standard input and only queues the
        // lines; the main loop applies them between frames, which keeps every object touched from
        // one thread.
        new Thread(() => { for (string line; (line = Console.ReadLine()) != null;) input.Enqueue(line); }) { IsBackground = true }.Start();
        while (true)
        {
            // Commands run after this frame, so what they change is seen by the next frame's
            // Update.
            Engine.Frame();
            while (input.TryDequeue(out var line))
                try { Command(line); } catch (Exception e) { Debug.Log(e); }
            // The 20 ms pause caps the loop at about 50 frames a second.
            Thread.Sleep(20);
        }
    }

    public static void Load(string scene)
    {
        // Scenes are built by code, keyed by the names that LoadingScreen.LoadScene and the tests
        // pass.
        SceneManager.scenes["Lobby"] = BuildLobby;
        SceneManager.scenes["Level 1"] = BuildLevel;
        SceneManager.LoadSceneAsync(scene);
    }

    /// <summary>
    /// Makes a new GameObject and returns its T. Every GameObject already has a Transform, so for
    /// Add&lt;Transform&gt; the existing one is returned instead of a second being added.
    /// </summary>
    static T Add<T>(string name, Component parent = null) where T : Component, new()
    {
        var go = new GameObject(name);
        if (parent) go.transform.SetParent(parent.transform);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static void BuildLobby()
    {
        // Prefab takes the avatar out of the scene roots, so it never runs or shows and is only a
        // template for copies.
        Add<NetworkManager>("NetworkManager").avatarPrefab = Prefab(Add<NetworkPlayerController>("Avatar"));
        Add<TextMeshProUGUI>("Loading", Add<LoadingScreen>("LoadingScreen")).text = "Loading...";
        lobby = Add<Lobby>("Lobby");
        lobby.input_roomName = Add<InputField>("RoomName", lobby);
        lobby.input_playerName = Add<InputField>("PlayerName", lobby);
        lobby.lobbyContent = Add<Transform>("Rooms", lobby);
        lobby.lobbyEntryPrefab = Prefab(Add<LobbyEntry>("LobbyEntry"));
        // The name label becomes a child of the prefab, so every copy gets its own label and the
        // copy's roomNameText is remapped to it.
        lobby.lobbyEntryPrefab.roomNameText = Add<TextMeshProUGUI>("Name", lobby.lobbyEntryPrefab);
        lobby.lobbyRoom = room = Add<LobbyRoom>("LobbyRoom");
        // The room starts hidden; whether it is active is how Command tells the room from the
        // lobby.
        room.gameObject.SetActive(false);
        room.lobbyRoomName = Add<TextMeshProUGUI>("RoomName", room);
        room.scrollContent = Add<Transform>("Players", room);
        room.startButton = Add<Button>("Start", room);
        room.lobbyPlayerPrefab = Prefab(Add<LobbyPlayer>("LobbyPlayer"));
        room.lobbyPlayerPrefab.playerName = Add<TextMeshProUGUI>("Name", room.lobbyPlayerPrefab);
    }

    static void BuildLevel()
    {
        player = Add<PlayerController>("Player");
        // Added by hand because Add returns only its one component and the player needs a
        // CharacterController beside it.
        player.gameObject.AddComponent<CharacterController>();
        player.online = true;
        player.walkSpeed = 2;
        player.cameraVerticalClamp = new Vector2(-80, 80);
        player.cam = Add<Camera>("Camera", player);
        player.torch = Add<Light>("Torch", player.cam);
        pauseMenu = Add<PauseMenu>("PauseMenu");
        var panel = Add<Transform>("Panel", pauseMenu).gameObject;
        panel.SetActive(false);
        // The panel field is private, so reflection sets it; if PauseMenu has no field of that
        // name, GetField returns null and SetValue throws.
        typeof(PauseMenu).GetField("pauseMenu", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pauseMenu, panel);
        settings = Add<SettingsSlider>("Sensitivity");
        settings.range = new Vector2(0, 10);
        settings.slider = Add<Slider>("Slider", settings);
        settings.inputField = Add<InputField>("Value", settings);
        toggle = Add<CustomToggle>("Toggle");
        toggle.targetText = Add<TextMeshProUGUI>("Text", toggle);
        toggle.targetGraphic = Add<Image>("Graphic", toggle);
        (toggle.onText, toggle.offText) = ("On", "Off");
        (toggle.onColor, toggle.hoverOnColor) = (new Color(0, 1, 0), new Color(0.5f, 1, 0.5f));
        (toggle.offColor, toggle.hoverOffColor) = (new Color(1, 0, 0), new Color(1, 0.5f, 0.5f));
    }

    public static void Command(string line)
    {
        // Splits only at the first space, so "room Bob's \ Crypt" gives the verb "room" and the
        // text "Bob's \ Crypt" with its inner spaces kept.
        var words = line.Trim().Split(new[] { ' ' }, 2);
        var text = words.Length > 1 ? words[1] : "";
        // Parses the i-th space-separated word of the text with the invariant culture, so "0.5"
        // always reads as one half; a missing word throws and Main logs it.
        Func<int, float> number = i => float.Parse(text.Split(' ')[i], CultureInfo.InvariantCulture);
        Func<InputValue> pair = () => new(new Vector2(number(0), number(1)));
        // Once the level is loaded both objects are destroyed, so both flags are false and the
        // lobby and room commands do nothing.
        bool inRoom = room && room.gameObject.activeSelf, inLobby = lobby && !inRoom;
        switch (words[0])
        {
            case "name": if (inLobby) lobby.input_playerName.text = text; break;
            case "room": if (inLobby) lobby.input_roomName.text = text; break;
            case "create": if (inLobby) lobby.CreateRoom(); break;
            case "refresh": if (inLobby) Lobby.RefreshLobbyList(); break;
            // Entries are numbered from 1 in list order, so "join 1" joins the first child; a
            // non-number or an out-of-range number is ignored.
            case "join": if (inLobby && int.TryParse(text, out var n) && n > 0 && n <= lobby.lobbyContent.childCount) lobby.lobbyContent.GetChild(n - 1).GetComponent<LobbyEntry>().JoinRoom(); break;
            case "quit": if (inLobby) lobby.QuitGame(); break;
            case "leave": if (inRoom) room.Exit(); break;
            // Only runs when the start button is interactable, so a player the button is disabled
            // for cannot start the game.
            case "start": if (inRoom && room.startButton.interactable) room.StartGame(); break;
            case "move": if (player) player.OnMove(pair()); break;
            case "look": if (player) player.OnCameraMove(pair()); break;
            case "use": if (player) player.OnUse(); break;
            case "interact": if (player) player.OnInteract(); break;
            case "pause": case "resume": if (pauseMenu) pauseMenu.Toggle(words[0] == "pause"); break;
            case "slider": if (settings) { settings.slider.value = number(0); settings.UpdateSettings_Slider(); } break;
            case "field": if (settings) { settings.inputField.text = text; settings.UpdateSettings_InputField(); } break;
            case "toggle": if (toggle) ((IPointerClickHandler)toggle).OnPointerClick(new PointerEventData()); break;
            case "hover": if (toggle) toggle.OnPointerEnter(new PointerEventData()); break;
            case "unhover": if (toggle) toggle.OnPointerExit(new PointerEventData()); break;
            case "show": Console.Write(Show()); break;
        }
    }

    public static string Show()
    {
        // The header reads, for example, "== Level 1, cursor Locked, hidden".
        var screen = new StringBuilder($"== {SceneManager.GetActiveScene().name}, cursor {Cursor.lockState}{(Cursor.visible ? "" : ", hidden")}\n");
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects()) Show(root.transform, "", screen);
        return screen.Append("==\n").ToString();
    }

    static void Show(Transform t, string indent, StringBuilder screen)
    {
        // An inactive object is skipped with its whole subtree, so hidden panels and rooms leave
        // no line.
        if (!t.gameObject.activeSelf) return;
        screen.Append(indent + t.gameObject.name);
        // Each component adds at most one marker to the object's line, for example Name "Bob" or
        // Start (button, not interactable), which the tests match with regular expressions.
        foreach (var c in t.gameObject.GetComponents<Component>())
            screen.Append(c is TextMeshProUGUI label ? $" \"{label.text}\""
                : c is InputField field ? $" [{field.text}]"
                : c is Button button ? (button.interactable ? " (button)" : " (button, not interactable)")
                : c is Slider slider ? $" slider {slider.value}"
                : c is Image image ? " " + image.color
                : c is Light light ? (light.enabled ? " light on" : " light off")
                : c is Camera ? " facing " + t.forward
                : c is CharacterController or NetworkPlayerController ? $" at {t.position} facing {t.forward}"
                : "");
        screen.AppendLine();
        // Children are indented two more spaces than their parent.
        foreach (Transform child in t) Show(child, indent + "  ", screen);
    }
}
