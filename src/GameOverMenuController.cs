using System;
using UnityEngine;
using UnityEngine.UIElements;

public sealed class GameOverMenuController : MonoBehaviour
{
    [SerializeField] private UIDocument ui;

    private VisualElement _root;
    private Button _restart, _mainMenu;
    private Label _title;
    // The title shown, or null while hidden.
    private string _shownTitle;

    public event Action OnRestartClicked;
    public event Action OnMainMenuClicked;
    private void Reset() { ui = GetComponent<UIDocument>(); }

    private void OnEnable()
    {
        if (!ui) ui = GetComponent<UIDocument>();
        _shownTitle = null;
        // Binding waits one scheduler tick so the UIDocument has built its tree before queries
        // run.
        ui.rootVisualElement.schedule.Execute(Bind).ExecuteLater(0);
    }

    private void OnDisable()
    {
        Unbind();
    }

    private void Bind()
    {
        _root = ui.rootVisualElement;
        _title = _root.Q<Label>("titleLabel");
        _restart = _root.Q<Button>("restartButton");
        _mainMenu = _root.Q<Button>("mainMenuButton");

        // Removing before adding keeps exactly one handler even when OnEnable runs repeatedly.
        if (_restart != null) { _restart.clicked -= Restart; _restart.clicked += Restart; }
        if (_mainMenu != null) { _mainMenu.clicked -= MainMenu; _mainMenu.clicked += MainMenu; }

        // The menu starts hidden after every enable until Show is called, also a Show made before
        // this tick.
        if (_shownTitle != null) Show(_shownTitle); else Hide();
    }

    private void Unbind()
    {
        if (_restart != null) _restart.clicked -= Restart;
        if (_mainMenu != null) _mainMenu.clicked -= MainMenu;
    }

    public void Show(string title = "Game Over")
    {
        // Until Bind has run, Show and Hide only record the wish, and Bind applies it.
        _shownTitle = title;
        if (_root == null) return;
        if (_title != null) _title.text = title;
        _root.style.display = DisplayStyle.Flex;

        // The cursor is freed here but Hide does not restore it.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        _restart?.Focus();
    }

    public void Hide()
    {
        _shownTitle = null;
        if (_root == null) return;
        _root.style.display = DisplayStyle.None;
    }

    private void Restart() => OnRestartClicked?.Invoke();
    private void MainMenu() => OnMainMenuClicked?.Invoke();
}
