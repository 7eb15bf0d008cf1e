/*
 * Turns the small minimap with the player's view after each Minimap.CenterMap call. With
 * MUIMapRotation and MUIMapEnabled both on, the map image, pin root and MUIMap.internalCompass
 * take the eye's yaw as their Z angle. With either one off, they are reset to identity instead.
 */
using HarmonyLib;
using MinimalUI.Extensions;
using UnityEngine;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(Minimap), nameof(Minimap.CenterMap))]
public static class CenterMapPatch
{
    public static void Postfix(Minimap __instance)
    {
        if (MinimalUIPlugin.MUIMapRotation.Value.IsOff() || MinimalUIPlugin.MUIMapEnabled.Value.IsOff())
        {
            // With no MUIMap.newMapObject, nothing is reset.
            if (MUIMap.newMapObject == null) return;
            __instance.m_mapImageSmall.transform.rotation = Quaternion.identity;
            __instance.m_pinRootSmall.transform.rotation = Quaternion.identity;
            MUIMap.internalCompass.transform.rotation = Quaternion.identity;

            for (int index = 0; index < __instance.m_pinRootSmall.childCount; index++)
                __instance.m_pinRootSmall.transform.GetChild(index).transform.rotation = Quaternion.identity;
            
            return;
        }
        
        Quaternion playerRotation = Player.m_localPlayer.m_eye.transform.rotation;

        // The yaw becomes the Z angle: an eye yaw of 90 degrees gives a Z rotation of 90.
        __instance.m_mapImageSmall.transform.rotation = Quaternion.Euler(0f, 0f, playerRotation.eulerAngles.y);
        __instance.m_pinRootSmall.transform.rotation = Quaternion.Euler(0f, 0f, playerRotation.eulerAngles.y);
        MUIMap.internalCompass.transform.rotation = Quaternion.Euler(0f, 0f, playerRotation.eulerAngles.y);
        
        // Each pin is set back to world identity after its parent turns, so the pin icons stay
        // upright.
        for (int index = 0; index < __instance.m_pinRootSmall.childCount; index++) 
            __instance.m_pinRootSmall.transform.GetChild(index).transform.rotation = Quaternion.identity;
    }
}
