// Stand-in for BepInEx (the plug-in loader): a small working replacement, not BepInEx.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : null;
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    /// <summary>
    /// Holds only the instance here, whereas BepInEx's PluginInfo also carries the plug-in's
    /// metadata, dependencies, incompatibilities and file location.
    /// </summary>
    public class PluginInfo
    {
        public BaseUnityPlugin Instance { get; set; }
    }

    public static class Paths
    {
        /// <summary>
        /// In this stub the host can set the path, and it defaults to a folder next to the running
        /// program. In BepInEx the setter is private and the loader sets the path from the game's
        /// folder.
        /// </summary>
        public static string BepInExRootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>
        /// This stub gives no Logger or Info property, unlike BepInEx, whose plug-ins get a log
        /// source named after them.
        /// </summary>
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException($"{GetType().FullName} has no [BepInPlugin] attribute");
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public ConfigFile Config { get; }
    }

    // Runs calls queued from any thread on the main thread, in this component's Update (i.e. on the next Host.Frame).
    public sealed class ThreadingHelper : MonoBehaviour
    {
        private static readonly CallQueue Queue = new();
        private static Thread _mainThread;

        public static ISynchronizeInvoke SynchronizingObject => Queue;

        private void Awake()
        {
            _mainThread = Thread.CurrentThread;
        }

        private void Update() => Queue.RunPending();

        private sealed class CallQueue : ISynchronizeInvoke
        {
            private readonly Queue<Action> _calls = new();

            public bool InvokeRequired => true;

            public IAsyncResult BeginInvoke(Delegate method, object[] args)
            {
                var result = new TaskCompletionSource<object>();
                lock (_calls)
                    _calls.Enqueue(() =>
                    {
                        try { result.SetResult(method.DynamicInvoke(args)); }
                        catch (TargetInvocationException e)
                        {
                            Console.WriteLine($"[Error: ThreadingHelper] {e.InnerException}");
                            result.SetException(e.InnerException!);
                        }
                    });
                return result.Task;
            }

            public object EndInvoke(IAsyncResult result) => ((Task<object>)result).GetAwaiter().GetResult();

            // On the main thread a queued call could never run while we wait, so it runs at once.
            public object Invoke(Delegate method, object[] args) =>
                Thread.CurrentThread == _mainThread ? method.DynamicInvoke(args) : EndInvoke(BeginInvoke(method, args));

            public void RunPending()
            {
                Action[] calls;
                lock (_calls)
                {
                    calls = _calls.ToArray();
                    _calls.Clear();
                }
                foreach (var call in calls) call();
            }
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
        public static GameObject ManagerObject { get; private set; }

        public static T LoadPlugin<T>() where T : BaseUnityPlugin => (T)LoadPlugin(typeof(T));

        // Host-side: loads one plug-in the way the loader does (config folder, manager object, PluginInfo, Awake).
        public static BaseUnityPlugin LoadPlugin(Type type)
        {
            if (!typeof(BaseUnityPlugin).IsAssignableFrom(type))
                throw new ArgumentException($"{type} is not a BaseUnityPlugin", nameof(type));
            var metadata = type.GetCustomAttribute<BepInPlugin>()
                ?? throw new ArgumentException($"{type} has no [BepInPlugin] attribute", nameof(type));
            Directory.CreateDirectory(Paths.ConfigPath);
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
                ManagerObject.AddComponent<ThreadingHelper>();
            }
            var info = new PluginInfo();
            PluginInfos[metadata.GUID] = info;
            info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(type);
            // The loaded plug-in's settings file is written with every entry it bound.
            info.Instance.Config.Save();
            return info.Instance;
        }
    }
}
