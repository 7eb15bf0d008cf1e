/*
 * Connects the game's HUD updates to a set of custom bars through Harmony postfixes on Hud and
 * Player methods. Each postfix runs after the game's own method and checks its config toggle. It
 * then passes the player's current and maximum values to the matching bar class, optionally
 * widening the bar in proportion to the maximum. Flash postfixes tint the fast and slow layers of
 * a bar with one configured color. CustomBars holds the static references these postfixes read, so
 * a bar's references must be assigned before its toggle is on and the game calls the patched
 * method.
 */
using MinimalUI.UI;
using MinimalUI.UI.Bars;
using MinimalUI.UI.MonoScripts;
using UnityEngine;
using UnityEngine.UI;

namespace MinimalUI
{
    public class Constants
    {
        internal const string RandyMinimalGUID = "exampleauthor.mods.minimalstatuseffects";
        internal const string RandyELGUID = "exampleauthor.mods.epicloot";
        internal const string MUI_MapName = "MUIMap";
        internal const string GuardianPowerName = "GuardianPower";
        internal const string Name = "Name";
        /// <summary>
        /// SpriteFix looks children up by the literal strings "fast", "slow" and "bar" rather than
        /// these constants, so renaming a child in a bar prefab means changing both places.
        /// </summary>
        internal const string FastGuiBar = "fast";
        internal const string SlowGuiBar = "slow";
        internal const string Bar = "bar";
        internal const string HealthText = "HealthText"; 
        internal const string TimeText = "TimeText"; 
        internal const string Bkg = "Bkg";
        internal const string Border = "Border";
        internal const string Blur = "blur";
        internal const string Darken = "Darken";
        internal const string HotKeyBar = "HotKeyBar";
        internal const string SelectedInfo = "SelectedInfo";
        internal const string QuickSlotsHotkeyBar = "QuickSlotsHotkeyBar";
        internal const string Texts = "Texts";
        internal const string Skills = "Skills";
        internal const string Trophies = "Trophies";
        internal const string PVP = "PVP";
        // Cell size in screen pixels of the edit mode grid and of DragNDrop's snapping.
        internal const int GridCellSize = 20;
        /// <summary>
        /// Color32 channels run from 0 to 255 and convert implicitly to Color's 0 to 1 range, so
        /// (255, 85, 85, 255) becomes about (1, 0.33, 0.33, 1).
        /// </summary>
        internal static readonly Color defaultHBColor = new Color32(255, 85, 85, 255); // Red
        internal static readonly Color defaultHBColor2 = new Color32(255, 216, 0, 255); // Yellow
        internal static readonly Color defaultstaminaColor = new Color32(255, 243, 75, 255);
        internal static readonly Color defaultstaminaColor2 = new Color32(128, 128, 128, 255);
        internal static readonly Color defaulteitrColor = new Color32(255, 75, 239, 255); // pink like sauce
        internal static readonly Color defaulteitrColor2 = new Color32(128, 128, 128, 255);
        internal static readonly Color defaultGPColor = new Color32(204, 112, 0, 255);
        /// <summary>
        /// Unlike the other defaults this field is neither readonly nor const, so any code with
        /// access can replace it at runtime.
        /// </summary>
        internal static Color _defaultGpColor2 = new Color32(255, 216, 0, 255);
    }

    /// <summary>
    /// Static holders for the pieces of each bar. Health, stamina and eitr each have a root, slow
    /// and fast GuiBar layers, a text, an animator and two flash components. The guardian power bar
    /// has no animator or flash fields, and the food bar keeps a panel, a root, three slots and an
    /// icon.
    /// </summary>
    public class CustomBars
    {
        public const string ObjectHealthName = "MUI_HPBar";
        internal static RectTransform HealthBarRoot;
        internal static GuiBar HealthBarSlow;
        internal static GuiBar HealthBarFast;
        internal static TMPro.TMP_Text HealthText;
        internal static Animator HealthAnimator;
        public static ColoredFlash HealthFastColorFlash;
        public static ColoredFlash HealthSlowColorFlash;
        public const string ObjectStaminaName = "MUI_StaminaBar";
        internal static RectTransform StaminaBarRoot;
        internal static GuiBar StaminaBarSlow;
        internal static GuiBar StaminaBarFast;
        internal static TMPro.TMP_Text StaminaText;
        internal static Animator StaminaAnimator;
        public static ColoredFlash StaminaFastColorFlash;
        public static ColoredFlash StaminaSlowColorFlash;
        public const string ObjectEitrName = "MUI_EitrBar";
        internal static RectTransform EitrBarRoot;
        internal static GuiBar EitrBarSlow;
        internal static GuiBar EitrBarFast;
        internal static TMPro.TMP_Text EitrText;
        internal static Animator EitrAnimator;
        public static ColoredFlash EitrFastColorFlash;
        public static ColoredFlash EitrSlowColorFlash;
        public const string ObjectGpName = "MUI_GuardianPowerBar";
        internal static RectTransform GpBarRoot;
        internal static GuiBar GpBarSlow;
        internal static GuiBar GpBarFast;
        internal static TMPro.TMP_Text GpText;
        public const string ObjectFoodName = "MUI_FoodBar";
        /// <summary>
        /// The constant suffixes count from 1 while the object names count from 0, so
        /// ObjectFoodName1 is "food0".
        /// </summary>
        public const string ObjectFoodName1 = "food0";
        public const string ObjectFoodName2 = "food1";
        public const string ObjectFoodName3 = "food2";
        internal static RectTransform FoodPanel;
        internal static RectTransform FoodBarRoot;
        public static RectTransform Food0;
        public static RectTransform Food1;
        public static RectTransform Food2;
        public static RectTransform Foodicon;

