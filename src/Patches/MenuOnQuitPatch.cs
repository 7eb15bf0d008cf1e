using UnityEngine.UI;
using HarmonyLib;

namespace MinimalUI.Patches;

/// <summary>
/// Same styling as the logout prompt; the "dialog/border (1)" path must exist or GetComponent
/// throws.
/// </summary>
[HarmonyPatch(typeof(Menu), nameof(Menu.OnQuit))]
internal static class MenuOnQuitPatch
{
    /*
     * Invoked when the user opens the Exit prompt.
     * This method gives the Exit window prompt a semi-transparent background.
     */
    static void Postfix(Menu __instance)
    {
        var background = __instance.m_quitDialog.gameObject.transform.Find("dialog/border (1)").GetComponent<Image>();
        background.color = MinimalUIPlugin.AlphaElement.Value;
        if (MinimalUIPlugin.Jcui.Value == MinimalUIPlugin.YandereMode.Enable && MinimalUIPlugin.JcInstalled)
        {
            background.sprite = MinimalUIPlugin.JCspriteContainer;
        }
        if (MinimalUIPlugin.CustomUI.Value == MinimalUIPlugin.YandereMode.Enable)
        {
            background.sprite = MinimalUIPlugin.SpriteContainer;
        }
    }
}
