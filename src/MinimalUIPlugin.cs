/*
 * Starts the plug-in and holds the state shared across it. Awake binds every setting, attaches the
 * SettingChanged handlers, loads the embedded sprites and the map asset bundle, applies the
 * Harmony patches, and starts two file watchers. Sprites, Images and saved positions sit in static
 * fields that are null until set outside this class, and the handlers here mostly skip their work
 * while those are null. Background images go from loadSprite through Load, which runs again
 * whenever the Alpha or custom-background setting changes or a matching PNG changes under the
 * config folder. A nested Harmony prefix adds a Shift+Alt right-click prompt that rewrites an
 * item's crafter name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using JetBrains.Annotations;
using MinimalUI.Patches;
using MinimalUI.UI.MonoScripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MinimalUI;

/// <summary>
/// These are soft dependencies, so when either plug-in is installed it loads before this one, and
/// Awake can then find it in Chainloader.PluginInfos. If neither is installed, this plug-in still
/// loads.
/// </summary>
[BepInPlugin(ModGUID, ModName, ModVersion)]
[BepInDependency("aedenthorn.MovableInventoryWindows", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("org.bepinex.plugins.jewelcrafting", BepInDependency.DependencyFlags.SoftDependency)]
public class MinimalUIPlugin : BaseUnityPlugin
{
    internal const string ModName = "MinimalUI";
    internal const string ModVersion = "2.3.1";
    internal const string Author = "Renberex";
    private const string ModGUID = Author + "." + ModName;
    /// <summary>
    /// The settings file name is the GUID plus ".cfg". SetupWatcher filters on this name, and
    /// ConfigFileFullPath joins it onto the BepInEx config directory with the platform's separator
    /// for the existence check in ReadConfigValues.
    /// </summary>
    private static string ConfigFileName = ModGUID + ".cfg";
    private static string ConfigFileFullPath = BepInEx.Paths.ConfigPath + Path.DirectorySeparatorChar + ConfigFileName;
    public static readonly ManualLogSource MinimalUILogger = BepInEx.Logging.Logger.CreateLogSource(ModName);
    /// <summary>
    /// This single Harmony instance is keyed by the GUID. Awake calls PatchAll on it, which applies
    /// every [HarmonyPatch] class in this assembly, including nested ones.
    /// </summary>
    private readonly Harmony _harmony = new(ModGUID);

    /// <summary>
    /// Settings store On and Off as this enum, and On is 0, so default(Toggle) is On. Code tests a
    /// setting by comparing it with Toggle.On rather than reading a bool.
    /// </summary>
    internal enum Toggle
    {
        On = 0,
        Off = 1
    }

    /// <summary>
    /// Set at the start of Awake. It gives static code a handle to the one plug-in component.
    /// </summary>
    internal static MinimalUIPlugin instance;
    /// <summary>
    /// Set by Start only once the matching plug-in has a live instance, so it reads false until
    /// Start has run.
    /// </summary>
    internal static bool BTInstalled = false;
    internal static bool ELInstalled = false;
    internal AssetBundle mapBundle;
    internal static GameObject GameBlur;
    /// <summary>
    /// Set in Awake before any layout setting is bound. When true, the scale, position, shortcut,
    /// bar scale and rotation settings are never bound and stay null, so code reading them depends
    /// on this flag being false.
    /// </summary>
    internal static bool MoveableInventoryInstalled = false;
    internal static bool JcInstalled = false;
    internal const int QualMax = 99998;
    internal const string BkgText = "bkg";
    /// <summary>
    /// Capitalises the first character of BkgText: 'b' becomes 'B' and is joined to "kg", giving
    /// "Bkg".
    /// </summary>
    internal static readonly string BkgTextUpp = char.ToUpperInvariant(BkgText[0]) + BkgText.Substring(1);
    internal const string BorderText = "border (1)";
    internal static float Timer = 0;
    internal static float StartingCooldown = 0;
    internal static Vector3 LastMousePos;
    internal static string CurrentlyDragging;
    /// <summary>
    /// Stays null until assigned elsewhere. The stamina, eitr and GP handlers return at once while
    /// it is null, so setting changes made before then do nothing.
    /// </summary>
    internal static Transform HudrootTransform = null;
    internal static RectTransform BuildSelectedTransform = null;
    /// <summary>
    /// CraftingSprite, InventorySprite and CustomBarBackground are read from resources embedded in
    /// the assembly. The JC sprites are also embedded. The other panel sprites come from loose
    /// MUI_*.png files.
    /// </summary>
    internal static Sprite CraftingSprite = null;
    internal static Sprite InventorySprite = null;
    internal static Sprite CustomBarBackground = null;
    internal static Sprite SpriteSkillsDialog = null;
    internal static Sprite SpriteSplitDialog = null;
    internal static Sprite SpriteVariantDialog = null;
    internal static Sprite SpriteContainer = null;
    internal static Sprite SpriteCraftingPanel = null;
    internal static Sprite SpriteInfoPanel = null;
    internal static Sprite SpriteCompendiumPanel = null;
    internal static Sprite SpriteServerSelectPanel = null;
    internal static Sprite SpriteTrophysPanel = null;
    internal static Sprite SpritePlayerInvPanel = null;
    internal static Sprite SpriteBuildMenuPanel = null;
    internal static Sprite SpriteRemoveCharacterDialog = null;
    internal static Sprite SpriteBottomWindowPanel = null;
    internal static Sprite JCspriteSkillsDialog = null;
    internal static Sprite JCspriteSplitDialog = null;
    internal static Sprite JCspriteVariantDialog = null;
    internal static Sprite JCspriteContainer = null;
    internal static Sprite JCspriteCraftingPanel = null;
    internal static Sprite JCspriteInfoPanel = null;
    internal static Sprite JCspriteCompendiumPanel = null;
    internal static Sprite JCspriteServerSelectPanel = null;
    internal static Sprite JCspriteTrophysPanel = null;
    internal static Sprite JCspritePlayerInvPanel = null;
    internal static Sprite JCspriteBuildMenuPanel = null;
    internal static Sprite JCspriteRemoveCharacterDialog = null;
    internal static Sprite JCspriteBottomWindowPanel = null;
    /// <summary>
    /// Load replaces the sprite and sets the Alpha color on every Image in these four lists each
    /// time it runs. It never adds to or clears the lists.
    /// </summary>
    internal static readonly List<Image> TransformBackgroundsPlayerInv = new();
    internal static readonly List<Image> TransformBackgroundsSpriteSkillsDialog = new();
    internal static readonly List<Image> TransformBackgroundsSpriteSplitDialog = new();
    internal static readonly List<Image> TransformBackgroundsCompendium = new();
    /// <summary>
    /// Single background Images that Load reskins. Load skips each one while it is null, so Load
    /// can run before any UI exists.
    /// </summary>
    internal static Image InfoPanelImage = null;
    internal static Image BuildMenuPanelImage = null;
    internal static Image CraftingPanelImage = null;
    internal static Image ContainerBkgImage = null;
    internal static Image ContainerWeightBkgImage = null;
    internal static Image ContainerWeightBkgImage2 = null;
    internal static Image TrophiesBkgImage = null;
    internal static Image SplitDialogPanelImage = null;
    internal static Image GridImage = null;
    internal static GameObject GridImageGO = null;
    /// <summary>
    /// Saved anchored positions of the GP panel's Name, Icon and Bkg children. TurnOffMuigpBar puts
    /// them back when the custom GP bar is turned off, and they are Vector2.zero until assigned.
    /// </summary>
    internal static Vector2 GpNamePos = Vector2.zero;
    internal static Vector2 GpIconPos = Vector2.zero;
    internal static Vector2 GpBkgPos = Vector2.zero;
    internal static Vector2 GpTimeTextPos = Vector2.zero;
    internal static Image BottomWindowBkgImage = null;
    internal static Image RemoveCharacterDialogImage = null;
    internal static Image NewCharacterBkgImage = null;
    internal static Image CustomizationPanelBkgImage = null;
    internal static Image PleaseWaitPanelBkgImage = null;
    internal static Image ManageSavesMenuBkgImage = null;
    internal static Image StartGamePanelBkgImage = null;
    internal static Image WorldModifiersBkgImage = null;
    internal static Image RemoveWorldDialogImage = null;
    internal static Image NewWorldDialogImage = null;
    internal static Image EaqBkg;
    internal static Image RandysEaqHotbarBkg;
    internal static Material flashMaterial = null;

    /// <summary>
    /// All of these are bound in Awake. The null! initialisers only silence nullable warnings until
    /// then.
    /// </summary>
    internal static ConfigEntry<Color> AlphaElement = null!;
    internal static ConfigEntry<Toggle> CustomUI = null!;
    internal static ConfigEntry<Toggle> AlwaysOpen = null!;
    internal static ConfigEntry<Toggle> ClearLitPanelMaterial = null!;
    internal static ConfigEntry<Color> QualColor = null!;
    internal static ConfigEntry<int> QualTextSize = null!;
    internal static ConfigEntry<int> QualTextXSize = null!;
    internal static ConfigEntry<Color> GridImageColor = null!;
    internal static ConfigEntry<Toggle> CreatePanelButtons = null!;
    internal static ConfigEntry<Toggle> ShowAsStars = null!;

    internal static ConfigEntry<float> InventoryScale = null!;
    internal static ConfigEntry<float> ChestInventoryScale = null!;
    internal static ConfigEntry<float> CraftingPanelScale = null!;
    internal static ConfigEntry<float> InfoPanelScale = null!;
    internal static ConfigEntry<float> HotbarScale = null!;
    internal static ConfigEntry<int> HotbarItemsPerRow = null!;
    internal static ConfigEntry<float> QuickSlotsScale = null!;
    internal static ConfigEntry<float> BuildMenuScale = null!;
    internal static ConfigEntry<float> SelectedBuildPanelScale = null!;
    internal static ConfigEntry<KeyboardShortcut> KeyboardShortcut = null!;
    internal static ConfigEntry<KeyboardShortcut> KeyboardShortcutRotation = null!;
    internal static ConfigEntry<KeyboardShortcut> KeyboardShortcutEditMode = null!;
    internal static ConfigEntry<KeyboardShortcut> KeyboardShortcutEditModeCycle = null!;
    internal static ConfigEntry<KeyboardShortcut> KeyboardShortcutEditModeGrid = null!;
    internal static ConfigEntry<Vector2> CustomHealthBarPos = null!;
    internal static ConfigEntry<Vector2> CustomFoodBarPos = null!;
    internal static ConfigEntry<Vector2> CustomFood1Pos = null!;
    internal static ConfigEntry<Vector2> CustomFood2Pos = null!;
    internal static ConfigEntry<Vector2> CustomFood3Pos = null!;
    internal static ConfigEntry<Vector2> CustomGpBarPos = null!;
    internal static ConfigEntry<Vector2> CustomStaminaBarPos = null!;
    internal static ConfigEntry<Vector2> CustomEitrBarPos = null!;
    internal static ConfigEntry<float> CustomHealthBarScale = null!;
    internal static ConfigEntry<float> CustomFoodBarScale = null!;
    internal static ConfigEntry<float> CustomFood1Scale = null!;
    internal static ConfigEntry<float> CustomFood2Scale = null!;
    internal static ConfigEntry<float> CustomFood3Scale = null!;
    internal static ConfigEntry<float> CustomGpBarScale = null!;
    internal static ConfigEntry<float> CustomStaminaBarScale = null!;
    internal static ConfigEntry<float> CustomEitrBarScale = null!;
    internal static ConfigEntry<int> CustomHealthBarRotation = null!;
    internal static ConfigEntry<int> CustomFoodBarRotation = null!;
    internal static ConfigEntry<int> CustomFood1Rotation = null!;
    internal static ConfigEntry<int> CustomFood2Rotation = null!;
    internal static ConfigEntry<int> CustomFood3Rotation = null!;
    internal static ConfigEntry<int> CustomGpBarRotation = null!;
    internal static ConfigEntry<int> CustomStaminaBarRotation = null!;
    internal static ConfigEntry<int> CustomEitrBarRotation = null!;
    internal static ConfigEntry<Vector2> InventoryPosition = null!;
    internal static ConfigEntry<Vector2> ChestInventoryPosition = null!;
    internal static ConfigEntry<Vector2> CraftingPanelPosition = null!;
    internal static ConfigEntry<Vector2> InformationPanelPosition = null!;
    internal static ConfigEntry<Vector2> HotbarPosition = null!;
    internal static ConfigEntry<Vector2> QuickSlotsPosition = null!;
    internal static ConfigEntry<Vector2> BuildMenuPosition = null!;
    internal static ConfigEntry<Vector2> SelectedBuildPanelPosition = null!;
    internal static ConfigEntry<Vector2> MuiMapPosition = null!;
    internal static ConfigEntry<Vector2> GuardianPowerPosition = null!;

    internal static ConfigEntry<Vector2> OutlineSize = null!;
    internal static ConfigEntry<Toggle> CustomHealthBar = null!;
    internal static ConfigEntry<Toggle> CustomHealthBarStretch = null!;
    internal static ConfigEntry<Toggle> CustomStaminaBar = null!;
    internal static ConfigEntry<Toggle> CustomStaminaBarStretch = null!;
    internal static ConfigEntry<Toggle> CustomStaminaBarHide = null!;
    internal static ConfigEntry<Toggle> CustomEitrBar = null!;
    internal static ConfigEntry<Toggle> CustomEitrBarStretch = null!;
    internal static ConfigEntry<Toggle> CustomEitrBarHide = null!;
    internal static ConfigEntry<Toggle> CustomGpBar = null!;
    internal static ConfigEntry<Toggle> CustomFoodBar = null!;
    internal static ConfigEntry<Color> HealthBarColor = null!;
    internal static ConfigEntry<Color> HealthBarColor2 = null!;
    internal static ConfigEntry<Toggle> HealthBarFlash = null!;
    internal static ConfigEntry<Color> HealthBarFlashColor = null!;
    internal static ConfigEntry<Color> StaminaBarColor = null!;
    internal static ConfigEntry<Color> StaminaBarColor2 = null!;
    internal static ConfigEntry<Color> EitrBarColor = null!;
    internal static ConfigEntry<Color> EitrBarColor2 = null!;
    internal static ConfigEntry<Toggle> StaminaBarFlash = null!;
    internal static ConfigEntry<Color> StaminaBarFlashColor = null!;
    internal static ConfigEntry<Toggle> EitrBarFlash = null!;
    internal static ConfigEntry<Color> EitrBarFlashColor = null!;
    internal static ConfigEntry<Color> GpBarColor = null!;
    internal static ConfigEntry<Color> GpBarColor2 = null!;
    internal static ConfigEntry<Toggle> WeightDisplay = null!;
    internal static ConfigEntry<Toggle> ShowDirectWeight = null!;

    internal static ConfigEntry<Toggle> MUIMapRotation = null!;
    internal static ConfigEntry<Toggle> MUIMapEnabled = null!;

    internal static ConfigEntry<Toggle> compassEnabled = null!;
    internal static ConfigEntry<int> nexusID = null!;
    internal static ConfigEntry<Toggle> showPlayerMarkers = null!;
    internal static ConfigEntry<Toggle> usePlayerDirection = null!;
    internal static ConfigEntry<Toggle> showCenterMarker = null!;
    public static ConfigEntry<string> compassFile = null!;
    public static ConfigEntry<string> overlayFile = null!;
    public static ConfigEntry<string> underlayFile = null!;
    public static ConfigEntry<string> maskFile = null!;
    public static ConfigEntry<string> centerFile = null!;
    public static ConfigEntry<Color> compassColor = null!;
    public static ConfigEntry<Color> centerColor = null!;
    public static ConfigEntry<Color> markerColor = null!;
    public static ConfigEntry<float> compassYOffset = null!;
    public static ConfigEntry<Vector3> offsetSEs = null!;
    public static ConfigEntry<float> compassScale = null!;
    public static ConfigEntry<float> markerScale = null!;
    public static ConfigEntry<float> minMarkerDistance = null!;
    public static ConfigEntry<float> maxMarkerDistance = null!;
    public static ConfigEntry<float> minMarkerScale = null!;
    public static ConfigEntry<string> ignoredMarkerNames = null!;
    public static ConfigEntry<string> ignoredMarkerTypes = null!;
    public static float lastAngle = 0f;
    public static bool dbgl;
    public static string[] ignoredTypes;
    public static string[] ignoredNames;


    internal static ConfigEntry<Toggle> Jcui = null!;
    internal static ConfigEntry<Toggle> ChangeELBackground = null!;

    /// <summary>
    /// An instance of this class is passed as the tag object of a ConfigDescription. Settings UIs
    /// read these fields by name, so the names must not change. UsedImplicitly stops analyzers from
    /// reporting the fields as unused.
    /// </summary>
    private class ConfigurationManagerAttributes
    {
        [UsedImplicitly] public int? Order;
        [UsedImplicitly] public bool? Browsable;
        [UsedImplicitly] public string Category;
        [UsedImplicitly] public Action<ConfigEntryBase> CustomDrawer;
    }

    /// <summary>
    /// Runs once when the chainloader creates the plug-in. It binds settings, attaches handlers,
    /// loads embedded and custom images, loads the map bundle, patches, and finally starts the file
    /// watchers.
    /// </summary>
    private void Awake()
    {
        instance = this;
        // While SaveOnConfigSet is on, each Bind writes the config file. It is switched off for
        // the whole of Awake, and the value read here is put back on the last line.
        bool saveOnConfigSet = Config.SaveOnConfigSet;
        Config.SaveOnConfigSet = false;

        AlphaElement = Config.Bind("1 - General", "Alpha", new Color(1, 1, 1, 0f), "Alpha for the backgrounds. Lower = more transparent. Optionally set a color here. The closer you get to white and full transparency, the closer you get to vanilla UI or your custom background being visible.");
        // The Alpha and Use Custom Backgrounds settings both rerun Load, which reapplies sprites
        // and the Alpha color. If custom backgrounds are Off and JcInstalled is false, Load only
        // reloads the bar background and leaves the panels as they are.
        AlphaElement.SettingChanged += ReloadImagesFromFolder;
        CustomUI = Config.Bind("1 - General", "Use Custom Backgrounds", Toggle.Off, "Turn on using custom backgrounds from the plugins folder. Must follow the naming convention mentioned in the mod description. Only one instance of the files can be in the plugins folder at one time. The files can be anywhere in the plugins folder and the mod will find them. If you have them in the plugins folder, but your background is still transparent, remember to change your alpha value to be fully visible.");
        CustomUI.SettingChanged += ReloadImagesFromFolder;
        AlwaysOpen = Config.Bind("1 - General", "Always Open", Toggle.On, "Turn on default game functionality to always have your inventory and crafting windows open when you press TAB.");
        OutlineSize = Config.Bind("1 - General", "Outline Size", new Vector2(0.5f, 0.5f), "Change the size of the black outline on the health and stamina bars. Lower = smaller outline.");
        ClearLitPanelMaterial = Config.Bind("1 - General", "Clear Lit Panel Material", Toggle.Off, "Turn on to apply the clear material to panels that have the lit panel material. This will make the panel backgrounds you gave look closer to the photoshop version. Valheim has a subtle material applied to panels to make them a bit darker and change with the day/night. Turning on simply removes that." + "This is a global setting and will affect all panels. ");
        // Swaps the shader on every material named litpanel between the two shaders held by
        // FejdStartupAwakePatch.
        ClearLitPanelMaterial.SettingChanged += ToggleLitPanelMaterial;
        CreatePanelButtons = Config.Bind("1 - General", "Create Panel Buttons", Toggle.Off, "Turn on to create the toggle buttons for crafting and inventory on the info panel (Where the compendium and PvP toggles live)");
        // Written as Patches.InventoryGuiPatch because a nested class with the same name is
        // declared at the end of this class. Inside this class, the unqualified name would resolve
        // to that nested class.
        CreatePanelButtons.SettingChanged += Patches.InventoryGuiPatch.TogglePanelButtons;
        GridImageColor = Config.Bind("1 - General", "Grid Image Color", new Color(0, 0, 0, 1), "Color of the grid image");
        GridImageColor.SettingChanged += ChangeGridColor;

        // Order only controls where a settings UI shows the entry. Binding, defaults and the
        // stored value are the same without it.
        ShowAsStars = Config.Bind("2 - Quality", "Quality As Stars", Toggle.Off, new ConfigDescription("Show the inventory item's level as stars instead of numbers.", null, new ConfigurationManagerAttributes { Order = 1 }));
        QualColor = Config.Bind("2 - Quality", "Quality Number Color", new Color(1f, 0.75f, 0, 1), "Color of the quality numbers");
        QualTextSize = Config.Bind("2 - Quality", "Quality Text Size", 14, "Size of the number values for quality");
        QualTextXSize = Config.Bind("2 - Quality", "Quality x Size", 13, "Size of the x that appears before the quality number");

        CustomHealthBar = Config.Bind("3 - Health Bar", "Use Health Bar", Toggle.On, new ConfigDescription("Use the custom health bar provided by this mod. Does not extend the bar the more health you have. It's a set size with a custom skin.", null, new ConfigurationManagerAttributes { Order = 6 })); //Defaults to on.
        // The health and food toggles share ToggleFoodHealthPanel. Each change therefore sets
        // every food and health object from both settings, not only from the one that changed.
        CustomHealthBar.SettingChanged += ToggleFoodHealthPanel;
        CustomHealthBarStretch = Config.Bind("3 - Health Bar", "Health Bar Stretch", Toggle.Off, new ConfigDescription("Stretches the health bar based on how much health you have, instead of the static size. Mimic's vanilla bar behavior", null, new ConfigurationManagerAttributes { Order = 5 }));
        HealthBarColor = Config.Bind("3 - Health Bar", "Health Bar Color", Constants.defaultHBColor, "Color of the health bar");
        HealthBarColor2 = Config.Bind("3 - Health Bar", "Secondary Health Bar Color", Constants.defaultHBColor2, "Color of the secondary health bar");
        HealthBarFlash = Config.Bind("3 - Health Bar", "Use Flashing", Toggle.On, new ConfigDescription("Enable the flashing behind the health bar. Triggers when your health is below 25%.", null, new ConfigurationManagerAttributes { Order = 3 })); //Defaults to on.
        HealthBarFlashColor = Config.Bind("3 - Health Bar", "Health Flash Color", Color.red, "Color of the flashing behind the health bar");


        CustomStaminaBar = Config.Bind("3 - Stamina Bar", "Use Stamina Bar", Toggle.On, new ConfigDescription("Use the custom stamina bar provided by this mod. Does not extend the bar the more stamina you have. It's a set size with a custom skin.", null, new ConfigurationManagerAttributes { Order = 4 })); //Defaults to on
        // Each custom bar toggle has its own handler. It shows the mod's bar and hides the
        // matching vanilla panel, or does the reverse.
        CustomStaminaBar.SettingChanged += TurnOffMuiStaminaBar;
        CustomStaminaBarStretch = Config.Bind("3 - Stamina Bar", "Stamina Bar Stretch", Toggle.Off, new ConfigDescription("Stretches the stamina bar based on how much stamina you have, instead of the static size. Mimic's vanilla bar behavior", null, new ConfigurationManagerAttributes { Order = 3 }));
        CustomStaminaBarHide = Config.Bind("3 - Stamina Bar", "Hide Stamina Bar", Toggle.Off, new ConfigDescription("Hides the stamina bar when empty. Mimic's vanilla bar behavior", null, new ConfigurationManagerAttributes { Order = 2 }));
        StaminaBarColor = Config.Bind("3 - Stamina Bar", "Stamina Bar Color", Constants.defaultstaminaColor, "Color of the Stamina bar");
        StaminaBarColor2 = Config.Bind("3 - Stamina Bar", "Secondary Stamina Bar Color", Constants.defaultstaminaColor2, "Color of the secondary Stamina bar");
        StaminaBarFlash = Config.Bind("3 - Stamina Bar", "Use Flashing", Toggle.On, new ConfigDescription("Enable the flashing behind the stamina bar.", null, new ConfigurationManagerAttributes { Order = 1 }));
        StaminaBarFlashColor = Config.Bind("3 - Stamina Bar", "Stamina Flash Color", Color.red, "Color of the flashing behind the stamina bar");

        CustomEitrBar = Config.Bind("3 - Eitr Bar", "Use Eitr Bar", Toggle.On, new ConfigDescription("Use the custom eitr bar provided by this mod. Does not extend the bar the more eitr you have. It's a set size with a custom skin.", null, new ConfigurationManagerAttributes { Order = 4 })); //Defaults to on
        CustomEitrBar.SettingChanged += TurnOffMuiEitrBar;
        CustomEitrBarStretch = Config.Bind("3 - Eitr Bar", "Eitr Bar Stretch", Toggle.Off, new ConfigDescription("Stretches the eitr bar based on how much eitr you have, instead of the static size. Mimic's vanilla bar behavior", null, new ConfigurationManagerAttributes { Order = 3 }));
        CustomEitrBarHide = Config.Bind("3 - Eitr Bar", "Hide Eitr Bar", Toggle.Off, new ConfigDescription("Hides the eitr bar when empty. Mimic's vanilla bar behavior", null, new ConfigurationManagerAttributes { Order = 2 }));
        EitrBarColor = Config.Bind("3 - Eitr Bar", "Eitr Bar Color", Constants.defaulteitrColor, "Color of the Eitr bar");
        EitrBarColor2 = Config.Bind("3 - Eitr Bar", "Secondary Eitr Bar Color", Constants.defaulteitrColor2, "Color of the secondary Eitr bar");
        EitrBarFlash = Config.Bind("3 - Eitr Bar", "Use Flashing", Toggle.On, new ConfigDescription("Enable the flashing behind the eitr bar.", null, new ConfigurationManagerAttributes { Order = 1 }));
        EitrBarFlashColor = Config.Bind("3 - Eitr Bar", "Eitr Flash Color", Color.red, "Color of the flashing behind the eitr bar");

        CustomGpBar = Config.Bind("3 - GP Bar", "Use Power Bar", Toggle.On, new ConfigDescription("Use the custom Guardian Power bar provided by this mod. Shows cooldown time in bar format instead of just a time countdown.", null, new ConfigurationManagerAttributes { Order = 1 }));
        CustomGpBar.SettingChanged += TurnOffMuigpBar;
        GpBarColor = Config.Bind("3 - GP Bar", "GP Bar Color", Constants.defaultGPColor, "Color of the GP bar");
        GpBarColor2 = Config.Bind("3 - GP Bar", "Secondary GP Bar Color", Color.green, "Color of the secondary GP bar");

        CustomFoodBar = Config.Bind("3 - Food Bar", "Use Food Bar", Toggle.On, "Use the food 'bar' provided by this mod. Shows the food information.");
        CustomFoodBar.SettingChanged += ToggleFoodHealthPanel;

        WeightDisplay = Config.Bind("4 - Weight Status Display", "Enabled?", Toggle.On, new ConfigDescription("Enable or disable the custom weight status effect display.", null, new ConfigurationManagerAttributes { Order = 1 }));
        ShowDirectWeight = Config.Bind("4 - Weight Status Display", "Show Direct Weight Value", Toggle.Off, "Choose to show the direct weight value instead of the percentage.");
        // Only the Enabled? entry has a handler. It shows or hides WeightSEGO once that object
        // exists.
        WeightDisplay.SettingChanged += ToggleWeightDisplay;

        

        MUIMapEnabled = Config.Bind("5 - MUI Minimap", "Enable Custom Minimap", Toggle.On, new ConfigDescription("If set to On, you will use the MinimalUI minimap skin.  Reboot your game for the toggle to take effect properly.", null, new ConfigurationManagerAttributes { Order = 1 }));
        // Rebuilds the minimap through MUIMap on every change of this setting, passing the event's
        // sender and arguments plus null as the third argument.
        MUIMapEnabled.SettingChanged += (sender, e) =>
        {
            MUIMap.CreateMinimalMap(sender, e, null);
        };
        MUIMapRotation = Config.Bind("5 - MUI Minimap", "Custom Minimap Rotation", Toggle.Off, "If set to On, the minimap will rotate with the player's looking direction.");



        //Jewelcrafting stuff

        Jcui = Config.Bind("5 - JC", "JC UI Toggle", Toggle.On, "If set to true, the Jewelcrafting UI will be used when Jewelcrafting is installed. This config option is dependant on the mod being present. Reboot your game for the toggle to take effect.");
        // Jcui and Change EL Background are bound whether or not those plug-ins are installed.
        // Whether each plug-in is present is recorded separately in JcInstalled and ELInstalled.
        ChangeELBackground = Config.Bind("5 - EL", "Change EL Background", Toggle.On, "If set to On, the merchant panel of EpicLoot gets the custom background when Use Custom Backgrounds is On.");

        // This check only needs the plug-in's info to be registered, which the soft dependency
        // provides by loading it first. The live instance is not checked here, unlike the checks
        // in Start.
        if (Chainloader.PluginInfos.ContainsKey("org.bepinex.plugins.jewelcrafting")) //Fix for UI stuff when jewelcrafting is installed
        {
            JcInstalled = true;
        }
        #region Custom UI

        // The whole block of layout settings below depends on this check. When the other plug-in
        // is present, none of those entries is bound.
        if (Chainloader.PluginInfos.ContainsKey("aedenthorn.MovableInventoryWindows")) //Fix for UI stuff when MovableInventoryWindows is installed
        {
            MoveableInventoryInstalled = true;
        }
        else //Only bind the config if they don't have MovableInventoryWindows installed
        {
            // AcceptableValueRange makes BepInEx clamp every scale here into 0.1 to 10. A value of
            // 0 typed into the file is read as 0.1, and 25 is read as 10.
            InventoryScale = Config.Bind("2 - Inventory", "Inventory Scale", 0.85f, new ConfigDescription("Scale of Inventory", new AcceptableValueRange<float>(0.1f, 10f)));
            ChestInventoryScale = Config.Bind("2 - Inventory", "Chest Inventory Scale", 0.85f, new ConfigDescription("Scale of Chest Inventory", new AcceptableValueRange<float>(0.1f, 10f)));
            CraftingPanelScale = Config.Bind("2 - Inventory", "Crafting Panel Scale", 0.85f, new ConfigDescription("Scale of Crafting Panel", new AcceptableValueRange<float>(0.1f, 10f)));
            InfoPanelScale = Config.Bind("2 - Inventory", "Info Panel Scale", 0.85f, new ConfigDescription("Scale of Information Panel", new AcceptableValueRange<float>(0.1f, 10f)));
            HotbarScale = Config.Bind("2 - Inventory", "Hotbar Scale", 0.85f, new ConfigDescription("Scale of Hotbar", new AcceptableValueRange<float>(0.1f, 10f)));
            // Clamped to 1 through 8 items per row, so 0 becomes 1 and 12 becomes 8.
            HotbarItemsPerRow = Config.Bind("2 - Inventory", "Hotbar PerRow", 1, new ConfigDescription("Number of items per row in the hotbar", new AcceptableValueRange<int>(1, 8)));
            QuickSlotsScale = Config.Bind("2 - Inventory", "QuickSlots Scale", 0.85f, new ConfigDescription("Scale of QuickSlots", new AcceptableValueRange<float>(0.1f, 10f)));
            BuildMenuScale = Config.Bind("2 - Inventory", "Build Menu Scale", 0.85f, new ConfigDescription("Building menu scale", new AcceptableValueRange<float>(0.1f, 10f)));
            SelectedBuildPanelScale = Config.Bind("2 - Inventory", "Selected Build Panel Scale", 0.85f, new ConfigDescription("Scale of the currently selected build piece's Panel", new AcceptableValueRange<float>(0.1f, 10f)));
            // AcceptableShortcuts accepts every value, so no shortcut is rejected or changed. It
            // only adds the list of all key codes to the setting's description.
            KeyboardShortcut = Config.Bind("3 - Keys", "Keyboard Shortcut Modifier", new KeyboardShortcut(KeyCode.LeftControl), new ConfigDescription("The shortcut needed to be held down while clicking on the panels to resize them.", new AcceptableShortcuts()));
            KeyboardShortcutRotation = Config.Bind("3 - Keys", "Keyboard Rotation Shortcut Modifier", new KeyboardShortcut(KeyCode.LeftControl, KeyCode.LeftShift), new ConfigDescription("The shortcut needed to be held down while clicking on the panels to rotate them.", new AcceptableShortcuts()));
            KeyboardShortcutEditMode = Config.Bind("3 - Keys", "Edit Mode Toggle", new KeyboardShortcut(KeyCode.F7), new ConfigDescription("The shortcut needed to be pressed to enter the editing mode for the UI.", new AcceptableShortcuts()));
            KeyboardShortcutEditModeCycle = Config.Bind("3 - Keys", "Cycle Edit Layer", new KeyboardShortcut(KeyCode.Mouse1), new ConfigDescription("The shortcut needed to be pressed to cycle which layer you are editing while in edit mode.", new AcceptableShortcuts()));
            KeyboardShortcutEditModeGrid = Config.Bind("3 - Keys", "Toggle Grid", new KeyboardShortcut(KeyCode.G), new ConfigDescription("The shortcut needed to be pressed to toggle on and off the grid while in edit mode.", new AcceptableShortcuts()));
            CustomHealthBarPos = Config.Bind("4 - Positions", "Health Bar Position", new Vector2(66.5f, 37.8f), "Position of the health bar");
            CustomFoodBarPos = Config.Bind("4 - Positions", "Food Bar Position", new Vector2(28.5f, 100.8f), "Position of the food bar");
            CustomFood1Pos = Config.Bind("4 - Positions", "Food 1 Position", new Vector2(-66.5f, 150.8f), "Position of the food bar");
            CustomFood2Pos = Config.Bind("4 - Positions", "Food 2 Position", new Vector2(-66.5f, 90.8f), "Position of the food bar");
            CustomFood3Pos = Config.Bind("4 - Positions", "Food 3 Position", new Vector2(-66.5f, 30.8f), "Position of the food bar");
            CustomStaminaBarPos = Config.Bind("4 - Positions", "Stamina Bar Position", new Vector2(235.5f, 37.8f), "Position of the stamina bar");
            CustomEitrBarPos = Config.Bind("4 - Positions", "Eitr Bar Position", new Vector2(235.5f, 82.8f), "Position of the eitr bar");
            CustomGpBarPos = Config.Bind("4 - Positions", "GP Bar Position", new Vector2(66.5f, 82.8f), "Position of the GP bar");
            InventoryPosition = Config.Bind("4 - Positions", "Inventory Position", new Vector2(0.03f, 0.835f), "Current position of the Inventory");
            ChestInventoryPosition = Config.Bind("4 - Positions", "Chest Inventory Position", new Vector2(-0.0194f, 1.065f), "Current position of the Chest Inventory");
            CraftingPanelPosition = Config.Bind("4 - Positions", "Crafting Panel Position", new Vector2(1, 1), "Current position of the Crafting Panel");
            InformationPanelPosition = Config.Bind("4 - Positions", "Info Panel Position", new Vector2(0.634f, 1.024f), "Current position of the Info Panel");
            HotbarPosition = Config.Bind("4 - Positions", "Hotbar Position", new Vector2(-36f, 902), "Current position of the Hotbar");
            QuickSlotsPosition = Config.Bind("4 - Positions", "QuickSlots Position", new Vector2(9999, 9999), "Current position of the QuickSlots");
            BuildMenuPosition = Config.Bind("4 - Positions", "Build Menu Position", new Vector2(9999, 9999), "Current position of the Build Menu");
            SelectedBuildPanelPosition = Config.Bind("4 - Positions", "Selected Build Panel Position", new Vector2(0, 20f), "Current position of the currently selected build piece's Panel");
            MuiMapPosition = Config.Bind("4 - Positions", "MUI Map Position", new Vector2(-28, -45f), "Current position of MUI minimap");
            GuardianPowerPosition = Config.Bind("4 - Positions", "GuardianPower Icon Position", new Vector2(207, 43f), "Current position of GuardianPower Icon");

            // Only the health, food bar, stamina, eitr and GP rotations are bound.
            // CustomFood1Rotation, CustomFood2Rotation and CustomFood3Rotation stay null even when
            // this block runs.
            CustomHealthBarScale = Config.Bind("4.5 - Scales", "Health Bar Scale", 1f, "Scale of the health bar");
            CustomFoodBarScale = Config.Bind("4.5 - Scales", "Food Bar Scale", 1f, "Scale of the food bar");
            CustomFood1Scale = Config.Bind("4.5 - Scales", "Food 1 Scale", 1f, "Scale of the food bar");
            CustomFood2Scale = Config.Bind("4.5 - Scales", "Food 2 Scale", 1f, "Scale of the food bar");
            CustomFood3Scale = Config.Bind("4.5 - Scales", "Food 3 Scale", 1f, "Scale of the food bar");
            CustomStaminaBarScale = Config.Bind("4.5 - Scales", "Stamina Bar Scale", 1f, "Scale of the stamina bar");
            CustomEitrBarScale = Config.Bind("4.5 - Scales", "Eitr Bar Scale", 1f, "Scale of the eitr bar");
            CustomGpBarScale = Config.Bind("4.5 - Scales", "GP Bar Scale", 1f, "Scale of the GP bar");
            CustomHealthBarRotation = Config.Bind("4.5 - Rotations", "Health Bar Rotation", 90, "Rotation of the health bar");
            CustomFoodBarRotation = Config.Bind("4.5 - Rotations", "Food Bar Rotation", 0, "Rotation of the food bar");
            CustomStaminaBarRotation = Config.Bind("4.5 - Rotations", "Stamina Bar Rotation", 90, "Rotation of the stamina bar");
            CustomEitrBarRotation = Config.Bind("4.5 - Rotations", "Eitr Bar Rotation", 90, "Rotation of the eitr bar");
            CustomGpBarRotation = Config.Bind("4.5 - Rotations", "GP Bar Rotation", 90, "Rotation of the GP bar");
        }
        #endregion
        // Found before any image work, so the lit-panel handler has a shader to swap in.
        // Shader.Find returns null when the named shader is not in the build.
        FejdStartupAwakePatch.transparentShader = Shader.Find("UI/Default");
        // The embedded icons load first. There is no try around the embedded read, so a missing
        // embedded resource throws here and the rest of Awake does not run.
        CraftingSprite = loadSprite("MUI_CraftingIcon64x64.png", true);
        InventorySprite = loadSprite("MUI_InventoryIcon64x64.png", true);
        CustomBarBackground = loadSprite("MUI_custombar.png", true);
        // Applies the current Alpha and custom backgrounds once at startup. Images that have not
        // been assigned yet are skipped, so at this point the call mainly loads the sprites.
        ReloadImagesFromFolder(null, null);
        LoadMapBundle();
        // Applies every Harmony patch class in this assembly, including the nested
        // InventoryGuiPatch below.
        _harmony.PatchAll();
        // The watchers start last. Their events call Config.Reload and Load, which read entries
        // such as AlphaElement and CustomUI, so those entries are bound before any event can
        // arrive.
        SetupWatcher();
        Config.SaveOnConfigSet = saveOnConfigSet;
    }

    /// <summary>
    /// Detects two plug-ins that have no dependency attribute. Both the registered info and its
    /// live Instance must be non-null; a missing key leaves the out variable null and the flag
    /// stays false.
    /// </summary>
    private void Start()
    {
        Chainloader.PluginInfos.TryGetValue("Menthus.bepinex.plugins.BetterTrader", out BepInEx.PluginInfo betterTrader);

        Chainloader.PluginInfos.TryGetValue("randyknapp.mods.epicloot", out BepInEx.PluginInfo epicLoot);

        if (betterTrader != null && betterTrader.Instance != null)
        {
            MinimalUILogger.LogDebug("BetterTrader detected.");
            BTInstalled = true;
        }

        if (epicLoot != null && epicLoot.Instance != null)
        {
            MinimalUILogger.LogDebug("EpicLoot detected.");
            ELInstalled = true;
        }
    }
    /// <summary>
    /// Writes all current setting values to the config file when the plug-in component is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        Config.Save();
    }

    // Held by the plug-in, so that they live, and raise their events, as long as it does.
    private FileSystemWatcher watcher;
    /// <summary>
    /// Watches for MUI_*.png files anywhere below the config directory and reruns Load when one is
    /// changed, created or renamed.
    /// </summary>
    private FileSystemWatcher imageWatcher;

    /// <summary>
    /// Both watchers include subdirectories and route their events through
    /// ThreadingHelper.SynchronizingObject. This makes the handlers run on Unity's main thread,
    /// where Images, Sprites and the config may be touched.
    /// </summary>
    private void SetupWatcher()
    {
        // Filtered to this plug-in's own file name. A file with the same name in any subfolder of
        // the config directory also triggers a reload.
        watcher = new(Paths.ConfigPath, ConfigFileName);
        watcher.Changed += ReadConfigValues;
        watcher.Created += ReadConfigValues;
        watcher.Renamed += ReadConfigValues;
        watcher.IncludeSubdirectories = true;
        watcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
        watcher.EnableRaisingEvents = true;

        // A single saved PNG can raise several Changed events, and each one reruns Load in full,
        // including the on-screen notice.
        imageWatcher = new(Paths.ConfigPath, "MUI_*.png");
        imageWatcher.Changed += ReloadImagesFromFolder;
        imageWatcher.Created += ReloadImagesFromFolder;
        imageWatcher.Renamed += ReloadImagesFromFolder;
        imageWatcher.IncludeSubdirectories = true;
        imageWatcher.SynchronizingObject = ThreadingHelper.SynchronizingObject;
        imageWatcher.EnableRaisingEvents = true;
    }


    /// <summary>
    /// Does nothing if the config file is absent when the event arrives. Otherwise it reloads every
    /// bound entry from disk.
    /// </summary>
    private void ReadConfigValues(object sender, FileSystemEventArgs e)
    {
        if (!File.Exists(ConfigFileFullPath)) return;
        // Any exception from the reload is caught and logged as two errors and is not rethrown. A
        // malformed file therefore leaves the watcher running, and the next save tries again.
        try
        {
            MinimalUILogger.LogDebug("ReadConfigValues called");
            Config.Reload();
        }
        catch
        {
            MinimalUILogger.LogError($"There was an issue loading your {ConfigFileName}");
            MinimalUILogger.LogError("Please check your config entries for spelling and format!");
        }
    }

    /// <summary>
    /// Loads the embedded muimap bundle into mapBundle and takes the MUIMap prefab from it into
    /// MUIMap.newMap.
    /// </summary>
    private void LoadMapBundle()
    {
        // This call is outside the try, so a missing or duplicated resource name throws from
        // Single and leaves LoadMapBundle. If the bundle itself cannot be read, Unity returns
        // null, and LoadAsset then throws inside the try, where the error is logged.
        mapBundle = GetAssetBundleFromResources("muimap");
        try
        {
            MUIMap.newMap = mapBundle.LoadAsset<GameObject>("MUIMap");
        }
        catch (Exception e)
        {
            MinimalUILogger.LogError($"Error loading map bundle {e}");
        }
    }

    private static AssetBundle GetAssetBundleFromResources(string filename)
    {
        var execAssembly = Assembly.GetExecutingAssembly();
        // Matches by suffix, so exactly one manifest resource name may end with filename. For
        // "muimap", a name such as "<assembly>.muimap" matches; Single throws when there are no
        // matches or several.
        var resourceName = execAssembly.GetManifestResourceNames().Single(str => str.EndsWith(filename));

        using Stream stream = execAssembly.GetManifestResourceStream(resourceName);
        return AssetBundle.LoadFromStream(stream);
    }

    /// <summary>
    /// Two overloads let one name serve as both a FileSystemEventHandler and an EventHandler. They
    /// differ only in the label Load writes to the debug log.
    /// </summary>
    private static void ReloadImagesFromFolder(object sender, FileSystemEventArgs e) => Load("(file system)");
    private static void ReloadImagesFromFolder(object sender, EventArgs e) => Load("(setting changed)");

    /// <summary>
    /// Does nothing until WeightSEGO exists. After that, it shows the object only while the setting
    /// is On.
    /// </summary>
    private static void ToggleWeightDisplay(object sender, EventArgs e)
    {
        if (HudAwakeWeightPatch.WeightSEGO != null)
            HudAwakeWeightPatch.WeightSEGO.SetActive(WeightDisplay.Value == Toggle.On);
    }
    /// <summary>
    /// FindObjectsOfTypeAll also returns loaded assets that are not in a scene, so every litpanel
    /// material in memory is switched, not only those on visible panels. The truthiness test skips
    /// destroyed materials.
    /// </summary>
    static void ToggleLitPanelMaterial(object sender, EventArgs e)
    {
        foreach (Material material in Resources.FindObjectsOfTypeAll<Material>())
        {
            if (material && material.name == "litpanel")
            {
                material.shader = ClearLitPanelMaterial.Value == Toggle.On ? FejdStartupAwakePatch.transparentShader : FejdStartupAwakePatch.originalShader;
            }
        }
    }

    /// <summary>
    /// Reloads sprites and applies them, with the Alpha color, to every known background Image. The
    /// JC block runs first and the custom block second. With JcInstalled true and Use Custom
    /// Backgrounds On, every Image both blocks set ends with the custom sprite; only the TextInput
    /// panel, which the custom block does not touch, keeps its JC sprite.
    /// </summary>
    private static void Load(string calledMethod)
    {
        MinimalUILogger.LogDebug("ReloadImagesFromFolder " + calledMethod + " called");
        // The on-screen notice only appears in game, when a local player exists. Reloads from the
        // main menu only write the debug line.
        if (Player.m_localPlayer != null)
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Reloading images...please wait...", 12);
        // Reloaded from embedded resources on every call, whatever either toggle is set to.
        CustomBarBackground = loadSprite("MUI_custombar.png", true);
        if (JcInstalled)
        {
            // The JC sprites are read from embedded resources, so their images are identical on
            // every reload. Only a change of the Alpha color gives a visible difference.
            JCspriteSkillsDialog = loadSprite("MUI_JC_SkillsDialogPanel512x512.png", true);
            JCspriteSplitDialog = loadSprite("MUI_JC_SplitDialogPanel256x256.png", true);
            JCspriteVariantDialog = loadSprite("MUI_JC_VariantDialogPanel256x256.png", true);
            JCspriteContainer = loadSprite("MUI_JC_ContainerPanel295x180.png", true);
            JCspriteCraftingPanel = loadSprite("MUI_JC_CraftingPanel578x671.png", true);
            JCspriteInfoPanel = loadSprite("MUI_JC_InfoPanel280x90.png", true);
            JCspritePlayerInvPanel = loadSprite("MUI_JC_PlayerInvPanel295x154.png", true);
            JCspriteServerSelectPanel = loadSprite("MUI_JC_ServerSelectPanel578x671.png", true);
            JCspriteCompendiumPanel = loadSprite("MUI_JC_CompendiumPanel440x330.png", true);
            JCspriteTrophysPanel = loadSprite("MUI_JC_TrophiesPanel562x329.png", true);
            JCspriteBuildMenuPanel = loadSprite("MUI_JC_BuildMenuPanel512x512.png", true);
            JCspriteRemoveCharacterDialog = loadSprite("MUI_JC_RemoveCharacterDialog270x100.png", true);
            JCspriteBottomWindowPanel = loadSprite("MUI_JC_BottomWindowPanel512x60.png", true);


            foreach (Image image in TransformBackgroundsPlayerInv)
            {
                image.sprite = JCspritePlayerInvPanel;
                image.color = AlphaElement.Value;
            }

            foreach (Image image in TransformBackgroundsSpriteSkillsDialog)
            {
                image.sprite = JCspriteSkillsDialog;
                image.color = AlphaElement.Value;
            }

            foreach (Image image in TransformBackgroundsCompendium)
            {
                image.sprite = JCspriteCompendiumPanel;
                image.color = AlphaElement.Value;
            }

            foreach (Image image in TransformBackgroundsSpriteSplitDialog)
            {
                image.sprite = JCspriteSplitDialog;
                image.color = AlphaElement.Value;
            }

            // This block requires TextInput.instance to be set whenever InventoryGui.instance is,
            // because the prompt panel below is changed without a check of its own.
            if (InventoryGui.instance != null)
            {
                // Only another plug-in's equipment panel has it, as in the custom backgrounds below.
                Transform equipmentBkg = InventoryGui.instance.m_player.Find("AzuEquipmentBkg");
                if (equipmentBkg != null)
                {
                    equipmentBkg.GetComponent<Image>().sprite = JCspritePlayerInvPanel;
                    equipmentBkg.GetComponent<Image>().color = AlphaElement.Value;
                }
                // The text prompt panel takes the JC split-dialog sprite. The custom block below
                // never changes this panel.
                TextInput.instance.m_panel.GetComponent<Image>().sprite = JCspriteSplitDialog;
                TextInput.instance.m_panel.GetComponent<Image>().color = AlphaElement.Value;
            }

            if (InfoPanelImage != null)
            {
                InfoPanelImage.sprite = JCspriteInfoPanel;
                InfoPanelImage.color = AlphaElement.Value;
            }

            if (BuildMenuPanelImage != null)
            {
                BuildMenuPanelImage.sprite = JCspriteBuildMenuPanel;
                BuildMenuPanelImage.color = AlphaElement.Value;
            }

            if (CraftingPanelImage != null)
            {
                CraftingPanelImage.sprite = JCspriteCraftingPanel;
                CraftingPanelImage.color = AlphaElement.Value;
            }

            if (ContainerBkgImage != null)
            {
                ContainerBkgImage.sprite = JCspriteContainer;
                ContainerBkgImage.color = AlphaElement.Value;
            }

            // Both container weight backgrounds reuse the player inventory sprite rather than
            // having one of their own.
            if (ContainerWeightBkgImage != null)
            {
                ContainerWeightBkgImage.sprite = JCspritePlayerInvPanel;
                ContainerWeightBkgImage.color = AlphaElement.Value;
            }

            if (ContainerWeightBkgImage2 != null)
            {
                ContainerWeightBkgImage2.sprite = JCspritePlayerInvPanel;
                ContainerWeightBkgImage2.color = AlphaElement.Value;
            }

            if (TrophiesBkgImage != null)
            {
                TrophiesBkgImage.sprite = JCspriteTrophysPanel;
                TrophiesBkgImage.color = AlphaElement.Value;
            }

            if (SplitDialogPanelImage != null)
            {
                SplitDialogPanelImage.sprite = JCspriteSplitDialog;
                SplitDialogPanelImage.color = AlphaElement.Value;
            }

            if (BottomWindowBkgImage != null)
            {
                BottomWindowBkgImage.sprite = JCspriteBottomWindowPanel;
                BottomWindowBkgImage.color = AlphaElement.Value;
            }

            if (RemoveCharacterDialogImage != null)
            {
                RemoveCharacterDialogImage.sprite = JCspriteRemoveCharacterDialog;
                RemoveCharacterDialogImage.color = AlphaElement.Value;
            }

            // Several Images share a sprite. The new-character background uses the
            // remove-character sprite, and the customization, wait and saves panels use the
            // split-dialog sprite. The variant-dialog sprite is loaded but not applied to any
            // Image here.
            if (NewCharacterBkgImage != null)
            {
                NewCharacterBkgImage.sprite = JCspriteRemoveCharacterDialog;
                NewCharacterBkgImage.color = AlphaElement.Value;
            }

            if (CustomizationPanelBkgImage != null)
            {
                CustomizationPanelBkgImage.sprite = JCspriteSplitDialog;
                CustomizationPanelBkgImage.color = AlphaElement.Value;
            }

            if (PleaseWaitPanelBkgImage != null)
            {
                PleaseWaitPanelBkgImage.sprite = JCspriteSplitDialog;
                PleaseWaitPanelBkgImage.color = AlphaElement.Value;
            }

            if (ManageSavesMenuBkgImage != null)
            {
                ManageSavesMenuBkgImage.sprite = JCspriteSplitDialog;
                ManageSavesMenuBkgImage.color = AlphaElement.Value;
            }

            if (StartGamePanelBkgImage != null)
            {
                StartGamePanelBkgImage.sprite = JCspriteServerSelectPanel;
                StartGamePanelBkgImage.color = AlphaElement.Value;
            }

            if (WorldModifiersBkgImage != null)
            {
                WorldModifiersBkgImage.sprite = JCspriteServerSelectPanel;
                WorldModifiersBkgImage.color = AlphaElement.Value;
            }

            if (RemoveWorldDialogImage != null)
            {
                RemoveWorldDialogImage.sprite = JCspriteSkillsDialog;
                RemoveWorldDialogImage.color = AlphaElement.Value;
            }

            if (NewWorldDialogImage != null)
            {
                NewWorldDialogImage.sprite = JCspriteSkillsDialog;
                NewWorldDialogImage.color = AlphaElement.Value;
            }

            // The last two Images also take the player inventory sprite.
            if (EaqBkg != null)
            {
                EaqBkg.sprite = JCspritePlayerInvPanel;
                EaqBkg.color = AlphaElement.Value;
            }

            if (RandysEaqHotbarBkg != null)
            {
                RandysEaqHotbarBkg.sprite = JCspritePlayerInvPanel;
                RandysEaqHotbarBkg.color = AlphaElement.Value;
            }

        }


        // When this setting is Off, nothing below runs. Images keep whatever sprite an earlier
        // call gave them, because this method never puts the vanilla sprites back.
        if (CustomUI.Value == Toggle.On)
        {
            // isEmbed is false here. Each name is searched among MUI_*.png files below the parent
            // of the config directory. A missing file logs a warning and leaves that sprite null.
            SpriteSkillsDialog = loadSprite("MUI_SkillsDialogPanel512x512.png");
            SpriteSplitDialog = loadSprite("MUI_SplitDialogPanel256x256.png");
            SpriteVariantDialog = loadSprite("MUI_VariantDialogPanel256x256.png");
            SpriteContainer = loadSprite("MUI_ContainerPanel295x180.png");
            SpriteCraftingPanel = loadSprite("MUI_CraftingPanel578x671.png");
            SpriteInfoPanel = loadSprite("MUI_InfoPanel280x90.png");
            SpritePlayerInvPanel = loadSprite("MUI_PlayerInvPanel295x154.png");
            SpriteServerSelectPanel = loadSprite("MUI_ServerSelectPanel578x671.png");
            SpriteCompendiumPanel = loadSprite("MUI_CompendiumPanel440x330.png");
            SpriteTrophysPanel = loadSprite("MUI_TrophiesPanel562x329.png");
            SpriteBuildMenuPanel = loadSprite("MUI_BuildMenuPanel512x512.png");
            SpriteRemoveCharacterDialog = loadSprite("MUI_RemoveCharacterDialog270x100.png");
            SpriteBottomWindowPanel = loadSprite("MUI_BottomWindowPanel512x60.png");

            // A null sprite is assigned as is. A Unity Image with no sprite draws a solid
            // rectangle in its color, which here is the Alpha color.
            foreach (Image image in TransformBackgroundsPlayerInv)
            {
                image.sprite = SpritePlayerInvPanel;
                image.color = AlphaElement.Value;
            }

            foreach (Image image in TransformBackgroundsSpriteSkillsDialog)
            {
                image.sprite = SpriteSkillsDialog;
                image.color = AlphaElement.Value;
            }

            foreach (Image image in TransformBackgroundsCompendium)
            {
                image.sprite = SpriteCompendiumPanel;
                image.color = AlphaElement.Value;
            }

            foreach (Image image in TransformBackgroundsSpriteSplitDialog)
            {
                image.sprite = SpriteSplitDialog;
                image.color = AlphaElement.Value;
            }

            // Unlike the JC block, only the equipment background is handled inside this check; the
            // text prompt panel is left alone.
            if (InventoryGui.instance != null)
            {
                Transform equipmentBkg = InventoryGui.instance.m_player.Find("AzuEquipmentBkg");
                if (equipmentBkg != null)
                {
                    equipmentBkg.GetComponent<Image>().sprite = SpritePlayerInvPanel;
                    equipmentBkg.GetComponent<Image>().color = AlphaElement.Value;
                }
            }

            if (InfoPanelImage != null)
            {
                InfoPanelImage.sprite = SpriteInfoPanel;
                InfoPanelImage.color = AlphaElement.Value;
            }

            if (BuildMenuPanelImage != null)
            {
                BuildMenuPanelImage.sprite = SpriteBuildMenuPanel;
                BuildMenuPanelImage.color = AlphaElement.Value;
            }

            if (CraftingPanelImage != null)
            {
                CraftingPanelImage.sprite = SpriteCraftingPanel;
                CraftingPanelImage.color = AlphaElement.Value;
            }

            if (ContainerBkgImage != null)
            {
                ContainerBkgImage.sprite = SpriteContainer;
                ContainerBkgImage.color = AlphaElement.Value;
            }

            if (ContainerWeightBkgImage != null)
            {
                ContainerWeightBkgImage.sprite = SpritePlayerInvPanel;
                ContainerWeightBkgImage.color = AlphaElement.Value;
            }

            if (ContainerWeightBkgImage2 != null)
            {
                ContainerWeightBkgImage2.sprite = SpritePlayerInvPanel;
                ContainerWeightBkgImage2.color = AlphaElement.Value;
            }

            if (TrophiesBkgImage != null)
            {
                TrophiesBkgImage.sprite = SpriteTrophysPanel;
                TrophiesBkgImage.color = AlphaElement.Value;
            }

            if (SplitDialogPanelImage != null)
            {
                SplitDialogPanelImage.sprite = SpriteSplitDialog;
                SplitDialogPanelImage.color = AlphaElement.Value;
            }

            if (BottomWindowBkgImage != null)
            {
                BottomWindowBkgImage.sprite = SpriteBottomWindowPanel;
                BottomWindowBkgImage.color = AlphaElement.Value;
            }

            if (RemoveCharacterDialogImage != null)
            {
                RemoveCharacterDialogImage.sprite = SpriteRemoveCharacterDialog;
                RemoveCharacterDialogImage.color = AlphaElement.Value;
            }

            if (NewCharacterBkgImage != null)
            {
                NewCharacterBkgImage.sprite = SpriteRemoveCharacterDialog;
                NewCharacterBkgImage.color = AlphaElement.Value;
            }

            if (CustomizationPanelBkgImage != null)
            {
                CustomizationPanelBkgImage.sprite = SpriteSplitDialog;
                CustomizationPanelBkgImage.color = AlphaElement.Value;
            }

            if (PleaseWaitPanelBkgImage != null)
            {
                PleaseWaitPanelBkgImage.sprite = SpriteSplitDialog;
                PleaseWaitPanelBkgImage.color = AlphaElement.Value;
            }

            if (ManageSavesMenuBkgImage != null)
            {
                ManageSavesMenuBkgImage.sprite = SpriteSplitDialog;
                ManageSavesMenuBkgImage.color = AlphaElement.Value;
            }

            if (StartGamePanelBkgImage != null)
            {
                StartGamePanelBkgImage.sprite = SpriteServerSelectPanel;
                StartGamePanelBkgImage.color = AlphaElement.Value;
            }

            if (WorldModifiersBkgImage != null)
            {
                WorldModifiersBkgImage.sprite = SpriteServerSelectPanel;
                WorldModifiersBkgImage.color = AlphaElement.Value;
            }

            if (RemoveWorldDialogImage != null)
            {
                RemoveWorldDialogImage.sprite = SpriteSkillsDialog;
                RemoveWorldDialogImage.color = AlphaElement.Value;
            }

            if (NewWorldDialogImage != null)
            {
                NewWorldDialogImage.sprite = SpriteSkillsDialog;
                NewWorldDialogImage.color = AlphaElement.Value;
            }

            if (EaqBkg != null)
            {
                EaqBkg.sprite = SpritePlayerInvPanel;
                EaqBkg.color = AlphaElement.Value;
            }

            if (RandysEaqHotbarBkg != null)
            {
                RandysEaqHotbarBkg.sprite = SpritePlayerInvPanel;
                RandysEaqHotbarBkg.color = AlphaElement.Value;
            }
        }

    }

    /// <summary>
    /// Shows the mod's stamina bar and hides the vanilla staminapanel when the setting is On, and
    /// does the reverse when Off. Once the custom bar exists, exactly one of the two is active.
    /// </summary>
    internal static void TurnOffMuiStaminaBar(object sender, EventArgs e)
    {
        if (HudrootTransform == null) return;

        if (CustomBars.StaminaBarRoot != null)
        {
            // Turn the stamina bar on or off depending on the config.
            CustomBars.StaminaBarRoot.gameObject.SetActive(CustomStaminaBar.Value == Toggle.On);
        }

        // Turn the stamina panel on or off depending on the config.
        HudrootTransform.Find("staminapanel").gameObject.SetActive(CustomStaminaBar.Value != Toggle.On);
    }

    /// <summary>
    /// Follows the same pattern as the stamina handler, for the eitr bar and the vanilla eitrpanel.
    /// </summary>
    internal static void TurnOffMuiEitrBar(object sender, EventArgs e)
    {
        if (HudrootTransform == null) return;

        if (CustomBars.EitrBarRoot != null)
        {
            // Turn the eitr bar on or off depending on the config.
            CustomBars.EitrBarRoot.gameObject.SetActive(CustomEitrBar.Value == Toggle.On);
        }

        // Turn the eitr panel on or off depending on the config.
        HudrootTransform.Find("eitrpanel").gameObject.SetActive(CustomEitrBar.Value != Toggle.On);
    }

    /// <summary>
    /// Needs the HUD root, its GuardianPower child and the custom GP bar. If any of them is
    /// missing, nothing changes.
    /// </summary>
    internal static void TurnOffMuigpBar(object sender, EventArgs e)
    {
        if (HudrootTransform == null) return; // Return if the root transform is null.

        Transform gpPanel = HudrootTransform.Find("GuardianPower"); // Find the GP panel.
        if (gpPanel == null) return; // Return if the panel is not found.

        if (CustomBars.GpBarRoot == null) return; // Return if the bar is not found.

        // Turn the GP bar on or off depending on the config.
        CustomBars.GpBarRoot.gameObject.SetActive(CustomGpBar.Value == Toggle.On);
        if (CustomBars.GpText != null)
        {
            // Turn the GP text on or off depending on the config.
            CustomBars.GpText.gameObject.SetActive(CustomGpBar.Value == Toggle.On);
        }

        // When On, the vanilla TimeText and Name are hidden and Name, Icon and Bkg are moved
        // relative to the bars. The return skips the restore code that follows.
        if (CustomGpBar.Value == Toggle.On) // If the GP bar is turned on...
        {
            if (CustomBars.HealthBarRoot != null)
            {
                // Move the name, icon, and background relative to the health bar.
                var pos = CustomBars.HealthBarRoot.transform.position;
                // x comes from the health bar's world position and y from the GP bar's anchored
                // position. For example, a health bar at world x 300 and a GP bar at anchored y 80
                // put Name at (150, 5), Icon at (90, -20) and Bkg at (90, -17).
                gpPanel.Find("Name").GetComponent<RectTransform>().anchoredPosition = new Vector2(pos.x - 150, CustomBars.GpBarRoot.GetComponent<RectTransform>().anchoredPosition.y - 75);
                gpPanel.Find("Icon").GetComponent<RectTransform>().anchoredPosition = new Vector2(pos.x - 210, CustomBars.GpBarRoot.GetComponent<RectTransform>().anchoredPosition.y - 100);
                gpPanel.Find("Bkg").GetComponent<RectTransform>().anchoredPosition = new Vector2(pos.x - 210, CustomBars.GpBarRoot.GetComponent<RectTransform>().anchoredPosition.y - 97);
            }

            gpPanel.Find("TimeText").gameObject.SetActive(false);
            gpPanel.Find("Name").gameObject.SetActive(false);

            return;
        }
        // If the GP bar is turned off...
        gpPanel.Find("Name").GetComponent<RectTransform>().anchoredPosition = GpNamePos;
        // Puts back the saved positions. If GpNamePos, GpIconPos and GpBkgPos were never captured,
        // they are still Vector2.zero and the three elements move to their anchors.
        gpPanel.Find("Icon").GetComponent<RectTransform>().anchoredPosition = GpIconPos;
        gpPanel.Find("Bkg").GetComponent<RectTransform>().anchoredPosition = GpBkgPos;
        gpPanel.Find("TimeText").gameObject.SetActive(true);
        gpPanel.Find("Name").gameObject.SetActive(true);
    }

    /// <summary>
    /// Shared by the health and food toggles. Each call sets every food and health object from both
    /// settings, not only from the setting that changed.
    /// </summary>
    internal static void ToggleFoodHealthPanel(object sender, EventArgs e)
    {
        if (Hud.instance == null)
        {
            return;
        }
        // The vanilla children toggled below live under this panel. Turning it back on lets each
        // child's own active state decide what shows.
        if (Hud.instance.m_healthPanel.gameObject.activeSelf == false)
        {
            Hud.instance.m_healthPanel.gameObject.SetActive(true);
        }
        // Turn the food panel on or off depending on the config.
        if (CustomBars.FoodPanel != null)
        {
            CustomBars.FoodPanel.gameObject.SetActive(CustomFoodBar.Value == Toggle.On);
            // Food0 to Food2 are only toggled when FoodPanel exists. They are switched together
            // with it, so the panel and its entries never disagree.
            CustomBars.Food0.gameObject.SetActive(CustomFoodBar.Value == Toggle.On);
            CustomBars.Food1.gameObject.SetActive(CustomFoodBar.Value == Toggle.On);
            CustomBars.Food2.gameObject.SetActive(CustomFoodBar.Value == Toggle.On);
        }

        // Turn the health bar on or off depending on the config.
        if (CustomBars.HealthBarRoot != null)
        {
            CustomBars.HealthBarRoot.gameObject.SetActive(CustomHealthBar.Value == Toggle.On);
        }

        // Turn the vanilla health bar on or off depending on the config.
        Hud.instance.m_healthPanel.Find("food0").gameObject.SetActive(CustomFoodBar.Value != Toggle.On);
        // Each vanilla food and health child is set to the opposite of its custom counterpart, so
        // turning a setting Off brings the vanilla elements back.
        Hud.instance.m_healthPanel.Find("food1").gameObject.SetActive(CustomFoodBar.Value != Toggle.On);
        Hud.instance.m_healthPanel.Find("food2").gameObject.SetActive(CustomFoodBar.Value != Toggle.On);
        Hud.instance.m_healthPanel.Find("foodicon (1)").gameObject.SetActive(CustomFoodBar.Value != Toggle.On);
        Hud.instance.m_healthPanel.Find("Health").gameObject.SetActive(CustomHealthBar.Value != Toggle.On);
        Hud.instance.m_healthPanel.Find("healthicon").gameObject.SetActive(CustomHealthBar.Value != Toggle.On);
    }

    /// <summary>
    /// Does nothing until the grid image exists. Once it does, every later change recolours it
    /// directly.
    /// </summary>
    internal static void ChangeGridColor(object sender, EventArgs e)
    {
        if (GridImage == null)
        {
            return;
        }
        GridImage.color = GridImageColor.Value;
    }

    /// <summary>
    /// Makes a GameObject draggable by adding a new DragNDrop and an EventTrigger whose BeginDrag
    /// and Drag entries call into it. The pointer event data is ignored, and DragNDrop receives no
    /// arguments.
    /// </summary>
    public static void ApplyDragWindowCntrl(GameObject go)
    {
        DragNDrop drag = go.AddComponent<DragNDrop>();

        EventTrigger eventTrigger = go.AddComponent<EventTrigger>();

        EventTrigger.Entry begin = new()
        {
            eventID = EventTriggerType.BeginDrag
        };
        // The lambda captures drag, so both trigger entries call the DragNDrop component added to
        // this same object by this call.
        begin.callback.AddListener((_) =>
        {
            drag.BeginDrag();
        });
        eventTrigger.triggers.Add(begin);

        EventTrigger.Entry dragging = new()
        {
            eventID = EventTriggerType.Drag
        };
        dragging.callback.AddListener((_) =>
        {
            drag.Drag();
        });
        eventTrigger.triggers.Add(dragging);
    }

    /// <summary>
    /// The resource name is the assembly name, a dot, then name. For "assets.MUI_custombar.png" the
    /// stream looked up is "&lt;AssemblyName&gt;.assets.MUI_custombar.png".
    /// GetManifestResourceStream returns null for an unknown name, and CopyTo then throws.
    /// </summary>
    static private byte[] ReadEmbeddedFileBytes(string name)
    {
        using MemoryStream ms = new();
        Assembly.GetExecutingAssembly().GetManifestResourceStream(Assembly.GetExecutingAssembly().GetName().Name + "." + name).CopyTo(ms);
        return ms.ToArray();
    }

    /// <summary>
    /// Returns a texture filled from an embedded resource or from a loose file. Returns null when
    /// the loose file cannot be found or read.
    /// </summary>
    private static Texture2D loadTexture(string name, bool isEmbed)
    {
        // The texture starts at 0 by 0. LoadImage replaces its size and pixels with the decoded
        // image, and the bool it returns is discarded.
        var texture2D = new Texture2D(0, 0);
        if (isEmbed)
        {
            var data = ReadEmbeddedFileBytes("assets." + name);
            _ = texture2D.LoadImage(data);
        }
        else
        {
            // Searches the parent directory of ConfigPath, including subdirectories. If that
            // parent is null, the empty 0 by 0 texture is returned rather than null.
            var path = Path.GetDirectoryName(Paths.ConfigPath);
            if (path is null) return texture2D;
            // Files are sorted by file name, and the first whose full path contains name is used.
            // With no match, Find returns null, ReadAllBytes throws, and the catch below turns the
            // result into null.
            var files = Directory.GetFiles(path, "MUI_*.png", SearchOption.AllDirectories).OrderBy(Path.GetFileName).ToList();
            try
            {
                var data = File.ReadAllBytes(files.Find(x => x.Contains(name)));
                _ = texture2D.LoadImage(data);
            }
            catch (Exception ev)
            {
                MinimalUILogger.LogWarning("The file " + name + " couldn't be found in the directory path. Please make sure you are naming your files correctly and they are location somewhere in the BepInEx/config folder.\n"
                    + $" Optionally, you can turn off 'Use Custom Backgrounds' inside of your configuration file. If you no longer wish to see this error.\n {ev}");
                // Returning null makes loadSprite return a null sprite instead of a sprite built
                // from an empty texture.
                texture2D = null;
            }
        }
        return texture2D;
    }
    /// <summary>
    /// Builds a sprite covering the whole texture, with its pivot at the bottom-left corner
    /// (Vector2.zero). A null texture gives a null sprite. isEmbed defaults to false, which reads a
    /// loose file.
    /// </summary>
    internal static Sprite loadSprite(string name, bool isEmbed = false)
    {
        Texture2D texture2D = loadTexture(name, isEmbed);
        return texture2D != null ? Sprite.Create(texture2D, new Rect(0.0f, 0.0f, texture2D.width, texture2D.height), Vector2.zero) : null;
    }

    /// <summary>
    /// Passes any KeyboardShortcut through unchanged and accepts every value. Its only effect is
    /// the description line that lists all key codes.
    /// </summary>
    private class AcceptableShortcuts : AcceptableValueBase
    {
        public AcceptableShortcuts() : base(typeof(KeyboardShortcut)) { }

        public override object Clamp(object value) => value;
        public override bool IsValid(object value) => true;

        public override string ToDescriptionString() =>
            "# Acceptable values: " + string.Join(", ", BepInEx.Configuration.KeyboardShortcut.AllKeyCodes);
    }

    /// <summary>
    /// Prefix on InventoryGui.OnRightClickItem. This nested class is separate from
    /// Patches.InventoryGuiPatch despite the shared name, and PatchAll applies it as well.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui))]
    class InventoryGuiPatch
    {
        [HarmonyPrefix, HarmonyPatch(nameof(InventoryGui.OnRightClickItem))]
        private static bool OnRightClickItemPrefix(ref InventoryGui __instance, ref ItemDrop.ItemData item)
        {
            // With Left Shift and Left Alt both held, a right-click opens a text prompt of up to
            // 255 characters and returns false, so the game's own right-click handling is skipped.
            // In every other case the original method runs.
            if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftAlt))
            {
                TextInput.instance.RequestText(new CrafterNameTextReceiver(item), "Crafter Name", 255);
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Adapter between TextInput and one item. GetText returns the item's current crafter name, and
    /// SetText overwrites it with whatever text it is passed, including an empty string. The change
    /// is made on the same ItemData object the prompt was opened for.
    /// </summary>
    private class CrafterNameTextReceiver : TextReceiver
    {
        private readonly ItemDrop.ItemData item;

        public CrafterNameTextReceiver(ItemDrop.ItemData item)
        {
            this.item = item;
        }

        public string GetText() => item.m_crafterName;

        public void SetText(string text)
        {
            item.m_crafterName = text;
        }
    }
}
