// The host's part: builds in code the objects a scene would hold, runs frames on the stand-in engine,
// feeds keyboard, gamepad and pointer input and prints what the project's classes do.
using System;
using Galnefen;
using Galnefen.AssetManagement;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

// Builds in code a chain of menus (pause, alert, settings, main menu, error display), drives each
// one with simulated keyboard, gamepad and mouse input, and prints what it reports. Each object is
// configured while inactive and only then switched on, so its Awake and OnEnable see fields that
// are already set. Frames advance only through PlayerLoop, so every section runs frames after
// acting before it reads any result. Sections run in order and turn their object off when done, so
// later menus do not compete for focus.
PlayerLoop.Reset();
// Every log line goes to the console, and exceptions also print their stack.
Application.logMessageReceived += (condition, stack, type) => Console.WriteLine($"[{type}] {condition}{(type == LogType.Exception ? "\n" + stack : "")}");
var keyboard = InputSystem.AddDevice<Keyboard>();
var gamepad = InputSystem.AddDevice<Gamepad>();
var mouse = InputSystem.AddDevice<Mouse>();

var inputHost = new GameObject("Input");
// Kept inactive until the actions and navigation schemes are assigned, so PlayerInput and
// GalnefenInput start with them in place.
inputHost.SetActive(false);
var actions = new InputActionAsset();
var ui = actions.AddActionMap("UI");
ui.AddAction("Submit", InputActionType.Button, "<Keyboard>/enter").AddBinding("<Gamepad>/buttonSouth");
ui.AddAction("Cancel", InputActionType.Button, "<Keyboard>/escape").AddBinding("<Gamepad>/buttonEast");
ui.AddAction("Menu", InputActionType.Button, "<Keyboard>/m");
var navigate = ui.AddAction("Navigate", InputActionType.Value, "<Gamepad>/dpad");
navigate.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow");
ui.AddAction("Click", InputActionType.Button, "<Mouse>/leftButton");
ui.AddAction("RightClick", InputActionType.Button, "<Mouse>/rightButton");
ui.AddAction("Drag", InputActionType.Button, "<Mouse>/leftButton");
var playerInput = inputHost.AddComponent<PlayerInput>();
playerInput.actions = actions;
playerInput.defaultActionMap = "UI";
var input = inputHost.AddComponent<GalnefenInput>();
input.logDebug = false;
// The scheme name "Default" matches the navScheme default used by the menu controllers, so their
// confirm and cancel checks read these actions.
input.navigationSchemes = new[] { new GalnefenInput.NavigationScheme { name = "Default", confirm = "Submit", cancel = "Cancel", navigateAxis = "Navigate" } };
inputHost.SetActive(true);
new GameObject("EventSystem", typeof(EventSystem));

// Holds the value for two frames and then releases it for two more, so the press and the release
// each get frames of their own.
void Tap(InputControl control, Vector2 value)
{
    InputSystem.Set(control, value);
    PlayerLoop.Run(2);
    InputSystem.Set(control, Vector2.zero);
    PlayerLoop.Run(2);
}
void Key(string key) => Tap(keyboard[key], Vector2.one);

// Returns a component on an inactive object with a RectTransform; the caller sets fields and then
// activates it.
T Inactive<T>(string name, out GameObject go) where T : Component
{
    go = new GameObject(name, typeof(RectTransform));
    go.SetActive(false);
    var component = go.AddComponent<T>();
    if (go.GetComponent<Animator>() is Animator animator) animator.clipEvent = "Signal_OnAnimationComplete";
    return component;
}

// Vertical navigation with switch-off allowed. The group is activated only after its navigation
// object exists.
ToggleButtonGroup Group(string name, Transform parent)
{
    var group = Inactive<ToggleButtonGroup>(name, out var go);
    go.transform.SetParent(parent);
    group.axis = ToggleButtonGroup.Axis.Vertical;
    group.allowSwitchOff = true;
    group.groupNavigation = new ToggleButtonGroupNavigation();
    go.SetActive(true);
    return group;
}

