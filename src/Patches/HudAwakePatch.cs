using UnityEngine;
using UnityEngine.UI;
using HarmonyLib;

namespace MinimalUI.Patches;

/// <summary>
/// Runs when the HUD wakes to cache build menu parts and apply skins before the bars are created.
/// </summary>
[HarmonyPatch(typeof(Hud), nameof(Hud.Awake))]
internal static class HudAwakePatch
{
    /*
     * Invoked when the HUD is loaded.
     * This patch saves references to objects to make it easier to access them later.
     */
    static void Postfix(Hud __instance)
    {
        MinimalUIPlugin.HudrootTransform = Hud.instance.m_rootObject.transform;
        MinimalUIPlugin.BuildSelectedTransform = Hud.instance.m_buildHud.transform.Find("SelectedInfo").GetComponent<RectTransform>();
        MinimalUIPlugin.BuildMenuPanelImage = Hud.instance.m_pieceSelectionWindow.transform.Find("Bkg2").GetComponent<Image>();
        if (MinimalUIPlugin.Jcui.Value == MinimalUIPlugin.YandereMode.Enable && MinimalUIPlugin.JcInstalled)
        {
            MinimalUIPlugin.BuildMenuPanelImage.sprite = MinimalUIPlugin.JCspriteBuildMenuPanel;
        }
        if (MinimalUIPlugin.CustomUI.Value == MinimalUIPlugin.YandereMode.Enable)
        {
            MinimalUIPlugin.BuildMenuPanelImage.sprite = MinimalUIPlugin.SpriteBuildMenuPanel;
            MinimalUIPlugin.BuildMenuPanelImage.color = MinimalUIPlugin.AlphaElement.Value;
        }
        // Set after both skin blocks so transparency applies whether or not a custom skin is on.
        MinimalUIPlugin.BuildMenuPanelImage.color = MinimalUIPlugin.AlphaElement.Value;
        CustomBars.Create();
    }
}
