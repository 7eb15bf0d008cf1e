/*
 * Swaps the game's small minimap for a prefab-built replacement and restores the original on
 * request. Awake copies the prefab's serialized references into static fields, so the static
 * CreateMinimalMap can reach them right after it instantiates the prefab under the game's Minimap.
 * CreateMinimalMap works as a toggle. The first call builds the copy and points the Minimap's
 * small-map fields at its parts; the next call hands back the defaults that GetDefaultObjects
 * saved and destroys the copy. Update shifts the daytime icons sideways each frame from the game's
 * clock, and ZoomIn and ZoomOut scale the map image.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MUIMap : MonoBehaviour
{
    /// <summary>
    /// Prefab that CreateMinimalMap instantiates. It has to be assigned before the first call.
    /// </summary>
    internal static GameObject newMap;
    private static GameObject instantiatedMap;
    
    // Map Root
    [SerializeField] private GameObject MapRoot;

    // Small Map
    [SerializeField] private RawImage MapSmall;
    [SerializeField] private TMPro.TMP_Text BiomeTextSmall;
    [SerializeField] private RectTransform pinrootsmall;
    [SerializeField] private RectTransform SmallShip;
    [SerializeField] private RectTransform SmallMarker;
    [SerializeField] private RenderTexture MUIMapTexture;
    [SerializeField] private Image MaskImage;
    [SerializeField] private Image Border;
    [SerializeField] private Image DarkenInner;
    [SerializeField] private Image DarkenOuter;
    [SerializeField] private RectTransform WindDir;
    [SerializeField] private RectTransform Compass;

    // Day Stuff
    [SerializeField] private Transform DaytimeIndicatorIcons;

    /// <summary>
    /// Static copies of the serialized fields, filled by Awake so that static methods can use the
    /// last instantiated map's parts without an instance.
    /// </summary>
    internal static GameObject internalMapRoot;
    internal static RawImage internalsmallmap;
    internal static TMPro.TMP_Text internalbiometext;
    internal static RectTransform internalpinroot;
    internal static RectTransform internalsmallship;
    internal static RectTransform internalsmallmarker;
    internal static RenderTexture internalrendermaptext;
    internal static RectTransform internalWindDir;
    internal static RectTransform internalCompass;
    internal static Transform internalDaytimeIndicatorIcons;
    /// <summary>
    /// Game originals saved by GetDefaultObjects and put back by ResetAndDestroyMap.
    /// </summary>
    public static GameObject defaultSmallRoot;
    public static TMPro.TMP_Text defaultBiomeNameSmall;
    public static RectTransform defaultSmallMarker;
    public static RawImage defaultMapImageSmall;
    public static RectTransform defaultSmallShipMarker;
    public static RectTransform defaultPinRootSmall;
    public static RectTransform defaultWindMarker;
    public static GameObject newMapObject;
    public static Vector3 defaultDaytimeIndicatorIconsPosition;

    private void Awake()
    {
        internalMapRoot = MapRoot;
        internalsmallmap = MapSmall;
        internalbiometext = BiomeTextSmall;
        internalpinroot = pinrootsmall;
        internalsmallship = SmallShip;
        internalsmallmarker = SmallMarker;
        internalrendermaptext = MUIMapTexture;
        internalWindDir = WindDir;
        internalCompass = Compass;
        internalDaytimeIndicatorIcons = DaytimeIndicatorIcons;
        // The starting position of the "Icons" child is kept so that Update can place the icons
        // from a fixed base each frame.
        defaultDaytimeIndicatorIconsPosition = Utils.FindChild(transform, "Icons").localPosition;
    }

    private void Update()
    {
        if (ZNet.instance != null && EnvMan.instance != null)
        {
            double timeSeconds = ZNet.instance.GetTimeSeconds();
            int day = EnvMan.instance.GetDay(timeSeconds);
            double morningStartSec = EnvMan.instance.GetMorningStartSec(day);
            // The afternoon start is half a day length after the morning start. With an
            // 1800-second day and morning at 600, it is 600 + 900 = 1500.
            double afternoonStartSec = EnvMan.instance.GetMorningStartSec(day) + EnvMan.instance.m_dayLengthSec * 0.5;
            double halfDayLengthSec = EnvMan.instance.m_dayLengthSec * 0.5;
            if (internalDaytimeIndicatorIcons != null)
            {
                // Resetting to the saved base before adding the offset keeps the shift from piling
                // up across frames.
                internalDaytimeIndicatorIcons.localPosition = defaultDaytimeIndicatorIconsPosition;
                double iconOffset = 0.0;
                // From the morning start to the afternoon start the icons sit at their base
                // position.
                if (timeSeconds >= morningStartSec && timeSeconds < afternoonStartSec)
                {
                    iconOffset = 0.0;
                }
                else if (timeSeconds >= morningStartSec && timeSeconds < morningStartSec + halfDayLengthSec)
                {
                    double elapsed = timeSeconds - morningStartSec;
                    iconOffset = -60.0 * elapsed / halfDayLengthSec;
                }
                else if (timeSeconds >= afternoonStartSec && timeSeconds < afternoonStartSec + halfDayLengthSec)
                {
                    double elapsed = timeSeconds - afternoonStartSec;
                    // In the half day after the afternoon start the icons slide left by up to 60
                    // units. With a 900-second half day, 450 seconds in gives -60 * 450 / 900 =
                    // -30.
                    iconOffset = -60.0 * elapsed / halfDayLengthSec;
                }
                else
                {
                    double elapsed = timeSeconds - morningStartSec - halfDayLengthSec;
                    // Because afternoonStartSec minus morningStartSec equals halfDayLengthSec,
                    // this divisor works out to -halfDayLengthSec.
                    iconOffset = 33.0 * elapsed / (afternoonStartSec - morningStartSec - 2.0 * halfDayLengthSec) - 27.0;
                }
                internalDaytimeIndicatorIcons.localPosition += new Vector3((float)iconOffset, 0.0f, 0.0f);
            }
        }
    }

    /// <summary>
    /// Each call adds 0.1 to every scale axis, so 1.0 becomes 1.1, and ZoomOut takes the same step
    /// back. Neither method clamps the scale.
    /// </summary>
    public void ZoomIn()
    {
        Vector3 localScale = internalsmallmap.transform.localScale;
        internalsmallmap.transform.localScale = new Vector3(localScale.x + 0.1f, localScale.y + 0.1f, localScale.z + 0.1f);
    }

    public void ZoomOut()
    {
        Vector3 localScale = internalsmallmap.transform.localScale;
        internalsmallmap.transform.localScale = new Vector3(localScale.x - 0.1f, localScale.y - 0.1f, localScale.z - 0.1f);
    }

    /// <summary>
    /// The sender and EventArgs parameters fit an event handler signature and are not read. A null
    /// minimap falls back to Minimap.instance, and if neither exists the call does nothing.
    /// </summary>
    public static void CreateMinimalMap(object sender, EventArgs e, Minimap minimap = null)
    {
        Minimap targetMinimap = minimap == null ? Minimap.instance : minimap;
        if (targetMinimap != null)
        {
            // A destroyed map compares equal to null under Unity's equality check once destruction
            // completes at the end of the frame. After ResetAndDestroyMap, the next call therefore
            // builds a new copy.
            if (MUIMap.newMapObject == null)
            {
                // Instantiate runs Awake on an active prefab before returning. That is what fills
                // internalMapRoot and the other static parts used on the following lines.
                MUIMap.newMapObject = UnityEngine.Object.Instantiate(MUIMap.newMap, targetMinimap.transform, false);
                MUIMap.newMapObject.name = "MUIMap";
                MinimalUI.MinimalUIPlugin.ApplyDragWindowCntrl(MUIMap.newMapObject);
                // The game's own small map is hidden, not destroyed, and ResetAndDestroyMap shows
                // it again.
                targetMinimap.transform.Find("small").gameObject.SetActive(false);
                targetMinimap.m_smallRoot = MUIMap.internalMapRoot;
                // For languages other than English the copy takes the game's font, gets a thicker
                // outline and moves up 20 units. Both branches give it a clone of the game's
                // biome-name animator controller, so destroying the clone later leaves the game's
                // asset intact.
                if (Localization.instance.GetSelectedLanguage() != "English")
                {
                    MUIMap.internalbiometext.font = targetMinimap.m_biomeNameSmall.font;
                    MUIMap.internalbiometext.gameObject.AddComponent<Animator>().runtimeAnimatorController = UnityEngine.Object.Instantiate(targetMinimap.m_biomeNameSmall.GetComponent<Animator>().runtimeAnimatorController);
                    MUIMap.internalbiometext.outlineWidth = 0.15f;
                    targetMinimap.m_biomeNameSmall = MUIMap.internalbiometext;
                    targetMinimap.m_biomeNameSmall.transform.localPosition += new Vector3(0.0f, 20f, 0.0f);
                }
                else
                {
                    MUIMap.internalbiometext.gameObject.AddComponent<Animator>().runtimeAnimatorController = UnityEngine.Object.Instantiate(targetMinimap.m_biomeNameSmall.GetComponent<Animator>().runtimeAnimatorController);
                    targetMinimap.m_biomeNameSmall = MUIMap.internalbiometext;
                }
                MUIMap.internalsmallmarker.GetComponent<Image>().sprite = targetMinimap.m_smallMarker.GetComponent<Image>().sprite;
                targetMinimap.m_smallMarker = MUIMap.internalsmallmarker;
                // The game's material is cloned so that the stencil change below alters only the
                // copy. ResetAndDestroyMap destroys this clone.
                MUIMap.internalsmallmap.material = UnityEngine.Object.Instantiate(targetMinimap.m_mapImageSmall.material);
                MUIMap.internalsmallmap.maskable = true;
                targetMinimap.m_mapImageSmall = MUIMap.internalsmallmap;
                targetMinimap.m_smallShipMarker = MUIMap.internalsmallship;
                targetMinimap.m_pinRootSmall = MUIMap.internalpinroot;
                MUIMap.internalsmallmap.material.SetInt("_StencilComp", 6);
                MUIMap.internalsmallmap.gameObject.GetComponent<MaskableGraphic>().maskable = false;
                MinimalUI.UI.UIUtil.SaveWindowPositions(MUIMap.newMapObject, true);
            }
            else
                MUIMap.ResetAndDestroyMap(targetMinimap, true);
        }
    }

    /// <summary>
    /// Must run before CreateMinimalMap swaps the fields. ResetAndDestroyMap restores exactly these
    /// values; MinimapStartPatch runs this when the game's minimap starts.
    /// </summary>
    public static void GetDefaultObjects(Minimap instance)
    {
        // Every field swapped in CreateMinimalMap needs a saved value here. Otherwise
        // ResetAndDestroyMap would leave the Minimap pointing into the destroyed copy.
        MUIMap.defaultSmallRoot = instance.m_smallRoot;
        MUIMap.defaultBiomeNameSmall = instance.m_biomeNameSmall;
        MUIMap.defaultSmallMarker = instance.m_smallMarker;
        MUIMap.defaultMapImageSmall = instance.m_mapImageSmall;
        MUIMap.defaultSmallShipMarker = instance.m_smallShipMarker;
        MUIMap.defaultPinRootSmall = instance.m_pinRootSmall;
        MUIMap.defaultWindMarker = instance.m_windMarker;
    }

    /// <summary>
    /// With destroy false, only the Minimap's fields and the game's small map are restored, and the
    /// copy stays in the scene. CreateMinimalMap passes true.
    /// </summary>
    private static void ResetAndDestroyMap(Minimap minimap, bool destroy = false)
    {
        Minimap targetMinimap = minimap == null ? Minimap.instance : minimap;
        // Without a built copy there are no swapped fields to undo, so the call returns.
        if (MUIMap.newMapObject == null || targetMinimap == null)
            return;
        targetMinimap.m_smallRoot = MUIMap.defaultSmallRoot;
        targetMinimap.m_biomeNameSmall = MUIMap.defaultBiomeNameSmall;
        targetMinimap.m_smallMarker = MUIMap.defaultSmallMarker;
        targetMinimap.m_mapImageSmall = MUIMap.defaultMapImageSmall;
        targetMinimap.m_smallShipMarker = MUIMap.defaultSmallShipMarker;
        targetMinimap.m_pinRootSmall = MUIMap.defaultPinRootSmall;
        targetMinimap.m_windMarker = MUIMap.defaultWindMarker;
        targetMinimap.transform.Find("small").gameObject.SetActive(true);
        if (!destroy)
            return;
        // The material and animator controller clones are assets, so they go with the map.
        UnityEngine.Object.Destroy(MUIMap.internalsmallmap.material);
        UnityEngine.Object.Destroy(MUIMap.internalbiometext.GetComponent<Animator>().runtimeAnimatorController);
        UnityEngine.Object.Destroy(MUIMap.newMapObject);
    }
}
