// Stand-in for the game's classes (not the game): only what the plug-in uses.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance;

    public TMP_Text m_messageText;
    public TMP_Text m_messageCenterText;

    private void Awake()
    {
        instance = this;
        m_messageText = GameUI.Make(transform, "TopLeftMessage", typeof(TextMeshProUGUI)).At(0, 1, 0, 1, 20, -20, 600, 30).GetComponent<TMP_Text>();
        m_messageCenterText = GameUI.Make(transform, "CenterMessage", typeof(TextMeshProUGUI)).At(0.5f, 0.5f, 0.5f, 0.5f, 0, 100, 800, 40).GetComponent<TMP_Text>();
    }

    // Shows the latest message of each kind (the game queues the top-left ones).
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        text = Localization.instance.Localize(text);
        if (type == MessageType.TopLeft) m_messageText.text = amount > 0 ? text + " x" + amount : text;
        else m_messageCenterText.text = text;
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;

    public RectTransform m_chatWindow;

    private void Awake()
    {
        instance = this;
        m_chatWindow = GameUI.Make(transform, "Chat_box", typeof(Image)).At(0, 0, 0, 0, 20, 300, 500, 300);
        m_chatWindow.gameObject.SetActive(false);
    }

    public bool IsChatDialogWindowVisible() => m_chatWindow.gameObject.activeSelf;

    public void Hide() => m_chatWindow.gameObject.SetActive(false);
}

public class Localization
{
    private static Localization m_instance;
    private string m_language = "English";
    private readonly Dictionary<string, string> m_translations = new()
    {
        ["hud_ready"] = "Ready",
        ["KEY_Use"] = "E",
        ["inventory_pickup"] = "Pick up",
        ["item_weight"] = "Weight",
    };

    public static Localization instance => m_instance ??= new Localization();

    // Replaces each $token by its text; an unknown token becomes its bare name ("$foo" -> "foo").
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Groups[1].Value);

    public string GetSelectedLanguage() => m_language;

    public bool SetLanguage(string language)
    {
        m_language = language;
        return true;
    }
}

public static class Utils
{
    public enum IterativeSearchType
    {
        DepthFirst,
        BreadthFirst
    }

    // The first descendant (inactive ones too) with that name, or null.
    public static Transform FindChild(Transform aParent, string aName, IterativeSearchType searchType = IterativeSearchType.BreadthFirst)
    {
        if (searchType == IterativeSearchType.DepthFirst)
        {
            foreach (Transform child in aParent)
            {
                if (child.name == aName) return child;
                Transform found = FindChild(child, aName, searchType);
                if (found != null) return found;
            }
            return null;
        }
        var pending = new Queue<Transform>();
        pending.Enqueue(aParent);
        while (pending.Count > 0)
            foreach (Transform child in pending.Dequeue())
            {
                if (child.name == aName) return child;
                pending.Enqueue(child);
            }
        return null;
    }

    public static Camera GetMainCamera() => Camera.main;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    public static bool IsSinglePlayer { get; set; }

    public RectTransform m_passwordDialog;
    public RectTransform m_connectingDialog;
    public double m_netTime;

    public void Awake()
    {
        instance = this;
        m_passwordDialog = GameUI.Make(transform, "PasswordDialog").Fill();
        GameUI.Make(m_passwordDialog, "dialog/panel", typeof(Image)).At(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 400, 200);
        m_connectingDialog = GameUI.Make(transform, "ConnectingDialog").Fill();
        GameUI.Make(m_connectingDialog, "panel", typeof(Image)).At(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 400, 120);
        m_passwordDialog.gameObject.SetActive(false);
        m_connectingDialog.gameObject.SetActive(false);
    }

    /// <summary>
    /// This counts local frame time only, while the game's value follows the server's clock.
    /// </summary>
    private void Update() => m_netTime += Time.deltaTime;

    public double GetTimeSeconds() => m_netTime;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public long m_dayLengthSec = 1200L;

    private void Awake() => instance = this;

    public int GetDay(double time) => (int)(time / m_dayLengthSec);

    public double GetMorningStartSec(int day) => day * m_dayLengthSec + m_dayLengthSec * 0.15;
}