        /// <summary>
        /// Builds the five bars in this fixed order. No config toggle is checked here, so every bar
        /// is created whether or not it is later enabled.
        /// </summary>
        public static void Create()
        {
            HealthBar.Create();
            StaminaBar.Create();
            EitrBar.Create();
            GpBar.Create();
            FoodBar.Create();
        }

        /// <summary>
        /// Expects root to have children "fast" and "slow", each with a child "bar" holding an
        /// Image. A missing child makes Transform.Find return null and the chained call throw.
        /// Setting the type to Simple after assigning the sprite draws the whole sprite stretched
        /// over the rect, with no slicing or tiling.
        /// </summary>
        public static void SpriteFix(RectTransform root)
        {
            root.Find("fast").Find("bar").GetComponent<Image>().sprite = MinimalUIPlugin.CustomBarBackground;
            root.Find("slow").Find("bar").GetComponent<Image>().sprite = MinimalUIPlugin.CustomBarBackground;
            root.Find("fast").Find("bar").GetComponent<Image>().type = Image.Type.Simple;
            root.Find("slow").Find("bar").GetComponent<Image>().type = Image.Type.Simple;
        }
    }

    // Health Bar Stuff
    [HarmonyLib.HarmonyPatch(typeof(Hud), "UpdateHealth")]
    static class HudUpdateHealthPatch
    {
        /// <summary>
        /// Runs after every call of the game's Hud.UpdateHealth, so the custom bar is refreshed as
        /// often as the game's own health display.
        /// </summary>
        static void Postfix(Hud __instance, Player player)
        {
            // The rest runs only while CustomHealthBar is Toggle.On.
            if (MinimalUIPlugin.CustomHealthBar.Value != MinimalUIPlugin.Toggle.On)
                return;
            
            HealthBar.UpdateHealth(player.GetMaxHealth(), player.GetHealth());

            if (MinimalUIPlugin.CustomHealthBarStretch.Value != MinimalUIPlugin.Toggle.On)
                return;
            // Width is 32 units per 25 maximum health: 100 gives 100 / 25 * 32 = 128, and 150
            // gives 192. The math is done in double and then cast to float.
            HudUpdateHealthPatch.SetHealthBarSize((float)(player.GetMaxHealth() / 25.0 * 32.0));
        }

        public static void SetHealthBarSize(float size)
        {
            // Rounding up keeps the width whole, so 137.6 becomes 138. The stamina and eitr sizes
            // are not rounded.
            size = Mathf.Ceil(size);
            // The root and both layers get the same width so the fast and slow layers stay aligned
            // with the frame.
            CustomBars.HealthBarRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
            CustomBars.HealthBarSlow.SetWidth(size);
            CustomBars.HealthBarFast.SetWidth(size);
        }
    }

    // Stamina Bar Stuff
    [HarmonyLib.HarmonyPatch(typeof(Hud), "UpdateStamina")]
    static class HudUpdateStaminaPatch
    {
        static void Postfix(Hud __instance, Player player, float dt)
        {
            if (MinimalUIPlugin.CustomStaminaBar.Value != MinimalUIPlugin.Toggle.On)
                return;

            StaminaBar.UpdateStamina(player.GetMaxStamina(), player.GetStamina());
            
            // Stretching does not depend on the hide option below. It uses the same 32 units per
            // 25 maximum, so 75 stamina gives a width of 96.
            if (MinimalUIPlugin.CustomStaminaBarStretch.Value == MinimalUIPlugin.Toggle.On)
                HudUpdateStaminaPatch.SetStaminaBarSize((float)(player.GetMaxStamina() / 25.0 * 32.0), __instance);

            if (MinimalUIPlugin.CustomStaminaBarHide.Value != MinimalUIPlugin.Toggle.On) return;
            // Reached only when CustomStaminaBarHide is On. The bar shows while the game's
            // stamina hide timer is below 1.0 and hides once the timer reaches it.
            if(__instance.m_staminaHideTimer < 1.0f) CustomBars.StaminaBarRoot.gameObject.SetActive(true);
            else CustomBars.StaminaBarRoot.gameObject.SetActive(false);

        }
        /// <summary>
        /// The Hud argument is not read. Only the width is applied, to the root and both layers,
        /// without rounding.
        /// </summary>
        public static void SetStaminaBarSize(float size, Hud __instance)
        {
            CustomBars.StaminaBarRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
            CustomBars.StaminaBarSlow.SetWidth(size);
            CustomBars.StaminaBarFast.SetWidth(size);
        }
    }

