// Stand-in for the ASP.NET SignalR 2 relay hub "MyHub" that WinUI's Logic.RemoteHandler joins (the SignalR 2
// server, Microsoft.AspNet.SignalR.Core, is not served). It speaks the long-polling wire protocol for the calls
// the SignalR 2 client makes at /signalr/signalr: negotiate, connect, start, poll, send and abort. Hub invocations
// {"H","M","A","I"} are answered {"I"} or {"I","E"}; hub messages reach the clients by poll as
// {"C": cursor, "M": [{"H":"MyHub","M":method,"A":[args]}]}.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Relay
{
    public static class LongPollingRelay
    {
        private class Connection
        {
            public string Id;
            public string HostId;   // the id it hosts under
            public string JoinedId; // the host id it joined as a client
            public long Cursor;
            public bool Closed;
            public readonly List<string> Pending = new List<string>();
            public TaskCompletionSource Signal = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        private static readonly ConcurrentDictionary<string, Connection> _Connections = new ConcurrentDictionary<string, Connection>();
        private static readonly ConcurrentDictionary<string, Connection> _Hosts = new ConcurrentDictionary<string, Connection>();

        public static async Task Handle(HttpContext context, string action)
        {
            Connection _Connection = null;
            string _Token = context.Request.Query["connectionToken"];
            if (action != "negotiate" && (_Token == null || !_Connections.TryGetValue(_Token, out _Connection)))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }

            switch (action)
            {
                case "negotiate":
                    // The connection token here is the connection id itself and is looked up as it
                    // is. The SignalR 2 server instead hands out a protected token built from the
                    // id and unprotects it on each request.
                    string _Id = Guid.NewGuid().ToString();
                    _Connections[_Id] = new Connection() { Id = _Id };
                    await Write(context, new
                    {
                        Url = "/signalr/signalr", ConnectionToken = _Id, ConnectionId = _Id, ProtocolVersion = "2.1",
                        KeepAliveTimeout = 20.0, DisconnectTimeout = 30.0, ConnectionTimeout = 110.0,
                        TransportConnectTimeout = 5.0, LongPollDelay = 0.0, TryWebSockets = false
                    });
                    break;
                case "connect":
                    await Write(context, new { C = _Connection.Cursor.ToString(), S = 1, M = Array.Empty<object>() });
                    break;
                case "start":
                    await Write(context, new { Response = "started" });
                    break;
                case "poll":
                case "reconnect":
                    await Poll(context, _Connection);
                    break;
                case "send":
                    // The form is read as it comes: the client under Mono sends it without a Content-Type.
                    string _Form = await new StreamReader(context.Request.Body).ReadToEndAsync();
                    await Write(context, Invoke(_Connection, JsonNode.Parse(QueryHelpers.ParseQuery(_Form)["data"].ToString())));
                    break;
                case "abort":
                    Close(_Connection);
                    break;
                default:
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    break;
            }
        }

        /// <summary>Holds the poll until a message is pending (or 20 s pass) and answers all that are.</summary>
        private static async Task Poll(HttpContext context, Connection _Connection)
        {
            Task _Signal;
            lock (_Connection)
            {
                _Signal = _Connection.Pending.Count > 0 || _Connection.Closed ? Task.CompletedTask : _Connection.Signal.Task;
            }
            // A poll is held at most 20 s here. The SignalR 2 server holds a long poll for up to
            // the ConnectionTimeout it advertises (110 s in the negotiate reply above).
            await Task.WhenAny(_Signal, Task.Delay(20000, context.RequestAborted));
            if (context.RequestAborted.IsCancellationRequested) return;

            string _Body;
            lock (_Connection)
            {
                _Connection.Cursor += _Connection.Pending.Count;
                _Body = "{\"C\":\"" + _Connection.Cursor + "\",\"M\":[" + string.Join(",", _Connection.Pending) + "]}";
                _Connection.Pending.Clear();
                _Connection.Signal = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(_Body);
        }

        /// <summary>Runs one hub invocation of MyHub and gives its result message.</summary>
        private static object Invoke(Connection _Connection, JsonNode _Invocation)
        {
            string _CallId = _Invocation["I"]?.ToString();
            JsonArray _Args = _Invocation["A"] as JsonArray ?? new JsonArray();
            string Arg(int i) => i < _Args.Count ? _Args[i]?.ToString() : null;

            switch (_Invocation["M"]?.ToString().ToLowerInvariant())
            {
                case "startashost":
                    _Connection.HostId = TorsaNexHub.NewHostId(_Hosts.ContainsKey);
                    _Hosts[_Connection.HostId] = _Connection;
                    Send(_Connection, "StartedAsHost", _Connection.HostId);
                    break;
                case "startasclient":
                    if (Arg(0) != null && _Hosts.ContainsKey(Arg(0)))
                    {
                        _Connection.JoinedId = Arg(0);
                        Send(_Connection, "StartedAsClient", Arg(0));
                    }
                    else
                    {
                        Send(_Connection, "MessageRelayed", Arg(0), 0, "Host Unavailable.");
                    }
                    break;
                case "broadcastmessage":
                    foreach (Connection _Client in _Connections.Values.Where(_C => _C.JoinedId != null && _C.JoinedId == Arg(0)))
                        Send(_Client, "MessageRelayed", Arg(0), ulong.Parse(Arg(1)), Arg(2));
                    break;
                case "relaymessagetohost":
                    if (Arg(0) != null && _Hosts.TryGetValue(Arg(0), out Connection _Host))
                        Send(_Host, "MessageRelayed", _Connection.Id, 0, Arg(1));
                    break;
                default:
                    return new { I = _CallId, E = "'" + _Invocation["M"] + "' method could not be resolved on hub 'MyHub'." };
            }
            return new { I = _CallId };
        }

        /// <summary>Queues a hub message for the connection's next poll.</summary>
        private static void Send(Connection _Connection, string method, params object[] args)
        {
            string _Message = JsonSerializer.Serialize(new { H = "MyHub", M = method, A = args });
            lock (_Connection)
            {
                _Connection.Pending.Add(_Message);
                _Connection.Signal.TrySetResult();
            }
        }

        /// <summary>Ends a connection; a host that leaves tells its clients and sends them away.</summary>
        private static void Close(Connection _Connection)
        {
            _Connections.TryRemove(_Connection.Id, out _);
            lock (_Connection)
            {
                _Connection.Closed = true;
                _Connection.Signal.TrySetResult();
            }
            if (_Connection.HostId != null && _Hosts.TryRemove(_Connection.HostId, out _))
            {
                foreach (Connection _Client in _Connections.Values.Where(_C => _C.JoinedId == _Connection.HostId))
                {
                    Send(_Client, "MessageRelayed", _Connection.HostId, 0, "Host disconnected.");
                    Send(_Client, "Disconnect");
                }
            }
        }

        private static Task Write(HttpContext context, object value)
        {
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(JsonSerializer.Serialize(value));
        }
    }
}
