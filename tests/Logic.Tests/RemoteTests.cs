using Logic;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;
using Status = Logic.RemoteHandler.StatusEventArgs.Messages;

/// <summary>Remote access of WinUI: Logic.RemoteHandler as host and client through the relay stand-in.</summary>
public class RemoteTests : IClassFixture<RelayFixture>
{
    private readonly Configuration _Config;

    public RemoteTests(RelayFixture relay)
    {
        // The setting of TorsaNex.exe.config that points the program at this machine. Mono keeps the loaded
        // configuration and builds a new read-only AppSettings from it on each read: the key goes into the kept one.
        object _System = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        _Config = (Configuration)_System.GetType().GetProperty("Configuration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_System);
        _Config.AppSettings.Settings.Remove("RemoteServer");
        _Config.AppSettings.Settings.Add("RemoteServer", string.Format("http://127.0.0.1:{0}/signalr", relay.Port));
    }

    private class Peer
    {
        public readonly RemoteHandler Remote = new RemoteHandler(new SerialCommunication("NO_PORT"));
        public readonly BlockingCollection<Status> Status = new BlockingCollection<Status>();
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();

        public Peer()
        {
            Remote.StatusChanged += (s, e) => Status.Add(e.Message);
            Remote.MessageReceived += (s, e) => Received.Add(e.Message);
        }
    }

    private static T Next<T>(BlockingCollection<T> from)
    {
        Assert.True(from.TryTake(out T _Item, 15000), "nothing came");
        return _Item;
    }

    [Fact]
    public async Task ClientSeesHostOutputInOrderAndTypesToHost()
    {
        Peer _Host = new Peer(), _Client = new Peer();
        await _Host.Remote.ConnectAsHost();
        Assert.Equal(Status.ConnectedAsHost, Next(_Host.Status));
        Assert.Matches(@"^\d{3}-\d{3}-\d{3}$", _Host.Remote.UserId);

        await _Client.Remote.ConnectAsClient(_Host.Remote.UserId);
        Assert.Equal(Status.ConnectedAsClient, Next(_Client.Status));
        Assert.Equal(Status.ClientConnected, Next(_Host.Status));

        // The rest are sent all at once: the relay may pass them on out of order, the client puts them back in order.
        string[] _Lines = Enumerable.Range(1, 20).Select(i => "line " + i + "\r\n").ToArray();
        await _Host.Remote.BroadcastMessage(_Lines[0]); // the first that comes sets where the client's order starts
        await Task.WhenAll(_Lines.Skip(1).Select(_Host.Remote.BroadcastMessage).ToArray());
        Assert.Equal(_Lines, _Lines.Select(_L => Next(_Client.Received)));

        await _Client.Remote.RelayMessageToHost("dir\r");
        Assert.Equal("dir\r", Next(_Host.Received));

        _Client.Remote.Disconnect();
        Assert.Equal(Status.ClientDisconnected, Next(_Host.Status));
        Assert.Equal(Status.CloseClient, Next(_Client.Status));
        Assert.Equal(RemoteHandler.ConnectionTypes.Disconnected, _Client.Remote.ConnectionStatus);
    }

    [Fact]
    public async Task UnknownHostIdGivesHostUnavailable()
    {
        Peer _Client = new Peer();
        await _Client.Remote.ConnectAsClient("000-000-000");
        Assert.Equal(Status.HostUnavailable, Next(_Client.Status));
        Assert.Equal(RemoteHandler.ConnectionTypes.Disconnected, _Client.Remote.ConnectionStatus);
        _Client.Remote.Dispose();
    }

    [Fact]
    public async Task UnreachableServerGivesErrorConnecting()
    {
        _Config.AppSettings.Settings["RemoteServer"].Value = "http://127.0.0.1:1/signalr";
        Peer _Client = new Peer();
        await _Client.Remote.ConnectAsClient("000-000-000");
        Assert.Equal(Status.ErrorConnectingClient, Next(_Client.Status));
    }
}
