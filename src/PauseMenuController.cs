/*
 * Runs a pause menu on a UI Toolkit document. Binding waits for one scheduler tick after enable,
 * and Unbind undoes it on disable. Show and Hide toggle the root's display; _shown holds the
 * requested state so that Bind can apply it. Resume and main-menu clicks play a UI sound and raise
 * events for other code to act on. The volume sliders mirror and set SoundDirector's levels in the
 * same way as the main menu.
 */
using System;
using Jam;
using UnityEngine;
using UnityEngine.UIElements;

public sealed class PauseMenuController : MonoBehaviour
{
    [SerializeField] private UIDocument ui;
    Slider _masterSlider, _musicSlider, _sfxSlider;
    Label _masterValue, _musicValue, _sfxValue;
    VisualElement _root;
    Button _resume, _mainMenu;
    /// <summary>
    /// Requested visibility; it is cleared on every enable.
    /// </summary>
    bool _shown;

    /// <summary>
    /// Raised after the click sound. This component does not hide itself or change time when they
    /// fire.
    /// </summary>
    public event Action OnResumeClicked;
    public event Action OnMainMenuClicked;

    void Reset() { ui = GetComponent<UIDocument>(); }

    void OnEnable()
    {
        if (!ui) ui = GetComponent<UIDocument>();
        _shown = false;
        // ExecuteLater(0) runs Bind on the panel scheduler's next update instead of during
        // OnEnable.
        ui.rootVisualElement.schedule.Execute(Bind).ExecuteLater(0);
    }
    void OnDisable()
    {
        Unbind();
    }

    void Bind()
    {
        _root = ui.rootVisualElement;
        _resume = _root.Q<Button>("resumeButton");
        _mainMenu = _root.Q<Button>("mainMenuButton");

        // Removing before adding keeps a single subscription when Bind runs again without an
        // Unbind in between, as after a quick re-enable.
        if (_resume != null) { _resume.clicked -= Resume; _resume.clicked += Resume; }
        if (_mainMenu != null) { _mainMenu.clicked -= MainMenu; _mainMenu.clicked += MainMenu; }
        _masterSlider = _root.Q<Slider>("masterSlider");
        _musicSlider = _root.Q<Slider>("musicSlider");
        _sfxSlider = _root.Q<Slider>("sfxSlider");

        _masterValue = _root.Q<Label>("masterValueLabel");
        _musicValue = _root.Q<Label>("musicValueLabel");
        _sfxValue = _root.Q<Label>("sfxValueLabel");

        // The sliders use the same remove-then-add pattern to avoid registering a callback twice.
        if (_masterSlider != null)
        {
            _masterSlider.UnregisterValueChangedCallback(OnMasterChanged);
            _masterSlider.RegisterValueChangedCallback(OnMasterChanged);
        }
        if (_musicSlider != null)
        {
            _musicSlider.UnregisterValueChangedCallback(OnMusicChanged);
            _musicSlider.RegisterValueChangedCallback(OnMusicChanged);
        }
        if (_sfxSlider != null)
        {
            _sfxSlider.UnregisterValueChangedCallback(OnSfxChanged);
            _sfxSlider.RegisterValueChangedCallback(OnSfxChanged);
        }

        // Fills the sliders and labels from the director's current levels without raising change
        // events.
        RefreshVolumeUi();
        // The menu starts hidden after each enable; only Show reveals it, also a Show made before
        // this tick.
        if (_shown) Show(); else Hide();
    }

    void Unbind()
    {
        // The element references are kept; the next Bind queries them again.
        if (_resume != null) _resume.clicked -= Resume;
        if (_mainMenu != null) _mainMenu.clicked -= MainMenu;
        if (_masterSlider != null) _masterSlider.UnregisterValueChangedCallback(OnMasterChanged);
        if (_musicSlider != null) _musicSlider.UnregisterValueChangedCallback(OnMusicChanged);
        if (_sfxSlider != null) _sfxSlider.UnregisterValueChangedCallback(OnSfxChanged);
    }

    public void Show()
    {
        // Until Bind has run, Show and Hide only record the wish, and Bind applies it.
        _shown = true;
        if (_root == null) return;
        _root.style.display = DisplayStyle.Flex;
        // Show frees and shows the cursor; Hide leaves the cursor as it is.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        // Refreshed on every opening, so the sliders show the levels as they are at that moment.
        RefreshVolumeUi();
        // Gives the resume button keyboard focus when the menu opens.
        _resume?.Focus();
    }

    public void Hide()
    {
        _shown = false;
        if (_root == null) return;
        _root.style.display = DisplayStyle.None;
    }

    private void Resume()
    {
        SoundDirector.I?.PlayUiSfx(SfxId.UiClick);
        OnResumeClicked?.Invoke();
    }

    private void MainMenu()
    {
        SoundDirector.I?.PlayUiSfx(SfxId.UiClick);
        OnMainMenuClicked?.Invoke();
    }

    private void RefreshVolumeUi()
    {
        var sd = SoundDirector.I;
        if (sd == null) return;
        SetSlider(_masterSlider, _masterValue, sd.GetMaster01());
        SetSlider(_musicSlider, _musicValue, sd.GetMusic01());
        SetSlider(_sfxSlider, _sfxValue, sd.GetSfx01());
    }

    private static void SetSlider(Slider s, Label v, float value01)
    {
        // Clamped to 0..1 before display, for example 1.2 becomes 1 and "100%".
        if (s != null) s.SetValueWithoutNotify(Mathf.Clamp01(value01));
        if (v != null) v.text = $"{Mathf.RoundToInt(Mathf.Clamp01(value01) * 100f)}%";
    }

    private void OnMasterChanged(ChangeEvent<float> e)
    {
        // The slider's value is passed to the director and the label as it is, without clamping.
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
}
