/*
 * Runs the main menu on a UI Toolkit document. On enable it looks up buttons, overlays, labels and
 * volume sliders by element name and hooks them up; on disable it unhooks them. Every button goes
 * through Click, which plays a UI click sound before the button's own action runs. Two overlays,
 * attribution and controls, are opened by setting their display style and closed by a close button
 * or a press on the overlay backdrop. The sliders push volume changes to SoundDirector. A 50 ms
 * poll fills the sliders from SoundDirector's stored levels once it becomes available.
 */
using System;
using Jam;
using UnityEngine;
using UnityEngine.UIElements;

public sealed class MainMenuController : MonoBehaviour
{
    [SerializeField] private UIDocument ui;

    private VisualElement _root;
    private Button _start, _attrib, _quit;
    private Button _linkDev, _linkArt, _linkMusic, _linkSfx;
    private VisualElement _attribOverlay;
    private Button _attribClose;
    private Label _attribText;

    /// <summary>
    /// The lambdas are kept in fields so that OnDisable can remove the same delegate instances it
    /// added; a new lambda written there would not match, and the old handler would stay attached.
    /// </summary>
    Action _cbStart, _cbAttrib, _cbQuit, _cbDev, _cbArt, _cbMusic, _cbSfx, _cbAttribClose;
    Slider _masterSlider, _musicSlider, _sfxSlider;
    Label _masterValue, _musicValue, _sfxValue;
    Button _controls;
    VisualElement _controlsOverlay;
    Button _controlsClose;
    Action _cbControls, _cbControlsClose;

    /// <summary>
    /// Reset runs in the editor when the component is added or reset, and fills the field from the
    /// UIDocument on the same GameObject.
    /// </summary>
    void Reset() => ui = GetComponent<UIDocument>();

    void OnEnable()
    {
        // Falls back to a UIDocument on the same GameObject when none was assigned in the
        // inspector.
        if (!ui) ui = GetComponent<UIDocument>();
        _root = ui.rootVisualElement;

        // Q returns null when no element has that name and type, so every later use of these
        // fields checks for null, and a missing element is simply left out.
        _linkDev = _root.Q<Button>("linkDev");
        _linkArt = _root.Q<Button>("linkArt");
        _linkMusic = _root.Q<Button>("linkMusic");
        _linkSfx = _root.Q<Button>("linkSfx");

        _start = _root.Q<Button>("startButton");
        _attrib = _root.Q<Button>("attribButton");
        _quit = _root.Q<Button>("quitButton");

        _attribOverlay = _root.Q<VisualElement>("attribOverlay");
        _attribClose = _root.Q<Button>("attribCloseButton");
        _attribText = _root.Q<Label>("attribText");

        _cbStart = () => Click(OnStart);
        _cbAttrib = () => Click(OnAttrib);
        _cbQuit = () => Click(OnQuit);
        _cbDev = () => Click(OnOpenDev);
        _cbArt = () => Click(OnOpenArt);
        _cbMusic = () => Click(OnOpenMusic);
        _cbSfx = () => Click(OnOpenSfx);
        _cbAttribClose = () => Click(HideAttrib);

        if (_start != null) _start.clicked += _cbStart;
        if (_attrib != null) _attrib.clicked += _cbAttrib;
        if (_quit != null) _quit.clicked += _cbQuit;
        if (_linkDev != null) _linkDev.clicked += _cbDev;
        if (_linkArt != null) _linkArt.clicked += _cbArt;
        if (_linkMusic != null) _linkMusic.clicked += _cbMusic;
        if (_linkSfx != null) _linkSfx.clicked += _cbSfx;
        if (_attribClose != null) _attribClose.clicked += _cbAttribClose;

        // The callback is registered without trickle-down, so presses on child elements bubble up
        // to it; OnOverlayPointerDown filters them by target.
        if (_attribOverlay != null)
            _attribOverlay.RegisterCallback<PointerDownEvent>(OnOverlayPointerDown, TrickleDown.NoTrickleDown);
        _masterSlider = _root.Q<Slider>("masterSlider");
        _musicSlider = _root.Q<Slider>("musicSlider");
        _sfxSlider = _root.Q<Slider>("sfxSlider");

        _masterValue = _root.Q<Label>("masterValueLabel");
        _musicValue = _root.Q<Label>("musicValueLabel");
        _sfxValue = _root.Q<Label>("sfxValueLabel");

        if (_masterSlider != null) _masterSlider.RegisterValueChangedCallback(OnMasterChanged);
        if (_musicSlider != null) _musicSlider.RegisterValueChangedCallback(OnMusicChanged);
        if (_sfxSlider != null) _sfxSlider.RegisterValueChangedCallback(OnSfxChanged);

        _controls = _root.Q<Button>("controlsButton");
        _controlsOverlay = _root.Q<VisualElement>("controlsOverlay");
        _controlsClose = _root.Q<Button>("controlsCloseButton");

        _cbControls = () => Click(OnControls);
        _cbControlsClose = () => Click(HideControls);

        if (_controls != null) _controls.clicked += _cbControls;
        if (_controlsClose != null) _controlsClose.clicked += _cbControlsClose;
        if (_controlsOverlay != null)
            _controlsOverlay.RegisterCallback<PointerDownEvent>(OnControlsOverlayPointerDown, TrickleDown.NoTrickleDown);
        // Any earlier poll is paused before it is replaced, so enabling the component again never
        // leaves two polls running.
        _volSync?.Pause();
        // TryRefreshVolumeUi returns false while SoundDirector.I is null, so this retries every 50
        // ms until a director exists, fills the sliders once and then stops itself.
        _volSync = _root.schedule.Execute(() =>
        {
            if (TryRefreshVolumeUi())
                _volSync?.Pause();
        }).Every(50);

        // Both overlays start hidden, whatever display style the document gives them.
        HideAttrib();
        HideControls();
    }

