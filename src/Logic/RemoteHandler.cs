/*
 * Connects this program to a SignalR hub, either as a host that receives terminal text relayed
 * from clients or as a client that receives numbered broadcasts from a host, and turns hub traffic
 * into MessageReceived and StatusChanged events. ConnectAsHost or ConnectAsClient must run first:
 * each builds a new shared HubConnection, registers hub callbacks, then starts a long-polling
 * transport. The hub's StartedAsHost or StartedAsClient reply is what sets UserId and
 * ConnectionStatus. Incoming relays pass through HandleMessage, which raises StatusChanged for
 * fixed control strings and otherwise routes text by role: straight to MessageReceived on a host,
 * or into a MessageStorage queue on a client, whose background thread delivers messages in index
 * order. While acting as a client the serial port is closed, and Connection_Closed reopens it.
 */
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Logic
{
    public class RemoteHandler : IDisposable
    {
        #region Types

        /// <summary>
        /// Carries text for MessageReceived; every place in this class that raises it sets Type to
        /// Terminal.
        /// </summary>
        public class RemoteEventArgs : EventArgs
        {
            public enum MessageType
            {
                Terminal,
                Action
            }

            public MessageType Type { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Status values raised through StatusChanged. The connected and error-connecting values
        /// are set directly by the connection code, and the rest are parsed from control strings by
        /// GetStatus.
        /// </summary>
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
                WakeUp
            }

            public Messages Message { get; set; }
        }

        /// <summary>
        /// Role of this instance. It starts as Disconnected and becomes Host or Client only in the
        /// hub's StartedAsHost or StartedAsClient callback.
        /// </summary>
        public enum ConnectionTypes
        {
            Host,
            Client,
            Disconnected
        }

        #endregion Types

        #region Data Handlers

        public event EventHandler<RemoteEventArgs> MessageReceived;

        /// <summary>
        /// Called from the MessageStorage reader thread once a queued message is next in index
        /// order, so on a client MessageReceived subscribers run on that background thread.
        /// </summary>
        private void _MessageStorage_MessageRead(object sender, MessageStorage.MessageEventArgs e)
        {
            if (MessageReceived != null) MessageReceived(this, new RemoteEventArgs() { Type = RemoteEventArgs.MessageType.Terminal, Message = e.Message });
        }

        public event EventHandler<StatusEventArgs> StatusChanged;

        /// <summary>
        /// Maps an exact control string to its status, or returns null for ordinary text. The match
        /// is case- and punctuation-sensitive, so "client connected." with a lower-case c is
        /// treated as terminal text. The dictionary is rebuilt on every call.
        /// </summary>
        private StatusEventArgs.Messages? GetStatus(string message)
        {
            StatusEventArgs.Messages? _status = null;
            Dictionary<string, StatusEventArgs.Messages> _MessageStatus = new Dictionary<string, StatusEventArgs.Messages>()
            {
                {"Host disconnected.", StatusEventArgs.Messages.HostDisconnected},
                {"Client disconnected.", StatusEventArgs.Messages.ClientDisconnected},
                {"Client connected.", StatusEventArgs.Messages.ClientConnected},
                {"Close Host.", StatusEventArgs.Messages.CloseHost},
                {"Close Client.", StatusEventArgs.Messages.CloseClient},
                {"Update Status.", StatusEventArgs.Messages.UpdateStatus},
                {"Host Unavailable.", StatusEventArgs.Messages.HostUnavailable},
                {"Wake-UP.", StatusEventArgs.Messages.WakeUp},
            };
            if (_MessageStatus.ContainsKey(message)) _status = _MessageStatus[message];
            return _status;
        }

        /// <summary>
        /// Control strings raise StatusChanged and stop there whatever the role. Any other text
        /// goes to MessageReceived at once on a host, is queued with its index on a client for
        /// ordered delivery, and is dropped while Disconnected.
        /// </summary>
        private void HandleMessage(UInt64 Index, string message)
        {
            StatusEventArgs.Messages? _status = GetStatus(message);

            if (_status != null)
            {
                if (StatusChanged != null) StatusChanged(this, new StatusEventArgs() { Message = (StatusEventArgs.Messages)_status });
                return;
            }

            switch (ConnectionStatus)
            {
                case ConnectionTypes.Host:
                    if (MessageReceived != null) MessageReceived(this, new RemoteEventArgs() { Type = RemoteEventArgs.MessageType.Terminal, Message = message });
                    break;
                case ConnectionTypes.Client:
                    _MessageStorage.Write(Index, message);
                    break;
                default:
                    break;
            }
            return;
        }

        #endregion Data Handlers

        #region Properties

        private IHubProxy HubProxy { get; set; }
        /// <summary>
        /// Static, so the connection is shared by all instances; each ConnectAs call replaces it,
        /// and Dispose stops whichever connection was created last.
        /// </summary>
        private static HubConnection Connection { get; set; }
        public ConnectionTypes ConnectionStatus { get; private set; } = ConnectionTypes.Disconnected;
        /// <summary>
        /// Sequence number for outgoing broadcasts. It is reset to 0 when a role is taken or the
        /// connection closes, and is incremented only for non-control messages in BroadcastMessage.
        /// </summary>
        private UInt64 BroadcastMessageIndex { get; set; }
        public string UserId { get; private set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// The serial link is kept so it can be closed while acting as a client and reopened when
        /// that connection closes.
        /// </summary>
        public RemoteHandler(SerialCommunication _Serial)
        {
            this._Serial = _Serial;
        }

        #endregion Constructor

        #region Connection Logic

        private const string ServerURI = "http://remote-relay.example:8092/signalr";
        private MessageStorage _MessageStorage;
        private SerialCommunication _Serial;

        /// <summary>
        /// Handlers are registered before Connection.Start so the hub's StartedAsHost reply is not
        /// missed. A failed startAsHost call is turned into HttpRequestException so it shares the
        /// catch below with transport failures; other exception types propagate to the caller.
        /// </summary>
        public async Task ConnectAsHost()
        {
            // Uses the RemoteServer app setting when present, otherwise the ServerURI constant.
            Connection = new HubConnection(System.Configuration.ConfigurationManager.AppSettings["RemoteServer"] ?? ServerURI);
            Connection.Closed += Connection_Closed;

            HubProxy = Connection.CreateHubProxy("MyHub");
            HubProxy.On<string, UInt64, string>("MessageRelayed", Message_Relayed);

            HubProxy.On<string>("StartedAsHost", Id =>
            {
                // Runs when the hub confirms the host role; Id becomes the UserId sent with every
                // broadcast and relay.
                BroadcastMessageIndex = 0;
                UserId = Id;
                ConnectionStatus = ConnectionTypes.Host;
                if (StatusChanged != null) StatusChanged(this, new StatusEventArgs() { Message = StatusEventArgs.Messages.ConnectedAsHost });
            });

            HubProxy.On("Disconnect", () => { Disconnect(); });

            try
            {
                await Connection.Start(new LongPollingTransport());
                // The connection's own ConnectionId, parsed as a Guid, identifies this host to the
                // hub.
                if (!await StartAsHost(new Guid(Connection.ConnectionId))) throw new System.Net.Http.HttpRequestException("startAsHost failed");
            }
            catch (System.Net.Http.HttpRequestException)
            {
                UserId = null;
                ConnectionStatus = ConnectionTypes.Disconnected;
                if (StatusChanged != null) StatusChanged(this, new StatusEventArgs() { Message = StatusEventArgs.Messages.ErrorConnectingHost });
            }
        }

        /// <summary>
        /// Same sequence as ConnectAsHost, but joins the host named by HostId and allows 4000 ms
        /// for the transport to connect.
        /// </summary>
        public async Task ConnectAsClient(string HostId)
        {
            Connection = new HubConnection(System.Configuration.ConfigurationManager.AppSettings["RemoteServer"] ?? ServerURI);
            Connection.Closed += Connection_Closed;
            HubProxy = Connection.CreateHubProxy("MyHub");
            HubProxy.On<string, UInt64, string>("MessageRelayed", Message_Relayed);

            HubProxy.On<string>("StartedAsClient", async Id =>
            {
                BroadcastMessageIndex = 0;
                // Stops the reader of any earlier client session before a fresh queue is created,
                // so the old thread exits at its next loop check.
                if (_MessageStorage != null) _MessageStorage.StopRead();
                _MessageStorage = new MessageStorage();
                _MessageStorage.MessageRead += _MessageStorage_MessageRead;
                _MessageStorage.StartRead();
                UserId = Id;
                ConnectionStatus = ConnectionTypes.Client;
                if (StatusChanged != null) StatusChanged(this, new StatusEventArgs() { Message = StatusEventArgs.Messages.ConnectedAsClient });
                // The local serial port is closed while a remote host is in use. The host is then
                // told a client joined, which it receives as a ClientConnected status.
                _Serial.Close();
                await RelayMessageToHost("Client connected.");
            });

            HubProxy.On("Disconnect", () => { Disconnect(); });

            try
            {
                Connection.TransportConnectTimeout = TimeSpan.FromMilliseconds(4000);
                await Connection.Start(new LongPollingTransport());
                if (!await StartAsClient(HostId, new Guid(Connection.ConnectionId))) throw new System.Net.Http.HttpRequestException("startAsClient failed");
            }
            catch (System.Net.Http.HttpRequestException)
            {
                UserId = null;
                ConnectionStatus = ConnectionTypes.Disconnected;
                if (StatusChanged != null) StatusChanged(this, new StatusEventArgs() { Message = StatusEventArgs.Messages.ErrorConnectingClient });
            }
        }

        /// <summary>
        /// Sends the Update Status control string, which receivers map to UpdateStatus. As an async
        /// void method it cannot be awaited.
        /// </summary>
        public async void ForceUpdateStatus()
        {
            await BroadcastMessage("Update Status.");
        }

        /// <summary>
        /// Raised when the connection closes. The previous role is read before the reset so the
        /// matching Close Host or Close Client status can be raised; HandleMessage returns early
        /// for control strings, so the already-reset role does not affect them.
        /// </summary>
        private void Connection_Closed()
        {
            ConnectionTypes _type = ConnectionStatus;
            UserId = null;
            ConnectionStatus = ConnectionTypes.Disconnected;

            switch (_type)
            {
                case ConnectionTypes.Host:
                    HandleMessage(0, "Close Host.");
                    break;
                case ConnectionTypes.Client:
                    HandleMessage(0, "Close Client.");
                    _Serial.Open();
                    break;
                default:
                    break;
            }

            // Stops and detaches the client's reorder queue. The storage object stays in the field
            // until the next StartedAsClient replaces it.
            if (_MessageStorage != null)
            {
                _MessageStorage.StopRead();
                _MessageStorage.MessageRead -= _MessageStorage_MessageRead;
                BroadcastMessageIndex = 0;
            }
        }

        /// <summary>
        /// Hub callback for MessageRelayed; the sender Id is ignored and only the index and text
        /// are used.
        /// </summary>
        private void Message_Relayed(string Id, UInt64 Index, string message)
        {
            HandleMessage(Index, message);
        }

        /// <summary>
        /// A client tells the host it is leaving before stopping, so the host sees
        /// ClientDisconnected, while a host stops without notice. The hub's Disconnect callback
        /// also lands here.
        /// </summary>
        public async void Disconnect()
        {
            switch (ConnectionStatus)
            {
                case ConnectionTypes.Host:
                    break;
                case ConnectionTypes.Client:
                    await RelayMessageToHost("Client disconnected.");
                    break;
                default:
                    break;
            }
            Connection.Stop();
        }

        /// <summary>
        /// Sends text tagged with UserId. Ordinary text gets the next index, starting at 1 after a
        /// reset, so clients can reorder it. Control strings go out with index 0 and leave the
        /// counter alone: after a reset, "abc", "Update Status.", "def" are sent as 1, 0, 2. Does
        /// nothing before a connect call has created HubProxy.
        /// </summary>
        public async Task BroadcastMessage(string message)
        {
            if (HubProxy != null)
            {
                StatusEventArgs.Messages? _messageType = GetStatus(message);
                if (_messageType == null) BroadcastMessageIndex++;
                System.Threading.Thread.Sleep(1);

                await HubProxy.Invoke("broadcastMessage", UserId, _messageType == null ? BroadcastMessageIndex : 0, message);
            }
        }

        /// <summary>
        /// Sends client text to its host without an index; the host passes it straight to
        /// MessageReceived or, for control strings, StatusChanged.
        /// </summary>
        public async Task RelayMessageToHost(string message)
        {
            if (HubProxy != null)
            {
                System.Threading.Thread.Sleep(1);
                await HubProxy.Invoke("relayMessageToHost", UserId, message);
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the hub call fails, so ConnectAsHost can report
        /// ErrorConnectingHost.
        /// </summary>
        private async Task<bool> StartAsHost(Guid Id)
        {
            bool _ReturnValue = false;
            try
            {
                await HubProxy.Invoke("startAsHost", Id);
                _ReturnValue = true;
            }
            catch (Exception) { }
            return _ReturnValue;
        }

        /// <summary>
        /// Same as StartAsHost, for joining the host serverId; false leads ConnectAsClient to
        /// report ErrorConnectingClient.
        /// </summary>
        private async Task<bool> StartAsClient(string serverId, Guid Id)
        {
            bool _ReturnValue = false;
            try
            {
                await HubProxy.Invoke("startAsClient", serverId, Id);
                _ReturnValue = true;
            }
            catch (Exception) { }
            return _ReturnValue;
        }

        #endregion Connection Logic

        /// <summary>
        /// Reorder buffer for a client. Write stores messages with their broadcast index from the
        /// hub thread, and a background thread started by StartRead releases them through
        /// MessageRead in ascending, gap-free index order, polling every 2 ms.
        /// </summary>
        class MessageStorage
        {
            #region Types

            public class MessageEventArgs : EventArgs
            {
                public UInt64 Index { get; set; }
                public string Message { get; set; }
            }

            #endregion Types

            #region Properties

            public event EventHandler<MessageEventArgs> MessageRead;
            public List<MessageEventArgs> _list;
            /// <summary>
            /// Index expected next; 0 means not yet set, and the first written index then becomes
            /// the starting point.
            /// </summary>
            private UInt64 _Last;
            /// <summary>
            /// Guards _list between the hub thread calling Write and the reader thread.
            /// </summary>
            private object _sync;
            private bool _StopFlag;

            #endregion Properties

            #region Constructor

            public MessageStorage()
            {
                _list = new List<MessageEventArgs>();
                _sync = new object();
                _Last = 0;
            }

            #endregion Constructor

            #region Data Logic

            public void StartRead()
            {
                _StopFlag = false;
                System.Threading.Thread t = new System.Threading.Thread(StartReading) { IsBackground = true };
                t.Start();
                return;
            }

            public void StopRead()
            {
                _StopFlag = true;
            }

            /// <summary>
            /// Each pass takes the lowest queued index. If it equals _Last it is delivered and
            /// _Last advances; otherwise the reader waits for the missing index. After more than
            /// 1000 consecutive misses (at least about 2 seconds at 2 ms per pass) the gap is
            /// skipped by jumping _Last to the lowest queued index. Example: with _Last 5 and only
            /// 7 queued, 7 is delivered once the wait runs out and _Last becomes 8.
            /// </summary>
            private void StartReading()
            {
                int _wait = 0;

                while (!_StopFlag)
                {
                    if (_list.Count > 0)
                    {
                        MessageEventArgs _arg = null;
                        lock (_sync)
                        {
                            _arg = _list.First(_F => _F.Index == _list.Min(_M => _M.Index));
                        }
                        if (_wait > 1000)
                        {
                            _Last = _arg.Index;
                        }
                        if (_arg.Index == _Last)
                        {
                            lock (_sync)
                            {
                                // The event is raised while holding the lock, so Write blocks
                                // until subscribers return.
                                if (MessageRead != null) MessageRead(this, _arg);
                                _list.Remove(_arg);
                                _Last += 1;
                                _wait = 0;
                            }
                        }
                        else
                        {
                            _wait += 1;
                        }

                    }
                    else
                    {
                        // An empty queue resets the miss counter so a later gap gets the full
                        // wait.
                        _wait = 0;
                    }
                    System.Threading.Thread.Sleep(2);
                }
            }

            public void Write(UInt64 Index, string Message)
            {
                lock (_sync)
                {
                    // Seeds the expected index from the first message, so a client joining
                    // mid-stream starts from whatever index it first receives. Control strings
                    // carry index 0 but never reach Write, so 0 stays free to mean unset.
                    if (_Last == 0) _Last = Index;
                    _list.Add(new MessageEventArgs() { Index = Index, Message = Message });
                }
            }

            #endregion Data Logic
        }

        #region Dispose Methods

        /// <summary>
        /// Stops the shared connection only if it is connected; the Closed handler then resets role
        /// and status.
        /// </summary>
        public void Dispose()
        {
            if (Connection != null)
                if (Connection.State == ConnectionState.Connected)
                    Connection.Stop();
            return;
        }

        #endregion Dispose Methods
    }
}
