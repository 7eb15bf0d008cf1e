// Stand-in for the game's classes (not the game): only what the plug-in uses.
using UnityEngine;
using UnityEngine.UI;

// A chest; its children are whatever the host builds under it.
public class Container : MonoBehaviour
{
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public RectTransform m_player;
    public RectTransform m_container;
    public RectTransform m_crafting;
    public RectTransform m_infoPanel;
    public Transform m_splitPanel;
    public Transform m_variantDialog;
    public Button m_dropButton;
    public Container m_currentContainer;

    private GameObject m_root;
    private bool m_shown;

    public void Awake()
    {
        instance = this;
        Transform root = Fill(GameUI.Make(transform, "root"));
        m_root = root.gameObject;

        m_player = Place(GameUI.Make(root, "Player"), new Vector2(0.5f, 0.7f), new Vector2(590f, 330f));
        Fill(GameUI.Make(m_player, "Bkg", typeof(Image)));
        Fill(GameUI.Make(m_player, "PlayerGrid", typeof(InventoryGrid)));
        Place(GameUI.Make(m_player, "EquipmentBkg", typeof(Image)), new Vector2(1f, 0.5f), new Vector2(80f, 300f));
        GameUI.Make(m_player, "Weight/bkg", typeof(Image));
        GameUI.Make(m_player, "Armor/bkg", typeof(Image));

        m_container = Place(GameUI.Make(root, "Container"), new Vector2(0.5f, 0.35f), new Vector2(590f, 330f));
        Fill(GameUI.Make(m_container, "Bkg", typeof(Image)));
        GameUI.Make(m_container, "Weight/bkg", typeof(Image));

        m_crafting = Place(GameUI.Make(root, "Crafting"), new Vector2(0.18f, 0.5f), new Vector2(560f, 620f));
        Fill(GameUI.Make(m_crafting, "Bkg", typeof(Image)));
        GameUI.Make(m_crafting, "RepairSimple", typeof(Image));
        GameUI.Make(m_crafting, "Decription/requirements/res_bkg", typeof(Image));

        m_infoPanel = Place(GameUI.Make(root, "Info"), new Vector2(0.72f, 0.7f), new Vector2(90f, 330f));
        Fill(GameUI.Make(m_infoPanel, "Bkg", typeof(Image)));
        Fill(GameUI.Make(m_infoPanel, "Darken", typeof(Image)));
        foreach (string button in new[] { "Texts", "Skills", "Trophies" })
        {
            GameUI.Make(m_infoPanel, button, typeof(Image), typeof(Button));
            GameUI.Make(m_infoPanel, button + "/Icon", typeof(Image));
        }
        GameUI.Make(m_infoPanel, "PVP", typeof(Image), typeof(Toggle));

        m_dropButton = Place(GameUI.Make(root, "DropButton", typeof(Image), typeof(Button)), new Vector2(0.5f, 0.08f), new Vector2(200f, 60f)).GetComponent<Button>();

        // The game's dialogs; inactive until opened.
        GameUI.Make(root, "Trophies/blur", typeof(Image));
        GameUI.Make(root, "Trophies/TrophiesFrame/border (1)", typeof(Image));
        m_splitPanel = GameUI.Make(root, "SplitDialog");
        GameUI.Make(m_splitPanel, "blur", typeof(Image));
        GameUI.Make(m_splitPanel, "win_bkg", typeof(Image));
        GameUI.Make(m_splitPanel, "win_bkg/border (1)", typeof(Image));
        GameUI.Make(root, "Skills", typeof(SkillsDialog));
        GameUI.Make(root, "Texts", typeof(TextsDialog));
        m_variantDialog = GameUI.Make(root, "VariantDialog");
        GameUI.Make(m_variantDialog, "blur", typeof(Image));
        GameUI.Make(m_variantDialog, "VariantFrame/border (1)", typeof(Image));
        foreach (string dialog in new[] { "Trophies", "SplitDialog", "Skills", "Texts", "VariantDialog" })
            Fill(root.Find(dialog) as RectTransform).gameObject.SetActive(false);
        // Their blur starts off, as in the game's prefab; the plug-in turns it on.
        foreach (string dialog in new[] { "Trophies", "SplitDialog", "VariantDialog" })
            root.Find(dialog + "/blur").gameObject.SetActive(false);
    }

    // The root is built active so that Awake patches see all of it (as in the game's prefab); it stays
    // hidden until Show, like the game's animator hides it.
    public void Start()
    {
        if (!m_shown) m_root.SetActive(false);
    }

    public void Update()
    {
        if (IsVisible() && Player.m_localPlayer != null) UpdateContainer(Player.m_localPlayer);
    }

    public void Show(Container container, int activeGroup = 1)
    {
        m_shown = true;
        m_currentContainer = container;
        m_root.SetActive(true);
        if (container != null) m_container.gameObject.SetActive(true);
    }

    public void Hide()
    {
        m_shown = false;
        m_currentContainer = null;
        m_root.SetActive(false);
    }

    public static bool IsVisible() => instance != null && instance.m_root.activeSelf;

    public void UpdateContainer(Player player)
    {
        m_container.gameObject.SetActive(m_currentContainer != null);
    }

    /// <summary>
    /// The item and inventory are ignored in this stub, whereas the game's dialog sets up its
    /// amount slider from that item's stack.
    /// </summary>
    public void ShowSplitDialog(ItemDrop.ItemData item, Inventory fromInventory)
    {
        m_splitPanel.gameObject.SetActive(true);
    }

    public void OnShowVariantSelection()
    {
        m_variantDialog.gameObject.SetActive(true);
    }

    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        if (item != null && Player.m_localPlayer != null) Player.m_localPlayer.UseItem(null, item, true);
    }

    private static RectTransform Place(RectTransform rt, Vector2 anchor, Vector2 size)
    {
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        rt.sizeDelta = size;
        return rt;
    }

    private static RectTransform Fill(RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        return rt;
    }
}
