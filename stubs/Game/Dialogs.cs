// Stand-in for the game's classes (not the game): only what the plug-in uses.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextsDialog : MonoBehaviour
{
    public void Awake()
    {
        GameUI.Make(transform, "Bkg", typeof(Image));
        GameUI.Make(transform, "border (1)", typeof(Image));
        GameUI.Make(transform, "blur", typeof(Image));
    }

    /// <summary>
    /// The player is ignored in this stub, whereas the game's dialog fills its list from that
    /// player's known texts.
    /// </summary>
    public void Setup(Player player)
    {
        gameObject.SetActive(true);
    }
}

public class SkillsDialog : MonoBehaviour
{
    public void Awake()
    {
        GameUI.Make(transform, "Bkg", typeof(Image));
        GameUI.Make(transform, "border (1)", typeof(Image));
        GameUI.Make(transform, "blur", typeof(Image));
        GameUI.Make(transform, "SkillsFrame/bkg", typeof(Image));
        GameUI.Make(transform, "SkillsFrame/bkg/Scrollbar", typeof(Image));
        GameUI.Make(transform, "SkillsFrame/bkg/Handle", typeof(Image));
    }
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

public class TextInput : MonoBehaviour
{
    public static TextInput instance;

    public GameObject m_panel;
    public TMP_Text m_topic;
    public TMP_Text m_inputField;

    private TextReceiver m_queuedSign;

    public void Awake()
    {
        instance = this;
        m_panel = GameUI.Make(transform, "panel", typeof(Image)).gameObject;
        m_topic = GameUI.Make<TextMeshProUGUI>(m_panel.transform, "topic");
        m_inputField = GameUI.Make<TextMeshProUGUI>(m_panel.transform, "InputField");
        m_panel.SetActive(false);
    }

    public static bool IsVisible() => instance != null && instance.m_panel.activeSelf;

    /// <summary>
    /// In this stub charLimit is ignored, whereas the game's dialog limits the input to that many
    /// characters.
    /// </summary>
    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_queuedSign = sign;
        m_panel.SetActive(true);
        m_topic.text = Localization.instance.Localize(topic);
        m_inputField.text = sign.GetText();
    }

    // What the game's input field does on Enter: hands its text to the receiver.
    public void OnEnter() => setText(m_inputField.text);

    public void setText(string text)
    {
        m_queuedSign?.SetText(text);
        m_queuedSign = null;
        m_panel.SetActive(false);
    }
}

public class Trader : MonoBehaviour
{
    public string m_name = "";
}

public class StoreGui : MonoBehaviour
{
    public GameObject m_rootPanel;
    public Trader m_trader;

    public void Awake()
    {
        m_rootPanel = GameUI.Make(transform, "Store", typeof(Image)).gameObject;
        GameUI.Make(m_rootPanel.transform, "border (1)", typeof(Image));
        GameUI.Make(m_rootPanel.transform, "SellPanel", typeof(Image));
        GameUI.Make(transform, "MerchantPanel", typeof(Image));
        m_rootPanel.SetActive(false);
    }

    public void Show(Trader trader)
    {
        m_trader = trader;
        m_rootPanel.SetActive(true);
    }
}

public class PlayerCustomizaton : MonoBehaviour
{
    public static PlayerCustomizaton m_barberInstance;

    public GameObject m_rootPanel;

    public void Awake()
    {
        m_rootPanel = GameUI.Make(transform, "RootPanel").gameObject;
        GameUI.Make(m_rootPanel.transform, "bkg", typeof(Image));
        m_rootPanel.SetActive(false);
    }

    public void ShowBarberGui()
    {
        m_barberInstance = this;
        m_rootPanel.SetActive(true);
    }
}

public class UnifiedPopup : MonoBehaviour
{
    public static UnifiedPopup instance;

    public GameObject popupUIParent;

    public void Awake()
    {
        popupUIParent = GameUI.Make(transform, "PopupUIParent").gameObject;
        GameUI.Make(popupUIParent.transform, "Popup/bkg", typeof(Image));
    }

    public void OnEnable()
    {
        instance = this;
    }
}
