// Starts the stand-in Zipato cloud and box: DATAFILE [--port N] [--no-local]
using System;
using System.Threading;
using Zipabox;

int port = Array.IndexOf(args, "--port") is int i && i >= 0 ? int.Parse(args[i + 1]) : 8081;
bool serveLocal = Array.IndexOf(args, "--no-local") < 0;
var server = new ZipaboxServer(args[0]);
server.Start(port, serveLocal);
Console.WriteLine("box: cloud API on http://127.0.0.1:" + port + "/zipato-web/v2/"
    + (serveLocal ? ", local API on http://127.0.0.1:" + ZipaboxServer.LocalPort + "/zipato-web/v2/" : ", local API not served"));
Thread.Sleep(Timeout.Infinite);
