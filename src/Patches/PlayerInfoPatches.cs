/*
 * Adds a carry-weight entry to the HUD status-effect list. Hud.Awake caches the localized weight
 * label, creates the entry when WeightDisplay is On, and shrinks and shifts the list root. Each
 * Hud.UpdateStatusEffects then refreshes the entry's position, value and colour. When another
 * status-effect plugin is loaded, CreateWeightSe reads that plugin's config and sets
 * shouldMinimize. This switches the entry to a vertical layout with the value in its Name text.
 */
using System.Collections.Generic;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(Hud), nameof(Hud.Awake))]
static class HudAwakeWeightPatch
{
	/// <summary>
	/// Clone of the status-effect template, created once by CreateWeightSe and shared by both
	/// patches.
	/// </summary>
	public static GameObject WeightSEGO = null!;
	public static string localizedWeightText = "";
	
	private static void Postfix(Hud __instance)
	{
		localizedWeightText = Localization.instance.Localize("$item_weight");
		if (MinimalUIPlugin.WeightDisplay.Value == MinimalUIPlugin.Toggle.On)
		{
			HudUpdateStatusEffectsPatch.CreateWeightSe(MinimalUIPlugin.WeightDisplay.Value == MinimalUIPlugin.Toggle.On);
		}

		RectTransform SELRectTransform = Hud.instance.m_statusEffectListRoot.GetComponent<RectTransform>();
		// Moves the list root 60 left and 10 up in local units, then scales it to 0.75.
		SELRectTransform.localPosition += new Vector3(-60f, 10f);
		Hud.instance.m_statusEffectListRoot.GetComponent<RectTransform>().localScale = new Vector3(0.75f, 0.75f);
	}
}

[HarmonyPatch(typeof(Hud), nameof(Hud.UpdateStatusEffects))]
static class HudUpdateStatusEffectsPatch
{
	public static bool shouldMinimize = false;
	/// <summary>
	/// Read from the other plugin's EntrySpacing setting; it stays 0 if that entry is missing.
	/// </summary>
	private static float entrySpacingEffects;
	static void Postfix(Hud __instance, List<StatusEffect> statusEffects)
	{
		// The weight entry is updated only while WeightDisplay is On.
		if (MinimalUIPlugin.WeightDisplay.Value != MinimalUIPlugin.Toggle.On) return;
		CreateWeightSe(MinimalUIPlugin.WeightDisplay.Value == MinimalUIPlugin.Toggle.On);
		
		Player player = Player.m_localPlayer;
		if (HudAwakeWeightPatch.WeightSEGO == null || !player) return;
		
		int statusEffectCount = Hud.instance.m_statusEffects.Count;
		
		TMP_Text tmptxt = HudAwakeWeightPatch.WeightSEGO.transform.Find("TimeText").GetComponent<TMP_Text>();
		float cweight = player.GetInventory().GetTotalWeight();
		float mweight = Player.m_localPlayer.GetMaxCarryWeight();
		float percentageWeight = cweight / mweight * 100;
		// Colour runs from green when empty to red when full; Color.Lerp clamps t, so anything
		// over 100 % stays red. The 0.# format shows 150 as "150" and 12.34 as "12.3".
		Color lerpedColor = Color.Lerp(new Color32(0,255,0,255),new Color32(255, 85, 85, 255), percentageWeight/100);
		if (shouldMinimize)
		{
			// Stacks the entry below the other entries: 3 effects with a spacing of 31 put it at y
			// = -90.
			HudAwakeWeightPatch.WeightSEGO.GetComponent<RectTransform>().localPosition = new Vector3(0f, -statusEffectCount * (entrySpacingEffects - 1f), 0f);
			TMP_Text Name = HudAwakeWeightPatch.WeightSEGO.transform.Find("Name").GetComponent<TMP_Text>();
			string hexColor = Mathf.RoundToInt(lerpedColor.r * 255).ToString("X2")
			                  + Mathf.RoundToInt(lerpedColor.g * 255).ToString("X2")
			                  + Mathf.RoundToInt(lerpedColor.b * 255).ToString("X2");
			
			
			Name.text = MinimalUIPlugin.ShowDirectWeight.Value == MinimalUIPlugin.Toggle.On ? $"{HudAwakeWeightPatch.localizedWeightText} <color=#{hexColor}>{cweight:0.#} / {mweight:0.#}</color>" : $"{HudAwakeWeightPatch.localizedWeightText} <color=#{hexColor}>{percentageWeight:0.#} %</color>";
		}
		else
		{
			// Places the entry left of the other icons at x = -4 - count × m_statusEffectSpacing.
			HudAwakeWeightPatch.WeightSEGO.GetComponent<RectTransform>().anchoredPosition = new Vector3(-4f - statusEffectCount * Hud.instance.m_statusEffectSpacing, 0f);
			
			tmptxt.text = MinimalUIPlugin.ShowDirectWeight.Value == MinimalUIPlugin.Toggle.On ? $"{cweight:0.#} / {mweight:0.#}" : $"{percentageWeight:0.#} %";
			tmptxt.color = lerpedColor;
		}

		if (Utils.GetMainCamera() == null)
		{
			return;
		}

		// Without the other plugin, the first text of every status-effect entry is blanked. This
		// indexes m_statusEffects by the passed list's count, so that list must not be longer.
		if (!Chainloader.PluginInfos.ContainsKey("examplemaker.mods.minimalstatuseffects"))
		{
			for (int i = 0; i < statusEffects.Count; i++)
			{
				Hud.instance.m_statusEffects[i].GetComponentInChildren<TMP_Text>().text = "";
			}
		}
	}

