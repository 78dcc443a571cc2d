using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace DataAccess.Tests
{
    /// <summary>Starts the SQL Server stand-in on the port of this project's App.config, and stops it.</summary>
    public class StandIn : IDisposable
    {
        private readonly Process process;

        public StandIn()
        {
            var repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            process = Process.Start("dotnet", $"run --project {repo}/stubs/SqlServer -- 14331 {repo}/src/schema.sql");
            for (var i = 0; ; i++)
            {
                try { new TcpClient("127.0.0.1", 14331).Close(); return; }
                catch (SocketException) when (i < 240) { Thread.Sleep(500); }
            }
        }

        public void Dispose()
        {
            // SIGTERM, which dotnet run passes on to the stand-in
            Process.Start("kill", process.Id.ToString()).WaitForExit();
        }
    }
}
