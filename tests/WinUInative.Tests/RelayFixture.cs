using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Starts the relay hub stand-in (stubs/relay, built with the tests) with dotnet on a free port of 127.0.0.1.
/// Shared by the remote tests of both test projects.
/// </summary>
public sealed class RelayFixture : IDisposable
{
    public int Port { get; }
    private readonly Process _Relay;

    public RelayFixture()
    {
        string _Dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(_Dir, "TorsaNex.slnx"))) _Dir = Path.GetDirectoryName(_Dir);
        string _Dll = Directory.GetFiles(Path.Combine(_Dir, "stubs", "relay", "bin"), "Relay.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();

        Port = WinUInative.Tests.UpdateServerFixture.FreePort();

        _Relay = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" --urls http://127.0.0.1:{1}", _Dll, Port)) { UseShellExecute = false });
        for (int i = 0; i < 150; i++)
        {
            try { using (new TcpClient("127.0.0.1", Port)) return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        Dispose();
        throw new TimeoutException("The relay stand-in did not start.");
    }

    public void Dispose()
    {
        if (!_Relay.HasExited) _Relay.Kill();
        _Relay.Dispose();
    }
}
