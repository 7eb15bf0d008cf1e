using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using HarmonyLib;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
static class InventoryGuiUpdatePatch
{
    /// <summary>
    /// Runs every frame, so saved positions and scales are reapplied constantly and a drag shows
    /// immediately.
    /// </summary>
    static void Postfix(InventoryGui __instance)
    {
        Vector3 mousePosition = Input.mousePosition;
        
        // With the other movable inventory add-on present, only the mouse position is tracked so
        // the two do not fight over the panels.
        if (MinimalUIPlugin.MoveableInventoryInstalled)
        {
            MinimalUIPlugin.LastMousePos = mousePosition;
            return;
        }

        // 9999 marks an unset position; the game's own anchor is captured once as the default.
        // Either axis unset takes it, as for the other panels.
        if (MinimalUIPlugin.InventoryPosition.Value.x == 9999f || MinimalUIPlugin.InventoryPosition.Value.y == 9999f)
        {
            MinimalUIPlugin.InventoryPosition.Value = __instance.m_player.anchorMin;
        }
        // Min and max anchors are set to the same point, so the panel is placed by that point
        // alone.
        __instance.m_player.anchorMin = MinimalUIPlugin.InventoryPosition.Value;
        __instance.m_player.anchorMax = MinimalUIPlugin.InventoryPosition.Value;
        __instance.m_player.localScale = new Vector3(MinimalUIPlugin.InventoryScale.Value, MinimalUIPlugin.InventoryScale.Value, 1f);

        if (MinimalUIPlugin.ChestInventoryPosition.Value.x == 9999f || MinimalUIPlugin.ChestInventoryPosition.Value.y == 9999f)
        {
            MinimalUIPlugin.ChestInventoryPosition.Value = __instance.m_container.anchorMin;
        }
        __instance.m_container.anchorMin = MinimalUIPlugin.ChestInventoryPosition.Value;
        __instance.m_container.anchorMax = MinimalUIPlugin.ChestInventoryPosition.Value;
        __instance.m_container.localScale = new Vector3(MinimalUIPlugin.ChestInventoryScale.Value, MinimalUIPlugin.ChestInventoryScale.Value, 1f);

        // The crafting panel is reached by name under the player panel's parent.
        Transform parent = __instance.m_player.parent;
        if (MinimalUIPlugin.CraftingPanelPosition.Value.x == 9999f || MinimalUIPlugin.CraftingPanelPosition.Value.y == 9999f)
        {
            MinimalUIPlugin.CraftingPanelPosition.Value = parent.Find("Crafting").GetComponent<RectTransform>().anchorMin;
        }
        parent.Find("Crafting").GetComponent<RectTransform>().anchorMin = MinimalUIPlugin.CraftingPanelPosition.Value;
        parent.Find("Crafting").GetComponent<RectTransform>().anchorMax = MinimalUIPlugin.CraftingPanelPosition.Value;
        parent.Find("Crafting").GetComponent<RectTransform>().localScale = new Vector3(MinimalUIPlugin.CraftingPanelScale.Value, MinimalUIPlugin.CraftingPanelScale.Value, 1f);

        if (MinimalUIPlugin.InformationPanelPosition.Value.x == 9999f || MinimalUIPlugin.InformationPanelPosition.Value.y == 9999f)
        {
            MinimalUIPlugin.InformationPanelPosition.Value = __instance.m_infoPanel.GetComponent<RectTransform>().anchorMin;
        }
        __instance.m_infoPanel.GetComponent<RectTransform>().anchorMin = MinimalUIPlugin.InformationPanelPosition.Value;
        __instance.m_infoPanel.GetComponent<RectTransform>().anchorMax = MinimalUIPlugin.InformationPanelPosition.Value;
        __instance.m_infoPanel.GetComponent<RectTransform>().localScale = new Vector3(MinimalUIPlugin.InfoPanelScale.Value, MinimalUIPlugin.InfoPanelScale.Value, 1f);
        
        // If the last mouse position wasn't recorded, then we save it now.
        if (MinimalUIPlugin.LastMousePos == Vector3.zero)
        {
            MinimalUIPlugin.LastMousePos = mousePosition;
        }
        
        // The raycast uses last frame's position, so it hits what was under the cursor when the
        // drag step began.
        PointerEventData pointerEvent = new PointerEventData(EventSystem.current)
        {
            position = MinimalUIPlugin.LastMousePos
        };
        
        // Request to move one of the inventory parts using the left mouse
        // button while simultaneously dragging and only one thing is moving.
        if (UI.TemplateUI.HudUpdatePatchCheckTemplateActive.isEditing &&
            Input.GetKey(KeyCode.Mouse0) &&
            MinimalUIPlugin.LastMousePos != mousePosition)
        {
            // Find all GameObjects the mouse is hovering over.
            var raycastResults = new System.Collections.Generic.List<RaycastResult>();
            // Only left-button drags in edit mode with a moved cursor raycast; otherwise the drag
            // target is cleared.
            EventSystem.current.RaycastAll(pointerEvent, raycastResults);
            
            // There should be only one or none event handlers running for
            // inventory UI movement at the same time. If there's more, we
            // only care about the first found.
            foreach (RaycastResult rcr in raycastResults.Where(
                rcr => rcr.gameObject.layer == LayerMask.NameToLayer("UI") &&
                       rcr.gameObject.name == "Bkg"))
            {
                // It is possible that more than one element occupy the same
                // coordinates. Do not move more than one element at a time.
                if (IsDragging(rcr, "Player"))
                {
                    // The pixel delta is divided by screen size since anchors are fractions; a 192
                    // pixel move on a 1920 wide screen adds 0.1 to x.
                    MinimalUIPlugin.InventoryPosition.Value +=
                        new Vector2((mousePosition.x - MinimalUIPlugin.LastMousePos.x) / Screen.width,
									(mousePosition.y - MinimalUIPlugin.LastMousePos.y) / Screen.height);
                }
                if (IsDragging(rcr, "Container"))
                {
                    MinimalUIPlugin.ChestInventoryPosition.Value +=
                        new Vector2((mousePosition.x - MinimalUIPlugin.LastMousePos.x) / Screen.width,
                                    (mousePosition.y - MinimalUIPlugin.LastMousePos.y) / Screen.height);
                }
                if (IsDragging(rcr, "Crafting"))
                {
                    MinimalUIPlugin.CraftingPanelPosition.Value  +=
                        new Vector2((mousePosition.x - MinimalUIPlugin.LastMousePos.x) / Screen.width,
                                    (mousePosition.y - MinimalUIPlugin.LastMousePos.y) / Screen.height);
                }
                if (IsDragging(rcr, "Info"))
                {
                    MinimalUIPlugin.InformationPanelPosition.Value +=
                        new Vector2((mousePosition.x - MinimalUIPlugin.LastMousePos.x) / Screen.width,
                                    (mousePosition.y - MinimalUIPlugin.LastMousePos.y) / Screen.height);
                }
            }
        }
        else
        {
            // This means the user let go of the drag button.
            MinimalUIPlugin.CurrentlyDragging = "";
        }
        // Regardless of what event was triggered, we always save the last mouse position.
        MinimalUIPlugin.LastMousePos = mousePosition;
    }

    /// <summary>
    /// Matches the hit's parent name and locks the drag to the first panel claimed until the button
    /// is released, so overlapping panels do not move together.
    /// </summary>
    internal static bool IsDragging(RaycastResult rcr, string name)
    {
        // Check if the currently dragging object is the one we were asked
        // about. If not, we return undesired. Either we are dragging multiple
        // objects, which is not allowed, or the object we were asked about
        // doesn't match.
        if (rcr.gameObject.transform.parent.name != name ||
            (MinimalUIPlugin.CurrentlyDragging != "" &&
             MinimalUIPlugin.CurrentlyDragging != name)) return false;

        MinimalUIPlugin.CurrentlyDragging = name;
        return true;
    }
}
