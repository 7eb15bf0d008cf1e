using HarmonyLib;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(Settings), nameof(Settings.OnBack))]
internal static class SettingsOnBackPatch
{
    /// <summary>
    /// Same restore as the OK path, so leaving with Escape also brings the pause menu back.
    /// </summary>
    static void Postfix(Settings __instance)
    {
        // Bring back the pause menu if the "Escape" button is pressed to return from the Settings menu because the settings menu was opened from the pause menu.
        // a null player means we are in the main menu.
        if (Player.m_localPlayer != null && !Menu.m_instance.m_menuDialog.gameObject.activeSelf)
        {
            Menu.m_instance.m_menuDialog.gameObject.SetActive(true);
        }
    }
}
