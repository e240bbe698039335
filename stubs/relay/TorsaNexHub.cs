// Stand-in for the relay hub that WinUInative's RemoteHandler joins (ASP.NET Core SignalR, path /torsaNexHub).
// A host gets an id in the form frmRemote shows (000-000-000); clients join it by that id and take it as
// their own id. Host output goes to its clients, client input to the host, all as messageRelayed.
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Relay
{
    public class TorsaNexHub : Hub
    {
        /// <summary>Host id → the host's connection id.</summary>
        private static readonly ConcurrentDictionary<string, string> _Hosts = new ConcurrentDictionary<string, string>();

        public async Task StartAsHost(string ConnectionNumber)
        {
            string _Id = string.IsNullOrEmpty(ConnectionNumber) ? NewHostId(_Hosts.ContainsKey) : ConnectionNumber;
            _Hosts[_Id] = Context.ConnectionId;
            Context.Items["Host"] = _Id;
            await Clients.Caller.SendAsync("startedAsHost", _Id);
        }

        public async Task StartAsClient(string HostId)
        {
            if (HostId != null && _Hosts.ContainsKey(HostId))
            {
                await Groups.AddToGroupAsync(Context.ConnectionId, HostId);
                await Clients.Caller.SendAsync("startedAsClient", HostId);
            }
            else
            {
                await Clients.Caller.SendAsync("messageRelayed", HostId, Context.ConnectionId, 0, "Host Unavailable.");
            }
        }

        public Task BroadcastMessage(string Id, ulong Index, string Message)
        {
            return Clients.Group(Id ?? string.Empty).SendAsync("messageRelayed", Id, Context.ConnectionId, Index, Message);
        }

        public Task RelayMessageToHost(string Id, string Message)
        {
            return Id != null && _Hosts.TryGetValue(Id, out string _Host) ?
                Clients.Client(_Host).SendAsync("messageRelayed", Id, Context.ConnectionId, 0, Message) :
                Task.CompletedTask;
        }

        public Task SendMessageToClient(string Id, string ClientId, ulong Index, string Message)
        {
            return Clients.Client(ClientId).SendAsync("messageRelayed", Id, Context.ConnectionId, Index, Message);
        }

        /// <summary>A host that leaves tells its clients and sends them away.</summary>
        public override async Task OnDisconnectedAsync(Exception exception)
        {
            if (Context.Items.TryGetValue("Host", out object _Id) && _Hosts.TryRemove((string)_Id, out _))
            {
                await Clients.Group((string)_Id).SendAsync("messageRelayed", _Id, Context.ConnectionId, 0, "Host disconnected.");
                await Clients.Group((string)_Id).SendAsync("disconnect");
            }
        }

        /// <summary>A new random host id 000-000-000 that <paramref name="Taken"/> doesn't know.</summary>
        internal static string NewHostId(Func<string, bool> Taken)
        {
            string _Id;
            do
            {
                _Id = Random.Shared.Next(0, 1000000000).ToString("000-000-000");
            } while (Taken(_Id));
            return _Id;
        }
    }
}
