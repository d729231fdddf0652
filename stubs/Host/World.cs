// Stand-in for the game's executable: starts the plug-in through the Chainloader as the mod loader
// does, wakes the game's world in the game's order and runs its frames. The host and the tests use
// it alike.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host;

public class World
{
    public const float FrameTime = 0.02f;
    public const float WaterHeight = 30f;
    public const float SeaFloor = 0f;
    public const string VersionRpc = "VikingsDoSwim_VersionCheck";

    public readonly ZNetScene ZNetScene;
    public readonly ObjectDB ObjectDB;
    public readonly EnvMan EnvMan;
    public readonly GameCamera Camera;
    public readonly WaterVolume Water;
    public readonly Player Player;
    public readonly ZNet ZNet;
    public Vector3 Look = Vector3.forward;
    public Vector3 Move = Vector3.zero;
    private Settings m_settings;

    /// <summary>Loads the plug-ins of the plug-in's assembly, as the mod loader does at the game's start.</summary>
    public static void Start(string configPath)
    {
        Paths.ConfigPath = configPath;
        Chainloader.Start(Assembly.Load("VikingsDoSwim"));
    }

    public World()
    {
        foreach (KeyCode key in Enum.GetValues<KeyCode>()) Input.Release(key);
        Time.deltaTime = FrameTime;
        var workbench = new GameObject("piece_workbench");
        workbench.AddComponent<CraftingStation>();
        ZNetScene = Wake<ZNetScene>("_ZNetScene", scene => scene.m_prefabs = [workbench, new GameObject("vfx_StaffShield")]);
        ObjectDB = Wake<ObjectDB>("_ObjectDB", db => db.m_items = new[] { "Wood", "Ruby", "Silver", "Iron", "Bronze" }
            .Select(name => new GameObject(name).AddComponent<ItemDrop>().gameObject).ToList());
        EnvMan = Wake<EnvMan>("_EnvMan", env => env.m_currentEnv = new EnvSetup
        {
            m_name = "Meadows",
            m_fogColorDay = new Color(0.6f, 0.7f, 0.8f, 1f),
            m_fogColorNight = new Color(0.1f, 0.1f, 0.2f, 1f),
            m_fogDensityDay = 0.01f
        });
        Camera = Wake<GameCamera>("_GameCamera", camera =>
        {
            camera.gameObject.AddComponent<UnityEngine.Camera>();
            camera.gameObject.AddComponent<PostProcessingBehaviour>().profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
            camera.gameObject.AddComponent<CameraEffects>();
        });
        Water = Wake<WaterVolume>("WaterVolume", water =>
        {
            water.transform.position = new Vector3(0f, WaterHeight, 0f);
            water.m_waterSurface = new GameObject("WaterSurface").AddComponent<MeshRenderer>();
            water.m_waterSurface.transform.position = water.transform.position;
        });
        Player = Wake<Player>("Player", player =>
        {
            player.gameObject.AddComponent<Rigidbody>();
            player.gameObject.AddComponent<ZNetView>();
            player.gameObject.AddComponent<ZSyncAnimation>();
            player.gameObject.AddComponent<Skills>();
            player.m_health = 125f;
            player.transform.position = new Vector3(0f, WaterHeight - 1.5f, 0f);
            player.m_waterLevel = WaterHeight;
            Player.m_localPlayer = player;
        });
        ZNet = Wake<ZNet>("_ZNet", net => net.m_isServer = true);
    }

