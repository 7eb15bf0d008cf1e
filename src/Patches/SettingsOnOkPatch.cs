using HarmonyLib;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(Settings), nameof(Settings.OnOk))]
internal static class SettingsOnOkPatch
{
    /// <summary>
    /// Restores the dialog hidden when Settings opened in game; the activeSelf check avoids
    /// toggling it twice.
    /// </summary>
    static void Postfix(Settings __instance)
    {
        // Bring back the pause menu if the "OK" button is pressed on the Settings menu because the settings menu was opened from the pause menu.
        // a null player means we are in the main menu.
        if (Player.m_localPlayer != null && !Menu.m_instance.m_menuDialog.gameObject.activeSelf)
        {
            Menu.m_instance.m_menuDialog.gameObject.SetActive(true);
        }
    }
}
