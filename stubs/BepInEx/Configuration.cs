// Stand-in for BepInEx.Configuration (BepInEx's settings files): a small working replacement, not BepInEx.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public class ConfigFile
{
    private readonly object _lock = new();
    private readonly List<ConfigEntryBase> _entries = new(); // in bind order
    private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _byDefinition = new();
    private readonly Dictionary<ConfigDefinition, string> _orphans = new(); // in the file, not bound: written back
    private readonly BepInPlugin _owner;

    public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
    {
        ConfigFilePath = Path.GetFullPath(configPath ?? throw new ArgumentNullException(nameof(configPath)));
        _owner = ownerMetadata;
        if (File.Exists(ConfigFilePath)) Reload();
        else if (saveOnInit) Save();
    }

    public string ConfigFilePath { get; }
    public bool SaveOnConfigSet { get; set; } = true;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description ?? ""));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        if (!ValueConverter.CanConvert(typeof(T)))
            throw new ArgumentException($"Settings of type {typeof(T)} are not supported");
        var definition = new ConfigDefinition(section, key);
        ConfigEntry<T> entry;
        lock (_lock)
        {
            if (_byDefinition.TryGetValue(definition, out var existing))
                return existing as ConfigEntry<T>
                    ?? throw new ArgumentException($"{definition} is already bound as {existing.SettingType.Name}");
            entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            if (_orphans.Remove(definition, out var text))
            {
                try
                {
                    entry.SetValue(ValueConverter.Deserialize(text, typeof(T)));
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[Warning: Config] {definition} = \"{text}\" is not a valid {typeof(T).Name}, using the default ({e.Message})");
                }
            }
            _byDefinition[definition] = entry;
            _entries.Add(entry);
        }
        if (SaveOnConfigSet) Save();
        return entry;
    }

    public bool TryGetEntry<T>(ConfigDefinition configDefinition, out ConfigEntry<T> entry)
    {
        lock (_lock)
        {
            entry = _byDefinition.TryGetValue(configDefinition, out var raw) ? (ConfigEntry<T>)raw : null; // wrong T: InvalidCastException
            return entry != null;
        }
    }

    public void Save()
    {
        lock (_lock)
        {
            var sb = new StringBuilder();
            sb.AppendLine(_owner == null ? "## Settings file" : $"## Settings file was created by plugin {_owner.Name} v{_owner.Version}");
            if (_owner != null) sb.AppendLine($"## Plugin GUID: {_owner.GUID}");
            var rows = _entries.Select(e => (Definition: e.Definition, Entry: e, Value: e.GetSerializedValue()))
                .Concat(_orphans.Select(o => (Definition: o.Key, Entry: (ConfigEntryBase)null, o.Value)));
            foreach (var section in rows.GroupBy(r => r.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.AppendLine().AppendLine($"[{section.Key}]");
                foreach (var row in section)
                {
                    sb.AppendLine();
                    row.Entry?.WriteDescription(sb);
                    sb.AppendLine($"{row.Definition.Key} = {row.Value}");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    // Parses the whole file first (a malformed value throws and changes nothing), then applies it;
    // SettingChanged is raised, after all values are set, for each entry whose value changed.
    public void Reload()
    {
        var changed = new List<ConfigEntryBase>();
        lock (_lock)
        {
            var values = new Dictionary<ConfigDefinition, string>();
            var section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#')) continue;
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1].Trim();
                    continue;
                }
                var eq = line.IndexOf('=');
                if (eq < 0) continue; // not a setting line
                values[new ConfigDefinition(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
            }

            var parsed = new List<(ConfigEntryBase Entry, object Value)>();
            foreach (var entry in _entries)
            {
                if (!values.TryGetValue(entry.Definition, out var text)) continue;
                try
                {
                    parsed.Add((entry, ValueConverter.Deserialize(text, entry.SettingType)));
                }
                catch (Exception e)
                {
                    throw new FormatException($"{ConfigFilePath}: [{entry.Definition.Section}] {entry.Definition.Key} = \"{text}\" is not a valid {entry.SettingType.Name}", e);
                }
            }

            _orphans.Clear();
            foreach (var kv in values)
                if (!_byDefinition.ContainsKey(kv.Key)) _orphans[kv.Key] = kv.Value;
            // An unchanged text leaves the value alone (e.g. a Color that hex can't hold exactly).
            foreach (var (entry, value) in parsed)
                if (ValueConverter.Serialize(value, entry.SettingType) != entry.GetSerializedValue() && entry.SetValue(value))
                    changed.Add(entry);
        }
        foreach (var entry in changed) entry.RaiseSettingChanged();
    }
}

public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
{
    private static readonly char[] InvalidChars = { '=', '\n', '\t', '\\', '"', '\'', '[', ']' };

    public ConfigDefinition(string section, string key)
    {
        Check(section, nameof(section));
        Check(key, nameof(key));
        Section = section;
        Key = key;
    }

    public string Section { get; }
    public string Key { get; }

    private static void Check(string value, string name)
    {
        if (value == null) throw new ArgumentNullException(name);
        if (value.Trim() != value || value.IndexOfAny(InvalidChars) >= 0)
            throw new ArgumentException($"\"{value}\" has outer whitespace or one of = \\n \\t \\ \" ' [ ]", name);
    }

    public bool Equals(ConfigDefinition other) => other is not null && Section == other.Section && Key == other.Key;
    public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
    public override int GetHashCode() => HashCode.Combine(Section, Key);
    public override string ToString() => Section + "." + Key;
}

public class ConfigDescription
{
    /// <summary>
    /// The tags are dropped in this stub and there is no Tags property, unlike BepInEx, whose
    /// ConfigDescription keeps them in Tags.
    /// </summary>
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description ?? throw new ArgumentNullException(nameof(description));
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class ConfigEntryBase
{
    protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription configDescription)
    {
        ConfigFile = configFile;
        Definition = definition;
        SettingType = settingType;
        DefaultValue = defaultValue;
        Description = configDescription ?? new ConfigDescription("");
        if (Description.AcceptableValues != null && !settingType.IsAssignableFrom(Description.AcceptableValues.ValueType))
            throw new ArgumentException($"{definition}: acceptable values are for {Description.AcceptableValues.ValueType.Name}, the setting is {settingType.Name}");
    }

    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => ValueConverter.Serialize(BoxedValue, SettingType);

    // Clamps and stores the value without saving or raising events; true if it changed.
    internal abstract bool SetValue(object value);
    internal abstract void RaiseSettingChanged();

    internal void WriteDescription(StringBuilder sb)
    {
        if (Description.Description.Length > 0)
            foreach (var line in Description.Description.Split('\n'))
                sb.AppendLine("## " + line.TrimEnd('\r'));
        sb.AppendLine("# Setting type: " + SettingType.Name);
        sb.AppendLine("# Default value: " + ValueConverter.Serialize(DefaultValue, SettingType));
        if (Description.AcceptableValues != null)
            sb.AppendLine(Description.AcceptableValues.ToDescriptionString());
        else if (SettingType.IsEnum)
            sb.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(SettingType)));
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private T _value;

    internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
        : base(configFile, definition, typeof(T), defaultValue, configDescription)
    {
        SetValue(defaultValue);
    }

    public event EventHandler SettingChanged;

    public T Value
    {
        get => _value;
        set
        {
            if (!SetValue(value)) return;
            if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            // Only the entry's own SettingChanged is raised here. In BepInEx a change also raises
            // the ConfigFile's SettingChanged event, which this stub's ConfigFile lacks.
            RaiseSettingChanged();
        }
    }

    public override object BoxedValue
    {
        get => Value;
        set => Value = (T)value;
    }

    internal override bool SetValue(object value)
    {
        var v = (T)value;
        if (Description.AcceptableValues != null) v = (T)Description.AcceptableValues.Clamp(v);
        if (EqualityComparer<T>.Default.Equals(_value, v)) return false;
        _value = v;
        return true;
    }

    internal override void RaiseSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
}
