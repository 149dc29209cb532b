/*
 * Runs the settings screen. Volume sliders and quarter-length buttons write straight to
 * GameSession, while mode and difficulty buttons go through the GameSettings instance, which Start
 * creates if absent. Start seeds the controls from stored values, wires the listeners, clones BACK
 * into a CONTROLS button, then paints highlights with UpdateUI and adds shadows to every Text.
 * Each click handler changes one value and calls UpdateUI, which recolours all groups from stored
 * values rather than from the click. Escape and BACK both return to the menu scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SettingsScreen : MonoBehaviour
{
    [Header("Volume")]
    [SerializeField] Slider musicSlider;
    [SerializeField] Slider sfxSlider;
    [SerializeField] Text   musicValueText;
    [SerializeField] Text   sfxValueText;

    [Header("Quarter Length")]
    [SerializeField] Button quarterMin1;
    [SerializeField] Button quarterMin2;
    [SerializeField] Button quarterMin3;
    /// <summary>
    /// Backgrounds of the quarter buttons, in the same order as _quarterOptions; null entries are
    /// skipped.
    /// </summary>
    [SerializeField] Image[] quarterButtonBgs = new Image[3];

    [Header("Game Mode")]
    [SerializeField] Button twoPlayerButton;
    [SerializeField] Button vsCPUButton;

    [Header("Difficulty")]
    [SerializeField] Button freshmanButton;
    [SerializeField] Button varsityButton;
    [SerializeField] Button legendButton;

    [Header("Navigation")]
    [SerializeField] Button backButton;
    [SerializeField] string menuScene = "MainMenu";

    [SerializeField] Color selectedColor   = new Color(1f, 0.722f, 0.106f);
    [SerializeField] Color unselectedColor = new Color(0.15f, 0.15f, 0.15f);
    [SerializeField] Color activeColor     = new Color(1f, 0.722f, 0.106f);
    [SerializeField] Color inactiveColor   = new Color(0.15f, 0.15f, 0.15f);

    /// <summary>
    /// Quarter lengths in seconds, one per button.
    /// </summary>
    readonly float[] _quarterOptions = { 60f, 120f, 180f };
    int _selectedQuarter = 2; // default 180s

    void Start()
    {
        // Volume
        if (musicSlider != null)
        {
            musicSlider.value = GameSession.MusicVolume;
            musicSlider.onValueChanged.AddListener(OnMusicChanged);
        }
        if (sfxSlider != null)
        {
            sfxSlider.value = GameSession.SFXVolume;
            sfxSlider.onValueChanged.AddListener(OnSFXChanged);
        }

        // Quarter length — match current session value
        float current = GameSession.QuarterLength;
        // Mathf.Approximately tolerates float error. If no option matches, the index stays at 2.
        for (int i = 0; i < _quarterOptions.Length; i++)
            if (Mathf.Approximately(current, _quarterOptions[i])) _selectedQuarter = i;

        // Each lambda passes a fixed index, so buttons map to options by position.
        if (quarterMin1 != null) quarterMin1.onClick.AddListener(() => SelectQuarter(0));
        if (quarterMin2 != null) quarterMin2.onClick.AddListener(() => SelectQuarter(1));
        if (quarterMin3 != null) quarterMin3.onClick.AddListener(() => SelectQuarter(2));

        // Game mode and difficulty (from GameSettings)
        if (GameSettings.Instance == null)
        {
            // Creates a GameSettings object when Instance is null, before saved settings are
            // loaded.
            var go = new GameObject("GameSettings");
            go.AddComponent<GameSettings>();
        }
        GameSettings.Instance.LoadSavedSettings();

        if (twoPlayerButton != null)
            twoPlayerButton.onClick.AddListener(() => { GameSettings.Instance.SetCPUMode(false); UpdateUI(); });
        if (vsCPUButton != null)
            vsCPUButton.onClick.AddListener(() => { GameSettings.Instance.SetCPUMode(true);  UpdateUI(); });

        if (freshmanButton != null)
            freshmanButton.onClick.AddListener(() => { GameSettings.Instance.SetDifficulty(0); UpdateUI(); });
        if (varsityButton != null)
            varsityButton.onClick.AddListener(() => { GameSettings.Instance.SetDifficulty(1); UpdateUI(); });
        if (legendButton != null)
            legendButton.onClick.AddListener(() => { GameSettings.Instance.SetDifficulty(2); UpdateUI(); });

        if (backButton != null)
            backButton.onClick.AddListener(GoBack);

        // Runs before AddDropShadows, so the cloned CONTROLS label gets a shadow too.
        AddControlsButton();

        if (backButton != null)
            PrivacyLink.Add(backButton.GetComponentInParent<Canvas>()?.rootCanvas,
                            backButton.GetComponentInChildren<Text>()?.font);

        UpdateUI();
        AddDropShadows();

        // FadeIn starts at full black, so the screen clears from black as it opens.
        if (ScreenTransition.Instance != null)
            ScreenTransition.Instance.FadeIn();
    }

    void Update()
    {
        // While the control panel is open it owns Esc to close itself - don't also leave here.
        // The frame it closed on is skipped too, so the key press that closed it
        // doesn't bounce back to the menu.
        if (ControlsPanel.IsOpen || ControlsPanel.ClosedFrame == Time.frameCount) return;
        if (Input.GetKeyDown(KeyCode.Escape))
            GoBack();
    }

    /// <summary>
    /// Loads the menu scene straight away with SceneManager.
    /// </summary>
    public void GoBack() => SceneManager.LoadScene(menuScene);

    // Builds a CONTROLS button alongside the existing BACK, matched to it so it
    // reads the same without this being wired in the editor.
    void AddControlsButton()
    {
        if (backButton == null) return;

        var go = Instantiate(backButton.gameObject, backButton.transform.parent);
        go.name = "ControlsButton";
        var rt = (RectTransform)go.transform;
        // Sits 100 units above BACK and is at least 280 wide, so the longer label fits.
        rt.anchoredPosition += new Vector2(0f, 100f);
        rt.sizeDelta = new Vector2(Mathf.Max(rt.sizeDelta.x, 280f), rt.sizeDelta.y);

        var label = go.GetComponentInChildren<Text>();
        if (label != null) label.text = "CONTROLS";

        var btn = go.GetComponent<Button>();
        // RemoveAllListeners leaves listeners set in the editor, which Instantiate copies from
        // BACK. Replacing the event drops those too, so CONTROLS only opens the panel.
        btn.onClick.RemoveAllListeners();
        btn.onClick = new Button.ButtonClickedEvent();
        btn.onClick.AddListener(() => ControlsPanel.Open());
    }

    void OnMusicChanged(float val)
    {
        GameSession.MusicVolume = val;
        // Shown as a rounded percentage: 0.754 becomes "75%".
        if (musicValueText != null) musicValueText.text = $"{Mathf.RoundToInt(val * 100)}%";
    }

    void OnSFXChanged(float val)
    {
        GameSession.SFXVolume = val;
        if (sfxValueText != null) sfxValueText.text = $"{Mathf.RoundToInt(val * 100)}%";
    }

    void SelectQuarter(int index)
    {
        _selectedQuarter = index;
        // The length is written to GameSession at once, with no separate confirm step.
        GameSession.QuarterLength = _quarterOptions[index];
        UpdateUI();
    }

    void UpdateUI()
    {
        // Volume labels
        if (musicValueText != null) musicValueText.text = $"{Mathf.RoundToInt(GameSession.MusicVolume * 100)}%";
        if (sfxValueText   != null) sfxValueText.text   = $"{Mathf.RoundToInt(GameSession.SFXVolume * 100)}%";

        // Quarter buttons
        for (int i = 0; i < quarterButtonBgs.Length; i++)
        {
            if (quarterButtonBgs[i] == null) continue;
            // The selected button gets the highlight fill with near-black text; the others get a
            // dark fill with grey text.
            bool isSelected = i == _selectedQuarter;
            quarterButtonBgs[i].color = isSelected ? selectedColor : unselectedColor;

            var t = quarterButtonBgs[i].GetComponentInChildren<Text>();
            if (t != null)
                t.color = isSelected ? new Color(0.05f, 0.05f, 0.05f) : new Color(0.6f, 0.6f, 0.6f);
        }

        // Mode and difficulty
        if (GameSettings.Instance != null)
        {
            // One of the two mode buttons is lit. A difficulty outside 0 to 2 lights none of the
            // three.
            bool cpu = GameSettings.Instance.isCPUMode;
            SetButtonColor(vsCPUButton,     cpu);
            SetButtonColor(twoPlayerButton, !cpu);

            int diff = GameSettings.Instance.difficulty;
            SetButtonColor(freshmanButton, diff == 0);
            SetButtonColor(varsityButton,  diff == 1);
            SetButtonColor(legendButton,   diff == 2);
        }
    }

    /// <summary>
    /// Uses the same colouring as the quarter buttons, on the button's own Image and first Text
    /// found; a null button is ignored.
    /// </summary>
    void SetButtonColor(Button btn, bool active)
    {
        if (btn == null) return;
        var bg = btn.GetComponent<Image>();
        if (bg != null) bg.color = active ? activeColor : inactiveColor;
        var t = btn.GetComponentInChildren<Text>();
        if (t != null) t.color = active ? new Color(0.05f, 0.05f, 0.05f) : new Color(0.6f, 0.6f, 0.6f);
    }

    void AddDropShadows()
    {
        // Finds every active Text in the loaded scenes, not just this screen's. An existing Shadow
        // is reused, so repeated calls do not stack them.
        foreach (var text in Object.FindObjectsByType<Text>(FindObjectsSortMode.None))
        {
            var shadow = text.GetComponent<Shadow>();
            if (shadow == null) shadow = text.gameObject.AddComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.8f);
            shadow.effectDistance = new Vector2(2f, -2f);
        }
    }
}