    /// <summary>Makes an inactive GameObject, adds the component, sets it up, then wakes it, as a scene loads.</summary>
    private static T Wake<T>(string name, Action<T> setup) where T : Component
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        var component = gameObject.AddComponent<T>();
        setup(component);
        gameObject.SetActive(true);
        return component;
    }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++) Frame();
    }

    public void Frame()
    {
        Input.NextFrame();
        Player.m_lookDir = Look;
        Player.SetMoveDir(Move);
        // Unlike Unity's player loop, which runs fixed steps before Update, each frame here runs
        // the plug-in's and the player's Update first, then one fixed step of FrameTime.
        Chainloader.ManagerObject.SendMessage("Update");
        Player.gameObject.SendMessage("Update");
        Player.CustomFixedUpdate(FrameTime);

        Rigidbody body = Player.m_body;
        // The body is moved here by hand, with no colliders: from rest, one frame adds 0.1962 of
        // downward speed and lowers the player by about 0.0039, and a flat floor at height 0 stops
        // any downward speed and counts as ground.
        if (body.useGravity) body.velocity += Vector3.down * (9.81f * FrameTime);
        Vector3 position = Player.transform.position + body.velocity * FrameTime;
        if (position.y <= SeaFloor)
        {
            position.y = SeaFloor;
            body.velocity = new Vector3(body.velocity.x, Mathf.Max(0f, body.velocity.y), body.velocity.z);
            Player.m_lastGroundTouch = 0f;
        }
        Player.transform.position = position;
        Player.m_waterLevel = Water.GetWaterSurface(position);

        Water.Update2();
        Camera.UpdateCamera(FrameTime);
        if (m_settings != null) m_settings.Update();
        ThreadingHelper.Instance.gameObject.SendMessage("Update");
    }

    public StatusEffect Equip()
    {
        var crown = ObjectDB.GetItemPrefab("VDS_AtlantianCrown").GetComponent<ItemDrop>();
        return Player.GetSEMan().AddStatusEffect(crown.m_itemData.m_shared.m_equipStatusEffect);
    }

    /// <summary>Opens the settings menu, with its depth of field toggle on, or closes it; true when open.</summary>
    public bool ToggleSettings()
    {
        if (m_settings != null)
        {
            Object.Destroy(m_settings.gameObject);
            m_settings = null;
            return false;
        }
        m_settings = Wake<Settings>("Settings", settings =>
        {
            settings.m_dofToggle = settings.gameObject.AddComponent<Toggle>();
            settings.m_dofToggle.isOn = true;
        });
        return true;
    }

    /// <summary>As the server, a client that sends this version (null: none) joins.</summary>
    public ZNetPeer Connect(string version)
    {
        var peer = new ZNetPeer(new ZRpc(new ZSocket("client")));
        ZNet.OnNewConnection(peer);
        if (version != null) peer.m_rpc.HandlePackage(VersionRpc, Package(version));
        ZNet.RPC_PeerInfo(peer.m_rpc, new ZPackage());
        return peer;
    }

    /// <summary>
    /// As a client, joins a server that answers with this version and refuses another one; gives
    /// the connection-failed screen's text, or null when it joined.
    /// </summary>
    public string Join(string version)
    {
        ZNet.m_isServer = false;
        ZNet.m_connectionStatus = ZNet.ConnectionStatus.None;
        var rpc = new ZRpc(new ZSocket("server"));
        ZNet.OnNewConnection(new ZNetPeer(rpc));
        rpc.HandlePackage(VersionRpc, Package(version));
        string sent = rpc.m_sent.Where(call => call.Key == VersionRpc).Select(call => ((ZPackage)call.Value[0]).ReadString()).FirstOrDefault();
        if (sent != version)
        {
            var error = new ZPackage();
            error.Write((int)ZNet.ConnectionStatus.ErrorVersion);
            rpc.HandlePackage("Error", error);
        }
        ZNet.m_isServer = true;

        var menu = Wake<FejdStartup>("FejdStartup", startup =>
        {
            startup.m_connectionFailedPanel = new GameObject("ConnectionFailed");
            startup.m_connectionFailedPanel.SetActive(false);
            startup.m_connectionFailedError = startup.m_connectionFailedPanel.AddComponent<Text>();
        });
        menu.ShowConnectError();
        return menu.m_connectionFailedPanel.activeSelf ? menu.m_connectionFailedError.text : null;
    }

    private static ZPackage Package(string text)
    {
        var package = new ZPackage();
        package.Write(text);
        return package;
    }

    public string Recipes() => string.Join(Environment.NewLine, ObjectDB.m_recipes.Select(recipe =>
        $"recipe {recipe.name}: {recipe.m_item.gameObject.name} x{recipe.m_amount} at {recipe.m_craftingStation.gameObject.name}, from " +
        string.Join(", ", recipe.m_resources.Select(r => $"{r.m_resItem.gameObject.name} {r.m_amount}")) +
        (recipe.m_enabled ? " (enabled)" : " (disabled)")));

    public string State()
    {
        Skills.Skill swim = Player.m_skills.GetSkill(Skills.SkillType.Swim);
        Transform surface = Water.m_waterSurface.transform;
        return string.Format(CultureInfo.InvariantCulture,
            "player y {0:F2} depth {1:F3} swimming {2} on ground {3} velocity {4} stamina {5:F2} health {6:F0} " +
            "swim level {7} acc {8:F2} drain {9}/{10} | camera y {11:F2} min water distance {12} max distance {13} | " +
            "fog {14} density {15:F3} dof {16} | surface {17} y {18:F2}",
            Player.transform.position.y, Player.m_swimDepth, Player.IsSwimming(), Player.IsOnGround(),
            Player.m_body.velocity, Player.m_stamina, Player.m_currentHealth, swim.m_level, swim.m_accumulator,
            Player.m_swimStaminaDrainMinSkill, Player.m_swimStaminaDrainMaxSkill,
            Camera.transform.position.y, Camera.m_minWaterDistance, Camera.m_maxDistance,
            RenderSettings.fogColor, RenderSettings.fogDensity,
            CameraEffects.m_instance.m_postProcessing.profile.depthOfField.enabled ? "on" : "off",
            surface.rotation.eulerAngles, surface.position.y);
    }
}
