/*
 * Each time the variant selection dialog opens, switches on its blur and gives its frame border
 * the AlphaElement colour and a sprite.
 */
using HarmonyLib;
using MinimalUI.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnShowVariantSelection))]
internal static class InventoryGuiOnShowVariantSelectionPatch
{
    private static void Postfix(InventoryGui __instance)
    {
        Transform MainTransform = __instance.m_variantDialog.gameObject.transform;
        MainTransform.Find("blur").gameObject.SetActive(true);

        Image VariantFrameImage = MainTransform.Find("VariantFrame").Find("border (1)").gameObject.GetComponent<Image>();
        VariantFrameImage.color = MinimalUIPlugin.AlphaElement.Value;
        
        // The JC sprite is used only when CustomUI is off, and the method then returns. Otherwise,
        // CustomUI on sets the custom sprite; with neither setting on, the sprite is left as it
        // is.
        if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled && MinimalUIPlugin.CustomUI.Value.IsOff())
        {
            VariantFrameImage.sprite = MinimalUIPlugin.JCspriteVariantDialog;
            return;
        }
        if (MinimalUIPlugin.CustomUI.Value.IsOn()) VariantFrameImage.sprite = MinimalUIPlugin.SpriteVariantDialog;

    }
}
