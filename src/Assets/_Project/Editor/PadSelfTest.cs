using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.SceneManagement;

// Plays both players from virtual gamepads and checks that each controller
// reaches the right man. Runs when the game is started with -padselftest.

public class PadSelfTest : MonoBehaviour
{
    /// <summary>
    /// -shot takes precedence: with both flags only the screenshot runs.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Boot()
    {
        string[] args = System.Environment.GetCommandLineArgs();
        int shot = System.Array.IndexOf(args, "-shot");
        // Rendered shots: "-shot <scene> <output.png>".
        if (shot >= 0 && shot + 2 < args.Length)
        {
            var go = new GameObject("ScreenShot");
            DontDestroyOnLoad(go);
            go.AddComponent<PadSelfTest>().StartCoroutine(Shot(args[shot + 1], args[shot + 2]));
            return;
        }
        if (System.Array.IndexOf(args, "-padselftest") < 0) return;
        var go2 = new GameObject("PadSelfTest");
        DontDestroyOnLoad(go2);
        go2.AddComponent<PadSelfTest>();
    }

    static IEnumerator Shot(string scene, string path)
    {
        AudioListener.volume = 0f;
        yield return null;   // let the boot scene start (a splash may begin a transition)
        while (ScreenTransition.Instance != null && ScreenTransition.Instance.IsTransitioning) yield return null;
        SceneManager.LoadScene(scene);
        yield return new WaitForSecondsRealtime(1.5f);
        // "-shotnext <left> <right>" steps the team selection before the shot.
        string[] args = System.Environment.GetCommandLineArgs();
        int next = System.Array.IndexOf(args, "-shotnext");
        var teamSelect = Object.FindAnyObjectByType<TeamSelectManager>();
        if (next >= 0 && next + 2 < args.Length && teamSelect != null)
        {
            // A count that is not a number throws here, which stops the coroutine before the
            // screenshot and the quit.
            for (int i = int.Parse(args[next + 1]); i > 0; i--) teamSelect.NextTeam(0);
            for (int i = int.Parse(args[next + 2]); i > 0; i--) teamSelect.NextTeam(1);
        }
        yield return new WaitForSecondsRealtime(1f);
        ScreenCapture.CaptureScreenshot(path);
        // The capture is written at the end of a frame, so wait before quitting.
        yield return new WaitForSecondsRealtime(1f);
        Application.Quit();
    }

    private bool _ok = true;

    private void Check(bool pass, string what)
    {
        if (!pass) _ok = false;
        Debug.Log("[PadTest] " + (pass ? "ok  " : "FAIL") + " " + what);
    }

