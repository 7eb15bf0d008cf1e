/*
 * Checks that the replacement health, stamina, eitr, guardian power and food bars under the HUD
 * mirror the player's values, colours and timers. It also checks that switching each bar off
 * brings back the game's own panel and freezes the replacement. Tests set fields on the Player
 * returned by Game.Start and let frames or game time pass with Game.Frames and Game.RunFor. They
 * then read texts, fill values, widths and colours through CustomBars and through child lookups by
 * path. FlashColours and StartWithPower hold the shared steps for flash timing and power
 * cooldowns.
 */
using System;
using MinimalUI.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MinimalUI.MinimalUIPlugin;
using Toggle = MinimalUI.MinimalUIPlugin.Toggle;

namespace MinimalUI.Tests;

public class HudBarTests
{
    /// <summary>
    /// Paths are relative to the HUD root, such as MUI_HPBar/fast/bar.
    /// </summary>
    private static GameObject Find(string path) => Game.HudRoot.Find(path).gameObject;
    private static Color Bkg(string bar) => Find(bar + "/bkg").GetComponent<Image>().color;
    /// <summary>
    /// Each bar has a fast and a slow layer, each with a child named bar that holds the fill Image.
    /// </summary>
    private static Color BarColour(string bar, string layer) => Find(bar + "/" + layer + "/bar").GetComponent<Image>().color;
    /// <summary>
    /// This is the laid-out rect width, used to check stretching and how far a bar is filled.
    /// </summary>
    private static float Width(string path) => Find(path).GetComponent<RectTransform>().rect.width;

    // The bar's bkg colour half a second into the first flash cycle after trigger, and once the six
    // one-second cycles are over.
    private static (Color during, Color after) FlashColours(string bar, Action trigger)
    {
        trigger();
        Game.RunFor(0.6f);
        Color during = Bkg(bar);
        // Another 6 s, 6.6 s in all, runs past the end of six one-second cycles, so the colour
        // must be back to normal.
        Game.RunFor(6f);
        return (during, Bkg(bar));
    }

    private static Player StartWithPower(float cooldown)
    {
        Player player = Game.Start();
        // Timer and StartingCooldown are static plugin members, so they are zeroed first;
        // StartGuardianPower must then fill StartingCooldown from the effect's cooldown, as the
        // power tests check.
        Timer = StartingCooldown = 0f;
        // A fresh StatusEffect gives the player a power whose cooldown the test controls.
        player.m_guardianSE = ScriptableObject.CreateInstance<StatusEffect>();
        player.m_guardianSE.m_cooldown = cooldown;
        Assert.True(player.StartGuardianPower());
        return player;
    }

    [Fact]
    public void HealthBar_after_a_frame_shows_cur_over_max_fraction_and_setting_colours()
    {
        Player player = Game.Start();
        player.m_health = 60f;
        HealthBarColor.Value = Color.green;
        Game.Frames();

        // 60 of 100 max health gives the text 60/100 and a fill of 0.6 on both layers.
        Assert.Equal("60/100", CustomBars.HealthText.text);
        Assert.Equal(0.6f, CustomBars.HealthBarFast.GetValue(), 4);
        Assert.Equal(0.6f, CustomBars.HealthBarSlow.GetValue(), 4);
        Assert.Equal(Color.green, BarColour("MUI_HPBar", "fast"));
        // The fast layer takes HealthBarColor and the slow layer takes HealthBarColor2.
        Assert.Equal(HealthBarColor2.Value, BarColour("MUI_HPBar", "slow"));
    }

    [Fact]
    public void HealthBar_stretch_On_sizes_the_bar_by_max_health_and_Off_keeps_its_size()
    {
        Player player = Game.Start();
        player.m_maxHealth = player.m_health = 150f;
        Game.Frames();
        // With stretch off, 150 max health still leaves the default width of 128.
        Assert.Equal(128f, Width("MUI_HPBar"));

        CustomHealthBarStretch.Value = Toggle.On;
        Game.Frames();
        // With stretch on, 150 health gives 192, which is 1.28 units per health, and the fill bar
        // widens with it.
        Assert.Equal(192f, Width("MUI_HPBar"));
        Assert.Equal(192f, Width("MUI_HPBar/fast/bar"));

        // 110 health is 140.8 units, rounded up.
        player.m_maxHealth = player.m_health = 110f;
        Game.Frames();
        Assert.Equal(141f, Width("MUI_HPBar"));
    }

    [Fact]
    public void Hit_leaving_health_under_25_flashes_the_health_bkg_then_restores_it()
    {
        Player player = Game.Start();
        Color original = Bkg("MUI_HPBar");
        // 30 health minus a 10 hit leaves 20, which is under 25 and triggers the flash.
        player.m_health = 30f;

        var (during, after) = FlashColours("MUI_HPBar", () => player.Damage(new HitData { m_damage = 10f }));

        Assert.Equal(HealthBarFlashColor.Value, during);
        Assert.NotEqual(original, during);
        Assert.Equal(original, after);
    }

