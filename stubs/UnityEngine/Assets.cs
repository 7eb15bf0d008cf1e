// Stand-in for the Unity engine (UnityEngine) assets, cameras and animators: a plain stand-in that lets the plug-in run; not Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine;

public class Texture : Object
{
    public virtual int width { get; internal set; }
    public virtual int height { get; internal set; }
}

public class Texture2D : Texture
{
    Color[] pixels;

    public Texture2D(int width, int height) => Reinitialize(width, height);

    internal void Reinitialize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

    public void SetPixel(int x, int y, Color color)
    {
        if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
    }
    public void Apply() { }

    internal override Object CloneAsset() { var t = (Texture2D)base.CloneAsset(); t.pixels = (Color[])pixels.Clone(); return t; }
}

public static class ImageConversion
{
    static readonly byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 };

    // Reads the size from a PNG's IHDR header (the pixels are not decoded); false for other data.
    public static bool LoadImage(this Texture2D tex, byte[] data)
    {
        if (data == null || data.Length < 24 || !data.Take(16).SequenceEqual(png)) return false;
        static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
        tex.Reinitialize(BigEndian(data, 16), BigEndian(data, 20));
        return true;
    }
}

public class RenderTexture : Texture { }

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }

    Sprite() { }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
        new() { texture = texture, rect = rect };
}

public class Material : Object
{
    Dictionary<string, int> ints = new();

    public Material(Shader shader) => this.shader = shader;
    public Material(Material source) { name = source.name; shader = source.shader; ints = new(source.ints); }
    public Material(string name) => this.name = name;

    public Shader shader { get; set; }
    public void SetInt(string name, int value) => ints[name] = value;
    public int GetInt(string name) => ints.TryGetValue(name, out int v) ? v : 0;

    internal override Object CloneAsset() => new Material(this);
}

public sealed class Shader : Object
{
    static readonly Dictionary<string, Shader> shaders = new();

    Shader() { }

    // One Shader object per name.
    public static Shader Find(string name)
    {
        lock (shaders)
            return shaders.TryGetValue(name, out var s) ? s : shaders[name] = new Shader { name = name };
    }
}

public static class Resources
{
    // Every live (not destroyed) object of the type, scene objects and assets alike.
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live<T>();
}

public sealed class AssetBundle : Object
{
    readonly Object[] assets;

    // Stand-in only: a loaded bundle holding these assets. GameObjects among them leave the scene, like prefabs.
    public AssetBundle(params Object[] assets)
    {
        this.assets = assets;
        foreach (var g in assets.OfType<GameObject>())
            if (g.transform.parent == null) { g.m_asset = true; Host.roots.Remove(g); }
    }

    public bool isStreamedSceneAssetBundle => false;

    // The stand-in cannot read the engine's bundle format.
    public static AssetBundle LoadFromStream(Stream stream)
    {
        Debug.LogError("AssetBundle.LoadFromStream: the data holds no AssetBundle that the stand-in can read.");
        return null;
    }

    public T LoadAsset<T>(string name) where T : Object =>
        assets.OfType<T>().FirstOrDefault(a => a != null && string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));
    public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().Where(a => a != null).ToArray();
    public string[] GetAllAssetNames() => assets.Where(a => a != null).Select(a => a.name.ToLowerInvariant()).ToArray();

    public void Unload(bool unloadAllLoadedObjects)
    {
        if (unloadAllLoadedObjects) foreach (var a in assets) DestroyImmediate(a);
        DestroyImmediate(this);
    }
}

public class RuntimeAnimatorController : Object { }

public sealed class Animator : Behaviour
{
    public RuntimeAnimatorController runtimeAnimatorController { get; set; }
}

public sealed class Camera : Behaviour
{
    // The first enabled, active camera; null unless one is made.
    public static Camera main => Live<Camera>().FirstOrDefault(c => c.isActiveAndEnabled);
}