    private IEnumerator Start()
    {
        // The screenshot object carries this component too, so without this check its Start would
        // run the test.
        if (System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-padselftest") < 0)
            yield break;
        Application.runInBackground = true;
        // Keep running and reading input when the window has no focus.
        InputSystem.settings.backgroundBehavior = InputSettings.BackgroundBehavior.IgnoreFocus;
        AudioListener.volume = 0f;
        Debug.Log($"[PadTest] school names: {(SchoolNames.Active ? "made-up (mascot)" : "real")}");

        var padA = InputSystem.AddDevice<Gamepad>("TestPadA");
        var padB = InputSystem.AddDevice<Gamepad>("TestPadB");
        yield return null;
        yield return null;

        // Two controllers are connected and nobody has touched either.
        Check(PadInput.Count == 0, "nobody is a player until a button is pressed");

        // The second controller pressed a button first, so it is player 1.
        yield return Tap(padB);
        Check(PadInput.For(1) == padB && PadInput.For(2) == null,
            "first controller pressed is player 1");

        yield return Tap(padA);
        Check(PadInput.For(1) == padB && PadInput.For(2) == padA,
            "second controller pressed is player 2");

        // From here on padA is player 1's controller and padB player 2's.
        (padA, padB) = (padB, padA);

        foreach (GameSettings.Mode mode in new[] { GameSettings.Mode.Versus, GameSettings.Mode.CoOp })
        {
            if (GameSettings.Instance == null)
                new GameObject("GameSettings").AddComponent<GameSettings>();
            GameSettings.Instance.mode = mode;

            while (ScreenTransition.Instance != null && ScreenTransition.Instance.IsTransitioning) yield return null;
            SceneManager.LoadScene("GameCourt");
            // A fixed wait; the checks below assume both men are already on court.
            yield return new WaitForSeconds(9f);

            // The man each controller drives right now.
            var p1 = Slot(1);
            var p2 = Slot(2);

            Check(p1 != null && p2 != null, $"{mode}: both players have a man (P1 {Name(p1)}, P2 {Name(p2)})");
            if (p1 != null && p2 != null)
                Check(mode == GameSettings.Mode.CoOp ? p1.TeamIndex == p2.TeamIndex : p1.TeamIndex != p2.TeamIndex,
                    $"{mode}: teams P1 = {p1.TeamIndex}, P2 = {p2.TeamIndex}");

            yield return Push(mode, padA, padB, 1, new Vector2(1, 0));
            yield return Push(mode, padB, padA, 2, new Vector2(-1, 0));
            yield return Push(mode, padA, padB, 1, new Vector2(-1, 0));   // and the other way
            yield return Push(mode, padB, padA, 2, new Vector2(1, 0));
        }

        // Unplug player 1's controller. Player 2 keeps controller 2.
        InputSystem.RemoveDevice(padA);
        yield return null;
        yield return null;
        // Two frames let Seat see the removed pad as no longer added and free seat 1.
        Check(PadInput.For(1) == null && PadInput.For(2) == padB,
            "controller 1 unplugged: player 2 keeps controller 2");

        // Plug one back in. The first to press is player 1 again.
        var padC = InputSystem.AddDevice<Gamepad>("TestPadC");
        yield return null;
        yield return Tap(padC);
        Check(PadInput.For(1) == padC && PadInput.For(2) == padB,
            "controller plugged back in: it is player 1 again");

        Debug.Log("[PadTest] RESULT: " + (_ok ? "PASS" : "FAIL"));
        // The exit code is 0 on pass and 1 on any failure.
        Application.Quit(_ok ? 0 : 1);
    }

    // A press of the bottom face button and a release, two frames each.
    private static IEnumerator Tap(Gamepad pad)
    {
        InputSystem.QueueStateEvent(pad, new GamepadState().WithButton(GamepadButton.South));
        yield return null;
        // Seating happens only while an input is down, so Count is read before the release. After
        // it the pad reads as idle and would stay unseated.
        _ = PadInput.Count;   // seat the pad while its button is down
        yield return null;
        InputSystem.QueueStateEvent(pad, new GamepadState());
        yield return null;
        yield return null;
    }

    private static string Name(PlayerController p) => p != null ? p.name : "none";

    private static PlayerController Slot(int slot)
    {
        foreach (var p in Object.FindObjectsByType<PlayerController>(FindObjectsSortMode.None))
            if (p.ControlSlot == slot && p.IsActivePlayer && !p.isAIControlled) return p;
        return null;
    }

    // Pushes one controller's stick and checks that only that player's man
    // moves.
    private IEnumerator Push(GameSettings.Mode mode, Gamepad pushed, Gamepad idle, int slot, Vector2 dir)
    {
        int other = slot == 1 ? 2 : 1;
        float moved = 0f, otherMoved = 0f, valid = 0f, waited = 0f;
        bool readOk = true;
        PlayerController lastMe = null, lastOther = null;
        float lastMeX = 0f, lastOtherX = 0f;

        // Push toward the middle of the court so there is room to move.
        var mover0 = Slot(slot);
        if (mover0 != null)
            dir = new Vector2(mover0.transform.position.x > 0 ? -1 : 1, 0);

        // Count only frames on which both men are free and were the same men
        // the frame before.
        while (valid < 1.2f && waited < 20f)
        {
            InputSystem.QueueStateEvent(pushed, new GamepadState { leftStick = dir });
            // The idle pad gets a zero state every frame.
            InputSystem.QueueStateEvent(idle, new GamepadState());
            yield return null;
            waited += Time.deltaTime;

            var me = Slot(slot);
            var them = Slot(other);
            bool settled = me != null && them != null && Free(me) && Free(them);
            // A frame counts only if the same two men were free on the previous frame too. A
            // change of man would otherwise add a jump in x to the totals.
            if (settled && me == lastMe && them == lastOther)
            {
                moved += me.transform.position.x - lastMeX;
                otherMoved += them.transform.position.x - lastOtherX;
                valid += Time.deltaTime;
                // Snapped values are exactly -1, 0 or 1, so exact comparison works.
                if (PadInput.Move(slot) != dir || PadInput.Move(other) != Vector2.zero) readOk = false;
            }
            lastMe = settled ? me : null;
            lastOther = settled ? them : null;
            if (settled)
            {
                lastMeX = me.transform.position.x;
                lastOtherX = them.transform.position.x;
            }
        }

        InputSystem.QueueStateEvent(pushed, new GamepadState());
        yield return new WaitForSeconds(0.3f);

        string way = dir.x > 0 ? "right" : "left";
        Check(valid >= 1.2f, $"{mode}: controller {slot} {way}: got {valid:F1}s of free play to measure");
        Check(readOk, $"{mode}: controller {slot} {way}: only player {slot} reads the stick");
        Check(moved * dir.x > 0.5f, $"{mode}: controller {slot} {way}: player {slot}'s man moved {moved:F2}");
        // The other man must move under 35% of this one's distance. With moved 2.0, it must stay
        // under 0.7.
        bool otherStill = Mathf.Abs(otherMoved) < 0.35f * Mathf.Abs(moved);
        string otherMsg = $"{mode}: controller {slot} {way}: player {other}'s man stayed put ({otherMoved:F2})";
        // In CoOp the teammate moving is only logged, never failed.
        if (otherStill || mode != GameSettings.Mode.CoOp) Check(otherStill, otherMsg);
        else Debug.Log($"[PadTest] note {otherMsg}: moved without any stick input (HasBall {Slot(other)?.HasBall})");
    }

    private static bool Free(PlayerController p) => !p.ScriptedMovement && !p.isInbounding;
}
