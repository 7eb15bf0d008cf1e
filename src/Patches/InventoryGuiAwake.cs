/*
 * Harmony postfixes restyle inventory, skills, texts, split, variant and store panels after the
 * game's own setup methods run. Most find Image components by case-insensitive name matches or
 * fixed paths, then set AlphaElement's color and swap the sprite. The Jc sprite is set first when
 * Jcui is On and JcInstalled is true, and the custom sprite when CustomUI is On; in the variant
 * and store patches the custom sprite wins when both apply. Found images go into shared static
 * lists and fields of MinimalUIPlugin, and blur overlays are switched on. The Update postfix only
 * caches equipment background images once they exist.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using static MinimalUI.MinimalUIPlugin;
using Toggle = MinimalUI.MinimalUIPlugin.Toggle;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Awake))]
internal static class InventoryGuiAwakePatch
{
    /// <summary>
    /// Runs after InventoryGui.Awake: restyles every matching background under the GUI, then
    /// adjusts the info, crafting, container, trophies and player panels.
    /// </summary>
    private static void Postfix(InventoryGui __instance)
    {
        // GetComponentsInChildren includes the root transform itself as well as all descendants,
        // including inactive ones only if Unity's default is overridden, which it is not here.
        foreach (Transform comp in __instance.GetComponentsInChildren<Transform>())
        {
            // Names are lowered before matching, so "Bkg", "bkg" and "BKG" all match when BkgText
            // is lowercase.
            if (comp.name.ToLower().Contains(BkgText) || comp.name.ToLower().Contains(BorderText) ||
                comp.name.ToLower().Contains("repairsimple"))
            {
                // Names containing "res_" are skipped even when they also contain a background or
                // border name.
                if (!comp.name.ToLower().Contains("res_"))
                {
                    comp.gameObject.GetComponent<Image>().color = AlphaElement.Value;

                    // Order matters: when both toggles are On, the Jc sprite set here is replaced
                    // by the custom sprite two steps later.
                    if (Jcui.Value == Toggle.On && JcInstalled)
                    {
                        comp.gameObject.GetComponent<Image>().sprite = JCspritePlayerInvPanel;
                    }

                    if (CustomUI.Value == Toggle.On)
                    {
                        comp.gameObject.GetComponent<Image>().sprite = SpritePlayerInvPanel;
                    }

                    // Records the image in the shared player-inventory list so other code can
                    // restyle it later.
                    TransformBackgroundsPlayerInv.Add(comp.gameObject.GetComponent<Image>());
                }
            }

            // Any transform whose name contains "blur" is forced active, whether or not it matched
            // as a background.
            if (comp.name.ToLower().Contains("blur"))
            {
                comp.gameObject.SetActive(true);
            }

            // Repeats the same matching over the current transform's own subtree.
            foreach (Transform item in comp.GetComponentsInChildren<Transform>())
            {
                if (item.name.ToLower().Contains(BkgText) || item.name.ToLower().Contains(BorderText) ||
                    item.name.ToLower().Contains("repairsimple"))
                {
                    if (!item.name.ToLower().Contains("res_"))
                    {
                        item.gameObject.GetComponent<Image>().color = AlphaElement.Value;

                        if (Jcui.Value == Toggle.On && JcInstalled)
                        {
                            item.gameObject.GetComponent<Image>().sprite = JCspritePlayerInvPanel;
                        }

                        if (CustomUI.Value == Toggle.On)
                        {
                            item.gameObject.GetComponent<Image>().sprite = SpritePlayerInvPanel;
                        }

                        TransformBackgroundsPlayerInv.Add(item.gameObject.GetComponent<Image>());
                    }
                }

                if (item.name.ToLower().Contains("blur"))
                {
                    item.gameObject.SetActive(true);
                }
            }
        }

        // Moves the info panel background down by 0.25 local units, keeping x unchanged.
        __instance.m_infoPanel.Find("Bkg")
                .GetComponent<RectTransform>().localPosition =
            new Vector2(
                __instance.m_infoPanel.Find("Bkg").localPosition.x,
                __instance.m_infoPanel.Find("Bkg").localPosition.y - 0.25f);
        // The y scale is enlarged beyond the x scale: with InfoPanelScale 1 the result is (1,
        // 1.65, 1).
        __instance.m_infoPanel.Find("Bkg")
            .GetComponent<RectTransform>().localScale = new Vector3(InfoPanelScale.Value, InfoPanelScale.Value + 0.65f, 1f);

        // Darken gets the same downward shift as Bkg but only its x scale changes, so with
        // InfoPanelScale 0.9 it becomes (0.9, 1, 1).
        __instance.m_infoPanel.Find("Darken").GetComponent<RectTransform>()
                .localPosition =
            new Vector2(
                __instance.m_infoPanel.Find("Darken").localPosition.x,
                __instance.m_infoPanel.Find("Darken").localPosition.y - 0.25f);
        __instance.m_infoPanel.Find("Darken")
            .GetComponent<RectTransform>().localScale = new Vector3(InfoPanelScale.Value, 1f, 1f);

        // Cached in shared fields so later code can reach these images without another lookup.
        InfoPanelImage = __instance.m_infoPanel.Find("Bkg").gameObject.GetComponent<Image>();
        CraftingPanelImage = __instance.m_crafting.Find("Bkg").gameObject.GetComponent<Image>();

        if (Jcui.Value == Toggle.On && JcInstalled)
        {
            InfoPanelImage.sprite = JCspriteInfoPanel;
            CraftingPanelImage.sprite = JCspriteCraftingPanel;
        }

        if (CustomUI.Value == Toggle.On)
        {
            InfoPanelImage.sprite = SpriteInfoPanel;
            CraftingPanelImage.sprite = SpriteCraftingPanel;
        }

        // Every step below uses fixed hierarchy paths; if one is missing, Find returns null, the
        // exception is logged, and the remaining steps are skipped.
        try
        {
            ContainerBkgImage = InventoryGui.instance.gameObject.transform.Find("root/Container/Bkg").gameObject
                .gameObject.GetComponent<Image>();
            ContainerBkgImage.color = AlphaElement.Value;

            if (Jcui.Value == Toggle.On && JcInstalled)
            {
                ContainerBkgImage.sprite = JCspriteContainer;
            }

            if (CustomUI.Value == Toggle.On)
            {
                ContainerBkgImage.sprite = SpriteContainer;
            }

            GameObject weightBkgObj = InventoryGui.instance.gameObject.transform.Find("root/Container/Weight/bkg").gameObject;
            // Both fields hold the same Image, so the color and sprites set through either apply
            // to one component.
            ContainerWeightBkgImage = weightBkgObj.GetComponent<Image>();
            ContainerWeightBkgImage2 = weightBkgObj.GetComponent<Image>();
            ContainerWeightBkgImage2.color = AlphaElement.Value;

            if (Jcui.Value == Toggle.On && JcInstalled)
            {
                ContainerWeightBkgImage.sprite = JCspritePlayerInvPanel;
                ContainerWeightBkgImage2.sprite = JCspritePlayerInvPanel;
            }

            if (CustomUI.Value == Toggle.On)
            {
                ContainerWeightBkgImage.sprite = SpritePlayerInvPanel;
                ContainerWeightBkgImage2.sprite = SpritePlayerInvPanel;
            }
            
            // Forces the trophies blur overlay on.
            InventoryGui.instance.gameObject.transform.Find("root/Trophies/blur").gameObject
                .SetActive(true);

            // The trophies frame is found by its exact child name "border (1)".
            TrophiesBkgImage = InventoryGui.instance.gameObject.transform
                .Find("root/Trophies/TrophiesFrame/border (1)").gameObject.GetComponent<Image>();
            TrophiesBkgImage.color = AlphaElement.Value;

            if (Jcui.Value == Toggle.On && JcInstalled)
            {
                TrophiesBkgImage.sprite = JCspriteTrophysPanel;
            }

            if (CustomUI.Value == Toggle.On)
            {
                TrophiesBkgImage.sprite = SpriteTrophysPanel;
            }

            // Split dialog and skills blur overlays are forced on as well.
            InventoryGui.instance.gameObject.transform.Find("root/SplitDialog/blur")
                .gameObject.SetActive(true);
            InventoryGui.instance.gameObject.transform.Find("root/Skills/blur")
                .gameObject.SetActive(true);

            // The texts blur is kept in GameBlur and made opaque black before being shown.
            var gameBlur = InventoryGui.instance.gameObject.transform.Find("root/Texts/blur").gameObject;
            GameBlur = gameBlur;
            gameBlur.GetComponent<Image>().color = new Color(0f, 0f, 0f, 1f);
            gameBlur.SetActive(true);

            // Shifts the player background 10 units left in anchored position.
            var playerBkg = __instance.m_player.Find("Bkg");
            var playerBkgRect = playerBkg.GetComponent<RectTransform>();
            var playerBkgPos = playerBkgRect.anchoredPosition;
            playerBkgPos.x -= 10;
            playerBkgRect.anchoredPosition = playerBkgPos;

            // The player grid moves by the same 10 units so it stays aligned with its background.
            var playerGrid = __instance.m_player.Find("PlayerGrid");
            var playerGridRect = playerGrid.GetComponent<RectTransform>();
            var playerGridPos = playerGridRect.anchoredPosition;
            playerGridPos.x -= 10;
            playerGridRect.anchoredPosition = playerGridPos;
        }
        catch (Exception e)
        {
            // Logs the whole exception, including its stack trace, with a prefix naming this
            // patch.
            MinimalUILogger.LogError($"InventoryGUIAwake: {e}");
        }
    }
}

[HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Awake))]
internal static class SkillsDialogAwakePatch
{
    /// <summary>
    /// Runs after SkillsDialog.Awake and restyles its backgrounds and borders the same way as the
    /// inventory, but with skills-dialog sprites and no "res_" exclusion.
    /// </summary>
    private static void Postfix(SkillsDialog __instance)
    {
        foreach (Transform t in __instance.GetComponentsInChildren<Transform>())
        {
            if (t.name.ToLower().Contains(BkgText) || t.name.ToLower().Contains(BorderText))
            {
                t.gameObject.GetComponent<Image>().color = AlphaElement.Value;

                if (Jcui.Value == Toggle.On && JcInstalled)
                {
                    t.gameObject.GetComponent<Image>().sprite = JCspriteSkillsDialog;
                }

                if (CustomUI.Value == Toggle.On)
                {
                    t.gameObject.GetComponent<Image>().sprite = SpriteSkillsDialog;
                }

                TransformBackgroundsSpriteSkillsDialog.Add(t.gameObject.GetComponent<Image>());
            }

            if (t.name.ToLower().Contains("blur"))
            {
                t.gameObject.SetActive(true);
            }

            // This check is case-sensitive, unlike the lowered matches above.
            if (t.name.Contains("SkillsFrame"))
            {
                // Find looks only at direct children named exactly BkgText, and foreach over a
                // Transform walks that child's direct children.
                foreach (Transform child in t.gameObject.transform.Find(BkgText))
                {
                    child.gameObject.GetComponent<Image>().color = AlphaElement.Value;

                    if (Jcui.Value == Toggle.On && JcInstalled)
                    {
                        child.gameObject.GetComponent<Image>().sprite = JCspriteSplitDialog;
                    }

                    if (CustomUI.Value == Toggle.On)
                    {
                        child.gameObject.GetComponent<Image>().sprite = SpriteSplitDialog;
                    }

                    // These images use split-dialog sprites and are recorded in the split-dialog
                    // list, not the skills list.
                    TransformBackgroundsSpriteSplitDialog.Add(child.gameObject.GetComponent<Image>());
                }
            }
        }
    }
}

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
internal static class InventoryGui_Update_Patch
{
    private static void Postfix(InventoryGui __instance)
    {
        // Once both are found, this returns straight away, so the lookups below stop running on
        // later frames. Until then they repeat every frame, because the equipment panels may not
        // exist yet.
        if (EaqBkg != null && RandysEaqHotbarBkg != null) return;

        // A Unity Transform converts to false when null, so this checks that the child exists.
        if (__instance.m_player.Find("EquipmentBkg"))
        {
            EaqBkg = __instance.m_player.Find("EquipmentBkg").gameObject.GetComponent<Image>();
        }
        
        // When both layouts exist, this later lookup overwrites the EquipmentBkg image found
        // above.
        if (__instance.m_player.Find("EAQS/EquipmentSlotGrid/EquipmentSlotGridBkg"))
        {
            EaqBkg = __instance.m_player.Find("EAQS/EquipmentSlotGrid/EquipmentSlotGridBkg").gameObject.GetComponent<Image>();
        }

        // Once the hotbar image is cached, only the equipment image is still looked up on later
        // frames.
        if (RandysEaqHotbarBkg != null) return;

        if (__instance.m_player.Find("EAQS/QuickSlotGrid/QuickSlotGridBkg"))
        {
            RandysEaqHotbarBkg = __instance.m_player.Find("EAQS/QuickSlotGrid/QuickSlotGridBkg").gameObject.GetComponent<Image>();
        }
    }
}

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
internal static class InventoryGuiShowPatch
{
    /// <summary>
    /// Runs after InventoryGui.Show; container is null when the inventory opens without a
    /// container.
    /// </summary>
    private static void Postfix(InventoryGui __instance, Container container)
    {
        // With AlwaysOpen Off the crafting panel is always hidden, and the player panel shows only
        // while a container is open.
        if (AlwaysOpen.Value == Toggle.Off)
        {
            __instance.m_crafting.gameObject.SetActive(value: false);

            if (container == null)
            {
                __instance.m_player.gameObject.SetActive(value: false);
            }
            else if (!__instance.m_player.gameObject.activeSelf)
            {
                __instance.m_player.gameObject.SetActive(value: true);
            }
        }
        else
        {
            __instance.m_crafting.gameObject.SetActive(value: true);
            __instance.m_player.gameObject.SetActive(value: true);
        }

        // The rest only restyles container elements, so it needs a container.
        if (container == null) return;

        // Same name rules as in Awake, applied to the container's own hierarchy each time it is
        // shown.
        foreach (Transform t in container.GetComponentsInChildren<Transform>())
        {
            if (t.name.ToLower().Contains(BkgText) || t.name.ToLower().Contains(BorderText) ||
                t.name.ToLower().Contains("repairsimple"))
            {
                if (!t.name.ToLower().Contains("res_"))
                {
                    t.gameObject.GetComponent<Image>().color = AlphaElement.Value;

                    if (Jcui.Value == Toggle.On && JcInstalled)
                    {
                        t.gameObject.GetComponent<Image>().sprite = JCspritePlayerInvPanel;
                    }

                    if (CustomUI.Value == Toggle.On)
                    {
                        t.gameObject.GetComponent<Image>().sprite = SpritePlayerInvPanel;
                    }

                    // Show runs on every opening, so the Contains check stops the same image being
                    // recorded again.
                    if (!TransformBackgroundsPlayerInv.Contains(t.gameObject.GetComponent<Image>()))
                        TransformBackgroundsPlayerInv.Add(t.gameObject.GetComponent<Image>());
                }
            }

            if (t.name.ToLower().Contains("blur"))
            {
                t.gameObject.SetActive(true);
            }
        }
    }
}

[HarmonyPatch(typeof(TextsDialog), nameof(TextsDialog.Setup))]
internal static class TextsDialogSetupPatch
{
    /// <summary>
    /// Runs after TextsDialog.Setup and restyles compendium backgrounds and borders with the
    /// compendium sprites.
    /// </summary>
    private static void Postfix(TextsDialog __instance)
    {
        foreach (Transform t in __instance.GetComponentsInChildren<Transform>())
        {
            if (t.name.ToLower().Contains(BkgText) || t.name.ToLower().Contains(BorderText))
            {
                t.gameObject.GetComponent<Image>().color = AlphaElement.Value;

                if (Jcui.Value == Toggle.On && JcInstalled)
                {
                    t.gameObject.GetComponent<Image>().sprite = JCspriteCompendiumPanel;
                }

                if (CustomUI.Value == Toggle.On)
                {
                    t.gameObject.GetComponent<Image>().sprite = SpriteCompendiumPanel;
                }

                TransformBackgroundsCompendium.Add(t.gameObject.GetComponent<Image>());
            }

            // Here blur elements are tinted with AlphaElement's color rather than activated.
            if (t.name.ToLower().Contains("blur"))
            {
                t.gameObject.GetComponent<Image>().color = AlphaElement.Value;
            }
        }
    }
}

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.ShowSplitDialog))]
internal static class InventoryGuiShowSplitDialogPatch
{
    private static void Postfix(InventoryGui __instance)
    {
        // Looked up again on every opening, replacing the cached SplitDialogPanelImage each time.
        SplitDialogPanelImage = __instance.m_splitPanel.Find("win_bkg").Find("border (1)")
            .GetComponent<Image>();
        SplitDialogPanelImage.color = AlphaElement.Value;

        if (Jcui.Value == Toggle.On && JcInstalled)
        {
            SplitDialogPanelImage.sprite = JCspriteSplitDialog;
        }

        if (CustomUI.Value == Toggle.On)
        {
            SplitDialogPanelImage.sprite = SpriteSplitDialog;
        }
    }
}

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnShowVariantSelection))]
internal static class InventoryGuiOnShowVariantSelectionPatch
{
    private static void Postfix(InventoryGui __instance)
    {
        // Activates the variant dialog's blur and tints its frame border.
        var parent = __instance.m_variantDialog.transform;
        parent.Find("blur").gameObject.SetActive(true);
        var image = parent.Find("VariantFrame").Find("border (1)").gameObject.GetComponent<Image>();
        image.color = AlphaElement.Value;

        // The Jcui sprite is used only when CustomUI is off.
        if (Jcui.Value == Toggle.On && JcInstalled && CustomUI.Value == Toggle.Off)
        {
            image.sprite = JCspriteVariantDialog;
        }
        else if (CustomUI.Value == Toggle.On)
        {
            image.sprite = SpriteVariantDialog;
        }
    }
}

[HarmonyPatch(typeof(StoreGui), nameof(StoreGui.Show))]
internal static class StoreGuiShowPatch
{
    /// <summary>
    /// Orders this postfix after patches registered under the given Harmony ID.
    /// </summary>
    [HarmonyAfter("randyknapp.mods.epicloot")]
    private static void Postfix(StoreGui __instance)
    {
        Transform __instance_m_rootPanel = __instance.m_rootPanel.transform;

        Image? img0 = null;
        Image? img1 = null;

        // Both images start as null and are filled inside Compatibility from the root panel.
        Compatibility(__instance_m_rootPanel, img0, img1);
    }

    private static void Compatibility(Transform rootPanel, Image background, Image sellpanel)
    {
        // With BTInstalled the root panel's own Image is the background and sellpanel stays null,
        // so the sell-panel steps below do nothing.
        if (BTInstalled)
        {
            background = rootPanel.gameObject.GetComponent<Image>();
        }
        else
        {
            background = rootPanel.Find("border (1)").gameObject.GetComponent<Image>();
            sellpanel = rootPanel.Find("SellPanel").gameObject.GetComponent<Image>();
        }

        // The MerchantPanel is a sibling of the root panel, found through its parent.
        if (ELInstalled)
        {
            Image _ = rootPanel.transform.parent.Find("MerchantPanel").GetComponent<Image>();
            _.color = AlphaElement.Value;

            if (Jcui.Value == Toggle.On && JcInstalled && CustomUI.Value == Toggle.Off)
            {
                _.sprite = JCspriteTrophysPanel;
            }
            else
            {
                // This else branch sets the custom sprite whenever the Jc condition fails, even
                // when CustomUI is Off.
                _.sprite = SpriteTrophysPanel;
            }
        }

        background.color = AlphaElement.Value;

        // Tinted only when the non-BT path found a SellPanel image.
        if (sellpanel != null)
        {
            sellpanel.color = AlphaElement.Value;
        }

        // Same rule as the merchant panel: the Jc sprites apply only with CustomUI Off, otherwise
        // the custom sprites are used.
        if (Jcui.Value == Toggle.On && JcInstalled && CustomUI.Value == Toggle.Off)
        {
            background.sprite = JCspriteVariantDialog;

            if (sellpanel != null)
                sellpanel.sprite = JCspritePlayerInvPanel;
        }
        else
        {
            background.sprite = SpriteVariantDialog;

            if (sellpanel != null)
                sellpanel.sprite = SpritePlayerInvPanel;
        }
    }
}