    // Eitr Bar Stuff
    [HarmonyLib.HarmonyPatch(typeof(Hud), "UpdateEitr")]
    static class HudUpdateEitrPatch
    {
        static void Postfix(Hud __instance, Player player, float dt)
        {
            if (MinimalUIPlugin.CustomEitrBar.Value != MinimalUIPlugin.Toggle.On)
                return;
            
            EitrBar.UpdateEitr(player.GetMaxEitr(), player.GetEitr());
            
            // Same pattern as stamina: 50 maximum eitr gives a width of 64, and visibility follows
            // the game's eitr hide timer with the same 1.0 threshold.
            if (MinimalUIPlugin.CustomEitrBarStretch.Value == MinimalUIPlugin.Toggle.On)
                HudUpdateEitrPatch.SetEitrBarSize((float)(player.GetMaxEitr() / 25.0 * 32.0));

            if (MinimalUIPlugin.CustomEitrBarHide.Value != MinimalUIPlugin.Toggle.On) return;
            if (__instance.m_eitrHideTimer < 1.0f) CustomBars.EitrBarRoot.gameObject.SetActive(true);
            else CustomBars.EitrBarRoot.gameObject.SetActive(false);

        }
        public static void SetEitrBarSize(float size)
        {
            CustomBars.EitrBarRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
            CustomBars.EitrBarSlow.SetWidth(size);
            CustomBars.EitrBarFast.SetWidth(size);
        }
    }

    // Food bar stuffs
    [HarmonyLib.HarmonyPatch(typeof(Hud), "UpdateFood")]
    static class HudUpdateFoodPatch
    {
        static void Postfix(Hud __instance, Player player)
        {
            if (MinimalUIPlugin.CustomFoodBar.Value != MinimalUIPlugin.Toggle.On)
                return;
            
            // Unlike the other bars, the whole Player is passed on rather than a current and a
            // maximum value.
            FoodBar.UpdateFood(player);
        }
    }

    // GP Stuff
    [HarmonyLib.HarmonyPatch(typeof(Hud), "UpdateGuardianPower")]
    static class Hud_UpdateGuardianPower_Patch
    {

        static void Postfix(Hud __instance, Player player)
        {
            if (MinimalUIPlugin.CustomGpBar.Value != MinimalUIPlugin.Toggle.On)
                return;
            
            // UpdateGuardianPower takes no arguments, so the player passed to this postfix is not
            // forwarded.
            GpBar.UpdateGuardianPower();
        }
    }

    // Cooldown time
    [HarmonyLib.HarmonyPatch(typeof(Player), "StartGuardianPower")]
    static class Player_StartGuardianPower_Patch
    {
        static void Postfix(Player __instance)
        {
            // StartingCooldown is set only when the call started a cooldown. The value is read
            // from the local player, not from __instance.
            if (__instance.m_guardianPowerCooldown <= 0f)
                return;
            MinimalUIPlugin.StartingCooldown = Player.m_localPlayer.m_guardianPowerCooldown;
        }
    }


    // Health Bar Flash Stuff
    [HarmonyLib.HarmonyPatch(typeof(Hud), "FlashHealthBar")]
    static class HudFlashHealthBarPatch
    {
        static void Postfix(Hud __instance)
        {
            // Flashes only when both HealthBarFlash and CustomHealthBar are Toggle.On.
            if (MinimalUIPlugin.HealthBarFlash.Value != MinimalUIPlugin.Toggle.On ||
                MinimalUIPlugin.CustomHealthBar.Value != MinimalUIPlugin.Toggle.On)
                return;
            
            // Both layers get the same color in the same call so they flash together.
            CustomBars.HealthFastColorFlash.Flash(MinimalUIPlugin.HealthBarFlashColor.Value);
            CustomBars.HealthSlowColorFlash.Flash(MinimalUIPlugin.HealthBarFlashColor.Value);
        }
    }

