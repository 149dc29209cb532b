/*
 * Runs a two-panel team selection screen. Team assets are loaded from Resources into one sorted
 * array, and each side keeps an index into it; both panels are redrawn whenever either index
 * changes. UI button clicks and the gamepad and keyboard polling in Update all go through the same
 * handlers: CycleTeam, SetDifficulty, ToggleMode, StartGame and GoBack. The play mode lives on the
 * GameSettings singleton, which SetupModeToggle creates if it is missing. StartGame writes the
 * chosen teams and difficulty into GameSession's static fields, then fades the music before
 * switching scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class TeamSelectManager : MonoBehaviour
{
    [Header("Team Data (loaded at runtime from Resources)")]
    [SerializeField] private TeamData[] allTeams;

    [Header("Player 1 Panel (Left)")]
    [SerializeField] private Image p1Logo;
    [SerializeField] private Image p1ColorPrimary;
    [SerializeField] private Image p1ColorSecondary;
    [SerializeField] private Text p1SchoolName;
    [SerializeField] private Text p1Nickname;
    [SerializeField] private Image p1Player1Sprite;
    [SerializeField] private Text p1Player1Name;
    [SerializeField] private Text p1Player1Archetype;
    [SerializeField] private Slider p1P1Speed;
    [SerializeField] private Slider p1P1Dunk;
    [SerializeField] private Slider p1P1ThreePoint;
    [SerializeField] private Slider p1P1Defense;
    [SerializeField] private Slider p1P1Stamina;
    [SerializeField] private Image p1Player2Sprite;
    [SerializeField] private Text p1Player2Name;
    [SerializeField] private Text p1Player2Archetype;
    [SerializeField] private Slider p1P2Speed;
    [SerializeField] private Slider p1P2Dunk;
    [SerializeField] private Slider p1P2ThreePoint;
    [SerializeField] private Slider p1P2Defense;
    [SerializeField] private Slider p1P2Stamina;
    [SerializeField] private Button p1LeftArrow;
    [SerializeField] private Button p1RightArrow;
    [SerializeField] private Image p1Panel;

    [Header("Player 2 Panel (Right)")]
    [SerializeField] private Image p2Logo;
    [SerializeField] private Image p2ColorPrimary;
    [SerializeField] private Image p2ColorSecondary;
    [SerializeField] private Text p2SchoolName;
    [SerializeField] private Text p2Nickname;
    [SerializeField] private Image p2Player1Sprite;
    [SerializeField] private Text p2Player1Name;
    [SerializeField] private Text p2Player1Archetype;
    [SerializeField] private Slider p2P1Speed;
    [SerializeField] private Slider p2P1Dunk;
    [SerializeField] private Slider p2P1ThreePoint;
    [SerializeField] private Slider p2P1Defense;
    [SerializeField] private Slider p2P1Stamina;
    [SerializeField] private Image p2Player2Sprite;
    [SerializeField] private Text p2Player2Name;
    [SerializeField] private Text p2Player2Archetype;
    [SerializeField] private Slider p2P2Speed;
    [SerializeField] private Slider p2P2Dunk;
    [SerializeField] private Slider p2P2ThreePoint;
    [SerializeField] private Slider p2P2Defense;
    [SerializeField] private Slider p2P2Stamina;
    [SerializeField] private Button p2LeftArrow;
    [SerializeField] private Button p2RightArrow;
    [SerializeField] private Image p2Panel;

    [Header("Shared")]
    [SerializeField] private Button confirmButton;
    [SerializeField] private Text confirmLabel;
    [SerializeField] private Text duplicateWarning;
    [SerializeField] private Image courtPreview;
    [SerializeField] private Button backButton;

    [Header("Scenes")]
    [SerializeField] private string gameScene = "GameCourt";

    [Header("Difficulty Buttons")]
    [SerializeField] private Button freshmanButton;
    [SerializeField] private Button varsityButton;
    [SerializeField] private Button legendButton;

    [Header("Audio")]
    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private AudioClip cycleClip;
    [SerializeField] private AudioClip confirmClip;
    [SerializeField] private AudioClip errorClip;

    /// <summary>
    /// Index of the left panel's team in allTeams. CycleTeam steps over the other side's index, so
    /// the two indices stay different whenever at least two teams exist.
    /// </summary>
    private int _p1Index;
    /// <summary>
    /// This initial value is overwritten in Start once the team count is known.
    /// </summary>
    private int _p2Index = 1;
    /// <summary>
    /// Set after a gamepad confirm that actually began the transition. From then on, Update returns
    /// before reading confirm or back presses again.
    /// </summary>
    private bool _padStarted;
    /// <summary>
    /// Static, so every instance shares the cropped sprite and it outlives a scene reload. Only a
    /// successful crop is stored, so a failed load is retried on the next call.
    /// </summary>
    private static Sprite _previewSprite;   // first frame of the shared SpriteAnimSet idle
    private int _selectedDifficulty = 1; // 0=Freshman, 1=Varsity, 2=Legend
    /// <summary>
    /// Last steady axis value seen per input key ("l", "r", "d", "p2", "p2d"). PadPush uses it for
    /// edge detection.
    /// </summary>
    private readonly Dictionary<string, float> _padLast = new Dictionary<string, float>();

    /// <summary>
    /// Archetype label colours, chosen in SetPlayerCard from the dunk versus three-point
    /// comparison.
    /// </summary>
    private static readonly Color DunkerColor     = new Color(1f, 0.3f, 0.3f);
    private static readonly Color ShooterColor    = new Color(0.3f, 1f, 0.3f);
    private static readonly Color BalancedColor   = Color.white;
    private static readonly Color SpeedColor      = new Color(1f, 0.92f, 0.23f);
    /// <summary>
    /// Per-stat fill colours that SetSlider reapplies on every refresh.
    /// </summary>
    private static readonly Color DunkColor       = new Color(1f, 0.3f, 0.3f);
    private static readonly Color ThreeColor      = new Color(0.3f, 1f, 0.3f);
    private static readonly Color DefenseColor    = new Color(0.3f, 0.5f, 1f);
    private static readonly Color StaminaColor    = Color.white;

    // --- Game mode toggle ---
    private static readonly string[] ModeNames = { "VS CPU", "2P VERSUS", "2P CO-OP" };
    /// <summary>
    /// Indexed by the same integer mode value as ModeNames in UpdateModeBadge, so both arrays must
    /// have the same length.
    /// </summary>
    private static readonly Color[] ModeColors =
    {
        new Color(1f,    0.267f, 0.267f),
        new Color(0.25f, 0.5f,   1f),
        new Color(0.2f,  0.7f,   0.3f),
    };
    /// <summary>
    /// Taken from the scene object named "CPUBadge" in SetupModeToggle. They stay null if that
    /// object is absent, so every use checks for null.
    /// </summary>
    private Image _modeBadge;
    private Text _modeLabel;

    // --- Custom-pixel-art arrows ---
    private const float ArrowBlockSize = 104f;

    // --- Controller readout (shows which controller owns which player) ---
    private Text _padReadout;

    /// <summary>
    /// The order matters. Teams must be loaded before the indices are clamped and listeners are
    /// wired. The arrow blocks must exist before any PulseArrow call. The panels are drawn last.
    /// </summary>
    private void Start()
    {
        // If no teams are found, Start returns early. No buttons are wired and no fade-in runs,
        // and Update also returns at once.
        LoadTeamData();
        if (allTeams == null || allTeams.Length == 0)
        {
            Debug.LogError("TeamSelectManager: No TeamData assets found.");
            return;
        }

        _p1Index = 0;
        // With a single team this gives 0, the same index as the left side. The duplicate warning
        // then shows and confirm is blocked.
        _p2Index = Mathf.Min(1, allTeams.Length - 1);

        // Wire arrow buttons
        if (p1LeftArrow != null) p1LeftArrow.onClick.AddListener(() => PrevTeam(0));
        if (p1RightArrow != null) p1RightArrow.onClick.AddListener(() => NextTeam(0));
        if (p2LeftArrow != null) p2LeftArrow.onClick.AddListener(() => PrevTeam(1));
        if (p2RightArrow != null) p2RightArrow.onClick.AddListener(() => NextTeam(1));
        if (confirmButton != null) confirmButton.onClick.AddListener(() => StartGame());
        if (backButton != null) backButton.onClick.AddListener(() => GoBack());
        if (freshmanButton != null) freshmanButton.onClick.AddListener(() => SetDifficulty(0));
        if (varsityButton != null) varsityButton.onClick.AddListener(() => SetDifficulty(1));
        if (legendButton != null) legendButton.onClick.AddListener(() => SetDifficulty(2));

        // Runs before the first Update, so _modeLabel is set by the time UpdatePadReadout needs
        // its font and canvas.
        SetupModeToggle();
        SetupArrowBlocks();
        RefreshBothPanels();
        UpdateDifficultyButtons();

        if (ScreenTransition.Instance != null)
            ScreenTransition.Instance.FadeIn();
    }

    private void LoadTeamData()
    {
        // Prefer .asset ScriptableObjects, fall back to .json TextAssets
        TeamData[] assets = Resources.LoadAll<TeamData>("TeamData");
        // ScriptableObjects take priority over JSON. When any exist, the JSON TextAssets are never
        // read.
        if (assets != null && assets.Length > 0)
        {
            allTeams = assets;
            // Alphabetical order by teamName fixes which teams sit at the default indices 0 and 1,
            // and the order of cycling.
            System.Array.Sort(allTeams, (a, b) => string.Compare(a.teamName, b.teamName));
            return;
        }

        // JSON fallback: one TeamData is built per TextAsset, then sorted the same way as the
        // assets.
        TextAsset[] texts = Resources.LoadAll<TextAsset>("TeamData");
        if (texts != null && texts.Length > 0)
        {
            allTeams = new TeamData[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                allTeams[i] = TeamDataLoader.LoadFromJson(texts[i].text);
            }
            System.Array.Sort(allTeams, (a, b) => string.Compare(a.teamName, b.teamName));
        }
    }

    /// <summary>For a steady axis value (-1 / 0 / +1), returns it only on the frame it
    /// changes to a non-zero state; holding it produces no repeat.</summary>
    private int PadPush(string key, float now)
    {
        // A key not seen before reads as 0 here. The first non-zero value therefore counts as a
        // change.
        _padLast.TryGetValue(key, out float last);
        // The value is stored before the checks, so an unchanged value, even a held direction, is
        // suppressed on later frames.
        _padLast[key] = now;
        // Example sequence 0, 1, 1, 0, -1 returns 0, 1, 0, 0, -1. Only the frames where the value
        // becomes a new non-zero value fire.
        if (now == 0f || now == last) return 0;
        return (int)now;
    }

    private void Update()
    {
        // Matches Start's early return. Without teams, none of the input below is processed.
        if (allTeams == null || allTeams.Length == 0) return;
        GameSettings settings = GameSettings.Instance;
        // Read once per frame. A mode change made later in this frame (Tab, West button or Player
        // 2 joining) only affects routing from the next frame.
        bool versus = settings != null && settings.mode == GameSettings.Mode.Versus;

        // Drop UI focus every frame so no button keeps a selection highlight;
        // the pad loop below drives the screen.
        EventSystem es = EventSystem.current;
        if (es != null && es.currentSelectedGameObject != null)
            es.SetSelectedGameObject(null);

        // --- Tab toggles the mode. Player 1's left stick cycles the left team, the
        // right stick cycles the right team (outside versus), the D-pad changes the
        // difficulty. PadPush only fires on a change, so holding won't repeat. ---
        if (Input.GetKeyDown(KeyCode.Tab))
            ToggleMode();

        // Every PadPush key is polled each frame, before any branch that might skip it. This keeps
        // _padLast current, so a later mode switch does not fire a stale edge.
        int kl = PadPush("l", PadInput.SteadyX(1, PadInput.Source.LeftStick));
        if (kl != 0) CycleTeam(0, kl);
        // Still pushed in versus, but ignored there, because the right panel then belongs to
        // controller 2.
        int kr = PadPush("r", PadInput.SteadyX(1, PadInput.Source.RightStick));
        if (kr != 0 && !versus) CycleTeam(1, kr);
        int kd = PadPush("d", PadInput.SteadyX(1, PadInput.Source.DPad));
        // Clamped to the three levels. D-pad left on Freshman stays at 0 but still plays the cycle
        // sound. Example: Varsity (1) plus -1 gives Freshman (0).
        if (kd != 0) SetDifficulty(Mathf.Clamp(_selectedDifficulty + kd, 0, 2));

        // --- Player 2 pad: in versus it drives the right panel; while solo, its own
        // confirm/start press joins it as Player 2. ---
        int p2l = PadPush("p2",  PadInput.SteadyX(2, PadInput.Source.LeftStick));
        // Both controller-2 axes are pushed even when no second gamepad is attached, so their edge
        // state stays in step.
        int p2d = PadPush("p2d", PadInput.SteadyX(2, PadInput.Source.DPad));
        Gamepad gp2 = PadInput.For(2);
        if (gp2 != null)
        {
            if (versus)
            {
                // If the stick and the D-pad both fire in the same frame, the stick wins and the
                // D-pad press is dropped.
                if      (p2l != 0) CycleTeam(1, p2l);
                else if (p2d != 0) CycleTeam(1, p2d);
                // The shoulders use wasPressedThisFrame, which is already edge-triggered, so they
                // need no PadPush key.
                if (gp2.rightShoulder.wasPressedThisFrame) CycleTeam(1, 1);
                if (gp2.leftShoulder.wasPressedThisFrame)  CycleTeam(1, -1);
            }
            else if (settings != null && settings.mode == GameSettings.Mode.VsCPU
                     && (gp2.buttonEast.wasPressedThisFrame || gp2.startButton.wasPressedThisFrame))
            {
                // First press from the other controller joins as Player 2 in versus.
                settings.SetMode(GameSettings.Mode.Versus);
                // Only a VS CPU session can be joined this way. The badge label changes when
                // UpdateModeBadge runs a few lines below.
                PlaySFX(cycleClip);
                Debug.Log("[TeamSelect] Player 2 joined on controller 2: 2P VERSUS");
            }
        }
        // Both run every frame before the Player 1 null check, so the badge and readout follow
        // device changes even with no first controller.
        UpdateModeBadge();
        UpdatePadReadout();

        // --- Player 1 pad: right shoulder cycles the right team (outside versus),
        // West toggles the mode, East/Start confirms, South goes back. ---
        Gamepad gp = PadInput.For(1);
        // Without a Player 1 controller, the rest of the frame's pad handling is skipped. Mouse
        // buttons still work through their listeners.
        if (gp == null) return;

        // In versus the right team belongs to controller 2, so Player 1's shoulder is ignored
        // there.
        if (gp.rightShoulder.wasPressedThisFrame && !versus)
            CycleTeam(1, 1);

        if (gp.buttonWest.wasPressedThisFrame)
            ToggleMode();

        // The mode toggle above is still allowed, but confirm and back are ignored once a
        // pad-started transition is under way.
        if (_padStarted) return; // StartGame in flight

        if (gp.buttonEast.wasPressedThisFrame || gp.startButton.wasPressedThisFrame)
        {
            StartGame();
            // StartGame returns early only when the indices match. In that case the flag stays
            // false and a later press can retry.
            _padStarted = _p1Index != _p2Index; // stays false if it bounced back off a dup
        }
        else if (gp.buttonSouth.wasPressedThisFrame)
            GoBack();
    }

    /// <summary>
    /// Public so it can be hooked up as a UI event. The arrow listeners in Start call it with 0 for
    /// left and 1 for right.
    /// </summary>
    public void PrevTeam(int panelSide)
    {
        CycleTeam(panelSide, -1);
    }

    public void NextTeam(int panelSide)
    {
        CycleTeam(panelSide, 1);
    }

    /// <summary>
    /// Shared by every input path. It pulses the matching arrow, moves the index with wrap-around,
    /// skips the other side's team, then plays a sound and redraws.
    /// </summary>
    private void CycleTeam(int panelSide, int direction)
    {
        if (allTeams == null || allTeams.Length == 0) return;
        // The arrow is chosen from the sign of direction, so it pulses even when the index ends up
        // back where it started.
        PulseArrow(panelSide, direction);

        if (panelSide == 0)
        {
            int otherIndex = _p2Index;
            // Adding allTeams.Length before the modulo keeps the operand non-negative, because
            // C#'s % keeps the sign. Example with 5 teams: index 0 and direction -1 gives
            // (0-1+5)%5 = 4.
            _p1Index = (_p1Index + direction + allTeams.Length) % allTeams.Length;
            // One extra step is enough, because the other side holds just one index. Example: 5
            // teams, p2 at 4, p1 at 0, direction -1. The first step lands on 4, and the second
            // step moves to 3.
            if (_p1Index == otherIndex)
                _p1Index = (_p1Index + direction + allTeams.Length) % allTeams.Length;
        }
        else
        {
            int otherIndex = _p1Index;
            _p2Index = (_p2Index + direction + allTeams.Length) % allTeams.Length;
            if (_p2Index == otherIndex)
                _p2Index = (_p2Index + direction + allTeams.Length) % allTeams.Length;
        }

        PlaySFX(cycleClip);
        RefreshBothPanels();
    }

    /// <summary>
    /// Both panels are redrawn on every change. The right panel's away kit depends on the left
    /// team, and the court tint depends on both sides.
    /// </summary>
    private void RefreshBothPanels()
    {
        RefreshPanel(0, _p1Index);
        RefreshPanel(1, _p2Index);
        // Must run after both RefreshPanel calls, because on a duplicate it overwrites the panel
        // colours they just set.
        UpdateDuplicateCheck();
    }

    private void RefreshPanel(int panelSide, int teamIndex)
    {
        // Out-of-range indices are ignored rather than throwing. This also covers an empty team
        // array.
        if (allTeams == null || teamIndex < 0 || teamIndex >= allTeams.Length) return;

        TeamData team = allTeams[teamIndex];

        // School logo
        Image logoImage = panelSide == 0 ? p1Logo : p2Logo;
        if (logoImage != null)
        {
            // When no logo sprite loads, the logo image is cleared and becomes a solid swatch of
            // the primary colour.
            Sprite logoSprite = SpriteSwapper.LoadTeamLogo(team);
            if (logoSprite != null)
            {
                logoImage.sprite = logoSprite;
                logoImage.color = Color.white;
            }
            else
            {
                // Fallback: color swatch
                logoImage.sprite = null;
                logoImage.color = team.primaryColor;
            }
        }

        // Color swatches
        Image priSwatch = panelSide == 0 ? p1ColorPrimary : p2ColorPrimary;
        Image secSwatch = panelSide == 0 ? p1ColorSecondary : p2ColorSecondary;
        if (priSwatch != null) priSwatch.color = team.primaryColor;
        if (secSwatch != null) secSwatch.color = team.secondaryColor;

        // School name and nickname
        Text schoolText = panelSide == 0 ? p1SchoolName : p2SchoolName;
        Text nickText = panelSide == 0 ? p1Nickname : p2Nickname;
        if (schoolText != null) schoolText.text = SchoolNames.Name(team);
        if (nickText != null) nickText.text = team.schoolNickname;

        // Panel background
        Image panel = panelSide == 0 ? p1Panel : p2Panel;
        if (panel != null)
            panel.color = new Color(team.primaryColor.r, team.primaryColor.g, team.primaryColor.b, 0.8f);

        // The kit this panel's player uses, so its card's preview shows it.
        TeamKit kit = panelSide == 0 ? TeamKit.Home(team) : TeamKit.Away(team, allTeams[_p1Index]);

        // Player cards
        SetPlayerCard(
            panelSide == 0 ? p1Player1Sprite : p2Player1Sprite,
            panelSide == 0 ? p1Player1Name : p2Player1Name,
            panelSide == 0 ? p1Player1Archetype : p2Player1Archetype,
            panelSide == 0 ? p1P1Speed : p2P1Speed,
            panelSide == 0 ? p1P1Dunk : p2P1Dunk,
            panelSide == 0 ? p1P1ThreePoint : p2P1ThreePoint,
            panelSide == 0 ? p1P1Defense : p2P1Defense,
            panelSide == 0 ? p1P1Stamina : p2P1Stamina,
            team, 1, kit, facesLeft: panelSide == 1,
            team.player1Name, team.player1Speed, team.player1Dunk,
            team.player1ThreePoint, team.player1Defense, team.player1Stamina
        );
        SetPlayerCard(
            panelSide == 0 ? p1Player2Sprite : p2Player2Sprite,
            panelSide == 0 ? p1Player2Name : p2Player2Name,
            panelSide == 0 ? p1Player2Archetype : p2Player2Archetype,
            panelSide == 0 ? p1P2Speed : p2P2Speed,
            panelSide == 0 ? p1P2Dunk : p2P2Dunk,
            panelSide == 0 ? p1P2ThreePoint : p2P2ThreePoint,
            panelSide == 0 ? p1P2Defense : p2P2Defense,
            panelSide == 0 ? p1P2Stamina : p2P2Stamina,
            team, 2, kit, facesLeft: panelSide == 1,
            team.player2Name, team.player2Speed, team.player2Dunk,
            team.player2ThreePoint, team.player2Defense, team.player2Stamina
        );

        // Update court preview tint
        if (courtPreview != null)
        {
            // The court tint sits halfway between the two primary colours at 0.15 alpha. It is
            // computed on each panel call, so twice per refresh with the same result.
            Color blend = Color.Lerp(allTeams[_p1Index].primaryColor, allTeams[_p2Index].primaryColor, 0.5f);
            courtPreview.color = new Color(blend.r, blend.g, blend.b, 0.15f);
        }
    }

    /// <summary>The first idle (or dribble, as fallback) frame of the shared
    /// SpriteAnimSet, cropped around the character and cached for the player card previews.</summary>
    private static Sprite PreviewSprite()
    {
        // Returns the cached crop if present. When the anim set or clip is missing it returns
        // null, and the card falls back to per-team sprites.
        if (_previewSprite != null) return _previewSprite;
        var set = Resources.Load<SpriteAnimSet>("AnimSets/Default");
        var clip = set != null ? set.GetFirst("idle", "dribble") : null;
        if (clip == null) return null;

        // The crop is taken from the clip's first frame only. The clip falls back from "idle" to
        // "dribble".
        Sprite frame = clip.frames[0];
        Rect r = frame.textureRect;
        // Keep a tall crop (width 0.8 of the height) anchored around the figure's
        // vertical center rather than its feet, clamped to the frame.
        float figureOffset = set.characterHeightPx * 0.45f;
        float cropH = Mathf.Min(set.characterHeightPx + 12f + figureOffset, r.height);
        float cropW = Mathf.Min(cropH * 0.8f, r.width);

        // Sprite.pivot is measured in pixels from the rect's corner. The crop is centred
        // horizontally on the pivot, then clamped so it stays inside the frame's texture rect.
        float cropX = Mathf.Clamp(r.x + frame.pivot.x - cropW * 0.5f, r.x, r.xMax - cropW);
        // The crop's bottom edge sits figureOffset pixels below the pivot height, clamped to the
        // rect. This is what moves the figure up toward the centre of the card.
        float cropY = Mathf.Clamp(r.y + frame.pivot.y - figureOffset, r.y, r.yMax - cropH);
        // The bottom-centre pivot and the source's pixelsPerUnit keep the preview anchored and
        // scaled like the original frame.
        _previewSprite = Sprite.Create(frame.texture, new Rect(cropX, cropY, cropW, cropH),
            new Vector2(0.5f, 0f), frame.pixelsPerUnit);
        return _previewSprite;
    }

    /// <summary>
    /// Fills one player card: the sprite (three-level fallback), the name, an archetype label
    /// picked from the stats, and five read-only stat sliders. Each card widget is optional.
    /// </summary>
    private void SetPlayerCard(
        Image spriteImage, Text nameText, Text archetypeText,
        Slider speed, Slider dunk, Slider threePoint, Slider defense, Slider stamina,
        TeamData team, int playerSlot,
        TeamKit kit, bool facesLeft,
        string playerName, int spd, int dnk, int tpt, int def, int sta)
    {
        // Shape: the shared SpriteAnimSet frame, colored by the team kit's material;
        // otherwise the per-team sprite, then the procedural silhouette as a last resort.
        Sprite spriteSheetFrame = spriteImage != null
            ? PreviewSprite()
            : null;

        if (spriteSheetFrame != null)
        {
            spriteImage.sprite = spriteSheetFrame;
            // The kit's material supplies the team colours on the shared frame, and the colour
            // stays white so the material's output is unaltered.
            spriteImage.material = kit.GetMaterial();
            spriteImage.color = Color.white;
            spriteImage.preserveAspect = true;
            // Face toward the opposing panel.
            spriteImage.rectTransform.localScale = new Vector3(facesLeft ? -1f : 1f, 1f, 1f);
        }
        else if (spriteImage != null)
        {
            // Clears any kit material left over from an earlier refresh, so the fallback sprites
            // draw with the default material.
            spriteImage.material = null;

            // Player sprite: prefer the team's own sprite, fall back to the procedural silhouette.
            Sprite playerSprite = SpriteSwapper.LoadPlayerSprite(team, playerSlot);
            if (playerSprite != null)
            {
                spriteImage.sprite = playerSprite;
                spriteImage.color = Color.white;
                spriteImage.preserveAspect = true;
            }
            else
            {
                // This last fallback makes a new texture and a new Sprite on every refresh. The
                // 32x64 rect at 32 pixels per unit gives a two-unit-tall figure pivoted at its
                // feet.
                Texture2D tex = PlayerSpriteGenerator.GeneratePlayerTexture(
                    team.primaryColor, team.secondaryColor, playerSlot, playerSlot == 1);
                spriteImage.sprite = Sprite.Create(tex, new Rect(0, 0, 32, 64), new Vector2(0.5f, 0f), 32);
                spriteImage.color = Color.white;
                spriteImage.preserveAspect = true;
            }
        }

        // Name
        if (nameText != null)
            nameText.text = playerName;

        // Archetype label with color
        if (archetypeText != null)
        {
            // The archetype depends only on dunk versus three-point. Speed, defense and stamina
            // are ignored. Example: dunk 8 and three 5 gives DUNKER, and 6 against 6 gives
            // BALANCED.
            if (dnk > tpt)
            {
                archetypeText.text = "DUNKER";
                archetypeText.color = DunkerColor;
            }
            else if (tpt > dnk)
            {
                archetypeText.text = "SHOOTER";
                archetypeText.color = ShooterColor;
            }
            else
            {
                archetypeText.text = "BALANCED";
                archetypeText.color = BalancedColor;
            }
        }

        // Stat sliders - update color on every refresh
        SetSlider(speed, spd, SpeedColor);
        SetSlider(dunk, dnk, DunkColor);
        SetSlider(threePoint, tpt, ThreeColor);
        SetSlider(defense, def, DefenseColor);
        SetSlider(stamina, sta, StaminaColor);
    }

    /// <summary>
    /// The slider is fixed to a 0 to 10 range and made non-interactive, so it serves only as a bar.
    /// Unity's Slider clamps any stat outside that range.
    /// </summary>
    private void SetSlider(Slider slider, int value, Color fillColor)
    {
        if (slider == null) return;
        slider.minValue = 0;
        slider.maxValue = 10;
        slider.value = value;
        slider.interactable = false;

        if (slider.fillRect != null)
        {
            // The fill is recoloured only when the fill rect carries an Image. Otherwise the
            // slider keeps its scene colour.
            Image fillImage = slider.fillRect.GetComponent<Image>();
            if (fillImage != null)
                fillImage.color = fillColor;
        }
    }

    /// <summary>
    /// Both sides on the same team is the only case that blocks confirm. This check sets the
    /// warning, the button state and the panel tint together.
    /// </summary>
    private void UpdateDuplicateCheck()
    {
        bool same = _p1Index == _p2Index;

        if (duplicateWarning != null)
        {
            duplicateWarning.gameObject.SetActive(same);
            // The text and colour are rewritten on every call, hidden or not, so the warning looks
            // the same whatever the scene had set.
            duplicateWarning.text = "SAME TEAM — PICK ANOTHER!";
            duplicateWarning.color = Color.red;
        }

        if (confirmButton != null)
            confirmButton.interactable = !same;
        if (confirmLabel != null)
            confirmLabel.color = same ? Color.gray : Color.black;

        // Tint panels red when duplicate
        if (same)
        {
            if (p1Panel != null) p1Panel.color = new Color(1f, 0.2f, 0.2f, 0.3f);
            if (p2Panel != null) p2Panel.color = new Color(1f, 0.2f, 0.2f, 0.3f);
        }
    }

    /// <summary>
    /// No range check here: both the buttons and the clamped D-pad path pass 0 to 2. The sound
    /// plays even when the level does not change.
    /// </summary>
    private void SetDifficulty(int level)
    {
        _selectedDifficulty = level;
        UpdateDifficultyButtons();
        PlaySFX(cycleClip);
    }

    private void UpdateDifficultyButtons()
    {
        Color activeColor = new Color(1f, 0.84f, 0f);     // gold
        Color inactiveColor = new Color(1f, 1f, 1f, 0.15f); // dim

        // Exactly one button gets the gold fill, matching _selectedDifficulty. The others are
        // dimmed to 0.15 alpha.
        SetDiffButtonColor(freshmanButton, _selectedDifficulty == 0, activeColor, inactiveColor);
        SetDiffButtonColor(varsityButton, _selectedDifficulty == 1, activeColor, inactiveColor);
        SetDiffButtonColor(legendButton, _selectedDifficulty == 2, activeColor, inactiveColor);
    }

    private void SetDiffButtonColor(Button btn, bool active, Color activeColor, Color inactiveColor)
    {
        if (btn == null) return;
        Image img = btn.GetComponent<Image>();
        if (img != null)
            img.color = active ? activeColor : inactiveColor;
        Text label = btn.GetComponentInChildren<Text>();
        if (label != null)
            label.color = Color.black;
    }

    // ---------------------------------------------------------------
    // Game mode toggle (GameSettings singleton)
    // ---------------------------------------------------------------

    private void SetupModeToggle()
    {
        // Ensures a GameSettings instance exists before ToggleMode, Update or UpdateModeBadge read
        // the mode.
        if (GameSettings.Instance == null)
            new GameObject("GameSettings").AddComponent<GameSettings>();

        // GameObject.Find only returns active objects. Without the badge, the mode can still be
        // toggled by Tab and the West button, but no badge or pad readout is shown.
        var badge = GameObject.Find("CPUBadge");
        if (badge == null) return;
        // The 2P CO-OP label is longer than "VS CPU" - widen the existing badge instead
        // of rebuilding its hand-placed layout.
        ((RectTransform)badge.transform).sizeDelta = new Vector2(210f, 32f);
        _modeBadge = badge.GetComponent<Image>();
        _modeLabel = badge.GetComponentInChildren<Text>();
        if (_modeBadge != null) _modeBadge.raycastTarget = true;   // clickable toggle
        // An existing Button is reused, so the badge never gets two Button components.
        var btn = badge.GetComponent<Button>();
        if (btn == null)
            btn = badge.AddComponent<Button>();
        btn.transition = Selectable.Transition.None;       // the badge is its own look
        btn.navigation = new Navigation { mode = Navigation.Mode.None };   // never joins the pad's focus cycle
        // The badge, Tab and the West button all share this single toggle path.
        btn.onClick.AddListener(ToggleMode);
        UpdateModeBadge();
    }

    private void ToggleMode()
    {
        var settings = GameSettings.Instance;
        if (settings == null) return;
        // Steps through the modes and wraps around. Example: mode 2 (2P CO-OP) plus one, modulo 3,
        // gives 0 (VS CPU).
        settings.SetMode((GameSettings.Mode)(((int)settings.mode + 1) % ModeNames.Length));
        UpdateModeBadge();
        PlaySFX(cycleClip);
        // The log line reads the mode after SetMode, so it names the mode just chosen.
        Debug.Log("[TeamSelect] Mode: " + ModeNames[(int)settings.mode]);
    }

    // ---------------------------------------------------------------
    // Arrow buttons - a custom pixel-art block sprite instead of text glyphs.
    // ---------------------------------------------------------------

    private void SetupArrowBlocks()
    {
        StyleArrow(p1LeftArrow, false);
        StyleArrow(p1RightArrow, true);
        StyleArrow(p2LeftArrow, false);
        StyleArrow(p2RightArrow, true);

        // School names run long - widen the label, wrap it and let Best Fit shrink
        // the text to fit; nicknames just get the wider box.
        foreach (Text nameLine in new[] { p1SchoolName, p2SchoolName })
        {
            if (nameLine == null) continue;
            ((RectTransform)nameLine.transform).sizeDelta = new Vector2(600f, 46f);
            nameLine.horizontalOverflow = HorizontalWrapMode.Wrap;       // wrap, don't overflow
            // Best Fit only shrinks text within a bounded box, here between 14 and 40 points.
            nameLine.verticalOverflow = VerticalWrapMode.Truncate;       // Best Fit needs a bounded box
            nameLine.resizeTextForBestFit = true;
            nameLine.resizeTextMinSize = 14;
            nameLine.resizeTextMaxSize = 40;
        }
        foreach (Text nickLine in new[] { p1Nickname, p2Nickname })
        {
            if (nickLine != null) ((RectTransform)nickLine.transform).sizeDelta = new Vector2(600f, 28f);
        }
    }

    /// <summary>
    /// Replaces the arrow's text glyph with a pixel-art block child. The button's own Image is kept
    /// as a transparent hit area.
    /// </summary>
    private static void StyleArrow(Button arrow, bool right)
    {
        if (arrow == null) return;

        // Hide the text glyph; the block sprite replaces it.
        foreach (Text label in arrow.GetComponentsInChildren<Text>(true))
            label.gameObject.SetActive(false);

        // Hit area only: the button's own Image becomes transparent.
        var btnImage = arrow.GetComponent<Image>();
        if (btnImage != null)
        {
            btnImage.color = new Color(0f, 0f, 0f, 0f);
            btnImage.raycastTarget = true;
        }

        // Make room in the layout for the larger block.
        var layout = arrow.GetComponent<LayoutElement>();
        // 120 units wide to hold the 104-unit block with a small margin.
        if (layout != null) { layout.preferredWidth = 120f; layout.minWidth = 120f; }

        // PulseArrow later finds the block by this exact name.
        var child = new GameObject("ArrowBlock", typeof(RectTransform));
        child.transform.SetParent(arrow.transform, false);

        RectTransform rect = (RectTransform)child.transform;
        rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = new Vector2(ArrowBlockSize, ArrowBlockSize);

        var img = child.AddComponent<Image>();
        img.sprite = ArrowBlock.Get(right);
        img.raycastTarget = false;   // the Button above is the single click target

        // Overwrite the tint states rather than trusting the scene's values.
        arrow.targetGraphic = img;
        arrow.transition = Selectable.Transition.ColorTint;
        ColorBlock colors = arrow.colors;
        colors.normalColor = Color.white;
        colors.highlightedColor = new Color(1f, 1f, 0.82f, 1f);
        colors.pressedColor = new Color(0.72f, 0.72f, 0.72f, 1f);
        colors.selectedColor = Color.white;
        colors.fadeDuration = 0.05f;
        arrow.colors = colors;
    }

    /// <summary>Bump the arrow's art down one notch and ease it back - visible feedback that
    /// a keyboard/gamepad press registered, separate from the color-tint hover state.</summary>
    private void PulseArrow(int panelSide, int direction)
    {
        Button arrow = panelSide == 0
            ? (direction < 0 ? p1LeftArrow : p1RightArrow)
            : (direction < 0 ? p2LeftArrow : p2RightArrow);
        if (arrow == null) return;

        Transform block = arrow.transform.Find("ArrowBlock");
        // StartCoroutine cannot run on an inactive behaviour, so the pulse is skipped while this
        // object is disabled.
        if (block != null && isActiveAndEnabled)
            StartCoroutine(Pulse(block));
    }

    /// <summary>
    /// Scales the block from 0.82 back to 1 over 0.12 seconds. It uses unscaled time, so the pulse
    /// still plays when timeScale is 0.
    /// </summary>
    private static System.Collections.IEnumerator Pulse(Transform block)
    {
        const float duration = 0.12f;
        for (float t = 0f; t < duration; t += Time.unscaledDeltaTime)
        {
            // The block may be destroyed mid-pulse, for example by a scene change. The coroutine
            // then stops without touching it.
            if (block == null) yield break;
            block.localScale = Vector3.one * Mathf.Lerp(0.82f, 1f, t / duration);
            yield return null;
        }
        // Snaps the block to full size, because the loop can end before t reaches the full
        // duration.
        if (block != null) block.localScale = Vector3.one;
    }

    // ---------------------------------------------------------------
    // Pad readout - names the attached devices and whether a second one has joined
    // ---------------------------------------------------------------

    /// <summary>Outlined text line along the bottom of the screen: which controllers are
    /// connected and who owns which player seat. Created on first use.</summary>
    private void UpdatePadReadout()
    {
        if (_padReadout == null)
        {
            if (_modeLabel == null) return;
            Canvas canvas = _modeLabel.GetComponentInParent<Canvas>();
            if (canvas == null) return;

            var child = new GameObject("PadReadout", typeof(RectTransform));
            // Parented to the root canvas and stretched along the bottom edge: full width, 22
            // units tall and 4 units up.
            child.transform.SetParent(canvas.rootCanvas.transform, false);

            RectTransform rect = (RectTransform)child.transform;
            rect.anchorMin = new Vector2(0f, 0f);
            rect.anchorMax = new Vector2(1f, 0f);
            rect.pivot = new Vector2(0.5f, 0f);
            rect.anchoredPosition = new Vector2(0f, 4f);
            rect.sizeDelta = new Vector2(0f, 22f);

            _padReadout = child.AddComponent<Text>();
            _padReadout.font = _modeLabel.font;
            _padReadout.fontSize = 15;
            _padReadout.alignment = TextAnchor.MiddleCenter;
            _padReadout.color = new Color(1f, 1f, 1f, 0.85f);
            _padReadout.raycastTarget = false;
            _padReadout.horizontalOverflow = HorizontalWrapMode.Overflow;   // wide when 2 pads are named

            var outline = child.AddComponent<Outline>();
            outline.effectColor = new Color(0f, 0f, 0f, 0.9f);
        }

        // PadInput.Name returns null for a seat with no controller assigned. Together with the pad
        // count, that picks one of four messages.
        int padCount = Gamepad.all.Count;
        string p1 = PadInput.Name(1);
        string p2 = PadInput.Name(2);

        string text;
        // Example: two pads attached with only seat 1 assigned. The line names Player 1 and
        // invites the other controller to join.
        if (padCount == 0)           text = "";                                // nothing to react to a pad with
        else if (p1 == null)         text = "PRESS A BUTTON ON A CONTROLLER TO BE PLAYER 1";
        else if (p2 == null)         text = padCount > 1
                                             ? "P1: " + p1 + "     PLAYER 2: PRESS A ON THE OTHER CONTROLLER"
                                             : "P1: " + p1;
        else                         text = "P1 (LEFT): " + p1 + "     P2 (RIGHT): " + p2;

        if (_padReadout.text != text) _padReadout.text = text;
    }

    private void UpdateModeBadge()
    {
        // Falls back to mode 0 when there is no GameSettings instance, so the arrays are never
        // indexed with a missing mode.
        int mode = GameSettings.Instance != null ? (int)GameSettings.Instance.mode : 0;
        if (_modeBadge != null) _modeBadge.color = ModeColors[mode];
        if (_modeLabel == null) return;
        // While solo with a second controller attached, invite Player 2 to join.
        string modeLabel = mode == (int)GameSettings.Mode.VsCPU && Gamepad.all.Count > 1
            ? "P2: PRESS A TO JOIN"
            : ModeNames[mode] + "  (Y)";
        if (_modeLabel.text != modeLabel) _modeLabel.text = modeLabel;
    }

    /// <summary>
    /// Public so the confirm button can call it. It refuses duplicate picks with the error sound
    /// and plays the confirm sound on success.
    /// </summary>
    public void StartGame()
    {
        if (_p1Index == _p2Index)
        {
            PlaySFX(errorClip);
            return;
        }

        // GameSession's static fields carry the picks across the scene load. They are written
        // before the transition starts.
        GameSession.Team1Data = allTeams[_p1Index];
        GameSession.Team2Data = allTeams[_p2Index];
        GameSession.Difficulty = _selectedDifficulty;
        // The difficulty is written both to GameSession and, when one exists, to the GameSettings
        // singleton.
        if (GameSettings.Instance != null) GameSettings.Instance.SetDifficulty(_selectedDifficulty);
        GameSession.ResetStats();

        PlaySFX(confirmClip);
        // The scene change waits in this coroutine, so the confirm sound starts before the music
        // fade begins.
        StartCoroutine(TransitionToGame());
    }

    private System.Collections.IEnumerator TransitionToGame()
    {
        var audio = AudioManager.Instance;
        if (audio != null)
        {
            // Waits on whatever FadeOutMusic returns before switching scene. Without an
            // AudioManager, the switch starts immediately.
            yield return audio.FadeOutMusic(0.5f);
        }

        var transition = ScreenTransition.Instance;
        if (transition != null)
        {
            // Uses the shared transition when one exists, otherwise loads the scene directly with
            // no effect.
            transition.TransitionTo(gameScene);
        }
        else
        {
            SceneManager.LoadScene(gameScene);
        }
    }

    /// <summary>
    /// Goes back to the scene named "MainMenu" with the same fallback as TransitionToGame, but
    /// without fading the music first.
    /// </summary>
    private void GoBack()
    {
        var transition = ScreenTransition.Instance;
        if (transition != null)
        {
            transition.TransitionTo("MainMenu");
        }
        else
        {
            SceneManager.LoadScene("MainMenu");
        }
    }

    private void PlaySFX(AudioClip clip)
    {
        // PlayOneShot lets sounds overlap, so rapid cycling layers clicks. Nothing plays if the
        // source or the clip is unassigned.
        if (sfxSource != null && clip != null)
            sfxSource.PlayOneShot(clip);
    }
}
