// Stand-in for the game's classes (not the game): only what the plug-in uses.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_rootObject;
    public RectTransform m_healthPanel, m_healthBarRoot;
    public GuiBar m_healthBarFast, m_healthBarSlow;
    public TMP_Text m_healthText;
    public GuiBar m_staminaBar2Fast, m_staminaBar2Slow;
    public GuiBar m_eitrBarFast, m_eitrBarSlow;
    public RectTransform m_foodBarRoot, m_foodBaseBar;
    public Image[] m_foodBars, m_foodIcons;
    public Text[] m_foodTime;
    public GameObject m_gpRoot;
    public TMP_Text m_gpName, m_gpCooldown;
    public Image m_gpIcon;
    public GameObject m_buildHud, m_pieceSelectionWindow, m_eventBar;
    public RectTransform m_statusEffectListRoot, m_statusEffectTemplate;
    public float m_statusEffectSpacing = 55f;
    public List<RectTransform> m_statusEffects = new();
    public float m_staminaHideTimer, m_eitrHideTimer;

    private readonly List<StatusEffect> m_tempStatusEffects = new();

    public void Awake()
    {
        instance = this;
        GameUI.Make(transform, "LoadingGUI", typeof(CanvasScaler));
        RectTransform root = GameUI.Make(transform, "hudroot").Fill();
        m_rootObject = root.gameObject;

        m_healthPanel = GameUI.Make(root, "healthpanel").At(0, 0, 0, 0, 20, 20, 200, 200);
        GameUI.Make(m_healthPanel, "darken", typeof(Image)).Fill();
        RectTransform health = GameUI.Make(m_healthPanel, "Health").At(0, 0, 0, 0, 40, 10, 128, 22);
        m_healthBarRoot = MakeBar(health, "healthbar", new Color(0.8f, 0.1f, 0.1f), new Color(1f, 0.85f, 0f));
        m_healthBarFast = m_healthBarRoot.Find("fast").GetComponent<GuiBar>();
        m_healthBarSlow = m_healthBarRoot.Find("slow").GetComponent<GuiBar>();
        m_healthText = GameUI.Make(m_healthBarRoot, "fast/bar/HealthText", typeof(TextMeshProUGUI)).Fill().GetComponent<TMP_Text>();
        GameUI.Make(health, "QuickSlotsHotkeyBar", typeof(HotkeyBar)).At(0, 1, 0, 1, 0, 90, 560, 70);
        string[] icons = { "healthicon", "foodicon", "foodicon (1)" };
        for (int i = 0; i < icons.Length; i++)
            GameUI.Make(m_healthPanel, icons[i], typeof(Image)).At(0, 0, 0, 0, 4, 4 + 40 * i, 32, 32);
        m_foodBarRoot = GameUI.Make(m_healthPanel, "Food").At(0, 0, 0, 0.5f, 40, 50, 128, 12);
        m_foodBaseBar = GameUI.Make(m_foodBarRoot, "baseBar", typeof(Image)).LeftFill(32);
        m_foodBars = new Image[3];
        m_foodIcons = new Image[3];
        m_foodTime = new Text[3];
        for (int i = 0; i < 3; i++)
        {
            m_foodBars[i] = GameUI.Make(m_foodBarRoot, "foodbar" + i, typeof(Image)).LeftFill(0).GetComponent<Image>();
            RectTransform food = GameUI.Make(m_healthPanel, "food" + i).At(0, 0, 0.5f, 0.5f, 60 + 50 * i, 120, 44, 44);
            m_foodIcons[i] = GameUI.Make(food, "foodicon" + i, typeof(Image)).Fill().GetComponent<Image>();
            m_foodTime[i] = GameUI.Make(food, "time", typeof(Text)).At(0.5f, 0, 0.5f, 1, 0, 0, 60, 20).GetComponent<Text>();
        }

        var stamina = MakeBar(GameUI.Make(root, "staminapanel").At(0, 0, 0, 0, 240, 20, 160, 40), "Stamina", new Color(1f, 0.95f, 0.3f), Color.grey);
        m_staminaBar2Fast = stamina.Find("fast").GetComponent<GuiBar>();
        m_staminaBar2Slow = stamina.Find("slow").GetComponent<GuiBar>();
        var eitr = MakeBar(GameUI.Make(root, "eitrpanel").At(0, 0, 0, 0, 240, 70, 160, 40), "Eitr", new Color(1f, 0.3f, 0.95f), Color.grey);
        m_eitrBarFast = eitr.Find("fast").GetComponent<GuiBar>();
        m_eitrBarSlow = eitr.Find("slow").GetComponent<GuiBar>();
        // The prefab's timings for the stock stamina and eitr bars.
        m_staminaBar2Fast.m_smoothDrain = m_eitrBarFast.m_smoothDrain = 0.5f;
        m_staminaBar2Fast.m_changeDelay = m_eitrBarFast.m_changeDelay = 0.5f;
        m_staminaBar2Fast.m_smoothSpeed = m_eitrBarFast.m_smoothSpeed = 2f;

        RectTransform gp = GameUI.Make(root, "GuardianPower").At(0, 0, 0.5f, 0.5f, 460, 70, 80, 80);
        m_gpRoot = gp.gameObject;
        GameUI.Make(gp, "Bkg", typeof(Image)).At(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 64, 64);
        m_gpIcon = GameUI.Make(gp, "Icon", typeof(Image)).At(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 56, 56).GetComponent<Image>();
        m_gpName = GameUI.Make(gp, "Name", typeof(TextMeshProUGUI)).At(0.5f, 0, 0.5f, 1, 0, -4, 160, 20).GetComponent<TMP_Text>();
        m_gpCooldown = GameUI.Make(gp, "TimeText", typeof(TextMeshProUGUI)).At(0.5f, 0, 0.5f, 1, 0, -24, 160, 20).GetComponent<TMP_Text>();

        GameUI.Make(root, "HotKeyBar", typeof(HotkeyBar)).At(0, 1, 0, 1, 50, -50, 560, 70);

        m_buildHud = GameUI.Make(root, "BuildHud").Fill().gameObject;
        GameUI.Make(m_buildHud.transform, "SelectedInfo").At(0.5f, 0, 0.5f, 0, 0, 20, 300, 100);
        GameUI.Make(m_buildHud.transform, "SelectedInfo/Bkg2", typeof(Image)).Fill();
        m_pieceSelectionWindow = GameUI.Make(root, "PieceSelection").At(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 600, 400).gameObject;
        GameUI.Make(m_pieceSelectionWindow.transform, "Bkg2", typeof(Image)).Fill();
        m_eventBar = GameUI.Make(root, "EventBar", typeof(Image)).At(0.5f, 1, 0.5f, 1, 0, -100, 400, 40).gameObject;
        m_buildHud.SetActive(false);
        m_pieceSelectionWindow.SetActive(false);
        m_eventBar.SetActive(false);

        m_statusEffectListRoot = GameUI.Make(root, "StatusEffects").At(1, 1, 1, 1, -250, -20, 400, 80);
        // The template is active itself but kept under an inactive holder, so it is not shown and
        // its copies come out active.
        RectTransform templates = GameUI.Make(root, "Templates");
        templates.gameObject.SetActive(false);
        m_statusEffectTemplate = GameUI.Make(templates, "SETemplate").At(1, 1, 1, 1, -4, 0, 48, 48);
        GameUI.Make(m_statusEffectTemplate, "Icon", typeof(Image)).Fill();
        GameUI.Make(m_statusEffectTemplate, "Name", typeof(TextMeshProUGUI)).At(0.5f, 0, 0.5f, 1, 0, -2, 120, 20);
        GameUI.Make(m_statusEffectTemplate, "TimeText", typeof(TextMeshProUGUI)).At(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 48, 20);
    }

    // A game bar: "bkg", GuiBars "slow" and "fast" (each with a left-anchored "bar" Image) and "border".
    private static RectTransform MakeBar(Transform parent, string name, Color fast, Color slow)
    {
        RectTransform root = GameUI.Make(parent, name).At(0, 0, 0, 0.5f, 0, 11, 128, 22);
        GameUI.Make(root, "bkg", typeof(Image)).Fill().GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
        foreach ((string bar, Color color) in new[] { ("slow", slow), ("fast", fast) })
        {
            GameUI.Make(root, bar).Fill();
            GameUI.Make(root, bar + "/bar", typeof(Image)).LeftFill(128).GetComponent<Image>().color = color;
            GameUI.Make(root, bar, typeof(GuiBar));
        }
        GameUI.Make(root, "border", typeof(Image)).Fill();
        return root;
    }

    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        float dt = Time.deltaTime;
        UpdateHealth(player);
        UpdateStamina(player, dt);
        UpdateEitr(player, dt);
        UpdateFood(player);
        UpdateGuardianPower(player);
        m_tempStatusEffects.Clear();
        m_tempStatusEffects.AddRange(player.m_hudStatusEffects);
        UpdateStatusEffects(m_tempStatusEffects);
    }

    public void UpdateHealth(Player player)
    {
        float max = player.GetMaxHealth(), health = player.GetHealth();
        m_healthBarFast.SetMaxValue(max);
        m_healthBarFast.SetValue(health);
        m_healthBarSlow.SetMaxValue(max);
        m_healthBarSlow.SetValue(health);
        m_healthText.text = Mathf.CeilToInt(health).ToString();
    }

    public void UpdateStamina(Player player, float dt)
    {
        float max = player.GetMaxStamina(), stamina = player.GetStamina();
        // Here the timer only counts time spent at full stamina, whereas the game also hides the
        // bar once that time passes a delay.
        m_staminaHideTimer = stamina >= max ? m_staminaHideTimer + dt : 0f;
        m_staminaBar2Fast.SetMaxValue(max);
        m_staminaBar2Fast.SetValue(stamina);
        m_staminaBar2Slow.SetMaxValue(max);
        m_staminaBar2Slow.SetValue(stamina);
    }

    public void UpdateEitr(Player player, float dt)
    {
        float max = player.GetMaxEitr(), eitr = player.GetEitr();
        m_eitrHideTimer = eitr >= max ? m_eitrHideTimer + dt : 0f;
        m_eitrBarFast.SetMaxValue(max);
        m_eitrBarFast.SetValue(eitr);
        m_eitrBarSlow.SetMaxValue(max);
        m_eitrBarSlow.SetValue(eitr);
    }

    // Segments at 32 units per 25 health: the base segment, then one per food.
    public void UpdateFood(Player player)
    {
        List<Player.Food> foods = player.GetFoods();
        float x = player.GetBaseFoodHP() / 25f * 32f;
        m_foodBaseBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
        for (int i = 0; i < m_foodBars.Length; i++)
        {
            bool used = i < foods.Count;
            m_foodBars[i].gameObject.SetActive(used);
            m_foodIcons[i].gameObject.SetActive(used);
            m_foodTime[i].gameObject.SetActive(used);
            if (!used) continue;
            Player.Food food = foods[i];
            float width = food.m_health / 25f * 32f;
            m_foodBars[i].rectTransform.anchoredPosition = new Vector2(x, 0f);
            m_foodBars[i].rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Ceil(width));
            x += width;
            m_foodIcons[i].sprite = food.m_item.GetIcon();
            m_foodTime[i].text = food.m_time >= 60f ? Mathf.CeilToInt(food.m_time / 60f) + "m" : Mathf.FloorToInt(food.m_time) + "s";
        }
        m_foodBarRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Ceil(player.GetMaxHealth() / 25f * 32f));
    }

    public void UpdateGuardianPower(Player player)
    {
        player.GetGuardianPowerHUD(out StatusEffect se, out float cooldown);
        m_gpRoot.SetActive(se != null);
        if (se == null) return;
        m_gpIcon.sprite = se.m_icon;
        m_gpName.text = Localization.instance.Localize(se.m_name);
        m_gpCooldown.text = cooldown > 0f ? StatusEffect.GetTimeString(cooldown) : Localization.instance.Localize("$hud_ready");
    }

    public void UpdateStatusEffects(List<StatusEffect> statusEffects)
    {
        if (m_statusEffects.Count != statusEffects.Count)
        {
            foreach (RectTransform entry in m_statusEffects) Destroy(entry.gameObject);
            m_statusEffects.Clear();
            for (int i = 0; i < statusEffects.Count; i++)
            {
                RectTransform entry = Instantiate(m_statusEffectTemplate, m_statusEffectListRoot);
                entry.gameObject.SetActive(true);
                entry.anchoredPosition = new Vector2(-4f - i * m_statusEffectSpacing, 0f);
                m_statusEffects.Add(entry);
            }
        }
        for (int i = 0; i < statusEffects.Count; i++)
        {
            m_statusEffects[i].Find("Icon").GetComponent<Image>().sprite = statusEffects[i].m_icon;
            m_statusEffects[i].Find("Name").GetComponent<TMP_Text>().text = Localization.instance.Localize(statusEffects[i].m_name);
            m_statusEffects[i].Find("TimeText").GetComponent<TMP_Text>().text = statusEffects[i].GetIconText();
        }
    }

    /// <summary>
    /// All five are empty in this stub, whereas the game uses them to flash the matching bar.
    /// </summary>
    public void FlashHealthBar() { }
    public void StaminaBarEmptyFlash() { }
    public void StaminaBarUppgradeFlash() { }
    public void EitrBarEmptyFlash() { }
    public void EitrBarUppgradeFlash() { }
}

