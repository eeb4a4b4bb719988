/*
 * End-to-end tests that drive the game with the example's typed commands, step frames with
 * Play.Until, and check the scene objects, the lobby table through Play.Rows, or another player's
 * show output.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class Tests
{
    [Fact]
    public void LobbyListsOneEntryPerRoomOnRefresh()
    {
        Play.Lobby("Crypt", "Attic");
        Assert.Equal("Crypt,Attic", Play.Listed(Game.lobby.lobbyContent));
        LobbyServer.Query("DELETE FROM HorrorLobby WHERE lobbyname = 'Crypt'");
        Game.Command("refresh");
        // After the deletion the list changes only once refresh asks the lobby server again.
        Play.Until(() => Play.Listed(Game.lobby.lobbyContent) == "Attic");
    }

    [Fact]
    public void CreatingPublishesTheRoomAndEntersIt()
    {
        Play.Lobby();
        Game.Command("create");
        // Without a room name, create starts no server.
        Assert.Null(NetworkManager.Server);
        Play.Host("");
        // Rows join columns with <:> and end each row with <|>.
        Assert.Equal($"Bob's \\ Crypt<:>127.0.0.1<:>127.0.0.1<:>{Server.PORT}<|>", Play.Rows());
        // An empty player name still lists the host as Peter, and only the host's start button is
        // interactable.
        Assert.Equal(("Bob's \\ Crypt", "Peter", true), (Game.room.lobbyRoomName.text, Play.Listed(Game.room.scrollContent), Game.room.startButton.interactable));
    }

    [Fact]
    public void HostLeavingDeletesTheRoomAndFreesThePort()
    {
        Play.Host();
        Game.Command("leave");
        Play.Until(() => Play.Rows() == "" && NetworkManager.Server == null);
        Game.Command("create");
        // A second create succeeds, which shows the server port was released.
        Play.Until(() => NetworkManager.Server?.isConnected == true);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        var player = new OtherPlayer("quit");
        Play.Until(() => player.process.HasExited);
    }

    static PlayerController Level()
    {
        Play.Lobby();
        LoadingScreen.LoadScene("Level 1");
        Play.Until(() => Game.player);
        return Game.player;
    }

    [Fact]
    public void WalkingAndLookingFollowTheBodyAndClampThePitch()
    {
        var body = Level().transform;
        // Loading the level locks and hides the cursor.
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        Game.Command("move 0 1");
        // A pitch input of 100000 pushes the camera past its limit, and the clamp of -80 to 80
        // holds it at -80.
        Game.Command("look 90 100000");
        Engine.Frame();
        Assert.Equal(90 * Time.deltaTime, body.localEulerAngles.y, 3);
        Assert.Equal(-80, Game.player.cam.transform.localEulerAngles.x);
        // Starting from the origin, one frame moves the body forward by walkSpeed times deltaTime;
        // comparing the text forms avoids tiny float differences.
        Assert.Equal($"{body.forward * (Game.player.walkSpeed * Time.deltaTime)}", $"{body.position}");
        Game.Command("move 0 0");
        var stopped = body.position;
        Engine.Frame();
        Assert.Equal(stopped, body.position);
    }

    [Fact]
    public void UseSwitchesTheTorchAndInteractLogs()
    {
        var torch = Level().torch;
        Game.Command("use");
        Assert.False(torch.enabled);
        Game.Command("use");
        Assert.True(torch.enabled);
        Assert.Contains("Interact!", Play.Log(() => Game.Command("interact")));
    }

    [Fact]
    public void SliderAndFieldKeepInStepWithinRange()
    {
        Level();
        int changes = 0;
        Game.settings.OnChange.AddListener(() => changes++);
        Game.Command("slider 0.5");
        // With a range of 0 to 10, a slider at 0.5 shows "5" in the field and fires OnChange once.
        Assert.Equal(("5", 1), (Game.settings.inputField.text, changes));
        Game.Command("field 20");
        // 20 is out of range, so the field is held at "10" and the slider moves to its full value
        // of 1.
        Assert.Equal(("10", 1f), (Game.settings.inputField.text, Game.settings.slider.value));
    }

    [Fact]
    public void ToggleFlipsOnClickAndShowsHoverColours()
    {
        Level();
        var toggle = Game.toggle;
        // Select is lazy, so the commands run one by one only when Assert.Equal enumerates seen.
        var seen = new[] { "hover", "toggle", "hover", "unhover" }.Select(c => { Game.Command(c); return (toggle.targetText.text, toggle.targetGraphic.color); });
        Assert.Equal(new[] { ("Off", toggle.hoverOffColor), ("On", toggle.onColor), ("On", toggle.hoverOnColor), ("On", toggle.onColor) }, seen);
    }

    [Fact]
    public void PauseShowsAndResumeHidesThePanel()
    {
        Level();
        var panel = Game.pauseMenu.transform.GetChild(0).gameObject;
        Game.Command("pause");
        Assert.True(panel.activeSelf);
        Game.Command("resume");
        Assert.False(panel.activeSelf);
    }

    static OtherPlayer Join(string name)
    {
        var player = new OtherPlayer("name " + name);
        // Waits until the other player's lobby lists the host's room, whose name ends in Crypt.
        player.Sees("Crypt\"");
        player.Say("join 1");
        Play.Until(() => Play.Listed(Game.room.scrollContent).EndsWith(name));
        return player;
    }

    [Fact]
    public void JoinersAreListedByEveryoneAndDroppedWhenTheyLeave()
    {
        Play.Host("Alice");
        // A linger time of zero makes the close reset the connection; the joins after it show the
        // server still accepts players.
        using (var reset = new System.Net.Sockets.TcpClient("127.0.0.1", Server.PORT).Client) reset.LingerState = new(true, 0);
        using var bob = Join("Bob");
        using var carol = Join("Carol");
        // Each joiner lists itself first and the last joiner last, and its start button is
        // disabled.
        bob.Sees("Name \"Bob\"(.|\n)*Alice(.|\n)*Carol\"\n  Start \\(button, not");
        carol.Sees("Name \"Carol\"(.|\n)*Alice(.|\n)*Bob\"\n  Start \\(button, not");
        bob.Say("leave");
        Play.Until(() => Play.Listed(Game.room.scrollContent) == "Alice,Carol");
        // Bob is gone from Carol's list, leaving Alice as the last entry before the start button.
        carol.Sees("Name \"Alice\"\n  Start");
    }

    [Fact]
    public void StartingLoadsTheLevelForEveryoneWhoThenSeeEachOtherMove()
    {
        Play.Host("Alice");
        using var bob = Join("Bob");
        using var carol = Join("Carol");
        Game.Command("start");
        Play.Until(() => Game.Show().Contains("Loading \"Loading...\""));
        // The loading screen shows first, then the level appears with the loading text gone.
        Play.Until(() => Game.player && !Game.Show().Contains("Loading..."));
        var avatar = NetworkManager.Server.Clients.Values.First().player.networkPlayerController.transform;
        // Starting removes the room from the lobby table and unloads the lobby, and each remote
        // player appears as an avatar named after them.
        Assert.Equal(("", false, "Avatar Bob"), (Play.Rows(), (bool)Game.lobby, avatar.gameObject.name));
        bob.Sees("== Level 1(.|\n)*Avatar Alice at(.|\n)*Avatar Carol at");
        bob.Say("move 0 1", "look 90 0");
        Play.Until(() => avatar.position.z > 0 && avatar.forward.x > 0.5f);
        // The lookahead fails while Carol still sees Bob at the origin.
        carol.Sees("Avatar Bob at \\((?!0\\.00, 0\\.00, 0\\.00)");
        Game.Command("move 1 0");
        // The host moves right, and Bob must see Alice's x reach at least 1.
        bob.Sees("Avatar Alice at \\([1-9]");
    }
}