    void OnDisable()
    {
        // Each guard removes only a handler that OnEnable attached to an element it found.
        if (_start != null && _cbStart != null) _start.clicked -= _cbStart;
        if (_attrib != null && _cbAttrib != null) _attrib.clicked -= _cbAttrib;
        if (_quit != null && _cbQuit != null) _quit.clicked -= _cbQuit;
        if (_linkDev != null && _cbDev != null) _linkDev.clicked -= _cbDev;
        if (_linkArt != null && _cbArt != null) _linkArt.clicked -= _cbArt;
        if (_linkMusic != null && _cbMusic != null) _linkMusic.clicked -= _cbMusic;
        if (_linkSfx != null && _cbSfx != null) _linkSfx.clicked -= _cbSfx;
        if (_attribClose != null && _cbAttribClose != null) _attribClose.clicked -= _cbAttribClose;
        if (_masterSlider != null) _masterSlider.UnregisterValueChangedCallback(OnMasterChanged);
        if (_musicSlider != null) _musicSlider.UnregisterValueChangedCallback(OnMusicChanged);
        if (_sfxSlider != null) _sfxSlider.UnregisterValueChangedCallback(OnSfxChanged);
        if (_controls != null && _cbControls != null) _controls.clicked -= _cbControls;
        if (_controlsClose != null && _cbControlsClose != null) _controlsClose.clicked -= _cbControlsClose;
        if (_controlsOverlay != null)
            _controlsOverlay.UnregisterCallback<PointerDownEvent>(OnControlsOverlayPointerDown, TrickleDown.NoTrickleDown);
        // Nulling the handle turns the Pause call at the start of the next OnEnable into a no-op.
        _volSync?.Pause();
        _volSync = null;
        if (_attribOverlay != null)
            _attribOverlay.UnregisterCallback<PointerDownEvent>(OnOverlayPointerDown, TrickleDown.NoTrickleDown);
    }

