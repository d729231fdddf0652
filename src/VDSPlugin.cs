/*
 * BepInEx plugin entry that binds the settings and registers them with ServerSync. It applies
 * every Harmony patch in its assembly and reloads the settings when the config file changes. Its
 * static fields are the state the patches read and write each frame: swim depth, dive direction,
 * diving and swimming flags, water level and stored camera defaults. Awake binds every config
 * entry before calling PatchAll, because the patches read entries such as maxSwimSpeed and
 * diveHotkey. OnDestroy saves the config and removes the patches under the same Harmony id.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using ServerSync;
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using JetBrains.Annotations;
using UnityEngine;
using VikingsDoSwim.Utils;

namespace VikingsDoSwim;

[BepInPlugin(modGUID, modName, modVersion)]
[BepInIncompatibility("oblatix.RuneMagic")]
[BepInIncompatibility("MitaDor.BetterDiving")]
public class VDSPlugin : BaseUnityPlugin
{
    private const string modGUID = "seltetor.VikingsDoSwim";
    public const string modName = "VikingsDoSwim";
    private const string Author = "seltetor";
    public const string modVersion = "1.1.3";
    private static string configFileName = $"{modGUID}.cfg";
    /// <summary>
    /// Full path of the config file, checked before each reload.
    /// </summary>
    private static string configFileFullPath = $"{Paths.ConfigPath}{Path.DirectorySeparatorChar}{configFileName}";
    public static readonly ManualLogSource VDSLogger = BepInEx.Logging.Logger.CreateLogSource("VikingDoSwim");
    /// <summary>
    /// The minimum required version is set to this plugin's own version, so peers with an older one
    /// do not meet it.
    /// </summary>
    private static readonly ConfigSync configSync = new(modGUID) { DisplayName = modName, CurrentVersion = modVersion, MinimumRequiredVersion = modVersion };
    /// <summary>
    /// Binds an entry under group and name and marks its description as synced or not. It then
    /// registers the entry with ServerSync, setting SynchronizedConfig from the flag.
    /// </summary>
    private ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool synchronizedSetting = true)
    {
        // The range and tags are carried over, so wrapping the text keeps the value limits and the
        // ConfigurationManagerAttributes tag.
        ConfigDescription extendedDescription = new(
            description.Description +
            (synchronizedSetting ? " [Synced with Server]" : " [Not Synced with Server]"),
            description.AcceptableValues, description.Tags);
        ConfigEntry<T> configEntry = Config.Bind(group, name, value, extendedDescription);
        
        SyncedConfigEntry<T> syncedConfigEntry = configSync.AddConfigEntry(configEntry);
        syncedConfigEntry.SynchronizedConfig = synchronizedSetting;

        return configEntry;
    }

    /// <summary>
    /// Overload for a plain text description with no range or tags.
    /// </summary>
    private ConfigEntry<T> config<T>(string group, string name, T value, string description, bool synchronizedSetting = true)
    {
        return config(group, name, value, new ConfigDescription(description), synchronizedSetting);
    }


    private static ConfigEntry<Toggle>? serverConfigLocked = null!;
    public static ConfigEntry<float> maxSwimSpeed = null!;
    public static ConfigEntry<Toggle> enableExpMultiplier = null!;
    public static ConfigEntry<float> swimExpMultiplier = null!;
    public static ConfigEntry<Toggle> displayExpGained = null!;
    public static ConfigEntry<KeyCode> diveHotkey = null!;
    public static ConfigEntry<KeyCode> ascendHotkey = null!;
    public static ConfigEntry<float> colorBrightnessFactor = null!;
    public static ConfigEntry<float> fogDensityFactor = null!;
    public static ConfigEntry<float> minFogDensity = null!;
    public static ConfigEntry<float> maxFogDensity = null!;
    public static bool isTakingRestInWater = false;
    /// <summary>
    /// Both water levels start at 30; the patches compare world heights against waterLevelCamera.
    /// </summary>
    public static float waterLevelPlayer = 30f;
    public static float waterLevelCamera = 30f;
    public static Vector3 characterPosition;
    /// <summary>
    /// Swim depth copied while the dive key is held; the camera patch scales fog colour and density
    /// by it.
    /// </summary>
    public static float characterSwimDepth = 0.00f;
    /// <summary>
    /// 1 means diving and 0 means surfacing; the character patch keeps the last value while the
    /// look is near level.
    /// </summary>
    public static float diveAxis = 0.00f;
    public static bool isDiving = false;
    public static bool isSwimming = false;
    public static float playerDistance = 0f;
    public static string EnvName = "";
    /// <summary>
    /// 0 means the camera's default max distance has not been captured yet.
    /// </summary>
    public static float maxDistance = 0f;
    /// <summary>
    /// Put on the camera as its minimum water distance while swimming or diving.
    /// </summary>
    public static float waterDistance = -5000f;
    public static float cameraPositionY = 0f;
    /// <summary>
    /// False after an underwater camera frame, and set true once the above-water restore has run.
    /// </summary>
    public static bool renderSettingsUpdateCamera = true;
    public static bool setForceEnv = false;
    public static float minWaterDistance = 0f;
    public static string lastActivity = "";
    public static bool cameFromDiving = false;
    public static Material defaultWaterSurface = null!;
    public static string ConnectionError = "";

    /// <summary>
    /// Passed as a tag on the minimum fog density entry. Its field is read only through that tag,
    /// hence UsedImplicitly.
    /// </summary>
    public class ConfigurationManagerAttributes
    {
        [UsedImplicitly] public bool? ShowRangeAsPercent;
    }

    public void Awake()
    {
        // The locking entry is bound and registered before the entries it governs.
        serverConfigLocked = config("1 - ServerSync", "Lock Configuration", Toggle.On,
            new ConfigDescription("If On, the configuration is locked and can be changed by server admins only."));
        configSync.AddLockingConfigEntry(serverConfigLocked);
        
        // The ranges hold values inside their limits, so a max swim speed of 12 is held to 10.
        maxSwimSpeed = config("3 - Swimming", "Max Swim Speed", 5.0f, 
            new ConfigDescription("Max swim speed at Skill level 100.", new AcceptableValueRange<float>(2f, 10f)));
        enableExpMultiplier = config("2 - General", "Enable Exp Multiplier", Toggle.On,
            new ConfigDescription("Enable/Disable exp multiplier."));
        swimExpMultiplier = config("3 - Swimming", "Exp Multiplier", 1.0f,
            new ConfigDescription("Exp multiplier for swim skill.", new AcceptableValueRange<float>(1f, 5f)));
        displayExpGained = config("2 - General", "Display Exp Gained", Toggle.On,
            new ConfigDescription("Enable/Disable exp gained notifications."));
        diveHotkey = config("4 - Diving", "Diving Hotkey", KeyCode.LeftShift,
            new ConfigDescription("Key to press to dive underwater."));
        ascendHotkey = config("4 - Diving", "Ascend Hotkey", KeyCode.Space,
            new ConfigDescription("Key to press to ascend to the surface."));
        // Negative by default, because ChangeColorBrightness darkens only for a negative factor.
        colorBrightnessFactor = config("5 - Underwater.Config", "Color Brightness Factor", -0.0192f,
            new ConfigDescription("Brightness factor, higher value, darker surroundings."));
        fogDensityFactor = config("5 - Underwater.Config", "Fog Density Factor", 0.00072f,
            new ConfigDescription("Fog density factor, higher value, thicker fog."));
        minFogDensity = config("5 - Underwater.Config", "Minimum Fog Density", 0.045f,
            new ConfigDescription("Minimum fog density, higher value, thicker fog.", new AcceptableValueRange<float>(0f, 1f),
                new ConfigurationManagerAttributes
                {
                    ShowRangeAsPercent = false
                }));
        maxFogDensity = config("5 - Underwater.Config", "Maximum Fog Density", 1.8f,
            new ConfigDescription("Maximum fog density, higher value, thicker fog.", new AcceptableValueRange<float>(0f, 3f)));

        System.Reflection.Assembly assembly = Assembly.GetExecutingAssembly();
        Harmony harmony = new(modGUID);
        // Patching comes after every entry is bound, so no patched method reads an entry that is
        // still null.
        harmony.PatchAll(assembly);
        ConfigWatcher();
    }

    private void ConfigWatcher()
    {
        // Watches only this plugin's config file. The synchronizing object raises the events
        // through BepInEx's main-thread helper, so Config.Reload does not run on a watcher thread.
        FileSystemWatcher fileSystemWatcher = new(Paths.ConfigPath, configFileName)
        {
            IncludeSubdirectories = true,
            SynchronizingObject = ThreadingHelper.SynchronizingObject,
            EnableRaisingEvents = true
        };
        // Changes, recreation and renames all trigger the same reload.
        fileSystemWatcher.Changed += ReadConfigValues;
        fileSystemWatcher.Created += ReadConfigValues;
        fileSystemWatcher.Renamed += ReadConfigValues;
    }

    private void ReadConfigValues(object sender, FileSystemEventArgs e)
    {
        // No reload happens when the file is not present at its full path, for example after being
        // renamed away.
        if (!File.Exists(configFileFullPath)) return;
        try
        {
            VDSLogger.LogDebug("ReadConfigValues called");
            // A reload that throws is caught, and two errors are logged instead.
            Config.Reload();
        }
        catch
        {
            VDSLogger.LogError($"There was an issue loading your {configFileName}");
            VDSLogger.LogError("Please check your config entries for spelling and format!");
        }
    }

    private void OnDestroy()
    {
        // Saves before unpatching; UnpatchAll with this id removes the patches applied under this
        // plugin's Harmony id.
        Config.Save();
        new Harmony(modGUID).UnpatchAll(modGUID);
    }
}
