/*
 * Exercises the plug-in's inventory-side changes: the weight status entry on the HUD, quality
 * labels on the player's grid, the hover text of a dropped item, the crafting and inventory
 * buttons on the info panel, and the Shift+Alt right click that edits an item's crafter name. Each
 * test starts a game with Game.Start (directly or through a helper) and changes one
 * MinimalUIPlugin setting where needed. It then lets frames pass so the plug-in can react, and
 * reads the result back by walking the transform tree by child names. Small helpers build the
 * state (Carry, QualityLabels, HoverText, Mead), and property lookups find what is checked
 * (WeightSE, WeightText, PlayerGrid, InfoPanel).
 */
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using MinimalUI.Patches;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MinimalUI.MinimalUIPlugin.Toggle;

namespace MinimalUI.Tests;

// The minimal status effects plug-in, recorded by the weight test with its own settings.
[BepInPlugin(InventoryTests.MinimalStatusEffectsGuid, "Minimal Status Effects", "1.0.0")]
public class MinimalStatusEffectsStandIn : BaseUnityPlugin
{
}

public class InventoryTests
{
    /// <summary>
    /// GUID under which the weight layout test registers the plug-in class above; its finally block
    /// removes this same key from Chainloader.PluginInfos so later tests don't see the other
    /// plug-in.
    /// </summary>
    internal const string MinimalStatusEffectsGuid = "examplemaker.mods.minimalstatuseffects";

    /// <summary>
    /// Looked up by name on every access rather than cached, so after the HUD is rebuilt without
    /// the entry it yields null, which the wake test asserts.
    /// </summary>
    private static Transform WeightSE => Hud.instance.m_statusEffectListRoot.Find("WeightSE");
    private static TMP_Text WeightText(string child) => WeightSE.Find(child).GetComponent<TMP_Text>();
    private static InventoryGrid PlayerGrid => InventoryGui.instance.m_player.Find("PlayerGrid").GetComponent<InventoryGrid>();
    /// <summary>
    /// Strips every rich-text tag so assertions compare only visible characters, e.g.
    /// "&lt;color=#fff&gt;x3&lt;/color&gt;" becomes "x3".
    /// </summary>
    private static string StripTags(string text) => Regex.Replace(text, "<[^>]*>", "");

    // A fresh game whose player carries `weight` (out of the default 300), and a frame.
    private static Player Carry(float weight)
    {
        Player player = Game.Start();
        player.GetInventory().AddItem(new ItemDrop.ItemData { m_shared = { m_name = "Stone", m_weight = weight } });
        Game.Frames();
        return player;
    }

    // The HUD made again (as after a logout), so its Awake sees the current settings.
    private static void WakeHudAgain()
    {
        // Unity destroys at the end of the frame, so a frame passes before the new HUD is created
        // and the old object is really gone first.
        Object.Destroy(Hud.instance.gameObject);
        Game.Frames();
        // AddComponent runs the new Hud's Awake at once, so it reads the settings as they are at
        // this moment; the following frame lets frame-driven updates run.
        new GameObject("Hud").AddComponent<Hud>();
        Game.Frames();
    }

    [Fact]
    public void Weight_entry_shows_the_carried_percentage_coloured_halfway_from_green_to_red()
    {
        Carry(150f);

        TMP_Text time = WeightText("TimeText");
        Assert.True(WeightSE.gameObject.activeInHierarchy);
        Assert.Equal("50 %", time.text);
        // Expected colour is interpolated from green at 0 % to (255, 85, 85) at 100 % by the
        // carried fraction: 150 / 300 = 0.5.
        Assert.Equal(Color.Lerp(new Color32(0, 255, 0, 255), new Color32(255, 85, 85, 255), 0.5f), time.color);
    }

    [Fact]
    public void Weight_entry_with_Show_Direct_Weight_Value_On_shows_carried_and_max_weight()
    {
        Carry(150f);
        // Switched after the entry already shows "50 %", so the next frame must redraw it in place
        // as carried / max.
        MinimalUIPlugin.ShowDirectWeight.Value = On;
        Game.Frames();

        Assert.Equal("150 / 300", WeightText("TimeText").text);
    }

