/*
 * Lays out the main hotkey bar as a grid after each UpdateIcons call: every child slot is placed
 * by its index into rows of HotbarItemsPerRow, spaced by the element spacing times HotbarScale,
 * and scaled by HotbarScale.
 */
using UnityEngine;
using HarmonyLib;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(HotkeyBar), nameof(HotkeyBar.UpdateIcons))]
static class HotkeyBarUpdateIconsPatchMoveable
{
    static void Postfix(HotkeyBar __instance)
    {
        if (Player.m_localPlayer == null || __instance.name != "HotKeyBar")
            return;

        int count = __instance.transform.childCount;
        float space = __instance.m_elementSpace * MinimalUIPlugin.HotbarScale.Value;
        for (int i = 0; i < count; i++)
        {
            // With 4 per row, slot 5 gives x = 1, y = 1, anchored at (space, -space); rows stack
            // downward.
            int x = i % MinimalUIPlugin.HotbarItemsPerRow.Value; // Position in the row
            int y = i / MinimalUIPlugin.HotbarItemsPerRow.Value; // Row number
            var element = __instance.transform.GetChild(i).GetComponent<RectTransform>();
            element.anchoredPosition = new Vector2(space * x, -space * y);
            element.localScale = new Vector3(MinimalUIPlugin.HotbarScale.Value, MinimalUIPlugin.HotbarScale.Value, 1f);
        }
    }
}
