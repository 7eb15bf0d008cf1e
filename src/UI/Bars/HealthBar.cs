/*
 * Builds a second health bar for the HUD by cloning the game's own bar, then keeps it filled and
 * labelled from the player's health. Create must run first: it stores the clone, its fast and slow
 * GuiBars and its text in CustomBars' static fields, which UpdateHealth then reads on each call.
 * Create also sets the bar's rotation, shrinks its parts and copies the game bar's drain timing. A
 * failure in either method is logged and not rethrown.
 */
using MinimalUI.UI.MonoScripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MinimalUI.UI.Bars
{
    public class HealthBar
    {
        /// <summary>
        /// Builds the custom health bar by cloning the game's health bar under the HUD root. The game's
        /// own health bar is shown or hidden by ToggleFoodHealthPanel at the end. Any exception is
        /// logged and the remaining steps are skipped.
        /// </summary>
        internal static void Create()
        {
            try
            {
                CustomBars.HealthBarRoot = Object.Instantiate(Hud.instance.m_healthBarRoot, MinimalUIPlugin.HudrootTransform);
                // Must match the "MUI_HPBar" cases in UIUtil.
                CustomBars.HealthBarRoot.gameObject.name = CustomBars.ObjectHealthName;

                MinimalUIPlugin.ApplyDragWindowCntrl(CustomBars.HealthBarRoot.gameObject);

                // Same quarter-turn mapping as the other bars: a stored 90 gives 0.
                int rotation = 90 - (MinimalUIPlugin.CustomHealthBarRotation.Value / 90 % 4) * 90;
                // Stored 180 gives 180 / 90 % 4 = 2, so the angle is 90 - 180 = -90; stored 0
                // gives 90, and stored 270 gives -180.
                CustomBars.HealthBarRoot.transform.localEulerAngles = new Vector3(0, 0, rotation);

                // Both children must exist in the cloned bar; if one is missing, the
                // NullReferenceException lands in the catch and the remaining steps are skipped.
                CustomBars.HealthBarFast = CustomBars.HealthBarRoot.transform.Find("fast").GetComponent<GuiBar>();
                CustomBars.HealthBarSlow = CustomBars.HealthBarRoot.transform.Find("slow").GetComponent<GuiBar>();

                CustomBars.SpriteFix(CustomBars.HealthBarRoot);

                // Hides the label that would turn and shrink along with the bar.
                CustomBars.HealthBarRoot.transform.Find("fast").Find("bar").Find("HealthText").gameObject.SetActive(false);

                // An upright copy of the hidden text, outside the 0.85 bar scaling.
                CustomBars.HealthText = Object.Instantiate(CustomBars.HealthBarRoot.transform.Find("fast").Find("bar").Find("HealthText").GetComponent<TMP_Text>(), CustomBars.HealthBarRoot.transform);
                // The text is a direct child of the rotated root, so turning it by -rotation
                // cancels the root's angle.
                CustomBars.HealthText.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, -rotation);
                CustomBars.HealthText.GetComponent<RectTransform>().localScale = new Vector3(0.9f, 0.9f, 1f);

                Outline outline = CustomBars.HealthText.gameObject.AddComponent<Outline>();
                outline.effectColor = Color.black;
                outline.effectDistance = MinimalUIPlugin.OutlineSize.Value;

                CustomBars.HealthText.gameObject.SetActive(true);

                // Two separate ColoredFlash components go on the same background child.
                CustomBars.HealthSlowColorFlash = CustomBars.HealthBarRoot.transform.Find(MinimalUIPlugin.BkgText).gameObject.AddComponent<ColoredFlash>();
                CustomBars.HealthFastColorFlash = CustomBars.HealthBarRoot.transform.Find(MinimalUIPlugin.BkgText).gameObject.AddComponent<ColoredFlash>();

                // Only the height drops to 85%; the root and the copied text keep their size.
                CustomBars.HealthBarRoot.transform.Find("border").GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);
                CustomBars.HealthBarRoot.transform.Find(MinimalUIPlugin.BkgText).GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);
                CustomBars.HealthBarFast.GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);
                CustomBars.HealthBarSlow.GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);

                // Copies the game health bar's drain timing so the fast bar animates the same way.
                CustomBars.HealthBarFast.m_smoothDrain = Hud.instance.m_healthBarFast.m_smoothDrain;
                CustomBars.HealthBarFast.m_changeDelay = Hud.instance.m_healthBarFast.m_changeDelay;
                CustomBars.HealthBarFast.m_smoothSpeed = Hud.instance.m_healthBarFast.m_smoothSpeed;

                // These store the state Create just set; DragNDrop calls the same savers with
                // false while the element is being edited.
                UIUtil.SaveWindowPositions(CustomBars.HealthBarRoot.gameObject, true);
                UIUtil.SaveWindowScale(CustomBars.HealthBarRoot.gameObject, true, MinimalUIPlugin.CustomHealthBarScale.Value);
                UIUtil.SaveWindowRotation(CustomBars.HealthBarRoot.gameObject, MinimalUIPlugin.CustomHealthBarRotation.Value);

                MinimalUIPlugin.ToggleFoodHealthPanel(null, null);
            }
            catch (System.Exception ex)
            {
                // Fields set before the failing step stay in CustomBars, so a later UpdateHealth
                // may also fail and log.
                MinimalUIPlugin.MinimalUILogger.LogError("HealthBar.Create() " + ex.Message);
            }
        }

        /// <summary>
        /// Sets both bars to the same fraction, e.g. 20 of 100 gives 0.2. A max of 0 does not
        /// throw, because float division gives Infinity or NaN.
        /// </summary>
        public static void UpdateHealth(float max, float health)
        {
            try
            {
                CustomBars.HealthBarFast.SetValue(health / max);
                CustomBars.HealthBarSlow.SetValue(health / max);

                // Both values round up, so health 59.2 of 100 shows "60/100".
                CustomBars.HealthText.text = string.Format("{0}/{1}", Mathf.CeilToInt(health), Mathf.CeilToInt(max));

                // The colours are set again on every call, so a changed colour setting shows at
                // the next update.
                CustomBars.HealthBarFast.m_originalColor = MinimalUIPlugin.HealthBarColor.Value;
                CustomBars.HealthBarFast.ResetColor();

                CustomBars.HealthBarSlow.m_originalColor = MinimalUIPlugin.HealthBarColor2.Value;
                CustomBars.HealthBarSlow.ResetColor();
            }
            catch (System.Exception ex)
            {
                // Logged through Debug instead of MinimalUILogger, so no LogEvent is raised.
                Debug.LogError("HealthBar.Update() " + ex.Message);
            }
        }
    }
}
