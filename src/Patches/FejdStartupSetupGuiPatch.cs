/*
 * Restyles the main menu and start-game panels after FejdStartup.Start runs. Ten background Image
 * components are located by hierarchy path, stored in static fields on MinimalUIPlugin, tinted
 * with the AlphaElement colour, and then optionally given replacement sprites. The sprite branches
 * run in order, so when both the JC and custom options are enabled the custom sprites are assigned
 * last and remain.
 */
using HarmonyLib;
using UnityEngine.UI;

namespace MinimalUI.Patches;

/// <summary>
/// Harmony applies Postfix after FejdStartup.Start returns, so anything Start sets up is already in
/// place when the lookups run.
/// </summary>
[HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.Start))]
internal static class FejdStartupSetupGuiPatch
{
    static void Postfix(FejdStartup __instance)
    {
        // Transform.Find returns null when a path does not match, so a missing node makes the
        // following .gameObject access throw and leaves every later field unassigned for this
        // call.
        MinimalUIPlugin.BottomWindowBkgImage = __instance.gameObject.transform.Find("CharacterSelection/SelectCharacter/BottomWindow").gameObject.GetComponent<Image>();
        MinimalUIPlugin.RemoveCharacterDialogImage = __instance.gameObject.transform.Find("CharacterSelection/SelectCharacter/RemoveCharacterDialog/Dialog").gameObject.GetComponent<Image>();
        MinimalUIPlugin.NewCharacterBkgImage = __instance.gameObject.transform.Find("CharacterSelection/NewCharacterPanel/NamePanel/bkg").gameObject.GetComponent<Image>();
        MinimalUIPlugin.CustomizationPanelBkgImage = __instance.gameObject.transform.Find("CharacterSelection/NewCharacterPanel/CusomizationPanel/bkg").gameObject.GetComponent<Image>();
        // These two lookups start from the please-wait and manage-saves objects held by
        // FejdStartup rather than from its own transform, so their paths are relative to those
        // roots.
        MinimalUIPlugin.PleaseWaitPanelBkgImage = __instance.m_pleaseWait.gameObject.transform.Find("panel/bkg").gameObject.GetComponent<Image>();
        MinimalUIPlugin.ManageSavesMenuBkgImage = __instance.m_manageSavesMenu.transform.Find("Panel/bkg").gameObject.GetComponent<Image>();
        MinimalUIPlugin.StartGamePanelBkgImage = __instance.gameObject.transform.Find("StartGame/Panel/bkg").gameObject.GetComponent<Image>();
        MinimalUIPlugin.WorldModifiersBkgImage = __instance.gameObject.transform.Find("StartGame/StartGui_ServerOptions/panel/bkg").gameObject.GetComponent<Image>();
        MinimalUIPlugin.RemoveWorldDialogImage = __instance.gameObject.transform.Find("StartGame/RemoveWorldDialog/Dialog/bkg").gameObject.GetComponent<Image>();
        MinimalUIPlugin.NewWorldDialogImage = __instance.gameObject.transform.Find("StartGame/newWorld/panel/bkg").gameObject.GetComponent<Image>();

        // Every stored image gets the same AlphaElement colour whatever sprite it ends up with;
        // the tint is applied before any sprite swap and is not changed by it.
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

        // JC sprites apply only when the option is on and the JC flag reports it installed; five
        // JC sprites are shared across the ten images, e.g. the split-dialog sprite covers
        // customization, please-wait and manage-saves.
        if (MinimalUIPlugin.Jcui.Value == MinimalUIPlugin.YandereMode.Enable && MinimalUIPlugin.JcInstalled)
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
        // This branch checks only CustomUI, with no installation flag; its sprite pairing mirrors
        // the JC block above one for one.
        if (MinimalUIPlugin.CustomUI.Value == MinimalUIPlugin.YandereMode.Enable)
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
