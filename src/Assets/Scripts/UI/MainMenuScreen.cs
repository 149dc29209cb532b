/*
 * Main menu: the play and settings buttons load the TeamSelect and Settings scenes, through
 * ScreenTransition when one exists, and Start starts the menu music only when AudioManager reports
 * it is not already playing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenuScreen : MonoBehaviour
{
    [Header("Navigation")]
    [SerializeField] Button playButton;
    [SerializeField] Button settingsButton;

    void Awake()
    {
        // A button left unassigned in the Inspector gets no listener.
        if (playButton != null) playButton.onClick.AddListener(() => Load("TeamSelect"));
        if (settingsButton != null) settingsButton.onClick.AddListener(() => Load("Settings"));
    }

    void Start()
    {
        // Back from Settings or team select the menu beat is still going - don't restart it.
        if (AudioManager.Instance != null && !AudioManager.Instance.IsMainMenuMusicPlaying())
            AudioManager.Instance.PlayMainMenuMusic();
    }

    void Load(string scene)
    {
        var transition = ScreenTransition.Instance;
        // With no ScreenTransition in the scene, the scene loads at once.
        if (transition != null)
            transition.TransitionTo(scene);
        else
            SceneManager.LoadScene(scene);
    }
}
