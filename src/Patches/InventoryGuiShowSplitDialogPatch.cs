/*
 * On each ShowSplitDialog, looks up the split panel's win_bkg/border (1) Image and keeps it in
 * SplitDialogPanelImage. It gives the Image the AlphaElement colour and, if enabled, the JC or
 * custom sprite; CustomUI is applied last, so it wins. A missing path throws.
 */
using HarmonyLib;
using MinimalUI.Extensions;
using UnityEngine.UI;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.ShowSplitDialog))]
internal static class InventoryGuiShowSplitDialogPatch
{
    private static void Postfix(InventoryGui __instance)
    {
        MinimalUIPlugin.SplitDialogPanelImage = __instance.m_splitPanel.Find("win_bkg").Find("border (1)").gameObject.GetComponent<Image>();
        MinimalUIPlugin.SplitDialogPanelImage.color = MinimalUIPlugin.AlphaElement.Value;
        if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled) MinimalUIPlugin.SplitDialogPanelImage.sprite = MinimalUIPlugin.JCspriteSplitDialog;
        if (MinimalUIPlugin.CustomUI.Value.IsOn())
            MinimalUIPlugin.SplitDialogPanelImage.sprite = MinimalUIPlugin.SpriteSplitDialog;
    }
}
