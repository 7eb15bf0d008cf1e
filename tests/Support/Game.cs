using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using MinimalUI.UI.TemplateUI;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MinimalUI.Tests;

/// <summary>
/// The plug-in, loaded once for the whole run through the loader's stand-in (its patches are
/// process-wide), and a fresh game for each test.
/// </summary>
public static class Game
{
    public static readonly MinimalUIPlugin Plugin;
    public static readonly List<LogEventArgs> Log = new();

    public static string ConfigFile => Path.Combine(Paths.ConfigPath, "Renberex.MinimalUI.cfg");
    public static Transform HudRoot => Hud.instance.m_rootObject.transform;

    // Each test starts with Game, before it touches the plug-in's type, whose static fields read the
    // BepInEx folder.
    static Game()
    {
        Paths.BepInExRootPath = Path.Combine(AppContext.BaseDirectory, "game", Guid.NewGuid().ToString("N"), "BepInEx");
        Plugin = Chainloader.LoadPlugin<MinimalUIPlugin>();
        MinimalUIPlugin.MinimalUILogger.LogEvent += (_, e) => { lock (Log) Log.Add(e); };
    }

    /// <summary>
    /// A fresh game: only the loader's objects are left, every setting is back at its default and edit
    /// mode is off; then the given settings, a local player (100 health), the message HUD, menu, chat,
    /// text input, inventory and HUD, and one frame.
    /// </summary>
    public static Player Start(Action settings = null)
    {
        Reset();
        settings?.Invoke();
        var player = new GameObject("Player").AddComponent<Player>();
        player.m_maxHealth = player.m_health = player.m_baseHP = 100f;
        new GameObject("MessageHud").AddComponent<MessageHud>();
        new GameObject("Menu").AddComponent<Menu>();
        new GameObject("Chat").AddComponent<Chat>();
        new GameObject("TextInput").AddComponent<TextInput>();
        new GameObject("InventoryGui").AddComponent<InventoryGui>();
        new GameObject("Hud").AddComponent<Hud>();
        Frames();
        return player;
    }

    public static void Reset()
    {
        Host.Reset();
        foreach (FieldInfo field in typeof(MinimalUIPlugin).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            if (field.GetValue(null) is ConfigEntryBase entry && !Equals(entry.BoxedValue, entry.DefaultValue))
                entry.BoxedValue = entry.DefaultValue;
        HudUpdatePatchCheckTemplateActive.isEditing = false;
        HudUpdatePatchCheckTemplateActive.isGridSnapping = false;
        HudUpdatePatchCheckTemplateActive.activeLayer = 0;
        lock (Log) Log.Clear();
    }

    public static void Frames(int count = 1)
    {
        for (int i = 0; i < count; i++) Host.Frame();
    }

    /// <summary>Frames of 1/60 s for the given time on the stand-in clock.</summary>
    public static void RunFor(float seconds) => Frames(Mathf.CeilToInt(seconds * 60f));

    /// <summary>A key pressed in one frame and released after it.</summary>
    public static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Frames();
        Input.SetKey(key, false);
    }

    /// <summary>Frames until the condition holds (file watcher events arrive from another thread).</summary>
    public static bool FramesUntil(Func<bool> condition, int timeoutMs = 5000)
    {
        var watch = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > timeoutMs) return false;
            System.Threading.Thread.Sleep(20);
            Frames();
        }
        return true;
    }

    public static bool Logged(LogLevel level, string text)
    {
        lock (Log) return Log.Exists(e => e.Level == level && e.Data.ToString().Contains(text));
    }
}
