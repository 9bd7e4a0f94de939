using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KNmHejecBD;
using Xunit;

namespace KNmHejecBD.Tests
{
    /// <summary>
    /// The stand-in server (stubs/KNmHejecServer) under mono on a free loopback port, signing in
    /// the user ana with the password secreto, ended with the test class.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        /// <summary>
        /// The port is chosen once, so Restart brings the server back at the same address that
        /// existing clients hold.
        /// </summary>
        public readonly string Server = "localhost:" + FreePort();
        Process process;

        public StandIn() { Start("ana=secreto"); }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; it is released at once, so the port is free
            // only at that moment.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Restart(string user)
        {
            Dispose();
            Start(user);
        }

        void Start(string user)
        {
            string dir = AppContext.BaseDirectory;
            // TrimEnd drops the trailing separator, without which GetDirectoryName would return
            // the same folder and the loop could not climb.
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) { dir = Path.GetDirectoryName(dir.TrimEnd('/')); }
            var start = new ProcessStartInfo("mono") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(dir, "stubs/KNmHejecServer/bin/Debug/net48/KNmHejecServer.exe"));
            start.ArgumentList.Add(Server.Split(':')[1]);
            start.ArgumentList.Add(user);
            process = Process.Start(start);
            string line;
            // The server prints this line only after its host is open; a null line means the
            // process ended first, which fails the assertion.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Escuchando en")) { }
            Assert.NotNull(line);
        }

        public KNmHejec Client()
        {
            var client = new KNmHejec();
            client.Set_Appserver(Server, "KNmHejecWCF");
            Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out _, out _));
            return client;
        }

        public void Dispose()
        {
            // Closing stdin ends the server's ReadLine so it aborts its host; the process is
            // killed if it has not exited within five seconds.
            process.StandardInput.Close();
            if (!process.WaitForExit(5000)) { process.Kill(); }
            process.WaitForExit();
        }
    }
}
