/*
 * Adds a guardian power cooldown bar and rearranges the game's own guardian power widgets around
 * the health bar. Create clones the health bar and moves the power's icon, background and name. It
 * caches the bar parts in CustomBars and records the original widget positions in plugin fields.
 * UpdateGuardianPower fills the bar as the cooldown elapses. It keeps its progress in the shared
 * MinimalUIPlugin.Timer and StartingCooldown fields, which persist between calls.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MinimalUI.UI
{
    public class GpBar
    {
        /// <summary>
        /// Most of the layout depends on CustomBars.HealthBarRoot. Without it, no GuiBars or text
        /// are cached by this call and most of the setup below is skipped.
        /// </summary>
        internal static void Create()
        {
            try
            {
                Transform gp = MinimalUIPlugin.HudrootTransform.Find("GuardianPower");
                CustomBars.GpBarRoot = UnityEngine.Object.Instantiate(Hud.instance.m_healthBarRoot, MinimalUIPlugin.HudrootTransform);
                CustomBars.GpBarRoot.gameObject.name = "MUI_GuardianPowerBar";
                MinimalUIPlugin.ApplyDragWindowCntrl(CustomBars.GpBarRoot.gameObject);
                MinimalUIPlugin.ApplyDragWindowCntrl(gp.gameObject);

                // The game widgets' anchored positions are stored before they are moved below.
                MinimalUIPlugin.GpNamePos = gp.Find("Name").GetComponent<RectTransform>().anchoredPosition;
                MinimalUIPlugin.GpIconPos = gp.Find("Icon").GetComponent<RectTransform>().anchoredPosition;
                MinimalUIPlugin.GpBkgPos = gp.Find("Bkg").GetComponent<RectTransform>().anchoredPosition;
                gp.Find("TimeText").gameObject.SetActive(false);
                gp.Find("Name").gameObject.SetActive(false);

                if (CustomBars.HealthBarRoot != null)
                {
                    Vector3 position = CustomBars.HealthBarRoot.transform.position;
                    // The name, icon and background are placed at fixed offsets from the health
                    // bar's x and the new bar's y.
                    gp.Find("Name").GetComponent<RectTransform>().anchoredPosition = new Vector2(position.x - 150, CustomBars.GpBarRoot.GetComponent<RectTransform>().anchoredPosition.y - 75);
                    gp.Find("Icon").GetComponent<RectTransform>().anchoredPosition = new Vector2(position.x - 210, CustomBars.GpBarRoot.GetComponent<RectTransform>().anchoredPosition.y - 100);
                    gp.Find("Bkg").GetComponent<RectTransform>().anchoredPosition = new Vector2(position.x - 210, CustomBars.GpBarRoot.GetComponent<RectTransform>().anchoredPosition.y - 97);
                    gp.Find("TimeText").gameObject.SetActive(false);

                    int angle = 90 - (MinimalUIPlugin.CustomGpBarRotation.Value / 90 % 4) * 90;

                    CustomBars.GpBarRoot.localEulerAngles = new Vector3(0, 0, angle);
                    CustomBars.GpBarFast = CustomBars.GpBarRoot.Find("fast").GetComponent<GuiBar>();
                    CustomBars.GpBarSlow = CustomBars.GpBarRoot.Find("slow").GetComponent<GuiBar>();

                    // Image.Type.Simple draws the custom sprite scaled to the rect instead of
                    // sliced or tiled.
                    CustomBars.GpBarRoot.Find("fast").Find("bar").GetComponent<Image>().sprite = MinimalUIPlugin.CustomBarBackground;
                    CustomBars.GpBarRoot.Find("slow").Find("bar").GetComponent<Image>().sprite = MinimalUIPlugin.CustomBarBackground;
                    CustomBars.GpBarRoot.Find("fast").Find("bar").GetComponent<Image>().type = Image.Type.Simple;
                    CustomBars.GpBarRoot.Find("slow").Find("bar").GetComponent<Image>().type = Image.Type.Simple;

                    CustomBars.GpBarRoot.Find("fast").Find("bar").Find("HealthText").gameObject.SetActive(false);

                    CustomBars.GpBarRoot.GetComponent<RectTransform>().anchoredPosition = new Vector2(position.x, CustomBars.GpBarRoot.GetComponent<RectTransform>().anchoredPosition.y + 45);
                    // The text is cloned as a TextMeshPro component and turned back by -angle, so
                    // it reads level on a rotated bar.
                    CustomBars.GpText = UnityEngine.Object.Instantiate(CustomBars.GpBarRoot.Find("fast").Find("bar").Find("HealthText").GetComponent<TMPro.TMP_Text>(), CustomBars.GpBarRoot);
                    CustomBars.GpText.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, -angle);
                }

                // GpText can still be null if the health-bar block above was skipped and no text
                // was cached earlier.
                if (CustomBars.GpText != null)
                {
                    CustomBars.GpText.GetComponent<RectTransform>().localScale = new Vector3(0.9f, 0.9f, 1);
                    Outline outline = CustomBars.GpText.gameObject.AddComponent<Outline>();
                    outline.effectColor = Color.black;
                    outline.effectDistance = new Vector2(0.5f, 0.5f);
                    CustomBars.GpText.gameObject.SetActive(true);
                }

                CustomBars.GpBarRoot.Find("border").GetComponent<RectTransform>().localScale = new Vector3(1, 0.85f, 1);
                CustomBars.GpBarRoot.Find("bkg").GetComponent<RectTransform>().localScale = new Vector3(1, 0.85f, 1);

                // Returning here skips the fast-bar scaling, the smoothing copy and the saving of
                // position, scale and rotation.
                if (CustomBars.GpBarFast == null) return;
                CustomBars.GpBarFast.GetComponent<RectTransform>().localScale = new Vector3(1, 0.85f, 1);

                if (CustomBars.GpBarSlow != null)
                {
                    CustomBars.GpBarSlow.GetComponent<RectTransform>().localScale = new Vector3(1, 0.85f, 1);
                }

                // Smoothing is taken from the game's second stamina fast bar, not from a guardian
                // power bar.
                CustomBars.GpBarFast.m_smoothDrain = Hud.instance.m_staminaBar2Fast.m_smoothDrain;
                CustomBars.GpBarFast.m_changeDelay = Hud.instance.m_staminaBar2Fast.m_changeDelay;
                CustomBars.GpBarFast.m_smoothSpeed = Hud.instance.m_staminaBar2Fast.m_smoothSpeed;

                UIUtil.SaveWindowPositions(CustomBars.GpBarRoot.gameObject, true);
                UIUtil.SaveWindowScale(CustomBars.GpBarRoot.gameObject, true, MinimalUIPlugin.CustomGpBarScale.Value);
                UIUtil.SaveWindowRotation(CustomBars.GpBarRoot.gameObject, MinimalUIPlugin.CustomGpBarRotation.Value);
                MinimalUIPlugin.TurnOffMuigpBar(null, null);
            }
            catch (Exception e)
            {
                MinimalUIPlugin.MinimalUILogger.LogError($"GuardianPowerBar.Create() " + e.Message);
            }
        }

        /// <summary>
        /// Expects Player.m_localPlayer to be set. With no guardian power active, only the bar's
        /// visibility follows the toggle, and Timer and StartingCooldown are left as they are.
        /// </summary>
        public static void UpdateGuardianPower()
        {
            Player.m_localPlayer.GetGuardianPowerHUD(out StatusEffect guardianSE, out float cooldown);

            if (guardianSE)
            {
                // Zero means "not yet captured". The first cooldown seen becomes the bar's
                // maximum. If that cooldown is itself 0, it is captured again on the next call.
                if (MinimalUIPlugin.StartingCooldown == 0)
                    MinimalUIPlugin.StartingCooldown = cooldown;

                if (CustomBars.GpBarRoot != null)
                {
                    CustomBars.GpBarRoot.gameObject.SetActive(MinimalUIPlugin.CustomGpBar.Value == MinimalUIPlugin.Toggle.On);
                }

                // Timer counts seconds since capture, so the bar fills up as the cooldown runs
                // out.
                MinimalUIPlugin.Timer += Time.deltaTime;
                if (CustomBars.GpBarFast != null)
                {
                    // For example, a captured cooldown of 1200 with a timer of 300 draws the bar a
                    // quarter full.
                    CustomBars.GpBarFast.SetMaxValue(MinimalUIPlugin.StartingCooldown);
                    CustomBars.GpBarFast.SetValue(MinimalUIPlugin.Timer);

                    if (CustomBars.GpBarSlow != null)
                    {
                        CustomBars.GpBarSlow.SetMaxValue(MinimalUIPlugin.StartingCooldown);
                        CustomBars.GpBarSlow.SetValue(MinimalUIPlugin.Timer);
                    }

                    if (CustomBars.GpText != null)
                    {
                        if (cooldown > 0)
                        {
                            CustomBars.GpText.text = "Cooldown: " + StatusEffect.GetTimeString(cooldown);
                        }
                        else
                        {
                            CustomBars.GpText.text = Localization.instance.Localize("$hud_ready");
                        }
                    }

                    // Once the power is ready, both fields go back to zero, so the next cooldown
                    // is captured fresh as a new maximum.
                    if (cooldown <= 0)
                    {
                        MinimalUIPlugin.Timer = 0;
                        MinimalUIPlugin.StartingCooldown = 0;
                    }

                    // Colours are applied again on every call, so config changes take effect
                    // immediately.
                    CustomBars.GpBarFast.m_originalColor = MinimalUIPlugin.GpBarColor.Value;
                    CustomBars.GpBarFast.ResetColor();
                }

                if (CustomBars.GpBarSlow == null)
                    return;

                CustomBars.GpBarSlow.m_originalColor = MinimalUIPlugin.GpBarColor2.Value;
                CustomBars.GpBarSlow.ResetColor();
            }
            else if (CustomBars.GpBarRoot != null)
            {
                CustomBars.GpBarRoot.gameObject.SetActive(MinimalUIPlugin.CustomGpBar.Value == MinimalUIPlugin.Toggle.On);
            }
        }
    }
}
