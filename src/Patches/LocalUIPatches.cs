/*
 * Harmony postfix patches restyle game UI panels right after the game creates or shows them. Most
 * patches find one or more background Images, set their color to the AlphaElement config value,
 * and then pick a sprite. The usual order is to assign the JC sprite when Jcui is on and
 * JcInstalled is true, then assign the plugin's own sprite when CustomUI is on. Because the
 * CustomUI assignment comes last, it wins when both conditions hold. Shared state lives in
 * MinimalUIPlugin: config entries, installed-mod flags, sprites, cached Image fields, and the
 * TransformBackgroundsSpriteSkillsDialog list that some patches add to. The settings patches hide
 * the in-game menu dialog while settings are open and show it again on OK or Back.
 */
using System;
using HarmonyLib;
using MinimalUI.Extensions;

using UnityEngine;
using UnityEngine.UI;


namespace MinimalUI.Patches
{
    /// <summary>
    /// Restyles the trader store window each time StoreGui.Show runs. The image lookups and sprite
    /// choice are delegated to Compatibility.
    /// </summary>
    [HarmonyPatch(typeof(StoreGui), nameof(StoreGui.Show))]
    static class StoreGuiShowPatch
    {
        /// <summary>
        /// HarmonyAfter makes this postfix run after any postfix registered under that Harmony ID,
        /// so the color and sprite set here are applied last.
        /// </summary>
        [HarmonyAfter("someauthor.mods.epicloot")]
        static void Postfix(StoreGui __instance)
        {
            Transform rootPanel = __instance.m_rootPanel.transform;
            // Both images are filled in inside Compatibility.
            Compatibility(rootPanel, null, null, __instance.m_trader.m_name);
        }

        /// <summary>
        /// The background and sellpanel arguments are always replaced inside this method. With
        /// BTInstalled, background is the root panel's own Image and sellpanel stays null, so every
        /// sell-panel step below is skipped. Otherwise both come from the named children "border
        /// (1)" and "SellPanel". If a named child is absent, Find returns null and the following
        /// .gameObject access throws.
        /// </summary>
        static void Compatibility(Transform rootPanel, Image background, Image sellpanel, string traderName)
        {
            if (MinimalUIPlugin.BTInstalled)
            {
                background = rootPanel.gameObject.GetComponent<Image>();
            }
            else
            {
                background = rootPanel.Find("border (1)").gameObject.GetComponent<Image>();
                sellpanel = rootPanel.Find("SellPanel").gameObject.GetComponent<Image>();
            }

            // Only for the trader whose name key is "$npc_haldor" when ELInstalled is true. The
            // early return exits the whole method, so on that path the background and sell panel
            // below are not restyled either.
            if (MinimalUIPlugin.ELInstalled && traderName == "$npc_haldor")
            {
                if (MinimalUIPlugin.ChangeELBackground.Value.IsOff() || MinimalUIPlugin.CustomUI.Value.IsOff()) { return; }

                // MerchantPanel is looked up as a sibling of the root panel, under its parent, not
                // as a child of it.
                Image storemerchant = rootPanel.transform.parent.Find("MerchantPanel").GetComponent<Image>();

                storemerchant.color = MinimalUIPlugin.AlphaElement.Value;
                if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled && MinimalUIPlugin.CustomUI.Value.IsOff())
                {
                    storemerchant.sprite = MinimalUIPlugin.JCspriteTrophysPanel;
                }
                else
                {
                    storemerchant.sprite = MinimalUIPlugin.SpriteTrophysPanel;
                }
            }


            // The background is always non-null here because both branches above assign it. The
            // sell panel can be null, so it is checked.
            background.color = MinimalUIPlugin.AlphaElement.Value;

            if (sellpanel != null)
            {
                sellpanel.color = MinimalUIPlugin.AlphaElement.Value;
            }

