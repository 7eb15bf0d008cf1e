/*
 * Runs after each Hud.Update to apply saved positions and scales to the hotbar, quick slots, build
 * menu and selected-piece panel, and lets the player drag them with the left mouse button while
 * the template editor is editing. SetElementPositions first writes the config values onto the
 * RectTransforms. The drag code then builds screen-space hit rects, tests the previous mouse
 * position against them and adds the mouse delta to the matching setting. The next frame applies
 * that change. _lastMousePos and _currentlyDragging carry the drag between frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(Hud), nameof(Hud.Update))]
static class HudUpdatePatch
{
	/// <summary>
	/// Holds the element being dragged, or "" when none. The initial null matches no element
	/// branch, so the first editing frame resets it to "".
	/// </summary>
	private static string _currentlyDragging;
	private static Vector3 _lastMousePos;
	
	static void Postfix(Hud __instance)
	{
		if (Player.m_localPlayer == null || InventoryGui.IsVisible()) return;
		
		// This is the canvas scale factor. A screen-pixel delta divided by it gives an
		// anchoredPosition delta, e.g. 30 px at scale 1.5 is 20 units.
		float gameScale = GameObject.Find("LoadingGUI").GetComponent<CanvasScaler>().scaleFactor;
		
		Vector3 mousePosition = Input.mousePosition;
		
		SetElementPositions();

		// Seeds the previous position so the first delta is zero rather than the distance from the
		// origin.
		if (_lastMousePos == Vector3.zero)
		{
			_lastMousePos = mousePosition;
		}

		// Reparents QuickSlotsHotkeyBar to the HUD root and clears its rotation. Afterwards the
		// lookup under Health finds nothing, so later frames skip this.
		if (MinimalUIPlugin.HudrootTransform.Find("healthpanel").Find("Health").Find("QuickSlotsHotkeyBar"))
		{
			MinimalUIPlugin.HudrootTransform.Find("healthpanel").Find("Health").Find("QuickSlotsHotkeyBar").SetParent(MinimalUIPlugin.HudrootTransform);
			RectTransform quickSlots = MinimalUIPlugin.HudrootTransform.Find("QuickSlotsHotkeyBar").GetComponent<RectTransform>();
			quickSlots.localEulerAngles = new Vector3(0f, 0f, 0f);
		}
		

		// Dragging needs editing mode, the left button held and a cursor that moved since the last
		// frame. Any other frame clears _currentlyDragging in the outer else.
		if (UI.TemplateUI.HudUpdatePatchCheckTemplateActive.isEditing && Input.GetKey(KeyCode.Mouse0) && _lastMousePos != mousePosition)
		{
			Rect hotkeyBarRect = Rect.zero;
			
			if (MinimalUIPlugin.HudrootTransform.Find("HotKeyBar") != null)
			{
				Transform hkb = MinimalUIPlugin.HudrootTransform.Find("HotKeyBar");
				RectTransform hotkeyBarRectTransform = hkb.GetComponent<RectTransform>();
				HotkeyBar hotKeyBar = hkb.GetComponent<HotkeyBar>();
				
				if (hotkeyBarRectTransform != null && hotKeyBar != null)
				{
					float hudScale = MinimalUIPlugin.HotbarScale.Value * gameScale;
					float hudPerRow = MinimalUIPlugin.HotbarItemsPerRow.Value;
					float hudSpace = hotKeyBar.m_elementSpace * hudScale;
					
					// Builds the hotbar hit rect in pixels. Height is hudSpace × (7 / itemsPerRow
					// + 1), so 4 per row gives 2.75 × hudSpace. Width scales by itemsPerRow / 8,
					// so 4 per row gives half the width. y subtracts that height from the top
					// anchor.
					float x = hotkeyBarRectTransform.anchorMin.x * Screen.width + hotkeyBarRectTransform.anchoredPosition.x * gameScale;
					float y = hotkeyBarRectTransform.anchorMax.y * Screen.height + hotkeyBarRectTransform.anchoredPosition.y * gameScale - ((hudSpace * (7 / hudPerRow + 1)));
					float w = hotkeyBarRectTransform.sizeDelta.x * hudScale * (hudPerRow / 8);
					float h = hudSpace * (7 / hudPerRow + 1);
					hotkeyBarRect = new Rect(x, y, w, h);
				}
			}
			
			Rect quickSlotsRect = Rect.zero;
			
			Transform hkbQuickSlots = MinimalUIPlugin.HudrootTransform.Find("QuickSlotsHotkeyBar");
			if (hkbQuickSlots?.GetComponent<RectTransform>() != null)
			{
				RectTransform quickSlotsRectTransform = hkbQuickSlots.GetComponent<RectTransform>();
				float scale = MinimalUIPlugin.QuickSlotsScale.Value;
				
				float pixelScale = gameScale * scale;
				
				Vector2 pos = quickSlotsRectTransform.anchoredPosition;
				float x = pos.x * gameScale;
				Vector2 rectSize = quickSlotsRectTransform.sizeDelta;
				// y adds Screen.height to the scaled offset and subtracts the scaled height to
				// reach the rect's bottom edge.
				float y = pos.y * gameScale + Screen.height - rectSize.y * pixelScale;
				float w = rectSize.x * pixelScale * 0.375f;
				float h = rectSize.y * pixelScale;
				
				quickSlotsRect = new Rect(x, y, w, h);
			}

			RectTransform windowRect = Hud.instance.m_pieceSelectionWindow.GetComponent<RectTransform>();
			float buildMenuScale = MinimalUIPlugin.BuildMenuScale.Value;
			
			// Screen sizes are ints, so this is integer division: a width of 1921 gives 960.
			float centerX = Screen.width / 2;
			float centerY = Screen.height / 2;
			
			float x1 = centerX + (windowRect.anchoredPosition.x + windowRect.rect.x * buildMenuScale) * gameScale;
			float y1 = centerY + (windowRect.anchoredPosition.y + windowRect.rect.y * buildMenuScale) * gameScale;
			float w2 = windowRect.rect.width * gameScale * buildMenuScale;
			float h2 = windowRect.rect.height * gameScale * buildMenuScale;
			
			Rect buildMenuRect = new(x1, y1, w2, h2);
			
			// Raycasts at the previous cursor position. Only UI-layer hits whose name contains
			// "Bkg2" can drag the selected-piece panel.
			PointerEventData ped = new PointerEventData(EventSystem.current) {position = _lastMousePos};
			List<RaycastResult> results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(ped, results);
			
			foreach (var rcr in results.Where(rcr => rcr.gameObject.layer == LayerMask.NameToLayer("UI") && rcr.gameObject.name.Contains("Bkg2")))
			{
				MinimalUIPlugin.MinimalUILogger.LogDebug($"Dragging {rcr.gameObject.name} : Parent is {rcr.gameObject.transform.parent.name}");
				if (InventoryGuiUpdatePatch.IsDragging(rcr, "SelectedInfo"))
				{
					MinimalUIPlugin.SelectedBuildPanelPosition.Value += new Vector2((mousePosition.x - _lastMousePos.x) / gameScale , (mousePosition.y - _lastMousePos.y) / gameScale);
					_currentlyDragging = "SelectedInfo";
				}
				else
				{
					MinimalUIPlugin.MinimalUILogger.LogDebug("Not sure how I am here....");
				}
			}
			
			// Among the hotbar, quick slots and build menu, the first rect holding the previous
			// cursor wins, but only if nothing or that same element was being dragged. The hotbar
			// adds raw pixels because SetElementPositions divides HotbarPosition by the screen
			// size.
			if (hotkeyBarRect.Contains(_lastMousePos) && _currentlyDragging is "" or "HotKeyBar")
			{
				MinimalUIPlugin.MinimalUILogger.LogDebug("In hotkeybar");
				MinimalUIPlugin.HotbarPosition.Value += new Vector2(mousePosition.x - _lastMousePos.x, mousePosition.y - _lastMousePos.y);
				_currentlyDragging = "HotKeyBar";
			} 
			else if (quickSlotsRect.Contains(_lastMousePos) && _currentlyDragging is "" or "QuickSlots")
			{
				MinimalUIPlugin.MinimalUILogger.LogDebug("In QuickSlots");
				MinimalUIPlugin.QuickSlotsPosition.Value += new Vector2((mousePosition.x - _lastMousePos.x) / gameScale , (mousePosition.y - _lastMousePos.y) / gameScale);
				_currentlyDragging = "QuickSlots";
			}
			else if(Hud.instance.m_pieceSelectionWindow.activeSelf && buildMenuRect.Contains(_lastMousePos) && _currentlyDragging is "" or "Building")
			{
				MinimalUIPlugin.MinimalUILogger.LogDebug("In Building Menu");
				MinimalUIPlugin.BuildMenuPosition.Value += new Vector2((mousePosition.x - _lastMousePos.x) / gameScale , (mousePosition.y - _lastMousePos.y) / gameScale);
				_currentlyDragging = "Building";
			}
			else
			{
				MinimalUIPlugin.MinimalUILogger.LogDebug($"mouse {mousePosition} game scale {gameScale}");
				// When no rect matches, the drag ends; this also clears a SelectedInfo drag set
				// above.
				_currentlyDragging = "";
			}
		}
		else
		{
			_currentlyDragging = "";
		}
		
		_lastMousePos = mousePosition;
	}
	
	/// <summary>
	/// A coordinate within 0.1 of 9999 is first replaced by the element's current position.
	/// HotbarPosition is in pixels and becomes anchors, e.g. (960, 540) on 1920×1080 gives
	/// anchorMin.x and anchorMax.y of 0.5. The build menu checks only y but copies its whole
	/// anchoredPosition.
	/// </summary>
	private static void SetElementPositions()
	{
		RectTransform hotkeyBarRect = MinimalUIPlugin.HudrootTransform.Find("HotKeyBar").GetComponent<RectTransform>();
		RectTransform buildMenuRect = Hud.instance.m_pieceSelectionWindow.GetComponent<RectTransform>();

		if (Math.Abs(MinimalUIPlugin.HotbarPosition.Value.x - 9999f) < 0.1f)
		{
			MinimalUIPlugin.HotbarPosition.Value = new Vector2(hotkeyBarRect.anchorMin.x * Screen.width, MinimalUIPlugin.HotbarPosition.Value.y);
		}
		if (Math.Abs(MinimalUIPlugin.HotbarPosition.Value.y - 9999f) < 0.1f)
		{
			MinimalUIPlugin.HotbarPosition.Value = new Vector2(MinimalUIPlugin.HotbarPosition.Value.x, hotkeyBarRect.anchorMax.y * Screen.height);
		}

		if (Math.Abs(MinimalUIPlugin.BuildMenuPosition.Value.y - 9999f) < 0.1f)
		{
			MinimalUIPlugin.BuildMenuPosition.Value = buildMenuRect.anchoredPosition;
		}

		hotkeyBarRect.anchorMax = new Vector2(hotkeyBarRect.anchorMax.x, MinimalUIPlugin.HotbarPosition.Value.y / Screen.height);
		hotkeyBarRect.anchorMin = new Vector2(MinimalUIPlugin.HotbarPosition.Value.x / Screen.width, hotkeyBarRect.anchorMin.y);

		buildMenuRect.anchoredPosition = MinimalUIPlugin.BuildMenuPosition.Value;
		buildMenuRect.localScale = new Vector3(MinimalUIPlugin.BuildMenuScale.Value, MinimalUIPlugin.BuildMenuScale.Value, 1);
		

		RectTransform selectedInfoRect = Hud.instance.m_buildHud.transform.Find("SelectedInfo").GetComponent<RectTransform>();
		selectedInfoRect.anchoredPosition = MinimalUIPlugin.SelectedBuildPanelPosition.Value;
		selectedInfoRect.localScale = new Vector3(MinimalUIPlugin.SelectedBuildPanelScale.Value, MinimalUIPlugin.SelectedBuildPanelScale.Value, 1);

		Transform hkbQuickSlots = MinimalUIPlugin.HudrootTransform.Find("QuickSlotsHotkeyBar");
		
		// Quick slots may be absent; everything else is already applied before this return.
		if (hkbQuickSlots?.GetComponent<RectTransform>() == null)
		{
			return;
		}

		RectTransform hotkeyBarRectQuickSlot = hkbQuickSlots.GetComponent<RectTransform>();

		if (Math.Abs(MinimalUIPlugin.QuickSlotsPosition.Value.x - 9999f) < 0.1f)
		{
			MinimalUIPlugin.QuickSlotsPosition.Value = new Vector2(hotkeyBarRectQuickSlot.anchoredPosition.x, MinimalUIPlugin.QuickSlotsPosition.Value.y);
		}
		if (Math.Abs(MinimalUIPlugin.QuickSlotsPosition.Value.y - 9999f) < 0.1f)
		{
			MinimalUIPlugin.QuickSlotsPosition.Value = new Vector2(MinimalUIPlugin.QuickSlotsPosition.Value.x, hotkeyBarRectQuickSlot.anchoredPosition.y);
		}
		
		hotkeyBarRectQuickSlot.anchoredPosition = MinimalUIPlugin.QuickSlotsPosition.Value;
		hotkeyBarRectQuickSlot.localScale = new Vector3(MinimalUIPlugin.QuickSlotsScale.Value, MinimalUIPlugin.QuickSlotsScale.Value, 1);
	}

}