    [Fact]
    public void Weight_entry_Enabled_Off_hides_it_and_On_shows_it_again_updated()
    {
        Player player = Carry(150f);

        // While off, a 75 weight item is added (225 of 300), yet the hidden entry is expected to
        // keep its old "50 %" text, so a disabled entry is not refreshed.
        MinimalUIPlugin.WeightDisplay.Value = Off;
        player.GetInventory().AddItem(new ItemDrop.ItemData { m_shared = { m_weight = 75f } });
        Game.Frames();
        Assert.False(WeightSE.gameObject.activeSelf);
        Assert.Equal("50 %", WeightText("TimeText").text);

        // Back on, the entry shows again and the next frame refreshes it to 225 / 300 = 75 %.
        MinimalUIPlugin.WeightDisplay.Value = On;
        Game.Frames();
        Assert.True(WeightSE.gameObject.activeSelf);
        Assert.Equal("75 %", WeightText("TimeText").text);
    }

    [Fact]
    public void Weight_entry_Off_when_the_HUD_wakes_is_not_built_until_turned_On()
    {
        Carry(150f);
        // Disabled before the HUD is rebuilt, so the new Hud's Awake never builds WeightSE and the
        // lookup returns null; turning it on later must build it on the next frame with the
        // current 50 %.
        MinimalUIPlugin.WeightDisplay.Value = Off;
        WakeHudAgain();
        Assert.Null(WeightSE);

        MinimalUIPlugin.WeightDisplay.Value = On;
        Game.Frames();
        Assert.True(WeightSE.gameObject.activeSelf);
        Assert.Equal("50 %", WeightText("TimeText").text);
    }

    [Fact]
    public void Weight_entry_with_minimal_status_effects_takes_its_layout_and_font_size()
    {
        Game.Reset();
        // The other plug-in is loaded and its settings bound before Carry starts the game, so the
        // HUD built there finds them.
        var other = Chainloader.LoadPlugin<MinimalStatusEffectsStandIn>();
        try
        {
            // Only font size 17 and icon size 24 are checked below; list size and entry spacing
            // are bound so the entries exist in the other plug-in's config.
            other.Config.Bind("General", "ListSize", new Vector2(200f, 400f));
            other.Config.Bind("General", "EntrySpacing", 30f);
            other.Config.Bind("General", "IconSize", 24f);
            other.Config.Bind("General", "FontSize", 17);
            Carry(150f);

            // In this layout the percentage moves into the name label as "Weight 50 %" and the
            // separate time text is hidden.
            Assert.False(WeightSE.Find("TimeText").gameObject.activeSelf);
            TMP_Text name = WeightText("Name");
            Assert.Equal("Weight 50 %", StripTags(name.text));
            Assert.Equal(17f, name.fontSize);
            Assert.Equal(24f, ((RectTransform)WeightSE.Find("Icon")).rect.width);
        }
        finally
        {
            // Undoes everything the test added: the plug-in record, the loaded component, and the
            // static shouldMinimize flag, which would otherwise outlive this test.
            Chainloader.PluginInfos.Remove(MinimalStatusEffectsGuid);
            Object.DestroyImmediate(other);
            HudUpdateStatusEffectsPatch.shouldMinimize = false;
        }
    }

    // The quality labels of the player's grid after the game draws it with these (max quality, quality) items.
    private static TMP_Text[] QualityLabels(bool stars, params (int max, int quality)[] items)
    {
        Player player = Game.Start();
        // Only switched on when asked; the default label tests leave the setting as the fresh game
        // has it.
        if (stars) MinimalUIPlugin.ShowAsStars.Value = On;
        Inventory inventory = player.GetInventory();
        // Items are kept in added so that, after AddItem assigns their grid positions, each one's
        // grid element can be found again.
        var added = items.Select(i => new ItemDrop.ItemData { m_shared = { m_maxQuality = i.max }, m_quality = i.quality }).ToArray();
        foreach (var item in added) inventory.AddItem(item);
        InventoryGrid grid = PlayerGrid;
        // The grid is drawn directly, and the frame after lets the plug-in's changes to the labels
        // apply.
        grid.UpdateInventory(inventory, player, null);
        Game.Frames();
        // GetElement takes x, y and the inventory width, so labels come back in the order the
        // items were passed in, whatever slots they landed in.
        return added.Select(i => grid.GetElement(i.m_gridPos.x, i.m_gridPos.y, inventory.GetWidth()).m_quality).ToArray();
    }

