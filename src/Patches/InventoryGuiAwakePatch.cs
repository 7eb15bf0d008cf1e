/*
 * Restyles the inventory screen once when InventoryGui wakes. Each active transform under it is
 * matched by name: a name holding the background or border text, or "repairsimple", but not
 * "res_", gets the AlphaElement colour and, if enabled, the JC or custom panel sprite, and its
 * Image goes into TransformBackgroundsPlayerInv. Any "blur" object is switched on. Afterwards the
 * info and crafting panels are moved and scaled, the container, weight and trophy backgrounds are
 * styled and kept in plugin fields, and the player background and grid shift left. A second patch
 * gives SkillsDialog.Awake the same treatment with skills sprites.
 */
using BepInEx.Bootstrap;
using HarmonyLib;
using MinimalUI.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace MinimalUI.Patches;


[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Awake))]
internal static class InventoryGuiAwakePatch
{
    /// <summary>
    /// Very low priority runs this postfix after higher-priority Awake postfixes, so anything they
    /// add under the InventoryGui is in place before the scan.
    /// </summary>
    [HarmonyPriority(Priority.VeryLow)]
    private static void Postfix(InventoryGui __instance)
    {
        // Player inventory
        Transform[] components = __instance.GetComponentsInChildren<Transform>();
        foreach (var comp in  components)
        {
            // A matching transform must carry an Image. Otherwise GetComponent gives null and the
            // property access throws, which ends the postfix, because this loop is outside the try
            // below.
            if (comp.NameContains(MinimalUIPlugin.BkgText) || comp.NameContains(MinimalUIPlugin.BorderText) || comp.NameContains("repairsimple"))
            {
                // A "res_" name skips the whole iteration, so that transform's blur check and its
                // descendant scan are skipped too.
                if (comp.NameContains("res_")) continue;
                comp.gameObject.GetComponent<Image>().color = MinimalUIPlugin.AlphaElement.Value;
                // The JC sprite is applied first and the custom sprite after it, so with both
                // settings on, CustomUI wins. The same order holds for every image below.
                if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled) comp.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.JCspritePlayerInvPanel;
                if (MinimalUIPlugin.CustomUI.Value.IsOn())
                    comp.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.SpritePlayerInvPanel;

                MinimalUIPlugin.TransformBackgroundsPlayerInv.Add(comp.gameObject.GetComponent<Image>());
            }
           
            if (comp.NameContains("blur")) comp.gameObject.SetActive(true);

            // GetComponentsInChildren includes the transform itself and all its descendants, and
            // the outer loop already visits each of them. So a nested image is restyled and added
            // to TransformBackgroundsPlayerInv once for itself in each loop, and once more under
            // each of its ancestors.
            Transform[] descendants = comp.GetComponentsInChildren<Transform>();
            foreach (var item in descendants)
            {
                if (item.NameContains(MinimalUIPlugin.BkgText) || item.NameContains(MinimalUIPlugin.BorderText) || item.NameContains("repairsimple"))
                {
                    if (item.NameContains("res_")) continue;
                    item.gameObject.GetComponent<Image>().color = MinimalUIPlugin.AlphaElement.Value;
                    if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled) item.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.JCspritePlayerInvPanel;
                    if (MinimalUIPlugin.CustomUI.Value.IsOn())
                        item.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.SpritePlayerInvPanel;

                    MinimalUIPlugin.TransformBackgroundsPlayerInv.Add(item.gameObject.GetComponent<Image>());
                }

                if (item.NameContains("blur")) item.gameObject.SetActive(true);
                
                // When kg.ValheimEnchantmentSystem is loaded, objects named "bg" in any case get
                // the same colour and sprite, but they are not added to the list.
                if (Chainloader.PluginInfos.ContainsKey("kg.ValheimEnchantmentSystem") && item.name.ToLower() == "bg")
                {
                    item.gameObject.GetComponent<Image>().color = MinimalUIPlugin.AlphaElement.Value;
                    if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled) item.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.JCspritePlayerInvPanel;
                    if (MinimalUIPlugin.CustomUI.Value.IsOn())
                        item.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.SpritePlayerInvPanel;
                }
            }
        }

        // After the loop, so the Armory image is styled and added once.
        if (Chainloader.PluginInfos.ContainsKey("kg_SortedCraft"))
        {
            // Find returns null when no SortedCraft Armory panel sits under the crafting panel,
            // and the check below then skips it.
            Transform bkg = __instance.m_crafting.transform.Find("kg_SortedCraftingUI(Clone)/Armory/bg");
            if (bkg != null)
            {
                Image bkgImage = bkg.gameObject.GetComponent<Image>();
                MinimalUIPlugin.TransformBackgroundsPlayerInv.Add(bkgImage);
                bkgImage.color = MinimalUIPlugin.AlphaElement.Value;
                if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled) bkgImage.sprite = MinimalUIPlugin.JCspritePlayerInvPanel;
                if (MinimalUIPlugin.CustomUI.Value.IsOn())
                    bkgImage.sprite = MinimalUIPlugin.SpritePlayerInvPanel;
            }
        }


        // Bkg and Darken move down 0.25 once. Scale is assigned rather than multiplied.
        __instance.m_infoPanel.Find("Bkg").GetComponent<RectTransform>().localPosition = new Vector2(__instance.m_infoPanel.Find("Bkg").localPosition.x, __instance.m_infoPanel.Find("Bkg").localPosition.y - 0.25f);
        // Example: an InfoPanelScale of 1 gives Bkg a scale of (1, 1.65, 1), while Darken below
        // gets (1, 1, 1) with a fixed height.
        __instance.m_infoPanel.Find("Bkg").GetComponent<RectTransform>().localScale = new Vector3(MinimalUIPlugin.InfoPanelScale.Value, MinimalUIPlugin.InfoPanelScale.Value + 0.65f, 1);

        // Assigning a Vector2 to localPosition sets z to 0.
        __instance.m_infoPanel.Find("Darken").GetComponent<RectTransform>().localPosition = new Vector2(__instance.m_infoPanel.Find("Darken").localPosition.x, __instance.m_infoPanel.Find("Darken").localPosition.y - 0.25f);
        __instance.m_infoPanel.Find("Darken").GetComponent<RectTransform>().localScale = new Vector3(MinimalUIPlugin.InfoPanelScale.Value, 1, 1);

        // The two panel Images are kept in plugin fields. Unlike the images above, only their
        // sprite is changed here, not their colour.
        MinimalUIPlugin.InfoPanelImage = __instance.m_infoPanel.Find("Bkg").gameObject.GetComponent<Image>();
        MinimalUIPlugin.CraftingPanelImage = __instance.m_crafting.transform.Find("Bkg").gameObject.GetComponent<Image>();

        if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
        {
            MinimalUIPlugin.InfoPanelImage.sprite = MinimalUIPlugin.JCspriteInfoPanel;
            MinimalUIPlugin.CraftingPanelImage.sprite = MinimalUIPlugin.JCspriteCraftingPanel;
        }

        if (MinimalUIPlugin.CustomUI.Value.IsOn())
        {
            MinimalUIPlugin.InfoPanelImage.sprite = MinimalUIPlugin.SpriteInfoPanel;
            MinimalUIPlugin.CraftingPanelImage.sprite = MinimalUIPlugin.SpriteCraftingPanel;
        }



        // A Find that misses returns null, and the following .gameObject throws. The catch logs it
        // and the rest of this block is skipped, but TogglePanelButtons below still runs.
        try
        {
            MinimalUIPlugin.ContainerBkgImage = InventoryGui.instance.gameObject.transform.Find("root/Container/Bkg").gameObject.GetComponent<Image>();
            MinimalUIPlugin.ContainerBkgImage.color = MinimalUIPlugin.AlphaElement.Value;
            if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled) MinimalUIPlugin.ContainerBkgImage.sprite = MinimalUIPlugin.JCspriteContainer;
            if (MinimalUIPlugin.CustomUI.Value.IsOn())
                MinimalUIPlugin.ContainerBkgImage.sprite = MinimalUIPlugin.SpriteContainer;
            
            GameObject containerWeightBkg = InventoryGui.instance.gameObject.transform.Find("root/Container/Weight/bkg").gameObject;
            MinimalUIPlugin.ContainerWeightBkgImage = containerWeightBkg.GetComponent<Image>();
            // Both fields refer to this one Image.
            MinimalUIPlugin.ContainerWeightBkgImage2 = containerWeightBkg.GetComponent<Image>();
            MinimalUIPlugin.ContainerWeightBkgImage2.color = MinimalUIPlugin.AlphaElement.Value;
            if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
            {
                MinimalUIPlugin.ContainerWeightBkgImage.sprite = MinimalUIPlugin.JCspritePlayerInvPanel;
                MinimalUIPlugin.ContainerWeightBkgImage2.sprite = MinimalUIPlugin.JCspritePlayerInvPanel;
            }

            if (MinimalUIPlugin.CustomUI.Value.IsOn())
            {
                MinimalUIPlugin.ContainerWeightBkgImage.sprite = MinimalUIPlugin.SpritePlayerInvPanel;
                MinimalUIPlugin.ContainerWeightBkgImage2.sprite = MinimalUIPlugin.SpritePlayerInvPanel;
            }
            
            InventoryGui.instance.gameObject.transform.Find("root/Trophies/blur").gameObject.SetActive(true);
            MinimalUIPlugin.TrophiesBkgImage = InventoryGui.instance.gameObject.transform.Find("root/Trophies/TrophiesFrame/border (1)").gameObject.GetComponent<Image>();
            MinimalUIPlugin.TrophiesBkgImage.color = MinimalUIPlugin.AlphaElement.Value;
            if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled)
            {
                MinimalUIPlugin.TrophiesBkgImage.sprite = MinimalUIPlugin.JCspriteTrophysPanel;
            }

            if (MinimalUIPlugin.CustomUI.Value.IsOn())
            {
                MinimalUIPlugin.TrophiesBkgImage.sprite = MinimalUIPlugin.SpriteTrophysPanel;
            }

            InventoryGui.instance.gameObject.transform.Find("root/SplitDialog/blur").gameObject.SetActive(true);

            InventoryGui.instance.gameObject.transform.Find("root/Skills/blur").gameObject.SetActive(true);

            GameObject gameBlur = InventoryGui.instance.gameObject.transform.Find("root/Texts/blur").gameObject;
            MinimalUIPlugin.GameBlur = gameBlur;
            // An alpha of 1 makes the Texts blur fully opaque black, and the object is kept in
            // GameBlur.
            gameBlur.GetComponent<Image>().color = new Color(0, 0, 0, 1);
            gameBlur.SetActive(true);


            Component playerBkg = __instance.m_player.Find("Bkg");
            Vector2 playerBkgPos = playerBkg.GetComponent<RectTransform>().anchoredPosition;
            // The player background and grid both move 10 units left, so their relative offset is
            // kept; an x of 0 becomes -10.
            playerBkgPos.x -= 10;
            playerBkg.GetComponent<RectTransform>().anchoredPosition = playerBkgPos;

            Component playerGrid = __instance.m_player.Find("PlayerGrid");
            Vector2 playerGridPos = playerGrid.GetComponent<RectTransform>().anchoredPosition;
            playerGridPos.x -= 10;
            playerGrid.GetComponent<RectTransform>().anchoredPosition = playerGridPos;
        }
        catch (System.Exception ex)
        {
            MinimalUIPlugin.MinimalUILogger.LogError("InventoryGUIAwake: " + ex);
        }

        // A "Create Panel Buttons" already On in the settings file takes effect here.
        InventoryGuiPatch.TogglePanelButtons(null, null);
    }
}

