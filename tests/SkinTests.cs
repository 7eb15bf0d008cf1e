/*
 * Covers the skin side of the plug-in: tinting the game's panels with the AlphaElement colour,
 * putting custom PNG backgrounds from the config folder onto them, using embedded sprites when
 * JcInstalled is set, noticing other plug-ins, applying an edited settings file, and switching the
 * lit panel material. Most tests call StartTinted so the colour is set before the game's objects
 * wake. They then build extra game components with Make and find images by child path with Img and
 * Gui. Backgrounds are written as real PNGs whose sizes follow their index, so AssertBackground
 * can tell which file landed on which panel; DeleteBackgrounds removes them. Tests that change
 * static flags, plug-in records or settings undo them in finally blocks.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using MinimalUI.Patches;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MinimalUI.MinimalUIPlugin;
using Toggle = MinimalUI.MinimalUIPlugin.Toggle;

namespace MinimalUI.Tests;

public class SkinTests
{
    /// <summary>
    /// Distinct from white, black and red, so an image that took the alpha colour can't be mistaken
    /// for one left alone.
    /// </summary>
    private static readonly Color Tint = new(0.25f, 0.5f, 0.75f, 0.5f);

    // The backgrounds Load() reads from the BepInEx folder.
    private static readonly string[] Backgrounds =
    {
        "SkillsDialogPanel512x512", "SplitDialogPanel256x256", "VariantDialogPanel256x256", "ContainerPanel295x180",
        "CraftingPanel578x671", "InfoPanel280x90", "PlayerInvPanel295x154", "ServerSelectPanel578x671",
        "CompendiumPanel440x330", "TrophiesPanel562x329", "BuildMenuPanel512x512", "RemoveCharacterDialog270x100",
        "BottomWindowPanel512x60"
    };

    [Fact]
    public void Start_notices_the_trader_and_loot_plugins_only_when_they_have_an_instance()
    {
        Game.Reset();
        const string bt = "Menthus.bepinex.plugins.BetterTrader", el = "randyknapp.mods.epicloot";
        try
        {
            // The trader plug-in's record has an instance and the loot plug-in's has none, so only
            // BTInstalled turns true.
            Chainloader.PluginInfos[bt] = new PluginInfo { Instance = Game.Plugin };
            Chainloader.PluginInfos[el] = new PluginInfo();
            // Start is non-public, so it is invoked by reflection on the loaded plug-in.
            PluginMessage("Start");
            Assert.True(BTInstalled);
            Assert.False(ELInstalled);

            // Once the loot record has an instance, running Start again sets ELInstalled.
            Chainloader.PluginInfos[el].Instance = Game.Plugin;
            PluginMessage("Start");
            Assert.True(ELInstalled);
        }
        finally
        {
            Chainloader.PluginInfos.Remove(bt);
            Chainloader.PluginInfos.Remove(el);
            // Reset so later tests see neither plug-in.
            BTInstalled = ELInstalled = false;
        }
    }

    [Fact]
    public void OnDestroy_saves_the_current_settings_to_the_file()
    {
        Game.Reset();
        // Saving on set is off, so the file keeps "Always Open = On" after the change and only
        // OnDestroy writes "Off".
        Game.Plugin.Config.SaveOnConfigSet = false;
        try
        {
            AlwaysOpen.Value = Toggle.Off;
            Assert.Contains("Always Open = On", File.ReadAllText(Game.ConfigFile));

            PluginMessage("OnDestroy");
            Assert.Contains("Always Open = Off", File.ReadAllText(Game.ConfigFile));
        }
        finally
        {
            Game.Plugin.Config.SaveOnConfigSet = true;
        }
    }

    [Fact]
    public void Editing_the_settings_file_while_the_game_runs_applies_the_changed_setting()
    {
        Game.Start();
        GameObject bar = Game.HudRoot.Find("MUI_StaminaBar").gameObject;
        Assert.True(bar.activeSelf);

        EditConfig("Use Stamina Bar = On", "Use Stamina Bar = Off");
        // Right after the write nothing has changed yet; the change arrives on a later frame, when
        // the custom bar hides and the game's staminapanel shows.
        Assert.True(bar.activeSelf);
        Assert.True(Game.FramesUntil(() => !bar.activeSelf));
        Assert.Equal(Toggle.Off, CustomStaminaBar.Value);
        Assert.True(Game.HudRoot.Find("staminapanel").gameObject.activeSelf);
    }

    [Fact]
    public void A_settings_file_with_a_malformed_value_logs_two_errors_and_changes_nothing()
    {
        Game.Start();
        try
        {
            // A valid change and a value that isn't a Toggle in one write; the whole file is
            // rejected, so even the valid stamina change must not apply.
            EditConfig("Use Stamina Bar = On", "Use Stamina Bar = Off", "Always Open = On", "Always Open = Sideways");
            Assert.True(Game.FramesUntil(() => Game.Logged(LogLevel.Error, "Please check your config entries")));
            Assert.True(Game.Logged(LogLevel.Error, "There was an issue loading your Renberex.MinimalUI.cfg"));
            Assert.Equal(Toggle.On, CustomStaminaBar.Value);
            Assert.True(Game.HudRoot.Find("MUI_StaminaBar").gameObject.activeSelf);
        }
        finally
        {
            // Writes the in-memory settings back over the malformed file so later tests read a
            // valid one.
            Game.Plugin.Config.Save();
        }
    }

    [Fact]
    public void InventoryGui_Awake_tints_the_backgrounds_but_not_res_ones_turns_blur_on_and_records_the_panels()
    {
        StartTinted();
        // res_bkg under the requirements panel is the case the tinting skips.
        Image playerBkg = Img(Gui("Player"), "Bkg"), res = Img(Gui("Crafting"), "Decription/requirements/res_bkg");
        Assert.Equal(Tint, playerBkg.color);
        Assert.Equal(Tint, Img(Gui("Player"), "EquipmentBkg").color);
        Assert.Equal(Tint, Img(Gui("Crafting"), "RepairSimple").color);
        Assert.Equal(Color.white, res.color);
        // The player inventory list records the tinted images, and the skipped res image must not
        // be in it.
        Assert.Contains(playerBkg, TransformBackgroundsPlayerInv);
        Assert.DoesNotContain(res, TransformBackgroundsPlayerInv);

        // The blur objects are switched on; the Texts blur is black here and only takes the tint
        // when Texts is set up later.
        Assert.True(Gui("Trophies/blur").gameObject.activeSelf);
        Assert.True(Gui("SplitDialog/blur").gameObject.activeSelf);
        Assert.Equal(Color.black, Img(Gui("Texts"), "blur").color);

        Assert.Same(Img(Gui("Container"), "Bkg"), ContainerBkgImage);
        Assert.Same(Img(Gui("Container"), "Weight/bkg"), ContainerWeightBkgImage);
        Assert.Same(Img(Gui("Trophies"), "TrophiesFrame/border (1)"), TrophiesBkgImage);
        Assert.Same(Img(Gui("Info"), "Bkg"), InfoPanelImage);
        // The info panel's Bkg and Darken are moved down by a quarter unit.
        Assert.Equal(new Vector3(0f, -0.25f, 0f), Gui("Info/Bkg").localPosition);
        Assert.Equal(new Vector3(0f, -0.25f, 0f), Gui("Info/Darken").localPosition);
        Assert.Same(Img(Gui("Crafting"), "Bkg"), CraftingPanelImage);
        Assert.All(new[] { ContainerBkgImage, ContainerWeightBkgImage, TrophiesBkgImage }, i => Assert.Equal(Tint, i.color));
        Assert.False(Game.Logged(LogLevel.Error, "InventoryGUIAwake"));
    }

    [Fact]
    public void Skills_compendium_container_split_and_variant_dialogs_take_the_alpha()
    {
        StartTinted();
        InventoryGui gui = InventoryGui.instance;
        // The skills scrollbar track is tinted and recorded in the split dialog sprite list.
        Image track = Img(Gui("Skills"), "SkillsFrame/bkg/Scrollbar");
        Assert.Equal(Tint, Img(Gui("Skills"), "border (1)").color);
        Assert.Equal(Tint, track.color);
        Assert.Contains(track, TransformBackgroundsSpriteSplitDialog);

        var chest = Make<Container>();
        // Children added to the container before Show; Show tints Bkg and leaves res_bkg white, as
        // for the inventory.
        Image chestBkg = Child(chest, "Bkg"), chestRes = Child(chest, "res_bkg");
        gui.Show(chest);
        Assert.Equal(Tint, chestBkg.color);
        Assert.Equal(Color.white, chestRes.color);
        Assert.Contains(chestBkg, TransformBackgroundsPlayerInv);

        Gui("Texts").GetComponent<TextsDialog>().Setup(Player.m_localPlayer);
        Assert.Equal(Tint, Img(Gui("Texts"), "Bkg").color);
        Assert.Equal(Tint, Img(Gui("Texts"), "blur").color);

        // Null arguments are enough to open the split dialog, whose border is then recorded in
        // SplitDialogPanelImage.
        gui.ShowSplitDialog(null, null);
        Assert.Same(Img(Gui("SplitDialog"), "win_bkg/border (1)"), SplitDialogPanelImage);
        Assert.Equal(Tint, SplitDialogPanelImage.color);

        gui.OnShowVariantSelection();
        Assert.True(Gui("VariantDialog/blur").gameObject.activeSelf);
        Assert.Equal(Tint, Img(Gui("VariantDialog"), "VariantFrame/border (1)").color);
    }

    [Fact]
    public void StoreGui_Show_tints_by_the_trader_plugin_and_the_merchant_panel_by_the_loot_plugin()
    {
        StartTinted();
        try
        {
            // Without the trader plug-in, the store border and sell panel take the tint while the
            // root panel stays white.
            StoreGui store = ShowStore("$npc_haldor");
            Assert.Equal(Tint, Img(store, "Store/border (1)").color);
            Assert.Equal(Tint, Img(store, "Store/SellPanel").color);
            Assert.Equal(Color.white, store.m_rootPanel.GetComponent<Image>().color);

            // With it, the root panel is tinted instead and the sell panel stays white.
            BTInstalled = true;
            store = ShowStore("$npc_haldor");
            Assert.Equal(Tint, store.m_rootPanel.GetComponent<Image>().color);
            Assert.Equal(Color.white, Img(store, "Store/SellPanel").color);
            BTInstalled = false;

            // With the loot plug-in and CustomUI on, the merchant panel is tinted for the first
            // trader name but stays white for the second, while the border tints in both cases.
            ELInstalled = true;
            CustomUI.Value = Toggle.On;
            store = ShowStore("$npc_haldor");
            Assert.Equal(Tint, Img(store, "MerchantPanel").color);
            Assert.Equal(Tint, Img(store, "Store/border (1)").color);
            store = ShowStore("$npc_hildir");
            Assert.Equal(Color.white, Img(store, "MerchantPanel").color);
            Assert.Equal(Tint, Img(store, "Store/border (1)").color);

            // Turning ChangeELBackground off leaves the merchant panel white again for the first
            // trader name.
            ChangeELBackground.Value = Toggle.Off;
            Assert.Equal(Color.white, Img(ShowStore("$npc_haldor"), "MerchantPanel").color);
        }
        finally
        {
            BTInstalled = ELInstalled = false;
        }
    }

    [Fact]
    public void Barber_popup_network_dialogs_player_list_menus_text_input_connect_panel_and_build_menu_take_the_alpha()
    {
        StartTinted();
        // IsSinglePlayer is static, so its value is saved here and restored in finally.
        bool singlePlayer = ZNet.IsSinglePlayer;
        try
        {
            var barber = Make<PlayerCustomizaton>();
            barber.ShowBarberGui();
            Assert.Equal(Tint, Img(barber, "RootPanel/bkg").color);
            Assert.Equal(Tint, Img(Make<UnifiedPopup>(), "PopupUIParent/Popup/bkg").color);
            var net = Make<ZNet>();
            Assert.Equal(Tint, Img(net.m_passwordDialog, "dialog/panel").color);
            Assert.Equal(Tint, Img(net.m_connectingDialog, "panel").color);

            // The session player list is tinted only when the game is not single player.
            ZNet.IsSinglePlayer = false;
            Assert.Equal(Tint, Img(Make<SessionPlayerList>(), "panel").color);
            ZNet.IsSinglePlayer = true;
            Assert.Equal(Color.white, Img(Make<SessionPlayerList>(), "panel").color);

            // Opening the logout and quit dialogs tints their borders; the text input panel is
            // tinted too.
            Menu.m_instance.OnLogout();
            Menu.m_instance.OnQuit();
            Assert.Equal(Tint, Img(Menu.m_instance.m_logoutDialog, "dialog/border (1)").color);
            Assert.Equal(Tint, Img(Menu.m_instance.m_quitDialog, "dialog/border (1)").color);
            Assert.Equal(Tint, TextInput.instance.m_panel.GetComponent<Image>().color);

            var connect = Make<ConnectPanel>();
            // The connect panel is tinted after a frame; the build menu's Bkg2 is tinted and
            // recorded in BuildMenuPanelImage.
            Game.Frames();
            Assert.Equal(Tint, Img(connect.m_root, "Image/bkg").color);
            Assert.Equal(Tint, Img(Hud.instance.m_pieceSelectionWindow.transform, "Bkg2").color);
            Assert.Same(Img(Hud.instance.m_pieceSelectionWindow.transform, "Bkg2"), BuildMenuPanelImage);
        }
        finally
        {
            ZNet.IsSinglePlayer = singlePlayer;
        }
    }

    [Fact]
    public void FejdStartup_Start_tints_the_ten_main_menu_panels_and_ShowConnectError_the_error_panel()
    {
        StartTinted();
        var menu = Make<FejdStartup>();
        Game.Frames();
        string[] panels =
        {
            "CharacterSelection/SelectCharacter/BottomWindow", "CharacterSelection/SelectCharacter/RemoveCharacterDialog/Dialog",
            "CharacterSelection/NewCharacterPanel/NamePanel/bkg", "CharacterSelection/NewCharacterPanel/CusomizationPanel/bkg",
            "PleaseWait/panel/bkg", "ManageSavesMenu/Panel/bkg", "StartGame/Panel/bkg", "StartGame/StartGui_ServerOptions/panel/bkg",
            "StartGame/RemoveWorldDialog/Dialog/bkg", "StartGame/newWorld/panel/bkg"
        };
        // All ten menu panels must be tinted once Start has run after the frame.
        Assert.All(panels, path => Assert.Equal(Tint, Img(menu, path).color));

        // The connection error panel stays white until ShowConnectError runs.
        Image error = Img(menu.m_connectionFailedPanel.transform, "Panel/Image");
        Assert.Equal(Color.white, error.color);
        menu.ShowConnectError();
        Assert.Equal(Tint, error.color);
    }

    [Fact]
    public void Settings_hides_the_pause_menu_in_game_and_OnOk_or_OnBack_brings_it_back()
    {
        StartTinted();
        GameObject pause = Menu.m_instance.m_menuDialog.gameObject;
        // Run once closing with OnOk and once with OnBack; the pause menu is reactivated each time
        // because each new Settings hides it.
        foreach (bool ok in new[] { true, false })
        {
            pause.SetActive(true);
            var settings = Make<Settings>();
            Assert.False(pause.activeSelf);
            Assert.Equal(Tint, Img(settings, "panel/border (1)").color);

            if (ok) settings.OnOk();
            else settings.OnBack();
            Assert.True(pause.activeSelf);
        }
    }

    [Fact]
    public void Custom_backgrounds_from_the_BepInEx_folder_go_on_the_panels_recolour_with_alpha_and_reload_when_a_file_changes()
    {
        StartTinted();
        try
        {
            // Files are written before CustomUI turns on, so turning it on loads them onto the
            // panels, each tinted.
            WriteBackgrounds();
            CustomUI.Value = Toggle.On;
            Image inv = Img(Gui("Player"), "Bkg");
            AssertBackground(inv, "PlayerInvPanel295x154", Tint);
            AssertBackground(InfoPanelImage, "InfoPanel280x90", Tint);
            AssertBackground(TrophiesBkgImage, "TrophiesPanel562x329", Tint);
            AssertBackground(BuildMenuPanelImage, "BuildMenuPanel512x512", Tint);

            // Changing the alpha recolours panels that already carry custom sprites and keeps
            // their sizes.
            AlphaElement.Value = Color.red;
            AssertBackground(inv, "PlayerInvPanel295x154", Color.red);
            AssertBackground(BuildMenuPanelImage, "BuildMenuPanel512x512", Color.red);

            // Rewritten as 40 by 30; the image watcher reloads it on a later frame, and the
            // sprite's rect and texture then match the new size.
            File.WriteAllBytes(PngPath("PlayerInvPanel295x154"), Png(40, 30));
            Assert.True(Game.FramesUntil(() => inv.sprite.texture.width == 40));
            Assert.Equal(new Vector2(40, 30), new Vector2(inv.sprite.rect.width, inv.sprite.texture.height));
        }
        finally
        {
            DeleteBackgrounds();
        }
    }

    [Fact]
    public void A_custom_background_whose_file_is_gone_logs_a_warning_and_leaves_no_sprite()
    {
        StartTinted();
        try
        {
            WriteBackgrounds();
            CustomUI.Value = Toggle.On;
            Assert.NotNull(InfoPanelImage.sprite);

            // The alpha change reloads the backgrounds: the deleted InfoPanel file logs a warning
            // and leaves a null sprite, while the other panels still load.
            File.Delete(PngPath("InfoPanel280x90"));
            AlphaElement.Value = Color.red;
            Assert.True(Game.Logged(LogLevel.Warning, "The file MUI_InfoPanel280x90.png couldn't be found"));
            Assert.Null(InfoPanelImage.sprite);
            AssertBackground(CraftingPanelImage, "CraftingPanel578x671", Color.red);
        }
        finally
        {
            DeleteBackgrounds();
        }
    }

    [Fact]
    public void Jewelcrafting_puts_its_embedded_backgrounds_on_the_panels_and_custom_backgrounds_win_over_them()
    {
        const string jc = "org.bepinex.plugins.jewelcrafting";
        Chainloader.PluginInfos[jc] = new PluginInfo();
        // A plug-in record without an instance plus the flag set here is all StartTinted needs to
        // build the GUI with the embedded sprites.
        JcInstalled = true; // as Awake sets it when Jewelcrafting is listed
        try
        {
            StartTinted();
            Image inv = Img(Gui("Player"), "Bkg");
            Assert.Same(JCspritePlayerInvPanel, inv.sprite);
            // Width 295 matches the PlayerInvPanel295x154 name of the embedded sprite.
            Assert.Equal(295, inv.sprite.rect.width);
            Assert.Same(JCspriteContainer, ContainerBkgImage.sprite);
            Assert.Same(JCspriteBuildMenuPanel, BuildMenuPanelImage.sprite);
            Assert.NotNull(BuildMenuPanelImage.sprite);
            var connect = Make<ConnectPanel>();
            Game.Frames();
            Assert.Same(JCspriteSkillsDialog, Img(connect.m_root, "Image/bkg").sprite);
            Assert.NotNull(JCspriteSkillsDialog);

            WriteBackgrounds();
            // Restarted with CustomUI on and the files present, the custom PNGs (10 + i by 5 + i)
            // must replace the embedded sprites.
            StartTinted(customBackgrounds: true);
            AssertBackground(Img(Gui("Player"), "Bkg"), "PlayerInvPanel295x154", Tint);
            AssertBackground(ContainerBkgImage, "ContainerPanel295x180", Tint);
            AssertBackground(BuildMenuPanelImage, "BuildMenuPanel512x512", Tint);
        }
        finally
        {
            Chainloader.PluginInfos.Remove(jc);
            JcInstalled = false;
            DeleteBackgrounds();
        }
    }

    [Fact]
    public void FejdStartup_Awake_clears_the_lit_panel_material_when_on_and_turning_it_off_gives_its_shader_back()
    {
        Game.Reset();
        ClearLitPanelMaterial.Value = Toggle.On;
        // On before FejdStartup wakes: only the material named "litpanel" gets UI/Default, the
        // other keeps the lit shader; turning the setting off gives the lit shader back.
        LitPanel((litpanel, other, lit) =>
        {
            Make<FejdStartup>();
            Assert.Same(Shader.Find("UI/Default"), litpanel.shader);
            Assert.Same(lit, other.shader);

            ClearLitPanelMaterial.Value = Toggle.Off;
            Assert.Same(lit, litpanel.shader);
        });
    }

    [Fact]
    public void FejdStartup_Awake_keeps_the_lit_panel_shader_while_off_and_turning_it_on_clears_it()
    {
        Game.Reset();
        // Left off, Awake keeps the lit shader; turning the setting on later must change it at
        // once, still only for "litpanel".
        LitPanel((litpanel, other, lit) =>
        {
            Make<FejdStartup>();
            Assert.Same(lit, litpanel.shader);

            ClearLitPanelMaterial.Value = Toggle.On;
            Assert.Same(Shader.Find("UI/Default"), litpanel.shader);
            Assert.Same(lit, other.shader);
        });
    }

    // Alpha (and custom backgrounds) set before Game.Start's objects, so their Awake patches see them.
    private static void StartTinted(bool customBackgrounds = false) => Game.Start(() =>
    {
        AlphaElement.Value = Tint;
        if (customBackgrounds) CustomUI.Value = Toggle.On;
    });

    /// <summary>
    /// AddComponent runs Awake at once, so any patch on Awake has applied before Make returns.
    /// </summary>
    private static T Make<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

    /// <summary>
    /// A path that isn't found makes Find return null, and the test then fails with a
    /// NullReferenceException at this lookup.
    /// </summary>
    private static Image Img(Component parent, string path) => parent.transform.Find(path).GetComponent<Image>();

    /// <summary>
    /// Paths are relative to the GUI's "root" child.
    /// </summary>
    private static Transform Gui(string path) => InventoryGui.instance.transform.Find("root/" + path);

    /// <summary>
    /// Only the parent link matters here, since the container looks its images up by name.
    /// </summary>
    private static Image Child(Component parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<Image>();
    }

    /// <summary>
    /// A non-public instance method of the loaded plug-in, found by name; a missing method makes
    /// the Invoke call throw.
    /// </summary>
    private static void PluginMessage(string name) =>
        typeof(MinimalUIPlugin).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(Game.Plugin, null);

    // One write, which the plug-in's watcher delivers on a later frame.
    private static void EditConfig(params string[] fromTo)
    {
        // fromTo holds pairs: an even index is the text to find, the next one its replacement;
        // each must be present, so a changed file fails at the assertion.
        string text = File.ReadAllText(Game.ConfigFile);
        for (int i = 0; i < fromTo.Length; i += 2)
        {
            Assert.Contains(fromTo[i], text);
            text = text.Replace(fromTo[i], fromTo[i + 1]);
        }
        File.WriteAllText(Game.ConfigFile, text);
    }

    private static StoreGui ShowStore(string traderName)
    {
        // A fresh store and trader on every call, so earlier tinting doesn't carry over; the
        // trader name picks the merchant panel case.
        var store = Make<StoreGui>();
        var trader = Make<Trader>();
        trader.m_name = traderName;
        store.Show(trader);
        return store;
    }

    // A "litpanel" material and another one, in a loaded asset bundle, for the check; then unloaded.
    private static void LitPanel(Action<Material, Material, Shader> check)
    {
        Shader lit = Shader.Find("Custom/LitPanel"), original = FejdStartupAwakePatch.originalShader;
        Material litpanel = new(lit) { name = "litpanel" }, other = new(lit) { name = "panel" };
        Material originalMaterial = FejdStartupAwakePatch.originalMaterial;
        var bundle = new AssetBundle(litpanel, other);
        try
        {
            check(litpanel, other, lit);
        }
        finally
        {
            bundle.Unload(true);
            FejdStartupAwakePatch.originalShader = original;
            FejdStartupAwakePatch.originalMaterial = originalMaterial;
        }
    }

    private static string PngPath(string name) => Path.Combine(Paths.ConfigPath, "MUI_" + name + ".png");

    // Each background gets its own size: 10 + i by 5 + i for its index in Backgrounds.
    private static void WriteBackgrounds()
    {
        // The index in Backgrounds fixes each size, e.g. PlayerInvPanel295x154 at index 6 gets a
        // 16 by 11 PNG.
        for (int i = 0; i < Backgrounds.Length; i++)
            File.WriteAllBytes(PngPath(Backgrounds[i]), Png(10 + i, 5 + i));
    }

    private static void AssertBackground(Image image, string name, Color color)
    {
        // An unknown name gives -1 and so an expected 9 by 4, which fails the size check.
        int i = Array.IndexOf(Backgrounds, name);
        Assert.Equal(new Vector2(10 + i, 5 + i), new Vector2(image.sprite.rect.width, image.sprite.rect.height));
        Assert.Equal(color, image.color);
    }

    // Removes the written backgrounds and lets the image watcher's pending reloads run.
    private static void DeleteBackgrounds()
    {
        foreach (string file in Directory.GetFiles(Paths.ConfigPath, "MUI_*.png")) File.Delete(file);
        // The pause gives the file watcher time to report the deletes, and the frames let its
        // reloads run before the next test.
        System.Threading.Thread.Sleep(200);
        Game.Frames(2);
    }

    // A real PNG: w x h transparent RGBA pixels.
    private static byte[] Png(int w, int h)
    {
        var pixels = new MemoryStream();
        // Each row is one filter byte plus 4 bytes per pixel, all zero, so no filter and
        // transparent black; 40 by 30 gives 30 * 161 = 4830 bytes before compression, and ToArray
        // still works after the zlib stream closes the MemoryStream.
        using (var z = new ZLibStream(pixels, CompressionLevel.Fastest)) z.Write(new byte[h * (1 + w * 4)]);
        var ihdr = new byte[13];
        // IHDR holds width and height big-endian, then bit depth 8 and colour type 6; compression,
        // filter and interlace stay 0.
        BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
        BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
        ihdr[8] = 8;
        ihdr[9] = 6;
        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", pixels.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        // A chunk is the big-endian data length, then type and data, then a CRC over type and data
        // only.
        byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray(), word = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(word, data.Length);
        png.Write(word);
        png.Write(body);
        // CRC-32 computed bit by bit, starting from all ones and inverted at the end as PNG
        // requires.
        uint crc = ~0u;
        foreach (byte b in body)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        BinaryPrimitives.WriteUInt32BigEndian(word, ~crc);
        png.Write(word);
    }
}
