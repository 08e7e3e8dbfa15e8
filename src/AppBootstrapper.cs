/*
 * Keeps one persistent instance that loads the menu and gameplay scenes by their serialized names
 * and quits the app. It sets the time scale back to 1 on Awake and after every scene load, so a
 * pause left at 0 never carries into the next scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class AppBootstrapper : MonoBehaviour
{
    public static AppBootstrapper I { get; private set; }

    [SerializeField] string mainMenuScene = "BootScene";
    [SerializeField] string gameplayScene = "GamePlayScene";

    void Awake()
    {
        if (I != null && I != this)
        {
            Destroy(gameObject);
            return;
        }

        I = this;
        DontDestroyOnLoad(gameObject);

        SceneManager.sceneLoaded += OnSceneLoaded;
        Time.timeScale = 1f;
    }

    void OnDestroy()
    {
        if (I == this)
            I = null;

        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene _, LoadSceneMode __)
    {
        Time.timeScale = 1f;
    }

    public void LoadMainMenu()
    {
        SceneManager.LoadScene(mainMenuScene);
    }

    public void LoadGameplay()
    {
        SceneManager.LoadScene(gameplayScene);
    }

    public void ReloadGameplay()
    {
        SceneManager.LoadScene(gameplayScene);
    }

    public void Quit()
    {
        Application.Quit();
    }
}
