/*
 * Drives the whole game inside the test process: a static constructor starts the lobby server on
 * port 50180 and points HTTP traffic at it, and Until steps engine frames until a condition holds
 * or 20 seconds pass. Lobby and Host bring the game to a known lobby or hosting state through the
 * same typed commands the example reads. OtherPlayer starts a second copy of the example as a
 * child process, writes commands to its input and matches its show output. Its checks run the
 * host's frames meanwhile, so both sides make progress.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

// The game runs in this process as the example runs it.
public static class Play
{
    static Play()
    {
        // Web requests run on pool threads, and a higher minimum lets the pool start them at once
        // instead of growing slowly.
        ThreadPool.SetMinThreads(16, 16);
        LobbyServer.Start(50180);
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:50180");
    }

    public static void Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        do
        {
            // The time limit is checked before each frame, and at least one frame runs before done
            // is first asked.
            Assert.True(clock.Elapsed.TotalSeconds < 20, "timed out");
            Engine.Frame();
            Thread.Sleep(10);
        } while (!done());
    }

    public static void Lobby(params string[] rooms)
    {
        NetworkManager.CloseConnections();
        LobbyServer.Query("DELETE FROM HorrorLobby");
        // Every seeded room points at this machine and the game server's port, so joining one
        // reaches the local host.
        foreach (var room in rooms) LobbyServer.Query($"INSERT INTO HorrorLobby VALUES ('{room}', '127.0.0.1', '127.0.0.1', {Server.PORT})");
        Game.Load("Lobby");
        // MyIP being set shows the address lookup has finished, and the count shows the list holds
        // exactly the seeded rooms.
        Until(() => NetworkManager.MyIP != null && Game.lobby.lobbyContent.childCount == rooms.Length);
    }

    public static void Host(string name = "Peter")
    {
        Lobby();
        Game.Command("name " + name);
        Game.Command("room Bob's \\ Crypt");
        Game.Command("create");
        // The room name keeps its apostrophe and backslash all the way into the lobby table.
        Until(() => Game.room.gameObject.activeSelf && NetworkManager.Server.isConnected);
    }

    public static string Rows() => LobbyServer.Query("SELECT * FROM HorrorLobby");

    /// <summary>
    /// Reads the first child's label of each entry, which is the Name label added to the prefabs,
    /// joined with commas.
    /// </summary>
    public static string Listed(Transform list) => string.Join(",", list.Cast<Transform>().Select(t => t.GetChild(0).GetComponent<TextMeshProUGUI>().text));

    public static string Log(Action action)
    {
        var (stdout, log) = (Console.Out, new StringWriter());
        Console.SetOut(log);
        action();
        Console.SetOut(stdout);
        return log.ToString();
    }
}

// Another player: the example program in a child process.
public class OtherPlayer : IDisposable
{
    public readonly Process process = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe"))
        { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });
    readonly StringBuilder output = new();

    public OtherPlayer(params string[] commands)
    {
        // Output lines arrive on another thread, so the buffer is only used under the lock.
        process.OutputDataReceived += (_, line) => { lock (output) output.AppendLine(line.Data); };
        process.BeginOutputReadLine();
        Say(commands);
    }

    public void Say(params string[] commands) => Array.ForEach(commands, process.StandardInput.WriteLine);

    // Runs the host's frames until this player's screen matches.
    public void Sees(string pattern)
    {
        // Clearing first means only screens printed after this call can match.
        lock (output) output.Clear();
        Play.Until(() => { Say("show"); lock (output) return Regex.IsMatch(output.ToString(), pattern); });
    }

    public void Dispose() => process.Kill();
}
