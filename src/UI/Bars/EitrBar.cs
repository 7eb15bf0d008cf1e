/*
 * Builds a custom eitr bar by cloning the game's health bar under the HUD root and hiding the
 * stock eitr panel. It then rotates, squashes and relabels the copy. Create stores the clone and
 * its parts in shared CustomBars fields, and UpdateEitr reads those fields, so Create must run
 * first.
 */
using MinimalUI.UI.MonoScripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MinimalUI.UI.Bars
{
    public class EitrBar
    {
        internal static void Create()
        {
            try
            {
                MinimalUIPlugin.HudrootTransform.Find("eitrpanel").gameObject.SetActive(false);
                CustomBars.EitrBarRoot = Object.Instantiate(Hud.instance.m_healthBarRoot, MinimalUIPlugin.HudrootTransform);
                CustomBars.EitrBarRoot.gameObject.name = "MUI_EitrBar";

                MinimalUIPlugin.ApplyDragWindowCntrl(CustomBars.EitrBarRoot.gameObject);

                // Integer math turns the configured angle into quarter turns, offset by 90
                // degrees. 0 gives 90, 90 gives 0, 180 gives -90, 270 gives -180, and 360 wraps
                // back to 90. Angles between steps round down, so 45 acts like 0.
                int rotation = 90 - (MinimalUIPlugin.CustomEitrBarRotation.Value / 90 % 4) * 90;
                CustomBars.EitrBarRoot.transform.localEulerAngles = new Vector3(0, 0, rotation);

                CustomBars.EitrBarFast = CustomBars.EitrBarRoot.transform.Find("fast").GetComponent<GuiBar>();
                CustomBars.EitrBarSlow = CustomBars.EitrBarRoot.transform.Find("slow").GetComponent<GuiBar>();

                CustomBars.SpriteFix(CustomBars.EitrBarRoot);

                // The label copied below is cloned from this now-disabled object, which is why it
                // is switched on again further down.
                CustomBars.EitrBarRoot.transform.Find("fast").Find("bar").Find("HealthText").gameObject.SetActive(false);

                Vector3 pos = CustomBars.HealthBarRoot.transform.position;

                // Places the bar 400 units right of the health bar's x while keeping its own y.
                // SaveWindowPositions below then applies the configured position.
                CustomBars.EitrBarRoot.GetComponent<RectTransform>().anchoredPosition = new Vector2(pos.x + 400, CustomBars.EitrBarRoot.GetComponent<RectTransform>().anchoredPosition.y);
                CustomBars.EitrText = Object.Instantiate(CustomBars.EitrBarRoot.transform.Find("fast").Find("bar").Find("HealthText").GetComponent<TMP_Text>(), CustomBars.EitrBarRoot.transform);
                // Counter-rotating by the bar's angle keeps the label upright whichever way the
                // bar points.
                CustomBars.EitrText.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, -rotation);
                CustomBars.EitrText.GetComponent<RectTransform>().localScale = new Vector3(0.9f, 0.9f, 1f);

                Outline outline = CustomBars.EitrText.gameObject.AddComponent<Outline>();
                outline.effectColor = Color.black;
                outline.effectDistance = MinimalUIPlugin.OutlineSize.Value;

                CustomBars.EitrText.gameObject.SetActive(true);

                CustomBars.EitrSlowColorFlash = CustomBars.EitrBarRoot.transform.Find(MinimalUIPlugin.BkgText).gameObject.AddComponent<ColoredFlash>();
                CustomBars.EitrFastColorFlash = CustomBars.EitrBarRoot.transform.Find(MinimalUIPlugin.BkgText).gameObject.AddComponent<ColoredFlash>();

                // Border, background and both fills are all set to 85% height together, so they
                // stay aligned.
                CustomBars.EitrBarRoot.transform.Find("border").GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);
                CustomBars.EitrBarRoot.transform.Find(MinimalUIPlugin.BkgText).GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);
                CustomBars.EitrBarFast.GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);
                CustomBars.EitrBarSlow.GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);

                // Copying drain settings from the stock eitr bar makes the fast bar animate like
                // the game's own.
                CustomBars.EitrBarFast.m_smoothDrain = Hud.instance.m_eitrBarFast.m_smoothDrain;
                CustomBars.EitrBarFast.m_changeDelay = Hud.instance.m_eitrBarFast.m_changeDelay;
                CustomBars.EitrBarFast.m_smoothSpeed = Hud.instance.m_eitrBarFast.m_smoothSpeed;

                // With initialLoad true, these calls read config into the transform instead of
                // storing the transform.
                UIUtil.SaveWindowPositions(CustomBars.EitrBarRoot.gameObject, true);
                UIUtil.SaveWindowScale(CustomBars.EitrBarRoot.gameObject, true, MinimalUIPlugin.CustomEitrBarScale.Value);

                // Writes the configured rotation back unchanged and saves the config file.
                UIUtil.SaveWindowRotation(CustomBars.EitrBarRoot.gameObject, MinimalUIPlugin.CustomEitrBarRotation.Value);

                MinimalUIPlugin.TurnOffMuiEitrBar(null, null);
            }
            catch (System.Exception ex)
            {
                MinimalUIPlugin.MinimalUILogger.LogError("EitrBar.Create() " + ex.Message);
            }
        }

        public static void UpdateEitr(float max, float eitr)
        {
            try
            {
                // A max of 0 gives an infinite or NaN fraction rather than an exception.
                CustomBars.EitrBarFast.SetValue(eitr / max);
                CustomBars.EitrBarSlow.SetValue(eitr / max);

                // Both numbers round up, so 12.2 of 50 eitr reads 13/50.
                CustomBars.EitrText.text = string.Format("{0}/{1}", Mathf.CeilToInt(eitr), Mathf.CeilToInt(max));

                // Colours are reapplied on every update, so config colour changes show without
                // recreating the bar.
                CustomBars.EitrBarFast.m_originalColor = MinimalUIPlugin.EitrBarColor.Value;
                CustomBars.EitrBarFast.ResetColor();

                CustomBars.EitrBarSlow.m_originalColor = MinimalUIPlugin.EitrBarColor2.Value;
                CustomBars.EitrBarSlow.ResetColor();
            }
            catch (System.Exception ex)
            {
                Debug.LogError("EitrBar.Update() " + ex.Message);
            }
        }
    }
}