    [Fact]
    public void Quality_label_shows_x_and_the_level_by_default()
    {
        TMP_Text label = QualityLabels(false, (4, 3))[0];

        // A leading "<" shows the label is wrapped in rich-text tags; stripped, level 3 reads
        // "x3", and the label colour is QualColor.
        Assert.StartsWith("<", label.text);
        Assert.Equal("x3", StripTags(label.text));
        Assert.Equal(MinimalUIPlugin.QualColor.Value, label.color);
    }

    [Fact]
    public void Quality_labels_are_empty_at_level_1_MODDED_above_99998_and_none_for_unupgradable_items()
    {
        // Three cases: level 1 of an upgradable item, level 100000 (above 99998) with an unbounded
        // max, and an item whose max quality of 1 means it can't be upgraded.
        TMP_Text[] labels = QualityLabels(false, (4, 1), (int.MaxValue, 100000), (1, 1));

        Assert.Equal("", labels[0].text);
        Assert.Equal("MODDED", StripTags(labels[1].text));
        // The game's own label stays: hidden, with its outline, untouched by the plug-in.
        Assert.False(labels[2].gameObject.activeSelf);
        Assert.NotNull(labels[2].GetComponent<Outline>());
        // Contrast case: the label of an upgradable item carries no Outline.
        Assert.Null(labels[0].GetComponent<Outline>());
    }

    [Fact]
    public void Quality_As_Stars_On_shows_a_star_a_level_up_to_4_then_the_level_and_a_star()
    {
        // With stars on, level 3 gives three stars; level 7 is above 4, so it shows "7x ★"; level
        // 100000 shows MODDED followed by a star.
        TMP_Text[] labels = QualityLabels(true, (4, 3), (10, 7), (int.MaxValue, 100000));

        Assert.StartsWith("<", labels[0].text);
        Assert.Equal("★★★", StripTags(labels[0].text));
        Assert.StartsWith("<", labels[1].text);
        Assert.Equal("7x ★", StripTags(labels[1].text));
        Assert.Equal("MODDED ★", StripTags(labels[2].text));
    }

    private static string HoverText(int quality, int stack)
    {
        // A bare ItemDrop with only name, quality and stack set, so the hover text depends on
        // nothing else.
        var drop = new GameObject("Drop").AddComponent<ItemDrop>();
        drop.m_itemData = new ItemDrop.ItemData { m_shared = { m_name = "Sword" }, m_quality = quality, m_stack = stack };
        return drop.GetHoverText();
    }

    [Fact]
    public void Hover_text_shows_name_quality_in_brackets_stack_and_use_key()
    {
        Game.Start();
        string text = HoverText(3, 5);

        // Quality 3 in brackets inside a colour tag, two spaces, the stack as x5, then the use
        // line after a newline.
        Assert.StartsWith("Sword [<color=#", text);
        Assert.Equal("Sword [3x]  x5\n[E] Pick up", StripTags(text));
    }

    [Fact]
    public void Hover_text_leaves_out_quality_1_and_stack_1_and_says_Modded_above_99998()
    {
        Game.Start();

        Assert.Equal("Sword\n[E] Pick up", StripTags(HoverText(1, 1)));
        // Only the start is compared for the Modded case; a space stays before the newline even
        // with stack 1.
        Assert.StartsWith("Sword [Modded] \n", StripTags(HoverText(100000, 1)));
    }

    private static Transform InfoPanel => InventoryGui.instance.m_infoPanel;

