// Stand-in for the game's classes (not the game): only what the plug-in uses.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Minimap : MonoBehaviour
{
    public static Minimap instance;

    public GameObject m_smallRoot;
    public RawImage m_mapImageSmall;
    public TMP_Text m_biomeNameSmall;
    public RectTransform m_smallMarker;
    public RectTransform m_smallShipMarker;
    public RectTransform m_pinRootSmall;
    public RectTransform m_windMarker;

    private void Awake()
    {
        instance = this;
        RectTransform small = GameUI.Make(transform, "small").At(1, 1, 1, 1, -20, -20, 200, 200);
        m_smallRoot = small.gameObject;
        m_mapImageSmall = GameUI.Make(small, "map", typeof(RawImage)).At(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 400, 400).GetComponent<RawImage>();
        m_mapImageSmall.material = new Material(Shader.Find("Custom/Minimap")) { name = "minimap" };
        m_biomeNameSmall = GameUI.Make(small, "biome", typeof(TextMeshProUGUI), typeof(Animator)).At(0.5f, 0, 0.5f, 1, 0, -4, 200, 30).GetComponent<TMP_Text>();
        m_biomeNameSmall.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "BiomeNameSmall" };
        var markerTexture = new Texture2D(16, 16);
        m_smallMarker = GameUI.Make(small, "player_marker", typeof(Image)).At(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 16, 16);
        m_smallMarker.GetComponent<Image>().sprite = Sprite.Create(markerTexture, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
        m_smallShipMarker = GameUI.Make(small, "ship_marker", typeof(Image)).At(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 16, 16);
        m_smallShipMarker.gameObject.SetActive(false);
        m_pinRootSmall = GameUI.Make(small, "pin_root").Fill();
        Vector2[] pins = { new(30, 20), new(-40, 10), new(0, -50) };
        for (int i = 0; i < pins.Length; i++)
            GameUI.Make(m_pinRootSmall, "pin" + i, typeof(Image)).At(0.5f, 0.5f, 0.5f, 0.5f, pins[i].x, pins[i].y, 16, 16);
        m_windMarker = GameUI.Make(small, "WindIndicator", typeof(Image)).At(1, 1, 0.5f, 0.5f, -12, -12, 24, 24);
    }

    public void Start()
    {
    }

    private void Update()
    {
        if (Player.m_localPlayer != null) CenterMap(Player.m_localPlayer.transform.position);
    }

    // Moves the small map image so that the point (x, z), one unit per metre, is under the marker.
    public void CenterMap(Vector3 centerPoint)
    {
        m_mapImageSmall.rectTransform.anchoredPosition = new Vector2(-centerPoint.x, -centerPoint.z);
    }
}
