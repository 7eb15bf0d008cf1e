/*
 * Builds and refreshes a custom stamina bar on the HUD. Create clones the game's health bar under
 * the HUD root and hides the game's own stamina panel. It stores the clone, its fast and slow
 * GuiBars, a text and two ColoredFlash components in CustomBars static fields, saves the bar's
 * position, scale and rotation through UIUtil, and ends by calling TurnOffMuiStaminaBar.
 * UpdateStamina reads those same fields, so it needs Create to have run first. Both methods catch
 * any exception and only log its message.
 */
using MinimalUI.UI.MonoScripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MinimalUI.UI.Bars
{
    public class StaminaBar
    {
        /// <summary>
        /// Builds the custom stamina bar by cloning the game's health bar under the HUD root and hiding
        /// the game's own stamina panel. Any exception is logged and the remaining steps are skipped.
        /// </summary>
        internal static void Create()
        {
            try
            {
                // If the HUD root has no child named staminapanel, this line throws and the catch
                // skips every later step, so no bar is built.
                MinimalUIPlugin.HudrootTransform.Find("staminapanel").gameObject.SetActive(false);
                // The later Find calls for fast, slow, HealthText and the background rely on the
                // health bar's child layout, so changing the cloned source breaks them.
                CustomBars.StaminaBarRoot = Object.Instantiate(Hud.instance.m_healthBarRoot, MinimalUIPlugin.HudrootTransform);
                // Must match the "MUI_StaminaBar" cases in UIUtil.
                CustomBars.StaminaBarRoot.gameObject.name = CustomBars.ObjectStaminaName;

                // Adds the DragNDrop handling, so the bar can be moved, scaled and turned while
                // edit mode is on.
                MinimalUIPlugin.ApplyDragWindowCntrl(CustomBars.StaminaBarRoot.gameObject);

                // Same quarter-turn mapping as the other bars: a stored 90 gives 0.
                int rotation = 90 - (MinimalUIPlugin.CustomStaminaBarRotation.Value / 90 % 4) * 90;
                // A stored 180 gives 90 - 2 * 90 = -90. A stored 450 wraps as 5 % 4 = 1 and gives
                // 0, the same as 90.
                CustomBars.StaminaBarRoot.transform.localEulerAngles = new Vector3(0, 0, rotation);

                // UpdateStamina writes to both bars on every call, so they must be found here
                // before it runs.
                CustomBars.StaminaBarFast = CustomBars.StaminaBarRoot.transform.Find("fast").GetComponent<GuiBar>();
                CustomBars.StaminaBarSlow = CustomBars.StaminaBarRoot.transform.Find("slow").GetComponent<GuiBar>();

                CustomBars.SpriteFix(CustomBars.StaminaBarRoot);

                // Hides the health bar's own number inside the clone; StaminaText below takes its
                // place.
                CustomBars.StaminaBarRoot.transform.Find("fast").Find("bar").Find("HealthText").gameObject.SetActive(false);

                // An upright copy of the hidden text, outside the 0.85 bar scaling.
                CustomBars.StaminaText = Object.Instantiate(CustomBars.StaminaBarRoot.transform.Find("fast").Find("bar").Find("HealthText").GetComponent<TMP_Text>(), CustomBars.StaminaBarRoot.transform);
                // Turning by -rotation cancels the root's turn, so the text reads upright at all
                // four angles. For example, a root at -90 gives the text 90.
                CustomBars.StaminaText.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, -rotation);
                CustomBars.StaminaText.GetComponent<RectTransform>().localScale = new Vector3(0.9f, 0.9f, 1f);

                Outline outline = CustomBars.StaminaText.gameObject.AddComponent<Outline>();
                outline.effectColor = Color.black;
                // The thickness is read from OutlineSize only once, here, so a later change of
                // that setting does not reach this outline.
                outline.effectDistance = MinimalUIPlugin.OutlineSize.Value;

                CustomBars.StaminaText.gameObject.SetActive(true);

                CustomBars.StaminaSlowColorFlash = CustomBars.StaminaBarRoot.transform.Find(MinimalUIPlugin.BkgText).gameObject.AddComponent<ColoredFlash>();
                CustomBars.StaminaFastColorFlash = CustomBars.StaminaBarRoot.transform.Find(MinimalUIPlugin.BkgText).gameObject.AddComponent<ColoredFlash>();

                // Border, background and both bars are squashed to 85% along the bar's local y,
                // which makes this bar thinner than the health bar it was cloned from.
                CustomBars.StaminaBarRoot.transform.Find("border").GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);
                CustomBars.StaminaBarRoot.transform.Find(MinimalUIPlugin.BkgText).GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);
                CustomBars.StaminaBarFast.GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);
                CustomBars.StaminaBarSlow.GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);

                // Copies the game stamina bar's drain timing so the fast bar animates the same way.
                CustomBars.StaminaBarFast.m_smoothDrain = Hud.instance.m_staminaBar2Fast.m_smoothDrain;
                CustomBars.StaminaBarFast.m_changeDelay = Hud.instance.m_staminaBar2Fast.m_changeDelay;
                CustomBars.StaminaBarFast.m_smoothSpeed = Hud.instance.m_staminaBar2Fast.m_smoothSpeed;

                // Create passes true for the initial save, while DragNDrop passes false when
                // saving during a drag.
                UIUtil.SaveWindowPositions(CustomBars.StaminaBarRoot.gameObject, true);
                UIUtil.SaveWindowScale(CustomBars.StaminaBarRoot.gameObject, true, MinimalUIPlugin.CustomStaminaBarScale.Value);
                UIUtil.SaveWindowRotation(CustomBars.StaminaBarRoot.gameObject, MinimalUIPlugin.CustomStaminaBarRotation.Value);

                // Called last, so it runs on the fully built bar; the nulls fill the sender and
                // event-argument slots of a setting-change handler.
                MinimalUIPlugin.TurnOffMuiStaminaBar(null, null);
            }
            catch (System.Exception ex)
            {
                MinimalUIPlugin.MinimalUILogger.LogError("StaminaBar.Create() " + ex.Message);
            }
        }

        public static void UpdateStamina(float max, float stamina)
        {
            try
            {
                // The filled fraction is stamina / max. For example, 30 of 75 gives 0.4 on both
                // bars.
                CustomBars.StaminaBarFast.SetValue(stamina / max);
                CustomBars.StaminaBarSlow.SetValue(stamina / max);

                // Both values round up, so stamina 12.2 of 75 shows "13/75".
                CustomBars.StaminaText.text = string.Format("{0}/{1}", Mathf.CeilToInt(stamina), Mathf.CeilToInt(max));

                // Colours are read from the settings on every call, so a changed colour setting
                // shows on the next update.
                CustomBars.StaminaBarFast.m_originalColor = MinimalUIPlugin.StaminaBarColor.Value;
                CustomBars.StaminaBarFast.ResetColor();

                CustomBars.StaminaBarSlow.m_originalColor = MinimalUIPlugin.StaminaBarColor2.Value;
                CustomBars.StaminaBarSlow.ResetColor();
            }
            catch (System.Exception ex)
            {
                Debug.LogError("StaminaBar.Update() " + ex.Message);
            }
        }
    }
}
