using System.Collections;
using UnityEngine;

// The jump-ball ritual: the referee plays his toss frames, both starters step
// in and face each other, the ball is tossed up, both jumpers leap, and a
// random side tips it to its teammate. The clock holds until the tip is done.
public class TipOffReferee : MonoBehaviour
{
    // Referee art pixel metadata (art y is TOP-down):
    // feet sole at x86/y147, release ball at x105.5/y34.
    static readonly Vector2 ArtFeet = new Vector2(86f, 147f);
    /// <summary>
    /// Art y runs top-down, so the feet-minus-release difference in y is an upward offset: (19.5,
    /// 113) px, divided by RefPpu and multiplied by scale.
    /// </summary>
    static readonly Vector2 ArtBallAtRelease = new Vector2(105.5f, 34f);
    /// <summary>
    /// Per-frame hold in FrameTime units. The entries sum to 19, so the toss pose plays for 1.9 s,
    /// and at least 14 frames are required.
    /// </summary>
    static readonly float[] Hold = { 2, 1, 1, 2, 3, 2, 1, 1, 1, 1, 1, 1, 1, 1 };
    const float FrameTime = 0.1f;
    const float RefPpu = 100f;
    const float RefBodyPx = 122f;
    const float CourtY = -2.77f;    // players' sole line
    const float RefBehind = 0.30f;  // referee starts fading after this long
    const float JumperGap = 0.85f;  // center spot to each jumper
    const float TossHeight = 2.4f;  // world units peak above the release point
    const float TossTime = 0.55f;   // release → apex
    const float JumpPeakAt = 0.6111111f; // fraction of the jump at which the hand peaks
    const float TipFlight = 0.35f;
    const int WhistleFrame = 3;

    public static void Begin(PlayerController[] players)
    {
        var go = new GameObject("TipOffReferee");
        var referee = go.AddComponent<TipOffReferee>();
        referee.StartCoroutine(referee.Run(players));
    }

