/*
 * Runs after each InventoryGui.Show and sets which side panels are visible from AlwaysOpen. When a
 * container is opened, it also styles the container's background, border and repairsimple images
 * and switches on its blur objects.
 */
using HarmonyLib;
using MinimalUI.Extensions;
using UnityEngine;
using UnityEngine.UI;
using static MinimalUI.MinimalUIPlugin;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
internal static class InventoryGuiShowPatch
{
    private static void Postfix(InventoryGui __instance, Container container)
    {
        // With AlwaysOpen off, crafting is hidden and the player panel is shown only when a
        // container is passed. For example, a null container hides both panels, while a container
        // shows just the player panel. With AlwaysOpen on, both panels are shown every time.
        if (AlwaysOpen.Value.IsOff())
        {
            __instance.m_crafting.gameObject.SetActive(false);
            if (container == null)
            {
                __instance.m_player.gameObject.SetActive(false);
            }
            else if (!__instance.m_player.gameObject.activeSelf)
            {
                __instance.m_player.gameObject.SetActive(true);
            }
        }
        else
        {
            __instance.m_crafting.gameObject.SetActive(true);
            __instance.m_player.gameObject.SetActive(true);
        }
        
        if (container == null) return;
        
        // This runs on every Show with a container; its Images are added to
        // TransformBackgroundsPlayerInv once. Matches without an Image stop the postfix.
        Transform[] components = container.GetComponentsInChildren<Transform>();
        foreach (var comp in  components)
        {
            if (comp.name.ToLower().Contains(MinimalUIPlugin.BkgText) || comp.name.ToLower().Contains(MinimalUIPlugin.BorderText) || comp.name.ToLower().Contains("repairsimple"))
            {
                // A "res_" name skips the rest of the iteration, including the blur check.
                if (comp.name.ToLower().Contains("res_")) continue;
                comp.gameObject.GetComponent<Image>().color = MinimalUIPlugin.AlphaElement.Value;
                if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled) comp.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.JCspritePlayerInvPanel;
                if (MinimalUIPlugin.CustomUI.Value.IsOn())
                    comp.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.SpritePlayerInvPanel;

                if (!MinimalUIPlugin.TransformBackgroundsPlayerInv.Contains(comp.gameObject.GetComponent<Image>()))
                    MinimalUIPlugin.TransformBackgroundsPlayerInv.Add(comp.gameObject.GetComponent<Image>());
            }

            // Blur objects are switched on here, not recoloured.
            if (comp.name.ToLower().Contains("blur"))
            {
                comp.gameObject.SetActive(true);
            }
        }
    }
}