    private static void Open(string url) => Application.OpenURL(url);
    void OnControls()
    {
        if (_controlsOverlay != null)
            _controlsOverlay.style.display = DisplayStyle.Flex;
    }
    void HideControls()
    {
        if (_controlsOverlay != null)
            _controlsOverlay.style.display = DisplayStyle.None;
    }
    void OnControlsOverlayPointerDown(PointerDownEvent evt)
    {
        // The target is the overlay itself only when the press lands on the backdrop and not on a
        // child panel, so clicks inside the dialog leave it open.
        if (evt.target == _controlsOverlay)
            HideControls();
    }
    void OnOpenDev() => Open("https://developer.example/");
    void OnOpenArt() => Open("https://artist.example/");
    void OnOpenMusic() => Open("https://composer.example/");
    void OnOpenSfx() => Open("https://soundeffects.example/pixelcombat");

    void OnStart()
    {
        // A disabled button raises no clicked event, so a second click before the scene changes
        // cannot call LoadGameplay again.
        if (_start != null) _start.SetEnabled(false);
        // Time flow is set back to normal before gameplay loads, whatever timeScale was before.
        Time.timeScale = 1f;
        AppBootstrapper.I.LoadGameplay();
    }

    void OnAttrib()
    {
        if (_attribOverlay != null)
            _attribOverlay.style.display = DisplayStyle.Flex;
    }
    void HideAttrib()
    {
        if (_attribOverlay != null)
            _attribOverlay.style.display = DisplayStyle.None;
    }
    void OnOverlayPointerDown(PointerDownEvent evt)
    {
        if (evt.target == _attribOverlay) HideAttrib();
    }

    void OnQuit() => AppBootstrapper.I.Quit();

    /// <summary>
    /// The click sound plays only when SoundDirector.I is not null, and a null action is skipped.
    /// </summary>
    void Click(Action a)
    {
        SoundDirector.I?.PlayUiSfx(SfxId.UiClick);
        a?.Invoke();
    }

    /// <summary>
    /// Returns false only when there is no SoundDirector; missing sliders or labels still count as
    /// a successful refresh.
    /// </summary>
    private bool TryRefreshVolumeUi()
    {
        var sd = SoundDirector.I;
        if (sd == null) return false;
        SetSlider(_masterSlider, _masterValue, sd.GetMaster01());
        SetSlider(_musicSlider, _musicValue, sd.GetMusic01());
        SetSlider(_sfxSlider, _sfxValue, sd.GetSfx01());
        return true;
    }
    private static void SetSlider(Slider s, Label v, float value01)
    {
        // SetValueWithoutNotify raises no ChangeEvent, so filling the slider does not feed the
        // value back through OnMasterChanged. Example: 0.456 sets the slider to 0.456 and the
        // label to "46%"; 1.2 is clamped, giving 1 and "100%".
        if (s != null) s.SetValueWithoutNotify(Mathf.Clamp01(value01));
        if (v != null) v.text = $"{Mathf.RoundToInt(Mathf.Clamp01(value01) * 100f)}%";
    }
    /// <summary>
    /// Handles the user moving the slider; the new value goes to the director and the label without
    /// clamping.
    /// </summary>
    private void OnMasterChanged(ChangeEvent<float> e)
    {
        SoundDirector.I?.SetMaster01(e.newValue);
        if (_masterValue != null) _masterValue.text = $"{Mathf.RoundToInt(e.newValue * 100f)}%";
    }
    private void OnMusicChanged(ChangeEvent<float> e)
    {
        SoundDirector.I?.SetMusic01(e.newValue);
        if (_musicValue != null) _musicValue.text = $"{Mathf.RoundToInt(e.newValue * 100f)}%";
    }
    private void OnSfxChanged(ChangeEvent<float> e)
    {
        SoundDirector.I?.SetSfx01(e.newValue);
        if (_sfxValue != null) _sfxValue.text = $"{Mathf.RoundToInt(e.newValue * 100f)}%";
    }
    /// <summary>
    /// Handle of the volume poll; null while the component is disabled.
    /// </summary>
    IVisualElementScheduledItem _volSync;
}