    [Fact]
    public void Hit_does_not_flash_when_health_stays_at_25_or_flashing_is_Off()
    {
        Player player = Game.Start();
        Color original = Bkg("MUI_HPBar");

        // 100 - 75 leaves exactly 25, which is not under 25, so there is no flash; OnDamaged is
        // called directly here.
        Assert.Equal(original, FlashColours("MUI_HPBar", () => player.OnDamaged(new HitData { m_damage = 75f })).during);
        Assert.Equal(25f, player.GetHealth());

        HealthBarFlash.Value = Toggle.Off;
        // With flashing Off, even a drop to 15 keeps the background unchanged.
        Assert.Equal(original, FlashColours("MUI_HPBar", () => player.OnDamaged(new HitData { m_damage = 10f })).during);
    }

    [Fact]
    public void StaminaBar_after_a_frame_shows_cur_over_max_and_fraction()
    {
        Player player = Game.Start();
        player.m_maxStamina = 75f;
        player.m_stamina = 30f;
        Game.Frames();

        // 30 of 75 gives 0.4.
        Assert.Equal("30/75", CustomBars.StaminaText.text);
        Assert.Equal(0.4f, CustomBars.StaminaBarFast.GetValue(), 4);
        Assert.Equal(0.4f, CustomBars.StaminaBarSlow.GetValue(), 4);
        Assert.Equal(StaminaBarColor.Value, BarColour("MUI_StaminaBar", "fast"));
    }

    [Fact]
    public void StaminaBar_hide_On_hides_it_once_the_game_hide_timer_reaches_1_and_shows_it_on_use()
    {
        Player player = Game.Start();
        // After more than 1 s at full stamina, the bar still shows while hiding is Off.
        Game.RunFor(1.2f);
        Assert.True(Find("MUI_StaminaBar").activeSelf);

        CustomStaminaBarHide.Value = Toggle.On;
        Game.Frames();
        // Turning hide On hides an already-full bar on the next frame.
        Assert.False(Find("MUI_StaminaBar").activeSelf);

        // Spending stamina shows the bar again at once.
        player.m_stamina = 10f;
        Game.Frames();
        Assert.True(Find("MUI_StaminaBar").activeSelf);
        player.m_stamina = player.m_maxStamina;
        // After the refill it is still shown at 0.9 s and hidden by 1.1 s, so the one-second wait
        // counts from the refill.
        Game.RunFor(0.9f);
        Assert.True(Find("MUI_StaminaBar").activeSelf);
        Game.RunFor(0.2f);
        Assert.False(Find("MUI_StaminaBar").activeSelf);
    }

    [Fact]
    public void StaminaBar_flashes_when_empty_or_upgraded_only_while_flashing_is_On()
    {
        Game.Start();
        Color original = Bkg("MUI_StaminaBar");
        Color flash = StaminaBarFlashColor.Value;

        // Each call returns a (during, after) pair, compared as one tuple: the flash colour
        // mid-cycle and the first colour once the flashing is done.
        Assert.Equal((flash, original), FlashColours("MUI_StaminaBar", Hud.instance.StaminaBarEmptyFlash));
        Assert.Equal((flash, original), FlashColours("MUI_StaminaBar", Hud.instance.StaminaBarUppgradeFlash));

        StaminaBarFlash.Value = Toggle.Off;
        // With flashing Off, the background never changes mid-cycle.
        Assert.Equal(original, FlashColours("MUI_StaminaBar", Hud.instance.StaminaBarEmptyFlash).during);
        Assert.Equal(original, FlashColours("MUI_StaminaBar", Hud.instance.StaminaBarUppgradeFlash).during);
    }

    [Fact]
    public void EitrBar_shows_cur_over_max_and_fraction_and_hide_On_hides_it_once_the_timer_reaches_1()
    {
        Player player = Game.Start();
        player.m_maxEitr = 50f;
        player.m_eitr = 20f;
        Game.RunFor(1.2f);

        // 20 of 50 gives 0.4.
        Assert.Equal("20/50", CustomBars.EitrText.text);
        Assert.Equal(0.4f, CustomBars.EitrBarFast.GetValue(), 4);
        Assert.Equal(0.4f, CustomBars.EitrBarSlow.GetValue(), 4);
        Assert.Equal(EitrBarColor.Value, BarColour("MUI_EitrBar", "fast"));

        CustomEitrBarHide.Value = Toggle.On;
        Game.Frames();
        // Hide On does not hide a bar that is below max.
        Assert.True(Find("MUI_EitrBar").activeSelf);
        // Filling eitr starts the same one-second wait as stamina.
        player.m_eitr = 50f;
        Game.RunFor(0.9f);
        Assert.True(Find("MUI_EitrBar").activeSelf);
        Game.RunFor(0.2f);
        Assert.False(Find("MUI_EitrBar").activeSelf);
    }

