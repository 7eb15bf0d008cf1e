// Stand-in for BepInEx.Configuration (setting value types and their text form): a small working replacement, not BepInEx.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration;

public abstract class AcceptableValueBase
{
    protected AcceptableValueBase(Type valueType) => ValueType = valueType;

    public Type ValueType { get; }
    public abstract object Clamp(object value);
    public abstract bool IsValid(object value);
    public abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
    {
        if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue must not be below minValue");
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public virtual T MinValue { get; }
    public virtual T MaxValue { get; }

    public override object Clamp(object value)
    {
        var v = (T)value;
        return MinValue.CompareTo(v) > 0 ? MinValue : MaxValue.CompareTo(v) < 0 ? MaxValue : v;
    }

    public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;

    /// <summary>
    /// BepInEx writes the bounds with ToString, but this stub formats them through ValueConverter,
    /// which has no entry for types such as double.
    /// </summary>
    public override string ToDescriptionString() =>
        $"# Acceptable value range: From {ValueConverter.Serialize(MinValue, typeof(T))} to {ValueConverter.Serialize(MaxValue, typeof(T))}";
}

public readonly struct KeyboardShortcut : IEquatable<KeyboardShortcut>
{
    public static readonly KeyboardShortcut Empty = new();
    public static readonly IEnumerable<KeyCode> AllKeyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));

    private readonly KeyCode[] _keys; // main key first, then the modifiers (distinct, sorted)

    public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
    {
        modifiers ??= Array.Empty<KeyCode>();
        if (mainKey == KeyCode.None && modifiers.Any(k => k != KeyCode.None))
            throw new ArgumentException("A shortcut with modifiers needs a main key", nameof(mainKey));
        _keys = modifiers.Where(k => k != KeyCode.None && k != mainKey).Distinct().OrderBy(k => (int)k).Prepend(mainKey).ToArray();
    }

    public KeyCode MainKey => _keys is { Length: > 0 } ? _keys[0] : KeyCode.None;
    public IEnumerable<KeyCode> Modifiers => (_keys ?? Array.Empty<KeyCode>()).Skip(1);

    public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && ModifiersHeld();
    public bool IsPressed() => MainKey != KeyCode.None && Input.GetKey(MainKey) && ModifiersHeld();

    /// <summary>
    /// Only checks that each listed modifier is held, whereas BepInEx's shortcut also fails while
    /// any other key is held.
    /// </summary>
    private bool ModifiersHeld() => Modifiers.All(Input.GetKey);

    public override string ToString() => MainKey == KeyCode.None ? "Not set" : string.Join(" + ", _keys);

    // Throws FormatException on an unknown key name (so Reload can reject the file).
    public static KeyboardShortcut Deserialize(string str)
    {
        // Splits only on '+' and ignores case, whereas BepInEx also splits on spaces, commas,
        // semicolons and bars, and on a bad key name logs an error and returns Empty.
        var parts = (str ?? "").Split('+', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts is ["Not set"]) return Empty;
        var keys = parts.Select(p => Enum.TryParse<KeyCode>(p, true, out var k) && Enum.IsDefined(k)
            ? k : throw new FormatException($"\"{p}\" is not a KeyCode")).ToArray();
        return new KeyboardShortcut(keys[0], keys[1..]);
    }

    public bool Equals(KeyboardShortcut other) => MainKey == other.MainKey && Modifiers.SequenceEqual(other.Modifiers);
    public override bool Equals(object obj) => obj is KeyboardShortcut other && Equals(other);
    public override int GetHashCode() => Modifiers.Aggregate((int)MainKey, (h, k) => h * 31 + (int)k);
}

// Text form of each supported setting type in the file.
internal static class ValueConverter
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private static readonly Dictionary<Type, (Func<object, string> To, Func<string, object> From)> Converters = new()
    {
        [typeof(string)] = (v => Escape((string)v), Unescape),
        [typeof(bool)] = (v => (bool)v ? "true" : "false", s => bool.Parse(s)),
        [typeof(int)] = (v => ((int)v).ToString(Inv), s => int.Parse(s, NumberStyles.Integer, Inv)),
        [typeof(float)] = (v => ((float)v).ToString(Inv), s => float.Parse(s, NumberStyles.Float, Inv)),
        [typeof(Color)] = (v => ColorUtility.ToHtmlStringRGBA((Color)v), ParseColor),
        [typeof(Vector2)] = (v => Join(((Vector2)v).x, ((Vector2)v).y), s => { var f = Floats(s, 2); return new Vector2(f[0], f[1]); }),
        [typeof(Vector3)] = (v => Join(((Vector3)v).x, ((Vector3)v).y, ((Vector3)v).z), s => { var f = Floats(s, 3); return new Vector3(f[0], f[1], f[2]); }),
        [typeof(KeyboardShortcut)] = (v => v.ToString(), s => KeyboardShortcut.Deserialize(s)),
    };

    public static bool CanConvert(Type type) => type.IsEnum || Converters.ContainsKey(type);

    public static string Serialize(object value, Type type) =>
        type.IsEnum ? value.ToString() : Converters[type].To(value);

    public static object Deserialize(string text, Type type)
    {
        if (!type.IsEnum) return Converters[type].From(text);
        var value = Enum.Parse(type, text, true);
        // BepInEx parses enums without this check, so an undefined number that is accepted there
        // throws here for a non-flags enum.
        return type.IsDefined(typeof(FlagsAttribute), false) || Enum.IsDefined(type, value)
            ? value : throw new FormatException($"\"{text}\" is not a {type.Name}");
    }

    private static object ParseColor(string s) =>
        ColorUtility.TryParseHtmlString("#" + s.TrimStart('#'), out var c) ? c : throw new FormatException($"\"{s}\" is not an RRGGBBAA colour");

    private static string Join(params float[] values) => string.Join(", ", values.Select(f => f.ToString(Inv)));

    private static float[] Floats(string s, int count)
    {
        var parts = s.Split(',');
        if (parts.Length != count) throw new FormatException($"\"{s}\" needs {count} numbers separated by commas");
        return parts.Select(p => float.Parse(p.Trim(), NumberStyles.Float, Inv)).ToArray();
    }

    private static string Escape(string s) => (s ?? "").Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");

    private static string Unescape(string s)
    {
        var sb = new StringBuilder(s.Length);
        for (var i = 0; i < s.Length; i++)
        {
            if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
            var c = s[++i];
            sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
        }
        return sb.ToString();
    }
}