	/// <summary>
	/// The first call builds the entry; later calls only show or hide it with toggleVisuals. The
	/// minimized layout is set only when the other plugin is loaded and toggleVisuals is true.
	/// shouldMinimize is set before that plugin's config is read, so a missing ListSize, IconSize
	/// or FontSize entry returns with the layout partly applied.
	/// </summary>
	public static void CreateWeightSe(bool toggleVisuals)
	{
		if (HudAwakeWeightPatch.WeightSEGO == null)
		{
			HudAwakeWeightPatch.WeightSEGO = Object.Instantiate(Hud.instance.m_statusEffectTemplate.gameObject, Hud.instance.m_statusEffectListRoot);
			HudAwakeWeightPatch.WeightSEGO.name = "WeightSE";
			HudAwakeWeightPatch.WeightSEGO.GetComponentInChildren<Image>().sprite = MinimalUIPlugin.InventorySprite;
			HudAwakeWeightPatch.WeightSEGO.transform.Find("Name").GetComponent<TMP_Text>().text = "";
			HudAwakeWeightPatch.WeightSEGO.transform.Find("TimeText").GetComponent<TMP_Text>().text = "0 %";
			if (!Chainloader.PluginInfos.ContainsKey("examplemaker.mods.minimalstatuseffects") || !toggleVisuals)
			{
				return;
			}

			shouldMinimize = true;
			if (!Chainloader.PluginInfos.TryGetValue("examplemaker.mods.minimalstatuseffects", out BepInEx.PluginInfo pluginInfo))
			{
				return;
			}

			// Takes sizes from the other plugin. The Name text spans ListSize.x and sits IconSize
			// + 120 to the right. The icon is IconSize square, anchored at the centre and offset
			// by IconSize.
			BepInEx.Configuration.ConfigFile config = pluginInfo.Instance.Config;
			if (!config.TryGetEntry(new("General", "ListSize"), out BepInEx.Configuration.ConfigEntry<Vector2> listSizeEntry))
			{
				return;
			}
			if (config.TryGetEntry(new("General", "EntrySpacing"), out BepInEx.Configuration.ConfigEntry<float> entrySpacingEntry))
			{
				entrySpacingEffects = entrySpacingEntry.Value;
			}
			if (!config.TryGetEntry(new("General", "IconSize"), out BepInEx.Configuration.ConfigEntry<float> iconSizeEntry))
			{
				return;
			}
			if (!config.TryGetEntry(new("General", "FontSize"), out BepInEx.Configuration.ConfigEntry<int> fontSizeEntry))
			{
				return;
			}
			
			
			RectTransform Name = HudAwakeWeightPatch.WeightSEGO.transform.Find("Name") as RectTransform;
			TMP_Text tmp = Name?.GetComponent<TMP_Text>();
			HudAwakeWeightPatch.WeightSEGO.transform.Find("TimeText").gameObject.SetActive(false);
			
			if(tmp != null)
			{
				tmp.alignment = TextAlignmentOptions.BottomLeft;
				tmp.richText = true;
				tmp.overflowMode = TextOverflowModes.Overflow;
				tmp.enableWordWrapping = true;
				tmp.enableAutoSizing = false;
				tmp.fontSize = fontSizeEntry.Value;
			}
			
			if (Name != null)
			{
				Name.anchorMin = new Vector2(0f, 0.5f);
				Name.anchorMax = new Vector2(1f, 0.5f);
				Name.anchoredPosition = new Vector2(120f + iconSizeEntry.Value, 2f);
				Name.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, iconSizeEntry.Value + 20f);
				Name.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, listSizeEntry.Value.x);
			}
			
			RectTransform iconRect = HudAwakeWeightPatch.WeightSEGO.transform.Find("Icon") as RectTransform;
			
			if (iconRect == null)
			{
				return;
			}
			
			iconRect.anchorMin = new Vector2(0.5f, 0.5f);
			iconRect.anchorMax = new Vector2(0.5f, 0.5f);
			iconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, iconSizeEntry.Value);
			iconRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, iconSizeEntry.Value);
			iconRect.anchoredPosition = new Vector2(iconSizeEntry.Value, 0f);
		}
		else
		{
			HudAwakeWeightPatch.WeightSEGO.SetActive(toggleVisuals);
		}
	}
}