    [Fact]
    public void EitrBar_flashes_when_empty_or_upgraded_only_while_flashing_is_On()
    {
        Game.Start();
        Color original = Bkg("MUI_EitrBar");
        Color flash = EitrBarFlashColor.Value;

        Assert.Equal((flash, original), FlashColours("MUI_EitrBar", Hud.instance.EitrBarEmptyFlash));
        Assert.Equal((flash, original), FlashColours("MUI_EitrBar", Hud.instance.EitrBarUppgradeFlash));

        EitrBarFlash.Value = Toggle.Off;
        // Only the empty flash is checked with flashing Off.
        Assert.Equal(original, FlashColours("MUI_EitrBar", Hud.instance.EitrBarEmptyFlash).during);
    }

    [Fact]
    public void PowerBar_on_cooldown_shows_the_time_and_fills_then_shows_ready()
    {
        StartWithPower(10f);
        // Starting the power copies its cooldown into StartingCooldown.
        Assert.Equal(10f, StartingCooldown);
        Game.Frames();
        Assert.Equal("Cooldown: 10", CustomBars.GpText.text);
        float start = Width("MUI_GuardianPowerBar/fast/bar");

        Game.RunFor(5f);
        Assert.Equal("Cooldown: 5", CustomBars.GpText.text);
        // Halfway through the cooldown the fill has grown; the loose 50 to 70 range keeps frame
        // timing from failing the check.
        Assert.InRange(Width("MUI_GuardianPowerBar/fast/bar"), start + 50f, start + 70f);

        Game.RunFor(5.1f);
        // Once the cooldown has run out, the text is the localized ready string.
        Assert.Equal(Localization.instance.Localize("$hud_ready"), CustomBars.GpText.text);
    }

    [Fact]
    public void PowerBar_next_use_after_ready_starts_empty_with_the_new_cooldown()
    {
        Player player = StartWithPower(10f);
        // 10.5 s passes the first 10 s cooldown, so the power is ready.
        Game.RunFor(10.5f);

        player.m_guardianSE.m_cooldown = 4f;
        Assert.True(player.StartGuardianPower());
        // The bar must restart empty for the 4 s cooldown rather than carry over the full bar of
        // the ready state.
        Game.RunFor(2.5f);

        // 2.5 s of a 4 s cooldown.
        Assert.InRange(Width("MUI_GuardianPowerBar/fast/bar"), 76f, 84f);
        // With 1.5 s remaining, the text reads 2.
        Assert.Equal("Cooldown: 2", CustomBars.GpText.text);
    }