    [Fact]
    public void Panel_buttons_On_adds_crafting_and_inventory_toggles_and_Off_removes_them()
    {
        Game.Start();
        // Turned on while the GUI already exists, so both buttons must appear at once, without
        // waiting a frame.
        MinimalUIPlugin.CreatePanelButtons.Value = On;

        Transform crafting = InfoPanel.Find("MUI_CraftingButton"), inventory = InfoPanel.Find("MUI_InventoryButton");
        // The plug-in's sprites must be loaded, and each button's Icon child must use the matching
        // one by reference.
        Assert.NotNull(MinimalUIPlugin.CraftingSprite);
        Assert.Same(MinimalUIPlugin.CraftingSprite, crafting.Find("Icon").GetComponent<Image>().sprite);
        Assert.Same(MinimalUIPlugin.InventorySprite, inventory.Find("Icon").GetComponent<Image>().sprite);
        // Stacked below the panel's Texts button.
        float textsY = ((RectTransform)InfoPanel.Find("Texts")).anchoredPosition.y;
        Assert.True(((RectTransform)crafting).anchoredPosition.y < textsY);
        Assert.True(((RectTransform)inventory).anchoredPosition.y < ((RectTransform)crafting).anchoredPosition.y);

        GameObject craftingPanel = InventoryGui.instance.m_crafting.gameObject, playerPanel = InventoryGui.instance.m_player.gameObject;
        // Visibility is recorded first because the panels' starting state isn't fixed here; each
        // click must flip only its own panel.
        bool craftingShown = craftingPanel.activeSelf, playerShown = playerPanel.activeSelf;
        crafting.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(!craftingShown, craftingPanel.activeSelf);
        Assert.Equal(playerShown, playerPanel.activeSelf);
        inventory.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(!playerShown, playerPanel.activeSelf);

        // Removal is checked after a frame, since Unity destroys objects at the end of the frame.
        MinimalUIPlugin.CreatePanelButtons.Value = Off;
        Game.Frames();
        Assert.Null(InfoPanel.Find("MUI_CraftingButton"));
        Assert.Null(InfoPanel.Find("MUI_InventoryButton"));
    }

    [Fact]
    public void Panel_buttons_On_when_the_inventory_wakes_are_there_once()
    {
        Game.Start();
        MinimalUIPlugin.CreatePanelButtons.Value = On;
        // Destroyed and rebuilt with the setting on, so the new InventoryGui's Awake builds the
        // buttons; Assert.Single over the direct children fails if any step adds a second set.
        Object.Destroy(InventoryGui.instance.gameObject);
        Game.Frames();
        new GameObject("InventoryGui").AddComponent<InventoryGui>();
        Game.Frames();

        foreach (string name in new[] { "MUI_CraftingButton", "MUI_InventoryButton" })
            Assert.Single(InfoPanel.Cast<Transform>(), t => t.name == name);
    }

    private static ItemDrop.ItemData Mead(Player player)
    {
        // The food values make the item a consumable, so the game's own right click eats it; the
        // crafter name is what the Shift+Alt dialog edits.
        var item = new ItemDrop.ItemData { m_shared = { m_name = "Mead", m_food = 20f, m_foodBurnTime = 600f }, m_crafterName = "Bjorn" };
        player.GetInventory().AddItem(item);
        return item;
    }

    [Fact]
    public void Right_click_with_Shift_and_Alt_asks_for_the_crafter_name_and_sets_it()
    {
        Player player = Game.Start();
        ItemDrop.ItemData item = Mead(player);
        // Both modifiers held: TextInput must open prefilled with the current crafter name instead
        // of the game's action, so no food is eaten.
        Input.SetKey(KeyCode.LeftShift, true);
        Input.SetKey(KeyCode.LeftAlt, true);

        InventoryGui.instance.OnRightClickItem(PlayerGrid, item, item.m_gridPos);
        Assert.True(TextInput.IsVisible());
        Assert.Equal("Crafter Name", TextInput.instance.m_topic.text);
        Assert.Equal("Bjorn", TextInput.instance.m_inputField.text);
        Assert.Empty(player.GetFoods());

        // Entering a new name through the dialog's OnEnter must write it straight to the item.
        TextInput.instance.m_inputField.text = "Sigrid";
        TextInput.instance.OnEnter();
        Assert.Equal("Sigrid", item.m_crafterName);
    }

    [Fact]
    public void Right_click_without_both_Shift_and_Alt_runs_the_games_action()
    {
        Player player = Game.Start();
        ItemDrop.ItemData item = Mead(player);
        // Shift alone isn't enough: the click falls through to the game, which eats the mead, and
        // the crafter name is left unchanged.
        Input.SetKey(KeyCode.LeftShift, true);

        InventoryGui.instance.OnRightClickItem(PlayerGrid, item, item.m_gridPos);
        Assert.False(TextInput.IsVisible());
        Assert.Single(player.GetFoods());
        Assert.Equal("Bjorn", item.m_crafterName);
    }
}
