using UnityEngine.UI;
using HarmonyLib;

namespace MinimalUI.Patches;

/// <summary>
/// The dialog is restyled each time it opens; custom skin assignment comes last, so it wins over
/// the other skin.
/// </summary>
[HarmonyPatch(typeof(Menu), nameof(Menu.OnLogout))]
internal static class MenuOnLogoutPatch
{
    /*
     * Invoked when the user opens the Logout prompt.
     * This method gives the Logout window prompt a semi-transparent background.
     */
    static void Postfix(Menu __instance)
    {
        var background = __instance.m_logoutDialog.gameObject.transform.Find("dialog/border (1)").GetComponent<Image>();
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