    [Fact]
    public void FoodBar_shows_a_sized_segment_icon_and_time_per_food_and_hides_the_rest()
    {
        Player player = Game.Start();
        // Base health sets where the first food segment starts.
        player.m_baseHP = 25f;
        Sprite[] icons = { Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero), Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero) };
        for (int i = 0; i < 2; i++)
            player.EatFood(new ItemDrop.ItemData { m_shared = { m_name = "food" + i, m_food = 25f * (i + 1), m_foodBurnTime = 600f, m_icons = new[] { icons[i] } } });
        // Remaining times are set directly after eating: 61 s and 45 s.
        player.GetFoods()[0].m_time = 61f;
        player.GetFoods()[1].m_time = 45f;
        // UpdateFood is called directly instead of running a frame.
        Hud.instance.UpdateFood(player);

        RectTransform seg0 = Find("MUI_FoodBar/Food/foodbar0").GetComponent<RectTransform>();
        RectTransform seg1 = Find("MUI_FoodBar/Food/foodbar1").GetComponent<RectTransform>();
        // At 1.28 units per health, a base of 25 puts segment 0 at x 32 with width 25 × 1.28 = 32;
        // segment 1 starts at 50 × 1.28 = 64 and is 50 × 1.28 = 64 wide.
        Assert.Equal((32f, 32f), (seg0.anchoredPosition.x, seg0.rect.width));
        Assert.Equal((64f, 64f), (seg1.anchoredPosition.x, seg1.rect.width));
        // Only as many segments, icons and times show as there are foods, so the third slot is
        // hidden.
        Assert.False(Find("MUI_FoodBar/Food/foodbar2").activeSelf);
        for (int i = 0; i < 2; i++)
        {
            Assert.True(Find($"MUI_FoodBar/food{i}/foodicon{i}").activeInHierarchy);
            Assert.Same(icons[i], Find($"MUI_FoodBar/food{i}/foodicon{i}").GetComponent<Image>().sprite);
        }
        Assert.False(Find("MUI_FoodBar/food2/foodicon2").activeSelf);
        Assert.False(Find("MUI_FoodBar/food2/time").activeSelf);
        // 61 s reads 2m, while under a minute shows seconds, such as 45s.
        Assert.Equal("2m", Find("MUI_FoodBar/food0/time").GetComponent<Text>().text);
        Assert.Equal("45s", Find("MUI_FoodBar/food1/time").GetComponent<Text>().text);
    }

    [Fact]
    public void UseHealthBar_Off_shows_the_game_health_hides_MUI_HPBar_and_stops_its_updates()
    {
        Player player = Game.Start();
        CustomHealthBar.Value = Toggle.Off;
        player.m_health = 40f;
        Game.Frames();

        Assert.True(Find("healthpanel/Health").activeSelf);
        Assert.False(Find("MUI_HPBar").activeSelf);
        // The text stays at 100/100 after health fell to 40, so updates stopped while the bar was
        // Off.
        Assert.Equal("100/100", CustomBars.HealthText.text);

        CustomHealthBar.Value = Toggle.On;
        Game.Frames();
        Assert.False(Find("healthpanel/Health").activeSelf);
        Assert.True(Find("MUI_HPBar").activeSelf);
        // Turning it back On swaps the panels and catches up to 40/100 on the next frame.
        Assert.Equal("40/100", CustomBars.HealthText.text);
    }

    [Fact]
    public void UseStaminaBar_Off_shows_the_game_stamina_panel_hides_MUI_StaminaBar_and_stops_its_updates()
    {
        Player player = Game.Start();
        CustomStaminaBar.Value = Toggle.Off;
        player.m_stamina = 20f;
        Game.Frames();

        Assert.True(Find("staminapanel").activeSelf);
        Assert.False(Find("MUI_StaminaBar").activeSelf);
        // The text keeps the 50/50 it showed before the bar was switched Off, though stamina is
        // now 20.
        Assert.Equal("50/50", CustomBars.StaminaText.text);

        CustomStaminaBar.Value = Toggle.On;
        Game.Frames();
        Assert.False(Find("staminapanel").activeSelf);
        Assert.Equal("20/50", CustomBars.StaminaText.text);
    }

    [Fact]
    public void Eitr_food_and_power_bars_Off_show_the_game_parts_and_stop_their_updates()
    {
        Player player = StartWithPower(10f);
        player.EatFood(new ItemDrop.ItemData { m_shared = { m_name = "food", m_food = 20f, m_foodBurnTime = 50f } });
        // One frame with the bars On records the food and power state before they are switched
        // Off.
        Game.Frames();
        CustomEitrBar.Value = CustomFoodBar.Value = CustomGpBar.Value = Toggle.Off;
        player.m_maxEitr = player.m_eitr = 40f;
        Game.RunFor(3f);

        Assert.True(Find("eitrpanel").activeSelf);
        Assert.False(Find("MUI_EitrBar").activeSelf);
        // 3 s after the switch, the eitr text still reads 0/0, the food time 49s and the power
        // Cooldown: 10, all values from before the change.
        Assert.Equal("0/0", CustomBars.EitrText.text);
        Assert.True(Find("healthpanel/food0").activeSelf);
        Assert.False(Find("MUI_FoodBar").activeSelf);
        Assert.Equal("49s", Find("MUI_FoodBar/food0/time").GetComponent<Text>().text);
        Assert.False(Find("MUI_GuardianPowerBar").activeSelf);
        Assert.Equal("Cooldown: 10", CustomBars.GpText.text);
    }

    [Fact]
    public void UsePowerBar_Off_puts_the_power_icon_back_where_the_game_had_it_and_shows_its_texts()
    {
        Game.Start();
        Transform gp = Game.HudRoot.Find("GuardianPower");
        Vector2 Pos(string child) => gp.Find(child).GetComponent<RectTransform>().anchoredPosition;
        // While the power bar is On, Name sits away from the game's spot.
        Assert.NotEqual(new Vector2(0f, -4f), Pos("Name"));

        // No frame runs after the change, so the game's layout comes back as soon as the setting
        // changes.
        CustomGpBar.Value = Toggle.Off;

        // Where the game's Hud lays them out.
        Assert.Equal(new Vector2(0f, -4f), Pos("Name"));
        Assert.Equal(Vector2.zero, Pos("Icon"));
        Assert.Equal(Vector2.zero, Pos("Bkg"));
        Assert.True(gp.Find("TimeText").gameObject.activeSelf);
        Assert.True(gp.Find("Name").gameObject.activeSelf);
        Assert.False(Find("MUI_GuardianPowerBar").activeSelf);

        CustomGpBar.Value = Toggle.On;
        // Back On, the icon moves away from zero again and TimeText is hidden.
        Assert.NotEqual(Vector2.zero, Pos("Icon"));
        Assert.False(gp.Find("TimeText").gameObject.activeSelf);
    }
}