// A button of the group with a label child; blank art, so only its position matters.
ToggleButton Button(string name, ToggleButtonGroup group, float y)
{
    var button = Inactive<ToggleButton>(name, out var go);
    go.transform.SetParent(group.transform);
    // Higher y comes first: in the main menu, Enter, one Down and Enter reach NewGame, which sits
    // at 90 just below Continue at 100.
    go.transform.position = new Vector3(0, y, 0);
    button.behavior = ToggleButton.Behavior.Button;
    button.group = group;
    new GameObject("Label", typeof(RectTransform), typeof(TMP_Text)).transform.SetParent(go.transform);
    go.SetActive(true);
    return button;
}

// The prefab pool a dropdown or alert fills with buttons of its group.
PrefabPool ButtonPool(ToggleButtonGroup group)
{
    var template = Inactive<ToggleButton>("ButtonPrefab", out var prefab);
    template.behavior = ToggleButton.Behavior.Button;
    template.group = group;
    ((RectTransform)prefab.transform).sizeDelta = new Vector2(100, 20);
    new GameObject("Label", typeof(RectTransform), typeof(TMP_Text)).transform.SetParent(prefab.transform);
    // Spawned copies become children of this layout object, under the group the template's buttons
    // point to.
    var pool = new GameObject("Pool", typeof(RectTransform), typeof(VoLayoutGroup)).AddComponent<PrefabPool>();
    pool.transform.SetParent(group.transform);
    pool.prefab = prefab;
    return pool;
}

// Pause menu: the menu key resumes.
var pauseView = Inactive<PauseMenuView>("PauseMenu", out var pauseGo);
pauseView.buttonGroup = Group("Buttons", pauseGo.transform);
pauseView.resumeButton = Button("Resume", pauseView.buttonGroup, 30);
pauseView.settingsButton = Button("Settings", pauseView.buttonGroup, 20);
pauseView.menuButton = Button("Menu", pauseView.buttonGroup, 10);
pauseView.quitButton = Button("Quit", pauseView.buttonGroup, 0);
var pause = pauseGo.AddComponent<PauseMenuController>();
pause.view = pauseView;
pauseGo.SetActive(true);
// Starts the pause session. The frames that follow let it open, and the printout shows the open
// state and time scale while paused.
var paused = pause.ResolvePause();
PlayerLoop.Run(30);
Console.WriteLine($"Paused: open={pauseView.isOpen}, timeScale={Time.timeScale}");
Key("m");
PlayerLoop.Run(30);
// The M key is bound to the Menu action; the result type shows how the session ended.
Console.WriteLine($"Pause ended: {paused.Result.type}, open={pauseView.isOpen}, timeScale={Time.timeScale}");
pauseGo.SetActive(false);

// Alert menu: answered with the gamepad's dpad and south button.
var alertView = Inactive<AlertMenuView>("Alert", out var alertGo);
alertView.buttonGroup = Group("Buttons", alertGo.transform);
alertView.buttonPool = ButtonPool(alertView.buttonGroup);
alertView.headerField = new GameObject("Header").AddComponent<TMP_Text>();
alertView.contentField = new GameObject("Content").AddComponent<TMP_Text>();
alertView.timerField = new GameObject("Timer").AddComponent<TMP_Text>();
var alert = alertGo.AddComponent<AlertMenuController>();
alert.view = alertView;
alertGo.SetActive(true);
// The frames after the prompt let the view open and fill the header and content fields before they
// are printed.
var answer = alert.PromptConfirm("Quit?", "Really quit?");
PlayerLoop.Run(30);
Console.WriteLine($"Alert: {alertView.headerField.text} / {alertView.contentField.text}");
// Two dpad downs move focus through the pooled answer buttons, and the south button confirms the
// focused one.
Tap(gamepad.dpad, new Vector2(0, -1));
Tap(gamepad.dpad, new Vector2(0, -1));
Tap(gamepad.buttonSouth, Vector2.one);
PlayerLoop.Run(30);
Console.WriteLine($"Alert answered: {answer.Result}");
alertGo.SetActive(false);

