using HarmonyLib;
using MinimalUI.Extensions;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(Minimap), nameof(Minimap.Start))]
internal static class MinimapStartPatch
{
    /// <summary>
    /// Captures the game's small map parts, which ResetAndDestroyMap puts back when the map skin is
    /// turned off, and builds the map skin when the setting is on.
    /// </summary>
    private static void Postfix(Minimap __instance)
    {
        MUIMap.GetDefaultObjects(__instance);
        if (MinimalUIPlugin.MUIMapEnabled.Value.IsOn())
            MUIMap.CreateMinimalMap(null, null, __instance);
    }
}