public class GuiBar : MonoBehaviour
{
    public RectTransform m_bar;
    public float m_smoothDrain = 1f;
    public float m_changeDelay;
    public float m_smoothSpeed = 1f;
    public Color m_originalColor;

    private float m_value = 1f;
    private float m_maxValue = 1f;
    private float m_width;

    private void Awake()
    {
        // A copy made by Instantiate keeps its (remapped) fields.
        if (m_bar != null) return;
        m_bar = transform.Find("bar") as RectTransform;
        m_width = m_bar.sizeDelta.x;
        m_originalColor = m_bar.GetComponent<Image>().color;
    }

    public void SetWidth(float width)
    {
        m_width = width;
        Apply();
    }

    public void SetValue(float value)
    {
        m_value = value;
        Apply();
    }

    public void SetMaxValue(float max)
    {
        m_maxValue = max;
        Apply();
    }

    public float GetValue() => m_value;

    public void ResetColor() => m_bar.GetComponent<Image>().color = m_originalColor;

    // The bar shows the value as a fraction of the max (none for a max of zero or a NaN value).
    private void Apply()
    {
        // The bar's width changes at once, since this stub never reads m_smoothDrain,
        // m_changeDelay or m_smoothSpeed, whereas the game's bar eases towards the new value over
        // time.
        float fraction = m_maxValue > 0f ? Mathf.Clamp01(m_value / m_maxValue) : 0f;
        if (float.IsNaN(fraction)) fraction = 0f;
        m_bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_width * fraction);
    }
}

