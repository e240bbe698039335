/*
 * Serves the files of one folder to HTTP clients on this machine. The constructor resolves the
 * folder, binds a listener to the loopback address on a port the operating system picks, records
 * that port and starts a background thread running Listen. Listen accepts connections until Stop
 * closes the listener, and hands each one to Process on the thread pool. Process reads the request
 * line, maps its path onto the root folder and answers with the whole file or a 404, then closes
 * the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WinUInative
{
    /// <summary>
    /// Serves the files of one folder over HTTP on a free port of 127.0.0.1, so the help window
    /// can show the help pages. Serving starts in the constructor and ends with Stop.
    /// </summary>
    public class SimpleHTTPServer
    {
        #region Variables

        /// <summary>
        /// Absolute root path; Process compares every resolved request path against it ordinally.
        /// </summary>
        private readonly string _RootFolder;
        private readonly TcpListener _Listener;

        /// <summary>
        /// Keys ignore case, so ".PNG" and ".png" both map to image/png; Process sends
        /// application/octet-stream for any extension not listed.
        /// </summary>
        private static readonly Dictionary<string, string> _ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html; charset=utf-8" },
            { ".htm", "text/html; charset=utf-8" },
            { ".css", "text/css" },
            { ".js", "application/javascript" },
            { ".txt", "text/plain; charset=utf-8" },
            { ".xml", "text/xml" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".bmp", "image/bmp" },
            { ".svg", "image/svg+xml" },
            { ".ico", "image/x-icon" },
            { ".pdf", "application/pdf" }
        };

        #endregion

        #region Construction

        /// <summary>
        /// Starts serving the files under the given folder at once.
        /// </summary>
        public SimpleHTTPServer(string _Folder)
        {
            // Resolving to an absolute path here lets the prefix test in Process compare like with
            // like, because request paths also go through Path.GetFullPath.
            _RootFolder = Path.GetFullPath(_Folder);
            // Port 0 lets the operating system choose any free port, and the loopback address
            // keeps the listener reachable from this machine only.
            _Listener = new TcpListener(IPAddress.Loopback, 0);
            _Listener.Start();
            // The chosen port is known only after Start; callers build their URLs from Port.
            Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;

            // A background thread does not keep the process alive, so a server that was never
            // stopped does not hold up exit.
            Thread _Thread = new Thread(Listen) { IsBackground = true, Name = "SimpleHTTPServer" };
            _Thread.Start();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The port the files are served on.
        /// </summary>
        public int Port { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Stops serving.
        /// </summary>
        public void Stop()
        {
            // Closing the listener makes the blocked AcceptTcpClient in Listen throw, which ends
            // its loop; connections already passed to Process still finish.
            _Listener.Stop();
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    TcpClient _Client = _Listener.AcceptTcpClient();
                    // Each connection is served on the thread pool, so a slow client does not
                    // delay accepting the next one.
                    Task.Run(() => Process(_Client));
                }
            }
            catch (Exception) { }
        }

        private void Process(TcpClient _Client)
        {
            try
            {
                using (_Client)
                using (NetworkStream _Stream = _Client.GetStream())
                {
                    // A client that sends nothing for 10 seconds makes ReadLine throw, and the
                    // outer catch drops the connection.
                    _Stream.ReadTimeout = 10000;
                    StreamReader _Reader = new StreamReader(_Stream, Encoding.ASCII);
                    // "GET /help/a%20b.html?x=1 HTTP/1.1" splits into three parts with the target
                    // at index 1; a missing request line yields one empty part, which leads to the
                    // 404 branch.
                    string[] _Request = (_Reader.ReadLine() ?? string.Empty).Split(' ');
                    // Header lines are read and discarded up to the blank line that ends them; the
                    // method token is not looked at, so every request is answered the same way.
                    while (!string.IsNullOrEmpty(_Reader.ReadLine())) { }

                    string _FilePath = null;
                    if (_Request.Length > 1)
                    {
                        // The query and fragment are cut off before percent-decoding, and the
                        // leading slash is removed so Path.Combine does not treat the path as
                        // rooted: "/help/a%20b.html?x=1" becomes "help/a b.html".
                        string _UrlPath = Uri.UnescapeDataString(_Request[1].Split('?', '#')[0]).TrimStart('/');
                        _FilePath = Path.GetFullPath(Path.Combine(_RootFolder, _UrlPath.Replace('/', Path.DirectorySeparatorChar)));
                    }

                    byte[] _Body;
                    string _Header;
                    // A file is served only when it exists and its resolved path begins with the
                    // root; a directory, a missing file or an empty target gets the 404 reply.
                    if (_FilePath != null && _FilePath.StartsWith(_RootFolder, StringComparison.Ordinal) && File.Exists(_FilePath))
                    {
                        string _ContentType;
                        if (!_ContentTypes.TryGetValue(Path.GetExtension(_FilePath), out _ContentType))
                        {
                            _ContentType = "application/octet-stream";
                        }
                        // The whole file is read into memory so that Content-Length can be written
                        // before the body.
                        _Body = File.ReadAllBytes(_FilePath);
                        _Header = "HTTP/1.1 200 OK\r\nContent-Type: " + _ContentType;
                    }
                    else
                    {
                        _Body = Encoding.UTF8.GetBytes("404 Not Found");
                        _Header = "HTTP/1.1 404 Not Found\r\nContent-Type: text/plain";
                    }

                    // Every reply has Content-Length and "Connection: close", so the client knows
                    // where the body ends and does not reuse the socket, which the using blocks
                    // close once the body is written.
                    byte[] _Head = Encoding.ASCII.GetBytes(string.Format("{0}\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", _Header, _Body.Length));
                    _Stream.Write(_Head, 0, _Head.Length);
                    _Stream.Write(_Body, 0, _Body.Length);
                }
            }
            catch (Exception) { }
        }

        #endregion
    }
}
