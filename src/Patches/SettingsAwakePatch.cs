using UnityEngine;
using UnityEngine.UI;
using HarmonyLib;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(Settings), nameof(Settings.Awake))]
internal static class SettingsAwakePatch
{
    /// <summary>
    /// Runs each time a Settings instance wakes, so every opening gets restyled and adds its images
    /// to the shared list again.
    /// </summary>
    static void Postfix(Settings __instance)
    {
        // Transforms are collected before the blur copy is parented, so the copy is not in the
        // loop.
        Transform[] transforms = __instance.GetComponentsInChildren<Transform>();
        // Copy the background blur effect to the Settings menu.
        if (MinimalUIPlugin.GameBlur != null)
        {
            // A copy is made so the shared blur object is never reparented away from its own
            // owner.
            GameObject NewHUDBlur = Object.Instantiate(MinimalUIPlugin.GameBlur);
            Image HUDBlurImage = NewHUDBlur.GetComponent<Image>();
            __instance.GetComponent<Image>().material = HUDBlurImage.material;
            __instance.GetComponent<Image>().color = new Color(0, 0, 0, 1f);
            NewHUDBlur.transform.position = __instance.transform.position;
            NewHUDBlur.transform.SetParent(__instance.transform);
        }

        foreach (var v in transforms)
        {
            // Give all of the panels in the Settings menu transparent backgrounds.
            if (v.name.ToLower().Contains("panel") || v.name.ToLower().Contains("border (1)") || v.name.ToLower().Contains("repairsimple"))
            {
                // Every matched name must carry an Image, or GetComponent returns null and setting
                // color throws.
                v.gameObject.GetComponent<UnityEngine.UI.Image>().color = MinimalUIPlugin.AlphaElement.Value;
                if (MinimalUIPlugin.Jcui.Value == MinimalUIPlugin.YandereMode.Enable && MinimalUIPlugin.JcInstalled)
                    v.gameObject.GetComponent<UnityEngine.UI.Image>().sprite = MinimalUIPlugin.JCspriteSkillsDialog;
                if (MinimalUIPlugin.CustomUI.Value == MinimalUIPlugin.YandereMode.Enable)
                    v.gameObject.GetComponent<UnityEngine.UI.Image>().sprite = MinimalUIPlugin.SpriteSkillsDialog;
                // Kept so the backgrounds can be reskinned later without searching again.
                MinimalUIPlugin.TransformBackgroundsSpriteSkillsDialog.Add(v.gameObject.GetComponent<UnityEngine.UI.Image>());
            }
            if (v.name.ToLower().Contains("blur"))
            {
                v.gameObject.SetActive(true);
            }
        }
        // Maintain the pause menu's visibility if the Settings menu is opened in the pause menu.
        // a null player means we are in the main menu.
        if (__instance.m_settingsPanel != null && Player.m_localPlayer != null && __instance && Menu.m_instance.m_menuDialog.gameObject.activeSelf)
        {
            // Hiding the pause dialog here means OnOk or OnBack must show it again.
            Menu.m_instance.m_menuDialog.gameObject.SetActive(false);
        }
    }
}
