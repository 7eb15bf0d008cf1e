// Stand-in for BepInEx.Logging (BepInEx's log sources): a small working replacement, not BepInEx.
using System;

namespace BepInEx.Logging;

[Flags]
public enum LogLevel
{
    Error = 2,
    Warning = 4,
    Debug = 32
}

public class LogEventArgs : EventArgs
{
    public LogEventArgs(object data, LogLevel level, ManualLogSource source)
    {
        Data = data;
        Level = level;
        Source = source;
    }

    public object Data { get; }
    public LogLevel Level { get; }
    public ManualLogSource Source { get; }

    public override string ToString() => $"[{Level}: {Source.SourceName}] {Data}";
}

public class ManualLogSource
{
    public ManualLogSource(string sourceName) => SourceName = sourceName;

    public string SourceName { get; }
    public event EventHandler<LogEventArgs> LogEvent;

    // Prints to the console (not debug messages, which the loader's console leaves out by default) and
    // raises LogEvent (tests listen to it).
    public void Log(LogLevel level, object data)
    {
        var args = new LogEventArgs(data, level, this);
        if (level != LogLevel.Debug) Console.WriteLine(args.ToString());
        LogEvent?.Invoke(this, args);
    }

    public void LogError(object data) => Log(LogLevel.Error, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogDebug(object data) => Log(LogLevel.Debug, data);
}

public static class Logger
{
    public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
}
