/*
 * Styles the compendium's TextsDialog. Transforms named with the background or border text get the
 * AlphaElement colour and the JC or custom compendium sprite, with CustomUI applied last, and are
 * recorded in TransformBackgroundsCompendium.
 */
using HarmonyLib;
using MinimalUI.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace MinimalUI.Patches;

/// <summary>
/// Runs on each Setup, and each call appends the matched Images to TransformBackgroundsCompendium
/// again.
/// </summary>
[HarmonyPatch(typeof(TextsDialog), nameof(TextsDialog.Setup))]
internal static class TextsDialogSetupPatch
{
    private static void Postfix(TextsDialog __instance)
    {
        Transform[] components = __instance.GetComponentsInChildren<Transform>();
        foreach (var comp in  components)
        {
            // Only the object's name is lowercased before matching. A match without an Image
            // throws and ends the postfix.
            if (comp.name.ToLower().Contains(MinimalUIPlugin.BkgText) || comp.name.ToLower().Contains(MinimalUIPlugin.BorderText))
            {
                comp.gameObject.GetComponent<Image>().color = MinimalUIPlugin.AlphaElement.Value;
                if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled) comp.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.JCspriteCompendiumPanel;
                if (MinimalUIPlugin.CustomUI.Value.IsOn())
                    comp.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.SpriteCompendiumPanel;

                MinimalUIPlugin.TransformBackgroundsCompendium.Add(comp.gameObject.GetComponent<Image>());
            }

            // Blur objects here are recoloured with AlphaElement, not switched on. A name that
            // matches both tests goes through both blocks.
            if (comp.name.ToLower().Contains("blur"))
            {
                comp.gameObject.GetComponent<Image>().color = MinimalUIPlugin.AlphaElement.Value;
            }
        }
    }
}