// Settings pages: the graphics page's resolution dropdown, apply, then cancel out of the menu.
var settingsView = Inactive<OpenCloseView>("Settings", out var settingsGo);
var page = Inactive<GraphicsCategoryView>("Graphics", out var pageGo);
pageGo.transform.SetParent(settingsGo.transform);
page.categoryKey = "graphics";
// Linked to the Tab toggle; the controller opens this page when that toggle turns on, and it is
// also the first page.
page.activateOnOpen = true;
page.headerToggle = Button("Tab", Group("Tabs", settingsGo.transform), 0);
page.optionGroup = Group("Options", pageGo.transform);
page.displayModeOption = new GameObject("DisplayMode").AddComponent<SettingsOptionView>();
page.resolutionOption = new GameObject("Resolution").AddComponent<SettingsOptionView>();
var dropdown = page.resolutionDropdown = Inactive<DropdownToggleButton>("Dropdown", out var dropdownGo);
dropdownGo.transform.SetParent(page.optionGroup.transform);
dropdown.behavior = ToggleButton.Behavior.Button;
dropdown.group = page.optionGroup;
dropdown.label = dropdownGo.AddComponent<TMP_Text>();
dropdown.choiceGroup = Group("Choices", settingsGo.transform);
dropdown.choicePool = ButtonPool(dropdown.choiceGroup);
dropdownGo.SetActive(true);
var settings = settingsGo.AddComponent<SettingsMenuController>();
settings.view = settingsView;
settings.categories = new SettingsCategoryView[] { page };
var settingsActions = Group("Actions", settingsGo.transform);
// Links the two groups both ways, so Down from the options reaches the Apply/Cancel/Default
// buttons and Up returns.
page.optionGroup.groupNavigation.selectOnDown = settingsActions;
settingsActions.groupNavigation.selectOnUp = page.optionGroup;
settings.applyButton = Button("Apply", settingsActions, 2);
settings.cancelChangesButton = Button("CancelChanges", settingsActions, 1);
settings.defaultSettingsButton = Button("DefaultSettings", settingsActions, 0);
settingsGo.SetActive(true);
// Resolve keeps running until the menu is cancelled, so the task is held here and checked after
// Escape.
var settingsDone = settings.Resolve();
PlayerLoop.Run(30);
Console.WriteLine($"Settings: page={settings.openCategory.categoryKey}, resolution={dropdown.label.text}");
// Enter presses drive the resolution dropdown. The printout puts the stored resolutionX in the
// graphics child state beside the current screen size.
Key("enter");
Key("enter");
Key("enter");
Console.WriteLine($"Picked: resolution={dropdown.label.text}, resolutionX={settings.settingsState.GetObject<SettingsState>("graphics").GetInt("resolutionX")}, screen={Screen.width}x{Screen.height}");
// Down follows the selectOnDown link into the action group, where Apply at y 2 is the top button,
// and Enter confirms it.
Key("downArrow");
Key("enter");
Console.WriteLine($"Applied: screen={Screen.width}x{Screen.height}, fullScreen={Screen.fullScreen}");
// Escape is bound to Cancel, and Resolve waits for it only while no alert is active. It then
// closes the page and the view and restores the earlier minimum focus priority.
Key("escape");
PlayerLoop.Run(30);
Console.WriteLine($"Settings closed: {settingsDone.IsCompleted}, open={settingsView.isOpen}");
settingsGo.SetActive(false);

// Pointer: a mouse click is reported at its screen position.
input.onClick += position => Console.WriteLine($"Click at {position}");
// The position is set and a frame runs before the click, so the click reports this position.
InputSystem.Set(mouse.position, new Vector2(320, 200));
PlayerLoop.Step();
Tap(mouse.leftButton, Vector2.one);