    // Health Bar Low Player Health Flash Stuff
    [HarmonyLib.HarmonyPatch(typeof(Player), "OnDamaged")]
    static class PlayerOnDamagedPatch
    {
        static void Postfix(Player __instance)
        {
            if (MinimalUIPlugin.HealthBarFlash.Value != MinimalUIPlugin.Toggle.On ||
                MinimalUIPlugin.CustomHealthBar.Value != MinimalUIPlugin.Toggle.On) 
                return;
            // The low-health flash uses an absolute 25 rather than a share of the maximum: 24.9
            // flashes and 25 does not, whatever the player's maximum health is.
            if (__instance.GetHealth() >= 25.0f) 
                return;
            
            CustomBars.HealthFastColorFlash.Flash(MinimalUIPlugin.HealthBarFlashColor.Value);
            CustomBars.HealthSlowColorFlash.Flash(MinimalUIPlugin.HealthBarFlashColor.Value);
        }
    }


    // Stamina Bar Flash Stuffs 

    // No stamina flash
    [HarmonyLib.HarmonyPatch(typeof(Hud), nameof(Hud.StaminaBarEmptyFlash))]
    static class HudStaminaBarNoStaminaFlashPatch
    {
        /// <summary>
        /// nameof makes the compiler check that Hud.StaminaBarEmptyFlash exists. The string-named
        /// targets in this file are only resolved when Harmony applies the patches.
        /// </summary>
        static void Postfix(Hud __instance)
        {
            if (MinimalUIPlugin.StaminaBarFlash.Value != MinimalUIPlugin.Toggle.On ||
                MinimalUIPlugin.CustomStaminaBar.Value != MinimalUIPlugin.Toggle.On)
                return;
            CustomBars.StaminaFastColorFlash.Flash(MinimalUIPlugin.StaminaBarFlashColor.Value);
            CustomBars.StaminaSlowColorFlash.Flash(MinimalUIPlugin.StaminaBarFlashColor.Value);
        }
    }

    // Stamina upgrade flash
    [HarmonyLib.HarmonyPatch(typeof(Hud), "StaminaBarUppgradeFlash")]
    static class HudStaminaBarUpgradeStaminaFlashPatch
    {
        /// <summary>
        /// The target name in the attribute must match the game's method name character for
        /// character, or Harmony finds no method to patch.
        /// </summary>
        static void Postfix(Hud __instance)
        {
            if (MinimalUIPlugin.StaminaBarFlash.Value != MinimalUIPlugin.Toggle.On ||
                MinimalUIPlugin.CustomStaminaBar.Value != MinimalUIPlugin.Toggle.On)
                return;
            // The upgrade and empty events use the same StaminaBarFlashColor, so they look
            // identical on the bar.
            CustomBars.StaminaFastColorFlash.Flash(MinimalUIPlugin.StaminaBarFlashColor.Value);
            CustomBars.StaminaSlowColorFlash.Flash(MinimalUIPlugin.StaminaBarFlashColor.Value);
        }
    }


    // Eitr Bar Flash Stuffs 

    // No eitr flash
    [HarmonyLib.HarmonyPatch(typeof(Hud), "EitrBarEmptyFlash")]
    static class HudEitrBarNoEitrFlashPatch
    {
        static void Postfix(Hud __instance)
        {
            if (MinimalUIPlugin.EitrBarFlash.Value != MinimalUIPlugin.Toggle.On ||
                MinimalUIPlugin.CustomEitrBar.Value != MinimalUIPlugin.Toggle.On)
                return;
            // Like stamina, both eitr flash events share EitrBarFlashColor and need both
            // EitrBarFlash and CustomEitrBar on.
            CustomBars.EitrFastColorFlash.Flash(MinimalUIPlugin.EitrBarFlashColor.Value);
            CustomBars.EitrSlowColorFlash.Flash(MinimalUIPlugin.EitrBarFlashColor.Value);
        }
    }

    // Eitr upgrade flash
    [HarmonyLib.HarmonyPatch(typeof(Hud), "EitrBarUppgradeFlash")]
    static class HudEitrBarUpgradeEitrFlashPatch
    {
        static void Postfix(Hud __instance)
        {
            if (MinimalUIPlugin.EitrBarFlash.Value != MinimalUIPlugin.Toggle.On ||
                MinimalUIPlugin.CustomEitrBar.Value != MinimalUIPlugin.Toggle.On)
                return;
            CustomBars.EitrFastColorFlash.Flash(MinimalUIPlugin.EitrBarFlashColor.Value);
            CustomBars.EitrSlowColorFlash.Flash(MinimalUIPlugin.EitrBarFlashColor.Value);
        }
    }
}
