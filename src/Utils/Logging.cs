/*
 * Forwards each message at its own level to the plugin's single VDSLogger source, which is named
 * after the plugin.
 */
using UnityEngine;

namespace VikingsDoSwim.Utils;

public static class Logging
{
    public static void LogDebug(string debug) => Plugin.VDSLogger.LogDebug(debug);
    public static void LogInfo(string info) => Plugin.VDSLogger.LogInfo(info);
    public static void LogWarning(string warning) => Plugin.VDSLogger.LogWarning(warning);
    public static void LogError(string error) => Plugin.VDSLogger.LogError(error);
}
