/*
 * Holds a server's two addresses, ip and lan, and its TCP port.
 */
using System.Net;

public class Connection
{
    public IPAddress ip, lan;
    public int port;

    public Connection(IPAddress ip, IPAddress lan, int port)
    {
        this.ip = ip;
        this.lan = lan;
        this.port = port;
    }
}