    IEnumerator Run(PlayerController[] players)
    {
        Sprite[] frames = Resources.LoadAll<Sprite>("Sprites/Referee");
        // Hold and WhistleFrame index frames by name, so the load order is replaced by an ordinal
        // sort; under ordinal order "10" sorts before "2" unless names are zero-padded.
        System.Array.Sort(frames, (a, b) => string.CompareOrdinal(a.name, b.name));
        BasketballController ball = FindAnyObjectByType<BasketballController>();
        GameManager gm = GameManager.Instance;
        if (frames.Length < Hold.Length || ball == null || players.Length < 4 || players[0] == null ||
            players[1] == null || players[2] == null || players[3] == null)
        {
            Debug.LogWarning("[TipOff] Referee frames, ball or jumpers missing — giving Team 1 the ball");
            ShowGameBall(ball, true);
            if (players.Length > 0 && players[0] != null) players[0].GrabBall();
            Destroy(gameObject);
            yield break;
        }

        // Bigger player on each side jumps.
        var (j1, m1) = BiggerFirst(players[0], players[1]);
        var (j2, m2) = BiggerFirst(players[2], players[3]);
        // Step in: close in, face each other, stand still.
        j1.transform.position = new Vector3(-JumperGap, CourtY, 0f);
        j2.transform.position = new Vector3(JumperGap, CourtY, 0f);
        foreach (var p in new[] { j1, j2 }) p.SetScriptedMove(Vector2.zero);
        j1.FaceTarget = j2.transform;
        j2.FaceTarget = j1.transform;

        // Scale the referee to the players, derived from the jumper's rendered
        // height rather than the art's pixels-per-unit.
        float playerH = 1.9f;
        var jr = j1.GetComponent<SpriteRenderer>();
        if (jr != null && jr.sprite != null) playerH = jr.bounds.size.y;
        // The referee art's body is 122 px, or 1.22 units at 100 PPU. A 1.9-unit jumper gives 1.9
        // × 1.02 / 1.22 ≈ 1.59, so the referee ends about 2% taller than the jumper.
        float scale = playerH * 1.02f / (RefBodyPx / RefPpu);
        float refGroundY = -2.47f;                   // art: the shared feet line
        transform.position = new Vector3(0f, refGroundY, 0f);
        transform.localScale = Vector3.one * scale;
        var sr = gameObject.AddComponent<SpriteRenderer>();
        sr.sortingOrder = Mathf.RoundToInt((3f - refGroundY) * 10f); // over the jump-ball pair
        sr.sprite = frames[0];

        // Freeze the clock and hide the game ball while the referee plays out the toss.
        if (gm != null) gm.HoldClock = true;
        ball.gameObject.SetActive(false);
        for (int i = 0; i < Hold.Length; i++)
        {
            sr.sprite = frames[i];
            if (i == WhistleFrame) GameSfx.Play("ref_whistle", 1f);
            yield return new WaitForSeconds(Hold[i] * FrameTime);
        }

        // Where the ball sits in the release pose, in world space.
        Vector3 release = transform.position + new Vector3(
            ArtBallAtRelease.x - ArtFeet.x, ArtFeet.y - ArtBallAtRelease.y, 0f) / RefPpu * scale;

        // Flyer: a copy of the game ball image that rises from the release
        // point, peaks, then falls to the winning jumper's tip hand.
        var br = ball.GetComponent<SpriteRenderer>();
        var flyer = new GameObject("TipOffBall").AddComponent<SpriteRenderer>();
        flyer.sprite = br.sprite;
        flyer.transform.localScale = ball.transform.lossyScale;
        flyer.sortingLayerID = br.sortingLayerID;
        flyer.sortingOrder = sr.sortingOrder + 20;

        var winner = Random.value < 0.5f ? j1 : j2;
        var mate = winner == j1 ? m1 : m2;

        // Measure the jump length (floored at RefBehind) so both jumpers can be
        // launched in time for the hand to peak when the ball reaches it.
        var saj1 = j1.GetComponentInChildren<SpriteSheetAnimator>();
        var saj2 = j2.GetComponentInChildren<SpriteSheetAnimator>();
        // The return value is taken as the jump length. The one-shot is stopped at once so j1 does
        // not leap yet, and j2 is assumed to jump for the same length.
        float fullJump = saj1 != null ? Mathf.Max(RefBehind, saj1.PlayOnce("tipoff", "jump")) : 0.6f;
        saj1?.StopOneShot();
        float peakAfter = fullJump * JumpPeakAt;
        var winnerSAJ = winner == j1 ? saj1 : saj2;
        Vector3 tipAt = (winnerSAJ != null && winnerSAJ.animSet != null)
            ? winnerSAJ.ArtPixelToWorld(winnerSAJ.animSet.tipHandPx)
            : new Vector3(0f, CourtY + playerH * 1.3f, 0f);
        float apex = release.y + TossHeight;
        float tipTime = TossTime + TossTime; // rise, then an equal fall to the hand
        bool jumped = false;
        for (float t = 0; t < tipTime; t += Time.deltaTime)
        {
            float frac = t / TossTime;
            // Rise eases out, reaching 1.8 of the 2.4 at frac 0.5. The fall eases in from the apex
            // to the tip hand at frac 2.
            float y = frac < 1f
                ? release.y + TossHeight * (1f - (1f - frac) * (1f - frac))
                : Mathf.Lerp(apex, tipAt.y, (frac - 1f) * (frac - 1f));
            flyer.transform.position = new Vector3(Mathf.Lerp(release.x, tipAt.x, t / tipTime), y, 0f);
            // Both jumpers launch once, peakAfter before tipTime. With a 0.6 s jump that is 1.1 −
            // 0.367 ≈ 0.73 s into the toss.
            if (!jumped && t >= tipTime - peakAfter)
            {
                jumped = true;
                saj1?.PlayOnce("tipoff", "jump");
                saj2?.PlayOnce("tipoff", "jump");
            }
            // Alpha reaches zero at t = 0.8 s, half a second after RefBehind.
            if (t > RefBehind) sr.color = new Color(1f, 1f, 1f, Mathf.Clamp01(1f - (t - RefBehind) / 0.5f));
            yield return null;
        }

        // The ball reaches the tip hand — knock it over to the teammate.
        sr.enabled = false;
        // The loop exits just short of tipTime, so the tip starts from wherever the flyer actually
        // stopped.
        Vector3 from = flyer.transform.position;
        Vector3 to = mate != null ? mate.transform.position + Vector3.up * playerH * 0.4f : from;
        for (float t = 0; t < TipFlight; t += Time.deltaTime)
        {
            float f = t / TipFlight;
            // The sine term lifts the pass into an arc peaking 0.6 units above the straight line
            // at mid-flight.
            flyer.transform.position = Vector3.Lerp(from, to, f) + Vector3.up * Mathf.Sin(f * Mathf.PI) * 0.6f;
            yield return null;
        }

        foreach (var x in new[] { j1, j2 }) { x.ClearScriptedMove(); x.FaceTarget = null; }
        ball.gameObject.SetActive(true);
        ShowGameBall(ball, true);
        ball.transform.position = flyer.transform.position;
        Destroy(flyer.gameObject);
        var holder = mate != null ? mate : winner; // tipper keeps it if there is no teammate
        holder.GrabBall();
        Debug.Log($"[TipOff] {winner.name} wins the tip to {holder.name}");
        // The clock resumes only after a holder has the ball.
        if (gm != null) gm.HoldClock = false;
        Destroy(gameObject);
    }

    // Shows or hides the game ball's sprite.
    public static void ShowGameBall(BasketballController ball, bool show)
    {
        if (ball == null) return;
        var r = ball.GetComponent<SpriteRenderer>();
        if (r != null) r.enabled = show;
    }

    // Bigger body size draws the jump ball — clear winner only; near-equal
    // keeps list order.
    static (PlayerController big, PlayerController mate) BiggerFirst(PlayerController a, PlayerController b)
    {
        float Size(PlayerController p)
        {
            var sa = p.GetComponentInChildren<SpriteSheetAnimator>();
            return sa != null && sa.animSet != null ? sa.animSet.BodySize : 0f;
        }
        // b only takes the jump when more than 0.5 bigger. A player with no animator set counts as
        // size 0.
        return Size(b) > Size(a) + 0.5f ? (b, a) : (a, b);
    }
}
