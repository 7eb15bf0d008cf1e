using System;
using MinimalUI.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MinimalUI.Patches;

internal static class InventoryGuiPatch
{
    private const string CraftingButtonName = "MUI_CraftingButton";
    private const string InventoryButtonName = "MUI_InventoryButton";

    /// <summary>
    /// With "Create Panel Buttons" On, puts a crafting and an inventory toggle button on the info
    /// panel, below its own buttons; Off removes them. Runs on the setting's change and when the
    /// inventory wakes; nothing happens before the inventory exists.
    /// </summary>
    internal static void TogglePanelButtons(object sender, EventArgs e)
    {
        if (InventoryGui.instance == null) return;
        Transform infoPanel = InventoryGui.instance.m_infoPanel;

        foreach (string name in new[] { CraftingButtonName, InventoryButtonName })
        {
            Transform button = infoPanel.Find(name);
            if (button != null) Object.Destroy(button.gameObject);
        }

        if (MinimalUIPlugin.CreatePanelButtons.Value.IsOff()) return;
        AddButton(infoPanel, CraftingButtonName, MinimalUIPlugin.CraftingSprite, InventoryGui.instance.m_crafting.gameObject, 1);
        AddButton(infoPanel, InventoryButtonName, MinimalUIPlugin.InventorySprite, InventoryGui.instance.m_player.gameObject, 2);
    }

    /// <summary>
    /// Copies the panel's own Texts button, `slot` button heights below it, with the given icon and a
    /// click that shows or hides the panel.
    /// </summary>
    private static void AddButton(Transform infoPanel, string name, Sprite icon, GameObject panel, int slot)
    {
        RectTransform template = infoPanel.Find(Constants.Texts).GetComponent<RectTransform>();
        RectTransform rect = Object.Instantiate(template, infoPanel);
        rect.name = name;
        rect.anchoredPosition = template.anchoredPosition - new Vector2(0f, template.rect.height * slot);
        rect.Find("Icon").GetComponent<Image>().sprite = icon;

        Button button = rect.GetComponent<Button>();
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener(() => panel.SetActive(!panel.activeSelf));
    }
}
