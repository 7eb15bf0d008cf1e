/*
 * Keeps the inventory container open and the drop button hidden after every UpdateContainer call
 * while the Inventory edit layer is active.
 */
using HarmonyLib;

namespace MinimalUI.UI.TemplateUI
{
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateContainer))]
	internal static class InventoryGuiUpdateContainerPatch
	{
		private static void Postfix(InventoryGui __instance)
		{

			if (!InventoryGui.instance)
				return;

			if (HudUpdatePatchCheckTemplateActive.activeLayer != (int)HudUpdatePatchCheckTemplateActive.Groups.Inventory)
				return;


			InventoryGui.instance.m_container.gameObject.SetActive(true);
			InventoryGui.instance.m_dropButton.gameObject.SetActive(false);
		}
	}
}