/// <summary>
/// Styles the skills dialog when it wakes. Bkg and border images get the AlphaElement colour and
/// the skills sprites and are added to TransformBackgroundsSpriteSkillsDialog, and blur objects are
/// switched on. The direct children of SkillsFrame's background get the split-dialog sprites and go
/// into that list.
/// </summary>
[HarmonyPatch(typeof(SkillsDialog), nameof(SkillsDialog.Awake))]
internal static class SkillsDialogAwakePatch
{
    private static void Postfix(SkillsDialog __instance)
    {
        Transform[] components = __instance.GetComponentsInChildren<Transform>();
        foreach (var comp in components)
        {
            // There are no "res_" or "repairsimple" cases here. A matched transform without an
            // Image throws and ends the postfix.
            if (comp.NameContains(MinimalUIPlugin.BkgText) || comp.NameContains(MinimalUIPlugin.BorderText))
            {
                comp.gameObject.GetComponent<Image>().color = MinimalUIPlugin.AlphaElement.Value;
                if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled) comp.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.JCspriteSkillsDialog;
                if (MinimalUIPlugin.CustomUI.Value.IsOn())
                    comp.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.SpriteSkillsDialog;
                MinimalUIPlugin.TransformBackgroundsSpriteSkillsDialog.Add(comp.gameObject.GetComponent<Image>());
            }

            if (comp.name.ToLower().Contains("blur"))
            {
                comp.gameObject.SetActive(true);
            }

            if (comp.NameContains("SkillsFrame"))
            {
                // Find looks only at direct children and needs the exact name. The foreach over
                // the found Transform walks its direct children, and a SkillsFrame without that
                // child throws here.
                foreach (Transform trackComp in comp.gameObject.transform.Find(MinimalUIPlugin.BkgText))
                {
                    trackComp.gameObject.GetComponent<Image>().color = MinimalUIPlugin.AlphaElement.Value;
                    if (MinimalUIPlugin.Jcui.Value.IsOn() && MinimalUIPlugin.JcInstalled) trackComp.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.JCspriteSplitDialog;
                    if (MinimalUIPlugin.CustomUI.Value.IsOn())
                        trackComp.gameObject.GetComponent<Image>().sprite = MinimalUIPlugin.SpriteSplitDialog;
                    MinimalUIPlugin.TransformBackgroundsSpriteSplitDialog.Add(trackComp.gameObject.GetComponent<Image>());
                }
            }
        }
    }
}
