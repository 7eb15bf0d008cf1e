/*
 * Runs after the main menu's FejdStartup.Awake and looks through every loaded AssetBundle for
 * materials named "litpanel". For each bundle it loads shaders and then materials, and skips the
 * bundle if either load throws. Each litpanel material found is kept in originalMaterial, with its
 * shader in originalShader. When ClearLitPanelMaterial is on, the material's shader is swapped for
 * transparentShader.
 */
using System;
using System.Linq;
using HarmonyLib;
using MinimalUI.Extensions;
using UnityEngine;

namespace MinimalUI.Patches;

[HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.Awake))]
public static class FejdStartupAwakePatch
{
    /// <summary>
    /// Holds the "litpanel" material and its shader as found. transparentShader, the engine's plain
    /// UI shader, is assigned in the plug-in's Awake, before FejdStartup.Awake runs.
    /// </summary>
    public static Shader originalShader;
    public static Material originalMaterial;
    public static Shader transparentShader;
    
    /// <summary>
    /// Clearing Lit Panel from main menu
    /// </summary>
    private static void Postfix(FejdStartup __instance)
    {
        foreach (AssetBundle assetBundle in Resources.FindObjectsOfTypeAll<AssetBundle>())
        {
            System.Collections.Generic.IEnumerable<Shader> shaders;
            System.Collections.Generic.IEnumerable<Material> materials;
            try
            {
                // Streamed scene bundles do not allow LoadAllAssets, so their assets are loaded
                // one path at a time and the nulls are dropped.
                if (assetBundle.isStreamedSceneAssetBundle && assetBundle)
                {
                    shaders = from path in assetBundle.GetAllAssetNames()
                        select assetBundle.LoadAsset<Shader>(path)
                        into shader
                        where shader != null
                        select shader;
                }
                else
                {
                    shaders = assetBundle.LoadAllAssets<Shader>();
                }
            }
            catch (Exception)
            {
                continue;
            }

            try
            {
                if (assetBundle.isStreamedSceneAssetBundle && assetBundle)
                {
                    // ToList runs the LoadAsset calls here, inside this try.
                    materials = (from path in assetBundle.GetAllAssetNames()
                        select assetBundle.LoadAsset<Material>(path)
                        into material
                        where material != null
                        select material).ToList();
                }
                else
                {
                    materials = assetBundle.LoadAllAssets<Material>();
                }
            }
            catch (Exception)
            {
                continue;
            }

            if (shaders == null) continue;
            
            // Names are compared exactly and case-sensitively. When several bundles hold a
            // litpanel material, the fields end up with the last one found.
            foreach (Material mat in materials)
            {
                if (!mat || mat.name != "litpanel") continue;
                originalMaterial = mat;
                originalShader = mat.shader;
                // The shader is changed on the material asset itself, so every object sharing that
                // material is affected, while originalShader keeps the previous shader.
                if (MinimalUIPlugin.ClearLitPanelMaterial.Value.IsOn())
                    mat.shader = transparentShader;
            }
        }
    }
}
