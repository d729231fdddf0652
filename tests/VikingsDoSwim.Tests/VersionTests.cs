/*
 * Checks the plug-in's version handshake. A server admits a peer that reports its version and
 * refuses one with another version, with no version, or sending peer info after a disconnect. A
 * refused client's error text names both versions.
 */
using System.Linq;
using Host;
using Xunit;

namespace VikingsDoSwim.Tests;

public class VersionTests
{
    /// <summary>
    /// A refusal shows up as an Error RPC whose first argument is the ErrorVersion status.
    /// </summary>
    private static bool GotVersionError(ZNetPeer peer) => peer.m_rpc.m_sent.Any(call =>
        call.Key == "Error" && (int)call.Value[0] == (int)ZNet.ConnectionStatus.ErrorVersion);

    [Fact]
    public void AServerTakesAClientOfItsVersionAndRefusesAnother()
    {
        World world = Loaded.NewWorld();
        ZNetPeer same = world.Connect(Plugin.modVersion);
        ZNetPeer other = world.Connect("1.1.3");

        Assert.Contains(same.m_rpc, world.ZNet.m_joined);
        Assert.False(GotVersionError(same));
        Assert.DoesNotContain(other.m_rpc, world.ZNet.m_joined);
        Assert.True(GotVersionError(other));
    }

    [Fact]
    public void WithoutAVersionOrAfterADisconnectPeerInfoIsRefusedAndARefusedClientSeesBothVersions()
    {
        World world = Loaded.NewWorld();
        ZNetPeer silent = world.Connect(null);
        Assert.DoesNotContain(silent.m_rpc, world.ZNet.m_joined);
        Assert.True(GotVersionError(silent));

        ZNetPeer peer = world.Connect(Plugin.modVersion);
        world.ZNet.Disconnect(peer);
        // An empty package sent after the disconnect must not put the peer back in the joined
        // list.
        world.ZNet.RPC_PeerInfo(peer.m_rpc, new ZPackage());
        Assert.DoesNotContain(peer.m_rpc, world.ZNet.m_joined);

        Assert.Equal("ErrorVersion\nVikingsDoSwim Installed: 1.3.1\n Needed: 1.0.0", world.Join("1.0.0"));
        Assert.Null(world.Join(Plugin.modVersion));
    }
}
