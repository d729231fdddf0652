/*
 * Handshake that exchanges the plugin version on every new connection and, on the server, admits
 * only peers that sent a matching version. OnNewConnection registers the version RPC and sends the
 * local version. The handler compares it, records matching peers in ValidatedPeers on the server
 * and sends an error status for mismatches. The RPC_PeerInfo prefix then refuses any peer not in
 * that list, so the version message has to be handled before peer info arrives. Disconnect removes
 * the peer from the list again.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine.UI;
using VikingsDoSwim;

namespace WeaponHolsterOverhaul.WHO.Utils
{
    [HarmonyPatch]
    internal class VersionCheck
    {
        [HarmonyPrefix]
        [HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
        static void OnNewConnection_Prefix(ZNetPeer peer, ref ZNet __instance)
        {
            Plugin.VDSLogger.LogDebug("Registering version RPC Handler.");
            // Registered before the invoke, so this side can handle the other side's version
            // message on the same connection.
            peer.m_rpc.Register("VikingsDoSwim_VersionCheck", new Action<ZRpc, ZPackage>(RpcHandlers.RPC_VikingsDoSwim_Version));
            Plugin.VDSLogger.LogDebug("Invoking version check");
            ZPackage package = new ZPackage();
            package.Write(Plugin.modVersion);
            peer.m_rpc.Invoke("VikingsDoSwim_VersionCheck", package);
        }
        
        [HarmonyPostfix]
        [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.ShowConnectError))]
        private static void ShowConnectionError_Postfix(FejdStartup __instance)
        {
            // Nothing changes unless the connection-failed panel is showing.
            if (!__instance.m_connectionFailedPanel.activeSelf)
            {
                return;
            }
            __instance.m_connectionFailedError.resizeTextMaxSize = 25;
            __instance.m_connectionFailedError.resizeTextMinSize = 15;
            __instance.m_connectionFailedError.text += "\n" + Plugin.ConnectionError;
        }

        private static class RpcHandlers
        {
            /// <summary>
            /// Peers whose version matched; filled only on the server and checked by the peer-info
            /// prefix.
            /// </summary>
            public static readonly List<ZRpc> ValidatedPeers = new List<ZRpc>();

            public static void RPC_VikingsDoSwim_Version(ZRpc rpc, ZPackage pkg)
            {
                string version = pkg.ReadString();
                Plugin.VDSLogger.LogInfo("Version check, local: " + Plugin.modVersion + ", remote: " + version);
                if (version != Plugin.modVersion)
                {
                    // The message is stored on both sides, and a client returns right after,
                    // leaving the disconnect to the server.
                    Plugin.ConnectionError = $"VikingsDoSwim Installed: {Plugin.modVersion}\n Needed: {version}";
                    if (!ZNet.instance.IsServer()) return;
                    Plugin.VDSLogger.LogWarning($"Peer ({rpc.m_socket.GetHostName()}) has incompatible version, disconnecting.");
                    // The server sends an ErrorVersion status to the peer instead of adding it to
                    // the list.
                    rpc.Invoke("Error", (int)ZNet.ConnectionStatus.ErrorVersion);
                }
                else
                {
                    if (ZNet.instance.IsServer())
                    {
                        Plugin.VDSLogger.LogInfo($"Adding peer ({rpc.m_socket.GetHostName()}) to validated list.");
                        ValidatedPeers.Add(rpc);
                    }
                    else
                    {
                        Plugin.VDSLogger.LogInfo("Received same version from server!");
                    }
                }
            }
        }

        [HarmonyPatch(typeof(ZNet), nameof(ZNet.RPC_PeerInfo))]
        private static class ZnetRpcPeerInfoPatch
        {
            private static bool Prefix(ZRpc rpc, ZPackage pkg, ref ZNet __instance)
            {
                // Clients and validated peers run the original. For any other peer, returning
                // false skips it after the version error is sent.
                if (!__instance.IsServer() || RpcHandlers.ValidatedPeers.Contains(rpc)) return true;
                Plugin.VDSLogger.LogWarning($"Peer ({rpc.m_socket.GetHostName()}) never sent version or couldn't due to previous disconnect, disconnecting.");
                rpc.Invoke("Error", (int)ZNet.ConnectionStatus.ErrorVersion);

                return false;
            }

            private static void Postfix(ZNet __instance)
            {
                // After peer info is handled, a RequestAdminSync routed RPC with an empty package
                // goes to the server peer.
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.instance.GetServerPeerID(), "RequestAdminSync", new ZPackage());
            }
        }
        
        [HarmonyPatch(typeof(ZNet), nameof(ZNet.Disconnect))]
        [HarmonyPrefix]
        static void ZNetDisconnect_Prefix(ZNetPeer peer, ref ZNet __instance)
        {
            if (!__instance.IsServer()) return;
            Plugin.VDSLogger.LogInfo($"Peer ({peer.m_rpc.m_socket.GetHostName()}) disconnected, removing from validated list.");
            // Removing an rpc that was never validated leaves the list unchanged.
            RpcHandlers.ValidatedPeers.Remove(peer.m_rpc);
        }
    }
}
