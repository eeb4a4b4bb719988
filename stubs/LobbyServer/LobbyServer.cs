// Stand-in for the lobby web service (lobby.example, PHP over MySQL) and for checkip.dyndns.org, reached through http_proxy.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public static class LobbyServer
{
    static IDbConnection db;

    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]));
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(int port)
    {
        db = (IDbConnection)Activator.CreateInstance(Type.GetType("Mono.Data.Sqlite.SqliteConnection, Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756"), "Data Source=:memory:");
        db.Open();
        Query("CREATE TABLE HorrorLobby (lobbyname TEXT, ip TEXT, lan TEXT, port INTEGER)");
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://*:{port}/");
        listener.Start();
        new Thread(() => { while (true) Answer(listener.GetContext()); }) { IsBackground = true }.Start();
    }

    static void Answer(HttpListenerContext context)
    {
        var form = Regex.Matches(new StreamReader(context.Request.InputStream).ReadToEnd(), "name=\"?(\\w+)\"?.*?\r\n\r\n(.*?)\r\n--", RegexOptions.Singleline)
            .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        var path = context.Request.Url.AbsolutePath;
        string answer;
        try
        {
            if (path.EndsWith("/GetLobbyEntries.php")) answer = Regex.IsMatch(form["sel"] + form["table"], @"^[\w, ]+$") && Query($"SELECT {form["sel"]} FROM {form["table"]}") is var rows && rows != "" ? rows : "0";
            else if (path.EndsWith("/SetLobbyEntries.php")) { Query(form.ContainsKey("lobbyname") ? "INSERT INTO HorrorLobby VALUES (@lobbyname, @ip, @lan, @port)" : "DELETE FROM HorrorLobby WHERE ip = @ip AND port = @port", form); answer = "1"; }
            else answer = $"<html><body>Current IP Address: {context.Request.RemoteEndPoint.Address}</body></html>";
        }
        catch (Exception e) { answer = e.Message; }
        var bytes = Encoding.UTF8.GetBytes(answer);
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    public static string Query(string sql, Dictionary<string, string> values = null)
    {
        var rows = new StringBuilder();
        lock (db)
            using (var command = db.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var value in values ?? new()) { var parameter = command.CreateParameter(); (parameter.ParameterName, parameter.Value) = ("@" + value.Key, value.Value); command.Parameters.Add(parameter); }
                using var reader = command.ExecuteReader();
                while (reader.Read()) rows.Append(string.Join("<:>", Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue)) + "<|>");
            }
        return rows.ToString();
    }
}
