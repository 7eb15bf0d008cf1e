/*
 * Drives a Unity HUD through simulated key and mouse input, one frame at a time, and checks edit
 * mode, dragging, rotating, resizing and grid snapping, along with the inventory and HUD layout
 * settings. Each test starts from Game.Start and then uses the helpers. Edit and Cycle press the
 * toggle and layer keys. Mouse and DragHpBar feed Input a press, per-frame moves and a release.
 * Saved reads the settings file back to check what was written. Settings are static entries
 * imported from MinimalUIPlugin, so tests set and read them directly and compare the live
 * RectTransforms against them.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using MinimalUI.UI.Bars;
using MinimalUI.UI.TemplateUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MinimalUI.MinimalUIPlugin;

namespace MinimalUI.Tests;

public class EditModeTests
{
    private static InventoryGui Inv => InventoryGui.instance;
    /// <summary>
    /// Each access repeats the lookup under Game.HudRoot instead of caching, so no stale bar is
    /// held after the Hud is destroyed and rebuilt.
    /// </summary>
    private static RectTransform HpBar => (RectTransform)Game.HudRoot.Find("MUI_HPBar");
    private static GameObject Grid => Game.HudRoot.Find("MUI_Grid").gameObject;
    private static string CenterMessage => MessageHud.instance.m_messageCenterText.text;

    /// <summary>
    /// A modulo that lands in 0..by for a positive divisor, unlike C#'s %, which keeps the
    /// dividend's sign: Mod(-30, 360) = ((-30 % 360) + 360) % 360 = 330.
    /// </summary>
    private static float Mod(float value, float by) => ((value % by) + by) % by;

    // The signed difference of two angles, in -180..180.
    private static float Turn(float from, float to) => Mod(to - from + 180f, 360f) - 180f;

    /// <summary>
    /// Compares vectors by the length of their difference, which tolerates 0.001 units of float
    /// drift that an exact Assert.Equal would fail on.
    /// </summary>
    private static void Near(Vector2 expected, Vector2 actual) =>
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

    // The value of a setting as written in the settings file.
    private static string Saved(ConfigEntryBase entry) =>
        File.ReadAllLines(Game.ConfigFile).Single(l => l.StartsWith(entry.Definition.Key + " = ")).Substring(entry.Definition.Key.Length + 3);

    // Mouse0 pressed at `at` (after a frame there), moved by each step in its own frame, then released.
    private static void Mouse(Vector2 at, params Vector2[] steps)
    {
        Input.mousePosition = at;
        // One frame passes with the pointer already at `at`, so the press in the next frame is
        // seen at that spot and not where the pointer was before.
        Game.Frames();
        Input.SetKey(KeyCode.Mouse0, true);
        Game.Frames();
        foreach (Vector2 step in steps)
        {
            // Steps are added to the current position, so the total move is the sum of the steps.
            Input.mousePosition += (Vector3)step;
            Game.Frames();
        }
        // The release gets its own trailing frame, so the end of the drag is handled before the
        // caller asserts.
        Input.SetKey(KeyCode.Mouse0, false);
        Game.Frames();
    }

    // A drag on the health bar: 12 px to pass the engine's threshold (BeginDrag there), then the steps.
    private static void DragHpBar(params Vector2[] steps) =>
        Mouse((Vector2)(HpBar.position + HpBar.rotation * new Vector3(30, 0, 0)), new[] { new Vector2(12, 0) }.Concat(steps).ToArray());

    // Edit mode on, then the cycle key pressed `layers` times.
    private static void Edit(int layers = 0)
    {
        Game.Press(KeyCode.F7);
        // Each Cycle advances one layer from Hud. One press reaches Inventory, two reach Other and
        // three wrap back to Hud, as the first test walks through.
        for (int i = 0; i < layers; i++) Cycle();
    }

    // The cycle key, and a frame: the layer's HUD panels are set from the frame after the press.
    private static void Cycle()
    {
        Game.Press(KeyCode.Mouse1);
        Game.Frames();
    }

    // On-screen, separate places for the four inventory panels.
    private static void PlacePanels()
    {
        // These values are screen fractions used as the panels' anchors; the layout tests compare
        // them to anchorMin and anchorMax.
        InventoryPosition.Value = new Vector2(0.3f, 0.7f);
        ChestInventoryPosition.Value = new Vector2(0.3f, 0.3f);
        CraftingPanelPosition.Value = new Vector2(0.7f, 0.5f);
        InformationPanelPosition.Value = new Vector2(0.9f, 0.7f);
    }

    [Fact]
    public void EditMode_F7_blocks_menus_and_the_cycle_key_walks_the_layers_and_G_toggles_the_grid()
    {
        Game.Start();
        Edit();
        Assert.True(HudUpdatePatchCheckTemplateActive.isEditing);
        Assert.Equal("Editing is ON", CenterMessage);
        // Escape in edit mode must leave the menu dialog closed, while Menu.IsVisible and
        // TextInput.IsVisible still report true.
        Game.Press(KeyCode.Escape);
        Assert.False(Menu.m_instance.m_menuDialog.gameObject.activeSelf);
        Assert.True(TextInput.IsVisible());
        Assert.True(Menu.IsVisible());

        Cycle();
        Game.Frames(2);
        Assert.Equal("Editing: Inventory", CenterMessage);
        Assert.True(InventoryGui.IsVisible());
        Assert.True(Inv.m_container.gameObject.activeSelf);
        // The Inventory layer shows the chest panel and hides the drop button and build HUD; the
        // Other layer below reverses all three.
        Assert.False(Inv.m_dropButton.gameObject.activeSelf);
        Assert.False(Hud.instance.m_buildHud.activeSelf);

        Cycle();
        Assert.Equal("Editing: Other", CenterMessage);
        Assert.False(InventoryGui.IsVisible());
        Assert.True(Inv.m_dropButton.gameObject.activeSelf);
        Assert.True(Hud.instance.m_buildHud.activeSelf);
        Assert.True(Hud.instance.m_pieceSelectionWindow.activeSelf);

        // A third press wraps back to the Hud layer.
        Cycle();
        Assert.Equal("Editing: Hud", CenterMessage);
        Assert.False(Hud.instance.m_buildHud.activeSelf);

        // G flips the grid on each press.
        Game.Press(KeyCode.G);
        Assert.True(Grid.activeSelf);
        Game.Press(KeyCode.G);
        Assert.False(Grid.activeSelf);
    }

    [Fact]
    public void EditMode_F7_again_turns_it_off_hides_the_grid_and_returns_to_the_Hud_layer()
    {
        Game.Start();
        // Starting on the Inventory layer lets the test check that F7 puts the layer back to Hud.
        Edit(1);
        Game.Press(KeyCode.G);
        Assert.True(Grid.activeSelf);

        Game.Press(KeyCode.F7);
        Assert.False(HudUpdatePatchCheckTemplateActive.isEditing);
        Assert.Equal("Editing is OFF", CenterMessage);
        // Turning edit mode off also hides a grid that was left on.
        Assert.False(Grid.activeSelf);
        Assert.Equal((int)HudUpdatePatchCheckTemplateActive.Groups.Hud, HudUpdatePatchCheckTemplateActive.activeLayer);
        Assert.False(InventoryGui.IsVisible());
        Assert.True(Inv.m_dropButton.gameObject.activeSelf);
        Assert.False(TextInput.IsVisible());
        Game.Press(KeyCode.Escape);
        Assert.True(Menu.m_instance.m_menuDialog.gameObject.activeSelf);

        // Keys for the layers and the grid do nothing outside edit mode.
        Game.Press(KeyCode.G);
        Game.Press(KeyCode.Mouse1);
        Assert.False(Grid.activeSelf);
        Assert.False(InventoryGui.IsVisible());

        // Back in edit mode, drags no longer snap to the hidden grid and G shows it again.
        Game.Press(KeyCode.Escape);
        Edit();
        Vector2 before = HpBar.anchoredPosition;
        // The expected offset counts only the step after DragHpBar's 12 px lead-in; the lead-in
        // starts the drag without moving the bar.
        DragHpBar(new Vector2(33, 0));
        Near(before + new Vector2(33, 0), HpBar.anchoredPosition);
        Game.Press(KeyCode.G);
        Assert.True(Grid.activeSelf);
    }

    [Fact]
    public void EditMode_cycle_key_closes_an_open_chat()
    {
        Game.Start();
        Edit();
        // Opens the chat window directly so the cycle key can be seen closing it.
        Chat.instance.m_chatWindow.gameObject.SetActive(true);
        Game.Press(KeyCode.Mouse1);
        Assert.False(Chat.instance.IsChatDialogWindowVisible());
    }

    [Fact]
    public void Drag_in_edit_mode_moves_the_health_bar_and_saves_its_position()
    {
        Game.Start();
        Edit();
        Vector2 before = HpBar.anchoredPosition;
        // The file text is captured before the drag to prove that the drag wrote a new value.
        string saved = Saved(CustomHealthBarPos);

        DragHpBar(new Vector2(30, 20));

        // As in every DragHpBar check, the 12 px lead-in is not part of the expected move.
        Near(before + new Vector2(30, 20), HpBar.anchoredPosition);
        Assert.Equal(HpBar.anchoredPosition, CustomHealthBarPos.Value);
        Assert.NotEqual(saved, Saved(CustomHealthBarPos));
        // The file holds exactly the entry's serialized form, so the drag wrote the config to
        // disk, not only the in-memory value.
        Assert.Equal(CustomHealthBarPos.GetSerializedValue(), Saved(CustomHealthBarPos));
    }

    [Fact]
    public void Drag_outside_edit_mode_moves_nothing()
    {
        Game.Start();
        Vector2 before = HpBar.anchoredPosition;
        DragHpBar(new Vector2(30, 20));
        // With edit mode off, both the bar and its setting must stay where they were.
        Assert.Equal(before, HpBar.anchoredPosition);
        Assert.Equal(before, CustomHealthBarPos.Value);
    }

    [Fact]
    public void Drag_with_rotation_shortcut_turns_the_bar_a_quarter_keeps_text_upright_and_saves_rotation()
    {
        Game.Start();
        Edit();
        float angle = HpBar.localEulerAngles.z;
        Vector2 position = HpBar.anchoredPosition;
        int rotation = CustomHealthBarRotation.Value;
        // Holding LeftControl and LeftShift together selects rotation; LeftControl alone, in the
        // resize test, selects scaling.
        Input.SetKey(KeyCode.LeftControl, true);
        Input.SetKey(KeyCode.LeftShift, true);

        DragHpBar(new Vector2(30, 20));

        // localEulerAngles.z is in 0..360, so the change goes through Mod. A turn from 90 to 0
        // gives Mod(-90, 360) = 270, a -90 degree local turn, while the setting rises by 90.
        Assert.Equal(270f, Mod(HpBar.localEulerAngles.z - angle, 360f), 3);
        // Rotation leaves the position untouched.
        Assert.Equal(position, HpBar.anchoredPosition);
        // Turn accepts 359.999 as well as 0 for the text's world angle, since normalized Euler
        // angles can come out on either side of 0.
        Assert.Equal(0f, Turn(0f, CustomBars.HealthText.transform.eulerAngles.z), 3);
        Assert.Equal((rotation + 90) % 360, CustomHealthBarRotation.Value);
        Assert.Equal(CustomHealthBarRotation.Value.ToString(), Saved(CustomHealthBarRotation));

        // Four quarter turns bring it back to the first angle and setting.
        for (int i = 0; i < 3; i++) DragHpBar(new Vector2(30, 20));
        // Four turns of 270 make 1080 = 3 × 360, so the angle returns; the setting goes to
        // (rotation + 360) % 360, which equals rotation.
        Assert.Equal(0f, Turn(angle, HpBar.localEulerAngles.z), 3);
        Assert.Equal(rotation, CustomHealthBarRotation.Value);
    }

    [Fact]
    public void Drag_with_rotation_setting_read_back_by_a_new_hud_gives_the_dragged_angle()
    {
        Game.Start();
        Edit();
        Input.SetKey(KeyCode.LeftControl, true);
        Input.SetKey(KeyCode.LeftShift, true);
        // One quarter turn is saved before the Hud is rebuilt.
        DragHpBar(new Vector2(30, 20));
        float dragged = HpBar.localEulerAngles.z;

        // Replacing the Hud makes the new bar take its angle from the saved setting; HpBar then
        // finds the new bar.
        Object.DestroyImmediate(Hud.instance.gameObject);
        new GameObject("Hud").AddComponent<Hud>();
        Assert.Equal(0f, Turn(dragged, HpBar.localEulerAngles.z), 3);
    }

    [Fact]
    public void Drag_with_resize_shortcut_scales_the_bar_with_vertical_movement_and_saves_scale()
    {
        Game.Start();
        Edit();
        Vector2 position = HpBar.anchoredPosition;
        float scale = HpBar.localScale.x;
        Input.SetKey(KeyCode.LeftControl, true);

        // Upward movement grows the scale, applied equally to x, y and z.
        DragHpBar(new Vector2(0, 30));
        float up = HpBar.localScale.x;
        Assert.True(up > scale);
        Assert.Equal(new Vector3(up, up, up), HpBar.localScale);
        Assert.Equal(up, CustomHealthBarScale.Value);
        Assert.Equal(CustomHealthBarScale.GetSerializedValue(), Saved(CustomHealthBarScale));
        Assert.Equal(position, HpBar.anchoredPosition);

        // Moving the same distance back down restores the first scale to four decimals, so equal
        // and opposite moves cancel.
        DragHpBar(new Vector2(0, -30));
        Assert.Equal(scale, HpBar.localScale.x, 4);
    }

    [Fact]
    public void Drag_with_grid_snapping_lands_on_the_cells_and_small_moves_add_up()
    {
        Game.Start();
        Edit();
        // G turns the grid on, so drags snap.
        Game.Press(KeyCode.G);
        float cell = Constants.GridCellSize;
        Vector3 start = HpBar.position;

        DragHpBar(new Vector2(30, 20));
        Vector3 snapped = HpBar.position;
        // Snapping works on world position, not anchoredPosition: both axes land on whole
        // multiples of the cell size.
        Assert.Equal(0f, Mod(snapped.x, cell), 3);
        Assert.Equal(0f, Mod(snapped.y, cell), 3);
        // The snapped point stays within half a cell of where an unsnapped drag would end.
        Assert.True(System.Math.Abs(snapped.x - (start.x + 30)) <= cell / 2 && System.Math.Abs(snapped.y - (start.y + 20)) <= cell / 2);
        Assert.Equal(HpBar.anchoredPosition, CustomHealthBarPos.Value);

        // Steps smaller than half a cell each move a whole cell once they add up to one.
        DragHpBar(Enumerable.Repeat(new Vector2(cell / 4, 0), 4).ToArray());
        // Each quarter-cell step alone would round away, so landing one full cell on shows that
        // raw movement is summed before snapping.
        Assert.Equal(snapped.x + cell, HpBar.position.x, 3);
        Assert.Equal(snapped.y, HpBar.position.y, 3);
    }

    [Fact]
    public void InventoryLayout_settings_place_each_panel_by_its_anchors_and_scale_every_frame()
    {
        Game.Start();
        PlacePanels();
        InventoryScale.Value = 0.5f;
        InfoPanelScale.Value = 1.2f;
        // Moving the player panel's anchors away from its setting shows that the next frame writes
        // them back, so the layout is reapplied every frame.
        Inv.m_player.anchorMin = Inv.m_player.anchorMax = new Vector2(0.9f, 0.1f);
        Game.Frames();

        Assert.Equal(InventoryPosition.Value, Inv.m_player.anchorMin);
        Assert.Equal(InventoryPosition.Value, Inv.m_player.anchorMax);
        // Scale goes to x and y only; z stays 1.
        Assert.Equal(new Vector3(0.5f, 0.5f, 1f), Inv.m_player.localScale);
        Assert.Equal(ChestInventoryPosition.Value, Inv.m_container.anchorMax);
        Assert.Equal(new Vector3(ChestInventoryScale.Value, ChestInventoryScale.Value, 1f), Inv.m_container.localScale);
        Assert.Equal(CraftingPanelPosition.Value, Inv.m_crafting.anchorMin);
        Assert.Equal(new Vector3(CraftingPanelScale.Value, CraftingPanelScale.Value, 1f), Inv.m_crafting.localScale);
        Assert.Equal(InformationPanelPosition.Value, Inv.m_infoPanel.anchorMax);
        Assert.Equal(new Vector3(1.2f, 1.2f, 1f), Inv.m_infoPanel.localScale);
    }

    [Fact]
    public void InventoryLayout_drag_on_the_inventory_Bkg_in_edit_mode_moves_only_that_panel()
    {
        Game.Start();
        PlacePanels();
        // Edit(1) opens the Inventory layer, where panels can be dragged.
        Edit(1);
        Vector2 chest = ChestInventoryPosition.Value, crafting = CraftingPanelPosition.Value, info = InformationPanelPosition.Value;
        Vector2 start = InventoryPosition.Value;

        // There is no lead-in step here: the full (30, 20) of the two steps is counted.
        Mouse(Inv.m_player.position, new Vector2(10, 5), new Vector2(20, 15));

        // Panel positions are screen fractions, so a pixel move is divided by the screen size. At
        // 1000 px wide, 30 px adds 0.03.
        Vector2 expected = start + new Vector2(30f / Screen.width, 20f / Screen.height);
        Assert.Equal(expected.x, InventoryPosition.Value.x, 5);
        Assert.Equal(expected.y, InventoryPosition.Value.y, 5);
        Assert.Equal(InventoryPosition.Value, Inv.m_player.anchorMin);
        Assert.Equal(InventoryPosition.GetSerializedValue(), Saved(InventoryPosition));
        Assert.Equal(chest, ChestInventoryPosition.Value);
        Assert.Equal(crafting, CraftingPanelPosition.Value);
        Assert.Equal(info, InformationPanelPosition.Value);
    }

    [Fact]
    public void InventoryLayout_drag_outside_edit_mode_moves_no_panel()
    {
        Game.Start();
        PlacePanels();
        // Opening the inventory without edit mode keeps the panels fixed under the same drag.
        Inv.Show(null);
        Vector2 start = InventoryPosition.Value;
        Mouse(Inv.m_player.position, new Vector2(30, 20));
        Assert.Equal(start, InventoryPosition.Value);
    }

    [Fact]
    public void InventoryLayout_a_9999_on_one_axis_takes_the_panels_current_anchor()
    {
        Game.Start();
        PlacePanels();
        // A frame runs first so the anchors hold the placed values before they are captured.
        Game.Frames();
        Vector2 player = Inv.m_player.anchorMin, chest = Inv.m_container.anchorMin, info = Inv.m_infoPanel.anchorMin;

        // After a frame, each setting with 9999 on an axis equals the anchor captured before, on
        // both axes.
        InventoryPosition.Value = new Vector2(9999f, 0.2f);
        ChestInventoryPosition.Value = new Vector2(0.2f, 9999f);
        InformationPanelPosition.Value = new Vector2(9999f, 0.2f);
        Game.Frames();

        Assert.Equal(player, InventoryPosition.Value);
        Assert.Equal(player, Inv.m_player.anchorMin);
        Assert.Equal(chest, ChestInventoryPosition.Value);
        Assert.Equal(info, InformationPanelPosition.Value);
    }

    [Fact]
    public void HudLayout_drag_over_the_hotbar_in_edit_mode_moves_Hotbar_Position()
    {
        Game.Start();
        // Hotbar Position is in pixels, unlike the inventory fractions; the anchor checked below
        // is the pixel x divided by the screen width.
        HotbarPosition.Value = new Vector2(400, 900);
        Edit();
        Transform bar = Game.HudRoot.Find("HotKeyBar");

        Mouse((Vector2)bar.position + new Vector2(20, -100), new Vector2(10, 5), new Vector2(20, 15));

        // The two steps sum to (30, 20): 400 + 30 = 430 and 900 + 20 = 920.
        Assert.Equal(new Vector2(430, 920), HotbarPosition.Value);
        Assert.Equal(430f / Screen.width, ((RectTransform)bar).anchorMin.x, 5);
        Assert.Equal(HotbarPosition.GetSerializedValue(), Saved(HotbarPosition));
    }

    [Fact]
    public void HudLayout_drag_over_the_build_menu_moves_Build_Menu_Position_only_while_it_is_open()
    {
        Game.Start();
        Edit();
        Vector2 centre = new(Screen.width / 2f, Screen.height / 2f);
        Game.Frames();
        Vector2 start = BuildMenuPosition.Value;
        Assert.NotEqual(9999f, start.y);

        // On the Hud layer the build menu is closed, so the same drag leaves its setting alone.
        Mouse(centre, new Vector2(30, 20));
        Assert.Equal(start, BuildMenuPosition.Value);

        // Two presses reach the Other layer, where the piece selection window is open.
        Cycle();
        Cycle();
        Assert.True(Hud.instance.m_pieceSelectionWindow.activeSelf);
        Mouse(centre, new Vector2(10, 5), new Vector2(20, 15));
        Assert.Equal(start + new Vector2(30, 20), BuildMenuPosition.Value);
        // The setting is the window's anchoredPosition.
        Assert.Equal(BuildMenuPosition.Value, ((RectTransform)Hud.instance.m_pieceSelectionWindow.transform).anchoredPosition);

        // At a canvas scale of 2 the menu sits twice its offset from the screen centre, and moves half the mouse's way.
        GameObject.Find("LoadingGUI").GetComponent<CanvasScaler>().scaleFactor = 2f;
        start = BuildMenuPosition.Value;
        // The press goes to centre + 2 × start, where the window is drawn at this scale; a mouse
        // move of (20, 10) px becomes (10, 5) of setting.
        Mouse(centre + start + start, new Vector2(20, 10));
        Assert.Equal(start + new Vector2(10, 5), BuildMenuPosition.Value);
    }

    [Fact]
    public void HotbarGrid_UpdateIcons_lays_the_items_in_rows_of_Hotbar_PerRow_spaced_by_the_scale()
    {
        Game.Start();
        HotbarItemsPerRow.Value = 4;
        HotbarScale.Value = 1.5f;
        var bar = Game.HudRoot.Find("HotKeyBar").GetComponent<HotkeyBar>();

        // Called directly rather than waiting a frame, so the layout checked is this call's.
        bar.UpdateIcons(Player.m_localPlayer);

        float space = bar.m_elementSpace * 1.5f;
        RectTransform[] items = Enumerable.Range(0, bar.transform.childCount).Select(i => (RectTransform)bar.transform.GetChild(i)).ToArray();
        Assert.Equal(8, items.Length);
        for (int i = 0; i < 8; i++)
        {
            // Integer division picks the row and the remainder the column. Item 5 sits at (space ×
            // 1, -space × 1), with rows growing downward.
            Assert.Equal(new Vector2(space * (i % 4), -space * (i / 4)), items[i].anchoredPosition);
            Assert.Equal(new Vector3(1.5f, 1.5f, 1f), items[i].localScale);
        }
    }

    [Fact]
    public void InventoryShow_Always_Open_On_shows_crafting_and_player_Off_shows_player_only_with_a_container()
    {
        Game.Start();
        // With Always Open at its starting value, showing with no container opens both the
        // crafting and player panels.
        Inv.Show(null);
        Assert.True(Inv.m_crafting.gameObject.activeSelf);
        Assert.True(Inv.m_player.gameObject.activeSelf);

        AlwaysOpen.Value = MinimalUIPlugin.Toggle.Off;
        Inv.Show(null);
        Assert.False(Inv.m_crafting.gameObject.activeSelf);
        Assert.False(Inv.m_player.gameObject.activeSelf);

        // A container brings the player panel back while crafting stays hidden.
        Inv.Show(new GameObject("Chest").AddComponent<Container>());
        Assert.False(Inv.m_crafting.gameObject.activeSelf);
        Assert.True(Inv.m_player.gameObject.activeSelf);
    }

    [Fact]
    public void GridColour_changing_Grid_Image_Color_recolours_the_grid()
    {
        Game.Start();
        Assert.Equal(GridImageColor.Value, Grid.GetComponent<Image>().color);
        // No frame runs between the change and the check, so the colour follows the setting as
        // soon as it changes.
        GridImageColor.Value = new Color(0.2f, 0.6f, 1f, 0.5f);
        Assert.Equal(new Color(0.2f, 0.6f, 1f, 0.5f), Grid.GetComponent<Image>().color);
    }
}
