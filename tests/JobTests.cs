/*
 * Exercises menus, input, video, asset loading, resources, canvas raycasts and error display
 * against the stubbed engine by stepping PlayerLoop frames and pressing simulated keys. xUnit
 * builds a fresh instance for each test, so the constructor runs before every test. It resets the
 * loop and the Addressables catalog, collects logged errors, adds a keyboard and mouse, wires an
 * input host with a UI action map, and creates an EventSystem. Helpers build each component's
 * object tree while it is inactive and activate it last, so enable-time code sees every field set.
 * Parallel runs are switched off because the loop, input, time scale and menus' static flags are
 * shared by all tests.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Galnefen;
using Galnefen.AssetManagement;
using Galnefen.GameDesign.Resources;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// The device that Tap and the input test press keys on, addressed by control name such as
    /// "enter" or "downArrow".
    /// </summary>
    readonly Keyboard keyboard;
    /// <summary>
    /// Message text of every Error or Exception log entry since construction; tests that end with
    /// Assert.Empty(errors) fail on any such entry.
    /// </summary>
    readonly List<string> errors = new List<string>();

    public JobTests()
    {
        // Both the loop and the catalog are static, so each test clears them before building
        // anything.
        PlayerLoop.Reset();
        Addressables.catalog.Clear();
        // Only Error and Exception entries are kept; warnings and plain logs are ignored.
        Application.logMessageReceived += (c, s, t) => { if (t == LogType.Exception || t == LogType.Error) errors.Add(c); };
        keyboard = InputSystem.AddDevice<Keyboard>();
        InputSystem.AddDevice<Mouse>();
        var host = new GameObject("Input");
        // The host stays inactive until PlayerInput and GalnefenInput are both configured, so
        // their enable-time code runs once with the actions, default map and schemes in place.
        host.SetActive(false);
        var asset = new InputActionAsset();
        var ui = asset.AddActionMap("UI");
        ui.AddAction("Submit", InputActionType.Button, "<Keyboard>/enter");
        ui.AddAction("Cancel", InputActionType.Button, "<Keyboard>/escape");
        ui.AddAction("Menu", InputActionType.Button, "<Keyboard>/m");
        // A 2D vector composite: up gives (0, 1), down (0, -1), left (-1, 0) and right (1, 0),
        // which is how the arrow keys reach menu navigation.
        ui.AddAction("Navigate").AddCompositeBinding("2DVector").With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
            .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
        ui.AddAction("Click", InputActionType.Button, "<Mouse>/leftButton");
        ui.AddAction("RightClick", InputActionType.Button, "<Mouse>/rightButton");
        ui.AddAction("Drag", InputActionType.Button, "<Mouse>/leftButton");
        var player = host.AddComponent<PlayerInput>();
        player.actions = asset;
        player.defaultActionMap = "UI";
        var input = host.AddComponent<GalnefenInput>();
        input.logDebug = false;
        // The scheme maps the confirm, cancel and navigate roles onto the action names above, so
        // enter, escape and the arrows drive every menu in these tests.
        input.navigationSchemes = new[] { new GalnefenInput.NavigationScheme { name = "Default", confirm = "Submit", cancel = "Cancel", navigateAxis = "Navigate" } };
        host.SetActive(true);
        // The new object is active, so enabling the EventSystem makes it EventSystem.current when
        // none is set.
        new GameObject("EventSystem", typeof(EventSystem));
    }

    /// <summary>
    /// Presses for two frames and releases over two more, four frames in all; frame counts in tests
    /// that follow a Tap rely on this timing.
    /// </summary>
    void Tap(string key)
    {
        InputSystem.Press(keyboard[key]);
        PlayerLoop.Run(2);
        InputSystem.Release(keyboard[key]);
        PlayerLoop.Step();
        PlayerLoop.Step();
    }

    /// <summary>
    /// Returns a component on a new inactive object with a RectTransform, so the caller can set
    /// fields before activating the object it gets back through go.
    /// </summary>
    static T Inactive<T>(string name, out GameObject go) where T : Component
    {
        go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Makes a button-behaving ToggleButton in the group with a TMP_Text label child, at height y;
    /// callers give higher y to the buttons listed first.
    /// </summary>
    static ToggleButton Button(string name, ToggleButtonGroup group, float y)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        // Parented while inactive, so the button is already a child of the group when it is first
        // enabled.
        go.transform.SetParent(group.transform);
        go.transform.position = new Vector3(0, y, 0);
        var button = go.AddComponent<ToggleButton>();
        button.behavior = ToggleButton.Behavior.Button;
        button.group = group;
        new GameObject("Label", typeof(RectTransform)).transform.SetParent(go.transform);
        // The label is the button's only child, so GetChild(0) reaches it.
        go.transform.GetChild(0).gameObject.AddComponent<TMP_Text>();
        go.SetActive(true);
        return button;
    }

    /// <summary>
    /// A vertical group that allows switching off, with an empty navigation object, enabled before
    /// it is returned; parent may be null for a root group.
    /// </summary>
    static ToggleButtonGroup Group(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent);
        var group = go.AddComponent<ToggleButtonGroup>();
        group.axis = ToggleButtonGroup.Axis.Vertical;
        group.allowSwitchOff = true;
        group.groupNavigation = new ToggleButtonGroupNavigation();
        go.SetActive(true);
        return group;
    }


    // A pool under the group whose copies are labelled buttons of that group. The template lies
    // inside the group, so a copy of the whole menu gets its own.
    static PrefabPool ButtonPool(ToggleButtonGroup group)
    {
        // The template stays inactive under the group, and is parented before its ToggleButton is
        // added.
        var prefab = new GameObject("ButtonPrefab", typeof(RectTransform));
        prefab.SetActive(false);
        prefab.transform.SetParent(group.transform);
        var template = prefab.AddComponent<ToggleButton>();
        template.behavior = ToggleButton.Behavior.Button;
        template.group = group;
        new GameObject("Label", typeof(RectTransform), typeof(TMP_Text)).transform.SetParent(prefab.transform);
        // The pool is made active, then parented under the group and given the inactive template.
        var pool = new GameObject("Pool", typeof(RectTransform)).AddComponent<PrefabPool>();
        pool.transform.SetParent(group.transform);
        pool.prefab = prefab;
        return pool;
    }

    /// <summary>
    /// An alert menu whose buttons come from a pool inside its own group, with header, content and
    /// timer text fields.
    /// </summary>
    AlertMenuController BuildAlert()
    {
        var view = Inactive<AlertMenuView>("Alert", out var go);
        // The Animator on the view's object gets this clip-event name before anything is enabled.
        go.GetComponent<Animator>().clipEvent = "Signal_OnAnimationComplete";
        view.buttonGroup = Group("Buttons", go.transform);
        view.buttonPool = ButtonPool(view.buttonGroup);
        view.headerField = new GameObject("H").AddComponent<TMP_Text>();
        view.contentField = new GameObject("C").AddComponent<TMP_Text>();
        view.timerField = new GameObject("T").AddComponent<TMP_Text>();
        // The controller is added only after the view is filled in, and the object is activated
        // last.
        var controller = go.AddComponent<AlertMenuController>();
        controller.view = view;
        go.SetActive(true);
        return controller;
    }


    [Fact]
    public void TimedConfirmAnswersNoWhenTheTimerRunsOut()
    {
        var alert = BuildAlert();
        var answer = alert.PromptConfirmTimer("Keep?", "Keep these settings?", 1);
        PlayerLoop.Run(200);
        Assert.True(answer.IsCompleted);
        Assert.False(answer.Result);

        // A prompt answered within its first second leaves no countdown behind to expire the next.
        alert.PromptConfirmTimer("Keep?", "Keep these settings?", 1);
        PlayerLoop.Run(20);
        // Escape answers the second prompt early, 20 frames after it opened.
        Tap("escape");
        PlayerLoop.Run(10);
        // Three seconds this time; the test only passes if nothing completes this prompt during
        // the next 120 frames.
        var next = alert.PromptConfirmTimer("Keep?", "Keep these settings?", 3);
        PlayerLoop.Run(120);
        Assert.False(next.IsCompleted);
    }

    [Fact]
    public void ConfirmAnswersYesWhenTheSecondButtonIsChosen()
    {
        var alert = BuildAlert();
        var answer = alert.PromptConfirm("Quit?", "Really quit?");
        PlayerLoop.Run(30);
        // Two down presses before enter land on the second button, which answers true.
        Tap("downArrow");
        Tap("downArrow");
        Tap("enter");
        PlayerLoop.Run(30);
        Assert.True(answer.IsCompleted);
        Assert.True(answer.Result);
        // isActive is static, so it must read false once the answer is in.
        Assert.False(AlertMenuController.isActive);
    }

    [Fact]
    public void GroupNavigationWrapsAndHandsFocusToTheNeighbour()
    {
        var top = Group("Top", null);
        var a = Button("A", top, 30);
        var b = Button("B", top, 20);
        var side = Group("Side", null);
        var c = Button("C", side, 30);
        top.groupNavigation.selectOnRight = side;
        // Set after both groups exist, so the top group takes focus when the frames below run.
        top.autoFocus = true;
        // Only looks change when a color-tinted button is marked unusable.
        b.isUsable = false;
        // Five frames let the top group take focus before any key is pressed.
        PlayerLoop.Run(5);
        Tap("downArrow");
        // B is still selected by navigation although it was marked unusable.
        Assert.Same(b, top.selectedToggle);
        // From B, the lowest button of the group, down wraps to A.
        Tap("downArrow");
        Assert.Same(a, top.selectedToggle);
        // Right leaves the top group through selectOnRight, so the top group loses focus and the
        // side group selects C.
        Tap("rightArrow");
        Assert.False(top.isFocused);
        Assert.Same(c, side.selectedToggle);
    }

    /// <summary>
    /// A pause menu with resume, settings, menu and quit buttons from top to bottom.
    /// </summary>
    static PauseMenuController BuildPause()
    {
        var view = Inactive<PauseMenuView>("Pause", out var go);
        go.GetComponent<Animator>().clipEvent = "Signal_OnAnimationComplete";
        view.buttonGroup = Group("Buttons", go.transform);
        view.resumeButton = Button("Resume", view.buttonGroup, 30);
        view.settingsButton = Button("Settings", view.buttonGroup, 20);
        view.menuButton = Button("Menu", view.buttonGroup, 10);
        view.quitButton = Button("Quit", view.buttonGroup, 0);
        var pause = go.AddComponent<PauseMenuController>();
        pause.view = view;
        go.SetActive(true);
        return pause;
    }

    [Fact]
    public void PauseResolvesAsResumedOnTheMenuKeyAndRestoresTime()
    {
        var pause = BuildPause();
        var result = pause.ResolvePause();
        // Time stops as soon as ResolvePause is called, before any frame runs.
        Assert.Equal(0f, Time.timeScale);
        PlayerLoop.Run(30);
        // m is bound to the Menu action, which must resolve the pause as resumed and put time back
        // to 1.
        Tap("m");
        PlayerLoop.Run(30);
        Assert.Equal(UnpauseType.Resumed, result.Result.type);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(PauseMenuController.isActive);
    }

    [Fact]
    public void MainMenuNewGameLoadsTheStartScene()
    {
        var view = Inactive<MainMenuView>("MainMenu", out var go);
        go.GetComponent<Animator>().clipEvent = "Signal_OnAnimationComplete";
        view.versionField = new GameObject("Version").AddComponent<TMP_Text>();
        view.buttonGroup = Group("Buttons", go.transform);
        var names = new[] { "Continue", "NewGame", "Load", "Settings", "Quit", "Twitter", "Discord" };
        var buttons = new ToggleButton[names.Length];
        // Heights 100 down to 40 in steps of 10, so the list order is the top-to-bottom order.
        for (var i = 0; i < names.Length; i++) buttons[i] = Button(names[i], view.buttonGroup, 100 - i * 10);
        (view.continueButton, view.newGameButton, view.loadButton, view.settingsButton) = (buttons[0], buttons[1], buttons[2], buttons[3]);
        (view.quitButton, view.twitterButton, view.discordButton) = (buttons[4], buttons[5], buttons[6]);
        var menu = go.AddComponent<MainMenuController>();
        menu.view = view;
        menu.startSceneName = "Level1";
        go.SetActive(true);

        PlayerLoop.Run(30);
        Assert.True(view.isOpen);
        // Enter, down and enter end on New Game, the second button.
        Tap("enter");
        Tap("downArrow");
        Tap("enter");
        // LoadScene only records the request; this extra frame lets the loop finish the load
        // before the active scene is read.
        PlayerLoop.Step();
        Assert.Equal("Level1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    // The settings menu with one graphics page, whose options group leads down to the apply,
    // cancel-changes and default-settings buttons.
    static SettingsMenuController BuildSettings(Transform parent)
    {
        var view = Inactive<OpenCloseView>("Settings", out var go);
        go.transform.SetParent(parent);
        go.GetComponent<Animator>().clipEvent = "Signal_OnAnimationComplete";
        var page = Inactive<GraphicsCategoryView>("Graphics", out var pageGo);
        pageGo.GetComponent<Animator>().clipEvent = "Signal_OnAnimationComplete";
        pageGo.transform.SetParent(go.transform);
        page.categoryKey = "graphics";
        page.activateOnOpen = true;
        // The page's tab is a single button in its own Tabs group under the menu.
        page.headerToggle = Button("Tab", Group("Tabs", go.transform), 0);
        page.optionGroup = Group("Options", pageGo.transform);
        page.displayModeOption = new GameObject("DisplayMode").AddComponent<SettingsOptionView>();
        page.resolutionOption = new GameObject("Resolution").AddComponent<SettingsOptionView>();
        var dropdownGo = new GameObject("Dropdown", typeof(RectTransform));
        dropdownGo.SetActive(false);
        dropdownGo.transform.SetParent(page.optionGroup.transform);
        // The dropdown sits inside the options group, so navigation treats it as one of the page's
        // options.
        var dropdown = page.resolutionDropdown = dropdownGo.AddComponent<DropdownToggleButton>();
        dropdown.behavior = ToggleButton.Behavior.Button;
        dropdown.group = page.optionGroup;
        dropdown.label = dropdownGo.AddComponent<TMP_Text>();
        // Its choices live in a separate group under the menu, filled from a pool whose copies are
        // 100 by 20 and arranged by a VoLayoutGroup.
        dropdown.choiceGroup = Group("Choices", go.transform);
        dropdown.choicePool = ButtonPool(dropdown.choiceGroup);
        dropdown.choicePool.gameObject.AddComponent<VoLayoutGroup>();
        ((RectTransform)dropdown.choicePool.prefab.transform).sizeDelta = new Vector2(100, 20);
        dropdownGo.SetActive(true);
        var settings = go.AddComponent<SettingsMenuController>();
        settings.view = view;
        settings.categories = new SettingsCategoryView[] { page };
        var actions = Group("Actions", go.transform);
        // Down from the options reaches the actions group and up comes back; within it, Apply,
        // Cancel and Default run from top to bottom.
        page.optionGroup.groupNavigation.selectOnDown = actions;
        actions.groupNavigation.selectOnUp = page.optionGroup;
        settings.applyButton = Button("Apply", actions, 2);
        settings.cancelChangesButton = Button("Cancel", actions, 1);
        settings.defaultSettingsButton = Button("Default", actions, 0);
        go.SetActive(true);
        return settings;
    }

    // The toolbox, serving the alert menu from the catalog; other menus go under assets too.
    GalnefenToolbox ToolboxWithAlert(out Transform assets)
    {
        // An inactive root holds the menu prefabs that the catalog hands out.
        assets = new GameObject("Assets").transform;
        assets.gameObject.SetActive(false);
        var alert = BuildAlert();
        // The alert is built active and then moved under the inactive root before it is stored in
        // the catalog.
        alert.transform.SetParent(assets);
        Addressables.catalog["alert"] = alert.gameObject;
        var toolbox = new GameObject("Toolbox").AddComponent<GalnefenToolbox>();
        toolbox.alertMenu = new AssetReferenceAlertMenu("alert");
        return toolbox;
    }

    [Fact]
    public void SettingsApplyReachesTheScreenAndCancelAndDefaultsRestoreThePage()
    {
        // A toolbox serving the alert menu is set up first; the default-settings step below is
        // answered with the same two downs and enter as the confirm test.
        ToolboxWithAlert(out _);
        var settings = BuildSettings(null);
        var page = (GraphicsCategoryView)settings.categories[0];
        var dropdown = page.resolutionDropdown;
        // Holds the last width and height passed to onSetResolution.
        var raised = (0, 0);
        page.onSetResolution = (width, height) => raised = (width, height);

        var done = settings.Resolve();
        PlayerLoop.Run(30);
        Assert.Same(page, settings.openCategory);
        // Before any choice, the label shows the default entry.
        Assert.Equal("2560 x 1440 (16:9)", dropdown.label.text);
        // Three enters pick a 1280-wide resolution; it is not yet applied, so the graphics state
        // is dirty.
        Tap("enter");
        Tap("enter");
        Tap("enter");
        var graphics = settings.settingsState.GetObject<SettingsState>("graphics");
        Assert.Equal(1280, graphics.GetInt("resolutionX"));
        Assert.True(graphics.isDirty);
        // Down to the actions group and enter on Apply must push 1280 by 720 windowed to Screen,
        // raise onSetResolution and clear dirty.
        Tap("downArrow");
        Tap("enter");
        Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal((1280, 720), raised);
        Assert.False(graphics.isDirty);

        // Back to the options, where a second pick sets 1920; cancel changes must then restore the
        // applied 1280 and its label and clear dirty.
        Tap("upArrow");
        Tap("enter");
        Tap("downArrow");
        Tap("enter");
        Assert.Equal(1920, graphics.GetInt("resolutionX"));
        settings.cancelChangesButton.onConfirm();
        Assert.Equal(1280, graphics.GetInt("resolutionX"));
        Assert.Equal("1280 x 720 (16:9)", dropdown.label.text);
        Assert.False(graphics.isDirty);

        // The first default request is dismissed with escape, so the settings keep 1280 and the
        // menu stays open.
        settings.defaultSettingsButton.onConfirm();
        PlayerLoop.Run(30);
        Tap("escape");
        PlayerLoop.Run(30);
        Assert.Equal(1280, graphics.GetInt("resolutionX"));
        Assert.False(done.IsCompleted);
        // The second request is confirmed on the second alert button, which sets resolutionX to 0
        // and the label back to the default entry.
        settings.defaultSettingsButton.onConfirm();
        PlayerLoop.Run(30);
        Tap("downArrow");
        Tap("downArrow");
        Tap("enter");
        PlayerLoop.Run(30);
        Assert.Equal(0, graphics.GetInt("resolutionX"));
        Assert.Equal("2560 x 1440 (16:9)", dropdown.label.text);
        Assert.False(done.IsCompleted);

        // Only this last escape, with no alert open, closes the menu and completes Resolve.
        Tap("escape");
        PlayerLoop.Run(30);
        Assert.True(done.IsCompleted);
        Assert.False(settings.view.isOpen);
        Assert.Empty(errors);
    }

    [Fact]
    public void SettingsFromThePauseMenuTakesFocusAndGivesItBack()
    {
        var toolbox = ToolboxWithAlert(out var assets);
        var prefab = BuildSettings(assets);
        // The page hides its apply options, so the menu copy opened below must have its apply
        // button inactive.
        prefab.categories[0].showApplyOptions = false;
        // The settings prefab sits inactive under the assets root and is reached only through the
        // catalog.
        Addressables.catalog["settings"] = prefab.gameObject;
        toolbox.settingsMenu = new AssetReferenceSettingsMenu("settings");
        var pause = BuildPause();
        var buttons = pause.view.buttonGroup;
        pause.ResolvePause();
        PlayerLoop.Run(30);
        // Two downs and enter reach Settings, the second pause button.
        Tap("downArrow");
        Tap("downArrow");
        Tap("enter");
        PlayerLoop.Run(30);

        // The toolbox's task is read through Result, since the settings menu must be loaded by
        // now.
        var settings = toolbox.GetSettingsMenu().Result;
        Assert.False(settings.applyButton.gameObject.activeSelf);
        Tap("downArrow");
        // Focus must have passed to the settings page, away from the pause buttons behind it.
        Assert.True(settings.categories[0].optionGroup.isFocused);
        Assert.False(buttons.isFocused);
        Tap("escape");
        PlayerLoop.Run(30);
        Assert.False(settings.view.isOpen);
        // Once settings has closed, a down press must reach the pause buttons again.
        Tap("downArrow");
        Assert.True(buttons.isFocused);
        Assert.True(PauseMenuController.isActive);
        Assert.Empty(errors);
    }

    [Fact]
    public void VideoPlaysTheFirstClipTheScreenFitsAndCompletesAtItsEnd()
    {
        var video = Inactive<GalnefenVideo>("Video", out var go);
        video.camera = go.AddComponent<Camera>();
        video.videoPlayer = go.AddComponent<UnityEngine.Video.VideoPlayer>();
        var wide = new UnityEngine.Video.VideoClip { length = 1 };
        var normal = new UnityEngine.Video.VideoClip { length = 0.5 };
        // Both entries have the same minimum size; the test expects the 1.7 aspect clip, not the
        // 2.0 one listed first.
        video.videos = new List<GalnefenVideoData>
        {
            new GalnefenVideoData { landscapeClip = wide, aspectRatio = 2f, resolutionSizeMin = 1280 },
            new GalnefenVideoData { landscapeClip = normal, aspectRatio = 1.7f, resolutionSizeMin = 1280 },
        };
        var completions = 0;
        video.onComplete += () => completions++;
        video.playOnEnable = true;
        go.SetActive(true);
        PlayerLoop.Run(5);
        Assert.Same(normal, video.videoPlayer.clip);
        Assert.True(video.videoPlayer.isPlaying);
        // The chosen clip is half a second long; these frames carry the non-looping player past
        // its end, which raises loopPointReached once and stops playback.
        PlayerLoop.Run(40);
        Assert.True(video.isComplete);
        Assert.Equal(1, completions);
        Assert.False(video.videoPlayer.isPlaying);
    }

    [Fact]
    public void HeldDirectionRepeatsAndADisableRequestHidesPresses()
    {
        var input = GalnefenInput.I;
        // One frame runs before the key goes down.
        PlayerLoop.Step();
        InputSystem.Press(keyboard["downArrow"]);
        var repeats = 0;
        // Held for 120 frames; repeats must number at least 3 but must not fire on every frame.
        for (var i = 0; i < 120; i++)
        {
            PlayerLoop.Step();
            if (input.IsDownButtonRepeating()) repeats++;
        }
        // Released and pressed again before the next frame: the button is held once more.
        InputSystem.Release(keyboard["downArrow"]);
        InputSystem.Press(keyboard["downArrow"]);
        PlayerLoop.Run(8);
        Assert.True(input.IsActionOn("Navigate"));
        InputSystem.Release(keyboard["downArrow"]);
        Assert.InRange(repeats, 3, 119);
        // An unknown scheme name gives false instead of throwing.
        Assert.False(input.IsLeftButtonDown("Unknown"));
        Assert.False(input.IsUpButtonRepeating("Unknown"));

        var main = new GameObject("Main").AddComponent<Camera>();
        var other = new GameObject("Other").AddComponent<Camera>();
        other.transform.position = new Vector3(10, 0, 0);
        // WorldScale must give the same result for two cameras that differ only in position.
        Assert.Equal(GalnefenInput.WorldScale(new Vector3(100, 0, 0), main), GalnefenInput.WorldScale(new Vector3(100, 0, 0), other));

        // With a disable request, confirm reads false unless ignoreDisabled is passed; the request
        // is removed again at the end.
        input.AddDisableRequest();
        InputSystem.Press(keyboard["enter"]);
        PlayerLoop.Step();
        Assert.False(input.IsConfirmButtonDown());
        Assert.True(input.IsConfirmButtonDown(ignoreDisabled: true));
        input.RemoveDisableRequest();
    }

    [Fact]
    public void AssetManagerSharesOneLoadAndReportsMissingAddresses()
    {
        var texture = new ScriptableObject { name = "Logo" };
        Addressables.catalog["logo"] = texture;
        var assets = new GroupedAssetManager();
        // The same address loaded into two groups must share one task.
        var first = assets.Load<ScriptableObject>("logo", AssetGroup.Menu);
        var second = assets.Load<ScriptableObject>("logo", AssetGroup.Level);
        // A missing address faults its task; Task.Exception wraps the AssetLoadException in an
        // AggregateException.
        var missing = assets.Load<ScriptableObject>("nothing");
        // Before any frame runs, the shared load is still in progress.
        Assert.True(assets.IsLoading("logo"));
        PlayerLoop.Step();
        Assert.Same(first, second);
        Assert.Same(texture, first.Result);
        Assert.IsType<AssetManager.AssetLoadException>(missing.Exception.InnerException);
        // Unloading Menu frees nothing while Level still holds the asset; unloading Level then
        // frees its one entry.
        Assert.Equal(0, assets.Unload(AssetGroup.Menu));
        Assert.Equal(1, assets.Unload(AssetGroup.Level));
        Assert.False(assets.IsLoaded("logo"));

        // A reference already loaded elsewhere cannot start a load, and leaves no entry behind.
        var held = new AssetReference("logo");
        held.LoadAssetAsync<ScriptableObject>();
        // Record.Exception only sees an exception thrown by the call itself, so Load must throw at
        // once rather than return a faulted task.
        Assert.IsType<AssetManager.AssetLoadException>(Record.Exception(() => { assets.Load<ScriptableObject>(held); }));
        Assert.False(assets.IsLoaded(held));
    }

    [Fact]
    public void ResourceViewsFollowTheResource()
    {
        var label = Inactive<ResourceLabelView>("Label", out var labelGo);
        label.label = labelGo.AddComponent<TMP_Text>();
        labelGo.SetActive(true);
        // A resource of 3 out of 10 shows as 3/10.
        var resource = new Resource(3, 10);
        label.SetResource(resource);
        Assert.Equal("3/10", label.label.text);
        // Adding 20 to 3 of 10 stops at 10, which marks both that the max was pushed and that it
        // was reached.
        var record = resource.Add(20);
        Assert.Equal("10/10", label.label.text);
        Assert.True(record.didPushMax);
        Assert.True(record.didBecomeMax);
        // Raising the max updates the label at once.
        resource.max = 12;
        Assert.Equal("10/12", label.label.text);

        var counter = Inactive<ResourceLabelView>("Counter", out var counterGo);
        counter.label = counterGo.AddComponent<TMP_Text>();
        // The format shows only the value; with autoActivate, the label hides while coins are 0
        // and shows on the first gain.
        counter.format = "{value}";
        counter.autoActivate = true;
        counterGo.SetActive(true);
        var coins = new Resource(0);
        counter.SetResource(coins);
        Assert.False(counterGo.activeSelf);
        coins.Add(30);
        Assert.True(counterGo.activeSelf);
        Assert.Equal("30", counter.label.text);
        // Destruction takes effect after the frame; a later change must leave the text at 30, so
        // the destroyed view has stopped listening.
        Object.Destroy(counterGo);
        PlayerLoop.Step();
        coins.Add(5);
        Assert.Equal("30", counter.label.text);

        // A bar bound while disabled listens once it is enabled, and not after it is disabled.
        var bar = Inactive<ResourceBarView>("Bar", out var barGo);
        bar.percentBar = new GameObject("Fill", typeof(RectTransform)).GetComponent<RectTransform>();
        bar.gainAnimation = new ResourceBarView.ChangeAnimation { colorCurve = new Gradient() };
        bar.colorTargets = new UnityEngine.UI.Image[0];
        var health = new Resource(5, 10);
        bar.SetResource(health);
        // Enabled and disabled again before the gain, so the bar must ignore it and keep 5 of 10 =
        // 0.5.
        barGo.SetActive(true);
        barGo.SetActive(false);
        health.Add(5);
        Assert.Equal(0.5f, bar.percent);
    }

    [Fact]
    public void CanvasBlocksPointersOnlyOverItsGraphics()
    {
        var canvas = Inactive<GalnefenCanvas>("Canvas", out var go);
        var panel = new GameObject("Panel", typeof(RectTransform));
        panel.transform.SetParent(go.transform);
        panel.transform.position = new Vector3(100, 100, 0);
        ((RectTransform)panel.transform).sizeDelta = new Vector2(50, 50);
        panel.AddComponent<UnityEngine.UI.Image>();
        go.SetActive(true);
        Assert.True(GalnefenCanvas.RaycastScreenPos(new Vector2(110, 90)));
        Assert.False(GalnefenCanvas.RaycastScreenPos(new Vector2(300, 300)));
        Screen.SetResolution(1280, 720, true);
        GalnefenCanvas.scaleFactor = 2;
        // Setting the static factor to 2 must give the scaler 2 × 0.625 at 1280 by 720, compared
        // to three decimal places.
        Assert.Equal(2 * 0.625f, canvas.canvasScaler.scaleFactor, 3);
        // Put back because scaleFactor is static and would carry into later tests.
        GalnefenCanvas.scaleFactor = 1;
    }


    [Fact]
    public void LoggedExceptionBringsUpTheErrorDisplayAndFreezesTheGame()
    {
        var assets = new GameObject("Assets");
        // The prefab sits under an inactive root; the display that comes up is a copy, so its name
        // carries "(Clone)".
        assets.SetActive(false);
        var prefab = new GameObject("ErrorDisplay");
        prefab.transform.SetParent(assets.transform);
        var display = prefab.AddComponent<ErrorDisplayController>();
        display.landscapeView = ErrorView(prefab, "Landscape");
        display.portraitView = ErrorView(prefab, "Portrait");
        Addressables.catalog["error"] = prefab;
        var toolbox = new GameObject("Toolbox").AddComponent<GalnefenToolbox>();
        toolbox.errorMenu = new AssetReferenceErrorMenu("error");

        // The message holds a space, & and #, which must be escaped in a mail link.
        Debug.LogException(new System.InvalidOperationException("boom & #1"));
        PlayerLoop.Run(5);
        var shown = Object.FindObjectOfType<ErrorDisplayView>();
        // Time must stop while the display is up.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Landscape", shown.name.Replace("(Clone)", ""));
        Assert.Contains("boom", shown.stackField.text);
        Assert.Contains("---STACK TRACE---", shown.stackField.text);
        shown.emailButton.onConfirm();
        // The message must appear percent-encoded: space as %20, & as %26 and # as %23.
        Assert.Contains("boom%20%26%20%231", Application.lastOpenedURL);
    }

    /// <summary>
    /// A view with email, copy and quit buttons from top to bottom, a scroll rect, and error and
    /// stack text fields.
    /// </summary>
    static ErrorDisplayView ErrorView(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        var view = go.AddComponent<ErrorDisplayView>();
        view.buttonGroup = Group("Buttons", go.transform);
        view.emailButton = Button("Email", view.buttonGroup, 2);
        view.copyButton = Button("Copy", view.buttonGroup, 1);
        view.quitButton = Button("Quit", view.buttonGroup, 0);
        view.scrollRect = new GameObject("Scroll").AddComponent<UnityEngine.UI.ScrollRect>();
        view.errorField = new GameObject("E").AddComponent<TMP_Text>();
        view.stackField = new GameObject("S").AddComponent<TMP_Text>();
        return view;
    }
}