public class HotkeyBar : MonoBehaviour
{
    public float m_elementSpace = 70f;

    private void Update()
    {
        if (Player.m_localPlayer != null) UpdateIcons(Player.m_localPlayer);
    }

    // One element per slot (the inventory's first row), laid out in a single row.
    public void UpdateIcons(Player player)
    {
        // Only each slot's icon is shown here, whereas the game's bar also shows amounts,
        // durability and the slot's key number.
        for (int i = 0; i < 8; i++)
        {
            RectTransform element = GameUI.Make(transform, "Element" + i, typeof(Image)).At(0, 1, 0, 1, i * m_elementSpace, 0, 64, 64);
            Image icon = GameUI.Make(element, "icon", typeof(Image)).Fill().GetComponent<Image>();
            ItemDrop.ItemData item = player.GetInventory().GetAllItems().Find(it => it.m_gridPos.x == i && it.m_gridPos.y == 0);
            icon.gameObject.SetActive(item != null);
            if (item != null) icon.sprite = item.GetIcon();
        }
    }
}

// Layout shorthands for the game stand-ins' UI.
internal static class GameLayout
{
    // Point anchor (ax, ay), pivot (px, py), anchored position (x, y), size (w, h).
    public static RectTransform At(this RectTransform rt, float ax, float ay, float px, float py, float x, float y, float w, float h)
    {
        rt.anchorMin = rt.anchorMax = new Vector2(ax, ay);
        rt.pivot = new Vector2(px, py);
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    // Stretched over the parent.
    public static RectTransform Fill(this RectTransform rt)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = Vector2.zero;
        return rt;
    }

    // Full height, anchored at the parent's left edge, `width` wide (a bar segment).
    public static RectTransform LeftFill(this RectTransform rt, float width)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = new Vector2(0f, 1f);
        rt.pivot = new Vector2(0f, 0.5f);
        rt.anchoredPosition = Vector2.zero;
        rt.sizeDelta = new Vector2(width, 0f);
        return rt;
    }
}