// Main menu: focus, then New Game loads the start scene (and drops this scene's objects).
var menuView = Inactive<MainMenuView>("MainMenu", out var menuGo);
menuView.versionField = new GameObject("Version").AddComponent<TMP_Text>();
menuView.buttonGroup = Group("Buttons", menuGo.transform);
var names = new[] { "Continue", "NewGame", "Load", "Settings", "Quit", "Twitter", "Discord" };
var menuButtons = new ToggleButton[names.Length];
// Seven buttons at y 100 down to 40, in the order of names.
for (var i = 0; i < names.Length; i++) menuButtons[i] = Button(names[i], menuView.buttonGroup, 100 - i * 10);
(menuView.continueButton, menuView.newGameButton, menuView.loadButton, menuView.settingsButton) = (menuButtons[0], menuButtons[1], menuButtons[2], menuButtons[3]);
(menuView.quitButton, menuView.twitterButton, menuView.discordButton) = (menuButtons[4], menuButtons[5], menuButtons[6]);
var menu = menuGo.AddComponent<MainMenuController>();
menu.view = menuView;
menu.startSceneName = "Level1";
menuGo.SetActive(true);
PlayerLoop.Run(30);
Console.WriteLine($"Main menu: open={menuView.isOpen}, version={menuView.versionField.text}");
Key("enter");
Key("downArrow");
Key("enter");
// One more frame lets the scene load of Level1 take effect before the active scene name is read.
PlayerLoop.Step();
Console.WriteLine($"New game: scene={UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");

// Error display: a logged exception brings up the error prefab and freezes the game.
var assets = new GameObject("Assets");
// The holder stays inactive so the error prefab under it never wakes; it only serves as the
// template that the "error" address instantiates.
assets.SetActive(false);
var errorPrefab = new GameObject("ErrorDisplay");
errorPrefab.transform.SetParent(assets.transform);
var errorDisplay = errorPrefab.AddComponent<ErrorDisplayController>();
ErrorDisplayView ErrorView(string name)
{
    var view = Inactive<ErrorDisplayView>(name, out var go);
    go.transform.SetParent(errorPrefab.transform);
    view.buttonGroup = Group("Buttons", go.transform);
    view.emailButton = Button("Email", view.buttonGroup, 2);
    view.copyButton = Button("Copy", view.buttonGroup, 1);
    view.quitButton = Button("Quit", view.buttonGroup, 0);
    view.scrollRect = new GameObject("Scroll").AddComponent<UnityEngine.UI.ScrollRect>();
    view.errorField = new GameObject("Error").AddComponent<TMP_Text>();
    view.stackField = new GameObject("Stack").AddComponent<TMP_Text>();
    go.SetActive(true);
    return view;
}
errorDisplay.landscapeView = ErrorView("Landscape");
errorDisplay.portraitView = ErrorView("Portrait");
// Only the landscape view is left on, and the printout finds that one.
errorDisplay.portraitView.gameObject.SetActive(false);
Addressables.catalog["error"] = errorPrefab;
// The toolbox's Awake makes it the singleton and subscribes it to log messages; it is created
// after the scene change so it is not among the dropped objects.
new GameObject("Toolbox").AddComponent<GalnefenToolbox>().errorMenu = new AssetReferenceErrorMenu("error");
// The toolbox sees an Exception log, loads the error menu from the "error" address and passes it
// the message, the stack and the recent log lines.
Debug.LogException(new InvalidOperationException("example failure"));
PlayerLoop.Run(5);
var shown = UnityEngine.Object.FindObjectOfType<ErrorDisplayView>();
// Prints only the first line of the stack text placed in the shown view.
Console.WriteLine($"Error display: {shown.name}, timeScale={Time.timeScale}, report={shown.stackField.text.Split('\n')[0]}");
