// Stand-in for the game's classes (not the game): only what the plug-in uses.
using UnityEngine;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
    public static Menu m_instance;

    public Transform m_menuDialog;
    public Transform m_logoutDialog;
    public Transform m_quitDialog;

    public void Awake()
    {
        m_instance = this;
        m_menuDialog = GameUI.Make(transform, "MenuDialog");
        m_logoutDialog = GameUI.Make(transform, "LogoutDialog");
        GameUI.Make(m_logoutDialog, "dialog/border (1)", typeof(Image));
        m_quitDialog = GameUI.Make(transform, "QuitDialog");
        GameUI.Make(m_quitDialog, "dialog/border (1)", typeof(Image));
        m_menuDialog.gameObject.SetActive(false);
        m_logoutDialog.gameObject.SetActive(false);
        m_quitDialog.gameObject.SetActive(false);
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            m_menuDialog.gameObject.SetActive(!m_menuDialog.gameObject.activeSelf);
    }

    public static bool IsVisible() =>
        m_instance != null && (m_instance.m_menuDialog.gameObject.activeSelf ||
                               m_instance.m_logoutDialog.gameObject.activeSelf ||
                               m_instance.m_quitDialog.gameObject.activeSelf);

    // The game locks or frees the mouse cursor here; the engine stand-in has no cursor.
    public void UpdateCursor()
    {
    }

    public void OnLogout()
    {
        m_menuDialog.gameObject.SetActive(false);
        m_logoutDialog.gameObject.SetActive(true);
    }

    public void OnQuit()
    {
        m_menuDialog.gameObject.SetActive(false);
        m_quitDialog.gameObject.SetActive(true);
    }
}

public class Settings : MonoBehaviour
{
    public GameObject m_settingsPanel;

    public void Awake()
    {
        if (GetComponent<Image>() == null) gameObject.AddComponent<Image>();
        m_settingsPanel = GameUI.Make(transform, "panel", typeof(Image)).gameObject;
        GameUI.Make(m_settingsPanel.transform, "border (1)", typeof(Image));
        GameUI.Make(transform, "blur", typeof(Image));
    }

    // Both close the settings window, as in the game.
    public void OnOk() => Destroy(gameObject);

    public void OnBack() => Destroy(gameObject);
}

public class FejdStartup : MonoBehaviour
{
    public GameObject m_pleaseWait;
    public GameObject m_manageSavesMenu;
    public GameObject m_connectionFailedPanel;

    public void Awake()
    {
        GameUI.Make(transform, "CharacterSelection/SelectCharacter/BottomWindow", typeof(Image));
        GameUI.Make(transform, "CharacterSelection/SelectCharacter/RemoveCharacterDialog/Dialog", typeof(Image));
        GameUI.Make(transform, "CharacterSelection/NewCharacterPanel/NamePanel/bkg", typeof(Image));
        GameUI.Make(transform, "CharacterSelection/NewCharacterPanel/CusomizationPanel/bkg", typeof(Image));
        GameUI.Make(transform, "StartGame/Panel/bkg", typeof(Image));
        GameUI.Make(transform, "StartGame/StartGui_ServerOptions/panel/bkg", typeof(Image));
        GameUI.Make(transform, "StartGame/RemoveWorldDialog/Dialog/bkg", typeof(Image));
        GameUI.Make(transform, "StartGame/newWorld/panel/bkg", typeof(Image));
        m_pleaseWait = GameUI.Make(transform, "PleaseWait").gameObject;
        GameUI.Make(m_pleaseWait.transform, "panel/bkg", typeof(Image));
        m_manageSavesMenu = GameUI.Make(transform, "ManageSavesMenu").gameObject;
        GameUI.Make(m_manageSavesMenu.transform, "Panel/bkg", typeof(Image));
        m_connectionFailedPanel = GameUI.Make(transform, "ConnectionFailed").gameObject;
        GameUI.Make(m_connectionFailedPanel.transform, "Panel/Image", typeof(Image));
        m_pleaseWait.SetActive(false);
        m_manageSavesMenu.SetActive(false);
        m_connectionFailedPanel.SetActive(false);
    }

    // The game sets up its start screen here; the stand-in's screen is built in Awake.
    public void Start()
    {
    }

    public void ShowConnectError()
    {
        m_connectionFailedPanel.SetActive(true);
    }
}

public class SessionPlayerList : MonoBehaviour
{
    public void Awake()
    {
        GameUI.Make(transform, "panel", typeof(Image));
    }
}

public class ConnectPanel : MonoBehaviour
{
    public Transform m_root;

    public void Awake()
    {
        m_root = GameUI.Make(transform, "root");
        GameUI.Make(m_root, "Image/bkg", typeof(Image));
    }

    // The game fills in its connection fields here; nothing the stand-in needs.
    public void Start()
    {
    }
}
