using UnityEngine.UI;
using HarmonyLib;

namespace MinimalUI.Patches;

/// <summary>
/// Each text box is styled once when it wakes; the custom skin is assigned last, so it takes
/// priority.
/// </summary>
[HarmonyPatch(typeof(TextInput), nameof(TextInput.Awake))]
internal static class TextInputAwakePatch
{
    /*
     * Invoked when the game is starting up a text box.
     * This makes it so that the text box has a semi-transparent background.
     */
    static void Postfix(TextInput __instance)
    {
        Image background = __instance.m_panel.GetComponent<Image>();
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
