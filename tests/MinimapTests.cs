/*
 * Tests the minimal minimap: MUIMap builds a map object from MUIMap.newMap, points the game
 * Minimap's small-map fields at its parts and hides the game's "small" object, then gives the
 * game's own parts back when turned off. The constructor starts a game and installs a map prefab
 * made in code by MakeMapPrefab and Part. Dispose puts back the earlier prefab, clears the built
 * object and every public static reference-typed field of MUIMap whose name starts with "default",
 * so nothing recorded from one test's Minimap carries into the next. It also resets the language.
 * Parts and AssertParts compare the seven Minimap fields by reference.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MinimalUI.MinimalUIPlugin;
using Toggle = MinimalUI.MinimalUIPlugin.Toggle;

namespace MinimalUI.Tests;

/// <summary>
/// The minimap skin: a map object built like the prefab (the embedded bundle is a blank
/// placeholder), set as MUIMap.newMap for each test and taken away again afterwards.
/// </summary>
public class MinimapTests : IDisposable
{
    private readonly Player player;
    /// <summary>
    /// The prefab in place before this test, put back by Dispose.
    /// </summary>
    private readonly GameObject oldNewMap;

    public MinimapTests()
    {
        player = Game.Start();
        oldNewMap = MUIMap.newMap;
        // Cleared before the new prefab goes in, so a map object left from earlier can't pass as
        // one this test built.
        MUIMap.newMapObject = null;
        MUIMap.newMap = MakeMapPrefab();
    }

    public void Dispose()
    {
        MUIMap.newMap = oldNewMap;
        MUIMap.newMapObject = null;
        // Only reference-typed fields are nulled; value-typed defaults keep whatever value they
        // hold.
        foreach (FieldInfo field in typeof(MUIMap).GetFields(BindingFlags.Static | BindingFlags.Public))
            if (field.Name.StartsWith("default") && !field.FieldType.IsValueType) field.SetValue(null, null);
        // One test switches to German, so every test ends in English.
        Localization.instance.SetLanguage("English");
    }

    [Fact]
    public void Minimap_start_builds_the_map_when_enabled_and_nothing_when_off()
    {
        Minimap minimap = StartMinimap();
        Transform map = minimap.transform.Find("MUIMap");
        Assert.NotNull(map);
        // The RawImage in the map's Root/Map replaces the game's small map image on the Minimap.
        Assert.Same(map.Find("Root/Map").GetComponent<RawImage>(), minimap.m_mapImageSmall);

        Game.Start(); // also clears away the map object
        // A fresh prefab is installed again before the second Minimap is started.
        MUIMap.newMap = MakeMapPrefab();
        MUIMapEnabled.Value = Toggle.Off;
        minimap = StartMinimap();
        Assert.Null(minimap.transform.Find("MUIMap"));
        // With the setting off, the game's own small/map image stays and the small panel stays
        // visible.
        Assert.Same(minimap.transform.Find("small/map").GetComponent<RawImage>(), minimap.m_mapImageSmall);
        Assert.True(minimap.transform.Find("small").gameObject.activeSelf);
    }

    [Fact]
    public void CreateMinimalMap_swaps_the_small_map_parts_and_a_second_call_restores_the_defaults_and_destroys_the_map()
    {
        // Off, so the Minimap starts unchanged and Parts captures the game's seven parts as the
        // defaults.
        MUIMapEnabled.Value = Toggle.Off;
        Minimap minimap = StartMinimap();
        object[] defaults = Parts(minimap);

        // Called directly, with nulls for the first two arguments; the first call builds the map
        // under the Minimap and swaps six parts in, while the wind marker at index 6 stays the
        // game's.
        MUIMap.CreateMinimalMap(null, null, minimap);
        Transform map = MUIMap.newMapObject.transform;
        Assert.Same(minimap.transform, map.parent);
        AssertParts(new object[]
        {
            map.Find("Root").gameObject, map.Find("Root/Biome").GetComponent<TMP_Text>(), map.Find("Root/Marker"),
            map.Find("Root/Map").GetComponent<RawImage>(), map.Find("Root/Ship"), map.Find("Root/Pins"), defaults[6],
        }, minimap);
        Assert.False(minimap.transform.Find("small").gameObject.activeSelf);

        // The same call again acts as a toggle: the defaults come back by reference and the small
        // panel shows again.
        MUIMap.CreateMinimalMap(null, null, minimap);
        AssertParts(defaults, minimap);
        Assert.True(minimap.transform.Find("small").gameObject.activeSelf);
        // Destruction waits for the frame's end, and only then does Unity's == make the old map
        // equal to null, which Assert.Null would not see.
        Game.Frames();
        Assert.True(map == null);
    }

    [Fact]
    public void Enable_setting_off_restores_the_games_parts_and_on_again_builds_a_fresh_map()
    {
        // No frame yet, so Parts still captures the game's own parts before the map is built on
        // the next frame.
        var minimap = new GameObject("Minimap").AddComponent<Minimap>();
        object[] defaults = Parts(minimap);
        Game.Frames();
        GameObject first = MUIMap.newMapObject;
        Assert.NotSame(defaults[3], minimap.m_mapImageSmall);

        // Turning the setting off restores the parts at once, without a frame; only the map
        // object's destruction waits for one.
        MUIMapEnabled.Value = Toggle.Off;
        AssertParts(defaults, minimap);
        Assert.True(minimap.transform.Find("small").gameObject.activeSelf);
        Game.Frames();
        Assert.True(first == null);

        // On again, a new map object is built immediately because a Minimap now exists.
        MUIMapEnabled.Value = Toggle.On;
        Assert.True(MUIMap.newMapObject != null);
        Assert.Same(MUIMap.newMapObject.transform.Find("Root/Map").GetComponent<RawImage>(), minimap.m_mapImageSmall);
    }

    [Fact]
    public void Enable_setting_toggled_without_a_minimap_builds_nothing()
    {
        // No Minimap exists in this test, so toggling off and on must not create a map object.
        MUIMapEnabled.Value = Toggle.Off;
        MUIMapEnabled.Value = Toggle.On;
        Assert.True(MUIMap.newMapObject == null);
    }

    [Fact]
    public void CreateMinimalMap_takes_the_games_marker_sprite_animator_and_a_stencil_copy_of_its_material()
    {
        Minimap minimap = StartMinimap();
        // Read from the game's small panel, which stays in place under the Minimap after the swap.
        Material gameMaterial = minimap.transform.Find("small/map").GetComponent<RawImage>().material;
        var gameBiome = minimap.transform.Find("small/biome").GetComponent<Animator>();

        Assert.Same(minimap.transform.Find("small/player_marker").GetComponent<Image>().sprite,
            minimap.m_smallMarker.GetComponent<Image>().sprite);
        Material material = minimap.m_mapImageSmall.material;
        Assert.NotSame(gameMaterial, material);
        Assert.Same(gameMaterial.shader, material.shader);
        // The copy shares the game's shader but differs in _StencilComp, 6 against the game's 0,
        // and the map image ignores masks.
        Assert.Equal(6, material.GetInt("_StencilComp"));
        Assert.Equal(0, gameMaterial.GetInt("_StencilComp"));
        Assert.False(minimap.m_mapImageSmall.maskable);
        RuntimeAnimatorController controller = minimap.m_biomeNameSmall.GetComponent<Animator>().runtimeAnimatorController;
        // The biome animator gets its own controller, a separate object whose name starts with the
        // game's controller name.
        Assert.NotSame(gameBiome.runtimeAnimatorController, controller);
        Assert.StartsWith(gameBiome.runtimeAnimatorController.name, controller.name);
    }

    [Fact]
    public void CreateMinimalMap_in_another_language_borrows_the_games_font_thickens_the_outline_and_raises_the_biome_text()
    {
        // Set before the Minimap exists, so the build on the next frame runs in German.
        Localization.instance.SetLanguage("German");
        var minimap = new GameObject("Minimap").AddComponent<Minimap>();
        // A font assigned to the game's biome text before the build; the map's biome text must
        // take this same asset.
        minimap.m_biomeNameSmall.font = new TMP_FontAsset();
        TMP_FontAsset gameFont = minimap.m_biomeNameSmall.font;
        // Prefab's biome y is -110 (see MakeMapPrefab), read before the build so the raise can be
        // checked: -110 + 20 = -90.
        float y = MUIMap.newMap.transform.Find("Root/Biome").localPosition.y;
        Game.Frames();

        TMP_Text biome = minimap.m_biomeNameSmall;
        Assert.Same(MUIMap.newMapObject.transform.Find("Root/Biome").GetComponent<TMP_Text>(), biome);
        Assert.Same(gameFont, biome.font);
        Assert.Equal(0.15f, biome.outlineWidth);
        Assert.Equal(y + 20f, biome.transform.localPosition.y, 3);
    }

    [Fact]
    public void CenterMap_with_rotation_on_turns_map_pins_and_compass_by_the_eye_yaw_keeping_pins_upright_and_off_resets_them()
    {
        Minimap minimap = StartMinimap();
        Transform compass = MUIMap.newMapObject.transform.Find("Root/Compass");
        MUIMapRotation.Value = Toggle.On;
        // Eye yaw 90 with pitch 20; only the yaw must reach the map, as a z rotation of 90 on the
        // image, the pin root and the compass.
        player.m_eye.rotation = Quaternion.Euler(20f, 90f, 0f);
        Game.Frames();

        Quaternion turned = Quaternion.Euler(0f, 0f, 90f);
        // Quaternion == in Unity allows for small float error, which is why it is used instead of
        // Assert.Equal.
        Assert.True(minimap.m_mapImageSmall.transform.rotation == turned);
        Assert.True(minimap.m_pinRootSmall.rotation == turned);
        Assert.True(compass.rotation == turned);
        // The two pins from the prefab, each counter-rotated so its world rotation stays identity.
        Assert.Equal(2, minimap.m_pinRootSmall.childCount);
        foreach (Transform pin in minimap.m_pinRootSmall)
            Assert.True(pin.rotation == Quaternion.identity);

        // After turning rotation off and a frame, all five transforms must be back at identity.
        MUIMapRotation.Value = Toggle.Off;
        Game.Frames();
        foreach (Transform t in new[] { minimap.m_mapImageSmall.transform, minimap.m_pinRootSmall, compass,
                     minimap.m_pinRootSmall.GetChild(0), minimap.m_pinRootSmall.GetChild(1) })
            Assert.True(t.rotation == Quaternion.identity);
    }

    [Fact]
    public void ZoomIn_and_ZoomOut_change_the_map_image_scale_by_a_tenth()
    {
        Minimap minimap = StartMinimap();
        var map = MUIMap.newMapObject.GetComponent<MUIMap>();
        Transform image = minimap.m_mapImageSmall.transform;

        // From a scale of 1, in once gives 1.1 and out twice gives 1.1, then 1.0, then 0.9, which
        // fits fixed steps of 0.1; the message argument shows the actual scale on failure.
        map.ZoomIn();
        Assert.True(image.localScale == Vector3.one * 1.1f, image.localScale.ToString());
        map.ZoomOut();
        map.ZoomOut();
        Assert.True(image.localScale == Vector3.one * 0.9f, image.localScale.ToString());
    }

    private static Minimap StartMinimap()
    {
        // The frame after AddComponent lets the map be built before the caller looks at it.
        var minimap = new GameObject("Minimap").AddComponent<Minimap>();
        Game.Frames();
        return minimap;
    }

    /// <summary>
    /// Order matters: tests pick out index 3 (map image) and index 6 (wind marker) by position.
    /// </summary>
    private static object[] Parts(Minimap m) => new object[]
    {
        m.m_smallRoot, m.m_biomeNameSmall, m.m_smallMarker, m.m_mapImageSmall, m.m_smallShipMarker, m.m_pinRootSmall, m.m_windMarker,
    };

    // By reference: xunit would compare Transforms (IEnumerable) by their children.
    private static void AssertParts(object[] expected, Minimap minimap)
    {
        object[] actual = Parts(minimap);
        for (int i = 0; i < expected.Length; i++) Assert.Same(expected[i], actual[i]);
    }

    // The map as the prefab holds it: the parts under "MUIMap", and a MUIMap whose serialized fields
    // point at them.
    private static GameObject MakeMapPrefab()
    {
        // Built with a RectTransform from the start, so it and its parts are UI objects.
        var map = new GameObject("MUIMap", typeof(RectTransform));
        RectTransform root = Part(map.transform, "Root");
        RectTransform image = Part(root, "Map", typeof(RawImage));
        image.GetComponent<RawImage>().material = new Material("MUIMap");
        RectTransform biome = Part(root, "Biome", typeof(TextMeshProUGUI));
        // The y that the language test expects to be raised by 20.
        biome.localPosition = new Vector3(0f, -110f, 0f);
        RectTransform pins = Part(root, "Pins");
        // Two pins at different offsets, counted and checked upright by the rotation test.
        Part(pins, "Pin0").localPosition = new Vector3(30f, 20f, 0f);
        Part(pins, "Pin1").localPosition = new Vector3(-40f, 10f, 0f);
        // Each pair names a non-public MUIMap field and the part it must hold, including the wind
        // and daytime parts no test reads back.
        var fields = new (string, object)[]
        {
            ("MapRoot", root.gameObject), ("MapSmall", image.GetComponent<RawImage>()), ("BiomeTextSmall", biome.GetComponent<TMP_Text>()),
            ("pinrootsmall", pins), ("SmallShip", Part(root, "Ship", typeof(Image))), ("SmallMarker", Part(root, "Marker", typeof(Image))),
            ("Compass", Part(root, "Compass", typeof(Image))), ("WindDir", Part(root, "Wind", typeof(Image))),
            ("DaytimeIndicatorIcons", Part(Part(map.transform, "Daytime"), "Icons")),
        };
        var component = map.AddComponent<MUIMap>();
        foreach ((string name, object value) in fields)
            typeof(MUIMap).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        return map;
    }

    private static RectTransform Part(Transform parent, string name, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        foreach (Type type in components) go.AddComponent(type);
        // With false, the local position stays zero instead of being adjusted for the parent's
        // world position.
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }
}
