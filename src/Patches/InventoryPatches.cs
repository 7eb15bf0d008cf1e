/*
 * Restyles inventory slots and the hover text of items on the ground. After each
 * InventoryGrid.UpdateGui, the grid patch shrinks item icons and rewrites the quality label of
 * items whose max quality is above 1. That label shows as stars or as an "xN" count, depending on
 * ShowAsStars. The ItemDrop prefix replaces the hover text with the item's name, quality and stack
 * count.
 */
using System.Text;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
static class InventoryGridUpdateGuiPatch
{
	static void Postfix(InventoryGrid __instance)
	{
		foreach (var item in __instance.m_inventory.GetAllItems())
		{
			var elem = __instance.GetElement(item.m_gridPos.x, item.m_gridPos.y, __instance.m_inventory.GetWidth());
			// Mathf.Max(0.75, 0.1) is 0.75. Checking for exactly Vector3.one keeps repeated
			// UpdateGui calls from shrinking the icon again.
			if (elem.m_icon.transform.localScale == Vector3.one)
				elem.m_icon.transform.localScale *= Mathf.Max(0.75f, 0.1f);

			if (item.m_shared.m_maxQuality is > 1) QualLevel(elem, item.m_quality);
		}
	}
	
	/// <summary>
	/// With stars on, quality 2 to 4 gives that many stars, each 10 px wide (3 gives "★★★" at
	/// 30×20), wrapped in size 11 below. Quality 5 or more gives "5x ★"; with stars off the label
	/// reads "x5". Above QualMax, either form shows MODDED. Quality 1 or less leaves the text empty
	/// but still applies colour and position.
	/// </summary>
	private static void QualLevel(InventoryGrid.Element element, int qualityLvl)
	{
		string text = "";
		if (qualityLvl > 1)
		{
			if (MinimalUIPlugin.ShowAsStars.Value == MinimalUIPlugin.Toggle.On)
			{
				element.m_quality.textWrappingMode = TextWrappingModes.PreserveWhitespaceNoWrap;
				if (qualityLvl >= 5)
				{
					text = $"<color=#{ColorUtility.ToHtmlStringRGBA(MinimalUIPlugin.QualColor.Value)}><size={MinimalUIPlugin.QualTextXSize.Value}>{qualityLvl}</size>x </color>★";
					element.m_quality.alignment = TextAlignmentOptions.BottomRight;
					element.m_quality.rectTransform.sizeDelta = new Vector2(60f, 20f);
					
					if (qualityLvl > MinimalUIPlugin.QualMax)
					{
						text = $"<color=#{ColorUtility.ToHtmlStringRGBA(MinimalUIPlugin.QualColor.Value)}><size={MinimalUIPlugin.QualTextSize.Value}>MODDED</size> </color>★";
					}
				}
				else
				{
					text = new StringBuilder("★".Length * qualityLvl).Insert(0, "★", qualityLvl).ToString();
					element.m_quality.rectTransform.sizeDelta = new Vector2(qualityLvl * 10f, 20f);
				}
			}
			else
			{
				text = $"<color=#{ColorUtility.ToHtmlStringRGBA(MinimalUIPlugin.QualColor.Value)}><size={MinimalUIPlugin.QualTextXSize.Value}>x</size><size={MinimalUIPlugin.QualTextSize.Value}>{qualityLvl}</size></color>";
				element.m_quality.alignment = TextAlignmentOptions.BottomRight;
				element.m_quality.rectTransform.sizeDelta = new Vector2(60f, 20f);
				if (qualityLvl > MinimalUIPlugin.QualMax)
				{
					text = $"<color=#{ColorUtility.ToHtmlStringRGBA(MinimalUIPlugin.QualColor.Value)}><size={MinimalUIPlugin.QualTextSize.Value}>MODDED</size></color>";
				}
			}
		}
		Object.Destroy(element.m_quality.GetComponent<Outline>());
		element.m_quality.text = MinimalUIPlugin.ShowAsStars.Value == MinimalUIPlugin.Toggle.On && qualityLvl is < 5 and > 1 ? "<size=11>" + text + "</size>" : text;
		element.m_quality.color = MinimalUIPlugin.QualColor.Value;
		element.m_quality.rectTransform.anchoredPosition = new Vector2(-4f, -6f);
	}
}

[HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.GetHoverText))]
static class ItemDropGetHoverTextPatch
{
	/// <summary>
	/// Returning false skips the original GetHoverText. The result reads e.g. "name [3x]  x5" plus
	/// the pickup prompt, with $-keys resolved by Localize.
	/// </summary>
	static bool Prefix(ItemDrop __instance, ref string __result)
	{
		string hoverName = __instance.m_itemData.m_shared.m_name;
		
		if (__instance.m_itemData.m_quality > 1)
		{
			hoverName += " [<color=#" + ColorUtility.ToHtmlStringRGBA(MinimalUIPlugin.QualColor.Value) + ">" + QualLevel(__instance.m_itemData.m_quality) + "</color>] ";
		}

		if (__instance.m_itemData.m_stack > 1)
		{
			hoverName += " x" + __instance.m_itemData.m_stack;
		}

		__result = Localization.instance.Localize(hoverName + "\n[<color=yellow><b>$KEY_Use</b></color>] $inventory_pickup");
		return false;
	}
	
	private static string QualLevel(int qualityLvl)
	{
		if (qualityLvl <= 1) return "";
		return (qualityLvl <= MinimalUIPlugin.QualMax) ? $"{qualityLvl}x" : "Modded";
	}
}
