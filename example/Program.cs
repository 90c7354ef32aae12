// The host's part: builds in code the objects a scene would hold, runs frames on the stand-in engine,
// feeds keyboard input and prints what the project's classes do.
using System;
using Galnefen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

PlayerLoop.Reset();
Application.logMessageReceived += (condition, stack, type) => Console.WriteLine($"[{type}] {condition}{(type == LogType.Exception ? "\n" + stack : "")}");
var keyboard = InputSystem.AddDevice<Keyboard>();
InputSystem.AddDevice<Mouse>();

var inputHost = new GameObject("Input");
inputHost.SetActive(false);
var actions = new InputActionAsset();
var ui = actions.AddActionMap("UI");
ui.AddAction("Submit", InputActionType.Button, "<Keyboard>/enter");
ui.AddAction("Cancel", InputActionType.Button, "<Keyboard>/escape");
ui.AddAction("Menu", InputActionType.Button, "<Keyboard>/m");
ui.AddAction("Navigate").AddCompositeBinding("2DVector").With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow");
ui.AddAction("Click", InputActionType.Button, "<Mouse>/leftButton");
ui.AddAction("RightClick", InputActionType.Button, "<Mouse>/rightButton");
ui.AddAction("Drag", InputActionType.Button, "<Mouse>/leftButton");
var playerInput = inputHost.AddComponent<PlayerInput>();
playerInput.actions = actions;
playerInput.defaultActionMap = "UI";
var input = inputHost.AddComponent<GalnefenInput>();
input.logDebug = false;
input.navigationSchemes = new[] { new GalnefenInput.NavigationScheme { name = "Default", confirm = "Submit", cancel = "Cancel", navigateAxis = "Navigate" } };
inputHost.SetActive(true);
new GameObject("EventSystem", typeof(EventSystem));

ToggleButtonGroup Group(Transform parent)
{
    var go = new GameObject("Buttons", typeof(RectTransform));
    go.SetActive(false);
    go.transform.SetParent(parent);
    var group = go.AddComponent<ToggleButtonGroup>();
    group.axis = ToggleButtonGroup.Axis.Vertical;
    group.allowSwitchOff = true;
    group.groupNavigation = new ToggleButtonGroupNavigation();
    go.SetActive(true);
    return group;
}

ToggleButton Button(string name, ToggleButtonGroup group, float y)
{
    var go = new GameObject(name, typeof(RectTransform));
    go.SetActive(false);
    go.transform.SetParent(group.transform);
    go.transform.position = new Vector3(0, y, 0);
    var button = go.AddComponent<ToggleButton>();
    button.behavior = ToggleButton.Behavior.Button;
    button.group = group;
    go.SetActive(true);
    return button;
}

var pauseGo = new GameObject("PauseMenu", typeof(RectTransform));
pauseGo.SetActive(false);
var pauseView = pauseGo.AddComponent<PauseMenuView>();
pauseGo.GetComponent<Animator>().clipEvent = "Signal_OnAnimationComplete";
pauseView.buttonGroup = Group(pauseGo.transform);
pauseView.resumeButton = Button("Resume", pauseView.buttonGroup, 30);
pauseView.settingsButton = Button("Settings", pauseView.buttonGroup, 20);
pauseView.menuButton = Button("Menu", pauseView.buttonGroup, 10);
pauseView.quitButton = Button("Quit", pauseView.buttonGroup, 0);
var pause = pauseGo.AddComponent<PauseMenuController>();
pause.view = pauseView;
pauseGo.SetActive(true);

var result = pause.ResolvePause();
PlayerLoop.Run(30);
Console.WriteLine($"Paused: open={pauseView.isOpen}, timeScale={Time.timeScale}");
InputSystem.Press(keyboard["m"]);
PlayerLoop.Step();
InputSystem.Release(keyboard["m"]);
PlayerLoop.Run(30);
Console.WriteLine($"Pause ended: {result.Result.type}, open={pauseView.isOpen}, timeScale={Time.timeScale}");
