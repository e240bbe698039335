/*
 * Checks RemoteHandler against a relay on the loopback address. A host and a client connect and
 * exchange output and keystrokes, and the failure paths report their status. Each Peer turns its
 * StatusChanged and MessageReceived events into blocking queues. Next takes from those queues with
 * a timeout, so a missing event fails the test instead of hanging it.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using WinUInative;
using Xunit;
using Status = WinUInative.RemoteHandler.StatusEventArgs.Messages;

/// <summary>Remote access of WinUInative: RemoteHandler as host and client through the relay stand-in.</summary>
public class RemoteTests : IClassFixture<RelayFixture>
{
    private readonly string _Server;

    /// <summary>
    /// One relay serves the whole class through the fixture; each test makes its own peers.
    /// </summary>
    public RemoteTests(RelayFixture relay)
    {
        _Server = "127.0.0.1:" + relay.Port;
    }

    private class Peer
    {
        public readonly RemoteHandler Remote;
        public readonly BlockingCollection<Status> Status = new BlockingCollection<Status>();
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();

        public Peer(string server)
        {
            Remote = new RemoteHandler(server);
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
        Peer _Host = new Peer(_Server), _Client = new Peer(_Server);
        await _Host.Remote.ConnectAsHost("");
        Assert.Equal(Status.ConnectedAsHost, Next(_Host.Status));
        // The host gets an id of three groups of three digits, which the client then uses to
        // connect.
        Assert.Matches(@"^\d{3}-\d{3}-\d{3}$", _Host.Remote.UserId);

        await _Client.Remote.ConnectAsClient(_Host.Remote.UserId);
        Assert.Equal(Status.ConnectedAsClient, Next(_Client.Status));
        Assert.Equal(Status.ClientConnected, Next(_Host.Status));

        string[] _Lines = Enumerable.Range(1, 20).Select(i => "line " + i + "\r\n").ToArray();
        await _Host.Remote.BroadcastMessage(_Lines[0]); // the first that comes sets where the client's order starts
        // The remaining nineteen lines are broadcast concurrently, and the client must still
        // receive all twenty in order.
        await Task.WhenAll(_Lines.Skip(1).Select(_Host.Remote.BroadcastMessage).ToArray());
        Assert.Equal(_Lines, _Lines.Select(_L => Next(_Client.Received)));

        await _Client.Remote.RelayMessageToHost("dir\r");
        Assert.Equal("dir\r", Next(_Host.Received));

        // A client disconnect is reported on both sides and leaves the client Disconnected.
        _Client.Remote.Disconnect();
        Assert.Equal(Status.ClientDisconnected, Next(_Host.Status));
        Assert.Equal(Status.CloseClient, Next(_Client.Status));
        Assert.Equal(RemoteHandler.ConnectionTypes.Disconnected, _Client.Remote.ConnectionStatus);
    }

    [Fact]
    public async Task UnknownHostIdGivesHostUnavailable()
    {
        Peer _Client = new Peer(_Server);
        // An id of the right form that no host holds.
        await _Client.Remote.ConnectAsClient("000-000-000");
        Assert.Equal(Status.HostUnavailable, Next(_Client.Status));
        Assert.Equal(RemoteHandler.ConnectionTypes.Disconnected, _Client.Remote.ConnectionStatus);
        _Client.Remote.Dispose();
    }

    [Fact]
    public async Task UnreachableServerGivesErrorConnecting()
    {
        // Nothing is expected to listen on port 1, so the connection attempt fails.
        Peer _Client = new Peer("127.0.0.1:1");
        await _Client.Remote.ConnectAsClient("000-000-000");
        Assert.Equal(Status.ErrorConnectingClient, Next(_Client.Status));
    }
}
