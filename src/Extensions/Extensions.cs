using UnityEngine;

namespace MinimalUI.Extensions;

internal static class ToggleExtensions
{
    public static bool IsOn(this MinimalUIPlugin.Toggle value) => value == MinimalUIPlugin.Toggle.On;
    public static bool IsOff(this MinimalUIPlugin.Toggle value) => value == MinimalUIPlugin.Toggle.Off;
}

internal static class TransformExtensions
{
    /// <summary>
    /// Case-insensitive test of the transform's name, e.g. "SkillsFrame" matches "skillsframe(Clone)".
    /// </summary>
    public static bool NameContains(this Transform transform, string text) =>
        transform.name.ToLower().Contains(text.ToLower());
}