            // Unlike the other patches in this file, this is an if/else. With Jcui off and
            // CustomUI off, the else branch still assigns the plugin sprites. For example, Jcui
            // on, JcInstalled true and CustomUI on also falls to the else branch, because the
            // CustomUI-off test fails.
            if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled && MinimalUIPlugin.CustomUI.Value.IsOff())
            {
                background.sprite = MinimalUIPlugin.JCspriteVariantDialog;
                if (sellpanel != null) { sellpanel.sprite = MinimalUIPlugin.JCspritePlayerInvPanel; }
            }
            else
            {
                background.sprite = MinimalUIPlugin.SpriteVariantDialog;
                if (sellpanel != null) { sellpanel.sprite = MinimalUIPlugin.SpritePlayerInvPanel; }
            }
        }
    }

    /// <summary>
    /// Restyles the barber GUI background after ShowBarberGui. It works through the static
    /// m_barberInstance rather than __instance.
    /// </summary>
    [HarmonyPatch(typeof(PlayerCustomizaton), nameof(PlayerCustomizaton.ShowBarberGui))]
    static class PlayerCustomizatonShowBarberGuiPatch
    {
        static void Postfix(PlayerCustomizaton __instance)
        {
            // Unity's implicit bool conversion treats a destroyed object as false, so this skips
            // both a missing and a destroyed barber instance.
            if (!PlayerCustomizaton.m_barberInstance)
                return;

            PlayerCustomizaton.m_barberInstance.m_rootPanel.transform.Find("bkg").gameObject.GetComponent<Image>().color = MinimalUIPlugin.AlphaElement.Value;
            if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
            {
                PlayerCustomizaton.m_barberInstance.m_rootPanel.transform.Find("bkg").gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.JCspriteSkillsDialog;
            }
            // This runs after the JC assignment, so with both conditions true the final sprite is
            // SpriteSkillsDialog.
            if (MinimalUIPlugin.CustomUI.Value.IsOn())
            {
                PlayerCustomizaton.m_barberInstance.m_rootPanel.transform.Find("bkg").gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.SpriteSkillsDialog;
            }
        }
    }

    /// <summary>
    /// Runs on each OnEnable of a UnifiedPopup. It styles the static instance's popup parent, not
    /// necessarily __instance.
    /// </summary>
    [HarmonyPatch(typeof(UnifiedPopup), "OnEnable")]
    static class UnifiedPopupShowPatch
    {
        static void Postfix(UnifiedPopup __instance)
        {
            if (UnifiedPopup.instance != null && UnifiedPopup.instance.popupUIParent != null)
            {
                // Depth-first search takes the first descendant named "bkg". If there is none,
                // FindChild's result is dereferenced and throws.
                Image background = Utils.FindChild(UnifiedPopup.instance.popupUIParent.transform, "bkg", Utils.IterativeSearchType.DepthFirst).gameObject.GetComponent<Image>();
                background.color = MinimalUIPlugin.AlphaElement.Value;
                if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
                {
                    background.sprite = MinimalUIPlugin.JCspriteSkillsDialog;
                }
                if (MinimalUIPlugin.CustomUI.Value.IsOn())
                {
                    background.sprite = MinimalUIPlugin.SpriteSkillsDialog;
                }

            }
        }
    }

    /// <summary>
    /// When ZNet wakes, styles both the password dialog and the connecting dialog. Each uses the
    /// first depth-first descendant named "panel", and both use the server-select sprites.
    /// </summary>
    [HarmonyPatch(typeof(ZNet), nameof(ZNet.Awake))]
    static class ZNetAwakePatch
    {
        static void Postfix(ZNet __instance)
        {
            Image passwordbkg = Utils.FindChild(__instance.m_passwordDialog.transform, "panel", Utils.IterativeSearchType.DepthFirst).GetComponent<Image>();
            passwordbkg.color = MinimalUIPlugin.AlphaElement.Value;
            if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
            {
                passwordbkg.sprite = MinimalUIPlugin.JCspriteServerSelectPanel;
            }
            if (MinimalUIPlugin.CustomUI.Value.IsOn())
            {
                passwordbkg.sprite = MinimalUIPlugin.SpriteServerSelectPanel;
            }

            // Same color and sprite rules as the password dialog, applied independently to the
            // connecting dialog.
            Image connectingbkg = Utils.FindChild(__instance.m_connectingDialog.transform, "panel", Utils.IterativeSearchType.DepthFirst).GetComponent<Image>();
            connectingbkg.color = MinimalUIPlugin.AlphaElement.Value;
            if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
            {
                connectingbkg.sprite = MinimalUIPlugin.JCspriteServerSelectPanel;
            }
            if (MinimalUIPlugin.CustomUI.Value.IsOn())
            {
                connectingbkg.sprite = MinimalUIPlugin.SpriteServerSelectPanel;
            }
        }
    }

    /// <summary>
    /// After ShowConnectError, restyles the connection-failed panel's first descendant named
    /// "Image".
    /// </summary>
    [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.ShowConnectError))]
    static class FejdStartupShowConnectErrorPatch
    {
        static void Postfix(FejdStartup __instance)
        {
            // Skipped when the panel is inactive, so a call that leaves the panel hidden changes
            // nothing.
            if (__instance.m_connectionFailedPanel.activeSelf)
            {
                Image background = Utils.FindChild(__instance.m_connectionFailedPanel.transform, "Image", Utils.IterativeSearchType.DepthFirst).GetComponent<Image>();
                background.color = MinimalUIPlugin.AlphaElement.Value;
                if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
                {
                    background.sprite = MinimalUIPlugin.JCspriteServerSelectPanel;
                }
                if (MinimalUIPlugin.CustomUI.Value.IsOn())
                {
                    background.sprite = MinimalUIPlugin.SpriteServerSelectPanel;
                }
            }
        }
    }

    /// <summary>
    /// When the start menu starts, looks up ten background Images by fixed hierarchy paths and
    /// stores them in static MinimalUIPlugin fields. The references therefore stay reachable after
    /// this method returns. The path strings must match the hierarchy exactly as written, including
    /// "CusomizationPanel".
    /// </summary>
    [HarmonyPatch(typeof(FejdStartup), "Start")]
    static class FejdStartupSetupGuiPatch
    {
        static void Postfix(FejdStartup __instance)
        {
            MinimalUIPlugin.BottomWindowBkgImage = __instance.gameObject.transform.Find("CharacterSelection/SelectCharacter/BottomWindow").gameObject.GetComponent<Image>();
            MinimalUIPlugin.RemoveCharacterDialogImage = __instance.gameObject.transform.Find("CharacterSelection/SelectCharacter/RemoveCharacterDialog/Dialog").gameObject.GetComponent<Image>();
            MinimalUIPlugin.NewCharacterBkgImage = __instance.gameObject.transform.Find("CharacterSelection/NewCharacterPanel/NamePanel/bkg").gameObject.GetComponent<Image>();
            MinimalUIPlugin.CustomizationPanelBkgImage = __instance.gameObject.transform.Find("CharacterSelection/NewCharacterPanel/CusomizationPanel/bkg").GetComponent<Image>();
            // These two are resolved from the m_pleaseWait and m_manageSavesMenu objects rather
            // than from the FejdStartup root.
            MinimalUIPlugin.PleaseWaitPanelBkgImage = __instance.m_pleaseWait.gameObject.transform.Find("panel/bkg").GetComponent<Image>();
            MinimalUIPlugin.ManageSavesMenuBkgImage = __instance.m_manageSavesMenu.gameObject.transform.Find("Panel/bkg").GetComponent<Image>();
            MinimalUIPlugin.StartGamePanelBkgImage = __instance.gameObject.transform.Find("StartGame/Panel/bkg").gameObject.GetComponent<Image>();
            MinimalUIPlugin.WorldModifiersBkgImage = __instance.gameObject.transform.Find("StartGame/StartGui_ServerOptions/panel/bkg").gameObject.GetComponent<Image>();

            MinimalUIPlugin.RemoveWorldDialogImage = __instance.gameObject.transform.Find("StartGame/RemoveWorldDialog/Dialog/bkg").gameObject.GetComponent<Image>();
            MinimalUIPlugin.NewWorldDialogImage = __instance.gameObject.transform.Find("StartGame/newWorld/panel/bkg").gameObject.GetComponent<Image>();

            // Every cached Image gets the same AlphaElement color before any sprite is chosen.
            MinimalUIPlugin.BottomWindowBkgImage.color = MinimalUIPlugin.AlphaElement.Value;
            MinimalUIPlugin.RemoveCharacterDialogImage.color = MinimalUIPlugin.AlphaElement.Value;
            MinimalUIPlugin.NewCharacterBkgImage.color = MinimalUIPlugin.AlphaElement.Value;
            MinimalUIPlugin.CustomizationPanelBkgImage.color = MinimalUIPlugin.AlphaElement.Value;
            MinimalUIPlugin.PleaseWaitPanelBkgImage.color = MinimalUIPlugin.AlphaElement.Value;
            MinimalUIPlugin.ManageSavesMenuBkgImage.color = MinimalUIPlugin.AlphaElement.Value;
            MinimalUIPlugin.StartGamePanelBkgImage.color = MinimalUIPlugin.AlphaElement.Value;
            MinimalUIPlugin.WorldModifiersBkgImage.color = MinimalUIPlugin.AlphaElement.Value;
            MinimalUIPlugin.RemoveWorldDialogImage.color = MinimalUIPlugin.AlphaElement.Value;
            MinimalUIPlugin.NewWorldDialogImage.color = MinimalUIPlugin.AlphaElement.Value;

            // New-character and remove-character share one sprite, and customization, please-wait
            // and manage-saves share the split-dialog sprite. The two world dialogs use the
            // skills-dialog sprite.
            if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
            {
                MinimalUIPlugin.BottomWindowBkgImage.sprite = MinimalUIPlugin.JCspriteBottomWindowPanel;
                MinimalUIPlugin.RemoveCharacterDialogImage.sprite = MinimalUIPlugin.JCspriteRemoveCharacterDialog;
                MinimalUIPlugin.NewCharacterBkgImage.sprite = MinimalUIPlugin.JCspriteRemoveCharacterDialog;
                MinimalUIPlugin.CustomizationPanelBkgImage.sprite = MinimalUIPlugin.JCspriteSplitDialog;
                MinimalUIPlugin.PleaseWaitPanelBkgImage.sprite = MinimalUIPlugin.JCspriteSplitDialog;
                MinimalUIPlugin.ManageSavesMenuBkgImage.sprite = MinimalUIPlugin.JCspriteSplitDialog;
                MinimalUIPlugin.StartGamePanelBkgImage.sprite = MinimalUIPlugin.JCspriteServerSelectPanel;
                MinimalUIPlugin.WorldModifiersBkgImage.sprite = MinimalUIPlugin.JCspriteServerSelectPanel;

                MinimalUIPlugin.RemoveWorldDialogImage.sprite = MinimalUIPlugin.JCspriteSkillsDialog;
                MinimalUIPlugin.NewWorldDialogImage.sprite = MinimalUIPlugin.JCspriteSkillsDialog;
            }
            // This block repeats the same mapping with the plugin's own sprites. Being second, it
            // overrides the JC sprites when both conditions are true.
            if (MinimalUIPlugin.CustomUI.Value.IsOn())
            {
                MinimalUIPlugin.BottomWindowBkgImage.sprite = MinimalUIPlugin.SpriteBottomWindowPanel;
                MinimalUIPlugin.RemoveCharacterDialogImage.sprite = MinimalUIPlugin.SpriteRemoveCharacterDialog;
                MinimalUIPlugin.NewCharacterBkgImage.sprite = MinimalUIPlugin.SpriteRemoveCharacterDialog;
                MinimalUIPlugin.CustomizationPanelBkgImage.sprite = MinimalUIPlugin.SpriteSplitDialog;
                MinimalUIPlugin.PleaseWaitPanelBkgImage.sprite = MinimalUIPlugin.SpriteSplitDialog;
                MinimalUIPlugin.ManageSavesMenuBkgImage.sprite = MinimalUIPlugin.SpriteSplitDialog;
                MinimalUIPlugin.StartGamePanelBkgImage.sprite = MinimalUIPlugin.SpriteServerSelectPanel;
                MinimalUIPlugin.WorldModifiersBkgImage.sprite = MinimalUIPlugin.SpriteServerSelectPanel;
                MinimalUIPlugin.RemoveWorldDialogImage.sprite = MinimalUIPlugin.SpriteSkillsDialog;
                MinimalUIPlugin.NewWorldDialogImage.sprite = MinimalUIPlugin.SpriteSkillsDialog;
            }
        }
    }

    /// <summary>
    /// When Settings wakes, optionally adds a blur layer, restyles matching child panels, and hides
    /// the in-game menu dialog behind the settings screen.
    /// </summary>
    [HarmonyPatch(typeof(Settings), nameof(Settings.Awake))]
    static class SettingsAwakePatch
    {
        static void Postfix(Settings __instance)
        {
            // The Transform array is captured before the blur clone is created and parented, so
            // the clone and its children are not part of the loop below.
            Transform[] objects = __instance.GetComponentsInChildren<Transform>();

            if (MinimalUIPlugin.GameBlur != null)
            {
                // The clone's Image material is copied onto the settings root Image, which is then
                // made opaque black. The clone is then placed at the root's position and parented
                // under it.
                GameObject spawneffectblur = UnityEngine.Object.Instantiate(MinimalUIPlugin.GameBlur);
                Image spawneffectblurImage = spawneffectblur.GetComponent<Image>();
                __instance.GetComponent<Image>().material = spawneffectblurImage.material;
                __instance.GetComponent<Image>().color = new Color(0, 0, 0, 1);
                spawneffectblur.transform.position = __instance.transform.position;
                spawneffectblur.transform.SetParent(__instance.transform);
            }
            foreach (Transform t in objects)
            {
                // The match is a case-insensitive substring test, so "SettingsPanel" becomes
                // "settingspanel" and matches "panel". Every matching Transform needs an Image, or
                // GetComponent returns null and the color assignment throws. Each matched Image is
                // also added to TransformBackgroundsSpriteSkillsDialog.
                if (t.name.ToLower().Contains("panel") || t.name.ToLower().Contains("border (1)") || t.name.ToLower().Contains("repairsimple"))
                {
                    t.gameObject.GetComponent<Image>().color = MinimalUIPlugin.AlphaElement.Value;
                    if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
                    {
                        t.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.JCspriteSkillsDialog;
                    }
                    if (MinimalUIPlugin.CustomUI.Value.IsOn())
                    {
                        t.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.SpriteSkillsDialog;
                    }
                    MinimalUIPlugin.TransformBackgroundsSpriteSkillsDialog.Add(t.gameObject.GetComponent<Image>());
                }
                // Any Transform whose lowercase name contains "blur" is activated, whether or not
                // it matched the panel test.
                if (t.name.ToLower().Contains("blur"))
                {
                    t.gameObject.SetActive(true);
                }
            }
            // This applies only in game, when a local player exists and the menu dialog is
            // currently shown. Hiding the dialog leaves only the settings screen visible.
            // SettingsOnOkPatch and SettingsOnBackPatch reverse it.
            if (__instance.m_settingsPanel != null && Player.m_localPlayer != null && __instance && Menu.m_instance.m_menuDialog.gameObject.activeSelf)
            {
                Menu.m_instance.m_menuDialog.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// After OK, shows the menu dialog again when in game and it is hidden.
    /// </summary>
    [HarmonyPatch(typeof(Settings), nameof(Settings.OnOk))]
    static class SettingsOnOkPatch
    {
        static void Postfix(Settings __instance)
        {
            if (Player.m_localPlayer != null && !Menu.m_instance.m_menuDialog.gameObject.activeSelf)
            {
                Menu.m_instance.m_menuDialog.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// After Back, does the same restore as the OK patch, so either way out of settings brings the
    /// menu back.
    /// </summary>
    [HarmonyPatch(typeof(Settings), nameof(Settings.OnBack))]
    static class SettingsOnBackPatch
    {
        static void Postfix(Settings __instance)
        {
            if (Player.m_localPlayer != null && !Menu.m_instance.m_menuDialog.gameObject.activeSelf)
            {
                Menu.m_instance.m_menuDialog.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Styles the session player list's first "panel" descendant, and only outside single player.
    /// </summary>
    [HarmonyPatch(typeof(SessionPlayerList), nameof(SessionPlayerList.Awake))]
    static class SessionPlayerListAwakePatch
    {
        static void Postfix(SessionPlayerList __instance)
        {
            if (ZNet.IsSinglePlayer) { return; }
            // Any exception in the lookup or assignment is caught and ignored, so a missing
            // "panel" or Image leaves the list unstyled instead of failing Awake.
            try
            {
                Utils.FindChild(__instance.transform, "panel", Utils.IterativeSearchType.DepthFirst).gameObject.GetComponent<Image>().color = MinimalUIPlugin.AlphaElement.Value;
                if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
                {
                    Utils.FindChild(__instance.transform, "panel", Utils.IterativeSearchType.DepthFirst).gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.JCspriteTrophysPanel;
                }
                if (MinimalUIPlugin.CustomUI.Value.IsOn())
                {
                    Utils.FindChild(__instance.transform, "panel", Utils.IterativeSearchType.DepthFirst).gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.SpriteTrophysPanel;
                }
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// After OnLogout, styles the logout dialog's "dialog/border (1)" Image with the container
    /// sprites.
    /// </summary>
    [HarmonyPatch(typeof(Menu), nameof(Menu.OnLogout))]
    static class MenuOnLogoutPatch
    {
        static void Postfix(Menu __instance)
        {
            Image background = __instance.m_logoutDialog.gameObject.transform.Find("dialog/border (1)").GetComponent<Image>();
            background.color = MinimalUIPlugin.AlphaElement.Value;
            if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
            {
                background.sprite = MinimalUIPlugin.JCspriteContainer;
            }
            if (MinimalUIPlugin.CustomUI.Value.IsOn())
            {
                background.sprite = MinimalUIPlugin.SpriteContainer;
            }
        }
    }
    /// <summary>
    /// After OnQuit, applies the same container styling to the quit dialog's "dialog/border (1)"
    /// Image.
    /// </summary>
    [HarmonyPatch(typeof(Menu), nameof(Menu.OnQuit))]
    static class MenuOnQuitPatch
    {
        static void Postfix(Menu __instance)
        {
            Image background = __instance.m_quitDialog.gameObject.transform.Find("dialog/border (1)").GetComponent<Image>();
            background.color = MinimalUIPlugin.AlphaElement.Value;
            if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
            {
                background.sprite = MinimalUIPlugin.JCspriteContainer;
            }
            if (MinimalUIPlugin.CustomUI.Value.IsOn())
            {
                background.sprite = MinimalUIPlugin.SpriteContainer;
            }
        }
    }
    /// <summary>
    /// When a TextInput wakes, styles the Image on its m_panel with the container sprites.
    /// </summary>
    [HarmonyPatch(typeof(TextInput), nameof(TextInput.Awake))]
    static class TextInputAwakePatch
    {
        static void Postfix(TextInput __instance)
        {
            Image background = __instance.m_panel.GetComponent<Image>();
            background.color = MinimalUIPlugin.AlphaElement.Value;
            if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
            {
                background.sprite = MinimalUIPlugin.JCspriteContainer;
            }
            if (MinimalUIPlugin.CustomUI.Value.IsOn())
            {
                background.sprite = MinimalUIPlugin.SpriteContainer;
            }
        }
    }
    /// <summary>
    /// When ConnectPanel starts, registers its "Image/bkg" Image in
    /// TransformBackgroundsSpriteSkillsDialog and then applies the skills-dialog color and sprite
    /// rules to it.
    /// </summary>
    [HarmonyPatch(typeof(ConnectPanel), nameof(ConnectPanel.Start))]
    static class ConnectPanelStartPatch
    {
        static void Postfix(ConnectPanel __instance)
        {
            Image background = __instance.m_root.transform.Find("Image/bkg").GetComponent<Image>();
            MinimalUIPlugin.TransformBackgroundsSpriteSkillsDialog.Add(background);
            background.color = MinimalUIPlugin.AlphaElement.Value;
            if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
            {
                background.sprite = MinimalUIPlugin.JCspriteSkillsDialog;
            }
            if (MinimalUIPlugin.CustomUI.Value.IsOn())
            {
                background.sprite = MinimalUIPlugin.SpriteSkillsDialog;
            }
        }
    }
}
