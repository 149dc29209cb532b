/*
 * Sets up a match on the court once per component instance. Start launches a coroutine that
 * removes leftover scenery and turns off every sprite renderer it finds except the court art,
 * players, ball and hoop nets. It then resolves both teams from the session or from Resources,
 * spawns four players and gives them sprite-sheet or Spine bodies. Next it wires input, the player
 * switcher, HUD, camera, AI, hoops and nets, and starts the game clock. Every later step reads one
 * four-slot player array: slots 0–1 hold team 1 and slots 2–3 hold team 2.
 */
using System.Collections;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CourtInitializer : MonoBehaviour
{
    [Header("Spawn Points")]
    [SerializeField] private Transform team1Spawn1;
    [SerializeField] private Transform team1Spawn2;
    [SerializeField] private Transform team2Spawn1;
    [SerializeField] private Transform team2Spawn2;

    [Header("Player Prefab")]
    [SerializeField] private GameObject playerPrefab;

    [Header("Court Visuals")]
    [SerializeField] private SpriteRenderer centerCourtLogo;

    /// <summary>
    /// Guard flag so a repeated Start on the same instance cannot launch a second setup coroutine
    /// and spawn a second set of players.
    /// </summary>
    private bool _initialized = false;

    void Start()
    {
        // Set before the coroutine starts, so even a re-entrant call made during the first frame
        // returns early.
        if (_initialized) return;
        _initialized = true;
        // Runs in Start's own frame, before the coroutine's first wait. Every other setup step is
        // deferred into InitCourt.
        TipOffReferee.ShowGameBall(FindAnyObjectByType<BasketballController>(), false);
        StartCoroutine(InitCourt());
    }

    /// <summary>
    /// Does the whole court setup in sequence, pausing three times: half a second before cleanup,
    /// half a second before tip-off and one second before AI and hoop placement. Later steps read
    /// the _spawnedPlayers array and the team data filled in by earlier ones. If no team data can
    /// be found, it logs an error and stops before spawning anything.
    /// </summary>
    IEnumerator InitCourt()
    {
        // WaitForSeconds counts scaled time, so this pause and the later ones last longer under a
        // slow timeScale and never finish at zero.
        yield return new WaitForSeconds(0.5f);

        // Destroy 3D net LineRenderers (if any exist)
        var netLines = FindObjectsByType<LineRenderer>(FindObjectsSortMode.None);
        // Removes each renderer's whole GameObject, not just the LineRenderer component.
        foreach (var line in netLines)
            Destroy(line.gameObject);

        // Destroy orphaned scripted art placeholders
        string[] orphans = { "CenterNet", "HalfCourtNet", "CourtNet",
                             "CenterBasket", "CourtMarkings", "HalfCourtLine",
                             "CenterCircle", "3PT_Left", "3PT_Right" };
        foreach (string name in orphans)
        {
            // GameObject.Find returns only the first active object with that name. Inactive
            // objects, and any second object sharing a name, are left in place.
            var obj = GameObject.Find(name);
            if (obj != null) Destroy(obj);
        }

        // Destroy redundant court boundary GOs.
        // CourtBackground's sprite IS the full court — adding 5 more SpriteRenderers
        // on top caused a dim/muted render. FrontWall/BackWall/FloorSafetyNet hid
        // portions of the art. Trust the source art.
        string[] redundantCourt = {
            "CourtFloor", "Ceiling", "FrontWall", "BackWall",
            "FloorSafetyNet", "SafetyNet"
        };
        foreach (string name in redundantCourt)
        {
            var obj = GameObject.Find(name);
            if (obj != null) Destroy(obj);
        }

        // Disable wall/background SpriteRenderers — keep ONLY the actual court art
        // (CourtBackground) and its dynamic contents (players, ball)
        var allSprites = FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None);
        // Destroy only takes effect at the end of the frame, so this search can still return
        // objects queued above. Disabling their renderers does no harm. Renderers created later in
        // setup (rim fronts, arrows, shadows) are not affected, because they do not exist yet.
        foreach (var sr in allSprites)
        {
            string n = sr.gameObject.name;
            // A renderer is kept by exact object name, or when its object carries a
            // PlayerController. Any other renderer is disabled.
            if (n == "CourtBackground" ||
                n == "Basketball" ||
                sr.GetComponent<PlayerController>() != null ||
                n == "HoopNet") continue;  // dynamic net — keep for animation
            sr.enabled = false;
        }

        // Destroy leftover helper/dev objects that clutter the hierarchy
        string[] stale = { "Directional Light", "Crowd", "CrowdSilhouette",
                           "CourtMarkings", "CenterLine", "Divider" };
        foreach (string name in stale)
        {
            var obj = GameObject.Find(name);
            if (obj != null) Destroy(obj);
        }

        // Initialize singletons
        if (TouchInputManager.Instance == null)
        {
            // Each manager is created only when its static Instance is still null, so a copy
            // already placed in the scene is reused.
            var inputGameObj = new GameObject("TouchInputManager");
            inputGameObj.AddComponent<TouchInputManager>();
        }
        if (ScreenTransition.Instance == null)
        {
            var transitionObj = new GameObject("ScreenTransition");
            transitionObj.AddComponent<ScreenTransition>();
        }

        // Load team data
        TeamData team1 = GameSession.Team1Data;
        TeamData team2 = GameSession.Team2Data;

        // Falls back to Resources only when the session lacks a team. A team the session already
        // holds is kept as it is.
        if (team1 == null || team2 == null)
        {
            TeamData[] allTeams = Resources.LoadAll<TeamData>("TeamData");
            if (allTeams == null || allTeams.Length < 2)
            {
                // A second route: when fewer than two TeamData assets load, JSON text assets in
                // the same folder are parsed instead.
                var textAssets = Resources.LoadAll<TextAsset>("TeamData");
                if (textAssets != null && textAssets.Length >= 2)
                {
                    allTeams = new TeamData[textAssets.Length];
                    for (int i = 0; i < textAssets.Length; i++)
                        allTeams[i] = TeamDataLoader.LoadFromJson(textAssets[i].text);
                    // Sorting by teamName makes the [0] and [1] picks below repeatable for the
                    // JSON route. string.Compare uses the current culture's ordering.
                    System.Array.Sort(allTeams, (a, b) => string.Compare(a.teamName, b.teamName));
                }
            }

            // Two loaded teams are needed so that each side can fall back to a separate entry.
            if (allTeams != null && allTeams.Length >= 2)
            {
                if (team1 == null)
                {
                    // Prefers a team with that exact nickname and falls back to the first entry.
                    // The choice is written back to GameSession so later readers see the same
                    // team.
                    team1 = Find(allTeams, "Bison") ?? allTeams[0];
                    GameSession.Team1Data = team1;
                }
                if (team2 == null)
                {
                    // The index fallback picks whichever of the first two entries team 1 is not.
                    // If team 1 is allTeams[1], team 2 gets [0]; in any other case team 2 gets
                    // [1].
                    team2 = Find(allTeams, "Rattlers")
                            ?? allTeams[team1 == allTeams[1] ? 0 : 1];
                    GameSession.Team2Data = team2;
                }
            }
            else
            {
                Debug.LogError("CourtInitializer: No TeamData found in Resources!");
                // Ends the coroutine, so no players, managers or AI are created.
                yield break;
            }
        }

        // Runs once both teams are resolved and stored in GameSession.
        InitializeHUDTeamColors();

        // Find spawn points
        if (team1Spawn1 == null) team1Spawn1 = SafeFind("Team1_Spawn1");
        // A spawn point set in the Inspector wins; otherwise it is looked up by object name. A
        // point that is still null makes SpawnPlayer use the world origin.
        if (team1Spawn2 == null) team1Spawn2 = SafeFind("Team1_Spawn2");
        if (team2Spawn1 == null) team2Spawn1 = SafeFind("Team2_Spawn1");
        if (team2Spawn2 == null) team2Spawn2 = SafeFind("Team2_Spawn2");

        // Spawn players
        _spawnedPlayers[0] = SpawnPlayer(team1, 1, 0, team1Spawn1, "Team1");
        // The playerIndex argument always equals the array slot. The tag string also decides
        // TeamIndex inside SpawnPlayer.
        _spawnedPlayers[1] = SpawnPlayer(team1, 2, 1, team1Spawn2, "Team1");
        _spawnedPlayers[2] = SpawnPlayer(team2, 1, 2, team2Spawn1, "Team2");
        _spawnedPlayers[3] = SpawnPlayer(team2, 2, 3, team2Spawn2, "Team2");

        Debug.Log("[Spine] team1.schoolNickname = '" + team1?.schoolNickname + "', team2.schoolNickname = '" + team2?.schoolNickname + "'");

        // Sprite-sheet character bodies when per-player AnimSets exist
        bool homeHasSheet = AttachSpriteSheetToTeam(
            team1, TeamKit.Home(team1), _spawnedPlayers[0], _spawnedPlayers[1]);
        // The away kit also receives team 1's data. Each call returns whether any sheet (team,
        // per-player or default) was applied.
        bool awayHasSheet = AttachSpriteSheetToTeam(
            team2, TeamKit.Away(team2, team1), _spawnedPlayers[2], _spawnedPlayers[3]);

        // Attach Spine procedural animations — tier 2, only where no sheet art exists
        if (!homeHasSheet && team1 != null && team1.schoolNickname == "Bison")
        {
            // Spine bodies are used only when that side got no sheet and its nickname equals the
            // literal in the condition. Passing 1 or 2 sets which way the players face at the
            // start.
            AttachSpineToPlayer(_spawnedPlayers[0].gameObject, 1);
            AttachSpineToPlayer(_spawnedPlayers[1].gameObject, 1);
        }
        if (!awayHasSheet && team2 != null && team2.schoolNickname == "Bison")
        {
            AttachSpineToPlayer(_spawnedPlayers[2].gameObject, 2);
            AttachSpineToPlayer(_spawnedPlayers[3].gameObject, 2);
        }

        // Set Player layer on all players
        int playerLayer = LayerMask.NameToLayer("Player");
        // NameToLayer returns -1 when no layer with that name exists. In that case players keep
        // their prefab layer.
        foreach (var p in _spawnedPlayers)
            if (p != null && playerLayer >= 0) p.gameObject.layer = playerLayer;

        // Created before SetupAI reads GameSettings.Instance. A fresh object supplies whatever
        // defaults its own fields hold.
        if (GameSettings.Instance == null)
        {
            var sgo = new GameObject("GameSettings");
            sgo.AddComponent<GameSettings>();
        }

        // A static setting, readable before the SwitchPlayerManager object exists. True gives both
        // team 1 players keyboard control.
        bool bothHumanTeam1 = SwitchPlayerManager.Team1BothHuman;

        if (_spawnedPlayers[0] != null)
        {
            // Slot 0 always gets the WASD scheme. The second keyboard scheme goes to slot 1 or
            // slot 2, depending on the flag.
            var kb1 = _spawnedPlayers[0].gameObject.AddComponent<PlayerKeyboardInput>();
            kb1.useWASD = true;
        }
        // When slot 2 gets a keyboard here and SetupCPUTeam2 runs later, that keyboard is removed
        // again.
        var secondHuman = bothHumanTeam1 ? _spawnedPlayers[1] : _spawnedPlayers[2];
        if (secondHuman != null)
        {
            var kb2 = secondHuman.gameObject.AddComponent<PlayerKeyboardInput>();
            kb2.useWASD = false;
        }

        // SwitchPlayerManager
        var switcherObj = new GameObject("SwitchPlayerManager");
        // Instance is read right after AddComponent, so this relies on the manager setting
        // Instance while the component is being added.
        switcherObj.AddComponent<SwitchPlayerManager>();
        SwitchPlayerManager.Instance.RegisterTeam1Players(_spawnedPlayers[0], _spawnedPlayers[1]);
        SwitchPlayerManager.Instance.RegisterTeam2Players(_spawnedPlayers[2], _spawnedPlayers[3]);
        Debug.Log("SwitchPlayerManager wired: T1=[" + _spawnedPlayers[0]?.name + "," + _spawnedPlayers[1]?.name + "] T2=[" + _spawnedPlayers[2]?.name + "," + _spawnedPlayers[3]?.name + "]");

        // Slots 0 and 2 start active. Slot 1 is active only when both team 1 players are human,
        // and slot 3 always starts inactive.
        _spawnedPlayers[0].SetActivePlayer(true);
        _spawnedPlayers[1].SetActivePlayer(bothHumanTeam1);
        _spawnedPlayers[2].SetActivePlayer(true);
        _spawnedPlayers[3].SetActivePlayer(false);

        // Player arrow indicators
        foreach (var p in _spawnedPlayers)
        {
            if (p == null) continue;
            // Arrows run before SetupAI, so their colour reflects the keyboard components as they
            // stand now.
            CreatePlayerArrow(p);
        }

        // Ball on Ball layer
        var ball = FindAnyObjectByType<BasketballController>();
        // As with players, the ball's layer is changed only if a layer named "Ball" exists.
        int ballLayer = LayerMask.NameToLayer("Ball");
        if (ball != null && ballLayer >= 0)
            ball.gameObject.layer = ballLayer;

        // Blob shadows beneath players + ball
        foreach (var p in _spawnedPlayers) DropShadow.ForPlayer(p);
        // Shadows are added after the layer changes above.
        DropShadow.ForBall(ball);

        // Tip-off
        yield return new WaitForSeconds(0.5f);
        // Tip-off gets the full array after a second half-second pause, once layers, arrows and
        // shadows are in place.
        TipOffReferee.Begin(_spawnedPlayers);

        // HUD
        var hud = FindAnyObjectByType<GameHUD>();
        // The HUD is optional. Without one, only the separately found singleton shows the team
        // names.
        if (hud != null) hud.SetPlayers(_spawnedPlayers);

        // Find CenterCourtLogo for Q3 switch
        if (centerCourtLogo == null)
        {
            // Looked up only when the Inspector left the field empty.
            var logoObj = GameObject.Find("CenterCourtLogo");
            if (logoObj != null) centerCourtLogo = logoObj.GetComponent<SpriteRenderer>();
        }

        // Camera background color
        if (Camera.main != null)
        {
            // Example: primaries (1,0,0) and (0,0,1) average to (0.5,0,0.5). Times 0.15 that gives
            // (0.075,0,0.075), and the blue floor lifts it to (0.075,0,0.1). Colour multiplication
            // also scales alpha, so an opaque pair ends at alpha 0.15.
            var teamTint = Color.Lerp(team1.primaryColor, team2.primaryColor, 0.5f);
            Color bgColor = teamTint * 0.15f;
            bgColor.b = Mathf.Max(bgColor.b, 0.1f);
            Camera.main.backgroundColor = bgColor;
        }

        // Camera target wiring
        ball = FindAnyObjectByType<BasketballController>();
        // The ball is looked up again here instead of reusing the earlier reference.
        var cameraCtrl = FindAnyObjectByType<CameraController>();
        if (ball != null && cameraCtrl != null)
        {
            // Sets a non-public field by name. If the field is renamed or removed, GetField
            // returns null and the camera is left unwired without any error.
            var ballField = typeof(CameraController).GetField("ballTransform",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (ballField != null)
                ballField.SetValue(cameraCtrl, ball.transform);
        }

        // After this one-second wait, the remaining steps run in order: AI setup, hoop moves, net
        // alignment, LED wall, then the game clock. AI receives hoop Transform references rather
        // than positions, so moving the hoops afterwards does not leave it holding stale values.
        // Nets are aligned after the hoops move because they are child objects of the hoops.
        yield return new WaitForSeconds(1f);

        // AI setup
        SetupAI();

        // Move court hoops to match background art
        MoveHoopsToArt();

        // Align animated nets to painted nets in art
        AlignHoopNets();

        // LED wall scoreboard off until a real game (menu demo)
        LedWallDisplay.Create(false);

        // Start the game clock so HUD and timeouts work
        if (GameManager.Instance != null)
        {
            // Resets first, so the quarter starts from a cleared state.
            GameManager.Instance.ResetGame();
            GameManager.Instance.StartQuarter();
        }
    }

    /// <summary>The court background art is 2962×1540 px at 100 PPU (1.0578438 scale).
    /// Art-pixel coordinates keep the hoops on the painted nets at any window size.</summary>
    private static readonly Vector2 CourtArtSize = new Vector2(2962f, 1540f);

    /// <summary>
    /// Moves the two hoops to fixed, mirrored world x values and keeps their existing y and z. A
    /// missing hoop is skipped and logged as empty.
    /// </summary>
    void MoveHoopsToArt()
    {
        var leftHoop = GameObject.Find("LeftHoop");
        var rightHoop = GameObject.Find("RightHoop");

        // Hoop rim world x measured from the rendered art
        if (leftHoop != null)
            leftHoop.transform.position = new Vector3(-10.61f, leftHoop.transform.position.y, leftHoop.transform.position.z);
        if (rightHoop != null)
            rightHoop.transform.position = new Vector3(10.61f, rightHoop.transform.position.y, rightHoop.transform.position.z);

        Debug.Log($"[MoveHoopsToArt] LeftHoop x={leftHoop?.transform.position.x}, RightHoop x={rightHoop?.transform.position.x}");
    }

    /// <summary>
    /// Places each HoopNet with art-pixel coordinates, then adds the rim overlays. The overlays
    /// come last because they copy each net's final z and sorting.
    /// </summary>
    void AlignHoopNets()
    {
        // Net positions measured in art pixels
        AlignNet("RightHoop", "Sprites/Hoops/painted_net_right", new Vector2(2477f, 714f));
        AlignNet("LeftHoop", "Sprites/Hoops/painted_net_left", new Vector2(481f, 714f));
        AddRimFronts();
    }

    /// <summary>Foreground slice of BOTH rims on top of the court art, so hoops
    /// overlap the players instead of sitting on the same sorting layer as the
    /// painted rims (which hid everything behind the painted rim).</summary>
    public static void AddRimFronts(Transform parent = null, HideFlags flags = HideFlags.None)
    {
        // Public and static so other code can build the overlays under a chosen parent with chosen
        // hide flags. The court passes neither, so each overlay is parented to its hoop.
        AddRimFront("RightHoop", "Sprites/Hoops/rim_front_right", new Vector2(2469.5f, 675.5f), parent, flags);
        AddRimFront("LeftHoop", "Sprites/Hoops/rim_front_left", new Vector2(490f, 676f), parent, flags);
    }

    /// <summary>
    /// Maps an art-pixel point onto the court background sprite and puts a rim sprite there. Depth
    /// and sorting come from the hoop's HoopNet, with the background as a fallback. If the hoop,
    /// the sprite or the background is missing, it logs a warning and adds nothing.
    /// </summary>
    static void AddRimFront(string hoopName, string spritePath, Vector2 artPx, Transform parent, HideFlags flags)
    {
        var hoop = GameObject.Find(hoopName);
        var bgObj = GameObject.Find("CourtBackground");
        var sprite = Resources.Load<Sprite>(spritePath);
        var bgSr = bgObj != null ? bgObj.GetComponent<SpriteRenderer>() : null;
        if (hoop == null || sprite == null || bgSr == null || bgSr.sprite == null)
        {
            Debug.LogWarning($"[RimFront] {hoopName}: hoop, sprite or CourtBackground missing");
            return;
        }
        var net = hoop.transform.Find("HoopNet");
        var netSr = net != null ? net.GetComponent<SpriteRenderer>() : null;

        var go = new GameObject("RimFront") { hideFlags = flags };
        // worldPositionStays true keeps the new object's world placement while it is re-parented.
        // The explicit position below then overrides that placement.
        go.transform.SetParent(parent != null ? parent : hoop.transform, true);

        Bounds b = bgSr.sprite.bounds;
        // Art y grows downward, so it is measured from the bounds' top edge. Example: if the
        // bounds span −14.81..14.81 by −7.7..7.7, pixel (490,676) maps to local (−9.91, 0.94).
        // TransformPoint then applies the background's transform.
        Vector3 pos = bgObj.transform.TransformPoint(new Vector3(
            b.min.x + artPx.x / CourtArtSize.x * b.size.x,
            b.max.y - artPx.y / CourtArtSize.y * b.size.y, 0f));
        // Uses the net's z so the rim sits in the same depth plane as the net it covers. Without a
        // net, z is 0.
        go.transform.position = new Vector3(pos.x, pos.y,
            net != null ? net.position.z : 0f);
        float scale = bgObj.transform.lossyScale.x;
        go.transform.localScale = Vector3.one;
        // Resets the scale first, then divides by the parent's resulting lossy scale so the world
        // scale equals the background's. Example: parent 0.85 and background 1.0578 give a local x
        // of about 1.2445.
        go.transform.localScale = new Vector3(
            scale / go.transform.lossyScale.x, scale / go.transform.lossyScale.y, 1f);

        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = sprite;
        sr.sortingLayerID = netSr != null ? netSr.sortingLayerID : bgSr.sortingLayerID;
        // Copies the net's sorting. Without a net, the rim uses the background's layer with order
        // 4.
        sr.sortingOrder = netSr != null ? netSr.sortingOrder : 4;
        // Logs only in play mode, because the static entry point can also be called outside play.
        if (Application.isPlaying)
            Debug.Log($"[RimFront] {hoopName} at ({pos.x:F2},{pos.y:F2})");
    }

    /// <summary>
    /// Swaps in the painted net sprite, scales it to match the court art, and moves the net to the
    /// art-pixel point in world space. If the hoop or its HoopNet child is missing, it does
    /// nothing.
    /// </summary>
    void AlignNet(string hoopName, string spritePath, Vector2 artPx)
    {
        var hoop = GameObject.Find(hoopName);
        if (hoop == null) return;
        var net = hoop.transform.Find("HoopNet");
        if (net == null) return;

        // Sprite scale must match the court art
        var bgObj = GameObject.Find("CourtBackground");
        // The fallback value matches the background scale given in the CourtArtSize summary, and
        // it is used when no CourtBackground exists.
        float artScale = bgObj != null ? bgObj.transform.lossyScale.x : 1.0578438f;
        var sr = net.GetComponent<SpriteRenderer>();
        var sprite = Resources.Load<Sprite>(spritePath);
        if (sr != null && sprite != null)
        {
            sr.sprite = sprite;
            net.localScale = new Vector3(artScale, artScale, 1f);
        }

        // Art pixel -> world, via the court sprite bounds (authoritative),
        // not percentages
        Vector3 scaled = new Vector3(artPx.x / 100f, artPx.y / 100f, 0f);
        // Without usable background bounds, the pixels are divided by 100 and used directly as
        // world coordinates, with no y flip.
        var bgSr = bgObj != null ? bgObj.GetComponent<SpriteRenderer>() : null;
        if (bgObj != null && bgSr != null && bgSr.sprite != null)
        {
            Bounds b = bgSr.sprite.bounds;
            scaled = bgObj.transform.TransformPoint(new Vector3(
                b.min.x + artPx.x / CourtArtSize.x * b.size.x,
                b.max.y - artPx.y / CourtArtSize.y * b.size.y, 0f));
        }
        // Keeps the net's own z so its depth order is left unchanged.
        net.position = new Vector3(scaled.x, scaled.y, net.position.z);
        Debug.Log($"[AlignNet] {hoopName}/HoopNet sprite={(sprite != null ? sprite.name : "MISSING")} world=({net.position.x:F2},{net.position.y:F2}) bgScale={artScale:F4}");

        // Re-capture animator baselines now that the positions above are final
        var anim = net.GetComponent<NetAnimator>();
        if (anim != null) anim.RecaptureBase();
    }

    void InitializeHUDTeamColors()
    {
        if (GameHUD.Instance != null)
            GameHUD.Instance.ShowTeamNames();
    }

    /// <summary>
    /// The mode decides who gets AI. Versus gives teammate AI to both teams. CoOp gives CPU AI to
    /// team 2 only. Any other mode, VsCPU included, gives CPU AI to team 2 and teammate AI to team
    /// 1.
    /// </summary>
    void SetupAI()
    {
        var mode = GameSettings.Instance != null ? GameSettings.Instance.mode : GameSettings.Mode.VsCPU;
        // Missing settings fall back to difficulty 1 and the VsCPU mode.
        int diff = GameSettings.Instance?.difficulty ?? 1;

        Debug.Log($"[SetupAI] GameSettings.Instance={GameSettings.Instance != null}, mode={mode}, difficulty={diff}");

        if (mode != GameSettings.Mode.Versus)
        {
            SetupCPUTeam2(diff);
        }
        if (mode != GameSettings.Mode.CoOp)
        {
            SetTeammateAI(1, diff);
        }
        if (mode == GameSettings.Mode.Versus)
        {
            SetTeammateAI(2, diff);
        }
    }

    /// <summary>
    /// Turns slots 2 and 3 into CPU defenders that defend the right hoop and attack the left one.
    /// Each defender marks its opposite slot: 2 marks 0 and 3 marks 1.
    /// </summary>
    void SetupCPUTeam2(int difficulty)
    {
        // Includes inactive objects, so a ball hidden before tip-off is still found.
        var ball = FindAnyObjectByType<BasketballController>(FindObjectsInactive.Include);
        var rightHoop = GameObject.Find("RightHoop");
        var leftHoop = GameObject.Find("LeftHoop");

        for (int i = 2; i <= 3; i++)
        {
            if (_spawnedPlayers[i] == null) continue;

            var ai = _spawnedPlayers[i].gameObject.AddComponent<TeamAIController>();
            ai.teamIndex = 2;
            ai.role = TeamAIController.AIRole.Defense;
            ai.ballTransform = ball != null ? ball.transform : null;
            ai.ownHoop = rightHoop != null ? rightHoop.transform : null;
            ai.enemyHoop = leftHoop != null ? leftHoop.transform : null;
            ai.ApplyDifficulty(difficulty);

            // CPU players are driven by the AI, not the keyboard
            _spawnedPlayers[i].isAIControlled = true;
            // Removes any keyboard added earlier, including the second human scheme when it was
            // given to slot 2.
            var kb = _spawnedPlayers[i].GetComponent<PlayerKeyboardInput>();
            if (kb != null) Destroy(kb);
        }

        // Assign mark transforms
        if (_spawnedPlayers[2] != null && _spawnedPlayers[0] != null)
        {
            // Reads the AI added in the loop above. The null checks match the slots that loop
            // skipped.
            var ai2 = _spawnedPlayers[2].GetComponent<TeamAIController>();
            ai2.assignedMarkTransform = _spawnedPlayers[0].transform;
        }
        if (_spawnedPlayers[3] != null && _spawnedPlayers[1] != null)
        {
            var ai3 = _spawnedPlayers[3].GetComponent<TeamAIController>();
            ai3.assignedMarkTransform = _spawnedPlayers[1].transform;
        }
    }

    /// <summary>
    /// Gives both players of one team an offensive AI. The team's active player keeps it disabled,
    /// so that player stays under manual control. Team 1 attacks the right hoop and team 2 attacks
    /// the left.
    /// </summary>
    void SetTeammateAI(int team, int difficulty)
    {
        var switcher = SwitchPlayerManager.Instance;
        var ball = FindAnyObjectByType<BasketballController>(FindObjectsInactive.Include);
        var rightHoop = GameObject.Find("RightHoop");
        var leftHoop = GameObject.Find("LeftHoop");

        GameObject enemyHoopObj = team == 1 ? rightHoop : leftHoop;
        GameObject ownHoopObj = team == 1 ? leftHoop : rightHoop;

        // Without a switcher, activePlayer stays null, so both players of the team end up
        // AI-controlled.
        var activePlayer = switcher == null ? null :
            team == 1 ? switcher.GetActivePlayer() : switcher.GetActiveTeam2Player();

        // Team 1 covers slots 0–1 and team 2 covers slots 2–3.
        int startIdx = team == 1 ? 0 : 2;

        for (int i = startIdx; i <= startIdx + 1; i++)
        {
            var player = _spawnedPlayers[i];
            if (player == null) continue;

            var ai = player.GetComponent<TeamAIController>();
            // Reuses an existing controller instead of stacking a second one on the player.
            if (ai == null) ai = player.gameObject.AddComponent<TeamAIController>();

            ai.teamIndex = team;
            ai.role = TeamAIController.AIRole.Offense;
            ai.ballTransform = ball != null ? ball.transform : null;
            ai.enemyHoop = enemyHoopObj != null ? enemyHoopObj.transform : null;
            ai.ownHoop = ownHoopObj != null ? ownHoopObj.transform : null;
            ai.ApplyDifficulty(difficulty);
            // Defense skill is capped at 1: difficulty 0 stays 0, and difficulty 1 or 2 both give
            // 1.
            ai.ApplyDefenseSkill(Mathf.Min(difficulty, 1));

            // The human-controlled player keeps manual control; the teammate runs on AI.
            bool isHuman = player == activePlayer;
            // The component is disabled rather than removed, and isAIControlled follows the same
            // flag.
            ai.enabled = !isHuman;
            player.isAIControlled = !isHuman;
        }
    }

    // Returns true when a skeletal SpriteSheetAnimator was added (tier 1).
    bool AttachSpriteSheetToTeam(TeamData team, TeamKit kit, params PlayerController[] players)
    {
        // Picks a sheet per player: the player's own face set first, then the team's sheet, then
        // the default. Kit and skin tone are applied after Init. It returns false only when
        // neither a team sheet nor the default loads, and in that case no player is changed.
        const string defaultSheetPath = "AnimSets/Default";
        SpriteAnimSet defaultSheet = Resources.Load<SpriteAnimSet>(defaultSheetPath);

        // A per-team sheet (AnimSets/<Nickname>, e.g. AnimSets/Delta.asset) wins;
        // teams without one get the generic default.
        SpriteAnimSet teamSheet = null;
        if (team != null && !string.IsNullOrEmpty(team.schoolNickname))
            teamSheet = Resources.Load<SpriteAnimSet>($"AnimSets/{team.schoolNickname}");
        if (teamSheet == null)
            teamSheet = defaultSheet;

        if (teamSheet == null) return false;

        for (int p = 0; p < players.Length; p++)
        {
            var player = players[p];
            if (player == null) continue;

            // Per-player face set (e.g. AnimSets/Delta_P2.asset) overrides the team sheet
            SpriteAnimSet playerFace = team != null
                ? Resources.Load<SpriteAnimSet>($"AnimSets/{team.schoolNickname}_P{p + 1}")
                : null;

            var anim = player.gameObject.GetComponent<SpriteSheetAnimator>();
            if (anim == null)
                anim = player.gameObject.AddComponent<SpriteSheetAnimator>();

            // The default sheet is passed as a second argument next to the chosen one.
            anim.Init(playerFace != null ? playerFace : teamSheet, defaultSheet);

            // Apply the kit AFTER Init: bodies are colored through their tone's
            // jersey palette, authored against those exact sheets.
            anim.SetTeamKit(kit);
            // The tone index depends on the nickname and the slot within the team (0 or 1). An
            // empty nickname is passed when the team is null.
            int tone = SkinTone.ForPlayer(team != null ? team.schoolNickname : "", p);
            anim.SetSkinTone(tone);
            Debug.Log($"[SpriteSheet] {player.name}: skin tone " + SkinTone.Tones[tone].name
                + (playerFace != null ? $", his own AnimSet '{playerFace.name}'" : ""));
        }

        Debug.Log($"[SpriteSheet] {team?.schoolNickname} using AnimSet '{teamSheet.name}' ({teamSheet.clips.Count} clips)"
            + (kit.alternate ? " in alternate jersey" : ""));
        return true;
    }

    void AttachSpineToPlayer(GameObject playerObj, int teamIndex = 1)
    {
        // Replaces the player's placeholder sprite with a child Spine skeleton that starts in a
        // looping idle. It adds a controller holding all five skeleton assets and a dribble
        // component. If the config or the idle skeleton is missing, it logs and changes nothing.
        // If the skeleton comes back without an animation state, it restores the placeholder
        // sprite and destroys the child.
        Debug.Log($"[Spine] AttachSpineToPlayer called for: {playerObj.name}");
        var assetConfig = SpineAssetConfig.Instance;
        if (assetConfig == null)
        {
            Debug.LogError($"[Spine] SpineAssetConfig.Instance is null. Rebuild the GameCourt scene: HBCU Jam > Build Scenes > 3 - GameCourt");
            return;
        }

        var skelData = assetConfig.idleSkeleton;
        if (skelData == null)
        {
            Debug.LogError($"[Spine] SpineAssetConfig.idleSkeleton is null. Rebuild the GameCourt scene to re-assign Spine assets.");
            return;
        }

        // Hide the original placeholder sprite — Spine renders the full body
        var origSr = playerObj.GetComponent<SpriteRenderer>();
        // The placeholder is only disabled, so the failure path below can turn it back on.
        if (origSr != null) origSr.enabled = false;

        // Spawn SkeletonAnimation via the factory method.
        // The factory properly loads the atlas texture into a shared material.
        // Passing an already-initialized SkeletonDataAsset is safe (no-op re-init).
        var spineGO = SkeletonAnimation.NewSkeletonAnimationGameObject(skelData, destroyWhenUnused: false);
        spineGO.name = "SpineRenderer";
        // worldPositionStays false keeps the local transform, so the skeleton sits at the player's
        // origin and moves with the player.
        spineGO.transform.SetParent(playerObj.transform, worldPositionStays: false);
        spineGO.transform.localPosition = Vector3.zero;
        // Scale the skeleton down to roughly the placeholder sprite's size on the court.
        spineGO.transform.localScale = new Vector3(0.16f, 0.16f, 1f);

        var sa = spineGO.GetComponent<SkeletonAnimation>();
        if (sa == null || sa.AnimationState == null)
        {
            Debug.LogError($"[Spine] Factory method failed on {playerObj.name}. The SkeletonDataAsset may have a broken atlas reference.");
            if (origSr != null) origSr.enabled = true;
            Destroy(spineGO);
            return;
        }
        // Track 0, looping. This assumes the skeleton data contains an animation named "idle".
        sa.AnimationState.SetAnimation(0, "idle", true);

        var mr = spineGO.GetComponent<MeshRenderer>();
        if (mr != null)
        {
            mr.sortingLayerName = "Default";
            // Order 8 draws above the generated player sprites (order 3) and below the arrows
            // (order 110).
            mr.sortingOrder = 8;
        }

        var ctrl = playerObj.GetComponent<SpineAnimationController>();
        if (ctrl == null) ctrl = playerObj.AddComponent<SpineAnimationController>();
        ctrl.idleSkeleton  = assetConfig.idleSkeleton;
        ctrl.runSkeleton   = assetConfig.runSkeleton;
        ctrl.shootSkeleton = assetConfig.shootSkeleton;
        ctrl.dunkSkeleton  = assetConfig.dunkSkeleton;
        ctrl.jumpSkeleton  = assetConfig.jumpSkeleton;
        ctrl.SetSkeletonAnimation(sa);
        // Face the basket the team attacks: team 1 the right one (+x),
        // team 2 the left one (-x), before the first input arrives.
        ctrl.currentFacingX = teamIndex == 1 ? 1f : -1f;
        // A negative ScaleX mirrors the skeleton, so team 2 starts facing −x.
        if (sa.Skeleton != null) sa.Skeleton.ScaleX = ctrl.currentFacingX;

        // Dribble bounce component
        var dribbleBall = playerObj.AddComponent<DribbleBall>();
        dribbleBall.skeletonAnim = sa;
        dribbleBall.bounceSpeed = 8f;

        Debug.Log($"[Spine] SUCCESS on {playerObj.name} — idle:{ctrl.idleSkeleton != null} run:{ctrl.runSkeleton != null} shoot:{ctrl.shootSkeleton != null} dunk:{ctrl.dunkSkeleton != null} jump:{ctrl.jumpSkeleton != null}");
    }

    /// <summary>
    /// Returns the first non-null team whose nickname matches exactly, or null when none matches.
    /// </summary>
    static TeamData Find(TeamData[] all, string nick) =>
        System.Array.Find(all, t => t != null && t.schoolNickname == nick);

    /// <summary>
    /// Instantiates the prefab or, without one, builds a minimal player: generated sprite, top-down
    /// physics, collider and GroundCheck child. Both routes then get the nickname-based name, the
    /// tag, and team, slot and index settings. It also wires the private groundCheck field.
    /// </summary>
    PlayerController SpawnPlayer(TeamData team, int slot, int playerIndex,
                                  Transform spawnPoint, string tag)
    {
        Vector3 spawnPos = spawnPoint != null ? spawnPoint.position : Vector3.zero;

        GameObject obj;
        if (playerPrefab != null)
        {
            obj = Instantiate(playerPrefab, spawnPos, Quaternion.identity);
        }
        else
        {
            obj = new GameObject("Player_" + tag + "_" + slot);
            obj.transform.position = spawnPos;

            bool isTeam1 = tag == "Team1";
            Texture2D tex = PlayerSpriteGenerator.GeneratePlayerTexture(
                team.primaryColor, team.secondaryColor, slot, isTeam1);
            // A 32×64 pixel rect at 32 pixels per unit is 1×2 world units, pivoted at the bottom
            // centre. The 0.85 scale below makes it 0.85×1.7.
            Sprite sprite = Sprite.Create(tex, new Rect(0, 0, 32, 64),
                                          new Vector2(0.5f, 0f), 32f);

            var sr = obj.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.color = Color.white;
            sr.sortingOrder = 3;
            obj.transform.localScale = new Vector3(0.85f, 0.85f, 1f);

            var rb = obj.AddComponent<Rigidbody2D>();
            rb.mass = 1f;
            rb.linearDamping = 5f;
            // Zero gravity with linear damping suits a top-down court, where players slide to a
            // stop instead of falling.
            rb.gravityScale = 0f;
            rb.freezeRotation = true;
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;

            var col = obj.AddComponent<BoxCollider2D>();
            col.size = new Vector2(0.55f, 0.3f);

            var gc = new GameObject("GroundCheck");
            gc.transform.SetParent(obj.transform);
            // The prefab route gets its GroundCheck only if the prefab already has a child with
            // that name.
            gc.transform.localPosition = new Vector3(0, -0.6f, 0);
        }

        // Overwrites both the prefab clone's name and the generated "Player_" name.
        obj.name = team.schoolNickname + "_P" + slot;

        // Setting a tag that is not defined in the project throws, so the exception is swallowed
        // and the object keeps its previous tag.
        try { obj.tag = tag; }
        catch { }

        var ctrl = obj.GetComponent<PlayerController>();
        if (ctrl == null) ctrl = obj.AddComponent<PlayerController>();
        ctrl.SetTeamData(team, slot);
        ctrl.PlayerIndex = playerIndex;
        // Team 1 only for the exact "Team1" tag; any other string becomes team 2.
        ctrl.TeamIndex = (tag == "Team1") ? 1 : 2;

        // Wire the private groundCheck field to the child transform named "GroundCheck".
        Transform gcTransform = obj.transform.Find("GroundCheck");
        if (gcTransform != null)
        {
            // Sets a private field by name, as with the camera. If the field is missing, nothing
            // is set.
            var gcField = typeof(PlayerController).GetField("groundCheck",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (gcField != null)
                gcField.SetValue(ctrl, gcTransform);
        }

        return ctrl;
    }

    /// <summary>
    /// Returns null rather than throwing when no active object has the name.
    /// </summary>
    Transform SafeFind(string name)
    {
        var go = GameObject.Find(name);
        return go != null ? go.transform : null;
    }

    /// <summary>
    /// Adds a child arrow at local height 3.5, which is multiplied by the player's own scale. It
    /// draws above the other sprites set up in this class.
    /// </summary>
    void CreatePlayerArrow(PlayerController player)
    {
        var arrowObj = new GameObject("PlayerArrow");
        arrowObj.transform.SetParent(player.transform);
        arrowObj.transform.localPosition = new Vector3(0, 3.5f, 0);

        var sr = arrowObj.AddComponent<SpriteRenderer>();
        sr.sprite = MakeArrowSprite();
        sr.sortingOrder = 110;

        var kb = player.GetComponent<PlayerKeyboardInput>();
        // The WASD player is gold and other keyboard players are blue. Players without a keyboard
        // are gold on team 1 and blue otherwise.
        bool isHumanInput = kb != null ? kb.useWASD : (player.TeamIndex == 1);
        sr.color = isHumanInput ? new Color(1f, 0.84f, 0f) : new Color(0.3f, 0.7f, 1f);

        arrowObj.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
        arrowObj.AddComponent<PlayerArrowIndicator>().Init(player);
    }

    /// <summary>
    /// Slot layout: 0–1 team 1, 2–3 team 2. A slot can hold null when spawning yields no
    /// controller.
    /// </summary>
    PlayerController[] _spawnedPlayers = new PlayerController[4];

    /// <summary>
    /// Draws a white, solid upward triangle on a transparent 16×16 point-filtered texture.
    /// </summary>
    static Sprite MakeArrowSprite()
    {
        int w = 16, h = 16;
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Point;

        Color clear = new Color(0, 0, 0, 0);
        // Every pixel is cleared first, so the area outside the triangle is transparent.
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                tex.SetPixel(x, y, clear);

        for (int i = 0; i < h; i++)
        {
            // The half-width shrinks as the row rises. At row 0 it is 15*16/32+1 = 8, so the row
            // spans x 0..16, clipped to the full width. At row 15 it is 1, so the row covers x
            // 7..9.
            int halfW = (h - 1 - i) * w / (2 * h) + 1;
            int c = w / 2;
            for (int dx = c - halfW; dx <= c + halfW; dx++)
            {
                if (dx >= 0 && dx < w)
                    tex.SetPixel(dx, i, Color.white);
            }
        }

        tex.Apply();
        // Sixteen pixels per unit makes the sprite one world unit wide; the arrow's 0.3 scale
        // shrinks it further.
        return Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), w);
    }
}
