using UnityEngine;
using UnityEngine.UI;
using HarmonyLib;
using MinimalUI.UI;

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
        if (MinimalUIPlugin.Jcui.Value == MinimalUIPlugin.Toggle.On && MinimalUIPlugin.JcInstalled)
        {
            MinimalUIPlugin.BuildMenuPanelImage.sprite = MinimalUIPlugin.JCspriteBuildMenuPanel;
        }
        if (MinimalUIPlugin.CustomUI.Value == MinimalUIPlugin.Toggle.On)
        {
            MinimalUIPlugin.BuildMenuPanelImage.sprite = MinimalUIPlugin.SpriteBuildMenuPanel;
            MinimalUIPlugin.BuildMenuPanelImage.color = MinimalUIPlugin.AlphaElement.Value;
        }
        // Set after both skin blocks so transparency applies whether or not a custom skin is on.
        MinimalUIPlugin.BuildMenuPanelImage.color = MinimalUIPlugin.AlphaElement.Value;

        // The edit mode grid over the whole screen, hidden until the grid key shows it. Its lines are
        // white, so the image colour gives their colour; it takes no mouse hits.
        Texture2D gridTexture = UIUtil.CreateGridTexture(Screen.width, Screen.height, Constants.GridCellSize, Color.white, Color.clear);
        MinimalUIPlugin.GridImageGO = new GameObject("MUI_Grid", typeof(RectTransform));
        MinimalUIPlugin.GridImageGO.transform.SetParent(MinimalUIPlugin.HudrootTransform, false);
        RectTransform gridRect = MinimalUIPlugin.GridImageGO.GetComponent<RectTransform>();
        gridRect.anchorMin = Vector2.zero;
        gridRect.anchorMax = Vector2.one;
        gridRect.sizeDelta = Vector2.zero;
        MinimalUIPlugin.GridImage = MinimalUIPlugin.GridImageGO.AddComponent<Image>();
        MinimalUIPlugin.GridImage.sprite = Sprite.Create(gridTexture, new Rect(0, 0, gridTexture.width, gridTexture.height), Vector2.zero);
        MinimalUIPlugin.GridImage.color = MinimalUIPlugin.GridImageColor.Value;
        MinimalUIPlugin.GridImage.raycastTarget = false;
        MinimalUIPlugin.GridImageGO.SetActive(false);

        CustomBars.Create();
    }
}
