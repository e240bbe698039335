using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WinUInative.Tests
{
    /// <summary>
    /// The update server stand-in (stubs/updates/updates.sh: Debian's python3 http.server) serving
    /// the index files and packages of <see cref="Version"/> on a free 127.0.0.1 port; <see cref="Url"/>
    /// is what the programs' SoftwareUpdateServer setting holds. Shared by both programs' tests.
    /// </summary>
    public sealed class UpdateServerFixture : IDisposable
    {
        public const string Version = "1.0.1.0";

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "UpdateServer_" + Guid.NewGuid().ToString("N"));

        public string Url { get; }

        public UpdateServerFixture()
        {
            int _Port = FreePort();
            Script("make", Folder, Version);
            Script("start", Folder, _Port.ToString());
            Url = string.Format("http://127.0.0.1:{0}/", _Port);
        }

        /// <summary>A 127.0.0.1 port that nothing listens on.</summary>
        public static int FreePort()
        {
            TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
            _Listener.Start();
            int _Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
            _Listener.Stop();
            return _Port;
        }

        /// <summary>
        /// Serves <paramref name="_Body"/> once, as HTTP/1.0 with no Content-Length (the length is
        /// where the connection ends), on a free 127.0.0.1 port; gives the address.
        /// </summary>
        public static string ServeOnceWithoutLength(string _Body)
        {
            TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
            _Listener.Start();
            new Thread(() =>
            {
                using (TcpClient _Client = _Listener.AcceptTcpClient())
                using (NetworkStream _Stream = _Client.GetStream())
                {
                    _Stream.Read(new byte[4096], 0, 4096);
                    byte[] _Reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\n" + _Body);
                    _Stream.Write(_Reply, 0, _Reply.Length);
                }
                _Listener.Stop();
            }) { IsBackground = true }.Start();
            return string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)_Listener.LocalEndpoint).Port);
        }

        private static void Script(params string[] _Args)
        {
            string _Dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(_Dir, "stubs", "updates", "updates.sh")))
            {
                _Dir = Path.GetDirectoryName(_Dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            using (Process _Process = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" {1}", Path.Combine(_Dir, "stubs", "updates", "updates.sh"), string.Join(" ", _Args))) { UseShellExecute = false }))
            {
                if (!_Process.WaitForExit(30000) || _Process.ExitCode != 0)
                {
                    throw new InvalidOperationException("updates.sh " + string.Join(" ", _Args) + " failed");
                }
            }
        }

        public void Dispose()
        {
            Script("stop", Folder);
            Directory.Delete(Folder, true);
        }
    }
}
