/*
 * Loads the plugin: Awake binds the config entries through config, which also registers each entry
 * with ServerSync. It then caches animator hashes and runs the setup helpers. It applies every
 * Harmony patch in the assembly last, because the prefixes read these statics. The public static
 * fields are the shared state that the character and camera patches write and read each frame. A
 * file watcher reloads the config when the file changes on disk.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using ServerSync;
using UnityEngine;
using System.IO;
using System.Reflection;
using BepInEx.Logging;
using VikingsDoSwim.Utils;


namespace VikingsDoSwim
{
    [BepInPlugin(modGUID, modName, modVersion)]
    public class Plugin : BaseUnityPlugin
    {
        #region Config, Harmony, Logger

        private const string modGUID = "seltetor.VikingsDoSwim";
        public const string modName = "VikingsDoSwim";
        public const string modAuthor = "seltetor";
        public const string modVersion = "1.3.1";
        public const string modLink = "https://valheim.thunderstore.io/package/seltetor/VikingsDoSwim/";

        private static string configFileName = modGUID + ".cfg";
        /// <summary>
        /// The watcher and the existence check in ConfigChanged use this path. BepInEx names a
        /// plugin's config file after its GUID, so it is the file behind base.Config.
        /// </summary>
        private static string configFileFullPath = Paths.ConfigPath + Path.DirectorySeparatorChar + configFileName;

        public static readonly ManualLogSource VDSLogger = BepInEx.Logging.Logger.CreateLogSource(modName);
        private static readonly Harmony _harmony = new Harmony(modGUID);
        /// <summary>
        /// Setting the minimum required version equal to the current one makes ServerSync reject
        /// peers on an older version.
        /// </summary>
        private static readonly ConfigSync _configSync = new ConfigSync(modGUID) { DisplayName = modName, CurrentVersion = modVersion, MinimumRequiredVersion = modVersion };

        /// <summary>
        /// Appends the sync state to the description, so "Max swim speed at skill level 100." gains
        /// " [Synced with Server]". Range and tags carry over. Passing false registers the entry
        /// with ConfigSync but keeps its value local.
        /// </summary>
        public ConfigEntry<T> config<T>(string group, string name, T value, ConfigDescription description, bool _synchronizedConfig = true)
        {
            ConfigDescription extendedDescription =
                new ConfigDescription(
                    description.Description +
                    (_synchronizedConfig ? " [Synced with Server]" : " [Not Synced with Server]"),
                    description.AcceptableValues, description.Tags);
            ConfigEntry<T> configEntry = base.Config.Bind(group, name, value, extendedDescription);

            SyncedConfigEntry<T> syncedConfigEntry = _configSync.AddConfigEntry(configEntry);
            syncedConfigEntry.SynchronizedConfig = _synchronizedConfig;

            return configEntry;
        }

        #endregion Config, Harmony, Logger

        #region Configuration Entries 

        private static ConfigEntry<Toggle> _serverConfigLocked = null!;

        public void Awake()
        {
            LocalizationManager.Localizer.Load();

            _Instance = this;
            
            _serverConfigLocked = config("1- ServerSync", "Lock Configuration", Toggle.On, new ConfigDescription("If On, the configuration is locked and can be changed by server admins only."));
            // While this toggle is On, ServerSync lets only server admins change the synced
            // entries.
            _configSync.AddLockingConfigEntry(_serverConfigLocked);
            _maxSwimSpeed = config("2- General", "Max Swim Speed", 4f, new ConfigDescription("Max swim speed at skill level 100.", new AcceptableValueRange<float>(1f, 10f)));
            _sprintKey = config("2- General", "Sprint Hotkey", KeyCode.LeftShift, new ConfigDescription("Hotkey to swim faster."));
            _enableExpMultiplier = config("3- Skill Exp", "Enable Exp Multiplier", Toggle.On, new ConfigDescription("Enable/Disables exp multiplier."));
            _swimExpMultiplier = config("3- Skill Exp", "Exp Gain Factor", 1f, new ConfigDescription("Swim skill exp gain factor.", new AcceptableValueRange<float>(0.1f, 5f)));
            _displayExpGained = config("3- Skill Exp", "Display Exp Gained", Toggle.On, new ConfigDescription("Enable/Disables exp gained notifications."));
            _diveHotkey = config("2- General", "Dive Hotkey", KeyCode.LeftAlt, new ConfigDescription("Hotkey to dive underwater."));
            _ascendHotkey = config("2- General", "Ascend Hotkey", KeyCode.Space, new ConfigDescription("Hotkey to ascend to the surface."));
            
            // Has no range limit, and only negative values have any effect, because
            // ChangeColorBrightness returns the colour unchanged for a factor of zero or more.
            _colorBrightnessFactor = config("4- Underwater Effects", "Color Brightness Factor", -0.0392f, new ConfigDescription("Brightness factor, higher value, darker surroundings.\nRecommended: -0.0392"));
            _maxFogDensity = config("4- Underwater Effects", "Maximum Fog Density", 1.8f, new ConfigDescription("Max fog density, higher value, thicker fog.", new AcceptableValueRange<float>(0f, 3f)));
            // The camera patch uses this value as the underwater fog density, so 0 gives no fog
            // unless the maximum is lower.
            _minFogDensity = config("4- Underwater Effects", "Minimum Fog Density", 0.065f, new ConfigDescription("Minimum fog density, higher value, thicker fog.\nSet to 0 to disable fog Effect", new AcceptableValueRange<float>(0f,1f),
                                                                   new VikingsDoSwim.Utils.ConfigurationManagerAttributes { ShowRangeAsPercent = false }));
            // PlayerPatch.Awake_Postfix hands the two drain values to each Player, and again on
            // each change.
            _swimStaminaDrainMinSkill = config("2- General", "Swim Stamina Drain Min Skill", 5f, new ConfigDescription("Stamina drain at minimum skill level.", new AcceptableValueRange<float>(0f, 10f)));
            _swimStaminaDrainMaxSkill = config("2- General", "Swim Stamina Drain Max Skill", 2f, new ConfigDescription("Stamina drain at max skill level.", new AcceptableValueRange<float>(0f, 10f)));

            // These hashes are the animator parameter keys that UpdateSwimming_Prefix sets on each
            // swimming frame.
            _forwardSpeed = ZSyncAnimation.GetHash("forward_speed");
            _sidewaySpeed = ZSyncAnimation.GetHash("sideway_speed");
            _turnSpeed = ZSyncAnimation.GetHash("turn_speed");
            _inWater = ZSyncAnimation.GetHash("inWater");
            _onGround = ZSyncAnimation.GetHash("onGround");
            _encumbered = ZSyncAnimation.GetHash("encumbered");
            _flying = ZSyncAnimation.GetHash("flying");

            Functions.PrefabSetup.Init();
            Functions.ConfigSetup.Init();

            Assembly assembly = Assembly.GetExecutingAssembly();
            // Runs after every config entry and hash is set, because the patched methods read them
            // as soon as they are live.
            _harmony.PatchAll(assembly);

            SetupWatcher();
        }

        #region ConfigVars

        /// <summary>
        /// True keeps the fixed-update patch from resetting swim depth to 1.5 and stops the camera
        /// effects; a dive deeper than 2.2 clears it.
        /// </summary>
        public static bool _RestInWater = false;
        public static float _WaterLevelPlayer = 30;
        public static float _WaterLevelCamera = 30;

        public static ConfigEntry<float> _maxSwimSpeed = null!;
        private static ConfigEntry<KeyCode> _sprintKey = null!;
        public static ConfigEntry<Toggle> _enableExpMultiplier = null!;
        public static ConfigEntry<float> _swimExpMultiplier = null!;
        public static ConfigEntry<Toggle> _displayExpGained = null!;
        public static ConfigEntry<KeyCode> _diveHotkey = null!;
        public static ConfigEntry<KeyCode> _ascendHotkey = null!;
        public static ConfigEntry<float> _colorBrightnessFactor = null!;
        public static ConfigEntry<float> _minFogDensity = null!;
        public static ConfigEntry<float> _maxFogDensity = null!;
        public static ConfigEntry<float> _swimStaminaDrainMinSkill = null!;
        public static ConfigEntry<float> _swimStaminaDrainMaxSkill = null!;

        /// <summary>
        /// Written every frame by Update. UpdateSwimming_Prefix reads it and doubles swim speed
        /// while stamina remains.
        /// </summary>
        public static bool _SprintKeyHeld;
        public static Vector3 _CharacterPosition;
        public static float _CharacterSwimDepth = 0f;
        /// <summary>
        /// Latched by look pitch in CharacterFixedUpdatePatch: below -0.25 it is 1 and the dive
        /// deepens, above 0.15 it is 0 and the dive rises, and in between it keeps its last value.
        /// </summary>
        public static float _DiveAxis = 0f;
        /// <summary>
        /// Set each UpdateMotion while swim depth exceeds 2.2 and cleared otherwise.
        /// </summary>
        public static bool _IsDiving = false;
        public static bool _IsSwimming = false;
        public static float _PlayerDistance = 0f;
        public static string _EnvName = "";
        /// <summary>
        /// Zero means the camera's own distance has not been recorded yet.
        /// </summary>
        public static float _MaxDistance = 0f;
        public static float _WaterDistance = -5000f;
        public static float _CameraPositionY = 0f;
        /// <summary>
        /// Stays true until the underwater branch changes fog, then goes back to true after the
        /// single restore.
        /// </summary>
        public static bool _RenderSettingsUpdateCamera = true;
        public static bool _SetForceEnv = false;
        public static float _MinWaterDistance = 0f;
        public static string _LastActivity = "";
        public static bool _CameFromDiving = false;
        public static string ConnectionError = "";
        public static Plugin _Instance;
        private void Update()
        {
            _SprintKeyHeld = Input.GetKey(_sprintKey.Value);
        }

        #endregion ConfigVars

        #region Animation Hashes

        public static int _forwardSpeed;
        public static int _sidewaySpeed;
        public static int _turnSpeed;
        public static int _inWater;
        public static int _onGround;
        public static int _encumbered;
        public static int _flying;

        #endregion Animation Hashes


        /// <summary>
        /// Writes current config values back to the file when the plugin object is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            Config.Save();
        }

        #endregion Configuration Entries


        #region Config Reload Event

        /// <summary>
        /// Held here: a watcher that nothing holds is collected, and its events stop.
        /// </summary>
        private FileSystemWatcher _configWatcher = null!;

        /// <summary>
        /// Changed, Created and Renamed all route to ConfigChanged, so editors that save by
        /// replacing the file still trigger a reload. The BepInEx synchronizing object raises the
        /// handler on Unity's main thread.
        /// </summary>
        void SetupWatcher()
        {
            FileSystemWatcher fileSystemWatcher = _configWatcher = new FileSystemWatcher(Paths.ConfigPath, configFileName);
            fileSystemWatcher.Changed += ConfigChanged;
            fileSystemWatcher.Created += ConfigChanged;
            fileSystemWatcher.Renamed += ConfigChanged;
            fileSystemWatcher.IncludeSubdirectories = true;
            fileSystemWatcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
            fileSystemWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Returns if the file is missing. Reload exceptions are caught and logged here, so a
        /// malformed file does not escape the watcher event.
        /// </summary>
        void ConfigChanged(object sender, FileSystemEventArgs e)
        {
            if (!File.Exists(configFileFullPath)) return;
            try
            {
                Utils.Logging.LogDebug("OnConfigChanged called..");
                Config.Reload();
            }
            catch
            {
                Utils.Logging.LogError($"There was an issue loading your {configFileName}");
                Utils.Logging.LogError("Please check your config entries for spelling and format!");
            }
        }

        #endregion Config Reload Event
    }
}
