/*
 * Connects to a SignalR hub as either a host or a client and relays text between them. A fixed set
 * of sentence strings becomes status events and all other text becomes message events.
 * ConnectAsHost and ConnectAsClient each build a fresh hub connection, register the server
 * callbacks, start it, then ask the hub to start the role; the hub's answer sets UserId and
 * ConnectionStatus. Incoming text goes through HandleMessage: a host raises MessageReceived
 * directly, while a client queues it in a MessageStorage whose background thread releases messages
 * in index order. Outgoing regular messages carry a running index that status strings never
 * advance.
 */
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace WinUInative
{
    /*
     * Facilitate the SignalR Hub connection, message relay between remote and local,
     * and status controlling
     */
    public class RemoteHandler : IDisposable
    {
        /// <summary>
        /// Full hub URL, scheme and hub path included; both connect methods read it when building
        /// the connection, so a change applies only to the next connect.
        /// </summary>
        public string ServerURI { get; set; } = string.Empty;
        public ConnectionTypes ConnectionStatus { get; private set; } = ConnectionTypes.Disconnected; //Default Status 
        /// <summary>
        /// Static, so every RemoteHandler instance shares one connection, and each ConnectAsHost or
        /// ConnectAsClient call replaces it for all of them.
        /// </summary>
        private static HubConnection Connection { get; set; }
        public event EventHandler<RemoteEventArgs> MessageReceived;
        public event EventHandler<StatusEventArgs> StatusChanged;
        /// <summary>
        /// Counter stamped on outgoing non-status messages. It is reset to 0 when the hub confirms
        /// a role and incremented before each send, so the first regular message goes out as 1.
        /// </summary>
        private ulong BroadcastMessageIndex { get; set; }
        /// <summary>
        /// Created only in client mode, where it reorders relayed messages by index before they
        /// reach MessageReceived; it stays null in host mode.
        /// </summary>
        private MessageStorage _MessageStorage;
        public string UserId { get; private set; } //Connected User ID provided by the Remote server

        public RemoteHandler(string ServerURI = null)
        {
            // A supplied value is treated as the host, optionally with a port, and wrapped with
            // the http scheme and hub path. With none, the hub is assumed to be on this machine's
            // LAN address at port 8092, and GetLocalIPAddress throws if no IPv4 address exists.
            if (!string.IsNullOrEmpty(ServerURI))
            {
                this.ServerURI = string.Format("http://{0}/torsaNexHub", ServerURI);
            }
            else
            {
                //Local IP Address
                string ip = GetLocalIPAddress();

                this.ServerURI = string.Format("http://{0}:8092/torsaNexHub", ip); //Local IP/torsaNexHub Remote Control Server
            }
        }

        //Get the current platform in use
        public static Platform GetPlatform()
        {
            Platform _Platform = Platform.Windows; //Default return assumed value

            // On .NET, macOS also reports Unix, so the presence of all four top-level macOS
            // folders decides between Mac and Linux. MacOSX maps straight to Mac, and every other
            // platform ID keeps the Windows default.
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Unix:
                    if (
                        System.IO.Directory.Exists("/Applications")
                        && System.IO.Directory.Exists("/System")
                        && System.IO.Directory.Exists("/Users")
                        && System.IO.Directory.Exists("/Volumes"))
                        _Platform = Platform.Mac;
                    else
                        _Platform = Platform.Linux;

                    break;
                case PlatformID.MacOSX:
                    _Platform = Platform.Mac;
                    break;

            }

            return _Platform;
        }

        //Get user's local LAN IP address
        public string GetLocalIPAddress()
        {
            List<string> Addresses = new List<string>();

            // Collects the IPv4 addresses of each interface that is not down, in the order the
            // system lists them.
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.OperationalStatus != OperationalStatus.Down)
                {
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            Addresses.Add(ip.Address.ToString());
                        }
                    }
                }
            }

            // First choice is the first address that is neither link-local (169.254.x.x, which
            // adapters assign themselves without DHCP) nor 127.0.0.1. For example, a link-local
            // address followed by a LAN address yields the LAN one.
            string fromLAN = Addresses.FirstOrDefault(_W => !_W.StartsWith("169.254.") && !_W.StartsWith("127.0.0.1"));

            if (!string.IsNullOrEmpty(fromLAN))
            {
                return fromLAN; //Return a local IP from the LAN
            }

            // Falls back to loopback so a machine without a LAN connection can still reach a hub
            // running on itself.
            string fromLoopBack = Addresses.FirstOrDefault(_W => _W.StartsWith("127.0.0.1"));

            if (!string.IsNullOrEmpty(fromLoopBack))
            {
                return fromLoopBack; //Return localhost if there's no local LAN IP
            }
            else
            {
                throw new Exception("Local IP Address Not Found!");
            }
        }

        //Connect as a Server/Host
        public async Task ConnectAsHost(string ConnectionNumber = "")
        {
            // A new connection is built on every call. Automatic reconnect retries after drops,
            // and the 20 second keep-alive sets how often pings go to the server.
            Connection = new HubConnectionBuilder().WithUrl(ServerURI).WithAutomaticReconnect().Build();
            Connection.KeepAliveInterval = TimeSpan.FromSeconds(20);

            Connection.Closed += new Func<Exception, Task>(Connection_Closed);
            // Handlers are registered before StartAsync so that a callback the hub sends right
            // after connecting is not lost.
            Connection.On<string, string, ulong, string>("messageRelayed", new Action<string, string, ulong, string>(Message_Relayed));

            // The role becomes active only when the hub answers with startedAsHost, which supplies
            // the user ID; until then ConnectionStatus keeps its previous value.
            Connection.On("startedAsHost", (string Id) =>
            {
                BroadcastMessageIndex = 0;
                UserId = Id;
                ConnectionStatus = ConnectionTypes.Host;
                StatusChanged?.Invoke(this, new StatusEventArgs()
                {
                    Message = StatusEventArgs.Messages.ConnectedAsHost
                });
            });

            // The hub can order a disconnect, which runs the same path as a local Disconnect call.
            Connection.On("disconnect", Disconnect);

            try
            {
                await Connection.StartAsync();
                // StartAsHost reports failure as false instead of throwing, so it is turned into
                // an exception here to share the catch below with a failed StartAsync.
                if (!await StartAsHost(ConnectionNumber)) throw new Exception("startAsHost failed");
            }
            catch (Exception)
            {
                UserId = null;
                ConnectionStatus = ConnectionTypes.Disconnected;
                StatusChanged?.Invoke(this, new StatusEventArgs()
                {
                    Message = StatusEventArgs.Messages.ErrorConnectingHost
                });
            }
        }

        //Connect as Client
        public async Task ConnectAsClient(string HostId)
        {
            Connection = new HubConnectionBuilder().WithUrl(ServerURI).WithAutomaticReconnect().Build();
            Connection.KeepAliveInterval = TimeSpan.FromSeconds(20);

            Connection.Closed += new Func<Exception, Task>(Connection_Closed);
            Connection.On<string, string, ulong, string>("messageRelayed", new Action<string, string, ulong, string>(Message_Relayed));

            Connection.On("startedAsClient", async (string Id) =>
            {
                BroadcastMessageIndex = 0;

                // Each client session gets a fresh MessageStorage. The previous reader thread is
                // told to stop first so it quits polling the old store.
                _MessageStorage?.StopRead();
                _MessageStorage = new MessageStorage();
                _MessageStorage.MessageRead += _MessageStorage_MessageRead;
                _MessageStorage.StartRead();

                UserId = Id;
                ConnectionStatus = ConnectionTypes.Client;
                StatusChanged?.Invoke(this, new StatusEventArgs()
                {
                    Message = StatusEventArgs.Messages.ConnectedAsClient
                });

                // Announces the client to the host, whose HandleMessage maps this exact string to
                // the ClientConnected status.
                await RelayMessageToHost("Client connected.");
            });

            Connection.On("disconnect", Disconnect);

            try
            {
                await Connection.StartAsync();
                if (!await StartAsClient(HostId)) throw new Exception("startAsClient failed");
            }
            catch (Exception)
            {
                UserId = null;
                ConnectionStatus = ConnectionTypes.Disconnected;
                StatusChanged?.Invoke(this, new StatusEventArgs()
                {
                    Message = StatusEventArgs.Messages.ErrorConnectingClient
                });
            }
        }

        //Force Update Status
        public async void ForceUpdateStatus()
        {
            // Sends the Update Status string, which receivers map to the UpdateStatus status. The
            // method is async void, so callers cannot await it or see send errors.
            await BroadcastMessage("Update Status.");
        }

        //On Connection Close
        private Task Connection_Closed(Exception error)
        {
            return Task.Run(() =>
            {
                // The role is captured before it is reset, because the switch below needs to know
                // which side was closed.
                ConnectionTypes _Status = ConnectionStatus;

                UserId = null;
                ConnectionStatus = ConnectionTypes.Disconnected;

                switch (_Status)
                {
                    case ConnectionTypes.Host:
                        // Feeds a synthetic status string through HandleMessage so local listeners
                        // get CloseHost or CloseClient just as if it had been relayed. A handler
                        // that was never connected raises nothing here.
                        HandleMessage(null, 0, "Close Host.");
                        break;
                    case ConnectionTypes.Client:
                        HandleMessage(null, 0, "Close Client.");
                        break;
                }

                // Stops the client reorder thread and detaches its handler so messages from the
                // closed session are not delivered afterwards.
                if (_MessageStorage != null)
                {
                    _MessageStorage.StopRead();
                    _MessageStorage.MessageRead -= _MessageStorage_MessageRead;
                    BroadcastMessageIndex = 0;
                }

            });

        }

        //On Message Relayed
        private void Message_Relayed(string Id, string MessageSource, ulong Index, string message)
        {
            // The sender Id is not passed on; only the source, index and text reach HandleMessage.
            HandleMessage(MessageSource, Index, message);
        }

        //Disconnect 
        public async void Disconnect()
        {
            // A client tells the host it is leaving before stopping, while a host just stops.
            // StopAsync then fires Closed, which runs Connection_Closed.
            switch (ConnectionStatus)
            {
                case ConnectionTypes.Client:
                    await RelayMessageToHost("Client disconnected.");
                    break;
            }

            await Connection.StopAsync();
        }

        //Send Message
        public async Task BroadcastMessage(string message)
        {
            if (Connection != null)
            {
                // Status strings are sent with index 0 and don't advance the counter. For example,
                // sending A, then Update Status., then B gives indexes 1, 0, 2, so regular
                // messages stay gapless for the client's reordering.
                bool IsStatusMessage = GetStatus(message) != null;
                if (!IsStatusMessage) BroadcastMessageIndex++;

                Thread.Sleep(1);
                await Connection.InvokeAsync("broadcastMessage", UserId, IsStatusMessage ? 0 : BroadcastMessageIndex, message);
            }
        }

        //Send Message To Host
        public async Task RelayMessageToHost(string message)
        {
            if (Connection != null)
            {
                Thread.Sleep(1);
                await Connection.InvokeAsync("relayMessageToHost", UserId, message);
            }
        }

        //Send Message To Specific Client
        public async Task SendMessageToClient(string ClientId, string message)
        {
            if (Connection != null)
            {
                bool IsStatusMessage = GetStatus(message) != null;
                // Shares the counter with BroadcastMessage, so broadcasts and direct sends form
                // one index sequence.
                if (!IsStatusMessage) BroadcastMessageIndex++;

                Thread.Sleep(1);
                await Connection.InvokeAsync("sendMessageToClient", UserId, ClientId, IsStatusMessage ? 0 : BroadcastMessageIndex, message);
            }
        }

        /// <summary>
        /// Invokes the hub's startAsHost with the requested connection number and returns false on
        /// any exception, leaving the caller to decide how to report it.
        /// </summary>
        private async Task<bool> StartAsHost(string ConnectionNumber = "")
        {
            bool _ReturnValue = false;

            try
            {
                await Connection.InvokeAsync("startAsHost", ConnectionNumber);
                _ReturnValue = true;
            }
            catch (Exception)
            {
            }

            return _ReturnValue;
        }

        private async Task<bool> StartAsClient(string serverId)
        {
            bool _ReturnValue = false;

            try
            {
                await Connection.InvokeAsync("startAsClient", serverId);
                _ReturnValue = true;
            }
            catch (Exception)
            {
            }

            return _ReturnValue;
        }

        /// <summary>
        /// Runs on the MessageStorage reader thread, not the SignalR thread, once a client message
        /// comes up in index order.
        /// </summary>
        private void _MessageStorage_MessageRead(object sender, MessageStorage.MessageEventArgs e)
        {
            MessageReceived?.Invoke(this, new RemoteEventArgs()
            {
                Type = RemoteEventArgs.MessageType.Message,
                MessageSource = e.MessageSource,
                Message = e.Message
            });
        }

        public enum ConnectionTypes
        {
            Host,
            Client,
            Disconnected
        }

        private StatusEventArgs.Messages? GetStatus(string message)
        {
            StatusEventArgs.Messages? _ReturnValue = null;
            // Matches the whole string exactly and case-sensitively: Client connected. maps to
            // ClientConnected, while client connected. maps to nothing and is handled as an
            // ordinary message.
            Dictionary<string, StatusEventArgs.Messages> _MessageStatus = new Dictionary<string, StatusEventArgs.Messages>()
            {
                { "Host disconnected.", StatusEventArgs.Messages.HostDisconnected },
                { "Client disconnected.", StatusEventArgs.Messages.ClientDisconnected },
                { "Client connected.", StatusEventArgs.Messages.ClientConnected },
                { "Close Host.", StatusEventArgs.Messages.CloseHost },
                { "Close Client.", StatusEventArgs.Messages.CloseClient },
                { "Update Status.", StatusEventArgs.Messages.UpdateStatus },
                { "Host Unavailable.", StatusEventArgs.Messages.HostUnavailable },
                { "Wake-UP.", StatusEventArgs.Messages.WakeUp },
                { "Clear-Text.", StatusEventArgs.Messages.Clear }
            };

            if (_MessageStatus.ContainsKey(message))
                _ReturnValue = _MessageStatus[message];

            return _ReturnValue;
        }

        private void HandleMessage(string MessageSource, ulong Index, string message)
        {
            StatusEventArgs.Messages? _Status = GetStatus(message);

            if (_Status != null)
            {
                StatusChanged?.Invoke(this, new StatusEventArgs()
                {
                    Message = _Status.Value
                });
            }
            else
            {
                // Non-status text is routed by role: a client queues it for ordered delivery, a
                // host raises it at once, and a disconnected handler drops it.
                switch (ConnectionStatus)
                {
                    case ConnectionTypes.Client:
                        _MessageStorage.Write(MessageSource, Index, message);
                        break;
                    case ConnectionTypes.Host:
                        MessageReceived?.Invoke(this, new RemoteEventArgs()
                        {
                            Type = RemoteEventArgs.MessageType.Message,
                            MessageSource = MessageSource,
                            Message = message
                        });
                        break;
                }
            }
        }

        public void Dispose()
        {
            // StopAsync is started but not awaited, so Dispose returns before the connection has
            // finished closing.
            if (Connection != null && Connection.State == HubConnectionState.Connected)
                Connection.StopAsync();
        }

        /// <summary>
        /// Reorders relayed client messages. Write stores them under a lock, and a background
        /// thread delivers them one at a time by ascending index, waiting for missing indexes to
        /// arrive.
        /// </summary>
        private class MessageStorage
        {

            public List<MessageEventArgs> _list;
            public event EventHandler<MessageEventArgs> MessageRead;
            /// <summary>
            /// Index expected next. A value of 0 means none has been seen yet, so the first Write
            /// adopts its message's index as the starting point.
            /// </summary>
            private ulong _Last;
            private object _sync;
            /// <summary>
            /// Polled by the reader loop; setting it ends the thread after its current pass.
            /// </summary>
            private bool _StopFlag;

            public MessageStorage()
            {
                _list = new List<MessageEventArgs>();
                _sync = new object();
                _Last = 0;
            }

            public void StartRead()
            {
                _StopFlag = false;

                Thread _Thread = new Thread(new ThreadStart(StartReading)) { IsBackground = true };
                _Thread.Start();
            }

            public void StopRead()
            {
                _StopFlag = true;
            }

            private void StartReading()
            {
                int _idle = 0;

                while (!_StopFlag)
                {
                    if (_list.Count > 0)
                    {
                        MessageEventArgs _currentMessage = null;
                        lock (_sync)
                        {
                            // Picks the message with the smallest index, whether or not it is the
                            // one expected.
                            _currentMessage = _list.First(_F => _F.Index == _list.Min(_M => _M.Index));
                        }

                        // If the expected index has not arrived after more than 1000 passes of
                        // roughly 2 ms each (over two seconds), the gap is abandoned. For example,
                        // while expecting 5 with 6 and 7 waiting, the reader jumps to 6 and
                        // delivers 6 and then 7.
                        if (_idle > 1000)
                        {
                            _Last = _currentMessage.Index;
                        }

                        if (_currentMessage.Index == _Last)
                        {
                            lock (_sync)
                            {
                                // The handler runs while the lock is held, so Write calls block
                                // until it returns.
                                MessageRead?.Invoke(this, _currentMessage);
                                _list.Remove(_currentMessage);

                                _Last++;
                                _idle = 0;
                            }
                        }
                        else
                        {
                            _idle++;
                        }
                    }
                    else
                    {
                        // An empty queue resets the wait, so gap time is counted only while
                        // something is pending.
                        _idle = 0;
                    }

                    Thread.Sleep(2);
                }
            }

            public void Write(string MessageSource, ulong Index, string Message)
            {
                lock (_sync)
                {
                    if (_Last == 0)
                    {
                        _Last = Index;
                    }

                    _list.Add(new MessageEventArgs()
                    {
                        MessageSource = MessageSource,
                        Index = Index,
                        Message = Message
                    });
                }
            }

            public class MessageEventArgs : EventArgs
            {
                public string MessageSource { get; set; }
                public ulong Index { get; set; }
                public string Message { get; set; }

            }
        }

        public enum Platform
        {
            Windows,
            Linux,
            Mac
        }

        public class RemoteEventArgs : EventArgs
        {
            public enum MessageType
            {
                Message,
                Action
            }
            public MessageType Type { get; set; }
            public string MessageSource { get; set; }
            public string Message { get; set; }
        }

        public class StatusEventArgs : EventArgs
        {
            public enum Messages
            {
                ConnectedAsHost,
                ConnectedAsClient,
                ClientConnected,
                ClientDisconnected,
                HostDisconnected,
                ErrorConnectingHost,
                ErrorConnectingClient,
                CloseHost,
                CloseClient,
                UpdateStatus,
                HostUnavailable,
                WakeUp,
                Clear
            }
            public Messages Message { get; set; }
        }
    }

}
