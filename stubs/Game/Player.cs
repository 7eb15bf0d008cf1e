// Stand-in for the game's classes (not the game): only what the plug-in uses.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    public class Food
    {
        public string m_name;
        public ItemDrop.ItemData m_item;
        public float m_health;
        public float m_time;
    }

    public static Player m_localPlayer;

    public Transform m_eye;
    public float m_baseHP = 25f;
    public float m_health = 25f;
    public float m_maxHealth = 25f;
    public float m_stamina = 50f;
    public float m_maxStamina = 50f;
    public float m_eitr;
    public float m_maxEitr;
    public float m_maxCarryWeight = 300f;
    public StatusEffect m_guardianSE;
    public float m_guardianPowerCooldown;
    // The status effects the HUD shows (the game keeps them in its status effect manager).
    public List<StatusEffect> m_hudStatusEffects = new();

    private readonly List<Food> m_foods = new();
    private Inventory m_inventory;

    private void Awake()
    {
        m_localPlayer = this;
        m_inventory = new Inventory("Inventory", null, 8, 4);
        m_eye = new GameObject("EyePos").transform;
        m_eye.SetParent(transform, false);
        m_eye.localPosition = new Vector3(0f, 1.7f, 0f);
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        foreach (Food food in m_foods) food.m_time -= dt;
        if (m_foods.RemoveAll(food => food.m_time <= 0f) > 0) UpdateMaxHealth();
        m_guardianPowerCooldown = Mathf.Max(0f, m_guardianPowerCooldown - dt);
        foreach (StatusEffect se in m_hudStatusEffects) se.m_time += dt;
        m_hudStatusEffects.RemoveAll(se => se.m_ttl > 0f && se.m_time >= se.m_ttl);
    }

    public float GetHealth() => m_health;
    public float GetMaxHealth() => m_maxHealth;
    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public float GetEitr() => m_eitr;
    public float GetMaxEitr() => m_maxEitr;
    public float GetMaxCarryWeight() => m_maxCarryWeight;
    public Inventory GetInventory() => m_inventory;
    public List<Food> GetFoods() => m_foods;
    public float GetBaseFoodHP() => m_baseHP;

    // Up to three different foods; each adds its health to the max health until it burns out.
    public bool EatFood(ItemDrop.ItemData item)
    {
        if (m_foods.Count >= 3 || m_foods.Exists(food => food.m_name == item.m_shared.m_name)) return false;
        m_foods.Add(new Food { m_name = item.m_shared.m_name, m_item = item, m_health = item.m_shared.m_food, m_time = item.m_shared.m_foodBurnTime });
        UpdateMaxHealth();
        return true;
    }

    private void UpdateMaxHealth()
    {
        m_maxHealth = m_baseHP;
        foreach (Food food in m_foods) m_maxHealth += food.m_health;
        m_health = Mathf.Min(m_health, m_maxHealth);
    }

    public bool UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        inventory ??= m_inventory;
        if (item.m_shared.m_food <= 0f || !EatFood(item)) return false;
        inventory.RemoveOneItem(item);
        return true;
    }

    public void GetGuardianPowerHUD(out StatusEffect se, out float cooldown)
    {
        se = m_guardianSE;
        cooldown = m_guardianPowerCooldown;
    }

    public bool StartGuardianPower()
    {
        if (m_guardianSE == null || m_guardianPowerCooldown > 0f) return false;
        m_guardianPowerCooldown = m_guardianSE.m_cooldown;
        return true;
    }

    public void Damage(HitData hit) => OnDamaged(hit);

    public void OnDamaged(HitData hit) => m_health = Mathf.Max(0f, m_health - hit.GetTotalDamage());

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }
}

public class HitData
{
    public float m_damage;

    /// <summary>
    /// This returns the one damage value as given, unlike the game, where the total damage is the
    /// sum over several damage types.
    /// </summary>
    public float GetTotalDamage() => m_damage;
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public Sprite m_icon;
    public float m_cooldown;
    public float m_ttl;
    public float m_time;

    public virtual string GetIconText() => m_ttl > 0f ? GetTimeString(m_ttl - m_time) : "";

