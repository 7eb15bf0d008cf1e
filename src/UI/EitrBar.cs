/*
 * Builds and refreshes a custom eitr bar on the HUD. Create hides the game's own eitr panel and
 * clones the health bar in its place. It rotates, moves and restyles the clone and stores its
 * parts in the shared CustomBars fields. UpdateEitr then reads those fields on every call. Create
 * must therefore run, after the health bar has been built, before UpdateEitr is used.
 */
using HarmonyLib;
using System;
using UnityEngine;
using UnityEngine.UI;
using static MinimalUI.UI.MonoScripts.DragWindowCntrl;
using UnityEngine.EventSystems;
using MinimalUI.UI.MonoScripts;

namespace MinimalUI.UI
{
    public class EitrBar
    {
        /// <summary>
        /// Reads CustomBars.HealthBarRoot to place the clone, so the health bar must already exist.
        /// If any step throws, only the message is logged and the bar stays partly built.
        /// </summary>
        internal static void Create()
        {
            try
            {
                MinimalUIPlugin.HudrootTransform.Find("eitrpanel").gameObject.SetActive(false);

                CustomBars.EitrBarRoot = UnityEngine.Object.Instantiate(Hud.instance.m_healthBarRoot, MinimalUIPlugin.HudrootTransform);
                CustomBars.EitrBarRoot.gameObject.name = "MUI_EitrBar";
                CustomBars.EitrBarRoot.gameObject.ApplyDragWindowCntrl();

                // Snaps the configured rotation to a quarter turn: 0 gives 90, 90 gives 0, 180
                // gives -90 and 270 gives -180. Integer division drops any remainder, so 135 is
                // treated like 90.
                int angle = 90 - (MinimalUIPlugin.CustomEitrBarRotation.Value / 90 % 4) * 90;

                CustomBars.EitrBarRoot.localEulerAngles = new Vector3(0, 0, angle);
                CustomBars.EitrBarFast = CustomBars.EitrBarRoot.Find("fast").GetComponent<GuiBar>();
                CustomBars.EitrBarSlow = CustomBars.EitrBarRoot.Find("slow").GetComponent<GuiBar>();

                CustomBars.SpriteFix(CustomBars.EitrBarRoot);

                // The clone's own health label is hidden here. The clone of that label made
                // further down therefore starts inactive and has to be switched on again.
                CustomBars.EitrBarRoot.Find("fast").Find("bar").Find("HealthText").gameObject.SetActive(false);

                Vector3 position = CustomBars.HealthBarRoot.transform.position;
                CustomBars.EitrBarRoot.GetComponent<RectTransform>().anchoredPosition = new Vector2(position.x + 400, CustomBars.EitrBarRoot.GetComponent<RectTransform>().anchoredPosition.y);
                // The value text is a separate child of the root rather than part of the fill, so
                // it is not scaled along with the bars below.
                CustomBars.EitrText = UnityEngine.Object.Instantiate(CustomBars.EitrBarRoot.Find("fast").Find("bar").Find("HealthText").GetComponent<Text>(), CustomBars.EitrBarRoot);
                // Turning the text back by the root's angle cancels the bar rotation, so the
                // numbers stay level whatever the bar's orientation.
                CustomBars.EitrText.GetComponent<RectTransform>().localEulerAngles = new Vector3(0f, 0f, -angle);
                CustomBars.EitrText.GetComponent<RectTransform>().localScale = new Vector3(0.9f, 0.9f, 1f);
                Outline outline = CustomBars.EitrText.gameObject.AddComponent<Outline>();
                outline.effectColor = Color.black;
                outline.effectDistance = MinimalUIPlugin.OutlineSize.Value;
                CustomBars.EitrText.gameObject.SetActive(true);

                // Both flash components sit on the same "bkg" object, one for each of the two bar
                // fields.
                CustomBars.EitrSlowColorFlash = CustomBars.EitrBarRoot.Find("bkg").gameObject.AddComponent<MonoScripts.ColoredFlash>();
                CustomBars.EitrFastColorFlash = CustomBars.EitrBarRoot.Find("bkg").gameObject.AddComponent<MonoScripts.ColoredFlash>();

                // A Y scale of 0.85 makes the border, background and both fills thinner while
                // keeping their length.
                CustomBars.EitrBarRoot.Find("border").GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);
                CustomBars.EitrBarRoot.Find("bkg").GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);
                CustomBars.EitrBarFast.GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);
                CustomBars.EitrBarSlow.GetComponent<RectTransform>().localScale = new Vector3(1f, 0.85f, 1f);

                // Copies the drain timing from the game's own eitr fast bar, so the clone animates
                // the same way.
                CustomBars.EitrBarFast.m_smoothDrain = Hud.instance.m_eitrBarFast.m_smoothDrain;
                CustomBars.EitrBarFast.m_changeDelay = Hud.instance.m_eitrBarFast.m_changeDelay;
                CustomBars.EitrBarFast.m_smoothSpeed = Hud.instance.m_eitrBarFast.m_smoothSpeed;

                MinimalUIPlugin.SaveWindowPositions(CustomBars.EitrBarRoot.gameObject, true);
                MinimalUIPlugin.SaveWindowScale(CustomBars.EitrBarRoot.gameObject, true, MinimalUIPlugin.CustomEitrBarScale.Value);
                MinimalUIPlugin.SaveWindowRotation(CustomBars.EitrBarRoot.gameObject, MinimalUIPlugin.CustomEitrBarRotation.Value);
                MinimalUIPlugin.TurnOffMuiEitrBar(null, null);
            }
            catch (Exception e)
            {
                MinimalUIPlugin.MinimalUILogger.LogError($"EitrBar.Create() " + e.Message);
            }
        }

        /// <summary>
        /// Gives both bars the same fraction, eitr / max. The GuiBar settings copied in Create
        /// decide how each fill catches up to it.
        /// </summary>
        public static void UpdateEitr(float max, float eitr)
        {
            try
            {
                CustomBars.EitrBarFast.SetValue(eitr / max);
                CustomBars.EitrBarSlow.SetValue(eitr / max);
                // Both figures round up. For example, eitr 12.3 and max 50 show as "13/50".
                CustomBars.EitrText.text = $"{Mathf.CeilToInt(eitr)}/{Mathf.CeilToInt(max)}";

                // Colours are read from config on every call, so a changed setting shows up
                // without rebuilding the bar.
                CustomBars.EitrBarFast.m_originalColor = MinimalUIPlugin.EitrBarColor.Value;
                CustomBars.EitrBarFast.ResetColor();
                CustomBars.EitrBarSlow.m_originalColor = MinimalUIPlugin.EitrBarColor2.Value;
                CustomBars.EitrBarSlow.ResetColor();
            }
            catch (Exception e)
            {
                Debug.LogError("EitrBar.Update() " + e.Message);
            }
        }
    }
}
