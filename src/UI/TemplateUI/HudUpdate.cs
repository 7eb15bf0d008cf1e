/*
 * Runs an edit mode after each Hud.Update. One key toggles it, another cycles the group of UI
 * being edited (HUD, inventory, other), and a third toggles a grid overlay. The state lives in
 * static fields that the other patches read. While editing, Menu.Update is skipped and both text
 * input and menu report as visible.
 */
using HarmonyLib;

namespace MinimalUI.UI.TemplateUI
{

	[HarmonyPatch(typeof(Hud), nameof(Hud.Update))]
	internal static class HudUpdatePatchCheckTemplateActive
	{
		public enum Groups
		{
			Hud,
            Inventory,
			Other
		}

		internal static bool isEditing;
		internal static bool isGridSnapping;
		internal static int activeLayer = (int)Groups.Hud;
		private static void Postfix(Hud __instance)
		{

			if (MinimalUIPlugin.KeyboardShortcutEditMode.Value.IsDown())
			{
				// Leaving edit mode hides the grid and resets the layer to Hud, so the next
				// session starts there.
				isEditing = !isEditing;


				Menu.m_instance.UpdateCursor();


				if (!isEditing)
				{
					if (MinimalUIPlugin.GridImageGO.activeSelf)
						MinimalUIPlugin.GridImageGO.SetActive(false);
					isGridSnapping = false;

					activeLayer = (int)Groups.Hud;
                }


                ShowTemplates(isEditing, activeLayer);


				Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Editing is " + (isEditing ? "ON" : "OFF"));

			}

			if (!isEditing)
				return;

			// The build HUD, piece selection window and event bar are shown only while the Other
			// layer is active.
			__instance.m_buildHud.gameObject.SetActive(activeLayer == (int)Groups.Other);
			__instance.m_pieceSelectionWindow.gameObject.SetActive(activeLayer == (int)Groups.Other);
			__instance.m_eventBar.gameObject.SetActive(activeLayer == (int)Groups.Other);

			if (MinimalUIPlugin.KeyboardShortcutEditModeCycle.Value.IsDown())
			{
				if (Chat.instance.IsChatDialogWindowVisible())
					Chat.instance.Hide();


				// Wraps over the three groups: Hud 0, Inventory 1, Other 2, then back to 0.
				activeLayer = (activeLayer == System.Enum.GetNames(typeof(Groups)).Length - 1) ? 0 : activeLayer + 1;

				MinimalUIPlugin.MinimalUILogger.LogDebug($"Editing layer: {(Groups)activeLayer} ({activeLayer})");
				MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, $"Editing: {(Groups)activeLayer}");
				ShowTemplates(isEditing, activeLayer);
			}

			if (MinimalUIPlugin.KeyboardShortcutEditModeGrid.Value.IsDown())
			{
				isGridSnapping = !isGridSnapping;
				MinimalUIPlugin.GridImageGO.SetActive(isGridSnapping);
			}


		}

		public static void ShowTemplates(bool show, int activeLayer)
		{
			// The Inventory layer opens the inventory with its container shown and the drop button
			// hidden. The other layers close it and show the drop button again.
			if (activeLayer == (int)Groups.Hud)
			{
				if (InventoryGui.instance)
				{
					InventoryGui.instance.Hide();
					InventoryGui.instance.m_dropButton.gameObject.SetActive(true);
				}
			}
            else if (activeLayer == (int)Groups.Inventory)
            {

				if (InventoryGui.instance)
				{
                    InventoryGui.instance.m_container.gameObject.SetActive(true);
                    InventoryGui.instance.m_dropButton.gameObject.SetActive(false);


                    InventoryGui.instance.Show(null, 1);
                }


            }
			else
			{
				if (InventoryGui.instance)
				{
					InventoryGui.instance.Hide();
					InventoryGui.instance.m_dropButton.gameObject.SetActive(true);
				}
			}
		}

	}

	[HarmonyPatch(typeof(Menu), nameof(Menu.Update))]
	class PreventMainMenu
	{
        public static bool AllowMainMenu = true;
		private static bool Prefix()
		{
            
            // Returning false skips Menu.Update entirely while editing.
            return !HudUpdatePatchCheckTemplateActive.isEditing; 
		}
	}

	[HarmonyPatch(typeof(TextInput), nameof(TextInput.IsVisible))]
	static class BlockInputs
	{
		static void Postfix(ref bool __result)
		{
			// Forcing true makes any caller that checks for open text input treat it as open
			// during edit mode.
			if (HudUpdatePatchCheckTemplateActive.isEditing)
			{
				__result = true;
			}
		}
	}

	[HarmonyPatch(typeof(Menu), nameof(Menu.IsVisible))]
	static class BlockMenuInputs
	{
		static void Postfix(ref bool __result)
		{
			if (HudUpdatePatchCheckTemplateActive.isEditing)
			{
				__result = true;
			}
		}
	}
}