    // "1:05" at 65 s, "45" under a minute, "" at zero; with sufix "1m:05s" / "45s".
    public static string GetTimeString(float time, bool sufix = false, bool alwaysShowMinutes = false)
    {
        if (time <= 0f) return "";
        int total = Mathf.CeilToInt(time);
        int minutes = total / 60, seconds = total % 60;
        if (minutes > 0 || alwaysShowMinutes)
            return sufix ? minutes + "m:" + seconds.ToString("00") + "s" : minutes + ":" + seconds.ToString("00");
        return sufix ? seconds + "s" : seconds.ToString();
    }
}

public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public class Inventory
{
    private readonly string m_name;
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new();

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    // Puts the item in the first free cell (row by row); false when full.
    public bool AddItem(ItemDrop.ItemData item)
    {
        // A new item never joins an existing stack in this stub, unlike the game, which fills
        // matching stacks before it takes a free cell.
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (!m_inventory.Exists(it => it.m_gridPos.x == x && it.m_gridPos.y == y))
                {
                    item.m_gridPos = new Vector2i(x, y);
                    m_inventory.Add(item);
                    return true;
                }
        return false;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Contains(item)) return false;
        if (--item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    public float GetTotalWeight()
    {
        float weight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory) weight += item.GetWeight();
        return weight;
    }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public string m_name = "";
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public float m_food;
            public float m_foodBurnTime;
            public Sprite[] m_icons = new Sprite[0];
        }

        public SharedData m_shared = new();
        public int m_stack = 1;
        public int m_quality = 1;
        public Vector2i m_gridPos;
        public string m_crafterName = "";

        public float GetWeight() => m_shared.m_weight * m_stack;
        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;
    }

    public ItemData m_itemData = new();

    public string GetHoverText()
    {
        string text = m_itemData.m_shared.m_name;
        if (m_itemData.m_quality > 1) text += "[" + m_itemData.m_quality + "] ";
        if (m_itemData.m_stack > 1) text += " x" + m_itemData.m_stack;
        return Localization.instance.Localize(text + "\n[<color=yellow><b>$KEY_Use</b></color>] $inventory_pickup");
    }
}

public class InventoryGrid : MonoBehaviour
{
    public class Element
    {
        public Vector2i m_pos;
        public Image m_icon;
        public TMP_Text m_amount;
        public TMP_Text m_quality;
    }

    public Inventory m_inventory;
    public float m_elementSpace = 70f;

    private readonly List<Element> m_elements = new();

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    // One element per cell (made when the grid size changes); occupied cells show icon, amount, quality.
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        int width = m_inventory.GetWidth(), height = m_inventory.GetHeight();
        if (m_elements.Count != width * height)
        {
            // Cells are found by name, so a grid that is made again reuses its objects.
            m_elements.Clear();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    RectTransform go = GameUI.Make(transform, $"Element{x}_{y}", typeof(Image)).At(0, 1, 0, 1, x * m_elementSpace, -y * m_elementSpace, 64, 64);
                    m_elements.Add(new Element
                    {
                        m_pos = new Vector2i(x, y),
                        m_icon = GameUI.Make(go, "icon", typeof(Image)).Fill().GetComponent<Image>(),
                        m_amount = GameUI.Make(go, "amount", typeof(TextMeshProUGUI)).At(1, 1, 1, 1, -4, -2, 60, 20).GetComponent<TMP_Text>(),
                        m_quality = GameUI.Make(go, "quality", typeof(TextMeshProUGUI), typeof(Outline)).At(1, 0, 1, 0, -4, 2, 20, 20).GetComponent<TMP_Text>(),
                    });
                }
        }
        foreach (Element e in m_elements)
        {
            ItemDrop.ItemData item = m_inventory.GetAllItems().Find(it => it.m_gridPos.x == e.m_pos.x && it.m_gridPos.y == e.m_pos.y);
            e.m_icon.gameObject.SetActive(item != null);
            e.m_amount.gameObject.SetActive(item != null && item.m_stack > 1);
            e.m_quality.gameObject.SetActive(item != null && item.m_shared.m_maxQuality > 1);
            if (item == null) continue;
            e.m_icon.sprite = item.GetIcon();
            e.m_icon.color = item == dragItem ? Color.grey : Color.white;
            e.m_amount.text = item.m_stack.ToString();
            e.m_quality.text = item.m_quality.ToString();
        }
    }

    public Element GetElement(int x, int y, int width) => m_elements[y * width + x];
}
