/*
 * Looks up equipment background Images under m_player after each InventoryGui.Update and caches
 * them in EaqBkg and RandysEaqHotbarBkg. Each one is found only through its fixed paths, and only
 * if present.
 */
using HarmonyLib;
using UnityEngine.UI;
using static MinimalUI.MinimalUIPlugin;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
internal static class InventoryGui_Update_Patch
{
    private static void Postfix(InventoryGui __instance)
    {
        // This runs every frame until both are found.
        if (EaqBkg != null && RandysEaqHotbarBkg != null) return;
        
        if (__instance.m_player.Find("EquipmentBkg")) EaqBkg = __instance.m_player.Find("EquipmentBkg").gameObject.GetComponent<Image>();
            
        // This is checked after EquipmentBkg, so the EAQS grid background replaces it when both
        // exist.
        if (__instance.m_player.Find("EAQS/EquipmentSlotGrid/EquipmentSlotGridBkg")) EaqBkg = __instance.m_player.Find("EAQS/EquipmentSlotGrid/EquipmentSlotGridBkg").gameObject.GetComponent<Image>();

        if (RandysEaqHotbarBkg != null) return;
        
        if (__instance.m_player.Find("EAQS/QuickSlotGrid/QuickSlotGridBkg")) RandysEaqHotbarBkg = __instance.m_player.Find("EAQS/QuickSlotGrid/QuickSlotGridBkg").gameObject.GetComponent<Image>();
    }
}
