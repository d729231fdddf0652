// Stand-in for the mod loader (BepInEx): the plug-in base class and attributes, its paths, the
// main-thread helper and the Chainloader, which loads one plug-in per GUID, the highest version.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInIncompatibility : Attribute
    {
        /// <summary>
        /// The GUID is dropped, and Chainloader.Start never checks incompatibilities. BepInEx
        /// doesn't load a plug-in when a plug-in with the named GUID is present.
        /// </summary>
        public BepInIncompatibility(string IncompatibilityGUID)
        {
        }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    /// <summary>Runs work handed from other threads in the next frame, on the main thread.</summary>
    public class ThreadingHelper : MonoBehaviour, ISynchronizeInvoke
    {
        private readonly Thread m_mainThread = Thread.CurrentThread;
        private readonly ConcurrentQueue<Action> m_queue = new ConcurrentQueue<Action>();

        public static ThreadingHelper Instance { get; private set; }
        public static ISynchronizeInvoke SynchronizingObject => Instance;

        public bool InvokeRequired => Thread.CurrentThread != m_mainThread;

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            m_queue.Enqueue(() => method.DynamicInvoke(args));
            return null;
        }

        public object EndInvoke(IAsyncResult result) => throw new NotSupportedException();
        /// <summary>
        /// Runs the call at once on the calling thread, even off the main thread. BepInEx's Invoke
        /// hands the call to the main thread and waits when InvokeRequired is true.
        /// </summary>
        public object Invoke(Delegate method, object[] args) => method.DynamicInvoke(args);

        private void Awake() => Instance = this;

        private void Update()
        {
            while (m_queue.TryDequeue(out Action work)) work();
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = Logging.Logger.CreateLogSource("BepInEx");

        /// <summary>The GameObject that holds every loaded plug-in.</summary>
        public static GameObject ManagerObject { get; private set; }

        public static void Start(Assembly assembly)
        {
            new GameObject("ThreadingHelper").AddComponent<ThreadingHelper>();
            ManagerObject = new GameObject("BepInEx_Manager");
            var plugins = assembly.GetTypes()
                .Select(type => (type, info: type.GetCustomAttribute<BepInPlugin>()))
                .Where(plugin => plugin.info != null);
            foreach (var group in plugins.GroupBy(plugin => plugin.info.GUID))
            {
                var ordered = group.OrderByDescending(plugin => plugin.info.Version).ToList();
                var loaded = ordered[0];
                foreach (var skipped in ordered.Skip(1))
                    Log.LogWarning($"Skipping [{skipped.info.Name} {skipped.info.Version}] ({skipped.type.Name}): version {loaded.info.Version} of {group.Key} is loaded");
                Log.LogInfo($"Loading [{loaded.info.Name} {loaded.info.Version}] ({loaded.type.Name})");
                ManagerObject.AddComponent(loaded.type);
            }
        }
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }

    /// <summary>Writes each line to the console, as the loader's console window does.</summary>
    public class ManualLogSource
    {
        private readonly string m_sourceName;

        public ManualLogSource(string sourceName)
        {
            m_sourceName = sourceName;
        }

        public void LogDebug(object data) => Log("Debug", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{m_sourceName,10}] {data}");
    }
}
