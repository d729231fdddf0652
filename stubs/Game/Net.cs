// Stand-in for the game's network (the game's assembly, publicized). Nothing goes over a wire: a
// ZRpc keeps what it sent, and the host hands it what the other side sends with HandlePackage.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public static ConnectionStatus m_connectionStatus = ConnectionStatus.None;

    public bool m_isServer = true;
    /// <summary>The connections whose peer info was taken.</summary>
    public readonly List<ZRpc> m_joined = new List<ZRpc>();

    public void Awake()
    {
        instance = this;
        ZRoutedRpc.instance = new ZRoutedRpc();
    }

    public bool IsServer() => m_isServer;

    public void OnNewConnection(ZNetPeer peer) =>
        peer.m_rpc.Register("Error", (rpc, pkg) => m_connectionStatus = (ConnectionStatus)pkg.ReadInt());

    public void RPC_PeerInfo(ZRpc rpc, ZPackage pkg) => m_joined.Add(rpc);

    public void Disconnect(ZNetPeer peer) => m_joined.Remove(peer.m_rpc);

    public enum ConnectionStatus
    {
        None,
        ErrorVersion
    }
}

public class ZNetPeer
{
    public ZRpc m_rpc;

    public ZNetPeer(ZRpc rpc)
    {
        m_rpc = rpc;
    }
}

public class ZSocket
{
    private readonly string m_hostName;

    public ZSocket(string hostName)
    {
        m_hostName = hostName;
    }

    public string GetHostName() => m_hostName;
}

public class ZRpc
{
    public ZSocket m_socket;
    /// <summary>What this side sent: each method with its parameters.</summary>
    public readonly List<KeyValuePair<string, object[]>> m_sent = new List<KeyValuePair<string, object[]>>();
    private readonly Dictionary<string, Action<ZRpc, ZPackage>> m_functions = new Dictionary<string, Action<ZRpc, ZPackage>>();

    public ZRpc(ZSocket socket)
    {
        m_socket = socket;
    }

    public void Register(string name, Action<ZRpc, ZPackage> f) => m_functions[name] = f;

    public void Invoke(string method, params object[] parameters) =>
        m_sent.Add(new KeyValuePair<string, object[]>(method, parameters));

    /// <summary>A call from the other side arrives.</summary>
    public void HandlePackage(string method, ZPackage package)
    {
        if (m_functions.TryGetValue(method, out Action<ZRpc, ZPackage> f)) f(this, package);
    }
}

public class ZPackage
{
    private readonly Queue<object> m_data = new Queue<object>();

    public void Write(string data) => m_data.Enqueue(data);
    public void Write(int data) => m_data.Enqueue(data);
    public string ReadString() => (string)m_data.Dequeue();
    public int ReadInt() => (int)m_data.Dequeue();
}

/// <summary>Routed calls between peers: nothing is routed here.</summary>
public class ZRoutedRpc
{
    public static ZRoutedRpc instance;

    public long GetServerPeerID() => 0L;

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
    }
}

public class FejdStartup : MonoBehaviour
{
    public GameObject m_connectionFailedPanel;
    public Text m_connectionFailedError;

    public void ShowConnectError()
    {
        if (ZNet.m_connectionStatus == ZNet.ConnectionStatus.None) return;
        m_connectionFailedPanel.SetActive(true);
        m_connectionFailedError.text = ZNet.m_connectionStatus.ToString();
    }
}
